/*
 * At Init, reflection scans every type in this class's own assembly for static methods, public or
 * not, that carry CheatKeyCodeAttribute and take no parameters. Each frame, Update invokes every
 * one whose key went down. ShowCheats copies that scan into m_Cheats only on its first call,
 * builds a CheatScreen child holding a CheatDisplay when none exists, and fills it; HideCheats
 * clears and destroys that child, so the next show builds it afresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Allalor.Igloo.CheatManager {
	/// <summary>
	/// Runs the cheat whose key is pressed: the cheats are read from the game assembly once, at
	/// start. The list shown on the cheat screen is fetched from them on demand.
	/// </summary>
	public class CheatManager : MonoSingleton<CheatManager> {
		public class Cheat {
			public CheatKeyCodeAttribute Attribute;
			public MethodInfo Method;
		}

		protected CheatDisplay m_Display;
		protected GameObject m_ScreenInstantiate;

		private List<Cheat> m_KeyCheats = new List<Cheat>();
		private readonly List<Cheat> m_Cheats = new List<Cheat>();

		protected bool CheatsSearched { get; private set; }

		protected override void Init() {
			m_KeyCheats = FindCheats();
		}

		public virtual void ShowCheats() {
			FetchCheatsProject(!CheatsSearched);
			ShowCheatsScreen();
		}

		public virtual void HideCheats() {
			if (m_Display != null) {
				m_Display.HideContent();
				m_Display = null;
				Destroy(m_ScreenInstantiate);
			}
		}

		protected void FetchCheatsProject(bool aSearch) {
			if (!aSearch) {
				return;
			}
			m_Cheats.Clear();
			m_Cheats.AddRange(m_KeyCheats);
			CheatsSearched = true;
		}

		protected void ShowCheatsScreen() {
			if (m_Display == null) {
				m_ScreenInstantiate = new GameObject("CheatScreen");
				m_ScreenInstantiate.transform.SetParent(transform);
				m_Display = m_ScreenInstantiate.AddComponent<CheatDisplay>();
			}
			m_Display.ShowContent(m_Cheats);
		}

		protected virtual void Update() {
			for (int i = 0; i < m_KeyCheats.Count; i++) {
				if (Input.GetKeyDown(m_KeyCheats[i].Attribute.Key)) {
					try {
						// Invoke wraps what the cheat throws in a TargetInvocationException;
						// logging its inner exception keeps one failing cheat from stopping the
						// loop over the others.
						m_KeyCheats[i].Method.Invoke(null, null);
					} catch (TargetInvocationException e) {
						Debug.LogError("CheatManager " + m_KeyCheats[i].Attribute.Name + " failed: " + e.InnerException);
					}
				}
			}
		}

		private List<Cheat> FindCheats() {
			List<Cheat> cheats = new List<Cheat>();
			// DeclaredOnly keeps each method to its own type, so a method is not gathered again
			// through a derived type.
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Type type in GetType().Assembly.GetTypes()) {
				foreach (MethodInfo method in type.GetMethods(flags)) {
					CheatKeyCodeAttribute attribute = method.GetCustomAttribute<CheatKeyCodeAttribute>();
					if (attribute != null && method.GetParameters().Length == 0) {
						cheats.Add(new Cheat { Attribute = attribute, Method = method });
					}
				}
			}
			return cheats;
		}
	}
}
