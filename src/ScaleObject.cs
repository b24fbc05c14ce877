/*
 * Makes an object pulse in an endless yoyo toward scale 1.1 while it is enabled, and sets it back
 * to scale one when disabled.
 */
using UnityEngine;
using DG.Tweening;

public class ScaleObject : MonoBehaviour
{
    // Pulsa enquanto estiver ligado
    void OnEnable()
    {
        transform.DOScale(1.1f, 0.6f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
    }

    void OnDisable()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;
    }
}
