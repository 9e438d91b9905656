/*
 * Drives the gameplay camera with two independent state machines, one for position and one for
 * orientation, each with IDLE, MOVETO and FOLLOWTARGET states. Public calls pass a priority gate,
 * store the request data, then switch the matching machine. Movement itself runs only in
 * LateUpdate handlers. A move interpolates from a start pose held in a temporary GameObject to a
 * destination over a curved duration and then returns to IDLE, while a follow snaps on entry and
 * then chases its target at capped speeds.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{	
	public GameObject				CloudProjector;
	
	protected	StateMachineGame		mPosSM;
	protected	StateMachineGame		mOriSM;

	private		CamMoveToBase			m_MoveToOri;

	private		CamMoveToBase			m_MoveToPos;
	private		CamFollowTargetOri		m_FollowTargetOri;
	private		CamFollowTargetPos		m_FollowTargetPos;
	private		CAM_PRIORITY			m_CurrentPriority;

	/// <summary>
	/// Temporary objects created when a move starts to hold the start pose, destroyed by the MOVETO
	/// exit actions.
	/// </summary>
	private		Transform				m_MoveToFromPos;
	private		Transform				m_MoveToFromOri;
	private		Camera					m_Camera;

	[HideInInspector]
	public bool m_IsInBirdView;

	public Camera	CurCamera	{ get { return m_Camera; } }

	#region UNITY MEHODS

	void	Awake()
	{
		m_Camera = GetComponent<Camera>();

		CameraUtils.RegisterCamera(ECameraCategoryType.Gameplay, m_Camera, false);

		mPosSM = new StateMachineGame();
		mOriSM = new StateMachineGame();

		// Movement handlers are registered only for LateUpdate, so the camera moves after every
		// object's Update in the frame.
		mPosSM.AddState(CAM_STATE.IDLE);
			mPosSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.OnEnter,		EnterPosMoveTo);
			mPosSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.LateUpdate,	UpdatePosMoveTo);
			mPosSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.OnExit,		ExitPosMoveTo);
			mPosSM.AddState(CAM_STATE.FOLLOWTARGET,		StateMachineGame.TypeActionState.OnEnter,		EnterPosFollowTarget);
			mPosSM.AddState(CAM_STATE.FOLLOWTARGET,		StateMachineGame.TypeActionState.LateUpdate,	UpdatePosFollowTarget);

		mOriSM.AddState(CAM_STATE.IDLE);
			mOriSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.OnEnter,		EnterOriMoveTo);
			mOriSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.LateUpdate,	UpdateOriMoveTo);
			mOriSM.AddState(CAM_STATE.MOVETO,			StateMachineGame.TypeActionState.OnExit,		ExitOriMoveTo);
			mOriSM.AddState(CAM_STATE.FOLLOWTARGET,		StateMachineGame.TypeActionState.OnEnter,		EnterOriFollowTarget);
			mOriSM.AddState(CAM_STATE.FOLLOWTARGET,		StateMachineGame.TypeActionState.LateUpdate,	UpdateOriFollowTarget);
	}

	void	Update()
	{
		mPosSM.SMUpdate();
		mOriSM.SMUpdate();
	}

	void	FixedUpdate()
	{
		mPosSM.SMFixedUpdate();
		mOriSM.SMFixedUpdate();
	}

	void	LateUpdate()
	{
		mPosSM.SMLateUpdate();
		mOriSM.SMLateUpdate();
	}

	void	OnDestroy()
	{
		CameraUtils.UnregisterCamera(ECameraCategoryType.Gameplay);
	}
	#endregion

	#region API

	public void		SetTransform(Transform aTransform)
	{
		this.transform.position = aTransform.position;
		this.transform.rotation = aTransform.rotation;
	}

	public void		SetIdle()
	{
		// Leaving MOVETO runs its exit action, which destroys the temporary start object.
		mPosSM.SetState(CAM_STATE.IDLE);
		mOriSM.SetState(CAM_STATE.IDLE);
	}

	public void		MoveTo(CamMoveTo aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		// Each half passes its own priority check; with equal priority the second call also
		// passes, since only a strictly greater stored value is rejected.
		MoveToPos(aData.m_Pos, aPriority);
		MoveToOri(aData.m_Ori, aPriority);
	}
	
	public void		MoveToOri(CamMoveToBase aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		if (!CheckPriority(aData, aPriority))
		{
			return;
		}

		m_MoveToOri = aData;
		mOriSM.SetState(CAM_STATE.MOVETO, true);
	}	
	
	public void		MoveToPos(CamMoveToBase aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		if (!CheckPriority(aData, aPriority))
		{
			return;
		}

		m_MoveToPos = aData;
		mPosSM.SetState(CAM_STATE.MOVETO, true);
	}

	public void		FollowTarget(CamFollowTarget aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		// Null requests are ignored here, while the per-axis methods accept null and keep the
		// previously stored data.
		if (aData != null)
		{
			FollowTargetPos(aData.m_Pos, aPriority);
			FollowTargetOri(aData.m_Ori, aPriority);
		}
	}

	public void		FollowTargetPos(CamFollowTargetPos aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		if (!CheckPriority(aData, aPriority))
		{
			return;
		}

		if (aData != null)
		{
			m_FollowTargetPos = aData;
		}
		// When already following, the enter snap is called directly so a newly stored target or
		// offset takes effect at once.
		if (mPosSM.CompareState(CAM_STATE.FOLLOWTARGET))
		{
			EnterPosFollowTarget();
		}
		mPosSM.SetState(CAM_STATE.FOLLOWTARGET);
	}

	public void		FollowTargetOri(CamFollowTargetOri aData, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		if (!CheckPriority(aData, aPriority))
		{
			return;
		}

		if (aData != null)
		{
			m_FollowTargetOri = aData;
		}
		if (mOriSM.CompareState(CAM_STATE.FOLLOWTARGET))
		{
			EnterOriFollowTarget();
		}
		mOriSM.SetState(CAM_STATE.FOLLOWTARGET);
	}
	#endregion

	#region Movement States

	private void	EnterOriMoveTo()
	{
		// The rotation is copied into a new object so the slerp start stays fixed while the camera
		// turns.
		m_MoveToFromOri = new GameObject("CamFromOri").transform;
		m_MoveToFromOri.rotation = this.transform.rotation;
	}

	private void	UpdateOriMoveTo()
	{
		// t is the elapsed fraction capped at 1 and mapped through the curve; e.g. duration 2 and
		// timer 1 give t 0.5, which the default ease-in-out curve maps to 0.5.
		float t = Mathf.Min(1.0f, mOriSM.StateTimer / m_MoveToOri.m_Duration);
		this.transform.rotation = Quaternion.Slerp(m_MoveToFromOri.rotation, m_MoveToOri.m_To.rotation, m_MoveToOri.m_Curve.Evaluate(t));

		// Switching to IDLE runs the MOVETO exit action, which removes the start object.
		if (mOriSM.StateTimer >= m_MoveToOri.m_Duration)
		{
			mOriSM.SetState(CAM_STATE.IDLE);
		}
	}

	private void	ExitOriMoveTo()
	{
		GameObject.Destroy(m_MoveToFromOri.gameObject);
	}

	private void	EnterPosMoveTo()
	{
		m_MoveToFromPos = new GameObject("CamFromPos").transform;
		m_MoveToFromPos.position = this.transform.position;
	}

	private void	UpdatePosMoveTo()
	{
		float t = Mathf.Min(1.0f, mPosSM.StateTimer / m_MoveToPos.m_Duration);
		this.transform.position = Vector3.Lerp(m_MoveToFromPos.position, m_MoveToPos.m_To.position, m_MoveToPos.m_Curve.Evaluate(t));
		
		if (mPosSM.StateTimer >= m_MoveToPos.m_Duration)
		{
			mPosSM.SetState(CAM_STATE.IDLE);
		}
	}

	private void	ExitPosMoveTo()
	{
		GameObject.Destroy(m_MoveToFromPos.gameObject);
	}

	private void	EnterPosFollowTarget()
	{
		this.transform.position = m_FollowTargetPos.m_Target.position + m_FollowTargetPos.m_Offset;
	}

	private void	UpdatePosFollowTarget()
	{
		Vector3 targetPosition = m_FollowTargetPos.m_Target.position + m_FollowTargetPos.m_Offset;
		// The lerp fraction is speed times frame time over distance, so each frame moves at most
		// m_MoveMaxSpeed times delta time; e.g. speed 10 and delta 0.02 give a 0.2 unit step, and
		// any distance under 0.2 clamps the fraction to 1 and snaps. Epsilon keeps the division
		// finite when already there.
		float distance = Mathf.Max(Vector3.Distance(this.transform.position, targetPosition), Mathf.Epsilon);
		this.transform.position = Vector3.Lerp(this.transform.position, targetPosition, Mathf.Clamp01(m_FollowTargetPos.m_MoveMaxSpeed * Time.deltaTime / distance));
	}

	public void		EnterOriFollowTarget()
	{
		if (!m_IsInBirdView)
		{
			// FollowTarget handles position before orientation, so this look-at sees any position
			// snap made first.
			this.transform.rotation = Quaternion.LookRotation(m_FollowTargetOri.m_Target.position - this.transform.position);
		}
	}

	private void	UpdateOriFollowTarget()
	{
		if (!m_IsInBirdView)
		{
			Vector3 targetOri = m_FollowTargetOri.m_Target.position - this.transform.position;
			Quaternion targetRot = Quaternion.LookRotation(targetOri);
			// Same capped approach in degrees: each frame turns at most m_RotMaxSpeed times delta
			// time, snapping once the remaining angle is below that step.
			float angle = Mathf.Max(Quaternion.Angle(this.transform.rotation, targetRot), Mathf.Epsilon);

			this.transform.rotation = Quaternion.Slerp(this.transform.rotation, targetRot, Mathf.Clamp01(m_FollowTargetOri.m_RotMaxSpeed * Time.deltaTime / angle));
		}
	}
	#endregion

	/// <summary>
	/// A request is rejected when the stored priority compares greater than the caller's. On
	/// acceptance the caller's priority is stored. Only this method writes m_CurrentPriority, so
	/// SetIdle and finishing a move never lower it.
	/// </summary>
	private bool	CheckPriority(CamDataBase aData, CAM_PRIORITY aPriority)
	{
		if (m_CurrentPriority > aPriority)
		{
			return (false);
		}

		m_CurrentPriority = aPriority;
		return (true);
	}
}
