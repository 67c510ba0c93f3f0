using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class StarmapTests
{
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
	}

	static string TextOf(string path)
	{
		return Host.Screen().FirstOrDefault(l => l.Contains(path));
	}

	[Fact]
	public void TheMapKeyOpensTheStarmapAndHoveringAStarGivesItsNameAndDistance()
	{
		TestGame.NewGame();
		UIStarmap starmap = UIRoot.instance.uiGame.starmap;
		Press(KeyCode.V);
		Host.Frames(60);
		Xunit.Assert.Equal(EViewMode.Starmap, UIGame.viewMode);
		Xunit.Assert.True(starmap.isFullOpened);
		UIStarmapStar star = starmap.starUIs.Skip(1).First(s =>
		{
			Vector3 p = starmap.screenCamera.WorldToScreenPoint(s.starObject.transform.localPosition);
			return p.z > 1f && p.x > 100f && p.x < 1800f && p.y > 100f && p.y < 1000f;
		});
		Input.SetMousePosition(starmap.screenCamera.WorldToScreenPoint(star.starObject.transform.localPosition));
		Host.Frames(3);
		Xunit.Assert.Same(star, starmap.mouseHoverStar);
		Xunit.Assert.EndsWith("star(Clone)/name: " + star.star.displayName, TextOf("star(Clone)/name:"));
		double ly = ((star.star.uPosition - GameMain.mainPlayer.uPosition).magnitude - star.star.physicsRadius - 100.0) / 2400000.0;
		Xunit.Assert.Contains(string.Format("{0} | Distance {1:0.00} ly", star.star.typeString, ly), TextOf("cursor-view/text"));

		Press(KeyCode.V);
		Host.Frames(30);
		Xunit.Assert.False(starmap.active);
		Xunit.Assert.Equal(EViewMode.Normal, UIGame.viewMode);
	}
}
