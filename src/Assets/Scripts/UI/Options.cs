/*
 * GameOption holds the global graphics, audio, gameplay and miscellaneous settings and keeps them
 * in two files, one binary and one XML, that share one layout order. LoadGlobal tries the binary
 * file first, then the XML file, and otherwise uses defaults. The static newlyCreated flag records
 * any fallback. Apply clamps every value, pushes it into engine settings and static fields of
 * other systems, and then saves both files. GameOption is a struct, so each method changes only
 * the instance it is called on, and a copy does not see the change.
 */
using System;
using System.IO;
using System.Globalization;
using System.Xml;
using UnityEngine;

public struct GameOption
{
    /// <summary>
    /// ExportXML writes this constant, while the binary Export and Import use a literal 6, so a
    /// format change must touch all three.
    /// </summary>
    public const int CURR_VERSION = 6;

    /// <summary>
    /// Graphics must come before gameplay, because SetDefaultGameplay derives uiLayoutHeight from
    /// resolution.height.
    /// </summary>
    public void SetDefault()
    {
        this.SetDefaultGraphic();
        this.SetDefaultAudio();
        this.SetDefaultGameplay();
        this.SetDefaultKeys();
        this.SetDefaultMisc();
    }

    public void SetDefaultGraphic()
    {
        Resolution[] res = Screen.resolutions;
        if (res != null && res.Length > 0)
        {
            // Any portrait entry in the array is widened to a square, e.g. 1080x1920 becomes
            // 1920x1920.
            for (int i = res.Length - 1; i >= 0; i--)
            {
                if (res[i].width < res[i].height)
                {
                    res[i].width = res[i].height;
                }
            }
            bool found = false;
            // Scans from the end and takes the last listed entry whose height is at most 1440; if
            // no entry qualifies, the last entry is used.
            for (int i = res.Length - 1; i >= 0; i--)
            {
                if (res[i].height <= 1440)
                {
                    this.resolution = res[i];
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.resolution = res[res.Length - 1];
            }
        }
        else
        {
            // With no resolution list, 1280x720 at 60 is used and the assertion reports the case.
            this.resolution = new Resolution();
            this.resolution.width = 1280;
            this.resolution.height = 720;
            this.resolution.refreshRate = 60;
            Assert.CannotBeReached("Screen has no resolution list");
        }
        this.fullscreen = true;
        this.vSync = false;
        this.maxFps = 60;
        this.ssao = false;
        this.msaa = 4;
        this.fxaa = true;
        this.terrainShadow = false;
        this.dof = 1f;
    }

    public void SetDefaultAudio()
    {
        this.audioVolume = 0.85f;
        this.soundVolume = 1f;
        this.ambientVolume = 0.9f;
        this.musicVolume = 0.65f;
    }

    public void SetDefaultGameplay()
    {
        this.autoSaveTime = 480;
        this.camRotSensX = 1f;
        this.camRotSensY = 1f;
        this.camZoomSens = 1f;
        this.buildingWarnMask = 1023;
        this.showTechQueue = true;
        this.buildTargetAutoMove = true;
        this.buildingViewMode = 1;
        // The layout height is the resolution height clamped to 900..1080; e.g. 720 gives 900,
        // 1440 gives 1080, and 1000 stays 1000.
        this.uiLayoutHeight = this.resolution.height;
        if (this.uiLayoutHeight < 900)
        {
            this.uiLayoutHeight = 900;
        }
        if (this.uiLayoutHeight > 1080)
        {
            this.uiLayoutHeight = 1080;
        }
    }

    public void SetDefaultKeys()
    {
    }

    public void SetDefaultMisc()
    {
        this.language = Language.enUS;
        this.tipLevel = 2;
    }

    /// <summary>
    /// Any format number other than exactly 6 resets everything to defaults, sets newlyCreated and
    /// reads no further. Otherwise the fields are read in Export's order.
    /// </summary>
    public void Import(BinaryReader r)
    {
        int num = r.ReadInt32();
        if (num != 6)
        {
            this.SetDefault();
            newlyCreated = true;
            Debug.Log("设置文件版本无效，恢复所有设置为默认值");
            return;
        }
        this.resolution.width = r.ReadInt32();
        this.resolution.height = r.ReadInt32();
        this.resolution.refreshRate = r.ReadInt32();
        this.fullscreen = r.ReadBoolean();
        this.vSync = r.ReadBoolean();
        this.maxFps = r.ReadInt32();
        this.ssao = r.ReadBoolean();
        this.msaa = r.ReadInt32();
        this.fxaa = r.ReadBoolean();
        this.terrainShadow = r.ReadBoolean();
        this.dof = r.ReadSingle();
        // This is an audio sub-version: at 0 the ambient volume is absent from the stream and
        // becomes 1. Export always writes 1.
        int audioVersion = r.ReadInt32();
        this.audioVolume = r.ReadSingle();
        this.soundVolume = r.ReadSingle();
        if (audioVersion >= 1)
        {
            this.ambientVolume = r.ReadSingle();
        }
        else
        {
            this.ambientVolume = 1f;
        }
        this.musicVolume = r.ReadSingle();
        // The gameplay sub-version is read and discarded.
        r.ReadInt32();
        this.autoSaveTime = r.ReadInt32();
        this.camRotSensX = r.ReadSingle();
        this.camRotSensY = r.ReadSingle();
        this.camZoomSens = r.ReadSingle();
        // Sensitivities are capped only from above at 2.7; low or negative values pass through
        // unchanged.
        this.camRotSensX = this.camRotSensX > 2.7f ? 2.7f : this.camRotSensX;
        this.camRotSensY = this.camRotSensY > 2.7f ? 2.7f : this.camRotSensY;
        this.camZoomSens = this.camZoomSens > 2.7f ? 2.7f : this.camZoomSens;
        this.buildingWarnMask = r.ReadInt32();
        this.showTechQueue = r.ReadBoolean();
        this.buildTargetAutoMove = r.ReadBoolean();
        this.buildingViewMode = r.ReadInt32();
        this.uiLayoutHeight = r.ReadInt32();
        // A loaded layout height is clamped to 800..1080; e.g. 700 becomes 800.
        if (this.uiLayoutHeight > 1080)
        {
            this.uiLayoutHeight = 1080;
        }
        if (this.uiLayoutHeight < 800)
        {
            this.uiLayoutHeight = 800;
        }
        // The miscellaneous sub-version is read and discarded; the language is cast unchecked
        // here, and Apply validates its range.
        r.ReadInt32();
        this.language = (Language)r.ReadInt32();
        this.tipLevel = r.ReadInt32();
    }

    /// <summary>
    /// The field order and types must mirror Import exactly, and each bool takes one byte.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(6);
        w.Write(this.resolution.width);
        w.Write(this.resolution.height);
        w.Write(this.resolution.refreshRate);
        w.Write(this.fullscreen);
        w.Write(this.vSync);
        w.Write(this.maxFps);
        w.Write(this.ssao);
        w.Write(this.msaa);
        w.Write(this.fxaa);
        w.Write(this.terrainShadow);
        w.Write(this.dof);
        // Section sub-versions are written as 1 for audio and 0 for gameplay and miscellaneous;
        // Import relies only on the audio one.
        w.Write(1);
        w.Write(this.audioVolume);
        w.Write(this.soundVolume);
        w.Write(this.ambientVolume);
        w.Write(this.musicVolume);
        w.Write(0);
        w.Write(this.autoSaveTime);
        w.Write(this.camRotSensX);
        w.Write(this.camRotSensY);
        w.Write(this.camZoomSens);
        w.Write(this.buildingWarnMask);
        w.Write(this.showTechQueue);
        w.Write(this.buildTargetAutoMove);
        w.Write(this.buildingViewMode);
        w.Write(this.uiLayoutHeight);
        w.Write(0);
        w.Write((int)this.language);
        w.Write(this.tipLevel);
    }

