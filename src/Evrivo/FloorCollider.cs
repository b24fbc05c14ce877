using UnityEngine;

namespace Evrivo
{
    /// <summary>
    /// Resets any arm whose animator reaches the floor. The collider must sit under both an
    /// Animator and an ArmController, or this throws a null reference.
    /// </summary>
    public class FloorCollider : MonoBehaviour
    {
        void OnTriggerEnter(Collider other)
        {
            var anim = other.GetComponentInParent<Animator>();
            var armController = other.GetComponentInParent<ArmController>();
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
