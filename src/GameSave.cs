/*
 * Reads and writes whole-game save files in a folder set by GameConfig, and reads just their
 * headers for listings. Every save starts with a fixed header: six signature characters, the total
 * file length, a header version, the client version, the game tick, the save time and an optional
 * screenshot. GameMain.data then writes the rest of the body through Export, and Import reads it
 * back. AutoSave writes a staging file and rotates it through four numbered slots.
 * LoadCurrentGameInResource copies a bundled save into that staging file and loads it like any
 * other save.
 */
using System;
using System.IO;
using UnityEngine;

public static class GameSave
{
    public static readonly string saveExt = ".dsv";

    /// <summary>
    /// Staging name for AutoSave, which renames it into slot 0. LoadCurrentGameInResource also uses
    /// it as a scratch file.
    /// </summary>
    public static readonly string AutoSaveTmp = "_autosave_tmp";
    /// <summary>
    /// Slot 0 holds the newest autosave and slot 3 the oldest.
    /// </summary>
    public static readonly string AutoSave0 = "_autosave_0";
    private static readonly string AutoSave1 = "_autosave_1";
    private static readonly string AutoSave2 = "_autosave_2";
    private static readonly string AutoSave3 = "_autosave_3";

    public static readonly string LastExit = "_lastexit_";

    public static bool dontSaveToLastExit = false;

