using System;
using frima.localization.driver;

/// <summary>
/// The keys of each section as enums (the enum's name is the section's name) for the inspector
/// fields of the localization components.
/// </summary>
public static class ELocalizationSections
{
	public enum ESections
	{
		UI_HUD,
		Error_msg,
		Legal_Credits,
		Rules,
		Tutorial,
	}

	public enum UI_HUD
	{
		CARC_UI_GENERIC_OK_BUTTON,
		CARC_UI_GENERIC_CANCEL_BUTTON,
		CARC_UI_GENERIC_YES_TOGGLE,
		CARC_UI_GENERIC_NO_TOGGLE,
		CARC_UI_GENERIC_DELETE_BUTTON,
		CARC_UI_ONLINE_UPDATE_VERSION,
		CARC_UI_MAIN_MENU_POPUP_QUIT_MESSAGE,
		CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE,
		CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT,
		CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT_SINGULAR,
		CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT2,
		CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT_SINGULAR,
		CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT,
		CARC_UI_FTUE_POPUP_MESSAGE,
		CARC_UI_FTUE_DECLINED_POPUP_MESSAGE,
	}

	public enum Error_msg
	{
		CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION,
		CARC_ERROR_GENERIC_RELOAD,
		CARC_ERROR_DISCONNECT_RETURN_TO_MAIN,
		CARC_ERROR_MAIN_MENU_POPUP_CANNOT_DOWNLOAD_DLC,
		CARC_ERROR_SERVERBROWSER_NO20,
		CARC_ERROR_SERVERBROWSER_POPUP_CANNOT_JOIN_MIN_KARMA_RANKING,
		CARC_ERROR_GENERIC_ERROR_TITLE,
		CARC_ERROR_POPUP_CANNOT_JOIN_LOBBY,
	}

	public enum Legal_Credits
	{
		CARC_LEGAL_CREDITS_TITLE,
	}

	public enum Rules
	{
		CARC_RULES_TITLE,
	}

	public enum Tutorial
	{
		CARC_TUTORIAL_WELCOME,
	}

	/// <summary>
	/// The text of a key enum value in the driver's current language, looked up in the section the
	/// enum is named after; the value's name when the table lacks it.
	/// </summary>
	public static string GetString<T>(LocalizationDriver aDriver, T aKey) where T : struct, Enum
	{
		string key = aKey.ToString();
		return (aDriver ?? LocalizationDriver.Current).GetText(typeof(T).Name, key) ?? key;
	}
}
