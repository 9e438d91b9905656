// Stand-in for the Unity engine: objects with Unity's null rules, game objects, components, behaviours and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Host;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal string m_Name = "";
		[NonSerialized] internal bool m_Destroyed, m_Dying;

		public string name
		{
			get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
			set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
		}

		internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal Object CloneShallow()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_Destroyed = copy.m_Dying = false;
			copy.m_Name = m_Name + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.m_GameObject;
			if (go == null) return;
			if (go.m_Transform.m_Parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			else go.m_DontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
		public static T FindObjectOfType<T>() where T : Object => (T)Engine.Find(typeof(T)).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T)).Cast<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true, m_DontDestroy;

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (var t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		internal GameObject(string name, bool rect)
		{
			m_Name = name;
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Register(this);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			m_ActiveSelf = value;
			Engine.Refresh(this);
		}

		public bool CompareTag(string t) => tag == t;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (m_Destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
			if (type == typeof(RectTransform)) { Engine.MakeRect(this); return m_Transform; }
			if (typeof(Transform).IsAssignableFrom(type)) { Debug.LogError("Can't add a second Transform to " + m_Name); return null; }
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (rt != null && GetComponent(rt) == null) AddComponent(rt);
			var c = (Component)Engine.Create(type);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is Behaviour b) Engine.UpdateState(b);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in m_Components) if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
			=> Engine.Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<T>()).ToArray();

		public T GetComponentInParent<T>()
		{
			for (var t = m_Transform; t != null; t = t.m_Parent)
				if (t.m_GameObject.activeInHierarchy && t.m_GameObject.GetComponent<T>() is T c && c != null) return c;
			return default(T);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public bool CompareTag(string t) => m_GameObject.CompareTag(t);
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		[NonSerialized] internal bool m_Awoken, m_Notified, m_Started;

		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; Engine.UpdateState(this); }
		}

		public bool isActiveAndEnabled => m_Notified && !m_Destroyed;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> m_Routines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException(nameof(routine));
			if (IsNull(this) || m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			m_Routines.Add(c);
			Engine.s_Routines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines() { foreach (var c in m_Routines.ToList()) c.Stop(); }
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_Rotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get => m_Parent; set => SetParent(value); }
		public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
				if ((t = t?.m_Children.FirstOrDefault(c => c.name == part)) == null) return null;
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (m_Destroyed) throw new InvalidOperationException("This Transform was replaced or destroyed: use gameObject.transform");
			if (IsNull(p)) p = null;
			for (var a = p; a != null; a = a.m_Parent)
				if (a == this) { Debug.LogError("Cannot parent a transform under itself or its children"); return; }
			Vector3 world = position;
			Engine.Attach(this, p);
			if (worldPositionStays) position = world;
			Engine.Refresh(m_GameObject);
		}

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }

		public Vector3 position
		{
			// The getter adds the parent's world position to the local position but applies
			// neither the parent's rotation nor its scale. A child at local (1, 0, 0) under a
			// parent at (5, 0, 0) that is turned 90° about y and scaled by 2 reads (6, 0, 0) here.
			// Unity transforms the local position by every parent's rotation and scale as well.
			get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
			set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
		}

		/// <summary>
		/// The rotation is stored exactly as set and is never combined with any parent's rotation,
		/// so it acts as a local rotation here; in Unity, rotation is the world rotation composed
		/// through all parents.
		/// </summary>
		public Quaternion rotation { get => m_Rotation; set => m_Rotation = value; }

		public Vector3 eulerAngles { get => m_Rotation.eulerAngles; set => m_Rotation = Quaternion.Euler(value); }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 forward => m_Rotation * Vector3.forward;
		public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
	}

	public sealed class RectTransform : Transform
	{
		internal RectTransform() { }

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// This stub has no anchors, so anchoredPosition simply reads and writes localPosition, and
		/// rect is built from sizeDelta alone. In Unity, anchoredPosition is the pivot's offset
		/// from the anchors' reference point, and rect also grows with stretched anchors.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }

		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Engine.Create(type);
			Engine.Send(o, "Awake");
			Engine.Send(o, "OnEnable");
			return o;
		}
	}

	public class TextAsset : Object
	{
		readonly string m_Text;
		public TextAsset() : this("") { }
		public TextAsset(string text) => m_Text = text ?? "";
		public string text => m_Text;
		public override string ToString() => m_Text;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) => m_Type2 = requiredComponent3;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) => this.tooltip = tooltip; }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
}
