/*
 * Roman numerals from a blank at index 0 up to X at index 10.
 */
using System;

public static class NameGen
{
	public static readonly string[] roman = new string[]
	{
		"", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X"
	};
}
