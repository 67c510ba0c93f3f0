/*
 * Simulates a star's swarm of solar sails and the bullets that carry new sails into orbit. Sail
 * motion lives in GPU compute buffers, and CPU arrays mirror each sail's info and track per-sail
 * timers. AddSolarSail takes a slot from a recycle stack or by advancing sailCursor, then queues
 * the sail in the expiryOrder ring. AbsorbSail moves the newest expiry entry into the absorbOrder
 * ring instead. GameTick dispatches the velocity and position kernels, drains both rings when due,
 * advances bullets and turns arrived ones into sails, and prunes idle orbits. Export and Import
 * share one field order, and DrawModel and DrawPost render from the same buffers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class DysonSwarm
{
    /// <summary>
    /// Owning sphere; supplies gameData, starData, energy per sail, gravity, the node buffer bound
    /// in GameTick and the registers bumped on add, remove and absorb.
    /// </summary>
    public DysonSphere dysonSphere;
    public GameData gameData;

    public StarData starData;
    /// <summary>
    /// Starts from the star seed and is advanced by every RandomTable.SphericNormal call in
    /// AddBullet and GameTick; it is saved and loaded so the random scatter sequence continues
    /// across a reload.
    /// </summary>
    public int randSeed;

    public int sailCapacity;
    /// <summary>
    /// High-water mark of sail slots: indices below it have been handed out at least once, and
    /// kernels and draws cover exactly this range, dead slots included.
    /// </summary>
    public int sailCursor = 0;
    /// <summary>
    /// CPU mirror of swarmInfoBuffer indexed by sail slot; every edit is followed by a one-element
    /// SetData so the GPU sees it.
    /// </summary>
    public DysonSailInfo[] sailInfos;     // each sail info: orbit, node, kill
    /// <summary>
    /// Stack of freed sail slots with sailRecycleCursor as its top; AddSolarSail pops from it
    /// before growing sailCursor.
    /// </summary>
    public int[] sailRecycle;
    public int sailRecycleCursor = 0;
    /// <summary>
    /// One-element staging array so a single DysonSail can be uploaded with SetData at an arbitrary
    /// buffer offset.
    /// </summary>
    DysonSail[] tmpSolarSail;
    /// <summary>
    /// Reused transfer array for Export readback and Import upload; reallocated only when shorter
    /// than sailCapacity.
    /// </summary>
    DysonSail[] sailPoolForSave;


    /// <summary>
    /// Orbit table whose slot 0 is a disabled sentinel rebuilt by SetOrbitCapacity, so real ids
    /// start at 1. A slot is live only while its id equals its index, which every orbit query below
    /// checks.
    /// </summary>
    public SailOrbit[] orbits;
    public int orbitCursor = 1;
    public int orbitCapacity = 0;
    /// <summary>
    /// Upper bound on ids NewOrbit may hand out; DrawModel also reuses it as the starmap render
    /// queue value.
    /// </summary>
    public const int kMaxOrbit = 20;

    /// <summary>
    /// Ring of (time, index) pending expiries, sized to sailCapacity. Entries from expiryCursor up
    /// to expiryEnding, exclusive and wrapping, are pending. GameTick pops only from the head, so
    /// entries leave in insertion order even if a later one has an earlier time.
    /// </summary>
    public ExpiryOrder[] expiryOrder;
    public int expiryCursor = 0;
    public int expiryEnding = 0;
    /// <summary>
    /// Live sails: slots ever used minus slots waiting on the recycle stack, e.g. cursor 10 with 3
    /// recycled gives 7.
    /// </summary>
    public int sailCount => sailCursor - sailRecycleCursor;

    /// <summary>
    /// Ring of sails being absorbed into nodes, sized and wrapped exactly like expiryOrder.
    /// </summary>
    public AbsorbOrder[] absorbOrder;
    public int absorbCursor = 0;
    public int absorbEnding = 0;
    public const int kAbsorbTick = 14400;    // 4 min abosrb time

    /// <summary>
    /// Bullet slots start at 1 because slot 0 is never handed out; a slot is live while its id
    /// equals its index, and state holds the target orbit id until arrival.
    /// </summary>
    public SailBullet[] bulletPool;
    public int bulletCapacity;
    public int bulletCursor = 1;
    public int[] bulletRecycle;
    public int bulletRecycleCursor = 0;

    /// <summary>
    /// GPU storage: 32 bytes per sail, 24 per sail info, 112 per bullet, 4-byte ids in the append
    /// buffer, and five uints of indirect draw arguments.
    /// </summary>
    ComputeBuffer swarmBuffer;
    ComputeBuffer swarmInfoBuffer;
    ComputeBuffer bulletBuffer;
    ComputeBuffer nearIdBuffer;
    ComputeBuffer argBuffer;

    ComputeShader computeShader;
    public Material sailFarMaterial;
    public Material sailNearMaterial;
    public Material bulletMaterial;

    /// <summary>
    /// Indirect draw arguments: index count, instance count, index start, base vertex, start
    /// instance. The instance count at byte offset 4 is overwritten each frame by CopyCount.
    /// </summary>
    uint[] args = new uint[5];

    /// <summary>
    /// Kernel and property ids are looked up once in Init and reused for every SetBuffer and
    /// Dispatch call.
    /// </summary>
    int kernelUpdatePosId;
    int kernelUpdateVelId;
    int kernelBlitBufferId;
    int kernelAppendNearId;
    int propGravityId;
    int propBufferId;
    int propNewBufferId;
    int propInfoBufferId;
    int propNewInfoBufferId;
    int propNearBufferId;
    int propNodeBufferId;
    int propGameTickId;
    int propCameraPosId;
    int propNearThrshId;
    int propMatSizeId;
    /// <summary>
    /// X thread-group sizes per kernel, used to round dispatch group counts up.
    /// </summary>
    uint threadNumUpdatePos;
    uint threadNumUpdateVel;
    uint threadNumBlitBuffer;
    uint threadNumAppendNear;
    /// <summary>
    /// Placeholder until Init reads the far material's _Size; DrawPost scales it into
    /// _DistScalePoint.
    /// </summary>
    float sizeInMat = 20f;

    public DysonSwarm(DysonSphere _dysonSphere)
    {
        // Only copies references and the seed; Init and then ResetNew or Import must follow before
        // the swarm holds any storage.
        this.dysonSphere = _dysonSphere;
        this.gameData = this.dysonSphere.gameData;
        this.starData = this.dysonSphere.starData;
        this.randSeed = this.starData.seed;
    }

    public float grossRadius
    {
        get
        {
            // Blends the largest and the mean radius of live orbits 3:1. Example: radii 4000 and
            // 6000 give max 6000 and mean 5000, so 4500 + 1250 = 5750. Slot 0 is skipped, and with
            // no live orbit the result is 0.
            int num = 0;
            float num2 = 0f;
            float num3 = 0f;
            for (int i = 1; i < this.orbitCursor; i++)
            {
                if(this.orbits[i].id == i)
                {
                    num3 += this.orbits[i].radius;
                    ++num;
                    if(this.orbits[i].radius > num2)
                    {
                        num2 = this.orbits[i].radius;
                    }
                }
            }
            // The mean is only divided out when some live orbit set a positive maximum, which
            // keeps a zero count from reaching the division.
            if(num2 > 0.0f)
            {
                num3 /= num;
            }
            return num2 * 0.75f + num3 * 0.25f;
        }
    }

    public long energyGenCurrentTick { get; set; }

    /// <summary>
    /// Energy is the sphere's per-sail figure times the orbit's sail count, e.g. 200 sails give 200
    /// times energyGenPerSail. Ids of 0 or less, ids past the cursor and freed slots all give 0.
    /// </summary>
    public long EnergyGenOnOrbit(int orbitId)
    {
        if (orbitId <= 0) { return 0;}
        if (orbitId >= this.orbitCursor) { return 0; }
        if (this.orbits[orbitId].id != orbitId) { return 0; }
        return this.dysonSphere.energyGenPerSail * this.orbits[orbitId].count;
    }

    /// <summary>
    /// Same three-way validity check as EnergyGenOnOrbit; invalid ids report no sails.
    /// </summary>
    public int SailCountOnOrbit(int orbitId)
    {
        if (orbitId <= 0) { return 0; }
        if (orbitId >= this.orbitCursor ) { return 0; }
        if (this.orbits[orbitId].id != orbitId) { return 0; }
        return this.orbits[orbitId].count;
    }

    /// <summary>
    /// Invalid or freed orbit ids read as disabled.
    /// </summary>
    public bool OrbitEnabled(int orbitId)
    {
        if (orbitId <= 0) { return false; }
        if (orbitId >= this.orbitCursor) { return false; }
        if (this.orbits[orbitId].id != orbitId) { return false; }
        return this.orbits[orbitId].enabled;
    }

    public bool OrbitExist(int orbitId)
    {
        if (orbitId <= 0) { return false; }
        if (orbitId >= this.orbitCursor) { return false; }
        if (this.orbits[orbitId].id != orbitId) { return false; }
        return true;
    }

    /// <summary>
    /// The bound is 1 rather than 0, so orbit 1 (the first one ResetNew creates) can never be
    /// toggled; GameTick's pruning also starts at 2.
    /// </summary>
    public void SetOrbitEnable(int orbitId, bool enabled)
    {
        if (orbitId <= 1) { return; }
        if (orbitId >= this.orbitCursor) { return; }
        if (this.orbits[orbitId].id != orbitId) { return; }
        this.orbits[orbitId].enabled = enabled;
    }

    public void Init()
    {
        // One element is enough because every sail upload sends a single record.
        this.tmpSolarSail = new DysonSail[1];
        this.sailCursor = 0;
        this.sailRecycleCursor = 0;
        // Bullet and orbit cursors restart at 1 because slot 0 of each table is reserved.
        this.bulletCursor = 1;
        this.bulletRecycleCursor = 0;
        this.orbitCursor = 1;
        this.orbitCapacity = 0;
        this.expiryCursor = 0;
        this.expiryEnding = 0;
        this.absorbCursor = 0;
        this.absorbEnding = 0;
        this.computeShader = Configs.GPGPU.DysonSwarmShader;
        // Instantiate gives this swarm its own material copies, so the SetColor and SetBuffer
        // calls here do not touch the shared config assets; Free destroys these copies.
        this.sailFarMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.solarSailMaterialFar);
        this.sailNearMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.solarSailMaterialNear);
        this.bulletMaterial = UnityEngine.Object.Instantiate<Material>(Configs.builtin.sailBulletMaterial);
        this.sailFarMaterial.SetColor("_SunColor", dysonSphere.sunColor);
        this.sailNearMaterial.SetColor("_SunColor", dysonSphere.sunColor);
        this.argBuffer = new ComputeBuffer(5, sizeof(uint), ComputeBufferType.IndirectArguments);
        this.args[0] = (uint)Configs.builtin.solarSailMesh.GetIndexCount(0);
        // Instance count starts at 0; DrawModel fills it from the near-id append counter each
        // frame.
        this.args[1] = 0u;
        this.args[2] = (uint)Configs.builtin.solarSailMesh.GetIndexStart(0);
        this.args[3] = (uint)Configs.builtin.solarSailMesh.GetBaseVertex(0);
        this.args[4] = 0u;
        // The argument buffer must be filled before the first DrawMeshInstancedIndirect, since the
        // draw reads counts straight from it.
        this.argBuffer.SetData(this.args);
        this.kernelUpdatePosId = this.computeShader.FindKernel("UpdatePos");
        this.kernelUpdateVelId = this.computeShader.FindKernel("UpdateVel");
        this.kernelBlitBufferId = this.computeShader.FindKernel("BlitBuffer");
        this.kernelAppendNearId = this.computeShader.FindKernel("AppendNear");
        this.propGravityId = Shader.PropertyToID("_Gravity");
        this.propBufferId = Shader.PropertyToID("_SwarmBuffer");
        this.propNewBufferId = Shader.PropertyToID("_NewSwarmBuffer");
        this.propInfoBufferId = Shader.PropertyToID("_SwarmInfoBuffer");
        this.propNewInfoBufferId = Shader.PropertyToID("_NewSwarmInfoBuffer");
        this.propNearBufferId = Shader.PropertyToID("_NearIdBuffer");
        this.propNodeBufferId = Shader.PropertyToID("_NodeBuffer");
        this.propGameTickId = Shader.PropertyToID("_GameTick");
        this.propMatSizeId = Shader.PropertyToID("_Size");
        this.propCameraPosId = Shader.PropertyToID("_CameraPos");
        this.propNearThrshId = Shader.PropertyToID("_NearThrsh");
        // Only the X size is kept because every dispatch here is one-dimensional.
        this.computeShader.GetKernelThreadGroupSizes(this.kernelUpdatePosId, out this.threadNumUpdatePos, out _, out _);
        this.computeShader.GetKernelThreadGroupSizes(this.kernelUpdateVelId, out this.threadNumUpdateVel, out _, out _);
        this.computeShader.GetKernelThreadGroupSizes(this.kernelBlitBufferId, out this.threadNumBlitBuffer, out _, out _);
        this.computeShader.GetKernelThreadGroupSizes(this.kernelAppendNearId, out this.threadNumAppendNear, out _, out _);
        Shader.SetGlobalFloat("_Global_VMapEnabled", gameData != null ? 1f : 0f);
        // Replaces the field default with the size the far material actually uses.
        sizeInMat = this.sailFarMaterial.GetFloat(propMatSizeId);
    }

    public void ResetNew()
    {
        // A fresh swarm starts with room for 512 sails, 128 bullets and 32 orbits.
        this.SetSailCapacity(512);
        this.SetBulletCapacity(128);
        this.SetOrbitCapacity(32);
        // QuerySwarmRadius receives the default radius by ref and may adjust it; on an empty table
        // NewOrbit then returns id 1.
        float radius = this.dysonSphere.defOrbitRadius;
        this.dysonSphere.QuerySwarmRadius(ref radius);
        this.NewOrbit(radius, Quaternion.identity);
    }
    /// <summary>
    /// Releases all GPU buffers and destroys the material copies, then resets cursors to their Init
    /// values; the argument buffer and materials are gone afterwards, so Init must run again before
    /// drawing.
    /// </summary>
    public void Free()
    {
        this.sailCapacity = 0;
        this.sailCursor = 0;
        this.sailInfos = null;
        this.sailRecycle = null;
        this.sailRecycleCursor = 0;
        if (this.swarmBuffer != null)
        {
            this.swarmBuffer.Release();
            this.swarmBuffer = null;
        }
        if (this.swarmInfoBuffer != null)
        {
            this.swarmInfoBuffer.Release();
            this.swarmInfoBuffer = null;
        }
        if (this.bulletBuffer != null)
        {
            this.bulletBuffer.Release();
            this.bulletBuffer = null;
        }
        if (this.nearIdBuffer != null)
        {
            this.nearIdBuffer.Release();
            this.nearIdBuffer = null;
        }
        if (this.argBuffer != null)
        {
            this.argBuffer.Release();
            this.argBuffer = null;
        }
        if (this.sailFarMaterial != null)
        {
            UnityEngine.Object.Destroy(this.sailFarMaterial);
            this.sailFarMaterial = null;
        }
        if (this.sailNearMaterial != null)
        {
            UnityEngine.Object.Destroy(this.sailNearMaterial);
            this.sailNearMaterial = null;
        }
        if (this.bulletMaterial != null)
        {
            UnityEngine.Object.Destroy(this.bulletMaterial);
            this.bulletMaterial = null;
        }
        this.tmpSolarSail = null;
        this.expiryOrder = null;
        this.expiryCursor = 0;
        this.expiryEnding = 0;
        this.absorbOrder = null;
        this.absorbCursor = 0;
        this.absorbEnding = 0;

        this.bulletPool = null;
        this.bulletRecycle = null;
        this.bulletCursor = 1;
        this.bulletRecycleCursor = 0;
        this.bulletCapacity = 0;

        this.orbits = null;
        this.orbitCursor = 1;
        this.orbitCapacity = 0;
    }

    // [ Save | Load ]

    public void Export(BinaryWriter w)
    {
        // Layout: version, seed, sail header, sail records, sail infos, recycle stack, orbits,
        // expiry ring, absorb ring, bullets. Import reads the same order and uses the version to
        // skip fields older saves lack.
        const int dataVersion = 4;
        w.Write(dataVersion);

        w.Write(this.randSeed);
        w.Write(this.sailCapacity);
        w.Write(this.sailCursor);
        w.Write(this.sailRecycleCursor);
        if (this.sailPoolForSave == null || this.sailPoolForSave.Length < this.sailCapacity)
            this.sailPoolForSave = new DysonSail[this.sailCapacity];
        // Synchronous GPU readback of only the used slots, since the kernels keep the current
        // positions and velocities on the GPU.
        this.swarmBuffer.GetData(this.sailPoolForSave, 0, 0, this.sailCursor);
        for (int i = 0; i < this.sailCursor; i++)
        {
            w.Write(this.sailPoolForSave[i].st);
            w.Write(this.sailPoolForSave[i].px);
            w.Write(this.sailPoolForSave[i].py);
            w.Write(this.sailPoolForSave[i].pz);
            w.Write(this.sailPoolForSave[i].vx);
            w.Write(this.sailPoolForSave[i].vy);
            w.Write(this.sailPoolForSave[i].vz);
            w.Write(this.sailPoolForSave[i].gs);
        }
        // Overwrites the CPU info mirror with the GPU copy before writing, so the saved infos
        // match what the kernels last saw.
        this.swarmInfoBuffer.GetData(this.sailInfos, 0, 0, this.sailCursor);
        for (int i = 0; i < this.sailCursor; i++)
        {
            w.Write(this.sailInfos[i].orbit);
            w.Write(this.sailInfos[i].node);
            w.Write(this.sailInfos[i].kill);
            w.Write(this.sailInfos[i].posr.x);
            w.Write(this.sailInfos[i].posr.y);
            w.Write(this.sailInfos[i].posr.z);
        }
        for (int i = 0; i < this.sailRecycleCursor; i++)
        {
            w.Write(this.sailRecycle[i]);
        }

        w.Write(this.orbitCapacity);
        w.Write(this.orbitCursor);
        // Slot 0 is skipped; Import rebuilds the sentinel through SetOrbitCapacity.
        for (int i = 1; i < this.orbitCursor; i++)
        {
            this.orbits[i].Export(w);
        }

        // The whole ring is written along with both cursors, so Import restores entries at their
        // exact ring positions without repacking; the assert ties ring length to sail capacity.
        int expiryCapacity = this.expiryOrder.Length;
        Assert.True(expiryCapacity == this.sailCapacity);
        w.Write(expiryCapacity);
        w.Write(this.expiryCursor);
        w.Write(this.expiryEnding);
        for (int i = 0; i < expiryCapacity; i++)
        {
            w.Write(this.expiryOrder[i].time);
            w.Write(this.expiryOrder[i].index);
        }

        int absorbCapacity = this.absorbOrder.Length;
        Assert.True(absorbCapacity == this.sailCapacity);
        w.Write(absorbCapacity);
        w.Write(this.absorbCursor);
        w.Write(this.absorbEnding);
        for (int i = 0; i < absorbCapacity; i++)
        {
            w.Write(this.absorbOrder[i].time);
            w.Write(this.absorbOrder[i].index);
            w.Write(this.absorbOrder[i].layer);
            w.Write(this.absorbOrder[i].node);
        }

        w.Write(this.bulletCapacity);
        w.Write(this.bulletCursor);
        w.Write(this.bulletRecycleCursor);
        // Bullets also start at slot 1, matching the reserved slot.
        for (int i = 1; i < this.bulletCursor; i++)
        {
            this.bulletPool[i].Export(w);
        }
        for (int i = 0; i < this.bulletRecycleCursor; i++)
        {
            w.Write(this.bulletRecycle[i]);
        }
    }

    public void Import(BinaryReader r)
    {
        int dataVersion = r.ReadInt32();
        // Version 0 carries no swarm data, so a fresh default swarm is built instead.
        if (dataVersion == 0)
        {
            this.ResetNew();
            return;
        }

        this.randSeed = r.ReadInt32();
        int sailCap = r.ReadInt32();
        // Allocates every per-sail array and GPU buffer at the saved capacity; the cursors are
        // then overwritten from the stream, including the recycle cursor SetSailCapacity had
        // reset.
        this.SetSailCapacity(sailCap);
        this.sailCursor = r.ReadInt32();
        this.sailRecycleCursor = r.ReadInt32();
        if (this.sailPoolForSave == null || this.sailPoolForSave.Length < this.sailCapacity)
            this.sailPoolForSave = new DysonSail[this.sailCapacity];
        for (int i = 0; i < this.sailCursor; i++)
        {
            this.sailPoolForSave[i].st = r.ReadSingle();
            this.sailPoolForSave[i].px = r.ReadSingle();
            this.sailPoolForSave[i].py = r.ReadSingle();
            this.sailPoolForSave[i].pz = r.ReadSingle();
            this.sailPoolForSave[i].vx = r.ReadSingle();
            this.sailPoolForSave[i].vy = r.ReadSingle();
            this.sailPoolForSave[i].vz = r.ReadSingle();
            this.sailPoolForSave[i].gs = r.ReadSingle();
        }
        // Uploads the full capacity from the transfer array in one call.
        this.swarmBuffer.SetData(this.sailPoolForSave, 0, 0, this.sailCapacity);
        // Version 3 added node and kill per sail and version 4 added posr; older saves get zeros
        // for the missing fields.
        bool isNewSaveVersion3 = dataVersion >= 3;
        bool isNewSaveVersion4 = dataVersion >= 4;
        for (int i = 0; i < this.sailCursor; i++)
        {
            this.sailInfos[i].orbit = r.ReadUInt32();
            if (isNewSaveVersion3)
            {
                this.sailInfos[i].node = r.ReadUInt32();
                this.sailInfos[i].kill = r.ReadUInt32();
            }
            else
            {
                this.sailInfos[i].node = 0u;
                this.sailInfos[i].kill = 0u;
            }
            if (isNewSaveVersion4)
            {
                this.sailInfos[i].posr.x = r.ReadSingle();
                this.sailInfos[i].posr.y = r.ReadSingle();
                this.sailInfos[i].posr.z = r.ReadSingle();
            }
            else
            {
                this.sailInfos[i].posr.x = 0.0f;
                this.sailInfos[i].posr.y = 0.0f;
                this.sailInfos[i].posr.z = 0.0f;
            }
        }
        this.swarmInfoBuffer.SetData(this.sailInfos);  // set all: need recover destroyed node's orbit
        for (int i = 0; i < this.sailRecycleCursor; i++)
        {
            this.sailRecycle[i] = r.ReadInt32();
        }

        // SetOrbitCapacity runs before the orbits are read so the table exists and its sentinel is
        // set.
        int orbitCapacity = r.ReadInt32();
        this.SetOrbitCapacity(orbitCapacity);
        this.orbitCursor = r.ReadInt32();
        for (int i = 1; i < this.orbitCursor; i++)
        {
            this.orbits[i].Import(r);
        }

        // The expiry ring is restored verbatim; its length must equal the capacity just set.
        int expiryCapacity = r.ReadInt32();
        Assert.True(expiryCapacity == sailCap);
        Assert.True(this.expiryOrder.Length == sailCap);
        this.expiryCursor = r.ReadInt32();
        this.expiryEnding = r.ReadInt32();
        for (int i = 0; i < expiryCapacity; i++)
        {
            this.expiryOrder[i].time = r.ReadInt64();
            this.expiryOrder[i].index = r.ReadInt32();
        }

        // The absorb ring exists from version 2; earlier saves start with it empty.
        if (dataVersion >= 2)
        {
            int absorbCapacity = r.ReadInt32();
            Assert.True(absorbCapacity == sailCap);
            Assert.True(this.absorbOrder.Length == sailCap);
            this.absorbCursor = r.ReadInt32();
            this.absorbEnding = r.ReadInt32();
            for (int i = 0; i < absorbCapacity; i++)
            {
                this.absorbOrder[i].time = r.ReadInt64();
                this.absorbOrder[i].index = r.ReadInt32();
                this.absorbOrder[i].layer = r.ReadInt32();
                this.absorbOrder[i].node = r.ReadInt32();
            }
        }
        else
        {
            this.absorbCursor = 0;
            this.absorbEnding = 0;
        }

        int bulletCapacity = r.ReadInt32();
        // Capacity is set first so the pool and recycle arrays exist before slots are filled.
        this.SetBulletCapacity(bulletCapacity);
        this.bulletCursor = r.ReadInt32();
        this.bulletRecycleCursor = r.ReadInt32();
        for (int i = 1; i < this.bulletCursor; i++)
        {
            this.bulletPool[i].Import(r, this.dysonSphere);
        }
        for (int i = 0; i < this.bulletRecycleCursor; i++)
        {
            this.bulletRecycle[i] = r.ReadInt32();
        }
    }

    public int AddSolarSail(DysonSail ss, int orbitId, long expiryTime)
    {
        // Orbit ids of 0 or less are refused before any slot or ring entry is taken.
        if (orbitId <= 0) { return 0; }

        int newSailIndex = 0;
        if (this.sailRecycleCursor > 0)
        {
            // Pops the most recently freed slot, e.g. stack [5, 9] with cursor 2 yields 9 and
            // leaves cursor 1.
            newSailIndex = this.sailRecycle[--this.sailRecycleCursor];
        }
        else
        {
            newSailIndex = this.sailCursor++;
        }
        // Doubles capacity once the cursor reaches it, e.g. 512 becomes 1024, which also rebuilds
        // the rings and GPU buffers.
        if (this.sailCursor >= this.sailCapacity)
        {
            this.SetSailCapacity(this.sailCapacity * 2);
        }

        // The GPU record's st field carries the orbit id to the kernels.
        ss.st = orbitId;
        this.tmpSolarSail[0] = ss;
        // Reserves the ring tail and advances it with wrap-around; the assert checks the tail did
        // not catch up with the head.
        int expiryIdx = this.expiryEnding++;
        if (this.expiryEnding == this.sailCapacity)
            this.expiryEnding = 0;
        Assert.True(this.expiryEnding != this.expiryCursor);
        this.expiryOrder[expiryIdx].time = expiryTime;
        this.expiryOrder[expiryIdx].index = newSailIndex;
        this.sailInfos[newSailIndex].orbit = (uint)orbitId;
        this.sailInfos[newSailIndex].node = 0;
        // Only the low 32 bits of the expiry tick are kept, matching the 32-bit _GameTick that
        // GameTick sends to the shader.
        this.sailInfos[newSailIndex].kill = (uint)(expiryTime & 0xFFFFFFFFL);
        this.sailInfos[newSailIndex].posr = Vector3.zero;
        this.swarmBuffer.SetData(this.tmpSolarSail, 0, newSailIndex, 1);
        this.swarmInfoBuffer.SetData(this.sailInfos, newSailIndex, newSailIndex, 1);
        // The orbit's count and the production register change only when the orbit is live.
        if (orbitId < this.orbitCursor && this.orbits[orbitId].id == orbitId)
        {
            this.orbits[orbitId].count++;
            this.dysonSphere.productRegister[11901] += 1;
        }
        return newSailIndex;
    }

    public void RemoveSolarSail(int index)
    {
        // Leaves the expiry and absorb rings alone; both GameTick drains clear their own entries
        // after calling this.
        int orbitId = (int)this.sailInfos[index].orbit;
        if (orbitId > 0 && orbitId < this.orbitCursor && this.orbits[orbitId].id == orbitId)
        {
            this.orbits[orbitId].count--;
            this.dysonSphere.consumeRegister[11901] += 1;
        }
        else
        {
            Assert.CannotBeReached();
        }
        // The slot goes on the recycle stack, and both its GPU record and info are overwritten
        // with empty values.
        this.sailRecycle[this.sailRecycleCursor++] = index;
        this.tmpSolarSail[0].SetEmpty();
        this.sailInfos[index].SetEmpty();
        this.swarmBuffer.SetData(this.tmpSolarSail, 0, index, 1);
        this.swarmInfoBuffer.SetData(this.sailInfos, index, index, 1);
    }

    public void Clear()
    {
        // Empties sails and both rings and recreates the GPU buffers at the current capacity
        // without copying; orbits and bullets are left as they are.
        this.sailCursor = 0;
        this.sailRecycleCursor = 0;
        Array.Clear(this.sailInfos, 0, this.sailInfos.Length);
        Array.Clear(this.expiryOrder, 0, this.expiryOrder.Length);
        this.expiryCursor = 0;
        this.expiryEnding = 0;
        Array.Clear(this.absorbOrder, 0, this.absorbOrder.Length);
        this.absorbCursor = 0;
        this.absorbEnding = 0;
        this.tmpSolarSail[0].SetEmpty();
        if (this.swarmBuffer != null)
            this.swarmBuffer.Release();
        if (this.sailCapacity > 0)
            this.swarmBuffer = new ComputeBuffer(this.sailCapacity, 32, ComputeBufferType.Default);
        if (this.swarmInfoBuffer != null)
            this.swarmInfoBuffer.Release();
        if (this.sailCapacity > 0)
            this.swarmInfoBuffer = new ComputeBuffer(this.sailCapacity, 24, ComputeBufferType.Default);
    }

    public void SetSailCapacity(int newCap)
    {
        // The recycle stack is replaced with a new empty array and its cursor reset.
        this.sailRecycle = new int[newCap];
        this.sailRecycleCursor = 0;

        // The whole old array is copied, so newCap must be at least the old length.
        DysonSailInfo[] lastSailInfos = this.sailInfos;
        this.sailInfos = new DysonSailInfo[newCap];
        if (lastSailInfos != null)
            Array.Copy(lastSailInfos, this.sailInfos, lastSailInfos.Length);

        // Repacks pending entries to start at index 0 using the old sailCapacity, which is updated
        // only at the end. Example: capacity 8, cursor 6, ending 2 gives oldNum 4; slots 6 and 7
        // go to 0 and 1, slots 0 and 1 go to 2 and 3, leaving cursor 0 and ending 4.
        ExpiryOrder[] lastExpiryOrder = this.expiryOrder;
        this.expiryOrder = new ExpiryOrder[newCap];
        if (lastExpiryOrder != null)
        {
            int oldNum = this.expiryEnding - this.expiryCursor;
            if (oldNum < 0) oldNum += sailCapacity;
            if (this.expiryCursor < this.expiryEnding)
            {
                Array.Copy(lastExpiryOrder, this.expiryCursor, this.expiryOrder, 0, expiryEnding - expiryCursor);
            }
            else if (this.expiryCursor > this.expiryEnding)
            {
                Array.Copy(lastExpiryOrder, expiryCursor, this.expiryOrder, 0, sailCapacity - this.expiryCursor);
                if (this.expiryEnding > 0)
                    Array.Copy(lastExpiryOrder, 0, this.expiryOrder, sailCapacity - this.expiryCursor, this.expiryEnding);
            }
            this.expiryCursor = 0;
            this.expiryEnding = oldNum;
        }

        // Same repacking for the absorb ring, again against the old capacity.
        AbsorbOrder[] lastAbsorbOrder = this.absorbOrder;
        this.absorbOrder = new AbsorbOrder[newCap];
        if (lastAbsorbOrder != null)
        {
            int oldNum = this.absorbEnding - this.absorbCursor;
            if (oldNum < 0) oldNum += sailCapacity;
            if (this.absorbCursor < this.absorbEnding)
            {
                Array.Copy(lastAbsorbOrder, this.absorbCursor, this.absorbOrder, 0, absorbEnding - absorbCursor);
            }
            else if (this.absorbCursor > this.absorbEnding)
            {
                Array.Copy(lastAbsorbOrder, absorbCursor, this.absorbOrder, 0, sailCapacity - this.absorbCursor);
                if (this.absorbEnding > 0)
                    Array.Copy(lastAbsorbOrder, 0, this.absorbOrder, sailCapacity - this.absorbCursor, this.absorbEnding);
            }
            this.absorbCursor = 0;
            this.absorbEnding = oldNum;
        }

        // When old buffers exist, the blit kernel copies them into the new ones on the GPU. Its
        // dispatch is sized by the still-old sailCapacity, so exactly the old element range is
        // covered.
        ComputeBuffer swarmBufferNew = new ComputeBuffer(newCap, 32, ComputeBufferType.Default);
        ComputeBuffer swarmInfoBufferNew = new ComputeBuffer(newCap, 24, ComputeBufferType.Default);
        if (this.swarmBuffer != null)
        {
            this.computeShader.SetBuffer(this.kernelBlitBufferId, this.propBufferId, this.swarmBuffer);
            this.computeShader.SetBuffer(this.kernelBlitBufferId, this.propNewBufferId, swarmBufferNew);
            this.computeShader.SetBuffer(this.kernelBlitBufferId, this.propInfoBufferId, this.swarmInfoBuffer);
            this.computeShader.SetBuffer(this.kernelBlitBufferId, this.propNewInfoBufferId, swarmInfoBufferNew);
            this.Dispatch_BlitBuffer();
            this.swarmBuffer.Release();
            this.swarmInfoBuffer.Release();
        }
        if (this.nearIdBuffer != null)
        {
            this.nearIdBuffer.Release();
        }
        // The append buffer keeps no content because DrawModel resets its counter and refills it
        // every frame.
        this.nearIdBuffer = new ComputeBuffer(newCap, 4, ComputeBufferType.Append);

        this.swarmBuffer = swarmBufferNew;
        this.swarmInfoBuffer = swarmInfoBufferNew;
        // Set last so the ring repacking and blit dispatch above see the old capacity.
        this.sailCapacity = newCap;
    }

    void SetBulletCapacity(int newBulletCapacity)
    {
        SailBullet[] lastBullets = this.bulletPool;
        this.bulletPool = new SailBullet[newBulletCapacity];
        this.bulletRecycle = new int[newBulletCapacity];
        if (lastBullets != null)
        {
            // Copies as many bullets as both pools can hold.
            Array.Copy(lastBullets, this.bulletPool, newBulletCapacity > this.bulletCapacity ? this.bulletCapacity : newBulletCapacity);
        }
        this.bulletCapacity = newBulletCapacity;
        if (this.bulletBuffer != null)
            this.bulletBuffer.Release();
        // The GPU bullet buffer is recreated empty, since GameTick uploads the entire pool every
        // tick.
        this.bulletBuffer = new ComputeBuffer(this.bulletCapacity, 112, ComputeBufferType.Default);
    }

    public int AddBullet(SailBullet bullet, int orbitId)
    {
        int num = 0;
        if (this.bulletRecycleCursor > 0)
        {
            num = this.bulletRecycle[--this.bulletRecycleCursor];
        }
        else
        {
            num = this.bulletCursor++;
            // When the new slot equals capacity the pool doubles before the write, e.g. slot 128
            // of 128 grows it to 256.
            if (num == this.bulletCapacity)
            {
                SetBulletCapacity(bulletCapacity * 2);
            }
        }

        // Scatter scale comes from flight time: 0.15 × maxt, compressed twice by ln(x)+1 when
        // above 1. Example: maxt 100 gives 15, then 3.708, then 2.311, so the end offset scale is
        // about 346.6 and the velocity scale about 1.109; maxt 4 gives 0.6, left uncompressed.
        float dist = bullet.maxt * 0.15f;
        if (dist > 1)
        {
            dist = Mathf.Log(dist) + 1;
            dist = Mathf.Log(dist) + 1;
        }
        bullet.uEnd += RandomTable.SphericNormal(ref this.randSeed, dist * 150);
        bullet.uEndVel += (Vector3)RandomTable.SphericNormal(ref this.randSeed, dist * 0.48);

        // The bullet is stored, and its id is set to the slot so GameTick treats it as live; state
        // holds the target orbit for arrival.
        this.bulletPool[num] = bullet;
        this.bulletPool[num].id = num;
        this.bulletPool[num].state = orbitId;
        return num;
    }

    public void RemoveBullet(int id)
    {
        // Only slots with a nonzero id are cleared and pushed onto the recycle stack.
        if (this.bulletPool[id].id != 0)
        {
            this.bulletPool[id].SetEmpty();
            this.bulletRecycle[this.bulletRecycleCursor++] = id;
        }
    }

    private void SetOrbitCapacity(int newOrbitCapacity)
    {
        SailOrbit[] lastOrbits = this.orbits;
        this.orbits = new SailOrbit[newOrbitCapacity];
        if (lastOrbits != null)
        {
            // Copies as many orbits as both tables can hold.
            Array.Copy(lastOrbits, this.orbits, newOrbitCapacity > this.orbitCapacity ? this.orbitCapacity : newOrbitCapacity);
        }
        this.orbitCapacity = newOrbitCapacity;
        // Slot 0 is rewritten as the sentinel on every resize: id 0, radius 0, identity rotation,
        // disabled.
        if (this.orbitCapacity > 0)
        {
            this.orbits[0].id = 0;
            this.orbits[0].radius = 0.0f;
            this.orbits[0].rotation = Quaternion.identity;
            this.orbits[0].up = Vector3.up;
            this.orbits[0].enabled = false;
        }
    }

    public int NewOrbit(float radius, Quaternion rotation)
    {
        SailOrbit t;
        t = new SailOrbit { radius = radius, rotation = rotation };
        t.up = (rotation * Vector3.up);
        t.enabled = true;
        // Grows before the slot search: an empty table gets 8 slots, otherwise it doubles.
        if (this.orbitCapacity <= this.orbitCursor)
            if (this.orbitCapacity == 0)
                SetOrbitCapacity(8);
            else
                SetOrbitCapacity(this.orbitCapacity * 2);
        // Reuses the first slot below the cursor whose id is 0, else takes the cursor. Example:
        // orbits 1 to 3 with 2 freed gives id 2 and leaves the cursor at 4; a full table with
        // cursor 21 gives 21, which exceeds kMaxOrbit, so -1 is returned and nothing is stored.
        int num = this.orbitCursor;
        for (int i = 1; i < this.orbitCursor; i++)
        if (this.orbits[i].id == 0)
        {
            num = i;
            break;
        }
        if (num > kMaxOrbit)
            return -1;
        t.id = num;
        this.orbits[num] = t;
        if (num == this.orbitCursor)
            this.orbitCursor++;
        return t.id;
    }

    public void RemoveOrbit(int orbitId)
    {
        // NewOrbit's gap search treats a slot as free only when its id reads 0 afterwards.
        this.orbits[orbitId].SetEmpty();
    }

    public void Dispatch_UpdatePos()
    {
        // Group count is the ceiling of sails over group size, e.g. 1000 sails with 64 threads
        // give (1000 + 63) / 64 = 16 groups; nothing is dispatched when no slot is used.
        if (this.sailCursor > 0)
            this.computeShader.Dispatch(this.kernelUpdatePosId, (this.sailCursor + (int)this.threadNumUpdatePos - 1) / (int)this.threadNumUpdatePos, 1, 1);
    }

    public void Dispatch_UpdateVel()
    {
        if (this.sailCursor > 0)
            this.computeShader.Dispatch(this.kernelUpdateVelId, (this.sailCursor + (int)this.threadNumUpdateVel - 1) / (int)this.threadNumUpdateVel, 1, 1);
    }

    public void Dispatch_BlitBuffer()
    {
        // Covers the whole capacity rather than sailCursor, because the blit copies every element.
        if (this.sailCapacity > 0)
            this.computeShader.Dispatch(this.kernelBlitBufferId, (this.sailCapacity + (int)this.threadNumBlitBuffer - 1) / (int)this.threadNumBlitBuffer, 1, 1);
    }

    public void Dispatch_AppendNear()
    {
        // The append counter is zeroed before dispatch so each frame's near list starts empty.
        this.nearIdBuffer.SetCounterValue(0);
        if (this.sailCapacity > 0)
            this.computeShader.Dispatch(this.kernelAppendNearId, (this.sailCapacity + (int) this.threadNumAppendNear - 1) / (int) this.threadNumAppendNear, 1, 1);
    }

    public void GameTick(long time)
    {
        // Both kernels get swarmBuffer as source and destination, so they update sails in place;
        // velocity runs before position.
        this.computeShader.SetFloat(this.propGravityId, this.dysonSphere.gravity);
        this.computeShader.SetBuffer(this.kernelUpdatePosId, this.propBufferId, this.swarmBuffer);
        this.computeShader.SetBuffer(this.kernelUpdatePosId, this.propNewBufferId, this.swarmBuffer);
        this.computeShader.SetBuffer(this.kernelUpdatePosId, this.propInfoBufferId, this.swarmInfoBuffer);
        this.computeShader.SetBuffer(this.kernelUpdatePosId, this.propNodeBufferId, this.dysonSphere.nrdBuffer);
        this.computeShader.SetBuffer(this.kernelUpdateVelId, this.propBufferId, this.swarmBuffer);
        this.computeShader.SetBuffer(this.kernelUpdateVelId, this.propNewBufferId, this.swarmBuffer);
        this.computeShader.SetBuffer(this.kernelUpdateVelId, this.propInfoBufferId, this.swarmInfoBuffer);
        this.computeShader.SetBuffer(this.kernelUpdateVelId, this.propNodeBufferId, this.dysonSphere.nrdBuffer);
        // The tick is truncated to 32 bits to match the kill values stored per sail.
        this.computeShader.SetInt(this.propGameTickId, (int)(time & 0xFFFFFFFFL));
        this.Dispatch_UpdateVel();
        this.Dispatch_UpdatePos();

        // recycle expired solar sail
        while (this.expiryCursor != this.expiryEnding && time >= this.expiryOrder[this.expiryCursor].time)
        {
            // Removes due sails from the ring head; the time 0 left behind is what AbsorbSail
            // treats as an emptied entry.
            this.RemoveSolarSail(this.expiryOrder[this.expiryCursor].index);
            this.expiryOrder[this.expiryCursor].time = 0;
            this.expiryOrder[this.expiryCursor].index = 0;
            if (++this.expiryCursor == this.sailCapacity)
                this.expiryCursor = 0;
        }

        // recycle absorbed sail (if block construction exist)
        while (this.absorbCursor != this.absorbEnding && time >= this.absorbOrder[this.absorbCursor].time)
        {
            // Entries whose node was removed carry layer and node zeroed by OnNodeRemove. The sail
            // is removed either way, and the register counts only when ConstructCp returns a
            // shell.
            DysonNode node = this.dysonSphere.FindNode(this.absorbOrder[this.absorbCursor].layer, this.absorbOrder[this.absorbCursor].node);
            if (node != null)
            {
                DysonShell shell = node.ConstructCp();
                if (shell != null)
                    this.dysonSphere.productRegister[11903] += 1;
            }
            this.RemoveSolarSail(this.absorbOrder[this.absorbCursor].index);
            this.absorbOrder[this.absorbCursor].time = 0;
            this.absorbOrder[this.absorbCursor].index = 0;
            this.absorbOrder[this.absorbCursor].layer = 0;
            this.absorbOrder[this.absorbCursor].node = 0;
            if (++this.absorbCursor == this.sailCapacity)
                this.absorbCursor = 0;
        }

        // One tick is a sixtieth of a second; sail life in seconds becomes ticks, with 0.1
        // absorbing float error, e.g. 90 s gives 5400.
        float dt = 0.016666668f;
        int expiryTick = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
        VectorLF3 playerPos = this.gameData.relativePos;
        Quaternion playerRot = this.gameData.relativeRot;
        for (int i = 1; i < this.bulletCursor; i++)
        {
            if (this.bulletPool[i].id == i)
            {
                this.bulletPool[i].t += dt;
                // On arrival a bullet with a target orbit spawns a sail at uEnd relative to the
                // star, moving at uEndVel plus jitter, if that orbit is still live. State is then
                // zeroed so the spawn happens once; a bullet with state 0 is removed 0.7 s past
                // maxt.
                if (this.bulletPool[i].t >= this.bulletPool[i].maxt)
                {
                    if (this.bulletPool[i].state > 0)
                    {
                        int orbitId = this.bulletPool[i].state;
                        if (orbitId < this.orbitCursor && this.orbits[orbitId].id == orbitId)
                        {
                            DysonSail ss = new DysonSail();
                            VectorLF3 vectorLf4 = this.bulletPool[i].uEnd - this.starData.uPosition;
                            ss.px = (float)vectorLf4.x;
                            ss.py = (float)vectorLf4.y;
                            ss.pz = (float)vectorLf4.z;
                            vectorLf4 = (VectorLF3)this.bulletPool[i].uEndVel;
                            vectorLf4 += RandomTable.SphericNormal(ref this.randSeed, 0.5);
                            ss.vx = (float)vectorLf4.x;
                            ss.vy = (float)vectorLf4.y;
                            ss.vz = (float)vectorLf4.z;
                            ss.gs = 1f;
                            AddSolarSail(ss, orbitId, time + expiryTick);
                        }
                    }
                    else
                    {
                        if (this.bulletPool[i].t > this.bulletPool[i].maxt + 0.700000f)
                            RemoveBullet(i);
                    }
                    this.bulletPool[i].state = 0;
                }
                // Render-space endpoints: in the universe view they are relative to the player and
                // rotated into the player's frame; the starmap and dysonmap views scale offsets by
                // 0.00025 from the view target or the star.
                if (DysonSphere.renderPlace == ERenderPlace.Universe)
                {
                    this.bulletPool[i].rBegin = (Vector3)Maths.QInvRotateLF(playerRot, this.bulletPool[i].uBegin - playerPos);
                    this.bulletPool[i].rEnd = (Vector3)Maths.QInvRotateLF(playerRot, this.bulletPool[i].uEnd - playerPos);
                }
                else if (DysonSphere.renderPlace == ERenderPlace.Starmap)
                {
                    this.bulletPool[i].rBegin = (Vector3)((this.bulletPool[i].uBegin - UIStarmap.viewTargetStatic) * 0.00025);
                    this.bulletPool[i].rEnd = (Vector3)((this.bulletPool[i].uEnd - UIStarmap.viewTargetStatic) * 0.00025);
                }
                else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
                {
                    this.bulletPool[i].rBegin = (Vector3)((this.bulletPool[i].uBegin - this.starData.uPosition) * 0.000250);
                    this.bulletPool[i].rEnd = (Vector3)((this.bulletPool[i].uEnd - this.starData.uPosition) * 0.000250);
                }
            }
        }

        // Starts at 2 so orbit 1 is never pruned; a live orbit is freed only when it has no sails
        // and is disabled.
        for (int i = 2; i < this.orbitCursor; i++)
        {
            if (this.orbits[i].id == i)
            {
                if (this.orbits[i].count == 0 && !this.orbits[i].enabled)
                {
                    this.RemoveOrbit(i);
                }
            }
        }
        // The whole pool, empty slots included, is uploaded so the bullet draw reads current
        // endpoints.
        this.bulletBuffer.SetData(this.bulletPool);
    }

    public bool AbsorbSail(DysonNode node, long gameTick)
    {
        // An empty expiry ring means no sail is free to absorb.
        if (this.expiryCursor == this.expiryEnding)
        {
            return false;
        }
        // Takes the newest pending entry from the tail, stepping back with wrap, e.g. ending 0
        // with capacity 512 becomes 511.
        if (--this.expiryEnding < 0)
            this.expiryEnding += sailCapacity;
        int expiryEnding = this.expiryEnding;
        int sailIndex = this.expiryOrder[expiryEnding].index;
        // A time of 0 marks an entry already cleared by a drain, so the sail is not taken.
        if (this.expiryOrder[expiryEnding].time == 0)
        {
            Assert.CannotBeReached();
            return false;
        }
        this.expiryOrder[expiryEnding].time = 0;
        this.expiryOrder[expiryEnding].index = 0;

        // The absorb entry comes due kAbsorbTick after the given tick; the sail's kill field is
        // updated to that time so the kernels see the new deadline.
        int absorbEnding = this.absorbEnding++;
        if (this.absorbEnding == this.sailCapacity)
            this.absorbEnding = 0;
        Assert.True(this.absorbEnding != this.absorbCursor);
        this.absorbOrder[absorbEnding].time = gameTick + kAbsorbTick;
        this.absorbOrder[absorbEnding].index = sailIndex;
        this.absorbOrder[absorbEnding].layer = node.layerId;
        this.absorbOrder[absorbEnding].node = node.id;
        // The info records the node's rid, while the ring stores layer and node id for FindNode.
        this.sailInfos[sailIndex].node = (uint)node.rid;
        this.sailInfos[sailIndex].kill = (uint)(this.absorbOrder[absorbEnding].time & 0xFFFFFFFFL);
        this.sailInfos[sailIndex].posr = Vector3.zero;
        this.swarmInfoBuffer.SetData(this.sailInfos, sailIndex, sailIndex, 1);
        return true;
    }

    public void OnNodeRemove(int layerId, int nodeId)
    {
        // Scans pending absorb entries in ring order, split into two ranges when wrapped. Matches
        // lose layer and node so the drain builds nothing, and the sail's info node becomes
        // 100000u; the sail is still removed at its absorb time. An empty ring scans nothing.
        if (this.absorbCursor < this.absorbEnding)
        {
            for (int i = this.absorbCursor; i < this.absorbEnding; i++)
            {
                if (this.absorbOrder[i].node == nodeId && this.absorbOrder[i].layer == layerId)
                {
                    int sailIndex = this.absorbOrder[i].index;
                    this.absorbOrder[i].layer = 0;
                    this.absorbOrder[i].node = 0;
                    this.sailInfos[sailIndex].node = 100000u;
                    this.swarmInfoBuffer.SetData(this.sailInfos, sailIndex, sailIndex, 1);
                }
            }
        }
        else if (this.absorbCursor > this.absorbEnding)
        {
            for (int i = this.absorbCursor; i < this.sailCapacity; i++)
            {
                if (this.absorbOrder[i].node == nodeId && this.absorbOrder[i].layer == layerId)
                {
                    int sailIndex = this.absorbOrder[i].index;
                    this.absorbOrder[i].layer = 0;
                    this.absorbOrder[i].node = 0;
                    this.sailInfos[sailIndex].node = 100000u;
                    this.swarmInfoBuffer.SetData(this.sailInfos, sailIndex, sailIndex, 1);
                }
            }
            for (int i = 0; i < this.absorbEnding; i++)
            {
                if (this.absorbOrder[i].node == nodeId && this.absorbOrder[i].layer == layerId)
                {
                    int sailIndex = this.absorbOrder[i].index;
                    this.absorbOrder[i].layer = 0;
                    this.absorbOrder[i].node = 0;
                    this.sailInfos[sailIndex].node = 100000u;
                    this.swarmInfoBuffer.SetData(this.sailInfos, sailIndex, sailIndex, 1);
                }
            }
        }
    }

    public void DrawModel(ERenderPlace place, int mask)
    {
        // Near sails are drawn by indirect instancing: AppendNear lists sail ids near the camera,
        // and CopyCount puts that list's length into the argument buffer's instance count.
        if (Configs.builtin.solarSailMesh == null)
        {
            return;
        }
        uint gameTick = (uint)(GameMain.gameTick & 0xFFFFFFFFL);
        if (starData == null || gameData == null || Camera.main == null)
        {
            // Without a star, game or camera, the camera position and threshold are zeroed and
            // nothing is drawn.
            computeShader.SetVector(propCameraPosId, Vector4.zero);
            computeShader.SetFloat(propNearThrshId, 0f);
            return;
        }

        Vector3 sunPositionWrtLocal = Vector3.zero;
        Vector4 localRot = new Vector4(0f, 0f, 0f, 1f);
        Vector3 sunPositionWrtMap = Vector3.zero;

        PlanetData lp = this.gameData.localPlanet;
        Player player = this.gameData.mainPlayer;
        VectorLF3 viewOriginLf = this.starData.uPosition;

        // Sun position in the local view: star minus player universe position; on a planet it is
        // rotated by the inverse planet rotation and offset by the player's local position.
        if (lp != null)
        {
            viewOriginLf -= player.uPosition;
            viewOriginLf = Maths.QInvRotateLF(lp.runtimeRotation, viewOriginLf);
            viewOriginLf += (VectorLF3)player.position;
        }
        else
        {
            viewOriginLf -= player.uPosition;
        }
        sunPositionWrtLocal = (Vector3)viewOriginLf;
        if (DysonSphere.renderPlace == ERenderPlace.Starmap)
        {
            sunPositionWrtMap = (Vector3)((this.starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
        }
        if (lp != null)
        {
            localRot = new Vector4(lp.runtimeRotation.x, lp.runtimeRotation.y, lp.runtimeRotation.z, lp.runtimeRotation.w);
        }

        // set compute paramters
        this.computeShader.SetBuffer(this.kernelAppendNearId, this.propBufferId, this.swarmBuffer);
        this.computeShader.SetBuffer(this.kernelAppendNearId, this.propInfoBufferId, this.swarmInfoBuffer);
        this.computeShader.SetBuffer(this.kernelAppendNearId, this.propNearBufferId, this.nearIdBuffer);
        VectorLF3 systemPos = this.starData.uPosition;
        // Camera position relative to the star: player universe position plus the camera
        // transform's position.
        VectorLF3 playerPos = player.uPosition + (VectorLF3)Camera.main.transform.position;
        Vector3 camPosition = (Vector3)(playerPos - systemPos);
        this.computeShader.SetVector(this.propCameraPosId, camPosition);
        this.computeShader.SetFloat(this.propNearThrshId, 2500f);
        // dispatch to compute _NearIdBuffer
        this.Dispatch_AppendNear();
        //CopyToArgBuffer
        ComputeBuffer.CopyCount(this.nearIdBuffer, this.argBuffer, 4);

        Material material = this.sailNearMaterial;
        material.SetBuffer("_NearIdBuffer", this.nearIdBuffer);
        material.SetBuffer("_SwarmBuffer", this.swarmBuffer);
        material.SetBuffer("_SwarmInfoBuffer", this.swarmInfoBuffer);
        material.SetVector("_SunPosition", (Vector4)sunPositionWrtLocal);
        material.SetVector("_SunPosition_Map", (Vector4)sunPositionWrtMap);
        material.SetVector("_LocalRot", localRot);
        material.SetInt("_GameTick", (int)gameTick);

        // The last draw argument is 16 by default, kMaxOrbit (20) on the starmap and 21 on the
        // dysonmap.
        int queue = 16;
        if (DysonSphere.renderPlace == ERenderPlace.Starmap)
            queue = kMaxOrbit;
        else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
            queue = 21;  // fake it in front of grid

        // The huge bounds keep the instanced draw from being culled.
        Graphics.DrawMeshInstancedIndirect(
            Configs.builtin.solarSailMesh, 0, material,
            new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f)),
            this.argBuffer, 0, null,
            UnityEngine.Rendering.ShadowCastingMode.Off, false,
            queue);
    }

    public void DrawPost(ERenderPlace place, int mask)
    {
        uint gameTick = (uint)(GameMain.gameTick & 0xFFFFFFFFL);

        Vector3 sunPositionWrtLocal = Vector3.zero;
        Vector4 localRot = new Vector4(0f, 0f, 0f, 1f);
        Vector3 sunPositionWrtMap = Vector3.zero;
        if (this.starData != null && this.gameData != null)
        {
            PlanetData lp = this.gameData.localPlanet;
            Player player = this.gameData.mainPlayer;
            VectorLF3 viewOriginLf = this.starData.uPosition;

            if (lp != null)
            {
                viewOriginLf -= player.uPosition;
                viewOriginLf = Maths.QInvRotateLF(lp.runtimeRotation, viewOriginLf);
                viewOriginLf += (VectorLF3)player.position;
            }
            else
            {
                viewOriginLf -= player.uPosition;
            }
            sunPositionWrtLocal = (Vector3)viewOriginLf;
            if (DysonSphere.renderPlace == ERenderPlace.Starmap)
            {
                sunPositionWrtMap = (Vector3)((this.starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
            }
            if (lp != null)
            {
                localRot = new Vector4(lp.runtimeRotation.x, lp.runtimeRotation.y, lp.runtimeRotation.z, lp.runtimeRotation.w);
            }
        }

        // set _DistScalePoint
        if (UnityEngine.Camera.main != null)
        {
            // _DistScalePoint is sizeInMat × 0.4 × screen height ÷ tan(fov/2). Example: fov 60,
            // height 1080, size 20 give 8640 × 1.732, about 14965.
            float num2 = UnityEngine.Camera.main.fieldOfView;
            float num3 = this.sizeInMat * UnityEngine.Screen.height * 0.4f;
            float num4 = 1f / UnityEngine.Mathf.Tan(num2 * ((float)Math.PI / 180.0f) * 0.5f) * num3;
            this.sailFarMaterial.SetFloat("_DistScalePoint", num4);
        }
        // Each procedural instance covers 65536 sails, which the material uses as its stride.
        this.sailFarMaterial.SetInt("_Stride", 65536);
        this.sailFarMaterial.SetBuffer("_SwarmBuffer", this.swarmBuffer);
        this.sailFarMaterial.SetBuffer("_SwarmInfoBuffer", this.swarmInfoBuffer);
        this.sailFarMaterial.SetVector("_SunPosition", (Vector4)sunPositionWrtLocal);
        this.sailFarMaterial.SetVector("_SunPosition_Map", (Vector4)sunPositionWrtMap);
        this.sailFarMaterial.SetVector("_LocalRot", localRot);
        this.sailFarMaterial.SetInt("_GameTick", (int)gameTick);
        this.sailFarMaterial.SetPass(0);

        // draw far solarsail mesh directly
        if (this.sailCursor <= 262144)
        {
            // Twelve vertices per sail, three quads each; up to 262144 sails go in one instance.
            Graphics.DrawProcedural(MeshTopology.Quads, this.sailCursor * 12, 1);
        }
        else
        {
            // Beyond that, each instance draws 65536 sails (786432 vertices) and the instance
            // count is rounded up, e.g. 300000 sails give 5 instances.
            Graphics.DrawProcedural(MeshTopology.Quads, 786432, (this.sailCursor + 65536 - 1) / 65536);
        }

        this.bulletMaterial.SetBuffer("_BulletBuffer", this.bulletBuffer);
        this.bulletMaterial.SetPass(0);
        // Eight vertices, two quads, per bullet slot below the cursor, including slot 0 and empty
        // slots.
        Graphics.DrawProcedural(MeshTopology.Quads, this.bulletCursor * 8, 1);
    }
};
