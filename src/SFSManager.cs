/*
 * Wraps a SmartFox client. Connection settings come from a JSON file in StreamingAssets. Connect
 * registers one shared handler for every event type in EVENTS. Subclasses override OnEventResponse
 * and OnExtensionResponse, while the base class forwards extension replies and room-variable
 * changes to its two events. Send and SendToRoom wrap extension requests, and the RV helpers read
 * or set variables of the last joined room, with defaults when there is nothing to read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

// Base of the game-server connection: reads the settings, connects on Start, dispatches the server's
// events once a frame. Only one instance lives across scenes; a second one destroys itself.
public class SFSManager : MonoBehaviour
{
    /// <summary>
    /// Gives the connection target read from the config file; serverIP and ServerPort go straight
    /// to sfs.Connect.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        public string serverIP;
        public int ServerPort;
        public string ZoneName;
    }

    private static SFSManager instance;

    public SmartFox sfs;
    public Settings settings;

    // Extension responses that EvrivoSFS does not handle itself (the match's room commands).
    public event System.Action<string, ISFSObject> OnReceiveExtension = delegate { };
    /// <summary>
    /// Receives the names of the changed room variables; their values are read back with the GetRV
    /// helpers.
    /// </summary>
    public event System.Action<List<string>> OnRoomVariablesUpdate = delegate { };

    /// <summary>
    /// Lists every event type Connect subscribes to. An event missing from this list never reaches
    /// OnEventResponse.
    /// </summary>
    private static readonly string[] EVENTS = {
        SFSEvent.CONNECTION, SFSEvent.CONNECTION_LOST, SFSEvent.LOGIN, SFSEvent.LOGIN_ERROR, SFSEvent.UDP_INIT,
        SFSEvent.ROOM_JOIN, SFSEvent.USER_ENTER_ROOM, SFSEvent.USER_EXIT_ROOM, SFSEvent.ROOM_VARIABLES_UPDATE,
        SFSEvent.EXTENSION_RESPONSE, SFSBuddyEvent.BUDDY_LIST_INIT, SFSBuddyEvent.BUDDY_ADD, SFSBuddyEvent.BUDDY_REMOVE,
        SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, SFSBuddyEvent.BUDDY_VARIABLES_UPDATE
    };

    /// <summary>
    /// Returns false until the config has loaded and Connect has created the client.
    /// </summary>
    public bool IsConnected { get { return sfs != null && sfs.IsConnected; } }

    protected virtual void Awake()
    {
        // A second copy, for example one in a scene that is loaded again, removes itself and
        // leaves the first copy running.
        if (instance != null && instance != this)
        {
            // Hidden at once so FindObjectOfType only finds the kept instance.
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void Start()
    {
        // Repeats the duplicate check from Awake, so only the kept instance loads the config and
        // connects.
        if (instance != this)
            return;
        // Connect runs as the callback once loading ends, and it checks for a null result itself.
        StartCoroutine(LocalStorageManager.LoadJsonFromStreamingAssets<Settings>(Evrivo.EvrivoSFS.CONFIG_FILE_NAME, Connect));
    }

    private void Connect(Settings loaded)
    {
        settings = loaded;
        // Without settings no client is created and sfs stays null. Send, SetRV and the getters
        // then fall back to their no-connection behaviour.
        if (settings == null)
        {
            Debug.LogError("[SFSManager.Connect] Configuração do servidor não encontrada: " + Evrivo.EvrivoSFS.CONFIG_FILE_NAME);
            return;
        }
        // The overlay is cleared by the login event or by the connection error popup.
        ServerManager.Instance.ShowWaitingAnim();
        sfs = new SmartFox();
        // All listed events share OnEvent, and the switch in OnEventResponse tells them apart.
        foreach (string type in EVENTS)
            sfs.AddEventListener(type, OnEvent);
        Debug.Log("[SFSManager.Connect] Conectando em " + settings.serverIP + ":" + settings.ServerPort);
        sfs.Connect(settings.serverIP, settings.ServerPort);
    }

    protected virtual void Update()
    {
        // Hands the client's queued events to the listeners once a frame, so every handler runs
        // inside Update.
        if (sfs != null)
            sfs.ProcessEvents();
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
        if (sfs != null)
        {
            // Listeners are removed before the disconnect, so the connection-lost event it causes
            // does not reach this object.
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
        }
    }

    private void OnEvent(BaseEvent evt)
    {
        OnEventResponse(evt.Type, evt.Params);
    }

    /// <summary>
    /// The case strings are SmartFox's event type values; for example, "extensionResponse" is the
    /// value of SFSEvent.EXTENSION_RESPONSE.
    /// </summary>
    protected virtual void OnEventResponse(string type, IDictionary data)
    {
        switch (type)
        {
            case "extensionResponse":
                OnExtensionResponse((string)data["cmd"], (SFSObject)data["params"]);
                break;
            case "roomVariablesUpdate":
                OnRoomVariablesUpdate((List<string>)data["changedVars"]);
                break;
            case "loginError":
                Debug.Log("[SFSManager.OnEventResponse] Erro no login: " + data["errorMessage"]);
                ServerManager.Instance.HideWaitingAnim();
                break;
            // Every other listed event, including connection and a successful login, is only
            // logged unless a subclass override handles it first.
            default:
                Debug.Log("[SFSManager.OnEventResponse] " + type);
                break;
        }
    }

    protected virtual void OnExtensionResponse(string cmd, SFSObject obj)
    {
        OnReceiveExtension(cmd, obj);
    }

    /// <summary>
    /// Sends to the given room, or to the zone when room is null, with an empty SFSObject when obj
    /// is null. When there is no connection, the command is logged and dropped, not queued.
    /// </summary>
    public void Send(string cmd, Room room = null, ISFSObject obj = null)
    {
        if (!IsConnected)
        {
            Debug.Log("[SFSManager.Send] Sem conexão, comando não enviado: " + cmd);
            return;
        }
        sfs.Send(new ExtensionRequest(cmd, obj ?? new SFSObject(), room));
    }

    public void SendToRoom(string cmd, ISFSObject obj = null, bool udp = false)
    {
        // Unlike Send, this always targets the last joined room and does nothing, without a log,
        // when there is no room.
        if (!IsConnected || sfs.LastJoinedRoom == null)
            return;
        // Uses UDP only when asked for and when UDP has been initialised; otherwise it sends over
        // TCP.
        sfs.Send(new ExtensionRequest(cmd, obj ?? new SFSObject(), sfs.LastJoinedRoom, udp && sfs.UdpInited));
    }

    public RoomVariable GetRV(string name)
    {
        return sfs == null || sfs.LastJoinedRoom == null ? null : sfs.LastJoinedRoom.GetVariable(name);
    }

    public int GetIntRV(string name)
    {
        // A missing room, a missing variable or a null value all read as 0. The bool and string
        // helpers below follow the same rule and give false and an empty string.
        RoomVariable rv = GetRV(name);
        return rv == null || rv.IsNull() ? 0 : rv.GetIntValue();
    }

    public bool GetBoolRV(string name)
    {
        RoomVariable rv = GetRV(name);
        return rv != null && !rv.IsNull() && rv.GetBoolValue();
    }

    public string GetStringRV(string name)
    {
        RoomVariable rv = GetRV(name);
        return rv == null || rv.IsNull() ? string.Empty : rv.GetStringValue();
    }

    /// <summary>
    /// Sends a request to set one variable in the last joined room, and does nothing when there is
    /// no connection or no room.
    /// </summary>
    public void SetRV(string name, object value)
    {
        if (!IsConnected || sfs.LastJoinedRoom == null)
            return;
        sfs.Send(new SetRoomVariablesRequest(new List<RoomVariable>() { new SFSRoomVariable(name, value) }, sfs.LastJoinedRoom));
    }

    public void Disconnect()
    {
        if (sfs != null)
            sfs.Disconnect();
    }

    /// <summary>
    /// This instance method also disconnects, unlike the static Object.Destroy it calls; OnDestroy
    /// then clears the singleton.
    /// </summary>
    public void Destroy()
    {
        Disconnect();
        Destroy(gameObject);
    }
}
