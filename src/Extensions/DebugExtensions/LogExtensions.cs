/*
 * Forwards a message and optional context object straight to Unity's Debug.Log.
 */
using UnityEngine;

namespace DebugExtensions.Logging
{
	public static class LogExtensions
	{
		public static void PlayerLog(string msg, Object context = null)
		{
			UnityEngine.Debug.Log(msg, context);
		}
	}
}
