// The views Resources.Load, ChangeScreen, OpenPopup and prefab fields ask for: only the objects and fields their scripts read; art is blank.
using System;
using System.Collections.Generic;
using Evrivo;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the UI views, item prefabs and assets that other code loads by name, and registers one
/// factory per name with the engine. Build switches on the view name, creates a root with the
/// view's script through View or Ui, and fills exactly the fields that script reads; the small
/// helpers (Go, Rt, Ui, Img, Txt, Btn and the rest) are public so Scenes.cs builds its objects the
/// same way. Some views call Resources.Load while they are built, for snippets, the mixer and the
/// tutorial, so those names must also be registered here for the lookup to succeed. SettingsGame,
/// RankingRow and RoomPlayer are shared between a registered view and the scene builders.
/// </summary>
public static class Prefabs
{
    static readonly string[] Views = { "ScreenLoginMode", "ScreenLogin", "ScreenSignup", "ScreenSignupMode", "ScreenInputFacebookNick",
        "ScreenRegulation", "ScreenForgetPassword", "ScreenTutorial", "ScreenMainMenu", "ScreenSettings", "ScreenFriends", "ScreenSearchUser",
        "ScreenRanking", "ScreenRoom", "ScreenFriendsPlay", "ScreenSettingsGame", "PopupCanvas", "PopupMessage", "PopupInviteType", "WaitingCanvas",
        "SnippetFriend", "SnippetPlayerSearch", "SnippetPlayerRanking", "Foto" };

    public static void Register()
    {
        // Since C# 5 a foreach variable is a fresh variable on each pass, so each lambda keeps its
        // own name; Build runs later, when the name is loaded, not during Register.
        foreach (var v in Views) Engine.RegisterResource(v, () => Build(v));
        // One entry per ItemType value, named "Items/" plus the enum name; Scenes.Play loads the
        // same names in the same enum order, so its itemsPrefab list is indexed like the enum.
        foreach (ItemType t in Enum.GetValues(typeof(ItemType))) Engine.RegisterResource("Items/" + t, () => ItemPrefab(t));
        Engine.RegisterResource("PropertiesData", () => ScriptableObject.CreateInstance<PropertiesData>());
        Engine.RegisterResource("AudioMixer", () => new AudioMixer());
    }

    // ---- helpers shared with Scenes.cs ----
    public static Transform Go(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local position, rotation and scale at
        // their defaults relative to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go.transform;
    }

    /// <summary>
    /// Every UI element is created through here so that it has a RectTransform from the start; with
    /// active false the object and everything later added under it start hidden.
    /// </summary>
    public static RectTransform Rt(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        // Called after parenting, so an inactive element is hidden within its parent's hierarchy.
        go.SetActive(active);
        return (RectTransform)go.transform;
    }

    /// <summary>
    /// The component is added after the active flag is set, so on an inactive element it is
    /// attached while the object is already hidden.
    /// </summary>
    public static T Ui<T>(Transform parent, string name, bool active = true) where T : Component => Rt(name, parent, active).gameObject.AddComponent<T>();

    public static Image Img(Transform parent, string name, float alpha = 1f, bool active = true)
    {
        var i = Ui<Image>(parent, name, active);
        // White is kept and only alpha changes; alpha 0 gives an image that is present and
        // clickable but invisible until something raises its alpha.
        i.color = new Color(1f, 1f, 1f, alpha);
        return i;
    }

    public static Image Spin(Image i)
    {
        // The spinner turns the image's own rect, so the returned image is the one that spins.
        i.gameObject.AddComponent<SpinnerRotation>().rect = i.rectTransform;
        return i;
    }

    public static Text Txt(Transform parent, string name, string text = "", bool active = true)
    {
        var t = Ui<Text>(parent, name, active);
        t.text = text;
        return t;
    }

    /// <summary>
    /// With a null call the button gets no listener, which the ranking "On" buttons and the invite
    /// popup rely on; with a null label it gets no Text child.
    /// </summary>
    public static Button Btn(Transform parent, string name, UnityAction call, string label = null, bool active = true)
    {
        var b = Ui<Button>(parent, name, active);
        if (call != null) b.onClick.AddListener(call);
        // The caption lives on a child named "Label", and Label below finds it by searching for
        // the first Text.
        if (label != null) Txt(b.transform, "Label", label);
        return b;
    }

