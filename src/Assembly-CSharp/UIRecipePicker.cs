/*
 * Popup opens the single picker owned by the in-game UI with a callback and a type filter. It
 * answers null at once if the picker is missing, not initialized or already open. On open,
 * FillGrid loads up to 84 matching unlocked recipes into a proto array and a parallel array of
 * icon indices, and the indices are copied into a GPU buffer read by the icon image's material.
 * Each update finds the hovered cell, and a pointer-down on a filled cell stores that recipe and
 * closes the picker. Closing hands the stored recipe, or null, to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The recipe picker: the unlocked recipes of one type in a grid of icons; a click on one returns it.
public class UIRecipePicker : ManualBehaviour
{
	private const int colCount = 12;

	private const int rowCount = 7;

	private const int kGridSize = 46;

	public static void Popup(Vector2 pos, Action<RecipeProto> _onReturn, ERecipeType _filter)
	{
		UIRecipePicker recipePicker = (UIRoot.instance == null) ? null : UIRoot.instance.uiGame.recipePicker;
		if (recipePicker == null || !recipePicker.inited || recipePicker.active)
		{
			if (_onReturn != null)
			{
				_onReturn(null);
			}
			return;
		}
		recipePicker.onReturn = _onReturn;
		recipePicker.filter = _filter;
		recipePicker._Open();
		recipePicker.pickerTrans.anchoredPosition = pos;
	}

	public static void Close()
	{
		if (UIRecipePicker.isOpened)
		{
			UIRoot.instance.uiGame.recipePicker._Close();
		}
	}

	public static bool isOpened
	{
		get
		{
			return UIRoot.instance != null && UIRoot.instance.uiGame.recipePicker != null && UIRoot.instance.uiGame.recipePicker.active;
		}
	}

	protected override void _OnCreate()
	{
		this.indexArray = new uint[colCount * rowCount];
		// One 4-byte element per cell, matching the uint entries of indexArray.
		this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
		this.protoArray = new RecipeProto[colCount * rowCount];
		EventTrigger eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(this.OnBoxMouseDown));
		eventTrigger.triggers.Add(entry);
		// The buffer is bound to the material once; later opens only replace its contents.
		this.iconImage.material.SetBuffer("_IndexBuffer", this.indexBuffer);
	}

	protected override void _OnDestroy()
	{
		// A ComputeBuffer holds native GPU memory and has to be released explicitly.
		this.indexBuffer.Release();
		this.indexBuffer = null;
	}

	protected override void _OnOpen()
	{
		this.iconImage.texture = GameMain.iconSet.texture;
		// A filter of ERecipeType.None accepts every recipe type.
		UIRecipePicker.FillGrid(this.indexArray, this.protoArray, recipe => this.filter == ERecipeType.None || recipe.Type == this.filter);
		this.indexBuffer.SetData(this.indexArray);
		// Cleared so that closing without a click returns null.
		this.selectedProto = null;
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		// The callback is taken and cleared before it is invoked, so a later close does not call
		// it again.
		Action<RecipeProto> action = this.onReturn;
		this.onReturn = null;
		if (action != null)
		{
			action(this.selectedProto);
		}
		this.selectedProto = null;
	}

	protected override void _OnUpdate()
	{
		this.hoveredIndex = UIRecipePicker.CellUnderMouse(this.iconImage, this.protoArray);
		this.selImage.gameObject.SetActive(this.hoveredIndex >= 0);
		if (this.hoveredIndex >= 0)
		{
			this.selImage.rectTransform.anchoredPosition = UIRecipePicker.CellPosition(this.hoveredIndex);
			this.nameText.text = this.protoArray[this.hoveredIndex].name;
		}
	}

	// a grid of recipe icons (the picker's, the replicator's): the unlocked recipes that match, in the table's order
	public static void FillGrid(uint[] indexArray, RecipeProto[] protoArray, Func<RecipeProto, bool> match)
	{
		// Clearing first leaves every cell past the last match with a null proto and a zero index.
		Array.Clear(indexArray, 0, indexArray.Length);
		Array.Clear(protoArray, 0, protoArray.Length);
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		int num = 0;
		// Stops once the grid is full, so any further matches are left out.
		for (int i = 0; i < dataArray.Length && num < protoArray.Length; i++)
		{
			if (match(dataArray[i]) && GameMain.history.RecipeUnlocked(dataArray[i].ID))
			{
				indexArray[num] = GameMain.iconSet.recipeIconIndex[dataArray[i].ID];
				protoArray[num++] = dataArray[i];
			}
		}
	}

	// the grid's cell under the mouse that holds a recipe, or -1
	public static int CellUnderMouse(RawImage image, RecipeProto[] protoArray)
	{
		Vector2 vector;
		if (UIRoot.ScreenPointIntoRect(Input.mousePosition, image.rectTransform, out vector))
		{
			// Treats the local origin as the grid's top-left corner, with rows counted down
			// through -y. With 46-unit cells, the point (100, -50) is column 2, row 1, index 14.
			int num = Mathf.FloorToInt(vector.x / kGridSize);
			int num2 = Mathf.FloorToInt(-vector.y / kGridSize);
			// The column bound guards the right edge, the array bound guards the bottom, and empty
			// cells fall through to -1.
			if (num >= 0 && num2 >= 0 && num < colCount && num + num2 * colCount < protoArray.Length && protoArray[num + num2 * colCount] != null)
			{
				return num + num2 * colCount;
			}
		}
		return -1;
	}

	// where the selection frame of a cell stands in the grid
	public static Vector2 CellPosition(int index)
	{
		// Index 14 gives (2*46 - 1, -46 + 1) = (91, -45), putting the frame one unit left of and
		// above the cell.
		return new Vector2((float)(index % colCount * kGridSize - 1), (float)(-(index / colCount) * kGridSize + 1));
	}

	private void OnBoxMouseDown(BaseEventData evtData)
	{
		if (this.hoveredIndex >= 0)
		{
			this.selectedProto = this.protoArray[this.hoveredIndex];
			VFInput.UseRtsConfirm();
			base._Close();
		}
	}

	public RectTransform pickerTrans;

	public RawImage iconImage;

	public Image selImage;

	public Text nameText;

	public Action<RecipeProto> onReturn;

	private ERecipeType filter;

	private uint[] indexArray;

	private RecipeProto[] protoArray;

	private ComputeBuffer indexBuffer;

	private RecipeProto selectedProto;

	/// <summary>
	/// -1 means no cell is hovered; the mouse-down handler relies on the value from the last
	/// update.
	/// </summary>
	private int hoveredIndex = -1;
}
