/*
 * Shows a floating panel for one Dyson node that lists its sp and cp counts, frame and shell
 * counts and its current energy output per second. SetDysonNode fills the panel, or hides it when
 * given nulls, and then calls Update directly, so the position is right on the first visible
 * frame. Each later frame, Update refreshes the changing values and pins the panel next to the
 * node's screen position.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonNodeDesc : MonoBehaviour
{
	[SerializeField]
	private RectTransform trans;

	[SerializeField]
	private GameObject content;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Text value1AText;

	[SerializeField]
	private Text value1BText;

	[SerializeField]
	private Text value2Text;

	[SerializeField]
	private Text value3Text;

	[SerializeField]
	private Text value4Text;

	[SerializeField]
	private Text deleteTipText;

	public DysonNode dysonNode;

	private DysonSphere dysonSphere;

	/// <summary>
	/// Created once and rewritten in place by WriteKMG1000 at every refresh.
	/// </summary>
	private StringBuilder sb;

	public Camera screenCamera;

	public Camera uiCamera;

	private Vector3 followPoint;

	public void SetDysonNode(DysonSphere sphere, DysonNode node, bool selected)
	{
		if (this.sb == null)
		{
			this.sb = new StringBuilder("          W", 16);
		}
		this.dysonSphere = sphere;
		this.dysonNode = node;
		if (sphere != null && node != null)
		{
			// Per-tick generation times 60 gives the per-second figure.
			long energyPerSecond = node.EnergyGenCurrentTick(sphere.energyGenPerNode, sphere.energyGenPerFrame, sphere.energyGenPerShell) * 60L;
			StringBuilderUtility.WriteKMG1000(this.sb, 9, energyPerSecond, true);
			this.titleText.text = string.Format(StringTranslate.Translate("戴森球节点号"), node.layerId, node.id);
			this.value1AText.text = string.Format("{0}/{1}/{2}", node.totalSp, node.spOrdered, node.totalSpMax);
			this.value1BText.text = string.Format("{0}/{1}/{2}", node.totalCp, node.cpOrdered, node.totalCpMax);
			this.value2Text.text = node.frames.Count.ToString();
			this.value3Text.text = node.shells.Count.ToString();
			this.value4Text.text = this.sb.ToString();
			// A selected node gets a taller panel to make room for the delete tip.
			this.trans.sizeDelta = new Vector2(this.trans.sizeDelta.x, (float)(selected ? 194 : 162));
			this.deleteTipText.gameObject.SetActive(selected);
			this.Update();
			base.gameObject.SetActive(true);
			return;
		}
		this.titleText.text = string.Empty;
		this.value1AText.text = string.Empty;
		this.value1BText.text = string.Empty;
		this.value2Text.text = string.Empty;
		this.value3Text.text = string.Empty;
		this.value4Text.text = string.Empty;
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clearing the references stops Update from working until SetDysonNode is called again.
	/// </summary>
	private void OnDisable()
	{
		this.dysonNode = null;
		this.dysonSphere = null;
	}

	private void Update()
	{
		if (this.dysonNode == null || this.dysonSphere == null)
		{
			return;
		}
		long energyPerSecond = this.dysonNode.EnergyGenCurrentTick(this.dysonSphere.energyGenPerNode, this.dysonSphere.energyGenPerFrame, this.dysonSphere.energyGenPerShell) * 60L;
		StringBuilderUtility.WriteKMG1000(this.sb, 9, energyPerSecond, true);
		this.value1AText.text = string.Format("{0}/{1}/{2}", this.dysonNode.totalSp, this.dysonNode.spOrdered, this.dysonNode.totalSpMax);
		this.value1BText.text = string.Format("{0}/{1}/{2}", this.dysonNode.totalCp, this.dysonNode.cpOrdered, this.dysonNode.totalCpMax);
		this.value4Text.text = this.sb.ToString();
		// Uses the same 0.00025 scale as the sphere views, so the node's position matches what
		// screenCamera renders.
		this.followPoint = (Vector3)(this.dysonSphere.NodePositionRelativeToStar(this.dysonNode) * 0.00025);
		Vector3 position = this.screenCamera.WorldToScreenPoint(this.followPoint);
		// Hides the contents when the node lies behind the camera or at the near plane.
		this.content.SetActive(position.z > 0.01f);
		Vector2 localPoint;
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(base.transform.parent as RectTransform, position, this.uiCamera, out localPoint))
		{
			// Rounding to whole units keeps the text on pixel boundaries; the fixed offset places
			// the panel to the right of and slightly below the node.
			localPoint.x = Mathf.Round(localPoint.x);
			localPoint.y = Mathf.Round(localPoint.y);
			this.trans.anchoredPosition = localPoint + new Vector2(20f, -5f);
		}
	}
}
