/*
 * Holds the state of one factory lab that either researches a tech with six matrix types or
 * assembles a recipe. SetFunction switches the mode and rebuilds the buffers. UpdateNeedsResearch
 * or UpdateNeedsAssemble fills needs with what to deliver. InternalUpdateResearch or
 * InternalUpdateAssemble advances the work each tick and returns 1 when the lab worked, and
 * SetPCState turns the replicating and outputing flags into a power request. UpdateOutputToNext
 * trades stock with the lab at nextLabId, and Export and Import write and read a versioned binary
 * record.
 */
using System;
using System.IO;

public struct LabComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public int nextLabId;

	public bool researchMode;

	public int recipeId;

	public int techId;

	public bool replicating;

	public bool outputing;

	/// <summary>
	/// Work progress in units of 10000 per tick at full power. Research also multiplies by speed
	/// and finishes a hash at 600000, while assembly finishes a cycle at timeSpend.
	/// </summary>
	public int time;

	public int timeSpend;

	/// <summary>
	/// Six slots, one per matrix in research or one per recipe input in assembly. A nonzero entry
	/// is the item id the lab wants delivered.
	/// </summary>
	public int[] needs;

	/// <summary>
	/// Research stock in points per matrix, indexed by item id minus matrixIds[0]. The consume
	/// count treats 3600 points as one item.
	/// </summary>
	public int[] matrixServed;

	public int[] matrixPoints;

	public bool matrixMode
	{
		get
		{
			// True only for a lab assembling a recipe. A research lab, or an assembler with no
			// recipe, gives false.
			return !this.researchMode && this.recipeId > 0;
		}
	}

	public int[] requires;

	public int[] requireCounts;

	public int[] served;

	public int[] products;

	public int[] productCounts;

	public int[] produced;

	public static int[] matrixIds = new int[] { 6001, 6002, 6003, 6004, 6005, 6006 };

	public static float[] techShaderStates = new float[33];

	public static float[] matrixShaderStates = new float[] { 0f, 1f };

	public void SetFunction(bool research, int recpId, int _techId, SignData[] signPool)
	{
		// Matrix stock carries over only when the lab was already researching. Re-picking a tech
		// keeps the loaded matrices, while switching over from assembly starts at zero.
		int[] matrixKept = this.researchMode ? this.matrixServed : null;
		this.replicating = false;
		this.outputing = false;
		this.time = 0;
		this.timeSpend = 0;
		this.researchMode = research;
		this.recipeId = 0;
		this.techId = 0;
		this.needs = null;
		this.matrixServed = null;
		this.requires = null;
		this.requireCounts = null;
		this.served = null;
		this.products = null;
		this.productCounts = null;
		this.produced = null;
		// The sign icon is cleared first and set again only when a recipe is found, so research
		// mode and a missing recipe show no icon.
		signPool[this.entityId].iconId0 = 0U;
		signPool[this.entityId].iconType = 0U;
		if (research)
		{
			this.techId = _techId;
			this.needs = new int[6];
			this.matrixServed = matrixKept ?? new int[6];
			this.matrixPoints = this.matrixPoints ?? new int[6]; // read by the lab window before the first research tick
			return;
		}
		// A recpId of 0 or less, or one the table returns null for, leaves the lab idle with
		// recipeId 0 and null buffers.
		RecipeProto recipeProto = (recpId > 0) ? LDB.recipes.Select(recpId) : null;
		if (recipeProto != null)
		{
			this.recipeId = recipeProto.ID;
			// Scaled to match the 10000-per-tick step, so at power 1 a recipe with TimeSpend 60
			// takes 60 ticks.
			this.timeSpend = recipeProto.TimeSpend * 10000;
			this.requires = (int[])recipeProto.Items.Clone();
			this.requireCounts = (int[])recipeProto.ItemCounts.Clone();
			this.served = new int[this.requires.Length];
			this.needs = new int[6];
			this.products = (int[])recipeProto.Results.Clone();
			this.productCounts = (int[])recipeProto.ResultCounts.Clone();
			this.produced = new int[this.products.Length];
			signPool[this.entityId].iconId0 = (uint)this.recipeId;
			signPool[this.entityId].iconType = 2U;
		}
	}

	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		// Power is asked for only while a cycle runs. A lab waiting for inputs, or blocked on full
		// output, requests none.
		pcPool[this.pcId].SetRequiredEnergy(this.replicating && !this.outputing);
	}

	public void UpdateNeedsResearch()
	{
		TechProto techProto = LDB.techs.Select(this.techId);
		if (this.matrixPoints == null)
		{
			this.matrixPoints = new int[6];
		}
		// Both arrays are zeroed first, so an unknown tech leaves the lab wanting nothing.
		for (int i = 0; i < 6; i++)
		{
			this.needs[i] = 0;
			this.matrixPoints[i] = 0;
		}
		if (techProto == null)
		{
			return;
		}
		for (int j = 0; j < techProto.Items.Length; j++)
		{
			int index = techProto.Items[j] - LabComponent.matrixIds[0];
			if (index >= 0 && index < 6)
			{
				this.matrixPoints[index] = techProto.ItemPoints[j];
			}
			// A matrix is requested while its stock is below 36000 points, which is ten items at
			// 3600 each.
			if (index >= 0 && index < 6 && this.matrixServed[index] < 36000)
			{
				this.needs[index] = LabComponent.matrixIds[index];
			}
		}
	}

	public void UpdateNeedsAssemble()
	{
		int count = this.requires.Length;
		for (int i = 0; i < 6; i++)
		{
			// Each input is requested until four cycles' worth is held, and slots past the
			// recipe's input count stay 0. Example: with requireCounts[i] = 2, requires[i] is
			// asked for while served[i] is under 8.
			this.needs[i] = (i < count && this.served[i] < this.requireCounts[i] * 4) ? this.requires[i] : 0;
		}
	}

	public uint InternalUpdateResearch(float power, float speed, int[] consumeRegister, ref TechState ts, ref int techHashedThisFrame, ref long uMatrixPoint, ref long hashRegister)
	{
		// Cleared on every call, so SetPCState draws power only on ticks that actually research.
		this.replicating = false;
		if (power < 0.1f)
		{
			return 0U;
		}
		TechProto techProto = LDB.techs.Select(this.techId);
		if (techProto == null || ts.unlocked)
		{
			return 0U;
		}
		// Work starts only when every item of the tech is a matrix holding at least one hash's
		// worth of points.
		for (int j = 0; j < techProto.Items.Length; j++)
		{
			int index = techProto.Items[j] - LabComponent.matrixIds[0];
			if (index < 0 || index >= 6 || this.matrixServed[index] < techProto.ItemPoints[j])
			{
				return 0U;
			}
		}
		this.replicating = true;
		// Example: power 1 and speed 1 add 10000 a tick, so a hash takes 60 ticks. A large speed
		// can pass 600000 several times, and the loop then hashes more than once in one call.
		this.time += (int)(power * speed * 10000f);
		while (this.time >= 600000)
		{
			this.time -= 600000;
			for (int j = 0; j < techProto.Items.Length; j++)
			{
				int index = techProto.Items[j] - LabComponent.matrixIds[0];
				int before = this.matrixServed[index];
				this.matrixServed[index] -= techProto.ItemPoints[j];
				// Floors the stock at zero, since hashes after the first in one call run without
				// the stock check above.
				if (this.matrixServed[index] < 0)
				{
					this.matrixServed[index] = 0;
				}
				// Records whole matrix items used, as the ceiling of points over 3600 before minus
				// after. Example: 3700 falling to 3600 records one item, while 7200 falling to
				// 7100 records none.
				consumeRegister[techProto.Items[j]] += (before + 3599) / 3600 - (this.matrixServed[index] + 3599) / 3600;
				if (index == 5)
				{
					uMatrixPoint += (long)techProto.ItemPoints[j];
				}
			}
			ts.hashUploaded += 1L;
			hashRegister += 1L;
			techHashedThisFrame++;
			// On unlock the hash count is capped at hashNeeded and the leftover time is dropped,
			// so no hash goes past the requirement.
			if (ts.hashUploaded >= ts.hashNeeded)
			{
				ts.hashUploaded = ts.hashNeeded;
				ts.unlocked = true;
				this.time = 0;
				break;
			}
		}
		return 1U;
	}

	public uint InternalUpdateAssemble(float power, int[] productRegister, int[] consumeRegister)
	{
		if (power < 0.1f)
		{
			return 0U;
		}
		// A cycle starts only when every input is held at once. Otherwise time resets and nothing
		// is taken.
		if (!this.replicating)
		{
			for (int i = 0; i < this.requireCounts.Length; i++)
			{
				if (this.served[i] < this.requireCounts[i])
				{
					this.time = 0;
					return 0U;
				}
			}
			// Inputs are taken, and counted as consumed, when the cycle starts.
			for (int i = 0; i < this.requireCounts.Length; i++)
			{
				this.served[i] -= this.requireCounts[i];
				consumeRegister[this.requires[i]] += this.requireCounts[i];
			}
			this.replicating = true;
		}
		if (!this.outputing)
		{
			this.time += (int)(power * 10000f);
			if (this.time < this.timeSpend)
			{
				return 1U;
			}
			this.outputing = true;
		}
		// Output waits while any product holds more than nine cycles' worth. The lab stays
		// outputing and keeps its progress, and SetPCState then requests no power.
		for (int i = 0; i < this.productCounts.Length; i++)
		{
			if (this.produced[i] > this.productCounts[i] * 9)
			{
				return 0U;
			}
		}
		for (int i = 0; i < this.productCounts.Length; i++)
		{
			this.produced[i] += this.productCounts[i];
			productRegister[this.products[i]] += this.productCounts[i];
		}
		this.outputing = false;
		this.replicating = false;
		// Keeps the overshoot for the next cycle. Example: with timeSpend 600000, a time of 605000
		// leaves 5000.
		this.time -= this.timeSpend;
		return 1U;
	}

	public void UpdateOutputToNext(LabComponent[] labPool)
	{
		int next = this.nextLabId;
		// Only a live slot, whose id matches its index, in the same mode takes part.
		if (next <= 0 || labPool[next].id != next || labPool[next].researchMode != this.researchMode)
		{
			return;
		}
		if (this.researchMode)
		{
			if (this.matrixServed == null || labPool[next].matrixServed == null || labPool[next].techId != this.techId)
			{
				return;
			}
			for (int i = 0; i < 6; i++)
			{
				// One item's worth moves at a time, and only when this lab holds two and the next
				// lab less than one.
				if (this.matrixServed[i] >= 7200 && labPool[next].matrixServed[i] < 3600)
				{
					this.matrixServed[i] -= 3600;
					labPool[next].matrixServed[i] += 3600;
				}
			}
			return;
		}
		if (this.recipeId == 0 || labPool[next].recipeId != this.recipeId)
		{
			return;
		}
		for (int i = 0; i < this.served.Length; i++)
		{
			// Inputs move one unit a call while this lab keeps at least two cycles' worth and the
			// next lab holds under one.
			if (this.served[i] >= this.requireCounts[i] * 2 && labPool[next].served[i] < this.requireCounts[i])
			{
				this.served[i]--;
				labPool[next].served[i]++;
			}
		}
		for (int i = 0; i < this.produced.Length; i++)
		{
			// Products flow the other way: one unit comes back from the next lab while this lab
			// holds under nine cycles' worth.
			if (labPool[next].produced[i] > 0 && this.produced[i] < this.productCounts[i] * 9)
			{
				labPool[next].produced[i]--;
				this.produced[i]++;
			}
		}
	}

	public void SetEmpty()
	{
		this = default(LabComponent);
	}

	private static void WriteArray(BinaryWriter w, int[] array)
	{
		// A length of -1 marks null, so ReadArray restores null rather than an empty array.
		w.Write((array == null) ? -1 : array.Length);
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				w.Write(array[i]);
			}
		}
	}

	private static int[] ReadArray(BinaryReader r)
	{
		int length = r.ReadInt32();
		if (length < 0)
		{
			return null;
		}
		int[] array = new int[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = r.ReadInt32();
		}
		return array;
	}

	public void Export(BinaryWriter w)
	{
		// The leading 0 is a format version, which Import reads and discards.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.nextLabId);
		w.Write(this.researchMode);
		w.Write(this.recipeId);
		w.Write(this.techId);
		w.Write(this.replicating);
		w.Write(this.outputing);
		w.Write(this.time);
		w.Write(this.timeSpend);
		// matrixPoints is not written. After Import it keeps its prior value until
		// UpdateNeedsResearch or SetFunction sets it.
		LabComponent.WriteArray(w, this.needs);
		LabComponent.WriteArray(w, this.matrixServed);
		LabComponent.WriteArray(w, this.requires);
		LabComponent.WriteArray(w, this.requireCounts);
		LabComponent.WriteArray(w, this.served);
		LabComponent.WriteArray(w, this.products);
		LabComponent.WriteArray(w, this.productCounts);
		LabComponent.WriteArray(w, this.produced);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.nextLabId = r.ReadInt32();
		this.researchMode = r.ReadBoolean();
		this.recipeId = r.ReadInt32();
		this.techId = r.ReadInt32();
		this.replicating = r.ReadBoolean();
		this.outputing = r.ReadBoolean();
		this.time = r.ReadInt32();
		this.timeSpend = r.ReadInt32();
		this.needs = LabComponent.ReadArray(r);
		this.matrixServed = LabComponent.ReadArray(r);
		this.requires = LabComponent.ReadArray(r);
		this.requireCounts = LabComponent.ReadArray(r);
		this.served = LabComponent.ReadArray(r);
		this.products = LabComponent.ReadArray(r);
		this.productCounts = LabComponent.ReadArray(r);
		this.produced = LabComponent.ReadArray(r);
	}
}
