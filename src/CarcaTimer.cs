/// <summary>
/// The game manager's timer, started with it and stepped while an online clock runs; no script reads its time.
/// </summary>
public class CarcaTimer {
	public void Start() {
	}

	public void Update() {
	}
}
