/*
 * Writes and reads colours and vectors as their components in fixed order (r,g,b,a or x,y,z,w).
 * Color and the vectors use 4-byte floats per component, so a Color takes 16 bytes; Color32 uses
 * one byte per component, so 4 bytes. Each Import must read back with the same method as its
 * Export, or every later field in the stream shifts.
 */
using System.IO;
using UnityEngine;

public class IOHelper
{
    public static void ExportColor(BinaryWriter w, Color data)
    {
        w.Write(data.r);
        w.Write(data.g);
        w.Write(data.b);
        w.Write(data.a);
    }
    public static void ExportColor32(BinaryWriter w, Color32 data)
    {
        w.Write(data.r);
        w.Write(data.g);
        w.Write(data.b);
        w.Write(data.a);
    }
    public static void ExportVector2(BinaryWriter w, Vector2 data)
    {
        w.Write(data.x);
        w.Write(data.y);
    }
    public static void ExportVector3(BinaryWriter w, Vector3 data)
    {
        w.Write(data.x);
        w.Write(data.y);
        w.Write(data.z);
    }
    public static void ExportVector4(BinaryWriter w, Vector4 data)
    {
        w.Write(data.x);
        w.Write(data.y);
        w.Write(data.z);
        w.Write(data.w);
    }

    /// <summary>
    /// The starting value is fully overwritten; a stream that ends early throws
    /// EndOfStreamException instead of returning a partial colour.
    /// </summary>
    public static Color ImportColor(BinaryReader r)
    {
        Color color = Color.white;
        color.r = r.ReadSingle();
        color.g = r.ReadSingle();
        color.b = r.ReadSingle();
        color.a = r.ReadSingle();
        return color;
    }
    /// <summary>
    /// Reads bytes, not floats, so it only pairs with ExportColor32.
    /// </summary>
    public static Color32 ImportColor32(BinaryReader r)
    {
        Color32 color32 = Color.white;
        color32.r = r.ReadByte();
        color32.g = r.ReadByte();
        color32.b = r.ReadByte();
        color32.a = r.ReadByte();
        return color32;
    }
    public static Vector2 ImportVector2(BinaryReader r)
    {
        Vector2 vector = Vector2.zero;
        vector.x = r.ReadSingle();
        vector.y = r.ReadSingle();
        return vector;
    }
    public static Vector3 ImportVector3(BinaryReader r)
    {
        Vector3 vector = Vector3.zero;
        vector.x = r.ReadSingle();
        vector.y = r.ReadSingle();
        vector.z = r.ReadSingle();
        return vector;
    }
    public static Vector4 ImportVector4(BinaryReader r)
    {
        Vector4 vector = Vector4.zero;
        vector.x = r.ReadSingle();
        vector.y = r.ReadSingle();
        vector.z = r.ReadSingle();
        vector.w = r.ReadSingle();
        return vector;
    }


    public static void PrintStreamPosition(BinaryWriter w, string s)
    {
    }
}
