/*
 * Shows one player's HUD panel: name, score, meeple counts, avatar, colour, turn highlight,
 * connection state and, in online games, a turn clock. SetPlayer binds a CarcPlayer, fills every
 * widget from it and subscribes to its meeple-count, agent and presence events, which OnDestroy
 * unsubscribes. Update refreshes the clock text each frame, drives the low-clock colour through
 * CheckTimeoutState and re-reads presence every 200 frames. Game code calls SetPoints,
 * SetCurrentPlayer and SetActiveAIThinking as turns change. m_PlayerLeaveOnlineAtTurnPlayed ties
 * SetAvatar, SetCurrentPlayer and OnJoin together to hide the user-left marker once a full round
 * has passed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One meeple type's slot in the detail panel. ActivateMeepleDetail shows the inactive sprite when
/// none of that type are left, shows the active sprite otherwise, and writes the count into the
/// text.
/// </summary>
[System.Serializable]
public class MeepleImage
{
	public Image m_Image;
	public Sprite m_Active;
	public Sprite m_Inactive;
	public EMeepleType m_MeepleType;
	public TextMeshProUGUI m_MeepleCountText;
}

public class HUDPlayer : MonoBehaviour
{
    public TextMeshProUGUI MeepleNumberTxt;
    public TextMeshProUGUI PointsNumberTxt;
    public Animator MeepleAnimator;
	public Animator PointsAnimator;
    public Image HumanAvatar;
    public Image EasyAIAvatar;
    public Image MediumAIAvatar;
    public Image HardAIAvatar;
    public Animator ClockAnimator;
    public TextMeshProUGUI[] Name;
    public TextMeshProUGUI Clock;
    public GameObject ClockParent;
    public GameObject MeepleDetail;
    public Animator PlayerAnimator;
    public Image FlagThinkingImage;
    public Image FlagImage;
    public List<MeepleImage> MeepleImages;
    public Image MeepleTotal;
    /// <summary>
    /// Per-type count panel. SetPlayer fills it from the whole dictionary, and SetMeepleNumber then
    /// updates one type at a time.
    /// </summary>
    public PlayerMeepleInventory m_PlayerMeepleInventory;

    private CarcPlayer m_Player;
    public CarcPlayer Player
    {
        get { return m_Player; }
    }
    [SerializeField]
    private PlayerAvatar m_Avatar;
    private EPlayerType m_AgentType;
    public EPlayerType AgentType
    {
        get { return m_AgentType; }
    }
    /// <summary>
    /// Shown when an online seat is handed to the AI. It is hidden again by SetAvatar for a human,
    /// by SetActiveAIThinking, or one full round later in SetCurrentPlayer.
    /// </summary>
    public GameObject m_UserLeave;
    
    /// <summary>
    /// True while this player's remaining time is at or below the low-clock threshold. Only
    /// CheckTimeoutState sets it.
    /// </summary>
    private bool m_isTimeOutState = false;
    private bool m_OpenMeepleInventory = false;
    /// <summary>
    /// Changed only by OnJoin and OnLeave, so it stays false until the first join event arrives.
    /// </summary>
    private bool m_PlayerIsInGame = false;
    private bool m_IsOnlineGame = false;
    /// <summary>
    /// Value of TurnPlayed when an online seat switched to the AI, or -1 when no such leave is
    /// pending.
    /// </summary>
    private int m_PlayerLeaveOnlineAtTurnPlayed = -1;
    private bool m_IsCurrentPlayer;

    private void Awake()
    {
        // The online flag is read once here. Offline, the clock stays hidden and Update skips all
        // clock and presence work.
        m_IsOnlineGame = MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;
        ClockParent.SetActive(m_IsOnlineGame);
        m_isTimeOutState = false;
    }

    void OnDestroy()
    {
        if(m_Player != null)
        {
            m_Player.OnMeepleNumberCountChanged -= SetMeepleNumber;
            m_Player.OnAgentChanged -= SetAvatar;
            m_Player.OnPlayerPresenceChangedInGame -= OnJoin;
            m_Player.OnPlayerPresenceChangedPresent -= OnLeave;
            m_Player.OnPlayerPresenceChangedAbsent -= OnLeave;
        }
    }

    void Update()
    {
        // Clock work stops once the end-game sequence starts or once ClockParent has been hidden
        // below. Nothing in this class re-activates ClockParent after Awake.
        if (m_IsOnlineGame && m_Player != null && ClockParent.activeSelf && !MonoSingleton<GameManager>.Instance.Game.EndGameSequenceStarted)
        {
            Clock.text = m_Player.GetRemainingTimeText();
            if (ClockAnimator == null)
            {
                return;
            }

            // Check if it is the current player turn
            // if it is, enable the clock states machine and change color according to if its timeout or not
            if (PlayerAnimator.GetBool("IsPlayerTurn"))
            {
                CheckTimeoutState();

                // The Animator bool is written only when it differs from the cached state.
                if (ClockAnimator.GetBool("isTimeOut") != m_isTimeOutState)
                {
                    ClockAnimator.SetBool("isTimeOut", m_isTimeOutState);
                }
            }
            else
            {
                // if it is not the current player, reset the color
                ClockAnimator.SetBool("isTimeOut", false);
            }

            // if the clock is active and time is timeout, check if the remaining time is over
            // in that case, disable the clock
            if (ClockParent.activeSelf && m_isTimeOutState)
            {
                // The clock is hidden only while in low-clock state, and only once the remaining
                // time reaches zero or less.
                ClockParent.SetActive((m_Player.GetRemainingTime().TotalMilliseconds > 0));
            }
        }

        // Presence is re-read every 200th frame, in addition to the join and leave events.
        if (m_IsOnlineGame && m_Player != null && Time.frameCount % 200 == 0)
        {
            SetOnline(m_Player.Presence == EPlayerPresence.InGame);
        }
    }

    private void CheckTimeoutState()
    {
        if (m_Player.ClockArmed())
        {
            // The threshold is a fraction of the whole game time. For example, with 600000 ms in
            // total and m_PercentLowClock at 0.1, the state turns on when 60000 ms or less remain.
            var totalTimePercent = m_Player.GetGameTotalTime().TotalMilliseconds * MonoSingleton<ApplicationManager>.Instance.Configuration.m_PercentLowClock;
            var newTimeOutState = m_Player.GetRemainingTime().TotalMilliseconds <= totalTimePercent;
            // When the state is already low, returning here stops the sound from replaying every
            // frame. Only a change from false to true plays it.
            if (m_isTimeOutState && newTimeOutState == true)
            {
                return;
            }
            
            // Account if the state is changing
            m_isTimeOutState = newTimeOutState;
            if(m_isTimeOutState == true)
            {
                MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.LowClock);
            }
        }
        else
        {
            // When the player's clock is not armed, the low-clock state is cleared.
            m_isTimeOutState = false;
        }
    }

    public void SetPlayer(CarcPlayer aPlayer)
    {
        m_Player = aPlayer;
        // The meeple dictionary is initialised before the inventory and SetMeepleNumber read it
        // below.
        aPlayer.InitialiseMeepleLeftDic();
        m_PlayerMeepleInventory.SetInventory(m_Player.MeeplesLeft);

        // Refreshes the total label from MeeplesLeft. MeepleNumberTxt and PointsNumberTxt must
        // already hold integers, because both setters parse them.
        SetMeepleNumber(EMeepleType.None, 0);
        SetPoints(0);
        SetPlayerColor(Player.PlayerColor);
        SetAvatar(aPlayer.Agent.PlayerType);

        m_Player.OnMeepleNumberCountChanged += SetMeepleNumber;
        m_Player.OnAgentChanged += SetAvatar;

        m_Player.OnPlayerPresenceChangedInGame += OnJoin;
        m_Player.OnPlayerPresenceChangedPresent += OnLeave;
        m_Player.OnPlayerPresenceChangedAbsent += OnLeave;

        for (int i = 0; i < Name.Length; ++i)
        {
            Name[i].text = m_Player.Name;
        }

        SetOnline(m_Player.Presence == EPlayerPresence.InGame);

        // Avatars are set up only when a player is signed in and this seat is human. The local
        // player's own seat uses InitMyAvatar; another online seat with a known id (not -1) gets
        // that player's record; any other case gets InitAvatar(null, false).
        if (MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer != null && aPlayer.Agent.PlayerType == EPlayerType.Human)
        {
            if (aPlayer.WWWPlayerID == MonoSingleton<NordadexManager>.Instance.DowManager.Persistence.ConnectedPlayer.w_w_w_id)
            {
                m_Avatar.InitMyAvatar(m_IsOnlineGame);
            }
            else
            {
                if (m_IsOnlineGame && aPlayer.WWWPlayerID != -1)
                {
                    m_Avatar.InitAvatar(MonoSingleton<NordadexManager>.Instance.DowManager.GetPlayerWithWWWId(aPlayer.WWWPlayerID), true);
                }
                else
                {
                    m_Avatar.InitAvatar(null, false);
                }
            }
        }
    }

    public void SetMeepleNumber(EMeepleType aMeepleType, int aNumbMeeples)
    {
        // The total is summed over the whole dictionary. aNumbMeeples only updates that one type's
        // inventory row.
        int TotalMeeps = m_Player.MeeplesLeft.Values.Sum();

        // Int32.Parse throws if the label text is not an integer.
        int oldMeepleAmount = System.Int32.Parse(MeepleNumberTxt.text);
        // The shine fires only on an increase: a shown 5 going to a total of 6 triggers it, but 6
        // going to 5 does not.
        if (oldMeepleAmount < TotalMeeps)
        {
            MeepleAnimator.SetTrigger("ShineTrigger");
        }

        if (m_PlayerMeepleInventory != null)
        {
            m_PlayerMeepleInventory.UpdateInventory(aMeepleType, aNumbMeeples);
        }

        MeepleNumberTxt.text = "" + TotalMeeps;
    }

    public void SetPoints(int aNumbPoints)
    {


		// Same rule as for meeples: the label must parse, and only a higher score makes it shine.
		if (System.Int32.Parse(PointsNumberTxt.text) < aNumbPoints) 
		{
			PointsAnimator.SetTrigger ("ShineTrigger");
		}

        PointsNumberTxt.text = "" + aNumbPoints;
    }

    public void SetPlayerColor(Color aColorToSet)
    {
        m_PlayerMeepleInventory.SetColor(aColorToSet);
        FlagImage.color = aColorToSet;
        MeepleTotal.color = aColorToSet;
        FlagThinkingImage.color = aColorToSet;

        foreach (MeepleImage meepleImage in MeepleImages)
        {
            meepleImage.m_Image.color = aColorToSet;
        }
    }

    public void SetAvatar(EPlayerType aType)
    {
        switch (aType)
        {
            case EPlayerType.AI:
                // The cast requires an AI-typed agent to be an AIAgent. The difficulty avatar
                // whose level matches is the one shown.
                EAILevel AILevel = ((AIAgent)m_Player.Agent).AILevel;

                EasyAIAvatar.gameObject.SetActive(AILevel == EAILevel.Easy);
                MediumAIAvatar.gameObject.SetActive(AILevel == EAILevel.Medium);
                HardAIAvatar.gameObject.SetActive(AILevel == EAILevel.Hard);

                SetOnline(false);
                HumanAvatar.gameObject.SetActive(false);

                if (m_IsOnlineGame)
                {
                    // Records the turn of the handover, so SetCurrentPlayer can hide the marker
                    // after PlayerCount more turns.
                    m_PlayerLeaveOnlineAtTurnPlayed = ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).TurnPlayed;

                    // Set active user leave is IA
                    m_UserLeave.SetActive(true);
                }
                break;

            case EPlayerType.Human:
                HumanAvatar.gameObject.SetActive(true);
                EasyAIAvatar.gameObject.SetActive(false);
                MediumAIAvatar.gameObject.SetActive(false);
                HardAIAvatar.gameObject.SetActive(false);

                SetActiveAIThinking(false);

                if (m_IsOnlineGame)
                {
                    SetOnline(true);
                    m_UserLeave.SetActive(false);
                }
                break;

            // Tutorial opponents reuse the easy-AI avatar.
            case EPlayerType.Tutorial:
                EasyAIAvatar.gameObject.SetActive(true);
                MediumAIAvatar.gameObject.SetActive(false);
                HardAIAvatar.gameObject.SetActive(false);

                SetOnline(false);
                HumanAvatar.gameObject.SetActive(false);
                break;
        }

        m_AgentType = aType;
    }

    public void SetCurrentPlayer(bool aIsCurrentPlayer)
    {
        m_IsCurrentPlayer = aIsCurrentPlayer;
        PlayerAnimator.SetBool("IsPlayerTurn", m_IsCurrentPlayer);

        // The marker clears once TurnPlayed reaches the leave turn plus PlayerCount. For example,
        // a leave at turn 12 with 4 players hides it from turn 16 onwards.
        if (m_IsOnlineGame && m_PlayerLeaveOnlineAtTurnPlayed > 0 && !m_PlayerIsInGame)
        {
            if (((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).TurnPlayed >= m_PlayerLeaveOnlineAtTurnPlayed + MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount)
            {
                m_UserLeave.SetActive(false);
                m_PlayerLeaveOnlineAtTurnPlayed = -1;
            }
        }
    }

    public void SetOnline(bool aIsOnline)
    {
        // The Animator bool is the inverse of the argument: offline sets IsDisconnected to true.
        PlayerAnimator.SetBool("IsDisconnected", !aIsOnline);
    }

    void OnJoin(int aLocalPlayerId)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("HUDPlayer::OnJoin playerId:" + aLocalPlayerId);
        }

        // Acts only when the event's id is this panel's player.
        if (m_Player.LocalPlayerID == aLocalPlayerId)
        {
            if(m_IsOnlineGame)
            {
                // The avatar is fetched only when the player is not already marked in game, and
                // any pending AI-handover countdown is cancelled.
                if (!m_PlayerIsInGame)
                {
                    m_Avatar.InitAvatar(m_Player.WWWPlayerID, true);
                }
                if (m_PlayerLeaveOnlineAtTurnPlayed > 0)
                {
                    m_PlayerLeaveOnlineAtTurnPlayed = -1;
                }
            }

            SetOnline(true);
            m_PlayerIsInGame = true;
        }
    }

    void OnLeave(int aLocalPlayerId)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("HUDPlayer::OnLeave playerId:" + aLocalPlayerId);
        }

        if (m_Player.LocalPlayerID == aLocalPlayerId)
        {
            SetOnline(false);
            m_PlayerIsInGame = false;
        }
    }

    public void ActivateMeepleDetail(bool aActivate)
    {
        if (MeepleDetail != null)
        {
            MeepleDetail.SetActive(aActivate);
        }

        foreach (MeepleImage meepleImage in MeepleImages)
        {
            // Every m_MeepleType in MeepleImages must be a key in MeeplesLeft, or the dictionary
            // indexer throws KeyNotFoundException.
            int numberOfMeeplesLeft = m_Player.MeeplesLeft[meepleImage.m_MeepleType];
            meepleImage.m_Image.sprite = numberOfMeeplesLeft == 0 ? meepleImage.m_Inactive : meepleImage.m_Active;
            meepleImage.m_Image.color = m_Player.PlayerColor;
            meepleImage.m_MeepleCountText.text = numberOfMeeplesLeft.ToString();
        }
    }

    public void OnInfoSwitchClick()
    {
        m_OpenMeepleInventory = !m_OpenMeepleInventory;
        PlayerAnimator.SetBool("Bool_MeepleInventory", m_OpenMeepleInventory);
    }

    public void SetActiveAIThinking(bool aActivate)
    {
        PlayerAnimator.SetBool("isAIThinking", aActivate);

        // In an online game, any call to this method hides the user-left marker, whether aActivate
        // is true or false.
        if (m_IsOnlineGame && m_UserLeave.activeSelf)
        {
            m_UserLeave.SetActive(false);
        }
    }
}
