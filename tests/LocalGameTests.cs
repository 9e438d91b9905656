/*
 * Plays local games end to end through GameManager and the HUD on the test world, with Ann as the
 * human and robot opponents. Start boots the world, resets the game info, adds players and calls
 * LoadGame. Each test then waits, with WaitTurn or W.Until, for the game's own frames to reach a
 * state, and reads it back through the Info, Game and Hud shortcuts. Helpers place meeples
 * straight on the board, read the sounds played and the analytics stop reason, end a game with
 * chosen totals, or find the next board cell the HUD offers.
 */
using System.Collections.Generic;
using System.Linq;
using allalor.screenmanager;
using Analytics;
using com.zenmerix;
using com.zenmerix.server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using W = TestWorld;

public class LocalGameTests
{
	static CarcGameInfo Info { get { return GameManager.Instance.GameInfo; } }
	static GameInstance Game { get { return GameManager.Instance.Game; } }
	static HUDScreen Hud { get { return W.Screen<HUDScreen>(EScreen.HUDScreen); } }

	/// <summary>Ann (human) and aAIs robots in a new local game with a save name; LoadGame is called.</summary>
	static void Start(int aAIs, params EGameVersion[] aVersions)
	{
		W.Boot();
		Info.Reset("GameManager");
		foreach (EGameVersion version in aVersions)
			Info.GameVersions.AddFlag((int)version);
		Info.AddPlayer(new CarcPlayer("Ann", 0, new HumanAgent()));
		for (int i = 1; i <= aAIs; i++)
			Info.AddPlayer(new CarcPlayer("AI" + i, i, new AIAgent((EAILevel)(i % 3))));
		IglooSaveGameManager.Instance.CurrentSaveGame = "Save";
		GameManager.Instance.LoadGame();
	}

	static void WaitTurn(int aTurn)
	{
		// The wait ends only when the turn counter matches and the flow is in its PlayTurn phase,
		// so a game still loading or between turns keeps it waiting; it gives up at the limit
		// 3000.
		W.Until(() => Game != null && Game.GameFlow != null && Info.CarcGameState.TurnPlayed == aTurn && Game.GameFlow.Phase == GameFlow.EGamePhase.PlayTurn, 3000);
	}

	/// <summary>Ann lays the drawn tile where it first fits with a follower on its first feature; the robots answer.</summary>
	static void AnnPlays()
	{
		// Takes the first valid placement of the drawn tile; the final 0 in the move is the
		// feature that gets the follower.
		GameEvent move = Game.Board.BoardState.GetValidPlacements(Game.GameFlow.CurrentTile)[0];
		Assert.True(Game.GameFlow.PlayHumanMove(move.X, move.Y, move.Rotation, 0));
		// Turns count from 0 and each player plays once, so with Ann and one robot the wait ends
		// at turn 2, back on Ann.
		WaitTurn(Info.PlayerCount);
	}

	/// <summary>
	/// Names of the clips played as one-shots on the sound manager's SFX source, in order.
	/// </summary>
	static List<string> Sfx() { return SoundManager.Instance.m_SFXSource.PlayedOneShots.Select(c => c.name).ToList(); }

	/// <summary>
	/// Single fails unless exactly one match_stop event was sent.
	/// </summary>
	static string Reason() { return AnalyticsService.Events.Single(e => e.Name == "match_stop").Properties["reason"].ToString(); }

	/// <summary>A meeple of aPlayer on the region's first part.</summary>
	static MeepleData Put(CarcPlayer aPlayer, Region aRegion, EMeepleType aType)
	{
		// The meeple goes on the first part listed for the region's root.
		RegionPart part = aRegion.Root.Parts[0];
		return Game.Board.PlaceMeeple(aPlayer, part.X, part.Y, part.Feature, aType);
	}

	/// <summary>
	/// Takes the first root region of the type in the board's order; First throws when there is
	/// none.
	/// </summary>
	static Region Root(ERegionType aType) { return Game.Board.BoardState.GetAllRootRegions().First(r => r.Type == aType); }

