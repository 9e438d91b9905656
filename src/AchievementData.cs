/*
 * Serializable achievement entry, looked up and saved by its m_Type.
 */
using UnityEngine;

public enum EAchievementType
{
	FirstGame,
	FirstVictory,
	HundredPoints
}

[System.Serializable]
public class AchievementData
{
	public EAchievementType m_Type;
	public string m_NameId;
	public Sprite m_Icon;
}
