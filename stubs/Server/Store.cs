// Stand-in for the game's back-end database: one in-memory store seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class Account
{
    public int Id;            // the web API's user id
    public int IdGlobal;      // the game-wide id (user/buddy variable idGlobal / $idGlobal; also the web API's IdLandeLio)
    public string Nickname, Email, Password, Avatar, FacebookId, Token, OneSignalId;
    public bool Guest, ActivationPending, FacebookMade;
    public int WeeklyPoints;
    public List<int> Buddies = new List<int>();   // IdGlobal of the accepted buddies (kept by the game server)
}

public class Invite
{
    public int id, idUser, idUserInvited;
    public string nameUser, nameUserInvited, roomName;
    public bool Active = true;
}

public class PromoCode
{
    public string Code, Message;
    public int Points, Uses = -1;   // Uses: redemptions left, -1 = no limit
    public List<int> UsedBy = new List<int>();
}

public partial class Store
{
    public static readonly object Sync = new object();
    /// <summary>
    /// These lists are held in memory only, and each Load replaces them. Sign-ups, buddies,
    /// requests, code redemptions and points therefore last only as long as the process, unlike a
    /// database.
    /// </summary>
    public static List<Account> Accounts = new List<Account>();
    public static List<Invite> Invites = new List<Invite>();
    public static List<PromoCode> Codes = new List<PromoCode>();
    static Dictionary<string, string> facebookIds;

    public static void Load(string path)
    {
        lock (Sync)
        {
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));
            Accounts = seed.accounts;
            Codes = seed.codes;
            Invites = new List<Invite>();
            facebookIds = null;
        }
    }

    public static Account ByToken(string token)
    {
        lock (Sync) return Accounts.FirstOrDefault(a => a.Token != null && a.Token == token);
    }

    public static Account ByIdGlobal(int id)
    {
        lock (Sync) return Accounts.FirstOrDefault(a => a.IdGlobal == id);
    }

    public static Account ByNickname(string nick)
    {
        lock (Sync) return Accounts.FirstOrDefault(a => string.Equals(a.Nickname, nick, StringComparison.OrdinalIgnoreCase));
    }

    public static Account ById(int id)
    {
        lock (Sync) return Accounts.FirstOrDefault(a => a.Id == id);
    }

    public static Account ByEmail(string email)
    {
        lock (Sync) return Accounts.FirstOrDefault(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    public static Account ByFacebookId(string fbId)
    {
        lock (Sync) return fbId == null ? null : Accounts.FirstOrDefault(a => a.FacebookId == fbId);
    }

    public static Account Create(string nickname, string email, string password)
    {
        lock (Sync)
        {
            var a = new Account
            {
                Id = Accounts.Max(x => x.Id) + 1, IdGlobal = Accounts.Max(x => x.IdGlobal) + 1,
                Nickname = nickname, Email = email, Password = password, Token = NewToken(), Avatar = string.Empty
            };
            Accounts.Add(a);
            return a;
        }
    }

    public static string NewToken() => Guid.NewGuid().ToString("N");

    // The Facebook account id whose token this is, from facebook.json (the sign-in stand-in's accounts).
    public static string FacebookIdOf(string token)
    {
        lock (Sync)
        {
            if (facebookIds == null)
            {
                facebookIds = new Dictionary<string, string>();
                string path = Path.Combine(AppContext.BaseDirectory, "facebook.json");
                if (File.Exists(path))
                    foreach (var fb in JArray.Parse(File.ReadAllText(path)))
                        facebookIds[(string)fb["token"]] = (string)fb["id"];
            }
            return token != null && facebookIds.TryGetValue(token, out string id) ? id : null;
        }
    }

    // Shared by the web API's RedeemCode and the game server's "code" command.
    public static bool RedeemCode(Account a, string code, out string message)
    {
        lock (Sync)
        {
            var c = Codes.FirstOrDefault(x => string.Equals(x.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (a == null) message = "Jogador não encontrado";
            else if (a.Guest || a.ActivationPending) message = "Você precisa ativar o seu cadastro antes de usar códigos";
            else if (c == null) message = "Código inválido";
            else if (c.UsedBy.Contains(a.Id)) message = "Você já usou este código";
            else if (c.Uses == 0) message = "Este código já se esgotou";
            else
            {
                c.UsedBy.Add(a.Id);
                if (c.Uses > 0) c.Uses--;
                a.WeeklyPoints += c.Points;
                message = c.Message;
                return true;
            }
            return false;
        }
    }

    class Seed
    {
        public List<Account> accounts = new List<Account>();
        public List<PromoCode> codes = new List<PromoCode>();
    }
}
