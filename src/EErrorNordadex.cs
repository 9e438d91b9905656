/// <summary>
/// Error kinds reported for game server connection and login.
/// </summary>
public enum EErrorNordadex {
	GameServer_ConnectionFailed,
	Login_BadCredentials,
}
