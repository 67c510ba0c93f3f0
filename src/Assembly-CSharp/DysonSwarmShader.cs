/*
 * Each dispatch copies the named GPU buffers into reusable CPU arrays and works on the first
 * min(buffer size, thread count) sails. It writes the result into _NewSwarmBuffer, so output and
 * input stay in separate buffers. The sails, infos and nodes arrays persist between dispatches and
 * are reallocated only when a buffer outgrows them.
 */
using System;
using UnityEngine;

// The Dyson swarm's compute shader (Configs.GPGPU.DysonSwarmShader), its kernels done on the CPU:
// UpdateVel pulls each sail towards the star (or flies an absorbed sail to its node by its kill tick), UpdatePos moves it,
// BlitBuffer copies the sails into grown buffers; AppendNear only feeds the near sails' drawing.
public class DysonSwarmShader : ComputeShader
{
	protected override void OnDispatch(string kernel, int threadCount)
	{
		if (kernel == "BlitBuffer")
		{
			ComputeBuffer from = base.Value<ComputeBuffer>("_SwarmBuffer");
			ComputeBuffer infoFrom = base.Value<ComputeBuffer>("_SwarmInfoBuffer");
			// Copies only as many sails as both the source buffer and the thread count allow; for
			// example, 1000 sails with 2048 threads copies 1000.
			int count = Math.Min(from.count, threadCount);
			this.Read(from, count);
			this.ReadInfos(infoFrom, count);
			base.Value<ComputeBuffer>("_NewSwarmBuffer").SetData(this.sails, 0, 0, count);
			base.Value<ComputeBuffer>("_NewSwarmInfoBuffer").SetData(this.infos, 0, 0, count);
		}
		else if (kernel == "UpdateVel" || kernel == "UpdatePos")
		{
			ComputeBuffer buffer = base.Value<ComputeBuffer>("_SwarmBuffer");
			int count = Math.Min(buffer.count, threadCount);
			this.Read(buffer, count);
			if (kernel == "UpdatePos")
			{
				for (int i = 0; i < count; i++)
				{
					// Inactive sails (st at or below zero) keep their position; active ones move
					// by velocity × 1/60.
					if (this.sails[i].st > 0f)
					{
						this.sails[i].px += this.sails[i].vx * 0.016666668f;
						this.sails[i].py += this.sails[i].vy * 0.016666668f;
						this.sails[i].pz += this.sails[i].vz * 0.016666668f;
					}
				}
			}
			else
			{
				this.UpdateVel(count, base.Value<ComputeBuffer>("_SwarmInfoBuffer"), base.Value<ComputeBuffer>("_NodeBuffer"));
			}
			base.Value<ComputeBuffer>("_NewSwarmBuffer").SetData(this.sails, 0, 0, count);
		}
	}

	private void UpdateVel(int count, ComputeBuffer infoBuffer, ComputeBuffer nodeBuffer)
	{
		float gravity = base.Value<float>("_Gravity");
		uint gameTick = (uint)base.Value<int>("_GameTick");
		this.ReadInfos(infoBuffer, count);
		// The node array must match the node buffer's size exactly, because GetData without counts
		// fills the whole array.
		if (this.nodes == null || this.nodes.Length != nodeBuffer.count)
		{
			this.nodes = new DysonNodeRData[nodeBuffer.count];
		}
		nodeBuffer.GetData(this.nodes);
		for (int i = 0; i < count; i++)
		{
			if (this.sails[i].st <= 0f)
			{
				continue;
			}
			uint node = this.infos[i].node;
			// Node index 0 and out-of-range indices fall through to the gravity pull.
			if (node > 0U && node < (uint)this.nodes.Length)
			{
				Vector3 target = Maths.QRotate(this.nodes[node].layerRot, this.nodes[node].pos);
				// Remaining time in units of 1/60. The unsigned difference cast to int turns an
				// already-passed kill tick negative, and Max clamps it to 1. Example: kill 160 at
				// tick 100 gives 60 × 1/60 = 1, so the velocity equals the remaining offset.
				float left = (float)Math.Max(1, (int)(this.infos[i].kill - gameTick)) * 0.016666668f;
				this.sails[i].vx = (target.x - this.sails[i].px) / left;
				this.sails[i].vy = (target.y - this.sails[i].py) / left;
				this.sails[i].vz = (target.z - this.sails[i].pz) / left;
				continue;
			}
			float x = this.sails[i].px;
			float y = this.sails[i].py;
			float z = this.sails[i].pz;
			float r2 = x * x + y * y + z * z;
			// Sails within radius 1 of the origin get no pull, which also avoids dividing by a
			// near-zero r2.
			if (r2 > 1f)
			{
				float a = gravity * this.sails[i].gs / (r2 * Mathf.Sqrt(r2)) * 0.016666668f;
				this.sails[i].vx -= x * a;
				this.sails[i].vy -= y * a;
				this.sails[i].vz -= z * a;
			}
		}
	}

	private void Read(ComputeBuffer buffer, int count)
	{
		if (this.sails == null || this.sails.Length < buffer.count)
		{
			this.sails = new DysonSail[buffer.count];
		}
		buffer.GetData(this.sails, 0, 0, count);
	}

	private void ReadInfos(ComputeBuffer buffer, int count)
	{
		if (this.infos == null || this.infos.Length < buffer.count)
		{
			this.infos = new DysonSailInfo[buffer.count];
		}
		buffer.GetData(this.infos, 0, 0, count);
	}

	private DysonSail[] sails;

	private DysonSailInfo[] infos;

	private DysonNodeRData[] nodes;
}
