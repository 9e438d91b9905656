using System;
using UnityEngine;

/// <summary>
/// The point the game camera looks at. It registers itself as GameManager.CamTarget and moves the
/// camera through its CameraController.
/// </summary>
public class CameraTarget : MonoBehaviour
{
	public CameraController m_CameraController;
	public Vector3 m_ViewOffset = new Vector3(0f, 8f, -6f);
	public Vector3 m_BirdViewOffset = new Vector3(0f, 14f, 0f);
	public float m_AutoMoveDuration = 0.5f;

	private Transform m_MoveDestination;
	private Action m_OnArrived;
	private float m_MoveTimer;

	public bool IsAutoMoving { get; private set; }

	public bool IsBirdView => m_CameraController != null && m_CameraController.m_IsInBirdView;

	private void Awake()
	{
		GameManager manager = MonoSingleton<GameManager>.Instance;
		if (manager != null)
			manager.CamTarget = this;
	}

	private void OnDestroy()
	{
		GameManager manager = MonoSingleton<GameManager>.IsInstantiated ? MonoSingleton<GameManager>.Instance : null;
		if (manager != null && manager.CamTarget == this)
			manager.CamTarget = null;
		if (m_MoveDestination != null)
			Destroy(m_MoveDestination.gameObject);
	}

	/// <summary>
	/// Moves the target to aPosition and the camera over it (from above in bird view), then calls
	/// back once the move's time has passed. A new move replaces one still running.
	/// </summary>
	public void StartAutoMove(Vector3 aPosition, Action aOnArrived)
	{
		transform.position = aPosition;
		if (m_MoveDestination == null)
			m_MoveDestination = new GameObject("CameraAutoMoveDestination").transform;
		m_MoveDestination.position = aPosition + (IsBirdView ? m_BirdViewOffset : m_ViewOffset);
		if (m_CameraController != null)
			m_CameraController.MoveToPos(new CamMoveToBase(m_MoveDestination, m_AutoMoveDuration));
		m_OnArrived = aOnArrived;
		m_MoveTimer = 0f;
		IsAutoMoving = true;
	}

	private void Update()
	{
		if (!IsAutoMoving)
			return;
		m_MoveTimer += Time.deltaTime;
		if (m_MoveTimer < m_AutoMoveDuration)
			return;
		IsAutoMoving = false;
		Action onArrived = m_OnArrived;
		m_OnArrived = null;
		onArrived.SafeInvoke();
	}

	public void DisableUserInput()
	{
	}
}
