using System;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine.UI;

/// <summary>
/// The sign-in popup: its login button signs in with the account settings below, its close button
/// gives up. Every caller waiting on the popup gets the result once.
/// </summary>
public class LoginPopup : BaseScreen {
	/// <summary>The account the login button signs in with.</summary>
	public static string AccountName = System.Environment.UserName;
	public static string AccountPassword = string.Empty;

	public Button m_LoginBtn;
	public Button m_CloseBtn;

	private List<Action<bool>> m_Callbacks = new List<Action<bool>>();
	private bool m_LoggingIn;

	/// <summary>
	/// Calls back true at once when already signed in; otherwise opens the popup (or joins the one
	/// open) and calls back with the sign-in result, or false when it is closed.
	/// </summary>
	public static void ShowLoginPopup(Action<bool> aCallback) {
		if (MonoSingleton<NordadexManager>.Instance.DowManager.IsLoggedIn) {
			aCallback.SafeInvoke(true);
			return;
		}
		LoginPopup popup = ScreenManager.Instance.GetScreen(EScreen.LoginPopup) as LoginPopup;
		if (popup == null) {
			popup = ScreenManager.Instance.AttachScreen(EScreen.LoginPopup) as LoginPopup;
		}
		if (aCallback != null) {
			popup.m_Callbacks.Add(aCallback);
		}
	}

	protected override void Awake() {
		base.Awake();
		m_LoginBtn.onClick.AddListener(OnLoginClick);
		m_CloseBtn.onClick.AddListener(OnCloseClick);
	}

	public void OnLoginClick() {
		if (m_LoggingIn) {
			return;
		}
		m_LoggingIn = true;
		m_LoginBtn.interactable = false;
		MonoSingleton<NordadexManager>.Instance.DowManager.Login(AccountName, AccountPassword, OnLoginResult);
	}

	public void OnCloseClick() {
		Finish(false);
	}

	private void OnLoginResult(bool aSuccess) {
		m_LoggingIn = false;
		if (this != null) {
			Finish(aSuccess);
		}
	}

	private void Finish(bool aResult) {
		ScreenManager.Instance.RemoveScreen(this);
		Report(aResult);
	}

	private void Report(bool aResult) {
		List<Action<bool>> callbacks = m_Callbacks;
		m_Callbacks = new List<Action<bool>>();
		foreach (Action<bool> callback in callbacks) {
			callback(aResult);
		}
	}

	/// <summary>A popup removed from outside (a lost connection) reports false to those still waiting.</summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		Report(false);
	}
}
