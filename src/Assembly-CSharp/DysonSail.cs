/*
 * One swarm sail's GPU record of eight floats (32 bytes). st above zero marks the sail active, and
 * gs scales the gravity pull on it.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct DysonSail
{
	public void SetEmpty()
	{
		this.st = 0f;
		this.px = 0f;
		this.py = 0f;
		this.pz = 0f;
		this.vx = 0f;
		this.vy = 0f;
		this.vz = 0f;
		this.gs = 0f;
	}

	public float st;

	public float px;

	public float py;

	public float pz;

	public float vx;

	public float vy;

	public float vz;

	public float gs;
}
