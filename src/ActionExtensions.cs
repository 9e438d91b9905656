/*
 * Calls a delegate only when it is not null, so unset callbacks can be invoked without a check.
 */
using System;

public static class ActionExtensions {
	public static void SafeInvoke(this Action aAction) {
		if (aAction != null) {
			aAction();
		}
	}

	public static void SafeInvoke<T>(this Action<T> aAction, T aArg) {
		if (aAction != null) {
			aAction(aArg);
		}
	}

	public static void SafeInvoke<T1, T2>(this Action<T1, T2> aAction, T1 aArg1, T2 aArg2) {
		if (aAction != null) {
			aAction(aArg1, aArg2);
		}
	}
}
