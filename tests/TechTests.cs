/*
 * Exercises the research UI and the rules of GameHistoryData in a new game started by
 * TestGame.NewGame. Two ways of clicking are used. Click calls a component's pointer handler
 * directly and skips hit-testing. ClickAt moves the simulated mouse so that the event system must
 * find the control on screen, which tests the layout and what lies above the control. Queue
 * contents are read as a slice of techQueue, where 0 follows the last entry.
 */
namespace Tests;

using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("game")]
public class TechTests
{
	/// <summary>
	/// Holds the key for one frame; no frame runs after the release.
	/// </summary>
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
	}

	/// <summary>
	/// Throws InvalidCastException if the component has no pointer-click handler.
	/// </summary>
	static void Click(Component target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
	{
		((IPointerClickHandler)target).OnPointerClick(new PointerEventData(EventSystem.current) { button = button });
	}

	[Fact]
	public void TheTechKeyOpensTheTreeAndAClickQueuesATechAfterItsLockedPreTechs()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		UITechTree tree = UIRoot.instance.uiGame.techTree;
		Press(KeyCode.T);
		Assert.True(tree.active);
		RectTransform group = (RectTransform)tree.transform.Find("graphGroup0");
		Input.SetScroll(-1f); // zooms out
		Host.Frames(20);
		// Twenty frames of a scroll of -1 must bring the graph to a third of its size, checked to
		// 3 decimals.
		Assert.Equal(1f / 3f, group.localScale.x, 3);
		Input.SetMousePosition(new Vector3(700f, 500f, 0f)); // drags the blank
		Host.Frames(1);
		Vector2 before = group.anchoredPosition;
		Input.SetMouseButton(0, true);
		Host.Frames(1);
		// The drag moves the pointer +60, +30 while the button is held, so both anchored
		// coordinates must grow.
		Input.SetMousePosition(new Vector3(760f, 530f, 0f));
		Host.Frames(1);
		Input.SetMouseButton(0, false);
		Host.Frames(1);
		Assert.True(group.anchoredPosition.x > before.x && group.anchoredPosition.y > before.y);
		Click(tree.nodes[1001]);
		Assert.Same(tree.nodes[1001], tree.selected);
		// Thirty frames let the selected node show its start button before it is clicked by name.
		Host.Frames(30);
		Assert.True(Host.Click("start-button"));
		Assert.Equal(new int[] { 1001, 0 }, history.techQueue[0..2]);
		Click(tree.nodes[1411]); // its pre-techs 1401 and 1002 are locked: they and theirs go first
		Host.Frames(30);
		Assert.True(Host.Click("start-button"));
		// 1001 stays first, and the locked chain 1201, 1401, 1002 goes ahead of 1411.
		Assert.Equal(new int[] { 1001, 1201, 1401, 1002, 1411, 0 }, history.techQueue[0..6]);
		// 1411 is already queued, so it cannot be queued again.
		Assert.False(history.CanEnqueueTech(1411));
		Press(KeyCode.T);
		Assert.False(tree.active);
	}

	// A press of a mouse button at the middle of where the control shows on screen.
	static void ClickAt(Component control, int button = 0)
	{
		RectTransform rect = (RectTransform)control.transform;
		Input.SetMousePosition(rect.TransformPoint(rect.rect.center));
		Host.Frames(1);
		Input.SetMouseButton(button, true);
		Host.Frames(1);
		Input.SetMouseButton(button, false);
		Host.Frames(1);
	}

	[Fact]
	public void TheQueueBarSelectsOnAClickRemovesOnARightClickAndPausesAndResumes()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		UIResearchQueue queue = UIRoot.instance.uiGame.researchQueue;
		UITechTree tree = UIRoot.instance.uiGame.techTree;
		Press(KeyCode.T);
		ClickAt(tree.nodes[1001]); // the tree's lowest row, where the build menu's buttons stand behind it
		Assert.Same(tree.nodes[1001], tree.selected);
		Host.Frames(30);
		RectTransform start = (RectTransform)tree.nodes[1001].transform.Find("start-group/start-button");
		Assert.InRange(start.TransformPoint(start.rect.min).y, 0f, Screen.height); // shown below the node, on screen
		ClickAt(start);
		Assert.Equal(1001, history.techQueue[0]);
		Press(KeyCode.T);
		// The queue is now 1001, 1201, 1002, so bar node 2 stands for 1002.
		Assert.True(history.EnqueueTech(1201) && history.EnqueueTech(1002));
		Host.Frames(1);
		Assert.True(queue.active && queue.nodes[2].gameObject.activeSelf);
		ClickAt(queue.nodes[2]); // opens the tree on that tech, and the bar leaves for it
		Assert.Same(tree.nodes[1002], tree.selected);
		Assert.False(queue.active);
		Press(KeyCode.T);
		Host.Frames(1);
		Assert.True(queue.active);
		Assert.False(queue.resumeTrans.gameObject.activeSelf);
		// Pausing clears currentTech to 0 and swaps the pause control for resume, and resuming
		// restores 1001.
		ClickAt(queue.pauseButton);
		Assert.Equal(0, history.currentTech);
		Assert.False(queue.pauseTrans.gameObject.activeSelf);
		ClickAt(queue.resumeButton);
		Assert.Equal(1001, history.currentTech);
		Assert.False(queue.resumeTrans.gameObject.activeSelf);
		// Button 1 is the right button, which removes 1001 from the queue.
		ClickAt(queue.nodes[0], 1);
		Assert.Equal(new int[] { 1201, 0 }, history.techQueue[0..2]); // 1002 waited for 1001: it leaves too
		Assert.False(queue.nodes[1].gameObject.activeSelf);
	}

	[Fact]
	public void TheNodeAtTheScreensMiddleTakesItsClickAndTheTabsTurnThePages()
	{
		TestGame.NewGame();
		UITechTree tree = UIRoot.instance.uiGame.techTree;
		Press(KeyCode.T);
		ClickAt(tree.nodes[1602]); // where the tabs' names and bars stood before they had their places
		Assert.Same(tree.nodes[1602], tree.selected);
		ClickAt(tree.transform.Find("tab-1"));
		Assert.Equal(1, tree.page);
		ClickAt(tree.transform.Find("tab-0"));
		Assert.Equal(0, tree.page);
	}

	[Fact]
	public void ASelectedNodesCostAndUnlockIconsShowTheirTipsOverTheNodeBelowAndItsEnqueueButtonQueuesIt()
	{
		TestGame.NewGame();
		UITechTree tree = UIRoot.instance.uiGame.techTree;
		Press(KeyCode.T);
		ClickAt(tree.nodes[1102]); // the node below it comes later among the nodes
		Host.Frames(30);
		Transform node = tree.nodes[1102].transform;
		foreach (string icon in new string[] { "cost-group/cost-0", "unlock-group/unlock-0" })
			Assert.True(ShowsTip(node.Find(icon)), icon);
		ClickAt(node.Find("start-group/enqueue-button"));
		// Queueing 1102 puts its locked pre-techs ahead of it, after the 1001 already queued.
		Assert.Equal(new int[] { 1001, 1002, 1412, 1102, 0 }, GameMain.history.techQueue[0..5]);
	}

	// Rests the pointer on the icon where it shows.
	static bool ShowsTip(Transform icon)
	{
		Input.SetMousePosition(icon.position);
		Host.Frames(2);
		return icon.GetComponent<UIButton>().tipShowing;
	}

	[Fact]
	public void TheLabsMatrixIconAndTheResultWindowsRecipeIconShowTheirTipsAndItsCloseButtonFadesItOut()
	{
		TestGame.NewGame();
		Assert.True(GameMain.history.EnqueueTech(1001));
		Host.Frames(30); // the lab slides in with the tech's matrices
		// Array.Find gives null if no lab item has id 1102, and the next line then throws.
		UIMechaLabItem matrix = System.Array.Find(UIRoot.instance.uiGame.mechaLab.GetComponentsInChildren<UIMechaLabItem>(), item => item.itemId == 1102);
		Assert.True(ShowsTip(matrix.transform.Find("icon")));
		GameMain.history.UnlockTech(1001);
		UIResearchResultWindow window = UIRoot.instance.uiGame.researchResult;
		for (int i = 0; i < 300 && !window.ready; i++)
			Host.Frames(1);
		Assert.True(ShowsTip(window.transform.Find("content/item-1"))); // where the close button stood
		ClickAt(window.transform.Find("content/close-button"));
		Host.Frames(60);
		Assert.False(window.active);
	}

	[Fact]
	public void HashesFromTheMechaLabFinishTheTechUnlockItsRecipeAndOpenTheResultWindowThatTellsTheScenario()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		UIResearchResultWindow window = UIRoot.instance.uiGame.researchResult;
		Assert.True(history.EnqueueTech(1001));
		TechState state = history.techStates[1001];
		// Leaves 3 hashes to go and writes the state back into the table.
		state.hashUploaded = state.hashNeeded - 3;
		history.techStates[1001] = state;
		// Items for the mecha lab to draw on for the last hashes.
		GameMain.mainPlayer.package.AddItemStacked(1102, 5);
		GameMain.mainPlayer.package.AddItemStacked(1104, 5);
		int told = 0;
		// Keeps the id of the last tech reported.
		GameMain.gameScenario.onTechResult += id => told = id;
		Host.Frames(10);
		Assert.True(history.TechUnlocked(1001) && history.RecipeUnlocked(6));
		Assert.Equal(0, history.techQueue[0]);
		Assert.True(window.active);
		Assert.Equal(1202, window.GetComponentsInChildren<UIButton>()[0].tips.itemId); // the magnetic coil's recipe
		for (int i = 0; i < 300 && !window.ready; i++)
			Host.Frames(1);
		// Return closes the window only once it is ready, hence the wait above.
		Press(KeyCode.Return);
		Host.Frames(60);
		Assert.False(window.active);
		Assert.Equal(1001, told);
	}

	[Fact]
	public void AnImplicitPreTechBarsTheQueueAFullQueueRefusesAndFunctionsRaiseTheirValues()
	{
		TestGame.NewGame();
		GameHistoryData history = GameMain.history;
		// 2901 needs 1001 without being queued with it, so it is refused until 1001 is queued.
		Assert.Equal(1001, history.ImplicitPreTechRequired(2901)); // on the other page: not queued with it
		Assert.False(history.EnqueueTech(2901));
		Assert.True(history.EnqueueTech(1001) && history.EnqueueTech(2901));
		Assert.True(history.CanEnqueueTechIgnoreFull(1604)); // it and its seven locked pre-techs don't fit
		Assert.False(history.CanEnqueueTech(1604));
		Assert.False(history.EnqueueTech(1604));
		// The refused enqueues leave the queue at its two techs.
		Assert.Equal(2, history.techQueueLength);
		Mecha mecha = GameMain.mainPlayer.mecha;
		double cap = mecha.coreEnergyCap;
		// Unlocking these five raises the values checked below: for example, the core energy cap
		// grows by 5e7.
		foreach (int tech in new int[] { 2101, 2902, 4103, 1502, 3401 })
			history.UnlockTech(tech);
		Assert.Equal(cap + 50000000.0, mecha.coreEnergyCap);
		Assert.Equal(2, mecha.thrusterLevel);
		Assert.Equal(3, history.universeObserveLevel);
		Assert.True(history.dysonSphereSystemUnlocked && history.RecipeUnlocked(120));
		Assert.Equal(0.94f, history.miningCostRate, 4);
	}
}
