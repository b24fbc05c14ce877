/*
 * Shows the weekly ranking in two tabs, general and friends, with a countdown title and a fixed
 * row for the local player. Each tab click clears the scroll content and asks the server manager
 * for that list. Its callback restarts the countdown from the server's minutes left, adds one row
 * per entry and sets up the player's fixed row for the guest, unranked or ranked case.
 * showingGeneral keeps the active tab from reloading, and rankingRequest drops answers overtaken
 * by a later click. Guests can also ask for their signup email to be sent again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ScreenRanking : MonoBehaviour {
    public Text textTitle;
    public GameObject textEmpty;
    public GameObject textEmptyPlayer;
    public GameObject textGuestPlayer;
    public GameObject prefabSnippetPlayerRanking;
    public Transform scrollviewContent;
    /// <summary>
    /// Minutes left as sent by the server; each UpdateTime tick shows this value minus the ticks
    /// counted so far.
    /// </summary>
    long timeUntilEnd;
    public SnippetPlayerRanking playerSnippetYou;
    public Button btGeneralOn, btGeneralOff, btFriendsOn, btFriendsOff;
    /// <summary>
    /// False until the first load, so Start's call goes through; afterwards each tab handler
    /// returns early when its own tab is already the active one.
    /// </summary>
    bool showingGeneral;
    /// <summary>
    /// Counts the ranking requests; an answer that a later tab click has overtaken is dropped.
    /// </summary>
    int rankingRequest;

    void Start() {
        // Start reuses the general tab handler, so opening the screen plays the click sound and
        // loads the general list.
        OnClickGeneral();
        btGeneralOn.gameObject.SetActive(true);
        btGeneralOff.gameObject.SetActive(false);
        btFriendsOff.gameObject.SetActive(true);
        btFriendsOn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts down one minute per tick from timeUntilEnd and stops at zero. Each ranking load
    /// stops the copy before it and starts another.
    /// </summary>
    IEnumerator UpdateTime() {
        int counter = 0;
        while (true) {
            // counter is the number of minutes already shown; the first pass shows timeUntilEnd
            // unchanged.
            long totalMinutes = timeUntilEnd - counter;
            // At zero the loop ends without writing the title again, so the last text shown stays.
            if (totalMinutes <= 0) {
                totalMinutes = 0;
                break;
            }

            // Worked example: 1500 minutes gives days 1500/60/24 = 1, hours (1500 − 1440)/60 = 1
            // and minutes 1500 − 60 − 1440 = 0, shown as "FALTAM 1 DIAS 1h 0MIN"; 90 minutes gives
            // "FALTAM 1h 30MIN" since days is 0. The divisions are integer divisions on long
            // before FloorToInt.
            int days = Mathf.FloorToInt(totalMinutes / 60 / 24);
            int hours = Mathf.FloorToInt((totalMinutes - (days * 24 * 60)) / 60);
            int minutes = Mathf.FloorToInt(totalMinutes - (hours * 60) - (days * 60 * 24));

            string text = "FALTAM ";
            if (days > 0) {
                text += days + " DIAS ";
            }
            text += hours + "h ";
            text += minutes + "MIN";
            textTitle.text = text;
            counter++;

            yield return new WaitForSeconds(60f);
        }
    }

    public void ClearRanking() {
        // Destroy takes effect at the end of the frame, so childCount stays the same during the
        // loop and every child is reached.
        for (int i = 0; i < scrollviewContent.childCount; i++) {
            Destroy(scrollviewContent.GetChild(i).gameObject);
        }
    }

    public void OnClickBack() {
        AudioManager.PlayClick();
        MenuController.Instance.ChangeScreen("ScreenMainMenu", true);
    }

    public void OnClickGeneral() {
        if (showingGeneral) {
            return;
        }

        AudioManager.PlayClick();
        btGeneralOn.gameObject.SetActive(true);
        btGeneralOff.gameObject.SetActive(false);
        btFriendsOff.gameObject.SetActive(true);
        btFriendsOn.gameObject.SetActive(false);
        ClearRanking();

        // Example: general sends request 1, then a friends click sends 2; if answer 1 arrives
        // after that, 1 != 2 and it is ignored, so only the latest tab fills the list.
        int request = ++rankingRequest;
        ServerManager.Instance.GetRanking(Globals.playerId, (string response) => {
            if (request != rankingRequest)
                return;
            Ranking rankingYou = null;
            Ranking.RankingSemanal ranking = JsonConvert.DeserializeObject<Ranking.RankingSemanal>(response);
            // The server sends the minutes left, which no time zone changes.
            timeUntilEnd = ranking.TempoFim;
            StopAllCoroutines();
            StartCoroutine(UpdateTime());

            // An empty list still sets up the player's fixed row: name only for guests, name and
            // avatar for registered players, with position and points hidden either way.
            if (ranking.ListaRanking.Count == 0) {
                textEmpty.SetActive(true);
                if (Globals.playerIsGuest) {
                    textEmptyPlayer.SetActive(false);
                    textGuestPlayer.SetActive(true);

                    playerSnippetYou.textName.text = Globals.playerNickname; 
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                } else {
                    textEmptyPlayer.SetActive(true);
                    textGuestPlayer.SetActive(false);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.UpdateAvatar(Globals.playerAvatarUrl);
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                }
            } else {
                textEmpty.SetActive(false);
                // Keeps every other player's entry and drops the player's own entry only when its
                // Posicao is 0; an own entry at position 0 is removed, rankingYou stays null and
                // the fixed row shows the unranked state.
                List<Ranking> filteredList = new List<Ranking>();
                for (int i = 0; i < ranking.ListaRanking.Count; i++) {
                    if (ranking.ListaRanking[i].IdUsuario != Globals.playerId) {
                        filteredList.Add(ranking.ListaRanking[i]);
                        continue;
                    }
                    if (ranking.ListaRanking[i].Posicao == 0) {
                        continue;
                    }
                    filteredList.Add(ranking.ListaRanking[i]);
                }
                for (int i = 0; i < filteredList.Count; i++) {
                    // The own entry is remembered for the fixed row; guests get no list row for
                    // it, and registered players get one unless it is the 50th entry (index 49)
                    // and also the last, in which case it appears only in the fixed row.
                    if (filteredList[i].IdUsuario == Globals.playerId) {
                        rankingYou = filteredList[i];
                        if (!Globals.playerIsGuest) {
                            if (i == filteredList.Count - 1 && i == 49) {
                                continue;
                            }
                            GameObject go = Instantiate(prefabSnippetPlayerRanking, scrollviewContent);
                            go.GetComponent<SnippetPlayerRanking>().Configure(filteredList[i]);
                            go.transform.localScale = Vector3.one;                            
                        }
                    } else {
                        GameObject go = Instantiate(prefabSnippetPlayerRanking, scrollviewContent);
                        go.GetComponent<SnippetPlayerRanking>().Configure(filteredList[i]);
                        go.transform.localScale = Vector3.one;
                    }
                }

                // The fixed row has three cases: guests see the guest text with name only, ranked
                // players get the row configured from their entry, and everyone else sees the
                // unranked text with name and avatar.
                if (Globals.playerIsGuest) {
                    textEmptyPlayer.SetActive(false);
                    textGuestPlayer.SetActive(true);

                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                } else if (rankingYou != null) {
                    playerSnippetYou.Configure(rankingYou);
                    textEmptyPlayer.SetActive(false);
                    textGuestPlayer.SetActive(false);
                } else {
                    textEmptyPlayer.SetActive(true);
                    textGuestPlayer.SetActive(false);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.UpdateAvatar(Globals.playerAvatarUrl);
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                }
            }
        }, "ranking");
        // Set as soon as the request is sent, so a second click on this tab while the answer is
        // pending is ignored too.
        showingGeneral = true;
    }

    public void OnClickFilterFriends() {
        // The friends tab opens only while the general tab is active; Start ensures that by
        // loading the general list first.
        if (!showingGeneral) {
            return;
        }
        AudioManager.PlayClick();
        btGeneralOn.gameObject.SetActive(false);
        btGeneralOff.gameObject.SetActive(true);
        btFriendsOff.gameObject.SetActive(false);
        btFriendsOn.gameObject.SetActive(true);
        ClearRanking();

        // Same handling as the general list.
        int request = ++rankingRequest;
        ServerManager.Instance.GetRankingFriends(Globals.playerId, (string response) => {
            if (request != rankingRequest)
                return;
            Ranking rankingYou = null;
            Ranking.RankingSemanal ranking = JsonConvert.DeserializeObject<Ranking.RankingSemanal>(response);
            timeUntilEnd = ranking.TempoFim;
            StopAllCoroutines();
            StartCoroutine(UpdateTime());

            if (ranking.ListaRanking.Count == 0) {
                textEmpty.SetActive(true);
                if (Globals.playerIsGuest) {
                    textEmptyPlayer.SetActive(false);
                    textGuestPlayer.SetActive(true);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                } else {
                    textEmptyPlayer.SetActive(true);
                    textGuestPlayer.SetActive(false);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.UpdateAvatar(Globals.playerAvatarUrl);
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                }
            } else {
                textEmpty.SetActive(false);
                List<Ranking> filteredList = new List<Ranking>();
                for (int i = 0; i < ranking.ListaRanking.Count; i++) {
                    if (ranking.ListaRanking[i].IdUsuario != Globals.playerId) {
                        filteredList.Add(ranking.ListaRanking[i]);
                        continue;
                    }
                    if (ranking.ListaRanking[i].Posicao == 0) {
                        continue;
                    }
                    filteredList.Add(ranking.ListaRanking[i]);
                }
                for (int i = 0; i < filteredList.Count; i++) {
                    if (filteredList[i].IdUsuario == Globals.playerId) {
                        rankingYou = filteredList[i];
                        if (!Globals.playerIsGuest) {
                            if (i == filteredList.Count - 1 && i == 49) {
                                continue;
                            }
                            GameObject go = Instantiate(prefabSnippetPlayerRanking, scrollviewContent);
                            go.GetComponent<SnippetPlayerRanking>().Configure(filteredList[i]);
                            go.transform.localScale = Vector3.one;
                        }
                    } else {
                        GameObject go = Instantiate(prefabSnippetPlayerRanking, scrollviewContent);
                        go.GetComponent<SnippetPlayerRanking>().Configure(filteredList[i]);
                        go.transform.localScale = Vector3.one;
                    }
                }

                if (Globals.playerIsGuest) {
                    textEmptyPlayer.SetActive(false);
                    textGuestPlayer.SetActive(true);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                } else if (rankingYou != null) {
                    playerSnippetYou.Configure(rankingYou);
                    textEmptyPlayer.SetActive(false);
                } else {
                    textEmptyPlayer.SetActive(true);
                    playerSnippetYou.textName.text = Globals.playerNickname;
                    playerSnippetYou.UpdateAvatar(Globals.playerAvatarUrl);
                    playerSnippetYou.textPosition.gameObject.SetActive(false);
                    playerSnippetYou.textPoints.gameObject.SetActive(false);
                }
            }
        });
        // Marks the friends tab active, so OnClickGeneral will load again and repeat clicks here
        // are ignored.
        showingGeneral = false;
    }

    public void OnClickYourself() {
        // Only guests get the prompt; for registered players the click does nothing, not even the
        // sound.
        if(Globals.playerIsGuest) {
            AudioManager.PlayClick();

            GameObject p = PopupManager.instance.OpenPopup("PopupMessage");
            p.GetComponent<PopupMessage>().Configure("ATIVAÇÃO", "DESEJA REENVIAR O E-MAIL DE ATIVAÇÃO DO CADASTRO?", () => {
                ServerManager.Instance.ResendSignupEmail((string response) => {
                    // The response is a JSON boolean; false, anything else or no answer shows the
                    // error popup.
                    bool success = bool.TryParse(response, out bool resent) && resent;
                    if (success) {
                        GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                        popup.GetComponent<PopupMessage>().Configure("EMAIL", "O e-mail foi reenviado.", () => {
                            PopupManager.instance.ClosePopup(false);
                        }, "OK");
                    } else {
                        GameObject popup = PopupManager.instance.OpenPopup("PopupMessage");
                        popup.GetComponent<PopupMessage>().Configure("ERRO", "Houve um erro na hora de reenviar seu cadastro. Por favor, tente novamente mais tarde", () => {
                            PopupManager.instance.ClosePopup(false);
                        }, "OK");
                    }
                });
                // Closes the confirmation popup right away, before the resend answers; the success
                // or error popup opens later from the callback above.
                PopupManager.instance.ClosePopup(false);
            }, () => {
                PopupManager.instance.ClosePopup(false);
            }, "SIM", "NÃO");
        }
    }
}
