using UnityEngine;

/// <summary>
/// Counts unscaled time, so it keeps running while the game's time scale is changed.
/// </summary>
public class CarcaTimer {
	public bool IsRunning { get; private set; }
	public float ElapsedTime { get; private set; }
	public float DeltaTime { get; private set; }

	public void Start() {
		ElapsedTime = 0f;
		DeltaTime = 0f;
		IsRunning = true;
	}

	public void Update() {
		if (!IsRunning) {
			return;
		}
		DeltaTime = Time.unscaledDeltaTime;
		ElapsedTime += DeltaTime;
	}
}
