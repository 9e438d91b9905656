/*
 * Ordinary messages reach Unity's console only with ApplicationManager.useDebugLog on; errors
 * always do.
 */
using UnityEngine;

public static class CarcaLogger {
	public static void Log(string aMessage) {
		if (ApplicationManager.useDebugLog) {
			Debug.Log(aMessage);
		}
	}

	public static void LogError(string aMessage) {
		Debug.LogError(aMessage);
	}
}
