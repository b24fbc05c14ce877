/*
 * Button handlers for choosing how to sign up, each playing a click first: back to the login mode
 * screen, Facebook login through FacebookManager, or the email form screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenSignupMode : MonoBehaviour
{
    public void OnClickBack()
    {
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenLoginMode", true);
    }
	
	public void OnClickFacebook()
    {
        AudioManager.PlayClick();

		FacebookManager.Instance.Login();
    }
	
	public void OnClickEmail()
	{
        AudioManager.PlayClick();
        LoginController.Instance.ChangeScreen("ScreenSignup", true);
	}
}
