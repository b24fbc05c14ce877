/*
 * Drives a pair of extendable arms. Shoot restarts a per-arm coroutine that fires the "Shot"
 * animation, turns the arm's root toward a point 15 units from the camera along the given
 * direction, and stretches its mesh along local Z while the clip plays. HideArms and ShowArms
 * tween the whole object's local rotation over 0.8 s and switch both arms' colliders around that
 * tween. ResetArm cancels a running shot and returns the arm to rest. gameCamera is hidden in the
 * Inspector, so it has to be assigned from code before Shoot runs.
 */
namespace Evrivo
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;

    public class ArmController : MonoBehaviour
    {
        public List<Arm> arms;

        [HideInInspector]
        public Camera gameCamera;

        public AnimationCurve scaleCurve;
        public float armRange;

        private AudioSource audioSource;
        public AudioClip[] shootClips;

        #region 주먹

        public ArmType type;

        protected Vector3 ORIGIN_POS_LEFT = new Vector3(-0.5f, 0, 1.08f);
        protected Vector3 ORIGIN_POS_RIGHT = new Vector3(0.5f, 0, 1.08f);
        #endregion

        public void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Stopping the previous routine first keeps at most one shot coroutine running per arm.
        /// arm is an index into arms.
        /// </summary>
        public virtual void Shoot(Vector3 direction, int arm)
        {
            if (arms[arm].shootRoutine != null)
                StopCoroutine(arms[arm].shootRoutine);
            arms[arm].shootRoutine = StartCoroutine(ShootRoutine(direction, arm));
        }

        IEnumerator ShootRoutine(Vector3 direction, int arm)
        {
            var target = gameCamera.transform.position + direction * 15f;
            
            arms[arm].animator.SetTrigger("Shot");
       
            // Caps the loop at 100 frames so the coroutine still ends if the animator never leaves
            // "Shot".
            var limit = 100;
            // Waits for the animator to actually enter "Shot", because the trigger does not switch
            // state on the same frame. Without this wait the loop below would exit at once.
            yield return new WaitUntil(() => arms[arm].animator.GetCurrentAnimatorStateInfo(0).IsName("Shot"));

            while (arms[arm].animator.GetCurrentAnimatorStateInfo(0).IsName("Shot") && limit > 0)
            {
                if (arms[arm].animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.8f)
                {
                    // Quaternion.Lerp clamps its factor to 1, so at 60 fps (300 × 0.0167 ≈ 5) the
                    // root snaps straight onto the target each frame.
                    arms[arm].root.rotation = Quaternion.Lerp(arms[arm].root.rotation, Quaternion.LookRotation(target - arms[arm].root.position, gameCamera.transform.up), 300f * Time.deltaTime);
                }
                else
                {
                    arms[arm].root.DOLocalRotate(Vector3.zero, 0.1f, RotateMode.Fast).SetEase(Ease.InOutQuad);
                }

                if (arms[arm].animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.9f)
                {
                    // For example, a curve value of 0.5 with armRange 4 gives a Z scale of 3.
                    arms[arm].meshRoot.localScale = new Vector3(1, 1, 1 + scaleCurve.Evaluate(arms[arm].animator.GetCurrentAnimatorStateInfo(0).normalizedTime) * armRange);
                }
                else
                {
                    arms[arm].meshRoot.localScale = Vector3.one;
                }
                limit--;
                yield return new WaitForEndOfFrame();
            }
        }

        public void HideArms()
        {
            arms[0].coll.enabled = false;
            arms[1].coll.enabled = false;

            // Colliders are turned off before the tween starts, and the object is deactivated only
            // when the 0.8 s rotation completes.
            transform.DOLocalRotate(new Vector3(90, 0, 0), 0.8f, RotateMode.Fast).OnComplete(() => {
                
                gameObject.SetActive(false);
            });
        }

        public virtual void ShowArms()
        {
            gameObject.SetActive(true);

            transform.DOLocalRotate(new Vector3(0, 0, 0), 0.8f, RotateMode.Fast).OnComplete(() => {

                arms[0].coll.enabled = true;
                arms[1].coll.enabled = true;
            });
        }

        public void ResetArm(Arm arm)
        {
            // An arm that has never shot is skipped. shootRoutine is not cleared here, so later
            // calls still reset the arm.
            if (arm.shootRoutine == null) return;

            StopCoroutine(arm.shootRoutine);
            arm.animator.SetTrigger("Return");
            arm.meshRoot.localScale = Vector3.one;
            arm.root.DOLocalRotate(Vector3.zero, 0.3f, RotateMode.Fast).SetEase(Ease.InOutQuad);
        }

        [System.Serializable]
        public class Arm
        {
            public Transform root;
            public Transform meshRoot;

            public Animator animator;
            public Vector3 ORIGIN_POS;
            public Coroutine shootRoutine;

            public Collider coll;
        }
    }
}
