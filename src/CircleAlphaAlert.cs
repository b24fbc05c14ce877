/*
 * Drives a spinning circle of fuse sprites, all rotated and scaled through DOTween on this
 * transform. Enabling starts the spin, Show and Hide grow it to size or shrink it to nothing, and
 * SetColors alternates two colours over the child sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CircleAlphaAlert : MonoBehaviour
{
    public Color32 oddColor;
    public Color32 evenColor;
    public Vector3 size;
    public List<SpriteRenderer> fuses;

    public float spinSpeed = 0.5f;
    public float showSpeed = 0.8f;
    // Start is called before the first frame update
    void Start()
    {

    }

    public void OnEnable()
    {
        transform.DOKill();
        // Each loop restarts from the starting angle and turns to 36 degrees over spinSpeed
        // seconds; DOKill first stops tweens left from an earlier enable.
        transform.DOLocalRotate(new Vector3(0, 0, 36), spinSpeed, RotateMode.Fast).SetLoops(-1).SetEase(Ease.Linear);
    }
    [ContextMenu("Show")]
    public void Show()
    {
        transform.DOScale(size, showSpeed);
    }

    [ContextMenu("Hide")]
    public void Hide()
    {
        transform.DOScale(Vector3.zero, showSpeed);
    }

    [ContextMenu("SetColors")]
    public void SetColors()
    {
        fuses = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
        for (int i = 0; i < fuses.Count; i++)
        {
            // Even indexes, starting at 0, get evenColor, so the colours alternate in hierarchy
            // order.
            fuses[i].color = i % 2 == 0 ? evenColor : oddColor;
        }
    }
}
