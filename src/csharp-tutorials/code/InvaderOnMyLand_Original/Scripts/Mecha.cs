/*
 * Holds the mecha's energy budget, reactor fuel, warper slot, and movement and production figures,
 * and owns its drones, drone logic, renderer, forge and lab. Init must run first, since it creates
 * the storages, the 256-slot drone array and energyChanges that the other members use.
 * SetForNewGame then loads starting values from Configs.freeMode. GameTick advances drones, forge
 * and lab, while GenerateEnergy refills coreEnergy from core output and reactor fuel and records
 * each flow by category. Export and Import share one fixed field order, and Import finishes by
 * rebuilding the drone claims.
 */
using System;
using UnityEngine;
/***
 MECHA:机甲的核心逻辑，
 反应堆燃料4格，
 跃迁单元1格
***/
public class Mecha
{
    public Player player;
    public double coreEnergyCap; // 核心能量上限
    public double coreEnergy; //核心能量
    public double corePowerGen; //核心功率
    public double reactorPowerGen; // 反应堆功率
    public double reactorEnergy; // 原料
    public int reactorItemId; //反应堆燃料物品ID
    public StorageComponent reactorStorage; //反应堆燃料存储
    /// <summary>
    /// The literals 1210 and 20 used for the warper filter, and 1210 in UseWarper and HasWarper,
    /// have the same values as WARPER_ITEMID and WARPER_GRIDCNT.
    /// </summary>
    public const int WARPER_ITEMID = 1210;
    public const int WARPER_COST = 1;
    public const int WARPER_GRIDCNT = 20;
    public StorageComponent warpStorage; //跃迁单元存储
    public double walkPower;       //行走耗
    public double jumpEnergy;      //跳跃耗能
    public double thrustPowerPerAcc; //推力
    public double warpKeepingPowerPerSpeed; //跃迁保持耗能
    public double warpStartPowerPerSpeed; //跃迁启动耗能
    public double droneEjectEnergy; //无人机弹射耗能
    public double droneEnergyPerMeter;  //无人机飞行耗能
    public int coreLevel; //核心等级
    public int thrusterLevel; //推进器等级
    public float miningSpeed; //挖矿速度
    public float replicateSpeed;//复制速度
    public float walkSpeed;	//走路速度
    public float jumpSpeed;  // 跳跃速度
    public float maxSailSpeed; //最大航行速度
    public float maxWarpSpeed; //跃迁速度
    public float buildArea; //建造距离
    public double miningPower; //开采机耗电
    public double replicatePower;//复制耗电
    public double researchPower; //研究块耗电
    public MechaForge forge;
    public MechaLab lab;
    /// <summary>
    /// After Init this array holds kMaxDroneCount slots, but only the first droneCount slots are
    /// live.
    /// </summary>
    public MechaDrone[] drones {
        get;
        private set;
    }
    public MechaDroneLogic droneLogic {
        get;
        private set;
    }
    public MechaDroneRenderer droneRenderer {
        get;
        private set;
    }
    public int droneMovement = 1; //无人机连续建造次数
    private float _dronesSpeed; //无人机速度
    public float droneSpeed {
        get {
            return _dronesSpeed;
        }
        // Each drone keeps its own copy of speed, so a change reaches drones already in the array
        // only through this setter.
        set {
            _dronesSpeed = value;
            for (int i = 0; i < _droneCount; i++)
            {
                drones[i].speed = _dronesSpeed;
            }
        }
    }
    private int _droneCount;
    public int droneCount {
        get {
            return _droneCount;
        }
        // Values above kMaxDroneCount are clamped, so 300 becomes 256. Live drones receive the
        // current speed. Every slot past the count is cleared to its default, which is stage 0
        // with zeroed vectors, so lowering the count drops those drones' state. The setter needs
        // the drones array, so Init must have run first.
        set
        {
            _droneCount = value;
            if (_droneCount > kMaxDroneCount)
            {
                _droneCount = kMaxDroneCount;
            }
            for (int i = 0; i < _droneCount; i++)
            {
                drones[i].speed = _dronesSpeed;
            }
            Array.Clear(drones, _droneCount, kMaxDroneCount - _droneCount);
        }
    }
    /// <summary>
    /// Counts live drones in stage 0, recomputed on every read.
    /// </summary>
    public int idleDroneCount {
        get {
            int num = 0;
            for (int i = 0; i < this._droneCount; i++)
            {
                if (this.drones[i].stage == 0)
                {
                    num++;
                }
            }
            return num;
        }
    }
    public const int kMaxDroneCount = 256;
    public Mecha()
    {
    }
    public void Init(Player _player) //初始化方法 ，此文件默认数据
    {
        this.player = _player;
        this.coreEnergyCap = 1.0; //核心能量上限
        this.coreEnergy = this.coreEnergyCap; //能量核心读取
        this.corePowerGen = 0.0; //核心功率
        this.reactorPowerGen = 0.0; //反应堆发电量
        reactorEnergy = 0; //反应堆能量
        this.reactorItemId = 0; //反应堆ID
        this.reactorStorage = new StorageComponent(4);
        this.reactorStorage.type = EStorageType.Fuel; //创建反应堆 存储格子
        this.warpStorage = new StorageComponent(1);
        this.warpStorage.type = EStorageType.Filtered; //创建跃迁单元 存储格子
        this.warpStorage.SetFilter(0, 1210, 20);
        this.walkPower = 0.0; //行走动力
        this.jumpEnergy = 0.0;//跳跃
        this.thrustPowerPerAcc = 0.0; //推力耗能
        this.warpKeepingPowerPerSpeed = 0.0; //跃迁保持力
        this.warpStartPowerPerSpeed = 0.0;//跃迁启动力
        this.miningPower = 0.0; //挖矿耗电
        this.replicatePower = 0.0; //复制耗电
        this.researchPower = 0.0; //研究耗电
        this.droneEjectEnergy = 0.0;//无人机弹射耗能
        this.droneEnergyPerMeter = 0.0; //无人机飞行耗能
        this.coreLevel = 0;//核心等级
        this.thrusterLevel = 0; //推进器等级
        this.miningSpeed = 0f; //挖矿速度
        this.replicateSpeed = 0f; //复制速度
        this.walkSpeed = 0f; //走路速度
        this.jumpSpeed = 0f;//跳跃速度
        this.maxSailSpeed = 0f; //最大行驶速度
        this.maxWarpSpeed = 0f; //最大跃迁速度
        this.buildArea = 0f; //建造距离
        this.forge = new MechaForge(); //初始化机甲锻造台
        this.forge.Init(this);
        this.lab = new MechaLab(); //初始化机甲科研
        this.lab.Init(this);
        this.drones = new MechaDrone[Mecha.kMaxDroneCount]; //机甲无人机初始化
        this.droneLogic = new MechaDroneLogic(_player);
        this.droneRenderer = new MechaDroneRenderer(_player);
        this.energyChanges = new double[Mecha.EC_MAX]; //读取
    }
    public void SetForNewGame() //新游戏自动加载的
    {
        ModeConfig freeMode = Configs.freeMode; //读取自由模式配置的数据
        this.coreEnergyCap = freeMode.mechaCoreEnergyCap;
        this.coreEnergy = this.coreEnergyCap;
        this.corePowerGen = freeMode.mechaCorePowerGen;
        this.reactorPowerGen = freeMode.mechaReactorPowerGen;
        this.reactorEnergy = 0.0;
        this.reactorItemId = 0;
        this.reactorStorage.Clear();
        this.reactorStorage.type = EStorageType.Fuel;
        this.warpStorage.Clear();
        this.warpStorage.type = EStorageType.Filtered;
        this.warpStorage.SetFilter(0, 1210, 20);
        this.walkPower = freeMode.mechaWalkPower;
        this.jumpEnergy = freeMode.mechaJumpEnergy;
        this.thrustPowerPerAcc = freeMode.mechaThrustPowerPerAcc;
        this.warpKeepingPowerPerSpeed = freeMode.mechaWarpKeepingPowerPerSpeed;
        this.warpStartPowerPerSpeed = freeMode.mechaWarpStartPowerPerSpeed;
        this.miningPower = freeMode.mechaMiningPower;
        this.replicatePower = freeMode.mechaReplicatePower;
        this.researchPower = freeMode.mechaResearchPower;
        this.droneEjectEnergy = freeMode.mechaDroneEjectEnergy;
        this.droneEnergyPerMeter = freeMode.mechaDroneEnergyPerMeter;
        this.coreLevel = freeMode.mechaCoreLevel;
        this.thrusterLevel = freeMode.mechaThrusterLevel;
        this.miningSpeed = freeMode.mechaMiningSpeed;
        this.replicateSpeed = freeMode.mechaReplicateSpeed;
        this.walkSpeed = freeMode.mechaWalkSpeed;
        this.jumpSpeed = freeMode.mechaJumpSpeed;
        this.maxSailSpeed = freeMode.mechaSailSpeedMax;
        this.maxWarpSpeed = freeMode.mechaWarpSpeedMax;
        this.buildArea = freeMode.mechaBuildArea;
        // Setting the count to 0 first clears all 256 slots and wipes any leftover drone state.
        // The speed is set after the new count so that its loop covers every new drone.
        this.droneCount = 0;
        this.droneCount = freeMode.mechaDroneCount;
        this.droneSpeed = freeMode.mechaDroneSpeed;
        this.droneMovement = freeMode.mechaDroneMovement;
    }
    public void GameTick(long time, float dt)
    {
        // Drone logic runs before the renderer, so the drawing uses this tick's positions.
        this.droneLogic.GameTick(time, dt);
        this.droneRenderer.Update();
        this.forge.GameTick(time, dt);
        this.lab.GameTick(time, dt);
    }
    public void GenerateEnergy(double dt) //能量产生的方法，大类包含核心自产，反应堆获取
    {
        // Wipes the records so that they start fresh at each generation step.
        this.ClearEnergyChange();
        double num = this.corePowerGen * dt; //核心功率乘上传入的时间
        this.coreEnergy += num; //执行完判断方法后赋值
        if (coreEnergy > coreEnergyCap) //如果核心能量大于核心能量上限
        {
            coreEnergy = coreEnergyCap; //设置核心能量：是核心能量上限
        }
        // Records the full core output, including any part lost to the cap.
        this.MarkEnergyChange(0, num); //记录核心发电量
        float num2 = 1f; //设置num2 为1
        ItemProto itemProto = ((this.reactorItemId > 0) ? LDB.items.Select(this.reactorItemId) : null); //执行p判断，如果反应堆ID大于0，选择反应堆物品描述
        if (itemProto != null) //如果描述不为空
        {
            // The fuel's ReactorInc raises the multiplier; for example, 0.5 gives 1.5 times
            // reactorPowerGen.
            num2 = itemProto.ReactorInc + 1f; //设置num2  = 反应堆功率增量+1f
        }
        // Reactor output is limited to the free capacity. With a cap of 100, energy 90,
        // reactorPowerGen 20, multiplier 1.5 and dt 0.5, the output is 15, cut to 10.
        double a = this.coreEnergyCap - this.coreEnergy; //设置a = 核心能量上限-核心能量
        double a2 = this.reactorPowerGen * (double)num2 * dt; //设置a2 = 反应堆发电量 * 反应堆功率增量+1f * 传入的时间
        if (a2 > a) //判断a2反应堆发电量大不大于核心剩余容量
        {
            a2 = a;
        }
        // Burns whole fuel items from the tail of reactorStorage until the stored heat covers the
        // step. Continuing the example, 4 heat left plus one item of heat 8 gives 12; the core
        // gains 10 and 2 carry over. When storage runs dry, reactorItemId drops to 0 and whatever
        // heat remains is used.
        while (this.reactorEnergy < a2) //如果反应堆能量（原料）小于本次需要的发电量
        {
            int num3 = 0;
            int num4 = 1;
            this.reactorStorage.TakeTailItems(ref num3, ref num4, false); //从反应堆格子取出一个燃料
            if (num4 <= 0 || num3 <= 0) //如果取出的item数量小于1或者ID无效
            {
                this.reactorItemId = 0;
                break; //停止任务
            }
            this.reactorItemId = num3; //记录当前燃料的item ID
            ItemProto itemProto2 = LDB.items.Select(num3);//读取燃料的物品描述
            // An item without a prototype is still taken from storage but adds no heat.
            if (itemProto2 == null)
            {
                continue; //如果为空继续
            }
            this.reactorEnergy += itemProto2.HeatValue; //反应堆获取能量
        }
        if (this.reactorEnergy > 0.0) //如果反应堆能量大于0
        {
            // Records the uncapped reactor output, not the amount actually moved into the core.
            this.MarkEnergyChange(1, this.reactorPowerGen * (double)num2 * dt); //记录反应堆发电量
            if (a2 > this.reactorEnergy)
            {
                a2 = this.reactorEnergy;
            }
            this.coreEnergy += a2; //赋予核心能量：核心能量+反应堆发电量
            this.reactorEnergy -= a2;
        }
    }
    public void OnDraw() //无人机显示
    {
        this.droneRenderer.Draw();
    }
    /// <summary>
    /// The null checks let a repeated call skip parts already released; drones and drone logic are
    /// left untouched.
    /// </summary>
    public void Free()
    {
        if (this.droneRenderer != null)
        {
            this.droneRenderer.Destroy();
            this.droneRenderer = null;
        }
        if (this.reactorStorage != null)
        {
            this.reactorStorage.Free();
            this.reactorStorage = null;
        }
        if (this.warpStorage != null)
        {
            this.warpStorage.Free();
            this.warpStorage = null;
        }
        if (this.forge != null)
        {
            this.forge.Free();
            this.forge = null;
        }
        if (this.lab != null)
        {
            this.lab.Free();
            this.lab = null;
        }
    }
    public void Export(System.IO.BinaryWriter w)
    {
        // A leading int is written as 0, and Import reads it before the fields.
        w.Write(0);
        w.Write(this.coreEnergyCap);
        w.Write(this.coreEnergy);
        w.Write(this.corePowerGen);
        w.Write(this.reactorPowerGen);
        w.Write(this.reactorEnergy);
        w.Write(this.reactorItemId);
        this.reactorStorage.Export(w);
        this.warpStorage.Export(w);
        w.Write(this.walkPower);
        w.Write(this.jumpEnergy);
        w.Write(this.thrustPowerPerAcc);
        w.Write(this.warpKeepingPowerPerSpeed);
        w.Write(this.warpStartPowerPerSpeed);
        w.Write(this.miningPower);
        w.Write(this.replicatePower);
        w.Write(this.researchPower);
        w.Write(this.droneEjectEnergy);
        w.Write(this.droneEnergyPerMeter);
        w.Write(this.coreLevel);
        w.Write(this.thrusterLevel);
        w.Write(this.miningSpeed);
        w.Write(this.replicateSpeed);
        w.Write(this.walkSpeed);
        w.Write(this.jumpSpeed);
        w.Write(this.maxSailSpeed);
        w.Write(this.maxWarpSpeed);
        w.Write(this.buildArea);
        this.forge.Export(w);
        this.lab.Export(w);
        // The drone count, speed and movement come before the drone records, so Import knows how
        // many records follow.
        w.Write(this.droneCount);
        w.Write(this.droneSpeed);
        w.Write(this.droneMovement);
        for (int i = 0; i < this.droneCount; i++)
        {
            this.drones[i].Export(w);
        }
    }
    /// <summary>
    /// Fields must be read in exactly Export's order. The nested Import calls need the storages,
    /// forge and lab that Init created.
    /// </summary>
    public void Import(System.IO.BinaryReader r) //读取已有数据
    {
        int num = r.ReadInt32();
        coreEnergyCap = r.ReadDouble();
        coreEnergy = r.ReadDouble();
        corePowerGen = r.ReadDouble();
        reactorPowerGen = r.ReadDouble();
        reactorEnergy = r.ReadDouble();
        reactorItemId = r.ReadInt32();
        reactorStorage.Import(r);
        warpStorage.Import(r);
        walkPower = r.ReadDouble();
        jumpEnergy = r.ReadDouble();
        thrustPowerPerAcc = r.ReadDouble();
        warpKeepingPowerPerSpeed = r.ReadDouble();
        warpStartPowerPerSpeed = r.ReadDouble();
        miningPower = r.ReadDouble();
        replicatePower = r.ReadDouble();
        researchPower = r.ReadDouble();
        droneEjectEnergy = r.ReadDouble();
        droneEnergyPerMeter = r.ReadDouble();
        coreLevel = r.ReadInt32();
        thrusterLevel = r.ReadInt32();
        miningSpeed = r.ReadSingle();
        replicateSpeed = r.ReadSingle();
        walkSpeed = r.ReadSingle();
        jumpSpeed = r.ReadSingle();
        maxSailSpeed = r.ReadSingle();
        maxWarpSpeed = r.ReadSingle();
        buildArea = r.ReadSingle();
        forge.Import(r);
        lab.Import(r);
        // Assigning through the setters clamps the count, clears unused slots and applies the
        // saved speed before the records are read.
        droneCount = r.ReadInt32();
        droneSpeed = r.ReadSingle();
        droneMovement = r.ReadInt32();
        for (int i = 0; i < this.droneCount; i++)
        {
            this.drones[i].Import(r);
        }
        // Rebuilds the drone logic's target claims from the loaded drone stages.
        this.droneLogic.ReloadStates();
    }

