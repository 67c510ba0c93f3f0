/*
 * Debug cheat handler. LeftShift+F4 toggles active, and while active each of keypads 1 to 9
 * applies one immediate change to the package, mecha stats, drones or tech history. GameTick just
 * calls Update, which polls Unity's Input directly, so key-down checks only see presses in the
 * frame where GameTick runs.
 */
#pragma warning disable 0168
using UnityEngine;

public class PlayerAction_Test : PlayerAction
{
    public PlayerAction_Test() {
    }

    public override void GameTick(long timei)
    {
        this.Update();
    }

    /// <summary>
    /// Toggles on LeftShift+F4 and logs a fixed block of messages whenever the mode is switched on.
    /// </summary>
    public void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F4))
        {
            this.active = !this.active;
            Debug.Log(this.active ? "Test mode - ON -" : "Test mode - OFF -");
            if (this.active)
            {
                Debug.Log("按小键盘1：获得所有物品并扩展背包");
                Debug.Log("按小键盘2：加快行走速度及采集速度，加快能量恢复速度");
                Debug.Log("按小键盘3：增加一些传送带和分拣器");
                Debug.Log("按小键盘4：建设机器人 +1");
                Debug.Log("按小键盘5：建设机器人满级");
                Debug.Log("按小键盘6：解锁当前科技");
                Debug.Log("按小键盘7：解锁驱动技术I");
                Debug.Log("按小键盘8：解锁驱动技术II 最大化能量");
                Debug.Log("按小键盘9：机甲曲速解锁");
            }
        }
        if (this.active)
        {
            // Sets the package size to 120 and adds one full stack of every item prototype.
            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                for (int i = 0; i < LDB.items.dataArray.Length; i++)
                {
                    ItemProto itemProto = LDB.items.dataArray[i];
                    this.player.package.SetSize(120);
                    this.player.package.AddItem(itemProto.ID, itemProto.StackSize, false);
                }
            }
            // Overwrites these mecha stats and the tech speed with fixed values rather than adding
            // to them.
            if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                this.player.mecha.miningSpeed = 20f;
                this.player.mecha.walkSpeed = 16f;
                this.player.mecha.replicateSpeed = 5f;
                this.player.mecha.reactorPowerGen = 1500000.0;
                GameMain.history.techSpeed = 20;
            }
            // Adds fixed counts of six item ids.
            if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                this.player.package.AddItem(2001, 1000, false);
                this.player.package.AddItem(2002, 1000, false);
                this.player.package.AddItem(2003, 1000, false);
                this.player.package.AddItem(2011, 250, false);
                this.player.package.AddItem(2012, 250, false);
                this.player.package.AddItem(2013, 250, false);
            }
            // Each press adds exactly one drone.
            if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                Mecha mecha = this.player.mecha;
                mecha.droneCount++;
            }
            // Sets drone movement and speed to fixed values.
            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                this.player.mecha.droneMovement = 4;
                this.player.mecha.droneSpeed = 20f;
            }
            // Adds exactly the hashes still missing for the current research; nothing happens when
            // currentTech is 0.
            if (Input.GetKeyDown(KeyCode.Keypad6))
            {
                GameHistoryData history = GameMain.history;
                if (history.currentTech > 0)
                {
                    TechState techState = history.TechState(history.currentTech);
                    long num = techState.hashNeeded - techState.hashUploaded;
                    history.AddTechHash(num);
                }
            }
            // Each tech is unlocked only if not already unlocked, and thrusterLevel is raised to
            // at least 1, never lowered.
            if (Input.GetKeyDown(KeyCode.Keypad7))
            {
                if (!GameMain.history.TechUnlocked(2901))
                {
                    GameMain.history.UnlockTech(2901);
                }
                if (this.player.mecha.thrusterLevel < 1)
                {
                    this.player.mecha.thrusterLevel = 1;
                }
            }
            // Unlocks two techs and raises thrusterLevel, energy cap, stored energy and reactor
            // output to fixed floors; values already above those floors are kept.
            if (Input.GetKeyDown(KeyCode.Keypad8))
            {
                if (!GameMain.history.TechUnlocked(2902))
                {
                    GameMain.history.UnlockTech(2902);
                }
                if (!GameMain.history.TechUnlocked(2903))
                {
                    GameMain.history.UnlockTech(2903);
                }
                if (this.player.mecha.thrusterLevel < 2)
                {
                    this.player.mecha.thrusterLevel = 2;
                }
                if (this.player.mecha.coreEnergyCap < 20000000000.0)
                {
                    this.player.mecha.coreEnergyCap = 20000000000.0;
                }
                if (this.player.mecha.coreEnergy < 20000000000.0)
                {
                    this.player.mecha.coreEnergy = 20000000000.0;
                }
                if (this.player.mecha.reactorPowerGen < 10000000.0)
                {
                    this.player.mecha.reactorPowerGen = 10000000.0;
                }
            }
            // Unlocks five techs if needed and raises thrusterLevel to at least 3.
            if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                if (!GameMain.history.TechUnlocked(2901))
                {
                    GameMain.history.UnlockTech(2901);
                }
                if (!GameMain.history.TechUnlocked(2902))
                {
                    GameMain.history.UnlockTech(2902);
                }
                if (!GameMain.history.TechUnlocked(2903))
                {
                    GameMain.history.UnlockTech(2903);
                }
                if (!GameMain.history.TechUnlocked(1704))
                {
                    GameMain.history.UnlockTech(1704);
                }
                if (!GameMain.history.TechUnlocked(2904))
                {
                    GameMain.history.UnlockTech(2904);
                }
                if (this.player.mecha.thrusterLevel < 3)
                {
                    this.player.mecha.thrusterLevel = 3;
                }
            }
        }
    }

    /// <summary>
    /// False by default, so every keypad cheat stays off until LeftShift+F4 is pressed.
    /// </summary>
    public bool active;
}
