/*
 * Draws a storage container as a grid of 50-pixel cells and turns mouse input on it into item
 * moves between the storage, the player's hand and another open grid. Cell contents are mirrored
 * into two uint arrays that are uploaded to compute buffers, which per-instance copies of the
 * background and icon materials read, while count labels are pooled Text objects. The
 * StorageComponent given to SetStorageData drives refreshes through its onStorageChange event,
 * which ends in OnStorageContentChanged. Every open grid registers in the static openedStorages
 * list, with a primary grid at the front, so shift and control clicks can pick a transfer target.
 * A right click opens the shared split window and records splitGrid, and the matching right-button
 * release in OnContentMouseUp takes the chosen amount.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class UIStorageGrid : ManualBehaviour
{
	#region Inspector Fields
	[SerializeField] private RectTransform rectTrans;
	[SerializeField] private RectTransform contentRect;
	/// <summary>
	/// Its material copy receives the per-cell state buffer and the storage bans value.
	/// </summary>
	[SerializeField] private Image		bgImage;
	/// <summary>
	/// Its material copy receives the per-cell icon index buffer and draws with the icon set
	/// texture.
	/// </summary>
	[SerializeField] private RawImage	iconImage;
	[SerializeField] private Text		prefabNumText;
	[SerializeField] private Color		numNormalColor;
	/// <summary>
	/// Used for filtered-storage counts below a twentieth of the stack size.
	/// </summary>
	[SerializeField] private Color		numLackColor;
	
	[SerializeField] private bool showTips = true;
	/// <summary>
	/// Seconds of continuous hover over one occupied cell before the item tip is shown.
	/// </summary>
	[SerializeField] private float showTipsDelay = 0.4f;
	[SerializeField] private int tipAnchor = 7;
	#endregion

	#region Public fields
	/// <summary>
	/// A primary grid is inserted at index 0 of openedStorages when opened, so it becomes the
	/// default transfer target of every other open grid.
	/// </summary>
	public bool primary;

	public int colCount = 10;
	/// <summary>
	/// Recomputed from the storage size in OnStorageSizeChanged, and set to 1 when no storage is
	/// attached.
	/// </summary>
	public int rowCount = 5;
	#endregion

	/// <summary>
	/// Pixel side of one cell, shared by layout, hit testing, label placement and tip placement.
	/// </summary>
	private const int kGridSize = 50;
	/// <summary>
	/// Added on each side of the rect, so 10 columns by 3 rows give a 504 by 154 size.
	/// </summary>
	private const int kPadding = 2;

	private Material iconImageMat;
	private Material bgImageMat;
	private uint[] iconIndexArray;
	/// <summary>
	/// Nonzero marks an occupied cell for the background shader; both arrays are indexed by cell
	/// and reach the GPU only through SetData.
	/// </summary>
	private uint[] stateArray;
	private ComputeBuffer iconIndexBuffer;
	private ComputeBuffer stateBuffer;
	private Text[] numTexts;
	/// <summary>
	/// Count last shown per cell, so non-filtered cells rebuild their label text only when the
	/// count changes.
	/// </summary>
	private int[] numbers;

	/// <summary>
	/// Caps the label pool and the numbers array, while the shader arrays hold 32 * 32 = 1024
	/// entries.
	/// </summary>
	const int kMaxGrid = 400;

	private StringBuilder strb = new StringBuilder("      ", 6);

	private StorageComponent storage;

	/// <summary>
	/// Shared by every instance and created by the first _OnCreate; transfers use it to find the
	/// grid on the other side.
	/// </summary>
	public static List<UIStorageGrid> openedStorages;	// [0] is main

	/// <summary>
	/// Hover timer; it is held at -1 while an item is in hand or the split window is open, so the
	/// first tip after that needs an extra second on top of showTipsDelay.
	/// </summary>
	private float mouseInTime;
	private UIItemTip tip;
	private bool multiSplit;
	private int mouseOnX = -1;
	/// <summary>
	/// Cell under the mouse that holds an item, or -1 for none.
	/// </summary>
	private int mouseOnY = -1;
	/// <summary>
	/// Cell the split window was opened for, or -1 when no split is pending; while set, further
	/// left and right clicks are ignored.
	/// </summary>
	private int splitGrid = -1;

	protected override void _OnCreate()
	{
		numTexts = new Text[kMaxGrid];
		numbers = new int[kMaxGrid];
		
		// Buffers are sized for 1024 cells no matter how big the storage is.
		iconIndexArray = new uint[32 * 32];
		iconIndexBuffer = new ComputeBuffer(iconIndexArray.Length, sizeof(uint));
		stateArray = new uint[32 * 32];
		stateBuffer = new ComputeBuffer(stateArray.Length, sizeof(uint));

		// Copies are made so buffers and vectors set on this grid do not change the shared
		// material other grids use.
		bgImageMat = Instantiate(bgImage.material);
		iconImageMat = Instantiate(iconImage.material);
		bgImageMat.SetBuffer("_StateBuffer", stateBuffer);
		iconImageMat.SetBuffer("_IndexBuffer", iconIndexBuffer);

		bgImage.material = bgImageMat;
		iconImage.material = iconImageMat;

		if(openedStorages == null)
		{
			openedStorages = new List<UIStorageGrid>();
		}
	}

	protected override void _OnDestroy()
	{
		if(tip != null)
		{
			Destroy(tip.gameObject);
			tip = null;
		}
		
		Destroy(bgImageMat);
		Destroy(iconImageMat);
		// ComputeBuffers hold GPU memory that garbage collection does not free, so they must be
		// released here to pair with their creation in _OnCreate.
		iconIndexBuffer.Release();
		stateBuffer.Release();
		
		numTexts = null;
		numbers = null;
		bgImageMat = null;
		iconImageMat = null;
		iconIndexArray = null;
		iconIndexBuffer = null;
		stateArray = null;
		stateBuffer = null;
	}

	protected override bool _OnInit () 
	{
		iconImage.texture = GameMain.iconSet.texture;

		// data that is not a StorageComponent reaches SetStorageData as null, and init then
		// reports failure only if data itself is null.
		SetStorageData(data as StorageComponent);

		return data != null;
	}

	protected override void _OnFree ()
	{
		SetStorageData(null);
	}

	protected override void _OnOpen()
	{
		if(primary)
		{
			openedStorages.Insert(0, this);
		}
		else
		{
			openedStorages.Add(this);
		}
		
	}

	protected override void _OnClose()
	{
		if(tip != null)
		{
			tip.gameObject.SetActive(false);
		}

		// Removing the grid first means transfers from the remaining grids no longer pick it as a
		// target.
		openedStorages.Remove(this);

		if(UIRoot.instance != null)
		{
			UIRoot.instance.uiGame.CloseGridSplit();
		}
		splitGrid = -1;
		multiSplit = false;
		
		mouseInTime = 0f;
		// Clears the hover cell and releases VFInput.mouseInStorage before the storage is
		// detached.
		OnContentMouseExit(null);
		SetStorageData(null);
	}

	protected override void _OnUpdate()
	{
		if(showTips)
		{
			int mouseInX = -1, mouseInY = -1;

			// With an item in hand or a split in progress the hover cell stays -1, which hides any
			// tip.
			if(GameMain.mainPlayer.inhandItemId > 0)
			{
				mouseInTime = -1f;
			}
			else	//unnecessary. but keep these.
			if(UIRoot.instance.uiGame.gridSplit.active)
			{
				mouseInTime = -1f;
			}
			else
			if(VFInput.mouseInStorage == this)
			{
				Vector2 localPos = Vector2.zero;

				// The local point has x growing right and y negative downward from the top-left
				// corner, hence the negated y.
				if(UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out localPos))
				{
					// For example localPos (123, -77) gives column 2 and row 1.
					mouseInX = Mathf.FloorToInt(localPos.x / kGridSize);
					mouseInY = Mathf.FloorToInt(-localPos.y / kGridSize);

					if(mouseInX < 0 || mouseInX >= colCount)
					{
						mouseInX = -1;
						mouseInY = -1;
					}
					else
					if(mouseInY < 0 || mouseInY >= rowCount)
					{
						mouseInX = -1;
						mouseInY = -1;
					}
					else
					{
						// Offsets within the cell; for (123, -77) they are 23 and 27, inside the
						// cell.
						int paddedX = (int)localPos.x - (mouseInX * kGridSize);
						int paddedY = (int)-localPos.y - (mouseInY * kGridSize);

						// Points within 3 pixels of a cell edge fall in the gap between cells and
						// count as no cell.
						if(paddedX <= 3 || paddedY <= 3 || paddedX >= 47 || paddedY >= 47)
						{
							mouseInX = -1;
							mouseInY = -1;
						}
					}				
				}
			}


			if(mouseOnX != mouseInX || mouseOnY != mouseInY)
			{
				mouseOnX = mouseInX;
				mouseOnY = mouseInY;

				// Moving to another cell restarts a running timer, but a negative timer is left as
				// it is.
				if(mouseInTime > 0)
				{
					mouseInTime = 0;
				}
			}

			int showingItemId = 0;
			if(mouseOnX >= 0 && mouseOnY >= 0)
			{
				// Row-major index; column 2, row 1 with 10 columns is cell 12.
				int index = mouseOnX + mouseOnY * colCount;
				showingItemId = this.storage.grids[index].itemId;
			}
			// An empty cell counts as no hover, so no tip is shown for it.
			if(showingItemId == 0)
			{
				mouseOnX = -1;
				mouseOnY = -1;
			}

			if(mouseOnX >= 0 && mouseOnY >= 0)
			{
				mouseInTime += Time.deltaTime;
				if(mouseInTime > showTipsDelay)
				{
					// The tip is created once, placed under contentRect just below the cell's left
					// edge, and reused afterwards.
					if(tip == null)
					{
						tip = UIItemTip.Create(
							showingItemId,
							tipAnchor,
							new Vector2(mouseInX * kGridSize + 15, -mouseInY * kGridSize - kGridSize),
							contentRect
						);
					}

					// A hidden tip is always refreshed when shown again; a visible one only when
					// the hovered item changes.
					if(!tip.gameObject.activeSelf)
					{
						tip.gameObject.SetActive(true);
						tip.SetTip(showingItemId,
							tipAnchor,
							new Vector2(mouseInX * kGridSize + 15, -mouseInY * kGridSize - kGridSize),
							contentRect
						);
					}
					else
					if(tip.showingItemId != showingItemId)
					{
						tip.SetTip(showingItemId,
							tipAnchor,
							new Vector2(mouseInX * kGridSize + 15, -mouseInY * kGridSize - kGridSize),
							contentRect
						);
					}

				}
			}
			else
			{
				#region
				if(mouseInTime > 0)
				{
					mouseInTime = 0;
				}
				#endregion

				if(tip != null)
				{
					// Zeroing showingItemId forces the next SetTip even if the same item is
					// hovered again.
					tip.showingItemId = 0;
					tip.gameObject.SetActive(false);
				}
			}
		}


		// Runs every frame even when tips are off, so the bans shader value follows the storage.
		SetStorageBansDisplay();
		
	}

	/// <summary>
	/// Losing focus abandons any split, since the right-button release that would finish it may
	/// never arrive.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if(!focus)
		{
			if(UIRoot.instance != null)
			{
				UIRoot.instance.uiGame.CloseGridSplit();
			}
			splitGrid = -1;
			multiSplit = false;
			
			mouseInTime = 0f;
			OnContentMouseExit(null);
		}
	}

	private void SetStorageBansDisplay()
	{
		if(bgImageMat != null)
		{
			// Storages with id 0 or below show no bans.
			if(storage != null && storage.id > 0)
			{
				bgImageMat.SetFloat("_Bans", (float)storage.bans);
			}
			else
			{
				bgImageMat.SetFloat("_Bans", 0f);
			}
		}
	}

	private void SetStorageData(StorageComponent _storage)
	{
		// The old storage is unsubscribed before the new one is subscribed, so change events from
		// a replaced storage no longer reach this grid.
		if(_storage != storage)
		{
			if(storage != null)
			{
				storage.onStorageChange -= OnStorageContentChanged;
			}
			storage = _storage;
			if(storage != null)
			{
				storage.onStorageChange += OnStorageContentChanged;
			}

			OnStorageDataChanged();		
		}
	}

	private void SetRectSize()
	{
		if(rectTrans != null)
		{
			rectTrans.sizeDelta = new Vector2(colCount * kGridSize + kPadding*2, rowCount * kGridSize + kPadding*2);
		
			// The materials exist only after _OnCreate, so in edit mode just the rect is resized.
			if(Application.isPlaying)
			{
				Vector4 grid = new Vector4(colCount, rowCount, 0.04f, 0.04f);

				bgImageMat.SetVector("_Grid", grid);

				iconImageMat.SetVector("_Grid", grid);

				Vector4 rect = new Vector4(0.1f, 0.1f, 1.25f, 1.25f);
				iconImageMat.SetVector("_Rect", rect);
			}
		}
	}

	/// <summary>
	/// Label objects are created once per slot and reused; repositioning runs each time because
	/// placement depends on colCount.
	/// </summary>
	private void CreateGridGraphic(int index)
	{
		if(numTexts[index] == null)
		{
			numTexts[index] = Instantiate(prefabNumText, rectTrans);
		}

		RepositionGridGraphic(index);
	}

	private void ActiveGridGraphic(int index)
	{
		if(!numTexts[index].gameObject.activeSelf)
		{
			numTexts[index].gameObject.SetActive(true);
		}
	}

	private void DeactiveGridGraphic(int index)
	{
		//恰好要删除的时候active，会导致发光材质发出弱光。先隐藏再删除
		if(numTexts[index].gameObject.activeSelf)
		{
			numTexts[index].text = string.Empty;
			numTexts[index].gameObject.SetActive(false);
		}
		
		// Zeroing the stored count makes a refilled cell rebuild its label.
		numbers[index] = 0;

		stateArray[index] = 0;
		iconIndexArray[index] = 0;
	}

	private void DeactiveAllGridGraphics()
	{
		// Hides all 400 slots, not just the current cells, so labels left from a larger storage
		// disappear.
		for(int i=0;i<kMaxGrid;i++)
		{
			if(numTexts[i] != null && numTexts[i].gameObject.activeSelf)
			{
				numTexts[i].text = string.Empty;
				numTexts[i].gameObject.SetActive(false);
			}
		}

		Array.Clear(numbers, 0, kMaxGrid);

		Array.Clear(stateArray, 0, stateArray.Length);
		Array.Clear(iconIndexArray, 0, iconIndexArray.Length);
	}

	private void RepositionGridGraphic(int index)
	{
		int x = index % colCount;
		int y = index / colCount;

		// Labels sit 16 pixels above a cell's bottom edge: cell 12 with 10 columns is placed at
		// (100, -84).
		numTexts[index].rectTransform.anchoredPosition = new Vector2(x*kGridSize, y*-kGridSize - kGridSize + 16);
	}

	public void OnStorageDataChanged()
	{
		//remember clear
		Array.Clear(stateArray, 0, stateArray.Length);
		// Buffers are cleared and rebound before resizing so icons from the previous storage are
		// not drawn for the new one.
		stateBuffer.SetData(stateArray);
		bgImageMat.SetBuffer("_StateBuffer", stateBuffer);
		Array.Clear(iconIndexArray, 0, iconIndexArray.Length);
		iconIndexBuffer.SetData(iconIndexArray);
		iconImageMat.SetBuffer("_IndexBuffer", iconIndexBuffer);

		OnStorageSizeChanged();
	}

	public void OnStorageSizeChanged()
	{
		if(storage == null)
		{
			rowCount = 1;
		}
		else
		{
			// Rounds up to whole rows: size 25 or 30 with 10 columns gives 3; size 0 gives (-1)/10
			// + 1 = 1 because integer division truncates.
			rowCount = (storage.size - 1)/colCount + 1;
		}
		SetRectSize();

		DeactiveAllGridGraphics();

		// Every cell of the new layout gets a label slot before the contents are filled in.
		for(int i=0;i<colCount*rowCount;i++)
		{
			CreateGridGraphic(i);
		}

		OnStorageContentChanged();
	}

	/// <summary>
	/// Also the onStorageChange handler; with no storage there is nothing to draw.
	/// </summary>
	public void OnStorageContentChanged()
	{
		if(storage == null)
		{
			return;
		}
		
		//已经保证了当前rowCount是足够容纳新格数的
		int newRowCount = 1;
		newRowCount = (storage.size - 1)/colCount + 1;
		// The nested call ends in this method again, where the row count now matches, so the
		// recursion stops after one level.
		if(newRowCount != rowCount)
		{
			OnStorageSizeChanged();
		}

		var grids = storage.grids;

		// Only cells below storage.size are updated; the rest stay cleared from the last size
		// change.
		for(int i=0;i<storage.size;i++)
		{
			if(grids[i].itemId > 0)
			{
				ActiveGridGraphic(i);

				iconIndexArray[i] = GameMain.iconSet.itemIconIndex[grids[i].itemId];
				stateArray[i] = 1;

				bool numChanged = numbers[i] != grids[i].count;
				numbers[i] = grids[i].count;

				if(storage.type == EStorageType.Filtered)
				{
					//不压缩，直接显示
					numTexts[i].text = grids[i].count.ToString();
					// With stackSize 100 the threshold is 5; a stackSize below 20 gives a
					// threshold of 0, so the normal color always applies.
					if(grids[i].count>=grids[i].stackSize / 20)
					{
						numTexts[i].color = numNormalColor;
					}
					else
					{
						numTexts[i].color = numLackColor;
					}
				}
				else if(numChanged)
				{
					//存储物品，使用压缩
					if(grids[i].stackSize > 1)
					{
						// The shared builder is reused, which is why this runs only when the count
						// changed.
						strb.WriteKMG(5, grids[i].count);
						numTexts[i].text = strb.ToString();
					}
					else
					{
						//数量恒为1无需显示
						numTexts[i].text = string.Empty;
					}
				}
			}
			else
			{
				iconIndexArray[i] = 0;
				stateArray[i] = 0;

				DeactiveGridGraphic(i);
			}
			
		}
		
		// One upload per refresh, after every cell has been written.
		iconIndexBuffer.SetData(iconIndexArray);
		stateBuffer.SetData(stateArray);
	}

	public void OnSort()
	{
		// Filtered storages keep their order because their cells carry per-cell filters.
		if(storage.type != EStorageType.Filtered)
		{
			storage.Sort(true);
		}		
	}

	public void OnContentMouseEnter(BaseEventData eventData)
	{
		mouseInTime = 0f;

		if(VFInput.mouseInStorage != this)
		{
			VFInput.mouseInStorage = this;
		}
	}

	public void OnContentMouseExit(BaseEventData eventData)
	{
		mouseInTime = 0f;
		mouseOnX = -1;
		mouseOnY = -1;

		if(VFInput.mouseInStorage == this)
		{
			VFInput.mouseInStorage = null;
		}

		// Outside the GUI the shared hover owner is dropped even when it belongs to another grid.
		if(!VFInput.onGUI)
		{
			VFInput.mouseInStorage = null;
		}
	}

	public void OnContentMouseDown(BaseEventData eventData)
	{
		if(GameMain.mainPlayer == null)
		{
			return;
		}

		Vector2 localPos = Vector2.zero;

		if(UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out localPos))
		{
			int xOn = Mathf.FloorToInt(localPos.x / kGridSize);
			int yOn = Mathf.FloorToInt(-localPos.y / kGridSize);

			// Unlike hover, clicks skip the 3-pixel border test, so a click on a cell edge still
			// selects that cell.
			if(xOn < 0 || xOn >= colCount) return;
			if(yOn < 0 || yOn >= rowCount) return;

			int grid = xOn + yOn * colCount;

			PointerEventData ped = eventData as PointerEventData;

			if(ped != null)
			{
				OnGridMouseDown(grid, (int)ped.button, VFInput.shift, VFInput.control, GameMain.mainPlayer);
			}
		}
	}

	public void OnContentMouseUp(BaseEventData eventData)
	{
		if(GameMain.mainPlayer == null)
		{
			return;
		}

		PointerEventData ped = eventData as PointerEventData;

		// A right-button release first finishes a pending split, before the release position is
		// mapped to a cell.
		if(splitGrid >= 0 && ped.button == PointerEventData.InputButton.Right)
		{
			OnGridSplitMouseUp(GameMain.mainPlayer);
		}
		
		Vector2 localPos = Vector2.zero;

		if(UIRoot.ScreenPointIntoRect(Input.mousePosition, contentRect, out localPos))
		{
			int xOn = Mathf.FloorToInt(localPos.x / kGridSize);
			int yOn = Mathf.FloorToInt(-localPos.y / kGridSize);

			if(xOn < 0 || xOn >= colCount) return;
			if(yOn < 0 || yOn >= rowCount) return;

			int grid = xOn + yOn * colCount;
			
			if(ped != null)
			{
				OnGridMouseUp(grid, (int)ped.button, VFInput.shift, VFInput.control, GameMain.mainPlayer);
			}
		}
	}

	/// <summary>
	/// From the front grid this returns the second one, from any other grid the front one, and null
	/// when only one grid is open.
	/// </summary>
	private UIStorageGrid GetOtherStorageGrid()
	{
		UIStorageGrid otherStorage = null;
		Assert.Positive(openedStorages.Count);
		if(openedStorages.Count > 1)
		{
			int index = openedStorages.IndexOf(this);
			Assert.True(index >= 0);
			if(index == 0)
			{
				index = 1;
			}
			else
			{
				index = 0;
			}

			otherStorage = openedStorages[index];
		}
		Assert.True(otherStorage != this);
		if(otherStorage == this)
		{
			otherStorage = null;
		}
		
		return otherStorage;
	}

	/// <summary>
	/// From the front grid it picks the first later grid that is a fuel storage when the item has a
	/// heat value, or a filtered storage with a cell filter equal to the item; otherwise it falls
	/// back to index 1.
	/// </summary>
	private UIStorageGrid GetOtherStorageGrid(int itemId)
	{
		UIStorageGrid otherStorage = null;
		Assert.Positive(openedStorages.Count);
		if(openedStorages.Count > 1)
		{
			int index = openedStorages.IndexOf(this);
			Assert.True(index >= 0);
			if(index == 0)
			{
				index = 1;
				
				//依据物品类型判断应该跳转的Storage
				ItemProto itemProto = LDB.items.Select(itemId);
				if(itemProto != null)
				{
					for(int i=1;i<openedStorages.Count;i++)
					{
						if(openedStorages[i].storage.type == EStorageType.Fuel)
						{
							if(itemProto.HeatValue > 0)
							{
								index = i;
								break;
							}
						}
						else
						if(openedStorages[i].storage.type == EStorageType.Filtered)
						{
							bool filtered = false;
							for(int j=0;j<openedStorages[i].storage.grids.Length;j++)
							{
								if(openedStorages[i].storage.grids[j].filter == itemId)
								{
									index = i;
									filtered = true;
									break;
								}
							}
							if(filtered) break;
						}
					}
				}
			}
			else
			{
				index = 0;
			}

			otherStorage = openedStorages[index];
		}
		Assert.True(otherStorage != this);
		if(otherStorage == this)
		{
			otherStorage = null;
		}
		
		return otherStorage;
	}

	private void OnGridMouseDown(int grid, int button, bool shift, bool control, Player player)
	{
		//左键点击:
		//1. 手持物品清空时，拿起栏内物品
		//2. 手持物品非空时，用手持物品替换栏内物品
		if(button == 0)
		{
			//正在拆分物品
			if(splitGrid >= 0)
			{
				return;
			}

			//手持物品清空,拿起物品
			if(player.inhandItemId == 0 || player.inhandItemCount == 0)
			{
				//尝试转移。被点击的物品是否有对应的容器.或者点击的是空（有filter的也是空，语义相同）
				UIStorageGrid otherStorage = null;
				// An empty cell has no item to route by, so the plain target lookup is used.
				if(storage.grids[grid].itemId == 0)
				{
					otherStorage = GetOtherStorageGrid();
				}
				else
				{
					otherStorage = GetOtherStorageGrid(storage.grids[grid].itemId);
				}
				if(otherStorage != null)
				{
					if(!shift && !control)
					{
						HandTake(player, grid);
					}
					else
					if(control)
					{
						//发出转移成功的音效
						bool success = false;

						if(storage.grids[grid].itemId > 0)
						{
							// Moves every cell holding this item; the first partial stash puts the
							// rest back into its cell and stops the loop.
							int itemId = storage.grids[grid].itemId;
							for(int i=0;i<storage.grids.Length;i++)
							{
								if(storage.grids[i].itemId == itemId)
								{
									int takeId = 0, takeCount = 0;
									storage.TakeItemFromGrid(i, ref takeId, ref takeCount);
									if(takeCount > 0 && takeId > 0)
									{
										//添加到另一个容器里
										//增加AddItemStacked，是为了尽可能足量的塞入整格物品
										int stashed = otherStorage.storage.AddItemStacked(takeId, takeCount);
										if(stashed > 0) success = true;
										if(stashed < takeCount) 
										{
											storage.AddItem(takeId, takeCount-stashed, i, 1);
											break;
										}
									}
								}
							}
						}
						//点了无物品的格子，则尽可能把所有物品填充到另一个容器
						else
						{
							// Sorting first packs items toward the front before every cell is
							// emptied into the target; leftovers are put back without stopping.
							if(storage.type != EStorageType.Filtered)
							{
								//先整理一下，把原先的物品挤到后面去
								storage.Sort(true);
							}

							for(int i=0;i<storage.grids.Length;i++)
							{
								int takeId = 0, takeCount = 0;
								storage.TakeItemFromGrid(i, ref takeId, ref takeCount);
								if(takeCount > 0 && takeId > 0)
								{
									//添加到另一个容器里
									//增加AddItemStacked，是为了尽可能足量的塞入整格物品
									int stashed = otherStorage.storage.AddItemStacked(takeId, takeCount);
									if(stashed > 0) success = true;
	
									if(stashed < takeCount) 
									{
										storage.AddItem(takeId, takeCount-stashed, i, 1);
									}								
								}
							}
						}
						
						if(success)
						{
							VFAudio.Create("transfer-item");
						}
						
						//转移失败了，那依然要拿起物品
						if(!success && storage.grids[grid].itemId > 0)
						{
							int itemId = storage.grids[grid].itemId;
							for(int i=0;i<storage.grids.Length;i++)
							{
								if(storage.grids[i].itemId == itemId)
								{
									HandTake(player, i);
								}
							}
						}
					}
					else
					if(shift)
					{
						//发出转移成功的音效
						bool success = false;
						
						//点了有物品的格子，就把这个格子转移了
						if(storage.grids[grid].itemId > 0)
						{
							int takeId = 0, takeCount = 0;
							storage.TakeItemFromGrid(grid, ref takeId, ref takeCount);
							if(takeCount > 0 && takeId > 0)
							{
								//添加到另一个容器里
								//增加AddItemStacked，增加转移成功率
								int stashed = otherStorage.storage.AddItemStacked(takeId, takeCount);
								if(stashed > 0) success = true;
								
								if(stashed < takeCount) 
								{
									storage.AddItem(takeId, takeCount-stashed, grid, 1);
								}								
							}
						}

						if(success)
						{
							VFAudio.Create("transfer-item");
						}
						
						//转移失败了，那依然要拿起物品
						if(!success)
						{
							HandTake(player, grid);
						}						
					}
				}
				else
				{
					if(!control)
					{
						HandTake(player, grid);

						//特殊处理建造菜单
						if(player.inhandItemId == 1131)
						{
							UIBuildMenu ui = UIRoot.instance.uiGame.buildMenu;
							ui.currentCategory = 9;
							ui.SetCurrentCategory(9);
						}
					}
					else if(storage.grids[grid].itemId > 0)
					{
						int itemId = storage.grids[grid].itemId;
						for(int i=0;i<storage.grids.Length;i++)
						{
							if(storage.grids[i].itemId == itemId)
							{
								HandTake(player, i);
							}
						}
					}
					else if(storage.type != EStorageType.Filtered)
					{
						//fuel窗口也需要整理一下
						{
							// Without a target, a control click on an empty cell only sorts.
							storage.Sort(true);
						}
					}

					if(shift || control)
					{
						player.IntendToTransferItems();
					}
				}
			}
			//手持物品非空
			else
			{
				//单击手持物品
				if(!shift && !control)
				{
					HandPut(player, grid);
				}
				else
				if(shift)
				{
					// HandTake adds to the hand only when the cell holds the same item, so shift
					// picks up that cell into the held stack.
					if(storage.grids[grid].itemId == player.inhandItemId)
					{
						HandTake(player, grid);
					}
				}
				else
				if(control)
				{
					if(storage.grids[grid].itemId == player.inhandItemId)
					{
						for(int i=0;i<storage.grids.Length;i++)
						{
							if(storage.grids[i].itemId == player.inhandItemId)
							{
								HandTake(player, i);
							}
						}
					}
				}				
			}

		}
		//右键点击
		//打开窗口进行拆分
		else
		if(button == 1)
		{
			//正在拆分物品
			if(splitGrid >= 0)
			{
				return;
			}

			//手持物品清空
			if(player.inhandItemId == 0 || player.inhandItemCount == 0)
			{
				// A zero id or zero count means an empty hand, so both are normalized to zero.
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);

				if(storage.grids[grid].itemId > 0)
				{
					//限制单次拿出数量时
					if(!control)
					{
						UIRoot.instance.uiGame.OpenGridSplit(storage.grids[grid].count, Input.mousePosition);
						splitGrid = grid;
					}
					//取所有物品
					else
					{
						int itemId = storage.grids[grid].itemId;
						int itemCount = 0;
						// The split window is opened with the total of all cells of this item, and
						// multiSplit makes the release take from several cells.
						for(int i=0;i<storage.grids.Length;i++)
						{
							if(storage.grids[i].itemId == itemId)
							{
								itemCount += storage.grids[i].count;
							}
						}

						UIRoot.instance.uiGame.OpenGridSplit(itemCount, Input.mousePosition);
						splitGrid = grid;
						multiSplit = true;
					}

					
				}
			}
			else
			{
				//单次放置1个到该格
				if(!shift && !control)
				{
					// One item goes in only if the cell is empty or holds the same item below its
					// stack size.
					if(storage.grids[grid].itemId == 0 
						|| ((storage.grids[grid].itemId == player.inhandItemId 
						&& storage.grids[grid].count < storage.grids[grid].stackSize)))
					{
						HandPut(player, grid, 1);
					}
				}
				else
				if(shift)
				{
					{
						
						if(storage.grids[grid].itemId == player.inhandItemId)
						{
							UIRoot.instance.uiGame.OpenGridSplit(storage.grids[grid].count, Input.mousePosition);
							splitGrid = grid;
						}
					}
				}
				else
				if(control)
				{
					//目标格子指定物品类型
					if(storage.grids[grid].itemId == player.inhandItemId)
					{
						int itemCount = 0;
						for(int i=0;i<storage.grids.Length;i++)
						{
							if(storage.grids[i].itemId == player.inhandItemId)
							{
								itemCount += storage.grids[i].count;
							}
						}
						UIRoot.instance.uiGame.OpenGridSplit(itemCount, Input.mousePosition);
						splitGrid = grid;
						multiSplit = true;
					}
				}
			}
		}		
	}

	private void OnGridMouseUp(int grid, int button, bool shift, bool control, Player player)
	{
		
	}

	private void OnGridSplitMouseUp(Player player)
	{
		if(splitGrid >= 0)
		{
			// CloseGridSplit returns the amount chosen in the split window.
			int splitCount = UIRoot.instance.uiGame.CloseGridSplit();

			if(multiSplit)
			{
				//从尾部开始遍历
				//从尾部开始取不影响顺序
				int i = storage.size - 1;
				int itemId = storage.grids[splitGrid].itemId;

				// The chosen cell may have been emptied meanwhile; then nothing is taken.
				if(itemId == 0)
				{
					splitGrid = -1;
					multiSplit = false;
					return;
				}

				while(splitCount > 0 && i >= 0)
				{
					if(storage.grids[i].itemId != itemId)
					{
						i--;
						continue;
					}

					int takeCount = storage.grids[i].count;
					if(takeCount > splitCount)
					{
						takeCount = splitCount;
					}

					// HandTake returns what was actually taken, which may be less than asked, and
					// that is what is subtracted.
					takeCount = HandTake(player, i, takeCount);

					splitCount -= takeCount;

					i--;
				}
				
			}
			else
			{
				HandTake(player, splitGrid, splitCount);
			}
		}
		
		splitGrid = -1;
		multiSplit = false;
	}

	/// <summary>
	/// Returns the number of items moved into the hand, or 0 when the taken item differs from the
	/// one already held.
	/// </summary>
	private int HandTake(Player player, int grid, int count=0)
	{
		int itemId = 0;
		int itemCount = count;
		
		// count is passed to TakeItemFromGrid as the requested amount, and it reports the id and
		// amount actually removed.
		storage.TakeItemFromGrid(grid, ref itemId, ref itemCount);

		//物品栏非空
		if(itemCount > 0 && itemId > 0)
		{
			//返回错误
			if(player.inhandItemId > 0 && player.inhandItemCount > 0)
			{
				if(itemId != player.inhandItemId)
				{
					// A different item in hand means the take is undone by adding it back into the
					// same cell.
					storage.AddItem(itemId, itemCount, grid, 1);

					return 0;
				}
			}
			else
			{
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);
			}

			
			// The hand now is empty or holds the same item, so the taken amount is added to it.
			if(player.inhandItemId == 0 || player.inhandItemCount == 0 || player.inhandItemId == itemId)
			{
				player.SetHandItemId_Unsafe(itemId);
				player.AddHandItemCount_Unsafe(itemCount);
			}
		}
		//物品栏为空
		else
		{
			if(player.inhandItemId == 0 || player.inhandItemCount == 0)
			{
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);
			}
		}

		return itemCount;
	}

	/// <summary>
	/// count 0 means the whole held stack; anything larger than the stack is clamped to it.
	/// </summary>
	private void HandPut(Player player, int grid, int count=0)
	{	
		//物品栏清空，啥也做不了
		if(player.inhandItemId == 0 || player.inhandItemCount == 0)
		{
			player.SetHandItemId_Unsafe(0);
			player.SetHandItemCount_Unsafe(0);
			return;
		}
		
		//格子为空
		if(storage.grids[grid].count == 0)
		{
			count = count==0 ? player.inhandItemCount : count;
			if(count > player.inhandItemCount)
			{
				count = player.inhandItemCount;	//拿不出这么多来
			}
	
			// The hand is reduced only by the amount AddItem reports as placed.
			int itemCount = storage.AddItem(player.inhandItemId, count, grid, colCount * rowCount);

			if(itemCount>0) VFAudio.Create("transfer-item");

			// A fuel storage that accepts nothing shows a translated popup.
			if(storage.type == EStorageType.Fuel && itemCount == 0)
			{
				UIRealtimeTip.Popup("只能放入燃料".Translate());
			}

			{
				player.AddHandItemCount_Unsafe(-itemCount);
			}
			if(player.inhandItemCount <= 0)
			{
				player.SetHandItemId_Unsafe(0);
				player.SetHandItemCount_Unsafe(0);
			}
		}
		else
		//没有控制数量
		if(count == 0 || count == player.inhandItemCount)
		{
			// Swap case: the cell is emptied first, and the held stack is added in its place.
			int takeId = 0, takeCount = 0;
			storage.TakeItemFromGrid(grid, ref takeId, ref takeCount);

			int itemCount = storage.AddItem(player.inhandItemId, player.inhandItemCount, grid, colCount * rowCount);

			if(itemCount>0) VFAudio.Create("transfer-item");

			if(storage.type == EStorageType.Fuel && itemCount == 0)
			{
				UIRealtimeTip.Popup("只能放入燃料".Translate());
			}

			player.AddHandItemCount_Unsafe(-itemCount);
			if(player.inhandItemCount <= 0)
			{
				// Everything was placed, so the items taken out go into the hand.
				player.SetHandItemId_Unsafe(takeId);
				player.SetHandItemCount_Unsafe(takeCount);
				
				//格子全满被拿出：继续放
				if(takeId == storage.grids[grid].itemId && takeId != 0)
				{
					int deltaStacked = storage.AddItem(player.inhandItemId, player.inhandItemCount, grid, 1);
					player.AddHandItemCount_Unsafe(-deltaStacked);
					if(player.inhandItemCount <= 0)
					{
						player.SetHandItemId_Unsafe(0);
						player.SetHandItemCount_Unsafe(0);
					}
				}
			}
			//没放完，有剩余
			else
			{
				// Same item: the leftovers stay in hand together with the items taken out.
				if(takeId == player.inhandItemId)
				{
					player.AddHandItemCount_Unsafe(takeCount);
				}
				//和take出的物品冲突
				else
				{
					// Different item: what went into the cell is taken back into the hand and the
					// original contents are restored to the cell.
					int takeId2 = 0, takeCount2 = 0;
					storage.TakeItemFromGrid(grid, ref takeId2, ref takeCount2);
					if(storage.type == EStorageType.Storage)
					{
						Assert.True(takeId2 == player.inhandItemId);
					}
					player.AddHandItemCount_Unsafe(takeCount2);
					int spare = storage.AddItem(takeId, takeCount, grid, 1);
					Assert.True(takeCount == spare);
				}
					
			}
		}
		//格子满了且控制数量
		else
		{
			// A limited put onto an occupied cell works only when the held item matches the cell's
			// item.
			if(player.inhandItemId == storage.grids[grid].itemId)
			{
				count = count==0 ? player.inhandItemCount : count;
				if(count > player.inhandItemCount)
				{
					count = player.inhandItemCount;	//拿不出这么多来
				}

				int itemCount = storage.AddItem(player.inhandItemId, count, grid, colCount * rowCount);

				if(itemCount>0) VFAudio.Create("transfer-item");

				{
					player.AddHandItemCount_Unsafe(-itemCount);
				}
				if(player.inhandItemCount <= 0)
				{
					player.SetHandItemId_Unsafe(0);
					player.SetHandItemCount_Unsafe(0);
				}
			}
		}
		
		
	}

}