    /// <summary>
    /// Uses the same multiplier as GenerateEnergy, taken from the fuel currently loaded.
    /// </summary>
    public double reactorPowerGenEnhanced
    {
        get
        {
            float num = 1f; //设置自定义 1f
            ItemProto itemProto = ((this.reactorItemId > 0) ? LDB.items.Select(this.reactorItemId) : null); //加载已有的物品
            if (itemProto != null) //如果非空
            {
                num = itemProto.ReactorInc + 1f; //读取反应堆功率
            }
            return this.reactorPowerGen * (double)num; //返回反应堆功率
        }
    }
    public float UseEnergy(double energyUse)
    {
        // Returns the fraction of the request that could be paid. With 30 stored and 40 requested,
        // coreEnergy drops to 0 and the result is 0.75.
        if (this.coreEnergy >= energyUse)
        {
            this.coreEnergy -= energyUse;
            return 1f;
        }
        float result = (float)(this.coreEnergy / energyUse);
        this.coreEnergy = 0.0;
        return result;
    }
    //查询能量
    public void QueryEnergy(double energyWant, out double energyGet, out float ratio)
    {
        // Splits the request the same way as UseEnergy but leaves coreEnergy unchanged.
        if (this.coreEnergy >= energyWant)
        {
            energyGet = energyWant;
            ratio = 1f;
            return;
        }
        energyGet = this.coreEnergy;
        ratio = (float)(energyGet / energyWant);
    }
    //跃迁单元使用
    public bool UseWarper()
    {
        int num = 1210; //读取物品
        int num2 = 1;
        // Success is judged by the id and count left in the ref arguments after the take.
        this.warpStorage.TakeTailItems(ref num, ref num2, false);
        return num == 1210 && num2 == 1;
    }
    //是否有跃迁单元
    public bool HasWarper()
    {
        // Checks only grid 0, the single slot created in Init.
        return this.warpStorage != null && this.warpStorage.grids.Length > 0 && this.warpStorage.grids[0].itemId == 1210 && this.warpStorage.grids[0].count > 0;
    }
    /// <summary>
    /// These are indices into energyChanges; MechaDroneLogic writes drone launch and flight costs
    /// at index 8.
    /// </summary>
    public const int EC_CORE_GEN = 0;
    public const int EC_REACTOR_GEN = 1;
    public const int EC_CHARGE = 2;
    public const int EC_WALK = 3;
    public const int EC_THRUSTER = 4;
    public const int EC_MINE = 5;
    public const int EC_REPLICATE = 6;
    public const int EC_RESEARCH = 7;
    public const int EC_DRONE = 8;
    public const int EC_WARPDRIVE = 9;
    public const int EC_MAX = 32;

    /// <summary>
    /// Generation is added as positive amounts, and drone costs are subtracted as negative ones.
    /// </summary>
    public double[] energyChanges;

    public void ClearEnergyChange()
    {
        // Clears the 32 slots, matching the EC_MAX size used in Init.
        Array.Clear(this.energyChanges, 0, 32);
    }
   //记录能量变化
    public void MarkEnergyChange(int func, double change)
    {
        energyChanges[func] += change;
    }
    /// <summary>
    /// Net energy flow, summed over all 32 categories.
    /// </summary>
    public double totalEnergyChange
    {
        get
        {
            double num = 0.0;
            for (int i = 0; i < 32; i++)
            {
                num += this.energyChanges[i];
            }
            return num;
        }
    }
}
