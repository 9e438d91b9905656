/// <summary>
/// The sections of the localization table; each value's name is the section's name in the data file.
/// </summary>
public enum ELocalizationSection
{
	UI_HUD,
	Error_msg,
	Legal_Credits,
	Rules,
	Tutorial,
}