	[Fact]
	public void APlayedOutGameCountsForTheProfilesRateRules()
	{
		Start(2);
		// Ann's agent becomes an easy robot, so the game plays itself to the end.
		Info.Players[0].Agent = new AIAgent(EAILevel.Easy);
		W.Until(() => W.Open(EScreen.ResultScreen), 5000);
		// The played-out game is counted once and recorded as not won.
		Assert.Equal(1, IglooSaveGameManager.Instance.DataProfile.m_GamePlayed);
		Assert.False(IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon);
	}

	[Fact]
	public void LoadGameBuildsTheBoardAndHudPlaysTheSoundsAndStartsTheGame()
	{
		Start(2, EGameVersion.Abbot);
		// The loading screen is open straight after LoadGame and must be gone by the first turn.
		Assert.True(W.Open(EScreen.LoadingScreen));
		int started = 0;
		// The listener is added after LoadGame: the started event must still come later, and only
		// once.
		GenericEventManager.Instance.AddListener(EGlobalEvent.OnGameStarted, () => started++);
		WaitTurn(0);
		Assert.False(W.Open(EScreen.LoadingScreen));
		Assert.Equal(1, started);
		Assert.True(Info.CarcGameState.IsStarted);
		// Only the start tile is on the board.
		Assert.Equal(1, Game.Board.BoardState.TileCount);
		List<Tile> pile = TileManager.Instance.TilesLeft;
		// Expansion tiles are in the pile only for the versions asked for.
		Assert.Contains(pile, t => t.m_Version == EGameVersion.Abbot);
		Assert.DoesNotContain(pile, t => t.m_Version == EGameVersion.BigMeeple);
		HUDPlayer[] panels = Hud.GetComponentsInChildren<HUDPlayer>();
		Assert.Equal(new[] { "Ann", "AI1", "AI2" }, panels.Select(p => p.Name[0].text));
		Assert.All(panels, p => Assert.Equal(p.Player.PlayerColor, p.FlagImage.color));
		Assert.All(panels, p => Assert.Equal("8", p.MeepleNumberTxt.text));
		Assert.All(panels, p => Assert.Equal("0", p.PointsNumberTxt.text));
		// GameBegins must be the only sound so far.
		Assert.Equal(new[] { "GameBegins" }, Sfx());
		Assert.Equal("InGameMusic", SoundManager.Instance.m_MusicSource.clip.name);
		Assert.True(SoundManager.Instance.m_MusicSource.isPlaying);
	}

	[Fact]
	public void SaveLocalGameThenResumeBringsBackTheSamePlayersAndTurn()
	{
		Start(1);
		WaitTurn(0);
		AnnPlays();
		GameManager.Instance.SaveLocalGame();
		// Exactly one save is expected on disk.
		SaveGameDataManager.SaveGameStruct save = SaveGameDataManager.ReadAll(IglooSaveGameManager.Instance.SaveGamePath).Single();
		// Name, agent type, meeples on the board and score per player, joined into one string to
		// compare after the resume.
		string before = string.Join(";", Info.Players.Select(p => p.Name + p.Agent.PlayerType + p.MeeplesOnBoard.Count + p.Score));
		int tiles = Game.Board.BoardState.TileCount;
		GameInstance old = Game;
		GameManager.Instance.ResumeLocalGame(save);
		// old == null uses Unity's overloaded equality, which turns true once the old GameInstance
		// is destroyed; a plain reference test would stay false.
		W.Until(() => old == null && Game != null && Info.CarcGameState.IsStarted, 1000);
		Assert.Equal(before, string.Join(";", Info.Players.Select(p => p.Name + p.Agent.PlayerType + p.MeeplesOnBoard.Count + p.Score)));
		// Ann and the robot each played once, so it is turn 2 and Ann is to play.
		Assert.Equal(2, Info.CarcGameState.TurnPlayed);
		Assert.Equal(tiles, Game.Board.BoardState.TileCount);
		Assert.Equal("Ann", Info.CurrentPlayer.Name);
	}