    /// <summary>
    /// Reads by position: unnamed ReadStartElement calls do not check element names, so elements
    /// must appear in exactly the order ExportXML writes them. Parse errors throw, and LoadGlobal
    /// catches them.
    /// </summary>
    public void ImportXML(XmlReader r)
    {
        r.ReadStartElement();

        r.ReadStartElement();
        int num = r.ReadElementContentAsInt();
        r.ReadEndElement();

        if (num != 6)
        {
            this.SetDefault();
            newlyCreated = true;
            Debug.Log("设置文件版本无效，恢复所有设置为默认值");
            return;
        }

        r.ReadStartElement();
        this.resolution.width = r.ReadElementContentAsInt();
        this.resolution.height = r.ReadElementContentAsInt();
        this.resolution.refreshRate = r.ReadElementContentAsInt();
        // Booleans are stored as integers; any value of 1 or more is true, and 0 or a negative
        // value is false.
        this.fullscreen = (r.ReadElementContentAsInt() >= 1);
        this.vSync = (r.ReadElementContentAsInt() >= 1);
        this.maxFps = r.ReadElementContentAsInt();
        this.ssao = (r.ReadElementContentAsInt() >= 1);
        this.msaa = r.ReadElementContentAsInt();
        this.fxaa = (r.ReadElementContentAsInt() >= 1);
        this.terrainShadow = (r.ReadElementContentAsInt() >= 1);
        // The XML float parser is culture-invariant, which matches the invariant-culture floats
        // ExportXML writes.
        this.dof = r.ReadElementContentAsFloat();
        r.ReadEndElement();

        r.ReadStartElement();
        int audioVersion = r.ReadElementContentAsInt();
        this.audioVolume = r.ReadElementContentAsFloat();
        this.soundVolume = r.ReadElementContentAsFloat();
        if (audioVersion >= 1)
        {
            this.ambientVolume = r.ReadElementContentAsFloat();
        }
        else
        {
            this.ambientVolume = 1f;
        }
        this.musicVolume = r.ReadElementContentAsFloat();
        r.ReadEndElement();

        r.ReadStartElement();
        // The GameplayVersion element is read and ignored.
        r.ReadElementContentAsInt();
        this.autoSaveTime = r.ReadElementContentAsInt();
        this.camRotSensX = r.ReadElementContentAsFloat();
        this.camRotSensY = r.ReadElementContentAsFloat();
        this.camZoomSens = r.ReadElementContentAsFloat();
        this.camRotSensX = this.camRotSensX > 2.7f ? 2.7f : this.camRotSensX;
        this.camRotSensY = this.camRotSensY > 2.7f ? 2.7f : this.camRotSensY;
        this.camZoomSens = this.camZoomSens > 2.7f ? 2.7f : this.camZoomSens;
        this.buildingWarnMask = r.ReadElementContentAsInt();
        this.showTechQueue = (r.ReadElementContentAsInt() >= 1);
        this.buildTargetAutoMove = (r.ReadElementContentAsInt() >= 1);
        this.buildingViewMode = r.ReadElementContentAsInt();
        this.uiLayoutHeight = r.ReadElementContentAsInt();
        if (this.uiLayoutHeight > 1080)
        {
            this.uiLayoutHeight = 1080;
        }
        if (this.uiLayoutHeight < 800)
        {
            this.uiLayoutHeight = 800;
        }
        r.ReadEndElement();

        r.ReadStartElement();
        // The MiscellaneousVersion element is read and ignored.
        r.ReadElementContentAsInt();
        this.language = (Language)r.ReadElementContentAsInt();
        this.tipLevel = r.ReadElementContentAsInt();
        r.ReadEndElement();

        r.ReadEndElement();
    }

