using System;

public static class STEAMX
{
	public static string username
	{
		get
		{
			return Environment.UserName;
		}
	}
}
