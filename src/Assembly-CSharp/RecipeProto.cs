/*
 * Holds recipe data loaded as a Proto. Inputs and outputs are paired arrays of item ids and
 * counts. Preload fills the display fields: the translated description, the translated name of the
 * facility type that makes the recipe, and the icon sprite.
 */
using System;
using UnityEngine;

public class RecipeProto : Proto
{
	public ERecipeType Type;

	public bool Explicit;

	public bool Handcraft;

	public int TimeSpend;

	public int[] Items = new int[0];

	public int[] ItemCounts = new int[0];

	public int[] Results = new int[0];

	public int[] ResultCounts = new int[0];

	public string IconPath;

	public string Description;

	public string description;

	public string madeFromString;

	public Sprite iconSprite;

	/// <summary>
	/// Indexed by the integer value of Type, and Preload translates the matching entry.
	/// </summary>
	public static string[] madeFromNames = new string[]
	{
		"无",
		"冶炼设备",
		"化工设备",
		"精炼设备",
		"制造台",
		"粒子对撞机",
		"能量交换器",
		"射线接收站",
		"分馏设备"
	};

	public override void Preload()
	{
		base.Preload();
		// A null Description gives an empty string rather than null.
		this.description = ((this.Description == null) ? string.Empty : this.Description.Translate());
		int type = (int)this.Type;
		// Any type outside the table, negative or past its end, gets one fixed fallback key
		// instead of an index error.
		if (type >= 0 && type < RecipeProto.madeFromNames.Length)
		{
			this.madeFromString = RecipeProto.madeFromNames[type].Translate();
		}
		else
		{
			this.madeFromString = "研究设备".Translate();
		}
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this.iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
	}
}
