// Stand-in for LeanTween: moves, scales and delayed calls that advance with the engine stand-in's frames (scaled time).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Host;

public class LTDescr
{
	internal GameObject m_Target;
	internal int m_Kind;
	internal Vector3 m_From, m_To;
	internal float m_Duration, m_Elapsed;
	internal bool m_Begun, m_Cancelled;
	internal AnimationCurve m_Ease;
	internal Action m_OnComplete;

	public LTDescr setEase(AnimationCurve easeCurve) { m_Ease = easeCurve; return this; }
	public LTDescr setOnComplete(Action onComplete) { m_OnComplete = onComplete; return this; }
}

public static class LeanTween
{
	const int Delay = 0, Move = 1, Scale = 2;
	static readonly List<LTDescr> s_Tweens = new List<LTDescr>();

	static LeanTween()
	{
		Engine.FrameHooks += Update;
		Engine.ResetHooks += cancelAll;
	}

	public static LTDescr delayedCall(float delayTime, Action callback) => Add(null, Delay, Vector3.zero, delayTime).setOnComplete(callback);
	public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Add(gameObject, Move, to, time);
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(gameObject, Scale, to, time);

	public static void cancelAll()
	{
		foreach (var t in s_Tweens.ToArray()) Remove(t);
	}

	static LTDescr Add(GameObject target, int kind, Vector3 to, float time)
	{
		var d = new LTDescr { m_Target = target, m_Kind = kind, m_To = to, m_Duration = time };
		s_Tweens.Add(d);
		return d;
	}

	static void Remove(LTDescr t)
	{
		t.m_Cancelled = true;
		s_Tweens.Remove(t);
	}

	static Vector3 Get(LTDescr t)
	{
		var tr = t.m_Target.transform;
		return t.m_Kind == Move ? tr.position : tr.localScale;
	}

	static void Set(LTDescr t, Vector3 v)
	{
		var tr = t.m_Target.transform;
		if (t.m_Kind == Move) tr.position = v;
		else tr.localScale = v;
	}

	static void Update()
	{
		foreach (var t in s_Tweens.ToArray())
		{
			if (t.m_Cancelled) continue;
			if (t.m_Kind != Delay && !t.m_Target) { Remove(t); continue; }
			t.m_Elapsed += Time.deltaTime;
			if (!t.m_Begun && t.m_Kind != Delay) t.m_From = Get(t);
			t.m_Begun = true;
			float r = t.m_Duration > 0f ? Mathf.Clamp01(t.m_Elapsed / t.m_Duration) : 1f;
			if (t.m_Kind != Delay) Set(t, Vector3.LerpUnclamped(t.m_From, t.m_To, t.m_Ease != null ? t.m_Ease.Evaluate(r) : r));
			if (r < 1f) continue;
			Remove(t);
			// An exception thrown by a completion callback is logged here, and the rest of the
			// frame's tweens still advance; LeanTween itself does not catch it, so it would reach
			// the caller.
			try { t.m_OnComplete?.Invoke(); }
			catch (Exception e) { Debug.LogError(e); }
		}
	}
}
