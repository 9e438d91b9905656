using System;

public enum EPlayerClockTimeFormat {
	HighestDivisibleMaxIsDays,
	HighestDivisibleMaxIsHours,
	HoursMinutesSeconds,
	MinutesSeconds,
}

public static class TimeSpanUtil {
	/// <summary>
	/// The HighestDivisible formats give the largest whole unit only ("3d", "5h", "12m", "40s");
	/// the others give a clock ("1:05:09", "65:09"). A negative span reads as zero.
	/// </summary>
	public static string GetTimeText(TimeSpan aTime, EPlayerClockTimeFormat aFormat) {
		if (aTime < TimeSpan.Zero) {
			aTime = TimeSpan.Zero;
		}
		switch (aFormat) {
			case EPlayerClockTimeFormat.HighestDivisibleMaxIsDays:
				if (aTime.TotalDays >= 1) {
					return (int)aTime.TotalDays + "d";
				}
				return HighestUpToHours(aTime);
			case EPlayerClockTimeFormat.HighestDivisibleMaxIsHours:
				return HighestUpToHours(aTime);
			case EPlayerClockTimeFormat.HoursMinutesSeconds:
				return string.Format("{0}:{1:00}:{2:00}", (int)aTime.TotalHours, aTime.Minutes, aTime.Seconds);
			default:
				return string.Format("{0}:{1:00}", (int)aTime.TotalMinutes, aTime.Seconds);
		}
	}

	private static string HighestUpToHours(TimeSpan aTime) {
		if (aTime.TotalHours >= 1) {
			return (int)aTime.TotalHours + "h";
		}
		if (aTime.TotalMinutes >= 1) {
			return (int)aTime.TotalMinutes + "m";
		}
		return (int)aTime.TotalSeconds + "s";
	}
}
