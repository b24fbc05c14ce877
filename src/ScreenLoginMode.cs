/*
 * Animates the login choice screen into place until one intro has played to its end in the app
 * run, and afterwards jumps straight to the same final layout; a click blocker stays up until
 * either path is done. The handlers play the click sound, then start a Facebook login or switch to
 * the email login or signup screen.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ScreenLoginMode : MonoBehaviour {
    /// <summary>
    /// Static, so it spans screen instances: cleared only when the intro's last tween completes,
    /// after which Start takes the instant branch.
    /// </summary>
    public static bool showAnim = true;
    public Image logo;
    public CanvasGroup btFace;
    public CanvasGroup btEmail;
    public Text ouText;
    public CanvasGroup cadastreText;
    public Text disclaimer;
    public CanvasGroup blockClick;

    public void Start() {
        if (showAnim) {
            logo.rectTransform.DOScale(1.5f, 0.6f).SetEase(Ease.InOutQuad);
            // The second stage starts when this 0.2 s fade ends, and its delays count from there;
            // the last fade, on the disclaimer, ends 1.8 + 0.3 = 2.1 s later.
            logo.DOFade(1f, 0.2f).OnComplete(() => {
                logo.rectTransform.DOLocalMoveY(685.0f, 0.4f).SetDelay(1.0f);
                logo.rectTransform.DOScale(1.0f, 0.4f).SetEase(Ease.InOutQuad).SetDelay(1.0f);
                btFace.DOFade(1f, 0.3f).SetDelay(1.3f);
                btFace.transform.DOScale(1f, 0.5f).SetEase(Ease.OutElastic).SetDelay(1.4f);
                btEmail.DOFade(1f, 0.3f).SetDelay(1.4f);
                btEmail.transform.DOScale(1f, 0.5f).SetEase(Ease.OutElastic).SetDelay(1.5f);
                ouText.DOFade(1f, 0.3f).SetDelay(1.6f);
                cadastreText.DOFade(1f, 0.3f).SetDelay(1.7f);
                disclaimer.DOFade(1f, 0.3f).SetDelay(1.8f).OnComplete(() => {
                    showAnim = false;
                    blockClick.gameObject.SetActive(false);
                });
            });
        } else {
            // These are the tweens' end values (logo y 685, buttons at scale 1 and full alpha), so
            // keep both branches in step.
            logo.color = Color.white;
            logo.transform.localPosition = new Vector3(0f, 685f, 0f);
            btFace.transform.localScale = Vector3.one;
            btFace.alpha = 1f;
            btEmail.transform.localScale = Vector3.one;
            btEmail.alpha = 1f;
            ouText.color = new Color32(246, 146, 30, 255);
            cadastreText.alpha = 1f;
            disclaimer.color = Color.white;
            blockClick.gameObject.SetActive(false);
        }
    }

    public void OnClickLoginFacebook() {
        AudioManager.PlayClick();
        FacebookManager.Instance.Login();
    }

    public void OnClickLoginEmail() {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenLogin", true);
    }

    public void OnClickSignup() {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenSignupMode", true);
    }
}