	[Fact]
	public void NoSaveForAnOnlineOrCheatLoadedGameAndLoadTutoLoadsTheTutorial()
	{
		Start(1);
		WaitTurn(0);
		// Neither an online game nor one loaded with a cheat round may be saved.
		Info.IsOnline = true;
		GameManager.Instance.SaveLocalGame();
		Info.IsOnline = false;
		GameManager.Instance.Cheat_LoadRound = 3;
		GameManager.Instance.SaveLocalGame();
		Assert.Equal(0, IglooSaveGameManager.Instance.LocalSaveGameCount);
		GameManager.Instance.QuitGame();
		W.Until(() => W.Open(EScreen.MainMenuScreen));
		GameManager.Instance.LoadTuto();
		W.Until(() => Game != null && W.Open(EScreen.HUDScreen));
		// LoadTuto is expected to start the tutorial manager and put a CameraTarget in the scene.
		Assert.True(TutorialManager.Instance.IsRunning);
		Assert.NotNull(Object.FindObjectOfType<CameraTarget>());
	}

	/// <summary>Ends the game with these totals (Ann, AI1, AI2) and two new achievements.</summary>
	static void EndWith(int aAnn, int aAI1, int aAI2)
	{
		Start(2);
		WaitTurn(0);
		// A logged-in account whose id is given to Ann's player.
		Player me = OnlineServer.Current.AddAccount("me", "pw");
		W.LogIn("me", "pw");
		Info.Players[0].WWWPlayerID = me.w_w_w_id;
		int[] points = { aAnn, aAI1, aAI2 };
		// Ann, AI1 and AI2 get the given points in that order.
		for (int i = 0; i < 3; i++)
			Game.ScoreSystem.AddPoints(Info.Players[i], points[i]);
		AchievementManager.Instance.Unlock(EAchievementType.FirstGame);
		AchievementManager.Instance.Unlock(EAchievementType.HundredPoints);
		// The end test expects this save to be gone once the game ends.
		GameManager.Instance.SaveLocalGame();
		// Called twice on purpose: the end test still expects a single result screen.
		Game.StartEndOfGameSequence();
		Game.StartEndOfGameSequence();
	}

	static void ContinueTo(EScreen aNext)
	{
		// The last BaseScreen in hierarchy order is taken as the one on top.
		BaseScreen top = ScreenManager.Instance.GetComponentsInChildren<BaseScreen>().Last();
		W.Click(top, "m_ContinueBtn");
		Assert.True(W.Open(aNext));
	}

	[Fact]
	public void EndOfGameShowsResultVictoryAchievementsThenScoreboard()
	{
		EndWith(12, 5, 9);
		W.Frames(1);
		// One frame after the end sequence starts, the HUD's end panel is showing.
		Assert.True(Hud.m_EndPanel.activeSelf);
		Assert.Equal(0, IglooSaveGameManager.Instance.LocalSaveGameCount);
		W.Until(() => W.Open(EScreen.ResultScreen));
		Assert.Single(ScreenManager.Instance.GetScreens(EScreen.ResultScreen));
		W.Until(() => W.Open(EScreen.VictoryScreenSolo));
		// The result screen closes before the victory screen shows.
		Assert.False(W.Open(EScreen.ResultScreen));
		Assert.Equal("Ann", W.Screen<WinnerScreen>(EScreen.VictoryScreenSolo).m_WinnersText.text);
		// Ann has the top score, so the stop reason is victory.
		Assert.Equal("victory", Reason());
		// One achievement screen shows per unlock, in unlock order.
		ContinueTo(EScreen.AchievementUnlockedScreen);
		Assert.Contains("First game", W.Text(W.Screen<AchievementUnlockedScreen>(EScreen.AchievementUnlockedScreen)));
		ContinueTo(EScreen.AchievementUnlockedScreen);
		Assert.Contains("A hundred points", W.Text(W.Screen<AchievementUnlockedScreen>(EScreen.AchievementUnlockedScreen)));
		ContinueTo(EScreen.ScoreboardScreen);
		// Scores run in descending order, Ann 12, AI2 9, AI1 5, each name followed by its score on
		// its own line.
		Assert.StartsWith("Ann\n12\nAI2\n9\nAI1\n5\n", W.Text(W.Screen<ScoreboardScreen>(EScreen.ScoreboardScreen)));
	}

	[Fact]
	public void ATieShowsTheTieScreenAndRecordsMyDefeat()
	{
		EndWith(3, 9, 9);
		W.Until(() => W.Open(EScreen.TieScreen));
		// AI1 and AI2 share the top 9, named in player order; Ann's 3 makes the recorded reason
		// defeat.
		Assert.Equal("AI1, AI2", W.Screen<WinnerScreen>(EScreen.TieScreen).m_WinnersText.text);
		Assert.Equal("defeat", Reason());
	}

