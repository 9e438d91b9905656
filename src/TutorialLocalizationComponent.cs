/*
 * Displays Tutorial section text: the inspector-selected key is resolved through
 * ELocalizationSections with the inherited Driver.
 */
using UnityEngine;

public class TutorialLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    [Tooltip("Localization key to use.")]
public ELocalizationSections.Tutorial LocalizationKey;

    protected override string Text { get { return ELocalizationSections.GetString(Driver, LocalizationKey); } }
    protected override string SectionName { get { return "Tutorial"; } }
}
