/*
 * Groups of serializable settings edited in the Unity inspector, with headers and tooltips for
 * layout. Only the karma configuration has logic: it maps one-based dot levels and karma values
 * onto an ordered list of inclusive min and max ranges.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ResolutionConfiguration
{
	[Header("Low")]
	public int MaxLowHeight;
	[Header("Medium")]
	public int MaxMediumHeight;
	[Header("High")]
	public int MaxHighHeight;
}

[System.Serializable]
public class GameOptionKarmaConfiguration
{
	[System.Serializable]
	public struct MinMaxKarma
	{
		public int Min;
		public int Max;
	};

	/// <summary>
	/// Entry i describes dot level i + 1; lookups scan in list order, so with overlapping ranges
	/// the first match wins.
	/// </summary>
	public List<MinMaxKarma>	MinMaxKarmas;

	public int GetMinKarma(int aNbDot)
	{
		// Levels at or below zero clamp to the first entry; levels above Count, or an empty list,
		// make the list indexer throw.
		if (aNbDot <= 0)
		{
			return MinMaxKarmas[0].Min;
		}
		return MinMaxKarmas[aNbDot - 1].Min;
	}		

	public int GetMaxKarma(int aNbDot)
	{
		if (aNbDot <= 0)
		{
			return MinMaxKarmas[0].Max;
		}
		return MinMaxKarmas[aNbDot - 1].Max;
	}		

	public int GetMinKarmaByPlayer(int aPlayerKarma)
	{
		// Returns the lower bound of the first range containing the karma, with both bounds
		// inclusive, or 0 when no range does.
		for (int i = 0; i < MinMaxKarmas.Count; ++i)
		{
			if (aPlayerKarma >= MinMaxKarmas[i].Min && aPlayerKarma <= MinMaxKarmas[i].Max)
			{
				return MinMaxKarmas[i].Min;
			}
		}
		return 0;
	}

	public int GetMaxKarmaByPlayer(int aPlayerKarma)
	{
		for (int i = 0; i < MinMaxKarmas.Count; ++i)
		{
			if (aPlayerKarma >= MinMaxKarmas[i].Min && aPlayerKarma <= MinMaxKarmas[i].Max)
			{
				return MinMaxKarmas[i].Max;
			}
		}
		// With no matching range the result is 100, so the two fallbacks together give the span 0
		// to 100.
		return 100;
	}

	/// <summary>
	/// Example with ranges 0-20, 21-50 and 51-100: karma 30 gives 2, while karma 150 matches
	/// nothing and gives Count, 3; an empty list gives 0.
	/// </summary>
	public int GetDotKarma(int aKarma)
	{
		for (int i = 0; i < MinMaxKarmas.Count; ++i)
		{
			if (aKarma >= MinMaxKarmas[i].Min && aKarma <= MinMaxKarmas[i].Max)
			{
				return (i + 1);
			}
		}
		return (MinMaxKarmas.Count);
	}
}

[System.Serializable]
public class GameExpansionConfiguration
{
	public List<EGameVersion>  VisibleInGame;
	public List<EGameVersion>  AvaibleInGame;
}

[System.Serializable]
public class DebugCustomOrderTile
{
	public bool				   UseCustomOrder;
	[Tooltip("if start is < 1 -» probably BUG")]
	public int				   StartCustomOrder	  = 1;
	public bool				   EndGameAfterCustomOrder;
	public List<Tile>		   Tiles;
}

[System.Serializable]
public class StoreConfiguration
{
	public bool					UseSteamShop;
	public bool					UseSteamLiveShop;
}

[System.Serializable]
public class RateMyAppConfiguration  
{
	[Header("Rate My App")]
	[Tooltip("Number of games required before we display the rate my app popup")]
	public int		NumberOfGamesBeforeRatePopup = 20;
	[Tooltip("Number of days required before we redisplay the rate my app popup")]
	public int		NumberOfDaysBeforeRatePopup = 2;
	[Header("Provider Ids")]
	[Tooltip("The Id of our application in Apple")]
	public string	AppleId = "APPLE_APP_ID";
	[Tooltip("The url of our application in android")]
	public string	AndroidAppUrl = "market://details?id=com.example.tilegame";
}

[System.Serializable]
public class InGameViewConfiguration
{
	[Header("BirdView")]
	public Vector3 MeepleOrientation;
	public Vector3 FieldMeepleOrientation;
	public Vector3 MeepleSlotFXOffset;
	[Header("3DView")]
	public Vector3 MeepleOrientation3D;
	public Vector3 FieldMeepleOrientation3D;
}

[System.Serializable]
public class MeepleAnimationConfiguration
{
	[Header("Timers")]
	[Tooltip("Timer before start the new loop of bounce meeples")]
	public float DelayStartBounce = 3.0f;
	[Tooltip("Timer before start the bounce of next meeples")]
	public float IntervalBounce = 0.1f;
	[Tooltip("flag for use animtation make by art3D or use prog tween")]
	public bool  AnimWithAnimator = true;
	[Header("Bounce")]
	[Tooltip("value for bounce meeple on the Y axis")]
	public float BounceMoveY = 0.25f;
	[Tooltip("value for scale meeple when bounc in bird view")]
	public float BounceScale = 0.5f;
}