	[Fact]
	public void SkipGameResultJumpsToTheAchievements()
	{
		EndWith(12, 5, 9);
		W.Until(() => W.Open(EScreen.ResultScreen));
		W.Click(W.Screen<ResultScreen>(EScreen.ResultScreen), "m_SkipBtn");
		Assert.False(W.Open(EScreen.ResultScreen));
		Assert.True(W.Open(EScreen.AchievementUnlockedScreen));
		// Even 200 frames later the skipped victory screen must not come back.
		W.Frames(200);
		Assert.False(W.Open(EScreen.VictoryScreenSolo));
	}

	[Fact]
	public void ClosedRegionScoringMovesTheCameraReturnsMeeplesAndShowsPointsOncePerOwner()
	{
		Start(1);
		WaitTurn(0);
		CarcPlayer ann = Info.Players[0], ai1 = Info.Players[1];
		Region city = Root(ERegionType.City);
		// Ann goes on the city and on a field, AI1 on a road; all three are then queued as closing
		// the city, so the scoring runs for three meeples with two owners.
		MeepleData[] meeples = {
			Put(ann, city, EMeepleType.Follower),
			Put(ann, Root(ERegionType.Field), EMeepleType.Follower),
			Put(ai1, Root(ERegionType.Road), EMeepleType.Follower) };
		GameObject[] objects = meeples.Select(m => m.MeepleObject).ToArray();
		Game.ClearRegionToAnimClose();
		foreach (MeepleData meeple in meeples)
			Game.AddRegionToAnimClose(meeple, city);
		// The camera target's position is logged only when it changes, giving the list of places
		// it stopped at.
		bool done = false;
		float risen = 0f;
		List<Vector3> cameraStops = new List<Vector3>();
		Game.StartCoroutine(Game.StartAnimPointsCloseRegion(() => done = true));
		W.Until(() =>
		{
			Vector3 at = GameManager.Instance.CamTarget.transform.position;
			if (cameraStops.Count == 0 || cameraStops.Last() != at)
				cameraStops.Add(at);
			risen = Mathf.Max(risen, objects[0].transform.position.y);
			return done;
		});
		// The last three stops are the three meeple slots, in the order they were queued.
		Assert.Equal(meeples.Select(m => m.MeepleSlot.position), cameraStops.Skip(cameraStops.Count - 3));
		// The first meeple's object rises above 5 during the animation.
		Assert.True(risen > 5f);
		// Points are shown once for each of the two owners.
		Assert.Equal(new[] { 1, 0 }, city.ShownPoints);
		Assert.All(meeples, m => Assert.Null(m.MeepleObject));
		// Each meeple object goes back to the game's pool: inactive and parented under the pool
		// creator.
		Assert.All(objects, o => Assert.True(!o.activeSelf && o.transform.parent == GameManager.Instance.PoolCreatorGame.transform));
		// Ann's count reads 7 and AI1 has 7 followers: every meeple placed above is back.
		Assert.Equal("7", Hud.GetHUDPlayer(ann).MeepleNumberTxt.text);
		Assert.Equal(7, ai1.MeeplesLeft[EMeepleType.Follower]);
		// FeatureCompleted plays twice, once per owner.
		Assert.Equal(2, Sfx().Count(s => s == "FeatureCompleted"));
	}

	[Fact]
	public void WithoutFullAnimationTheMeepleGoesBackAndThePointsShowAtOnce()
	{
		Start(1);
		WaitTurn(0);
		IglooSaveGameManager.Instance.DataSettings.m_FullInGameAnim = false;
		Region road = Root(ERegionType.Road);
		MeepleData meeple = Put(Info.Players[1], road, EMeepleType.Follower);
		bool done = false;
		// With full in-game animation off the callback runs inside the call, with no frame in
		// between.
		Game.ShowMeepleNScoreFX(meeple, road, () => done = true);
		Assert.True(done);
		Assert.Null(meeple.MeepleObject);
		Assert.Equal(7, Info.Players[1].MeeplesLeft[EMeepleType.Follower]);
		Assert.Equal(new[] { 1 }, road.ShownPoints);
	}

