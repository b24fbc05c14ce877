/*
 * Runs the pre-match lobby: it mirrors the server's user list and room variables into a fixed row
 * of player slots, four arm counters and the hero button. Handlers for user-list and room-variable
 * updates from EvrivoSFS are subscribed in Start and removed in OnDestroy. A full user-list update
 * rebuilds every slot and re-reads all variables, while a variable update touches only the named
 * parts. The owner gets a start button that checks player count, hero and readiness before sending
 * "start"; everyone else gets a ready toggle. Pending invites are counted in amountInvites and
 * drawn as waiting slots after the real users.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sfs2X.Entities;
using Evrivo;
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities.Variables;
using DG.Tweening;
using Velvenia;

public class ScreenRoom : MonoBehaviour
{
    public List<SnippetRoomPlayer> players = new List<SnippetRoomPlayer>();
    public InputField inputFieldCode;
    public Button buttonReady;
    public Button buttonStart;
    public List<Text> textArmAmount;
    public List<Image> tracejadosList;
    public Button btHeroi;
    public Image heroiIcon;
    public GameObject alphaPromoCode;
    public RectTransform panelPromoCode;
    /// <summary>
    /// Number of invites still pending; OnRoomUserListUpdate turns this many empty slots after the
    /// users into waiting slots.
    /// </summary>
    int amountExtraInvites = 0;
    int amountInvites = 0;
    /// <summary>
    /// Last user list received; it stays null until the first user-list update, and
    /// SetNotWaitingLastSnippet reads its Count.
    /// </summary>
    List<User> userList;
    public Button btInsertCode;
    public Text isReadyText;
    public bool isReady;
    public VerticalLayoutGroup verticalLayout;
    public Image logo;
    public GameObject promoCode;
    [HideInInspector]
    public EvrivoSFS SERVER;

    private void Start()
    {
        SERVER = FindObjectOfType<EvrivoSFS>();
        buttonStart.gameObject.SetActive(false);
        buttonReady.gameObject.SetActive(false);
        SERVER.OnRoomUserListUpdate += OnRoomUserListUpdate;
        SERVER.OnRoomVariablesUpdate += OnRoomVariablesUpdate;
    }

    private void OnDestroy() {
        if(SERVER != null) {
            SERVER.OnRoomUserListUpdate -= OnRoomUserListUpdate;
            SERVER.OnRoomVariablesUpdate -= OnRoomVariablesUpdate;
        }
    }

    /// <summary>
    /// Audio for users no longer in the list is dropped, and the microphone frequency is refreshed
    /// from the room, before any slot is drawn.
    /// </summary>
    public void OnRoomUserListUpdate(List<User> users) {
        WebCamService.RemoveAudio(users.Select(u => u.Id));
        WebCamService.MicrophoneFrequency = SERVER.GetIntRV("vc_audiofrequency");
        userList = users;
        try {
            // Each step below runs inside one try block, so an exception, such as a user without
            // an "avatar" variable, logs a warning and skips the remaining steps for this update.
            if(users.Count > 0) {
                int invitesCount = 0;
                // Slots fill in order: users first, then up to amountInvites waiting slots, then
                // empty ones. With 4 slots, 2 users and 1 invite, slots 0 and 1 show users, slot 2
                // waits and slot 3 is cleared. Users beyond the slot count are not shown.
                for(int i = 0; i < players.Count; i++) {
                    if(i < users.Count) {
                        players[i].SetPlayer(users[i].Name, users[i].GetVariable("avatar").GetStringValue(), users[i].GetVariable("idGlobal").GetIntValue());
                    }
                    else if(invitesCount < amountInvites) {
                        players[i].ClearSlot();
                        players[i].SetWaiting(true);
                        invitesCount++;
                    }
                    else {
                        players[i].ClearSlot();
                    }
                }

                // Room variables armcount1 to armcount4 feed arm indexes 0 to 3.
                for(int i = 0; i < 4; i++) {
                        UpdateArmCount(i, SERVER.GetIntRV("armcount" + (i + 1)));                                 
                }

                // Whoever's nickname matches the "owner" variable sees only the start button;
                // everyone else sees only the ready button.
                if(SERVER.GetStringRV("owner") == Globals.playerNickname) {
                    buttonReady.gameObject.SetActive(false);
                    buttonStart.gameObject.SetActive(true);
                }
                else {
                    buttonReady.gameObject.SetActive(true);
                    buttonStart.gameObject.SetActive(false);
                }

                RoomVariable rv = SERVER.GetRV("ready");
                ISFSArray readyArray = rv.GetSFSArrayValue();
                // Every slot is first reset, and then each name in the "ready" array lights the
                // slots whose displayed name equals it.
                for(int i = 0; i < players.Count; i++) {
                    players[i].SetReady(false);
                }
                for(int i = 0; i < readyArray.Count; i++) {
                    for(int j = 0; j < players.Count; j++) {
                        if(players[j].nameText.text == readyArray.GetUtfString(i)) {
                            players[j].SetReady(true);
                        }
                    }
                }

                string master = SERVER.GetStringRV("master");
                // An empty "master" string means no hero yet, so the button stays clickable;
                // otherwise it shows that name and is locked.
                if(master != string.Empty) {
                    btHeroi.interactable = false;
                    heroiIcon.enabled = false;
                    btHeroi.GetComponentInChildren<Text>().text = master + " É O HERÓI";
                }
                else {
                    btHeroi.interactable = true;
                    heroiIcon.enabled = true;
                    btHeroi.GetComponentInChildren<Text>().text = "QUERO SER O HERÓI";
                }

                // After a rematch, every saved name is invited once and the list is replaced, so
                // later updates send no further invites.
                if(Globals.isPlayingAgain) {
                    for(int i=0;i< Globals.roomUsersNames.Count;i++) {
                        SERVER.InviteRequest(Globals.roomUsersNames[i]);
                    }
                    Globals.roomUsersNames = new List<string>();
                }

            }
        } catch(Exception e) {
            Debug.LogWarning("<color=red><b>!!! ERRO !!!</b></color> <b>OnRoomUserListUpdate</b> - " + e);
        }
    }

    public void OnRoomVariablesUpdate(List<string> rvNames) {
        // Each changed variable is handled on its own. A variable that cannot be found returns
        // only from the delegate, so the rest of the list is still processed. Names without a case
        // are ignored.
        rvNames.ForEach(delegate (string rvName) {
            RoomVariable rv = SERVER.GetRV(rvName);
            if(rv == null)
                return;
            switch(rv.Name) {
                case "ready":
                    ISFSArray readyArray = rv.GetSFSArrayValue();
                    for(int i = 0; i < players.Count; i++) {
                        players[i].SetReady(false);
                    }
                    for(int i = 0; i < readyArray.Count; i++) {
                        for(int j = 0; j < players.Count; j++) {
                            if(players[j].nameText.text == readyArray.GetUtfString(i)) {
                                players[j].SetReady(true);
                            }
                        }
                    }
                    break;
                case "master":
                    // Unlike the full user-list refresh, a "master" change also passes the hero's
                    // name to every slot.
                    for(int i = 0; i < players.Count; i++) {
                        players[i].SetMaster(rv.GetStringValue());
                    }
                    if(rv.GetStringValue() != string.Empty) {
                        btHeroi.interactable = false;
                        heroiIcon.enabled = false;
                        btHeroi.GetComponentInChildren<Text>().text = rv.GetStringValue() + " É O HERÓI";
                    }
                    else {
                        btHeroi.interactable = true;
                        heroiIcon.enabled = true;
                        btHeroi.GetComponentInChildren<Text>().text = "QUERO SER O HERÓI";
                    }
                    break;
                case "armcount1":
                    UpdateArmCount(0, rv.GetIntValue());
                    break;
                case "armcount2":
                    UpdateArmCount(1, rv.GetIntValue());
                    break;
                case "armcount3":
                    UpdateArmCount(2, rv.GetIntValue());
                    break;
                case "armcount4":
                    UpdateArmCount(3, rv.GetIntValue());
                    break;
            }
        });
    }

    /// <summary>
    /// A count of zero or less hides the count and shows the dashed placeholder; a positive count
    /// shows the count and hides the placeholder.
    /// </summary>
    public void UpdateArmCount(int armIndex, int amount) {
        if(amount <=0) {
            textArmAmount[armIndex].transform.parent.gameObject.SetActive(false);
            tracejadosList[armIndex].gameObject.SetActive(true);
        }else {
            textArmAmount[armIndex].transform.parent.gameObject.SetActive(true);
            tracejadosList[armIndex].gameObject.SetActive(false);
        }        

        // The count text is written in both cases; for 3, it becomes a smaller-sized "x" followed
        // by 3.
        textArmAmount[armIndex].text = "<size=40>x</size>" + amount;

    }

    public void SetWaitingNextSnippet() {
        // The counter grows even when no empty, non-waiting slot is left to mark.
        amountInvites++;
        for(int i = 0; i < players.Count; i++) {
            if(players[i].isEmpty && !players[i].isWaiting) {
                players[i].SetWaiting(true);
                break;
            }
        }
    }

    public void SetNotWaitingLastSnippet() {
        // The counter never goes below zero.
        if(amountInvites > 0)
            amountInvites--;

        // A waiting slot is cleared only when users plus remaining invites are fewer than 4,
        // searching from the last slot backwards. This needs a prior user-list update, because
        // userList is only set there.
        if((userList.Count) + amountInvites < 4) {
            for(int i = players.Count - 1; i >= 0; i--) {
                if(players[i].isEmpty && players[i].isWaiting) {
                    players[i].SetWaiting(false);
                    break;
                }
            }
        }
    }

    public void OnClickSettings() {
        AudioManager.PlayClick();
        RoomController.Instance.ChangeScreen("ScreenSettingsGame", false);
    }

    public void OnClickInsertCode() {
        AudioManager.PlayClick();
        if(string.IsNullOrEmpty(inputFieldCode.text)) {
            inputFieldCode.image.HighlightError();
        }
        else {
            // Guests cannot redeem codes; they get a message popup and no request is sent.
            if(Globals.playerIsGuest) {
                GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                popup.GetComponent<PopupMessage>().Configure("ERRO!", "Você precisa ativar o seu cadastro antes de poder colocar os códigos promocionais", () => {
                    PopupManager.instance.ClosePopup();
                }, "OK");
            }
            else {
                SERVER.RedeemCodeRequest(inputFieldCode.text);
            }
        }
    }

    public void OnClickReady() {
        AudioManager.PlayClick();
        // A "ready" message is sent on every click, and the label flips from a local flag that is
        // not read back from the server's ready array.
        SERVER.SendToRoom("ready", null, false);
        isReady = !isReady;
        if(isReady) {
            isReadyText.text = "ESPERANDO OS AMIGOS";
        }
        else {
            isReadyText.text = "PRONTO PARA JOGAR";
        }
    }

    public void OnClickStart() {
        AudioManager.PlayClick();
        // Without a "ready" room variable, the click does nothing.
        RoomVariable rv = SERVER.GetRV("ready");
        if(rv == null)
            return;
        ISFSArray readyArray = rv.GetSFSArrayValue();
        // Checks run in this order: minimum player count, then a hero, then readiness, and each
        // failure shows a popup.
        if(SERVER.UserList.Count < SERVER.GetIntRV("minimumplayers")) {
            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("ESPERE!", "É preciso ter no mínimo " + SERVER.GetIntRV("minimumplayers") + " jogadores pra começar a partida", () => {
                PopupManager.instance.ClosePopup();
            }, "OK");
        }        
        else if(SERVER.GetStringRV("master") == string.Empty) {
            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("ESPERE!", "Ainda não há nenhum herói na partida", () => {
                PopupManager.instance.ClosePopup();
            }, "OK");
        }
        else if(readyArray.Count < SERVER.UserList.Count - 1) {
            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("ESPERE!", "Nem todos os jogadores marcaram que estão prontos. Deseja começar a partida assim mesmo?", () => {
                PopupManager.instance.ClosePopup();
                StartGame();
            }, () => {
                PopupManager.instance.ClosePopup();
            }, "SIM", "NÃO");

        }
        else {
            StartGame();
        }
    }

    public void OnClickMaster() {
        AudioManager.PlayClick();
        // Devices where Globals.CanBeMaster is false get an error popup instead of a hero request.
        if(!Globals.CanBeMaster) {
            GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
            popup.GetComponent<PopupMessage>().Configure("ERRO", "Esse aparelho não possui giroscópio", () => {
                PopupManager.instance.ClosePopup();
            }, "OK");
        }
        else {
            SERVER.SetMasterRequest();
        }

    }

    public void OnClickInfoCode() {
        AudioManager.PlayClick();
        alphaPromoCode.SetActive(true);
        // Opening fades the overlay's CanvasGroup to 1 and scales the panel to 1 over 0.2 s.
        alphaPromoCode.GetComponent<CanvasGroup>().DOFade(1, 0.2f);
        panelPromoCode.DOScale(1, 0.2f);
    }

    public void OnClickClosePromoCode() {
        AudioManager.PlayClick();
        panelPromoCode.DOScale(0, 0.2f);
        // The overlay is deactivated only after its fade-out completes, so the closing animation
        // stays visible.
        alphaPromoCode.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(()=> {
            alphaPromoCode.SetActive(false);
        });
    }

    public void RefreshBtInsert() {
        // The insert button is enabled only while the code field has text.
        if(inputFieldCode.text == string.Empty) {
            btInsertCode.interactable = false;
        }
        else {
            btInsertCode.interactable = true;
        }
    }

    void StartGame() {
        SERVER.SendToRoom("start", null, false);
    }
}
