/*
 * Keeps a splitter record with four belt slots (beltA to beltD) and two ordered lists of up to
 * four input and four output belt ids, where 0 marks an empty place. AlterBelt puts a new belt in
 * a slot, takes the old id out of the lists and adds the new id to the input or output list.
 * InputReorder and OutputReorder then pack each list so its non-zero ids come first, in their
 * existing order. Priority moves a belt to index 0 and sets a flag, and the Alternate methods
 * rotate a list but leave index 0 fixed while that flag holds. Export and Import must keep the
 * same field sequence.
 */
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct SplitterComponent
{
	/// <summary>
	/// Gives the same values as default(SplitterComponent): every id becomes 0 and both priority
	/// flags become false.
	/// </summary>
	public void SetEmpty()
	{
	    this.id = 0;
	    this.entityId = 0;
	    this.beltA = 0;
	    this.beltB = 0;
	    this.beltC = 0;
	    this.beltD = 0;
	    this.input0 = 0;
	    this.input1 = 0;
	    this.input2 = 0;
	    this.input3 = 0;
	    this.output0 = 0;
	    this.output1 = 0;
	    this.output2 = 0;
	    this.output3 = 0;
	    this.inPriority = false;
	    this.outPriority = false;
	    this.outFilter = 0;
	}

	public void Export(BinaryWriter w)
	{
		// compatibility
		w.Write(0);

	    w.Write(this.id);
	    w.Write(this.entityId);
	    w.Write(this.beltA);
	    w.Write(this.beltB);
	    w.Write(this.beltC);
	    w.Write(this.beltD);
	    w.Write(this.input0);
	    w.Write(this.input1);
	    w.Write(this.input2);
	    w.Write(this.input3);
	    w.Write(this.output0);
	    w.Write(this.output1);
	    w.Write(this.output2);
	    w.Write(this.output3);
	    w.Write(this.inPriority);
	    w.Write(this.outPriority);
	    // outFilter goes after the two bools here, not in declaration order; Import must read it
	    // last as well.
	    w.Write(this.outFilter);
	}

	public void Import(BinaryReader r)
	{
		// compatibility
		r.ReadInt32();

	    this.id = r.ReadInt32();
	    this.entityId = r.ReadInt32();
	    this.beltA = r.ReadInt32();
	    this.beltB = r.ReadInt32();
	    this.beltC = r.ReadInt32();
	    this.beltD = r.ReadInt32();
	    this.input0 = r.ReadInt32();
	    this.input1 = r.ReadInt32();
	    this.input2 = r.ReadInt32();
	    this.input3 = r.ReadInt32();
	    this.output0 = r.ReadInt32();
	    this.output1 = r.ReadInt32();
	    this.output2 = r.ReadInt32();
	    this.output3 = r.ReadInt32();
	    this.inPriority = r.ReadBoolean();
	    this.outPriority = r.ReadBoolean();
	    this.outFilter = r.ReadInt32();
	}

	/// <summary>
	/// A slot outside 0..3 returns 0, the same value as an empty slot.
	/// </summary>
	public int GetSlotBelt(int slot)
	{
	    if (slot == 0)
	    {
	        return this.beltA;
	    }
	    if (slot == 1)
	    {
	        return this.beltB;
	    }
	    if (slot == 2)
	    {
	        return this.beltC;
	    }
	    if (slot == 3)
	    {
	        return this.beltD;
	    }
	    return 0;
	}

	/// <summary>
	/// Example: slot 1 holds belt 7 and inputs are [3,7,9,0]. AlterBelt(1,12,false) clears input1,
	/// giving [3,0,9,0], and puts 12 in the first free output. The reorder then packs the inputs to
	/// [3,9,0,0].
	/// </summary>
	public void AlterBelt(int slot, int beltId, bool isInput)
	{
	    // If slot is outside 0..3, origBeltId stays 0 and no slot changes. The removal below then
	    // only matches places that are already empty.
	    int origBeltId = 0;
	    if (slot == 0)
	    {
	        origBeltId = this.beltA;
	        this.beltA = beltId;
	    }
	    else if (slot == 1)
	    {
	        origBeltId = this.beltB;
	        this.beltB = beltId;
	    }
	    else if (slot == 2)
	    {
	        origBeltId = this.beltC;
	        this.beltC = beltId;
	    }
	    else if (slot == 3)
	    {
	        origBeltId = this.beltD;
	        this.beltD = beltId;
	    }
	    // Only the first input that matches is cleared. The output list is checked on its own
	    // below, so an id in both lists leaves both.
	    if (this.input0 == origBeltId)
	    {
	        this.input0 = 0;
	    }
	    else if (this.input1 == origBeltId)
	    {
	        this.input1 = 0;
	    }
	    else if (this.input2 == origBeltId)
	    {
	        this.input2 = 0;
	    }
	    else if (this.input3 == origBeltId)
	    {
	        this.input3 = 0;
	    }
	    if (this.output0 == origBeltId)
	    {
	        this.output0 = 0;
	    }
	    else if (this.output1 == origBeltId)
	    {
	        this.output1 = 0;
	    }
	    else if (this.output2 == origBeltId)
	    {
	        this.output2 = 0;
	    }
	    else if (this.output3 == origBeltId)
	    {
	        this.output3 = 0;
	    }
	    // The new id goes in the first zero place of the chosen list. When beltId is 0 this writes
	    // nothing new.
	    if (isInput)
	    {
	        if (this.input0 == 0)
	        {
	            this.input0 = beltId;
	            // If input0 was empty and no belt is added, the input list has no head, so input
	            // priority is dropped.
	            if (beltId == 0)
	            {
	                this.inPriority = false;
	            }
	        }
	        else if (this.input1 == 0)
	        {
	            this.input1 = beltId;
	        }
	        else if (this.input2 == 0)
	        {
	            this.input2 = beltId;
	        }
	        else if (this.input3 == 0)
	        {
	            this.input3 = beltId;
	        }
	        else
	        {
	            // All four inputs are full, so the new belt has no free place; callers must not
	            // add a fifth input.
	            Assert.CannotBeReached();
	        }
	    }
	    else if (this.output0 == 0)
	    {
	        this.output0 = beltId;
	        if (beltId == 0)
	        {
	            this.outPriority = false;
	        }
	    }
	    else if (this.output1 == 0)
	    {
	        this.output1 = beltId;
	    }
	    else if (this.output2 == 0)
	    {
	        this.output2 = beltId;
	    }
	    else if (this.output3 == 0)
	    {
	        this.output3 = beltId;
	    }
	    else
	    {
	        Assert.CannotBeReached();
	    }
	    // Removing the old id can leave a gap in the middle of a list, so both lists are packed
	    // again.
	    this.InputReorder();
	    this.OutputReorder();
	}

	/// <summary>
	/// Finds the slot's belt and moves it to index 0 of whichever list holds it, by swapping it
	/// with the current head. Inputs are checked before outputs, so an id in both lists only gets
	/// input priority.
	/// </summary>
	public void SetPriority(int slot, bool isPriority, int filter)
	{
	    int srcBeltId = 0;
	    if (slot == 0)
	    {
	        srcBeltId = this.beltA;
	    }
	    else if (slot == 1)
	    {
	        srcBeltId = this.beltB;
	    }
	    else if (slot == 2)
	    {
	        srcBeltId = this.beltC;
	    }
	    else if (slot == 3)
	    {
	        srcBeltId = this.beltD;
	    }
	    // An empty or out-of-range slot leaves the priority state unchanged.
	    if (srcBeltId == 0)
	    {
	        return;
	    }
	    if (isPriority)
	    {
	        int tmp = 0;
	        if (this.input0 == srcBeltId)
	        {
	            this.inPriority = true;
	        }
	        else if (this.input1 == srcBeltId)
	        {
	            this.inPriority = true;
	            // Swapping, not shifting, changes the order of the other belts: inputs [3,7,9]
	            // with priority on 9 become [9,7,3].
	            tmp = this.input0;
	            this.input0 = this.input1;
	            this.input1 = tmp;
	        }
	        else if (this.input2 == srcBeltId)
	        {
	            this.inPriority = true;
	            tmp = this.input0;
	            this.input0 = this.input2;
	            this.input2 = tmp;
	        }
	        else if (this.input3 == srcBeltId)
	        {
	            this.inPriority = true;
	            tmp = this.input0;
	            this.input0 = this.input3;
	            this.input3 = tmp;
	        }
	        else if (this.output0 == srcBeltId)
	        {
	            this.outPriority = true;
	            this.outFilter = filter;
	        }
	        else if (this.output1 == srcBeltId)
	        {
	            this.outPriority = true;
	            tmp = this.output0;
	            this.output0 = this.output1;
	            this.output1 = tmp;
	            this.outFilter = filter;
	        }
	        else if (this.output2 == srcBeltId)
	        {
	            this.outPriority = true;
	            tmp = this.output0;
	            this.output0 = this.output2;
	            this.output2 = tmp;
	            this.outFilter = filter;
	        }
	        else if (this.output3 == srcBeltId)
	        {
	            this.outPriority = true;
	            tmp = this.output0;
	            this.output0 = this.output3;
	            this.output3 = tmp;
	            this.outFilter = filter;
	        }
	        // A swap moves no zero into the middle of a list, so these calls only confirm that
	        // both lists stay packed.
	        this.InputReorder();
	        this.OutputReorder();
	        return;
	    }
	    else if (this.input0 == srcBeltId)
	    {
	        this.inPriority = false;
	        return;
	    }
	    else if (this.output0 == srcBeltId)
	    {
	        this.outPriority = false;
	        this.outFilter = 0;
	    }
	}

	/// <summary>
	/// Clears both flags and the filter but leaves the list order as it is, so the former priority
	/// belt stays at index 0.
	/// </summary>
	public void UnsetPriority()
	{
		this.inPriority = false;
		this.outPriority = false;
		this.outFilter = 0;
	}

	/// <summary>
	/// Rotates the entries from index to the end left by one, moving the entry at index to the last
	/// place, then packs the list. Example: [3,7,9,0] with index 0 becomes [7,9,0,3], then
	/// [7,9,3,0]. An index of 3 or more rotates nothing.
	/// </summary>
	public void InputAlternate(int index)
	{
	    int bufBeltId = 0;
	    if (index == 0)
	    {
	        // With input priority the head must stay at index 0, so a rotation that includes it is
	        // skipped.
	        if (this.inPriority)
	        {
	            return;
	        }
	        bufBeltId = this.input0;
	        this.input0 = this.input1;
	        this.input1 = this.input2;
	        this.input2 = this.input3;
	        this.input3 = bufBeltId;
	    }
	    else if (index == 1)
	    {
	        bufBeltId = this.input1;
	        this.input1 = this.input2;
	        this.input2 = this.input3;
	        this.input3 = bufBeltId;
	    }
	    else if (index == 2)
	    {
	        bufBeltId = this.input2;
	        this.input2 = this.input3;
	        this.input3 = bufBeltId;
	    }
	    this.InputReorder();
	}

	/// <summary>
	/// Moves every non-zero input to the front without changing their order. [0,5,0,7] becomes
	/// [5,0,7,0] in the first step, then [5,7,0,0] in the input1 step. The methods here that change
	/// the input list end by calling this method.
	/// </summary>
	public void InputReorder()
	{
	    if (this.input0 == 0)
	    {
	        if (this.input1 != 0)
	        {
	            this.input0 = this.input1;
	            this.input1 = this.input2;
	            this.input2 = this.input3;
	            this.input3 = 0;
	        }
	        else
	        {
	            if (this.input2 != 0)
	            {
	                this.input0 = this.input2;
	                this.input1 = this.input3;
	                this.input2 = 0;
	                this.input3 = 0;
	                return;
	            }
	            if (this.input3 != 0)
	            {
	                this.input0 = this.input3;
	                this.input1 = 0;
	                this.input2 = 0;
	                this.input3 = 0;
	                return;
	            }
	            // All four inputs are zero, so there is nothing to move.
	            return;
	        }
	    }
	    if (this.input1 == 0)
	    {
	        if (this.input2 != 0)
	        {
	            this.input1 = this.input2;
	            this.input2 = this.input3;
	            this.input3 = 0;
	        }
	        else if (this.input3 != 0)
	        {
	            this.input1 = this.input3;
	            this.input2 = 0;
	            this.input3 = 0;
	        }
	        return;
	    }
	    // input0 and input1 are set here, so only input3 can still need to move down.
	    if (this.input2 == 0)
	    {
	        this.input2 = this.input3;
	        this.input3 = 0;
	    }
	}

	/// <summary>
	/// Same rotation as InputAlternate, but on the output list. Index 0 is blocked while
	/// outPriority holds the head in place.
	/// </summary>
	public void OutputAlternate(int index)
	{
	    int bufBeltId = 0;
	    if (index == 0)
	    {
	        if (this.outPriority)
	        {
	            return;
	        }
	        bufBeltId = this.output0;
	        this.output0 = this.output1;
	        this.output1 = this.output2;
	        this.output2 = this.output3;
	        this.output3 = bufBeltId;
	    }
	    else if (index == 1)
	    {
	        bufBeltId = this.output1;
	        this.output1 = this.output2;
	        this.output2 = this.output3;
	        this.output3 = bufBeltId;
	    }
	    else if (index == 2)
	    {
	        bufBeltId = this.output2;
	        this.output2 = this.output3;
	        this.output3 = bufBeltId;
	    }
	    this.OutputReorder();
	}

	/// <summary>
	/// Packs the output list in the same way that InputReorder packs the input list.
	/// </summary>
	public void OutputReorder()
	{
	    if (this.output0 == 0)
	    {
	        if (this.output1 != 0)
	        {
	            this.output0 = this.output1;
	            this.output1 = this.output2;
	            this.output2 = this.output3;
	            this.output3 = 0;
	        }
	        else
	        {
	            if (this.output2 != 0)
	            {
	                this.output0 = this.output2;
	                this.output1 = this.output3;
	                this.output2 = 0;
	                this.output3 = 0;
	                return;
	            }
	            if (this.output3 != 0)
	            {
	                this.output0 = this.output3;
	                this.output1 = 0;
	                this.output2 = 0;
	                this.output3 = 0;
	                return;
	            }
	            return;
	        }
	    }
	    if (this.output1 == 0)
	    {
	        if (this.output2 != 0)
	        {
	            this.output1 = this.output2;
	            this.output2 = this.output3;
	            this.output3 = 0;
	        }
	        else if (this.output3 != 0)
	        {
	            this.output1 = this.output3;
	            this.output2 = 0;
	            this.output3 = 0;
	        }
	        return;
	    }
	    if (this.output2 == 0)
	    {
	        this.output2 = this.output3;
	        this.output3 = 0;
	    }
	}

	public int id;
	public int entityId;
	/// <summary>
	/// Belt ids for the four slots, read and changed by slot number 0 to 3; 0 means the slot is
	/// empty.
	/// </summary>
	public int beltA;
	public int beltB;
	public int beltC;
	public int beltD;
	/// <summary>
	/// Input belt ids, packed at the front. Index 0 is the place held by a priority input.
	/// </summary>
	public int input0;
	public int input1;
	public int input2;
	public int input3;
	/// <summary>
	/// Output belt ids, packed at the front. Index 0 is the place held by a priority output.
	/// </summary>
	public int output0;
	public int output1;
	public int output2;
	public int output3;
	/// <summary>
	/// Set together with outPriority in SetPriority and reset to 0 whenever output priority is
	/// removed.
	/// </summary>
	public int outFilter;
	public bool inPriority;
	public bool outPriority;
}