	[Fact]
	public void RefreshRegionViewerSwitchesFieldsOnlyInTheMainGameUnlessForced()
	{
		Start(1);
		WaitTurn(0);
		Region field = Root(ERegionType.Field), city = Root(ERegionType.City);
		Put(Info.Players[0], field, EMeepleType.Follower);
		// With the viewer on, only the field with a meeple lights up, in its owner's colour; the
		// city stays off.
		Game.RegionViewerActive = true;
		Game.RefreshRegionViewer();
		Assert.True(field.ViewerActive);
		Assert.Equal(Info.Players[0].PlayerColor, field.ViewerColor);
		Assert.False(city.ViewerActive);
		// Outside the main game an unforced refresh leaves the field lit even with the viewer off;
		// the forced one turns it off.
		Game.IsMainThread = false;
		Game.RegionViewerActive = false;
		Game.RefreshRegionViewer();
		Assert.True(field.ViewerActive);
		Game.RefreshRegionViewer(true);
		Assert.False(field.ViewerActive);
	}

	[Fact]
	public void PauseDispatchesAndQuitGameReturnsToTheMenuWithTheGameTornDown()
	{
		Start(1);
		WaitTurn(0);
		List<bool> paused = new List<bool>();
		// Each OnGamePaused value is recorded, to check for one true and then one false.
		GenericEventManager.Instance.AddListener<bool>(EGlobalEvent.OnGamePaused, paused.Add);
		GameManager.Instance.PauseGame();
		Assert.True(GameManager.Instance.GamePaused);
		GameManager.Instance.UnPauseGame();
		Assert.Equal(new[] { true, false }, paused);
		GameManager.Instance.QuitGame();
		W.Until(() => W.Open(EScreen.MainMenuScreen));
		// One more frame lets the game be torn down; Game == null relies on Unity's equality for
		// destroyed objects.
		W.Frames(1);
		Assert.True(Game == null);
		Assert.False(W.Open(EScreen.HUDScreen));
		// Quitting clears the player list.
		Assert.Equal(0, Info.PlayerCount);
	}

	[Fact]
	public void HudPanelShowsColourMeeplesPointsAvatarTurnAndDetail()
	{
		// These two versions give an inventory of Follower, BigFollower, Builder and Pig, 10
		// meeples in all.
		Start(1, EGameVersion.BigMeeple, EGameVersion.FarmersAndPigs);
		WaitTurn(0);
		CarcPlayer ann = Info.Players[0], ai1 = Info.Players[1];
		HUDPlayer panel = Hud.GetHUDPlayer(ann), robot = Hud.GetHUDPlayer(ai1);
		Assert.Equal(ann.PlayerColor, panel.MeepleTotal.color);
		Assert.All(panel.MeepleImages, m => Assert.Equal(ann.PlayerColor, m.m_Image.color));
		Assert.Equal(new[] { EMeepleType.Follower, EMeepleType.BigFollower, EMeepleType.Builder, EMeepleType.Pig },
			panel.m_PlayerMeepleInventory.m_List.Where(m => m.m_MeepleObj.activeSelf).Select(m => m.m_Type).OrderBy(t => t));
		Assert.Equal("10", panel.MeepleNumberTxt.text);
		// Putting a follower drops the total to 9 and the follower line to 6.
		Put(ann, Root(ERegionType.City), EMeepleType.Follower);
		Assert.Equal("9", panel.MeepleNumberTxt.text);
		Assert.Equal("6", panel.m_PlayerMeepleInventory.m_List.First(m => m.m_Type == EMeepleType.Follower).m_Text.text);
		// Clears the meeple shine, so the checks below show that points make only the points panel
		// shine.
		panel.MeepleAnimator.ResetTrigger("ShineTrigger");
		Game.ScoreSystem.AddPoints(ann, 4);
		Assert.Equal("4", panel.PointsNumberTxt.text);
		Assert.True(panel.PointsAnimator.GetBool("ShineTrigger"));
		Assert.False(panel.MeepleAnimator.GetBool("ShineTrigger"));
		Assert.True(panel.HumanAvatar.gameObject.activeSelf);
		// AI1 at level 1 shows the medium avatar; a new agent switches the avatar at once.
		Assert.True(robot.MediumAIAvatar.gameObject.activeSelf);
		ai1.Agent = new AIAgent(EAILevel.Hard);
		Assert.True(robot.HardAIAvatar.gameObject.activeSelf && !robot.MediumAIAvatar.gameObject.activeSelf);
		Assert.True(panel.PlayerAnimator.GetBool("IsPlayerTurn"));
		Assert.False(robot.PlayerAnimator.GetBool("IsPlayerTurn"));
		panel.ActivateMeepleDetail(true);
		Assert.True(panel.MeepleDetail.activeSelf);
		Assert.Equal("6", panel.MeepleImages.First(m => m.m_MeepleType == EMeepleType.Follower).m_MeepleCountText.text);
		// The Abbot is not in this game, so its image shows the inactive sprite, which is read
		// from the first image.
		Assert.Equal(panel.MeepleImages[0].m_Inactive, panel.MeepleImages.First(m => m.m_MeepleType == EMeepleType.Abbot).m_Image.sprite);
		// The info switch flips the panel to its meeple inventory.
		W.Click(panel, "OnInfoSwitchClick");
		Assert.True(panel.PlayerAnimator.GetBool("Bool_MeepleInventory"));
	}

