using UnityEngine;

/// <summary>
/// The bounce of a meeple on the board: the "Bounce" flag of its Animator.
/// </summary>
public class MeepleBounce : MonoBehaviour
{
	public const string BOUNCE_PARAMETER = "Bounce";

	public Animator m_Animator;

	private void Awake()
	{
		if (m_Animator == null)
			m_Animator = GetComponent<Animator>();
	}

	public void SetBounce(bool aBounce)
	{
		if (m_Animator != null)
			m_Animator.SetBool(BOUNCE_PARAMETER, aBounce);
	}
}
