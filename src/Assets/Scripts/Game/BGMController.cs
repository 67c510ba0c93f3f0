/*
 * Drives the game's background music from a fixed table of AudioSources indexed by the constants
 * below, with index 0 (MUTE) meaning silence. Static Playback picks one index as current and sets
 * per-source target volumes, and LateUpdate moves each source's volume toward its target at a
 * per-source fade rate. Each frame, UpdateLogic runs first: it applies distance and advisor-voice
 * ducking, hands the loading-screen intro over to the main theme, and rebuilds a randomized
 * playlist whenever the player's environment (planet theme plus activity "mood") changes.
 * CheckPlayList then advances through that playlist, inserting silent breaks between tracks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

/// <summary>
/// Identifies a music environment as a theme id plus a mood level, compared by value; a theme of
/// MUTE (0) marks open space.
/// </summary>
public struct MusicEnvDesc
{
    public int theme;
    public int mood;

    public MusicEnvDesc(int _theme, int _mood)
    {
        this.theme = _theme;
        this.mood =_mood;
    }

    /// <summary>
    /// Sentinel (-1, -1) for "no environment yet", kept distinct from the space environment whose
    /// theme is MUTE (0).
    /// </summary>
    public static MusicEnvDesc none
    {
        get { return new MusicEnvDesc(-1, -1); }
    }
    public override bool Equals(object obj)
    {
        if(obj is MusicEnvDesc)
        {
            MusicEnvDesc _env = (MusicEnvDesc)obj;
            return _env.theme == theme && _env.mood == mood;    
        }
        return false;
    }
    /// <summary>
    /// Packs both fields into one int, e.g. theme 3 and mood 2 give 302.
    /// </summary>
    public override int GetHashCode()
    {
        return this.theme * 100 + mood;
    }
    public override string ToString()
    {
        return string.Format("{0} {1}", theme, mood);
    }

    public static bool operator !=(MusicEnvDesc a, MusicEnvDesc b)
    {
        return a.theme != b.theme || a.mood != b.mood;
    }
    public static bool operator ==(MusicEnvDesc a, MusicEnvDesc b)
    {
        return a.theme == b.theme && a.mood == b.mood;
    }
}

public class BGMController : MonoBehaviour
{
	public static BGMController instance { get; private set; }
    /// <summary>
    /// Index of the source now treated as current, or MUTE when no controller exists.
    /// </summary>
    public static int BGM => (instance == null) ? MUTE : instance.playbackIndex;

    public AudioSource[] musics = null;
    public AudioSource advisorVoiceSource;
    public float[] fadeInDurs;
    public float[] fadeOutDurs;
    public int[] commonMusicIndex;
     
    private float[] vols; // 0 ~ 1f;
    private float[] volsTar; // 0 ~ 1f;
    /// <summary>
    /// Seconds for a full 0-to-1 volume ramp per source; a value of 0 or less makes the change
    /// instant.
    /// </summary>
    private float[] fadeInTimes;
    private float[] fadeOutTimes;
    /// <summary>
    /// Each source's loop flag as read at Start, so loop changes made at runtime can be restored.
    /// </summary>
    private bool[] loops;
    /// <summary>
    /// Current source index; LateUpdate sets it back to MUTE when that source is missing or has
    /// stopped.
    /// </summary>
    private int playbackIndex;
    /// <summary>
    /// Distance ducking set by UpdateLogic, from 1 with the camera close to 0.6 with it far away.
    /// </summary>
    public float volumeFx = 1f;
    /// <summary>
    /// Eased toward 0.45 while the advisor voice plays and back toward 1 otherwise.
    /// </summary>
    public float volumeFx2 = 1f;

    [NonSerialized]
    public UIRoot uiRoot;
    [NonSerialized]
    public UIGame uiGame;

    [NonSerialized]
    public VFPreload loadingSplash;
    [NonSerialized]
    public Transform mainCameraTrans;
    /// <summary>
    /// Set once the loading splash reports its work done; lets the intro clip hand over to the main
    /// theme body.
    /// </summary>
    private bool loadWorkEnded = false;

    /// <summary>
    /// Environment the current playlist was built for; a difference from the freshly computed one
    /// triggers a rebuild.
    /// </summary>
    public MusicEnvDesc currentEnv;
    /// <summary>
    /// Source indices played in rotation from the front; -1 entries mean a silent break.
    /// </summary>
    public List<int> playList;
    /// <summary>
    /// Incremented on each playlist rebuild in space, so the three universe tracks start in a
    /// rotating order.
    /// </summary>
    public int spaceTime = 0;
    private List<int> _tmp_list;

    /// <summary>
    /// Seconds since the head of the playlist last started; a track must run at least 20 s before
    /// it can be cut.
    /// </summary>
    public float headPlayTime = 0f;
    /// <summary>
    /// Seconds of silence left before the next playlist entry starts; it only counts down while
    /// playback is at MUTE.
    /// </summary>
    public float listBreakTime = 0f;

    /// <summary>
    /// Indices into the musics array.
    /// </summary>
    public const int MUTE = 0;
    public const int MAIN_THEME_PRE = 1;
    public const int MAIN_THEME_BODY = 2;
    public const int UNIVERSE_1 = 3;
    public const int UNIVERSE_2 = 4;
    public const int UNIVERSE_3 = 5;
    public const int FACTORY_1 = 6;
    public const int FACTORY_2 = 7;
    public const int FACTORY_3 = 8;
    public const int PLANET_OCEAN = 9;
    public const int PLANET_LAVA = 10;
    public const int PLANET_DESERT = 11;
    public const int PROLOGUE = 12;

	private void Awake()
    {
		instance = this;
    }

    private void Start()
    {
        // All per-source arrays share the length of musics, so every index below refers to the
        // same source.
        vols = new float[musics.Length];
        volsTar = new float[musics.Length];
        fadeInTimes = new float[musics.Length];
        fadeOutTimes = new float[musics.Length];
        loops = new bool[musics.Length];

        playbackIndex = 0;
        for(int i=0; i<musics.Length; i++)
        {
            // A source without a clip is treated as absent, so later null checks cover both cases.
            if(musics[i] != null && musics[i].clip == null)
                musics[i] = null;
            if(musics[i] != null)
            {
                musics[i].volume = 0f;
                loops[i] = musics[i].loop;
            }
            vols[i] = 0f;
            volsTar[i] = 0f;
            // Default fade of 1 s each way until Playback supplies real durations.
            fadeInTimes[i] = 1f;
            fadeOutTimes[i] = 1f;
        }

        Init();
    }

    private void OnDestroy()
    {
        Free();
    }
    
    private void LateUpdate()
    {
        // Runs before the fade pass so any Playback call made this frame takes effect in this
        // frame's volumes.
        UpdateLogic();
        float globalVolume = VFAudio.audioVolume * VFAudio.musicVolume;
        int len = musics.Length;
        float dt = Time.deltaTime;
        for(int i=0; i<len; i++)
        {
            if(vols[i] < volsTar[i])
            {
                if(fadeInTimes[i] > 0f)
                {
                    // Moves by dt / fadeTime per frame and clamps at the target; e.g. a 2.5 s fade
                    // at dt 0.02 adds 0.008 per frame, reaching full volume from 0 in 125 frames.
                    vols[i] += dt / fadeInTimes[i];
                    if(vols[i] > volsTar[i])
                        vols[i] = volsTar[i];
                }
                else
                {
                    vols[i] = volsTar[i];
                }
            }
            else if(vols[i] > volsTar[i])
            {
                if(fadeOutTimes[i] > 0f)
                {
                    vols[i] -= dt / fadeOutTimes[i];
                    if(vols[i] < volsTar[i])
                        vols[i] = volsTar[i];
                }
                else
                {
                    vols[i] = volsTar[i];
                }
            }
            if(musics[i] != null)
            {
                // Every source plays at half the computed level, except PROLOGUE at 0.67.
                float _vol = 0.5f;
                if(i == PROLOGUE) _vol = 0.67f;
                // set volume
                musics[i].volume = globalVolume * vols[i] * volumeFx * volumeFx2 * _vol;
                // Sources faded out are paused, not stopped, so Playback with
                // EPlaybackOrigin.Current can resume from where they were.
                if(vols[i] < 0.001f && volsTar[i] < 0.001f)
                    musics[i].Pause();
            }
        }
        // A non-looping clip that has finished, or a missing source, drops the current index back
        // to MUTE; CheckPlayList reads that as a break.
        if(playbackIndex < 0 || playbackIndex >= len)
            playbackIndex = 0;
        AudioSource as_cur = musics[playbackIndex];
        if(as_cur == null)
        {
            playbackIndex = 0;
        }
        else if(as_cur.isPlaying == false)
        {
            playbackIndex = 0;
        }
    }

    /// <summary>
    /// True only when the index is inside the array and its source survived the clip check in
    /// Start.
    /// </summary>
    public static bool HasBGM(int bgmIndex)
    {
        return instance != null && bgmIndex >= 0 && bgmIndex < instance.musics.Length && instance.musics[bgmIndex] != null;
    }

    public static bool IsPlaying(int bgmIndex)
    {
        return BGM == bgmIndex;
    }

    public static float PlaybackTime(int bgmIndex)
    {
        if(instance == null)
            return 0f;
        if(bgmIndex < 0 || bgmIndex >= instance.musics.Length)
            return 0f;
        AudioSource music = instance.musics[bgmIndex];
        return (music != null) ? music.time : 0f;
    }

    /// <summary>
    /// Lets the current track end at its clip length instead of looping; ResetCurrentLoop, or any
    /// later Playback of it, restores the flag from loops.
    /// </summary>
    public static void BreakCurrentLoop()
    {
        if(HasBGM(BGM))
            instance.musics[BGM].loop = false;
    }
    public static void ResetCurrentLoop()
    {
        if(HasBGM(BGM))
            instance.musics[BGM].loop = instance.loops[BGM];
    }

    /// <summary>
    /// Makes bgmIndex current: the outgoing source gets fadeOutTime and the new one fadeInTime as
    /// their ramp lengths. Offset is seconds from the chosen origin (start, current position or
    /// clip end). Sources are not stopped here; the outgoing one fades and is later paused by
    /// LateUpdate.
    /// </summary>
    public static void Playback(int bgmIndex, float fadeOutTime, float fadeInTime, EPlaybackOrigin origin = EPlaybackOrigin.Begin, float offset = 0f)
    {
        if(instance == null)
            return;
        // Any unknown or empty index falls back to MUTE, so the array reads below stay in range.
        if(HasBGM(bgmIndex) == false)
            bgmIndex = MUTE;
        
        int len = instance.musics.Length;
        AudioSource music = instance.musics[bgmIndex];
        if(music != null && music.clip == null)
            music = null;

        if(instance != null)
        {
            // Stored before playbackIndex changes, so the fade-out length applies to the track
            // being left.
            instance.fadeOutTimes[instance.playbackIndex] = fadeOutTime;
            instance.fadeInTimes[bgmIndex] = fadeInTime;

            // On a real switch, only the new index targets volume 1 and all others target 0;
            // playing MUTE therefore fades every other source out.
            if(instance.playbackIndex != bgmIndex)
            {
                instance.playbackIndex = bgmIndex;
                for(int i=0; i<len; i++)
                {
                    if(i == bgmIndex)
                        instance.volsTar[i] = 1f;
                    else
                        instance.volsTar[i] = 0f;
                }

                if(music != null)
                {
                    // Each branch seeks, starts the source, then restores its loop flag from the
                    // Start-time snapshot.
                    if(origin == EPlaybackOrigin.Begin)
                    {
                        music.time = offset;
                        music.Play();
                        music.loop = instance.loops[bgmIndex];
                    }
                    else if(origin == EPlaybackOrigin.Current)
                    {
                        music.time = music.time + offset;
                        music.Play();
                        music.loop = instance.loops[bgmIndex];
                    }
                    else if(origin == EPlaybackOrigin.End)
                    {
                        music.time = music.clip.length + offset;
                        music.Play();
                        music.loop = instance.loops[bgmIndex];
                    }
                }
            }
            else if(music != null)
            {
                // Same track requested again: Begin restarts it, End seeks relative to the clip
                // end, and Current only seeks when offset is non-zero, so a repeated Current call
                // with no offset leaves the track running.
                if(origin == EPlaybackOrigin.Begin)
                {
                    music.time = offset;
                    music.Play();
                    music.loop = instance.loops[bgmIndex];
                }
                else if(origin == EPlaybackOrigin.Current)
                {
                    if(offset != 0f)
                    {
                        music.time = music.time + offset;
                        music.Play();
                        music.loop = instance.loops[bgmIndex];
                    }
                }
                else if(origin == EPlaybackOrigin.End)
                {
                    music.time = music.clip.length + offset;
                    music.Play();
                    music.loop = instance.loops[bgmIndex];
                }
            }
        }
    }
    
    /// <summary>
    /// Called from Start, so UIRoot, its splash and the main game camera must already exist by
    /// then.
    /// </summary>
    private void Init()
    {
        uiRoot = UIRoot.instance;
        uiGame = uiRoot.uiGame;
        loadingSplash = uiRoot.launchSplash;
        mainCameraTrans = GameCamera.main.transform;
        
        // These handlers start the intro theme when the loading splash appears and mark when its
        // work ends; Free removes them again.
        loadingSplash.onLoad += OnLoadingSplashLoad;
        loadingSplash.onLoadHalf += OnLoadingSplashLoadHalf;
        loadingSplash.onLoadWorkEnded += OnLoadingSplashWorkEnd;
        playList = new List<int>(16);
        _tmp_list = new List<int>();
        currentEnv = MusicEnvDesc.none;
    }

    /// <summary>
    /// Mirrors Init; run from OnDestroy.
    /// </summary>
    private void Free()
    {
        loadingSplash.onLoad -= OnLoadingSplashLoad;
        loadingSplash.onLoadHalf -= OnLoadingSplashLoadHalf;
        loadingSplash.onLoadWorkEnded -= OnLoadingSplashWorkEnd;
        playList.Clear();
        playList = null;
        _tmp_list = null;
        currentEnv = MusicEnvDesc.none;
    }

    /// <summary>
    /// Computes the environment for this frame and, only when it differs from currentEnv, rebuilds
    /// playList. Outside a running non-demo game it clears the list once and fades to MUTE.
    /// </summary>
    private void DeterminePlayList(Player player)
    {
        if(player != null && GameMain.isRunning && GameMain.instance.isMenuDemo == false)
        {
            GameData gameData = GameMain.data;
            PlanetData planet = gameData.localPlanet;
            PlanetFactory factory = player.factory;

            if(planet != null)
            {
                // Beyond 500 units from the planet origin, or on a gas planet, the player counts
                // as being in space, so no theme is looked up.
                if(player.position.magnitude > 500f)
                {
                    planet = null;
                    factory = null;
                }
                else if(planet.type == EPlanetType.Gas)
                {
                    planet = null;
                    factory = null;
                }
            }

            // Theme lookup only happens when a factory remains after the checks above.
            ThemeProto theme = (factory == null) ? null : LDB.themes.Select(planet.theme);
            StarData star = gameData.localStar;

            MusicEnvDesc _env = MusicEnvDesc.none;
            
            if(theme != null)
            {
                // theme
                _env.theme = (theme == null) ? MUTE : theme.ID;
                // mood
                int entityCount = factory.entityCount;
                // Mood rises with the number of entities; e.g. 2500 entities give mood 3 and 50
                // give mood 0.
                if(entityCount > 6000) _env.mood = 5;
                else if(entityCount > 4000) _env.mood = 4;
                else if(entityCount > 2000) _env.mood = 3;
                else if(entityCount > 1000) _env.mood = 2;
                else if(entityCount > 80) _env.mood = 1;
                else _env.mood = 0;
            }
            else
            {
                // theme
                _env.theme = MUTE;
                // mood
                int stationCount = gameData.galacticTransport.shipRenderer.shipCount;
                DysonSphere sphere = null;
                if(star != null)
                {
                    sphere = gameData.dysonSpheres[star.index];
                }
                // In space, mood mixes Dyson sphere output and ship count: e.g. 300,000,000 energy
                // per tick gives 300, 75 ships give 150, and 450 / 300 = 1 by integer division;
                // the result is capped at 3.
                long power = (sphere == null) ? 0L : sphere.energyGenCurrentTick;
                _env.mood = (int)((power / 1000000L) + stationCount * 2) / 300;
                if(_env.mood > 3)
                    _env.mood = 3;
            }

            // Entering a planet straight from space fades music out over 8 s with an 8 s break;
            // going from a planet to space fades over 10 s with a 14 s break. A change starting
            // from the none sentinel matches neither branch.
            if(_env != currentEnv)
            {
                // fade out other bgm
                if(_env.theme > 0 && currentEnv.theme == MUTE)
                {
                    // mute to something
                    BGMController.Playback(MUTE, 8f, 0f, EPlaybackOrigin.Begin);
                    listBreakTime = 8f;
                }
                else if(_env.theme == MUTE && currentEnv.theme > MUTE)
                {
                    // something to mute
                    BGMController.Playback(MUTE, 10f, 0f, EPlaybackOrigin.Begin);
                    listBreakTime = 14f;
                }
                
                // A theme change means the list starts with a random pick instead of the pool's
                // first entry.
                bool playHead = false;
                if(_env.theme != currentEnv.theme)
                {
                    playHead = true;
                }
                
                // _tmp_list is a weighted pool: repeated indices are drawn more often when picking
                // from it below.
                playList.Clear();
                _tmp_list.Clear();

                if(theme != null)
                {
                    if(_env.mood == 5) // set by entity count
                    {
                        _tmp_list.Add(FACTORY_3);
                        _tmp_list.Add(FACTORY_3);
                        _tmp_list.Add(FACTORY_3);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_1);
                    }
                    else if(_env.mood == 4)
                    {
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_3);
                    }
                    else if(_env.mood == 3)
                    {
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_1);
                    }
                    else if(_env.mood == 2)
                    {
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_2);
                        _tmp_list.Add(FACTORY_2);
                    }
                    else if(_env.mood == 1)
                    {
                        _tmp_list.Add(FACTORY_1);
                        _tmp_list.Add(FACTORY_1);
                        // Mood 1 always starts the new list with FACTORY_1.
                        playList.Add(FACTORY_1);
                    }
                    
                    if(theme.Musics != null && theme.Musics.Length > 0)
                    {
                        _tmp_list.AddRange(theme.Musics);
                    }
                }
                else
                {
                    // While the guide runs, PROLOGUE heads the pool, so it can start the list.
                    if(gameData.guideRunning)
                    {
                        _tmp_list.Add(PROLOGUE);
                        _tmp_list.Add(UNIVERSE_1);
                        _tmp_list.Add(UNIVERSE_1);
                        _tmp_list.Add(UNIVERSE_1);
                    }
                    else
                    {
                        // spaceTime % 3 rotates which universe track leads the pool.
                        if(spaceTime % 3 == 0)
                        {
                            _tmp_list.Add(UNIVERSE_1);
                            _tmp_list.Add(UNIVERSE_2);
                            _tmp_list.Add(UNIVERSE_3);
                        }
                        else if(spaceTime % 3 == 1)
                        {
                            _tmp_list.Add(UNIVERSE_2);
                            _tmp_list.Add(UNIVERSE_1);
                            _tmp_list.Add(UNIVERSE_3);
                        }
                        else if(spaceTime % 3 == 2)
                        {
                            _tmp_list.Add(UNIVERSE_3);
                            _tmp_list.Add(UNIVERSE_1);
                            _tmp_list.Add(UNIVERSE_2);
                        }
                    }
                    spaceTime ++;
                }

                if(_tmp_list.Count > 0)
                {
                    // The pool's first entry is placed first only if the theme is unchanged or the
                    // mood is 0.
                    if(playHead == false || _env.mood == 0)
                    {
                        playList.Add(_tmp_list[0]);
                    }

                    // Counts distinct indices: an entry is counted only when no equal entry
                    // follows it.
                    int uniqueCount = 0;
                    for(int i=0; i<_tmp_list.Count; i++)
                    {
                        bool mark = false;
                        for(int j=i+1; j<_tmp_list.Count; j++)
                        {
                            if(_tmp_list[i] == _tmp_list[j])
                            {
                                mark = true;
                                break;
                            }
                        }
                        if(!mark)
                        {
                            uniqueCount += 1;
                        }
                    }
                    
                    // A pick is rejected if it appears in the last lastN entries; e.g. pool
                    // {7,7,7,6,6,9} has 3 distinct ids, so lastN is 1 and no track repeats back to
                    // back. With one distinct id, lastN is 0 and every pick is accepted.
                    int lastN = uniqueCount / 2;
                    for(int i=1; i<64; i++)
                    {
                        int tryTimes = 0;
                        do
                        {
                            // Up to 63 more picks, each retried at most 101 times; a pick that
                            // keeps failing is skipped and the list is shorter.
                            int id = _tmp_list[UnityEngine.Random.Range(0, _tmp_list.Count)];
                            bool found = false;
                            for(int j=playList.Count-1; j >= 0 && j >= playList.Count - lastN; j--)
                            {
                                if(playList[j] == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if(found == false)
                            {
                                playList.Add(id);
                                break;
                            }
                        }
                        while(tryTimes++ < 100);
                    }

                    // Small pools are padded with tracks from commonMusicIndex in round-robin
                    // order: after every 2 list entries for one distinct id, after every 4 for
                    // two, with a 35% chance of a second common track each time.
                    if(uniqueCount == 1)
                    {
                        int iCommonMusic = 0;
                        for(int i=2; i<playList.Count; i+=2)
                        {
                            int iPlay = commonMusicIndex[iCommonMusic++ % commonMusicIndex.Length];
                            playList.Insert(i, iPlay);
                            i += 1;
                            if(UnityEngine.Random.value < 0.35f)
                            {
                                iPlay = commonMusicIndex[iCommonMusic++ % commonMusicIndex.Length];
                                playList.Insert(i, iPlay);
                                i += 1;
                            }
                        }
                    }
                    if(uniqueCount == 2)
                    {
                        int iCommonMusic = 0;
                        for(int i=4; i<playList.Count; i+=4)
                        {
                            int iPlay = commonMusicIndex[iCommonMusic++ % commonMusicIndex.Length];
                            playList.Insert(i, iPlay);
                            i += 1;
                            if(UnityEngine.Random.value < 0.35f)
                            {
                                iPlay = commonMusicIndex[iCommonMusic++ % commonMusicIndex.Length];
                                playList.Insert(i, iPlay);
                                i += 1;
                            }
                        }
                    }
                    
                    // Each position from 2 onward gets a -1 break inserted before it with
                    // probability 1 / (distinct ids + 1), e.g. 25% for three distinct ids.
                    float breakRate = 1f / (uniqueCount + 1f);
                    for(int i=2; i<playList.Count; i++)
                    {
                        if(UnityEngine.Random.value < breakRate)
                        {
                            playList.Insert(i, -1);
                            i++;
                        }
                    }
                    
                    // A list led by PROLOGUE loses every later PROLOGUE and every break, so it is
                    // the only prologue in the cycle.
                    if(playList[0] == BGMController.PROLOGUE)
                    {
                        for(int i=1; i<playList.Count; i++)
                        {
                            if(playList[i] == BGMController.PROLOGUE || playList[i] == -1)
                            {
                                playList.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    
                    Debug.Log("refresh music playlist");
                }
                
                // Stored only after the rebuild, so the next frame compares against this
                // environment.
                currentEnv = _env;
            }
        }
        else
        {
            // Cleanup and the 2 s fade happen once, on the first frame after leaving the game; the
            // resets below run every such frame.
            if(currentEnv.theme != -1)
            {
                currentEnv = MusicEnvDesc.none;
                playList.Clear();
                Debug.Log("clear music playlist");
                BGMController.Playback(MUTE, 2f, 0f, EPlaybackOrigin.Begin);
            }
            // The 2.2 s break delays the first track once playback begins again.
            spaceTime = 0;
            headPlayTime = 0f;
            listBreakTime = 2.2f;
        }
    }

    /// <summary>
    /// Per-frame control: sets the listener filter and ducking, manages the loading-screen theme,
    /// refreshes the playlist, and advances it only in a running non-demo game with the exit splash
    /// hidden.
    /// </summary>
    private void UpdateLogic()
    {
        GameMain gameMain = GameMain.instance;
        Player player = GameMain.mainPlayer;

        // -1000 while a fullscreen GUI is open or the game is paused; in globe view it is replaced
        // by 1000 times the distance factor.
        float passFrequency = 0f;
        if(VFInput.inFullscreenGUI)
        {
            passFrequency = -1000;
        }
        if(GameMain.isPaused)
        {
            passFrequency = -1000;
        }
        Vector3 camTar = (GameCamera.generalTarget == null) ? Vector3.zero : GameCamera.generalTarget.position;
        float camDist = (mainCameraTrans.position - camTar).magnitude;
        // Distance factor: 0 at a camera distance of 90 or less, 1 at 390 or more; e.g. 240 gives
        // 0.5 and so volumeFx 0.8.
        float passFactor = Mathf.Clamp01((camDist - 90f) / 300f);
        if(UIGame.viewMode == EViewMode.Globe)
        {
            passFrequency = 1000f * passFactor;
        }

        volumeFx = Mathf.Lerp(1f, 0.6f, passFactor);

        bool advisorPlaying = advisorVoiceSource.isPlaying;
        float volumeTar = advisorPlaying ? 0.45f : 1f;
        // Per-frame easing, faster going down (0.1) than up (0.05), so the music ducks quickly
        // under advisor speech and recovers slowly.
        volumeFx2 = Mathf.Lerp(volumeFx2, volumeTar, (volumeFx2 > volumeTar ? 0.1f : 0.05f));

        VFListener.SetPassFilter(passFrequency);

        // music preload logic
        if(IsPlaying(MAIN_THEME_PRE))
        {
            // The splash is told the music has reached its cue outside the 1 to 6.8 s window.
            float time = PlaybackTime(MAIN_THEME_PRE);
            float clipLen = musics[MAIN_THEME_PRE].clip.length;
            loadingSplash.musicReached = (time > 6.8f || time < 1f);
            if(loadWorkEnded)
            {
                // Crossfade length is the time left in the intro clip, capped at 0.2 s; e.g. an 8
                // s clip at 7.9 s gives 0.1 s.
                float fade = clipLen - time;
                if(fade > 0.2f) fade = 0.2f;
                if(time > 7f)
                {
                    Playback(MAIN_THEME_BODY, fade, fade, EPlaybackOrigin.Begin, clipLen + time);
                }
            }
        }
        // During loading in a real game, the main theme body targets 0.4 volume with a 4 s ramp;
        // once the game runs, the title music fades to MUTE over 10 s.
        if(IsPlaying(MAIN_THEME_BODY) || IsPlaying(MAIN_THEME_PRE))
        {
            if(gameMain != null && gameMain.isMenuDemo == false)
            {
                if(GameMain.isLoading == true)
                {
                    fadeOutTimes[MAIN_THEME_BODY] = 4f;
                    volsTar[MAIN_THEME_BODY] = 0.4f;
                }
                if(DSPGame.Game.running == true)
                {
                    BGMController.Playback(MUTE, 10f, 0f, EPlaybackOrigin.Begin);
                }
            }
        }
        
        // Must run before CheckPlayList so a freshly rebuilt list is used in the same frame.
        DeterminePlayList(player);
        
        // While the exit splash shows, music fades out over 1 s and the playlist is not advanced.
        if(uiRoot.exitProgramSplashTweener.gameObject.activeSelf == true)
        {
            BGMController.Playback(MUTE, 1f, 0f, EPlaybackOrigin.Begin);
        }
        
        if(gameMain != null && gameMain.running && player != null && gameMain.isMenuDemo == false
            && uiRoot.exitProgramSplashTweener.gameObject.activeSelf == false)
        {
            // music play list
            CheckPlayList();
        }
    }

    /// <summary>
    /// At MUTE, counts the break down and then starts the head entry. While a track plays, near its
    /// clip end and after at least 20 s, it either keeps the track (when it is also the next entry)
    /// or fades it out over its fadeOutDurs value and sets a short break.
    /// </summary>
    private void CheckPlayList()
    {
        if(playList.Count > 0)
        {
            headPlayTime += Time.deltaTime;
            if(playbackIndex == MUTE)
            {
                listBreakTime -= Time.deltaTime;
                if(listBreakTime < 0f)
                {
                    PlayHeadOfList();
                }
            }
            else
            {
                AudioSource music = musics[playbackIndex];
                if(music != null)
                {
                    // fadeOutDurs[i] is the fade-out length in seconds, so the fade finishes as
                    // the clip ends.
                    if(music.time > music.clip.length - fadeOutDurs[playbackIndex] && headPlayTime > 20f)
                    {
                        // PlayHeadOfList does not restart a track that is already current, so a
                        // repeat just rotates the list.
                        if(playList[0] == playbackIndex)
                        {
                            PlayHeadOfList();
                        }
                        else
                        {
                            bool isPrologue = playbackIndex == PROLOGUE;
                            // The prologue gets a 0.1 s break so the next track follows almost at
                            // once; other tracks get 4 s.
                            BGMController.Playback(MUTE, fadeOutDurs[playbackIndex], 0f, EPlaybackOrigin.Begin);
                            if(isPrologue)
                                listBreakTime = 0.1f;
                            else
                                listBreakTime = 4f;
                        }
                    }
                }
                else
                {
                    listBreakTime -= Time.deltaTime;
                    if(listBreakTime < 0f)
                    {
                        PlayHeadOfList();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the head entry (unless it is already current), then moves it to the back so the list
    /// loops forever.
    /// </summary>
    private void PlayHeadOfList()
    {
        if(playList.Count > 0)
        {
            int id = playList[0];
            if(id >= 0)
            {
                if(playbackIndex != id)
                {
                    BGMController.Playback(id, 0f, fadeInDurs[id], EPlaybackOrigin.Begin);
                }
            }
            else
            {
                // A -1 entry starts no track and sets a 60 s break, which counts down only while
                // playback is at MUTE.
                listBreakTime = 60f;
            }
            // Rotation happens for breaks too, so each -1 is consumed once per cycle.
            playList.RemoveAt(0);
            playList.Add(id);
            headPlayTime = 0f;
        }
    }

    /// <summary>
    /// Starts the intro 2.5 s into its clip with a 2.5 s fade-in, but only once the data tables are
    /// loaded.
    /// </summary>
    private void OnLoadingSplashLoad()
    {
        if(VFPreload.dbDone)
        {
            BGMController.Playback(MAIN_THEME_PRE, 0.7f, 2.5f, EPlaybackOrigin.Begin, 2.5f);
        }
        loadWorkEnded = false;
    }

    /// <summary>
    /// Restarts the intro from its beginning with a 3 s fade-in; both load events clear
    /// loadWorkEnded so the handover waits for the next work-end event.
    /// </summary>
    private void OnLoadingSplashLoadHalf()
    {
        BGMController.Playback(MAIN_THEME_PRE, 0.5f, 3f, EPlaybackOrigin.Begin, 0f);
        loadWorkEnded = false;
    }

    private void OnLoadingSplashWorkEnd()
    {
        loadWorkEnded = true;
    }

}
