/*
 * Rotates the object forever with a DOTween local rotation. The step for each axis is drawn at
 * random between the min and max vectors when Play is called, and Start calls Play when
 * loopOnStart is set.
 */
using DG.Tweening;
using UnityEngine;

namespace Evrivo
{
    public class RandomRotateLoop : MonoBehaviour
    {
        public Vector3 minRotationSpeed, maxRotationSpeed;
        public float duration = 1;
        public bool loopOnStart = true;
        public Ease easingMode = Ease.Linear;
        public void Start () {
            if (loopOnStart)
                Play ();
        }

        public void Play () {
            Vector3 next = new Vector3 (Random.Range (minRotationSpeed.x, maxRotationSpeed.x), Random.Range (minRotationSpeed.y, maxRotationSpeed.y),
                             Random.Range (minRotationSpeed.z, maxRotationSpeed.z));
            // Relative combined with Incremental loops adds the same random step every duration
            // seconds, so the rotation keeps building up instead of snapping back. A new step is
            // drawn only when Play is called again.
            transform.DOLocalRotate (next, duration).SetEase (easingMode).SetLoops (-1, LoopType.Incremental).SetRelative ();
        }
    }
}
