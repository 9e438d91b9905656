using System;
using UnityEngine;

/// <summary>
/// Touch input of the board view. The host's input stand-in calls Tap, Drag and Pinch; a pinch
/// is a multitouch gesture and is ignored while multitouch is blocked (in the menus).
/// </summary>
public class InputManager : MonoSingleton<InputManager> {
	public event Action<Vector3> OnTap;
	public event Action<Vector3> OnDrag;
	public event Action<float> OnPinch;

	public bool MultitouchBlocked { get; private set; }

	public void BlockMultitouch() {
		MultitouchBlocked = true;
		Input.multiTouchEnabled = false;
	}

	public void UnblockMultitouch() {
		MultitouchBlocked = false;
		Input.multiTouchEnabled = true;
	}

	public void ClearAllListeners() {
		OnTap = null;
		OnDrag = null;
		OnPinch = null;
	}

	public void Tap(Vector3 aScreenPosition) {
		OnTap.SafeInvoke(aScreenPosition);
	}

	public void Drag(Vector3 aScreenDelta) {
		OnDrag.SafeInvoke(aScreenDelta);
	}

	public void Pinch(float aDelta) {
		if (!MultitouchBlocked) {
			OnPinch.SafeInvoke(aDelta);
		}
	}
}
