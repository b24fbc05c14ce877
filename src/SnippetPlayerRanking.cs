/*
 * Shows one ranking row: the position with an ordinal mark, the nickname, the points, and an
 * avatar loaded from a URL, or the default sprite when the URL is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnippetPlayerRanking : MonoBehaviour
{
    public Image background;
    public Text textPosition;
    public Text textName;
    public Text textPoints;
    public Image imageAvatar;

    public Sprite spriteDefaultAvatar;

    private int idGlobal;

    public void Configure(Ranking rank)
    {
        textPosition.text = rank.Posicao + "º";
        textName.text = rank.Apelido;
        textPoints.text = rank.Pontos + " PONTOS";
        idGlobal = rank.IdGlobalGames;

        UpdateAvatar(rank.Foto);
    }

    public void ChangeBackgroundColor(Color newColor)
    {
        background.color = newColor;
    }

    public void UpdateAvatar(string foto)
    {
        if (string.IsNullOrEmpty(foto))
        {
            imageAvatar.sprite = spriteDefaultAvatar;
        }
        else
        {
            // The download finishes later; Unity's bool conversion of imageAvatar is false once
            // the row is destroyed, so the sprite is not set on a destroyed object.
            ServerManager.Instance.GetPictureFromUrl(foto, (pic) =>
            {
                if (imageAvatar)
                    imageAvatar.sprite = pic;
            });
        }
    }
}
