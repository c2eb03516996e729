/*
 * Wraps Unity's Debug logging so every log, error, warning and exception call, with or without a
 * context object, is dropped unless Enabled is true.
 */
using UnityEngine;

namespace Assets.game.logger
{
	public static class GameLogger
	{
		/// <summary>
		/// A static bool defaults to false, so nothing is logged until a config sets it; IosConfig
		/// turns it off, while IosTestConfig and LocalConfig turn it on.
		/// </summary>
		public static bool Enabled { get; set; }

		public static void Log(string message)
		{
			if (Enabled)
			{
				Debug.Log(message);
			}
		}

		public static void Log(string message, UnityEngine.Object context)
		{
			if (Enabled)
			{
				Debug.Log(message, context);
			}
		}

		public static void LogError(string message)
		{
			if (Enabled)
			{
				Debug.LogError(message);
			}
		}

		public static void LogError(string message, UnityEngine.Object context)
		{
			if (Enabled)
			{
				Debug.LogError(message, context);
			}
		}

		public static void LogException(System.Exception exception)
		{
			if (Enabled)
			{
				Debug.LogException(exception);	
			}
		}

		public static void LogException(System.Exception exception, UnityEngine.Object context)
		{
			if (Enabled)
			{
				Debug.LogException(exception, context);	
			}
		}

		public static void LogWarning(string message)
		{
			if (Enabled)
			{
				Debug.LogWarning(message);
			}
		}

		public static void LogWarning(string message, UnityEngine.Object context)
		{
			if (Enabled)
			{
				Debug.LogWarning(message, context);
			}
		}
	}
}
