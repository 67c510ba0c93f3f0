/*
 * Hooks Unity's log event and the domain's unhandled-exception event once and forwards each as
 * message and stack trace to optional callbacks: logged exceptions go to onException, asserts to
 * onAssertionFailed and unhandled exceptions to onFatalError, while other log types are dropped.
 */
using System;
using UnityEngine;

public static class XLogHandler
{
	public static void Register()
	{
		// Keeps a second Register call from adding the handlers again, which would fire each
		// callback twice.
		if (XLogHandler.registered)
		{
			return;
		}
		XLogHandler.registered = true;
		Application.logMessageReceived += XLogHandler.OnLogMessage;
		AppDomain.CurrentDomain.UnhandledException += XLogHandler.OnUnhandledException;
	}

	private static void OnLogMessage(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			if (XLogHandler.onException != null)
			{
				XLogHandler.onException(condition, stackTrace);
			}
		}
		else if (type == LogType.Assert)
		{
			if (XLogHandler.onAssertionFailed != null)
			{
				XLogHandler.onAssertionFailed(condition, stackTrace);
			}
		}
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Exception ex = e.ExceptionObject as Exception;
		if (XLogHandler.onFatalError != null)
		{
			// An exception object that is not an Exception gives "Fatal error" and an empty trace.
			XLogHandler.onFatalError((ex != null) ? ex.Message : "Fatal error", (ex != null) ? ex.StackTrace : string.Empty);
		}
	}

	private static bool registered;

	public static Action<string, string> onException;

	public static Action<string, string> onFatalError;

	public static Action<string, string> onAssertionFailed;
}
