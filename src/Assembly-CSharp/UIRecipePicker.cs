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
		this.indexBuffer = new ComputeBuffer(this.indexArray.Length, 4);
		this.protoArray = new RecipeProto[colCount * rowCount];
		EventTrigger eventTrigger = this.iconImage.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(this.OnBoxMouseDown));
		eventTrigger.triggers.Add(entry);
		this.iconImage.material.SetBuffer("_IndexBuffer", this.indexBuffer);
	}

	protected override void _OnDestroy()
	{
		this.indexBuffer.Release();
		this.indexBuffer = null;
	}

	protected override void _OnOpen()
	{
		Array.Clear(this.indexArray, 0, this.indexArray.Length);
		Array.Clear(this.protoArray, 0, this.protoArray.Length);
		this.iconImage.texture = GameMain.iconSet.texture;
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		int num = 0;
		for (int i = 0; i < dataArray.Length && num < this.protoArray.Length; i++)
		{
			if ((this.filter == ERecipeType.None || dataArray[i].Type == this.filter) && GameMain.history.RecipeUnlocked(dataArray[i].ID))
			{
				this.indexArray[num] = GameMain.iconSet.recipeIconIndex[dataArray[i].ID];
				this.protoArray[num++] = dataArray[i];
			}
		}
		this.indexBuffer.SetData(this.indexArray);
		this.selectedProto = null;
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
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
		this.hoveredIndex = -1;
		Vector2 vector;
		if (UIRoot.ScreenPointIntoRect(Input.mousePosition, this.iconImage.rectTransform, out vector))
		{
			int num = Mathf.FloorToInt(vector.x / kGridSize);
			int num2 = Mathf.FloorToInt(-vector.y / kGridSize);
			if (num >= 0 && num2 >= 0 && num < colCount && num2 < rowCount && this.protoArray[num + num2 * colCount] != null)
			{
				this.hoveredIndex = num + num2 * colCount;
			}
		}
		this.selImage.gameObject.SetActive(this.hoveredIndex >= 0);
		if (this.hoveredIndex >= 0)
		{
			this.selImage.rectTransform.anchoredPosition = new Vector2((float)(this.hoveredIndex % colCount * kGridSize - 1), (float)(-(this.hoveredIndex / colCount) * kGridSize + 1));
			this.nameText.text = this.protoArray[this.hoveredIndex].name;
		}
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

	private int hoveredIndex = -1;
}
