namespace Tests;

using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("game")]
public class TechTests
{
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
	}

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
		Click(tree.nodes[1001]);
		Assert.Same(tree.nodes[1001], tree.selected);
		Host.Frames(30);
		Assert.True(Host.Click("start-button"));
		Assert.Equal(new int[] { 1001, 0 }, history.techQueue[0..2]);
		Click(tree.nodes[1411]); // its pre-techs 1401 and 1002 are locked: they and theirs go first
		Host.Frames(30);
		Assert.True(Host.Click("start-button"));
		Assert.Equal(new int[] { 1001, 1201, 1401, 1002, 1411, 0 }, history.techQueue[0..6]);
		Assert.False(history.CanEnqueueTech(1411));
		Press(KeyCode.T);
		Assert.False(tree.active);
	}
}
