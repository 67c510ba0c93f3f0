using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Options, credits and the in-game HUD, driven from the start as a player does.
[Collection("game")]
public class HudTests
{
	static void MainMenu()
	{
		Host.Start();
		if (DSPGame.Game != null)
		{
			UIRoot.instance.backToMainMenu = true;
			DSPGame.EndGame();
			Host.Frames(5);
		}
	}

	static GameObject Find(string name)
	{
		return Engine.objects.First(o => o.name == name && o.activeInHierarchy);
	}

	[Fact]
	public void CreditsPagesShowInTurnFasterOnPlusAndTheScreenClosesAfterTheLast()
	{
		MainMenu();
		Xunit.Assert.True(Host.Click("creditsButton"));
		UICredits credits = UIRoot.instance.creditsScreen;
		Xunit.Assert.True(credits.active);
		Xunit.Assert.True(Host.Click("plus-button"));
		Xunit.Assert.True(Host.Click("plus-button"));
		List<string> shown = new List<string>();
		int frames = 0;
		for (; frames < 3000 && credits.active; frames++)
		{
			Host.Frames(1);
			string page = credits.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponent<Button>() == null && t.name != "").Select(t => t.name).FirstOrDefault();
			if (page != null && !shown.Contains(page))
			{
				shown.Add(page);
				if (shown.Count == 2)
				{
					Xunit.Assert.True(Host.Click("pause-button")); // paused, the page waits
					Host.Frames(900);
					Xunit.Assert.True(Find("page-2").activeSelf);
					Xunit.Assert.True(Host.Click("pause-button"));
				}
			}
		}
		Xunit.Assert.False(credits.active);
		Xunit.Assert.Equal(new[] { "page-1", "page-2", "thanks-1", "thanks-2" }, shown);
		Xunit.Assert.True(frames < 1000, "at three times the speed the pages take a third of their time: " + frames); // 18 s of pages and 12 s of scrolling

	}

	[Fact]
	public void TheGameMenuShowsTheResearchOnItsTechButtonAndItsTipAndItsDetailToggles()
	{
		TestGame.NewGame();
		UIGame ui = UIRoot.instance.uiGame;
		GameHistoryData history = GameMain.history;
		TechProto tech = LDB.techs.dataArray.First(t => history.CanEnqueueTech(t.ID));
		Xunit.Assert.True(history.EnqueueTech(tech.ID));
		TechState state = history.techStates[tech.ID];
		state.hashUploaded = state.hashNeeded / 4;
		history.techStates[tech.ID] = state;
		Host.Frames(90);
		Xunit.Assert.True(ui.gameMenu.active);
		Xunit.Assert.Equal(0.25f, ui.gameMenu.techProgress.fillAmount, 2);
		Xunit.Assert.Same(tech.iconSprite ?? ui.gameMenu.defaultTechIcon, ui.gameMenu.techImage.sprite);

		Input.SetMousePosition(ui.gameMenu.button0.transform.position); // the pointer on the tech button shows its tip
		Host.Frames(2);
		Text[] tip = UIRoot.instance.buttonTipTransform.GetComponentsInChildren<Text>();
		Xunit.Assert.Equal("Tech Tree", tip[0].text);
		Xunit.Assert.Contains("Researching", tip[1].text);
		Xunit.Assert.Contains(tech.name, tip[1].text);
		Input.SetMousePosition(Vector3.zero);
		Host.Frames(1);
		Xunit.Assert.Empty(UIRoot.instance.buttonTipTransform.GetComponentsInChildren<Text>());

		bool sign = EntitySignRenderer.showSign;
		Xunit.Assert.False(Host.Click("sign-button"));
		Xunit.Assert.True(Host.Click("details-toggle"));
		Xunit.Assert.True(Host.Click("sign-button"));
		Host.Frames(1);
		Xunit.Assert.Equal(!sign, EntitySignRenderer.showSign);
		Xunit.Assert.Equal(!sign, ui.gameMenu.dfSignButton.highlighted);
	}
}
