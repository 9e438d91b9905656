/*
 * Inspector data naming a game version's title key and icon.
 */
using UnityEngine;

[System.Serializable]
public class ExpansionData {
	public EGameVersion m_Expansion;
	public string m_TitleKey;
	public Sprite m_Icon;
}
