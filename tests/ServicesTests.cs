/*
 * Exercises the app's services (connection pinging, avatar loading, build info, purchases,
 * achievements, localized labels, the cheat screen and event dispatch) against the TestWorld
 * harness, which boots the app, advances frames and serves files from an in-memory map. Each test
 * starts with TestWorld.Boot and steps the game with Frames or Until. Listen, Pings and LogIn read
 * or drive shared singletons. Png and Gif build minimal valid images by hand so avatar downloads
 * have real pictures to decode. Tests that change static state (network address, language, stderr,
 * verbose logging) put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using allalor.screenmanager;
using Allalor.Igloo.CheatManager;
using Assets.Scripts.Localization;
using com.zenmerix;
using com.zenmerix.server;
using frima.localization.driver;
using NordadexDigital.PlayReal.Plugin.Network;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// Records the argument of every dispatch of aEvent, so tests can count events or check their
	/// payloads in order.
	/// </summary>
	static List<object> Listen(EGlobalEvent aEvent)
	{
		List<object> heard = new List<object>();
		// The listener is never removed, so the list keeps growing for the rest of the boot.
		GenericEventManager.Instance.AddListener<object>(aEvent, a => heard.Add(a));
		return heard;
	}

	static int Pings()
	{
		// Counts every request so far for the ping path; it locks the request log as every other
		// read of it in this file does.
		lock (TestWorld.Requests) { return TestWorld.Requests.Count(p => p == "/generate_204"); }
	}

	static Player LogIn()
	{
		// The account must exist on the fake server before TestWorld.LogIn can sign in with the
		// same credentials.
		Player me = OnlineServer.Current.AddAccount("me", "pw");
		TestWorld.LogIn("me", "pw");
		return me;
	}

	/// <summary>
	/// Writes one PNG chunk: big-endian data length, type plus data, then a CRC-32 computed over
	/// the type and data only.
	/// </summary>
	static void Chunk(BinaryWriter aOut, string aType, byte[] aData)
	{
		byte[] body = System.Text.Encoding.ASCII.GetBytes(aType).Concat(aData).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in body)
		{
			crc ^= b;
			// Bitwise CRC-32 with the reflected polynomial; the mask is all ones when the low bit
			// is set and zero otherwise, so the polynomial is XORed in only on odd bits.
			for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
		}
		aOut.Write(BE((uint)aData.Length)); aOut.Write(body); aOut.Write(BE(~crc));
	}

	/// <summary>
	/// Big-endian order, as PNG requires; 20 becomes 00 00 00 14.
	/// </summary>
	static byte[] BE(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

	static byte[] Png(int aW, int aH)
	{
		MemoryStream raw = new MemoryStream(), compressed = new MemoryStream(), png = new MemoryStream();
		// Each scanline is a filter byte of 0 (no filter) followed by aW RGB triples of 200, so a
		// 20x12 image is 12 rows of 61 bytes.
		for (int y = 0; y < aH; y++) { raw.WriteByte(0); raw.Write(Enumerable.Repeat((byte)200, aW * 3).ToArray()); }
		// The zlib stream must be disposed before compressed is read, or the final deflate block
		// is not flushed; the true argument keeps compressed open.
		using (ZLibStream zs = new ZLibStream(compressed, CompressionLevel.Fastest, true)) zs.Write(raw.ToArray());
		BinaryWriter w = new BinaryWriter(png);
		w.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10 });
		// IHDR holds width and height, then bit depth 8, colour type 2 (RGB) and zero compression,
		// filter and interlace methods.
		Chunk(w, "IHDR", BE((uint)aW).Concat(BE((uint)aH)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
		Chunk(w, "IDAT", compressed.ToArray());
		Chunk(w, "IEND", new byte[0]);
		return png.ToArray();
	}

	/// <summary>A one-colour GIF whose LZW data sends a clear code before each pixel, so codes stay 3 bits.</summary>
	static byte[] Gif(int aW, int aH)
	{
		List<byte> gif = new List<byte>(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
		byte[] size = { (byte)aW, (byte)(aW >> 8), (byte)aH, (byte)(aH >> 8) };
		// Screen size is little-endian; this block also declares a two-entry global colour table
		// and starts the image descriptor at position 0,0.
		gif.AddRange(size); gif.AddRange(new byte[] { 0x80, 0, 0, 255, 0, 0, 0, 0, 255, 0x2C, 0, 0, 0, 0 });
		// After the image size come zero descriptor flags and an LZW minimum code size of 2, which
		// makes the clear code 4 and the end code 5.
		gif.AddRange(size); gif.AddRange(new byte[] { 0, 2 });
		List<byte> data = new List<byte>();
		int bits = 0, n = 0;
		// Each pixel becomes the pair (clear, 0), and a single end code finishes the stream; a
		// 12x10 image gives 481 codes.
		foreach (int code in Enumerable.Range(0, aW * aH * 2).Select(i => i % 2 == 0 ? 4 : 0).Append(5))
		{
			bits |= code << n; n += 3;
			while (n >= 8) { data.Add((byte)bits); bits >>= 8; n -= 8; }
		}
		if (n > 0) data.Add((byte)bits);
		// GIF image data is split into sub-blocks of at most 255 bytes, each with its length in
		// front.
		for (int i = 0; i < data.Count; i += 255)
		{
			List<byte> block = data.Skip(i).Take(255).ToList();
			gif.Add((byte)block.Count); gif.AddRange(block);
		}
		// A zero-length sub-block ends the image data, and the trailer byte ends the file.
		gif.AddRange(new byte[] { 0, 0x3B });
		return gif.ToArray();
	}

	[Fact]
	public void ALostConnectionIsRetriedWarnedOnceAndARestoredOneIsAnnounced()
	{
		TestWorld.Boot();
		ConnectionManager connection = ConnectionManager.Instance;
		ScreenLayouts.SetField(connection, "m_WarnOnReconnect", true);
		List<object> errors = Listen(EGlobalEvent.OnInternetError), reconnected = Listen(EGlobalEvent.OnInternetReconnected);
		TestWorld.Frames(6, 1f);
		Assert.True(Pings() >= 1);
		Assert.True(connection.Connected);
		TestWorld.Online = false;
		int before = Pings();
		TestWorld.Until(() => errors.Count > 0, 20, 1f);
		// Exactly two more pings are sent after going offline before the single error: the failed
		// periodic ping and one retry.
		Assert.Equal(before + 2, Pings());
		Assert.False(connection.Connected);
		// Staying offline for 15 more frames must not raise the error again.
		TestWorld.Frames(15, 1f);
		Assert.Single(errors);
		Assert.Empty(reconnected);
		TestWorld.Online = true;
		TestWorld.Until(() => reconnected.Count > 0, 20, 1f);
		Assert.True(connection.Connected);
		Assert.Contains("Online game", TestWorld.Screen<GenericPopup>(EScreen.GenericPopup).Content);
		// Further frames online must bring neither a second reconnect announcement nor a new
		// error.
		TestWorld.Frames(12, 1f);
		Assert.Single(reconnected);
		Assert.Single(errors);
	}

	[Fact]
	public void PingCallbacksAreAnsweredInOrderAndStopHoldsThePeriodicPing()
	{
		TestWorld.Boot();
		ConnectionManager connection = ConnectionManager.Instance;
		List<string> answers = new List<string>();
		connection.Ping(r => answers.Add("a" + r));
		connection.Ping(r => answers.Add("b" + r));
		TestWorld.Until(() => answers.Count == 2);
		// Callbacks queued together are answered in the order they were registered, each with
		// "OK".
		Assert.Equal(new[] { "aOK", "bOK" }, answers);
		connection.Stop();
		// Two frames let any ping already in flight land before the baseline count is taken.
		TestWorld.Frames(2, 1f);
		int pings = Pings();
		TestWorld.Frames(12, 1f);
		Assert.Equal(pings, Pings());
		connection.Resume();
		TestWorld.Frames(7, 1f);
		// After Resume exactly one periodic ping fires within seven frames.
		Assert.Equal(pings + 1, Pings());
	}

	[Fact]
	public void AChangeOfThisMachinesAddressDropsTheServerConnection()
	{
		TestWorld.Boot();
		LogIn();
		NetworkPlayer address = Network.player;
		try
		{
			Network.player = new NetworkPlayer("10.0.0.9", address.port);
			TestWorld.Frames(1);
			Assert.False(ConnectionManager.Instance.Connected);
			// Both the connection manager and the server connection state must notice the new
			// local address within one frame.
			Assert.Equal(ConnectionState.Disconnected, NordadexManager.Instance.DowManager.ServerConnection.ConnectionState);
		}
		finally
		{
			// Network.player is static, so it is restored for later tests even when an assertion
			// fails.
			Network.player = address;
		}
	}

	[Fact]
	public void TheSignedInPlayersAvatarIsLookedUpAndShownOnTheMenu()
	{
		TestWorld.Boot();
		Player me = OnlineServer.Current.AddAccount("me", "pw");
		OnlineServer.Current.AvatarUrls[me.w_w_w_id] = TestWorld.BaseUrl + "/uploads/me.png";
		TestWorld.Files["/uploads/me.png"] = Png(20, 12);
		// A null callback is allowed; the menu's avatar image is then filled in by the avatar
		// lookup alone.
		NordadexManager.Instance.DowManager.Login("me", "pw", null);
		Image image = TestWorld.Screen<MainMenuScreen>(EScreen.MainMenuScreen).GetComponentInChildren<PlayerAvatar>().m_Image;
		// The default sprite shows until the download finishes, so the wait ends only on a
		// different sprite.
		TestWorld.Until(() => image.sprite != null && image.sprite != AvatarSpriteManager.Instance.m_DefaultAvatarSprite);
		Assert.Equal(20, image.sprite.texture.width);
	}

	[Fact]
	public void AKnownPlayersAvatarComesFromImageLocationOrUploadedIdAndBadPicturesGiveNone()
	{
		TestWorld.Boot();
		string url = TestWorld.BaseUrl;
		TestWorld.Files["/images/avatars/a.png"] = Png(16, 16);
		TestWorld.Files["/loc/c.gif"] = Gif(12, 10);
		TestWorld.Files["/avatars/9"] = Png(8, 8);
		// Picks the source by precedence: image file name first, then location URL, then uploaded
		// id; the last two entries check an id-only avatar and a missing file.
		AvatarInfo[] avatars =
		{
			new AvatarInfo { image = "a.png", location = url + "/loc/c.gif", id = 9 },
			new AvatarInfo { image = "a.png" },
			new AvatarInfo { location = url + "/loc/c.gif", id = 9 },
			new AvatarInfo { id = 9 },
			new AvatarInfo { image = "none.png" },
		};
		List<object> loaded = Listen(EGlobalEvent.OnAvatarSpriteLoaded);
		AvatarSpriteManager manager = AvatarSpriteManager.Instance;
		List<Image> images = new List<Image>();
		for (int i = 0; i < avatars.Length; i++)
		{
			Player player = new Player { w_w_w_id = 501 + i, id = i + 1, name = "P" + i, avatar = avatars[i] };
			GameManager.Instance.GameInfo.AddPlayer(new CarcPlayer(player));
			GameObject go = new GameObject("Avatar" + i);
			images.Add(go.AddComponent<Image>());
			go.AddComponent<PlayerAvatar>().InitAvatar(player, true);
		}
		// The loaded event fires once per player, with the player's w_w_w_id as the argument, even
		// when no picture could be used.
		TestWorld.Until(() => loaded.Count == 5);
		TestWorld.Frames(2);
		Assert.Equal(new object[] { 501, 502, 503, 504, 505 }, loaded.OrderBy(o => o));
		Assert.Equal(16, images[0].sprite.texture.width);
		// Two players naming the same image file share one sprite instance.
		Assert.Same(manager.GetAvatarSpriteByWWWId(501), manager.GetAvatarSpriteByWWWId(502));
		Assert.Equal(new[] { 12, 10 }, new[] { images[2].sprite.texture.width, images[2].sprite.texture.height });
		// An id alone gives no picture: the image keeps the default sprite and the lookup for 504
		// returns null.
		Assert.Same(manager.m_DefaultAvatarSprite, images[3].sprite);
		Assert.Same(manager.m_DefaultAvatarSprite, images[4].sprite);
		Assert.Null(manager.GetAvatarSpriteByWWWId(504));
		// The missing file is still requested, so a failed download, not a skipped one, leads to
		// the default sprite.
		lock (TestWorld.Requests) { Assert.Contains("/images/avatars/none.png", TestWorld.Requests); }
	}

	[Fact]
	public void AtBootAnUnknownPlayersInfoIsAskedBeforeTheAvatarIsFetched()
	{
		// Boot(false) starts without a signed-in player, so the other player's info must first be
		// fetched from the server.
		TestWorld.Boot(false);
		Player other = OnlineServer.Current.AddAccount("other", "pw");
		other.avatar.image = "other.png";
		TestWorld.Files["/images/avatars/other.png"] = Png(24, 24);
		GameObject go = new GameObject("Avatar");
		Image image = go.AddComponent<Image>();
		go.AddComponent<PlayerAvatar>().InitAvatar(other.w_w_w_id, true);
		TestWorld.Until(() => image.sprite != AvatarSpriteManager.Instance.m_DefaultAvatarSprite);
		Assert.Equal(24, image.sprite.texture.width);
	}

	[Fact]
	public void BuildInfoReadsTheConfigJsonAndKeepsTheDefaultsWithoutOne()
	{
		TestWorld.Boot(false);
		BuildInfoManager info = BuildInfoManager.Instance;
		// Before any config is set, the defaults are build 1, milestone INTERNAL, the default
		// version and revision 0.
		Assert.Equal("Build #1-INTERNAL, " + OnlineVersionChecker.DEFAULT_VERSION + "-rev0 at " + default(DateTime), info.ToString());
		BuildInfoConfig config = ScriptableObject.CreateInstance<BuildInfoConfig>();
		ScreenLayouts.SetField(config, "m_BuildJsonFile", new TextAsset("{\"build_number\":42,\"next_milestone\":\"BETA\",\"revision\":7,\"timestamp\":\"2026-08-01T10:30:00\",\"version\":\"1.2.3\"}"));
		ScreenLayouts.SetField(info, "m_BuildInfoConfig", config);
		info.ForceReloadInfoData();
		// Both sides format the DateTime the same way, so the check does not depend on culture.
		Assert.Equal("Build #42-BETA, 1.2.3-rev7 at " + new DateTime(2026, 8, 1, 10, 30, 0), info.ToString());
		ScreenLayouts.SetField(info, "m_BuildInfoConfig", null);
		info.ForceReloadInfoData();
		// Reloading without a config clears the fields to zero and empty strings instead of going
		// back to the initial defaults.
		Assert.Equal("Build #0-, -rev0 at " + default(DateTime), info.ToString());
	}

	[Fact]
	public void APurchaseIsSavedAndAnnouncedWithItsLocalizedTitle()
	{
		TestWorld.Boot();
		List<object> bought = Listen(EGlobalEvent.OnBuyNewContentSucess);
		GameManager.Instance.BuyNewContentSucess(EGameVersion.Abbot, true);
		TestWorld.Frames(1);
		GenericPopup popup = TestWorld.Screen<GenericPopup>(EScreen.GenericPopup);
		Assert.Equal("Expansion 1 has been added to your game. Enjoy!", popup.Content);
		string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "IAPStore.json"));
		Assert.True(Newtonsoft.Json.JsonConvert.DeserializeObject<IAPStoreData>(saved).IsBuy(EGameVersion.Abbot));
		// With the popup flag true, the success event waits until the player confirms the popup.
		Assert.Empty(bought);
		TestWorld.Click(popup, "Btn_Ok");
		Assert.Equal(new object[] { EGameVersion.Abbot }, bought);
		GameManager.Instance.BuyNewContentSucess(EGameVersion.Lakes, false);
		// With the flag false, the event fires at once and no popup opens.
		Assert.Equal(new object[] { EGameVersion.Abbot, EGameVersion.Lakes }, bought);
		Assert.False(TestWorld.Open(EScreen.GenericPopup));
	}

	[Fact]
	public void AnAchievementUnlockedBeforeANewBootOnTheSameFolderIsNotUnlockedAgain()
	{
		TestWorld.Boot(false);
		Assert.True(AchievementManager.Instance.Unlock(EAchievementType.FirstGame));
		// Booting again on the same folder reloads saved achievement state, so the earlier unlock
		// is remembered.
		TestWorld.Boot(false, aFolder: Application.persistentDataPath);
		Assert.False(AchievementManager.Instance.Unlock(EAchievementType.FirstGame));
		Assert.True(AchievementManager.Instance.Unlock(EAchievementType.FirstVictory));
	}

	[Fact]
	public void AFailedPurchaseNamesTheLocalizedTitleAndUnlocksNothing()
	{
		TestWorld.Boot();
		List<object> failed = Listen(EGlobalEvent.OnBuyNewContentFail);
		GameManager.Instance.BuyNewContentFail(EGameVersion.Towers, true);
		TestWorld.Frames(1);
		GenericPopup popup = TestWorld.Screen<GenericPopup>(EScreen.GenericPopup);
		Assert.Equal("Expansion 5 could not be downloaded. Please try again later.", popup.Content);
		TestWorld.Click(popup, "Btn_Ok");
		GameManager.Instance.BuyNewContentFail(EGameVersion.Lakes, false);
		Assert.Equal(new object[] { EGameVersion.Towers, EGameVersion.Lakes }, failed);
		// A failed purchase leaves the saved store with no bought items.
		Assert.Empty(IglooSaveGameManager.Instance.DataIAPStore.m_BoughtItems);
	}

	[Fact]
	public void LocalizedLabelsShowTheirKeysTextAndFollowTheLanguage()
	{
		TestWorld.Boot();
		LogIn();
		TMPro.TextMeshProUGUI online = TestWorld.Screen<MainMenuScreen>(EScreen.MainMenuScreen).m_PlayerConnectedCount.m_Text;
		TestWorld.Until(() => online.text == "1 player online");
		List<TMPro.TextMeshProUGUI> labels = new List<TMPro.TextMeshProUGUI>();
		void Label<T>(Action<T> aKey) where T : UnityGuiLocalizationComponentTMP
		{
			GameObject go = new GameObject(typeof(T).Name);
			// The object stays inactive while the component is added, so its key and text
			// reference are set before Unity runs its Awake and OnEnable on activation.
			go.SetActive(false);
			T component = go.AddComponent<T>();
			component.m_TextMeshPro = go.AddComponent<TMPro.TextMeshProUGUI>();
			aKey(component);
			go.SetActive(true);
			labels.Add(component.m_TextMeshPro);
		}
		Label<ErrorMsgLocalizationComponent>(c => c.LocalizationKey = ELocalizationSections.Error_msg.CARC_ERROR_GENERIC_ERROR_TITLE);
		Label<LegalCreditsLocalizationComponent>(c => c.LocalizationKey = ELocalizationSections.Legal_Credits.CARC_LEGAL_CREDITS_TITLE);
		Label<RulesLocalizationComponent>(c => c.LocalizationKey = ELocalizationSections.Rules.CARC_RULES_TITLE);
		Label<TutorialLocalizationComponent>(c => c.LocalizationKey = ELocalizationSections.Tutorial.CARC_TUTORIAL_WELCOME);
		Label<UIHUDLocalizationComponent>(c => c.LocalizationKey = ELocalizationSections.UI_HUD.CARC_UI_GENERIC_CANCEL_BUTTON);
		Assert.Equal(new[] { "Error", "Credits", "Rules", "Welcome! This short tutorial teaches you the basics.", "Cancel" }, labels.Select(l => l.text));
		try
		{
			LocalizationDriver.Current.SetLanguage(ELanguages.French);
			Assert.Equal(new[] { "Erreur", "Crédits", "Règles", "Bienvenue ! Ce court tutoriel vous apprend les bases.", "Annuler" }, labels.Select(l => l.text));
			Assert.Equal("1 joueur en ligne", online.text);
		}
		finally
		{
			// The language is shared driver state, so English is restored even when an assertion
			// fails.
			LocalizationDriver.Current.SetLanguage(ELanguages.English);
		}
	}

	[Fact]
	public void PressingOTogglesTheCheatScreen()
	{
		TestWorld.Boot();
		for (int i = 0; i < 3; i++)
		{
			Engine.PressKey(KeyCode.O);
			TestWorld.Frames(1);
			CheatDisplay shown = UnityEngine.Object.FindObjectOfType<CheatDisplay>();
			// The key toggles the screen: shown after the first and third press, hidden after the
			// second.
			Assert.Equal(i != 1, shown != null);
			Assert.Equal(i != 1 ? "[O] Cheat / Console" : null, shown?.Content.Trim());
		}
	}

	[Fact]
	public void EachEventBenchButtonReachesTheRightListeners()
	{
		StringWriter log = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(log);
		// Verbose logging writes each dispatch to stderr, which is redirected into log so Heard
		// can read it.
		Debug.Verbose = true;
		string Heard()
		{
			// Joins the digits of each logged OnTestDispatch handler in order, writing the
			// unnumbered handler as "1", then clears the log.
			string heard = string.Concat(Regex.Matches(log.ToString(), @"OnTestDispatch(\d?) Test").Select(m => m.Groups[1].Value == "" ? "1" : m.Groups[1].Value));
			log.GetStringBuilder().Clear();
			return heard;
		}
		string Press(Action<TestEventManager> aButton)
		{
			// Reset clears listeners from the previous button so each case starts from an empty
			// event manager.
			Engine.Reset();
			TestEventManager bench = new GameObject("Bench").AddComponent<TestEventManager>();
			TestWorld.Frames(1);
			Heard();
			// Press returns the handlers heard right after the first press, then during the next
			// frame, then after a second press plus a frame; "2,," means the handler removed
			// itself after its only run.
			aButton(bench);
			string now = Heard();
			TestWorld.Frames(1);
			string next = Heard();
			aButton(bench);
			TestWorld.Frames(1);
			return now + "," + next + "," + Heard();
		}
		try
		{
			Assert.Equal("1,,1", Press(b => b.OnTestDispatchClicked()));
			Assert.Equal(",1,1", Press(b => b.OnTestDispatchAsyncClicked()));
			Assert.Equal("2,,", Press(b => b.OnTestDispatchWithRemove()));
			Assert.Equal(",2,", Press(b => b.OnTestDispatchAsyncWithRemove()));
			Assert.Equal("34,,34", Press(b => b.OnTestDispatchInDispatch()));
			Assert.Equal(",34,34", Press(b => b.OnTestDispatchAsyncInDispatch()));
			Assert.Equal("56,,", Press(b => b.OnTestDispatchInDispatchRemove()));
			Assert.Equal(",56,", Press(b => b.OnTestDispatchAsyncInDispatchRemove()));
		}
		finally
		{
			Debug.Verbose = false;
			Console.SetError(stderr);
		}
	}
}
