/// <summary>
/// Values for analytics event properties; AmplitudeManager.Send reports each enum by its ToString,
/// so renaming a member changes the reported value.
/// </summary>
public enum AmplitudeContext {
	menu,
	game,
}

/// <summary>
/// ScreenDisplay also takes EScreen values for its from and to.
/// </summary>
public enum AmplitudeScreen {
	not_applicable,
	InGame,
	LoadingLocalGame,
	ResultScreen,
	AchievementUnlockedScreen,
	VictoryScreenSolo,
	TieScreen,
	ScoreboardScreen,
	QuitConfirmationPopup,
}

public enum AmplitudeNavAction {
	not_applicable,
	skip,
	resume,
	local,
	online,
	back,
	yes,
	no,
	chat,
	options,
	profile,
	more_games,
	shop,
	filter_max_player,
	filter_hotbot_swap,
	filter_minimum_karma,
	filter_ranked_game,
	done,
	filter_default,
}

public enum AmplitudeOtherAction {
	not_applicable,
}

public enum AmplitudeEndGameReason {
	quit,
	victory,
	defeat,
}

public enum AmplitudeShopEntryPoint {
	shop_button,
}
