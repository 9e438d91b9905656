using System.Collections.Generic;
using allalor.screenmanager;
using TMPro;
using UnityEngine;

/// <summary>
/// Base of the screens that pick a minimum karma level and versions. Karma levels are indices in
/// m_KarmaLevel (karma values, lowest first); the version toggles are the ExpansionScripts below
/// the screen.
/// </summary>
public class CreateGameScreen2 : BaseScreen {
	public TextMeshProUGUI m_KarmaLevelText;

	protected List<int> m_KarmaLevel = new List<int>();
	protected int m_CurrentKarmaLevel;
	protected List<ExpansionScript> m_ExpansionScript = new List<ExpansionScript>();
	protected EGameVersion m_ExpansionSelected = EGameVersion.Base;

	public List<ExpansionScript> ExpansionScripts { get { return m_ExpansionScript; } }

	protected override void Awake() {
		base.Awake();
		m_ExpansionScript = new List<ExpansionScript>(GetComponentsInChildren<ExpansionScript>(true));
	}

	/// <summary>
	/// Selects a level by index, kept within the levels offered.
	/// </summary>
	protected void SetKarmaLevel(int aLevel) {
		m_CurrentKarmaLevel = Mathf.Clamp(aLevel, 0, Mathf.Max(0, m_KarmaLevel.Count - 1));
		if (m_KarmaLevelText != null) {
			m_KarmaLevelText.text = m_KarmaLevel.Count > 0 ? m_KarmaLevel[m_CurrentKarmaLevel].ToString() : "0";
		}
	}

	/// <summary>
	/// Steps to the next level offered, back to the first after the last.
	/// </summary>
	public void OnKarmaLevelClick() {
		SetKarmaLevel(m_KarmaLevel.Count > 0 ? (m_CurrentKarmaLevel + 1) % m_KarmaLevel.Count : 0);
	}

	public virtual void OnSelectExpansion(EGameVersion aExpansion, bool aSelected) {
		m_ExpansionSelected = aExpansion;
		foreach (ExpansionScript script in m_ExpansionScript) {
			if (script.Expansion != aExpansion) {
				continue;
			}
			if (aSelected) {
				script.SetSelectClick(true);
			} else {
				script.ResetStatus();
			}
		}
	}
}
