// The start: plays the engine's part and no more. It builds the boot objects, loads the menu scene, runs frames in
// real time until Application.Quit, prints the open screens (visible texts and buttons) when they change, and turns
// a typed button name into a click on the top screen that has it, or a typed key name into a key press.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using allalor.screenmanager;
using com.zenmerix.server;
using TMPro;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		// The internet check pings a URL setting: this machine answers it, as the network would.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener internet = new HttpListener();
		internet.Prefixes.Add("http://127.0.0.1:" + port + "/");
		internet.Start();
		new Thread(() => { while (internet.IsListening) { try { HttpListenerContext c = internet.GetContext(); c.Response.StatusCode = 204; c.Response.Close(); } catch (Exception) { } } }) { IsBackground = true }.Start();
		SceneLayouts.PingURL = "http://127.0.0.1:" + port + "/generate_204";

		// This machine's player has an account on the game-server stand-in; nothing logs in by itself. The other
		// accounts and open games are those stubs/OnlineService/StartServer.txt lists (copied next to the start).
		OnlineServer.Current.AddAccount(LoginPopup.AccountName, LoginPopup.AccountPassword);
		OnlineServer.Current.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "OnlineService", "StartServer.txt"));
		OnlineServer.Current.ClientVersion = OnlineVersionChecker.LocalVersion;

		ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) { typed.Enqueue(line.Trim()); } }) { IsBackground = true }.Start();

		Engine.Reset();
		SceneLayouts.BuildBoot();
		GameSceneManager.Instance.ChangeSceneWithoutTransition(EScene.MenuScene);

		string shown = null;
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!Application.QuitRequested)
		{
			double now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
			string line;
			while (typed.TryDequeue(out line))
			{
				Type(line);
			}
			string view = Render();
			if (view != shown)
			{
				Console.WriteLine(view);
				shown = view;
			}
			Thread.Sleep(16);
		}
		internet.Stop();
	}

	static string Render()
	{
		StringBuilder text = new StringBuilder("----\n");
		foreach (BaseScreen screen in ScreenManager.Instance.AllScreens.Where(s => s.gameObject.activeInHierarchy))
		{
			text.Append("[").Append(screen.ScreenType).Append("]\n");
			foreach (Component part in screen.GetComponentsInChildren<Component>())
			{
				Button button = part as Button;
				TextMeshProUGUI label = part as TextMeshProUGUI;
				if (button != null)
				{
					text.Append("  <").Append(button.name).Append(">").Append(button.interactable ? "" : " (disabled)").Append("\n");
				}
				else if (label != null && !string.IsNullOrEmpty(label.text) && label.text != (label.GetComponentInParent<Button>() ?? (Component)label).name)
				{
					text.Append("  ").Append(label.text).Append("\n");
				}
			}
		}
		foreach (Allalor.Igloo.CheatManager.CheatDisplay display in UnityEngine.Object.FindObjectsOfType<Allalor.Igloo.CheatManager.CheatDisplay>())
		{
			text.Append("[Cheats]\n  ").Append(display.Content.Trim()).Append("\n");
		}
		return text.ToString();
	}

	static void Type(string aName)
	{
		foreach (BaseScreen screen in Enumerable.Reverse(ScreenManager.Instance.AllScreens))
		{
			Button button = screen.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == aName);
			if (button != null)
			{
				button.OnPointerClick(null);
				return;
			}
		}
		KeyCode key;
		if (Enum.TryParse(aName, true, out key))
		{
			Engine.PressKey(key);
		}
		else
		{
			Console.WriteLine("no button or key named " + aName);
		}
	}
}
