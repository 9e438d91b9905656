using System.Collections.Generic;
using UnityEngine;

namespace allalor.screenmanager {
	/// <summary>
	/// Keeps the open screens in attach order (newest last). Screens are children of this
	/// persistent object, so they outlive scene loads until removed. Screens attached in one frame
	/// stack up: each one below waits inactive, not yet started, until the screens above it are
	/// removed (the menu attached under a popup starts when the popup closes).
	/// </summary>
	public class ScreenManager : MonoSingleton<ScreenManager> {
		private readonly List<BaseScreen> m_Screens = new List<BaseScreen>();
		private readonly Dictionary<BaseScreen, int> m_AttachFrames = new Dictionary<BaseScreen, int>();

		public List<BaseScreen> AllScreens {
			get {
				Prune();
				return new List<BaseScreen>(m_Screens);
			}
		}

		/// <summary>
		/// Builds the screen's layout and shows it on top. A non-null aInfos goes to SetInfos.
		/// </summary>
		public BaseScreen AttachScreen(EScreen aScreen, EScreen aParent = EScreen.None, object aInfos = null, bool aInstant = false) {
			BaseScreen screen = ScreenLayouts.Build(aScreen);
			if (screen == null) {
				Debug.LogError("ScreenManager::AttachScreen no layout for " + aScreen);
				return null;
			}
			screen.ScreenType = aScreen;
			screen.ParentScreen = aParent;
			screen.transform.SetParent(transform);
			if (aScreen == EScreen.BackGround) {
				// The background stays behind every screen.
				m_Screens.Insert(0, screen);
			} else {
				BaseScreen below = GetNewest();
				if (below != null && m_AttachFrames[below] == Time.frameCount) {
					below.gameObject.SetActive(false);
				}
				m_Screens.Add(screen);
			}
			m_AttachFrames[screen] = Time.frameCount;
			if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " ScreenManager::AttachScreen " + aScreen + " parent " + aParent);}
			if (aInfos != null) {
				screen.SetInfos(aInfos);
			}
			return screen;
		}

		public BaseScreen GetScreen(EScreen aScreen) {
			Prune();
			for (int i = m_Screens.Count - 1; i >= 0; i--) {
				if (m_Screens[i].ScreenType == aScreen) {
					return m_Screens[i];
				}
			}
			return null;
		}

		public List<BaseScreen> GetScreens(EScreen aScreen) {
			Prune();
			return m_Screens.FindAll(s => s.ScreenType == aScreen);
		}

		public bool ScreenExist(EScreen aScreen) {
			return GetScreen(aScreen) != null;
		}

		public void RemoveScreen(EScreen aScreen) {
			List<BaseScreen> screens = GetScreens(aScreen);
			for (int i = 0; i < screens.Count; i++) {
				RemoveScreen(screens[i]);
			}
		}

		/// <summary>
		/// The object is destroyed at the end of the frame (its OnDestroy runs then); it leaves the
		/// list at once.
		/// </summary>
		public void RemoveScreen(BaseScreen aScreen) {
			if (aScreen == null) {
				return;
			}
			m_Screens.Remove(aScreen);
			m_AttachFrames.Remove(aScreen);
			if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " ScreenManager::RemoveScreen " + aScreen.ScreenType);}
			Destroy(aScreen.gameObject);
			BaseScreen newest = GetNewest();
			if (newest != null && !newest.gameObject.activeSelf) {
				newest.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Removes every screen whose type is not in aScreensToKeep.
		/// </summary>
		public void RemoveAllScreen(List<EScreen> aScreensToKeep) {
			Prune();
			List<BaseScreen> screens = new List<BaseScreen>(m_Screens);
			for (int i = 0; i < screens.Count; i++) {
				if (aScreensToKeep == null || !aScreensToKeep.Contains(screens[i].ScreenType)) {
					RemoveScreen(screens[i]);
				}
			}
		}

		private BaseScreen GetNewest() {
			Prune();
			return m_Screens.Count > 0 ? m_Screens[m_Screens.Count - 1] : null;
		}

		private void Prune() {
			m_Screens.RemoveAll(s => s == null);
		}
	}
}
