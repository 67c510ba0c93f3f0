namespace Tests;

using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class AudioRenderTests
{
	[Fact]
	public void TheMusicAndTheAmbienceFollowThePlanetAndTheVolumeOptions()
	{
		TestGame.NewGame();
		Host.Frames(2);
		BGMController bgm = BGMController.instance;
		PlanetData planet = GameMain.localPlanet;
		int music = LDB.themes.Select(planet.theme).Musics[0];
		Assert.Equal(planet.theme, bgm.currentEnv.theme);
		Assert.Contains(music, bgm.playList);
		bgm.listBreakTime = 0f;
		Host.Frames(2);
		Assert.Equal(bgm.playList.Last(), BGMController.BGM);
		Assert.True(bgm.musics[BGMController.BGM].isPlaying);

		ThemeProto other = LDB.themes.dataArray.First(t => t.Musics.Length > 0 && t.Musics[0] != music);
		int theme = planet.theme;
		planet.theme = other.ID;
		Host.Frames(1);
		planet.theme = theme;
		Assert.Contains(other.Musics[0], bgm.playList);
		Assert.DoesNotContain(music, bgm.playList);

		SFXAmbController amb = bgm.GetComponentInChildren<SFXAmbController>();
		Assert.Same(planet.ambientSfx, amb.audioSource.clip);
		Assert.True(amb.audioSource.isPlaying && amb.audioSource.volume > 0f);
		AudioSource track = bgm.musics[BGMController.BGM];
		Assert.True(track.volume > 0f);
		VFAudio.musicVolume = 0f;
		VFAudio.ambientVolume = 0f;
		Host.Frames(1);
		VFAudio.musicVolume = 1f;
		VFAudio.ambientVolume = 1f;
		Assert.Equal(0f, track.volume);
		Assert.Equal(0f, amb.audioSource.volume);

		VFAudio sound = VFAudio.Create("transfer-item");
		Assert.Same(LDB.audios.dataArray.First(a => a.Name == "transfer-item").audioClip, sound.audioSource.clip);
		Assert.True(sound.audioSource.isPlaying);
	}
}
