/*
 * Runs the client side of a SmartFox connection: it reacts to connection, room and buddy events
 * and to server extension replies, and sends the matching extension requests. After a successful
 * connection it logs in with the player token. The login reply starts UDP and the buddy list, and
 * the buddy list reply publishes the inGame buddy variable. Pending friend invites live in two
 * dictionaries keyed by the other player's global id; the init reply rebuilds them and add, remove
 * and f_remove events trim them. Screens follow it through OnBuddyListUpdate and
 * OnRoomUserListUpdate, and several replies switch between the Menu, Room and Play scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Requests.Buddylist;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities;
using UnityEngine.SceneManagement;

namespace Evrivo
{
    public class EvrivoSFS : SFSManager
    {
        /// <summary>
        /// Picks the file by ServerManager.IS_DEV, giving dev_sfsEvrivoConfig.json or
        /// prod_sfsEvrivoConfig.json.
        /// </summary>
        public static string CONFIG_FILE_NAME { get { return (ServerManager.IS_DEV?"dev":"prod") + "_sfsEvrivoConfig.json"; } }

        /// <summary>
        /// Both events start with an empty delegate, so the handlers below can raise them with no
        /// null check even when nothing subscribes.
        /// </summary>
        public event System.Action OnBuddyListUpdate = delegate { };
        public event System.Action<List<User>> OnRoomUserListUpdate = delegate { };
        /// <summary>
        /// Keyed by the int under "i" in each invite object, which is the other player's global id;
        /// the value is the whole object as received.
        /// </summary>
        public Dictionary<int, ISFSObject> invitesSent = new Dictionary<int, ISFSObject>();
        public Dictionary<int, ISFSObject> invitesReceived = new Dictionary<int, ISFSObject>();

        /// <summary>
        /// Last inGame value actually sent. SetInGameRequest compares against it to skip repeats,
        /// and buddyListInit republishes it. Starts false.
        /// </summary>
        bool isInGameSent;

        public List<User> UserList { get {
                // Any exception reading the last joined room's users yields a fresh empty list, so
                // listeners always receive a list.
                try
                {
                    return sfs.LastJoinedRoom.UserList;
                }
                catch (Exception) {
                    return new List<User>();
                }
        } }

        public List<Buddy> BuddyList { get { return sfs.BuddyManager.BuddyList; } }

        public bool IsMaster {
            // True only when connected, in at least one room, and the last room's master variable,
            // read through GetStringRV, equals this user's name. The checks short-circuit in that
            // order, so the room is not read when none is joined.
            get { return sfs!=null && sfs.JoinedRooms.Count>0 && sfs.LastJoinedRoom.ContainsVariable("master") && GetStringRV("master") == sfs.MySelf.Name; }
        }

        /// <summary>
        /// Runs on ServerManager.Instance rather than on this object, because Destroy(gameObject)
        /// would otherwise stop the coroutine before the Menu scene loads.
        /// </summary>
        IEnumerator DestroyAndReconnect()
        {
            Disconnect();
            Destroy(gameObject);
            AsyncOperation asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Single);
            // Waiting for the load lets the waiting animation appear on the new Menu scene instead
            // of the scene being left.
            yield return asyncOp;
            ServerManager.Instance.ShowWaitingAnim("PROBLEMA NA CONEXÃO");
        }

        protected override void OnEventResponse(string type, IDictionary data)
        {
            switch (type)
            {
                case "connectionLost":
                    Debug.Log("[FriendsSFS.connectionLost]");
                    ServerManager.Instance.StartCoroutine(DestroyAndReconnect());

                    break;
                case "connection":
                    if ((bool)data["success"] == false)
                    {
                        Debug.Log("[FriendsSFS.OnEventResponse] Connection Failed");
                        ServerManager.Instance.HideWaitingAnim();
                        // Se não der certo a conexão, retorna ao menu:
                        PopupManager.instance.OpenPopup("PopupMessage").GetComponent<PopupMessage>().Configure("PROBLEMA NA CONEXÃO", "NÃO FOI POSSÍVEL ESTABELECER CONEXÃO COM O SERVIDOR. TENTE CONECTAR NOVAMENTE.", delegate
                        {
                            PopupManager.instance.ClosePopup();
                            ServerManager.Instance.StartCoroutine(DestroyAndReconnect());
                        }, "OK");
                    }
                    else
                    {
                        Debug.Log("[FriendsSFS.OnEventResponse] Successfully Connected");
                        // The login uses the nickname as user name and an empty password, and
                        // passes the token under the key Token in the extra login data.
                        ISFSObject loginData = new SFSObject();
                        loginData.PutText("Token", Globals.playerToken);
                        sfs.Send(new LoginRequest(Globals.playerNickname, string.Empty, settings.ZoneName, loginData));
                    }
                    break;
                case "login":
                    // UDP and the buddy list are only started after login, since both need an
                    // authenticated session; their results arrive as udpInit and buddyListInit.
                    sfs.InitUDP(settings.serverIP, settings.ServerPort);
                    sfs.Send(new InitBuddyListRequest());
                    ServerManager.Instance.HideWaitingAnim();
                    break;
                case "udpInit":
                    Debug.Log("[UDP INIT] success: " + data["success"] + " | UdpInited: " + sfs.UdpInited + " | UdpAvailable: " + sfs.UdpAvailable);
                    // Can only turn the flag off: it stays true only if it was already true and
                    // UDP is both available and initialised.
                    SmartFoxVideoChat.USE_UDP = SmartFoxVideoChat.USE_UDP && sfs.UdpAvailable && sfs.UdpInited;
                    break;
                case "roomJoin":
                    Debug.Log("[EvrivoSFS.OnEventResponse:roomJoin]");
                    ServerManager.Instance.HideWaitingAnim();
                    OnRoomUserListUpdate(UserList);
                    break;
                case "roomJoinError":
                    Debug.Log("[EvrivoSFS.OnEventResponse:roomJoinError]");
                    break;
                case "userEnterRoom":
                    User userEnter = (User)data["user"];
                    Debug.Log("[EvrivoSFS.OnEventResponse:userEnterRoom] " + userEnter.Name);
                    // Only invited players join a private room, so each one who enters answers a
                    // pending invite (an offline invite accepted from the menu sends no answer).
                    if (RoomController.Instance != null)
                        RoomController.Instance.screenRoom.SetNotWaitingLastSnippet();
                    OnRoomUserListUpdate(UserList);
                    break;
                case "userExitRoom":
                    User userExit = (User)data["user"];

                    // Leaving the room ourselves always clears inGame. Then exactly one branch
                    // runs, in this priority order: a replay keeps the scene and resets the stored
                    // names, an accepted invite keeps the scene, and any other exit returns to
                    // Menu.
                    if (userExit.IsItMe)
                    {
                        SetInGameRequest(false);
                        if (Globals.isPlayingAgain)
                        {
                            Globals.isPlayingAgain = false;
                            Globals.roomUsersNames = new List<string>();
                        }
                        else if (Globals.inviteDontLeaveRoom)
                        {
                            // Set when an invite was accepted from the Room or EndGame scene, so
                            // leaving the old room does not send the player to Menu.
                            Globals.inviteDontLeaveRoom = false;
                        }
                        else
                        {
                            ServerManager.Instance.HideWaitingAnim();
                            // Read before LoadScene, so it records whether the player left from
                            // the Play scene.
                            ScreenMainMenu.IsAbandon = SceneManager.GetActiveScene().name == "Play";
                            SceneManager.LoadScene("Menu");
                        }
                    }
                    else
                    {
                        OnRoomUserListUpdate(UserList);
                    }

                    break;
                case "buddyError":
                    Debug.Log("[EvrivoSFS.OnEventResponse(buddyError)] " + data["errorMessage"]);
                    break;
                case "buddyMessage":
                    bool isItMe = (bool)data["isItMe"];
                    Buddy buddy = (Buddy)data["buddy"];
                    Debug.Log("[EvrivoSFS.OnEventResponse(buddyMessage)] " + (buddy == null ? "[null]" : buddy.Name) + "(isItMe=" + isItMe + "): " + data["message"]);
                    break;
                case "buddyListInit":
                    OnBuddyListUpdate();
                    // Republishes the last recorded inGame value (false until SetInGameRequest
                    // records true) once buddy variables can be set.
                    sfs.Send(new SetBuddyVariablesRequest(new List<BuddyVariable>() {new SFSBuddyVariable("inGame", isInGameSent) }));
                    break;
                case "buddyAdd":
                case "buddyRemove":
                    // Adding or removing a buddy settles any invite with that player in either
                    // direction, so both maps drop the $idGlobal key. Removing a missing key does
                    // nothing.
                    int remoteId = ((Buddy)data["buddy"]).GetVariable("$idGlobal").GetIntValue();
                    invitesSent.Remove(remoteId);
                    invitesReceived.Remove(remoteId);
                    OnBuddyListUpdate();
                    break;
                case "buddyBlock":
                case "buddyOnlineStateUpdate":
                case "buddyOnlineStateChange":
                case "buddyVariablesUpdate":
                    OnBuddyListUpdate();
                    break;
                default:
                    base.OnEventResponse(type, data);
                    break;
            }
        }

        protected override void OnExtensionResponse(string cmd, SFSObject obj)
        {
            switch (cmd)
            {
                case "init":
                    Debug.Log("[FriendsSFS.OnExtensionResponse.init]");
                    // Replaces both maps, so entries from an earlier session do not survive. Array
                    // "s" holds sent invites and "r" received ones, each keyed by its "i".
                    // Dictionary.Add throws if two entries share an i. A null array is logged and
                    // leaves its map empty.
                    invitesSent = new Dictionary<int, ISFSObject>();
                    invitesReceived = new Dictionary<int, ISFSObject>();

                    //sent_list
                    ISFSArray sentList = obj.GetSFSArray("s");
                    if (sentList == null)
                        Debug.Log("[FriendsSFS.OnExtensionResponse.init] A sentList que veio do server está nula");
                    else
                        for (int i = 0; i < sentList.Size(); i++)
                            invitesSent.Add(sentList.GetSFSObject(i).GetInt("i"), sentList.GetSFSObject(i));

                    //received_list
                    ISFSArray receivedList = obj.GetSFSArray("r");
                    if (receivedList == null)
                        Debug.Log("[FriendsSFS.OnExtensionResponse.init] A receivedList que veio do server está nula");
                    else
                        for (int i = 0; i < receivedList.Size(); i++)
                            invitesReceived.Add(receivedList.GetSFSObject(i).GetInt("i"), receivedList.GetSFSObject(i));

                    break;
                case "is":
                    // Indexer assignment, so a repeated invite to the same id replaces the stored
                    // object instead of throwing.
                    invitesSent[obj.GetInt("i")] = obj;
                    OnBuddyListUpdate();
                    break;
                case "ir":
                    string inviterName = obj.GetUtfString("n");
                    int inviterIdGlobal = obj.GetInt("i");

                    // Stored before the popup, so the friends list can show the invite even when
                    // no popup opens during a match.
                    invitesReceived[inviterIdGlobal] = obj;
                    OnBuddyListUpdate();

                    // No popup during a match. The invite stays in invitesReceived until a buddy
                    // or f_remove event clears it.
                    if (SceneManager.GetActiveScene().name != "Play")
                    {
                        GameObject customPopup;

                        customPopup = PopupManager.instance.OpenPopup("PopupMessage");
                        customPopup.GetComponent<PopupMessage>().Configure("CONVITE", inviterName + " quer ser seu amigo. Aceita?", delegate
                        {
                            // Accepting sends add and refusing sends remove, both by the inviter's
                            // name from "n".
                            AddRequest(inviterName);
                            PopupManager.instance.ClosePopup();
                        }, delegate
                        {
                            RemoveRequest(inviterName);
                            PopupManager.instance.ClosePopup();
                        }, "SIM", "NÃO");
                    }

                    break;
                case "f_remove":
                    // Same clean-up as buddyAdd/buddyRemove, but triggered by the extension and
                    // keyed directly by "i".
                    int remoteId = obj.GetInt("i");

                    invitesSent.Remove(remoteId);
                    invitesReceived.Remove(remoteId);

                    OnBuddyListUpdate();

                    break;
                case "invite":
                    // "b" is the inviting player's name and "r" the room to join.
                    string buddyName = obj.GetUtfString("b");
                    string roomName = obj.GetUtfString("r");
                    Debug.Log("[FriendsSFS.OnExtensionResponse:invite] " + buddyName + " convidou para a sala " + roomName);

                    GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
						popup.GetComponent<PopupMessage>().Configure("QUER JOGAR?", buddyName + " convidou você para uma partida. Você aceita?", delegate
                    {
                        // Decided before LoadScene so the current scene name is read: true only
                        // when accepting from Room or EndGame, where a room is already joined.
                        Globals.inviteDontLeaveRoom = SceneManager.GetActiveScene().name == "Room" || SceneManager.GetActiveScene().name == "EndGame";
                        Globals.invitedRoomName = roomName;

                        // LoadScene takes effect on the next frame, so the answer and the popup
                        // close below still run in this frame.
                        SceneManager.LoadScene("Room");

                        AnswerRequest(buddyName, true);
                        PopupManager.instance.ClosePopup();
                    }, delegate {
                        AnswerRequest(buddyName, false);
                        PopupManager.instance.ClosePopup();
                    }, "SIM", "NÃO");

                    break;
                case "answer":
                    // "i" identifies the answering player and "a" tells whether they accepted, the
                    // same keys AnswerRequest writes.
                    int playerIdGlobal = obj.GetInt("i");
                    bool hasAccept = obj.GetBool("a");
                    Debug.Log("[FriendsSFS.OnExtensionResponse:answer] " + playerIdGlobal);

                    if (ScreenFriendsPlay.Instance != null)
                    {
                        ScreenFriendsPlay.Instance.UpdatePlayerRequest(playerIdGlobal);
                    }

                    // A refusal only affects the room screen when that screen is open; an acceptance is
                    // counted when the player enters the room.
                    if (RoomController.Instance != null && !hasAccept)
                    {
                        RoomController.Instance.screenRoom.SetNotWaitingLastSnippet();
                    }

                    break;
                case "e":
                    Debug.Log("[FriendsSFS.OnExtensionResponse.ERROR] " + obj.GetUtfString("e"));
                    break;
                case "code_r":
                    // The popup title follows success, the body shows the server's message, and
                    // the CodeUsed event is logged only on success, with the code as its
                    // parameter.
                    bool success = obj.GetBool("success");
                    string message = obj.GetUtfString("message");
                    string code = obj.GetUtfString("code");

					popup = PopupManager.instance.OpenPopup("PopupMessage");
					popup.GetComponent<PopupMessage>().Configure(success?"SUCESSO":"ERRO", message, delegate {

						PopupManager.instance.ClosePopup();
					}, "OK");

                    if (success)
                        Analytics.Event(Analytics.Events.CodeUsed, code);

                    break;
                case "full":
                    // full, roomnull and roomingame all hide the waiting animation and show an
                    // error whose OK button returns to Menu.
                    ServerManager.Instance.HideWaitingAnim();
					popup = PopupManager.instance.OpenPopup("PopupMessage");
					popup.GetComponent<PopupMessage>().Configure("ERRO", "A sala já está cheia", delegate {

						SceneManager.LoadScene("Menu");
						PopupManager.instance.ClosePopup();
					}, "OK");
                    break;
                case "roomnull":
                    ServerManager.Instance.HideWaitingAnim();
					popup = PopupManager.instance.OpenPopup("PopupMessage");
					popup.GetComponent<PopupMessage>().Configure("ERRO", "A sala não existe mais", delegate {

						SceneManager.LoadScene("Menu");
						PopupManager.instance.ClosePopup();
					}, "OK");
                    break;
                case "roomingame":
                    ServerManager.Instance.HideWaitingAnim();
					popup = PopupManager.instance.OpenPopup("PopupMessage");
					popup.GetComponent<PopupMessage>().Configure("ERRO", "A sala já está em jogo", delegate {
						SceneManager.LoadScene("Menu");
						PopupManager.instance.ClosePopup();
                    }, "OK");
                    break;
                case "start":
                    // inGame is published before the Play scene loads, so buddies see the player
                    // as busy during the match.
                    SetInGameRequest(true);
                    SceneManager.LoadScene("Play");
                    break;
                default:
                    base.OnExtensionResponse(cmd, obj);
                    break;
            }
        }

        public void SetInGameRequest(bool isInGame)
        {
            // Sends nothing when the value matches the last one sent.
            if (isInGameSent == isInGame)
                return;

            // When offline it returns without recording the value. For example, a call with true
            // while disconnected leaves the cache false, and the next buddyListInit publishes
            // false.
            if (sfs == null || sfs.IsConnected == false)
            {
                return;
            }

            isInGameSent = isInGame;
            sfs.Send(new SetBuddyVariablesRequest(new List<BuddyVariable>() { new SFSBuddyVariable("inGame", isInGame) }));
        }

        /// <summary>
        /// Sends the add extension command with the buddy name under "n" and no room; RemoveRequest
        /// does the same with remove.
        /// </summary>
        public void AddRequest(string buddyName)
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("n", buddyName);
            Send("add", null, obj);
        }
        public void RemoveRequest(string buddyName)
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("n", buddyName);
            Send("remove", null, obj);
        }

        public void InviteRequest(string buddyName)
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("n", buddyName);
            // Reads LastJoinedRoom, so it needs a joined room; the room name travels under "r",
            // the key the invite handler reads back.
            obj.PutUtfString("r", sfs.LastJoinedRoom.Name);
            Send("invite", null, obj);
        }

        public void AnswerRequest(string buddyName, bool hasAccept)
        {
            SFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("n", buddyName);
            // Carries this player's global games id under "i" and the choice under "a".
            obj.PutInt("i", Globals.playerIdGlobalGames);
            obj.PutBool("a", hasAccept);
            Send("answer", null, obj);
        }

        //------------------------
        // Variáveis customizadas!
        //------------------------

        public static object GetVar(Buddy b, string varName)
        {
            BuddyVariable var = b.GetVariable(varName);

            // Returns null both for a missing variable and for one whose value is null, so callers
            // check one case.
            return var == null || var.IsNull() ? null : var.Value;
        }

        /// <summary>
        /// Also true for a pending invite in either direction, so a player with an open invite
        /// counts as a friend here. The buddy list is checked first, then sent invites, then
        /// received ones.
        /// </summary>
        public bool IsFriend(int idGlobal)
        {
            for (int i = 0; i < BuddyList.Count; i++)
            {
                object buddyIdGlobal = GetVar(BuddyList[i], "$idGlobal");
                // The variable value is a boxed object and is unboxed to int only after the null
                // check.
                if (buddyIdGlobal != null && (int)buddyIdGlobal == idGlobal)
                {
                    return true;
                }
            }

            foreach (int id in invitesSent.Keys)
            {
                if (id == idGlobal)
                {
                    return true;
                }
            }

            foreach (int id in invitesReceived.Keys)
            {
                if (id == idGlobal)
                {
                    return true;
                }
            }

            return false;
        }

        public void CreatePrivateRequest()
        {
            // The waiting animation started here is hidden by the roomJoin event or by the full,
            // roomnull and roomingame replies.
            ServerManager.Instance.ShowWaitingAnim(string.Empty);
            Send("createPrivate");
        }
        public void JoinPrivateRequest(string roomName)
        {
            ServerManager.Instance.ShowWaitingAnim(string.Empty);
            SFSObject obj = new SFSObject();
            obj.PutUtfString("r", roomName);
            Send("joinPrivate", null, obj);
        }
        public void ExitRoomRequest()
        {
            ServerManager.Instance.ShowWaitingAnim(string.Empty);
            Send("exitRoom");
        }

        public void KickPrivateRequest(string nickname)
        {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("p", nickname);
            // The nickname travels under "p" and the request is scoped to the last joined room.
            Send("kick", sfs.LastJoinedRoom, obj);
        }

        public void SetMasterRequest()
        {
            Send("master", sfs.LastJoinedRoom);
        }

        public void RedeemCodeRequest(string code)
        {
            SFSObject obj = new SFSObject();
            obj.PutUtfString("token", Globals.playerToken);
            obj.PutUtfString("code", code);
            obj.PutInt("idUser", Globals.playerId);
            // Sends the token, the code and the user id; the outcome arrives as the code_r reply.
            Send("code", sfs.LastJoinedRoom, obj);
        }
    }
}
