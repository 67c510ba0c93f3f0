/*
 * Holds the player's runtime state and wires together the per-player objects: the spawned
 * GameObject, mecha, controller, animator, audio, effect, orders, navigation and storage package.
 * Create builds and links these parts, and SetForNewGame or Import then supplies the package and
 * starting data. GameTick advances energy, controller, gizmo, orders and mecha in a fixed order.
 * Hand items move between the hand and the package through SetHandItems and PutHandItems. Setting
 * planetId reparents the transform to the planet's object. Export and Import write and read the
 * same fields in the same order.
 */
using UnityEngine;
using System;

public class Player
{
    public GameObject gameObject { get; private set; }
    public Transform transform { get; private set; }
    public Transform cameraTarget { get; private set; }
    public Transform buildTarget { get; private set; }
    public PlanetData planetData { get; private set; }
    public PlayerController controller { get; private set; }
    public PlayerControlGizmo gizmo { get; private set; }
    public PlayerAnimator animator { get; private set; }
    public PlayerAudio audio { get; private set; }
    public PlayerEffect effect { get; private set; }
    public StorageComponent package { get; private set; }
    public PlayerNavigation navigation { get; private set; }

    public VectorLF3 uPosition;
    public Quaternion uRotation;
    public EMovementState movementState;
    public float warpState;
    public bool warpCommand;
    public VectorLF3 uVelocity;

    public bool sailing
    {
        get
        {
            // Compares enum order, so Sail and any state declared after it count as sailing.
            return this.movementState >= EMovementState.Sail;
        }
    }
    public bool warping
    {
        get
        {
            // True while a warp is still fading (warpState above zero) or has only been commanded.
            return this.warpState > 0f || this.warpCommand;
        }
    }
    public bool navigating
    {
        get
        {
            return this.navigation.navigating;
        }
    }

    public int inhandItemId { get; private set; }
    public int inhandItemCount { get; private set; }
    private const int MAX_SAND_COUNT = 1000000000;
    public int sandCount { get; private set; }
    /// <summary>
    /// Clamps only from above, to one billion. Negative values pass through unchanged. Example:
    /// sandCount 500 and SetSandCount(700) raises sandCountChanged(700, 200).
    /// SetSandCount(2000000000) stores 1000000000.
    /// </summary>
    public void SetSandCount(int newSandCount)
    {
        if(newSandCount > MAX_SAND_COUNT) newSandCount = MAX_SAND_COUNT;
        int deltaSand = newSandCount - sandCount;
        sandCount = newSandCount;
        // The event is raised only on a real change, and it carries the new total and the signed
        // delta.
        if(deltaSand != 0 && sandCountChanged != null)
        {
            sandCountChanged(sandCount, deltaSand);
        }
    }
    public event Action<int, int> sandCountChanged;

    public event Action<int, int> onIntendToTransferItems;

    /// <summary>
    /// Raised only when there is a subscriber and the hand holds both a nonzero item id and a
    /// nonzero count.
    /// </summary>
    public void IntendToTransferItems()
    {
        if (onIntendToTransferItems != null)
        {
            if (inhandItemId == 0) return;
            if (inhandItemCount == 0) return;
            onIntendToTransferItems(inhandItemId, inhandItemCount);
        }
    }

    public PlayerOrder orders { get; private set; }

    public Mecha mecha { get; private set; }

    public OrderNode currentOrder { get { return this.orders.currentOrder; } }

    /// <summary>
    /// With multiple set, the order is appended to the queue. Otherwise it goes to
    /// PlayerOrder.Order.
    /// </summary>
    public void Order(OrderNode order, bool multiple)
    {
        if (multiple)
        {
            orders.Enqueue(order);
        }
        else
        {
            orders.Order(order);
        }
    }

    public void AchieveOrder()
    {
        orders.Achieve();
    }

    public void AbortOrder()
    {
        orders.Abort();
    }

    public void ClearOrders()
    {
        orders.Clear();
    }

    /// <summary>
    /// Assigns the hand id directly and floors negatives to zero. The package is not touched, so
    /// items are neither returned nor taken.
    /// </summary>
    public void SetHandItemId_Unsafe(int id)
    {
        if (id < 0) id = 0;
        inhandItemId = id;
    }