	[Fact]
	public void OnlineHudPanelShowsTheClockLowClockPresenceAndUserLeft()
	{
		Start(1);
		WaitTurn(0);
		AnnPlays();
		CarcPlayer ann = Info.Players[0], ai1 = Info.Players[1];
		// Turns the running game online with a human opponent and starts the HUD again for that.
		Info.IsOnline = true;
		NordadexManager.Instance.DowManager.Persistence.CurrentGameDetails = new GameDetails();
		ai1.Agent = new HumanAgent();
		// With 61 s left the clock shows whole minutes, 1m, and is not yet low.
		ann.SetClock(600, 61);
		Hud.StartCoroutine(Hud.Initialize(Info.Players));
		W.Frames(3);
		HUDPlayer panel = Hud.GetHUDPlayer(ann), other = Hud.GetHUDPlayer(ai1);
		Hud.SetCurrentPlayer(ann);
		W.Frames(1);
		Assert.Equal("1m", panel.Clock.text);
		Assert.False(panel.ClockAnimator.GetBool("isTimeOut"));
		// Under a minute the clock shows seconds, the timeout flag goes on, and LowClock plays
		// once.
		ann.SetClock(600, 59);
		W.Frames(2);
		Assert.Equal("59s", panel.Clock.text);
		Assert.True(panel.ClockAnimator.GetBool("isTimeOut"));
		Assert.Single(Sfx(), "LowClock");
		// At 0 the clock is hidden.
		ann.SetClock(600, 0);
		W.Frames(1);
		Assert.False(panel.ClockParent.activeSelf);
		// Absent sets the disconnected flag; InGame clears it.
		ai1.Presence = EPlayerPresence.Absent;
		Assert.True(other.PlayerAnimator.GetBool("IsDisconnected"));
		ai1.Presence = EPlayerPresence.InGame;
		Assert.False(other.PlayerAnimator.GetBool("IsDisconnected"));
		// An absent player handed to a robot is marked as having left.
		ai1.Presence = EPlayerPresence.Absent;
		ai1.Agent = new AIAgent(EAILevel.Hard);
		Assert.True(other.m_UserLeave.activeSelf);
		// Ann becomes a robot so the game runs on; the mark is still there after Ann's turn makes
		// 3 and gone once AI1's turn makes 4.
		ann.Agent = new AIAgent(EAILevel.Easy);
		W.Until(() => Info.CarcGameState.TurnPlayed == 3);
		Assert.True(other.m_UserLeave.activeSelf);
		W.Until(() => !other.m_UserLeave.activeSelf);
		Assert.Equal(4, Info.CarcGameState.TurnPlayed);
	}

