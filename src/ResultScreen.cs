/*
 * Initialize runs as a coroutine. It builds one score row per player in the game info, then
 * rewrites every row once a frame for COUNT_FRAMES frames, and waits WAIT_AFTER_COUNT seconds
 * before the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end of game result: each player's points count up to the total, then onDone runs. Skip
/// jumps ahead (GameInstance.SkipGameResult); a removed screen never calls onDone.
/// </summary>
public class ResultScreen : BaseScreen {
	public const int COUNT_FRAMES = 30;
	public const float WAIT_AFTER_COUNT = 1f;

	public Transform m_Rows;
	public Button m_SkipBtn;

	private readonly List<TextMeshProUGUI> m_Points = new List<TextMeshProUGUI>();

	protected override void Awake() {
		base.Awake();
		m_SkipBtn.onClick.AddListener(OnSkipClick);
	}

	public IEnumerator Initialize(Action aOnDone) {
		GameManager manager = MonoSingleton<GameManager>.Instance;
		List<CarcPlayer> players = manager.GameInfo.Players;
		int[] totals = new int[players.Count];
		for (int i = 0; i < players.Count; ++i) {
			totals[i] = players[i].Score;
			m_Points.Add(ScreenLayouts.BuildScoreRow(m_Rows, players[i]));
		}
		for (int frame = 1; frame <= COUNT_FRAMES; ++frame) {
			yield return null;
			// When this == null after a frame, the Unity object has been destroyed, so the count
			// stops before it touches the rows.
			if (this == null) {
				yield break;
			}
			for (int i = 0; i < totals.Length; ++i) {
				// Integer division: a total of 45 shows 45*10/30 = 15 at frame 10, and the last
				// frame shows the exact total.
				m_Points[i].text = (totals[i] * frame / COUNT_FRAMES).ToString();
			}
		}
		yield return new WaitForSeconds(WAIT_AFTER_COUNT);
		if (this != null) {
			aOnDone.SafeInvoke();
		}
	}

	public void OnSkipClick() {
		GameInstance game = MonoSingleton<GameManager>.Instance.Game;
		if (game != null) {
			OnSecureClick(game.SkipGameResult);
		}
	}
}
