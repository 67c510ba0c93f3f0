/*
 * Drives per-frame rendering for one planet's factory. Init must run after planet and its factory
 * are set. It takes the shared GPU instancing manager, creates the connection-gizmo, power-system
 * and entity-sign renderers, and subscribes to MainCamera.onPostRender; Free undoes all of this,
 * and OnDestroy also runs it. LateUpdate uploads the factory's animation and sign pools into
 * compute buffers sized to match them, then draws cargo, traffic, drones and instanced entities.
 * The minimap and the post-render power and sign overlays draw only when the planet is the local
 * one.
 */
using UnityEngine;

public class FactoryModel : MonoBehaviour
{
    public PlanetData planet;

    public GPUInstancingManager gpuiManager;

    public ConnGizmoRenderer connGizmoRenderer;

    public PowerSystemRenderer powerSystemRenderer;

    public EntitySignRenderer entitySignRenderer;

    /// <summary>
    /// These hold the lengths the GPU buffers were last created with; the Check methods compare
    /// them with the pool lengths to decide when to reallocate.
    /// </summary>
    private int entityAnimBufferLen;

    private int entitySignBufferLen;

    private int veinAnimBufferLen;

    public bool disableTraffics;

    public bool disableCargos;

    public bool disableLogisticDrones;

    public bool disableFactoryEntities;

    public bool disableMinimapBatches;

    public bool disableEntitySigns;

    public Material stationCollectorMat;

    public Color collectorEffectColor;

    public bool drawPowerConn;

    public bool drawPowerDisks;

    public bool drawPowerConsumers;

    public bool drawPowerArc = true;

    private Camera minimapCamera;

    /// <summary>
    /// The Check methods release and replace these buffers whenever a pool's length changes, so a
    /// reference kept across frames can point to a released buffer.
    /// </summary>
    public ComputeBuffer entityAnimBuffer
    {
        get;
        private set;
    }

    public ComputeBuffer entitySignBuffer
    {
        get;
        private set;
    }

    public ComputeBuffer entitySignIdBuffer
    {
        get;
        private set;
    }

    public ComputeBuffer veinAnimBuffer
    {
        get;
        private set;
    }

    private void Update()
    {
        // Renderer updates run only when this model's planet is loaded and is the current local
        // planet.
        if (!(this.planet == null) && this.planet.factoryLoaded && GameMain.localPlanet == this.planet)
        {
            this.connGizmoRenderer.Update();
            this.powerSystemRenderer.Update();
            this.planet.factory.transport.droneRenderer.Update();
            this.SetCollectorEffectColor();
        }
    }

    private void LateUpdate()
    {
        if (this.planet == null)
        {
            return;
        }
        // Instanced batches draw whenever the factory is loaded, even for a planet that isn't
        // local; only the minimap below also requires the planet to be local.
        if (this.planet.factoryLoaded)
        {
            this.DrawInstancedBatches(Camera.main);
        }
        if (this.minimapCamera == null)
        {
            // The camera is looked up once and cached; while the lookup returns null it repeats
            // each frame and the minimap is skipped.
            this.minimapCamera = UIRoot.instance.uiGame.planetGlobe.minimapControl.cam;
        }
        if (object.ReferenceEquals(this.planet, GameMain.localPlanet) && this.planet.factoryLoaded && this.minimapCamera != null)
        {
            this.DrawMinimapBatches(this.minimapCamera);
        }
    }

    public void DrawInstancedBatches(Camera cam)
    {
        if (this.planet == null || this.planet.factory == null)
        {
            return;
        }
        // The Check calls come first because they may replace the buffers; each SetData below then
        // writes into a buffer exactly as long as its pool.
        this.CheckEntityAnimBuffer();
        this.CheckEntitySignBuffer();
        this.CheckVeinAnimBuffer();
        // The whole pools are uploaded on every draw, whichever entries changed.
        this.entityAnimBuffer.SetData(this.planet.factory.entityAnimPool);
        this.entitySignBuffer.SetData(this.planet.factory.entitySignPool);
        this.veinAnimBuffer.SetData(this.planet.factory.veinAnimPool);
        if (!this.disableCargos)
        {
            this.planet.factory.cargoContainer.Draw(cam);
        }
        if (!this.disableTraffics)
        {
            this.planet.factory.cargoTraffic.Draw(cam);
        }
        if (!this.disableLogisticDrones)
        {
            this.planet.factory.transport.droneRenderer.Draw();
        }
        if (!this.disableFactoryEntities)
        {
            this.gpuiManager.Render();
        }
        // Gizmos draw even when every toggle above is set.
        this.connGizmoRenderer.Draw();
    }

    private void DrawMinimapBatches(Camera cam)
    {
        if (!this.disableMinimapBatches)
        {
            this.planet.factory.blockContainer.Draw(cam);
        }
    }

    public void Init()
    {
        this.gpuiManager = GameMain.gpuiManager;
        // The manager is GameMain's shared instance, and it is reset both here and in Free.
        this.gpuiManager.Reset();
        this.connGizmoRenderer = new ConnGizmoRenderer();
        this.connGizmoRenderer.factory = this.planet.factory;
        this.powerSystemRenderer = new PowerSystemRenderer();
        this.powerSystemRenderer.Init();
        this.powerSystemRenderer.powerSystem = this.planet.factory.powerSystem;
        this.entitySignRenderer = new EntitySignRenderer();
        this.entitySignRenderer.factory = this.planet.factory;
        this.entitySignRenderer.factoryModel = this;
        this.entitySignRenderer.Init();
        // Free removes this subscription. Calling Init twice without a Free between would
        // subscribe twice and draw the overlays twice per camera.
        MainCamera.onPostRender += this.OnCameraPostRender;
        // This must follow the gpuiManager assignment above, because it looks up the collector's
        // renderer through that manager.
        this.InitCollectorMaterial();
    }

