using System.Collections;
using UnityEngine;
using UnityEngine.Host;

/// <summary>
/// A scene load destroys every root object not kept across loads, then builds the new scene's
/// objects.
/// </summary>
public class GameSceneManager : MonoSingleton<GameSceneManager> {
	public void ChangeSceneWithoutTransition(EScene aScene) {
		if (ApplicationManager.useDebugLog) {Debug.Log(Time.frameCount + " GameSceneManager::ChangeSceneWithoutTransition " + aScene);}
		Engine.DestroySceneObjects();
		SceneLayouts.Build(aScene);
	}

	public IEnumerator ChangeSceneWithoutTransitionAsync(EScene aScene) {
		ChangeSceneWithoutTransition(aScene);
		yield return null;
	}
}
