/*
 * Shows a player's remaining meeples per type as a list of rows, each with an icon and a count. On
 * Start it turns on the follower row plus the rows for the meeple types that the game's expansion
 * flags enable. The HUD then sets the colour, loads the counts from a type-to-count dictionary and
 * updates single types as counts change. Every lookup goes through FindInventory, a linear search
 * by type that returns null when no row matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row: its type, the object to show, the count text and the icon tinted with the player's
/// colour.
/// </summary>
[System.Serializable]
public class MeepleInventoryStructure
{
    [HideInInspector] public string m_Name;
    public EMeepleType m_Type;
    public GameObject m_MeepleObj;
    public TMPro.TextMeshProUGUI m_Text;
    public Image m_Image;
}

public class PlayerMeepleInventory : MonoBehaviour
{
    public List<MeepleInventoryStructure> m_List;
    public Image FlagImage;

    void Start ()
    {
        SetMeepleInventory();
	}

    void SetMeepleInventory()
    {
        // Without game info no row is switched on, so every row keeps the active state it has in
        // the scene.
        if (MonoSingleton<GameManager>.Instance.GameInfo == null)
        {
            return;
        }
        
        // FindInventory returns null for a type with no row, so m_List must hold a Follower row
        // and the rows for every enabled expansion, or a NullReferenceException follows.
        FindInventory(EMeepleType.Follower).m_MeepleObj.SetActive(true);

        MaskFlag gameVersion = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
        if (gameVersion.HasFlag((int)EGameVersion.Abbot))
        {
            FindInventory(EMeepleType.Abbot).m_MeepleObj.SetActive(true);
        }

        if (gameVersion.HasFlag((int)EGameVersion.BigMeeple))
        {
            FindInventory(EMeepleType.BigFollower).m_MeepleObj.SetActive(true);
        }

        // The FarmersAndPigs flag enables both the Builder row and the Pig row.
        if (gameVersion.HasFlag((int)EGameVersion.FarmersAndPigs))
        {
            FindInventory(EMeepleType.Builder).m_MeepleObj.SetActive(true);
            FindInventory(EMeepleType.Pig).m_MeepleObj.SetActive(true);
        }
    }

    public void SetColor(Color aColor)
    {
        FlagImage.color = aColor;
        for (int i = 0; i < m_List.Count; ++i)
        {
            m_List[i].m_Image.color = aColor;
        }
    }

    public void SetInventory(Dictionary<EMeepleType, int> m_MeepleLeft)
    {
        for (int i = 0; i < m_List.Count; ++i)
        {
            // Rows whose type is absent from the dictionary keep their current text.
            if (m_MeepleLeft.ContainsKey(m_List[i].m_Type))
            {
                m_List[i].m_Text.text = m_MeepleLeft[m_List[i].m_Type].ToString();
            }
        }
    }

    public void UpdateInventory(EMeepleType aMeepleType, int aNumbMeeples)
    {
        MeepleInventoryStructure parameter = FindInventory(aMeepleType);
        // A type with no row is ignored.
        if (parameter != null)
        {
            parameter.m_Text.text =  aNumbMeeples.ToString();
        }
    }

    MeepleInventoryStructure FindInventory(EMeepleType aMeepleType)
    {
        for (int i = 0; i < m_List.Count; ++i)
        {
            if (m_List[i].m_Type == aMeepleType)
            {
                return m_List[i];
            }
        }

        return null;
    }
}
