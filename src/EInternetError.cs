/// <summary>
/// Outcome of an internet request: success or a generic error.
/// </summary>
public enum EInternetError {
	OK,
	Error,
}
