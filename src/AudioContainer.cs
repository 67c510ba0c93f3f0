/*
 * Keeps a growable array of AudioData slots addressed by integer id; id 0 is never handed out
 * because cursor starts at 1. Freed ids go into a ring buffer in recycleIds and are reused first.
 * Only when the ring is empty does AddAudioData take the fresh slot at cursor, doubling the arrays
 * when cursor reaches capacity.
 */
using System;
using UnityEngine;

public class AudioContainer
{
    public AudioData[] audioPool;

    private int[] recycleIds;

    private int recycleBegin;

    private int recycleEnd;

    /// <summary>
    /// Must stay a power of two: ring positions are masked with poolCapacity - 1 rather than taken
    /// modulo.
    /// </summary>
    private int poolCapacity = 128;

    public int cursor = 1;

    public AudioContainer()
    {
        this.audioPool = new AudioData[this.poolCapacity];
        this.recycleIds = new int[this.poolCapacity];
    }

    public void Free()
    {
        this.audioPool = null;
        this.recycleIds = null;
        this.cursor = 1;
        this.recycleBegin = 0;
        this.recycleEnd = 0;
    }

    public int AddAudioData(AudioData coll)
    {
        int num = this.recycleEnd - this.recycleBegin;
        if (num > 0)
        {
            // Subtraction binds tighter than &, so this is recycleBegin & (poolCapacity - 1); with
            // capacity 128 and recycleBegin 130, the position is 2.
            int num2 = this.recycleBegin & this.poolCapacity - 1;
            this.audioPool[this.recycleIds[num2]] = coll;
            this.recycleBegin++;
            // An emptied ring resets to 0. Otherwise, when recycleBegin reaches capacity, both
            // ends shift down by capacity, so their difference, the number of waiting ids, stays
            // the same.
            if (this.recycleBegin == this.recycleEnd)
            {
                this.recycleBegin = (this.recycleEnd = 0);
            }
            else if (this.recycleBegin == this.poolCapacity)
            {
                this.recycleBegin -= this.poolCapacity;
                this.recycleEnd -= this.poolCapacity;
            }
            return this.recycleIds[num2];
        }
        // This path runs only with an empty ring, so an Expand2x triggered from here never has
        // pending recycled ids to carry over.
        this.recycleEnd = (this.recycleBegin = 0);
        this.audioPool[this.cursor++] = coll;
        if (this.cursor == this.poolCapacity)
        {
            this.Expand2x();
        }
        return this.cursor - 1;
    }

    public int AddAudioData(int _objId, EObjectType _objType, Vector3 _pos, PrefabDesc _pdesc)
    {
        int num = this.recycleEnd - this.recycleBegin;
        if (num > 0)
        {
            int num2 = this.recycleBegin & this.poolCapacity - 1;
            int recycledId = this.recycleIds[num2];
            // This overload fills the recycled slot in place with BindToObject, while the first
            // overload overwrites the slot with a whole struct.
            this.audioPool[recycledId].BindToObject(_objId, _objType, _pos, _pdesc);
            this.recycleBegin++;
            if (this.recycleBegin == this.recycleEnd)
            {
                this.recycleBegin = (this.recycleEnd = 0);
            }
            else if (this.recycleBegin == this.poolCapacity)
            {
                this.recycleBegin -= this.poolCapacity;
                this.recycleEnd -= this.poolCapacity;
            }
            return recycledId;
        }
        this.recycleEnd = 0;
        this.recycleBegin = 0;
        int newId = this.cursor++;
        this.audioPool[newId].BindToObject(_objId, _objType, _pos, _pdesc);
        if (this.cursor == this.poolCapacity)
        {
            this.Expand2x();
        }
        return newId;
    }

    public void RemoveAudioData(int index)
    {
        // idType 0 marks a free slot, so removing an already empty id does nothing and the id is
        // not queued twice.
        if (this.audioPool[index].idType != 0)
        {
            this.audioPool[index].SetEmpty();
            int num = this.recycleEnd & this.poolCapacity - 1;
            this.recycleIds[num] = index;
            this.recycleEnd++;
        }
    }

    public void Expand2x()
    {
        int newCapacity = this.poolCapacity << 1;
        AudioData[] array = this.audioPool;
        this.audioPool = new AudioData[newCapacity];
        // recycleIds is replaced without copying; when growth comes from AddAudioData the ring is
        // empty at this point.
        this.recycleIds = new int[newCapacity];
        Array.Copy(array, this.audioPool, this.poolCapacity);
        this.poolCapacity = newCapacity;
        array = null;
    }
}
