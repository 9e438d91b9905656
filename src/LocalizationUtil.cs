using frima.localization.driver;

public static class LocalizationUtil
{
	/// <summary>
	/// The text of a key of the section in the current language. Anything that is not a key of the
	/// section (an already localized text, an empty header) comes back unchanged; null gives "".
	/// </summary>
	public static string LocalizeString(ELocalizationSection aSection, string aKey)
	{
		if (string.IsNullOrEmpty(aKey))
			return string.Empty;
		return LocalizationDriver.Current.GetText(aSection.ToString(), aKey) ?? aKey;
	}
}
