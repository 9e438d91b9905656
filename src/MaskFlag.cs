/// <summary>
/// A set of bit indices kept in one int.
/// </summary>
public class MaskFlag {
	public int FlagValue { get; set; }

	public bool HasFlag(int aBit) {
		return (FlagValue & (1 << aBit)) != 0;
	}

	public void AddFlag(int aBit) {
		FlagValue |= 1 << aBit;
	}

	public void RemoveFlag(int aBit) {
		FlagValue &= ~(1 << aBit);
	}
}
