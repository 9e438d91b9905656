// Stand-in for the native rate-us dialog: Start shows it; only the host or a test answers it, through Answer.
using System;
using UnityEngine.Host;

public enum MNDialogResult
{
	RATED,
	DECLINED,
	LATER,
}

public class MobileNativeRateUs
{
	bool m_Shown;

	static MobileNativeRateUs() => Engine.ResetHooks += () => Current = null;

	public MobileNativeRateUs(string title, string message)
	{
		this.title = title;
		this.message = message;
	}

	/// <summary>The dialog shown last, until it is answered.</summary>
	public static MobileNativeRateUs Current { get; private set; }
	public string title { get; set; }
	public string message { get; set; }
	public string yes { get; set; }
	public string later { get; set; }
	public string no { get; set; }
	public string appleId { get; private set; }
	public string androidAppUrl { get; private set; }
	public event Action<MNDialogResult> OnComplete;

	public void SetAppleId(string id) => appleId = id;
	public void SetAndroidAppUrl(string url) => androidAppUrl = url;

	public void Start()
	{
		m_Shown = true;
		Current = this;
	}

	public void Answer(MNDialogResult result)
	{
		if (!m_Shown) throw new InvalidOperationException("The rate-us dialog is not shown");
		m_Shown = false;
		if (Current == this) Current = null;
		OnComplete?.Invoke(result);
	}
}
