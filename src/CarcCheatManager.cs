/*
 * Developer cheat screen with a key-bound toggle that shows or hides it and tracks whether it is
 * visible.
 */
using Allalor.Igloo.CheatManager;
using UnityEngine;

public class CarcCheatManager : CheatManager
{
	public bool IsShortGame { get; set; }

	public int ShortGame { get; set; }

	public bool IsScreenShowed { get; private set; }

	public override void ShowCheats()
	{
		// Passes whether cheats have not been searched yet.
		base.FetchCheatsProject(!this.CheatsSearched);
		this.ShowCheatsScreen();
		this.IsScreenShowed = true;
	}

	public override void HideCheats()
	{
		if (this.m_Display != null)
		{
			this.m_Display.HideContent();
			// Clearing m_Display makes a repeated HideCheats skip the destroy step.
			this.m_Display = null;
			Object.Destroy(this.m_ScreenInstantiate);
		}
		this.IsScreenShowed = false;
	}

	[CheatKeyCode("Cheat", "Console", KeyCode.O)]
	public static void OpenCheatScreen()
	{
		// The cast requires the CheatManager singleton to be a CarcCheatManager.
		if (((CarcCheatManager)MonoSingleton<CheatManager>.Instance).IsScreenShowed)
		{
			MonoSingleton<CheatManager>.Instance.HideCheats();
		}
		else
		{
			MonoSingleton<CheatManager>.Instance.ShowCheats();
		}
	}
}
