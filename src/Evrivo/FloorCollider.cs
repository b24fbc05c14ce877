using UnityEngine;

namespace Evrivo
{
    /// <summary>
    /// Resets any arm whose animator reaches the floor. Colliders outside an ArmController are
    /// ignored.
    /// </summary>
    public class FloorCollider : MonoBehaviour
    {
        void OnTriggerEnter(Collider other)
        {
            var anim = other.GetComponentInParent<Animator>();
            var armController = other.GetComponentInParent<ArmController>();
            if (armController == null)
                return;
            armController.arms.ForEach(arm =>
                {
                    if (arm.animator == anim)
                    {
                        armController.ResetArm(arm);
                    }
                });
        }
    }
}
