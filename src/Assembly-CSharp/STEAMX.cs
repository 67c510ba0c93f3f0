/*
 * Exposes a username that is always the empty string.
 */
using System;

public static class STEAMX
{
	public static string username
	{
		get
		{
			return string.Empty;
		}
	}
}
