/*
 * Keeps a CanvasScaler scaling with screen size to the shared static uiLayoutHeight. Settings are
 * re-applied only when that value differs from the one last applied. The component runs in edit
 * mode too, but it changes nothing there unless refreshInEditor is set.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UICanvasScalerHandler : MonoBehaviour
{
	private void Start()
	{
		this.SetCanvas();
	}

	private void Update()
	{
		this.SetCanvas();
	}

	private void SetCanvas()
	{
		if (!this.refreshInEditor && !Application.isPlaying)
		{
			return;
		}
		if (UICanvasScalerHandler.uiLayoutHeight != this.appliedHeight)
		{
			this.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			// Matching fully on height (1) makes the reference width irrelevant. For example, with
			// 900, a screen 1800 pixels tall gets a scale of 2.
			this.canvasScaler.referenceResolution = new Vector2((float)UICanvasScalerHandler.uiLayoutHeight, (float)UICanvasScalerHandler.uiLayoutHeight);
			this.canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			this.canvasScaler.matchWidthOrHeight = 1f;
			this.canvasScaler.referencePixelsPerUnit = 100f;
			this.appliedHeight = UICanvasScalerHandler.uiLayoutHeight;
		}
	}

	public CanvasScaler canvasScaler;

	public bool refreshInEditor;

	/// <summary>
	/// Starts at 0, so the first call always applies the settings.
	/// </summary>
	private int appliedHeight;

	public static int uiLayoutHeight = 900;

	public int minHeight = 900;

	public int maxHeight = 1280;
}
