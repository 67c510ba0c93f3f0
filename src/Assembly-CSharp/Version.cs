/*
 * A four-part version number with dotted-text parsing and formatting and a packed int form.
 */
using System;

public struct Version
{
	public Version(int _major, int _minor, int _release, int _build)
	{
		this.Major = _major;
		this.Minor = _minor;
		this.Release = _release;
		this.Build = _build;
	}

	public int sig
	{
		get
		{
			// Major is shifted 24 bits and Minor 16, Release fills the low bits, and Build is
			// dropped: 1.2.3 gives 0x01020003.
			return this.Major << 24 | this.Minor << 16 | this.Release;
		}
	}

	public void FromFullString(string str)
	{
		this.Major = 0;
		this.Minor = 0;
		this.Release = 0;
		this.Build = 0;
		if (string.IsNullOrEmpty(str))
		{
			return;
		}
		string[] array = str.Trim().Split('.');
		int[] array2 = new int[4];
		for (int i = 0; i < array.Length && i < 4; i++)
		{
			// A part that fails to parse stays 0 and parts past the fourth are ignored, so "1.x.3"
			// gives 1.0.3.0.
			int.TryParse(array[i].Trim(), out array2[i]);
		}
		this.Major = array2[0];
		this.Minor = array2[1];
		this.Release = array2[2];
		this.Build = array2[3];
	}

	public string ToFullString()
	{
		return string.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Release, this.Build);
	}

	public override string ToString()
	{
		return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Release);
	}

	public int Major;

	public int Minor;

	public int Release;

	public int Build;
}
