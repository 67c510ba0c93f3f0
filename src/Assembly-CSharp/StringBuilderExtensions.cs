/*
 * Lets the StringBuilderUtility writers be called in extension form, as str.WriteUInt(...). Each
 * method passes its arguments and defaults through unchanged, so formatting behaviour lives
 * entirely in StringBuilderUtility.
 */
using System;
using System.Text;

// The same writers called on the StringBuilder itself; they cannot sit in StringBuilderUtility beside the static forms of equal signature.
public static class StringBuilderExtensions
{
    public static void WriteUInt(this StringBuilder str, int index, int length, uint value, int zerodigits = 1, char blank = ' ')
    {
        StringBuilderUtility.WriteUInt(str, index, length, value, zerodigits, blank);
    }

    public static void WriteSignedInt(this StringBuilder str, int index, int length, int value, int zerodigits = 1, char blank = ' ')
    {
        StringBuilderUtility.WriteSignedInt(str, index, length, value, zerodigits, blank);
    }

    public static void WritePositiveFloat(this StringBuilder str, int index, int length, float valuef, int deccnt = 2, char blank = ' ')
    {
        StringBuilderUtility.WritePositiveFloat(str, index, length, valuef, deccnt, blank);
    }

    /// <summary>
    /// Unlike the other three, WriteKMG takes the last index rather than a start and a length, and
    /// its blank flag is a bool rather than a fill character.
    /// </summary>
    public static void WriteKMG(this StringBuilder str, int lastIndex, long valuel, bool blank = false)
    {
        StringBuilderUtility.WriteKMG(str, lastIndex, valuel, blank);
    }
}
