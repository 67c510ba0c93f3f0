// Stand-in for the Unity engine: Debug, log output to the console; the Assertions namespace the scripts import.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		private static void Write(LogType type, string message)
		{
			Debug.Write(type, message, message, string.Empty);
		}

		private static void Write(LogType type, string text, string message, string stackTrace)
		{
			string prefix = (type == LogType.Log) ? string.Empty : ((type == LogType.Warning) ? "[Warning] " : ((type == LogType.Exception) ? "[Exception] " : "[Error] "));
			Console.Out.WriteLine(prefix + text);
			Application.RaiseLog(message, stackTrace, type);
		}

		public static void Log(object message)
		{
			Debug.Write(LogType.Log, (message == null) ? "Null" : message.ToString());
		}

		/// <summary>
		/// The context object is ignored here, as in the other context overloads; Unity uses it to
		/// point to that object in the editor when the message is selected.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Debug.Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Debug.Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Debug.Write(LogType.Warning, (message == null) ? "Null" : message.ToString());
		}

		public static void LogWarning(object message, Object context)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			Debug.Write(LogType.Error, (message == null) ? "Null" : message.ToString());
		}

		public static void LogError(object message, Object context)
		{
			Debug.LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Debug.LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Debug.Write(LogType.Exception, exception.ToString(), exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		public static void LogException(Exception exception, Object context)
		{
			Debug.LogException(exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Debug.Write(LogType.Assert, "Assertion failed");
			}
		}

		/// <summary>
		/// Every DrawLine and DrawRay overload has an empty body here, while Unity draws the line
		/// in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>
	/// Empty in this stub, unlike Unity's Assert, which offers IsTrue, AreEqual and the other
	/// checks.
	/// </summary>
	public static class Assert
	{
	}
}
