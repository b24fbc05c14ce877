/*
 * Walks the login, signup, Facebook and password-reset screens through console commands, each test
 * starting from a fresh phone through Harness.Start. Results are read three ways: text that
 * AssertShows finds in the show output, fields whose image a screen turns red, and popups that
 * Popup checks and closes with OK. Two tests stop the web API partway through to reach the
 * connection-failure path and restart it in a finally, so later tests find it running.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class LoginTests
{
    /// <summary>
    /// The first active object of the type in the loaded scenes, or null when there is none.
    /// </summary>
    static T On<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>
    /// A screen marks each field it rejects by setting that field's graphic to exactly red.
    /// </summary>
    static void Red(Graphic g) => Assert.Equal(Color.red, g.color);

    // The popup holds the text; OK closes it.
    static void Popup(string text)
    {
        AssertShows(text);
        Do("click PopupMessage.OnClickOk");
        Engine.Wait(0.3f);
    }

    /// <summary>
    /// Checks the nickname the game keeps in Globals as well as the screen, so the menu belongs to
    /// the expected account.
    /// </summary>
    static void Menu(string nick)
    {
        AssertShows("ScreenMainMenu");
        Assert.Equal(nick, Globals.playerNickname);
    }

    [Fact]
    public void L1_StartShowsLoginModeAfterIntroAndCheatOpensCanvas()
    {
        Start();
        Assert.Contains("ScreenLoginMode", Show());
        // Clicks on the start screen fail while its intro plays; after about 3.5 seconds they go
        // through.
        Assert.StartsWith("error", Engine.Command("click ScreenLoginMode.OnClickLoginEmail"));
        Engine.Wait(3.5f);
        // Ten clicks on the cheat leave its canvas closed; the eleventh opens it.
        for (int i = 0; i < 10; i++) Do("click Cheat.OnClickCheat");
        Assert.DoesNotContain("CanvasCheat", Show());
        Do("click Cheat.OnClickCheat");
        Assert.Contains("CanvasCheat", Show());
        Do("click ScreenLoginMode.OnClickLoginEmail");
        AssertShows("ScreenLogin ");
        // Back restores the e-mail button's full alpha, and the login screen opens again.
        Do("click ScreenLogin.OnClickBack");
        Engine.Wait(0.1f);
        Assert.Equal(1f, On<ScreenLoginMode>().btEmail.alpha);
        Do("click ScreenLoginMode.OnClickLoginEmail");
        AssertShows("ScreenLogin ");
    }

    [Fact]
    public void L2_KeptTokenLogsInStraightToMenuWhoseIntroPlaysOnce()
    {
        Start(intro: false);
        Login("TESTER01", "TEST_PASSWORD_1");
        // Kept so the next Start is this same phone started again, with this login's token still
        // stored; it reaches the menu without the login screen.
        var data = Environment.GetEnvironmentVariable("GAME_DATA");
        Start(data: data);
        Menu("TESTER01");
        // The menu's intro refuses clicks at first; once it has played, settings opens and closes
        // and leaves no click blocker on screen.
        Assert.StartsWith("error", Engine.Command("click ScreenMainMenu.OnClickSettings"));
        Engine.Wait(3.5f);
        Do("click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.2f);
        Do("click ScreenSettings.OnClickBack");
        Engine.Wait(0.2f);
        Assert.DoesNotContain("BlockClick", Show());

        // A token the web API no longer knows is forgotten, and the start screen stays.
        PlayerPrefs.SetString("playertokenglobalgames", "expired");
        Start(data: data, intro: false);
        // The second of waiting lets the token check finish before the screen and the stored key
        // are read.
        Engine.Wait(1f);
        Assert.Contains("ScreenLoginMode", Show());
        Assert.False(PlayerPrefs.HasKey("playertokenglobalgames"));
    }

    [Fact]
    public void L3_TestAccountsInTurnTabAndEnterLogIn()
    {
        Start(intro: false);
        Do("click ScreenLoginMode.OnClickLoginEmail");
        Engine.Wait(0.2f);
        // Each OnClickTEST fills the fields with the next test account; the nickname after two
        // clicks and the password after three are checked.
        Do("click ScreenLogin.OnClickTEST", "click ScreenLogin.OnClickTEST");
        AssertShows("InputField[inputLoginNickname] \"tester10\"");
        Do("click ScreenLogin.OnClickTEST");
        AssertShows("InputField[inputLoginPassword] \"TEST_PASSWORD_1\"");
        // Tab from the nickname focuses the password and Shift-Tab goes back; Return then logs in
        // with the typed nickname and the filled password.
        Do("type ScreenLogin.inputLoginNickname TESTER03", "key Tab");
        Engine.Wait(0.1f);
        Assert.True(On<ScreenLogin>().inputLoginPassword.isFocused);
        Do("key Tab shift");
        Engine.Wait(0.1f);
        Assert.True(On<ScreenLogin>().inputLoginNickname.isFocused);
        Do("key Return");
        Menu("TESTER03");
    }

    [Fact]
    public void L3_LoginFieldChecksAndEachAnswer()
    {
        Start(intro: false);
        Do("click ScreenLoginMode.OnClickLoginEmail");
        Engine.Wait(0.2f);
        var s = On<ScreenLogin>();
        // With both fields empty, both go red and one popup lists both problems.
        Do("click ScreenLogin.OnClickLogin");
        Red(s.inputLoginNickname.image);
        Red(s.inputLoginPassword.image);
        Popup("VERIFIQUE O(S) CAMPO(S):\\n\\n- NOME OU E-MAIL INVÁLIDOS\\n- SENHA DEVE CONTER 6 OU MAIS CARACTERES\\n\"");
        // With a valid nickname and a five-character password, only the length line remains.
        Do("type ScreenLogin.inputLoginNickname TESTER01", "type ScreenLogin.inputLoginPassword 12345", "click ScreenLogin.OnClickLogin");
        Popup("CAMPO(S):\\n\\n- SENHA DEVE CONTER 6 OU MAIS CARACTERES\\n\"");
        // Six characters pass the screen's checks, so the web API answers in turn: wrong
        // credentials, an account tied to Facebook, then one not yet activated.
        Do("type ScreenLogin.inputLoginPassword 123456", "click ScreenLogin.OnClickLogin");
        Popup("APELIDO, E-MAIL OU SENHA INVÁLIDOS");
        Do("type ScreenLogin.inputLoginNickname AnaSouza", "click ScreenLogin.OnClickLogin");
        Popup("CONTA FACEBOOK. VOCÊ RECEBERÁ NO E-MAIL \\nana.souza@mail.example\\n");
        Do("type ScreenLogin.inputLoginNickname Pendente", "type ScreenLogin.inputLoginPassword senha123", "click ScreenLogin.OnClickLogin");
        Popup("VOCÊ AINDA NÃO ATIVOU SEU CADASTRO. PARA ATIVÁ-LO, SIGA AS INSTRUÇÕES QUE ENVIAMOS PARA\\npendente@mail.example");
        // An e-mail works as the login name. With the web API stopped, the same click gives the
        // connection popup; the finally restarts the API on WebPort before the retry logs in.
        Do("type ScreenLogin.inputLoginNickname tester01@mail.example", "type ScreenLogin.inputLoginPassword TEST_PASSWORD_1");
        WebApi.Stop();
        try
        {
            Do("click ScreenLogin.OnClickLogin");
            Popup("ESTAMOS COM DIFICULDADE EM CONECTAR SEU JOGO COM O SERVER");
        }
        finally { WebApi.Start(WebPort); }
        Do("click ScreenLogin.OnClickLogin");
        Menu("TESTER01");
    }

    [Fact]
    public void L4_SignupThenTheNewAccountLogsIn()
    {
        // Return in the last field submits the form; after the success popup, the login screen
        // opens and the new account logs in.
        Start(intro: false);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        Do("click ScreenSignupMode.OnClickEmail");
        Engine.Wait(0.2f);
        Do("toggle ScreenSignup.toggleRegulation on", "type ScreenSignup.inputSignupNickname Novato", "type ScreenSignup.inputSignupEmail novato@mail.example",
            "type ScreenSignup.inputSignupPassword segredo", "type ScreenSignup.inputSignupPassword2 segredo", "key Return");
        Popup("CADASTRO FEITO");
        AssertShows("ScreenLogin ");
        Do("type ScreenLogin.inputLoginNickname Novato", "type ScreenLogin.inputLoginPassword segredo", "click ScreenLogin.OnClickLogin");
        Menu("Novato");
    }

    [Fact]
    public void L4_SignupFieldChecksAndEachAnswer()
    {
        Start(intro: false);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        Do("click ScreenSignupMode.OnClickEmail");
        Engine.Wait(0.2f);
        var s = On<ScreenSignup>();
        // Without the regulation toggle, only the toggle goes red and no popup opens, even though
        // the other fields are bad.
        Do("type ScreenSignup.inputSignupEmail a@b", "type ScreenSignup.inputSignupPassword 12345", "click ScreenSignup.OnClickSignup");
        Red(s.toggleRegulation.image);
        Assert.DoesNotContain("PopupMessage", Show());
        // With the toggle on, each of the four fields goes red and one popup lists every problem.
        Do("toggle ScreenSignup.toggleRegulation on", "click ScreenSignup.OnClickSignup");
        foreach (var f in new[] { s.inputSignupNickname, s.inputSignupEmail, s.inputSignupPassword, s.inputSignupPassword2 }) Red(f.image);
        Popup("\\n\\n- NOME INVÁLIDO\\n- E-MAIL INVÁLIDO\\n- SENHA DEVE CONTER 6 OU MAIS CARACTERES\\n- SENHAS NÃO CONFEREM\\n\"");
        // A valid nickname and e-mail with matching five-character passwords leave only the length
        // line.
        Do("type ScreenSignup.inputSignupNickname TESTER01", "type ScreenSignup.inputSignupEmail a@b.c", "type ScreenSignup.inputSignupPassword2 12345", "click ScreenSignup.OnClickSignup");
        Popup("\\n\\n- SENHA DEVE CONTER 6 OU MAIS CARACTERES\\n\"");
        // Once the fields pass, the web API answers in turn: nickname taken, e-mail taken, then
        // e-mail tied to Facebook, and the signup screen stays.
        Do("type ScreenSignup.inputSignupPassword 123456", "type ScreenSignup.inputSignupPassword2 123456", "click ScreenSignup.OnClickSignup");
        Popup("APELIDO JÁ CADASTRADO");
        Do("type ScreenSignup.inputSignupNickname Novato", "type ScreenSignup.inputSignupEmail tester01@mail.example", "click ScreenSignup.OnClickSignup");
        Popup("\"E-MAIL JÁ CADASTRADO\"");
        Do("type ScreenSignup.inputSignupEmail ana.souza@mail.example", "click ScreenSignup.OnClickSignup");
        Popup("CONTA FACEBOOK. VOCÊ RECEBERÁ NO E-MAIL \\nana.souza@mail.example\\n");
        Assert.Contains("ScreenSignup ", Show());
        // A quote in the nickname comes back escaped in the web API's answers.
        Do("type ScreenSignup.inputSignupNickname Zé\"Rei", "type ScreenSignup.inputSignupEmail zerei@mail.example", "click ScreenSignup.OnClickSignup");
        Popup("CADASTRO FEITO");
        // The success popup leads to the login screen, where the nickname logs in with its quote
        // unchanged.
        Do("type ScreenLogin.inputLoginNickname Zé\"Rei", "type ScreenLogin.inputLoginPassword 123456", "click ScreenLogin.OnClickLogin");
        Menu("Zé\"Rei");
    }

    [Fact]
    public void L5_LinkedFacebookAccountGoesToMenu()
    {
        // Start passes the Facebook account through FB_ACCOUNT. This one is linked, so login goes
        // straight to the menu and its Facebook token is stored.
        Start("fb1001", intro: false);
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        Menu("AnaSouza");
        Assert.Equal("fbtoken1001", StorageManager.instance.GetPlayerTokenFacebook());
    }

    [Fact]
    public void L5_FacebookUnlinkedCancelledAndAlreadySignedIn()
    {
        // An account with no linked nickname leads to the nickname screen.
        Start("fb1004", intro: false);
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        AssertShows("ScreenInputFacebookNick");
        Do("click ScreenInputFacebookNick.OnClickBack");
        Engine.Wait(0.2f);
        // Signed in already: this session's token goes again and leads to the nickname again.
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        AssertShows("ScreenInputFacebookNick");

        // On a fresh phone with no Facebook account, Facebook signup ends back on the start
        // screen.
        Start(intro: false);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        Do("click ScreenSignupMode.OnClickFacebook");
        AssertShows("ScreenLoginMode");
    }

    [Fact]
    public void L6_FacebookNicknameLinksTheAccount()
    {
        // An accepted nickname with the regulation on links the account; after Change Account,
        // Facebook login goes straight to the menu as that nickname.
        Start("fb1004", intro: false);
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        AssertShows("ScreenInputFacebookNick");
        Do("toggle ScreenInputFacebookNick.toggleRegulation on", "type ScreenInputFacebookNick.inputInsertNickname Diego", "click ScreenInputFacebookNick.OnClickFacebook");
        Menu("Diego");
        Do("click ScreenMainMenu.OnClickSettings", "click ScreenSettings.OnClickChangeAccount");
        AssertShows("ScreenLoginMode");
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        Menu("Diego");
    }

    [Fact]
    public void L6_FacebookNicknameChecksAndAnswers()
    {
        Start("fb1004", intro: false);
        Do("click ScreenLoginMode.OnClickLoginFacebook");
        AssertShows("ScreenInputFacebookNick");
        var s = On<ScreenInputFacebookNick>();
        // Without the regulation, only the toggle goes red. With it on, an empty nickname goes red
        // with no popup, while a taken nickname and a two-character one each get a popup and the
        // screen stays.
        Do("click ScreenInputFacebookNick.OnClickFacebook");
        Red(s.toggleRegulation.image);
        Do("toggle ScreenInputFacebookNick.toggleRegulation on", "click ScreenInputFacebookNick.OnClickFacebook");
        Red(s.inputInsertNickname.image);
        Assert.DoesNotContain("PopupMessage", Show());
        Do("type ScreenInputFacebookNick.inputInsertNickname TESTER01", "click ScreenInputFacebookNick.OnClickFacebook");
        Popup("APELIDO JÁ CADASTRADO");
        Do("type ScreenInputFacebookNick.inputInsertNickname ab", "click ScreenInputFacebookNick.OnClickFacebook");
        Popup("\"NOME INVÁLIDO: USE DE 3 A 20 CARACTERES");
        Assert.Contains("ScreenInputFacebookNick", Show());
        // A push id kept for later goes once the account exists; the web API is down by then, and the menu still loads.
        Globals.tryLaterToSetOneSignalId = true;
        // Each poll takes Store.Sync and keeps it only once the new account exists. Holding it,
        // the thread waits for the game's player id, allows 300 ms, stops the web API and then
        // releases it; Monitor needs Enter and Exit on the same thread. If no account appears
        // within 10 seconds, the thread returns without the lock.
        var down = new Thread(() =>
        {
            // The store is held from the account's creation, so the registration waits until the web API stops.
            if (!SpinWait.SpinUntil(() => { Monitor.Enter(Store.Sync); if (Store.ByNickname("Diego") != null) return true; Monitor.Exit(Store.Sync); return false; }, 10000)) return;
            SpinWait.SpinUntil(() => Globals.playerId != 0, 5000);
            Thread.Sleep(300);
            WebApi.Stop();
            Monitor.Exit(Store.Sync);
        });
        down.Start();
        // The finally joins the thread before restarting the web API, so the thread's Stop cannot
        // land after the Start.
        try
        {
            Do("type ScreenInputFacebookNick.inputInsertNickname Diego", "click ScreenInputFacebookNick.OnClickFacebook");
            Menu("Diego");
        }
        finally { down.Join(); WebApi.Start(WebPort); }
    }

    [Fact]
    public void L7_SignupModeRegulationAndForgetPassword()
    {
        Start("fb1004", intro: false);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        // Back from signup mode returns to the start screen, and signup opens again.
        Do("click ScreenSignupMode.OnClickBack");
        Engine.Wait(0.2f);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        Do("click ScreenSignupMode.OnClickEmail");
        Engine.Wait(0.2f);
        Do("type ScreenSignup.inputSignupNickname Novato", "click ScreenSignup.OnClickRegulation");
        Engine.Wait(0.2f);
        // While the regulation is open, the signup screen's Back is refused; leaving the
        // regulation keeps the typed nickname.
        Assert.StartsWith("error", Engine.Command("click ScreenSignup.OnClickBack"));
        Do("click ScreenRegulation.OnClickBack");
        AssertShows("InputField[inputSignupNickname] \"Novato\"");
        Do("click ScreenSignup.OnClickBack");
        Engine.Wait(0.2f);
        Do("click ScreenLoginMode.OnClickSignup");
        Engine.Wait(0.2f);
        // With an unlinked Facebook account, Facebook signup leads to the nickname screen, and its
        // regulation returns there.
        Do("click ScreenSignupMode.OnClickFacebook");
        AssertShows("ScreenInputFacebookNick");
        Do("click ScreenInputFacebookNick.OnClickRegulation");
        AssertShows("ScreenRegulation");
        Do("click ScreenRegulation.OnClickBack");
        AssertShows("ScreenInputFacebookNick");
        Do("click ScreenInputFacebookNick.OnClickBack");
        Engine.Wait(0.2f);

        Do("click ScreenLoginMode.OnClickLoginEmail");
        Engine.Wait(0.2f);
        Do("click ScreenLogin.OnClickForgetPassword");
        Engine.Wait(0.2f);
        Do("click ScreenForgetPassword.OnClickBack");
        AssertShows("ScreenLogin ");
        Do("click ScreenLogin.OnClickForgetPassword");
        Engine.Wait(0.2f);
        // An incomplete address goes red; an unknown one gets a popup and the screen stays; a
        // known one gets the confirmation and the login screen.
        Do("type ScreenForgetPassword.inputEmail tester01@mail", "click ScreenForgetPassword.DoResetPassword");
        Red(On<ScreenForgetPassword>().inputEmail.image);
        Do("type ScreenForgetPassword.inputEmail nobody@mail.example", "click ScreenForgetPassword.DoResetPassword");
        Popup("\"E-MAIL NÃO CADASTRADO\"");
        Assert.Contains("ScreenForgetPassword", Show());
        Do("type ScreenForgetPassword.inputEmail tester01@mail.example", "click ScreenForgetPassword.DoResetPassword");
        Popup("ENVIAMOS PARA TESTER01@MAIL.EXAMPLE AS INSTRUÇÕES");
        AssertShows("ScreenLogin ");

        Do("type ScreenLogin.inputLoginNickname TESTER01", "type ScreenLogin.inputLoginPassword TEST_PASSWORD_1", "click ScreenLogin.OnClickLogin");
        Menu("TESTER01");
        // The regulation also opens from settings in the menu, and Back returns to settings.
        Do("click ScreenMainMenu.OnClickSettings");
        Engine.Wait(0.2f);
        Do("click ScreenSettings.OnClickRegulation");
        AssertShows("ScreenRegulation");
        Do("click ScreenRegulation.OnClickBack");
        AssertShows("ScreenSettings");
    }
}