    public void Free()
    {
        // Clearing planet first makes Update, LateUpdate and the post-render handler return early
        // from then on.
        this.planet = null;
        if (this.gpuiManager != null)
        {
            this.gpuiManager.Reset();
            this.gpuiManager = null;
        }
        if (this.connGizmoRenderer != null)
        {
            this.connGizmoRenderer.Destroy();
            this.connGizmoRenderer = null;
        }
        if (this.powerSystemRenderer != null)
        {
            this.powerSystemRenderer.Free();
            this.powerSystemRenderer = null;
        }
        if (this.entitySignRenderer != null)
        {
            this.entitySignRenderer.Free();
            this.entitySignRenderer = null;
        }
        this.FreeEntityAnimBuffer();
        this.FreeEntitySignBuffer();
        this.FreeVeinAnimBuffer();
        // Removing an unsubscribed handler does nothing, and every other step is null-guarded, so
        // the second Free that OnDestroy runs after an explicit Free has no further effect.
        MainCamera.onPostRender -= this.OnCameraPostRender;
    }

    private void OnDestroy()
    {
        this.Free();
    }

    public void CheckEntityAnimBuffer()
    {
        int num = this.planet.factory.entityAnimPool.Length;
        // A pool grown from 1024 to 2048 entries gets a new 2048-element buffer, and the old
        // buffer is released first.
        if (this.entityAnimBufferLen != num)
        {
            this.entityAnimBufferLen = num;
            this.FreeEntityAnimBuffer();
            this.entityAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
        }
    }

    public void CheckEntitySignBuffer()
    {
        int num = this.planet.factory.entitySignPool.Length;
        if (this.entitySignBufferLen != num)
        {
            this.entitySignBufferLen = num;
            this.FreeEntitySignBuffer();
            this.entitySignBuffer = new ComputeBuffer(num, 56, ComputeBufferType.Default);
            // The append buffer has one 4-byte slot per sign, so it can hold every sign index at
            // once; the two buffers are always recreated together.
            this.entitySignIdBuffer = new ComputeBuffer(num, 4, ComputeBufferType.Append);
        }
    }

    public void CheckVeinAnimBuffer()
    {
        int num = this.planet.factory.veinAnimPool.Length;
        if (this.veinAnimBufferLen != num)
        {
            this.veinAnimBufferLen = num;
            this.FreeVeinAnimBuffer();
            this.veinAnimBuffer = new ComputeBuffer(num, 20, ComputeBufferType.Default);
        }
    }

    public void FreeEntityAnimBuffer()
    {
        if (this.entityAnimBuffer != null)
        {
            this.entityAnimBuffer.Release();
            this.entityAnimBuffer = null;
        }
    }

    public void FreeEntitySignBuffer()
    {
        if (this.entitySignBuffer != null)
        {
            this.entitySignBuffer.Release();
            this.entitySignBuffer = null;
        }
        if (this.entitySignIdBuffer != null)
        {
            this.entitySignIdBuffer.Release();
            this.entitySignIdBuffer = null;
        }
    }

    public void FreeVeinAnimBuffer()
    {
        if (this.veinAnimBuffer != null)
        {
            this.veinAnimBuffer.Release();
            this.veinAnimBuffer = null;
        }
    }

    private void OnCameraPostRender(Camera cam)
    {
        if (!(this.planet == null) && this.planet.factoryLoaded && !(GameMain.localPlanet != this.planet))
        {
            // The power-graph toggle forces disks, consumers and connections on. Arcs instead
            // follow drawPowerArc unless they are forced off.
            if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceDisksOn || this.drawPowerDisks)
            {
                this.powerSystemRenderer.DrawDisks();
            }
            if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceConsumersOn || this.drawPowerConsumers)
            {
                this.powerSystemRenderer.DrawConsumers();
            }
            if (!PowerSystemRenderer.forceArcsOff && this.drawPowerArc)
            {
                this.powerSystemRenderer.DrawArcs();
            }
            if (PowerSystemRenderer.powerGraphOn || PowerSystemRenderer.forceLinesOn || this.drawPowerConn)
            {
                this.powerSystemRenderer.DrawConnections();
            }
            if (!this.disableEntitySigns && EntitySignRenderer.entitySignOn)
            {
                this.entitySignRenderer.Draw();
            }
        }
    }

    public void RefreshPowerNodes()
    {
        this.powerSystemRenderer.RefreshPowerNodes();
    }

    public void RefreshPowerConsumers()
    {
        this.powerSystemRenderer.RefreshPowerConsumers();
    }

    public void InitCollectorMaterial()
    {
        ItemProto itemProto = LDB.items.Select(ItemProto.stationCollectorId);
        ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(itemProto.ModelIndex);
        if (objectRenderer != null)
        {
            // Takes the second material of the collector model's LOD 0. It is the same object that
            // renderer draws with, so tinting it affects every collector drawn. If no renderer
            // exists, stationCollectorMat keeps its serialized value.
            this.stationCollectorMat = objectRenderer.lodBatches[0].materials[1];
        }
        // The tint is read once here from the atmosphere material's _Color3, and
        // SetCollectorEffectColor reapplies it every Update.
        this.collectorEffectColor = this.planet.atmosMaterial.GetColor("_Color3");
    }

    public void SetCollectorEffectColor()
    {
        if (this.stationCollectorMat != null)
        {
            this.stationCollectorMat.SetColor("_TintColor", this.collectorEffectColor);
        }
    }
}
