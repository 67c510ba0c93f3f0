using System.IO;

/// <summary>
/// Adds 'Serialization - Deserialization' support to a class.
/// </summary>
public abstract class BinaryData
{
    /// <summary>
    /// Supply reading method.
    /// </summary>
    public abstract void Import(BinaryReader r);

    /// <summary>
    /// Supply writing method.
    /// </summary>
    public abstract void Export(BinaryWriter w);

    /// <summary>
    /// Convert this to a byte array.
    /// </summary>
    public byte[] ToByte()
    {
        // Must stay an exact mirror of Import, since the bytes are read back in the same order.
        byte[] result = null;
        using (MemoryStream ns = new MemoryStream())
        {
            BinaryWriter w = new BinaryWriter(ns);
            Export(w);
            // Taken before Close, which also closes the stream.
            result = ns.ToArray();
            w.Close();
        }

        return result;
    }

    /// <summary>
    /// Convert byte array to this.
    /// </summary>
    public void FromByte(byte[] buffer)
    {
        // The buffer must hold exactly what Export wrote. A null buffer throws from the
        // MemoryStream constructor.
        using (MemoryStream ms = new MemoryStream(buffer))
        {
            BinaryReader r = new BinaryReader(ms);
            Import(r);
            r.Close();
        }
    }

    protected void CopyTo(BinaryData dst)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        this.Export(w);
        // Rewinds so that dst imports from the first byte Export wrote.
        ms.Position = 0L;
        var r = new BinaryReader(ms);
        dst.Import(r);
        w.Close();
        r.Close();
        ms.Close();
    }
}
