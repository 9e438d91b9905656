// Stand-in for the Unity engine: the host's frame and reset entries, life-cycle messages, cloning, destruction and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Host
{
	public static class Engine
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_Routines = new List<Coroutine>();
		static readonly List<Object> s_ToDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> s_Timed = new List<KeyValuePair<Object, double>>();
		internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
		internal static readonly List<System.Threading.Tasks.Task> s_Requests = new List<System.Threading.Tasks.Task>();
		static readonly object Skip = new object();
		static bool s_InFrame;

		public static bool IsResetting { get; private set; }
		public static event Action FrameHooks;
		public static event Action ResetHooks;
		public static void PressKey(KeyCode key) => s_PendingKeys.Add(key);

		public static void Frame(float deltaTime = 1f / 60f)
		{
			if (s_InFrame) throw new InvalidOperationException("Engine.Frame is already running");
			s_InFrame = true;
			try
			{
				Time.Advance(deltaTime);
				// In-flight WWW requests get up to the frame's duration of real time to finish.
				System.Threading.Tasks.Task.WaitAll(s_Requests.ToArray(), TimeSpan.FromSeconds(Math.Max(0f, deltaTime)));
				s_Requests.RemoveAll(t => t.IsCompleted);
				s_Keys.Clear();
				s_Keys.UnionWith(s_PendingKeys);
				s_PendingKeys.Clear();
				for (int pass = 0; pass < 8; pass++)
				{
					var unstarted = Behaviours().Where(b => b.m_Notified && !b.m_Started).ToList();
					if (unstarted.Count == 0) break;
					foreach (var b in unstarted)
						if (b.m_Notified && !b.m_Started) { b.m_Started = true; Send(b, "Start"); }
				}
				// FixedUpdate runs exactly once per Frame, whatever the deltaTime, where Unity
				// runs it zero or more times at its fixed timestep.
				Broadcast("FixedUpdate");
				Broadcast("Update");
				foreach (var c in s_Routines.ToArray()) if (c.Ready()) c.Step();
				Hooks(FrameHooks);
				Broadcast("LateUpdate");
				foreach (var c in s_Routines.ToArray()) if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) c.Step();
				foreach (var p in s_Timed.Where(p => p.Value <= Time.timeAsDouble).ToList()) { s_Timed.Remove(p); QueueDestroy(p.Key, 0f); }
				while (s_ToDestroy.Count > 0)
				{
					var o = s_ToDestroy[0];
					s_ToDestroy.RemoveAt(0);
					DestroyNow(o);
				}
			}
			finally
			{
				s_Keys.Clear();
				s_InFrame = false;
			}
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames = 600, float deltaTime = 1f / 60f)
		{
			for (int i = 0; !condition(); i++)
			{
				if (i >= maxFrames) return false;
				Frame(deltaTime);
			}
			return true;
		}

		public static void Reset()
		{
			IsResetting = true;
			try
			{
				s_ToDestroy.Clear();
				s_Timed.Clear();
				s_Requests.Clear();
				for (int pass = 0; pass < 8 && s_Objects.Count > 0; pass++)
					foreach (var go in s_Objects.Where(g => g.m_Transform.m_Parent == null).Reverse().ToList()) DestroyNow(go);
				foreach (var go in s_Objects) { go.m_Destroyed = true; go.m_Components.ForEach(c => c.m_Destroyed = true); }
				s_Objects.Clear();
				foreach (var c in s_Routines.ToList()) c.Stop();
				s_Routines.Clear();
				Hooks(ResetHooks);
				s_Keys.Clear();
				s_PendingKeys.Clear();
				Time.ResetClock();
				Application.QuitRequested = false;
			}
			finally
			{
				IsResetting = false;
			}
		}

		public static void DestroySceneObjects()
		{
			foreach (var go in s_Objects.Where(g => g.m_Transform.m_Parent == null && !g.m_DontDestroy).ToList()) DestroyNow(go);
		}

		static void Hooks(Action hooks)
		{
			if (hooks == null) return;
			foreach (Action h in hooks.GetInvocationList())
			{
				try { h(); }
				catch (Exception e) { Debug.LogError(e); }
			}
		}

		static List<Behaviour> Behaviours()
		{
			return s_Objects.ToArray().Where(g => !g.m_Destroyed).SelectMany(g => g.m_Components.OfType<Behaviour>().ToArray()).ToList();
		}

		static void Broadcast(string message)
		{
			foreach (var b in Behaviours()) if (b.m_Started && b.isActiveAndEnabled) Send(b, message);
		}

		internal static void Register(GameObject go) => s_Objects.Add(go);

		internal static IEnumerable<Object> Find(Type type)
		{
			foreach (var go in s_Objects.ToArray())
			{
				if (!go.activeInHierarchy || go.m_Dying) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.m_Components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static List<GameObject> Tree(GameObject root)
		{
			var list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++) list.InsertRange(i + 1, list[i].m_Transform.m_Children.Select(t => t.m_GameObject));
			return list;
		}

		internal static object Create(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		// ---- life cycle ----

		internal static void Send(Object target, string message)
		{
			MethodInfo m;
			var key = (target.GetType(), message);
			if (!s_Messages.TryGetValue(key, out m))
			{
				for (var t = key.Item1; m == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				s_Messages[key] = m;
			}
			if (m == null) return;
			try
			{
				// Any message whose method returns an IEnumerator is run as a coroutine here.
				// Unity allows that for Start but not for Awake, Update and the like.
				if (m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (Exception e) { Debug.LogError(e); }
		}

		internal static void UpdateState(Behaviour b)
		{
			var go = b.m_GameObject;
			if (b.m_Destroyed || go == null) return;
			bool alive = !b.m_Dying && !go.m_Dying;
			if (alive && !b.m_Awoken && go.activeInHierarchy) { b.m_Awoken = true; Send(b, "Awake"); }
			bool should = !b.m_Dying && !go.m_Dying && !b.m_Destroyed && b.enabled && go.activeInHierarchy;
			if (should && !b.m_Notified) { b.m_Notified = true; Send(b, "OnEnable"); }
			else if (!should && b.m_Notified) { b.m_Notified = false; Send(b, "OnDisable"); }
		}

		internal static void Refresh(GameObject go)
		{
			if (go.m_Destroyed) return;
			foreach (var b in go.m_Components.OfType<Behaviour>().ToList()) UpdateState(b);
			if (!go.activeInHierarchy) foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList()) mb.StopAllCoroutines();
			foreach (var c in go.m_Transform.m_Children.ToList()) Refresh(c.m_GameObject);
		}

		internal static void Attach(Transform t, Transform parent)
		{
			t.m_Parent?.m_Children.Remove(t);
			t.m_Parent = parent;
			parent?.m_Children.Add(t);
		}

		internal static void MakeRect(GameObject go)
		{
			var old = go.m_Transform;
			if (old is RectTransform) return;
			var rt = new RectTransform { m_GameObject = go, m_LocalPosition = old.m_LocalPosition, m_Rotation = old.m_Rotation, m_LocalScale = old.m_LocalScale, m_Parent = old.m_Parent };
			if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			rt.m_Children.AddRange(old.m_Children);
			foreach (var c in rt.m_Children) c.m_Parent = rt;
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			go.m_Transform = rt;
			old.m_Destroyed = true;
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object o, float delay)
		{
			if (Object.IsNull(o)) return;
			if (delay > 0f) s_Timed.Add(new KeyValuePair<Object, double>(o, Time.timeAsDouble + delay));
			else if (!s_ToDestroy.Contains(o)) s_ToDestroy.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o) || o.m_Dying) return;
			o.m_Dying = true;
			if (o is GameObject go)
			{
				var tree = Tree(go);
				foreach (var g in tree) g.m_Dying = true;
				foreach (var g in tree) foreach (var b in g.m_Components.OfType<Behaviour>().ToList()) UpdateState(b);
				foreach (var g in tree)
					foreach (var b in g.m_Components.OfType<Behaviour>().ToList())
					{
						(b as MonoBehaviour)?.StopAllCoroutines();
						if (b.m_Awoken) Send(b, "OnDestroy");
					}
				Attach(go.m_Transform, null);
				foreach (var g in Tree(go))
				{
					g.m_Destroyed = true;
					foreach (var c in g.m_Components) c.m_Destroyed = true;
					s_Objects.Remove(g);
				}
			}
			else if (o is Transform)
			{
				o.m_Dying = false;
				Debug.LogError("Can't destroy the Transform component of '" + o.name + "'; destroy the game object instead.");
			}
			else if (o is Component c)
			{
				if (c is Behaviour b)
				{
					UpdateState(b);
					(b as MonoBehaviour)?.StopAllCoroutines();
					if (b.m_Awoken) Send(b, "OnDestroy");
				}
				c.m_Destroyed = true;
				c.m_GameObject?.m_Components.Remove(c);
			}
			else o.m_Destroyed = true;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.m_GameObject;
			if (src == null) return original.CloneShallow();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(src, map);
			root.m_Name = src.m_Name + "(Clone)";
			foreach (var pair in map.ToList()) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
			if (!Object.IsNull(parent)) Attach(root.m_Transform, parent);
			Refresh(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_Name, src.m_Transform is RectTransform) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform) continue;
				var n = (Component)Create(c.GetType());
				n.m_GameObject = go;
				go.m_Components.Add(n);
				map[c] = n;
			}
			foreach (var child in src.m_Transform.m_Children) Attach(CloneTree(child.m_GameObject, map).m_Transform, go.m_Transform);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every instance field is copied, private ones included, except
					// [NonSerialized] fields and delegates. Unity's Instantiate copies only
					// serialized fields and leaves the others at the values the copy's own
					// initialisers give.
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					var v = CopyValue(f.GetValue(src), map, depth);
					if (v != Skip) f.SetValue(dst, v);
				}
		}

		// Object references into the cloned tree point at the copies; lists, arrays and [Serializable] data are copied,
		// other collections keep the value the copy's constructor gave.
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Events.UnityEventBase e: return e.Clone();
				case Array a when a.Rank == 1:
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Element(a.GetValue(i), map, depth), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) nl.Add(Element(x, map, depth));
					return nl;
				case IEnumerable _: return Skip;
			}
			var type = v.GetType();
			// Nested [Serializable] data is copied only eight levels deep; below that, the copy
			// shares the original object.
			if (depth < 8 && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				var copy = Create(type);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}

		static object Element(object x, Dictionary<object, object> map, int depth)
		{
			var c = CopyValue(x, map, depth + 1);
			return c == Skip ? x : c;
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.Host;

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) => m_Seconds = seconds;
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSecondsRealtime(float seconds) => m_Seconds = seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A running coroutine: nested enumerators run inline on its stack.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Host;
		internal readonly IEnumerator m_Routine;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_Waiters = new List<Coroutine>();
		internal object m_Wait;
		internal bool m_Done;
		int m_Frame;
		double m_Until;

		internal Coroutine(MonoBehaviour host, IEnumerator routine)
		{
			m_Host = host;
			m_Routine = routine;
			m_Stack.Push(routine);
		}

		bool HostAlive => !Object.IsNull(m_Host) && !m_Host.m_Dying && m_Host.m_GameObject.activeInHierarchy;

		internal void Step()
		{
			while (!m_Done)
			{
				if (!HostAlive) { Stop(); return; }
				var top = m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); Stop(); return; }
				if (m_Done) return;
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count > 0) continue;
					Stop();
					foreach (var w in m_Waiters.ToArray()) if (!w.m_Done && w.m_Wait == this) w.Step();
					return;
				}
				var y = top.Current;
				m_Wait = y;
				m_Frame = Time.frameCount;
				switch (y)
				{
					case WaitForSeconds w: m_Until = Time.timeAsDouble + w.m_Seconds; return;
					case WaitForSecondsRealtime r: m_Until = Time.unscaledTimeAsDouble + r.m_Seconds; return;
					case Coroutine c:
						if (c.m_Done) continue;
						c.m_Waiters.Add(this);
						return;
					case WWW www:
						if (www.isDone) continue;
						return;
					case IEnumerator e: m_Stack.Push(e); continue;
					case WaitForEndOfFrame _: return;
					default: m_Wait = null; return;
				}
			}
		}

		internal bool Ready()
		{
			if (m_Done) return false;
			if (!HostAlive) { Stop(); return false; }
			switch (m_Wait)
			{
				case null: return Time.frameCount > m_Frame;
				case WaitForSeconds _: return Time.frameCount > m_Frame && Time.timeAsDouble >= m_Until;
				case WaitForSecondsRealtime _: return Time.frameCount > m_Frame && Time.unscaledTimeAsDouble >= m_Until;
				case WWW w: return w.isDone;
				default: return false;
			}
		}

		internal void Stop()
		{
			if (m_Done) return;
			m_Done = true;
			m_Host?.m_Routines.Remove(this);
			Engine.s_Routines.Remove(this);
		}
	}

	public static class Time
	{
		static double s_Time, s_Unscaled;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time => (float)s_Time;
		internal static double timeAsDouble => s_Time;
		internal static double unscaledTimeAsDouble => s_Unscaled;
		public static float unscaledTime => (float)s_Unscaled;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			// There is no timeScale here, so scaled and unscaled time always advance together by
			// the Frame's deltaTime.
			deltaTime = dt;
			s_Time += deltaTime;
			s_Unscaled += dt;
			frameCount++;
		}

		internal static void ResetClock()
		{
			s_Time = s_Unscaled = 0;
			deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
		}
	}

	public static class Input
	{
		/// <summary>
		/// A key pressed with Engine.PressKey reads as down only during the next Frame, as if
		/// pressed and released within it.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) => Engine.s_Keys.Contains(key);
		public static bool multiTouchEnabled { get; set; } = true;
	}

	public static class Debug
	{
		/// <summary>Log and LogWarning print to stderr only when this is true; LogError always prints.</summary>
		public static bool Verbose { get; set; }
		/// <summary>
		/// Settable here, read-only in Unity.
		/// </summary>
		public static bool isDebugBuild { get; set; }
		public static void Log(object message) { if (Verbose) Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { if (Verbose) Console.Error.WriteLine("Warning: " + message); }

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		static string s_Path;
		public static bool QuitRequested { get; set; }
		public static bool isMobilePlatform { get; set; }
		public static bool isPlaying => true;

		public static string persistentDataPath
		{
			get
			{
				// As Unity's: one folder per user and game, kept across runs.
				s_Path = s_Path ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Game");
				System.IO.Directory.CreateDirectory(s_Path);
				return s_Path;
			}
			set => s_Path = value;
		}

		public static void Quit()
		{
			// Nothing exits. Quit only sends OnApplicationQuit to behaviours on active objects and
			// sets QuitRequested; later calls do nothing until Engine.Reset clears that flag.
			if (QuitRequested) return;
			foreach (var mb in Engine.Find(typeof(MonoBehaviour)).ToList()) Engine.Send(mb, "OnApplicationQuit");
			QuitRequested = true;
		}
	}

	public static class QualitySettings
	{
		static int s_Level = 2;
		/// <summary>
		/// Three fixed names, where Unity takes them from the project's quality settings; the level
		/// starts at the last one.
		/// </summary>
		public static string[] names => new[] { "Low", "Medium", "High" };
		public static int GetQualityLevel() => s_Level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Math.Max(0, Math.Min(index, 2));
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}
}
