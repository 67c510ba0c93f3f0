/*
 * Shows the mecha passed in through the window's data: reactor fuel, drone counts and core and
 * reactor figures, with storage grids for the reactor fuel and warp items. _OnOpen binds both
 * grids and caches the game history that _OnUpdate relies on, and _OnClose frees the grids and
 * clears that reference. Each frame, _OnUpdate refreshes the reactor icon, its progress bar and
 * the total fuel energy. It spreads slower work over frame counts: drone counts and a feature key
 * every 10 frames, property texts every 30, and a second feature key every 100.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaWindow : ManualBehaviour
{
	[SerializeField]
	private RectTransform rectTrans;

	[SerializeField]
	private RawImage mechaPortrait;

	[SerializeField]
	private Image reactorIconSprite;

	[SerializeField]
	private Image reactorProgress;

	[SerializeField]
	private Text droneCountText;

	[SerializeField]
	private Text totalFuelText;

	[SerializeField]
	private Text propValue1;

	[SerializeField]
	private Text propValue2;

	[SerializeField]
	private Text propValue3;

	[SerializeField]
	private Text propValue4;

	[SerializeField]
	private Text propValue5;

	[SerializeField]
	private UIStorageGrid fuelGrid;

	[SerializeField]
	private UIStorageGrid warpGrid;

	[SerializeField]
	private Color normalTextColor;

	[SerializeField]
	private Color redTextColor;

	private StringBuilder totalFuelStr;

	private StringBuilder prop2str;

	private StringBuilder prop3str;

	private StringBuilder prop4str;

	private StringBuilder prop5str;

	private GameHistoryData history;

	/// <summary>
	/// Yields null when the window's data is not a Mecha.
	/// </summary>
	public Mecha mecha {
		get {
			return data as Mecha;
		}
	}

	protected override void _OnCreate()
	{
		fuelGrid._Create();
		warpGrid._Create();
		// Each builder holds blank space followed by a unit suffix. Later WriteKMG calls, with a
		// width of 8, write into these same builders each time.
		totalFuelStr = new StringBuilder("         J", 15);
		prop2str = new StringBuilder("         J", 15);
		prop3str = new StringBuilder("         m/s", 15);
		prop4str = new StringBuilder("         W", 15);
		prop5str = new StringBuilder("         W", 15);
	}

	protected override void _OnDestroy()
	{
		fuelGrid._Destroy();
		warpGrid._Destroy();
	}

	protected override void _OnOpen()
	{
		history = GameMain.history;
		fuelGrid._Init(mecha.reactorStorage);
		fuelGrid._Open();
		warpGrid._Init(mecha.warpStorage);
		// The warp grid is always initialized but opened only once item 1210 is unlocked.
		// _OnUpdate repeats this check, so the grid can appear while the window is open.
		if(history.ItemUnlocked(1210))
		{
			warpGrid._Open();
		}
		UpdateDrones();
		UpdateProps();
		transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		history = null;
		fuelGrid._Free();
		fuelGrid._Close();
		warpGrid._Free();
		warpGrid._Close();
	}

	protected override void _OnUpdate()
	{
		if(history.ItemUnlocked(1210))
		{
			warpGrid._Open();
		}
		// The window is 560 wide when the warp grid is shown and 500 otherwise.
		rectTrans.sizeDelta = new Vector2(warpGrid.active ? 560 : 500, rectTrans.sizeDelta.y);
		ItemProto itemProto = LDB.items.Select(mecha.reactorItemId);
		double num = 0.0;
		if(itemProto != null)
		{
			reactorIconSprite.sprite = itemProto.iconSprite;
			num = (double)itemProto.HeatValue;
		}
		else
		{
			reactorIconSprite.sprite = null;
		}
		reactorIconSprite.enabled = reactorIconSprite.sprite != (UnityEngine.Object)null;
		// Progress is the stored reactor energy over the heat value of the current fuel item. For
		// example, 1.2e6 of 2.4e6 gives 0.5. With no fuel item or zero heat, the bar shows 0
		// instead of dividing by zero.
		if(num > 0.0)
		{
			reactorProgress.fillAmount = (float)(mecha.reactorEnergy / num);
		}
		else
		{
			reactorProgress.fillAmount = 0f;
		}
		double num2 = 0.0;
		// Total fuel is the sum of heat value times count over the reactor slots. Empty slots and
		// unknown items are skipped.
		for(int i = 0; i < mecha.reactorStorage.size; i++)
		{
            StorageComponent.GRID gRID = mecha.reactorStorage.grids[i];
			if(gRID.itemId > 0)
			{
				ItemProto itemProto2 = LDB.items.Select(gRID.itemId);
				if(itemProto2 != null)
				{
					num2 += (double)itemProto2.HeatValue * gRID.count;
				}
			}
		}
		StringBuilderUtility.WriteKMG(totalFuelStr, 8, (long)num2, true);
		totalFuelText.text = totalFuelStr.ToString();
		int frameCount = Time.frameCount;
		if(frameCount % 10 == 0)
		{
			UpdateDrones();
			if(num2 > 0.0)
			{
				GameMain.history.RegFeatureKey(1000108);
			}
		}
		if(frameCount % 30 == 0)
		{
			UpdateProps();
		}
		// This key is registered only when fuel is present and core energy is below 30% of its
		// cap.
		if(frameCount % 100 == 0 && num2 > 0.0 && (double)mecha.coreEnergy < (double)mecha.coreEnergyCap * 0.3f)
		{
			GameMain.history.RegFeatureKey(1000102);
		}
	}

	private void UpdateDrones()
	{
		droneCountText.text = string.Format("{0} / {1}", mecha.idleDroneCount, mecha.droneCount);
	}

	private void UpdateProps()
	{
        StringBuilderUtility.WriteKMG(prop2str, 8, (long)mecha.coreEnergyCap, true);
        StringBuilderUtility.WriteKMG(prop3str, 8, (long)mecha.walkSpeed, true);
        // Adding 0.1 before truncating to long keeps a value such as 299.9999 from showing as 299.
        StringBuilderUtility.WriteKMG(prop4str, 8, (long)(mecha.corePowerGen + 0.1), true);
        StringBuilderUtility.WriteKMG(prop5str, 8, (long)(mecha.reactorPowerGenEnhanced + 0.1), true);
        propValue1.text = "1500";
		propValue2.text = prop2str.ToString();
		propValue3.text = prop3str.ToString();
		propValue4.text = prop4str.ToString();
		// With no reactor energy, the reactor power value is replaced by a red translated notice.
		if(mecha.reactorEnergy > 0.0)
		{
			propValue5.text = prop5str.ToString();
			propValue5.color = normalTextColor;
		}
		else
		{
			propValue5.text = "缺少燃料".Translate();
			propValue5.color = redTextColor;
		}
	}
}
