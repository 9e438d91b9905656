/// <summary>
/// Light pools of short-lived effects. The game spawns no pooled effect, so there is nothing to clear.
/// </summary>
public static class FastPoolUtil {
	public static void ClearAllPool() {
	}
}
