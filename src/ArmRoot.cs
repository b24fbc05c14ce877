/*
 * Keeps this object's rotation equal to the assigned camera's, every frame.
 */
using UnityEngine;

public class ArmRoot : MonoBehaviour
{
    public Camera cam;

    void Start()
    {

    }

    void Update()
    {
        transform.rotation = cam.transform.rotation;
    }
}