    /// <summary>
    /// Writes an Options root holding CurrentVersion, Video, Audio, Gameplay and Miscellaneous
    /// sections; this nesting and order is what ImportXML steps through.
    /// </summary>
    public void ExportXML(XmlWriter w)
    {
        w.WriteStartElement("Options");

        w.WriteStartElement("CurrentVersion");
        w.WriteElementString("VersionNumber", GameOption.CURR_VERSION.ToString());
        w.WriteEndElement();

        w.WriteStartElement("Video");
        w.WriteElementString("ResolutionWidth", this.resolution.width.ToString());
        w.WriteElementString("ResolutionHeight", this.resolution.height.ToString());
        w.WriteElementString("ResolutionRefreshRate", this.resolution.refreshRate.ToString());
        w.WriteElementString("Fullscreen", this.fullscreen ? "1" : "0");
        w.WriteElementString("VerticalSynchronization", this.vSync ? "1" : "0");
        w.WriteElementString("MaxFPS", this.maxFps.ToString());
        w.WriteElementString("SSAO", this.ssao ? "1" : "0");
        w.WriteElementString("MSAA", this.msaa.ToString());
        w.WriteElementString("FXAA", this.fxaa ? "1" : "0");
        w.WriteElementString("PlanetSurfaceShadow", (this.terrainShadow ? "1" : "0"));
        // Floats use the invariant culture, so the decimal separator is always a dot whatever the
        // system locale.
        w.WriteElementString("PlanetaryAtmosphereBlur", this.dof.ToString(CultureInfo.InvariantCulture));
        w.WriteEndElement();

        w.WriteStartElement("Audio");
        w.WriteElementString("AudioVersion", "1");
        w.WriteElementString("GameMainVolume", this.audioVolume.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("SoundEffectVolume", this.soundVolume.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("AmbientSoundEffectVolume", this.ambientVolume.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("MusicVolume", this.musicVolume.ToString(CultureInfo.InvariantCulture));
        w.WriteEndElement();

        w.WriteStartElement("Gameplay");
        w.WriteElementString("GameplayVersion", "0");
        w.WriteElementString("AutosavingInterval", this.autoSaveTime.ToString());
        w.WriteElementString("CameraRotationSensitivityX", this.camRotSensX.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("CameraRotationSensitivityY", this.camRotSensY.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("CameraZoomSensitivity", this.camZoomSens.ToString(CultureInfo.InvariantCulture));
        w.WriteElementString("BuildingWarnMask", this.buildingWarnMask.ToString());
        w.WriteElementString("ResearchQueueAlwaysOnDisplay", this.showTechQueue ? "1" : "0");
        w.WriteElementString("AutomaticallyMoveBuildingTarget", this.buildTargetAutoMove ? "1" : "0");
        w.WriteElementString("BuildViewMode", this.buildingViewMode.ToString());
        w.WriteElementString("UILayoutReferenceHeight", this.uiLayoutHeight.ToString());
        w.WriteEndElement();

        w.WriteStartElement("Miscellaneous");
        w.WriteElementString("MiscellaneousVersion", "0");
        w.WriteElementString("Language", ((int)this.language).ToString());
        w.WriteElementString("TipLevel", this.tipLevel.ToString());
        w.WriteEndElement();

        w.WriteEndElement();
    }

    /// <summary>
    /// On success the binary file returns at once. If it throws, the error is logged and the XML
    /// file is tried. If the XML file is missing or throws, the flag is set and defaults apply. A
    /// version mismatch inside either import already sets defaults and returns normally, so no
    /// further fallback happens.
    /// </summary>
    public void LoadGlobal()
    {
        string gameOptPath = GameConfig.gameOptionPath;
        string gameXMLOptPath = GameConfig.gameXMLOptionPath;
        if (File.Exists(GameConfig.gameOptionPath))
        {
            try
            {
                // Opened with FileShare.None, so the read fails if another handle holds the file,
                // and that failure falls through to the XML path.
                using (FileStream fileStream = new FileStream(GameConfig.gameOptionPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        this.Import(binaryReader);
                    }
                }
                return;
            }
            catch (Exception e)
            {
                newlyCreated = true;
                Debug.LogException(e);
            }
        }
        if (File.Exists(gameXMLOptPath))
        {
            try
            {
                using (FileStream fileStream = new FileStream(gameXMLOptPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    // Skipping whitespace keeps the indentation ExportXML writes from producing
                    // extra nodes between the elements that the positional reads walk through.
                    settings.IgnoreWhitespace = true;
                    using (XmlReader xmlReader = XmlReader.Create(fileStream, settings))
                    {
                        this.ImportXML(xmlReader);
                        xmlReader.Close();
                    }
                }
                return;
            }
            catch (Exception e)
            {
                newlyCreated = true;
                Debug.LogException(e);
            }
        }
        else
        {
            newlyCreated = true;
        }
        this.SetDefault();
    }

    /// <summary>
    /// Both files are truncated and rewritten; the binary one goes first. Any exception is logged
    /// and swallowed, and a failure in the binary write means the XML file is not written.
    /// </summary>
    public void SaveGlobal()
    {
        try
        {
            using (FileStream fileStream = new FileStream(GameConfig.gameOptionPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    this.Export(binaryWriter);
                }
            }
            using (FileStream xmlFileStream = new FileStream(GameConfig.gameDocumentFolder + "options.xml", FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The XML text uses the console's output encoding.
                using (XmlTextWriter w = new System.Xml.XmlTextWriter(xmlFileStream, System.Console.OutputEncoding))
                {
                    w.Formatting = Formatting.Indented;
                    this.ExportXML(w);
                    w.Close();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Validates each stored setting, pushes it into engine settings and static fields, then saves
    /// both files and the last language, so every Apply rewrites the settings on disk.
    /// </summary>
    public void Apply()
    {
        Resolution res = this.resolution;
        Resolution[] resList = Screen.resolutions;
        if (resList != null && resList.Length > 0)
        {
            bool found = false;
            // The stored resolution is used only if width×height×refresh is positive and it
            // exactly matches a listed mode. Otherwise the last listed mode is used; e.g. a stored
            // 1920x1080 at 144 on a list offering only 60 Hz falls back.
            if (res.width * res.height * res.refreshRate > 0)
            {
                for (int i = 0; i < resList.Length; i++)
                {
                    if (resList[i].width == res.width && resList[i].height == res.height && resList[i].refreshRate == res.refreshRate)
                    {
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                res = resList[resList.Length - 1];
            }
        }
        else
        {
            res.width = 1280;
            res.height = 720;
            res.refreshRate = 60;
            Assert.CannotBeReached("Screen has no resolution list");
        }
        // Portrait sizes are widened to square before the resolution is set, as the defaults do.
        if (res.width < res.height)
        {
            res.width = res.height;
        }
        Screen.SetResolution(res.width, res.height, this.fullscreen, res.refreshRate);

        FPSController.vSync = this.vSync;
        // A vSyncCount of 1 syncs each frame to the vertical blank, and 0 disables syncing.
        QualitySettings.vSyncCount = this.vSync ? 1 : 0;
        // Frame caps outside 20..200 become 200; e.g. 10 gives 200 and 144 stays 144.
        FPSController.targetFPS = (this.maxFps >= 20 && this.maxFps <= 200) ? this.maxFps : 200;

        PostEffectController.ssaoOn = this.ssao;
        // Only MSAA sample counts of 0, 2, 4 or 8 are accepted; anything else turns antialiasing
        // off.
        if (this.msaa == 0 || this.msaa == 2 || this.msaa == 4 || this.msaa == 8)
        {
            QualitySettings.antiAliasing = this.msaa;
        }
        else
        {
            QualitySettings.antiAliasing = 0;
        }
        PostEffectController.aaOn = this.fxaa;
        PlanetSimulator.sOptionCastShadow = this.terrainShadow;
        // Blur strength is clamped to 0..1.25 and every volume to 0..1.
        PostEffectController.dofBlurStrength = Mathf.Clamp(this.dof, 0f, 1.25f);
        VFAudio.audioVolume = Mathf.Clamp01(this.audioVolume);
        VFAudio.soundVolume = Mathf.Clamp01(this.soundVolume);
        VFAudio.ambientVolume = Mathf.Clamp01(this.ambientVolume);
        VFAudio.musicVolume = Mathf.Clamp01(this.musicVolume);
        // A value of 0 or less passes 0. Values 1..119 become 120, and values above 1500 become
        // 1500. Anything else rounds to the nearest multiple of 60, with halves going up: 500
        // gives 480, and 510 gives 540.
        if (this.autoSaveTime <= 0)
        {
            UIAutoSave.autoSaveTime = 0;
        }
        else if (this.autoSaveTime < 120)
        {
            UIAutoSave.autoSaveTime = 120;
        }
        else if (this.autoSaveTime > 1500)
        {
            UIAutoSave.autoSaveTime = 1500;
        }
        else
        {
            UIAutoSave.autoSaveTime = (this.autoSaveTime + 30) / 60 * 60;
        }
        GameCamera.camRotSensX = this.camRotSensX;
        GameCamera.camRotSensY = this.camRotSensY;
        GameCamera.camZoomSens = this.camZoomSens;
        EntitySignRenderer.buildingWarnMask = this.buildingWarnMask;
        UIResearchQueue.alwaysShow = this.showTechQueue;
        // Any positive view mode turns this option on.
        PlayerController.operationWhenBuild = (this.buildingViewMode > 0);
        PlayerAction_Build.buildTargetAutoMove = this.buildTargetAutoMove;
        UICanvasScalerHandler.uiLayoutHeight = this.uiLayoutHeight;
        // Only integer values 0..2 are accepted as a language; anything else becomes enUS.
        if ((int)this.language >= 0 && (int)this.language < 3)
        {
            Localization.language = this.language;
        }
        else
        {
            Localization.language = Language.enUS;
        }
        // The tip level is clamped to 0..2.
        if (this.tipLevel < 0)
        {
            UIRoot.tipLevel = 0;
        }
        else if (this.tipLevel > 2)
        {
            UIRoot.tipLevel = 2;
        }
        else
        {
            UIRoot.tipLevel = this.tipLevel;
        }
        this.SaveGlobal();
        GlobalObject.SaveLastLanguage();
    }

    public Resolution resolution;
    public bool fullscreen;
    public bool vSync;
    public int maxFps;
    public bool ssao;
    public int msaa;
    public bool fxaa;
    public bool terrainShadow;
    public float dof;
    public float audioVolume;
    public float soundVolume;
    public float ambientVolume;
    public float musicVolume;
    public int autoSaveTime;
    public float camRotSensX;
    public float camRotSensY;
    public float camZoomSens;
    public int buildingWarnMask;
    public bool showTechQueue;
    public bool buildTargetAutoMove;
    public int buildingViewMode;
    public int uiLayoutHeight;
    public Language language;
    public int tipLevel;

    /// <summary>
    /// Static, so one flag is shared by every GameOption value. It is set on any fallback to
    /// defaults and is never set back to false here.
    /// </summary>
    public static bool newlyCreated = false;
}
