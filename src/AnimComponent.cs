/*
 * Writes an id and entity id after a leading zero int; Import reads and discards that int, and
 * SetEmpty zeroes both.
 */
using System.IO;

public struct AnimComponent
{
    public int id;
    public int entityId;

    public void Export(BinaryWriter w)
    {
        w.Write(0);
        w.Write(id);
        w.Write(entityId);
    }

    public void Import(BinaryReader r)
    {
        r.ReadInt32();
        id = r.ReadInt32();
        entityId = r.ReadInt32();
    }

    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
    }
}
