using UnityEngine;

/// <summary>
/// Starts and stops the bounce of the meeples on the board; one is stopped before it is taken off.
/// </summary>
public class MeepleAnimManager : MonoBehaviour
{
	public void SetActiveAnimator(MeepleBounce aBounce, bool aActive)
	{
		if (aBounce == null)
			return;
		aBounce.SetBounce(aActive);
	}
}
