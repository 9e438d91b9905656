using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One version's toggle on a game creation or filter screen: a click flips it and tells the
/// screen (CreateGameScreen2.OnSelectExpansion).
/// </summary>
public class ExpansionScript : MonoBehaviour {
	public EGameVersion Expansion;
	public Button m_Button;
	public GameObject m_SelectedMark;

	private bool m_Selected;

	public bool Selected { get { return m_Selected; } }

	void Awake() {
		if (m_Button != null) {
			m_Button.onClick.AddListener(OnClick);
		}
		Show();
	}

	public void ResetStatus() {
		m_Selected = false;
		Show();
	}

	public void SetSelectClick(bool aSelected) {
		m_Selected = aSelected;
		Show();
	}

	public void OnClick() {
		CreateGameScreen2 screen = GetComponentInParent<CreateGameScreen2>();
		SetSelectClick(!m_Selected);
		if (screen != null) {
			screen.OnSelectExpansion(Expansion, m_Selected);
		}
	}

	private void Show() {
		if (m_SelectedMark != null) {
			m_SelectedMark.SetActive(m_Selected);
		}
	}
}
