/*
 * Back handler that plays the click sound and destroys the current screen.
 */
using UnityEngine;

public class ScreenRegulation : MonoBehaviour {
    public void OnClickBack() {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().DestroyCurrentScreen();
    }
}
