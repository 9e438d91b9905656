/*
 * Displays Rules section text: the key picked in the inspector is looked up via
 * ELocalizationSections using Driver.
 */
using UnityEngine;

public class RulesLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    [Tooltip("Localization key to use.")]
public ELocalizationSections.Rules LocalizationKey;

    protected override string Text { get { return ELocalizationSections.GetString(Driver, LocalizationKey); } }
    protected override string SectionName { get { return "Rules"; } }
}
