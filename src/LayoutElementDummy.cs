/*
 * Stands in for a UI Text during layout. When enabled, it copies the Text's layout sizes into its
 * own properties and hides the Text's object, so the layout keeps the Text's space without drawing
 * it. When this object is deactivated, it shows the Text again. ExecuteInEditMode makes the swap
 * happen in the editor too, and ScrollToggler switches these objects to show or hide page text.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LayoutElementDummy : MonoBehaviour, ILayoutElement
{
    public UnityEngine.UI.Text m_Target;

    #region ILayoutElement implementation
    public float flexibleHeight
    {
        get;
        set;
    }

    public float flexibleWidth
    {
        get;
        set;
    }

    public int layoutPriority
    {
        get;
        set;
    }

    public float minHeight
    {
        get;
        set;
    }

    public float minWidth
    {
        get;
        set;
    }

    public float preferredHeight
    {
        get;
        set;
    }

    public float preferredWidth
    {
        get;
        set;
    }

    public void CalculateLayoutInputHorizontal()
    {
    }

    public void CalculateLayoutInputVertical()
    {
    }

    void OnEnable()
    {
        if(this.m_Target)
        {
            this.flexibleHeight =  this.m_Target.flexibleHeight;
            this.flexibleWidth = this.m_Target.flexibleWidth;
            this.layoutPriority = this.m_Target.layoutPriority;
            // The minimum height copies preferredHeight, the same as LayoutElementConstraint does.
            this.minHeight = this.m_Target.preferredHeight;
            this.minWidth = this.m_Target.minWidth;
            this.preferredHeight = this.m_Target.preferredHeight;
            this.preferredWidth = this.m_Target.preferredWidth;

            m_Target.gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        // The Text is restored only when this object itself is set inactive. Disabling just the
        // component, or deactivating only a parent, leaves the Text hidden.
        if(this.m_Target && !gameObject.activeSelf)
        {
            m_Target.gameObject.SetActive(true);
        }
    }
    #endregion

}
