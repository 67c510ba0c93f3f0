using System.IO;

public class MechaForge
{
	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.player = _mecha.player;
		this.taskCount = 0;
	}

	public void Free()
	{
		this.mecha = null;
		this.player = null;
		this.taskCount = 0;
	}

	public void GameTick(long time, float dt)
	{
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.taskCount);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.taskCount = r.ReadInt32();
	}

	public Mecha mecha;

	public Player player;

	public int taskCount;
}
