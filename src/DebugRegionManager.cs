/// <summary>
/// A debugging aid the game resets with each new game; it keeps nothing the game reads.
/// </summary>
public class DebugRegionManager : MonoSingleton<DebugRegionManager>
{
	public void Reset()
	{
	}
}
