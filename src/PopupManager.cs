/*
 * Keeps one scene-surviving manager that stacks popups on a shared canvas loaded from Resources.
 * Only the top popup is active. Opening hides the previous one and scales the new one in, and
 * closing restores the one below. The canvas backdrop fades to 0.7059 alpha while any popup is
 * open, and the canvas is destroyed once the stack empties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class PopupManager : MonoBehaviour
{
	public const float TIME_POPUP_IN			= 0.5f;
	public const float TIME_POPUP_OUT			= 0.25f;

	// Nomes utilizados para o Instantiate
	protected const string NAME_CANVAS_POPUP                  = "PopupCanvas";
    protected const string NAME_PREFAB_POPUP_SETTINGS         = "PopupSettings";
    protected const string NAME_PREFAB_POPUP_CREDITS          = "PopupCredits";

    private static PopupManager _instance;

	public static PopupManager instance
	{
		get
		{
			if (_instance == null)
			{
				// Created on first access as a new GameObject, so any caller can open popups
				// without a manager placed in the scene.
				_instance = new GameObject("PopupManager").AddComponent<PopupManager>();
			}

			return _instance;
		}
	}

	void Awake()
	{
		DontDestroyOnLoad(this);
	}

	// Use this for initialization
	void Start()
	{
	}

	Stack< GameObject > popupStack = new Stack<GameObject>();     // Pilha de popups abertos

	GameObject canvasPopup = null;

	// Abre um popup
	public virtual GameObject OpenPopup(string popupName)
	{
		if (canvasPopup == null)
		{
            // A destroyed canvas compares equal to null in Unity, so the stack of popups that
            // lived under it is discarded as well.
            popupStack = new Stack<GameObject>();
            canvasPopup = Instantiate(Resources.Load(NAME_CANVAS_POPUP)) as GameObject;

            canvasPopup.GetComponentInChildren<UnityEngine.UI.Image>().DOFade(0.7059f, TIME_POPUP_IN);
        }
        else if (popupStack.Count == 0)
        {
            // The last popup's close is still fading the backdrop out: it fades in again.
            canvasPopup.GetComponentInChildren<UnityEngine.UI.Image>().DOFade(0.7059f, TIME_POPUP_IN);
        }

        if (popupStack.Count > 0) {
            // Hidden rather than destroyed, so closing the new popup can reactivate it.
            popupStack.Peek().gameObject.SetActive(false);
        }
        
		GameObject popup = Instantiate(Resources.Load(popupName, typeof(GameObject)), canvasPopup.transform) as GameObject;
        popup.transform.localScale = Vector3.zero;
        popup.transform.DOScale(1f, TIME_POPUP_IN).SetEase(Ease.OutElastic, 0.1f, TIME_POPUP_OUT);

        popupStack.Push(popup);

		return popup;
	}

	// Fecha último popup aberto
	public virtual void ClosePopup(bool destroyImmediately = false)
	{
		// Closing with no open popup does nothing.
		if (popupStack.Count > 0)
		{
			GameObject popup = popupStack.Pop();

            // The immediate path skips the animations and destroys the canvas at once when nothing
            // is left.
            if (destroyImmediately)
            {
                Destroy(popup);

                if (popupStack.Count > 0)
                {
                    popupStack.Peek().gameObject.SetActive(true);
                }
                else
                {
                    Destroy(canvasPopup);
                }
            }
            else
            {
                popup.transform.DOScale(0f, TIME_POPUP_OUT).OnComplete(() => Destroy(popup));

                if (popupStack.Count > 0)
                {
					popupStack.Peek().gameObject.SetActive(true);
				}
				else
				{
                    canvasPopup.GetComponentInChildren<UnityEngine.UI.Image>().DOFade(0f, TIME_POPUP_OUT).OnComplete(()=> 
                    {
                        // Checked again when the fade ends, because a popup opened during the fade
                        // keeps the canvas alive.
                        if (popupStack.Count == 0)
                            Destroy(canvasPopup);
                    });
				}
			}
		}
	}
}
