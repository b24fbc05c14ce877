// What each scene holds (Login, Menu, Room, Play, EndGame): the objects, their components and the fields a scene file would have set.
using System.Collections.Generic;
using Evrivo;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Prefabs;

/// <summary>
/// Builds the contents of each scene (Login, Menu, Room, Play and EndGame) from code, using the
/// helpers in Prefabs, and registers each builder with the engine under its scene name. The
/// builders attach components and assign the fields those components read, loading prefabs and
/// assets through the names Prefabs registers, so both registrations must be done before a scene
/// loads. Play assembles the match: camera, game manager with sounds and item prefabs, 3D level,
/// floor trigger, five arm sets, and the HUD that includes the hidden settings panel. A few
/// extension methods adapt UI events whose argument the handlers do not take.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("Login", Login);
        Engine.RegisterScene("Menu", Menu);
        Engine.RegisterScene("Room", Room);
        Engine.RegisterScene("Play", Play);
        Engine.RegisterScene("EndGame", EndGame);
    }

    // Listeners for events whose arguments the scripts' handlers don't take: extension methods, so the
    // delegate's target stays the component (console `click`, Instantiate re-binding).
    public static void OnClickSliderCamera(this ScreenSettingsGame s, float value) => s.OnClickSliderCamera();
    /// <summary>
    /// The text passed by onValueChanged is ignored; the screen's own RefreshBtInsert runs instead.
    /// </summary>
    public static void RefreshBtInsert(this ScreenRoom s, string text) => s.RefreshBtInsert();
    /// <summary>
    /// On each click it looks up the GameManager and picks the arm set by the button's type; a
    /// button of type 2 selects armsController[2], which is SpiderArms in Play's order.
    /// </summary>
    public static void OnClickArms(this ArmButtom b)
    {
        var gm = Object.FindObjectOfType<GameManager>();
        gm.OnClickArms(gm.armsController[(int)b.type]);
    }

    static void Login()
    {
        // LoginController sits on the object named Canvas, and the Canvas component is added
        // afterwards.
        var canvas = Ui<LoginController>(null, "Canvas").transform;
        canvas.gameObject.AddComponent<Canvas>();
        var cheat = Ui<Cheat>(null, "Cheat");
        cheat.gameObject.AddComponent<Button>().onClick.AddListener(cheat.OnClickCheat);
        // The cheat canvas is a separate root object and starts inactive.
        cheat.canvasCheat = Ui<Canvas>(null, "CanvasCheat", false).gameObject;
        var audio = Go("AudioManager");
        audio.gameObject.AddComponent<AudioSource>();
        // The click sound has its own AudioSource on a child object, with a 0.1 s clip of 4410
        // samples.
        Go("Click", audio).gameObject.AddComponent<AudioSource>().clip = Clip("click", 0.1f);
        audio.gameObject.AddComponent<AudioManager>().audioMixer = Resources.Load<AudioMixer>("AudioMixer");
        Go("FacebookManager").gameObject.AddComponent<FacebookManager>();
        Go("ServerManager").gameObject.AddComponent<ServerManager>();
        Go("NetworkDiscovery").gameObject.AddComponent<CustomNetworkDiscovery>();
    }

    static void Menu()
    {
        Ui<MenuController>(null, "Canvas").gameObject.AddComponent<Canvas>();
        Go("EvrivoSFS").gameObject.AddComponent<EvrivoSFS>();
    }

    static void Room()
    {
        Ui<RoomController>(null, "Canvas").gameObject.AddComponent<Canvas>();
        MainCamera(); // the hero's video chat reads its aspect when the match starts, still in this scene
        if (Object.FindObjectOfType<SmartFoxVideoChat>() != null) return;
        // The video chat canvas goes on into the Play scene (it keeps itself for Room and Play).
        var vc = Ui<Canvas>(null, "VideoChatCanvas");
        var rt = (RectTransform)vc.transform;
        rt.sizeDelta = new Vector2(1080f, 1920f);
        var chat = vc.gameObject.AddComponent<SmartFoxVideoChat>();
        chat.rawImage = Ui<RawImage>(rt, "Video", false);
        var scale = chat.rawImage.gameObject.AddComponent<ScaleToAspect>();
        scale.videoChatCanvas = rt;
        scale.rect = chat.rawImage.rectTransform;
        // The video image starts at the canvas's own 1080 by 1920 size.
        scale.rect.sizeDelta = rt.sizeDelta;
    }

    static void Play()
    {
        var cam = MainCamera();
        Go("EventSystem").gameObject.AddComponent<EventSystem>();

        var g = Go("GameManager");
        var shake = g.gameObject.AddComponent<ShakeDetector>();
        // A new event with no listeners.
        shake.shakeEvent = new UnityEngine.Events.UnityEvent();
        var gm = g.gameObject.AddComponent<GameManager>();
        gm.mainCamera = cam;
        gm.itemsPrefab = new List<GameObject>();
        foreach (ItemType t in System.Enum.GetValues(typeof(ItemType))) gm.itemsPrefab.Add(Resources.Load<GameObject>("Items/" + t));
        gm.cubeGroup = Go("CubeGroup");
        gm.audioSourcesRoot = Go("ItemSources", g).gameObject;
        // Four AudioSources on a single object.
        for (int i = 0; i < 4; i++) gm.audioSourcesRoot.AddComponent<AudioSource>();
        gm.screenshotSource = Go("ScreenshotSource", g).gameObject.AddComponent<AudioSource>();
        gm.screenshotSource.clip = Clip("screenshot");
        gm.ketchupSplash = Clip("ketchupSplash");
        gm.bitePotato = Clip("bitePotato");
        gm.frenzyCollectClip = Clip("frenzyCollect");
        gm.goodItem = Clip("goodItem");
        gm.badItem = Clip("badItem");

        // The 3D level shown when the video is off: an inside-out sphere and a slowly turning sky.
        var level = Go("Level");
        gm.modelLevel3d = level.gameObject;
        var sphere = Go("Sphere", level).gameObject;
        // A single triangle at z 20, with normals pointing back toward the origin, which
        // ReverseNormals is set to flip on start.
        sphere.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(0f, 0f, 20f), new Vector3(0f, 1f, 20f), new Vector3(1f, 0f, 20f) },
            normals = new[] { Vector3.back, Vector3.back, Vector3.back },
            triangles = new[] { 0, 1, 2 }
        };
        sphere.AddComponent<ReverseNormals>().flipOnStart = true;
        var sky = Go("Sky", level).gameObject.AddComponent<RandomRotateLoop>();
        // The sky turns about y at a speed between 5 and 20.
        sky.minRotationSpeed = new Vector3(0f, 5f, 0f);
        sky.maxRotationSpeed = new Vector3(0f, 20f, 0f);

        // An arm that reaches the floor is reset; it sits below the items' pitch range.
        var floor = Go("FloorCollider");
        // With radius 2 around y -11, the trigger spans y -13 to -9.
        floor.position = new Vector3(0f, -11f, 0f);
        var floorColl = floor.gameObject.AddComponent<SphereCollider>();
        floorColl.isTrigger = true;
        floorColl.radius = 2f;
        floor.gameObject.AddComponent<FloorCollider>();

        // The arms, in the order the room's "currentarm" indexes them.
        var arms = Go("Arms");
        arms.gameObject.AddComponent<ArmRoot>().cam = cam;
        gm.armsController = new List<ArmController>();
        // This order fixes armsController: index i gets ArmType i, so FrenzyArms at index 4 is the
        // only set that gets a SuperArmController.
        string[] names = { "NormalArms", "MolaArms", "SpiderArms", "BionicoArms", "FrenzyArms" };
        for (int i = 0; i < names.Length; i++)
        {
            var t = Go(names[i], arms);
            var ac = i == 4 ? t.gameObject.AddComponent<SuperArmController>() : t.gameObject.AddComponent<ArmController>();
            t.gameObject.AddComponent<AudioSource>();
            ac.type = (ArmType)i;
            ac.shootClips = new[] { Clip("shot") };
            // The arm's scale rises from 0 to 1 by time 0.4 and falls back to 0 at 0.9.
            ac.scaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.4f, 1f), new Keyframe(0.9f, 0f));
            ac.armRange = 12f;
            // Each set has a left and a right arm, 0.5 either side of the centre.
            ac.arms = new List<ArmController.Arm> { Arm(t, "LeftArm", -0.5f), Arm(t, "RightArm", 0.5f) };
            gm.armsController.Add(ac);
        }
        // The first set, NormalArms, starts active.
        gm.armControllerActive = gm.armsController[0];
        var measure = gm.armsController[0].gameObject.AddComponent<MaxDistMeasure>();
        // The measure runs from the left normal arm's root to its fist collider.
        measure.from = gm.armsController[0].arms[0].root;
        measure.to = gm.armsController[0].arms[0].coll.transform;

        var alert = Go("CircleAlphaAlert", cam.transform).gameObject.AddComponent<CircleAlphaAlert>();
        alert.transform.localPosition = new Vector3(0f, 0f, 5f);
        // The alert sits 5 units in front of the camera and starts at zero scale, with ten sprite
        // children named Fuse0 to Fuse9.
        alert.transform.localScale = Vector3.zero;
        alert.size = Vector3.one;
        alert.oddColor = new Color32(255, 255, 255, 80);
        alert.evenColor = new Color32(174, 31, 35, 255);
        for (int i = 0; i < 10; i++) Go("Fuse" + i, alert.transform).gameObject.AddComponent<SpriteRenderer>();

        // The match's screen.
        var hud = Ui<Canvas>(null, "Canvas").transform;
        // The initial score uses rich-text tags for a smaller, white "pts" suffix.
        gm.textScore = Txt(hud, "Score", "0<size=70><color=white>pts</color></size>");
        gm.textTimer = Txt(hud, "Timer", "0");
        Btn(hud, "DebugMaster", gm.OnClickDebugMaster);
        gm.canvasMaster = Ui<Canvas>(hud, "CanvasMaster", false).gameObject;
        gm.footerRoot = Rt("Footer", hud);
        // Footer buttons exist only for types 1 to 4; there is no button for index 0, NormalArms.
        for (int i = 1; i <= 4; i++)
        {
            var b = Ui<ArmButtom>(gm.footerRoot, ((ArmType)i).ToString());
            b.type = (ArmType)i;
            b.fill = Img(b.transform, "Fill");
            // The fill starts empty.
            b.fill.fillAmount = 0f;
            b.amountText = Txt(b.transform, "Amount");
            b.gameObject.AddComponent<Button>().onClick.AddListener(b.OnClickArms);
        }
        var toggle = Btn(hud, "ModelToggle", gm.OnClickChangeModel3D, "VÍDEO");
        gm.toggleTrack = Img(toggle.transform, "Track");
        gm.toggleHandle = Img(gm.toggleTrack.transform, "Handle");
        gm.handleModelToggle = gm.toggleHandle.rectTransform;
        Btn(hud, "Screenshot", gm.OnClickScreenshot);
        Btn(hud, "Settings", gm.OnClickSettings);
        // The ketchup image starts hidden and at zero scale, with an Animator attached.
        var ketchup = Img(hud, "Ketchup", 1f, false);
        ketchup.transform.localScale = Vector3.zero;
        gm.ketchupEffectAnimator = ketchup.gameObject.AddComponent<Animator>();
        gm.flash = Img(hud, "Flash", 0f);
        // Given a GameManager, SettingsGame creates the panel inactive under the HUD.
        gm.screenSettingsGame = SettingsGame(hud, gm);
    }

    static Camera MainCamera()
    {
        var cam = Go("Main Camera").gameObject.AddComponent<Camera>();
        // The tag lets Camera.main find this camera.
        cam.tag = "MainCamera";
        return cam;
    }

    // One arm: root at its rest spot (with the Animator), mesh root stretched along z, the fist's trigger at its end.
    static ArmController.Arm Arm(Transform controller, string name, float x)
    {
        var root = Go(name, controller);
        // ORIGIN_POS is read from this position below, so it must be set before the Arm is built.
        root.localPosition = new Vector3(x, 0f, 1.08f);
        var mesh = Go("Mesh", root);
        var fist = Go("Fist", mesh);
        // The fist is 1 unit along the mesh root's z, at the far end of the stretch.
        fist.localPosition = new Vector3(0f, 0f, 1f);
        var coll = fist.gameObject.AddComponent<SphereCollider>();
        coll.isTrigger = true;
        coll.radius = 0.08f; // grows with the mesh root's stretch: about 1 at full reach
        return new ArmController.Arm { root = root, meshRoot = mesh, animator = root.gameObject.AddComponent<Animator>(), ORIGIN_POS = root.localPosition, coll = coll };
    }

    static void EndGame()
    {
        var c = Ui<Canvas>(null, "Canvas").transform;
        var e = c.gameObject.AddComponent<EndGameController>();
        e.verticalLayout = Column(c, "Layout");
        var l = e.verticalLayout.transform;
        e.scoreText = Txt(l, "Score");
        // Built from the inside out: Photos is created under the layout first, and Content, the
        // innermost object, is the one kept.
        e.content = Rt("Content", Rt("Viewport", Rt("ScrollView", Rt("Photos", l))));
        e.miniWaiting = Spin(Img(l, "MiniWaiting")).gameObject;
        e.fotoPrefab = Resources.Load<GameObject>("Foto");
        // Unlike the ranking screen, all four filter buttons start active here.
        e.btGeneralOn = Btn(l, "GeneralOn", null, "GERAL");
        e.btGeneralOff = Btn(l, "GeneralOff", e.OnClickGeneral, "GERAL");
        e.btFriendsOn = Btn(l, "FriendsOn", null, "AMIGOS");
        e.btFriendsOff = Btn(l, "FriendsOff", e.OnClickFilterFriends, "AMIGOS");
        e.playerSnippetYou = RankingRow(l, "You");
        e.playerSnippetYou.gameObject.AddComponent<Button>().onClick.AddListener(e.OnClickYourself);
        e.textEmptyPlayer = Txt(l, "EmptyPlayer", "VOCÊ AINDA NÃO PONTUOU", false).gameObject;
        e.textGuestPlayer = Txt(l, "GuestPlayer", "ATIVE SEU CADASTRO PARA PONTUAR", false).gameObject;
        e.buttonPlayAgain = Btn(l, "PlayAgain", e.OnClickPlayAgain, "JOGAR NOVAMENTE");
        e.buttonQuit = Btn(l, "Quit", e.OnClickQuit, "SAIR");
        // Both quit buttons call the same OnClickQuit.
        e.buttonQuitSlave = Btn(l, "QuitSlave", e.OnClickQuit, "SAIR");
    }
}