    /// <summary>
    /// Returns false when there is no game or when any step throws. The exception is logged, not
    /// rethrown. The name is passed through ValidFileName before the path is built.
    /// </summary>
    public static bool SaveCurrentGame(string saveName)
    {
        HighStopwatch timer = new HighStopwatch();
        timer.Begin();
        if(DSPGame.Game == null)
        {
            Debug.LogError("No game to save");
            return false;
        }
        GameCamera.CaptureSaveScreenShot();
        saveName = CommonUtils.ValidFileName(saveName);
        string saveFilePath = GameConfig.gameSaveFolder + saveName + saveExt;
        try
        {
            // The whole save is built in memory before the file is opened. If Export throws, no
            // file is created or truncated.
            using(MemoryStream memory = new MemoryStream((int)4194304))
            {
                using(BinaryWriter memw = new BinaryWriter(memory))
                {
                    // With BinaryWriter's default UTF-8 encoding, each of these ASCII characters
                    // takes one byte, so the signature spans offsets 0 to 5.
                    memw.Write('V');
                    memw.Write('F');
                    memw.Write('S');
                    memw.Write('A');
                    memw.Write('V');
                    memw.Write('E');
                    // Placeholder for the total byte count. It is patched once the body length is
                    // known.
                    memw.Write((Int64)0);
                    // Header version. LoadCurrentGame rejects anything below 4.
                    memw.Write((Int32)4);
                    memw.Write((Int32)GameConfig.gameVersion.Major);
                    memw.Write((Int32)GameConfig.gameVersion.Minor);
                    memw.Write((Int32)GameConfig.gameVersion.Release);
                    memw.Write(GameMain.gameTick);
                    memw.Write(DateTime.Now.Ticks);
                    // The image length is written even when it is 0, so readers can always read an
                    // Int32 and then skip or read that many bytes.
                    if(GameMain.data.screenShot != null)
                    {
                        int num = GameMain.data.screenShot.Length;
                        memw.Write((Int32)num);
                        memw.Write(GameMain.data.screenShot, 0, num);
                    }
                    else
                        memw.Write((Int32)0);
                    GameMain.data.Export(memw);
                    // Position after Export is the full file length, header included, because
                    // nothing was written past it yet.
                    long fileSize = memory.Position;
                    // Offset 6 follows the six signature bytes, so this overwrites the Int64
                    // placeholder in place.
                    memory.Seek(6L, SeekOrigin.Begin);
                    memw.Write(fileSize);
                    double time = timer.duration;
                    Debug.Log("Game save streamed, time cost: " + time + "s");
                    timer.Begin();
                    // FileMode.Create replaces any existing save of the same name.
                    using(FileStream fileStream = new FileStream(saveFilePath, FileMode.Create, FileAccess.Write))
                    {
                        memory.WriteTo(fileStream);
                    }
                    time = timer.duration;
                    Debug.Log("Game save file wrote, time cost: " + time + "s");
                }
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Writes the staging file first and renames it into the slots only after that save succeeds. A
    /// failed save leaves all four slots untouched. GlobalObject.SaveOpCounter is called on both
    /// outcomes.
    /// </summary>
    public static bool AutoSave()
    {	
        if(SaveCurrentGame(AutoSaveTmp))
        {
            string tmpFile = GameConfig.gameSaveFolder + AutoSaveTmp + saveExt;
            string slot0File = GameConfig.gameSaveFolder + AutoSave0 + saveExt;
            string slot1File = GameConfig.gameSaveFolder + AutoSave1 + saveExt;
            string slot2File = GameConfig.gameSaveFolder + AutoSave2 + saveExt;
            string slot3File = GameConfig.gameSaveFolder + AutoSave3 + saveExt;
            if(File.Exists(tmpFile))
            {
                // Slots are shifted oldest first, so each File.Move target has already been
                // vacated. Moving onto an existing file would throw.
                if(File.Exists(slot3File))
                {
                    File.Delete(slot3File);
                }
                if(File.Exists(slot2File))
                {
                    File.Move(slot2File, slot3File);
                }
                if(File.Exists(slot1File))
                {
                    File.Move(slot1File, slot2File);
                }
                if(File.Exists(slot0File))
                {
                    File.Move(slot0File, slot1File);
                }
                File.Move(tmpFile, slot0File);
            }
            GlobalObject.SaveOpCounter();
            return true;
        }
        GlobalObject.SaveOpCounter();
        return false;
    }

    public static bool SaveAsLastExit()
    {
        return SaveCurrentGame(LastExit);
    }

    /// <summary>
    /// The resource is named "Saves/" plus the index. Any file already at the staging path is
    /// overwritten. Returns false when no game exists or the resource is missing.
    /// </summary>
    public static bool LoadCurrentGameInResource(int index)
    {
        if(DSPGame.Game == null)
        {
            Debug.LogError("No game to load");
            return false;
        }
        TextAsset textAsset = Resources.Load<TextAsset>("Saves/" + index.ToString());
        if(textAsset == null)
        {
            return false;
        }
        string text = GameConfig.gameSaveFolder + AutoSaveTmp + saveExt;
        using (FileStream fileStream = new FileStream(text, FileMode.Create, FileAccess.Write))
        {
            fileStream.Write(textAsset.bytes, 0, textAsset.bytes.Length);
        }
        bool result = LoadCurrentGame(AutoSaveTmp);
        // The scratch copy is removed whatever result the load returned.
        File.Delete(text);
        return result;
    }

    /// <summary>
    /// Checks the signature, then that the recorded length equals the real file length, then that
    /// the header version is at least 4. Only after all three checks does it hand the reader to
    /// GameMain.data.Import. Each failed check logs an error and returns false.
    /// </summary>
    public static bool LoadCurrentGame(string saveName)
    {
        if(DSPGame.Game == null)
        {
            Debug.LogError("No game to load");
            return false;
        }
        saveName = CommonUtils.ValidFileName(saveName);
        string saveFilePath = GameConfig.gameSaveFolder + saveName + saveExt;
        if(!File.Exists(saveFilePath))
        {
            Debug.LogError("Game save not exist");
            return false;
        }
        try
        {
            using(FileStream fileIn = new FileStream(saveFilePath, FileMode.Open, FileAccess.Read))
            {
                using(BinaryReader r = new BinaryReader(fileIn))
                {
                    bool flag = true;
                    flag = flag && r.ReadChar() == 'V';
                    flag = flag && r.ReadChar() == 'F';
                    flag = flag && r.ReadChar() == 'S';
                    flag = flag && r.ReadChar() == 'A';
                    flag = flag && r.ReadChar() == 'V';
                    flag = flag && r.ReadChar() == 'E';
                    if(!flag)
                    {
                        Debug.LogError("Invalid game save file");
                        return false;
                    }
                    long fileLen = fileIn.Length;
                    long savFileLen = r.ReadInt64();
                    // A mismatch means the write stopped early or the file was altered, because
                    // the length is patched in only after the full body is streamed.
                    if(fileLen != savFileLen)
                    {
                        Debug.LogError("Incomplete game save");
                        return false;
                    }
                    int headerVersion = r.ReadInt32();
                    if(headerVersion < 4)
                    {
                        Debug.LogError("Game save is too old");
                        return false;
                    }
                    // These header fields must be consumed in write order so the reader reaches
                    // the image-size field.
                    int gameVersionMajor = r.ReadInt32();
                    int gameVersionMinor = r.ReadInt32();
                    int gameVersionRelease = r.ReadInt32();
                    Int64 gameTick = r.ReadInt64();
                    Int64 saveTimeTicks = r.ReadInt64();
                    int imageSize = r.ReadInt32();
                    if(imageSize > 0)
                    {
                        // Skips the screenshot on the underlying stream. Import then starts
                        // exactly where Export began writing.
                        fileIn.Seek((Int64)imageSize, SeekOrigin.Current);
                    }
                    GameMain.data.Import(r);
                }
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Null or empty names count as absent before any path is built.
    /// </summary>
    public static bool SaveExist(string saveName)
    {
        if(String.IsNullOrEmpty(saveName))
        {
            return false;
        }
        saveName = CommonUtils.ValidFileName(saveName);
        string saveFilePath = GameConfig.gameSaveFolder + saveName + saveExt;
        return File.Exists(saveFilePath);
    }

    /// <summary>
    /// Returns null instead of throwing for a null name, missing file, bad signature, length
    /// mismatch, header version below 1 or any read error. It accepts older headers than
    /// LoadCurrentGame does.
    /// </summary>
    public static GameSaveHeader ReadHeader(string saveName, bool readImage)
    {
        if(saveName == null)
        {
            return null;
        }
        saveName = CommonUtils.ValidFileName(saveName);
        string saveFilePath = GameConfig.gameSaveFolder + saveName + saveExt;
        if(!File.Exists(saveFilePath))
        {
            return null;
        }
        try
        {
            GameSaveHeader result = new GameSaveHeader();
            using(FileStream fileIn = new FileStream(saveFilePath, FileMode.Open, FileAccess.Read))
            {
                using(BinaryReader r = new BinaryReader(fileIn))
                {
                    bool flag = true;
                    flag = flag && r.ReadChar() == 'V';
                    flag = flag && r.ReadChar() == 'F';
                    flag = flag && r.ReadChar() == 'S';
                    flag = flag && r.ReadChar() == 'A';
                    flag = flag && r.ReadChar() == 'V';
                    flag = flag && r.ReadChar() == 'E';
                    if(!flag)
                    {
                        return null;
                    }
                    long fileLen = fileIn.Length;
                    result.fileSize = r.ReadInt64();
                    if(fileLen != result.fileSize)
                    {
                        return null;
                    }
                    result.headerVersion = r.ReadInt32();
                    if(result.headerVersion < 1)
                    {
                        return null;
                    }
                    result.gameClientVersion.Major = r.ReadInt32();
                    result.gameClientVersion.Minor = r.ReadInt32();
                    result.gameClientVersion.Release = r.ReadInt32();
                    result.gameTick = r.ReadInt64();
                    Int64 saveTimeTicks = r.ReadInt64();
                    // The stored value came from DateTime.Now.Ticks, so adding it to a default
                    // DateTime restores that moment.
                    result.saveTime = new DateTime().AddTicks(saveTimeTicks);
                    // When no image is requested, reading stops after the save time and themeImage
                    // keeps its initial value.
                    if(readImage)
                    {
                        int imageSize = r.ReadInt32();
                        result.themeImage = r.ReadBytes(imageSize);
                    }
                }
            }
            return result;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
