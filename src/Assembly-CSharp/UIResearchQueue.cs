/*
 * Draws the research queue bar: one node per slot of history.techQueue, plus pause and resume
 * buttons. Init creates the nodes to match the queue length and tags each button with its slot
 * index, which the click handlers use to select or remove that entry. DetermineVisible opens the
 * bar only when the queue is non-empty and no starmap, Dyson map or tech tree view is showing. If
 * needAlwaysShow is set, the static alwaysShow flag must also be on. While the bar is open,
 * UpdateNodes runs on every late update and refreshes progress, colours, and which of pause or
 * resume is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIResearchQueue : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.uiGame = UIRoot.instance.uiGame;
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// Expects data to be a GameData; any other type makes the cast yield null and the access
		// fail.
		this.history = (this.data as GameData).history;
		this.statistics = (this.data as GameData).statistics;
		int num = this.history.techQueue.Length;
		this.nodes = new UIResearchQueueNode[num];
		for (int i = 0; i < num; i++)
		{
			this.nodes[i] = UnityEngine.Object.Instantiate<UIResearchQueueNode>(this.nodePrefab, this.nodePrefab.transform.parent);
			// The slot index stored here is the value the click handlers receive.
			this.nodes[i].button.data = i;
		}
		return true;
	}

	protected override void _OnFree()
	{
		int num = this.nodes.Length;
		for (int i = 0; i < num; i++)
		{
			UnityEngine.Object.Destroy(this.nodes[i].gameObject);
			this.nodes[i] = null;
		}
		this.nodes = null;
		this.history = null;
	}

	protected override void _OnRegEvent()
	{
		int num = this.nodes.Length;
		for (int i = 0; i < num; i++)
		{
			this.nodes[i].button.onClick += this.OnTechButtonLeftClick;
			this.nodes[i].button.onRightClick += this.OnTechButtonRightClick;
		}
		this.pauseButton.onClick += this.OnPauseClick;
		this.resumeButton.onClick += this.OnResumeClick;
	}

	protected override void _OnUnregEvent()
	{
		int num = this.nodes.Length;
		for (int i = 0; i < num; i++)
		{
			this.nodes[i].button.onClick -= this.OnTechButtonLeftClick;
			this.nodes[i].button.onRightClick -= this.OnTechButtonRightClick;
		}
		this.pauseButton.onClick -= this.OnPauseClick;
		this.resumeButton.onClick -= this.OnResumeClick;
	}

	public void DetermineVisible()
	{
		if (this.needAlwaysShow && !UIResearchQueue.alwaysShow)
		{
			this._Close();
			return;
		}
		if (this.history.techQueue[0] == 0)
		{
			this._Close();
			return;
		}
		if (UIGame.viewMode == EViewMode.Starmap)
		{
			this._Close();
			return;
		}
		if (this.uiGame.dysonmap.active)
		{
			this._Close();
			return;
		}
		if (this.uiGame.techTree.active)
		{
			this._Close();
			return;
		}
		this._Open();
	}

	protected override void _OnOpen()
	{
		this.UpdateNodes();
		this.resumeTrans.anchoredPosition = new Vector2(0f, 0f);
	}

	protected override void _OnClose()
	{
	}

	private void UpdateNodes()
	{
		this.history = (this.data as GameData).history;
		int num = this.nodes.Length;
		int num2 = this.history.techQueue.Length;
		Assert.True(num2 == num);
		bool flag = true;
		// The head node is drawn as active only when hashing occurred over the last ten frames.
		flag = (this.statistics.techHashedFor10Frames > 0L);
		for (int i = 0; i < num; i++)
		{
			if (i < num2)
			{
				double fillAmount = 0.0;
				if (this.history.techQueue[i] > 0)
				{
					TechState techState = this.history.TechState(this.history.techQueue[i]);
					// Example: 30 of 120 hashes uploaded gives a fill of 0.25.
					fillAmount = (double)techState.hashUploaded / (double)techState.hashNeeded;
					// A levelled tech can appear in the queue more than once; only its first
					// occurrence shows progress, and later copies show 0.
					if (techState.maxLevel > 0)
					{
						for (int j = 0; j < i; j++)
						{
							if (this.history.techQueue[j] == this.history.techQueue[i])
							{
								fillAmount = 0.0;
								break;
							}
						}
					}
				}
				// Every slot after the head is drawn as active; the head is active when research
				// is paused or hashing is happening.
				this.nodes[i].SetData(this.history.currentTech, this.history.techQueue, i, fillAmount, i > 0 || this.history.currentTech == 0 || flag);
			}
		}
		// An empty queue shows neither button.
		if (this.history.techQueue[0] == 0)
		{
			this.pauseTrans.gameObject.SetActive(false);
			this.resumeTrans.gameObject.SetActive(false);
			return;
		}
		// A non-empty queue with no current tech is paused, so resume appears at x = 0, where the
		// shifted nodes leave room.
		if (this.history.currentTech == 0)
		{
			this.resumeTrans.gameObject.SetActive(true);
			this.pauseTrans.gameObject.SetActive(false);
			return;
		}
		int num3 = this.history.techQueueLength;
		// Pause sits just after the last node, at 70 units per slot; for example, 3 queued techs
		// place it at x = 210.
		this.pauseTrans.anchoredPosition = new Vector2((float)(num3 * 70), 0f);
		this.pauseTrans.gameObject.SetActive(true);
		this.resumeTrans.gameObject.SetActive(false);
	}

	protected override void _OnLateUpdate()
	{
		this.UpdateNodes();
	}

	public void OnTechButtonLeftClick(int index)
	{
		if (!this.uiGame.techTree.active)
		{
			// The tech tree is opened first so the selection shows in it.
			this.uiGame.On_T_Switch();
		}
		this.uiGame.techTree.SelectTech(this.history.techQueue[index]);
	}

	public void OnTechButtonRightClick(int index)
	{
		this.history.RemoveTechInQueue(index);
		// Redraws right away so the removal shows before the next late update.
		this.UpdateNodes();
	}

	public void OnPauseClick(int obj)
	{
		this.history.PauseTechQueue();
	}

	public void OnResumeClick(int obj)
	{
		this.history.ResumeTechQueue();
	}

	public UIGame uiGame;

	public UIResearchQueueNode nodePrefab;

	[NonSerialized]
	public UIResearchQueueNode[] nodes;

	public UIButton pauseButton;

	public UIButton resumeButton;

	public RectTransform pauseTrans;

	public RectTransform resumeTrans;

	private GameHistoryData history;

	private GameStatData statistics;

	public bool needAlwaysShow;

	/// <summary>
	/// Static, so the setting is shared by every instance that has needAlwaysShow set.
	/// </summary>
	public static bool alwaysShow = true;
}
