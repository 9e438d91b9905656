/*
 * Shows one lobby slot: the player's meeple color, a waiting label or name label, and an avatar.
 * SetPlayer binds a CarcPlayer and subscribes to its color changes and to the global
 * OnDOWPlayerChanged event. UpdatePresence then redraws only for events about this slot's player.
 * Reset and OnDestroy remove the color handler. The global listener is removed only in OnDestroy.
 */
using UnityEngine;
using com.zenmerix;
using TMPro;
using UnityEngine.UI;

public class MatchmakingLobbyPlayer : MonoBehaviour 
{
	public Image m_MeepleImg;
	public Image m_ProfileImg;
	public TextMeshProUGUI m_WaitingText;
	public TextMeshProUGUI m_NameText;

	private CarcPlayer m_Player;

	[SerializeField]
	private PlayerAvatar m_PlayerAvatar = null;

	public CarcPlayer GetPlayer()
	{
		return m_Player;
	}

	public void Reset()
	{
		m_MeepleImg.gameObject.SetActive(true);
		if (m_Player != null)
		{
			// The handler is removed before the player is cleared so the old player can no longer
			// repaint this slot.
			m_Player.OnPlayerColorChanged -= UpdateColor;
		}
		m_Player = null;
		UpdatePresence(null);
		UpdateColor();
	}

	public void SetPlayer(CarcPlayer aPlayer)
	{
		m_MeepleImg.gameObject.SetActive(aPlayer == null);
		// The previous player's color handler is dropped first, so a reused slot reacts to one
		// player only.
		if (m_Player != null) 
		{
			m_Player.OnPlayerColorChanged -= UpdateColor;
		}
		m_Player = aPlayer;

		GenericEventManager.Instance.AddListener<Player>(EGlobalEvent.OnDOWPlayerChanged, UpdatePresence);
		m_Player.OnPlayerColorChanged += UpdateColor;
		UpdatePresence(aPlayer.DOWPlayer);
		UpdateColor();
	}

	public void PlayerJoinedLobby(Player aPlayer)
	{
		if (GameManager.Instance.GameInfo.IsPrivate)
		{
			// Only private games switch from the waiting label to the name label when the matching
			// player joins.
			if (m_Player != null && aPlayer == m_Player.DOWPlayer)
			{
				m_WaitingText.gameObject.SetActive(false);
				m_NameText.gameObject.SetActive(true);
			}
			
		}
	}

	void OnDestroy() 
	{
		if (m_Player != null) 
		{
			m_Player.OnPlayerColorChanged -= UpdateColor;
		}

		if (GenericEventManager.Instance != null)
		{
			GenericEventManager.Instance.RemoveListener<Player>(EGlobalEvent.OnDOWPlayerChanged, UpdatePresence);
		}
	}
	
	public void UpdatePresence(Player aPlayer)
	{
		bool playerIsHere = true;
		if (m_Player == null || m_Player.DOWPlayer == null)
		{
			playerIsHere = false;
		}
		// Events for any other player are ignored. Both sides being null counts as a match, which
		// is how Reset(null) clears the slot.
		if (aPlayer != (m_Player != null ? m_Player.DOWPlayer : null)) 
		{
			return;
		}
		
		if (GameManager.Instance.GameInfo.IsPrivate && m_Player != null)
		{
			NordadexPlayer player = NordadexManager.Instance.GameInfo.GetPlayerByLocalId(m_Player.LocalPlayerID);
			bool inGame = false;
			// In a private game the name shows for the local player, or for a player with a
			// nonzero LocalPlayerID whose presence is InGame. Both labels carry the name, so only
			// which one is visible changes.
			if (m_Player.IsMeReally() || (player.LocalPlayerID != 0 && player.Presence == EPlayerPresence.InGame))
			{
				inGame = true;
			}
			
			m_WaitingText.gameObject.SetActive(!inGame);
			m_NameText.gameObject.SetActive(inGame);

			m_WaitingText.text = m_Player.Name;
			m_NameText.text = m_Player.Name;

			m_PlayerAvatar.InitAvatar(aPlayer, false);
		}
		else
		{
			// In a public game, presence simply means a DOWPlayer is attached. Without one, the
			// avatar is cleared.
			m_WaitingText.gameObject.SetActive(!playerIsHere);
			m_NameText.gameObject.SetActive(playerIsHere);
			if (playerIsHere)
			{
				m_NameText.text = m_Player.Name;
				m_PlayerAvatar.InitAvatar(aPlayer, false);
			}
			else
			{
				m_PlayerAvatar.InitAvatar(null, false);
			}
		}
	}

	public void UpdateColor()
	{
		// The meeple image is reactivated in every case, including after SetPlayer hid it. It is
		// only tinted when a player is bound.
		m_MeepleImg.gameObject.SetActive(true);
		if (m_Player != null) 
		{
			m_MeepleImg.color = m_Player.PlayerColor;
		}
	}

	public void OnPlayerInfoClick()
	{

	}
}
