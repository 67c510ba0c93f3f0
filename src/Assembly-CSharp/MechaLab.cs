/*
 * Runs the mecha's own research on the history's current tech. Each tick it may top up a
 * per-matrix point bundle from the package, then draws research power from the core. When progress
 * reaches a whole hash, it spends each matrix's points and adds one hash to the history. Export
 * writes version 1, and Import reads the bundle only from version 1 on. progress is not saved.
 */
using System.IO;

public class MechaLab
{
	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.player = _mecha.player;
		this.itemCount = 0;
		this.itemPoints = new ItemBundle();
	}

	public void Free()
	{
		this.mecha = null;
		this.player = null;
		this.itemCount = 0;
	}

	// researches the current tech with the matrices put in the lab (3600 points an item), taken from the package when the lab supplies itself
	public void GameTick(long time, float dt)
	{
		GameHistoryData history = GameMain.history;
		TechProto techProto = LDB.techs.Select(history.currentTech);
		if (techProto == null)
		{
			return;
		}
		bool flag = true;
		for (int i = 0; i < techProto.Items.Length; i++)
		{
			int num = techProto.Items[i];
			int num2 = 1;
			// Takes at most one item per matrix per tick, and adds 3600 points for each item that
			// num2 reports.
			if (history.autoManageLabItems && this.itemPoints.GetCount(num) < techProto.ItemPoints[i])
			{
				this.player.package.TakeTailItems(ref num, ref num2, false);
				this.itemPoints.Alter(techProto.Items[i], num2 * 3600);
			}
			// flag stays true only if every matrix of the tech has enough points after the top-up.
			flag &= this.itemPoints.GetCount(techProto.Items[i]) >= techProto.ItemPoints[i];
		}
		if (!flag)
		{
			return;
		}
		double num3;
		float num4;
		this.mecha.QueryEnergy(this.mecha.researchPower * (double)dt, out num3, out num4);
		this.mecha.coreEnergy -= num3;
		this.mecha.MarkEnergyChange(7, -num3);
		this.progress += num4 * history.techSpeed; // a hash a tick at full power
		if (this.progress < 1f)
		{
			return;
		}
		// Subtracting 1 keeps the overshoot for the next hash.
		this.progress -= 1f;
		for (int j = 0; j < techProto.Items.Length; j++)
		{
			this.itemPoints.Alter(techProto.Items[j], -techProto.ItemPoints[j]);
		}
		history.AddTechHash(1L);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(1);
		w.Write(this.itemCount);
		this.itemPoints.Export(w);
	}

	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		this.itemCount = r.ReadInt32();
		if (num >= 1)
		{
			this.itemPoints.Import(r);
		}
	}

	public Mecha mecha;

	public Player player;

	public int itemCount;

	public ItemBundle itemPoints;

	private float progress;
}
