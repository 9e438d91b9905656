using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using allalor.screenmanager;
using com.zenmerix.server;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

/// <summary>
/// One engine world for the tests: a fresh boot as the start does it, a loopback HTTP server standing for the
/// internet (204 pings, files by path), frames and clicks.
/// </summary>
public static class TestWorld
{
	static HttpListener s_Http;
	public static string BaseUrl { get; private set; }
	/// <summary>Answers by path; a missing path gives 404. "/generate_204" answers 204 while Online.</summary>
	public static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
	public static readonly List<string> Requests = new List<string>();
	public static volatile bool Online = true;

	static void StartHttp()
	{
		if (s_Http != null)
		{
			return;
		}
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		BaseUrl = "http://127.0.0.1:" + port;
		s_Http = new HttpListener();
		s_Http.Prefixes.Add(BaseUrl + "/");
		s_Http.Start();
		new Thread(() =>
		{
			while (s_Http.IsListening)
			{
				try
				{
					HttpListenerContext c = s_Http.GetContext();
					string path = c.Request.Url.AbsolutePath;
					byte[] body;
					lock (Requests) { Requests.Add(path); }
					if (path == "/generate_204")
					{
						c.Response.StatusCode = Online ? 204 : 503;
					}
					else if (Files.TryGetValue(path, out body))
					{
						c.Response.OutputStream.Write(body, 0, body.Length);
					}
					else
					{
						c.Response.StatusCode = 404;
					}
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}) { IsBackground = true }.Start();
	}

	/// <summary>
	/// A clean world with the boot objects; the first-run tutorial offer is marked as seen unless aFtue. With
	/// aMenu the menu scene loads and its first frames run. Saves go to aFolder, else to a new folder.
	/// </summary>
	public static void Boot(bool aMenu = true, bool aFtue = false, Action aBeforeMenu = null, string aFolder = null)
	{
		StartHttp();
		Online = true;
		Files.Clear();
		Engine.Reset();
		Application.persistentDataPath = aFolder ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Analytics.AnalyticsService.Clear();
		OnlineServer.Current = new OnlineServer();
		OnlineServer.Current.ClientVersion = OnlineVersionChecker.LocalVersion;
		SceneLayouts.PingURL = BaseUrl + "/generate_204";
		SceneLayouts.AvatarsLocation = BaseUrl + "/images/avatars/{0}";
		SceneLayouts.UploadedAvatarsLocation = BaseUrl + "/avatars/{0}";
		SceneLayouts.BuildBoot();
		IglooSaveGameManager.Instance.DataSettings.m_FTUE = !aFtue;
		if (aBeforeMenu != null)
		{
			aBeforeMenu();
		}
		if (aMenu)
		{
			GameSceneManager.Instance.ChangeSceneWithoutTransition(EScene.MenuScene);
			Frames(5);
		}
	}

	public static void Frames(int aCount, float aDelta = 1f / 60f)
	{
		for (int i = 0; i < aCount; i++)
		{
			Engine.Frame(aDelta);
		}
	}

	/// <summary>Runs frames until aCondition holds; fails the test when it never does.</summary>
	public static void Until(Func<bool> aCondition, int aMaxFrames = 600, float aDelta = 1f / 60f)
	{
		if (!Engine.RunUntil(aCondition, aMaxFrames, aDelta))
		{
			throw new TimeoutException("condition not reached in " + aMaxFrames + " frames");
		}
	}

	/// <summary>Logs the account in on the game-server stand-in and runs frames until the user is connected.</summary>
	public static void LogIn(string aName, string aPassword)
	{
		NordadexManager.Instance.DowManager.Login(aName, aPassword, null);
		Until(() => NordadexManager.Instance.UserConnected);
	}

	public static T Screen<T>(EScreen aScreen) where T : BaseScreen
	{
		return ScreenManager.Instance.GetScreen(aScreen) as T;
	}

	public static bool Open(EScreen aScreen)
	{
		return ScreenManager.Instance.ScreenExist(aScreen);
	}

	/// <summary>The active button of that name under aRoot, as a player sees it.</summary>
	public static Button Button(Component aRoot, string aName)
	{
		return aRoot.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == aName);
	}

	/// <summary>Clicks the named active button under aRoot through the pointer, as the input stand-in does, and runs a frame.</summary>
	public static void Click(Component aRoot, string aName)
	{
		Button button = Button(aRoot, aName);
		if (button == null)
		{
			throw new InvalidOperationException("no active button " + aName + " under " + aRoot.name);
		}
		button.OnPointerClick(null);
		Frames(1);
	}

	/// <summary>The texts shown under aRoot.</summary>
	public static string Text(Component aRoot)
	{
		return string.Join("\n", aRoot.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
	}
}
