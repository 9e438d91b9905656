/*
 * Displays UI_HUD section text: the inspector-selected key is resolved through
 * ELocalizationSections with the inherited Driver.
 */
using UnityEngine;

public class UIHUDLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    [Tooltip("Localization key to use.")]
public ELocalizationSections.UI_HUD LocalizationKey;

    protected override string Text { get { return ELocalizationSections.GetString(Driver, LocalizationKey); } }
    protected override string SectionName { get { return "UI_HUD"; } }
}
