using System;
using System.Collections.Generic;

/// <summary>
/// Compares this build's version with the client version the game server gives. Each check calls
/// back (checkSucceeded, hasLatestVersion); the check fails when the server cannot be reached or
/// gives no version.
/// </summary>
public class OnlineVersionChecker {
	/// <summary>The version of a build that carries no build info.</summary>
	public const string DEFAULT_VERSION = "1.0.0";

	private readonly List<Action<bool, bool>> m_Callbacks = new List<Action<bool, bool>>();

	public OnlineVersionChecker() {
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.VersionEvent += OnServerVersion;
	}

	/// <summary>This build's version: the build info's when it has one.</summary>
	public static string LocalVersion {
		get {
			BuildInfoManager buildInfo = MonoSingleton<BuildInfoManager>.Instance;
			string version = buildInfo != null ? buildInfo.Version : null;
			return string.IsNullOrEmpty(version) ? DEFAULT_VERSION : version;
		}
	}

	public void HasLatestVersion(Action<bool, bool> aCallback) {
		m_Callbacks.Add(aCallback);
		MonoSingleton<NordadexManager>.Instance.DowManager.ServerConnection.RequestClientVersion();
	}

	/// <summary>True when aLocal is aServer or newer; versions that are not numbers must be equal.</summary>
	public static bool IsUpToDate(string aLocal, string aServer) {
		Version local;
		Version server;
		if (Version.TryParse(aLocal, out local) && Version.TryParse(aServer, out server)) {
			return local >= server;
		}
		return string.Equals(aLocal.Trim(), aServer.Trim(), StringComparison.OrdinalIgnoreCase);
	}

	private void OnServerVersion(string aServerVersion) {
		if (m_Callbacks.Count == 0) {
			return;
		}
		Action<bool, bool> callback = m_Callbacks[0];
		m_Callbacks.RemoveAt(0);
		if (string.IsNullOrEmpty(aServerVersion)) {
			callback.SafeInvoke(false, false);
		} else {
			callback.SafeInvoke(true, IsUpToDate(LocalVersion, aServerVersion));
		}
	}
}
