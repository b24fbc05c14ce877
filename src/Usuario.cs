/*
 * Holds user data: credentials, a token and a platform whose only value is WEB, the player record,
 * and the login reply. LoginController accepts that reply only when Sucesso is set and
 * AtivacaoPendente is not, then hands it to Globals.SetConfigData.
 */
using System.Collections.Generic;

public enum Plataforma { WEB }

public class Usuario
{
    public string Apelido;
    public string Email;
    public string Senha;
    public string FBAccessToken;
    public string Token;
    public Plataforma plataforma;
    public string versao;

    public class UserData
    {
        public int Id;
        public int IdGlobalGames;
        public int IdLandeLio;
        public string Apelido;
        public string Email;
        public string Avatar;
        public bool Convidado;
    }

    public class UsuarioGlobalLogin
    {
        public bool Sucesso;
        public string Mensagem;
        public bool ContaFacebook;
        public bool AtivacaoPendente;
        public string Token;
        public UserData Jogador;
        public List<OfflineInvite> Convites;
    }

    public class UsuarioToken
    {
        public string AccessToken;
    }
}
