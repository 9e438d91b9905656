/// <summary>
/// Int ids unique within one game; Reset starts again at 1 when a game ends.
/// </summary>
public static class IntGuid {
	private static int s_Next = 1;

	public static int NewGuid() {
		return s_Next++;
	}

	public static void Reset() {
		s_Next = 1;
	}
}
