using System.Collections.Generic;
using System.IO;

// The mecha's replicator: each task takes the inputs of its hand-craft recipe, that many times over, from the package when it is given, then
// makes them one after another in the recipe's time at the mecha's replicate speed, drawing its replicate power, into the package.
public class MechaForge
{
	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.player = _mecha.player;
		this.tasks = new List<ForgeTask>();
	}

	public void Free()
	{
		this.mecha = null;
		this.player = null;
		this.tasks = null;
	}

	// false, and nothing taken, when the package holds too few of the inputs
	public bool AddTask(int recipeId, int count)
	{
		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		for (int i = 0; i < recipeProto.Items.Length; i++)
		{
			if (this.player.package.GetItemCount(recipeProto.Items[i]) < recipeProto.ItemCounts[i] * count)
			{
				return false;
			}
		}
		for (int j = 0; j < recipeProto.Items.Length; j++)
		{
			int num = recipeProto.Items[j];
			int num2 = recipeProto.ItemCounts[j] * count;
			this.player.package.TakeTailItems(ref num, ref num2, false);
		}
		this.tasks.Add(new ForgeTask(recipeId, count));
		return true;
	}

	public void GameTick(long time, float dt)
	{
		if (this.tasks.Count == 0)
		{
			return;
		}
		ForgeTask forgeTask = this.tasks[0];
		RecipeProto recipeProto = LDB.recipes.Select(forgeTask.recipeId);
		double num;
		float num2;
		this.mecha.QueryEnergy(this.mecha.replicatePower * (double)dt, out num, out num2);
		this.mecha.coreEnergy -= num;
		this.mecha.MarkEnergyChange(Mecha.EC_REPLICATE, -num);
		forgeTask.tick += num2 * this.mecha.replicateSpeed; // a tick of the recipe's time a tick at full power
		if (forgeTask.tick < (float)recipeProto.TimeSpend)
		{
			return;
		}
		forgeTask.tick = 0f;
		for (int i = 0; i < recipeProto.Results.Length; i++)
		{
			UIItemup.Up(recipeProto.Results[i], this.player.package.AddItemStacked(recipeProto.Results[i], recipeProto.ResultCounts[i]));
		}
		if (--forgeTask.count == 0)
		{
			this.tasks.RemoveAt(0);
		}
	}

	// a forge with no tasks writes what it wrote before they were kept
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.tasks.Count);
		for (int i = 0; i < this.tasks.Count; i++)
		{
			w.Write(this.tasks[i].recipeId);
			w.Write(this.tasks[i].count);
			w.Write(this.tasks[i].tick);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		int num = r.ReadInt32();
		this.tasks.Clear();
		for (int i = 0; i < num; i++)
		{
			ForgeTask forgeTask = new ForgeTask(r.ReadInt32(), r.ReadInt32());
			forgeTask.tick = r.ReadSingle();
			this.tasks.Add(forgeTask);
		}
	}

	public Mecha mecha;

	public Player player;

	public List<ForgeTask> tasks;
}
