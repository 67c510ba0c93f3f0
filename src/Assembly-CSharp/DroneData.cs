using System.IO;

// A drone or ship on its way: to station endId (a station id on the planet, or a gid for ships) carrying itemCount of itemId, then back.
public struct DroneData
{
	public int endId;

	public int itemId;

	public int itemCount;

	public int direction;

	public float t;

	public float maxt;

	public void Export(BinaryWriter w)
	{
		w.Write(this.endId);
		w.Write(this.itemId);
		w.Write(this.itemCount);
		w.Write(this.direction);
		w.Write(this.t);
		w.Write(this.maxt);
	}

	public void Import(BinaryReader r)
	{
		this.endId = r.ReadInt32();
		this.itemId = r.ReadInt32();
		this.itemCount = r.ReadInt32();
		this.direction = r.ReadInt32();
		this.t = r.ReadSingle();
		this.maxt = r.ReadSingle();
	}
}
