/*
 * Describes one technology. In Preload it resolves its id lists into linked objects: prerequisite
 * and follow-up techs, required items and unlocked recipes, dropping any id that LDB cannot find.
 * Preload reads LDB.techs, LDB.items and LDB.recipes, so those sets must be loaded before it runs.
 * UnlockFunctionText turns the parallel UnlockFunctions and UnlockValues arrays into display
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TechProto : Proto
{
	public string IconPath;

	public bool IsLabTech;

	public int[] PreTechs = new int[0];

	public int[] PreTechsImplicit = new int[0];

	public int[] Items = new int[0];

	public int[] ItemPoints = new int[0];

	public int Level;

	public int MaxLevel;

	public long HashNeeded;

	public int[] UnlockRecipes = new int[0];

	public int[] UnlockFunctions = new int[0];

	public double[] UnlockValues = new double[0];

	public int[] AddItems = new int[0];

	public int[] AddItemCounts = new int[0];

	public string Description;

	public string Conclusion;

	public bool Published = true;

	public Vector2 Position;

	public Sprite iconSprite;

	public string description;

	public string conclusion;

	public string nameAndLevel;

	public int page;

	public TechProto[] preTechArray;

	public TechProto[] postTechArray;

	public ItemProto[] itemArray;

	public RecipeProto[] unlockRecipeArray;

	/// <summary>
	/// Holds translation keys indexed by UnlockFunctions value. An empty slot marks an index that
	/// UnlockFunctionText skips entirely.
	/// </summary>
	public static string[] unlockFunctionNames = new string[]
	{
		"",
		"机甲核心能量",
		"驱动引擎等级",
		"宇宙探索等级",
		"戴森球系统",
		"物流运输船曲速",
		"机甲航行速度",
		"", "", "", "", "", "", "", "",
		"太阳帆寿命",
		"太阳帆能量损失",
		"电离层利用",
		"分拣器货物堆叠",
		"",
		"采矿消耗",
		"采矿速度",
		"研究速度"
	};

	public override void Preload()
	{
		base.Preload();
		// A null source text becomes empty, so description and conclusion are never null after
		// Preload.
		this.description = ((this.Description == null) ? string.Empty : this.Description.Translate());
		this.conclusion = ((this.Conclusion == null) ? string.Empty : this.Conclusion.Translate());
		this.nameAndLevel = this.name;
		this.page = ((this.ID < 2000) ? 0 : 1);
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this.iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
		List<TechProto> list = new List<TechProto>();
		// Unknown prerequisite ids are dropped, so preTechArray can be shorter than PreTechs.
		for (int i = 0; i < this.PreTechs.Length; i++)
		{
			TechProto techProto = LDB.techs.Select(this.PreTechs[i]);
			if (techProto != null)
			{
				list.Add(techProto);
			}
		}
		this.preTechArray = list.ToArray();
		list.Clear();
		// Follow-up techs are found by scanning every tech for this ID in its PreTechs. Only
		// explicit PreTechs count; PreTechsImplicit is not checked.
		TechProto[] dataArray = LDB.techs.dataArray;
		for (int j = 0; j < dataArray.Length; j++)
		{
			if (Array.IndexOf<int>(dataArray[j].PreTechs, this.ID) >= 0)
			{
				list.Add(dataArray[j]);
			}
		}
		this.postTechArray = list.ToArray();
		List<ItemProto> list2 = new List<ItemProto>();
		// Unknown item ids are dropped, so itemArray can be shorter than Items and its indices
		// need not line up with ItemPoints.
		for (int k = 0; k < this.Items.Length; k++)
		{
			ItemProto itemProto = LDB.items.Select(this.Items[k]);
			if (itemProto != null)
			{
				list2.Add(itemProto);
			}
		}
		this.itemArray = list2.ToArray();
		List<RecipeProto> list3 = new List<RecipeProto>();
		for (int l = 0; l < this.UnlockRecipes.Length; l++)
		{
			RecipeProto recipeProto = LDB.recipes.Select(this.UnlockRecipes[l]);
			if (recipeProto != null)
			{
				list3.Add(recipeProto);
			}
		}
		this.unlockRecipeArray = list3.ToArray();
	}

	public long GetHashNeeded(int level)
	{
		return this.HashNeeded;
	}

	public string UnlockFunctionText(StringBuilder sb)
	{
		// Clears the caller's builder first. The result is taken with ToString, so sb can be
		// reused afterwards.
		sb.Length = 0;
		for (int i = 0; i < this.UnlockFunctions.Length; i++)
		{
			int func = this.UnlockFunctions[i];
			// Out-of-range indices and empty names are skipped, and no line break is written for
			// them.
			if (func < 0 || func >= TechProto.unlockFunctionNames.Length || TechProto.unlockFunctionNames[func].Length == 0)
			{
				continue;
			}
			// A function with no matching value shows 0.
			double value = (i < this.UnlockValues.Length) ? this.UnlockValues[i] : 0.0;
			if (sb.Length > 0)
			{
				sb.Append("\r\n");
			}
			sb.Append(TechProto.unlockFunctionNames[func].Translate());
			// Indices 2 and 3 show a whole number ("name 3"). Indices 16 and 20 show a factor
			// ("name x1.5"). Indices 4, 5 and 17 show the name alone. All other indices show an
			// increase ("name +0.25").
			if (func == 2 || func == 3)
			{
				sb.Append(" ");
				sb.Append(value.ToString("0"));
			}
			else if (func == 16 || func == 20)
			{
				sb.Append(" x");
				sb.Append(value.ToString("0.##"));
			}
			else if (func != 4 && func != 5 && func != 17)
			{
				sb.Append(" +");
				sb.Append(value.ToString("0.##"));
			}
		}
		return sb.ToString();
	}
}
