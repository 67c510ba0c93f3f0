/*
 * Per-sail GPU side record of 24 bytes; a node value above zero names the node the sail flies to.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct DysonSailInfo
{
	public void SetEmpty()
	{
		this.orbit = 0U;
		this.node = 0U;
		this.kill = 0U;
		this.posr = Vector3.zero;
	}

	public uint orbit;

	public uint node;

	public uint kill;

	public Vector3 posr;
}
