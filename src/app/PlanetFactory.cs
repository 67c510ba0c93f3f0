/*
 * Holds everything a factory has on one planet: entities, prebuilds (objects that BuildFinally
 * later turns into entities), ore veins and vegetation. Each lives in an id-indexed pool with a
 * cursor and a recycle stack, and the subsystems that hold the components are owned here too.
 * Building runs from AddPrebuildDataWithComponents to BuildFinally, which moves a prebuild's links
 * to a new entity, creates its logic and display components and then removes the prebuild;
 * RemoveEntityWithComponents runs that path in reverse. Links between objects are packed ints in
 * 16-slot rows, using positive ids for entities and negative ids for prebuilds. InsertInto and
 * PickFrom route items by whichever component an entity has. Terrain flattening edits the planet
 * heightmap and then moves or removes nearby veins and vegetation, and Export and Import must
 * write and read the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// One instance per planet factory. Init or Import must run before any other member, because both
/// build the pools and subsystems the rest of the class reads.
/// </summary>
public class PlanetFactory
{
    /// <summary>
    /// Position of this factory in the game's factory list. Import also writes it into
    /// planet.factoryIndex and uses it to find the production-statistics slot.
    /// </summary>
    public int index { get; private set; }
    public GameData gameData { get; private set; }
    public PlanetData planet { get; private set; }

    public int planetId => planet.id;
    /// <summary>
    /// Indexes the game-wide sphere array by the star's index without creating anything.
    /// CheckOrCreateDysonSphere goes through GameData.CreateDysonSphere instead.
    /// </summary>
    public DysonSphere dysonSphere => gameData.dysonSpheres[planet.star.index];

    #region Entities
    /// <summary>
    /// Entity slots indexed by entity id. Cursors start at 1, so slot 0 is never handed out, and an
    /// id or component id of 0 means "none" throughout this class. The Remove methods treat a slot
    /// whose id field is 0 as already empty.
    /// </summary>
    public EntityData[] entityPool;
    public AnimData[] entityAnimPool;
    public SignData[] entitySignPool;
    public int[] entityConnPool;       //stride 16
    /// <summary>
    /// Per-entity list of item ids the entity currently accepts. InsertInto matches an incoming
    /// item against it, and the matching index is the one incremented in the component's served
    /// array. It is set to null when the entity is removed.
    /// </summary>
    public int[][] entityNeeds;

    private int entityCapacity;

    /// <summary>
    /// Live entities are the slots handed out (cursor minus 1, since slot 0 is skipped) minus the
    /// ids waiting in the recycle stack. Example: cursor 11 with 3 recycled ids gives 11 - 3 - 1 =
    /// 7.
    /// </summary>
    public int entityCount => entityCursor - entityRecycleCursor - 1;
    /// <summary>
    /// Next never-used id. It only advances when the recycle stack is empty.
    /// </summary>
    public int entityCursor = 1;
    /// <summary>
    /// Stack of freed ids, used last-in-first-out by AddEntityData before the cursor advances.
    /// entityRecycleCursor is its height.
    /// </summary>
    private int[] entityRecycle;
    private int entityRecycleCursor;

    /// <summary>
    /// Matches the literal 16 that the connection code uses as the row width.
    /// </summary>
    public const int kMaxEntityConn = 16;
    #endregion
    #region Prebuilds
    /// <summary>
    /// Prebuild slots indexed by prebuild id. The connection code refers to a prebuild by the
    /// negative of this id, so entity and prebuild ids can share one int.
    /// </summary>
    public PrebuildData[] prebuildPool;
    /// <summary>
    /// Same 16-int row layout as entityConnPool, indexed by the positive prebuild id.
    /// </summary>
    public int[] prebuildConnPool;      //stride 16

    private int prebuildCapacity;
    public int prebuildCursor = 1;
    private int[] prebuildRecycle;
    private int prebuildRecycleCursor;

    public const int kMaxPrebuildConn = 16;
    #endregion
    #region Veins
    /// <summary>
    /// Vein slots, first filled by Init from the planet's raw generated data. veinAnimPool runs
    /// parallel to it and receives the per-vein display values set in AddVeinData.
    /// </summary>
    public VeinData[] veinPool;
    public AnimData[] veinAnimPool;

    private int veinCapacity;
    public int veinCursor = 1;
    private int[] veinRecycle;
    private int veinRecycleCursor;
    #endregion
    #region Veges
    /// <summary>
    /// Vegetation slots, seeded from the planet's raw data in Init and thinned out by the terrain
    /// methods.
    /// </summary>
    public VegeData[] vegePool;

    private int vegeCapacity;
    public int vegeCursor = 1;
    private int[] vegeRecycle;
    private int vegeRecycleCursor;
    #endregion
    #region Containers
    /// <summary>
    /// Subsystems that own the component pools; entity slots only store ids into them, such as
    /// beltId or minerId. Init and Import each construct all of them, and Free releases them.
    /// </summary>
    public CargoContainer cargoContainer;
    public CargoTraffic cargoTraffic;
    public MiniBlockContainer blockContainer;
    public FactoryStorage factoryStorage;
    public PowerSystem powerSystem;
    public FactorySystem factorySystem;
    public PlanetTransport transport;
    public MonsterSystem monsterSystem;
    public PlatformSystem platformSystem;
    #endregion

    /// <summary>
    /// Builds an empty factory for a planet. It creates fresh entity and prebuild pools and new
    /// subsystems, seeds the vein and vegetation pools from the planet's raw data, and links the
    /// planet back to this factory.
    /// </summary>
    public void Init(GameData _gameData, PlanetData _planet, int _index)
    {
        this.index = _index;
        this.gameData = _gameData;
        this.planet = _planet;
        this.planet.factory = this;
        this.SetEntityCapacity(1024);
        this.SetPrebuildCapacity(256);
        this.cargoContainer = new CargoContainer();
        this.cargoTraffic = new CargoTraffic(planet);
        this.blockContainer = new MiniBlockContainer();
        this.factoryStorage = new FactoryStorage(planet);
        this.powerSystem = new PowerSystem(planet);
        PlanetRawData data = this.planet.data;
        // Capacity is the raw cursor plus 2. The copied ids 0..cursor-1 fit, and the next id
        // (equal to the cursor) is still below capacity, so it does not trigger a grow. Example:
        // raw cursor 300 gives capacity 302 and next vein id 300.
        this.SetVeinCapacity(data.veinCursor + 2);
        veinCursor = data.veinCursor;
        // Only indices 0 through cursor-1 are copied. The raw pool's recycle state is not carried
        // over, so this factory's vein recycle stack starts empty.
        Array.Copy(data.veinPool, this.veinPool, this.veinCursor);
        this.SetVegeCapacity(data.vegeCursor + 2);
        vegeCursor = data.vegeCursor;
        Array.Copy(data.vegePool, this.vegePool, this.vegeCursor);
        this.factorySystem = new FactorySystem(planet);
        this.transport = new PlanetTransport(gameData, planet);
        this.monsterSystem = new MonsterSystem(planet);
        this.platformSystem = new PlatformSystem(planet);
    }

    /// <summary>
    /// Drops every pool and frees each subsystem. The object is not usable afterward, because
    /// planet, pools and subsystems are all null; gameData stays set.
    /// </summary>
    public void Free()
    {
        this.planet = null;
        this.entityPool = null;
        this.entityAnimPool = null;
        this.entitySignPool = null;
        this.entityConnPool = null;
        this.entityNeeds = null;
        this.entityRecycle = null;
        if (this.prebuildPool != null)
        {
            for (int i = 0; i < this.prebuildPool.Length; i++)
            {
                this.prebuildPool[i].refArr = null;
            }
        }
        this.prebuildPool = null;
        this.prebuildRecycle = null;
        this.prebuildConnPool = null;
        this.veinPool = null;
        this.veinAnimPool = null;
        this.veinRecycle = null;
        this.vegePool = null;
        this.vegeRecycle = null;
        if (this.cargoContainer != null)
        {
            this.cargoContainer.Free();
            this.cargoContainer = null;
        }
        if (this.cargoTraffic != null)
        {
            this.cargoTraffic.Free();
            this.cargoTraffic = null;
        }
        if (this.blockContainer != null)
        {
            this.blockContainer.Free();
            this.blockContainer = null;
        }
        if (this.factoryStorage != null)
        {
            this.factoryStorage.Free();
            this.factoryStorage = null;
        }
        if (this.powerSystem != null)
        {
            this.powerSystem.Free();
            this.powerSystem = null;
        }
        if (this.factorySystem != null)
        {
            this.factorySystem.Free();
            this.factorySystem = null;
        }
        if (this.transport != null)
        {
            this.transport.Free();
            this.transport = null;
        }
        if (this.monsterSystem != null)
        {
            this.monsterSystem.Free();
            this.monsterSystem = null;
        }
        if(this.platformSystem != null)
        {
            this.platformSystem.Free();
            this.platformSystem = null;
        }
    }

    /// <summary>
    /// Returns whatever GameData.CreateDysonSphere gives for this planet's star index.
    /// </summary>
    public DysonSphere CheckOrCreateDysonSphere()
    {
        int index = this.planet.star.index;
        return this.gameData.CreateDysonSphere(index);
    }

    #region Entities
    /// <summary>
    /// Reallocates the five parallel entity arrays to newCapacity and copies min(old, new) slots of
    /// each; connections copy 16 ints per slot. The recycle array is replaced with a new empty one.
    /// Nothing is lost: AddEntityData only grows from the cursor branch, which runs when the
    /// recycle stack is empty, and Import calls this before reading the recycle ids. Example:
    /// growing from 1024 to 2048 copies 1024 entities and 16384 connection ints.
    /// </summary>
    private void SetEntityCapacity(int newCapacity)
    {
        EntityData[] array = this.entityPool;
        this.entityPool = new EntityData[newCapacity];
        this.entityRecycle = new int[newCapacity];
        if (array != null)
        {
            // Copying min(old, new) lets the same routine shrink as well as grow; slots past a
            // smaller capacity are dropped.
            Array.Copy(array, this.entityPool, (newCapacity > this.entityCapacity) ? this.entityCapacity : newCapacity);
        }
        AnimData[] array7 = this.entityAnimPool;
        this.entityAnimPool = new AnimData[newCapacity];
        if (array7 != null)
        {
            Array.Copy(array7, this.entityAnimPool, (newCapacity > this.entityCapacity) ? this.entityCapacity : newCapacity);
        }
        SignData[] array8 = this.entitySignPool;
        this.entitySignPool = new SignData[newCapacity];
        if (array8 != null)
        {
            Array.Copy(array8, this.entitySignPool, (newCapacity > this.entityCapacity) ? this.entityCapacity : newCapacity);
        }
        int[] array9 = this.entityConnPool;
        this.entityConnPool = new int[newCapacity * 16];
        if (array9 != null)
        {
            Array.Copy(array9, this.entityConnPool, ((newCapacity > this.entityCapacity) ? this.entityCapacity : newCapacity) * 16);
        }
        int[][] array10 = this.entityNeeds;
        this.entityNeeds = new int[newCapacity][];
        if (array10 != null)
        {
            Array.Copy(array10, this.entityNeeds, (newCapacity > this.entityCapacity) ? this.entityCapacity : newCapacity);
        }
        this.entityCapacity = newCapacity;
    }

    /// <summary>
    /// Picks an id (the most recently freed one first, otherwise the cursor), grows the pools when
    /// that id equals capacity, and stores the entity at that slot. Only the EntityData slot is
    /// written. The anim, sign, connection and needs arrays keep their current contents, which
    /// RemoveEntityWithComponents resets when an id is freed.
    /// </summary>
    public int AddEntityData(EntityData entity)
    {
        if (this.entityRecycleCursor > 0)
        {
            entity.id = this.entityRecycle[--this.entityRecycleCursor];
        }
        else
        {
            int num = this.entityCursor;
            this.entityCursor = num + 1;
            entity.id = num;
        }
        // A recycled id is always below capacity, so only a fresh cursor id can reach it, and a
        // single doubling makes room. Example: capacity 1024, empty stack, cursor 1024 gives id
        // 1024, so capacity becomes 2048 before the write.
        if (entity.id == this.entityCapacity)
        {
            this.SetEntityCapacity(this.entityCapacity * 2);
        }
        this.entityPool[entity.id] = entity;
        return entity.id;
    }

    /// <summary>
    /// Creates the visible and physical side of an entity: the GPU instance, minimap block,
    /// colliders and audio. Each returned id is stored in the entity slot so
    /// RemoveEntityWithComponents can undo it. A modelIndex of 0 means use the prefab's model.
    /// Inserters are handled separately because their shape spans from pos to the inserter
    /// component's pos2, so this must run after CreateEntityLogicComponents has made the inserter.
    /// </summary>
    public void CreateEntityDisplayComponents(int entityId, PrefabDesc desc, short modelIndex)
    {
        if (modelIndex == 0)
            entityPool[entityId].modelIndex = (short)desc.modelIndex;
        else
            entityPool[entityId].modelIndex = modelIndex;

        this.entityPool[entityId].modelId = GameMain.gpuiManager.AddModel(entityPool[entityId].modelIndex, entityId, this.entityPool[entityId].pos,
                                                                          this.entityPool[entityId].rot, true);
        // The mmblockId check skips an entity that already has a minimap block, so a second call
        // does not add another.
        if (desc.minimapType > 0 && this.entityPool[entityId].mmblockId == 0)
        {
            if (this.entityPool[entityId].inserterId == 0)
            {
                this.entityPool[entityId].mmblockId = this.blockContainer.AddMiniBlock(entityId, desc.minimapType, this.entityPool[entityId].pos,
                                                                                       this.entityPool[entityId].rot, desc.selectSize);
            }
            else
            {
                // The inserter minimap block is centred halfway between the entity position and
                // the arm end pos2. It faces along the arm, using the midpoint's direction from
                // the planet centre as up. Its depth is half the arm length plus 0.2; example:
                // pos2 4 units away gives size (0.7, 0.7, 2.2).
                var tmp1 = this.factorySystem.inserterPool[this.entityPool[entityId].inserterId];
                Assert.Positive(tmp1.id);
                var pos = Vector3.Lerp(this.entityPool[entityId].pos, tmp1.pos2, 0.5f);
                var rot = Quaternion.LookRotation(tmp1.pos2 - this.entityPool[entityId].pos, pos.normalized);
                var size = new Vector3(0.7f, 0.7f, Vector3.Distance(tmp1.pos2, this.entityPool[entityId].pos) * 0.5f + 0.2f);
                this.entityPool[entityId].mmblockId = this.blockContainer.AddMiniBlock(entityId, desc.minimapType, pos, rot, size);
            }
        }
        if (desc.colliders != null && desc.colliders.Length > 0)
        {
            // Colliders are added in order. Each call receives the colliderId stored by the
            // previous iteration (0 for the first), and the last returned id stays in the entity
            // slot.
            for (int j = 0; j < desc.colliders.Length; j++)
            {
                if (entityPool[entityId].inserterId == 0)
                {
                    this.entityPool[entityId].colliderId = this.planet.physics.AddColliderData(desc.colliders[j].BindToObject(entityId,
                                                                                               this.entityPool[entityId].colliderId, EObjectType.Entity,
                                                                                               this.entityPool[entityId].pos, this.entityPool[entityId].rot));
                }
                else
                {
                    // Inserter colliders use the same midpoint and orientation as the minimap
                    // block. The z extent grows by half the arm length and never drops below 0.1;
                    // example: ext.z 0.3 with a 4-unit arm gives 2.3.
                    var cDesc = desc.colliders[j];
                    var tmp = this.factorySystem.inserterPool[this.entityPool[entityId].inserterId];
                    Assert.Positive(tmp.id);
                    var pos = Vector3.Lerp(this.entityPool[entityId].pos, tmp.pos2, 0.5f);
                    var rot = Quaternion.LookRotation(tmp.pos2 - this.entityPool[entityId].pos, pos.normalized);
                    cDesc.ext = new Vector3(cDesc.ext.x, cDesc.ext.y, Mathf.Max(0.1f, Vector3.Distance(tmp.pos2, this.entityPool[entityId].pos) * 0.5f + cDesc.ext.z));
                    this.entityPool[entityId].colliderId = this.planet.physics.AddColliderData(cDesc.BindToObject(entityId,
                                                                                               this.entityPool[entityId].colliderId, EObjectType.Entity,
                                                                                               pos, rot));
                }
            }
        }
        if (desc.hasAudio)
        {
            // Audio is registered only for prefabs that declare it, and the returned id is removed
            // along with the entity.
            this.entityPool[entityId].audioId = this.planet.audio.AddAudioData(entityId, EObjectType.Entity, this.entityPool[entityId].pos, desc);
        }
    }

    /// <summary>
    /// Creates the gameplay components a prefab calls for, one check per flag, so one entity can
    /// get several (an assembler can also be a power consumer). When prebuildId names a live
    /// prebuild, settings such as recipe, filter, vein list and arm end are read from it, so that
    /// prebuild must still exist; BuildFinally removes it only after this returns. Connections are
    /// read from the entity's own row, so HandleObjectConnChangeWhenBuild must already have moved
    /// them from the prebuild.
    /// </summary>
    public void CreateEntityLogicComponents(int entityId, PrefabDesc desc, int prebuildId)
    {
        // The sign is reset at the entity position, with the prefab's sign height and size, before
        // any branch below writes icon data into it.
        this.entitySignPool[entityId].Reset(this.entityPool[entityId].pos, desc.signHeight, desc.signSize);

        // True only for a positive id whose slot still holds that same prebuild. prebuildId 0, as
        // passed by CreateMonster, takes the branches that use prefab values alone.
        bool isPrebuildLoaded = this.prebuildPool[prebuildId].id == prebuildId && prebuildId > 0;
        // Power-consumer component id. It is filled by the consumer branch, which runs before
        // every branch that copies pcId into its component, so the order of these blocks matters.
        // It stays 0 for entities that do not consume power.
        int pcId = 0;
        // Belts and splitters exclude each other through else-if; every other component type below
        // is an independent check.
        if (desc.isBelt)
        {
            int num = this.cargoTraffic.NewBeltComponent(entityId, desc.beltSpeed);
            if (isPrebuildLoaded)
            {
                // Belt slots are read as 0 input, 1 output, and 2 and 3 side inputs. The isOutput
                // flags are discarded because the slot number already gives the direction.
                ReadObjectConn(entityId, 0, out var _, out var inputOtherObjId, out var inputOtherSlot);
                ReadObjectConn(entityId, 1, out var _, out var outputOtherObjId, out var outputOtherSlot);
                ReadObjectConn(entityId, 2, out var _, out var leftInputOtherObjId, out var leftInputOtherSlot);
                ReadObjectConn(entityId, 3, out var _, out var rightInputOtherObjId, out var rightOutputOtherSlot);
                int inputSplitterId = 0;
                int outputSplitterId = 0;
                int outputMinerId = 0;
                int inputTankId = 0;
                int outputTankId = 0;
                int inputFractionateId = 0;
                int outputFractionateId = 0;
                int inputPowerExcId = 0;
                int outputPowerExcId = 0;
                // A negative id is a prebuild, which has no components. Clamping it to 0 makes the
                // lookups below read entity slot 0, which AddEntityData never assigns.
                if (inputOtherObjId < 0)
                {
                    inputOtherObjId = 0;
                }
                if (outputOtherObjId < 0)
                {
                    outputOtherObjId = 0;
                }
                if (leftInputOtherObjId < 0)
                {
                    leftInputOtherObjId = 0;
                }
                if (rightInputOtherObjId < 0)
                {
                    rightInputOtherObjId = 0;
                }

                // Neighbour component ids are read while the variables still hold entity ids. The
                // block below overwrites those variables with belt ids, so these reads must come
                // first.
                inputSplitterId = this.entityPool[inputOtherObjId].splitterId;
                outputSplitterId = this.entityPool[outputOtherObjId].splitterId;
                outputMinerId = this.entityPool[outputOtherObjId].minerId;
                inputTankId = this.entityPool[inputOtherObjId].tankId;
                outputTankId = this.entityPool[outputOtherObjId].tankId;
                inputFractionateId = this.entityPool[inputOtherObjId].fractionateId;
                outputFractionateId = this.entityPool[outputOtherObjId].fractionateId;
                inputPowerExcId = this.entityPool[inputOtherObjId].powerExcId;
                outputPowerExcId = this.entityPool[outputOtherObjId].powerExcId;

                if (inputOtherObjId > 0)
                {
                    inputOtherObjId = this.entityPool[inputOtherObjId].beltId;
                }
                if (outputOtherObjId > 0)
                {
                    outputOtherObjId = this.entityPool[outputOtherObjId].beltId;
                }
                if (leftInputOtherObjId > 0)
                {
                    leftInputOtherObjId = this.entityPool[leftInputOtherObjId].beltId;
                }
                if (rightInputOtherObjId > 0)
                {
                    rightInputOtherObjId = this.entityPool[rightInputOtherObjId].beltId;
                }
                // Links this belt to its neighbouring belts by belt id, using 0 where the
                // neighbour is missing or is not a belt.
                this.cargoTraffic.AlterBeltConnections(num, inputOtherObjId, outputOtherObjId, leftInputOtherObjId, rightInputOtherObjId, false);
                // Only the first match in this chain is attached. The order is: a splitter on the
                // input side, then one on the output side, then a miner on the output side, then
                // tank, fractionator and exchanger, each input before output. The slot passed is
                // the neighbour's slot, read from the belt's row.
                if (inputSplitterId > 0)
                {
                    this.cargoTraffic.ConnectToSplitter(inputSplitterId, num, inputOtherSlot, true);
                }
                else if (outputSplitterId > 0)
                {
                    this.cargoTraffic.ConnectToSplitter(outputSplitterId, num, outputOtherSlot, false);
                }
                else if (outputMinerId > 0)
                {
                    this.factorySystem.SetMinerInsertTarget(outputMinerId, entityId);
                }
                else if (inputTankId > 0)
                {
                    //以下为自动存取缸
                    this.factoryStorage.SetTankBelt(inputTankId, num, inputOtherSlot, false);
                }
                else if (outputTankId > 0)
                {
                    this.factoryStorage.SetTankBelt(outputTankId, num, outputOtherSlot, true);
                }
                else if (inputFractionateId > 0)
                {
                    this.factorySystem.SetFractionateBelt(inputFractionateId, num, inputOtherSlot, false);
                }
                else if (outputFractionateId > 0)
                {
                    this.factorySystem.SetFractionateBelt(outputFractionateId, num, outputOtherSlot, true);
                }
                else if (inputPowerExcId > 0){
                    this.powerSystem.SetExchangerBelt(inputPowerExcId, num, inputOtherSlot, false);
                }
                else if (outputPowerExcId > 0){
                    this.powerSystem.SetExchangerBelt(outputPowerExcId, num, outputOtherSlot, true);
                }
            }
            else
            {
                // Without a prebuild there are no links to read, so the belt is created unlinked.
                this.cargoTraffic.AlterBeltConnections(num, 0, 0, 0, 0, false);
            }
        }
        else if (desc.isSplitter)
        {
            int num = this.cargoTraffic.NewSplitterComponent(entityId);
            if (isPrebuildLoaded)
            {
                // Each splitter slot is read with its isOutput flag, and the neighbouring belt is
                // attached to the same slot number with that flag inverted. Slots without an
                // entity neighbour are reset with belt 0.
                ReadObjectConn(entityId, 0, out var isOutput0, out var otherObj0, out var _);
                ReadObjectConn(entityId, 1, out var isOutput1, out var otherObj1, out var _);
                ReadObjectConn(entityId, 2, out var isOutput2, out var otherObj2, out var _);
                ReadObjectConn(entityId, 3, out var isOutput3, out var otherObj3, out var _);

                if (otherObj0 < 0)
                {
                    otherObj0 = 0;
                }
                if (otherObj1 < 0)
                {
                    otherObj1 = 0;
                }
                if (otherObj2 < 0)
                {
                    otherObj2 = 0;
                }
                if (otherObj3 < 0)
                {
                    otherObj3 = 0;
                }

                if (otherObj0 > 0)
                {
                    otherObj0 = this.entityPool[otherObj0].beltId;
                    this.cargoTraffic.ConnectToSplitter(num, otherObj0, 0, !isOutput0);
                }
                else
                {
                    this.cargoTraffic.ConnectToSplitter(num, 0, 0, false);
                }

                if (otherObj1 > 0)
                {
                    otherObj1 = this.entityPool[otherObj1].beltId;
                    this.cargoTraffic.ConnectToSplitter(num, otherObj1, 1, !isOutput1);
                }
                else
                {
                    this.cargoTraffic.ConnectToSplitter(num, 0, 1, false);
                }

                if (otherObj2 > 0)
                {
                    otherObj2 = this.entityPool[otherObj2].beltId;
                    this.cargoTraffic.ConnectToSplitter(num, otherObj2, 2, !isOutput2);
                }
                else
                {
                    this.cargoTraffic.ConnectToSplitter(num, 0, 2, false);
                }

                if (otherObj3 > 0)
                {
                    otherObj3 = this.entityPool[otherObj3].beltId;
                    this.cargoTraffic.ConnectToSplitter(num, otherObj3, 3, !isOutput3);
                }
                else
                {
                    this.cargoTraffic.ConnectToSplitter(num, 0, 3, false);
                }
            }
            else
            {
                // No prebuild: all four splitter slots are reset to belt 0.
                this.cargoTraffic.ConnectToSplitter(num, 0, 0, false);
                this.cargoTraffic.ConnectToSplitter(num, 0, 1, false);
                this.cargoTraffic.ConnectToSplitter(num, 0, 2, false);
                this.cargoTraffic.ConnectToSplitter(num, 0, 3, false);
            }
        }
        if (desc.isPowerGen)
        {
            // For a gamma generator built from a prebuild, a positive stored recipeId selects the
            // prefab's powerProductId as its output; 0 or a negative value leaves the product at
            // 0.
            var genId = this.powerSystem.NewGeneratorComponent(entityId, desc);
            if (isPrebuildLoaded && this.powerSystem.genPool[genId].gamma)
            {
                var recipeId = this.prebuildPool[prebuildId].recipeId;
                this.powerSystem.genPool[genId].productId = recipeId > 0 ? desc.powerProductId : 0;
            }
        }
        if (desc.isPowerConsumer)
        {
            pcId = this.powerSystem.NewConsumerComponent(entityId, desc.workEnergyPerTick, desc.idleEnergyPerTick);
        }
        if (desc.isAccumulator)
        {
            // Accumulators whose item has a HeatValue start full at that value. If the item id
            // just below has HeatValue 0 and the same model, the entity takes that lower id
            // instead. TakeBackItemsInEntity does the reverse step, adding 1 when the
            // accumulator's energy equals its maximum.
            int accumulatorId = this.powerSystem.NewAccumulatorComponent(entityId, desc.inputEnergyPerTick, desc.outputEnergyPerTick, desc.maxAcuEnergy);
            var accItemProto = LDB.items.Select(this.entityPool[entityId].protoId);
            //当entity是一个蓄电器的时候
            if (accItemProto != null && accItemProto.HeatValue > 0L)
            {
                var accItemProtoModelIndex = accItemProto.ModelIndex;
                this.powerSystem.accPool[accumulatorId].curEnergy = accItemProto.HeatValue;
                accItemProto = LDB.items.Select(this.entityPool[entityId].protoId - 1);
                if (accItemProto != null && accItemProto.HeatValue == 0L && accItemProto.ModelIndex == accItemProtoModelIndex)
                {
                    this.entityPool[entityId].protoId--;
                }
            }
        }
        if (desc.isPowerExchanger)
        {
            var excId = this.powerSystem.NewExchangerComponent(entityId, desc);
            if (isPrebuildLoaded)
            {
                // The exchanger's target state is carried in the prebuild's recipeId field.
                this.powerSystem.excPool[excId].targetState = this.prebuildPool[prebuildId].recipeId;
            }
        }
        if (desc.isPowerNode)
        {
            this.powerSystem.NewNodeComponent(entityId, desc.powerConnectDistance, desc.powerCoverRadius);
        }
        if (desc.isStorage)
        {
            // Storage size is columns times rows; for example, 10 x 3 gives 30 slots.
            StorageComponent storageComponent = this.factoryStorage.NewStorageComponent(entityId, desc.storageCol * desc.storageRow);
            storageComponent.InitConn();
        }
        if (desc.minerType != EMinerType.None && desc.minerPeriod > 0)
        {
            // Only prefabs with both a miner type and a positive period become miners.
            int minerId = this.factorySystem.NewMinerComponent(entityId, desc.minerType, desc.minerPeriod);
            if (minerId != 0 && isPrebuildLoaded)
            {
                MinerComponent[] minerPool = this.factorySystem.minerPool;
                // The prebuild's reference array holds the vein ids this miner covers. refCount of
                // them are copied into the miner's vein array, which InitVeinArray has just sized.
                minerPool[minerId].InitVeinArray(this.prebuildPool[prebuildId].refCount);
                if (this.prebuildPool[prebuildId].refCount > 0)
                {
                    Array.Copy(this.prebuildPool[prebuildId].refArr, minerPool[minerId].veins, this.prebuildPool[prebuildId].refCount);
                }
                // Each covered vein registers this entity as a miner, which adds its marker
                // models. This happens before ArrageVeinArray and GetMinimumVeinAmount are called.
                for (int j = 0; j < minerPool[minerId].veinCount; j++)
                {
                    this.RefreshVeinMiningDisplay(minerPool[minerId].veins[j], entityId, 0);
                }
                minerPool[minerId].ArrageVeinArray();
                minerPool[minerId].pcId = pcId;
                minerPool[minerId].GetMinimumVeinAmount(this, this.veinPool);
                // Sign icon: vein and oil miners show the product of their first vein. Other miner
                // types show the planet's water item, and an id above 12000 is cleared to no icon.
                // iconType is 1 only when an icon id was set.
                if (minerPool[minerId].type == EMinerType.Vein || minerPool[minerId].type == EMinerType.Oil)
                {
                    int num4 = (minerPool[minerId].veinCount == 0) ? 0 : minerPool[minerId].veins[0];
                    this.entitySignPool[entityId].iconId0 = (uint)this.veinPool[num4].productId;
                    this.entitySignPool[entityId].iconType = ((this.entitySignPool[entityId].iconId0 > 0U) ? 1U : 0U);
                }
                else
                {
                    this.entitySignPool[entityId].iconId0 = (uint)this.planet.waterItemId;
                    if (this.entitySignPool[entityId].iconId0 > 12000U)
                    {
                        this.entitySignPool[entityId].iconId0 = 0U;
                    }
                    this.entitySignPool[entityId].iconType = ((this.entitySignPool[entityId].iconId0 > 0U) ? 1U : 0U);
                }
            }
        }
        if (desc.isInserter)
        {
            if (isPrebuildLoaded)
            {
                // The arm end pos2, its rotation and the filter come from the prebuild. refCount
                // is clamped to 1..4 and multiplies the prefab's STT; the result is rounded with
                // +0.499 and raised to at least 10000. Example: STT 5000 with refCount 3 gives
                // 15000; refCount 0 counts as 1, giving 5000, which is raised to 10000.
                Vector3 pos = this.prebuildPool[prebuildId].pos2;
                float num6 = (float)this.prebuildPool[prebuildId].refCount;
                if (num6 < 1f)
                {
                    num6 = 1f;
                }
                if (num6 > 4f)
                {
                    num6 = 4f;
                }
                int num7 = (int)(desc.inserterSTT * num6 + 0.499f);
                if (num7 < 10000)
                {
                    num7 = 10000;
                }
                int num8 = this.factorySystem.NewInserterComponent(entityId, num7, desc.inserterDelay, (int)this.prebuildPool[prebuildId].filterId, desc.inserterCanStack, desc.inserterStackSize);
                this.factorySystem.inserterPool[num8].pos2 = pos;
                this.factorySystem.inserterPool[num8].rot2 = this.prebuildPool[prebuildId].rot2;
                this.factorySystem.inserterPool[num8].pcId = pcId;
            }
            else
            {
                int num9 = this.factorySystem.NewInserterComponent(entityId, desc.inserterSTT, desc.inserterDelay, 0, desc.inserterCanStack, desc.inserterStackSize);
                // Without a prebuild, the arm end is placed 2 units ahead along the entity's
                // rotation, no filter is set, and the prefab STT is used unchanged.
                this.factorySystem.inserterPool[num9].pos2 = this.entityPool[entityId].pos + this.entityPool[entityId].rot * new Vector3(0f, 0f, 2f);
                this.factorySystem.inserterPool[num9].rot2 = this.entityPool[entityId].rot;
                this.factorySystem.inserterPool[num9].pcId = pcId;
            }
        }
        if (desc.isAssembler)
        {
            int assemblerId = this.factorySystem.NewAssemblerComponent(entityId, desc.assemblerSpeed);
            this.factorySystem.assemblerPool[assemblerId].pcId = pcId;
            // The recipe is restored from the prebuild; a bare entity starts without one.
            if (isPrebuildLoaded)
            {
                this.factorySystem.assemblerPool[assemblerId].SetRecipe(this.prebuildPool[prebuildId].recipeId, this.entitySignPool);
            }
        }
        if (desc.isFractionate)
        {
            int fractionateId = this.factorySystem.NewFractionateComponent(entityId, desc);
            this.factorySystem.fractionatePool[fractionateId].pcId = pcId;
        }
        if (desc.isEjector)
        {
            int ejectorId = this.factorySystem.NewEjectorComponent(entityId, desc);
            this.factorySystem.ejectorPool[ejectorId].pcId = pcId;
            if (isPrebuildLoaded)
            {
                // The ejector's orbit is carried in the prebuild's recipeId field.
                this.factorySystem.ejectorPool[ejectorId].SetOrbit(this.prebuildPool[prebuildId].recipeId);
            }
        }
        if (desc.isSilo)
        {
            int siloId = this.factorySystem.NewSiloComponent(entityId, desc);
            this.factorySystem.siloPool[siloId].pcId = pcId;
        }
        if (desc.isLab)
        {
            int labId = this.factorySystem.NewLabComponent(entityId);
            this.factorySystem.labPool[labId].pcId = pcId;
            if (isPrebuildLoaded)
            {
                // A negative stored recipeId puts the lab in research mode with recipe 0 and the
                // game's current tech; otherwise the value is used as the recipe.
                this.factorySystem.labPool[labId].SetFunction(this.prebuildPool[prebuildId].recipeId < 0,
                                                                       (this.prebuildPool[prebuildId].recipeId < 0) ? 0 : this.prebuildPool[prebuildId].recipeId, GameMain.history.currentTech,
                                                                       this.entitySignPool);
            }
        }
        if (desc.isTank)
        {
            this.factoryStorage.NewTankComponent(entityId, desc.fluidStorageCount);
        }
        if (desc.isStation)
        {
            this.transport.NewStationComponent(entityId, pcId, desc);
        }
        if (desc.isMonster)
        {
            this.monsterSystem.NewMonsterComponent(entityId, desc);
        }
        // Animation starts idle, with the prefab's prepare and working lengths.
        this.entityAnimPool[entityId].time = 0f;
        this.entityAnimPool[entityId].prepare_length = desc.anim_prepare_length;
        this.entityAnimPool[entityId].working_length = desc.anim_working_length;
        this.entityAnimPool[entityId].state = 0U;
        this.entityAnimPool[entityId].power = 0f;
        // Applies every link already in the entity's row, so the components on both ends learn
        // their targets. Only positive (entity) partners are applied; prebuild partners wait until
        // they are built themselves. The prebuild's insertOffset and pickOffset go to this
        // entity's side; with prebuildId 0 they are read from prebuild slot 0.
        for (int i = 0; i < 16; i++)
        {
            ReadObjectConn(entityId, i, out var isOutput, out var otherObjId, out var otherSlot);
            if (otherObjId > 0)
            {
                if (isOutput)
                {
                    this.ApplyEntityOutput(entityId, otherObjId, i, otherSlot, this.prebuildPool[prebuildId].insertOffset);
                }
                else
                {
                    this.ApplyEntityInput(entityId, otherObjId, i, otherSlot, this.prebuildPool[prebuildId].pickOffset);
                }
            }
        }
        // Lab functions are resolved after the links above have set each lab's next target, and
        // are then synced with the main player's package.
        if (desc.isLab)
        {
            this.factorySystem.FindLabFunctionsForBuild(this.entityPool[entityId].labId);
            this.factorySystem.SyncLabFunctions(this.gameData.mainPlayer.package, this.entityPool[entityId].labId);
        }
    }

    //同时添加组件和生成显示结构，返回实体ID
    public int AddEntityDataWithComponents(EntityData entity, int prebuildId)
    {
        // Returns 0 and adds nothing when the item id is unknown or not an entity. A model listed
        // for entity.modelIndex overrides the item's prefab. With no prefab at all, the bare
        // entity id is returned without components.
        ItemProto itemProto = LDB.items.Select(entity.protoId);
        if (itemProto == null || !itemProto.IsEntity)
        {
            return 0;
        }
        int num = this.AddEntityData(entity);
        PrefabDesc prefabDesc = itemProto.prefabDesc;
        var model = LDB.models.Select(entity.modelIndex);
        if (model != null)
        {
            prefabDesc = model.prefabDesc;
        }

        if (prefabDesc == null)
        {
            return num;
        }

        // The prebuild's links, stored under the negative id, move onto the new entity before
        // components are created, because CreateEntityLogicComponents reads the entity's row.
        if (prebuildId > 0)
        {
            this.HandleObjectConnChangeWhenBuild(-prebuildId, num);
        }

        short modelIndex = 0;
        if (prebuildId > 0)
        {
            modelIndex = this.prebuildPool[prebuildId].modelIndex;
        }

        // Logic runs first: the display step reads the inserter component's pos2, which the
        // inserter branch writes.
        CreateEntityLogicComponents(num, prefabDesc, prebuildId);
        CreateEntityDisplayComponents(num, prefabDesc, modelIndex);
        return num;
    }

    /// <summary>
    /// Tears an entity down in the reverse order of building. Neighbours are told first, while this
    /// entity's component ids can still be read. Then each component, model, minimap block,
    /// collider and audio entry is removed, the parallel arrays are reset, and the id is pushed on
    /// the recycle stack. For an id that is 0 or already empty, only the physics and audio
    /// notifications run, so an id is never pushed twice.
    /// </summary>
    public void RemoveEntityWithComponents(int id)
    {
        if (id != 0 && this.entityPool[id].id != 0)
        {
            // ApplyEntityDisconnection reads this entity's beltId, labId, tankId and storageId, so
            // it must run before those are cleared below.
            for (int i = 0; i < 16; i++)
            {
                ReadObjectConn(id, i, out var _, out var otherObjId, out var otherSlot);
                if (otherObjId > 0)
                {
                    this.ApplyEntityDisconnection(otherObjId, id, otherSlot, i);
                }
            }
            if (this.entityPool[id].beltId != 0)
            {
                this.cargoTraffic.RemoveBeltComponent(this.entityPool[id].beltId);
                this.entityPool[id].beltId = 0;
            }
            if (this.entityPool[id].splitterId != 0)
            {
                this.cargoTraffic.RemoveSplitterComponent(this.entityPool[id].splitterId);
                this.entityPool[id].splitterId = 0;
            }
            if (this.entityPool[id].storageId != 0)
            {
                this.factoryStorage.RemoveStorageComponent(this.entityPool[id].storageId);
                this.entityPool[id].storageId = 0;
            }
            if (this.entityPool[id].minerId != 0)
            {
                this.factorySystem.RemoveMinerComponent(this.entityPool[id].minerId);
            }
            if (this.entityPool[id].inserterId != 0)
            {
                this.factorySystem.RemoveInserterComponent(this.entityPool[id].inserterId);
            }
            if (this.entityPool[id].assemblerId != 0)
            {
                this.factorySystem.RemoveAssemblerComponent(this.entityPool[id].assemblerId);
            }
            if (this.entityPool[id].fractionateId != 0)
            {
                this.factorySystem.RemoveFractionateComponent(this.entityPool[id].fractionateId);
            }
            if (this.entityPool[id].ejectorId != 0)
            {
                this.factorySystem.RemoveEjectorComponent(this.entityPool[id].ejectorId);
            }
            if (this.entityPool[id].siloId != 0)
            {
                this.factorySystem.RemoveSiloComponent(this.entityPool[id].siloId);
            }
            if (this.entityPool[id].labId != 0)
            {
                this.factorySystem.RemoveLabComponent(this.entityPool[id].labId);
            }
            if (this.entityPool[id].tankId != 0)
            {
                this.factoryStorage.RemoveTankComponent(this.entityPool[id].tankId);
            }
            if (this.entityPool[id].stationId != 0)
            {
                this.transport.RemoveStationComponent(this.entityPool[id].stationId);
                this.entityPool[id].stationId = 0;
            }
            if (this.entityPool[id].powerNodeId != 0)
            {
                this.powerSystem.RemoveNodeComponent(this.entityPool[id].powerNodeId);
            }
            if (this.entityPool[id].powerGenId != 0)
            {
                this.powerSystem.RemoveGeneratorComponent(this.entityPool[id].powerGenId);
            }
            if (this.entityPool[id].powerAccId != 0)
            {
                this.powerSystem.RemoveAccumulatorComponent(this.entityPool[id].powerAccId);
            }
            if (this.entityPool[id].powerExcId != 0)
            {
                this.powerSystem.RemoveExchangerComponent(this.entityPool[id].powerExcId);
            }
            if (this.entityPool[id].powerConId != 0)
            {
                this.powerSystem.RemoveConsumerComponent(this.entityPool[id].powerConId);
            }
            if (this.entityPool[id].monsterId != 0)
            {
                this.monsterSystem.RemoveMonsterComponent(this.entityPool[id].monsterId);
            }
            if (this.entityPool[id].modelId != 0)
            {
                GameMain.gpuiManager.RemoveModel(this.entityPool[id].modelIndex, this.entityPool[id].modelId, true);
                this.entityPool[id].modelId = 0;
            }
            if (this.entityPool[id].mmblockId != 0)
            {
                this.blockContainer.RemoveMiniBlock(this.entityPool[id].mmblockId);
                this.entityPool[id].mmblockId = 0;
            }
            if (this.entityPool[id].colliderId != 0)
            {
                // physics and audio may be null; the stored id is zeroed either way.
                if (this.planet.physics != null)
                {
                    this.planet.physics.RemoveLinkedColliderData(this.entityPool[id].colliderId);
                }
                this.entityPool[id].colliderId = 0;
            }
            if (this.entityPool[id].audioId != 0)
            {
                if (this.planet.audio != null)
                {
                    this.planet.audio.RemoveAudioData(this.entityPool[id].audioId);
                }
                this.entityPool[id].audioId = 0;
            }
            this.entityPool[id].SetNull();
            this.entityAnimPool[id].time = 0f;
            this.entityAnimPool[id].prepare_length = 0f;
            this.entityAnimPool[id].working_length = 0f;
            this.entityAnimPool[id].state = 0U;
            this.entityAnimPool[id].power = 0f;
            this.entitySignPool[id].SetEmpty();
            // Clears both ends of every remaining link, so no partner still points at this id when
            // it is reused.
            this.ClearObjectConn(id);
            Array.Clear(this.entityConnPool, id * 16, 16);
            this.entityNeeds[id] = null;
            int[] array = this.entityRecycle;
            int num = this.entityRecycleCursor;
            this.entityRecycleCursor = num + 1;
            array[num] = id;
        }
        // These notifications run even when the slot was already empty or the id is 0.
        if (this.planet.physics != null)
        {
            this.planet.physics.NotifyObjectRemove(EObjectType.Entity, id);
        }
        if (this.planet.audio != null)
        {
            this.planet.audio.NotifyObjectRemove(EObjectType.Entity, id);
        }
    }

    public EntityData GetEntityData(int id)
    {
        return this.entityPool[id];
    }

    /// <summary>
    /// Shows the entity pool's capacity, cursor and recycle stack in the debug GUI.
    /// </summary>
    public void DebugEntityGUI()
    {
        DGUI.Pool("Entities", this.entityPool, this.entityCapacity, this.entityCursor, this.entityRecycle, 0, this.entityRecycleCursor);
    }
    #endregion
    #region Prebuilds
    /// <summary>
    /// Same reallocation as SetEntityCapacity, for the prebuild pool and its 16-int connection
    /// rows. The recycle array again starts empty. That is reached only from an empty recycle
    /// stack, or from Import before the recycle ids are read.
    /// </summary>
    private void SetPrebuildCapacity(int newCapacity)
    {
        PrebuildData[] array = this.prebuildPool;
        this.prebuildPool = new PrebuildData[newCapacity];
        int[] array2 = this.prebuildConnPool;
        this.prebuildConnPool = new int[newCapacity * 16];
        this.prebuildRecycle = new int[newCapacity];
        if (array != null)
        {
            Array.Copy(array, this.prebuildPool, (newCapacity > this.prebuildCapacity) ? this.prebuildCapacity : newCapacity);
        }

        if (array2 != null)
        {
            Array.Copy(array2, this.prebuildConnPool, ((newCapacity > this.prebuildCapacity) ? this.prebuildCapacity : newCapacity) * 16);
        }

        this.prebuildCapacity = newCapacity;
    }

    /// <summary>
    /// Same id policy as AddEntityData. The 16-int connection row is cleared here, so a new
    /// prebuild never inherits links from an earlier user of the slot.
    /// </summary>
    public int AddPrebuildData(PrebuildData prebuild)
    {
        if (this.prebuildRecycleCursor > 0)
        {
            prebuild.id = this.prebuildRecycle[--this.prebuildRecycleCursor];
        }
        else
        {
            int num = this.prebuildCursor;
            this.prebuildCursor = num + 1;
            prebuild.id = num;
        }
        if (prebuild.id == this.prebuildCapacity)
        {
            this.SetPrebuildCapacity(this.prebuildCapacity * 2);
        }
        this.prebuildPool[prebuild.id] = prebuild;
        Array.Clear(this.prebuildConnPool, prebuild.id * 16, 16);
        return prebuild.id;
    }

    /// <summary>
    /// Registers a prebuild together with its GPU model and colliders, returning 0 for an unknown
    /// or non-entity item. modelIndex is overwritten with the chosen prefab's model index, and the
    /// model goes through the prebuild-specific GPU call. Inserter prebuilds get colliders spanning
    /// pos to pos2, lengthened by half the arm length with no lower bound.
    /// </summary>
    public int AddPrebuildDataWithComponents(PrebuildData prebuild)
    {
        ItemProto itemProto = LDB.items.Select((int)prebuild.protoId);
        if (itemProto == null || !itemProto.IsEntity)
        {
            return 0;
        }
        int num = this.AddPrebuildData(prebuild);
        PrefabDesc prefabDesc = itemProto.prefabDesc;
        var model = LDB.models.Select(prebuild.modelIndex);
        if (model != null)
        {
            prefabDesc = model.prefabDesc;
        }

        if (prefabDesc == null)
        {
            return num;
        }
        this.prebuildPool[num].modelIndex = (short)prefabDesc.modelIndex;
        this.prebuildPool[num].modelId = GameMain.gpuiManager.AddPrebuildModel(this.prebuildPool[num].modelIndex, num, this.prebuildPool[num].pos, this.prebuildPool[num].rot, true);

        if (prefabDesc.colliders != null && prefabDesc.colliders.Length > 0)
        {
            for (int j = 0; j < prefabDesc.colliders.Length; j++)
            {
                if (!prefabDesc.isInserter)
                {
                    this.prebuildPool[num].colliderId = this.planet.physics.AddColliderData(prefabDesc.colliders[j].BindToObject(num,
                                                                                               this.prebuildPool[num].colliderId, EObjectType.Prebuild,
                                                                                               this.prebuildPool[num].pos, this.prebuildPool[num].rot));
                }
                else
                {
                    var cDesc = prefabDesc.colliders[j];
                    var pos = Vector3.Lerp(this.prebuildPool[num].pos, this.prebuildPool[num].pos2, 0.5f);
                    var rot = Quaternion.LookRotation(this.prebuildPool[num].pos2 - this.prebuildPool[num].pos, pos.normalized);
                    cDesc.ext = new Vector3(cDesc.ext.x, cDesc.ext.y, Vector3.Distance(this.prebuildPool[num].pos2, this.prebuildPool[num].pos) * 0.5f + cDesc.ext.z);
                    this.prebuildPool[num].colliderId = this.planet.physics.AddColliderData(cDesc.BindToObject(num,
                                                                                               this.prebuildPool[num].colliderId, EObjectType.Prebuild,
                                                                                               pos, rot));
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Frees only the data slot and its links. Unlike RemovePrebuildWithComponents, it leaves any
    /// model and collider in place and sends no physics or audio notice.
    /// </summary>
    public void RemovePrebuildData(int id)
    {
        if (this.prebuildPool[id].id != 0)
        {
            this.prebuildPool[id].SetNull();
            // Prebuilds are addressed by negative id in the connection code.
            this.ClearObjectConn(-id);
            Array.Clear(this.prebuildConnPool, id * 16, 16);
            int[] array = this.prebuildRecycle;
            int num = this.prebuildRecycleCursor;
            this.prebuildRecycleCursor = num + 1;
            array[num] = id;
        }
    }

    /// <summary>
    /// Removes the prebuild's model and collider, then frees the slot, its links and its id, and
    /// notifies physics and audio. An empty slot is left untouched.
    /// </summary>
    public void RemovePrebuildWithComponents(int id)
    {
        if (this.prebuildPool[id].id != 0)
        {
            if (this.prebuildPool[id].modelId != 0)
            {
                GameMain.gpuiManager.RemovePrebuildModel((int)this.prebuildPool[id].modelIndex, (int)this.prebuildPool[id].modelId, true);
                this.prebuildPool[id].modelId = 0;
            }
            if (this.prebuildPool[id].colliderId != 0)
            {
                if (this.planet.physics != null)
                {
                    this.planet.physics.RemoveLinkedColliderData(this.prebuildPool[id].colliderId);
                }
                this.prebuildPool[id].colliderId = 0;
            }
            this.prebuildPool[id].SetNull();
            this.ClearObjectConn(-id);
            Array.Clear(this.prebuildConnPool, id * 16, 16);
            int[] array = this.prebuildRecycle;
            int num = this.prebuildRecycleCursor;
            this.prebuildRecycleCursor = num + 1;
            array[num] = id;

            if (this.planet.physics != null)
            {
                this.planet.physics.NotifyObjectRemove(EObjectType.Prebuild, id);
            }

            if (this.planet.audio != null)
            {
                this.planet.audio.NotifyObjectRemove(EObjectType.Prebuild, id);
            }
        }
    }

    public PrebuildData GetPrebuildData(int id)
    {
        return this.prebuildPool[id];
    }
    #endregion
    #region Connections
    /// <summary>
    /// Decodes one slot of an object's connection row. A positive objId reads the entity row, a
    /// negative one the prebuild row, and 0 returns all defaults. A stored value is otherObjId |
    /// otherSlot &lt;&lt; 24 | inputFlag &lt;&lt; 29, negated as a whole when the partner is a
    /// prebuild. Bits 0-23 hold the partner id, bits 24-28 its slot, and bit 29 is set when this
    /// side is an input. Example: 33554437 (5 | 2 &lt;&lt; 24) decodes to an output, partner entity
    /// 5, slot 2.
    /// </summary>
    public void ReadObjectConn(int objId, int slot, out bool isOutput, out int otherObjId, out int otherSlot)
    {
        isOutput = false;
        otherObjId = 0;
        otherSlot = 0;
        if (objId > 0)
        {
            int num = this.entityConnPool[objId * 16 + slot];
            if (num == 0)
            {
                return;
            }
            // The sign marks a prebuild partner: the magnitude is decoded, then the sign is put
            // back on the id, so -33554437 decodes to partner -5.
            bool flag = num > 0;
            num = ((!flag) ? (-num) : num);
            isOutput = ((num & 536870912) == 0);
            otherObjId = (num & 16777215);
            // Masking with (1 << 29) - 1 drops the direction bit before the shift, leaving the
            // 5-bit slot number.
            otherSlot = (num & 536870911) >> 24;
            if (!flag)
            {
                otherObjId = -otherObjId;
            }
        }
        else if (objId < 0)
        {
            // Same decoding for the prebuild row at -objId.
            int num2 = this.prebuildConnPool[-objId * 16 + slot];
            if (num2 == 0)
            {
                return;
            }
            bool flag2 = num2 > 0;
            num2 = ((!flag2) ? (-num2) : num2);
            isOutput = ((num2 & 536870912) == 0);
            otherObjId = (num2 & 16777215);
            otherSlot = ((num2 & 536870911) >> 24);
            if (!flag2)
            {
                otherObjId = -otherObjId;
            }
        }
    }

    /// <summary>
    /// Encodes and stores one end of a link without touching the partner; otherObjId 0 stores 0, an
    /// empty slot. Partner ids must fit in 24 bits and slots in 5 bits, because larger values would
    /// overlap the neighbouring fields.
    /// </summary>
    private void WriteObjectConnDirect(int objId, int slot, bool isOutput, int otherObjId, int otherSlot)
    {
        if (objId == 0)
        {
            return;
        }
        int num = 0;
        if (otherObjId != 0)
        {
            bool flag = otherObjId > 0;
            otherObjId = (flag ? otherObjId : (-otherObjId));
            // Example: partner entity 5, slot 2, with this side an input gives 5 | 2 << 24 | 1 <<
            // 29 = 570425349. A prebuild partner -5 stores -570425349.
            num = (otherObjId | otherSlot << 24 | (isOutput ? 0 : 1) << 29);
            if (!flag)
            {
                num = -num;
            }
        }
        if (objId > 0)
        {
            this.entityConnPool[objId * 16 + slot] = num;
            return;
        }
        if (objId < 0)
        {
            this.prebuildConnPool[-objId * 16 + slot] = num;
        }
    }

    /// <summary>
    /// Zeroes one slot of one side only; objId 0 is ignored.
    /// </summary>
    private void ClearObjectConnDirect(int objId, int slot)
    {
        if (objId == 0)
        {
            return;
        }
        if (objId > 0)
        {
            this.entityConnPool[objId * 16 + slot] = 0;
            return;
        }
        if (objId < 0)
        {
            this.prebuildConnPool[-objId * 16 + slot] = 0;
        }
    }

    /// <summary>
    /// Clears a slot and also the slot its partner used for the reverse link. An empty slot decodes
    /// to partner 0, which ClearObjectConnDirect ignores.
    /// </summary>
    public void ClearObjectConn(int objId, int slot)
    {
        ReadObjectConn(objId, slot, out var _, out var otherObjId, out var otherSlot);
        ClearObjectConnDirect(objId, slot);
        // The read has to come before the clear, since clearing this slot first would lose the
        // partner's id and slot.
        ClearObjectConnDirect(otherObjId, otherSlot);
    }

    /// <summary>
    /// Clears every non-empty slot of an object, both ends of each link. Prebuild rows are reached
    /// through a negative objId.
    /// </summary>
    public void ClearObjectConn(int objId)
    {
        if (objId > 0)
        {
            int num = objId * 16;
            for (int i = 0; i < 16; i++)
            {
                if (this.entityConnPool[num + i] != 0)
                {
                    this.ClearObjectConn(objId, i);
                }
            }
            return;
        }
        if (objId < 0)
        {
            int num2 = -objId * 16;
            for (int j = 0; j < 16; j++)
            {
                if (this.prebuildConnPool[num2 + j] != 0)
                {
                    this.ClearObjectConn(objId, j);
                }
            }
        }
    }

    /// <summary>
    /// Creates a two-way link. First, each end's old link is cleared, together with its former
    /// partner's reverse end. Then this side is written with isOutput and the partner with the
    /// opposite flag, each pointing at the other's slot.
    /// </summary>
    public void WriteObjectConn(int objId, int slot, bool isOutput, int otherObjId, int otherSlot)
    {
        //找到一个可用的插口
        if (otherSlot == -1 && otherObjId > 0)
        {
            // The slot search only covers slots 4 through 11 of an entity partner; OnBeltBuilt
            // passes -1 to attach inserters to belts this way. Example: with slots 4 and 5 taken
            // and 6 free, otherSlot becomes 6.
            for (int i = 4; i < 12; i++)
            {
                if (this.entityConnPool[otherObjId * 16 + i] == 0)
                {
                    otherSlot = i;
                    break;
                }
            }
        }
        //若无可用插口则退出
        if (otherSlot < 0)
        {
            // This also returns when -1 was passed for a prebuild or empty partner, because the
            // search only runs for positive ids.
            return;
        }
        // Clearing the partner's slot also clears whatever it was linked to before, so re-linking
        // an occupied slot leaves no one-sided link behind.
        this.ClearObjectConn(objId, slot);
        this.ClearObjectConn(otherObjId, otherSlot);
        this.WriteObjectConnDirect(objId, slot, isOutput, otherObjId, otherSlot);
        // The partner's copy records this side's slot and the opposite direction, so reading
        // either end gives a consistent link.
        this.WriteObjectConnDirect(otherObjId, otherSlot, !isOutput, objId, slot);
    }

    /// <summary>
    /// Re-points every link of oldId to newId, on the same slot number. WriteObjectConn clears the
    /// partner's reverse end, which pointed at oldId, and rewrites it to point at newId; the old
    /// row is zeroed afterward. Called with oldId = -prebuildId when a prebuild becomes an entity.
    /// </summary>
    public void HandleObjectConnChangeWhenBuild(int oldId, int newId)
    {
        for (int i = 0; i < 16; i++)
        {
            ReadObjectConn(oldId, i, out var isOutput, out var otherObjId, out var otherSlot);
            if (otherObjId == 0)
            {
                continue;
            }

            // otherSlot is the partner's existing slot, never -1, so no slot search happens here.
            WriteObjectConn(newId, i, isOutput, otherObjId, otherSlot);
        }
        if (oldId > 0)
        {
            Array.Clear(this.entityConnPool, oldId * 16, 16);
        }
        else
        {
            Array.Clear(this.prebuildConnPool, -oldId * 16, 16);
        }
    }

    /// <summary>
    /// Rewrites each of an object's links through WriteObjectConn, so every partner ends up holding
    /// the matching reverse link.
    /// </summary>
    public void EnsureObjectConn(int objId)
    {
        for (int i = 0; i < 16; i++)
        {
            ReadObjectConn(objId, i, out var isOutput, out var otherObjId, out var otherSlot);
            if (otherObjId != 0)
            {
                this.WriteObjectConn(objId, i, isOutput, otherObjId, otherSlot);
            }
        }
    }
    #endregion
    #region Veins
    /// <summary>
    /// Same scheme as the other pools: the vein data and anim arrays copy min(old, new) slots, and
    /// the recycle array restarts empty.
    /// </summary>
    public void SetVeinCapacity(int newCapacity)
    {
        VeinData[] array = this.veinPool;
        AnimData[] array2 = this.veinAnimPool;
        this.veinPool = new VeinData[newCapacity];
        this.veinRecycle = new int[newCapacity];
        this.veinAnimPool = new AnimData[newCapacity];
        if (array != null)
        {
            Array.Copy(array, this.veinPool, (newCapacity > this.veinCapacity) ? this.veinCapacity : newCapacity);
        }
        if (array2 != null)
        {
            Array.Copy(array2, this.veinAnimPool, (newCapacity > this.veinCapacity) ? this.veinCapacity : newCapacity);
        }
        this.veinCapacity = newCapacity;
    }

    /// <summary>
    /// Same id policy as for entities. The anim time starts at 1 minus amount x 0.00005 and is 0
    /// for amounts of 20000 or more, so it falls linearly from 1 at amount 0 to 0 at 20000.
    /// Example: amount 10000 gives 0.5. The anim state carries the vein type.
    /// </summary>
    public int AddVeinData(VeinData vein)
    {
        if (this.veinRecycleCursor > 0)
        {
            vein.id = this.veinRecycle[--this.veinRecycleCursor];
        }
        else
        {
            int num = this.veinCursor;
            this.veinCursor = num + 1;
            vein.id = num;
        }
        if (vein.id == this.veinCapacity)
        {
            this.SetVeinCapacity(this.veinCapacity * 2);
        }
        this.veinPool[vein.id] = vein;
        this.veinAnimPool[vein.id].time = (vein.amount >= 20000) ? 0f : ((float)(1 - (int)vein.amount * 0.00005f));
        this.veinAnimPool[vein.id].prepare_length = 0f;
        this.veinAnimPool[vein.id].working_length = 1f;
        this.veinAnimPool[vein.id].state = (uint)vein.type;
        this.veinAnimPool[vein.id].power = 0f;
        return vein.id;
    }
    //若传入的ID非0，则根据传入的采矿机增减矿脉采矿机；传入采矿机ID为0，则依据当前矿机数量刷新矿脉自身
    public void RefreshVeinMiningDisplay(int veinId, int addMinerEntityId, int removeMinerEntityId)
    {
        // Keeps a vein's miner marker models (one base and up to four rings) in step with its
        // miner count. Adding or removing a miner first deletes all existing markers and zeroes
        // their ids, so the block below rebuilds them with a fresh random rotation. With both
        // entity ids 0, only the count-based reconcile runs.
        if (veinId == 0)
        {
            return;
        }
        // An id whose slot no longer holds that vein is ignored.
        if (this.veinPool[veinId].id != veinId)
        {
            return;
        }
        // A negative count is treated as unreachable and repaired to 0 before use.
        if (this.veinPool[veinId].minerCount < 0)
        {
            Assert.CannotBeReached();
            this.veinPool[veinId].minerCount = 0;
        }
        GPUInstancingManager gpuiManager = GameMain.gpuiManager;
        VeinProto veinProto = LDB.veins.Select((int)this.veinPool[veinId].type);
        if (veinProto == null)
        {
            return;
        }
        if (addMinerEntityId > 0)
        {
            this.veinPool[veinId].AddMiner(addMinerEntityId);
            gpuiManager.RemoveModel(veinProto.MinerBaseModelIndex, (int)this.veinPool[veinId].minerBaseModelId, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId0, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId1, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId2, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId3, true);
            this.veinPool[veinId].minerBaseModelId = 0;
            this.veinPool[veinId].minerCircleModelId0 = 0;
            this.veinPool[veinId].minerCircleModelId1 = 0;
            this.veinPool[veinId].minerCircleModelId2 = 0;
            this.veinPool[veinId].minerCircleModelId3 = 0;
        }
        if (removeMinerEntityId > 0)
        {
            this.veinPool[veinId].RemoveMiner(removeMinerEntityId);
            gpuiManager.RemoveModel(veinProto.MinerBaseModelIndex, (int)this.veinPool[veinId].minerBaseModelId, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId0, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId1, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId2, true);
            gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId3, true);
            this.veinPool[veinId].minerBaseModelId = 0;
            this.veinPool[veinId].minerCircleModelId0 = 0;
            this.veinPool[veinId].minerCircleModelId1 = 0;
            this.veinPool[veinId].minerCircleModelId2 = 0;
            this.veinPool[veinId].minerCircleModelId3 = 0;
        }
        // Markers are stacked along the vein's outward direction: the base 0.1 above the vein's
        // radius, and rings at 0.4, 0.6, 0.8 and 1.0. Example: a vein at radius 200.2 puts the
        // first ring at 200.6.
        Vector3 pos = this.veinPool[veinId].pos;
        float magnitude = pos.magnitude;
        Vector3 vector = pos / magnitude;
        Quaternion quaternion = Maths.SphericalRotation(this.veinPool[veinId].pos, (float)UnityEngine.Random.value * 360f);
        if (veinProto.MinerBaseModelIndex > 0)
        {
            if (this.veinPool[veinId].minerCount > 0)
            {
                if (this.veinPool[veinId].minerBaseModelId == 0)
                {
                    this.veinPool[veinId].minerBaseModelId = gpuiManager.AddModel((int)veinProto.MinerBaseModelIndex, (int)this.veinPool[veinId].minerId0, vector * (magnitude + 0.1f), quaternion, true);
                }
            }
            else if (this.veinPool[veinId].minerCount == 0 && this.veinPool[veinId].minerBaseModelId > 0)
            {
                gpuiManager.RemoveModel((int)veinProto.MinerBaseModelIndex, (int)this.veinPool[veinId].minerBaseModelId, true);
                this.veinPool[veinId].minerBaseModelId = 0;
            }
        }
        if (veinProto.MinerCircleModelIndex > 0)
        {
            // Ring k exists exactly when minerCount is greater than k, for k from 0 to 3, so five
            // or more miners still show four rings. Each ring is registered with the k-th miner's
            // id.
            if (this.veinPool[veinId].minerCount >= 1)
            {
                if (this.veinPool[veinId].minerCircleModelId0 == 0)
                {
                    this.veinPool[veinId].minerCircleModelId0 = gpuiManager.AddModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerId0, vector * (magnitude + 0.4f), quaternion, true);
                }
            }
            else if (this.veinPool[veinId].minerCount < 1 && this.veinPool[veinId].minerCircleModelId0 > 0)
            {
                gpuiManager.RemoveModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId0, true);
                this.veinPool[veinId].minerCircleModelId0 = 0;
            }
            if (this.veinPool[veinId].minerCount >= 2)
            {
                if (this.veinPool[veinId].minerCircleModelId1 == 0)
                {
                    this.veinPool[veinId].minerCircleModelId1 = gpuiManager.AddModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerId1, vector * (magnitude + 0.6f), quaternion, true);
                }
            }
            else if (this.veinPool[veinId].minerCount < 2 && this.veinPool[veinId].minerCircleModelId1 > 0)
            {
                gpuiManager.RemoveModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId1, true);
                this.veinPool[veinId].minerCircleModelId1 = 0;
            }
            if (this.veinPool[veinId].minerCount >= 3)
            {
                if (this.veinPool[veinId].minerCircleModelId2 == 0)
                {
                    this.veinPool[veinId].minerCircleModelId2 = gpuiManager.AddModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerId2, vector * (magnitude + 0.8f), quaternion, true);
                }
            }
            else if (this.veinPool[veinId].minerCount < 3 && this.veinPool[veinId].minerCircleModelId2 > 0)
            {
                gpuiManager.RemoveModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId2, true);
                this.veinPool[veinId].minerCircleModelId2 = 0;
            }
            if (this.veinPool[veinId].minerCount >= 4)
            {
                if (this.veinPool[veinId].minerCircleModelId3 == 0)
                {
                    this.veinPool[veinId].minerCircleModelId3 = gpuiManager.AddModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerId3, vector * (magnitude + 1f), quaternion, true);
                }
            }
            else if (this.veinPool[veinId].minerCount < 4 && this.veinPool[veinId].minerCircleModelId3 > 0)
            {
                gpuiManager.RemoveModel((int)veinProto.MinerCircleModelIndex, (int)this.veinPool[veinId].minerCircleModelId3, true);
                this.veinPool[veinId].minerCircleModelId3 = 0;
            }
        }
    }

    /// <summary>
    /// Frees the data slot and resets its anim values, without removing models or colliders.
    /// </summary>
    public void RemoveVeinData(int id)
    {
        if (this.veinPool[id].id != 0)
        {
            this.veinPool[id].SetNull();
            this.veinAnimPool[id].time = 0f;
            this.veinAnimPool[id].prepare_length = 0f;
            this.veinAnimPool[id].working_length = 0f;
            this.veinAnimPool[id].state = 0U;
            this.veinAnimPool[id].power = 0f;

            veinRecycle[veinRecycleCursor++] = id;
        }
    }

    /// <summary>
    /// Removes the vein's own model and collider, then any miner marker models its prototype
    /// defines. It then frees the slot and notifies physics and audio.
    /// </summary>
    public void RemoveVeinWithComponents(int id)
    {
        if (this.veinPool[id].id != 0)
        {
            if (this.veinPool[id].modelId != 0)
            {
                GameMain.gpuiManager.RemoveModel(this.veinPool[id].modelIndex, this.veinPool[id].modelId, true);
                this.veinPool[id].modelId = 0;
            }
            if (this.veinPool[id].colliderId != 0)
            {
                if (this.planet.physics != null)
                {
                    this.planet.physics.RemoveLinkedColliderData(this.veinPool[id].colliderId);
                }
                this.veinPool[id].colliderId = 0;
            }
            VeinProto veinProto = LDB.veins.Select((int)this.veinPool[id].type);
            if (veinProto == null)
            {
                return;
            }
            if (veinProto.MinerBaseModelIndex > 0 && this.veinPool[id].minerBaseModelId > 0)
            {
                GameMain.gpuiManager.RemoveModel(veinProto.MinerBaseModelIndex, this.veinPool[id].minerBaseModelId, true);
            }
            if (veinProto.MinerCircleModelIndex > 0 && this.veinPool[id].minerCircleModelId0 > 0)
            {
                GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, this.veinPool[id].minerCircleModelId0, true);
            }
            if (veinProto.MinerCircleModelIndex > 0 && this.veinPool[id].minerCircleModelId1 > 0)
            {
                GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, this.veinPool[id].minerCircleModelId1, true);
            }
            if (veinProto.MinerCircleModelIndex > 0 && this.veinPool[id].minerCircleModelId2 > 0)
            {
                GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, this.veinPool[id].minerCircleModelId2, true);
            }
            if (veinProto.MinerCircleModelIndex > 0 && this.veinPool[id].minerCircleModelId3 > 0)
            {
                GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, this.veinPool[id].minerCircleModelId3, true);
            }
            this.veinPool[id].SetNull();
            this.veinAnimPool[id].time = 0f;
            this.veinAnimPool[id].prepare_length = 0f;
            this.veinAnimPool[id].working_length = 0f;
            this.veinAnimPool[id].state = 0U;
            this.veinAnimPool[id].power = 0f;

            veinRecycle[veinRecycleCursor++] = id;

            if (this.planet.physics != null)
            {
                this.planet.physics.NotifyObjectRemove(EObjectType.Vein, id);
            }

            if (this.planet.audio != null)
            {
                this.planet.audio.NotifyObjectRemove(EObjectType.Vein, id);
            }
        }
    }

    public VeinData GetVeinData(int id)
    {
        return this.veinPool[id];
    }
    #endregion
    #region Veges
    /// <summary>
    /// Vegetation pool reallocation, copying min(old, new) slots; the recycle array restarts empty.
    /// </summary>
    public void SetVegeCapacity(int newCapacity)
    {
        VegeData[] array = this.vegePool;
        this.vegePool = new VegeData[newCapacity];
        this.vegeRecycle = new int[newCapacity];
        if (array != null)
        {
            Array.Copy(array, this.vegePool, (newCapacity > this.vegeCapacity) ? this.vegeCapacity : newCapacity);
        }
        this.vegeCapacity = newCapacity;
    }

    /// <summary>
    /// Same id policy as the other pools: a recycled id first, otherwise the cursor, doubling
    /// capacity when the id reaches it.
    /// </summary>
    public int AddVegeData(VegeData vege)
    {
        if (this.vegeRecycleCursor > 0)
        {
            vege.id = this.vegeRecycle[--this.vegeRecycleCursor];
        }
        else
        {
            int num = this.vegeCursor;
            this.vegeCursor = num + 1;
            vege.id = num;
        }
        if (vege.id == this.vegeCapacity)
        {
            this.SetVegeCapacity(this.vegeCapacity * 2);
        }
        this.vegePool[vege.id] = vege;
        return vege.id;
    }

    /// <summary>
    /// Frees the data slot only; any model and collider stay.
    /// </summary>
    public void RemoveVegeData(int id)
    {
        if (this.vegePool[id].id != 0)
        {
            this.vegePool[id].SetNull();
            int[] array = this.vegeRecycle;
            int num = this.vegeRecycleCursor;
            this.vegeRecycleCursor = num + 1;
            array[num] = id;
        }
    }

    /// <summary>
    /// Removes the model and collider, frees the slot and id, and notifies physics and audio.
    /// </summary>
    public void RemoveVegeWithComponents(int id)
    {
        if (this.vegePool[id].id != 0)
        {
            if (this.vegePool[id].modelId != 0)
            {
                GameMain.gpuiManager.RemoveModel(this.vegePool[id].modelIndex, this.vegePool[id].modelId, true);
                this.vegePool[id].modelId = 0;
            }
            if (this.vegePool[id].colliderId != 0)
            {
                if (this.planet.physics != null)
                {
                    this.planet.physics.RemoveLinkedColliderData(this.vegePool[id].colliderId);
                }
                this.vegePool[id].colliderId = 0;
            }
            this.vegePool[id].SetNull();
            int[] array = this.vegeRecycle;
            int num = this.vegeRecycleCursor;
            this.vegeRecycleCursor = num + 1;
            array[num] = id;

            if (this.planet.physics != null)
            {
                this.planet.physics.NotifyObjectRemove(EObjectType.Vegetable, id);
            }

            if (this.planet.audio != null)
            {
                this.planet.audio.NotifyObjectRemove(EObjectType.Vegetable, id);
            }
        }
    }

    public VegeData GetVegeData(int id)
    {
        return this.vegePool[id];
    }
    #endregion
    #region Transport
    /// <summary>
    /// Records a flow from entityId into outputId. entityId gets outputId as its insert target,
    /// with the given offset; an entity partner gets entityId as its pick source, with offset 0.
    /// </summary>
    public void ApplyEntityOutput(int entityId, int outputId, int thisSlotId, int otherSlotId, int offset)
    {
        this.ApplyInsertTarget(entityId, outputId, thisSlotId, offset);
        if (outputId > 0)
        {
            this.ApplyPickTarget(outputId, entityId, otherSlotId, 0);
        }
    }

    /// <summary>
    /// Mirror of ApplyEntityOutput. entityId picks from inputId with the given offset, and an
    /// entity partner inserts into entityId with offset 0.
    /// </summary>
    public void ApplyEntityInput(int entityId, int inputId, int thisSlotId, int otherSlotId, int offset)
    {
        this.ApplyPickTarget(entityId, inputId, thisSlotId, offset);
        if (inputId > 0)
        {
            this.ApplyInsertTarget(inputId, entityId, otherSlotId, 0);
        }
    }

    /// <summary>
    /// Tells otherEntityId that removingEntityId is going away, resetting each of its components
    /// that refers to it. Inserter and miner targets are compared with the entity id; lab, tank and
    /// storage links are compared with the removing entity's own lab, tank and storage ids.
    /// Belt-facing parts (fractionator, tank, splitter, exchanger, station slot) are detached only
    /// when the removed entity is a belt. This must run before the removing entity's component ids
    /// are cleared.
    /// </summary>
    public void ApplyEntityDisconnection(int otherEntityId, int removingEntityId, int otherSlotId, int removingSlotId)
    {
        if (otherEntityId == 0)
        {
            return;
        }
        var otherInserterId = this.entityPool[otherEntityId].inserterId;
        if (otherInserterId > 0)
        {
            if (this.factorySystem.inserterPool[otherInserterId].insertTarget == removingEntityId)
            {
                this.factorySystem.SetInserterInsertTarget(otherInserterId, 0, 0);
            }
            if (this.factorySystem.inserterPool[otherInserterId].pickTarget == removingEntityId)
            {
                this.factorySystem.SetInserterPickTarget(otherInserterId, 0, 0);
            }
        }
        var otherMinerId = this.entityPool[otherEntityId].minerId;
        if (otherMinerId > 0 && this.factorySystem.minerPool[otherMinerId].insertTarget == removingEntityId)
        {
            this.factorySystem.SetMinerInsertTarget(otherMinerId, 0);
        }

        var removingBeltId = this.entityPool[removingEntityId].beltId;
        var otherFractionateId = this.entityPool[otherEntityId].fractionateId;
        if (otherFractionateId > 0 && removingBeltId > 0)
        {
            this.factorySystem.DisconnectToFractionate(otherFractionateId, removingBeltId);
        }
        var otherLabId = this.entityPool[otherEntityId].labId;
        if (otherLabId > 0)
        {
            var removingLabId = this.entityPool[removingEntityId].labId;
            // If the removing entity has no lab, removingLabId is 0, so a lab with no next lab
            // also matches and is set to 0 again. The tank check behaves the same way.
            if (this.factorySystem.labPool[otherLabId].nextLabId == removingLabId)
            {
                this.factorySystem.SetLabNextTarget(otherLabId, 0);
            }
        }
        var otherTankId = this.entityPool[otherEntityId].tankId;
        if (otherTankId > 0)
        {
            var removingTankId = this.entityPool[removingEntityId].tankId;
            if (this.factoryStorage.tankPool[otherTankId].nextTankId == removingTankId)
            {
                this.factoryStorage.SetTankNextTarget(otherTankId, 0);
            }
            if (removingBeltId > 0)
            {
                this.factoryStorage.DisconnectToTank(otherTankId, removingBeltId);
            }
        }
        var otherStorageId = this.entityPool[otherEntityId].storageId;
        if (otherStorageId > 0)
        {
            var removingStorageId = this.entityPool[removingEntityId].storageId;
            // The storage entry is null-checked before CutNext is called on it.
            if (this.factoryStorage.storagePool[otherStorageId] != null && this.factoryStorage.storagePool[otherStorageId].next == removingStorageId)
            {
                this.factoryStorage.storagePool[otherStorageId].CutNext();
            }
        }
        var otherSplitterId = this.entityPool[otherEntityId].splitterId;
        if (otherSplitterId > 0 && removingBeltId > 0)
        {
            this.cargoTraffic.DisconnectToSplitter(otherSplitterId, removingBeltId);
        }
        var otherPowerExcId = this.entityPool[otherEntityId].powerExcId;
        if (otherPowerExcId > 0 && removingBeltId > 0){
            this.powerSystem.DisconnectToExchanger(otherPowerExcId, removingBeltId);
        }
        var otherStationId = this.entityPool[otherEntityId].stationId;
        if (otherStationId > 0 && removingBeltId > 0)
        {
            // The station's own slot used for this link is reset to no direction, no belt and a
            // zero counter.
            StationComponent sc = this.transport.stationPool[otherStationId];
            sc.slots[otherSlotId].dir = IODir.None;
            sc.slots[otherSlotId].beltId = 0;
            sc.slots[otherSlotId].counter = 0;
        }
    }

    /// <summary>
    /// Points whichever components entityId has at insertTarget. Inserter and miner take the entity
    /// id directly. Lab-to-lab and tank-to-tank links are set only when both ends have that
    /// component, and storages are chained by storage id. A station slot becomes an output slot
    /// when the target is a belt. A negative (prebuild) target is treated as unreachable and
    /// reduced to 0.
    /// </summary>
    public void ApplyInsertTarget(int entityId, int insertTarget, int slotId, int offset)
    {
        if (entityId == 0)
        {
            return;
        }
        if (insertTarget < 0)
        {
            Assert.CannotBeReached();
            insertTarget = 0;
        }
        var inserterId = this.entityPool[entityId].inserterId;
        if (inserterId > 0)
        {
            this.factorySystem.SetInserterInsertTarget(inserterId, insertTarget, offset);
        }
        int num2 = this.entityPool[entityId].minerId;
        if (num2 > 0)
        {
            this.factorySystem.SetMinerInsertTarget(num2, insertTarget);
        }
        var num3 = this.entityPool[entityId].labId;
        if (num3 > 0 && this.entityPool[insertTarget].labId > 0)
        {
            this.factorySystem.SetLabNextTarget(num3, insertTarget);
        }
        var tankId = this.entityPool[entityId].tankId;
        if (tankId > 0 && this.entityPool[insertTarget].tankId > 0)
        {
            this.factoryStorage.SetTankNextTarget(tankId, insertTarget);
        }
        var storageId = this.entityPool[entityId].storageId;
        if (storageId > 0 && this.entityPool[insertTarget].storageId > 0)
        {
            this.factoryStorage.SetStorageNext(storageId, this.entityPool[insertTarget].storageId);
        }
        var stationId = this.entityPool[entityId].stationId;
        var beltId = this.entityPool[insertTarget].beltId;
        if (stationId > 0 && beltId > 0)
        {
            StationComponent sc = this.transport.stationPool[stationId];
            sc.slots[slotId].dir = IODir.Output;
            sc.slots[slotId].beltId = (int)beltId;
            sc.slots[slotId].counter = 0;
        }
    }

    /// <summary>
    /// Sets entityId's pick source. Inserters take the entity id and offset. A station slot becomes
    /// an input slot fed by the target's belt, with its storage index and counter reset. A negative
    /// target is reduced to 0.
    /// </summary>
    public void ApplyPickTarget(int entityId, int pickTarget, int slotId, int offset)
    {
        if (entityId == 0)
        {
            return;
        }
        if (pickTarget < 0)
        {
            Assert.CannotBeReached();
            pickTarget = 0;
        }
        var inserterId = this.entityPool[entityId].inserterId;
        if (inserterId > 0)
        {
            this.factorySystem.SetInserterPickTarget(inserterId, pickTarget, offset);
        }
        var stationId = this.entityPool[entityId].stationId;
        var beltId = this.entityPool[pickTarget].beltId;
        if (stationId > 0 && beltId > 0)
        {
            StationComponent sc = this.transport.stationPool[stationId];
            sc.slots[slotId].dir = IODir.Input;
            sc.slots[slotId].beltId = (int)beltId;
            sc.slots[slotId].storageIdx = 0;
            sc.slots[slotId].counter = 0;
        }
    }

    /// <summary>
    /// Tries to hand one item to an entity and returns whether it was accepted. Only one branch
    /// runs, chosen by the first component found in this order: belt, assembler, ejector, silo,
    /// lab, storage, station, generator, splitter. Branches that consult entityNeeds refuse
    /// everything while it is null.
    /// </summary>
    public bool InsertInto(int entityId, int offset, int itemId)
    {
        int[] accepting = this.entityNeeds[entityId];
        int beltId = this.entityPool[entityId].beltId;
        if (beltId > 0)
        {
            return this.cargoTraffic.TryInsertItem(beltId, offset, itemId);
        }
        int assemblerId = this.entityPool[entityId].assemblerId;
        if (assemblerId > 0)
        {
            if (accepting == null)
            {
                return false;
            }
            int[] served = this.factorySystem.assemblerPool[assemblerId].served;
            // The position of itemId in the accepted list selects which served counter grows.
            // Example: accepted {7, 9} and item 9 increments served[1].
            for (int i = 0; i < accepting.Length; i++)
            {
                if (accepting[i] == itemId)
                {
                    served[i]++;
                    return true;
                }
            }
            return false;
        }
        else
        {
            int ejectorId = this.entityPool[entityId].ejectorId;
            if (ejectorId > 0)
            {
                if (accepting == null)
                {
                    return false;
                }
                // Ejectors and silos take a single ammo type: the item must be first in the
                // accepted list and equal the current bulletId.
                if (accepting[0] == itemId && this.factorySystem.ejectorPool[ejectorId].bulletId == itemId)
                {
                    this.factorySystem.ejectorPool[ejectorId].bulletCount++;
                    return true;
                }
                return false;
            }
            else
            {
                int siloId = this.entityPool[entityId].siloId;
                if (siloId > 0)
                {
                    if (accepting == null)
                    {
                        return false;
                    }
                    if (accepting[0] == itemId && this.factorySystem.siloPool[siloId].bulletId == itemId)
                    {
                        this.factorySystem.siloPool[siloId].bulletCount++;
                        return true;
                    }
                    return false;
                }
                else
                {
                    int labId = this.entityPool[entityId].labId;
                    if (labId > 0)
                    {
                        if (accepting == null)
                        {
                            return false;
                        }
                        int[] served2 = this.factorySystem.labPool[labId].served;
                        int[] matrixServed = this.factorySystem.labPool[labId].matrixServed;
                        for (int i = 0; i < accepting.Length; i++)
                        {
                            if (accepting[i] == itemId)
                            {
                                // A lab adds to served when that array exists; otherwise it adds
                                // to matrixServed, which grows by 3600 per item.
                                if (served2 != null)
                                {
                                    served2[i]++;
                                    return true;
                                }
                                if (matrixServed != null)
                                {
                                    matrixServed[i] += 3600;
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                    else
                    {
                        int storageId = this.entityPool[entityId].storageId;
                        if (storageId > 0)
                        {
                            // Walks the storage chain from this entity's storage through
                            // nextStorage. lastFullItem remembers the item a component last
                            // refused, so that component is skipped for that item until an insert
                            // into it succeeds and resets the marker to -1.
                            for (StorageComponent storageComponent = this.factoryStorage.storagePool[storageId]; storageComponent != null; storageComponent = storageComponent.nextStorage)
                            {
                                if (storageComponent.lastFullItem != itemId)
                                {
                                    bool flag = storageComponent.AddItem(itemId, 1, true) == 1;
                                    if (flag)
                                    {
                                        storageComponent.lastFullItem = -1;
                                        return true;
                                    }
                                    storageComponent.lastFullItem = itemId;
                                }
                            }
                            return false;
                        }
                        int stationId = this.entityPool[entityId].stationId;
                        if (stationId > 0)
                        {
                            if (accepting == null)
                            {
                                return false;
                            }
                            StationComponent stationComponent = this.transport.stationPool[stationId];
                            // Item 1210 goes to the warper counter first while that is below its
                            // maximum; otherwise it falls through to the store check.
                            if (itemId == 1210 && stationComponent.warperCount < stationComponent.warperMaxCount)
                            {
                                stationComponent.warperCount += 1;
                                return true;
                            }
                            StationStore[] storage = stationComponent.storage;
                            // An item is accepted only into a store whose index equals its
                            // position in the accepted list and which already holds that item. The
                            // loop stops at the shorter of the two arrays.
                            for (int i = 0; i < accepting.Length && i < storage.Length; i++)
                            {
                                if (accepting[i] == itemId && storage[i].itemId == itemId)
                                {
                                    var _ = storage[i].count++;
                                    return true;
                                }
                            }
                            return false;
                        }
                        else
                        {
                            int powerGenId = this.entityPool[entityId].powerGenId;
                            if (powerGenId > 0)
                            {
                                PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
                                // A generator holds one fuel type. Matching fuel is accepted while
                                // fewer than 10 are loaded, so the count tops out at 10.
                                if (itemId == genPool[powerGenId].fuelId)
                                {
                                    if (genPool[powerGenId].fuelCount < 10)
                                    {
                                        genPool[powerGenId].fuelCount++;
                                        return true;
                                    }
                                    return false;
                                }
                                else
                                {
                                    // With no fuel loaded, the accepted list is replaced by the
                                    // fuel list for the generator's fuelMask, and the first match
                                    // starts the new fuel with count 1. A different fuel while one
                                    // is loaded is refused.
                                    if (genPool[powerGenId].fuelId == 0)
                                    {
                                        accepting = ItemProto.fuelNeeds[(int)genPool[powerGenId].fuelMask];
                                        if (accepting == null || accepting.Length == 0)
                                        {
                                            return false;
                                        }
                                        for (int i = 0; i < accepting.Length; i++)
                                        {
                                            if (accepting[i] == itemId)
                                            {
                                                genPool[powerGenId].SetNewFuel(itemId, 1);
                                                return true;
                                            }
                                        }
                                        return false;
                                    }
                                    return false;
                                }
                            }
                            else
                            {
                                int splitterId = this.entityPool[entityId].splitterId;
                                if (splitterId > 0)
                                {
                                    // For a splitter, offset 0 to 3 selects belt A to D and
                                    // inserts at position 0; any other offset is refused.
                                    if (offset == 0)
                                    {
                                        return this.cargoTraffic.TryInsertItem(this.cargoTraffic.splitterPool[splitterId].beltA, 0, itemId);
                                    }
                                    if (offset == 1)
                                    {
                                        return this.cargoTraffic.TryInsertItem(this.cargoTraffic.splitterPool[splitterId].beltB, 0, itemId);
                                    }
                                    if (offset == 2)
                                    {
                                        return this.cargoTraffic.TryInsertItem(this.cargoTraffic.splitterPool[splitterId].beltC, 0, itemId);
                                    }
                                    if (offset == 3)
                                    {
                                        return this.cargoTraffic.TryInsertItem(this.cargoTraffic.splitterPool[splitterId].beltD, 0, itemId);
                                    }
                                    return false;
                                }
                                return false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes one item out of an entity and returns its id, or 0 when nothing suitable is available.
    /// filter 0 accepts any item, otherwise only that id. needs, when given, is read as six item
    /// ids, and the item must equal one of them. The first component found decides the branch, in
    /// this order: belt, assembler, ejector, silo, storage, station, lab, generator.
    /// </summary>
    public int PickFrom(int entityId, int offset, int filter, int[] needs)
    {
        // A needs array of six zeros wants nothing, so the call returns 0 at once. A non-null
        // needs must have at least six entries.
        if (needs != null && needs[0] == 0 && needs[1] == 0 && needs[2] == 0
            && needs[3] == 0 && needs[4] == 0 && needs[5] == 0)
        {
            return 0;
        }
        int beltId = this.entityPool[entityId].beltId;
        if (beltId > 0)
        {
            if (needs == null)
            {
                return this.cargoTraffic.TryPickItem(beltId, offset, filter);
            }
            return this.cargoTraffic.TryPickItem(beltId, offset, filter, needs);
        }
        else
        {
            int assemblerId = this.entityPool[entityId].assemblerId;
            if (assemblerId > 0)
            {
                int[] products = this.factorySystem.assemblerPool[assemblerId].products;
                int[] produced = this.factorySystem.assemblerPool[assemblerId].produced;
                if (products == null)
                {
                    return 0;
                }
                for (int i = 0; i < products.Length; i++)
                {
                    // The first product that has stock and passes both filter and needs is taken,
                    // one unit per call.
                    if (produced[i] > 0 && products[i] > 0 && (filter == 0 || filter == products[i]) && (needs == null || needs[0] == products[i] || needs[1] == products[i] || needs[2] == products[i] || needs[3] == products[i] || needs[4] == products[i] || needs[5] == products[i]))
                    {
                        var _ = produced[i]--;
                        return products[i];
                    }
                }
                return 0;
            }
            else
            {
                int ejectorId = this.entityPool[entityId].ejectorId;
                if (ejectorId > 0)
                {
                    int bulletId = this.factorySystem.ejectorPool[ejectorId].bulletId;
                    int bulletCount = this.factorySystem.ejectorPool[ejectorId].bulletCount;
                    // An ejector gives up ammo only while it holds more than 5, so at least 5
                    // stay. The silo below keeps at least 1 the same way.
                    if (bulletId > 0 && bulletCount > 5 && (filter == 0 || filter == bulletId) && (needs == null || needs[0] == bulletId || needs[1] == bulletId || needs[2] == bulletId || needs[3] == bulletId || needs[4] == bulletId || needs[5] == bulletId))
                    {
                        var _ = this.factorySystem.ejectorPool[ejectorId].bulletCount--;
                        return bulletId;
                    }
                    return 0;
                }
                else
                {
                    int siloId = this.entityPool[entityId].siloId;
                    if (siloId > 0)
                    {
                        int bulletId = this.factorySystem.siloPool[siloId].bulletId;
                        int bulletCount = this.factorySystem.siloPool[siloId].bulletCount;
                        if (bulletId > 0 && bulletCount > 1 && (filter == 0 || filter == bulletId) && (needs == null || needs[0] == bulletId || needs[1] == bulletId || needs[2] == bulletId || needs[3] == bulletId || needs[4] == bulletId || needs[5] == bulletId))
                        {
                            var _ = this.factorySystem.siloPool[siloId].bulletCount--;
                            return bulletId;
                        }
                        return 0;
                    }
                    else
                    {
                        int storageId = this.entityPool[entityId].storageId;
                        if (storageId > 0)
                        {
                            // Storage is searched backward from the top of the chain through
                            // previousStorage, stopping after the entity's own storage.
                            // lastEmptyItem equal to filter marks a component known to lack that
                            // item, and 0 (written after a failure with no filter) is skipped for
                            // every filter. A successful take resets the marker to -1.
                            StorageComponent storageComponent3 = this.factoryStorage.storagePool[storageId];
                            StorageComponent storageComponent2 = storageComponent3;
                            if (storageComponent3 != null)
                            {
                                storageComponent3 = storageComponent3.topStorage;
                                while (storageComponent3 != null)
                                {
                                    if (storageComponent3.lastEmptyItem != 0 && storageComponent3.lastEmptyItem != filter)
                                    {
                                        int num = filter;
                                        int num2 = 1;
                                        bool flag = false;
                                        if (needs == null)
                                        {
                                            storageComponent3.TakeTailItems(ref num, ref num2, true);
                                            flag = (num2 == 1);
                                        }
                                        else
                                        {
                                            bool flag2 = storageComponent3.TakeTailItems(ref num, ref num2, needs, true);
                                            // With needs, a true return from TakeTailItems also
                                            // keeps the component from being marked empty, even
                                            // when nothing was taken.
                                            flag = (num2 == 1 || flag2);
                                        }
                                        if (num2 == 1)
                                        {
                                            storageComponent3.lastEmptyItem = -1;
                                            return num;
                                        }
                                        if (!flag)
                                        {
                                            storageComponent3.lastEmptyItem = filter;
                                        }
                                    }
                                    if (storageComponent3 == storageComponent2)
                                    {
                                        break;
                                    }
                                    storageComponent3 = storageComponent3.previousStorage;
                                }
                            }
                            return 0;
                        }
                        int stationId = this.entityPool[entityId].stationId;
                        if (stationId > 0)
                        {
                            StationComponent stationComponent = this.transport.stationPool[stationId];
                            if (stationComponent != null)
                            {
                                // Asks the station for one unit of the filter item; the item id is
                                // returned only when the count comes back as 1.
                                int num3 = filter;
                                int num4 = 1;
                                if (needs == null)
                                {
                                    stationComponent.TakeItem(ref num3, ref num4);
                                }
                                else
                                {
                                    stationComponent.TakeItem(ref num3, ref num4, needs);
                                }
                                if (num4 == 1)
                                {
                                    return num3;
                                }
                            }
                            return 0;
                        }
                        else
                        {
                            int labId = this.entityPool[entityId].labId;
                            if (labId > 0)
                            {
                                int[] products2 = this.factorySystem.labPool[labId].products;
                                int[] produced2 = this.factorySystem.labPool[labId].produced;
                                if (products2 == null || produced2 == null)
                                {
                                    return 0;
                                }
                                for (int i = 0; i < products2.Length; i++)
                                {
                                    // Same rule as for assemblers: the first lab product with
                                    // stock that passes filter and needs is taken.
                                    if (produced2[i] > 0 && products2[i] > 0 && (filter == 0 || filter == products2[i]) && (needs == null || needs[0] == products2[i] || needs[1] == products2[i] || needs[2] == products2[i] || needs[3] == products2[i] || needs[4] == products2[i] || needs[5] == products2[i]))
                                    {
                                        var _ = produced2[i]--;
                                        return products2[i];
                                    }
                                }
                                return 0;
                            }
                            else
                            {
                                int powerGenId = this.entityPool[entityId].powerGenId;
                                if (powerGenId > 0)
                                {
                                    int num3 = offset;
                                    if (num3 > 0 && this.powerSystem.genPool[num3].id == num3 && this.powerSystem.genPool[num3].fuelCount <= 8)
                                    {
                                        return this.powerSystem.genPool[powerGenId].PickFuelFrom(filter);
                                    }
                                }
                                return 0;
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region EventHandling
    /// <summary>
    /// onBuild is raised with the new entity id at the end of BuildFinally. onDestruct is raised in
    /// DestructFinally with the signed object id, which is negative for a prebuild.
    /// </summary>
    public event Action<int> onBuild;
    public event Action<int> onDestruct;

    /// <summary>
    /// Copies an entity's configurable setting to the shared static clipboard and shows a tip. The
    /// clipboard is cleared first, so an invalid id leaves it empty. Each component type overwrites
    /// the type in turn, so with several the last in this order wins: assembler, inserter, ejector,
    /// lab, gamma generator, exchanger.
    /// </summary>
    public void CopyEntitySetting(int entityId)
    {
        EntitySettingDesc entitySettingDesc = EntitySettingDesc.zero;
        EntitySettingDesc.clipboard = EntitySettingDesc.zero;
        if (entityId <= 0)
        {
            return;
        }
        int assemblerId = this.entityPool[entityId].assemblerId;
        if (assemblerId != 0)
        {
            entitySettingDesc.type = EntitySettingType.Assembler;
            entitySettingDesc.recipeId = this.factorySystem.assemblerPool[assemblerId].recipeId;
            entitySettingDesc.recipeType = this.factorySystem.assemblerPool[assemblerId].recipeType;
            if (entitySettingDesc.recipeId > 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("配方已复制") + LDB.RecipeName(entitySettingDesc.recipeId), false, 0);
            }
            else
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("配方已复制") + StringTranslate.Translate("无"), false, 0);
            }
        }
        int inserterId = this.entityPool[entityId].inserterId;
        if (inserterId != 0)
        {
            entitySettingDesc.type = EntitySettingType.Inserter;
            entitySettingDesc.filterId = this.factorySystem.inserterPool[inserterId].filter;
            if (entitySettingDesc.filterId > 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("过滤器已复制") + LDB.ItemName(entitySettingDesc.filterId), false, 0);
            }
            else
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("过滤器已复制") + StringTranslate.Translate("无"), false, 0);
            }
        }
        int ejectorId = this.entityPool[entityId].ejectorId;
        if (ejectorId != 0)
        {
            entitySettingDesc.type = EntitySettingType.Ejector;
            entitySettingDesc.orbitId = this.factorySystem.ejectorPool[ejectorId].orbitId;
            UIRealtimeTip.Popup(StringTranslate.Translate("设置已复制") + entitySettingDesc.orbitId, false, 0);
        }
        int labId = this.entityPool[entityId].labId;
        if (labId != 0)
        {
            // A lab setting is research mode, a recipe, or neither; all three are stored with the
            // Lab type.
            if (this.factorySystem.labPool[labId].researchMode)
            {
                entitySettingDesc.type = EntitySettingType.Lab;
                entitySettingDesc.researchMode = true;
                UIRealtimeTip.Popup(StringTranslate.Translate("模式已复制"), false, 0);
            }
            else if (this.factorySystem.labPool[labId].recipeId > 0)
            {
                entitySettingDesc.type = EntitySettingType.Lab;
                entitySettingDesc.recipeId = this.factorySystem.labPool[labId].recipeId;
                entitySettingDesc.recipeType = ERecipeType.Research;
                UIRealtimeTip.Popup(StringTranslate.Translate("配方已复制") + LDB.RecipeName(entitySettingDesc.recipeId), false, 0);
            }
            else
            {
                entitySettingDesc.type = EntitySettingType.Lab;
                UIRealtimeTip.Popup(StringTranslate.Translate("设置已复制") + StringTranslate.Translate("无"), false, 0);

            }
        }
        int powerGenId = this.entityPool[entityId].powerGenId;
        if (powerGenId != 0 && this.powerSystem.genPool[powerGenId].gamma)
        {
            entitySettingDesc.type = EntitySettingType.Gamma;
            entitySettingDesc.mode = this.powerSystem.genPool[powerGenId].productId;
            UIRealtimeTip.Popup(StringTranslate.Translate("模式已复制"), false, 0);
        }
        var powerExcId = this.entityPool[entityId].powerExcId;
        if (powerExcId != 0){
            entitySettingDesc.type = EntitySettingType.Exchanger;
            // The exchanger's float targetState is rounded to an int mode.
            entitySettingDesc.mode = Mathf.RoundToInt(this.powerSystem.excPool[powerExcId].targetState);
            UIRealtimeTip.Popup(StringTranslate.Translate("模式已复制"), false, 0);
        }
        // The clipboard receives the collected setting only here; its type keeps the zero value
        // when no component matched.
        EntitySettingDesc.clipboard = entitySettingDesc;
    }

    /// <summary>
    /// Applies the clipboard to an entity when its type matches one of the entity's components.
    /// Before an assembler recipe, lab function or gamma product is changed, the items the
    /// component holds are returned to the main player's package. Assembler, lab and gamma branches
    /// act, and show a tip, only when the setting actually changes; inserters, ejectors and
    /// exchangers are always written.
    /// </summary>
    public void PasteEntitySetting(int entityId)
    {
        if (entityId <= 0)
        {
            return;
        }
        EntitySettingDesc clipboard = EntitySettingDesc.clipboard;
        int assemblerId = this.entityPool[entityId].assemblerId;
        if (assemblerId != 0 && clipboard.type == EntitySettingType.Assembler && this.factorySystem.assemblerPool[assemblerId].recipeId != clipboard.recipeId)
        {
            ItemProto itemProto = LDB.items.Select((int)this.entityPool[entityId].protoId);
            if (itemProto != null && itemProto.prefabDesc != null)
            {
                // Recipe 0 clears the assembler. A positive recipe must be of the assembler
                // prefab's recipe type and already unlocked.
                if (clipboard.recipeId == 0)
                {
                    this.factorySystem.TakeBackItems_Assembler(this.gameData.mainPlayer.package, assemblerId);
                    this.factorySystem.assemblerPool[assemblerId].SetRecipe(0, this.entitySignPool);
                    UIRealtimeTip.Popup(StringTranslate.Translate("配方已粘贴") + StringTranslate.Translate("无"), false, 0);
                }
                else if (clipboard.recipeId > 0 && clipboard.recipeType == itemProto.prefabDesc.assemblerRecipeType && this.gameData.history.RecipeUnlocked(clipboard.recipeId))
                {
                    this.factorySystem.TakeBackItems_Assembler(this.gameData.mainPlayer.package, assemblerId);
                    this.factorySystem.assemblerPool[assemblerId].SetRecipe(clipboard.recipeId, this.entitySignPool);
                    UIRealtimeTip.Popup(StringTranslate.Translate("配方已粘贴") + LDB.RecipeName(clipboard.recipeId), false, 0);
                }
            }
        }
        int inserterId = this.entityPool[entityId].inserterId;
        if (inserterId != 0 && clipboard.type == EntitySettingType.Inserter)
        {
            this.factorySystem.inserterPool[inserterId].filter = clipboard.filterId;
            if (clipboard.filterId > 0)
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("过滤器已粘贴") + LDB.ItemName(clipboard.filterId), false, 0);
            }
            else
            {
                UIRealtimeTip.Popup(StringTranslate.Translate("过滤器已粘贴") + StringTranslate.Translate("无"), false, 0);
            }
            // The inserter's sign shows the filter item, with iconType 1 only when a filter is
            // set.
            this.entitySignPool[entityId].iconId0 = (uint)clipboard.filterId;
            this.entitySignPool[entityId].iconType = ((clipboard.filterId > 0) ? 1U : 0U);
        }
        int ejectorId = this.entityPool[entityId].ejectorId;
        if (ejectorId != 0 && clipboard.type == EntitySettingType.Ejector)
        {
            this.factorySystem.ejectorPool[ejectorId].SetOrbit(clipboard.orbitId);
            UIRealtimeTip.Popup(StringTranslate.Translate("设置已粘贴") + clipboard.orbitId, false, 0);
        }
        int labId = this.entityPool[entityId].labId;
        if (labId != 0 && clipboard.type == EntitySettingType.Lab)
        {
            if (clipboard.researchMode)
            {
                if (!this.factorySystem.labPool[labId].researchMode)
                {
                    this.factorySystem.TakeBackItems_Lab(this.gameData.mainPlayer.package, labId);
                    // Switching to research mode uses the game's current tech.
                    this.factorySystem.labPool[labId].SetFunction(true, 0, this.gameData.history.currentTech, this.entitySignPool);
                    this.factorySystem.SyncLabFunctions(this.gameData.mainPlayer.package, labId);
                    UIRealtimeTip.Popup(StringTranslate.Translate("模式已粘贴"), false, 0);
                }
            }
            else if (clipboard.recipeId > 0 && clipboard.recipeType == ERecipeType.Research)
            {
                if (this.gameData.history.RecipeUnlocked(clipboard.recipeId))
                {
                    // A recipe is pasted when the lab is in research mode or has a different
                    // recipe. Items are taken back first, and the functions are resynced with the
                    // package afterward.
                    if (this.factorySystem.labPool[labId].researchMode || this.factorySystem.labPool[labId].recipeId != clipboard.recipeId)
                    {
                        this.factorySystem.TakeBackItems_Lab(this.gameData.mainPlayer.package, labId);
                        this.factorySystem.labPool[labId].SetFunction(false, clipboard.recipeId, 0, this.entitySignPool);
                        this.factorySystem.SyncLabFunctions(this.gameData.mainPlayer.package, labId);
                        UIRealtimeTip.Popup(StringTranslate.Translate("配方已粘贴") + LDB.RecipeName(clipboard.recipeId), false, 0);
                    }
                }
            }
            else if (clipboard.recipeId == 0)
            {
                if (this.factorySystem.labPool[labId].researchMode || this.factorySystem.labPool[labId].recipeId != 0)
                {
                    this.factorySystem.TakeBackItems_Lab(this.gameData.mainPlayer.package, labId);
                    this.factorySystem.labPool[labId].SetFunction(false, 0, 0, this.entitySignPool);
                    this.factorySystem.SyncLabFunctions(this.gameData.mainPlayer.package, labId);
                    UIRealtimeTip.Popup(StringTranslate.Translate("设置已粘贴") + StringTranslate.Translate("无"), false, 0);
                }
            }
        }
        int powerGenId = this.entityPool[entityId].powerGenId;
        if (powerGenId != 0 && clipboard.type == EntitySettingType.Gamma && this.powerSystem.genPool[powerGenId].gamma)
        {
            ItemProto itemProto2 = LDB.items.Select((int)this.entityPool[entityId].protoId);
            if (itemProto2 != null)
            {
                // A product is pasted only if it differs from the current one, equals this
                // prefab's powerProductId and is unlocked; mode 0 turns production off.
                if (clipboard.mode > 0 && clipboard.mode != this.powerSystem.genPool[powerGenId].productId && clipboard.mode == itemProto2.prefabDesc.powerProductId && this.gameData.history.ItemUnlocked(clipboard.mode))
                {
                    this.TakeBackItemsInEntity(this.gameData.mainPlayer, entityId);
                    this.powerSystem.genPool[powerGenId].productId = clipboard.mode;
                    UIRealtimeTip.Popup(StringTranslate.Translate("模式已粘贴"), false, 0);
                }
                else if (clipboard.mode == 0 && clipboard.mode != this.powerSystem.genPool[powerGenId].productId)
                {
                    this.TakeBackItemsInEntity(this.gameData.mainPlayer, entityId);
                    this.powerSystem.genPool[powerGenId].productId = 0;
                    UIRealtimeTip.Popup(StringTranslate.Translate("模式已粘贴"), false, 0);
                }
            }
        }
        var powerExcId = this.entityPool[entityId].powerExcId;
        if (powerExcId != 0 && clipboard.type == EntitySettingType.Exchanger){
            // The mode is clamped to -1..1 before being stored as the target state; for example, 5
            // becomes 1.
            this.powerSystem.excPool[powerExcId].targetState = Mathf.Clamp(clipboard.mode, -1, 1);
            UIRealtimeTip.Popup(StringTranslate.Translate("模式已粘贴"), false, 0);
        }
    }

    /// <summary>
    /// Tests the same branch conditions as PasteEntitySetting and returns true at the first that
    /// holds. The assembler check here does not compare against the current recipe.
    /// </summary>
    public bool CanPasteEntitySetting(int entityId)
    {
        if (entityId <= 0)
        {
            return false;
        }
        EntitySettingDesc clipboard = EntitySettingDesc.clipboard;
        if (clipboard.type == EntitySettingType.None)
        {
            return false;
        }
        int assemblerId = this.entityPool[entityId].assemblerId;
        if (assemblerId != 0 && clipboard.type == EntitySettingType.Assembler)
        {
            ItemProto itemProto = LDB.items.Select((int)this.entityPool[entityId].protoId);
            if (itemProto != null && itemProto.prefabDesc != null)
            {
                if (clipboard.recipeId == 0)
                {
                    return true;
                }
                if (clipboard.recipeId > 0 && clipboard.recipeType == itemProto.prefabDesc.assemblerRecipeType && this.gameData.history.RecipeUnlocked(clipboard.recipeId))
                {
                    return true;
                }
            }
        }
        int inserterId = this.entityPool[entityId].inserterId;
        if (inserterId != 0 && clipboard.type == EntitySettingType.Inserter)
        {
            return true;
        }
        int ejectorId = this.entityPool[entityId].ejectorId;
        if (ejectorId != 0 && clipboard.type == EntitySettingType.Ejector)
        {
            return true;
        }
        int labId = this.entityPool[entityId].labId;
        if (labId != 0 && clipboard.type == EntitySettingType.Lab)
        {
            if (clipboard.researchMode)
            {
                if (!this.factorySystem.labPool[labId].researchMode)
                {
                    return true;
                }
            }
            else if (clipboard.recipeId > 0 && clipboard.recipeType == ERecipeType.Research)
            {
                if (this.gameData.history.RecipeUnlocked(clipboard.recipeId) && (this.factorySystem.labPool[labId].researchMode || this.factorySystem.labPool[labId].recipeId != clipboard.recipeId))
                {
                    return true;
                }
            }
            else if (clipboard.recipeId == 0 && (this.factorySystem.labPool[labId].researchMode || this.factorySystem.labPool[labId].recipeId != 0))
            {
                return true;
            }
        }
        int powerGenId = this.entityPool[entityId].powerGenId;
        if (powerGenId != 0 && clipboard.type == EntitySettingType.Gamma && this.powerSystem.genPool[powerGenId].gamma)
        {
            ItemProto itemProto2 = LDB.items.Select((int)this.entityPool[entityId].protoId);
            if (itemProto2 != null)
            {
                if (clipboard.mode > 0 && clipboard.mode != this.powerSystem.genPool[powerGenId].productId && clipboard.mode == itemProto2.prefabDesc.powerProductId && this.gameData.history.ItemUnlocked(clipboard.mode))
                {
                    return true;
                }
                if (clipboard.mode == 0 && clipboard.mode != this.powerSystem.genPool[powerGenId].productId)
                {
                    return true;
                }
            }
        }
        var powerExcId = this.entityPool[entityId].powerExcId;
        if (powerExcId != 0 && clipboard.type == EntitySettingType.Exchanger){
            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns a prebuild into a real entity. A replaced entity (upEntity) is removed first. Except
    /// on gas planets, the ground under the building's collider box is flattened and the returned
    /// sand count is added to the player's. Then the entity is created from the prebuild and the
    /// build action learns the mapping; the prebuild is removed only after that, since entity
    /// creation reads its links and settings.
    /// </summary>
    public void BuildFinally(Player player, int prebuildId)
    {
        if (prebuildId == 0)
        {
            return;
        }
        PrebuildData prebuildData = this.prebuildPool[prebuildId];
        // A stale or freed prebuild id is ignored.
        if (prebuildData.id != prebuildId)
        {
            return;
        }
        if (prebuildData.upEntity != 0)
        {
            this.RemoveEntityWithComponents(prebuildData.upEntity);
        }

        ItemProto itemProto = LDB.items.Select((int)prebuildData.protoId);
        // Gas planets skip flattening: the proto is set to null so the block below does not run.
        if (planet.type == EPlanetType.Gas)
            itemProto = null;

        if (itemProto != null)
        {
            // ext is doubled because Bounds takes a full size, not a half size.
            var sandCount = FlattenTerrain(prebuildData.pos, prebuildData.rot, new Bounds(itemProto.prefabDesc.buildCollider.pos, itemProto.prefabDesc.buildCollider.ext * 2f));
            player.SetSandCount(player.sandCount + sandCount);
        }
        EntityData entityData = new EntityData();
        entityData.protoId = prebuildData.protoId;
        entityData.pos = prebuildData.pos;
        entityData.rot = prebuildData.rot;
        int num = this.AddEntityDataWithComponents(entityData, prebuildId);
        // The build action learns which entity replaced the negative prebuild id while that
        // prebuild still exists.
        player.controller.actionBuild.NotifyBuilt(-prebuildId, num);
        this.RemovePrebuildWithComponents(prebuildId);

        //mark history log
        GameMain.history.MarkItemBuilt(prebuildData.protoId);

        // Only belts trigger the loose-inserter hookup.
        if (entityPool[num].beltId > 0)
        {
            OnBeltBuilt(num);
        }

        if (onBuild != null)
        {
            onBuild.Invoke(num);
        }

        //计算脚本相关的建造逻辑
        GameMain.gameScenario.NotifyOnBuild(this.planet.id, entityPool[num].protoId, num);
    }

    /// <summary>
    /// Finishes a removal by object id: positive for an entity, negative for a prebuild, and 0 does
    /// nothing. For an entity, its contents go back to the player before removal, and protoId
    /// receives its item id. For a prebuild, protoId is left unchanged. onDestruct receives the
    /// signed id in both cases.
    /// </summary>
    public void DestructFinally(Player player, int objId, ref int protoId)
    {
        if (objId == 0)
        {
            return;
        }
        int num = objId;
        int num2 = -objId;
        if (num > 0)
        {
            player.controller.actionBuild.NotifyDestruct(objId);
            player.controller.actionInspect.NotifyObjectDestruct(EObjectType.Entity, num);
            this.TakeBackItemsInEntity(player, num);
            // protoId is read before the removal clears the slot.
            protoId = this.entityPool[num].protoId;
            this.RemoveEntityWithComponents(num);
            if (onDestruct != null)
            {
                onDestruct.Invoke(objId);
            }
        }
        if (num2 > 0)
        {
            player.controller.actionBuild.NotifyDestruct(objId);
            player.controller.actionInspect.NotifyObjectDestruct(EObjectType.Prebuild, num2);
            this.RemovePrebuildWithComponents(num2);
            if (onDestruct != null)
            {
                onDestruct.Invoke(objId);
            }
        }
    }

    /// <summary>
    /// After a belt is built, attaches nearby inserters that lack a pick or insert target to the
    /// nearest point of the belt's cargo path. Only inserter entities within 6 units of the belt
    /// are considered. Only path points from 20 before to 20 after this belt's segment are
    /// searched, clamped to 4..pathLength-6. Example: segIndex 10, segLength 5 and pathLength 100
    /// scan points 4 to 34.
    /// </summary>
    public void OnBeltBuilt(int beltEntityId)
    {
        if (this.planet.physics != null)
        {
            int belt = entityPool[beltEntityId].beltId;
            if (belt == 0)
            {
                return;
            }
            BeltComponent beltComponent = this.cargoTraffic.beltPool[belt];
            if (beltComponent.id != belt)
            {
                Assert.CannotBeReached();
                return;
            }
            CargoPath cargoPath = this.cargoTraffic.GetCargoPath(beltComponent.segPathId);
            Assert.NotNull(cargoPath);
            if (cargoPath == null)
            {
                return;
            }
            Vector3 pos = entityPool[beltEntityId].pos;
            Vector3[] pointPos = cargoPath.pointPos;
            int num = beltComponent.segIndex;
            int num2 = beltComponent.segIndex + beltComponent.segLength - 1;
            num -= 20;
            num2 += 20;
            if (num < 4)
            {
                num = 4;
            }
            if (num2 > cargoPath.pathLength - 5 - 1)
            {
                num2 = cargoPath.pathLength - 5 - 1;
            }
            // tmp_ids is a scratch buffer shared with the terrain methods and is cleared before
            // each use.
            if (this.tmp_ids == null)
            {
                this.tmp_ids = new int[1024];
            }
            Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
            int num3 = this.planet.physics.nearColliderLogic.GetEntitiesInAreaNonAlloc(entityPool[beltEntityId].pos, 6f, this.tmp_ids);
            for (int i = 0; i < num3; i++)
            {
                int num4 = this.tmp_ids[i];
                if (num4 != 0 && this.entityPool[num4].id == num4 && this.entityPool[num4].inserterId > 0)
                {
                    int inserterId = this.entityPool[num4].inserterId;
                    InserterComponent inserterComponent = this.factorySystem.inserterPool[inserterId];
                    Vector3 a = this.entityPool[num4].pos;
                    Vector3 b = inserterComponent.pos2;
                    // Both arm ends are pushed 0.15 outward along their surface direction before
                    // distances are measured.
                    a += a.normalized * 0.15f;
                    b += b.normalized * 0.15f;
                    bool flag = false;
                    float num5 = 0.02f;
                    int num6 = -1;
                    // The pick side is tried first. The arm start must be within squared distance
                    // 2 of the belt, and the chosen path point is the nearest one with squared
                    // distance below 0.02, about 0.14 units.
                    if (inserterComponent.pickTarget == 0)
                    {
                        if ((a - pos).sqrMagnitude < 2f)
                        {
                            for (int j = num; j <= num2; j++)
                            {
                                float sqrMagnitude = (pointPos[j] - a).sqrMagnitude;
                                if (sqrMagnitude < num5)
                                {
                                    num5 = sqrMagnitude;
                                    num6 = j;
                                }
                            }
                            if (num6 >= 0)
                            {
                                int num7 = 0;
                                int num8 = 0;
                                // Finds the belt whose segment [segIndex, segIndex + segLength)
                                // contains that point. The offset given to the inserter is the
                                // point's distance from that belt's pivot, segIndex +
                                // segPivotOffset.
                                for (int k = 0; k < cargoPath.belts.Count; k++)
                                {
                                    int segIndex = this.cargoTraffic.beltPool[cargoPath.belts[k]].segIndex;
                                    int segIndex2 = this.cargoTraffic.beltPool[cargoPath.belts[k]].segIndex + this.cargoTraffic.beltPool[cargoPath.belts[k]].segLength;
                                    if (segIndex <= num6 && num6 < segIndex2)
                                    {
                                        num7 = this.cargoTraffic.beltPool[cargoPath.belts[k]].entityId;
                                        num8 = segIndex + this.cargoTraffic.beltPool[cargoPath.belts[k]].segPivotOffset;
                                        break;
                                    }
                                }
                                Assert.Positive(num7);
                                if (num7 > 0)
                                {
                                    flag = true;
                                    // Slot 1 of the inserter becomes an input from the belt. The
                                    // belt's own slot is picked among 4..11 by WriteObjectConn.
                                    this.WriteObjectConn(num4, 1, false, num7, -1);
                                    this.factorySystem.SetInserterPickTarget(inserterId, num7, num6 - num8);
                                    if (num5 > 0.02f)
                                    {
                                        entityPool[num4].pos = pointPos[num6] - pointPos[num6].normalized * 0.15f;
                                        GameMain.gpuiManager.AlterModel((int)entityPool[num4].modelIndex, entityPool[num4].modelId, num4, entityPool[num4].pos, true);
                                    }
                                }
                            }
                        }
                    }
                    // The insert side is tried only when the pick side did not connect, so each
                    // inserter gets at most one end linked per call. It uses slot 0 as an output
                    // and measures from the arm end pos2.
                    num5 = 0.02f;
                    num6 = -1;
                    if (!flag && inserterComponent.insertTarget == 0 && (b - pos).sqrMagnitude < 2f)
                    {
                        for (int l = num; l <= num2; l++)
                        {
                            float sqrMagnitude2 = (pointPos[l] - b).sqrMagnitude;
                            if (sqrMagnitude2 < num5)
                            {
                                num5 = sqrMagnitude2;
                                num6 = l;
                            }
                        }
                        if (num6 >= 0)
                        {
                            int num9 = 0;
                            int num10 = 0;
                            for (int m = 0; m < cargoPath.belts.Count; m++)
                            {
                                int segIndex3 = this.cargoTraffic.beltPool[cargoPath.belts[m]].segIndex;
                                int segIndex4 = this.cargoTraffic.beltPool[cargoPath.belts[m]].segIndex + this.cargoTraffic.beltPool[cargoPath.belts[m]].segLength;
                                if (segIndex3 <= num6 && num6 < segIndex4)
                                {
                                    num9 = this.cargoTraffic.beltPool[cargoPath.belts[m]].entityId;
                                    num10 = segIndex3 + this.cargoTraffic.beltPool[cargoPath.belts[m]].segPivotOffset;
                                    break;
                                }
                            }
                            Assert.Positive(num9);
                            if (num9 > 0)
                            {
                                flag = true;
                                this.WriteObjectConn(num4, 0, true, num9, -1);
                                this.factorySystem.SetInserterInsertTarget(inserterId, num9, num6 - num10);
                                if (num5 > 0.02f)
                                {
                                    this.factorySystem.inserterPool[inserterId].pos2 = pointPos[num6] - pointPos[num6].normalized * 0.15f;
                                    GameMain.gpuiManager.AlterModel((int)entityPool[num4].modelIndex, entityPool[num4].modelId, num4, entityPool[num4].pos, true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves everything an entity holds into the player's package, component by component; with no
    /// package, nothing happens. Subsystem helpers handle belts, inserters, miners, assemblers,
    /// fractionators, ejectors, silos, labs, storages and stations. Generator fuel and product,
    /// accumulator charge and exchanger contents are handled here directly.
    /// </summary>
    public void TakeBackItemsInEntity(Player player, int entityId)
    {
        StorageComponent package = player.package;
        if (package == null)
        {
            return;
        }
        int beltId = this.entityPool[entityId].beltId;
        if (beltId > 0)
        {
            this.cargoTraffic.PickupBeltItems(package, beltId, true);
        }
        int inserterId = this.entityPool[entityId].inserterId;
        if (inserterId > 0)
        {
            this.factorySystem.TakeBackItems_Inserter(package, inserterId);
        }
        int minerId = this.entityPool[entityId].minerId;
        if (minerId > 0)
        {
            this.factorySystem.TakeBackItems_Miner(package, minerId);
        }
        int assemblerId = this.entityPool[entityId].assemblerId;
        if (assemblerId > 0)
        {
            this.factorySystem.TakeBackItems_Assembler(package, assemblerId);
        }
        int fractionateId = this.entityPool[entityId].fractionateId;
        if (fractionateId > 0)
        {
            this.factorySystem.TakeBackItems_Fractionate(package, fractionateId);
        }
        int ejectorId = this.entityPool[entityId].ejectorId;
        if (ejectorId > 0)
        {
            this.factorySystem.TakeBackItems_Ejector(package, ejectorId);
        }
        int siloId = this.entityPool[entityId].siloId;
        if (siloId > 0)
        {
            this.factorySystem.TakeBackItems_Silo(package, siloId);
        }
        int labId = this.entityPool[entityId].labId;
        if (labId > 0)
        {
            this.factorySystem.TakeBackItems_Lab(package, labId);
        }
        int storageId = this.entityPool[entityId].storageId;
        if (storageId > 0)
        {
            this.factoryStorage.TakeBackItems_Storage(package, storageId);
            GC.Collect();
        }
        int stationId = this.entityPool[entityId].stationId;
        if (stationId > 0)
        {
            this.transport.TakeBackItems_Station(package, stationId);
            GC.Collect();
        }
        int powerGenId = this.entityPool[entityId].powerGenId;
        if (powerGenId > 0)
        {
            PowerGeneratorComponent powerGeneratorComponent = this.powerSystem.genPool[powerGenId];
            if (powerGeneratorComponent.fuelId > 0 && powerGeneratorComponent.fuelCount > 0)
            {
                package.AddItemStacked(powerGeneratorComponent.fuelId, powerGeneratorComponent.fuelCount);
                UIItemup.Up(powerGeneratorComponent.fuelId, powerGeneratorComponent.fuelCount);
                this.powerSystem.genPool[powerGenId].fuelId = 0;
                this.powerSystem.genPool[powerGenId].fuelCount = 0;
            }
            if (powerGeneratorComponent.gamma)
            {
                // Only the amount that fit in the package is removed from productCount, and a tip
                // appears when some did not fit. Example: 30 produced and 20 fitting leaves 10 in
                // the generator.
                int productId = powerGeneratorComponent.productId;
                int num = (int)powerGeneratorComponent.productCount;
                if (productId != 0 && num > 0)
                {
                    int num2 = package.AddItemStacked(productId, num);
                    this.powerSystem.genPool[powerGenId].productCount -= num2;
                    if (num2 < num)
                    {
                        UIRealtimeTip.Popup("背包已满".Translate(), true, 0);
                    }
                    UIItemup.Up(productId, num2);
                }
            }
        }
        int powerAccId = this.entityPool[entityId].powerAccId;
        // A full accumulator whose item has HeatValue 0 takes the next item id when that item's
        // HeatValue equals the maximum energy and its model matches. This is the reverse of the
        // step in CreateEntityLogicComponents.
        if (powerAccId > 0 && this.powerSystem.accPool[powerAccId].curEnergy == this.powerSystem.accPool[powerAccId].maxEnergy)
        {
            ItemProto itemProto = LDB.items.Select((int)this.entityPool[entityId].protoId);
            if (itemProto != null && itemProto.HeatValue == 0L)
            {
                int modelIndex = itemProto.ModelIndex;
                itemProto = LDB.items.Select((int)(this.entityPool[entityId].protoId + 1));
                if (itemProto != null && itemProto.HeatValue == this.powerSystem.accPool[powerAccId].maxEnergy && modelIndex == itemProto.ModelIndex)
                {
                    this.entityPool[entityId].protoId++;
                }
            }
        }
        int powerExcId = this.entityPool[entityId].powerExcId;
        // Empty and full exchanger counts are each returned, with a tip when not all fit; both
        // counts are then zeroed.
        if (powerExcId > 0){
            PowerExchangerComponent powerExchangerComponent = this.powerSystem.excPool[powerExcId];
            if (powerExchangerComponent.emptyCount > 0){
                int pickCount = powerExchangerComponent.emptyCount;
                int num2 = package.AddItemStacked(powerExchangerComponent.emptyId, pickCount);
                UIItemup.Up(powerExchangerComponent.emptyId, pickCount);
                if (num2 < pickCount)
                {
                    UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
                }
                this.powerSystem.excPool[powerExcId].emptyCount = 0;
            }
            if (powerExchangerComponent.fullCount > 0){
                int pickCount = powerExchangerComponent.fullCount;
                int num3 = package.AddItemStacked(powerExchangerComponent.fullId, pickCount);
                UIItemup.Up(powerExchangerComponent.fullId, pickCount);
                if (num3 < pickCount)
                {
                    UIRealtimeTip.Popup("无法拿回所有物品".Translate(), true, 0);
                }
                this.powerSystem.excPool[powerExcId].fullCount = 0;
            }
            this.powerSystem.excPool[powerExcId].emptyCount = 0;
            this.powerSystem.excPool[powerExcId].fullCount = 0;
        }
    }

    /// <summary>
    /// Raises the modification level of heightmap points under and around a building footprint, and
    /// returns a sand count. It also re-renders the heightmap and moves or removes vegetation and
    /// veins in range. Points inside the bound get level 3, and points in the fade band get 3 down
    /// to 0 between fade1 and fade0 units away; levels never drop. The return is minus floor(100 x
    /// level change x (realRadius + 0.2 - height) / 3), summed over fade-band points whose level
    /// changed.
    /// </summary>
    public int FlattenTerrain(Vector3 pos, Quaternion rot, Bounds bound, float fade0 = 6f, float fade1 = 1f, bool removeVein = false, bool lift = false)
    {
        if (tmp_levelChanges == null)
        {
            tmp_levelChanges = new Dictionary<int, int>();
        }
        if (tmp_ids == null)
        {
            tmp_ids = new int[1024];
        }
        tmp_levelChanges.Clear();
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        // The bound is made 0.5 taller on its y extent before use.
        bound.extents = new Vector3(bound.extents.x, bound.extents.y + 0.5f, bound.extents.z);
        // Negating w gives the inverse of a unit rotation, since q and -q describe the same
        // rotation. q therefore maps world offsets into the building's local frame for the Bounds
        // tests.
        Quaternion q = rot;
        q.w = -q.w;
        Quaternion q2 = Maths.SphericalRotation(pos, 22.5f);
        float realRadius = this.planet.realRadius;
        // num is the reach (the bound's half-diagonal plus fade0), num3 the grid spacing along the
        // surface, and num4 the number of cells scanned each way. Example: realRadius 200,
        // precision 200 and reach 10 give spacing about 1.571 and num4 = ceil(9.0 + 0.5) = 10.
        float num = bound.extents.magnitude + fade0;
        float num2 = num * num;
        float num3 = realRadius * 3.14159274f / (this.planet.precision * 2f);
        int num4 = Mathf.CeilToInt(num * 1.414f / num3 + 0.5f);
        // Nine sample centres: the position itself, plus eight points at 1.414 x reach on the axes
        // and diagonals of a frame turned 22.5 degrees. Each is scanned as a square block of grid
        // indices.
        Vector3[] array = new Vector3[]
        {
            pos,
            pos + q2 * (new Vector3(0f, 0f, 1.414f) * num),
            pos + q2 * (new Vector3(0f, 0f, -1.414f) * num),
            pos + q2 * (new Vector3(1.414f, 0f, 0f) * num),
            pos + q2 * (new Vector3(-1.414f, 0f, 0f) * num),
            pos + q2 * (new Vector3(1f, 0f, 1f) * num),
            pos + q2 * (new Vector3(-1f, 0f, -1f) * num),
            pos + q2 * (new Vector3(1f, 0f, -1f) * num),
            pos + q2 * (new Vector3(-1f, 0f, 1f) * num)
        };
        int stride = this.planet.data.stride;
        int dataLength = this.planet.data.dataLength;
        Vector3[] vertices = this.planet.data.vertices;
        ushort[] heightData = this.planet.data.heightData;
        short num5;
        // num5 is the planet's surface height plus 20 in heightData units, which are hundredths;
        // realRadius 200 gives 20020. Only points above it are considered, or every point when
        // lift is set.
        num5 = (short)(this.planet.realRadius * 100f + 20f);
        int num6 = 0;
        foreach (Vector3 a in array)
        {
            int num7 = this.planet.data.QueryIndex(a);
            for (int j = -num4; j <= num4; j++)
            {
                int num8 = num7 + j * stride;
                if (num8 >= 0 && num8 < dataLength)
                {
                    for (int k = -num4; k <= num4; k++)
                    {
                        int num9 = num8 + k;
                        // The unsigned comparison rejects negative indices and those past
                        // dataLength in a single test.
                        if ((long)((ulong)((uint)num9)) < (long)dataLength)
                        {
                            if (lift || heightData[num9] > num5)
                            {
                                float x = vertices[num9].x * realRadius;
                                float y = vertices[num9].y * realRadius;
                                float z = vertices[num9].z * realRadius;
                                float num10 = x - pos.x;
                                float num11 = y - pos.y;
                                float num12 = z - pos.z;
                                // Points within the reach sphere are handled once; the dictionary
                                // check skips indices already reached from an overlapping sample
                                // block.
                                if (num10 * num10 + num11 * num11 + num12 * num12 < num2 && !this.tmp_levelChanges.ContainsKey(num9))
                                {
                                    Vector3 point = q * (new Vector3(x, y, z) - pos);
                                    if (bound.Contains(point))
                                    {
                                        this.tmp_levelChanges[num9] = 3;
                                    }
                                    else
                                    {
                                        Vector3 a2 = bound.ClosestPoint(point);
                                        float num13 = Vector3.Distance(a2, point);
                                        // Level from the distance d to the bound: round((fade0 -
                                        // d) / (fade0 - fade1) x 3), clamped to 0..3. With the
                                        // defaults 6 and 1, d = 1 gives 3, d = 3.5 gives 1.5 + 0.5
                                        // = 2, and d = 6 gives 0.
                                        int num14 = (int)((fade0 - num13) / (fade0 - fade1) * 3f + 0.5f);
                                        num14 = ((num14 < 0) ? 0 : ((num14 > 3) ? 3 : num14));
                                        int modLevel = this.planet.data.GetModLevel(num9);
                                        int num15 = num14 - modLevel;
                                        if (num14 >= modLevel)
                                        {
                                            if (num15 != 0)
                                            {
                                                this.tmp_levelChanges[num9] = num14;
                                                float num16 = (float)heightData[num9] * 0.01f;
                                                float num17 = realRadius + 0.2f;
                                                float num18 = num17 - num16;
                                                // Ground above the flattened level makes num18
                                                // negative, which adds to the result. Example: a
                                                // point 1 unit above realRadius + 0.2 raised by 3
                                                // levels gives num19 = 100 x 3 x -1 / 3 = -100,
                                                // adding 100.
                                                float num19 = 100f * (float)num15 * num18 * 0.3333333f;
                                                num6 += -Mathf.FloorToInt(num19);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        bool levelized = this.planet.levelized;
        // On a levelized planet, num20 is the building's step above realRadius + 0.2 in units of
        // 1.3333333, and num21 the matching heightData threshold. Only points at or above num21
        // change, and those below level 3 also get num20 as their mod plane. Example: pos at
        // realRadius + 0.2 with realRadius 200 gives num20 0 and num21 19960.
        int num20 = Mathf.RoundToInt((pos.magnitude - 0.2f - this.planet.realRadius) / 1.3333333f);
        int num21 = num20 * 133 + num5 - 60;
        foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
        {
            if (keyValuePair.Value > 0)
            {
                if (levelized)
                {
                    if ((int)heightData[keyValuePair.Key] >= num21)
                    {
                        if (this.planet.data.GetModLevel(keyValuePair.Key) < 3)
                        {
                            this.planet.data.SetModPlane(keyValuePair.Key, num20);
                        }
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                else
                {
                    this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }
        // The heightmap is re-rendered only while the game runs and a mesh actually changed.
        bool flag = this.planet.UpdateDirtyMeshes();
        if (GameMain.isRunning && flag)
        {
            this.RenderLocalPlanetHeightmap();
        }
        // For vegetation the bound grows by 1.5 on each axis. Plants inside it are removed; others
        // in reach are set onto the new height minus 0.03.
        bound.extents = bound.extents + new Vector3(1.5f, 1.5f, 1.5f);
        NearColliderLogic nearColliderLogic = this.planet.physics.nearColliderLogic;
        int vegetablesInAreaNonAlloc = nearColliderLogic.GetVegetablesInAreaNonAlloc(pos, num, this.tmp_ids);
        for (int l = 0; l < vegetablesInAreaNonAlloc; l++)
        {
            int num22 = this.tmp_ids[l];
            Vector3 point = this.vegePool[num22].pos;
            point = q * (point - pos);
            if (bound.Contains(point))
            {
                this.RemoveVegeWithComponents(num22);
            }
            else
            {
                float num23 = this.planet.data.QueryModifiedHeight(this.vegePool[num22].pos) - 0.03f;
                this.vegePool[num22].pos = this.vegePool[num22].pos.normalized * num23;
                GameMain.gpuiManager.AlterModel((int)this.vegePool[num22].modelIndex, this.vegePool[num22].modelId, num22, this.vegePool[num22].pos, this.vegePool[num22].rot, false);
            }
        }
        vegetablesInAreaNonAlloc = nearColliderLogic.GetVeinsInAreaNonAlloc(pos, num, this.tmp_ids);
        for (int m = 0; m < vegetablesInAreaNonAlloc; m++)
        {
            int num24 = this.tmp_ids[m];
            Vector3 pos2 = this.veinPool[num24].pos;
            // Veins are removed only when removeVein is set; otherwise veins above realRadius are
            // set onto the new height minus 0.13.
            if (removeVein && bound.Contains(pos2))
            {
                this.RemoveVeinWithComponents(num24);
            }
            else if (pos2.magnitude > this.planet.realRadius)
            {
                float num25 = this.planet.data.QueryModifiedHeight(pos2) - 0.13f;
                this.veinPool[num24].pos = pos2.normalized * num25;
                GameMain.gpuiManager.AlterModel((int)this.veinPool[num24].modelIndex, this.veinPool[num24].modelId, num24, this.veinPool[num24].pos, false);
            }
        }
        // Scratch state is cleared on exit, so the next caller starts empty.
        this.tmp_levelChanges.Clear();
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        GameMain.gpuiManager.SyncAllGPUBuffer();
        return num6;
    }

    /// <summary>
    /// Works out the level changes a terrain reform over a set of points would make, and returns
    /// their summed sand amount without editing the terrain. The changes stay in tmp_levelChanges
    /// for FlattenTerrainReform to apply. The two must run in that order with no FlattenTerrain
    /// call between them, since FlattenTerrain clears the dictionary.
    /// </summary>
    public int ComputeFlattenTerrainReform(Vector3[] points, Vector3 center, float radius, int pointsCount, float fade0 = 3f, float fade1 = 1f)
    {
        PlanetRawData data = this.planet.data;
        if (this.tmp_levelChanges == null)
        {
            this.tmp_levelChanges = new Dictionary<int, int>();
        }
        this.tmp_levelChanges.Clear();
        Quaternion quaternion = Maths.SphericalRotation(center, 22.5f);
        float realRadius = this.planet.realRadius;
        Vector3[] vertices = data.vertices;
        ushort[] heightData = data.heightData;
        // The fade band widens with the centre's height away from the surface: |(heightData at
        // centre - realRadius x 100 + 20) x 0.02|, capped at 9. Example: realRadius 200 and centre
        // height 20030 give 50 x 0.02 = 1, so fade0 3 becomes 4.
        float num = ((float)heightData[data.QueryIndex(center)] - this.planet.realRadius * 100f + 20f) * 0.01f * 2f;
        num = Mathf.Min(9f, Mathf.Abs(num));
        fade0 += num;
        float num2 = radius + fade0;
        float num3 = num2 * num2;
        float num4 = realRadius * 3.14159274f / (this.planet.precision * 2f);
        int num5 = Mathf.CeilToInt(num2 * 1.414f / num4 + 0.5f);
        Vector3[] array = new Vector3[]
        {
            center,
            center + quaternion * (new Vector3(0f, 0f, 1.414f) * num2),
            center + quaternion * (new Vector3(0f, 0f, -1.414f) * num2),
            center + quaternion * (new Vector3(1.414f, 0f, 0f) * num2),
            center + quaternion * (new Vector3(-1.414f, 0f, 0f) * num2),
            center + quaternion * (new Vector3(1f, 0f, 1f) * num2),
            center + quaternion * (new Vector3(-1f, 0f, -1f) * num2),
            center + quaternion * (new Vector3(1f, 0f, -1f) * num2),
            center + quaternion * (new Vector3(-1f, 0f, 1f) * num2)
        };
        int stride = data.stride;
        int dataLength = data.dataLength;
        Vector3 a;
        Vector3 vector;
        float weight = 8f;   //改造范围内最高受压点对应的地形高度会达到固定高度，增大此值则会增大地形的坚硬程度
        int num7 = 0;
        foreach (Vector3 vertex in array)
        {
            int num8 = data.QueryIndex(vertex);
            for (int j = -num5; j <= num5; j++)
            {
                int num9 = num8 + j * stride;
                if (num9 >= 0 && num9 < dataLength)
                {
                    for (int k = -num5; k <= num5; k++)
                    {
                        int num10 = num9 + k;
                        if ((long)((ulong)((uint)num10)) < (long)dataLength)
                        {
                            a.x = vertices[num10].x * realRadius;
                            a.y = vertices[num10].y * realRadius;
                            a.z = vertices[num10].z * realRadius;
                            vector.x = a.x - center.x;
                            vector.y = a.y - center.y;
                            vector.z = a.z - center.z;
                            if (vector.x * vector.x + vector.y * vector.y + vector.z * vector.z < num3 && !this.tmp_levelChanges.ContainsKey(num10))
                            {
                                // num11 is the squared distance from this grid point to the
                                // nearest of the first pointsCount points; pointsCount must not
                                // exceed points.Length.
                                float num11 = float.PositiveInfinity;
                                for (int l = 0; l < pointsCount; l++)
                                {
                                    float num12 = points[l].x - a.x;
                                    float num13 = points[l].y - a.y;
                                    float num14 = points[l].z - a.z;
                                    float num15 = num12 * num12 + num13 * num13 + num14 * num14;
                                    num11 = ((num11 < num15) ? num11 : num15);
                                }
                                int num16 = 0;
                                int num17 = 0;
                                int num18 = 0;
                                num17 = data.GetModLevel(num10);
                                // Within squared distance weight the level is 3. Beyond that, f =
                                // (d² - weight) / fade0² gives level 2 up to 1/9, level 1 up to
                                // 4/9, and level 0 below 1; points with f of 1 or more are
                                // skipped. Example: with fade0 3, d² 8.5 gives f 0.056 and level
                                // 2, while d² 10 gives f 0.22 and level 1.
                                if (num11 <= weight)
                                {
                                    num16 = 3;
                                }
                                else
                                {
                                    num11 -= weight;
                                    if (num11 > fade0 * fade0)
                                    {
                                        continue;
                                    }
                                    float f = num11 / (fade0 * fade0);
                                    if (f <= 0.1111111f)
                                    {
                                        num16 = 2;
                                    }
                                    else if (f <= 0.4444444f)
                                    {
                                        num16 = 1;
                                    }
                                    else if (f < 1f)
                                    {
                                        num16 = 0;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                num18 = num16 - num17;
                                // Levels never drop, and unchanged levels are not recorded.
                                if (num16 < num17)
                                {
                                    continue;
                                }
                                if (num18 != 0)
                                {
                                    this.tmp_levelChanges[num10] = num16;
                                    float num19 = (float)heightData[num10] * 0.01f;
                                    float num20 = realRadius + 0.2f;
                                    float num21 = num20 - num19;
                                    // Ground above the flattened level gives a negative difference
                                    // and counts double. The sum is positive for raising low
                                    // ground and negative for cutting high ground. Example: 3
                                    // levels on a point 1 unit low gives 100 x 3 x 1 / 3 = 100; 1
                                    // unit high gives -200.
                                    if (num21 < 0)
                                        num21 *= 2f;
                                    float num22 = 100f * (float)num18 * num21 * 0.3333333f;
                                    num7 += Mathf.FloorToInt(num22);    //h和hardness是取整的
                                }
                            }
                        }
                    }
                }
            }
        }
        return num7;
    }


    //处理判定范围
    public void FlattenTerrainReform(Vector3 center, float radius, int reformSize, bool veinBuried, float fade0 = 3f)
    {
        // Applies the level changes ComputeFlattenTerrainReform left in tmp_levelChanges, using
        // the same levelized rules as FlattenTerrain. It re-renders the heightmap when meshes
        // change, then removes or resettles vegetation and moves veins within the reduced radius.
        // fade0 is widened by the centre height exactly as in ComputeFlattenTerrainReform.
        if (this.tmp_ids == null)
        {
            this.tmp_ids = new int[1024];
        }
        if (this.tmp_entity_ids == null)
        {
            this.tmp_entity_ids = new int[1024];
        }
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        Array.Clear(this.tmp_entity_ids, 0, this.tmp_entity_ids.Length);
        Vector3 pos = Vector3.zero;
        PlanetRawData data = this.planet.data;
        ushort[] heightData = data.heightData;
        float num = ((float)heightData[data.QueryIndex(center)] - this.planet.realRadius * 100f + 20f) * 0.01f * 2f;
        num = Mathf.Min(9f, Mathf.Abs(num));
        fade0 += num;
        float num2 = radius + fade0;
        short num6 = (short)(this.planet.realRadius * 100f + 20f);
        bool levelized = this.planet.levelized;
        int num7 = Mathf.RoundToInt((center.magnitude - 0.2f - this.planet.realRadius) / 1.3333333f);
        int num8 = num7 * 133 + num6 - 60;
        float num9 = this.planet.radius * 100f - 20f;
        foreach (KeyValuePair<int, int> keyValuePair in this.tmp_levelChanges)
        {
            if (keyValuePair.Value > 0)
            {
                ushort num10 = heightData[keyValuePair.Key];
                if (levelized)
                {
                    if ((int)num10 >= num8)
                    {
                        if (data.GetModLevel(keyValuePair.Key) < 3)
                        {
                            data.SetModPlane(keyValuePair.Key, num7);
                        }
                        this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                    }
                }
                else
                {
                    this.planet.AddHeightMapModLevel(keyValuePair.Key, keyValuePair.Value);
                }
                // num9 is the planet radius minus 0.2 in heightData units (radius 200 gives
                // 19980). Any changed point below it marks the land percentage dirty.
                if ((float)num10 < num9)
                {
                    this.planet.landPercentDirty = true;
                }
            }
        }
        if (this.planet.UpdateDirtyMeshes())
        {
            this.RenderLocalPlanetHeightmap();
        }

        // The clearing radius shrinks by 0.15 per unit of reformSize; for example, radius 10 with
        // reformSize 10 becomes 8.5.
        radius -= reformSize * 0.15f;

        NearColliderLogic nearColliderLogic = this.planet.physics.nearColliderLogic;
        int vegetablesInAreaNonAlloc = nearColliderLogic.GetVegetablesInAreaNonAlloc(center, num2, this.tmp_ids);
        float sqrRadius = radius * radius;
        // Plants within squared distance radius² + 2.2 of the centre are removed; the rest in
        // reach are resettled 0.03 below the new height.
        float limitRadius = sqrRadius + 2.2f;
        for (int l = 0; l < vegetablesInAreaNonAlloc; l++)
        {
            int num22 = this.tmp_ids[l];
            pos = this.vegePool[num22].pos;
            pos -= center;
            if (pos.x * pos.x + pos.y * pos.y + pos.z * pos.z <= limitRadius)
            {
                this.RemoveVegeWithComponents(num22);
            }
            else
            {
                float num23 = data.QueryModifiedHeight(this.vegePool[num22].pos) - 0.03f;
                this.vegePool[num22].pos = this.vegePool[num22].pos.normalized * num23;
                GameMain.gpuiManager.AlterModel((int)this.vegePool[num22].modelIndex, this.vegePool[num22].modelId, num22, this.vegePool[num22].pos, this.vegePool[num22].rot, false);
            }

        }

        const float limitHeight = 50f;
        // veinBuried queries every vein in reach; otherwise only veins the physics reports as in
        // the ocean are queried.
        vegetablesInAreaNonAlloc = veinBuried ? nearColliderLogic.GetVeinsInAreaNonAlloc(center, num2, this.tmp_ids) : nearColliderLogic.GetVeinsInOceanInAreaNonAlloc(center, num2, this.tmp_ids);
        for (int index = 0; index < vegetablesInAreaNonAlloc; index++)
        {
            int num22 = this.tmp_ids[index];
            pos = this.veinPool[num22].pos;
            float num23 = this.planet.realRadius + 0.2f;   //原矿堆条带高度
            Vector3 pos_final = pos.normalized * num23 - center;
            // Veins whose projection at realRadius + 0.2 lies within squared distance radius² + 2
            // are moved. Buried veins go 50 units below that height. Otherwise they rise to it,
            // unless an entity overlaps the collider there, in which case they keep their current
            // radius.
            if (pos_final.x * pos_final.x + pos_final.y * pos_final.y + pos_final.z * pos_final.z <= sqrRadius + 2f)
            {
                PlanetPhysics physics = this.planet.physics;
                int colliderId = this.veinPool[num22].colliderId;
                ColliderData colliderData = physics.GetColliderData(colliderId);
                if (veinBuried)
                {
                    num23 -= limitHeight;
                }
                else
                {
                    Vector3 pos2_ = pos.normalized * num23;
                    int entityNum = nearColliderLogic.GetEntitiesInAreaWhenReformNonAlloc(pos2_, (float)colliderData.radius, tmp_entity_ids);
                    if (entityNum > 0)
                    {
                        num23 = pos.magnitude;
                    }
                }
                Vector3 pos3 = colliderData.pos.normalized * num23;
                // The collider id packs a chunk index above bit 20 and the index within the chunk
                // in the low 20 bits. Example: (3 << 20) | 17 is chunk 3, collider 17.
                int num24 = colliderId >> 20;
                colliderId &= (1 << 20) - 1;
                physics.colChunks[num24].colliderPool[colliderId].pos = pos3;
                this.veinPool[num22].pos = pos.normalized * num23;
                physics.RefreshColliders();
                GameMain.gpuiManager.AlterModel((int)this.veinPool[num22].modelIndex, this.veinPool[num22].modelId, num22, this.veinPool[num22].pos, false);
            }
        }

        this.tmp_levelChanges.Clear();
        Array.Clear(this.tmp_ids, 0, this.tmp_ids.Length);
        Array.Clear(this.tmp_ids, 0, this.tmp_entity_ids.Length);
        GameMain.gpuiManager.SyncAllGPUBuffer();
    }

    /// <summary>
    /// Re-renders the local planet's heightmap cubemap, whichever factory calls it. It limits the
    /// heightmap camera to layer 9 (mask 512), renders all six faces (mask 63), then restores the
    /// previous culling mask.
    /// </summary>
    public void RenderLocalPlanetHeightmap()
    {
        PlanetData localPlanet = GameMain.localPlanet;
        if (localPlanet != null)
        {
            int cullingMask = PlanetModelingManager.heightmapCamera.cullingMask;
            PlanetModelingManager.heightmapCamera.cullingMask = 512;
            PlanetModelingManager.heightmapCamera.RenderToCubemap(localPlanet.heightmap, 63);
            PlanetModelingManager.heightmapCamera.cullingMask = cullingMask;
        }
    }

    /// <summary>
    /// Spawns an entity with no prebuild. The id is allocated before the item lookup, and with an
    /// unknown item no components are created. The display uses the item's own model index.
    /// </summary>
    public void CreateMonster(short _protoId, Vector3 _pos, Quaternion _rot){
        EntityData entityData;
        entityData = new EntityData();
        entityData.protoId = _protoId;
        entityData.pos = _pos;
        entityData.rot = _rot;
        ItemProto itemProto = LDB.items.Select((int)entityData.protoId);
        int id = AddEntityData(entityData);
        if (itemProto == null)
        {
            return;
        }
        PrefabDesc prefabDesc = itemProto.prefabDesc;
        var model = LDB.models.Select((int)entityData.modelIndex);
        if (model != null)
        {
            prefabDesc = model.prefabDesc;
        }
        if (prefabDesc != null)
        {
            CreateEntityLogicComponents(id, prefabDesc, 0);
            CreateEntityDisplayComponents(id, prefabDesc, (short)itemProto.ModelIndex);
        }
    }
    #endregion

    #region Save & Load
    /// <summary>
    /// Writes a format version and the planet id and runtime planet data. Each pool follows as
    /// capacity, cursor and recycle height, then slots 1..cursor-1 and the recycle ids, and finally
    /// each subsystem. Slot 0 is never written, so connection rows start at index 16. Import reads
    /// the same sequence, so a change on one side must be mirrored on the other.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        // Format version; Import reads platform-system data only when it is at least 1.
        w.Write(1);
        w.Write(planetId);
        this.planet.ExportRuntime(w);
        w.Write(this.entityCapacity);
        w.Write(this.entityCursor);
        w.Write(this.entityRecycleCursor);
        for (int i = 1; i < this.entityCursor; i++)
        {
            this.entityPool[i].Export(w);
        }
        for (int j = 1; j < this.entityCursor; j++)
        {
            w.Write(this.entityAnimPool[j].time);
            w.Write(this.entityAnimPool[j].prepare_length);
            w.Write(this.entityAnimPool[j].working_length);
            w.Write(this.entityAnimPool[j].state);
            w.Write(this.entityAnimPool[j].power);
        }
        for (int k = 1; k < this.entityCursor; k++)
        {
            w.Write(this.entitySignPool[k].signType);
            w.Write(this.entitySignPool[k].iconType);
            w.Write(this.entitySignPool[k].iconId0);
            w.Write(this.entitySignPool[k].iconId1);
            w.Write(this.entitySignPool[k].iconId2);
            w.Write(this.entitySignPool[k].iconId3);
            w.Write(this.entitySignPool[k].count0);
            w.Write(this.entitySignPool[k].count1);
            w.Write(this.entitySignPool[k].count2);
            w.Write(this.entitySignPool[k].count3);
            w.Write(this.entitySignPool[k].x);
            w.Write(this.entitySignPool[k].y);
            w.Write(this.entitySignPool[k].z);
            w.Write(this.entitySignPool[k].w);
        }
        // Connection ints run from 16 to cursor x 16 - 1, covering rows 1..cursor-1; for example,
        // cursor 3 writes 32 ints.
        for (int l = this.entityCursor * 16, m = 16; m < l; m++)
        {
            w.Write(this.entityConnPool[m]);
        }
        for (int n = 0; n < this.entityRecycleCursor; n++)
        {
            w.Write(this.entityRecycle[n]);
        }
        w.Write(this.prebuildCapacity);
        w.Write(this.prebuildCursor);
        w.Write(this.prebuildRecycleCursor);
        for (int num = 1; num < this.prebuildCursor; num++)
        {
            this.prebuildPool[num].Export(w);
        }
        for (int num2 = this.prebuildCursor * 16, num3 = 16; num3 < num2; num3++)
        {
            w.Write(this.prebuildConnPool[num3]);
        }
        for (int num4 = 0; num4 < this.prebuildRecycleCursor; num4++)
        {
            w.Write(this.prebuildRecycle[num4]);
        }
        w.Write(this.vegeCapacity);
        w.Write(this.vegeCursor);
        w.Write(this.vegeRecycleCursor);
        for (int num5 = 1; num5 < this.vegeCursor; num5++)
        {
            this.vegePool[num5].Export(w);
        }
        for (int num6 = 0; num6 < this.vegeRecycleCursor; num6++)
        {
            w.Write(this.vegeRecycle[num6]);
        }
        w.Write(this.veinCapacity);
        w.Write(this.veinCursor);
        w.Write(this.veinRecycleCursor);
        for (int num7 = 1; num7 < this.veinCursor; num7++)
        {
            this.veinPool[num7].Export(w);
        }
        for (int num8 = 0; num8 < this.veinRecycleCursor; num8++)
        {
            w.Write(this.veinRecycle[num8]);
        }
        for (int num9 = 1; num9 < this.veinCursor; num9++)
        {
            w.Write(this.veinAnimPool[num9].time);
            w.Write(this.veinAnimPool[num9].prepare_length);
            w.Write(this.veinAnimPool[num9].working_length);
            w.Write(this.veinAnimPool[num9].state);
            w.Write(this.veinAnimPool[num9].power);
        }
        this.cargoContainer.Export(w);
        this.cargoTraffic.Export(w);
        this.factoryStorage.Export(w);
        this.powerSystem.Export(w);
        this.factorySystem.Export(w);
        this.transport.Export(w);
        this.monsterSystem.Export(w);
        this.platformSystem.Export(w);
    }

    /// <summary>
    /// Reads what Export wrote, in the same order, into a fresh factory. Each capacity setter runs
    /// before its pool is filled, so the arrays match the saved capacity and the recycle arrays
    /// start empty. The version read first decides whether a platform-system block follows; older
    /// data gets a new empty platform system.
    /// </summary>
    public void Import(int _index, GameData _gameData, BinaryReader r)
    {
        this.index = _index;
        this.gameData = _gameData;
        int num = r.ReadInt32();
        int index = r.ReadInt32();
        this.planet = this.gameData.galaxy.PlanetById(index);
        this.planet.factory = this;
        this.planet.factoryIndex = _index;
        this.planet.ImportRuntime(r);
        int newCapacity = 0;
        newCapacity = r.ReadInt32();
        this.SetEntityCapacity(newCapacity);
        this.entityCursor = r.ReadInt32();
        this.entityRecycleCursor = r.ReadInt32();
        for (int i = 1; i < this.entityCursor; i++)
        {
            this.entityPool[i].Import(r);
        }
        for (int j = 1; j < this.entityCursor; j++)
        {
            this.entityAnimPool[j].time = r.ReadSingle();
            this.entityAnimPool[j].prepare_length = r.ReadSingle();
            this.entityAnimPool[j].working_length = r.ReadSingle();
            this.entityAnimPool[j].state = r.ReadUInt32();
            this.entityAnimPool[j].power = r.ReadSingle();
        }
        for (int k = 1; k < this.entityCursor; k++)
        {
            this.entitySignPool[k].signType = r.ReadUInt32();
            this.entitySignPool[k].iconType = r.ReadUInt32();
            this.entitySignPool[k].iconId0 = r.ReadUInt32();
            this.entitySignPool[k].iconId1 = r.ReadUInt32();
            this.entitySignPool[k].iconId2 = r.ReadUInt32();
            this.entitySignPool[k].iconId3 = r.ReadUInt32();
            this.entitySignPool[k].count0 = r.ReadSingle();
            this.entitySignPool[k].count1 = r.ReadSingle();
            this.entitySignPool[k].count2 = r.ReadSingle();
            this.entitySignPool[k].count3 = r.ReadSingle();
            this.entitySignPool[k].x = r.ReadSingle();
            this.entitySignPool[k].y = r.ReadSingle();
            this.entitySignPool[k].z = r.ReadSingle();
            this.entitySignPool[k].w = r.ReadSingle();
        }
        for (int l = this.entityCursor * 16, m = 16; m < l; m++)
        {
            this.entityConnPool[m] = r.ReadInt32();
        }
        for (int n = 0; n < this.entityRecycleCursor; n++)
        {
            this.entityRecycle[n] = r.ReadInt32();
        }
        newCapacity = r.ReadInt32();
        this.SetPrebuildCapacity(newCapacity);
        this.prebuildCursor = r.ReadInt32();
        this.prebuildRecycleCursor = r.ReadInt32();
        for (int num3 = 1; num3 < this.prebuildCursor; num3++)
        {
            this.prebuildPool[num3].Import(r);
        }
        for (int num4 = this.prebuildCursor * 16, num5 = 16; num5 < num4; num5++)
        {
            this.prebuildConnPool[num5] = r.ReadInt32();
        }
        for (int num6 = 0; num6 < this.prebuildRecycleCursor; num6++)
        {
            this.prebuildRecycle[num6] = r.ReadInt32();
        }
        newCapacity = r.ReadInt32();
        this.SetVegeCapacity(newCapacity);
        this.vegeCursor = r.ReadInt32();
        this.vegeRecycleCursor = r.ReadInt32();
        for (int num7 = 1; num7 < this.vegeCursor; num7++)
        {
            this.vegePool[num7].Import(r);
        }
        for (int num8 = 0; num8 < this.vegeRecycleCursor; num8++)
        {
            this.vegeRecycle[num8] = r.ReadInt32();
        }
        // Vein totals on the planet are rebuilt from the live veins: veinAmounts by type, and
        // veinGroups amount and count by group index.
        Array.Clear(this.planet.veinAmounts, 0, this.planet.veinAmounts.Length);
        newCapacity = r.ReadInt32();
        this.SetVeinCapacity(newCapacity);
        this.veinCursor = r.ReadInt32();
        this.veinRecycleCursor = r.ReadInt32();
        for (int num9 = 1; num9 < this.veinCursor; num9++)
        {
            this.veinPool[num9].Import(r);
            // Only slots whose id equals their index are live and counted.
            if (this.veinPool[num9].id == num9)
            {
                this.planet.veinAmounts[(int)((byte)this.veinPool[num9].type)] += this.veinPool[num9].amount;
                this.planet.veinGroups[(int)this.veinPool[num9].groupIndex].amount += this.veinPool[num9].amount;
                this.planet.veinGroups[(int)this.veinPool[num9].groupIndex].count += 1;
            }
        }
        for (int num10 = 0; num10 < this.veinRecycleCursor; num10++)
        {
            this.veinRecycle[num10] = r.ReadInt32();
        }
        for (int num11 = 1; num11 < this.veinCursor; num11++)
        {
            this.veinAnimPool[num11].time = r.ReadSingle();
            this.veinAnimPool[num11].prepare_length = r.ReadSingle();
            this.veinAnimPool[num11].working_length = r.ReadSingle();
            this.veinAnimPool[num11].state = r.ReadUInt32();
            this.veinAnimPool[num11].power = r.ReadSingle();
        }
        // Subsystems are built with their import constructors. CargoTraffic is wired to its
        // planet, factory and cargo container by hand before reading, and the block container is
        // recreated empty.
        this.cargoContainer = new CargoContainer(true);
        this.cargoContainer.Import(r);
        this.cargoTraffic = new CargoTraffic();
        this.cargoTraffic.planet = this.planet;
        this.cargoTraffic.factory = this;
        this.cargoTraffic.container = this.cargoContainer;
        this.cargoTraffic.Import(r);
        this.blockContainer = new MiniBlockContainer();
        this.factoryStorage = new FactoryStorage(this.planet, true);
        this.factoryStorage.Import(r);
        this.powerSystem = new PowerSystem(this.planet, true);
        this.powerSystem.Import(r);
        this.factorySystem = new FactorySystem(this.planet, true);
        this.factorySystem.Import(r);
        this.transport = new PlanetTransport(this.gameData, this.planet, true);
        this.transport.Import(r);
        this.monsterSystem = new MonsterSystem(this.planet, true);
        this.monsterSystem.Import(r);
        if (num >= 1)
        {
            this.platformSystem = new PlatformSystem(this.planet, true);
            this.platformSystem.Import(r);
        }
        else
        {
            this.platformSystem = new PlatformSystem(this.planet);
        }
        // Ensures the production statistics have a slot for this factory index.
        ProductionStatistics production = this.gameData.statistics.production;
        if (production.factoryStatPool[this.index] == null)
        {
            production.CreateFactoryStat(this.index);
            return;
        }
    }
    #endregion
    #region Tick
    /// <summary>
    /// Runs ahead of GameTick each tick; only the power system has work here.
    /// </summary>
    public void BeforeGameTick(long time)
    {
        if (this.powerSystem != null)
        {
            this.powerSystem.RequestDysonSpherePower();
        }
    }

    /// <summary>
    /// Advances all subsystems one tick in a fixed order: factory and transport pre-power steps,
    /// power, factory, transport, inserters, storage, belts, monsters. isActive is true only for
    /// the planet the player is on, and each subsystem is null-checked.
    /// </summary>
    public void GameTick(long time)
    {
        bool isActive = GameMain.localPlanet == this.planet;
        if (this.factorySystem != null)
        {
            this.factorySystem.GameTickBeforePower(time, isActive);
        }
        if (this.transport != null)
        {
            this.transport.GameTickBeforePower(time, isActive);
        }
        if (this.powerSystem != null)
        {
            this.powerSystem.GameTick(time, isActive);
        }
        if (this.factorySystem != null)
        {
            this.factorySystem.GameTick(time, isActive);
        }
        if (this.transport != null)
        {
            this.transport.GameTick(time, isActive);
        }
        if (this.factorySystem != null)
        {
            this.factorySystem.GameTickInserters(time, isActive);
        }
        if (this.factoryStorage != null)
        {
            this.factoryStorage.GameTick(time, isActive);
        }
        if (this.cargoTraffic != null)
        {
            this.cargoTraffic.GameTick(time, isActive);
        }
        if (this.monsterSystem != null)
        {
            this.monsterSystem.GameTick(time, isActive);
        }
    }
    #endregion

    /// <summary>
    /// Scratch map from grid index to new modification level. FlattenTerrain fills it and clears it
    /// before returning; ComputeFlattenTerrainReform fills it and leaves it for
    /// FlattenTerrainReform to apply.
    /// </summary>
    private Dictionary<int, int> tmp_levelChanges;
    /// <summary>
    /// Shared 1024-slot id buffer for area queries in OnBeltBuilt and the terrain methods.
    /// </summary>
    private int[] tmp_ids;
    /// <summary>
    /// Entity buffer for the overlap test on veins in FlattenTerrainReform.
    /// </summary>
    private int[] tmp_entity_ids;
}
