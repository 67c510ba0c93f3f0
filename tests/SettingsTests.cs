/*
 * Checks how the global options are saved to and loaded from a binary file and an XML file, and
 * how the options window reacts to clicks. Each test starts with both files removed. SaveGlobal
 * writes both files, and LoadGlobal falls back to the XML when the binary file cannot be read, and
 * to the defaults when neither can. The window tests open the options from the main menu of an
 * ended game and leave through the cancel button.
 */
namespace Tests;

using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("game")]
public class SettingsTests
{
	public SettingsTests()
	{
		GameConfig.Init();
		// Removing both files makes every test start with no saved options.
		File.Delete(GameConfig.gameOptionPath);
		File.Delete(GameConfig.gameXMLOptionPath);
	}

	[Fact]
	public void SavedSettingsReadBackWithTheChanges()
	{
		GameOption option = default(GameOption);
		option.SetDefault();
		option.musicVolume = 0.25f;
		option.autoSaveTime = 300;
		option.language = Language.frFR;
		option.SaveGlobal();

		GameOption loaded = default(GameOption);
		loaded.LoadGlobal();
		Assert.Equal(0.25f, loaded.musicVolume);
		Assert.Equal(300, loaded.autoSaveTime);
		Assert.Equal(Language.frFR, loaded.language);
		// Saving writes the XML file beside the binary one.
		Assert.True(File.Exists(GameConfig.gameXMLOptionPath));
	}

	[Fact]
	public void TheXmlFileServesWhenTheBinaryOneIsBroken()
	{
		GameOption option = default(GameOption);
		option.SetDefault();
		option.tipLevel = 1;
		option.SaveGlobal();
		// Only the binary file is overwritten, with two bytes, so tipLevel 1 can come only from
		// the XML file written by the save.
		File.WriteAllBytes(GameConfig.gameOptionPath, new byte[] { 6, 0 });

		GameOption loaded = default(GameOption);
		loaded.LoadGlobal();
		Assert.Equal(1, loaded.tipLevel);
	}

	[Fact]
	public void MissingOrBrokenSettingsGiveTheDefaults()
	{
		// With no file present the defaults load, and newlyCreated is set.
		GameOption loaded = default(GameOption);
		loaded.LoadGlobal();
		Assert.Equal(0.65f, loaded.musicVolume);
		Assert.Equal(Language.enUS, loaded.language);
		Assert.True(GameOption.newlyCreated);

		// With both files unreadable, the load ends with the defaults: autosave 480 and tip level
		// 2.
		File.WriteAllBytes(GameConfig.gameOptionPath, new byte[] { 1, 2, 3 });
		File.WriteAllText(GameConfig.gameXMLOptionPath, "<Options><broken>");
		GameOption broken = default(GameOption);
		broken.LoadGlobal();
		Assert.Equal(480, broken.autoSaveTime);
		Assert.Equal(2, broken.tipLevel);

		// The binary file now holds only one 32-bit integer, 5, and no XML file exists;
		// camRotSensX still loads as 1.
		BinaryWriter w = new BinaryWriter(File.Create(GameConfig.gameOptionPath));
		w.Write(5);
		w.Close();
		GameOption oldVersion = default(GameOption);
		oldVersion.LoadGlobal();
		Assert.Equal(1f, oldVersion.camRotSensX);
	}

	/// <summary>
	/// Finds a child of the options window by a path relative to it; the result is null if the path
	/// is absent.
	/// </summary>
	static Transform Options(string path) => UIRoot.instance.optionWindow.transform.Find(path);

	static void OpenOptions()
	{
		Host.Start();
		TestGame.EndGame();
		TestGame.ClickAt(UIRoot.instance.uiMainMenu.transform.Find("optionsButton").position);
	}

	[Fact]
	public void EachOptionsTabOpensByAClickOnItFromEveryOther()
	{
		OpenOptions();
		// Covers all 25 ordered pairs of the five tabs, a tab paired with itself included. After
		// clicking from and then to, the page of to must be active.
		for (int from = 0; from < 5; from++)
			for (int to = 0; to < 5; to++)
			{
				TestGame.ClickAt(Options("tabs/tab-" + from).position);
				TestGame.ClickAt(Options("tabs/tab-" + to).position); // the slider under the chosen tab lets the pointer through
				Assert.True(Options("page-" + to).gameObject.activeSelf);
			}
		TestGame.ClickAt(Options("cancel-button").position);
	}

	// Each list item takes the click at its text, below the list's button; the Gameplay page's default button takes its own.
	[Fact]
	public void AListItemIsPickedByAClickAtItsTextAndThePageDefaultSetsItBack()
	{
		OpenOptions();
		// resolution-button opens the list, and each item is found by its displayed text.
		TestGame.ClickAt(Options("page-0/resolution/resolution-button").position);
		TestGame.ClickAt(Options("page-0/resolution/list/1600 x 900   60Hz").position);
		Assert.StartsWith("1600 x 900", Options("page-0/resolution/text").GetComponent<Text>().text);
		TestGame.ClickAt(Options("tabs/tab-2").position);
		TestGame.ClickAt(Options("page-2/building-view/building-view-button").position);
		TestGame.ClickAt(Options("page-2/building-view/list/Free").position);
		Assert.Equal("Free", Options("page-2/building-view/text").GetComponent<Text>().text);
		// The default button of page-2 sets the building view back from Free to Fixed.
		TestGame.ClickAt(Options("page-2/default-button").position);
		Assert.Equal("Fixed", Options("page-2/building-view/text").GetComponent<Text>().text);
		TestGame.ClickAt(Options("cancel-button").position);
	}

	[Fact]
	public void TheKeyListScrollsByTheWheelToItsLastEntry()
	{
		OpenOptions();
		TestGame.ClickAt(Options("tabs/tab-3").position);
		RectTransform viewport = (RectTransform)Options("page-3/viewport");
		Input.SetMousePosition(viewport.position);
		// One frame of wheel at -30 over the viewport must scroll far enough that the last row's
		// middle falls inside the viewport, 20 units below its position.
		Input.SetScroll(-30f);
		Host.Frames(1);
		Transform content = Options("page-3/viewport/content");
		Vector3 last = content.GetChild(content.childCount - 1).position + new Vector3(0f, -20f, 0f); // the middle of its row
		Assert.True(RectTransformUtility.RectangleContainsScreenPoint(viewport, last, null));
		TestGame.ClickAt(Options("cancel-button").position);
	}

	// The window's background takes a click between its controls, which the Esc menu behind it no longer gets.
	[Fact]
	public void AClickBetweenTheOptionsControlsLeavesTheEscMenuBehind()
	{
		TestGame.NewGame();
		// Escape held for one frame opens the Esc menu, whose button4 opens the options window.
		Input.SetKey(KeyCode.Escape, true);
		Host.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Transform escMenu = UIRoot.instance.uiGame.escMenu.transform;
		TestGame.ClickAt(escMenu.Find("button4").position);
		Assert.True(UIRoot.instance.optionWindow.active);
		TestGame.ClickAt(escMenu.Find("button2").position + new Vector3(-130f, 0f, 0f)); // beside the toggles, over Save Game
		Assert.False(UIRoot.instance.saveGameWindow.active);
		TestGame.ClickAt(Options("cancel-button").position);
		// Ends the game that this test started, so the next test does not inherit it.
		TestGame.EndGame();
	}
}
