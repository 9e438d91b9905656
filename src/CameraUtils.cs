using System.Collections.Generic;
using UnityEngine;

public enum ECameraCategoryType {
	Gameplay,
}

/// <summary>
/// The camera registered for each category. Registering with aMakeMain tags the camera as the
/// main camera.
/// </summary>
public static class CameraUtils {
	private static readonly Dictionary<ECameraCategoryType, Camera> s_Cameras = new Dictionary<ECameraCategoryType, Camera>();

	public static void RegisterCamera(ECameraCategoryType aCategory, Camera aCamera, bool aMakeMain) {
		s_Cameras[aCategory] = aCamera;
		if (aMakeMain && aCamera != null) {
			aCamera.gameObject.tag = "MainCamera";
		}
	}

	public static void UnregisterCamera(ECameraCategoryType aCategory) {
		s_Cameras.Remove(aCategory);
	}

	public static Camera GetCamera(ECameraCategoryType aCategory) {
		Camera camera;
		return s_Cameras.TryGetValue(aCategory, out camera) && camera != null ? camera : null;
	}
}
