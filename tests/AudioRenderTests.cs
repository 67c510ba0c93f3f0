/*
 * These tests start a new game in the test host, advance frames and then read the audio and
 * rendering state. They check that the music and ambience follow the planet's theme and the volume
 * options, and that a built assembler plays a build sound and gets a work emitter near the
 * listener that is removed with it. They also check that the post effects follow the camera,
 * options, local star and planet grading, that built entities enter their renderers' instance
 * pools and leave them on removal, and that hovering the mouse puts a selection box on a building.
 * Build finishes a prebuild directly and catches the new entity's id from the factory's onBuild
 * event.
 */
namespace Tests;

using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of the "game" collection one at a time, since they all drive the one game
/// held in statics such as GameMain.
/// </summary>
[Collection("game")]
public class AudioRenderTests : IDisposable
{
	/// <summary>
	/// xUnit disposes each test's instance after the test, so the mouse position set by the hover
	/// test and the running game do not carry into the next test.
	/// </summary>
	public void Dispose()
	{
		Input.SetMousePosition(Vector3.zero);
		TestGame.EndGame();
	}

	// Places a prebuild as the build action does and finishes it as the drones do; the new entity's id.
	static int Build(int protoId, Vector3 pos)
	{
		PlanetFactory factory = GameMain.localPlanet.factory;
		PrebuildData prebuild = default(PrebuildData);
		prebuild.protoId = (short)protoId;
		prebuild.pos = prebuild.pos2 = pos;
		prebuild.rot = prebuild.rot2 = Maths.SphericalRotation(pos, 0f);
		prebuild.refCount = 1;
		int prebuildId = factory.AddPrebuildDataWithComponents(prebuild);
		int entityId = 0;
		// The handler is attached only around BuildFinally and detached right after, so later
		// builds cannot overwrite entityId. If onBuild is not raised, Build returns 0.
		Action<int> built = id => entityId = id;
		factory.onBuild += built;
		factory.BuildFinally(GameMain.mainPlayer, prebuildId);
		factory.onBuild -= built;
		return entityId;
	}

	// The ground below the mecha, a few metres ahead
	static Vector3 Ground(float ahead) => (GameMain.mainPlayer.position + GameMain.mainPlayer.transform.forward * ahead).normalized * (GameMain.localPlanet.realRadius + 0.2f);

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
		// With no break between tracks, the controller starts the next one within the two frames,
		// and that track is expected to be the playlist's last entry.
		bgm.listBreakTime = 0f;
		Host.Frames(2);
		Assert.Equal(bgm.playList.Last(), BGMController.BGM);
		Assert.True(bgm.musics[BGMController.BGM].isPlaying);

		// Another theme whose first track differs from this planet's is picked. Its theme is set
		// for one frame and the old one is restored before the asserts, so the playlist still
		// shows the switch while the planet is left as it was.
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
		// The volumes are zeroed for one frame and put back before the asserts, so the asserts see
		// one update's result and later tests find the options at 1.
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

	[Fact]
	public void ABuiltAssemblerSoundsItsBuildAndGetsAnEmitterNearTheListenerThatGoesWhenItIsRemoved()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		// Item 2303's prefab has audio whose first proto is "assembler-work", which is why the
		// entity gets a nonzero audioId.
		int assembler = Build(2303, Ground(3f));
		Assert.Contains(GameAudio.audioBox.GetComponentsInChildren<VFAudio>(), a => a.audioName.StartsWith("build-") && a.audioSource.isPlaying);
		int audioId = factory.entityPool[assembler].audioId;
		Assert.True(audioId > 0);
		// The emitter shows up in the near audio logic only after frames run, with the entity 3 m
		// ahead of the mecha.
		Host.Frames(2);
		AudioObject emitter = GameMain.localPlanet.audio.nearAudioLogic.audioObjs[audioId];
		AudioSource source = emitter.ausrc;
		Assert.True(source.gameObject.activeSelf);
		Assert.Equal(factory.entityPool[assembler].pos, source.transform.position);
		Assert.Same(LDB.audios.dataArray.First(a => a.Name == "assembler-work").audioClip, source.clip);

