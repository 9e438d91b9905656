/*
 * Request objects passed to CameraController. Follow requests pair a target transform with speed
 * caps, and move requests pair a destination with a duration and an easing curve. Each request
 * carries a priority from CamDataBase. The composite types split one request into separate
 * position and orientation halves, one for each camera state machine.
 */
using UnityEngine;

[System.Serializable]
public class CamFollowTarget
{
	public	CamFollowTargetPos	m_Pos;
	public	CamFollowTargetOri	m_Ori;

	public CamFollowTarget(Transform aTarget, Vector3 aOffset, float aMoveMaxSpeed, float aRotMaxSpeed, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
	{
		// Both halves share the same target transform; the offset applies to position only.
		m_Pos = new CamFollowTargetPos(aTarget, aOffset, aMoveMaxSpeed, aPriority);
		m_Ori = new CamFollowTargetOri(aTarget, aRotMaxSpeed, aPriority);
	}
}

[System.Serializable]
public class CamFollowTargetPos : CamFollowTargetBase
{
	public	float		m_MoveMaxSpeed;
	public	Vector3		m_Offset;

	public CamFollowTargetPos(Transform aTarget, Vector3 aOffset, float aMoveMaxSpeed, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
		: base(aTarget, aPriority)
	{
		m_Offset = aOffset;
		m_MoveMaxSpeed = aMoveMaxSpeed;
	}
}

[System.Serializable]
public class CamFollowTargetOri : CamFollowTargetBase
{
	public float	m_RotMaxSpeed;

	public CamFollowTargetOri(Transform aTarget, float aRotMaxSpeed, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
		: base(aTarget, aPriority)
	{
		m_RotMaxSpeed = aRotMaxSpeed;
	}
}

[System.Serializable]
public class CamFollowTargetBase : CamDataBase
{
	public	Transform	m_Target;

	public CamFollowTargetBase(Transform aTarget, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW)
		: base(aPriority)
	{
		m_Target = aTarget;
	}
}

[System.Serializable]
public class CamMoveTo
{
	public	CamMoveToBase	m_Pos;
	public	CamMoveToBase	m_Ori;

	public CamMoveTo(Transform aDest, float aDuration, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW, AnimationCurve aCurve = null)
	{
		m_Pos = new CamMoveToBase(aDest, aDuration, aPriority, aCurve);
		// Two separate objects with the same destination, so position and rotation both reach it
		// over the same duration.
		m_Ori = new CamMoveToBase(aDest, aDuration, aPriority, aCurve);
	}

	public CamMoveTo(CamMoveToBase aPos, CamMoveToBase aOri)
	{
		m_Pos = aPos;
		m_Ori = aOri;
	}

	public CamMoveTo(CamMoveToBase aPosAndOri)
	{
		m_Pos = aPosAndOri;
		// Position keeps the passed instance while orientation gets a copy sharing its destination
		// and curve.
		m_Ori = new CamMoveToBase(aPosAndOri);
	}
}

[System.Serializable]
public class CamMoveToBase : CamDataBase
{
	public	AnimationCurve		m_Curve;
	public	float				m_Duration;
	public	Transform			m_To;

	public CamMoveToBase(Transform aDest, float aDuration, CAM_PRIORITY aPriority = CAM_PRIORITY.LOW, AnimationCurve aCurve = null)
		: base(aPriority)
	{
		// A null curve becomes a 0-to-1 ease-in-out, so the interpolation fraction still runs from
		// 0 to 1.
		if (aCurve == null)
		{
			aCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		}
		m_To = aDest;
		m_Duration = aDuration;
		m_Curve = aCurve;
	}

	public CamMoveToBase(CamMoveToBase aCamMoveToBase)
	{
		// A missing curve is filled in on the source object itself, so the source and the copy
		// share one curve instance.
		if (aCamMoveToBase.m_Curve == null)
		{
			aCamMoveToBase.m_Curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		}
		m_To = aCamMoveToBase.m_To;
		m_Duration = aCamMoveToBase.m_Duration;
		m_Curve = aCamMoveToBase.m_Curve;
		m_Priority = aCamMoveToBase.m_Priority;
	}
}

[System.Serializable]
public class CamDataBase
{
	public CAM_PRIORITY m_Priority;

	public CamDataBase() { m_Priority = CAM_PRIORITY.LOW; }
	public CamDataBase(CAM_PRIORITY aPriority) { m_Priority = aPriority; }
}
