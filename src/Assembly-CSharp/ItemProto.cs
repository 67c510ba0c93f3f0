/*
 * Describes one item type loaded as a prototype, plus static lookup tables shared by all items.
 * Preload fills the derived fields from the other prototype sets: translated texts, the icon, the
 * model's prefab description, every recipe producing the item, the first handcraft recipe, and the
 * first tech that unlocks the main recipe. GetPropName and GetPropValue turn each DescFields code
 * into a label and a formatted value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ItemProto : Proto
{
	public EItemType Type;

	public string IconPath;

	public string Description;

	public int StackSize;

	public int BuildIndex;

	public int GridIndex;

	public int BuildMode;

	public int ModelIndex;

	public int ModelCount;

	public bool IsEntity;

	public bool CanBuild;

	public bool BuildInGas;

	public long HeatValue;

	public float ReactorInc;

	public bool missingTech;

	public int[] DescFields = new int[0];

	public string description;

	public string typeString;

	public string produceFrom;

	public Sprite iconSprite;

	public PrefabDesc prefabDesc;

	public List<RecipeProto> recipes;

	public RecipeProto maincraft;

	public RecipeProto handcraft;

	public TechProto preTech;

	public int index;

	public static int[] itemIds = new int[0];

	public static int stationCollectorId = 2105;

	public static int[] fluids = new int[]
	{
		1000,
		1007,
		1114,
		1116,
		1120,
		1121
	};

	public static int[][] fuelNeeds = new int[][]
	{
		new int[0],
		new int[]
		{
			1006,
			1007,
			1011,
			1109,
			1114,
			1117,
			1120,
			1121,
			1030,
			1031,
			1128
		},
		new int[]
		{
			1802
		},
		new int[0],
		new int[]
		{
			1803
		}
	};

	public static string[] typeNames = new string[]
	{
		"未知",
		"自然资源",
		"材料",
		"组件",
		"成品",
		"物流运输",
		"生产设备",
		"装饰物",
		"武器",
		"科学矩阵",
		"黑雾"
	};

	public static string[] propNames = new string[]
	{
		"燃料值",
		"基础速度",
		"能耗",
		"发电功率",
		"制造速度",
		"仓储空间"
	};

	public override void Preload()
	{
		base.Preload();
		ItemProto[] items = LDB.items.dataArray;
		// Rebuilt only when the item count changes, so the first preloaded item fills the id list
		// for all the others.
		if (ItemProto.itemIds.Length != items.Length)
		{
			ItemProto.itemIds = new int[items.Length];
			for (int n = 0; n < items.Length; n++)
			{
				ItemProto.itemIds[n] = items[n].ID;
			}
		}
		// Position of this item in the loaded array, or -1 if it is not there.
		this.index = Array.IndexOf<ItemProto>(items, this);
		this.description = ((this.Description == null) ? string.Empty : this.Description.Translate());
		// The numeric value of Type indexes typeNames, so the enum and the array must stay
		// aligned.
		this.typeString = ItemProto.typeNames[(int)this.Type].Translate();
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this.iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
		ModelProto modelProto = LDB.models.Select(this.ModelIndex);
		// Items without a model get PrefabDesc.none, so GetPropValue reads its fields without a
		// null check.
		this.prefabDesc = ((modelProto == null) ? PrefabDesc.none : modelProto.prefabDesc);
		this.recipes = new List<RecipeProto>();
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			for (int j = 0; j < dataArray[i].Results.Length; j++)
			{
				if (dataArray[i].Results[j] == this.ID)
				{
					this.recipes.Add(dataArray[i]);
					// handcraft keeps the first handcraft recipe found in array order.
					if (dataArray[i].Handcraft && this.handcraft == null)
					{
						this.handcraft = dataArray[i];
					}
				}
			}
		}
		// The first producing recipe counts as the main one; an item with none gets no produceFrom
		// and no preTech.
		this.maincraft = ((this.recipes.Count > 0) ? this.recipes[0] : null);
		this.produceFrom = ((this.maincraft == null) ? null : this.maincraft.madeFromString);
		this.preTech = null;
		if (this.maincraft != null)
		{
			TechProto[] dataArray2 = LDB.techs.dataArray;
			for (int k = 0; k < dataArray2.Length && this.preTech == null; k++)
			{
				// The first tech listing the main recipe among its unlocks wins, and the loop
				// stops there.
				if (Array.IndexOf<int>(dataArray2[k].UnlockRecipes, this.maincraft.ID) >= 0)
				{
					this.preTech = dataArray2[k];
				}
			}
		}
	}

	public string GetPropName(int index)
	{
		int num = this.DescFields[index];
		// Codes outside propNames give an empty label.
		if (num < 0 || num >= ItemProto.propNames.Length)
		{
			return string.Empty;
		}
		return ItemProto.propNames[num].Translate();
	}

	public string GetPropValue(int index, StringBuilder sb)
	{
		PrefabDesc prefabDesc = this.prefabDesc;
		switch (this.DescFields[index])
		{
		case 0:
			return ItemProto.WriteKMG(sb, this.HeatValue, "J");
		case 1:
			// Belt speed times 6 is shown as a per-second rate.
			return (prefabDesc.beltSpeed * 6).ToString() + "/s";
		case 2:
			// Energy per tick times 60 ticks gives the per-second figure shown in watts.
			return ItemProto.WriteKMG(sb, prefabDesc.workEnergyPerTick * 60L, "W");
		case 3:
			return ItemProto.WriteKMG(sb, prefabDesc.genEnergyPerTick * 60L, "W");
		case 4:
			// 10000 means 1x, so 15000 prints 1.5x.
			return ((double)prefabDesc.assemblerSpeed / 10000.0).ToString("0.##") + "x";
		case 5:
			return (prefabDesc.storageCol * prefabDesc.storageRow).ToString();
		default:
			return string.Empty;
		}
	}

	private static string WriteKMG(StringBuilder sb, long value, string unit)
	{
		// The shared builder is reset and padded with 9 spaces for the utility to write into. Trim
		// removes the leftover padding before the unit is appended.
		sb.Length = 0;
		sb.Append(' ', 9);
		StringBuilderUtility.WriteKMG(sb, 8, value, false);
		return sb.ToString().Trim() + unit;
	}
}
