using UnityEngine;

public class ScreenTutorial : MonoBehaviour
{
    // Durante a partida não há controlador de telas: o tutorial foi instanciado direto
    public void OnClickBack()
    {
        AudioManager.PlayClick();
        ScreenController controller = FindObjectOfType<ScreenController>();
        if (controller != null)
        {
            controller.DestroyCurrentScreen();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
