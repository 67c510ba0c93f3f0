/*
 * Keeps a pooled AudioSource alive for each planet audio record near the listener, and answers
 * area queries by object type. The planet's 600 audio chunks are shared with PlanetAudio, and
 * chunks near a point are found by hashing sample positions around it. GameTick clears every
 * object's live flag, and Update re-marks the objects that are still in range before deleting the
 * rest, so that order matters. The query methods reuse the same active-chunk scratch list as the
 * listener pass. Each pass resets the count before marking, so the last pass to run owns the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NearAudioLogic
{
	public PlanetData planet { get; private set; }

	/// <summary>
	/// Must be called before any other member. The chunk array is the planet audio's own array, not
	/// a copy, so records added through PlanetAudio are seen here at once.
	/// </summary>
	public void Init(PlanetData _planet)
	{
		this.planet = _planet;
		this.auChunks = this.planet.audio.auChunks;
		// Sized to the 600 chunk hashes. MarkActivePos never stores a hash twice, so each pass
		// marks at most its 33 or 17 sample points.
		this.activeAuHashes = new int[600];
		this.activeAuHashCount = 0;
		this.audioObjs = new Dictionary<int, AudioObject>();
	}

	public void Free()
	{
		// After this, audioObjs is null, so Update, GameTick and the queries that touch it will
		// throw until Init runs again.
		this.activeAuHashes = null;
		this.activeAuHashCount = 0;
		this.audioObjs.Clear();
		this.audioObjs = null;
	}

	/// <summary>
	/// Clears every live flag and then deletes every object with a false flag, which removes all of
	/// them. The listener pass then recreates only the records still in range, so this is a full
	/// rebuild.
	/// </summary>
	public void RefreshAudiosOnArrayChange()
	{
		this.RefreshAudiosLive();
		this.DeleteDeadAudios();
		this.UpdateListenerPosNear();
	}

	/// <summary>
	/// Only clears flags. An object survives the next DeleteDeadAudios only if
	/// UpdateListenerPosNear marks it again first.
	/// </summary>
	private void RefreshAudiosLive()
	{
		foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
		{
			keyValuePair.Value.live = false;
		}
	}

	/// <summary>
	/// Dead keys are gathered first, because a Dictionary cannot be changed while it is being
	/// enumerated.
	/// </summary>
	private void DeleteDeadAudios()
	{
		this._delList.Clear();
		foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
		{
			if (!keyValuePair.Value.live)
			{
				this._delList.Add(keyValuePair.Key);
			}
		}
		foreach (int num in this._delList)
		{
			// The AudioSource goes back to AudioPool before the entry is dropped, which balances
			// the TakeAudio in the AudioObject constructor.
			AudioPool.PutAudio(this.audioObjs[num].ausrc);
			this.audioObjs[num].ausrc = null;
			this.audioObjs.Remove(num);
		}
		this._delList.Clear();
	}

	/// <summary>
	/// A linear scan over the live objects. Real ids are never 0 because pool index 0 is skipped,
	/// so 0 safely means "not found".
	/// </summary>
	public int FindAudioId(AudioSource ausrc)
	{
		foreach (KeyValuePair<int, AudioObject> keyValuePair in this.audioObjs)
		{
			if (keyValuePair.Value.ausrc == ausrc)
			{
				return keyValuePair.Value.id;
			}
		}
		return 0;
	}

	/// <summary>
	/// A position at the origin hashes to -1 and is ignored. A duplicate hash is ignored too, which
	/// keeps each chunk in the list once.
	/// </summary>
	private void MarkActivePos(Vector3 pos)
	{
		int num = PlanetAudio.HashAuBlock(pos);
		if (num == -1)
		{
			return;
		}
		for (int i = 0; i < this.activeAuHashCount; i++)
		{
			if (this.activeAuHashes[i] == num)
			{
				return;
			}
		}
		int[] array = this.activeAuHashes;
		int num2 = this.activeAuHashCount;
		this.activeAuHashCount = num2 + 1;
		array[num2] = num;
	}

	/// <summary>
	/// Objects that Update does not re-mark before its DeleteDeadAudios call are released.
	/// </summary>
	public void GameTick()
	{
		this.RefreshAudiosLive();
	}

	/// <summary>
	/// The listener pass only runs while this planet is the local one. On any other planet, every
	/// object cleared by GameTick is deleted here.
	/// </summary>
	public void Update()
	{
		if (GameMain.localPlanet == this.planet)
		{
			this.UpdateListenerPosNear();
		}
		this.DeleteDeadAudios();
	}

	/// <summary>
	/// Builds a tangent frame at the listener, with normalized2 across the world up axis and
	/// normalized3 along the surface. Unity returns a zero vector when the cross product is too
	/// short to normalize, so the 0.25 check catches a listener on the polar axis and falls back to
	/// fixed world axes.
	/// </summary>
	private void UpdateListenerPosNear()
	{
		Transform listenerTransform = VFListener.listenerTransform;
		Vector3 position = listenerTransform.position;
		Vector3 normalized = position.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 normalized3;
		if (normalized2.sqrMagnitude < 0.25f)
		{
			normalized2 = Vector3.right;
			normalized3 = Vector3.forward;
		}
		else
		{
			normalized3 = Vector3.Cross(normalized2, normalized).normalized;
		}
		// Offsets of 12, 24, 36 and 48 units along both tangents. For each ring, the eight points
		// below are the four axis points and the four corners of a square, so 33 positions are
		// sampled in all.
		Vector3 vector = normalized3 * 12f;
		Vector3 vector2 = normalized2 * 12f;
		Vector3 vector3 = vector * 2f;
		Vector3 vector4 = vector2 * 2f;
		Vector3 vector5 = vector * 3f;
		Vector3 vector6 = vector2 * 3f;
		Vector3 vector7 = vector * 4f;
		Vector3 vector8 = vector2 * 4f;
		// Resets the shared list. Any hashes left by an earlier area query are discarded here.
		this.activeAuHashCount = 0;

        this.MarkActivePos(position);
		this.MarkActivePos(position + vector2);
		this.MarkActivePos(position - vector2);
		this.MarkActivePos(position + vector);
		this.MarkActivePos(position - vector);
		this.MarkActivePos(position + vector2 + vector);
		this.MarkActivePos(position - vector2 + vector);
		this.MarkActivePos(position + vector2 - vector);
		this.MarkActivePos(position - vector2 - vector);
		this.MarkActivePos(position + vector4);
		this.MarkActivePos(position - vector4);
		this.MarkActivePos(position + vector3);
		this.MarkActivePos(position - vector3);
		this.MarkActivePos(position + vector4 + vector3);
		this.MarkActivePos(position - vector4 + vector3);
		this.MarkActivePos(position + vector4 - vector3);
		this.MarkActivePos(position - vector4 - vector3);
		this.MarkActivePos(position + vector6);
		this.MarkActivePos(position - vector6);
		this.MarkActivePos(position + vector5);
		this.MarkActivePos(position - vector5);
		this.MarkActivePos(position + vector6 + vector5);
		this.MarkActivePos(position - vector6 + vector5);
		this.MarkActivePos(position + vector6 - vector5);
		this.MarkActivePos(position - vector6 - vector5);
		this.MarkActivePos(position + vector8);
		this.MarkActivePos(position - vector8);
		this.MarkActivePos(position + vector7);
		this.MarkActivePos(position - vector7);
		this.MarkActivePos(position + vector8 + vector7);
		this.MarkActivePos(position - vector8 + vector7);
		this.MarkActivePos(position + vector8 - vector7);
		this.MarkActivePos(position - vector8 - vector7);

        if (this.activeAuHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeAuHashCount; i++)
		{
			int num = this.activeAuHashes[i];
			AudioData[] audioPool = this.auChunks[num].audioPool;
			// Slot 0 of each pool is skipped, and so are slots at or past cursor or with idType 0.
			for (int j = 1; j < this.auChunks[num].cursor; j++)
			{
				if (audioPool[j].idType != 0)
				{
					// radius1 is compared in hundredths. radius1 3000 reaches 30 units, and the
					// squared test is distance² ≤ radius1² × 0.0001.
					if ((audioPool[j].pos - position).sqrMagnitude <= audioPool[j].radius1 * audioPool[j].radius1 * 0.0001f)
					{
						// The key uses the same packing as PlanetAudio ids: chunk hash in the high
						// bits and slot in the low 20 bits. For example, chunk 213 and slot 5 give
						// 223346693.
						int num2 = num << 20 | j;
						if (this.audioObjs.ContainsKey(num2))
						{
							this.audioObjs[num2].live = true;
						}
						else
						{
							// A new object starts live and takes an AudioSource from the pool in
							// its constructor.
							this.audioObjs[num2] = new AudioObject(num2, audioPool[j]);
						}
					}
				}
			}
		}
	}

	public NearAudioLogic()
	{
        // The deletion buffer is created once and reused by every DeleteDeadAudios call.
        this._delList = new List<int>(100);
	}

	/// <summary>
	/// Fills entityIds with the objIds of Entity audio records whose reach touches the circle, and
	/// returns how many it wrote. A null array returns 0. The array is zeroed first, and writing
	/// past its end throws IndexOutOfRangeException, so the caller sizes it.
	/// </summary>
	public int GetEntitiesInAreaNonAlloc(Vector3 center, float areaRadius, int[] entityIds)
	{
		if (entityIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(entityIds, 0, entityIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 normalized3;
		if (normalized2.sqrMagnitude < 0.25f)
		{
			normalized2 = Vector3.right;
			normalized3 = Vector3.forward;
		}
		else
		{
			normalized3 = Vector3.Cross(normalized2, normalized).normalized;
		}
		// The sample rings sit at areaRadius + 25 and twice that along each tangent, giving 17
		// points. With areaRadius 10 they are 35 and 70 units out.
		normalized2 *= areaRadius + 25f;
		normalized3 *= areaRadius + 25f;
		Vector3 vector = normalized2 * 2f;
		Vector3 vector2 = normalized3 * 2f;
		this.activeAuHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + normalized2);
		this.MarkActivePos(center - normalized2);
		this.MarkActivePos(center + normalized3);
		this.MarkActivePos(center - normalized3);
		this.MarkActivePos(center + normalized2 + normalized3);
		this.MarkActivePos(center - normalized2 + normalized3);
		this.MarkActivePos(center + normalized2 - normalized3);
		this.MarkActivePos(center - normalized2 - normalized3);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		if (this.activeAuHashCount > 0)
		{
			for (int i = 0; i < this.activeAuHashCount; i++)
			{
				int num2 = this.activeAuHashes[i];
				AudioData[] audioPool = this.auChunks[num2].audioPool;
				for (int j = 1; j < this.auChunks[num2].cursor; j++)
				{
					if (audioPool[j].idType != 0)
					{
						if (audioPool[j].objType == EObjectType.Entity)
						{
							// A record counts if its centre lies within areaRadius plus its own
							// reach in hundredths. areaRadius 10 and radius1 500 accept records up
							// to 15 units from center.
							float num3 = areaRadius + audioPool[j].radius1 * 0.01f;
							if (!((audioPool[j].pos - center).sqrMagnitude > num3 * num3))
							{
								entityIds[num++] = audioPool[j].objId;
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Same search as GetEntitiesInAreaNonAlloc, but keeps only Vegetable records and writes their
	/// objIds into vegeIds.
	/// </summary>
	public int GetVegetablesInAreaNonAlloc(Vector3 center, float areaRadius, int[] vegeIds)
	{
		if (vegeIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(vegeIds, 0, vegeIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 normalized3;
		if (normalized2.sqrMagnitude < 0.25f)
		{
			normalized2 = Vector3.right;
			normalized3 = Vector3.forward;
		}
		else
		{
			normalized3 = Vector3.Cross(normalized2, normalized).normalized;
		}
		normalized2 *= areaRadius + 25f;
		normalized3 *= areaRadius + 25f;
		Vector3 vector = normalized2 * 2f;
		Vector3 vector2 = normalized3 * 2f;
		this.activeAuHashCount = 0;

        this.MarkActivePos(center);
		this.MarkActivePos(center + normalized2);
		this.MarkActivePos(center - normalized2);
		this.MarkActivePos(center + normalized3);
		this.MarkActivePos(center - normalized3);
		this.MarkActivePos(center + normalized2 + normalized3);
		this.MarkActivePos(center - normalized2 + normalized3);
		this.MarkActivePos(center + normalized2 - normalized3);
		this.MarkActivePos(center - normalized2 - normalized3);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);

        if (this.activeAuHashCount > 0)
		{
			for (int i = 0; i < this.activeAuHashCount; i++)
			{
				int num2 = this.activeAuHashes[i];
				AudioData[] audioPool = this.auChunks[num2].audioPool;
				for (int j = 1; j < this.auChunks[num2].cursor; j++)
				{
					if (audioPool[j].idType != 0)
					{
						if (audioPool[j].objType == EObjectType.Vegetable)
						{
							float num3 = areaRadius + audioPool[j].radius1 * 0.01f;
							if (!((audioPool[j].pos - center).sqrMagnitude > num3 * num3))
							{
								vegeIds[num++] = audioPool[j].objId;
							}
						}
					}
				}
			}
		}

		return num;
	}

	/// <summary>
	/// Same search as GetEntitiesInAreaNonAlloc, but keeps only Vein records and writes their
	/// objIds into veinIds.
	/// </summary>
	public int GetVeinsInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds)
	{
		if (veinIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(veinIds, 0, veinIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 normalized3;
		if (normalized2.sqrMagnitude < 0.25f)
		{
			normalized2 = Vector3.right;
			normalized3 = Vector3.forward;
		}
		else
		{
			normalized3 = Vector3.Cross(normalized2, normalized).normalized;
		}
		normalized2 *= areaRadius + 25f;
		normalized3 *= areaRadius + 25f;
		Vector3 vector = normalized2 * 2f;
		Vector3 vector2 = normalized3 * 2f;
		this.activeAuHashCount = 0;

        this.MarkActivePos(center);
		this.MarkActivePos(center + normalized2);
		this.MarkActivePos(center - normalized2);
		this.MarkActivePos(center + normalized3);
		this.MarkActivePos(center - normalized3);
		this.MarkActivePos(center + normalized2 + normalized3);
		this.MarkActivePos(center - normalized2 + normalized3);
		this.MarkActivePos(center + normalized2 - normalized3);
		this.MarkActivePos(center - normalized2 - normalized3);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		if (this.activeAuHashCount > 0)
		{
			for (int i = 0; i < this.activeAuHashCount; i++)
			{
				int num2 = this.activeAuHashes[i];
				AudioData[] audioPool = this.auChunks[num2].audioPool;
				for (int j = 1; j < this.auChunks[num2].cursor; j++)
				{
					if (audioPool[j].idType != 0)
					{
						if (audioPool[j].objType == EObjectType.Vein)
						{
							float num3 = areaRadius + audioPool[j].radius1 * 0.01f;
							if (!((audioPool[j].pos - center).sqrMagnitude > num3 * num3))
							{
								veinIds[num++] = audioPool[j].objId;
							}
						}
					}
				}
			}
		}
		return num;
	}

    /// <summary>
    /// Same search as GetEntitiesInAreaNonAlloc, but keeps only Prebuild records and writes their
    /// objIds into prebuildIds.
    /// </summary>
    public int GetPrebuildsInAreaNonAlloc(Vector3 center, float areaRadius, int[] prebuildIds)
    {
        if (prebuildIds == null)
        {
            return 0;
        }
        int num = 0;
        Array.Clear(prebuildIds, 0, prebuildIds.Length);
        Vector3 normalized = center.normalized;
        Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
        Vector3 normalized3;
        if (normalized2.sqrMagnitude < 0.25f)
        {
            normalized2 = Vector3.right;
            normalized3 = Vector3.forward;
        }
        else
        {
            normalized3 = Vector3.Cross(normalized2, normalized).normalized;
        }
        normalized2 *= areaRadius + 25f;
        normalized3 *= areaRadius + 25f;
        Vector3 vector = normalized2 * 2f;
        Vector3 vector2 = normalized3 * 2f;
        this.activeAuHashCount = 0;

        this.MarkActivePos(center);
        this.MarkActivePos(center + normalized2);
        this.MarkActivePos(center - normalized2);
        this.MarkActivePos(center + normalized3);
        this.MarkActivePos(center - normalized3);
        this.MarkActivePos(center + normalized2 + normalized3);
        this.MarkActivePos(center - normalized2 + normalized3);
        this.MarkActivePos(center + normalized2 - normalized3);
        this.MarkActivePos(center - normalized2 - normalized3);
        this.MarkActivePos(center + vector);
        this.MarkActivePos(center - vector);
        this.MarkActivePos(center + vector2);
        this.MarkActivePos(center - vector2);
        this.MarkActivePos(center + vector + vector2);
        this.MarkActivePos(center - vector + vector2);
        this.MarkActivePos(center + vector - vector2);
        this.MarkActivePos(center - vector - vector2);
        if (this.activeAuHashCount > 0)
        {
            for (int i = 0; i < this.activeAuHashCount; i++)
            {
                int num2 = this.activeAuHashes[i];
                AudioData[] audioPool = this.auChunks[num2].audioPool;
                for (int j = 1; j < this.auChunks[num2].cursor; j++)
                {
                    if (audioPool[j].idType != 0)
                    {
                        if (audioPool[j].objType == EObjectType.Prebuild)
                        {
                            float num3 = areaRadius + audioPool[j].radius1 * 0.01f;
                            if (!((audioPool[j].pos - center).sqrMagnitude > num3 * num3))
                            {
                                prebuildIds[num++] = audioPool[j].objId;
                            }
                        }
                    }
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Collects both Entity and Prebuild records in a single array, and tells them apart by sign.
    /// </summary>
    public int GetBuildingsInAreaNonAlloc(Vector3 center, float areaRadius, int[] buildingIds)
	{
		if (buildingIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(buildingIds, 0, buildingIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 normalized2 = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 normalized3;
		if (normalized2.sqrMagnitude < 0.25f)
		{
			normalized2 = Vector3.right;
			normalized3 = Vector3.forward;
		}
		else
		{
			normalized3 = Vector3.Cross(normalized2, normalized).normalized;
		}
		normalized2 *= areaRadius + 25f;
		normalized3 *= areaRadius + 25f;
		Vector3 vector = normalized2 * 2f;
		Vector3 vector2 = normalized3 * 2f;
		this.activeAuHashCount = 0;

        this.MarkActivePos(center);
		this.MarkActivePos(center + normalized2);
		this.MarkActivePos(center - normalized2);
		this.MarkActivePos(center + normalized3);
		this.MarkActivePos(center - normalized3);
		this.MarkActivePos(center + normalized2 + normalized3);
		this.MarkActivePos(center - normalized2 + normalized3);
		this.MarkActivePos(center + normalized2 - normalized3);
		this.MarkActivePos(center - normalized2 - normalized3);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		if (this.activeAuHashCount > 0)
		{
			for (int i = 0; i < this.activeAuHashCount; i++)
			{
				int num2 = this.activeAuHashes[i];
				AudioData[] audioPool = this.auChunks[num2].audioPool;
				for (int j = 1; j < this.auChunks[num2].cursor; j++)
				{
					if (audioPool[j].idType != 0)
					{
						if (audioPool[j].objType == EObjectType.Entity || audioPool[j].objType == EObjectType.Prebuild)
						{
							float num3 = areaRadius + audioPool[j].radius1 * 0.01f;
							if (!((audioPool[j].pos - center).sqrMagnitude > num3 * num3))
							{
								// Entity ids are stored as they are, and prebuild ids are negated,
								// so a prebuild with objId 7 appears as -7.
								buildingIds[num++] = ((audioPool[j].objType == EObjectType.Entity) ? audioPool[j].objId : (-audioPool[j].objId));
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// The same array as planet.audio.auChunks, shared rather than owned.
	/// </summary>
	private AudioContainer[] auChunks;

	private int[] activeAuHashes;

	private int activeAuHashCount;

	/// <summary>
	/// Maps packed audio ids to the pooled sources currently kept for them. PlanetAudio.Update
	/// reads this map directly.
	/// </summary>
	public Dictionary<int, AudioObject> audioObjs;

	private List<int> _delList;
}
