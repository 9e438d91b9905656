using System.Collections;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.Host;

/// <summary>
/// One live object per type. Instance gives the registered object, else one found in the world,
/// else a new persistent one; while the engine tears the world down it gives null instead.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour, new() {
	private static T s_Instance;
	private bool m_Initialized;

	public static T Instance {
		get {
			if (s_Instance != null) {
				return s_Instance;
			}
			if (Engine.IsResetting) {
				return null;
			}
			T found = FindObjectOfType<T>();
			if (found == null) {
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				found = go.AddComponent<T>();
			}
			(found as MonoSingleton<T>).Register();
			return s_Instance;
		}
	}

	public static bool IsInstantiated { get { return s_Instance != null; } }

	protected virtual void Awake() {
		Register();
	}

	/// <summary>
	/// A second object of a registered type is removed, so Init runs once per live singleton.
	/// </summary>
	private void Register() {
		if (s_Instance != null && s_Instance != this) {
			Debug.LogWarning("MonoSingleton<" + typeof(T).Name + "> duplicate on " + gameObject.name + " removed");
			Destroy(this);
			return;
		}
		s_Instance = this as T;
		if (!m_Initialized) {
			m_Initialized = true;
			Init();
		}
	}

	protected virtual void Init() {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " " + typeof(T).Name + " ready");}
	}

	/// <summary>
	/// Waits one frame, so objects built together have all woken, then until the core managers
	/// are live. Subclasses start it themselves.
	/// </summary>
	protected virtual IEnumerator WaitAllManagerIsReady() {
		yield return null;
		while (!MonoSingleton<GenericEventManager>.IsInstantiated || !MonoSingleton<ScreenManager>.IsInstantiated
		       || !MonoSingleton<ApplicationManager>.IsInstantiated || !MonoSingleton<IglooSaveGameManager>.IsInstantiated
		       || !MonoSingleton<NordadexManager>.IsInstantiated || !MonoSingleton<GameManager>.IsInstantiated) {
			yield return null;
		}
	}
}
