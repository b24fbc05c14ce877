/*
 * Runs the end-of-match screen of a multiplayer game. Start reads the final score from the last
 * joined SmartFox room, logs it, stops the webcam, fills a scrolling list with the match
 * screenshots and loads a ranking. The two ranking tabs fetch JSON through ServerManager,
 * deserialize it with Json.NET and fill the player's own snippet. The room owner can start another
 * round, passing the other players' names to the Room scene through Globals, while everyone else
 * only gets a quit button. Guests can ask for their activation email again.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Core;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Sfs2X.Requests;
using Sfs2X.Entities;

using Newtonsoft.Json;
using System;

public class EndGameController : MonoBehaviour
{
  /// <summary>
  /// Found in Start; every other method uses it, so none of them work before Start has run.
  /// </summary>
  private Evrivo.EvrivoSFS SERVER;
  public Text scoreText;
  /// <summary>
  /// Filled only for the room owner, so OnClickPlayAgain sends an empty name list for anyone else.
  /// </summary>
  private List<Sfs2X.Entities.User> roomUserList = new List<Sfs2X.Entities.User>();
  public Transform content;
  public GameObject miniWaiting;
  public GameObject fotoPrefab;
  public VerticalLayoutGroup verticalLayout;

  public List<Sprite> screenshots = new List<Sprite>();

  public Button btGeneralOn;
  public Button btGeneralOff;
  public Button btFriendsOn;
  public Button btFriendsOff;
  public SnippetPlayerRanking playerSnippetYou;
  private int screenshotIndex;

  public Button buttonPlayAgain;
  public Button buttonQuit;
  public Button buttonQuitSlave;
  public GameObject textEmptyPlayer;
	public GameObject textGuestPlayer;

  // Start is called before the first frame update
  void Start()
  {
    SERVER = FindObjectOfType<Evrivo.EvrivoSFS>();
    // The final score is taken from the room variable "score", not counted on the client.
    int score = SERVER.sfs.LastJoinedRoom.GetVariable("score").GetIntValue();
    scoreText.text = score + " <size=60>pontos</size>";
    Analytics.Event(Analytics.Events.MatchFinished, score.ToString());
    WebCamService.StopWebCam();
    miniWaiting.SetActive(true);
    // The screenshots arrive in a callback; each sprite becomes one thumbnail under content, and
    // the spinner is hidden once all are added.
    ScreenshotManager.GetScreenshots(SERVER.sfs.LastJoinedRoom.Name, delegate (List<Sprite> sprites) {
      screenshots = sprites;
      foreach (Sprite sprite in screenshots)
      {
        GameObject foto = Instantiate(fotoPrefab, content);
        foto.GetComponent<Image>().sprite = sprite;
      }
      miniWaiting.SetActive(false);

      //Gambiarra para dar refresh
      if(screenshots.Count <= 0){
        // With no screenshots, the ancestor three levels above content is hidden and the layout's
        // top padding becomes 150 to fill the gap.
        content.parent.parent.parent.gameObject.SetActive(false);
        verticalLayout.padding.top = 150;
      }
    });

    btGeneralOn.gameObject.SetActive(true);
    btGeneralOff.gameObject.SetActive(false);
    btFriendsOff.gameObject.SetActive(true);
    btFriendsOn.gameObject.SetActive(false);

    // Loads the general ranking at once, which also plays a click sound on entering the screen.
    this.OnClickGeneral();

    // Only the player whose nickname matches the room's "owner" variable gets play-again and quit;
    // others get the other quit button.
    if (SERVER.GetStringRV("owner") == Globals.playerNickname)
    {
      buttonPlayAgain.gameObject.SetActive(true);
      buttonQuit.gameObject.SetActive(true);
      buttonQuitSlave.gameObject.SetActive(false);

      roomUserList = SERVER.sfs.LastJoinedRoom.UserList;
    }
    else
    {
      buttonPlayAgain.gameObject.SetActive(false);
      buttonQuit.gameObject.SetActive(false);
      buttonQuitSlave.gameObject.SetActive(true);
    }

    // The rate counter goes up by one each time this screen opens.
    StorageManager.instance.SetRateCounter(StorageManager.instance.GetRateCounter() + 1);
  }

  public void OnClickQuit()
  {
    AudioManager.PlayClick();
    // The leave request is sent before the Menu scene loads.
    SERVER.sfs.Send(new LeaveRoomRequest(SERVER.sfs.LastJoinedRoom));
    SceneManager.LoadScene("Menu");
  }

  public void OnClickGeneral()
  {
    AudioManager.PlayClick();
    btGeneralOn.gameObject.SetActive(true);
    btGeneralOff.gameObject.SetActive(false);
    btFriendsOff.gameObject.SetActive(true);
    btFriendsOn.gameObject.SetActive(false);

    ServerManager.Instance.GetRanking(Globals.playerId, delegate (String response) {
      Ranking myResult = null;

      // The player's own entry is dropped when its Posicao is 0; every other user's entry is kept
      // as sent.
      Ranking.RankingSemanal output = JsonConvert.DeserializeObject<Ranking.RankingSemanal>(response);
      List<Ranking> filteredList = new List<Ranking>();
      for(int i = 0; i < output.ListaRanking.Count; i++)
      {
        if(output.ListaRanking[i].IdUsuario == Globals.playerId)
        {
          if(output.ListaRanking[i].Posicao != 0)
          {
            filteredList.Add(output.ListaRanking[i]);
          }
        }
        else
        {
          filteredList.Add(output.ListaRanking[i]);
        }
      }

      for(int i = 0; i < filteredList.Count; i++)
      {
        // If several entries match, the last one wins; guests never get a result here.
        if(filteredList[i].IdUsuario == Globals.playerId && !Globals.playerIsGuest)
        {
          myResult = filteredList[i];
        }
      }

      // Guests see the guest text with only their nickname, and their position and points are
      // hidden.
      if(Globals.playerIsGuest){
        textEmptyPlayer.SetActive(false);
        textGuestPlayer.SetActive(true);
        playerSnippetYou.textName.text = Globals.playerNickname;
        playerSnippetYou.textPosition.gameObject.SetActive(false);
        playerSnippetYou.textPoints.gameObject.SetActive(false);
      }
      else if(myResult != null){
        playerSnippetYou.Configure(myResult);
      }
    }, "ranking");
  }

  public void OnClickFilterFriends()
  {
    AudioManager.PlayClick();
    btGeneralOn.gameObject.SetActive(false);
    btGeneralOff.gameObject.SetActive(true);
    btFriendsOff.gameObject.SetActive(false);
    btFriendsOn.gameObject.SetActive(true);

    // Same handling as OnClickGeneral, but with the friends ranking request and no extra "ranking"
    // argument.
    ServerManager.Instance.GetRankingFriends(Globals.playerId, delegate (String response) {
      Ranking myResult = null;

      Ranking.RankingSemanal output = JsonConvert.DeserializeObject<Ranking.RankingSemanal>(response);
      List<Ranking> filteredList = new List<Ranking>();
      for(int i = 0; i < output.ListaRanking.Count; i++)
      {
        if(output.ListaRanking[i].IdUsuario == Globals.playerId)
        {
          if(output.ListaRanking[i].Posicao != 0)
          {
            filteredList.Add(output.ListaRanking[i]);
          }
        }
        else
        {
          filteredList.Add(output.ListaRanking[i]);
        }
      }

      for(int i = 0; i < filteredList.Count; i++)
      {
        if(filteredList[i].IdUsuario == Globals.playerId && !Globals.playerIsGuest)
        {
          myResult = filteredList[i];
        }
      }

      if(Globals.playerIsGuest){
        textEmptyPlayer.SetActive(false);
        textGuestPlayer.SetActive(true);
        playerSnippetYou.textName.text = Globals.playerNickname;
        playerSnippetYou.textPosition.gameObject.SetActive(false);
        playerSnippetYou.textPoints.gameObject.SetActive(false);
      }
      else if(myResult != null){
        playerSnippetYou.Configure(myResult);
      }
    });
  }

  public void OnClickPlayAgain()
  {
    AudioManager.PlayClick();
    // The Room scene reads these globals; the owner's own name is left out of the list.
    Globals.isPlayingAgain = true;
    Globals.roomUsersNames = new List<string>();

    for(int i = 0; i < roomUserList.Count; i++)
    {
      if(roomUserList[i].Name != Globals.playerNickname)
      {
        Globals.roomUsersNames.Add(roomUserList[i].Name);
      }
    }

    SceneManager.LoadScene("Room");
  }

  public void OnClickYourself()
  {
    // Only guests react; registered players' clicks do nothing.
    if (Globals.playerIsGuest)
    {
        AudioManager.PlayClick();
        var popup = PopupManager.instance.OpenPopup("PopupMessage");
        popup.GetComponent<PopupMessage>().Configure(
            "ATIVAÇÃO",
            "DESEJA REENVIAR O E-MAIL DE ATIVAÇÃO DO CADASTRO?",
             delegate () {
                ServerManager.Instance.ResendSignupEmail(delegate (string response) {
                    // The server reply is read as a JSON boolean saying whether the email was
                    // resent; anything else, or no answer, is an error.
                    if (bool.TryParse(response, out bool resent) && resent) {
                        var popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                        popupMessage.GetComponent<PopupMessage>().Configure("EMAIL", "O e-mail foi reenviado.", delegate () {
                            PopupManager.instance.ClosePopup(false);
                        }, "OK");
                    }
                    else
                    {
                        var popupMessage = PopupManager.instance.OpenPopup("PopupMessage");
                        popupMessage.GetComponent<PopupMessage>().Configure("ERRO", "Houve um erro na hora de reenviar seu cadastro. Por favor, tente novamente mais tarde", delegate () {
                            PopupManager.instance.ClosePopup(false);
                        }, "OK");
                    }
                });
                // The confirmation popup closes right after the request is sent, so the reply
                // opens its own popup later.
                PopupManager.instance.ClosePopup(false);
            }, delegate () {
                PopupManager.instance.ClosePopup(false);
            }, "SIM", "NÃO"
        );
    }
  }
}
