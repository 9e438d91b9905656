using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A title and a text beside a target; it closes with its button or when the screen it explains
/// goes away.
/// </summary>
public class TooltipScreen : BaseScreen {
	public Transform m_Panel;
	public TextMeshProUGUI m_TitleText;
	public TextMeshProUGUI m_ContentText;
	public Button m_CloseBtn;

	private BaseScreen m_Parent;
	private bool m_HasParent;

	protected override void Awake() {
		base.Awake();
		m_CloseBtn.onClick.AddListener(Close);
	}

	public void SetInfo(BaseScreen aParent, Transform aTarget, Vector3 aOffset, string aTitle, string aContent) {
		m_Parent = aParent;
		m_HasParent = aParent != null;
		m_TitleText.text = aTitle;
		m_ContentText.text = aContent;
		if (aTarget != null) {
			m_Panel.position = aTarget.position + aOffset;
		}
	}

	void Update() {
		if (m_HasParent && m_Parent == null) {
			m_HasParent = false;
			Close();
		}
	}
}
