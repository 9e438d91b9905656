using UnityEngine;

/// <summary>
/// Touch input of the board view: multitouch is blocked in the menus and unblocked in a game. The
/// board is played through the HUD's buttons, so no touch listener is kept.
/// </summary>
public class InputManager : MonoSingleton<InputManager> {
	public void BlockMultitouch() {
		Input.multiTouchEnabled = false;
	}

	public void UnblockMultitouch() {
		Input.multiTouchEnabled = true;
	}

	public void ClearAllListeners() {
	}
}
