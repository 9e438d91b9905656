/*
 * Raises chosen UI objects above a tutorial blocker. EnableTutorial reparents each allowed object
 * under m_TutorialParent, saves its local z and moves it to m_LayerZ; DisableTutorial returns each
 * object to its matching old parent with its saved z. The three lists are index-aligned:
 * m_AllowedGameObject[i], m_OldParents[i] and mOriginalZ[i] belong to the same object.
 * AddDisplayedElement builds the first two lists, and a z is saved only for objects present when
 * EnableTutorial runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialBlockerParenting : MonoBehaviour
{
    public bool IsEnable { get; private set; }
    [SerializeField] private List<GameObject> m_AllowedGameObject;
    [SerializeField] private List<GameObject> m_OldParents;
    [SerializeField] private GameObject m_TutorialBlocker;
    [SerializeField] private GameObject m_TutorialParent;

    private List<float> mOriginalZ;
    [SerializeField] private float m_LayerZ;

    /// <summary>
    /// aDoClean starts all three lists afresh. aIsFirst inserts the element at index 0 and shifts
    /// the others, which changes the indexes GetDisplayedElement uses. A null object is ignored
    /// entirely.
    /// </summary>
    public void AddDisplayedElement(GameObject aAllowedObject, GameObject aParent, bool aIsFirst = false, bool aDoClean = false)
    {
        if (aAllowedObject != null)
        {
            if (m_OldParents == null || aDoClean)
            {
                m_OldParents = new List<GameObject>();
            }
            if (mOriginalZ == null || aDoClean)
            {
                mOriginalZ = new List<float>();
            }
            if (m_AllowedGameObject == null || aDoClean)
            {
                m_AllowedGameObject = new List<GameObject>();
            }

            if (aIsFirst)
            {
                m_AllowedGameObject.Insert(0, aAllowedObject);
                m_OldParents.Insert(0, aParent);
            }
            else
            {
                m_AllowedGameObject.Add( aAllowedObject);
                m_OldParents.Add(aParent);
            }
        }
    }

    public void DisableTutorial()
    {
        IsEnable = false;
        m_TutorialBlocker.gameObject.SetActive(false);
        for (int i = 0; i < m_AllowedGameObject.Count; ++i)
        {
            // The parent and z are restored by index, in the same order EnableTutorial saved them.
            m_AllowedGameObject[i].transform.SetParent(m_OldParents[i].transform);
            m_AllowedGameObject[i].transform.localPosition = new Vector3(m_AllowedGameObject[i].transform.localPosition.x, m_AllowedGameObject[i].transform.localPosition.y, mOriginalZ[i]);
        }
        // The saved depths are used up: the next EnableTutorial saves them again in the objects' order.
        mOriginalZ?.Clear();
    }

    public void EnableTutorial()
    {
        IsEnable = true;

        if (m_OldParents == null)
        {
            m_OldParents = new List<GameObject>();
        }
        if (mOriginalZ == null)
        {
            mOriginalZ = new List<float>();
        }
        if (m_AllowedGameObject == null)
        {
            m_AllowedGameObject = new List<GameObject>();
        }

        // For example, with m_LayerZ at -10, an object at z 0 moves to -10 and 0 is stored for
        // DisableTutorial.
        m_TutorialBlocker.gameObject.SetActive(true);
        for (int i = 0; i < m_AllowedGameObject.Count; ++i)
        {
            m_AllowedGameObject[i].transform.SetParent(m_TutorialParent.transform);
            mOriginalZ.Add(m_AllowedGameObject[i].transform.localPosition.z);
            m_AllowedGameObject[i].transform.localPosition = new Vector3(m_AllowedGameObject[i].transform.localPosition.x, m_AllowedGameObject[i].transform.localPosition.y, m_LayerZ);
        }
    }

    /// <summary>
    /// Any index at or beyond the count falls back to m_TutorialParent.
    /// </summary>
    public GameObject GetDisplayedElement(int aIndex)
    {
        if (aIndex < m_AllowedGameObject.Count)
        {
            return m_AllowedGameObject[aIndex];
        }

        return m_TutorialParent;
    }
}
