using System.Collections.Generic;
using UnityEngine;

public class ScreenController : MonoBehaviour
{
    Stack<GameObject> screens = new Stack<GameObject>();    // Pilha de telas abertas
    string lastScreen;                                      // Última tela substituída

    // Abre uma tela: substitui a atual ou abre por cima dela
    public void ChangeScreen(string screenName, bool replace = true)
    {
        if (screens.Count > 0 && replace)
        {
            GameObject current = screens.Pop();
            lastScreen = current.name;
            Destroy(current);
        }

        GameObject screen = Instantiate(Resources.Load(screenName, typeof(GameObject)), transform) as GameObject;
        screen.name = screenName;
        screens.Push(screen);
    }

    // Fecha a tela atual e volta para a que estava embaixo
    public void DestroyCurrentScreen()
    {
        Destroy(screens.Pop());
    }

    // Reabre a última tela substituída
    public void BackToLastScreen()
    {
        ChangeScreen(lastScreen, true);
    }
}
