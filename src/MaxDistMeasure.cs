/*
 * Tracks the largest distance between the two transforms seen in any frame; maxDistance only grows
 * from its starting value.
 */
using UnityEngine;


public class MaxDistMeasure : MonoBehaviour {
    public Transform from, to;
    public float maxDistance;

    void Update () {
        if (Vector3.Distance (from.position, to.position) > maxDistance)
            maxDistance = Vector3.Distance (from.position, to.position);
    }
}
