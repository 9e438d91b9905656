using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// States with optional callbacks per phase. The first state added is the starting one.
/// </summary>
public class StateMachineGame {
	public enum TypeActionState { OnEnter, Update, FixedUpdate, LateUpdate, OnExit }

	private readonly Dictionary<CAM_STATE, Action[]> m_States = new Dictionary<CAM_STATE, Action[]>();
	private bool m_HasState;
	private CAM_STATE m_Current;
	private float m_EnterTime;

	/// <summary>
	/// Seconds since the current state was entered.
	/// </summary>
	public float StateTimer { get { return Time.time - m_EnterTime; } }

	public void AddState(CAM_STATE aState) {
		if (!m_States.ContainsKey(aState)) {
			m_States[aState] = new Action[Enum.GetValues(typeof(TypeActionState)).Length];
		}
		if (!m_HasState) {
			m_HasState = true;
			m_Current = aState;
			m_EnterTime = Time.time;
		}
	}

	public void AddState(CAM_STATE aState, TypeActionState aPhase, Action aAction) {
		AddState(aState);
		m_States[aState][(int)aPhase] = aAction;
	}

	public void SetState(CAM_STATE aState) {
		SetState(aState, false);
	}

	/// <summary>
	/// Leaves the current state and enters aState; with aForce the current state is re-entered.
	/// </summary>
	public void SetState(CAM_STATE aState, bool aForce) {
		if (m_HasState && m_Current == aState && !aForce) {
			return;
		}
		if (m_HasState) {
			Run(TypeActionState.OnExit);
		}
		AddState(aState);
		m_Current = aState;
		m_EnterTime = Time.time;
		Run(TypeActionState.OnEnter);
	}

	public bool CompareState(CAM_STATE aState) {
		return m_HasState && m_Current == aState;
	}

	public void SMUpdate() {
		Run(TypeActionState.Update);
	}

	public void SMFixedUpdate() {
		Run(TypeActionState.FixedUpdate);
	}

	public void SMLateUpdate() {
		Run(TypeActionState.LateUpdate);
	}

	private void Run(TypeActionState aPhase) {
		Action[] actions;
		if (m_HasState && m_States.TryGetValue(m_Current, out actions)) {
			actions[(int)aPhase].SafeInvoke();
		}
	}
}
