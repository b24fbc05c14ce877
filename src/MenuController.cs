/*
 * Controls the menu scene: it opens the main-menu screen on Start and exposes itself through the
 * static Instance.
 */
using UnityEngine;

public class MenuController : ScreenController
{
    public static MenuController Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        ChangeScreen("ScreenMainMenu");
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
