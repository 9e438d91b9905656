using System;
using System.Collections;
using UnityEngine;

namespace allalor.screenmanager {
	/// <summary>
	/// Base of every screen. A screen hears connection losses through LostConnection while it lives.
	/// </summary>
	public class BaseScreen : MonoBehaviour {
		private bool m_InputsLocked;
		private Action m_OnClosed;

		public EScreen ScreenType { get; set; }
		public EScreen ParentScreen { get; set; }
		public object Infos { get; private set; }

		protected virtual void Awake() {
			GenericEventManager events = GenericEventManager.Instance;
			if (events != null) {
				events.AddListener(EGlobalEvent.OnInternetError, LostConnection);
				events.AddListener(EGlobalEvent.OnDisconnectedFromServerEvent, LostConnection);
			}
		}

		protected virtual void OnDestroy() {
			if (MonoSingleton<GenericEventManager>.IsInstantiated) {
				GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnInternetError, LostConnection);
				GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnDisconnectedFromServerEvent, LostConnection);
			}
		}

		/// <summary>
		/// Removes the older open screens of this same type.
		/// </summary>
		protected virtual void CleanScreen() {
			foreach (BaseScreen other in ScreenManager.Instance.GetScreens(ScreenType)) {
				if (other == this) {
					break;
				}
				ScreenManager.Instance.RemoveScreen(other);
			}
		}

		public virtual void LostConnection() {
			if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " " + ScreenType + "::LostConnection");}
		}

		public virtual void SetInfos(object aInfos) {
			Infos = aInfos;
		}

		/// <summary>
		/// Runs the action unless inputs are locked, and locks them: later clicks do nothing until
		/// UnlockInputs.
		/// </summary>
		public void OnSecureClick(Action aAction) {
			if (m_InputsLocked) {
				return;
			}
			m_InputsLocked = true;
			aAction.SafeInvoke();
		}

		public void UnlockInputs() {
			m_InputsLocked = false;
		}

		/// <summary>
		/// Attaches aScreen (with this screen as its parent when aSetParent) and removes this one.
		/// </summary>
		public void ShowScreenAndCloseCurrent(EScreen aScreen, bool aSetParent = false, object aInfos = null, bool aInstant = false) {
			ScreenManager.Instance.AttachScreen(aScreen, aSetParent ? ScreenType : EScreen.None, aInfos, aInstant);
			ScreenManager.Instance.RemoveScreen(this);
		}

		public IEnumerator Wait_CleanScreen() {
			yield return null;
			yield return null;
			CleanScreen();
		}

		/// <summary>
		/// Shows the screen; Close then calls aOnClosed.
		/// </summary>
		public virtual void ShowScreen(Action aOnClosed) {
			m_OnClosed = aOnClosed;
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Calls the callback given to ShowScreen, if any, and removes the screen.
		/// </summary>
		public virtual void Close() {
			Action onClosed = m_OnClosed;
			m_OnClosed = null;
			onClosed.SafeInvoke();
			if (MonoSingleton<ScreenManager>.IsInstantiated) {
				ScreenManager.Instance.RemoveScreen(this);
			}
		}
	}
}