	/// <summary>
	/// The board cells the HUD offers are buttons named "Cell " followed by x,y.
	/// </summary>
	static Button Cell() { return Hud.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name.StartsWith("Cell ")); }

	/// <summary>Waits for my turn's buttons and turns the tile until a cell is offered: the first one (null: the game ended).</summary>
	static Button MyTurn()
	{
		W.Until(() => W.Button(Hud, "m_RotateBtn") != null || Game.EndGameSequenceStarted, 3000);
		if (Game.EndGameSequenceStarted)
			return null;
		// Rotates until at least one cell is offered for the drawn tile.
		while (Cell() == null)
			W.Click(Hud, "m_RotateBtn");
		return Cell();
	}

	[Fact]
	public void TheUserPlaysALocalGameAgainstARobotToTheScoreboardThroughTheHudsButtons()
	{
		Start(1);
		WaitTurn(0);
		Tile tile = Game.GameFlow.CurrentTile;
		// The tile text starts with the id and the edges.
		Assert.StartsWith("Tile " + tile.m_Id + ": " + tile.m_Edges, Hud.m_TileText.text);
		W.Click(Hud, "m_FollowerBtn");
		Assert.Contains("follower: " + tile.Features[0].Type, Hud.m_TileText.text);
		// (0,0) holds the start tile, so the move is refused and nothing is laid.
		Assert.False(Game.GameFlow.PlayHumanMove(0, 0, 0));
		W.Frames(2);
		Assert.Equal(1, Game.Board.BoardState.TileCount);
		Assert.NotNull(W.Button(Hud, "m_RotateBtn"));
		Button cell = MyTurn();
		string shown = Hud.m_TileText.text;
		// Drops the 5 characters of "Cell " to leave x and y.
		string[] xy = cell.name.Substring(5).Split(',');
		W.Click(Hud, cell.name);
		Assert.Null(W.Button(Hud, "m_RotateBtn"));
		PlacedTile laid = Game.Board.BoardState.GetTile(int.Parse(xy[0]), int.Parse(xy[1]));
		// The text read before the click shows the edges as rotated when laid, each side s read
		// through GetEdge.
		Assert.StartsWith("Tile " + tile.m_Id + ": " + string.Concat(Enumerable.Range(0, 4).Select(s => tile.GetEdge(s, laid.Rotation))), shown);
		Assert.Same(tile, laid.Tile);
		// Ann's follower went down with the tile: 6 left.
		Assert.Equal("6", Hud.GetHUDPlayer(Info.Players[0]).MeepleNumberTxt.text);
		int turns = 1;
		// turns counts Ann's moves; the first was made above.
		for (cell = MyTurn(); cell != null; cell = MyTurn(), turns++)
		{
			Assert.Equal("Ann", Info.CurrentPlayer.Name);
			W.Click(Hud, cell.name);
		}
		W.Until(() => W.Open(EScreen.VictoryScreenSolo) || W.Open(EScreen.TieScreen), 2000);
		while (!W.Open(EScreen.ScoreboardScreen))
			W.Click(ScreenManager.Instance.GetComponentsInChildren<BaseScreen>().Last(), "m_ContinueBtn");
		Assert.Empty(TileManager.Instance.TilesLeft);
		// Every turn lays one tile besides the start tile.
		Assert.Equal(Game.Board.BoardState.TileCount - 1, Info.CarcGameState.TurnPlayed);
		// Ann starts and turns alternate, so she has (TurnPlayed + 1) / 2 of them: 71 turns give
		// 36.
		Assert.Equal((Info.CarcGameState.TurnPlayed + 1) / 2, turns);
		Assert.Equal(Info.Players.OrderByDescending(p => p.Score).Select(p => p.Name), W.Screen<ScoreboardScreen>(EScreen.ScoreboardScreen).Players.Select(p => p.Name));
	}

	[Fact]
	public void TheHudSwitchesShowTheFieldsOwnersAndAPanelsMeepleDetail()
	{
		Start(1);
		W.Until(() => TileManager.Instance.StartTile != null);
		// Cloister tiles with fields on all four sides; the test needs at least four of them.
		List<Tile> cloisters = TileManager.Instance.TilesLeft.FindAll(t => t.m_Edges == "FFFF" && t.m_Cloister);
		TileManager.Instance.TilesLeft.Remove(cloisters[0]);
		// The first one goes to the front of the pile, so it is Ann's first drawn tile.
		TileManager.Instance.TilesLeft.Insert(0, cloisters[0]);
		WaitTurn(0);
		// Ann's field of the start tile, and AI1's two fields either side of the cell south of it.
		Put(Info.Players[0], Root(ERegionType.Field), EMeepleType.Follower);
		// x is -1 and 1, so cloisters[1] and cloisters[3] go to (-1,-1) and (1,-1), each with an
		// AI1 follower on its feature 0.
		for (int x = -1; x <= 1; x += 2)
		{
			Game.Board.PlaceTile(TileManager.Instance.TakeTile(cloisters[x + 2].m_Id), x, -1, 0);
			Put(Info.Players[1], Game.Board.BoardState.GetRegion(x, -1, 0), EMeepleType.Follower);
		}
		W.Click(Hud, "m_RegionViewerBtn");
		// Feature 2 of the start tile at (0,0) is read as Ann's field.
		Region field = Game.Board.BoardState.GetRegion(0, 0, 2);
		Assert.True(field.ViewerActive);
		Assert.Equal(Info.Players[0].PlayerColor, field.ViewerColor);
		// Laying Ann's cloister south of the start tile joins her field to AI1's two, which then
		// shows in AI1's colour; the region is fetched again after the join.
		W.Click(Hud, "Cell 0,-1");
		field = Game.Board.BoardState.GetRegion(0, 0, 2);
		Assert.Equal(Info.Players[1].PlayerColor, field.ViewerColor);
		W.Click(Hud, "m_RegionViewerBtn");
		Assert.False(field.ViewerActive);
		HUDPlayer panel = Hud.GetHUDPlayer(Info.Players[0]);
		// HUDPlayer_Ann_MeepleDetail toggles the detail panel open and then shut.
		W.Click(panel, "HUDPlayer_Ann_MeepleDetail");
		Assert.True(panel.MeepleDetail.activeSelf);
		Assert.Equal("6", panel.MeepleImages.First(m => m.m_MeepleType == EMeepleType.Follower).m_MeepleCountText.text);
		W.Click(panel, "HUDPlayer_Ann_MeepleDetail");
		Assert.False(panel.MeepleDetail.activeSelf);
	}

	[Fact]
	public void TheTutorialPlaysMeAgainstTheTutorialRobotAndLeavesTheResumedSaveAlone()
	{
		Start(1);
		WaitTurn(0);
		// Quitting leaves a save, which is resumed and quit again before its data is recorded.
		W.Click(Hud, "m_QuitBtn");
		W.Until(() => W.Open(EScreen.MainMenuScreen) && Game == null);
		string folder = IglooSaveGameManager.Instance.SaveGamePath;
		GameManager.Instance.ResumeLocalGame(SaveGameDataManager.ReadAll(folder).Single());
		W.Until(() => Game != null && W.Open(EScreen.HUDScreen));
		W.Click(Hud, "m_QuitBtn");
		W.Until(() => W.Open(EScreen.MainMenuScreen) && Game == null);
		string saved = SaveGameDataManager.ReadAll(folder).Single().m_Data.m_GameData;
		W.Click(W.Screen<MainMenuScreen>(EScreen.MainMenuScreen), "OnOptionClick");
		W.Click(W.Screen<OptionMenu>(EScreen.OptionMenu), "OnTutorialClick");
		WaitTurn(0);
		Assert.True(Info.IsTutorial());
		// The players are the logged-in account name as a human and Robot with the Tutorial type.
		Assert.Equal(new[] { LoginPopup.AccountName + EPlayerType.Human, "Robot" + EPlayerType.Tutorial }, Info.Players.Select(p => p.Name + p.Agent.PlayerType));
		Assert.True(Hud.GetHUDPlayer(Info.Players[1]).EasyAIAvatar.gameObject.activeSelf);
		TutorialLocalizationComponent tutorial = Object.FindObjectOfType<TutorialLocalizationComponent>();
		Assert.Equal("Welcome! This short tutorial teaches you the basics.", tutorial.m_TextMeshPro.text);
		// The tutorial camera sits where the main camera is.
		Assert.Equal(Camera.main.transform.position, tutorial.GetComponent<TutorialCamera>().transform.position);
		W.Click(Hud, MyTurn().name);
		WaitTurn(2);
		Assert.True(Info.IsTutorial());
		W.Click(Hud, "m_QuitBtn");
		W.Until(() => W.Open(EScreen.MainMenuScreen) && Game == null);
		Assert.False(TutorialManager.Instance.IsRunning);
		// The tutorial must leave the local save's data unchanged.
		Assert.Equal(saved, SaveGameDataManager.ReadAll(folder).Single().m_Data.m_GameData);
	}
}
