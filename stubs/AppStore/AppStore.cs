// Stand-in for the device's app store (in-app purchases): a purchase answers unpaid, unless a test approved that product first.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

public static class AppStore
{
	static readonly HashSet<string> s_Approved = new HashSet<string>();

	static AppStore() => Engine.ResetHooks += () => s_Approved.Clear();

	/// <summary>The next purchase of the product is paid (a test's call only).</summary>
	public static void Approve(string product) => s_Approved.Add(product);

	/// <summary>Answers at once whether the product was paid.</summary>
	public static void Purchase(string product, Action<bool> onAnswer) => onAnswer(s_Approved.Remove(product));
}
