using UnityEngine;

/// <summary>
/// A panel that can close itself (the chat message popup closes its panel when its delay ends).
/// </summary>
public class PanelController : MonoBehaviour {
	public void ClosePanel() {
		gameObject.SetActive(false);
	}
}
