using System.IO;

public class MechaLab
{
	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.player = _mecha.player;
		this.itemCount = 0;
	}

	public void Free()
	{
		this.mecha = null;
		this.player = null;
		this.itemCount = 0;
	}

	public void GameTick(long time, float dt)
	{
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.itemCount);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.itemCount = r.ReadInt32();
	}

	public Mecha mecha;

	public Player player;

	public int itemCount;
}
