/*
 * Draws a preview star map of a GalaxyData: one point marker and name label per star, and one line
 * per graph connection, taken from pools that grow but are never shrunk. Assigning galaxyData
 * always rebuilds the pools through OnGalaxyDataReset, and closing assigns null, which hides
 * everything. Each late update moves the labels to the stars' screen points and picks the star
 * nearest the mouse ray within a threshold. It then shows that star's label, with a click hint
 * while confirm is held, and puts the selection marker on it. Star 0 gets its own birth marker,
 * and its label is always shown.
 */
using System;
using System.Collections.Generic;
using GALRIDOR;
using UnityEngine;
using UnityEngine.UI;

public class UIVirtualStarmap : ManualBehaviour
{
	public GalaxyData galaxyData
	{
		get
		{
			return this._galaxyData;
		}
		set
		{
			// While the view is inactive the value is dropped and null is stored, so data assigned
			// before opening shows an empty map; either way the pools are rebuilt.
			if (this.active)
			{
				this._galaxyData = value;
			}
			else
			{
				this._galaxyData = null;
			}
			this.OnGalaxyDataReset();
		}
	}

	public void OnGalaxyDataReset()
	{
		// Every pooled node is hidden first, so stars and lines left over from a larger previous
		// galaxy do not remain visible.
		foreach (UIVirtualStarmap.StarNode starNode in this.starPool)
		{
			starNode.active = false;
			starNode.starData = null;
			starNode.pointRenderer.gameObject.SetActive(false);
			starNode.nameText.gameObject.SetActive(false);
		}
		foreach (UIVirtualStarmap.ConnNode connNode in this.connPool)
		{
			connNode.active = false;
			connNode.starA = null;
			connNode.starB = null;
			connNode.lineRenderer.gameObject.SetActive(false);
		}
		if (this._galaxyData != null)
		{
			// num counts connection nodes used so far across all stars, indexing connPool
			// independently of i.
			int num = 0;
			for (int i = 0; i < this._galaxyData.stars.Length; i++)
			{
				// The star pool grows lazily so that index i exists; new entries clone the prefabs
				// under the prefabs' own parents.
				while (this.starPool.Count <= i)
				{
					UIVirtualStarmap.StarNode starNode2 = new UIVirtualStarmap.StarNode();
					starNode2.active = false;
					starNode2.starData = null;
					starNode2.pointRenderer = UnityEngine.Object.Instantiate<MeshRenderer>(this.starPointPrefab, this.starPointPrefab.transform.parent);
					starNode2.nameText = UnityEngine.Object.Instantiate<Text>(this.nameTextPrefab, this.nameTextPrefab.transform.parent);
					this.starPool.Add(starNode2);
				}
				StarData starData = this._galaxyData.stars[i];
				// The colour comes from the gradient at the star's colour value, except for
				// neutron stars, white dwarfs and black holes, which use fixed colours.
				Color color = this.starColors.Evaluate(starData.color);
				if (starData.type == EStarType.NeutronStar)
				{
					color = this.neutronStarColor;
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					color = this.whiteDwarfColor;
				}
				else if (starData.type == EStarType.BlackHole)
				{
					color = this.blackholeColor;
				}
				// Marker size by type: 1.2 by default, 3 for giants, 0.6 for white dwarfs and
				// neutron stars, 0.8 for black holes. Connection trimming and the selection marker
				// use the same table.
				float x = 1.2f;
				if (starData.type == EStarType.GiantStar)
				{
					x = 3f;
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					x = 0.6f;
				}
				else if (starData.type == EStarType.NeutronStar)
				{
					x = 0.6f;
				}
				else if (starData.type == EStarType.BlackHole)
				{
					x = 0.8f;
				}
				string text = starData.displayName + "  ";
				if (starData.type == EStarType.GiantStar)
				{
					// Giant labels are chosen by comparing spectral classes in enum order;
					// main-sequence stars get the class name followed by a translated suffix.
					if (starData.spectr <= ESpectrType.K)
					{
						text += "红巨星".Translate();
					}
					else if (starData.spectr <= ESpectrType.F)
					{
						text += "黄巨星".Translate();
					}
					else if (starData.spectr == ESpectrType.A)
					{
						text += "白巨星".Translate();
					}
					else
					{
						text += "蓝巨星".Translate();
					}
				}
				else if (starData.type == EStarType.WhiteDwarf)
				{
					text += "白矮星".Translate();
				}
				else if (starData.type == EStarType.NeutronStar)
				{
					text += "中子星".Translate();
				}
				else if (starData.type == EStarType.BlackHole)
				{
					text += "黑洞".Translate();
				}
				else if (starData.type == EStarType.MainSeqStar)
				{
					text = text + starData.spectr.ToString() + "型恒星".Translate();
				}
				if (starData.index == 0)
				{
					// Star 0 gets an extra translated line above its name, and its label starts
					// visible while the others stay hidden until hovered.
					text = "即将登陆".Translate() + "\r\n" + text;
				}
				this.starPool[i].active = true;
				this.starPool[i].starData = starData;
				this.starPool[i].pointRenderer.material.SetColor("_TintColor", color);
				this.starPool[i].pointRenderer.transform.localPosition = (Vector3)starData.position;
				this.starPool[i].pointRenderer.transform.localScale = Vector3.one * x;
				this.starPool[i].pointRenderer.gameObject.SetActive(true);
				this.starPool[i].nameText.text = text;
				this.starPool[i].nameText.color = Color.Lerp(color, Color.white, 0.5f);
				// The label is sized to its preferred size and parked at (-2000, -2000) until the
				// late update places it.
				this.starPool[i].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[i].nameText.preferredWidth, this.starPool[i].nameText.preferredHeight);
				this.starPool[i].nameText.rectTransform.anchoredPosition = new Vector2(-2000f, -2000f);
				// textContent keeps the base label so the click hint can be appended and later
				// removed.
				this.starPool[i].textContent = text;
				if (starData.index == 0)
				{
					this.starPool[i].nameText.gameObject.SetActive(true);
				}
				else
				{
					this.starPool[i].nameText.gameObject.SetActive(false);
				}
				StarGraphNode starGraphNode = this._galaxyData.graphNodes[i];
				for (int j = 0; j < starGraphNode.lines.Count; j++)
				{
					StarGraphNode starGraphNode2 = starGraphNode.lines[j];
					// Each connection is drawn once, from the lower-indexed star to the higher
					// one.
					if (starGraphNode2.index > starGraphNode.index)
					{
						while (this.connPool.Count <= num)
						{
							UIVirtualStarmap.ConnNode connNode2 = new UIVirtualStarmap.ConnNode();
							connNode2.active = false;
							connNode2.starA = null;
							connNode2.starB = null;
							connNode2.lineRenderer = UnityEngine.Object.Instantiate<LineRenderer>(this.connLinePrefab, this.connLinePrefab.transform.parent);
							this.connPool.Add(connNode2);
						}
						StarData starData2 = this._galaxyData.stars[starGraphNode2.index];
						Color color2 = this.starColors.Evaluate(starData2.color);
						if (starData2.type == EStarType.NeutronStar)
						{
							color2 = this.neutronStarColor;
						}
						else if (starData2.type == EStarType.WhiteDwarf)
						{
							color2 = this.whiteDwarfColor;
						}
						else if (starData2.type == EStarType.BlackHole)
						{
							color2 = this.blackholeColor;
						}
						float num2 = 1.2f;
						if (starData2.type == EStarType.GiantStar)
						{
							num2 = 3f;
						}
						else if (starData2.type == EStarType.WhiteDwarf)
						{
							num2 = 0.6f;
						}
						else if (starData2.type == EStarType.NeutronStar)
						{
							num2 = 0.6f;
						}
						else if (starData2.type == EStarType.BlackHole)
						{
							num2 = 0.8f;
						}
						this.connPool[num].active = true;
						this.connPool[num].starA = starData;
						this.connPool[num].starB = starData2;
						this.connPool[num].lineRenderer.material.SetColor("_LineColorA", Color.Lerp(color, Color.white, 0.65f));
						this.connPool[num].lineRenderer.material.SetColor("_LineColorB", Color.Lerp(color2, Color.white, 0.65f));
						float num3 = Vector3.Distance((Vector3)starData.position, (Vector3)starData2.position);
						// The ends are pulled in by (size * 0.25 + 0.35) units at each star. Two
						// 1.2-size stars 10 units apart give t = 0.65 / 10 = 0.065 and t2 = 0.935,
						// so the line stops 0.65 units short of each marker.
						float t = (x * 0.25f + 0.35f) / num3;
						float t2 = 1f - (num2 * 0.25f + 0.35f) / num3;
						this.connPool[num].lineRenderer.SetPosition(0, Vector3.Lerp((Vector3)starData.position, (Vector3)starData2.position, t));
						this.connPool[num].lineRenderer.SetPosition(1, Vector3.Lerp((Vector3)starData.position, (Vector3)starData2.position, t2));
						this.connPool[num].lineRenderer.gameObject.SetActive(true);
						num++;
					}
				}
			}
		}
	}

	protected override void _OnCreate()
	{
		this.starPool = new List<UIVirtualStarmap.StarNode>();
		this.connPool = new List<UIVirtualStarmap.ConnNode>();
	}

	protected override void _OnDestroy()
	{
		this.starPool = null;
		this.connPool = null;
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		this.mapGroup.gameObject.SetActive(true);
	}

	protected override void _OnClose()
	{
		this.mapGroup.gameObject.SetActive(false);
		// Assigning null rebuilds with no data, so every pooled star and line is hidden after
		// closing.
		this.galaxyData = null;
	}

	protected override void _OnLateUpdate()
	{
		int num = -1;
		// num2 is the best distance found so far; only stars whose marker lies within 1.7 units of
		// the mouse ray can be selected.
		float num2 = 1.7f;
		for (int i = 0; i < this.starPool.Count; i++)
		{
			if (this.starPool[i].active)
			{
				StarData starData = this.starPool[i].starData;
				Vector2 zero = Vector2.zero;
				UIRoot.ScreenPointIntoRect(Camera.main.WorldToScreenPoint((Vector3)starData.position), this.textGroup, out zero);
				zero.x += 18f;
				zero.y += 6f;
				this.starPool[i].nameText.rectTransform.anchoredPosition = zero;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// The returned value is used as a fraction of the 300-unit segment to find the
				// point on the ray nearest the star. num4 is that point's distance from the star.
				float num3 = Kit.ClosestPoint2Straight(ray.origin, ray.GetPoint(300f), (Vector3)starData.position);
				float num4 = Vector3.Distance(ray.GetPoint(300f * num3), (Vector3)starData.position);
				if (num4 < num2)
				{
					if (num4 < this.starPool[i].pointRenderer.transform.localScale.x * 0.25f)
					{
						// When the ray passes inside a quarter of the marker's scale, num2 drops
						// to 0, so no later star can beat this one.
						num2 = 0f;
					}
					else
					{
						num2 = num4;
					}
					num = i;
				}
				if (i == 0)
				{
					// Star 0's birth marker uses the plain gradient colour, without the type
					// overrides used elsewhere.
					Color color = this.starColors.Evaluate(starData.color);
					this.starPointBirth.gameObject.SetActive(true);
					this.starPointBirth.material.SetColor("_TintColor", color);
					this.starPointBirth.transform.localPosition = (Vector3)starData.position;
				}
			}
		}
		bool pressing = VFInput.rtsConfirm.pressing;
		bool flag = !string.IsNullOrEmpty(this.clickText);
		// Starts at 1, so star 0's label is left as set in OnGalaxyDataReset and is not hidden
		// when not hovered.
		for (int j = 1; j < this.starPool.Count; j++)
		{
			bool flag2 = this.starPool[j].active && j == num;
			this.starPool[j].nameText.gameObject.SetActive(flag2);
			// With a non-empty clickText, the hovered label gains the hint while confirm is held
			// and keeps it until the star loses hover. The other branch then restores textContent
			// and resizes the label.
			if (flag2 && flag)
			{
				if (pressing)
				{
					this.starPool[j].nameText.text = this.starPool[j].textContent + "\r\n" + this.clickText.Translate();
				}
				this.starPool[j].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[j].nameText.preferredWidth, this.starPool[j].nameText.preferredHeight);
			}
			else if (!flag2 && flag)
			{
				this.starPool[j].nameText.text = this.starPool[j].textContent;
				this.starPool[j].nameText.rectTransform.sizeDelta = new Vector2(this.starPool[j].nameText.preferredWidth, this.starPool[j].nameText.preferredHeight);
			}
		}
		bool flag3 = num >= 0 && this.starPool[num].active;
		this.starPointSelection.gameObject.SetActive(flag3);
		if (flag3)
		{
			StarData starData2 = this.starPool[num].starData;
			Color color2 = this.starColors.Evaluate(starData2.color);
			if (starData2.type == EStarType.NeutronStar)
			{
				color2 = this.neutronStarColor;
			}
			else if (starData2.type == EStarType.WhiteDwarf)
			{
				color2 = this.whiteDwarfColor;
			}
			else if (starData2.type == EStarType.BlackHole)
			{
				color2 = this.blackholeColor;
			}
			float d = 1.2f;
			if (starData2.type == EStarType.GiantStar)
			{
				d = 3f;
			}
			else if (starData2.type == EStarType.WhiteDwarf)
			{
				d = 0.6f;
			}
			else if (starData2.type == EStarType.NeutronStar)
			{
				d = 0.6f;
			}
			else if (starData2.type == EStarType.BlackHole)
			{
				d = 0.8f;
			}
			this.starPointSelection.material.SetColor("_TintColor", color2);
			this.starPointSelection.transform.localPosition = (Vector3)starData2.position;
			// The selection marker is 0.6 times the star's size plus 0.6; for a 1.2-size star that
			// is 1.32.
			this.starPointSelection.transform.localScale = Vector3.one * (d * 0.6f + 0.6f);
		}
	}

	/// <summary>
	/// Text appended to a hovered star's label while confirm is held; when it is empty, labels are
	/// never rewritten in the late update.
	/// </summary>
	public string clickText = string.Empty;

	[SerializeField]
	private Transform mapGroup;

	[SerializeField]
	private RectTransform textGroup;

	[SerializeField]
	private MeshRenderer starPointPrefab;

	[SerializeField]
	private MeshRenderer starPointSelection;

	[SerializeField]
	private MeshRenderer starPointBirth;

	[SerializeField]
	private Text nameTextPrefab;

	[SerializeField]
	private LineRenderer connLinePrefab;

	public Gradient starColors;

	public Color neutronStarColor;

	public Color whiteDwarfColor;

	public Color blackholeColor;

	private GalaxyData _galaxyData;

	private List<UIVirtualStarmap.StarNode> starPool;

	private List<UIVirtualStarmap.ConnNode> connPool;

	/// <summary>
	/// A pooled star entry: active marks it in use for the current galaxy, and textContent holds
	/// its label without the click hint.
	/// </summary>
	public class StarNode
	{
		public bool active;

		public StarData starData;

		public MeshRenderer pointRenderer;

		public Text nameText;

		public string textContent;
	}

	/// <summary>
	/// A pooled connection line between two stars, with its end colours taken from each star.
	/// </summary>
	public class ConnNode
	{
		public bool active;

		public StarData starA;

		public StarData starB;

		public LineRenderer lineRenderer;
	}
}
