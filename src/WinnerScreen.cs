using System.Collections.Generic;
using System.Linq;
using allalor.screenmanager;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// The winner, or the tied winners, of a game; Continue closes it (ShowScreen's callback runs).
/// </summary>
public class WinnerScreen : BaseScreen {
	public TextMeshProUGUI m_WinnersText;
	public Button m_ContinueBtn;

	private List<CarcPlayer> m_Winners = new List<CarcPlayer>();

	protected override void Awake() {
		base.Awake();
		m_ContinueBtn.onClick.AddListener(Close);
	}

	public void Initialize(List<CarcPlayer> aWinners) {
		m_Winners = new List<CarcPlayer>(aWinners);
		m_WinnersText.text = string.Join(", ", m_Winners.Select(p => p.Name));
	}
}
