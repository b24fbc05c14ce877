/*
 * Builds the main menu: on start it deletes the Screenshots folder under persistent data and lays
 * out the logo and buttons, animated only right after an auto login and set directly otherwise. It
 * then offers pending offline invites and a pending abandon notice. While alive it listens to the
 * server component's buddy list event to show a reminder when invites are waiting, and OnDestroy
 * removes that handler. Offline invites are offered one popup at a time from the end of the global
 * list; accepting one loads the Room scene, declining one moves on to the next.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine.SceneManagement;
using System.IO;
using Evrivo;

public class ScreenMainMenu : MonoBehaviour {
    /// <summary>
    /// Read once in Start: the next menu start shows the abandon popup and clears the flag, so each
    /// abandon is reported once.
    /// </summary>
    public static bool IsAbandon = false;
    [HideInInspector]
    public EvrivoSFS SERVER;
    public GameObject friendInviteReminder;
    public Image logo;
    public Image btPlay;
    public CanvasGroup amigos;
    public Image ranking;
    public Image menu;
    public CanvasGroup blockClick;

    void Start() {
        string screenshotsPath = Path.Combine(Application.persistentDataPath, "Screenshots");
        if (Directory.Exists(screenshotsPath)) {
            Directory.Delete(screenshotsPath, true);
        }
        // Cleared right away, so only the first menu start after an auto login plays the intro.
        if (Globals.hasDoneAutoLogin) {
            Globals.hasDoneAutoLogin = false;
            logo.rectTransform.DOScale(1.2f, 0.6f).SetEase(Ease.InOutQuad);
            logo.DOFade(1f, 0.2f).OnComplete(() => {
                logo.rectTransform.DOLocalMoveY(212.9f, 0.4f).SetDelay(1.0f);
                logo.rectTransform.DOScale(1.0f, 0.4f).SetEase(Ease.InOutQuad).SetDelay(1.0f);
                btPlay.DOFade(1f, 0.3f).SetDelay(1.3f);
                // ScaleObject is enabled only once the button has reached full size; the instant
                // branch enables it directly.
                btPlay.transform.DOScale(1f, 0.5f).SetEase(Ease.InQuint).SetDelay(1.4f).OnComplete(() => {
                    btPlay.GetComponent<ScaleObject>().enabled = true;
                });
                amigos.transform.DOLocalMoveY(-736f, 0.4f).SetEase(Ease.InOutQuad).SetDelay(1.6f);
                ranking.transform.DOLocalMoveY(-730f, 0.4f).SetEase(Ease.InOutQuad).SetDelay(1.7f);
                menu.rectTransform.DOAnchorPosY(-50f, 0.4f).SetEase(Ease.InOutQuad).SetDelay(1.8f).OnComplete(() => {
                    blockClick.gameObject.SetActive(false);
                });
            });
        } else {
            // Same end values the tweens reach (logo y 212.9, amigos y -736, ranking y -730, menu
            // y -50); change both branches together.
            logo.color = Color.white;
            logo.transform.localPosition = new Vector3(0f, 212.9f, 0f);
            btPlay.color = Color.white;
            btPlay.transform.localScale = Vector3.one;
            btPlay.GetComponent<ScaleObject>().enabled = true;
            amigos.transform.localPosition = new Vector3(-209.4f, -736f, 0f);
            ranking.transform.localPosition = new Vector3(210f, -730f, 0f);
            menu.rectTransform.anchoredPosition = new Vector3(-50f, -50f, 0);
            blockClick.gameObject.SetActive(false);
        }

        ShowOfflineInvites();
        // The server component may be missing; the handler is attached here, and detached in
        // OnDestroy, only when it was found.
        SERVER = FindObjectOfType<EvrivoSFS>();
        if (SERVER) {
            SERVER.OnBuddyListUpdate += OnBuddyListUpdate;
        }

        if (IsAbandon) {
            IsAbandon = false;
            GameObject p = PopupManager.instance.OpenPopup("PopupMessage");
            p.GetComponent<PopupMessage>().Configure("ABANDONO", "Você ou o herói da sua equipe abandonou a partida. Você não ganhou pontos.", () => {
                PopupManager.instance.ClosePopup(true);
            }, "OK");
        }
    }

    void OnDestroy() {
        if (SERVER) {
            SERVER.OnBuddyListUpdate -= OnBuddyListUpdate;
        }
    }

    void OnBuddyListUpdate() {
        // Visible while at least one received invite is pending; refreshed only when the event
        // fires.
        friendInviteReminder.SetActive(SERVER.invitesReceived.Count > 0);
    }

    public void ShowOfflineInvites() {
        if (Globals.playerInvites != null && Globals.playerInvites.Count > 0) {
            // The last entry is removed before its popup opens, so each invite is offered once; a
            // list of three is offered from index 2 down to 0.
            OfflineInvite invite = Globals.playerInvites[Globals.playerInvites.Count - 1];

            Globals.playerInvites.RemoveAt(Globals.playerInvites.Count - 1);

            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("QUER JOGAR?", $"{invite.nameUser} convidou você para uma partida. Você aceita?", () => {
                ServerManager.Instance.DeactivateOfflineInvite(invite, (string response) => {
                    // Accepting drops all remaining invites and stores the invite's room name in
                    // Globals before the Room scene loads.
                    Globals.playerInvites = null;
                    PopupManager.instance.ClosePopup(true);
                    Globals.invitedRoomName = invite.roomName;
                    SceneManager.LoadScene("Room");
                });
            }, () => {
                ServerManager.Instance.DeactivateOfflineInvite(invite, WaitToShowNextInvite);
            }, "SIM", "NÃO");
        }
    }

    public void WaitToShowNextInvite(string response) {
        // The response is a JSON string; only an empty message closes this popup and offers the
        // next invite, and any other message ends the chain here.
        string message = JsonConvert.DeserializeObject<string>(response);
        if (message == string.Empty) {
            StartCoroutine(WaitToShowNextInvite());
        }
    }

    IEnumerator WaitToShowNextInvite() {
        PopupManager.instance.ClosePopup(true);
        yield return new WaitForSeconds(0.5f);
        ShowOfflineInvites();
    }

    public void OnClickSettings() {
        AudioManager.PlayClick();
        MenuController.Instance.ChangeScreen("ScreenSettings", true);
    }

    public void OnClickCreatePrivateRoom() {
        AudioManager.PlayClick();
        SceneManager.LoadScene("Room");
    }

    public void OnClickFriends() {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenFriends", true);
    }

    public void OnClickRanking() {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenRanking", true);
    }
}
