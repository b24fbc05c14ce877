/*
 * Keeps the logged-in player's identity, tokens and invites, plus a few flags for the login, room
 * and invite flow, in static fields that every scene reads. SetConfigData copies a server login
 * reply into these fields and saves its token in PlayerPrefs under "playertokenglobalgames", the
 * key that LoginController.Start reads for the automatic login.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Globals
{
    public static int playerId;
    public static int playerIdGlobalGames;
    public static int playerIdLandeLio;
    public static string playerToken = string.Empty;
    public static string playerTokenGlobalGames = string.Empty;
    public static string playerTokenFacebook = string.Empty;
    public static string playerNickname = string.Empty;
    public static string playerEmail = string.Empty;
    public static string playerAvatarUrl = string.Empty;
    public static bool playerIsGuest;
    public static string playerOneSignalId = string.Empty;
    /// <summary>
    /// Stays null until SetConfigData runs, unlike roomUsersNames, which starts as an empty list.
    /// </summary>
    public static List<OfflineInvite> playerInvites;

    public static bool hasDoneAutoLogin;
    public static bool tryLaterToSetOneSignalId;
    public static bool isPlayingAgain;
    public static List<string> roomUsersNames = new List<string>();
    public static bool inviteDontLeaveRoom;
    public static string invitedRoomName = string.Empty;

    // Só pode ser o herói quem tem giroscópio
    public static bool CanBeMaster { get { return SystemInfo.supportsGyroscope; } }

    // isEmailLogin: login com apelido/e-mail e senha, que não usa a conta Facebook
    public static void SetConfigData(Usuario.UsuarioGlobalLogin login, bool isEmailLogin = false)
    {
        playerId = login.Jogador.Id;
        playerIdGlobalGames = login.Jogador.IdGlobalGames;
        playerIdLandeLio = login.Jogador.IdLandeLio;
        playerNickname = login.Jogador.Apelido;
        playerEmail = login.Jogador.Email;
        playerAvatarUrl = login.Jogador.Avatar;
        playerIsGuest = login.Jogador.Convidado;
        playerInvites = login.Convites;
        playerToken = login.Token;
        // Both tokens take the same login.Token, and only this one is also written to PlayerPrefs
        // on the next line.
        playerTokenGlobalGames = login.Token;
        PlayerPrefs.SetString("playertokenglobalgames", login.Token);

        // Only an email login clears the Facebook token, in memory and in PlayerPrefs. Other
        // logins keep what was set before, such as the value LoginController.OnAutoLogin restores
        // just before calling this method.
        if (isEmailLogin)
        {
            playerTokenFacebook = string.Empty;
            StorageManager.instance.SetPlayerTokenFacebook(string.Empty);
        }
    }
}
