using UnityEngine;

public enum ECameraCategoryType {
	Gameplay,
}

/// <summary>
/// Registering a camera with aMakeMain tags it as the main camera; no script looks a camera up.
/// </summary>
public static class CameraUtils {
	public static void RegisterCamera(ECameraCategoryType aCategory, Camera aCamera, bool aMakeMain) {
		if (aMakeMain && aCamera != null) {
			aCamera.gameObject.tag = "MainCamera";
		}
	}

	public static void UnregisterCamera(ECameraCategoryType aCategory) {
	}
}
