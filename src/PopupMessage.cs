/*
 * Shows a message popup with either a single OK button or a Yes/No pair. Each Configure overload
 * fills the texts, stores its callbacks and shows only its own buttons. Each click handler plays
 * the click sound, then runs the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupMessage : MonoBehaviour
{
    public Text textTitle;
    public Text textMessage;
    public Button buttonOk;
    public Button buttonYes;
    public Button buttonNo;
    public Text textOk;
    public Text textYes;
    public Text textNo;

    Action actionOk;
    Action actionYes;
    Action actionNo;

    /// <summary>
    /// This is the OK form; the yes/no callbacks keep whatever an earlier call stored.
    /// </summary>
    public void Configure(string title, string message, Action ok, string okText = "OK")
    {
        textTitle.text = title;
        textMessage.text = message;
        textOk.text = okText;
        actionOk = ok;

        buttonOk.gameObject.SetActive(true);
        buttonYes.gameObject.SetActive(false);
        buttonNo.gameObject.SetActive(false);
    }

    /// <summary>
    /// This is the Yes/No form; the OK callback keeps whatever an earlier call stored.
    /// </summary>
    public void Configure(string title, string message, Action yes, Action no, string yesText, string noText)
    {
        textTitle.text = title;
        textMessage.text = message;
        textYes.text = yesText;
        textNo.text = noText;
        actionYes = yes;
        actionNo = no;

        buttonOk.gameObject.SetActive(false);
        buttonYes.gameObject.SetActive(true);
        buttonNo.gameObject.SetActive(true);
    }

    public void OnClickOk()
    {
        AudioManager.PlayClick();
        actionOk();
    }

    public void OnClickYes()
    {
        AudioManager.PlayClick();
        actionYes();
    }

    public void OnClickNo()
    {
        AudioManager.PlayClick();
        actionNo();
    }
}
