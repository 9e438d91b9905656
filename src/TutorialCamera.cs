/*
 * Copies the main camera's position and rotation onto this object every frame, so it follows that
 * view.
 */
using UnityEngine;

public class TutorialCamera : MonoBehaviour
{
    void Update ()
    {
        transform.position = Camera.main.transform.position;
        transform.rotation = Camera.main.transform.rotation;
    }
}
