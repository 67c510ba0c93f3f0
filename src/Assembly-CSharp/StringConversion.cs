/*
 * Parses a hex colour string into a Unity Color, returning false and leaving white on any
 * malformed input.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class StringConversion
{
	// "#AARRGGBB" (or "#RRGGBB", opaque) to a colour
	public static bool ToColor(string str, out Color color)
	{
		color = Color.white;
		uint argb;
		if (str == null || str.Length < 7 || str[0] != '#' || !uint.TryParse(str.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
		{
			return false;
		}
		// Six hex digits leave the top byte zero, so it is filled in. "#FF8000" parses to
		// 0x00FF8000 and gets alpha 1. An 8-character string reaches the next check and is
		// rejected.
		if (str.Length == 7)
		{
			argb |= 4278190080U;
		}
		else if (str.Length != 9)
		{
			return false;
		}
		color = new Color((float)(argb >> 16 & 255U) / 255f, (float)(argb >> 8 & 255U) / 255f, (float)(argb & 255U) / 255f, (float)(argb >> 24) / 255f);
		return true;
	}
}
