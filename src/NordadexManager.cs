using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using UnityEngine;

/// <summary>
/// The online manager: owns the DOWManager and delivers the server connection's answers once per
/// frame.
/// </summary>
public class NordadexManager : MonoSingleton<NordadexManager> {
	private DOWManager m_DowManager;

	public DOWManager DowManager {
		get {
			if (m_DowManager == null) {
				m_DowManager = new DOWManager();
			}
			return m_DowManager;
		}
	}

	public CarcGameInfo GameInfo { get; set; }

	public bool UserConnected { get { return DowManager.IsLoggedIn; } }

	public int AmountOnlinePlayers { get { return DowManager.OnlinePlayerCount; } }

	public List<StatusReport> GetOnlineGameOnGoing { get { return DowManager.OnGoingGameList; } }

	public List<StatusReport> GetOnlineGameForfeitTimeOut { get { return DowManager.ForfeitTimeOutGameList; } }

	/// <summary>
	/// Asks for the online player count and the user's games; OnReceiveUserGameList follows.
	/// </summary>
	public void ForceRefreshResumeGameList() {
		DowManager.RefreshUserGameList();
	}

	public Player GetMyPlayer() {
		return DowManager.GetMyPlayer();
	}

	public void Dispose() {
		DowManager.Dispose();
	}

	private void Update() {
		DowManager.Update(Time.unscaledDeltaTime);
	}
}
