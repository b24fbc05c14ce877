/*
 * Sizes rect from the canvas size and an aspect. When the aspect is above the canvas ratio, a
 * 500-high canvas with aspect 3 gives 500x1500.
 */
using UnityEngine;

public class ScaleToAspect : MonoBehaviour {
    public RectTransform videoChatCanvas, rect;
    public void Scale (float aspect) {
        float cameraAspect = videoChatCanvas.sizeDelta.x / videoChatCanvas.sizeDelta.y;

        if (aspect > cameraAspect)
            rect.sizeDelta = new Vector2 (videoChatCanvas.sizeDelta.y, videoChatCanvas.sizeDelta.y * aspect);
        else
            rect.sizeDelta = new Vector2 (videoChatCanvas.sizeDelta.x / aspect, videoChatCanvas.sizeDelta.x);
    }
}
