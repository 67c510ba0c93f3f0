/*
 * Shows the player's location in the globe panel and picks one of three views on each update. On a
 * planet it shows latitude and longitude, a direction label, and local geography with a day/night
 * icon that is refreshed periodically. Near a star it shows angles and a distance relative to that
 * star, and otherwise raw universe coordinates. Number text lives in preallocated StringBuilders
 * whose digit slots are overwritten in place at fixed offsets, so the templates set in _OnCreate
 * must match those offsets. It also forwards lifecycle calls to minimapControl, wires four
 * buttons, and lays them out again when the Dyson sphere unlock flag changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIPlanetGlobe : ManualBehaviour
{
	[SerializeField]
	private Text planetNameText;

	[SerializeField]
	private Text positionText1;

	[SerializeField]
	private Text positionText2;

	[SerializeField]
	private Text positionText3;

	[SerializeField]
	private Text positionText4;

	[SerializeField]
	private Text positionText5;

	[SerializeField]
	private Text positionText6;

	[SerializeField]
	private Sprite dayIcon;

	[SerializeField]
	private Sprite nightIcon;

	[SerializeField]
	private Sprite sunRiseIcon;

	[SerializeField]
	private Sprite sunSetIcon;

	[SerializeField]
	private Image sunIcon;

	[SerializeField]
	private Text geoInfoText;

	[SerializeField]
	private RectTransform planetGroup;

	[SerializeField]
	private RectTransform spaceGroup;

	[SerializeField]
	private RawImage minimap;

	public UIMinimap3DControl minimapControl;

	private StringBuilder posNumberText1;

	private StringBuilder posNumberText2;

	private StringBuilder posNumberText4;

	private StringBuilder posNumberText5;

	private StringBuilder posNumberText6;

	public Button buttonGlobe;

	public Button button1;

	public Button button2;

	public Button button3;

	/// <summary>
	/// Planet the name label was last built for; 0 means none, which forces a rebuild on the next
	/// planet.
	/// </summary>
	private int lastPlanetId;

	/// <summary>
	/// Last seen unlock state; DistributeButtons runs whenever it differs from GameMain.history.
	/// </summary>
	private bool dysonSphereSystemUnlocked;

	/// <summary>
	/// -1 means the star view was not shown last, 0 that the deep-space label is up, and any other
	/// value is the star whose name is shown.
	/// </summary>
	private int lastStarId = -1;

	protected override void _OnCreate()
	{
		this.minimapControl._Create();
		this.minimap.enabled = false;
		// Template layout: indexes 0–1 hold two digits, 2 is '°', 3–4 are the line break and 5–7
		// hold three digits, which is why the second write uses offset 5 with width 3.
		this.posNumberText1 = new StringBuilder("00°\r\n000°", 12);
		this.posNumberText2 = new StringBuilder("00′\r\n00′", 12);
		// Digits sit at indexes 0–2 and 7–8, index 6 is the blank sign slot that _OnUpdate sets to
		// '+', '-' or ' ', and the seven characters from index 12 hold the distance.
		this.posNumberText4 = new StringBuilder("000°\r\n 00°\r\n000.000", 24);
		this.posNumberText5 = new StringBuilder("00′\r\n00′\r\nAU", 16);
		// Three ten-character rows start at offsets 0, 12 and 24, each row separated from the next
		// by a two-character line break.
		this.posNumberText6 = new StringBuilder("0000000000\r\n0000000000\r\n0000000000", 40);
	}

	protected override void _OnDestroy()
	{
		this.minimapControl._Destroy();
	}

	protected override bool _OnInit()
	{
		this.minimapControl._Init(this.data);
		this.buttonGlobe.onClick.AddListener(new UnityAction(this.OnButtonGlobeClick));
		this.button1.onClick.AddListener(new UnityAction(this.OnButton1Click));
		this.button2.onClick.AddListener(new UnityAction(this.OnButton2Click));
		this.button3.onClick.AddListener(new UnityAction(this.OnButton3Click));
		return true;
	}

	protected override void _OnFree()
	{
		// Removes the listeners added in _OnInit, so init and free must stay paired.
		this.buttonGlobe.onClick.RemoveListener(new UnityAction(this.OnButtonGlobeClick));
		this.button1.onClick.RemoveListener(new UnityAction(this.OnButton1Click));
		this.button2.onClick.RemoveListener(new UnityAction(this.OnButton2Click));
		this.button3.onClick.RemoveListener(new UnityAction(this.OnButton3Click));
		this.minimapControl._Free();
	}

	protected override void _OnOpen()
	{
		// Resetting both caches forces the first update to rewrite the name label, and zeroing the
		// digit slots keeps stale numbers from showing.
		this.lastPlanetId = 0;
		this.lastStarId = -1;
		this.planetNameText.text = string.Empty;
		this.posNumberText1.WriteUInt(0, 2, 0u, 1, ' ');
		this.posNumberText1.WriteUInt(5, 3, 0u, 1, ' ');
		this.posNumberText2.WriteUInt(0, 2, 0u, 2, ' ');
		this.posNumberText2.WriteUInt(5, 2, 0u, 2, ' ');
		this.posNumberText4.WriteUInt(0, 3, 0u, 1, ' ');
		this.posNumberText4.WriteUInt(7, 2, 0u, 1, ' ');
		this.posNumberText4.WritePositiveFloat(12, 7, 0f, 3, ' ');
		this.posNumberText5.WriteUInt(0, 2, 0u, 2, ' ');
		this.posNumberText5.WriteUInt(5, 2, 0u, 2, ' ');
		this.posNumberText6.WriteUInt(0, 10, 0u, 1, ' ');
		this.posNumberText6.WriteUInt(12, 10, 0u, 1, ' ');
		this.posNumberText6.WriteUInt(24, 10, 0u, 1, ' ');
		this.minimapControl._Open();
		// renderTexture is read only after minimapControl._Open.
		this.minimap.texture = this.minimapControl.renderTexture;
		this.minimap.enabled = true;
		this.dysonSphereSystemUnlocked = GameMain.history.dysonSphereSystemUnlocked;
		this.DistributeButtons();
	}

	protected override void _OnClose()
	{
		this.minimapControl._Close();
		this.minimap.texture = null;
		this.minimap.enabled = false;
		// Cleared so that the next _OnOpen reads the flag fresh and lays out the buttons again.
		this.dysonSphereSystemUnlocked = false;
	}

	protected override void _OnUpdate()
	{
		bool dysonSphereSystemUnlocked = GameMain.history.dysonSphereSystemUnlocked;
		if (this.dysonSphereSystemUnlocked != dysonSphereSystemUnlocked)
		{
			this.dysonSphereSystemUnlocked = dysonSphereSystemUnlocked;
			this.DistributeButtons();
		}
		if (GameMain.localPlanet != null)
		{
			// Reset so that leaving the planet for a star system rewrites the star name.
			this.lastStarId = -1;
			this.planetGroup.gameObject.SetActive(true);
			this.spaceGroup.gameObject.SetActive(false);
			if (this.lastPlanetId != GameMain.localPlanet.id)
			{
				this.lastPlanetId = GameMain.localPlanet.id;
				// An override name is shown after its star's name; otherwise displayName is used
				// alone.
				if (string.IsNullOrEmpty(GameMain.localPlanet.overrideName))
				{
					this.planetNameText.text = GameMain.localPlanet.displayName;
				}
				else
				{
					this.planetNameText.text = GameMain.localPlanet.star.displayName + " " + GameMain.localPlanet.overrideName;
				}
			}
			int num;
			int num2;
			int num3;
			int num4;
			bool flag;
			bool flag2;
			bool flag3;
			bool flag4;
			Maths.GetLatitudeLongitude(GameMain.mainPlayer.position, out num, out num2, out num3, out num4, out flag, out flag2, out flag3, out flag4);
			// flag5 is set when neither flag nor flag2 is set, and flag6 when neither flag3 nor
			// flag4 is; the chain below pairs one condition from each group into a direction label
			// key, and any other combination leaves the label empty.
			bool flag5 = !flag && !flag2;
			bool flag6 = !flag4 && !flag3;
			this.posNumberText1.WriteUInt(0, 2, (uint)num, 1, ' ');
			this.posNumberText2.WriteUInt(0, 2, (uint)num2, 2, ' ');
			this.posNumberText1.WriteUInt(5, 3, (uint)num3, 1, ' ');
			this.posNumberText2.WriteUInt(5, 2, (uint)num4, 2, ' ');
			this.positionText1.text = this.posNumberText1.ToString();
			this.positionText2.text = this.posNumberText2.ToString();
			if (flag && flag4)
			{
				this.positionText3.text = "北东".Translate();
			}
			else if (flag && flag6)
			{
				this.positionText3.text = "北".Translate();
			}
			else if (flag && flag3)
			{
				this.positionText3.text = "北西".Translate();
			}
			else if (flag5 && flag4)
			{
				this.positionText3.text = "东".Translate();
			}
			else if (flag5 && flag3)
			{
				this.positionText3.text = "西".Translate();
			}
			else if (flag2 && flag4)
			{
				this.positionText3.text = "南东".Translate();
			}
			else if (flag2 && flag6)
			{
				this.positionText3.text = "南".Translate();
			}
			else if (flag2 && flag3)
			{
				this.positionText3.text = "南西".Translate();
			}
			else
			{
				this.positionText3.text = string.Empty;
			}
			// Geography is recomputed only on every 10th frame, while the coordinates above update
			// every frame.
			if (Time.frameCount % 10 == 0)
			{
				Vector3 position = GameMain.mainPlayer.position;
				int num5;
				bool flag7;
				bool flag8;
				float num6;
				float num7;
				int num8;
				float num9;
				GameMain.localPlanet.GetLocalGeography(position, GameMain.gameTime, out num5, out flag7, out flag8, out num6, out num7, out num8, out num9);
				string text = string.Empty;
				string text2 = string.Empty;
				if (flag8 && num5 >= 0)
				{
					text = "极昼".Translate() + "\r\n";
				}
				else if (flag8 && num5 < 0)
				{
					text = "极夜".Translate() + "\r\n";
				}
				else if (flag7)
				{
					text = "热带".Translate() + "\r\n";
				}
				else if (num5 >= 0)
				{
					text = "夏季半球".Translate() + "\r\n";
				}
				else
				{
					text = "冬季半球".Translate() + "\r\n";
				}
				if (num8 >= 0)
				{
					// num8 picks the day or night side, and a num9 of 30 or less swaps in the
					// sunset or sunrise icon instead; e.g. num9 = 12 with num8 >= 0 shows
					// sunSetIcon.
					this.sunIcon.sprite = ((num9 > 30f) ? this.dayIcon : this.sunSetIcon);
				}
				else
				{
					this.sunIcon.sprite = ((num9 > 30f) ? this.nightIcon : this.sunRiseIcon);
				}
				// Values of 100000 or more are shown as permanent day or night, and they also
				// replace the zone text chosen above.
				if (num9 < 100000f)
				{
					text2 = string.Format("格式秒".Translate(), num9);
				}
				else if (num8 >= 0)
				{
					text2 = string.Format("永昼".Translate(), new object[0]);
					text = "热带".Translate() + "\r\n";
				}
				else
				{
					text2 = string.Format("永夜".Translate(), new object[0]);
					text = "寒带".Translate() + "\r\n";
				}
				this.geoInfoText.text = text + text2;
			}
			// The minimap gets _Update only in planet view, because the space views return before
			// reaching it.
			this.minimapControl._Update();
			return;
		}
		this.planetGroup.gameObject.SetActive(false);
		this.spaceGroup.gameObject.SetActive(true);
		// The planet cache is cleared so that returning to any planet, even the same one, rewrites
		// its name.
		this.lastPlanetId = 0;
		this.positionText1.text = string.Empty;
		this.positionText2.text = string.Empty;
		this.positionText3.text = string.Empty;
		if (GameMain.localStar != null)
		{
			this.positionText4.gameObject.SetActive(true);
			this.positionText6.gameObject.SetActive(false);
			if (this.lastStarId != GameMain.localStar.id)
			{
				this.lastStarId = GameMain.localStar.id;
				this.planetNameText.text = GameMain.localStar.displayName + "空格行星系".Translate();
			}
			int num10;
			int num11;
			int num12;
			int num13;
			double num14;
			bool flag9;
			bool isNeg;
			// Angles are taken relative to the local star's universe position, and the distance is
			// scaled down by a fixed divisor before display.
			Maths.GetLatitudeLongitudeSpace(GameMain.mainPlayer.uPosition - GameMain.localStar.uPosition, out num10, out num11, out num12, out num13, out num14, out flag9, out isNeg);
			num14 /= 40000.0;
			this.posNumberText4.WriteUInt(7, 2, (uint)num10, 2, ' ');
			this.posNumberText5.WriteUInt(5, 2, (uint)num11, 2, ' ');
			this.posNumberText4.WriteUInt(0, 3, (uint)num12, 1, ' ');
			this.posNumberText5.WriteUInt(0, 2, (uint)num13, 2, ' ');
			this.posNumberText4.WritePositiveFloat(12, 7, (float)num14, 3, ' ');
			// flag9 takes precedence over isNeg when both are set.
			if (flag9)
			{
				this.posNumberText4[6] = '+';
			}
			else if (isNeg)
			{
				this.posNumberText4[6] = '-';
			}
			else
			{
				this.posNumberText4[6] = ' ';
			}
			this.positionText4.text = this.posNumberText4.ToString();
			this.positionText5.text = this.posNumberText5.ToString();
			return;
		}
		this.positionText4.gameObject.SetActive(false);
		this.positionText6.gameObject.SetActive(true);
		// The deep-space name is written only on the first frame spent in deep space.
		if (this.lastStarId != 0)
		{
			this.lastStarId = 0;
			this.planetNameText.text = "外太空".Translate();
		}
		VectorLF3 uPosition = GameMain.mainPlayer.uPosition;
		int x;
		int y;
		int z;
		// The cast truncates toward zero, e.g. -12.7 becomes -12, before each value goes into its
		// ten-character row.
		x = (int)uPosition.x;
		y = (int)uPosition.y;
		z = (int)uPosition.z;
		this.posNumberText6.WriteSignedInt(0, 10, x, 1, ' ');
		this.posNumberText6.WriteSignedInt(12, 10, y, 1, ' ');
		this.posNumberText6.WriteSignedInt(24, 10, z, 1, ' ');
		this.positionText6.text = this.posNumberText6.ToString();
	}

	protected override void _OnLateUpdate()
	{
		this.minimapControl._LateUpdate();
	}

	public void OnButtonGlobeClick()
	{
		UIRoot.instance.uiGame.On_M_Switch();
	}

	public void OnButton1Click()
	{
		UIRoot.instance.uiGame.On_Y_Switch();
	}

	public void OnButton2Click()
	{
		UIRoot.instance.uiGame.On_V_Switch();
	}

	public void OnButton3Click()
	{
	}

	public void DistributeButtons()
	{
		// button1 is shown only when the system is unlocked, and button2 moves from x 75 to x 123
		// to sit beside it; the y offset stays at 3.
		this.button1.gameObject.SetActive(this.dysonSphereSystemUnlocked);
		(this.button2.transform as RectTransform).anchoredPosition = (this.dysonSphereSystemUnlocked ? new Vector2(123f, 3f) : new Vector2(75f, 3f));
	}
}