    /// <summary>
    /// GetComponentInChildren searches the button first and then its children, and by default skips
    /// inactive objects, so this returns the caption made by Btn only while the button is active.
    /// </summary>
    public static Text Label(Button b) => b.GetComponentInChildren<Text>();

    public static InputField Field(Transform parent, string name)
    {
        var img = Img(parent, name);
        // The InputField sits on the same object as its Image, and that image becomes its target
        // graphic.
        var f = img.gameObject.AddComponent<InputField>();
        f.image = img;
        return f;
    }

    public static Toggle Tgl(Transform parent, string name)
    {
        var img = Img(parent, name);
        // The same pattern as Field: the Toggle's target graphic is the image it was added to.
        var t = img.gameObject.AddComponent<Toggle>();
        t.image = img;
        return t;
    }

    public static CanvasGroup Group(Transform parent, string name, float alpha, bool active = true)
    {
        var g = Ui<CanvasGroup>(parent, name, active);
        g.alpha = alpha;
        return g;
    }

    public static VerticalLayoutGroup Column(Transform parent, string name) => Ui<VerticalLayoutGroup>(parent, name);

    /// <summary>
    /// Makes a silent mono clip at 44100 Hz; the length in samples is truncated, so the default 0.3
    /// s gives 13230 samples and 0.1 s gives 4410.
    /// </summary>
    public static AudioClip Clip(string name, float seconds = 0.3f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    /// <summary>
    /// Creates the view's script on an active root with no parent and returns that root through the
    /// out parameter, so each Build case can hang its children on it.
    /// </summary>
    static T View<T>(string name, out Transform root) where T : Component
    {
        var c = Ui<T>(null, name);
        root = c.transform;
        // A screen opened over another takes the touches meant for the one under it.
        if (name.StartsWith("Screen")) Img(root, "Background").rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
        return c;
    }

    // ---- the views ----
    static GameObject Build(string name)
    {
        // Every case assigns r before it returns it, through View, Rt or Ui; a name with no case
        // falls through to null.
        Transform r;
        switch (name)
        {
            case "ScreenLoginMode":
                {
                    var s = View<ScreenLoginMode>(name, out r);
                    // The logo and both buttons start invisible, with alpha 0, and the buttons
                    // also start at zero scale, so anything that shows them has to restore both.
                    s.logo = Img(r, "Logo", 0f);
                    s.btFace = Group(r, "ButtonFacebook", 0f);
                    s.btFace.transform.localScale = Vector3.zero;
                    Btn(s.btFace.transform, "Button", s.OnClickLoginFacebook, "ENTRAR COM FACEBOOK");
                    s.btEmail = Group(r, "ButtonEmail", 0f);
                    s.btEmail.transform.localScale = Vector3.zero;
                    Btn(s.btEmail.transform, "Button", s.OnClickLoginEmail, "ENTRAR COM E-MAIL");
                    s.ouText = Txt(r, "Ou", "OU");
                    // The alpha byte is 0, so the text starts hidden while its color channels are
                    // already set.
                    s.ouText.color = new Color32(246, 146, 30, 0);
                    s.cadastreText = Group(r, "Cadastre", 0f);
                    Btn(s.cadastreText.transform, "Button", s.OnClickSignup, "CADASTRE-SE");
                    s.disclaimer = Txt(r, "Disclaimer", "AO ENTRAR VOCÊ ACEITA O REGULAMENTO");
                    s.disclaimer.color = new Color(1f, 1f, 1f, 0f);
                    s.blockClick = Group(r, "BlockClick", 0f);
                    return r.gameObject;
                }
            case "ScreenLogin":
                {
                    var s = View<ScreenLogin>(name, out r);
                    s.inputLoginNickname = Field(r, "Nickname");
                    s.inputLoginPassword = Field(r, "Password");
                    Btn(r, "Login", s.OnClickLogin, "ENTRAR");
                    Btn(r, "ForgetPassword", s.OnClickForgetPassword, "ESQUECI MINHA SENHA");
                    Btn(r, "Back", s.OnClickBack);
                    // Every button here is wired straight to a ScreenLogin method; Back and Test
                    // have no caption.
                    Btn(r, "Test", s.OnClickTEST);
                    return r.gameObject;
                }
            case "ScreenSignup":
                {
                    var s = View<ScreenSignup>(name, out r);
                    s.inputSignupNickname = Field(r, "Nickname");
                    s.inputSignupEmail = Field(r, "Email");
                    s.inputSignupPassword = Field(r, "Password");
                    s.inputSignupPassword2 = Field(r, "Password2");
                    // The Regulation toggle is an Image with a Toggle on it, made by Tgl.
                    s.toggleRegulation = Tgl(r, "Regulation");
                    Btn(r, "ReadRegulation", s.OnClickRegulation, "REGULAMENTO");
                    Btn(r, "Signup", s.OnClickSignup, "CADASTRAR");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenSignupMode":
                {
                    var s = View<ScreenSignupMode>(name, out r);
                    Btn(r, "Facebook", s.OnClickFacebook, "CADASTRAR COM FACEBOOK");
                    Btn(r, "Email", s.OnClickEmail, "CADASTRAR COM E-MAIL");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenInputFacebookNick":
                {
                    var s = View<ScreenInputFacebookNick>(name, out r);
                    s.inputInsertNickname = Field(r, "Nickname");
                    s.toggleRegulation = Tgl(r, "Regulation");
                    Btn(r, "ReadRegulation", s.OnClickRegulation, "REGULAMENTO");
                    Btn(r, "Confirm", s.OnClickFacebook, "CONFIRMAR");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenRegulation":
                {
                    var s = View<ScreenRegulation>(name, out r);
                    Txt(r, "Title", "REGULAMENTO");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenForgetPassword":
                {
                    var s = View<ScreenForgetPassword>(name, out r);
                    s.inputEmail = Field(r, "Email");
                    // The Send button calls DoResetPassword directly, unlike the OnClick handlers
                    // on the other buttons.
                    Btn(r, "Send", s.DoResetPassword, "ENVIAR");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenTutorial":
                {
                    var s = View<ScreenTutorial>(name, out r);
                    Txt(r, "Title", "COMO JOGAR");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenMainMenu":
                {
                    var s = View<ScreenMainMenu>(name, out r);
                    s.logo = Img(r, "Logo", 0f);
                    // The play button is built from an Image rather than Btn: it starts at alpha 0
                    // and zero scale, with its ScaleObject disabled, and its Button is added
                    // afterwards.
                    s.btPlay = Img(r, "ButtonPlay", 0f);
                    s.btPlay.transform.localScale = Vector3.zero;
                    s.btPlay.gameObject.AddComponent<ScaleObject>().enabled = false;
                    s.btPlay.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickCreatePrivateRoom);
                    s.amigos = Group(r, "Friends", 1f);
                    // Friends and Ranking are placed 1200 units below the root's origin, to the
                    // left and right of it.
                    s.amigos.transform.localPosition = new Vector3(-209.4f, -1200f, 0f);
                    s.amigos.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickFriends);
                    // Hidden reminder image kept as a GameObject under the Friends group.
                    s.friendInviteReminder = Img(s.amigos.transform, "InviteReminder", 1f, false).gameObject;
                    s.ranking = Img(r, "Ranking");
                    s.ranking.transform.localPosition = new Vector3(210f, -1200f, 0f);
                    s.ranking.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickRanking);
                    s.menu = Img(r, "Settings");
                    s.menu.rectTransform.anchoredPosition = new Vector2(-50f, 200f);
                    s.menu.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickSettings);
                    s.blockClick = Group(r, "BlockClick", 0f);
                    return r.gameObject;
                }
            case "ScreenSettings":
                {
                    var s = View<ScreenSettings>(name, out r);
                    s.nickText = Txt(r, "Nick");
                    s.emailButton = Btn(r, "ResendEmail", s.OnClickResendEmail, "REENVIAR E-MAIL");
                    Btn(r, "Regulation", s.OnClickRegulation, "REGULAMENTO");
                    Btn(r, "HowToPlay", s.OnClickHowToPlay, "COMO JOGAR");
                    Btn(r, "ChangeAccount", s.OnClickChangeAccount, "TROCAR DE CONTA");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenFriends":
                {
                    var s = View<ScreenFriends>(name, out r);
                    s.textFriendsOnline = Txt(r, "FriendsOnline");
                    // The scroll view starts inactive, while the empty-list text is built
                    // separately and also starts inactive.
                    s.scrollview = Rt("ScrollView", r, false).gameObject;
                    // Sibling order inside Content sets the layout order: pending requests, then
                    // Facebook friends, then friends; each separator is the first child of its
                    // column.
                    var lists = Column(s.scrollview.transform, "Content").transform;
                    s.contentPendants = Column(lists, "Pending").transform;
                    s.separatorPendingTransform = Txt(s.contentPendants, "SeparatorPending", "PEDIDOS DE AMIZADE").transform;
                    s.contentFacebook = Column(lists, "Facebook").transform;
                    Txt(s.contentFacebook, "SeparatorFacebook", "AMIGOS DO FACEBOOK");
                    s.contentFriends = Column(lists, "Friends").transform;
                    s.separatorFriendsTransform = Txt(s.contentFriends, "SeparatorFriends", "AMIGOS").transform;
                    s.nenhumAmigoText = Txt(r, "NoFriends", "VOCÊ AINDA NÃO TEM AMIGOS", false);
                    // Loaded through the engine's registry, so this depends on "SnippetFriend"
                    // staying in Views.
                    s.prefabFriendSnippet = Resources.Load<GameObject>("SnippetFriend");
                    Btn(r, "Invite", s.OnClickInviteFriend, "CONVIDAR");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "PopupInviteType":
                {
                    // Built without View, so this popup gets neither a view script nor a
                    // background image; InviteTypeButtons does the wiring.
                    r = Rt(name);
                    var w = r.gameObject.AddComponent<InviteTypeButtons>();
                    // Both buttons are created with no listener here.
                    w.byMessage = Btn(r, "ByMessage", null, "POR MENSAGEM");
                    w.byName = Btn(r, "ByName", null, "POR NOME");
                    return r.gameObject;
                }
            case "ScreenSearchUser":
                {
                    var s = View<ScreenSearchUser>(name, out r);
                    s.inputNickname = Field(r, "Nickname");
                    // The Search button calls OnClickInviteFriend on the search screen.
                    Btn(r, "Search", s.OnClickInviteFriend, "BUSCAR");
                    s.content = Column(r, "Content").transform;
                    s.textNobody = Txt(r, "Nobody", "NENHUM JOGADOR ENCONTRADO");
                    s.prefabPlayerSearchSnippet = Resources.Load<GameObject>("SnippetPlayerSearch");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenRanking":
                {
                    var s = View<ScreenRanking>(name, out r);
                    s.textTitle = Txt(r, "Title");
                    // The On and Off buttons form pairs: GeneralOn and FriendsOff start visible,
                    // GeneralOff and FriendsOn start hidden, so the general filter starts out as
                    // the selected one; the On buttons get no listener.
                    s.btGeneralOn = Btn(r, "GeneralOn", null, "GERAL");
                    s.btGeneralOff = Btn(r, "GeneralOff", s.OnClickGeneral, "GERAL", false);
                    s.btFriendsOn = Btn(r, "FriendsOn", null, "AMIGOS", false);
                    s.btFriendsOff = Btn(r, "FriendsOff", s.OnClickFilterFriends, "AMIGOS");
                    s.scrollviewContent = Column(r, "Content").transform;
                    s.textEmpty = Txt(r, "Empty", "NINGUÉM PONTUOU ESTA SEMANA", false).gameObject;
                    s.textEmptyPlayer = Txt(r, "EmptyPlayer", "VOCÊ AINDA NÃO PONTUOU", false).gameObject;
                    s.textGuestPlayer = Txt(r, "GuestPlayer", "ATIVE SEU CADASTRO PARA PONTUAR", false).gameObject;
                    // The player's own row is a RankingRow made as a child of this screen, and a
                    // Button is added to it afterwards.
                    s.playerSnippetYou = RankingRow(r, "You");
                    s.playerSnippetYou.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickYourself);
                    s.prefabSnippetPlayerRanking = Resources.Load<GameObject>("SnippetPlayerRanking");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenRoom":
                {
                    var s = View<ScreenRoom>(name, out r);
                    Img(r, "Logo").gameObject.AddComponent<BatataRoomRotation>();
                    // The four slots, named Player1 to Player4, are appended to the players list
                    // the script already holds; only the arm lists below are created here.
                    for (int i = 0; i < 4; i++) s.players.Add(RoomPlayer(r, "Player" + (i + 1)));
                    s.btHeroi = Btn(r, "Heroi", s.OnClickMaster, "QUERO SER O HERÓI");
                    s.heroiIcon = Img(s.btHeroi.transform, "HeroiIcon");
                    s.textArmAmount = new List<Text>();
                    s.tracejadosList = new List<Image>();
                    // Arm types start at 1, so index 0 of textArmAmount and tracejadosList belongs
                    // to ArmType 1 and index 3 to ArmType 4.
                    for (int i = 1; i <= 4; i++)
                    {
                        var arm = Rt("Arm" + (ArmType)i, r);
                        // The Count holder starts inactive, so the amount text is hidden until its
                        // parent is shown.
                        s.textArmAmount.Add(Txt(Rt("Count", arm, false), "Amount"));
                        s.tracejadosList.Add(Img(arm, "Tracejado"));
                    }
                    s.inputFieldCode = Field(r, "Code");
                    // The instance RefreshBtInsert takes no argument, while onValueChanged passes
                    // the text, so this binds to the string extension method in Scenes.
                    s.inputFieldCode.onValueChanged.AddListener(s.RefreshBtInsert);
                    s.btInsertCode = Btn(r, "InsertCode", s.OnClickInsertCode, "INSERIR");
                    Btn(r, "InfoCode", s.OnClickInfoCode, "?");
                    // The promo-code overlay starts inactive at alpha 0, and its panel starts at
                    // zero scale.
                    s.alphaPromoCode = Group(r, "AlphaPromoCode", 0f, false).gameObject;
                    s.panelPromoCode = Rt("PanelPromoCode", s.alphaPromoCode.transform);
                    s.panelPromoCode.localScale = Vector3.zero;
                    Txt(s.panelPromoCode, "Info", "INSIRA UM CÓDIGO PROMOCIONAL PARA GANHAR BRAÇOS EXTRAS");
                    Btn(s.panelPromoCode, "Close", s.OnClickClosePromoCode, "X");
                    // Built with no caption, so its Text is added next and kept as isReadyText.
                    s.buttonReady = Btn(r, "Ready", s.OnClickReady);
                    s.isReadyText = Txt(s.buttonReady.transform, "Label", "PRONTO PARA JOGAR");
                    s.buttonStart = Btn(r, "Start", s.OnClickStart, "COMEÇAR");
                    Btn(r, "Settings", s.OnClickSettings);
                    return r.gameObject;
                }
            case "ScreenFriendsPlay":
                {
                    var s = View<ScreenFriendsPlay>(name, out r);
                    s.scrollView = Rt("ScrollView", r).gameObject;
                    s.contentFriends = Column(s.scrollView.transform, "Content").transform;
                    s.textNone = Txt(r, "None", "VOCÊ AINDA NÃO TEM AMIGOS", false);
                    s.prefabFriendSnippet = Resources.Load<GameObject>("SnippetFriend");
                    Btn(r, "Back", s.OnClickBack);
                    return r.gameObject;
                }
            case "ScreenSettingsGame":
                // A null GameManager makes SettingsGame build an active, standalone view.
                return SettingsGame(null, null).gameObject;
            case "PopupCanvas":
                {
                    r = Ui<Canvas>(null, name).transform;
                    // Img sets white and is then overwritten with fully transparent black.
                    Img(r, "Backdrop", 0f).color = new Color(0f, 0f, 0f, 0f);
                    return r.gameObject;
                }
            case "PopupMessage":
                {
                    var s = View<PopupMessage>(name, out r);
                    s.textTitle = Txt(r, "Title");
                    s.textMessage = Txt(r, "Message");
                    s.textOk = Label(s.buttonOk = Btn(r, "Ok", s.OnClickOk, "OK"));
                    s.textYes = Label(s.buttonYes = Btn(r, "Yes", s.OnClickYes, "SIM"));
                    s.textNo = Label(s.buttonNo = Btn(r, "No", s.OnClickNo, "NÃO"));
                    return r.gameObject;
                }
            case "WaitingCanvas":
                {
                    r = Ui<Canvas>(null, name).transform;
                    // Black at 70 percent alpha covers whatever is below while the spinner turns.
                    Img(r, "Backdrop").color = new Color(0f, 0f, 0f, 0.7f);
                    Spin(Img(r, "Spinner"));
                    Txt(r, "Message");
                    return r.gameObject;
                }
            case "SnippetFriend":
                {
                    var s = View<SnippetFriend>(name, out r);
                    // SnippetFriend's name does not start with "Screen", so View adds no
                    // background; this Background image is the one the script gets.
                    s.background = Img(r, "Background");
                    s.imageAvatar = Img(r, "Avatar");
                    s.textName = Txt(r, "Name");
                    s.textStatus = Txt(r, "Status");
                    s.buttonOk = Btn(r, "Ok", s.OnClickOk, "OK");
                    s.buttonCancel = Btn(r, "Cancel", s.OnClickCancel, "X");
                    s.buttonAdd = Btn(r, "Add", s.OnClickAdd, "+");
                    // The MiniWaiting spinner starts hidden.
                    s.miniWaiting = Spin(Img(r, "MiniWaiting", 1f, false)).gameObject;
                    return r.gameObject;
                }
            case "SnippetPlayerSearch":
                {
                    var s = View<SnippetPlayerSearch>(name, out r);
                    s.background = Img(r, "Background");
                    s.imageAvatar = Img(r, "Avatar");
                    s.textName = Txt(r, "Name");
                    s.buttonAdd = Btn(r, "Add", s.OnClickAdd, "+");
                    s.miniWaiting = Spin(Img(r, "MiniWaiting", 1f, false)).gameObject;
                    return r.gameObject;
                }
            case "SnippetPlayerRanking":
                // The registered ranking snippet is a RankingRow with no parent.
                return RankingRow(null, name).gameObject;
            case "Foto":
                return Img(null, name).gameObject;
        }
        return null;
    }

    // The popup's buttons are wired, as it opens, to the friends screen it was opened over.
    class InviteTypeButtons : MonoBehaviour
    {
        public Button byMessage, byName;

        void Awake()
        {
            // FindObjectOfType returns the first ScreenFriends found when Awake runs.
            var s = FindObjectOfType<ScreenFriends>();
            byMessage.onClick.AddListener(s.OnClickByMessage);
            byName.onClick.AddListener(s.OnClickByName);
        }
    }

    /// <summary>
    /// Builds the ranking row used by the snippet prefab and by the "You" rows on the ranking and
    /// end-game screens; it is built with Ui, so it gets no background from View.
    /// </summary>
    public static SnippetPlayerRanking RankingRow(Transform parent, string name)
    {
        var s = Ui<SnippetPlayerRanking>(parent, name);
        var r = s.transform;
        s.background = Img(r, "Background");
        s.textPosition = Txt(r, "Position");
        s.imageAvatar = Img(r, "Avatar");
        s.textName = Txt(r, "Name");
        s.textPoints = Txt(r, "Points");
        return s;
    }

    public static SnippetRoomPlayer RoomPlayer(Transform parent, string name)
    {
        var s = Ui<SnippetRoomPlayer>(parent, name);
        var r = s.transform;
        // The whole slot is a button that calls OnClickSlot.
        r.gameObject.AddComponent<Button>().onClick.AddListener(s.OnClickSlot);
        s.background = Img(r, "Background").gameObject;
        s.backgroundEmpty = Img(r, "BackgroundEmpty").gameObject;
        s.bonecoEmpty = Img(s.backgroundEmpty.transform, "BonecoEmpty");
        // The spinner and the empty figure are children of BackgroundEmpty, so hiding that object
        // hides both of them.
        s.spinner = Spin(Img(s.backgroundEmpty.transform, "Spinner", 1f, false));
        s.avatarImage = Img(Rt("AvatarFrame", r), "Avatar");
        s.avatarBorder = Img(r, "AvatarBorder");
        // The figure, master icon, ready icon and kick button all start hidden.
        s.bonecoImage = Img(r, "Boneco", 1f, false);
        s.nameText = Txt(r, "Name");
        s.masterIcon = Img(r, "MasterIcon", 1f, false);
        s.readyIcon = Img(r, "ReadyIcon", 1f, false);
        s.btKick = Btn(r, "Kick", s.OnClickKick, "X", false);
        return s;
    }

    // The settings panel: a view in the Room scene, a hidden panel over the match in Play.
    public static ScreenSettingsGame SettingsGame(Transform parent, GameManager gm)
    {
        // The active flag is gm == null: with no GameManager, as in the Room view, the panel is
        // active; from Play it starts hidden under the HUD.
        var s = Ui<ScreenSettingsGame>(parent, "ScreenSettingsGame", gm == null);
        var r = s.transform;
        s.gameManager = gm;
        // The mixer and the tutorial are resolved through the registry, so "AudioMixer" and
        // "ScreenTutorial" must be registered before this runs.
        s.audioMixer = Resources.Load<AudioMixer>("AudioMixer");
        s.tutorialPrefab = Resources.Load<GameObject>("ScreenTutorial");
        s.handleMusicToggle = ToggleHandle(Btn(r, "Music", s.OnClickMusic, "MÚSICA"));
        s.handleSfxToggle = ToggleHandle(Btn(r, "Sfx", s.OnClickSfx, "SOM"));
        var ar = Btn(r, "RealidadeAumentada", s.OnClickAr, "VÍDEO");
        s.realidadeAumentada = ar.gameObject;
        s.handleArToggle = ToggleHandle(ar);
        s.qualidadeCamera = Rt("QualidadeCamera", r).gameObject;
        s.cameraSlider = Ui<Slider>(s.qualidadeCamera.transform, "Slider");
        // Three whole steps, 0, 1 and 2, starting at 1; the initial Quality text is written to
        // match the middle step, so a change to the starting value needs the text changed too.
        s.cameraSlider.minValue = 0;
        s.cameraSlider.maxValue = 2;
        s.cameraSlider.wholeNumbers = true;
        s.cameraSlider.value = 1;
        // The instance OnClickSliderCamera takes no value, so this binds to the float extension
        // method in Scenes.
        s.cameraSlider.onValueChanged.AddListener(s.OnClickSliderCamera);
        s.cameraText = Txt(s.qualidadeCamera.transform, "Quality", "MÉDIA");
        Btn(r, "HowToPlay", s.OnClickComoJogar, "COMO JOGAR");
        Btn(r, "Abandon", s.OnClickAbandonarPartida, "ABANDONAR PARTIDA");
        Btn(r, "Back", s.OnClickBack);
        return s;
    }

    /// <summary>
    /// Adds a Track image with a Handle image inside it to the button, and returns the handle's
    /// rect so the settings script can move it.
    /// </summary>
    static RectTransform ToggleHandle(Button b)
    {
        var track = Img(b.transform, "Track");
        return Img(track.transform, "Handle").rectTransform;
    }

    // An item: a pivot the game turns, with the Item and its collider at a distance the arms reach. The collider is
    // not a trigger (the fists' are), so two items that overlap don't collect each other.
    static GameObject ItemPrefab(ItemType t)
    {
        var pivot = Go(t.ToString());
        var it = Go("Item", pivot);
        // The Item sits 10 units along the pivot's local z, so turning the pivot moves the item
        // over a sphere of radius 10 around it.
        it.localPosition = new Vector3(0f, 0f, 10f);
        it.gameObject.AddComponent<Item>().type = t;
        it.gameObject.AddComponent<SphereCollider>().radius = 1f;
        return pivot.gameObject;
    }
}