		int protoId = 0;
		// protoId is passed by ref as the call requires; the value it gets back is not checked.
		factory.DestructFinally(GameMain.mainPlayer, assembler, ref protoId);
		Host.Frames(1);
		Assert.False(GameMain.localPlanet.audio.nearAudioLogic.audioObjs.ContainsKey(audioId));
		Assert.False(source.gameObject.activeSelf);
	}

	[Fact]
	public void ThePostEffectsFollowTheCameraTheOptionsTheLocalStarAndThePlanetsGrading()
	{
		TestGame.NewGame();
		Host.Frames(1);
		PostEffectController post = GameCamera.main.GetComponent<PostEffectController>();
		UnityEngine.PostProcessing.PostProcessingProfile profile = post.postScript.profile;
		// The camera must run its own profile, distinct from both the stored game profile and the
		// menu profile.
		Assert.True(profile != null && profile != post.postProfile && profile != post.menuProfile);
		Assert.InRange(QualitySettings.shadowDistance, 100f, 800f);
		Assert.True(profile.depthOfField.enabled);
		Assert.True(profile.depthOfField.settings.focusDistance > 0f);
		Assert.Same(GameMain.universeSimulator.LocalStarSimulator().sunLight.transform, post.sunShaft.sunTransform);
		Assert.True(post.sunShaft.enabled);
		Assert.True(profile.userLut.enabled);
		Assert.Same(GameMain.localPlanet.ambientDesc.lutTexture, profile.userLut.settings.lut);
		Assert.True(profile.userLut.settings.contribution > 0f);
		// A blur strength of zero for one frame turns depth of field off, and the option is
		// restored at once for later tests.
		PostEffectController.dofBlurStrength = 0f;
		Host.Frames(1);
		PostEffectController.dofBlurStrength = 1f;
		Assert.False(profile.depthOfField.enabled);
	}

	[Fact]
	public void BuiltBuildingsAreInTheirRenderersInstancesAndLeaveThemWhenRemoved()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		Assert.NotNull(GameMain.localPlanet.factoryModel.powerSystemRenderer.genBuffer);
		int belt = Build(2001, Ground(4f));
		CargoTraffic traffic = factory.cargoTraffic;
		BeltComponent component = traffic.beltPool[factory.entityPool[belt].beltId];
		// The node is read at modelIndex - 1, so the belt's modelIndex counts from 1 in the
		// batch's node pool.
		BeltRenderingBatch batch = traffic.beltRenderingBatch[component.modelBatchIndex];
		Assert.Equal(factory.entityPool[belt].pos, batch.nodePool[component.modelIndex - 1].pos);
		int assembler = Build(2303, Ground(8f));
		ObjectRenderer renderer = GameMain.gpuiManager.GetObjectRenderer(factory.entityPool[assembler].modelIndex);
		Assert.Equal((uint)assembler, renderer.instPool[factory.entityPool[assembler].modelId].objId);
		// IsType checks the exact type, so item 2011's model must be drawn by an InserterRenderer
		// itself and not by a subclass.
		Assert.IsType<InserterRenderer>(GameMain.gpuiManager.GetObjectRenderer(LDB.items.Select(2011).ModelIndex));
		Host.Frames(1);

		int protoId = 0;
		factory.DestructFinally(GameMain.mainPlayer, belt, ref protoId);
		// After removal, the node stays in the pool with its t reset to 0.
		Assert.Equal(0f, batch.nodePool[component.modelIndex - 1].t);
	}

	[Fact]
	public void TheMouseOverABuildingPlacesTheSelectionBoxOnIt()
	{
		TestGame.NewGame();
		PlanetFactory factory = GameMain.localPlanet.factory;
		Host.Frames(120); // the mecha settles on the ground and the camera behind it
		Vector3 screen = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		Input.SetMousePosition(screen);
		Host.Frames(2);
		int storage = Build(2101, GameMain.mainPlayer.controller.cmd.raycast.castHit.point); // on the ground where the mouse ray meets it
		// The mouse is parked in a corner and the boxes present there are recorded, so that after
		// returning to the centre the single new box is the storage's hover box.
		Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0f));
		Host.Frames(2);
		BoxGizmo[] before = GameGizmo.gizmoGroup.GetComponentsInChildren<BoxGizmo>();
		Input.SetMousePosition(screen);
		Host.Frames(3);
		BoxGizmo box = GameGizmo.gizmoGroup.GetComponentsInChildren<BoxGizmo>().Except(before).Single();
		PrefabDesc desc = LDB.items.Select(2101).prefabDesc;
		// The box centre is the entity's position plus selectCenter rotated by the entity's
		// rotation, within 0.01 to absorb float error.
		Assert.True((box.transform.position - (factory.entityPool[storage].pos + factory.entityPool[storage].rot * desc.selectCenter)).magnitude < 0.01f);
		Assert.Equal(desc.selectSize, box.size);
		Assert.NotNull(box.boxRenderer.sharedMaterial);
	}
}
