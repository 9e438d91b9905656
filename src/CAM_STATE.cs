/// <summary>
/// Camera states, and move priorities whose values rise from LOW to HIGH.
/// </summary>
public enum CAM_STATE {
	IDLE,
	MOVETO,
	FOLLOWTARGET,
}

public enum CAM_PRIORITY {
	LOW,
	MEDIUM,
	HIGH,
}