    public void SetHandItemCount_Unsafe(int cnt)
    {
        if (cnt < 0) cnt = 0;
        inhandItemCount = cnt;
    }

    /// <summary>
    /// Can add or subtract. A result below zero becomes zero, but the item id is left as it is.
    /// </summary>
    public void AddHandItemCount_Unsafe(int addcnt)
    {
        inhandItemCount += addcnt;
        if (inhandItemCount < 0) inhandItemCount = 0;
    }

    /// <summary>
    /// Swaps what the hand holds. Any held stack is first returned to the package; if that fails, a
    /// popup is shown and the remainder stays in hand. The new stack is then taken from grid
    /// ref_grid, and id and cnt are updated by reference to what was actually taken. Example:
    /// holding 5 of item A and calling SetHandItems(B, 20) stores the 5 A, then takes up to 20 B. A
    /// count of 0 sets the id alone and takes nothing. Requires package to exist.
    /// </summary>
    public void SetHandItems(int id, int cnt, int ref_grid=0)
    {
        if (id < 0) id = 0;
        if (cnt < 0) cnt = 0;
        if (id == inhandItemId && cnt == inhandItemCount) return;
        // Nothing is held and nothing is requested, so only the count is cleared.
        if (id == 0 && inhandItemId == 0)
        {
            inhandItemId = 0;
            inhandItemCount = 0;
            return;
        }
        if (this.inhandItemId > 0 && this.inhandItemCount > 0)
        {
            if (!this.PutHandItems())
            {
                UIRealtimeTip.Popup("无法添加物品".Translate(), true, 0);
                return;
            }
        }
        inhandItemId = 0;
        inhandItemCount = 0;
        if(id > 0)
        {
            if (cnt == 0)
            {
                inhandItemId = id;
                inhandItemCount = 0;
                return;
            }
            package.TakeItemFromGrid(ref_grid, ref id, ref cnt);
            inhandItemId = id;
            inhandItemCount = cnt;
        }
    }

    /// <summary>
    /// Returns the amount actually consumed, capped at what is held. Example: holding 3 and using 5
    /// returns 3 and leaves the count at 0. The item id is kept even when the count reaches zero.
    /// </summary>
    public int UseHandItems(int cnt)
    {
        if (this.inhandItemId > 0)
        {
            if (this.inhandItemCount >= cnt)
            {
                this.inhandItemCount -= cnt;
                return cnt;
            }
            int used = this.inhandItemCount;
            this.inhandItemCount = 0;
            return used;
        }
        return 0;
    }

    /// <summary>
    /// Returns true only when the whole stack fits into the package. Example: holding 10 where
    /// AddItemStacked stores 7 leaves 3 in hand and returns false. An empty hand, or an id with
    /// count 0, is simply cleared.
    /// </summary>
    private bool PutHandItems()
    {
        if (this.inhandItemId > 0 && this.inhandItemCount > 0)
        {
            int num = this.package.AddItemStacked(this.inhandItemId, this.inhandItemCount);
            this.inhandItemCount -= num;
            if (this.inhandItemCount == 0)
            {
                this.inhandItemId = 0;
                return true;
            }
            return false;
        }
        this.inhandItemId = 0;
        this.inhandItemCount = 0;
        return true;
    }

