/*
 * Shows one star in the star map by owning a cloned UIStarmapStarObject and forwarding each
 * lifecycle call to it. Each late update places and shows the star's name label. This uses the
 * same projection, hover and feature-key checks as the planet view, a 200-unit occlusion raycast,
 * and the child's computed view position and scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStarmapStar : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.starObject = UnityEngine.Object.Instantiate<UIStarmapStarObject>(this.objPrefab, this.objPrefab.transform.parent);
		this.starObject._Create();
	}

	protected override void _OnDestroy()
	{
		this.starObject._Destroy();
	}

	protected override bool _OnInit()
	{
		this.star = (this.data as StarData);
		this.starObject._Init(this.data);
		// Reads the camera from starmap at init, so starmap must be assigned before _Init.
		this.cam = this.starmap.screenCamera;
		this.nameText.text = this.star.displayName;
		return true;
	}

	protected override void _OnFree()
	{
		this.starObject._Free();
		this.star = null;
		this.cam = null;
		this.gameHistory = null;
		this.nameText.text = string.Empty;
	}

	protected override void _OnOpen()
	{
		this.starObject._Open();
		this.gameHistory = GameMain.history;
	}

	protected override void _OnClose()
	{
		this.starObject._Close();
	}

	protected override void _OnLateUpdate()
	{
		// The child runs first so that vpos, vdist and vscale hold this frame's values before the
		// label uses them.
		this.starObject._LateUpdate();
		Vector2 projectionWorldPoint = Vector2.zero;
		bool flag = this.starmap.WorldPointIntoScreen(this.starObject.vpos, out projectionWorldPoint);
		flag = (flag && (this.starmap.mouseHoverStar == this || this.gameHistory.HasFeatureKey(1001001) || this.gameHistory.HasFeatureKey(1010000 + this.star.id)));
		if (flag)
		{
			Ray ray = this.cam.ScreenPointToRay(this.cam.WorldToScreenPoint(this.starObject.vpos));
			RaycastHit raycastHit;
			if (Physics.Raycast(ray, out raycastHit, 200f, 1048576, QueryTriggerInteraction.Ignore) && raycastHit.collider.gameObject != this.starObject.gameObject)
			{
				flag = false;
			}
		}
		if (flag)
		{
			// The label offset shrinks as the star grows on screen: if vdist is 30 and vscale.x is
			// 0.5, value is 60 and the x offset is 8 + 10 = 18.
			float value = Mathf.Max(1f, this.starObject.vdist / this.starObject.vscale.x);
			this.projectedCoord = projectionWorldPoint;
			projectionWorldPoint.x += 8f + 600f / value;
			projectionWorldPoint.y += 4f;
			this.nameText.rectTransform.anchoredPosition = projectionWorldPoint;
		}
		this.projected = flag;
		this.nameText.gameObject.SetActive(flag);
	}

	public UIStarmap starmap;

	[SerializeField]
	private UIStarmapStarObject objPrefab;

	[SerializeField]
	private Text nameText;

	[NonSerialized]
	public UIStarmapStarObject starObject;

	public StarData star;

	private GameHistoryData gameHistory;

	[NonSerialized]
	public Vector2 projectedCoord;

	[NonSerialized]
	public bool projected;

	private Camera cam;
}
