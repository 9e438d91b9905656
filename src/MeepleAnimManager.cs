using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the meeples that bounce on the board; one is stopped before it is taken off.
/// </summary>
public class MeepleAnimManager : MonoBehaviour
{
	private readonly List<MeepleBounce> m_ActiveAnimators = new List<MeepleBounce>();


	public void SetActiveAnimator(MeepleBounce aBounce, bool aActive)
	{
		if (aBounce == null)
			return;
		aBounce.SetBounce(aActive);
		m_ActiveAnimators.Remove(aBounce);
		if (aActive)
			m_ActiveAnimators.Add(aBounce);
	}
}
