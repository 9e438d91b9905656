/*
 * Acts as a layout element that forwards its sizes from a UI Text, and reports zero for each value
 * when no Text is set. Awake takes the Text on the same object if none was assigned. The Text's
 * preferred height is also reported as the minimum height, so a layout cannot shrink the element
 * below the height its text needs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutElementConstraint : MonoBehaviour, ILayoutElement
{
    public UnityEngine.UI.Text m_Target;

    void Awake()
    {
        if(m_Target == null)
        {
            m_Target = GetComponent<Text>();
        }
    }

    #region ILayoutElement implementation
    public float flexibleHeight
    {
        get
        {
            return this.m_Target ? this.m_Target.flexibleHeight : 0.0F;
        }
    }

    public float flexibleWidth
    {
        get
        {
            return this.m_Target ? this.m_Target.flexibleWidth : 0.0F;
        }
    }

    public int layoutPriority
    {
        get
        {
            return this.m_Target ? this.m_Target.layoutPriority : 0;
        }
    }

    public float minHeight
    {
        get
        {
            // The minimum height is taken from preferredHeight, not minHeight. For example, text
            // that needs 48 units reports 48 for both values.
            return this.m_Target ? this.m_Target.preferredHeight : 0.0F;

        }
    }

    public float minWidth
    {
        get
        {
            return this.m_Target ? this.m_Target.minWidth : 0.0F;
        }
    }

    public float preferredHeight
    {
        get
        {
            return this.m_Target ? this.m_Target.preferredHeight : 0.0F;
        }
    }

    public float preferredWidth
    {
        get
        {
            return this.m_Target ? this.m_Target.preferredWidth : 0.0F;
        }
    }

    /// <summary>
    /// Nothing to calculate here: every value is read live from the target when it is asked for.
    /// </summary>
    public void CalculateLayoutInputHorizontal()
    {
    }

    public void CalculateLayoutInputVertical()
    {
    }
    #endregion
}
