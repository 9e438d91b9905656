using UnityEngine;
using TMPro;
using frima.localization.driver;

/// <summary>
/// Shows a key's text formatted with arguments on a TextMeshPro label, and shows it again in the
/// new language when the language changes. An empty key shows an empty label; a label no key
/// was set on is left as it is.
/// </summary>
public class AutoLocalizationTMP : MonoBehaviour
{
	[Tooltip("Label to write to; the component's own (or a child's) when not set.")]
	public TextMeshProUGUI m_Text;

	private string m_Key;
	private object[] m_Args;
	private ELocalizationSections.ESections m_Section;

	public void SetNewKey(string aKey, object[] aArgs, ELocalizationSections.ESections aSection)
	{
		m_Key = aKey ?? string.Empty;
		m_Args = aArgs;
		m_Section = aSection;
		Refresh();
	}

	void OnEnable()
	{
		LocalizationDriver.Current.LanguageChanged += Refresh;
	}

	void OnDisable()
	{
		LocalizationDriver.Current.LanguageChanged -= Refresh;
	}

	void Refresh()
	{
		if (m_Key == null)
			return;
		if (m_Text == null)
			m_Text = GetComponent<TextMeshProUGUI>();
		if (m_Text == null)
			m_Text = GetComponentInChildren<TextMeshProUGUI>();
		if (m_Text == null)
		{
			Debug.LogError("AutoLocalizationTMP -> no TextMeshProUGUI for key " + m_Key);
			return;
		}
		string format = LocalizationUtil.LocalizeString(System.Enum.Parse<ELocalizationSection>(m_Section.ToString()), m_Key);
		m_Text.text = m_Args == null || m_Args.Length == 0 ? format : string.Format(LocalizationDriver.Current.Language.Culture, format, m_Args);
	}
}
