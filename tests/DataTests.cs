namespace Tests;

using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Some tests change the static language and start the game, so they must not run alongside the
/// other game tests.
/// </summary>
[Collection("game")]
public class DataTests
{
	[Fact]
	public void ItemsAreSelectedByIdAndBuildingsTakeTheirDescFromTheModelPrefab()
	{
		// An id with no entry gives null, not an exception.
		Assert.Null(LDB.items.Select(9999));
		ItemProto belt = LDB.items.Select(2002);
		Assert.True(belt.prefabDesc.isBelt);
		Assert.Equal(2, belt.prefabDesc.beltSpeed);
		PrefabDesc assembler = LDB.items.Select(2303).prefabDesc;
		Assert.Equal(7500, assembler.assemblerSpeed);
		Assert.Equal(ERecipeType.Assemble, assembler.assemblerRecipeType);
		Assert.True(assembler.hasAudio);
		Assert.Equal("assembler-work", LDB.audios.Select(assembler.audioProtoId0).Name);
		Assert.Equal(10000, LDB.items.Select(2106).prefabDesc.fluidStorageCount);
	}

	// A logistics station has no storage grid: its tip gives the power that it draws, as its model's.
	[Fact]
	public void ALogisticsStationsTipGivesItsPowerUseForNoStorageGrid()
	{
		Assert.Equal(new[] { "30.0MW", "60.0MW" }, new[] { 2103, 2104 }.Select(id => LDB.items.Select(id).GetPropValue(0, new System.Text.StringBuilder())));
	}

	/// <summary>
	/// Only active objects match, so an inactive object of the same name is passed over.
	/// </summary>
	static Vector3 At(string name) => Engine.objects.First(o => o.name == name && o.activeInHierarchy).transform.position;

	// On a first launch the tables load in GlobalObject's default language before the start applies the options' one; the names follow
	// that, and a later switch in the options.
	[Fact]
	public void ProtoNamesFollowTheLanguageShown()
	{
		Host.Start();
		TestGame.EndGame();
		Localization.language = Language.zhCN;
		Assert.Equal("铁矿", LDB.items.Select(1001).name);
		DSPGame.globalOption.Apply();
		Assert.Equal("Iron Ore", LDB.items.Select(1001).name);
		Assert.True(Host.Click("optionsButton"));
		Assert.True(Host.Click("tab-4"));
		TestGame.ClickAt(At("language-button")); // the list opens over the controls below it, where its items take the click
		TestGame.ClickAt(At("Français"));
		Host.Frames(1);
		Assert.True(Host.Click("apply-button"));
		Assert.Equal("Minerai de fer", LDB.items.Select(1001).name);
		Assert.Equal("Électromagnétisme", LDB.techs.Select(1001).name);
		// Back to the default options so later tests see English names.
		DSPGame.globalOption.SetDefault();
		DSPGame.globalOption.Apply();
		Assert.Equal("Iron Ore", LDB.items.Select(1001).name);
	}

	// Each prototype's name has its entry in the strings, so none shows its Chinese key.
	[Fact]
	public void EveryProtoNameIsTranslated()
	{
		Host.Start();
		Proto[][] tables = { LDB.items.dataArray, LDB.recipes.dataArray, LDB.techs.dataArray, LDB.models.dataArray, LDB.veins.dataArray, LDB.veges.dataArray, LDB.themes.dataArray };
		// A key with no entry comes back unchanged, so a name equal to its own translation has no
		// entry.
		Assert.All(tables.SelectMany(t => t), p => Assert.NotEqual(p.Name, p.Name.Translate()));
	}

	[Fact]
	public void ALanguageSwitchRetranslatesLocalizersAndMissingKeysStayAsTheyAre()
	{
		// The language is static and shared with other tests, so it is restored at the end.
		Language before = Localization.language;
		Localization.language = Language.enUS;
		GameObject go = new GameObject("label");
		Text text = go.AddComponent<Text>();
		go.AddComponent<Localizer>().stringKey = "保存游戏";
		// The Localizer was added under enUS; this switch alone has to retranslate it.
		Localization.language = Language.frFR;
		Assert.Equal("Sauvegarder la partie", text.text);
		Localization.language = Language.zhCN;
		Assert.Equal("保存游戏", text.text);
		// A missing key is returned as it was given.
		Assert.Equal("没有的键", "没有的键".Translate());
		Object.DestroyImmediate(go);
		Localization.language = before;
	}
}
