/*
 * On application quit, closes open message boxes through UIMessageBox.CloseAll.
 */
using System;

public static class UIRunner
{
	public static void HandleApplicationQuit()
	{
		UIMessageBox.CloseAll();
	}
}
