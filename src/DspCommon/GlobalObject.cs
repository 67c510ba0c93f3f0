/*
 * Game-wide singleton component built before the first scene loads. Initialize sets up
 * configuration and logging, instantiates the global prefab and keeps it across scenes, then sets
 * shader globals and restores the operation counter, language and version list. Each frame it
 * counts key presses while the game runs and brackets cursor determination between FixedUpdate and
 * LateUpdate. LateUpdate also uploads the local planet's or player's pose to a global shader
 * buffer. On quit it saves the language and counter and releases the buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class GlobalObject : MonoBehaviour
{
    /// <summary>
    /// Null until Initialize has cached the instance; the lookup includes inactive children.
    /// </summary>
    public static AssetList[] preloadLists => inst != null ? inst.GetComponentsInChildren<AssetList>(true) : null;
    private static GlobalObject inst = null;

    public ulong debugTextureMemory;

    /// <summary>
    /// A single element reused every frame as the upload source for relativeBuffer.
    /// </summary>
    private PoseLF[] relativePose = new PoseLF[1];
    /// <summary>
    /// Created on first upload and released in OnDestroy.
    /// </summary>
    private ComputeBuffer relativeBuffer;

    /// <summary>
    /// Key presses counted while the game runs, persisted under "opCounter".
    /// </summary>
    public static int opCounter;

    public static List<Version> versionList;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        GameConfig.Init();
        XLogHandler.Register();

        var go = Instantiate(Resources.Load("Global/Global Object")) as GameObject;
        DontDestroyOnLoad(go);
        go.name = "Global";
        inst = go.GetComponent<GlobalObject>();

        GlobalObject.SetShaderGlobalVars();

        opCounter = PlayerPrefs.GetInt("opCounter", 0);
        // Falls back to zhCN when no language is saved; assigning it fires OnLanguageChange when
        // it differs from the current value.
        Localization.language = (Language)PlayerPrefs.GetInt("language", (int)Language.zhCN);
        LoadVersions();
    }

    void Update()
    {
        if (inst == null)
        {
            Debug.LogError("Global static objects missing!");
            Application.Quit();
        }

        if (GameMain.isRunning)
        {
            if (Input.anyKeyDown)
            {
                opCounter++;
            }
        }
    }

    void FixedUpdate()
    {
        UICursor.BeginCursorDetermine();
    }

    void LateUpdate()
    {
        UICursor.EndCursorDetermine();
        UpdateShaderRelativePose();
    }

    void OnDestroy()
    {
        if (relativeBuffer != null)
        {
            relativeBuffer.Release();
            relativeBuffer = null;
        }
    }

    void OnApplicationQuit()
    {
        DSPGame.HandleMonoApplicationQuit();
        SaveLastLanguage();
        SaveOpCounter();
        // OnDestroy nulls the buffer after releasing it, so the later destroy call finds nothing
        // to release.
        OnDestroy();
    }

    void OnApplicationFocus(bool focus)
    {
        Input.ResetInputAxes();
        VFInput.ResetAllAxes();
    }

    public static void SetShaderGlobalVars()
    {
        Shader.SetGlobalVector("_Global_SunDir", new Vector4(-0.6f, 0.8f, 0f, 0f));
        Shader.SetGlobalVector("_Global_Particle_Tint", new Vector4(0f, 0f, 0f, 0f));
        Shader.SetGlobalColor("_Global_Biomo_Color0", Color.clear);
        Shader.SetGlobalColor("_Global_Biomo_Color1", Color.clear);
        Shader.SetGlobalColor("_Global_Biomo_Color2", Color.clear);
    }

    /// <summary>
    /// Each call resets the pose to the origin with identity rotation. It then takes the local
    /// planet's position and rotation, or else only the player's position. The 40-byte stride must
    /// match the size of PoseLF and the shader's struct.
    /// </summary>
    public void UpdateShaderRelativePose()
    {
        if (relativeBuffer == null)
            relativeBuffer = new ComputeBuffer(1, 40, ComputeBufferType.Default);

        relativePose[0].x = relativePose[0].y = relativePose[0].z = relativePose[0].rx = relativePose[0].ry = relativePose[0].rz = 0f;
        relativePose[0].rw = 1f;
        if (GameMain.localPlanet != null)
        {
            relativePose[0].x = GameMain.localPlanet.uPosition.x;
            relativePose[0].y = GameMain.localPlanet.uPosition.y;
            relativePose[0].z = GameMain.localPlanet.uPosition.z;
            relativePose[0].rx = GameMain.localPlanet.runtimeRotation.x;
            relativePose[0].ry = GameMain.localPlanet.runtimeRotation.y;
            relativePose[0].rz = GameMain.localPlanet.runtimeRotation.z;
            relativePose[0].rw = GameMain.localPlanet.runtimeRotation.w;
        }
        else if (GameMain.mainPlayer != null)
        {
            relativePose[0].x = GameMain.mainPlayer.uPosition.x;
            relativePose[0].y = GameMain.mainPlayer.uPosition.y;
            relativePose[0].z = GameMain.mainPlayer.uPosition.z;
        }
        relativeBuffer.SetData(relativePose, 0, 0, 1);
        Shader.SetGlobalBuffer("_Global_Relative_Buffer", relativeBuffer);
    }

    public static void SaveLastLanguage()
    {
        PlayerPrefs.SetInt("language", (int)Localization.language);
        PlayerPrefs.Save();
    }

    public static void SaveOpCounter()
    {
        PlayerPrefs.SetInt("opCounter", opCounter);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Lines are split on CRLF only. An entry is kept when Build and Minor are both above zero and
    /// its Build is not yet listed, so the first line wins. On any exception the entries parsed so
    /// far are still sorted. The last, highest entry then supplies GameConfig.gameVersion's Build.
    /// </summary>
    public static void LoadVersions()
    {
        versionList = new List<Version>();
        try
        {
            string allText = File.ReadAllText(GameConfig.versionFilename);
            string[] array = allText.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i].Trim();
                Version item = default(Version);
                item.FromFullString(text);
                if (item.Build > 0 && item.Minor > 0 && !versionList.Exists((Version iter) => iter.Build == item.Build))
                {
                    versionList.Add(item);
                }
            }
            versionList.Sort(VersionCompare);
        }
        catch
        {
            versionList.Sort(VersionCompare);
        }

        if (versionList.Count > 0)
        {
            Version version = versionList[versionList.Count - 1];
            // gameVersion is copied, changed and assigned back whole, so only Build changes.
            Version value = GameConfig.gameVersion;
            value.Build = version.Build;
            GameConfig.gameVersion = value;
        }
    }

    /// <summary>
    /// Orders by sig, then by Build; a negative result puts lhs first.
    /// </summary>
    public static int VersionCompare(Version lhs, Version rhs)
    {
        if (lhs.sig < rhs.sig) return -1;
        if (lhs.sig > rhs.sig) return 1;
        return lhs.Build - rhs.Build;
    }
}
