// Stand-in for the game's web API: the controllers, each computing its answer from the request and the store (caller holds Store.Sync).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

static class Controllers
{
    const string BadLogin = "Apelido, e-mail ou senha inválidos";

    public static object Answer(string controller, JToken b, Account me)
    {
        switch (controller)
        {
            case "login":
                {
                    string name = (string)b["Apelido"];
                    var a = Store.ByNickname(name) ?? Store.ByEmail(name);
                    if (a == null) return Fail(BadLogin);
                    if (a.FacebookMade && a.Password == null) return new { Sucesso = true, ContaFacebook = true, Jogador = User(a) };
                    return a.Password == (string)b["Senha"] ? Login(a) : Fail(BadLogin);
                }
            case "loginfb":
                {
                    string fbId = Store.FacebookIdOf((string)b["FBAccessToken"]);
                    if (fbId == null) return "OAuthException: Invalid OAuth access token.";
                    var a = Store.ByFacebookId(fbId);
                    return a == null ? Fail("Conta do Facebook sem cadastro") : Login(a);
                }
            case "logintoken":
            case "token":
                {
                    var a = Store.ByToken((string)(controller == "token" ? b["AccessToken"] : b["Token"]));
                    return a == null ? Fail("Sessão expirada, entre novamente") : Login(a);
                }
            case "cadastro":
                {
                    string nick = (string)b["Apelido"], email = ((string)b["Email"] ?? "").Trim(), password = (string)b["Senha"];
                    string error = NickError(nick);
                    if (error != null) return Fail(error);
                    if (!email.Contains("@") || email.Contains("\"") || email.Contains("\\")) return Fail("E-mail inválido");
                    if (password == null || password.Length < 6) return Fail("A senha deve ter 6 ou mais caracteres");
                    var old = Store.ByEmail(email);
                    if (old != null && old.FacebookMade) return new { Sucesso = true, ContaFacebook = true, Jogador = User(old) };
                    if (old != null) return Fail("E-mail já cadastrado");
                    var a = Store.Create(nick, email, password);
                    a.Guest = true;   // the activation e-mail is on its way; a guest plays meanwhile
                    return new { Sucesso = true, AtivacaoPendente = true, Token = a.Token, Jogador = User(a) };
                }
            case "cadastrofb":
                {
                    string nick = (string)b["Apelido"], fbId = Store.FacebookIdOf((string)b["FBAccessToken"]);
                    if (fbId == null) return Fail("Sessão do Facebook inválida");
                    if (Store.ByFacebookId(fbId) != null) return Fail("Esta conta do Facebook já está vinculada a outro jogador");
                    string error = NickError(nick);
                    if (error != null) return Fail(error);
                    var a = Store.Create(nick, fbId + "@facebook.example", null);
                    a.FacebookMade = true;
                    a.FacebookId = fbId;
                    a.Avatar = "http://graph.facebook.example/" + fbId + "/picture";
                    return Login(a);
                }
            case "alterarsenha":
                {
                    var a = Store.ByEmail((string)b["Email"]);
                    return a == null ? Fail("E-mail não cadastrado")
                        : new { Sucesso = true, Mensagem = "Enviamos para " + a.Email + " as instruções para criar uma nova senha" };
                }
            case "resendsignupemail":
                {
                    var a = Store.ByEmail((string)b);
                    return a != null && (a.Guest || a.ActivationPending);
                }
            case "userdata": return User(Store.ById((int)b["Id"]));
            case "userdetails": return User(Store.ByIdGlobal((int)b["id"]));
            case "buscausuario":
                {
                    string q = ((string)b ?? "").Trim();
                    var found = Store.Accounts.Where(a => a != me && !a.ActivationPending && q.Length > 0
                        && a.Nickname.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).Take(20).Select(User).ToList();
                    return found.Count > 0 ? found : null;
                }
            case "getfacebookfriends":
                {
                    var ids = b.Values<string>().ToList();
                    return Store.Accounts.Where(a => a != me && a.FacebookId != null && ids.Contains(a.FacebookId)).Select(User).ToList();
                }
            case "ranking": return Ranking(Store.ById((int)b["IdUsuario"]), Store.Accounts);
            case "rankingfriends":
                {
                    var a = Store.ById((int)b["IdUsuario"]);
                    var pool = a == null ? new List<Account>() : a.Buddies.Select(Store.ByIdGlobal).Where(x => x != null).Append(a);
                    return Ranking(a, pool);
                }
            case "setofflineinvite":
                {
                    var i = b.ToObject<Invite>();
                    foreach (var old in Store.Invites.Where(x => x.idUser == i.idUser && x.idUserInvited == i.idUserInvited && x.roomName == i.roomName))
                        old.Active = false;
                    i.id = Store.Invites.Count + 1;
                    i.Active = true;
                    Store.Invites.Add(i);
                    return "";
                }
            case "deactivateofflineinvite":
                {
                    var i = Store.Invites.FirstOrDefault(x => x.id == (int)b["id"]);
                    if (i == null) return "Convite não encontrado";
                    i.Active = false;
                    return "";
                }
            case "saveonesignalid":
                {
                    var a = Store.ById((int)b["idUsuario"]);
                    if (a != null) a.OneSignalId = (string)b["idOneSignal"];
                    return new { idOneSignal = a?.OneSignalId, idUsuario = a?.Id ?? 0 };
                }
            case "registercode":
                {
                    string code = ((string)b["code"] ?? "").Trim().ToUpperInvariant();
                    if (code.Length == 0 || Store.Codes.Any(c => c.Code == code)) return false;
                    Store.Codes.Add(new PromoCode { Code = code, Message = "Código " + code + " resgatado!" });
                    return true;
                }
            case "redeemcode":
                {
                    string code = (string)b["code"];
                    bool ok = Store.RedeemCode(Store.ById((int)b["idUser"]), code, out string message);
                    return new { success = ok, message, code };
                }
            case "getcode":
                {
                    var c = Store.Codes.FirstOrDefault(x => string.Equals(x.Code, ((string)b ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
                    return c == null ? null : new { code = c.Code, c.Uses };
                }
        }
        return new WebApi.NotFound();
    }

    static object Fail(string message) => new { Sucesso = false, Mensagem = message };

    static object Login(Account a)
    {
        if (a.ActivationPending) return new { Sucesso = true, AtivacaoPendente = true, Jogador = User(a) };
        var invites = Store.Invites.Where(i => i.Active && i.idUserInvited == a.IdGlobal)
            .Select(i => new { i.id, i.idUser, i.nameUser, i.idUserInvited, i.nameUserInvited, i.roomName }).ToList();
        return new { Sucesso = true, Mensagem = "", Token = a.Token, Jogador = User(a), Convites = invites };
    }

    static object User(Account a) => a == null ? null : new
    {
        a.Id, IdGlobalGames = a.IdGlobal, IdLandeLio = a.IdGlobal, Apelido = a.Nickname, a.Email, Avatar = a.Avatar ?? "", Convidado = a.Guest
    };

    static string NickError(string nick)
    {
        if (Store.ByNickname(nick ?? "") != null) return "Este apelido já está cadastrado";
        if (string.IsNullOrEmpty(nick) || nick.Length < 3 || nick.Length > 20)
            return "Nome inválido: use de 3 a 20 caracteres";
        return null;
    }

    static object Ranking(Account me, IEnumerable<Account> pool)
    {
        var ranked = pool.Where(a => !a.Guest && !a.ActivationPending && a.WeeklyPoints > 0)
            .OrderByDescending(a => a.WeeklyPoints).ThenBy(a => a.Nickname, StringComparer.OrdinalIgnoreCase).ToList();
        var rows = ranked.Take(50).ToList();
        if (me != null && ranked.IndexOf(me) >= 50) rows.Add(me);
        var now = DateTime.UtcNow;
        var end = now.Date.AddDays(((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7);
        if (end <= now) end = end.AddDays(7);
        return new
        {
            ListaRanking = rows.Select(a => new
            {
                IdUsuario = a.Id, IdGlobalGames = a.IdGlobal, Apelido = a.Nickname, Foto = a.Avatar ?? "", Pontos = a.WeeklyPoints, Posicao = ranked.IndexOf(a) + 1
            }),
            TempoFim = (long)(end - now).TotalMinutes
        };
    }
}
