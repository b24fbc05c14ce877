/*
 * Spins rect endlessly about Z at a constant speed, turning 180 degrees every velocity seconds.
 */
using DG.Tweening;
using UnityEngine;

public class SpinnerRotation : MonoBehaviour {

    public RectTransform rect;
	public float velocity = 0.5f;

	// Use this for initialization
	void Start () {
		rect.DOLocalRotate(new Vector3(0, 0, 180), velocity).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear).SetRelative();
	}
}