    private int _planetId = 0;
    public int planetId
    {
        get
        {
            return _planetId;
        }
        set
        {
            // With no galaxy loaded, the player falls back to planet 0 and is detached from any
            // parent.
            if (GameMain.galaxy == null)
            {
                _planetId = 0;
                planetData = null;
                transform.SetParent(null, true);
                return;
            }

            var lastPlanetData = this.planetData;
            // _planetId is taken from the PlanetData that was found, not from the requested value.
            planetData = GameMain.galaxy.PlanetById(value);
            if (planetData != null)
            {
                _planetId = planetData.id;
                if (planetData.gameObject != null)
                {
                    // Reparenting keeps the world position. localPosition is then rebuilt from the
                    // universe position by undoing the planet's runtime rotation around the
                    // planet's universe position, so uPosition must be current before planetId is
                    // set.
                    transform.SetParent(planetData.gameObject.transform, true);
                    transform.localPosition = Maths.QInvRotateLF(planetData.runtimeRotation, uPosition - planetData.uPosition);
                }
                else
                {
                    transform.SetParent(null, true);
                }
            }
            else
            {
                _planetId = 0;
                transform.SetParent(null, true);
                transform.localPosition = Vector3.zero;
            }
        }
    }
    public Transform planetTrans
    {
        get
        {
            return this.planetData != null && this.planetData.gameObject != null ? this.planetData.gameObject.transform : null;
        }
    }
    /// <summary>
    /// Returns null until the planet's factory is loaded. The same holds for factoryModel and
    /// factoryAudio.
    /// </summary>
    public PlanetFactory factory
    {
        get
        {
            return this.planetData != null && this.planetData.factoryLoaded ? this.planetData.factory : null;
        }
    }
    public FactoryModel factoryModel
    {
        get
        {
            return this.planetData != null && this.planetData.factoryLoaded ? this.planetData.factoryModel : null;
        }
    }
    public FactoryAudio factoryAudio
    {
        get
        {
            return this.planetData != null && this.planetData.factoryLoaded ? this.planetData.factoryAudio : null;
        }
    }
    public Vector3 position
    {
        get
        {
            return this.transform.localPosition;
        }
        set
        {
            this.transform.localPosition = value;
        }
    }
    public Vector3 forward
    {
        get
        {
            return this.controller.model.forward;
        }
    }
    public float speed
    {
        get
        {
            return this.controller.speed;
        }
    }

    /// <summary>
    /// Returns null when no PlayerProto matches protoId. The package is not created here, so
    /// SetForNewGame or Import has to run before anything that uses it.
    /// </summary>
    public static Player Create(GameData gameData, int protoId)
    {
        PlayerProto pproto = LDB.players.Select(protoId);
        if (pproto != null)
        {
            GameObject prefab = Resources.Load<UnityEngine.GameObject>(pproto.PrefabPath);
            GameObject newgo = UnityEngine.Object.Instantiate<GameObject>(prefab);
            newgo.name = prefab.name;

            Player newplayer = new Player();
            newplayer.gameObject = newgo;
            newplayer.transform = newgo.transform;

            GameObject camTarget = new GameObject("Camera Target");
            // The camera target is parented to the player and is destroyed together with the
            // player object.
            camTarget.transform.SetParent(newplayer.transform, false);
            newplayer.cameraTarget = camTarget.transform;

            GameObject buildTarget = new GameObject("Build Target");
            // The build target is a root object, not a child of the player. For this reason Free
            // destroys it separately.
            buildTarget.transform.SetParent(null, false);

            newplayer.uRotation = Quaternion.identity;

            newplayer.mecha = new Mecha();
            // The mecha is initialised before the controller receives a reference to it.
            newplayer.mecha.Init(newplayer);

            newplayer.buildTarget = buildTarget.transform;

            newplayer.controller = newgo.GetComponent<PlayerController>();

            newplayer.animator = newgo.GetComponent<PlayerAnimator>();
            newplayer.animator.player = newplayer;

            newplayer.audio = newgo.GetComponent<PlayerAudio>();
            newplayer.audio.player = newplayer;

            newplayer.effect = newgo.GetComponent<PlayerEffect>();
            newplayer.effect.player = newplayer;

            newplayer.orders = new PlayerOrder(newplayer);

            newplayer.controller.gameData = gameData;
            newplayer.controller.player = newplayer;
            newplayer.controller.mecha = newplayer.mecha;

            newplayer.gizmo = new PlayerControlGizmo(newplayer);

            newplayer.navigation = new PlayerNavigation(gameData, newplayer);
            newplayer.navigation.Init();

            newplayer.sandCount = 0;

            // The controller is initialised last, after every component it references has been
            // assigned.
            newplayer.controller.Init();

            return newplayer;
        }
        return null;
    }

