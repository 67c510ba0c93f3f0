/*
 * Holds per-save view and interface preferences: the camera pose in universe coordinates, the
 * reform cursor size, replicator multipliers, the tutorial tips that are open, and display
 * toggles. Collect and CollectComplete copy these from live game objects, Export and Import move
 * them through a versioned binary block, and Restore pushes them back into the game. Init must run
 * before Collect or Restore, because both reach the player and the reference frame through
 * gameData. The camera pose is captured and saved here, but Restore does not apply it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GamePrefsData
{
    /// <summary>
    /// The collections are allocated once here, so Clear and the Load methods never meet a null
    /// collection.
    /// </summary>
    public GamePrefsData()
    {
        this.replicatorMultipliers = new Dictionary<int, int>();
        this.tutorialShowing = new HashSet<int>();
    }

    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;
    }

    /// <summary>
    /// Drops the game reference and empties both collections; the object can be used again after
    /// another Init.
    /// </summary>
    public void Free()
    {
        this.gameData = null;
        this.replicatorMultipliers.Clear();
        this.tutorialShowing.Clear();
    }

    /// <summary>
    /// These are the same values Import falls back to when a block has format 0.
    /// </summary>
    public void SetForNewGame()
    {
        this.reformCursorSize = 2;
        this.replicatorMultipliers.Clear();
        this.tutorialShowing.Clear();
        this.detailPower = false;
        this.detailVein = false;
        this.detailSpaceGuide = true;
        this.detailSign = true;
        this.detailIcon = true;
        this.detailLight = true;
    }

    public void Collect()
    {
        // In the menu demo nothing is gathered, and every field keeps its earlier value.
        if (!GameMain.instance.isMenuDemo)
        {
            Player mainPlayer = this.gameData.mainPlayer;
            PlayerAction_Build actionBuild = mainPlayer.controller.actionBuild;
            Transform transform = GameCamera.main.transform;
            VectorLF3 localPosition = (VectorLF3)transform.localPosition;
            Quaternion localRotation = transform.localRotation;
            // The camera transform is local to a moving reference frame, so it is rotated by
            // relativeRot and offset by relativePos; e.g. identity rotation, relativePos
            // (1000,0,0) and local (1,2,3) give (1001,2,3).
            this.cameraUPos = Maths.QRotateLF(this.gameData.relativeRot, localPosition) + this.gameData.relativePos;
            this.cameraURot = this.gameData.relativeRot * localRotation;
            this.reformCursorSize = actionBuild.reformSize;
        }
    }

    public void CollectComplete()
    {
        if (!GameMain.instance.isMenuDemo)
        {
            this.Collect();
            UIGame uiGame = UIRoot.instance.uiGame;
            Dictionary<int, int> multipliers = uiGame.replicator.multipliers;
            // When the UI has no dictionary, the previously stored multipliers stay untouched.
            if (multipliers != null)
            {
                this.replicatorMultipliers.Clear();
                foreach (var kv in multipliers)
                {
                    this.replicatorMultipliers[kv.Key] = kv.Value;
                }
            }
            this.tutorialShowing.Clear();
            List<UITutorialTipEntry> entryShowed = uiGame.tutorialTip.entryShowed;
            foreach (var entry in entryShowed)
            {
                // Only entries whose two ids match are kept, because Restore reopens each tip
                // passing the same id for both.
                if (entry.tutorialId == entry.functionId)
                {
                    this.tutorialShowing.Add(entry.tutorialId);
                }
            }
            this.detailPower = PowerSystemRenderer.powerGraphOn;
            this.detailVein = uiGame.dfVeinOn;
            this.detailSpaceGuide = uiGame.dfSpaceGuideOn;
            this.detailSign = EntitySignRenderer.showSign;
            this.detailIcon = EntitySignRenderer.showIcon;
        }
    }

    public void Restore()
    {
        if (!GameMain.instance.isMenuDemo)
        {
            Player mainPlayer = this.gameData.mainPlayer;
            PlayerAction_Build actionBuild = mainPlayer.controller.actionBuild;
            actionBuild.reformSize = this.reformCursorSize;
            UIGame uiGame = UIRoot.instance.uiGame;
            Dictionary<int, int> multipliers = uiGame.replicator.multipliers;
            if (multipliers != null)
            {
                // The live dictionary is emptied first, so it ends up holding exactly the saved
                // pairs.
                multipliers.Clear();
                foreach (var kv in this.replicatorMultipliers)
                {
                    multipliers[kv.Key] = kv.Value;
                }
            }
            // This single errorDesc is shared by reference across every popup call and is not
            // inspected afterwards.
            string errorDesc = null;
            foreach (int id in this.tutorialShowing)
            {
                uiGame.tutorialTip.PopupTutorialTip(id, id, 0, ref errorDesc, false);
            }
            PowerSystemRenderer.powerGraphOn = this.detailPower;
            uiGame.dfVeinOn = this.detailVein;
            uiGame.dfSpaceGuideOn = this.detailSpaceGuide;
            EntitySignRenderer.showSign = this.detailSign;
            EntitySignRenderer.showIcon = this.detailIcon;
        }
    }

    public void Export(BinaryWriter w)
    {
        // Format number 2 tells Import which trailing sections exist; the write order below must
        // match Import's read order exactly.
        w.Write(2);
        w.Write(this.cameraUPos.x);
        w.Write(this.cameraUPos.y);
        w.Write(this.cameraUPos.z);
        w.Write(this.cameraURot.x);
        w.Write(this.cameraURot.y);
        w.Write(this.cameraURot.z);
        w.Write(this.cameraURot.w);
        w.Write(this.reformCursorSize);
        this.SaveReplicatorMultipliers(w);
        w.Write(this.detailPower);
        w.Write(this.detailVein);
        w.Write(this.detailSpaceGuide);
        w.Write(this.detailSign);
        w.Write(this.detailIcon);
        this.SaveTutorialShowing(w);
    }

    public void Import(BinaryReader r)
    {
        // The camera pose is always present; format 1 or higher adds the cursor, multipliers and
        // toggles, and 2 or higher adds the tutorial list. A format-1 block, for example, loads
        // everything but clears the tutorial set.
        int num = r.ReadInt32();
        this.cameraUPos.x = r.ReadDouble();
        this.cameraUPos.y = r.ReadDouble();
        this.cameraUPos.z = r.ReadDouble();
        this.cameraURot.x = r.ReadSingle();
        this.cameraURot.y = r.ReadSingle();
        this.cameraURot.z = r.ReadSingle();
        this.cameraURot.w = r.ReadSingle();
        if (num >= 1)
        {
            this.reformCursorSize = r.ReadInt32();
            this.LoadReplicatorMultipliers(r);
            this.detailPower = r.ReadBoolean();
            this.detailVein = r.ReadBoolean();
            this.detailSpaceGuide = r.ReadBoolean();
            this.detailSign = r.ReadBoolean();
            this.detailIcon = r.ReadBoolean();
        }
        else
        {
            this.reformCursorSize = 2;
            this.replicatorMultipliers.Clear();
            this.detailPower = false;
            this.detailVein = false;
            this.detailSpaceGuide = true;
            this.detailSign = true;
            this.detailIcon = true;
        }
        if (num >= 2)
        {
            this.LoadTutorialShowing(r);
        }
        else
        {
            this.tutorialShowing.Clear();
        }
    }

    /// <summary>
    /// Layout is an int count followed by int key/value pairs, in the dictionary's enumeration
    /// order.
    /// </summary>
    public void SaveReplicatorMultipliers(BinaryWriter w)
    {
        w.Write(this.replicatorMultipliers.Count);
        foreach (var kv in this.replicatorMultipliers)
        {
            w.Write(kv.Key);
            w.Write(kv.Value);
        }
    }

    /// <summary>
    /// Clears before reading; a repeated key in the stream overwrites, so the last one wins, and a
    /// zero or negative count leaves the dictionary empty.
    /// </summary>
    public void LoadReplicatorMultipliers(BinaryReader r)
    {
        this.replicatorMultipliers.Clear();
        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int key = r.ReadInt32();
            int value = r.ReadInt32();
            this.replicatorMultipliers[key] = value;
        }
    }

    public void SaveTutorialShowing(BinaryWriter w)
    {
        w.Write(this.tutorialShowing.Count);
        foreach (int value in this.tutorialShowing)
        {
            w.Write(value);
        }
    }

    /// <summary>
    /// Duplicate ids collapse in the set; a zero or negative count leaves it empty.
    /// </summary>
    public void LoadTutorialShowing(BinaryReader r)
    {
        this.tutorialShowing.Clear();
        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int value = r.ReadInt32();
            this.tutorialShowing.Add(value);
        }
    }

    /// <summary>
    /// Set by Init and cleared by Free; Collect and Restore dereference it.
    /// </summary>
    public GameData gameData;
    /// <summary>
    /// Universe-space camera position, which is written here as three doubles.
    /// </summary>
    public VectorLF3 cameraUPos;
    public Quaternion cameraURot;
    public int reformCursorSize;
    public Dictionary<int, int> replicatorMultipliers;
    public HashSet<int> tutorialShowing;
    public bool detailPower;
    public bool detailVein;
    public bool detailSpaceGuide;
    public bool detailSign;
    public bool detailIcon;
    public bool detailLight;
}
