/*
 * Listeners are kept per event in the order they were added, and each dispatch calls them in that
 * order. Each registration wraps the caller's delegate with an invoker that unpacks the shared
 * argument array for its arity, so all three AddListener overloads feed one list, and removal
 * finds an entry by its original delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global event bus. A listener receives as many payload values as it takes (missing or
/// mismatched values arrive as default). Dispatch runs over a snapshot, so listeners may add,
/// remove or dispatch meanwhile; a listener removed during a dispatch is not called by it.
/// DispatchAsync delivers at the first Update of a later frame.
/// </summary>
public class GenericEventManager : MonoSingleton<GenericEventManager> {
	/// <summary>
	/// The original delegate serves the duplicate check, removal and the error log; m_Invoke is
	/// what dispatch calls.
	/// </summary>
	private class Listener {
		public Delegate m_Callback;
		public Action<object[]> m_Invoke;
	}

	private struct PendingEvent {
		public EGlobalEvent m_Event;
		public object[] m_Args;
		public int m_Frame;
	}

	private readonly Dictionary<EGlobalEvent, List<Listener>> m_Listeners = new Dictionary<EGlobalEvent, List<Listener>>();
	private readonly List<PendingEvent> m_Pending = new List<PendingEvent>();

	public void AddListener(EGlobalEvent aEvent, Action aCallback) {
		Add(aEvent, aCallback, args => aCallback());
	}

	public void AddListener<T>(EGlobalEvent aEvent, Action<T> aCallback) {
		Add(aEvent, aCallback, args => aCallback(Arg<T>(args, 0)));
	}

	public void AddListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aCallback) {
		Add(aEvent, aCallback, args => aCallback(Arg<T1>(args, 0), Arg<T2>(args, 1)));
	}

	public void RemoveListener(EGlobalEvent aEvent, Action aCallback) {
		Remove(aEvent, aCallback);
	}

	public void RemoveListener<T>(EGlobalEvent aEvent, Action<T> aCallback) {
		Remove(aEvent, aCallback);
	}

	public void RemoveListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aCallback) {
		Remove(aEvent, aCallback);
	}

	public void Dispatch(EGlobalEvent aEvent, params object[] aArgs) {
		List<Listener> listeners;
		if (!m_Listeners.TryGetValue(aEvent, out listeners) || listeners.Count == 0) {
			return;
		}
		object[] args = aArgs ?? new object[0];
		Listener[] snapshot = listeners.ToArray();
		for (int i = 0; i < snapshot.Length; i++) {
			// Listener has no Equals override, so this is a reference check: a callback removed
			// and re-added during the dispatch is a new wrapper and is skipped as well.
			if (!listeners.Contains(snapshot[i])) {
				continue;
			}
			try {
				// A throwing listener is logged and the remaining listeners still run.
				snapshot[i].m_Invoke(args);
			} catch (Exception e) {
				Debug.LogError("GenericEventManager::Dispatch " + aEvent + " listener " + snapshot[i].m_Callback.Method.Name + " failed: " + e);
			}
		}
	}

	public void DispatchAsync(EGlobalEvent aEvent, params object[] aArgs) {
		m_Pending.Add(new PendingEvent { m_Event = aEvent, m_Args = aArgs, m_Frame = Time.frameCount });
	}

	private void Update() {
		if (m_Pending.Count == 0) {
			return;
		}
		int frame = Time.frameCount;
		// Only events queued in an earlier frame are due: one queued in frame 10, even by a
		// listener during this Update, waits for frame 11 or later.
		List<PendingEvent> due = m_Pending.FindAll(p => p.m_Frame < frame);
		// These events are removed before dispatch, so events queued by their listeners stay for a
		// later frame.
		m_Pending.RemoveAll(p => p.m_Frame < frame);
		for (int i = 0; i < due.Count; i++) {
			Dispatch(due[i].m_Event, due[i].m_Args);
		}
	}

	private void Add(EGlobalEvent aEvent, Delegate aCallback, Action<object[]> aInvoke) {
		if (aCallback == null) {
			return;
		}
		List<Listener> listeners;
		if (!m_Listeners.TryGetValue(aEvent, out listeners)) {
			listeners = new List<Listener>();
			m_Listeners[aEvent] = listeners;
		}
		// Delegate equality compares target and method, so the same callback registered twice for
		// one event keeps a single entry.
		if (listeners.Exists(l => l.m_Callback.Equals(aCallback))) {
			return;
		}
		listeners.Add(new Listener { m_Callback = aCallback, m_Invoke = aInvoke });
	}

	private void Remove(EGlobalEvent aEvent, Delegate aCallback) {
		List<Listener> listeners;
		if (aCallback == null || !m_Listeners.TryGetValue(aEvent, out listeners)) {
			return;
		}
		int index = listeners.FindIndex(l => l.m_Callback.Equals(aCallback));
		if (index >= 0) {
			listeners.RemoveAt(index);
		}
	}

	private static T Arg<T>(object[] aArgs, int aIndex) {
		// A null or wrongly typed value fails the type test; a string payload for an Action<int>
		// arrives as 0.
		if (aArgs != null && aIndex < aArgs.Length && aArgs[aIndex] is T value) {
			return value;
		}
		return default(T);
	}
}