    public void SetForNewGame()
    {
        // The package size and the starting items come from the free-mode configuration.
        this.package = new StorageComponent(Configs.freeMode.playerPackageSize);
        this.package.type = EStorageType.Default;
        IDCNT[] items = Configs.freeMode.items;
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                this.package.AddItem(items[i].id, items[i].count, false);
            }
        }
        this.mecha.SetForNewGame();
        this.navigation.SetForNewGame();
    }

    public void SetReady()
    {
        this.controller.SetReady();
    }

    public void Free()
    {
        if (this.package != null)
        {
            this.package.Free();
            this.package = null;
        }
        if (this.controller != null)
        {
            this.controller.Free();
        }
        if (this.gameObject != null)
        {
            UnityEngine.Object.Destroy(this.gameObject);
            this.gameObject = null;
        }
        if (this.navigation != null)
        {
            this.navigation.Free();
            this.navigation = null;
        }
        if (this.mecha != null)
        {
            this.mecha.Free();
            this.mecha = null;
        }
        if (this.buildTarget != null)
        {
            // The build target is its own root object, so destroying the player object does not
            // remove it.
            GameObject.Destroy(this.buildTarget.gameObject);
            this.buildTarget = null;
        }

        sandCount = 0;
    }

    public void GameTick(long time)
    {
        // The tick uses a fixed step of 1/60 s, and the same step is used for energy generation,
        // no matter the frame rate. Energy is generated before the controller ticks, and the mecha
        // ticks last.
        float dt = 0.016666668f;
        this.mecha.GenerateEnergy(1.0 / 60.0);
        this.controller.GameTick(time);
        this.gizmo.GameTick();
        this.orders.GameTick(time);
        this.mecha.GameTick(time, dt);
    }

    public void ApplyGamePauseState(bool isPaused)
    {
        this.controller.ApplyGamePauseState(isPaused);
    }

    public void OnDraw()
    {
        this.mecha.OnDraw();
    }

    public void Export(System.IO.BinaryWriter w)
    {
        // Format version. Import reads the navigation block only when this value is at least 1.
        w.Write(1);

        w.Write(planetId);
        // The local position is written as floats, while the universe position and velocity are
        // written as doubles. Import must read the values in exactly this order.
        w.Write(position.x);
        w.Write(position.y);
        w.Write(position.z);
        w.Write(uPosition.x);
        w.Write(uPosition.y);
        w.Write(uPosition.z);
        w.Write(uRotation.x);
        w.Write(uRotation.y);
        w.Write(uRotation.z);
        w.Write(uRotation.w);
        w.Write((int)movementState);
        w.Write(warpState);
        w.Write(warpCommand);
        w.Write(uVelocity.x);
        w.Write(uVelocity.y);
        w.Write(uVelocity.z);

        w.Write(inhandItemId);
        w.Write(inhandItemCount);

        mecha.Export(w);
        package.Export(w);
        navigation.Export(w);
        w.Write(sandCount);
    }

    public void Import(System.IO.BinaryReader r)
    {
        int version = r.ReadInt32();

        int planetId = r.ReadInt32();
        Vector3 pos;
        pos.x = r.ReadSingle();
        pos.y = r.ReadSingle();
        pos.z = r.ReadSingle();
        position = pos;
        uPosition.x = r.ReadDouble();
        uPosition.y = r.ReadDouble();
        uPosition.z = r.ReadDouble();
        uRotation.x = r.ReadSingle();
        uRotation.y = r.ReadSingle();
        uRotation.z = r.ReadSingle();
        uRotation.w = r.ReadSingle();
        movementState = (EMovementState)r.ReadInt32();
        warpState = r.ReadSingle();
        warpCommand = r.ReadBoolean();
        uVelocity.x = r.ReadDouble();
        uVelocity.y = r.ReadDouble();
        uVelocity.z = r.ReadDouble();
        // planetId is assigned only after uPosition has been read, because the setter uses
        // uPosition to place the transform relative to the planet.
        this.planetId = planetId;

        inhandItemId = r.ReadInt32();
        inhandItemCount = r.ReadInt32();

        this.mecha.Import(r);
        // The old package is replaced by a new StorageComponent of size 10, and its contents come
        // from the stream.
        this.package = new StorageComponent(10);
        this.package.type = EStorageType.Default;
        this.package.Import(r);
        if (version >= 1)
        {
            this.navigation.Import(r);
        }
        sandCount = r.ReadInt32();
    }
}
