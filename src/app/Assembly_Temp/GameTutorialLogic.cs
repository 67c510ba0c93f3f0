/*
 * Shows tutorial tips on a timer and after in-game events, and requests two advisor tips about the
 * local factory. GameTick does its work only on positive multiples of 60 ticks and treats each
 * such pass as one second. A tip is either shown at once through uiGame.tutorialTip or queued as a
 * PopDesc in popOrders with a delay in passes. UpdatePopOrder counts that delay down and shows the
 * tip at zero. NotifyOnBuild and NotifyOnRecipeCopyTip add to the same queue from outside the
 * tick. Init must run before any other member, because it sets gameData, history, uiGame and
 * popOrders, and Free sets them back to null.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameTutorialLogic
{
    /// <summary>
    /// One queued popup. seconds is the number of UpdatePopOrder passes still to wait; the other
    /// fields are handed unchanged to tutorialTip.PopupTutorialTip.
    /// </summary>
    public class PopDesc
    {
        public int seconds;
        public int tutorialId;
        public int functionId;
        public int color;
        public string overrideText;

        public PopDesc(int _tutorialId, int _functionId, int _color)
        {
            this.seconds = 0;
            this.tutorialId = _tutorialId;
            this.functionId = _functionId;
            this.color = _color;
            this.overrideText = null;
        }
        /// <summary>
        /// Uses the tutorial id as the function id as well, with color 0. The one-argument
        /// NoPopOrder matches only orders whose two ids are equal, which is the shape this
        /// produces.
        /// </summary>
        public static PopDesc SimplePop(int tutorialId)
        {
            return new PopDesc(tutorialId, tutorialId, 0);
        }
    }
    
    private GameData gameData;
    private GameHistoryData history;
    private UIGame uiGame;
    /// <summary>
    /// Override texts passed by ref: index 0 goes with the queued tip 11 / 2011001, index 1 with
    /// tip 6, and index 2 with tip 7.
    /// </summary>
    private string[] advancedTip = new string[] { "G进行低空飞行", "G机甲核心能量不足", "G研究速度过慢" };
    public const int TECH_MINING = 1001;
    public const int TECH_BELT = 1601;
    /// <summary>
    /// Counts the passes on which the research rate sat in the low band. When it reaches 300, tip 7
    /// pops and the counter is reset.
    /// </summary>
    public float lowResearchSpeedTime;
    /// <summary>
    /// Number of low-research popups shown so far; the check stops after 3.
    /// </summary>
    public int lowResearchSpeedPops;
    public List<PopDesc> popOrders;
    
	public GameTutorialLogic()
	{
	}
	
	/// <summary>
	/// Reads UIRoot.instance.uiGame, so the UI root must exist before this call.
	/// </summary>
	public void Init(GameData _gameData)
	{
	    this.gameData = _gameData;
        this.history = this.gameData.history;
        this.uiGame = UIRoot.instance.uiGame;
        this.popOrders = new List<PopDesc>();
	}
	
	/// <summary>
	/// After this, GameTick, UpdatePopOrder and the NoPopOrder methods would dereference the nulled
	/// fields, so nothing may call them until Init runs again.
	/// </summary>
	public void Free()
	{
        this.popOrders.Clear();
        this.popOrders = null;
        this.history = null;
        this.gameData = null;
        this.uiGame = null;
	}
	
	public void GameTick(long time)
	{
        // Skips tick 0 and every tick that is not a multiple of 60. For example, time 120 gives
        // timeSeconds 2, which makes tips 1 and 2 eligible.
        if (time % 60L == 0L && time > 0L)
        {
            Player player = this.gameData.mainPlayer;
            int timeSeconds = (int)(time / 60L);
            // These direct popups are retried on every pass for as long as history still reports
            // the tutorial as locked: tip 1 from the first second, tip 2 from the second, and tip
            // 3 after 25 seconds.
            if (timeSeconds > 0 && this.TutorialNotUnlocked(1))
            {
                this.PopupTutorialTip(1);
            }
            if (timeSeconds > 1 && this.TutorialNotUnlocked(2))
            {
                this.PopupTutorialTip(2);
            }
            if (timeSeconds > 25 && this.TutorialNotUnlocked(3))
            {
                this.PopupTutorialTip(3);
            }
            // NoPopOrder keeps a second copy of tip 4 out of the queue while one is pending, so
            // the tip shows once, after its 4-pass delay.
            if(this.history.TechUnlocked(TECH_MINING) && this.NoPopOrder(4) && this.TutorialNotUnlocked(4))
            {
                this.AddPopOrder(4, 4);
            }
            // Fires while core energy is below 20% of its capacity, using advancedTip[1] as the
            // override text.
            if (player.mecha.coreEnergy / player.mecha.coreEnergyCap < 0.2 && this.TutorialNotUnlocked(6))
            {
                this.PopupTutorialTip(6, 6, 1, ref this.advancedTip[1]);
            }
            if(this.history.TechUnlocked(TECH_BELT) && this.NoPopOrder(9) && this.TutorialNotUnlocked(9))
            {
                this.AddPopOrder(4, 9);
            }
            // Watches only lab techs that need at least 72000 hashes. A rate of 9 to 19 per 10
            // frames adds one pass, a rate above 25 resets the count, and values from 20 to 25 or
            // below 9 leave it unchanged.
            if(this.lowResearchSpeedPops < 3)
            {
                TechProto currentTechProto = LDB.techs.Select(this.history.currentTech);
                if (currentTechProto != null && currentTechProto.IsLabTech && currentTechProto.HashNeeded >= 72000L)
                {
                    int techHashedFor = GameMain.statistics.techHashedFor10Frames;
                    if (techHashedFor < 20 && techHashedFor >= 9)
                    {
                        this.lowResearchSpeedTime += 1f;
                    }
                    else if(techHashedFor > 25)
                    {
                        this.lowResearchSpeedTime = 0f;
                    }
                    if(this.lowResearchSpeedTime >= 300f)
                    {
                        this.PopupTutorialTip(7, 2011002, 1, ref this.advancedTip[2]);
                        this.lowResearchSpeedTime = 0f;
                        this.lowResearchSpeedPops += 1;

                    }
                }
            }
            // The two-argument NoPopOrder is needed because this order's function id differs from
            // its tutorial id. Feature key 1000110 is set below once the movement state reaches 2,
            // and that stops this order from being queued.
            if (gameData.mainPlayer.mecha.thrusterLevel == 1 && this.NoPopOrder(11, 2011001) && this.FunctionNotUsed(2011001) && this.FunctionNotUsed(1000110))
            {
                this.AddPopOrder(10, 11, 2011001, 0, ref this.advancedTip[0]);
            }
            if (timeSeconds > 5 && this.TutorialNotUnlocked(11))
            {
                this.PopupTutorialTip(11);
            }
            if(gameData.mainPlayer.mecha.thrusterLevel >= 2 && this.NoPopOrder(12) && this.TutorialNotUnlocked(12))
            {
                this.AddPopOrder(7, 12);
            }
            if((int)player.movementState >= 2)
            {
                this.history.RegFeatureKey(1000110);
            }
            // Runs after this pass has queued its orders, so new orders are counted down in the
            // same pass. For example, AddPopOrder(4, 4) goes 4, 3, 2, 1, 0 and shows on the fifth
            // pass.
            this.UpdatePopOrder();
            PlanetFactory activeFactory = gameData.localPlanet != null && gameData.localPlanet.factoryLoaded ? gameData.localPlanet.factory : null;
            // The advisor checks run only every 300 ticks, which is every fifth pass, and only
            // when no advisor tip is already on screen.
            if (activeFactory != null && !this.uiGame.advisorTip.active && time % 300L == 0L)
            {
                // Scans entity slots from 1 to entityCursor - 1 and skips slots whose id does not
                // match their index. The first power consumer with no network, a missing network
                // or a consumer ratio below 0.1 requests tip 14, and the feature key is set so the
                // tip is not requested again.
                if (this.FunctionNotUsed(2000014) && activeFactory.entityCount < 200)
                {
                    for (int i = 1; i < activeFactory.entityCursor; i++)
                    {
                        EntityData entityData = activeFactory.entityPool[i];
                        if (entityData.id == i && entityData.powerConId > 0)
                        {
                            PowerConsumerComponent powerConsumerComponent = activeFactory.powerSystem.consumerPool[entityData.powerConId];
                            if (powerConsumerComponent.networkId == 0 || activeFactory.powerSystem.netPool[powerConsumerComponent.networkId] == null || activeFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio < 0.1f)
                            {
                                this.uiGame.RequestAdvisorTip(14); // 电力不足建议
                                GameMain.history.RegFeatureKey(2000014);
                                break;
                            }
                        }
                    }
                }
                // Poorly powered consumers are skipped with continue, so they never reach the
                // recipe test. The first assembler with recipeId 0 requests tip 19 and sets
                // feature key 2000019.
                if (this.FunctionNotUsed(2000019) && activeFactory.entityCount < 200)
                {
                    for (int i = 1; i < activeFactory.entityCursor; i++)
                    {
                        EntityData entityData = activeFactory.entityPool[i];
                        if (entityData.id == i && entityData.powerConId > 0)
                        {
                            PowerConsumerComponent powerConsumerComponent = activeFactory.powerSystem.consumerPool[entityData.powerConId];
                            if (powerConsumerComponent.networkId == 0 || activeFactory.powerSystem.netPool[powerConsumerComponent.networkId] == null || activeFactory.powerSystem.netPool[powerConsumerComponent.networkId].consumerRatio < 0.1f)
                            {
                                continue;
                            }
                        }
                        if (entityData.id == i && entityData.assemblerId > 0)
                        {
                            AssemblerComponent assemblerComponent = activeFactory.factorySystem.assemblerPool[entityData.assemblerId];
                            if (assemblerComponent.recipeId == 0)
                            {
                                this.uiGame.RequestAdvisorTip(19); // 未设置制作配方
                                GameMain.history.RegFeatureKey(2000019);
                                break;
                            }
                        }
                    }
                }
            }
        }
	}
    /// <summary>
    /// Called with the item proto of a built object. It queues tip 5 for a power node with a delay
    /// of 3, tip 7 for a lab with a delay of 5, and tip 10 for a gamma-ray receiver with a delay of
    /// 4.
    /// </summary>
    public void NotifyOnBuild(int protoId, int entityId)
    {
        if(this.TutorialNotUnlocked(5))
        {
            ItemProto proto = LDB.items.Select(protoId);
            if(proto != null && proto.prefabDesc.isPowerNode && this.NoPopOrder(5))
            {
                this.AddPopOrder(3, 5);
            }
        }
        if (this.TutorialNotUnlocked(7))
        {
            ItemProto proto = LDB.items.Select(protoId);
            if(proto != null && proto.prefabDesc.isLab && this.NoPopOrder(7))
            {
                this.AddPopOrder(5, 7);
            }
        }
        if(this.TutorialNotUnlocked(10))
        {
            ItemProto proto = LDB.items.Select(protoId);
            if(proto != null && proto.prefabDesc.gammaRayReceiver && this.NoPopOrder(10))
            {
                this.AddPopOrder(4, 10);
            }
        }
    }
    /// <summary>
    /// Counts slots with an assembler and stops at 20. Reaching 20 queues tip 8 with a delay of one
    /// pass.
    /// </summary>
    public void NotifyOnRecipeCopyTip()
    {
        if (this.TutorialNotUnlocked(8))
        {
            if (this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded)
            {
                int entityCursor = this.gameData.localPlanet.factory.entityCursor;
                EntityData[] entityPool = this.gameData.localPlanet.factory.entityPool;
                int assemblerCount = 0;
                bool found = false;
                for (int i = 1; i < entityCursor; i++)
                {
                    if (entityPool[i].assemblerId > 0)
                    {
                        assemblerCount += 1;
                        if (assemblerCount >= 20)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (found && this.NoPopOrder(8))
                {
                    this.AddPopOrder(1, 8);
                }
            }
        }
    }
	#region Private API	
    bool TutorialNotUnlocked(int tutorialId)
    {
        return !this.history.TutorialUnlocked(tutorialId);
    }
    bool FunctionNotUsed(int functionId)
    {
        return !this.history.HasFeatureKey(functionId);
    }
    /// <summary>
    /// All three overloads pass false as the last argument. The override text goes by ref, so the
    /// callee can assign to pop.overrideText or to the caller's variable.
    /// </summary>
    void PopupTutorialTip(PopDesc pop)
    {
        this.uiGame.tutorialTip.PopupTutorialTip(pop.tutorialId, pop.functionId, pop.color, ref pop.overrideText, false);
    }
    /// <summary>
    /// Passes a local null as the override text.
    /// </summary>
    void PopupTutorialTip(int tutorialId)
    {
        string message = null;
        this.uiGame.tutorialTip.PopupTutorialTip(tutorialId, tutorialId, 0, ref message, false);
    }
    void PopupTutorialTip(int tutorialId, int functionId, int color, ref string overrideText)
    {
        this.uiGame.tutorialTip.PopupTutorialTip(tutorialId, functionId, color, ref overrideText, false);
    }
    public void AddPopOrder(int seconds, int tutorialId)
    {
        PopDesc order = PopDesc.SimplePop(tutorialId);
        order.seconds = seconds;
        this.popOrders.Add(order);
    }
    /// <summary>
    /// Copies the string reference when the order is queued, so later reassigning the advancedTip
    /// entry does not change this order.
    /// </summary>
    public void AddPopOrder(int seconds, int tutorialId, int functionId, int color, ref string overrideText)
    {
        PopDesc order = new PopDesc(tutorialId, functionId, color);
        order.seconds = seconds;
        order.overrideText = overrideText;
        this.popOrders.Add(order);
    }
    /// <summary>
    /// Shows and removes entries at zero and decrements the others. The i-- after RemoveAt keeps
    /// the next element from being skipped; for example, a list [0, 3] becomes [2].
    /// </summary>
    public void UpdatePopOrder()
    {
        for (int i = 0;i<this.popOrders.Count;i++)
        {
            if(this.popOrders[i].seconds == 0)
            {
                this.PopupTutorialTip(this.popOrders[i]);
                this.popOrders.RemoveAt(i);
                i--;
            }
            else
            {
                this.popOrders[i].seconds--;
            }
        }
    }
    /// <summary>
    /// Matches only orders whose tutorial id and function id both equal tutorialId, so a pending 11
    /// / 2011001 order does not count as tip 11.
    /// </summary>
    public bool NoPopOrder(int tutorialId)
    {
        for(int i = 0;i<this.popOrders.Count;i++)
        {
            if(this.popOrders[i].tutorialId == tutorialId && this.popOrders[i].functionId == tutorialId)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Matches the exact pair of tutorial id and function id.
    /// </summary>
    public bool NoPopOrder(int tutorialId, int functionId)
    {
        for (int i = 0; i < this.popOrders.Count; i++)
        {
            if (this.popOrders[i].tutorialId == tutorialId && this.popOrders[i].functionId == functionId)
            {
                return false;
            }
        }
        return true;
    }
	#endregion
}
