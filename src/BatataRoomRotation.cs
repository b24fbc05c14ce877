/*
 * Rocks a UI element endlessly, turning it 15 degrees from its starting angle and back, each way
 * taking velocity seconds.
 */
using UnityEngine;
using DG.Tweening;

public class BatataRoomRotation : MonoBehaviour 
{
	private RectTransform rect;
	public float velocity = 0.5f;
	// Use this for initialization
	void Start () {
		rect = GetComponent<RectTransform>();

		rect.DOLocalRotate(new Vector3(0, 0, 15), velocity).SetRelative().SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
	}

}
