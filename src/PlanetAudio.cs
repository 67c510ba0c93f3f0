/*
 * Indexes a planet's audio records in 600 chunks, one per cell of a cube map of 6 faces with 10×10
 * cells each. Ids pack the chunk hash above a 20-bit slot index. NearAudioLogic turns the records
 * near the listener into pooled AudioSources, and Update then sets each entity sound's clip,
 * playback, volume and pitch from its machine's animation power and state. GameTick and Update are
 * expected to alternate so that live flags are cleared and re-marked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioObject
{
	/// <summary>
	/// Takes its AudioSource from AudioPool. NearAudioLogic.DeleteDeadAudios returns the source and
	/// nulls it.
	/// </summary>
	public AudioObject(int _id, AudioData _cdata)
	{
		this.id = _id;
		this.live = true;
		this.ausrc = AudioPool.TakeAudio(_cdata);
	}

    public int id;
	public bool live;
	public AudioSource ausrc;
}

public class PlanetAudio
{
	public PlanetData planet { get; private set; }

	public PlanetAudio(PlanetData _planet)
	{
		this.planet = _planet;
		this.auChunks = null;
	}

	public void Init()
	{
		// 600 = 6 faces × kAuBlockPerFace, one container per possible HashAuBlock value.
		this.auChunks = new AudioContainer[600];
		for (int i = 0; i < 600; i++)
		{
			this.auChunks[i] = new AudioContainer();
		}
		this.nearAudioLogic = new NearAudioLogic();
		this.nearAudioLogic.Init(this.planet);
		// Per-clip counters indexed by clip0, so clip ids must stay below 4096.
		this.audioCounts = new int[4096];
	}

	public void Free()
	{
		for (int i = 0; i < 600; i++)
		{
			this.auChunks[i].Free();
			this.auChunks[i] = null;
		}
		this.auChunks = null;
		if (this.nearAudioLogic != null)
		{
			this.nearAudioLogic.Free();
			this.nearAudioLogic = null;
		}
		this.audioCounts = null;
	}

	/// <summary>
	/// Returns -1 for a position at the origin. Otherwise the chunk hash goes in the high bits and
	/// the container's slot in the low 20 bits; chunk 213 with slot 5 gives 223346693.
	/// </summary>
	public int AddAudioData(AudioData au)
	{
		int num = PlanetAudio.HashAuBlock(au.pos);
		if (num < 0)
		{
			return -1;
		}
		return num << 20 | this.auChunks[num].AddAudioData(au);
	}

	public int AddAudioData(int _objId, EObjectType _objType, Vector3 _pos, PrefabDesc _pdesc)
	{
		int num = PlanetAudio.HashAuBlock(_pos);
		if (num < 0)
		{
			return -1;
		}
		return num << 20 | this.auChunks[num].AddAudioData(_objId, _objType, _pos, _pdesc);
	}

	public void RemoveAudioData(int auId)
	{
		int num = auId >> 20;
		// 1048575 is 2^20 − 1 and keeps the slot part of the id.
		auId &= 1048575;
		this.auChunks[num].RemoveAudioData(auId);
	}

	public AudioData GetAudioData(int auId)
	{
		int num = auId >> 20;
		auId &= 1048575;
		return this.auChunks[num].audioPool[auId];
	}

	public bool GetAudioData(AudioSource ausrc, out AudioData au)
	{
		// Only sources currently kept near the listener can be resolved. Any other source returns
		// false with a default record.
		int num = this.nearAudioLogic.FindAudioId(ausrc);
		if (num <= 0)
		{
			au = default(AudioData);
			return false;
		}
		int num2 = num >> 20;
		num &= 1048575;
		au = this.auChunks[num2].audioPool[num];
		return true;
	}

    /// <summary>
    /// Projects pos onto a cube. The largest absolute axis picks the face (+x 0, −x 1, +y 2, −y 3,
    /// +z 4, −z 5), with ties going to x, then y. The other two components, divided by that
    /// magnitude, lie in [-1, 1] and map to cells 0–9. Using 0.9999 instead of 1 keeps a value of 1
    /// in cell 9. For example, (0, 100, 50) gives face 2, z cell 7 and x cell 4.
    /// </summary>
    public static IntVector3 AuBlockIPos(Vector3 pos)
    {
        if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
        {
            return IntVector3.minusone;
        }
        float single0 = pos.x > 0f ? pos.x : -pos.x;
        float single1 = pos.y > 0f ? pos.y : -pos.y;
        float single2 = pos.z > 0f ? pos.z : -pos.z;
        if (single0 >= single1 && single0 >= single2)
        {
            pos.x /= single0;
            pos.y /= single0;
            pos.z /= single0;
            return new IntVector3(pos.x > 0f ? 0 : 1, (int)((pos.y + 0.9999f) * 0.5f * 10f), (int)((pos.z + 0.9999f) * 0.5f * 10f));
        }
        if (single1 >= single0 && single1 >= single2)
        {
            pos.x /= single1;
            pos.y /= single1;
            pos.z /= single1;
            return new IntVector3(pos.y > 0f ? 2 : 3, (int)((pos.z + 0.9999f) * 0.5f * 10f), (int)((pos.x + 0.9999f) * 0.5f * 10f));
        }
        pos.x /= single2;
        pos.y /= single2;
        pos.z /= single2;
        return new IntVector3(pos.z > 0f ? 4 : 5, (int)((pos.x + 0.9999f) * 0.5f * 10f), (int)((pos.y + 0.9999f) * 0.5f * 10f));
    }

    /// <summary>
    /// The same (0, 100, 50) example hashes to 2×100 + 7×10 + 4 = 274, within 0..599.
    /// </summary>
    public static int IPosToHash(IntVector3 ipos)
    {
        return ipos.x * kAuBlockPerFace + ipos.y * kAuBlockPerAxis + ipos.z;
    }

    /// <summary>
    /// Computes the same value as IPosToHash(AuBlockIPos(pos)) inline, except that the origin
    /// returns -1.
    /// </summary>
    public static int HashAuBlock(Vector3 pos)
	{
		if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
		{
			return -1;
		}
		float num = (pos.x > 0f) ? pos.x : (-pos.x);
		float num2 = (pos.y > 0f) ? pos.y : (-pos.y);
		float num3 = (pos.z > 0f) ? pos.z : (-pos.z);
		if (num >= num2 && num >= num3)
		{
			pos.x /= num;
			pos.y /= num;
			pos.z /= num;
			return ((pos.x > 0f) ? 0 : 1) * 100 + (int)((pos.y + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.z + 0.9999f) * 0.5f * 10f);
		}
		if (num2 >= num && num2 >= num3)
		{
			pos.x /= num2;
			pos.y /= num2;
			pos.z /= num2;
			return ((pos.y > 0f) ? 2 : 3) * 100 + (int)((pos.z + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.x + 0.9999f) * 0.5f * 10f);
		}
		pos.x /= num3;
		pos.y /= num3;
		pos.z /= num3;
		return ((pos.z > 0f) ? 4 : 5) * 100 + (int)((pos.x + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.y + 0.9999f) * 0.5f * 10f);
	}

	public void Update()
	{
		// Runs first so that sources dropped this frame are no longer iterated. The per-clip
		// counts are then rebuilt from zero.
		this.nearAudioLogic.Update();
		Array.Clear(this.audioCounts, 0, this.audioCounts.Length);
		if (this.planet.factoryLoaded)
		{
			Dictionary<int, AudioObject> audioObjs = this.nearAudioLogic.audioObjs;
			AnimData[] entityAnimPool = this.planet.factory.entityAnimPool;
			Vector3 position = VFListener.listenerTransform.position;
			this.systemVolume = DSPGame.globalOption.audioVolume * DSPGame.globalOption.soundVolume;
			float num = 0f;
			foreach (KeyValuePair<int, AudioObject> keyValuePair in audioObjs)
			{
				AudioData audioData = this.GetAudioData(keyValuePair.Key);
				AudioSource ausrc = keyValuePair.Value.ausrc;
				float magnitude = (position - audioData.pos).magnitude;
				// Steps a phase value by 0.1491 and wraps it into [0, 1), so consecutive sources
				// get different start offsets into their clips.
				num += 0.1491f;
				if (num >= 1f)
				{
					num -= 1f;
				}
				if (audioData.objType == EObjectType.Entity)
				{
					this.SetEntityAudioRuntimeParams(ausrc, audioData, magnitude, num, entityAnimPool);
				}
			}
		}
	}

	public void GameTick()
	{
		this.nearAudioLogic.GameTick();
	}

	public void RefreshAudios()
	{
		if (GameMain.localPlanet == this.planet)
		{
			this.nearAudioLogic.RefreshAudiosOnArrayChange();
		}
	}

	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
		this.RefreshAudios();
	}

	/// <summary>
	/// Logic 1 and 11 require power &gt; 0.1 and a nonzero state, while 2 and 12 only need power
	/// &gt; 0.001. Sources of types 1 and 2 start at a phase of rand × clip length; types 11 and 12
	/// start at Time.time wrapped to the clip length, which keeps them in step with each other. Any
	/// other logic value leaves clip and playback alone and only tweens the volume.
	/// </summary>
	private void SetEntityAudioRuntimeParams(AudioSource ausrc, AudioData au, float dist, float rand, AnimData[] animPool)
	{
		float num = 0f;
		float pitch = 1f;
		num = au.GetVolume(dist) * this.systemVolume;
		pitch = 1f;
		int logic = au.logic;
		bool flag = num > 0.001f;
		if (logic != 1)
		{
			if (logic != 2)
			{
				if (logic != 11)
				{
					if (logic == 12)
					{
						bool flag2 = animPool[au.objId].power > 0.001f;
						bool flag3 = flag && flag2;
						ausrc.loop = true;
						ausrc.clip = AudioData.audioClipById[(int)au.clip0];
						flag3 = (flag3 && ausrc.clip != null);
						if (flag3)
						{
                            // Counts every active source of this clip in this frame, including
                            // ones already playing. A stopped source starts only if it is within
                            // the first three counted, which caps how many sources of one clip can
                            // start.
                            this.audioCounts[(int)au.clip0]++;
                        }
						if (flag3 && !ausrc.isPlaying)
						{
							if (this.audioCounts[(int)au.clip0] <= 3)
							{
								ausrc.time = Mathf.Repeat(Time.time, ausrc.clip.length);
								// Starting at volume 0 lets the tween below fade the source in.
								ausrc.volume = 0f;
								ausrc.Play();
							}
						}
						else if (!flag3)
						{
							// A source that is inactive, silent or missing a clip gets a zero
							// target, so it fades out.
							num = 0f;
						}
					}
				}
				else
				{
					bool flag4 = animPool[au.objId].power > 0.1f && animPool[au.objId].state > 0U;
					bool flag5 = flag && flag4;
					ausrc.loop = true;
					ausrc.clip = AudioData.audioClipById[(int)au.clip0];
					flag5 = (flag5 && ausrc.clip != null);
					if (flag5)
					{
						this.audioCounts[(int)au.clip0]++;
					}
					if (flag5 && !ausrc.isPlaying)
					{
						if (this.audioCounts[(int)au.clip0] <= 3)
						{
							ausrc.time = Mathf.Repeat(Time.time, ausrc.clip.length);
							ausrc.volume = 0f;
							ausrc.Play();
						}
					}
					else if (!flag5)
					{
						num = 0f;
					}
				}
			}
			else
			{
				bool flag6 = animPool[au.objId].power > 0.001f;
				bool flag7 = flag && flag6;
				ausrc.loop = true;
				ausrc.clip = AudioData.audioClipById[(int)au.clip0];
				flag7 = (flag7 && ausrc.clip != null);
				if (flag7)
				{
					this.audioCounts[(int)au.clip0]++;
				}
				if (flag7 && !ausrc.isPlaying)
				{
					if (this.audioCounts[(int)au.clip0] <= 3)
					{
						ausrc.time = rand * ausrc.clip.length;
						ausrc.volume = 0f;
						ausrc.Play();
					}
				}
				else if (!flag7)
				{
					num = 0f;
				}
			}
		}
		else
		{
			bool flag8 = animPool[au.objId].power > 0.1f && animPool[au.objId].state > 0U;
			bool flag9 = flag && flag8;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[(int)au.clip0];
			flag9 = (flag9 && ausrc.clip != null);
			if (flag9)
			{
				this.audioCounts[(int)au.clip0]++;
			}
			if (flag9 && !ausrc.isPlaying)
			{
				if (this.audioCounts[(int)au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag9)
			{
				num = 0f;
			}
		}
		// Moves toward the target volume at tween rate 20. Once the volume falls below 0.001, a
		// playing source is stopped.
		ausrc.volume = Lerp.Tween(ausrc.volume, num, 20f);
		if (ausrc.volume < 0.001f && ausrc.isPlaying)
		{
			ausrc.Stop();
		}
		ausrc.pitch = pitch;
	}

	public NearAudioLogic nearAudioLogic;

	public AudioContainer[] auChunks;

	public const int kAuBlockPerAxis = 10;

	public const int kAuBlockPerFace = 100;

	public const int kAuBlockCount = 600;

	/// <summary>
	/// Must exceed every clip0 value, because it sizes audioCounts.
	/// </summary>
	private const int kAudioIdMax = 4096;

	private int[] audioCounts;

	private float systemVolume = 1f;
}
