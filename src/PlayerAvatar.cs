using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's picture: the default picture until the avatar manager has the player's own, then
/// that one as soon as it is loaded (OnAvatarSpriteLoaded).
/// </summary>
public class PlayerAvatar : MonoBehaviour {
	public Image m_Image;

	private int m_WWWId = -1;
	private bool m_Listening;

	public int WWWId { get { return m_WWWId; } }

	/// <summary>
	/// The connected player's avatar; aRequest lets it be downloaded when not cached yet.
	/// </summary>
	public void InitMyAvatar(bool aRequest) {
		InitAvatar(MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer, aRequest);
	}

	/// <summary>
	/// Null shows the default picture.
	/// </summary>
	public void InitAvatar(Player aPlayer, bool aRequest) {
		InitAvatar(aPlayer != null ? aPlayer.w_w_w_id : -1, aRequest);
	}

	public void InitAvatar(int aWWWId, bool aRequest) {
		m_WWWId = aWWWId;
		Refresh();
		if (m_WWWId < 0) {
			return;
		}
		if (!m_Listening) {
			m_Listening = true;
			MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnAvatarSpriteLoaded, OnAvatarSpriteLoaded);
		}
		if (aRequest) {
			MonoSingleton<AvatarSpriteManager>.Instance.RequestAvatarByWWWId(m_WWWId, false);
		}
	}

	private void OnAvatarSpriteLoaded(int aWWWId) {
		if (aWWWId == m_WWWId) {
			Refresh();
		}
	}

	private void Refresh() {
		if (m_Image == null) {
			m_Image = GetComponent<Image>();
		}
		AvatarSpriteManager manager = MonoSingleton<AvatarSpriteManager>.Instance;
		Sprite sprite = m_WWWId >= 0 ? manager.GetAvatarSpriteByWWWId(m_WWWId) : null;
		m_Image.sprite = sprite != null ? sprite : manager.m_DefaultAvatarSprite;
	}

	void OnDestroy() {
		if (m_Listening && MonoSingleton<GenericEventManager>.IsInstantiated) {
			GenericEventManager.Instance.RemoveListener<int>(EGlobalEvent.OnAvatarSpriteLoaded, OnAvatarSpriteLoaded);
		}
	}
}
