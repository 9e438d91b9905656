/*
 * Shows Error_msg section text by looking up the inspector-chosen key through
 * ELocalizationSections with the inherited Driver.
 */
using UnityEngine;

public class ErrorMsgLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    [Tooltip("Localization key to use.")]
public ELocalizationSections.Error_msg LocalizationKey;

    protected override string Text { get { return ELocalizationSections.GetString(Driver, LocalizationKey); } }
    protected override string SectionName { get { return "Error_msg"; } }
}
