/*
 * Culls page text during scrolling. On each scroll change, each page's real Text stays visible
 * only while it overlaps the viewport; the other pages switch to LayoutElementDummy placeholders
 * that keep the same layout size. The setup in use is the ToggleStruct at m_CurrentIndex. Its
 * pages must be listed top to bottom, because the walk stops at the first page below the viewport
 * and treats every later page as below it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollToggler : MonoBehaviour
{
    [Serializable]
    public struct ToggleStruct
    {
        [HideInInspector]
        public string Identifiant;
        public Button m_Button;
        public Image m_HighlightImage;
        public ScrollRect m_ScrollRect;
        public List<LayoutElementDummy> m_PagesData;
    }

    public List<ToggleStruct> m_ToggleData;

    private int m_CurrentIndex = 0;

    public void OnScrollValueChanged() // Called OnValueChanged of the scrollRect
    {
        ToggleStruct currentStruct = m_ToggleData[m_CurrentIndex];
        float maskHeight = currentStruct.m_ScrollRect.viewport.rect.height;
        // The content is taken to be the parent of the first page, so m_PagesData must not be
        // empty. The content's anchoredPosition.y serves as the scroll offset.
        RectTransform contentRect = currentStruct.m_PagesData[0].gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
        float contentHeight = contentRect.anchoredPosition.y;

        int dataIndex = 0;
        int dataListSize = currentStruct.m_PagesData.Count;
        while (dataIndex < dataListSize)
        {
            LayoutElementDummy item = currentStruct.m_PagesData[dataIndex];
            Text target = item.m_Target;

            // Whichever of the two objects is currently active is the one measured: the Text or
            // its placeholder.
            if (target.isActiveAndEnabled)
            {
                contentRect = target.rectTransform;
            }
            else
            {
                contentRect = item.GetComponent<RectTransform>();
            }

            // The page's start, in the same downward measure as the offset. For example,
            // anchoredPosition.y of -300, pivot.y of 0.5 and height 100 give a start of 250.
            float itemStartPosition = -(contentRect.anchoredPosition.y + contentRect.pivot.y * contentRect.sizeDelta.y);
            float itemHeight = contentRect.sizeDelta.y;

            // The page starts above the offset. If it still reaches the offset, the placeholder is
            // turned off to show the Text: with an offset of 280, a page running from 250 to 350
            // shows its Text. If the page ends above the offset, the placeholder is turned on.
            if (itemStartPosition < contentHeight)
            {
                if (itemStartPosition + itemHeight >= contentHeight)
                {
                    item.gameObject.SetActive(false);
                }
                else
                {
                    item.gameObject.SetActive(true);
                }
            }
            else
            {
                // The page starts at or below the offset. Its Text is shown while it begins within
                // the viewport height; the first page starting past that point ends the walk.
                if (contentHeight + maskHeight >= itemStartPosition)
                {
                    item.gameObject.SetActive(false);
                }
                else
                {
                    break;
                }
            }

            ++dataIndex;
        }

        // Every page after the break lies below the viewport, so each one gets its placeholder
        // back and its Text hidden.
        while (dataIndex < dataListSize)
        {
            currentStruct.m_PagesData[dataIndex].gameObject.SetActive(true);
            ++dataIndex;
        }
    }
}
