/*
 * Shows Legal_Credits section text by resolving the inspector-selected key through
 * ELocalizationSections with the inherited localization Driver.
 */
using UnityEngine;

public class LegalCreditsLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    [Tooltip("Localization key to use.")]
public ELocalizationSections.Legal_Credits LocalizationKey;

    protected override string Text { get { return ELocalizationSections.GetString(Driver, LocalizationKey); } }
    protected override string SectionName { get { return "Legal_Credits"; } }
}
