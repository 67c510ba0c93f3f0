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
}
