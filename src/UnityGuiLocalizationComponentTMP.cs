using UnityEngine;
using TMPro;

/// <summary>
/// Component that localizes an attached Unity GUI element.
/// </summary>
public abstract class UnityGuiLocalizationComponentTMP : LocalizationComponentBase
{
	[Tooltip("'Text' instance to set the text on.")]
	public TextMeshProUGUI m_TextMeshPro;

    /// <summary>
    /// Writes this component's Text property to the label, so the assigned label must not be null.
    /// </summary>
    protected override void SetText(string text)
    {
        m_TextMeshPro.text = Text;
    }
}
