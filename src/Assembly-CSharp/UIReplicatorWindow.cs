/*
 * Uses the picker's grid helpers to fill a 48-cell grid with hand-craftable unlocked recipes on
 * open and upload their icon indices to the image's GPU buffer. Each update first takes a focus
 * request from the in-game UI. It then rebuilds the texts for the selected recipe, or clears them
 * when that recipe is not in the grid. Multipliers are kept per recipe ID, default to 1 and stay
 * within 1..10.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The mecha's replicator window: the unlocked hand-craft recipes in a box of icons; the one clicked shows its inputs (what the package holds of
// each and what its multiplier takes), and the make button gives the forge that many of it. The multiplier chosen for each recipe is kept with the save.
public class UIReplicatorWindow : ManualBehaviour
{
	private const int colCount = 12;

	private const int rowCount = 4;

	protected override void _OnCreate()
	{
		this.indexArray = new uint[colCount * rowCount];
		this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
		this.protoArray = new RecipeProto[colCount * rowCount];
		this.recipeImage.material.SetBuffer("_IndexBuffer", this.indexBuffer);
	}

	protected override void _OnDestroy()
	{
		this.indexBuffer.Release();
		this.indexBuffer = null;
	}

	protected override void _OnOpen()
	{
		this.recipeImage.texture = GameMain.iconSet.texture;
		UIRecipePicker.FillGrid(this.indexArray, this.protoArray, recipe => recipe.Handcraft);
		this.indexBuffer.SetData(this.indexArray);
		base.transform.SetAsLastSibling();
	}

	protected override void _OnUpdate()
	{
		UIGame uiGame = UIRoot.instance.uiGame;
		if (uiGame.replicateFocusItemId > 0)
		{
			RecipeProto handcraft = LDB.items.Select(uiGame.replicateFocusItemId).handcraft;
			// The focused item's hand-craft recipe is taken only if it is in the grid; otherwise
			// the selection stays. The request is consumed either way.
			this.selectedRecipe = (Array.IndexOf<RecipeProto>(this.protoArray, handcraft) >= 0) ? handcraft : this.selectedRecipe;
			uiGame.replicateFocusItemId = 0;
		}
		// A selected recipe that is no longer in the grid stays selected, but the frame is hidden
		// and the texts are cleared.
		int num = (this.selectedRecipe == null) ? -1 : Array.IndexOf<RecipeProto>(this.protoArray, this.selectedRecipe);
		this.selImage.gameObject.SetActive(num >= 0);
		if (num < 0)
		{
			this.nameText.text = string.Empty;
			this.inputText.text = string.Empty;
			this.multiValueText.text = string.Empty;
			return;
		}
		this.selImage.rectTransform.anchoredPosition = UIRecipePicker.CellPosition(num);
		int multiplier = this.multiplier;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < this.selectedRecipe.Items.Length; i++)
		{
			// Each line shows the item name, the amount in the package, and the amount needed;
			// with ItemCounts 2, multiplier 3 and 5 held, it reads "5 / 6".
			stringBuilder.Append(LDB.items.Select(this.selectedRecipe.Items[i]).name + "  " + GameMain.mainPlayer.package.GetItemCount(this.selectedRecipe.Items[i]).ToString() + " / " + (this.selectedRecipe.ItemCounts[i] * multiplier).ToString() + "\r\n");
		}
		this.nameText.text = this.selectedRecipe.name;
		this.inputText.text = stringBuilder.ToString();
		this.multiValueText.text = "x " + multiplier.ToString();
	}

	private int multiplier
	{
		get
		{
			int result;
			// Read only with a recipe selected; a recipe whose multiplier was never changed reads
			// 1.
			return this.multipliers.TryGetValue(this.selectedRecipe.ID, out result) ? result : 1;
		}
	}

	public void OnRecipeMouseDown(BaseEventData evtData)
	{
		int num = UIRecipePicker.CellUnderMouse(this.recipeImage, this.protoArray);
		if (num >= 0)
		{
			this.selectedRecipe = this.protoArray[num];
		}
	}

	public void OnMultiplierButtonClick(int change)
	{
		if (this.selectedRecipe != null)
		{
			// Multiplier 9 with change +3 stores 10; multiplier 1 with change -1 stays at 1.
			this.multipliers[this.selectedRecipe.ID] = Mathf.Clamp(this.multiplier + change, 1, 10);
		}
	}

	public void OnOkButtonClick()
	{
		// The multiplier is passed as the task count, and a false result from AddTask shows the
		// shortage tip.
		if (this.selectedRecipe != null && !GameMain.mainPlayer.mecha.forge.AddTask(this.selectedRecipe.ID, this.multiplier))
		{
			UIRealtimeTip.Popup("物品不足".Translate(), true, 0);
		}
	}

	public RawImage recipeImage;

	public Image selImage;

	public Text nameText;

	public Text inputText;

	public Text multiValueText;

	public Dictionary<int, int> multipliers = new Dictionary<int, int>();

	private uint[] indexArray;

	private RecipeProto[] protoArray;

	private ComputeBuffer indexBuffer;

	private RecipeProto selectedRecipe;
}
