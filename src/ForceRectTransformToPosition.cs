/*
 * Pins m_RectTransform's anchored 3D position to m_Position in both Update and LateUpdate,
 * overwriting earlier changes made in the frame.
 */
using UnityEngine;

public class ForceRectTransformToPosition : MonoBehaviour
{
  public RectTransform m_RectTransform;
  public Vector3 m_Position;

  private void Update()
  {
    this.m_RectTransform.anchoredPosition3D = this.m_Position;
  }

  private void LateUpdate()
  {
    this.m_RectTransform.anchoredPosition3D = this.m_Position;
  }
}
