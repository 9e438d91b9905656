/*
 * Groups a meeple type with the text label, image, animator and button animator that show it; it
 * holds data only.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 414

/// <summary>
/// Serializable so Unity can show and save instances inline in the inspector of the component that
/// holds them.
/// </summary>
[System.Serializable]
public class MeepleDispensorImage
{
    public EMeepleType MeepleType;
    public TextMeshProUGUI NumberTxt;
    public Image MeepleImage;
    public Animator MeepleAnimator;
    public ButtonAnimator MeepleButtonAnimator;
}
