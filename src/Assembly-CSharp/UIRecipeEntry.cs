/*
 * Writes a recipe as one line: inputs, an arrow, outputs with counts, and the craft time.
 * TimeSpend is divided by 60 and printed with at most two decimals, so 90 shows as 1.5s. Nothing
 * changes if the text field or the recipe is null.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIRecipeEntry : MonoBehaviour
{
	public void SetRecipe(RecipeProto recipe)
	{
		if (this.recipeText == null || recipe == null)
		{
			return;
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < recipe.Items.Length; i++)
		{
			stringBuilder.Append((i > 0) ? " + " : string.Empty).Append(LDB.ItemName(recipe.Items[i])).Append(" x").Append(recipe.ItemCounts[i]);
		}
		stringBuilder.Append(" -> ");
		for (int j = 0; j < recipe.Results.Length; j++)
		{
			stringBuilder.Append((j > 0) ? " + " : string.Empty).Append(LDB.ItemName(recipe.Results[j])).Append(" x").Append(recipe.ResultCounts[j]);
		}
		stringBuilder.Append("  ").Append(((float)recipe.TimeSpend / 60f).ToString("0.##")).Append("s");
		this.recipeText.text = stringBuilder.ToString();
	}

	public RectTransform rectTrans;

	public Text recipeText;
}
