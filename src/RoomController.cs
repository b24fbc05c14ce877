/*
 * Controls the room scene. On Start it opens the room screen and keeps its ScreenRoom. It then
 * asks the EvrivoSFS object to create a private room or, when Globals holds an invited room name,
 * to join that room.
 */
using UnityEngine;
using Evrivo;

public class RoomController : ScreenController
{
    public static RoomController Instance;

    [HideInInspector]
    public ScreenRoom screenRoom;

    void Awake()
    {
        Instance = this;
    }

    // Entra na sala do convite aceito ou cria uma sala privada nova
    void Start()
    {
        ChangeScreen("ScreenRoom");
        screenRoom = GetComponentInChildren<ScreenRoom>();

        EvrivoSFS server = FindObjectOfType<EvrivoSFS>();
        if (string.IsNullOrEmpty(Globals.invitedRoomName))
        {
            server.CreatePrivateRequest();
        }
        else
        {
            server.JoinPrivateRequest(Globals.invitedRoomName);
            // The name is cleared after use, so a later visit creates a new room instead of
            // joining the old one again.
            Globals.invitedRoomName = string.Empty;
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
