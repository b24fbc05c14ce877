/*
 * Builds the friends screen from the server component's buddy list and invite maps in three
 * containers: received invites, Facebook friends that are neither buddies nor in either invite
 * map, and friends. Start subscribes UpdateFriendList to OnBuddyListUpdate and, when a Facebook
 * token is set, first asks for the user's Facebook friends, filters them through the server in
 * UpdateFacebookFriends and only then redraws; otherwise it redraws at once. Every redraw runs the
 * Configure coroutine, which clears old snippets, creates new ones and fixes visibility and layout
 * over the next frames. The remaining handlers play a click and switch screens or popups.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Newtonsoft.Json;
using static Usuario;
using DG.Tweening;
using Velvenia;

public class ScreenFriends : MonoBehaviour
{
    public Transform contentPendants;
    public Transform contentFacebook;
    public Transform contentFriends;

    public GameObject prefabFriendSnippet;

    public Text textFriendsOnline;

    public Transform separatorPendingTransform;
    public Transform separatorFriendsTransform;
    public Text nenhumAmigoText;

    [HideInInspector]
    public Evrivo.EvrivoSFS SERVER;

    /// <summary>
    /// Filled by UpdateFacebookFriends and read by Configure to draw the Facebook section.
    /// </summary>
    private List<UserData> facebookFriends = new List<UserData>();

    public GameObject scrollview;

    void Start()
    {
        // SERVER must be found before the subscription and before any redraw, since Configure
        // reads its buddy list and invite maps.
        SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
        // Any later buddy list change redraws the whole screen; OnDestroy removes this handler
        // again.
        SERVER.OnBuddyListUpdate += UpdateFriendList;

        // With a Facebook token, the first redraw waits for the Facebook friend lookup so the
        // Facebook section is filled in the same pass.
        if (Globals.playerTokenFacebook != string.Empty)
        {
            FacebookManager.Instance.GetUserFriends(UpdateFacebookFriends);
        }
        else
        {
            UpdateFriendList();
        }
    }

    void OnDestroy()
    {
        SERVER.OnBuddyListUpdate -= UpdateFriendList;
    }

    /// <summary>
    /// Sends the Facebook ids of the given friends to the server and keeps each returned user that
    /// is not already a buddy, a received invite or a sent invite. Every path, including an empty
    /// list, a null response or an exception, ends in UpdateFriendList, so the screen is redrawn
    /// either way.
    /// </summary>
    public void UpdateFacebookFriends(List<FacebookFriend> friends)
    {
        if (friends != null && friends.Count > 0)
        {
            List<string> parameters = new List<string>();
            for (int i = 0; i < friends.Count; i++)
            {
                parameters.Add(friends[i].id);
            }
            // The callback runs later; the filtered result is only known inside it.
            ServerManager.Instance.GetFacebookFriends(parameters, (response) =>
            {
                try
                {
                    Debug.Log("response: " + response);
                    if (response != null)
                    {
                        // The response must be a JSON array of UserData; a parse error falls into
                        // the catch below.
                        List<UserData> newFriendList = JsonConvert.DeserializeObject<List<UserData>>(response);

                        for (int i = 0; i < newFriendList.Count; i++)
                        {
                            bool found = false;

                            // A user counts as already added when any buddy's offline variable
                            // $idGlobal equals its IdGlobalGames. Example: a returned user with
                            // IdGlobalGames 42 and a buddy whose $idGlobal is 42 is skipped.
                            for (int j = 0; j < SERVER.BuddyList.Count; j++)
                            {
                                List<Sfs2X.Entities.Variables.BuddyVariable> vars = SERVER.BuddyList[j].GetOfflineVariables();
                                for (int k = 0; k < vars.Count; k++)
                                {
                                    if (vars[k].Name == "$idGlobal" && newFriendList[i].IdGlobalGames == vars[k].GetIntValue())
                                    {
                                        Debug.Log("Já adicionou 1: " + newFriendList[i].Apelido);
                                        found = true;
                                    }
                                }
                            }

                            // Invites are matched by their integer field i against IdGlobalGames,
                            // the same key Configure passes for invite snippets.
                            foreach (ISFSObject item in SERVER.invitesReceived.Values)
                            {
                                if (newFriendList[i].IdGlobalGames == item.GetInt("i"))
                                {
                                    Debug.Log("Já adicionou 2: " + newFriendList[i].Apelido);
                                    found = true;
                                }
                            }

                            foreach (ISFSObject item in SERVER.invitesSent.Values)
                            {
                                if (newFriendList[i].IdGlobalGames == item.GetInt("i"))
                                {
                                    Debug.Log("Já adicionou 3: " + newFriendList[i].Apelido);
                                    found = true;
                                }
                            }

                            if (!found)
                            {
                                facebookFriends.Add(newFriendList[i]);
                            }
                        }
                        UpdateFriendList();
                    }
                    else
                    {
                        UpdateFriendList();
                    }
                }
                catch (System.Exception e)
                {
                    // A failure still redraws, so the friend list appears even without new
                    // Facebook entries.
                    Debug.Log("!!! ERRO !!! ScreenFriends - UpdateFacebookFriends: " + e);
                    UpdateFriendList();
                }
            });
        }
        else
        {
            UpdateFriendList();
        }
    }

    /// <summary>
    /// Rebuilds all three sections from scratch. It runs as a coroutine because Unity destroys
    /// objects at the end of the frame, so child counts and layout are only reliable after the
    /// yields below.
    /// </summary>
    public IEnumerator Configure()
    {
        this.scrollview.SetActive(true);

        // Children whose name contains Separator are kept; each section's separator stays as its
        // one permanent child.
        foreach (Transform t in contentFriends)
        {
            GameObject go = t.gameObject;
            if (!go.name.Contains("Separator"))
            {
                Destroy(go);
            }
        }
        foreach (Transform t in contentFacebook)
        {
            GameObject go = t.gameObject;
            if (!go.name.Contains("Separator"))
            {
                Destroy(go);
            }
        }
        foreach (Transform t in contentPendants)
        {
            GameObject go = t.gameObject;
            if (!go.name.Contains("Separator"))
            {
                Destroy(go);
            }
        }

        // Buddies are split so online ones are instantiated before offline ones in the friends
        // section.
        List<Buddy> onlineFriends = new List<Buddy>();
        List<Buddy> offlineFriends = new List<Buddy>();

        for (int i = 0; i < SERVER.BuddyList.Count; i++)
        {
            if (SERVER.BuddyList[i].IsOnline)
            {
                onlineFriends.Add(SERVER.BuddyList[i]);
            }
            else
            {
                offlineFriends.Add(SERVER.BuddyList[i]);
            }
        }

        // Received invites are drawn from the i, n and a fields of each invite object.
        foreach (ISFSObject item in SERVER.invitesReceived.Values)
        {
            GameObject userSnippet = Instantiate(prefabFriendSnippet, contentPendants);
            userSnippet.GetComponent<SnippetFriend>().Configure(item.GetInt("i"), item.GetUtfString("n"), item.GetUtfString("a"), FriendStatusType.Pending, false);
        }

        for (int i = 0; i < facebookFriends.Count; i++)
        {
            GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFacebook);
            userSnippet.GetComponent<SnippetFriend>().Configure(facebookFriends[i].IdGlobalGames, facebookFriends[i].Apelido, facebookFriends[i].Avatar, FriendStatusType.Facebook, false);
        }

        for (int i = 0; i < onlineFriends.Count; i++)
        {
            GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFriends);
            userSnippet.GetComponent<SnippetFriend>().Configure(onlineFriends[i], FriendStatusType.Online);
        }

        for (int i = 0; i < offlineFriends.Count; i++)
        {
            GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFriends);
            userSnippet.GetComponent<SnippetFriend>().Configure(offlineFriends[i], FriendStatusType.Offline);
        }
        
        // Sent invites also go in the friends section, after offline buddies, and are counted
        // toward the total.
        int counterInvitesSent = 0;
        foreach (ISFSObject item in SERVER.invitesSent.Values)
        {
            counterInvitesSent++;
            GameObject userSnippet = Instantiate(prefabFriendSnippet, contentFriends);
            userSnippet.GetComponent<SnippetFriend>().Configure(item.GetInt("i"), item.GetUtfString("n"), item.GetUtfString("a"), FriendStatusType.WaitingResponse, false);
        }
        

        // Shows online over total, where total adds online, offline and sent invites. Example: 2
        // online, 3 offline and 1 sent invite give AMIGOS: 2/6.
        textFriendsOnline.text = "AMIGOS: " + onlineFriends.Count + "/" + (onlineFriends.Count + counterInvitesSent + offlineFriends.Count);

        // Waits one frame so the Destroy calls above have taken effect before child counts are
        // read.
        yield return null;

        // A child count of 1 means the section holds nothing besides its separator, so it is
        // hidden; otherwise it is shown and a separator transform is moved to the end of its
        // parent.
        if (contentFriends.childCount == 1)
        {
            contentFriends.gameObject.SetActive(false);
        }
        else
        {
            contentFriends.gameObject.SetActive(true);
            separatorFriendsTransform.SetAsLastSibling();
        }

        if (contentFacebook.childCount == 1)
        {
            contentFacebook.gameObject.SetActive(false);
        }
        else
        {
            contentFacebook.gameObject.SetActive(true);
            separatorFriendsTransform.SetAsLastSibling();
        }

        if (contentPendants.childCount == 1)
        {
            contentPendants.gameObject.SetActive(false);
        }
        else
        {
            contentPendants.gameObject.SetActive(true);
            separatorPendingTransform.SetAsLastSibling();
        }
        

        // The empty-state text shows only when all three sections hold just their separator.
        if(contentFriends.childCount == 1 && contentPendants.childCount == 1 && contentFacebook.childCount == 1)
        {
            this.nenhumAmigoText.gameObject.SetActive(true);
        }
        else
        {
            this.nenhumAmigoText.gameObject.SetActive(false);
        }

        // Changing spacing and setting it back one frame later marks the layout groups dirty,
        // forcing them to rebuild with the new children.
        contentFriends.GetComponent<VerticalLayoutGroup>().spacing = 2.1f;
        contentFacebook.GetComponent<VerticalLayoutGroup>().spacing = 2.1f;
        contentPendants.GetComponent<VerticalLayoutGroup>().spacing = 2.1f;
        yield return null;
        contentFriends.GetComponent<VerticalLayoutGroup>().spacing = 2f;
        contentFacebook.GetComponent<VerticalLayoutGroup>().spacing = 2f;
        contentPendants.GetComponent<VerticalLayoutGroup>().spacing = 2f;
    }

    public void UpdateFriendList()
    {
        StartCoroutine(Configure());
    }

    public void OnClickBack()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenMainMenu", true);
    }

    [System.Obsolete]
    public void OnClickSettings()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenSettings", true);
    }

    public void OnClickInviteFriend()
    {
        AudioManager.PlayClick();
        PopupManager.instance.OpenPopup("PopupInviteType");
    }

    public void OnClickByMessage()
    {
        AudioManager.PlayClick();
        NativeShare.ShareText("http://www.invite.example", string.Empty);
        PopupManager.instance.ClosePopup(false);
    }

    public void OnClickByName()
    {
        AudioManager.PlayClick();
        FindObjectOfType<ScreenController>().ChangeScreen("ScreenSearchUser", false);
        PopupManager.instance.ClosePopup(false);
    }
}
