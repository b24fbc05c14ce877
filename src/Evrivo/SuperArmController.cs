/*
 * Fires each arm in turn with a random 0.1 to 0.2 second gap. Each arm turns toward a point 15
 * units ahead of and 5 above the camera, plays its Shot trigger and a 1.7 second punch scale, then
 * eases back to its rest rotation and position. Showing arms restarts every Idle animation with
 * the same staggered gap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Evrivo
{
    public class SuperArmController : ArmController
    {
        public override void Shoot(Vector3 direction, int arm)
        {
            StartCoroutine(ShootRoutine());
        }

        private IEnumerator ShootRoutine()
        {
            // DOLookAt takes a world position, so the offset is added to the camera's position.
            var target = gameCamera.transform.position + gameCamera.transform.forward*15f + gameCamera.transform.up * 5f;

            for (int i=0; i<arms.Count; i++)
            {
                // A per-iteration copy, because the tween callbacks run after the loop has moved
                // on and would otherwise all see the final i.
                int armIndex = i;
                arms[i].root.DOLookAt(target, 0.1f, AxisConstraint.None, gameCamera.transform.up).OnComplete(() =>
                {
                    arms[armIndex].animator.SetTrigger("Shot");

                    arms[armIndex].root.DOPunchScale(new Vector3(1f, 1f, 3f), 1.7f, 0, 0f).SetEase(Ease.InOutQuad);

                    StartCoroutine(DelayedAction.Call(1.7f, () =>
                    {
                        arms[armIndex].root.DOLocalRotate(Vector3.zero, 0.1f).SetEase(Ease.InOutQuad);
                        arms[armIndex].root.DOLocalMove(arms[armIndex].ORIGIN_POS, 0.1f, false).SetEase(Ease.InOutQuad).OnComplete(() =>
                        {
                            // The last arm fires last and so returns last: the arms hide once, after it.
                            if (armIndex == arms.Count - 1)
                                HideArms();
                        });
                    }));
                });

                // The random gap staggers the arms, so they do not fire in unison.
                yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            }
        }

        public override void ShowArms()
        {
            base.ShowArms();

            StartCoroutine(ShowArmsRountine());
        }

        private IEnumerator ShowArmsRountine()
        {
            for (int i = 0; i < arms.Count; i++)
            {
                arms[i].animator.Play("Idle",0,0f);
                yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
            }
        }
    }
}
