/*
 * Stores one sound emitter in fixed-point form: volume, pitch and doppler in ten-thousandths,
 * radii in hundredths, and the owning object packed into idType. BindToObject fills it from a
 * PrefabDesc, GetVolume turns the stored values back into a distance-based gain, and SetEmpty
 * zeroes it, with idType 0 marking a free slot.
 */
using UnityEngine;

public struct AudioData
{
    public static AudioClip[] audioClipById;

    public short clip0;

    public short clip1;

    public short clip2;

    public short volume;

    public short pitch;

    public short doppler;

    public short radius0;

    public short radius1;

    public float falloff;

    public Vector3 pos;

    public int idType;

    public const int dataLen = 36;

    public static void LoadStatic()
    {
        AudioProto[] dataArray = LDB.audios.dataArray;
        // The lookup is sized from the ID of the last proto, so it covers every ID only when that
        // entry holds the largest ID.
        int iD = dataArray[dataArray.Length - 1].ID;
        AudioData.audioClipById = new AudioClip[iD + 1];
        foreach (AudioProto audioProto in dataArray)
        {
            audioClipById[audioProto.ID] = audioProto.audioClip;
        }
    }

    public float GetVolume(float dist)
    {
        float num = (float)this.volume * 0.0001f;
        float num2 = (float)this.radius1 * 0.01f;
        if (this.radius0 >= this.radius1)
        {
            // When the inner radius is not below the outer one, there is no fade: full volume
            // inside radius1, silence at or beyond it.
            return (dist < num2) ? num : 0f;
        }
        float num3 = (float)this.radius0 * 0.01f;
        // Linear position between the radii: with radius0 4, radius1 10 and dist 7, num4 = 3 / 6 =
        // 0.5, and falloff 1 gives half volume. Closer than radius0 means full volume, beyond
        // radius1 means zero.
        float num4 = (num2 - dist) / (num2 - num3);
        if (num4 > 1f)
        {
            return num;
        }
        if (num4 < 0f)
        {
            return 0f;
        }
        return Mathf.Pow(num4, this.falloff) * num;
    }

    public int objId
    {
        get
        {
            // Layout of idType: bits 0 to 23 hold the object id, bits 24 and 25 the object type,
            // and bits 26 to 30 the logic value.
            return this.idType & 16777215;
        }
    }

    public EObjectType objType
    {
        get
        {
            return (EObjectType)(this.idType >> 24 & 3);
        }
    }

    public int logic
    {
        get
        {
            return this.idType >> 26 & 31;
        }
    }

    public void SetEmpty()
    {
        this.clip0 = 0;
        this.clip1 = 0;
        this.clip2 = 0;
        this.volume = 0;
        this.pitch = 0;
        this.doppler = 0;
        this.radius0 = 0;
        this.radius1 = 0;
        this.falloff = 0f;
        this.pos.x = 0f;
        this.pos.y = 0f;
        this.pos.z = 0f;
        this.idType = 0;
    }

    public void BindToObject(int _objId, EObjectType _objType, Vector3 _pos, PrefabDesc _pdesc)
    {
        // The object id must fit in 24 bits, or it spills into the type bits.
        this.idType = (_objId | (int)_objType << 24 | ((int)_pdesc.audioLogic & 31) << 26);
        this.pos = _pos;
        this.clip0 = (short)_pdesc.audioProtoId0;
        this.clip1 = (short)_pdesc.audioProtoId1;
        this.clip2 = (short)_pdesc.audioProtoId2;
        this.volume = (short)(_pdesc.audioVolume * 10000f);
        this.pitch = (short)(_pdesc.audioPitch * 10000f);
        this.doppler = (short)(_pdesc.audioDoppler * 10000f);
        // Radii are stored in hundredths in a short, so they fit only up to 327.67; volume 0.5 is
        // stored as 5000.
        this.radius0 = (short)(_pdesc.audioRadius0 * 100f);
        this.radius1 = (short)(_pdesc.audioRadius1 * 100f);
        this.falloff = _pdesc.audioFalloff;
    }
}
