// The host's part of the engine: builds the objects of "menu scene" and "game scene" as the scene
// files would (cameras, scripts with their public fields set, prefabs, blank art, EZ GUI controls
// wired to their handlers) and registers them with Application.LoadLevel.
using System;
using UnityEngine;

/// <summary>
/// Each builder runs when Application.LoadLevel loads its scene name, and creates that scene's
/// objects from nothing.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Camera rects are fractions of this 800×480 screen.
    /// </summary>
    public const int ScreenWidth = 800, ScreenHeight = 480;

    /// <summary>
    /// The screen size is set before any scene is built; this must be called before the first
    /// LoadLevel.
    /// </summary>
    public static void Register()
    {
        Screen.width = ScreenWidth;
        Screen.height = ScreenHeight;
        Application.RegisterLevel(Constants.MENU_SCENE, BuildMenu);
        Application.RegisterLevel(Constants.GAME_SCENE, BuildGame);
    }

    // An inactive object; Awake runs when Activate turns it on, after its fields are set.
    static GameObject Make(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        // Components added after this get their fields set before they wake.
        go.active = false;
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    static void Activate(params GameObject[] objects)
    {
        // Objects wake in the order given, so the argument order decides which script wakes first.
        foreach (GameObject go in objects) go.active = true;
    }

    static AudioClip Clip(string name, float length = 0.3f)
    {
        // The clip has no samples; only its name and length are set, with a default length of 0.3
        // s.
        AudioClip clip = new AudioClip();
        clip.name = name;
        clip.length = length;
        return clip;
    }

    static SpriteText Text(string name, Transform parent, string text = "")
    {
        // Text objects become active at once with their text already set.
        SpriteText spriteText = Make(name, parent).AddComponent<SpriteText>();
        spriteText.Text = text;
        Activate(spriteText.gameObject);
        return spriteText;
    }

    static UIButton Button(string name, Transform parent, MonoBehaviour script, string method, string text = null, bool hidden = false)
    {
        GameObject go = Make(name, parent);
        UIButton button = go.AddComponent<UIButton>();
        // The handler is named by target script and method name; controls built with a null script
        // do nothing when pressed.
        button.scriptWithMethodToInvoke = script;
        button.methodToInvoke = method;
        // The caption is a child named "<name> text", which Driver.Show skips because its parent
        // is a button. With no text given, the caption is the button's name.
        button.spriteText = Text(name + " text", go.transform, text ?? name);
        button.SetSize(120, 40);
        // Hidden buttons are hidden before they wake.
        if (hidden) button.HideAndDisable();
        Activate(go);
        return button;
    }

    static UIRadioBtn Radio(string name, Transform parent, MonoBehaviour script, string method)
    {
        GameObject go = Make(name, parent);
        UIRadioBtn radio = go.AddComponent<UIRadioBtn>();
        radio.scriptWithMethodToInvoke = script;
        radio.methodToInvoke = method;
        Activate(go);
        return radio;
    }

    static UIPanel Panel(string name, int index)
    {
        UIPanel panel = Make(name).AddComponent<UIPanel>();
        // The index orders the panel within its manager; panels are root objects.
        panel.index = index;
        Activate(panel.gameObject);
        return panel;
    }

    static void Show(UIPanel panel, bool showing)
    {
        // Turns the panel and all its children on or off together, which also decides whether
        // Driver.Show lists their controls.
        panel.gameObject.SetActiveRecursively(showing);
    }

    // Objects both scenes hold: preferences (kept across loads), strings, platform, sounds, messages.
    static FxManager Common(out MessageManager messages)
    {
        GameObject prefs = Make("Prefs");
        prefs.AddComponent<Prefs>();
        Activate(prefs);

        GameObject platform = Make("Platform");
        platform.AddComponent<LocStr>();
        platform.AddComponent<PlatformSetup>();
        Activate(platform);

        GameObject fx = Make("FxManager");
        fx.AddComponent<AudioSource>();
        FxManager fxManager = fx.AddComponent<FxManager>();
        fxManager.boneClickAudioClip = Clip("bone click");
        fxManager.buttonPressAudioClip = Clip("button press");
        fxManager.roundUpAudioClip = Clip("round up", 2f);
        fxManager.slotPickWarningAudioClip = Clip("slot pick warning");
        fxManager.themeSong = Clip("theme song", 60f);
        fxManager.uiEventAudioClip = Clip("ui event");
        fxManager.chickieAudioClips = new AudioClip[] { Clip("chickie 1", 1f), Clip("chickie 2", 1f) };
        Activate(fx);

        GameObject messagesObject = Make("MessageManager");
        messages = messagesObject.AddComponent<MessageManager>();
        // The single prompt display, fading after 3 s. It is display 0, which is the one
        // Driver.Watch reports.
        MessageManager.MessageDisplay prompt = new MessageManager.MessageDisplay();
        prompt.name = Constants.PROMPT_MESSAGES;
        prompt.fadeDelay = 3f;
        prompt.spriteText = Text("prompt", messagesObject.transform);
        messages.messageDisplays = new MessageManager.MessageDisplay[] { prompt };
        Activate(messagesObject);
        // Both scenes get the same set of objects; the caller gets the sound manager back and the
        // message manager through the out parameter.
        return fxManager;
    }

    static void BuildMenu()
    {
        MessageManager messages;
        Common(out messages);

        GameObject ads = Make("MLAdMobManager");
        ads.AddComponent<MLAdMobManager>().adUnitId = "banner";
        Activate(ads);

        GameObject menuObject = Make("MenuUIController");
        menuObject.AddComponent<AudioSource>();
        MenuUIController menu = menuObject.AddComponent<MenuUIController>();
        // The panel manager is activated before any panel exists.
        UIPanelManager panels = Make("panelManager").AddComponent<UIPanelManager>();
        Activate(panels.gameObject);
        menu.panelManager = panels;

        // Panel indices run 0 to 3 in build order.
        UIPanel main = Panel("mainPanel", 0);
        menu.mainPanel = main;
        menu.versionLabel = Text("versionLabel", main.transform);
        menu.playNowCpuButton = Button("playNowCpuButton", main.transform, menu, "OnPlayVsCpu");
        menu.resumeButton = Button("resumeButton", main.transform, menu, "OnResumeGame", "resume game");
        menu.tutorialButton = Button("tutorialButton", main.transform, menu, "OnTutorialButton", "tutorial");
        // Created with no handler, so pressing it does nothing.
        menu.promptStar = Button("promptStar", main.transform, null, null, "*");
        // Created hidden and without a handler, as are the other two buttons passed true for
        // hidden.
        menu.hiscoresButton = Button("hiscoresButton", main.transform, null, null, "hiscores", true);
        menu.achievementsButton = Button("achievementsButton", main.transform, null, null, "achievements", true);
        menu.upgradeToPaidButton = Button("upgradeToPaidButton", main.transform, menu, "OnUpdradeToPaidButton", "upgrade");
        // Buttons not stored in a menu field are reached only through their handlers.
        Button("whatsNewButton", main.transform, menu, "OnWhatsNewButton", "what's new");
        Button("socialButton", main.transform, menu, "OnSocialButton", "social");
        Button("creditsButton", main.transform, menu, "OnCreditsButton", "credits");
        Button("reviewButton", main.transform, menu, "OnReviewAndRateButton", "review and rate");
        Button("quitButton", main.transform, menu, "OnQuitButton", "quit");

        UIPanel newGame = Panel("newGamePanel", 1);
        menu.newGamePanel = newGame;
        GameObject nicObject = Make("nicTextField", newGame.transform);
        menu.nicTextField = nicObject.AddComponent<UITextField>();
        Activate(nicObject);
        menu.setLabel = Text("setLabel", newGame.transform);
        menu.double6SetButton = Radio("double6SetButton", newGame.transform, menu, "OnNewGameDouble6");
        menu.double9SetButton = Radio("double9SetButton", newGame.transform, menu, "OnNewGameDouble9");
        menu.aiEasyButton = Radio("aiEasyButton", newGame.transform, menu, "OnNewGameAIEasy");
        menu.aiMediumButton = Radio("aiMediumButton", newGame.transform, menu, "OnNewGameAIMedium");
        menu.aiHardButton = Radio("aiHardButton", newGame.transform, menu, "OnNewGameAIHard");
        menu.doubleBlankPoints = Text("doubleBlankPoints", newGame.transform);
        menu.doubleBlank0Button = Radio("doubleBlank0Button", newGame.transform, menu, "OnNewGameDoubleBlank0");
        menu.doubleBlank50Button = Radio("doubleBlank50Button", newGame.transform, menu, "OnNewGameDoubleBlank50");
        Button("okButton", newGame.transform, menu, "OnNewGameOKButton", "OK");
        Button("newGameBackButton", newGame.transform, menu, "OnReturnToMainPanel", "back");

        UIPanel social = Panel("socialPanel", 2);
        menu.socialPanel = social;
        Button("twitterButton", social.transform, menu, "OnTwitterButton", "twitter");
        Button("facebookButton", social.transform, menu, "OnFaceBookButton", "facebook");
        Button("youTubeButton", social.transform, menu, "OnYouTubeButton", "youtube");
        Button("emailButton", social.transform, menu, "OnEmailButton", "email a friend");
        menu.smsTextButton = Button("smsTextButton", social.transform, null, null, "sms", true);
        Button("socialBackButton", social.transform, menu, "OnReturnToMainPanel", "back");

        UIPanel credits = Panel("creditsPanel", 3);
        menu.creditsPanel = credits;
        Button("studioLinkButton", credits.transform, menu, "OnRenvelinLink", "studio");
        Button("artistLinkButton", credits.transform, menu, "OnSeldadorLink", "artist");
        Button("iconsLinkButton", credits.transform, menu, "OnIconsLink", "icons");
        Button("icons2LinkButton", credits.transform, menu, "OnIcons2Link", "more icons");
        Button("creditsBackButton", credits.transform, menu, "OnReturnToMainPanel", "back");

        // Only the main panel is brought in; the others are switched off, so their controls stay
        // out of Driver.Show until the menu shows them.
        panels.BringIn(main);
        Show(newGame, false);
        Show(social, false);
        Show(credits, false);
        // The menu controller wakes last, once every field it uses is set.
        Activate(menuObject);
    }

    /// <summary>
    /// The height above the table is the y of the position; the culling mask also serves as
    /// Driver's raycast mask.
    /// </summary>
    static Camera MakeCamera(string name, Rect rect, float depth, int cullingMask, Vector3 position)
    {
        GameObject go = Make(name);
        Camera cam = go.AddComponent<Camera>();
        cam.fieldOfView = 60;
        cam.nearClipPlane = 0.01f;
        cam.farClipPlane = 100;
        cam.rect = rect;
        cam.depth = depth;
        cam.cullingMask = cullingMask;
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(90, 0, 0); // looking down at the table, +z up the screen
        Activate(go);
        return cam;
    }

    /// <summary>
    /// Empty meshes named "&lt;prefix&gt; &lt;index&gt;".
    /// </summary>
    static Mesh[] Meshes(string prefix, int count)
    {
        Mesh[] meshes = new Mesh[count];
        for (int i = 0; i < count; i++)
        {
            meshes[i] = new Mesh();
            meshes[i].name = prefix + " " + i;
        }
        return meshes;
    }

    static AnimationClip AnimClip(string name, float length)
    {
        AnimationClip clip = new AnimationClip();
        clip.name = name;
        clip.length = length;
        return clip;
    }

    static GameObject BonePrefab(Material material)
    {
        // Made with Host.CreatePrefab rather than Make and never activated here.
        GameObject bone = Host.CreatePrefab("Bone");
        bone.AddComponent<MeshFilter>();
        bone.AddComponent<MeshRenderer>().sharedMaterial = material;
        // A flat box 0.05 wide, 0.01 high and 0.1 long, which Driver's rays can hit on the bone
        // layer.
        bone.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.01f, 0.1f);
        bone.AddComponent<Rigidbody>().isKinematic = true;
        bone.AddComponent<HingeJoint>();
        Animation animation = bone.AddComponent<Animation>();
        // Each clip is added under its own name, so it can be played by that name.
        animation.AddClip(AnimClip("bone flip face up", 0.4f), "bone flip face up");
        animation.AddClip(AnimClip("bone spin new", 0.6f), "bone spin new");
        animation.AddClip(AnimClip("BoneHilite", 1f), "BoneHilite");
        // Bone goes on last, after the renderer, collider, body, joint and animation it sits
        // beside.
        bone.AddComponent<Bone>();
        return bone;
    }

    static void BuildGame()
    {
        MessageManager messages;
        FxManager fx = Common(out messages);
        GameObject marker = Host.CreatePrefab("LastMoveMarker");
        LastMoveMarker lastMoveMarker = marker.AddComponent<LastMoveMarker>();
        // Created directly rather than through Make, so it starts active under the marker prefab.
        GameObject nicText = new GameObject("nicText");
        nicText.transform.parent = marker.transform;
        lastMoveMarker.nicText = nicText.AddComponent<SpriteText>();
        fx.lastMoveMarkerPrefab = lastMoveMarker;
        // Driver.ShowTable finds these notes by type and reports the domino they are parented to.
        GameObject notes = Host.CreatePrefab("ChickieMusicNotes");
        notes.AddComponent<ParticleEmitter>();
        fx.musicNotesPrefab = notes.AddComponent<ChickieMusicNotes>();
        fx.fireworksPrefab = Host.CreatePrefab("Fireworks");
        fx.fireworksPrefab.AddComponent<ParticleEmitter>();

        // The table: the board at the origin, the yard and the player's shelf off to the sides.
        GameObject table = Make("table");
        // Its collider is what Driver's rays hit on open table.
        table.layer = Constants.tableLayer;
        BoxCollider ground = table.AddComponent<BoxCollider>();
        // An 8×8 slab 0.002 thick, centred 0.001 down, so its top is exactly at y 0.
        ground.size = new Vector3(8f, 0.002f, 8f);
        ground.center = new Vector3(0, -0.001f, 0);
        Activate(table);
        // The board and yard views share the top three quarters of the screen and the shelf gets
        // the bottom quarter. On 800×480 that is pixels y 120 to 480 and 0 to 120.
        Rect tableView = new Rect(0, 0.25f, 1, 0.75f), shelfView = new Rect(0, 0, 1, 0.25f);
        // At a height of 0.8, Driver's drag lift comes to 0.2.
        Camera boardCam = MakeCamera("boardCamera", tableView, 0, Constants.bonegraphBonesLayerMask | Constants.bonegraphBoneSlotsLayerMask | Constants.tableLayerMask, new Vector3(0, 0.8f, 0));
        // Same rect as the board camera, above it 20 units along x over the yard. It starts
        // disabled so the board shows first, and Driver reports the view from this flag.
        Camera yardCam = MakeCamera("yardCamera", tableView, 1, Constants.boneyardBonesLayerMask, new Vector3(20, 0.8f, 0));
        yardCam.enabled = false;
        // Above the shelf 20 units the other way, drawn on top of both table views.
        Camera shelfCam = MakeCamera("shelfCamera", shelfView, 2, Constants.playerBonesLayerMask, new Vector3(-20, 1.1f, 0));

        GameObject boneManagerObject = Make("BoneManager");
        BoneManager boneManager = boneManagerObject.AddComponent<BoneManager>();
        // One material shared by the manager and the bone prefab.
        Material boneMaterial = new Material();
        boneMaterial.name = "bone";
        boneManager.boneMaterial = boneMaterial;
        boneManager.bonePrefab = BonePrefab(boneMaterial).GetComponent<Bone>();
        boneManager.boneMeshSetSize6 = Meshes("double-6 bone", 29);
        boneManager.boneMeshSetSize9 = Meshes("double-9 bone", 56);
        boneManager.boneSlotMesh = Meshes("slot", 5);
        // The slot prefab lives on the slot layer with a box 0.2 high; copies come from the
        // recycler below.
        GameObject slot = Host.CreatePrefab("BoneSlot");
        slot.layer = Constants.bonegraphBoneSlotsLayer;
        slot.AddComponent<MeshFilter>();
        slot.AddComponent<MeshRenderer>();
        slot.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.2f, 0.1f);
        slot.AddComponent<BoneSlot>();
        boneManagerObject.AddComponent<GameObjectRecycler>().prefab = slot;

        GameObject graphObject = Make("BoneGraph");
        BoneGraph graph = graphObject.AddComponent<BoneGraph>();
        graph.cam = boardCam;
        graph.camTransform = boardCam.transform;
        // Activated at once, unlike the other game objects.
        GameObject camTarget = Make("camTarget");
        Activate(camTarget);
        graph.camTarget = camTarget.transform;
        // The table's collider.
        graph.groundCollider = ground;
        graph.boneSlotOffsetY = 0.005f;
        graph.boneOffsetY = 0.005f;
        graph.boneModalOffsetY = 0.05f;
        graph.reframeHitMaxDistance = 0.5f;
        graph.camMinHeight = 0.3f;
        graph.camMaxHeight = 3f;
        graph.camTouchDragFactor = 1f;
        graph.pinchRateFactor = 0.005f;

        GameObject yardObject = Make("BoneYard");
        // Sits under the yard camera.
        yardObject.transform.position = new Vector3(20, 0, 0);
        BoneYard yard = yardObject.AddComponent<BoneYard>();
        yard.cam = yardCam;
        yard.camTransform = yardCam.transform;

        GameObject playerObject = Make("DevicePlayer");
        // Sits under the shelf camera.
        playerObject.transform.position = new Vector3(-20, 0, 0);
        DevicePlayer player = playerObject.AddComponent<DevicePlayer>();
        player.cam = shelfCam;
        player.camTransform = shelfCam.transform;
        GameObject shelf = Make("shelf");
        // The shelf collider is on the player's layer, the only layer the shelf camera draws.
        shelf.layer = Constants.playerBonesLayer;
        player.shelfCollider = shelf.AddComponent<BoxCollider>();
        player.shelfTransform = shelf.transform;
        Activate(shelf);

        GameObject uiObject = Make("GameUIController");
        GameUIController ui = uiObject.AddComponent<GameUIController>();
        UIPanelManager panels = Make("panelManager").AddComponent<UIPanelManager>();
        Activate(panels.gameObject);
        ui.panelManager = panels;
        ui.hudPanel = Panel("hudPanel", 0);
        ui.playerStats = new SpriteText[] { Text("player 1 stats", ui.hudPanel.transform), Text("player 2 stats", ui.hudPanel.transform) };
        ui.optionsPanel = Panel("optionsPanel", 1);
        Button("optionsResumeButton", ui.optionsPanel.transform, ui, "OnOptionsResumeButton", "resume");
        Button("optionsMenuButton", ui.optionsPanel.transform, ui, "OnOptionsMenuButton", "main menu");
        // Both panels start switched off.
        Show(ui.hudPanel, false);
        Show(ui.optionsPanel, false);
        ui.playerShelf = Button("playerShelf", uiObject.transform, null, null, "shelf");
        // Auto-draw, draw and pass start hidden and disabled.
        ui.autoDrawButton = Button("autoDrawButton", uiObject.transform, ui, "OnAutoDrawButton", "auto-draw", true);
        ui.drawButton = Button("drawButton", uiObject.transform, ui, "OnDrawButton", "draw", true);
        ui.passButton = Button("passButton", uiObject.transform, ui, "OnPassButton", "pass", true);
        ui.optionsPanelButton = Button("optionsPanelButton", uiObject.transform, ui, "OnOptionsButton", "options");
        ui.currPlayerPoints = Text("currPlayerPoints", uiObject.transform);
        ui.currPlayerBoneCount = Text("currPlayerBoneCount", uiObject.transform);

        GameObject tutorialObject = Make("TutorialManager");
        TutorialManager tutorial = tutorialObject.AddComponent<TutorialManager>();
        tutorial.promptFadeDelay = 6f;
        // Tutorial buttons have no parent.
        tutorial.prevButton = Button("prevButton", null, tutorial, "OnPrevButton", "previous");
        tutorial.nextButton = Button("nextButton", null, tutorial, "OnNextButton", "next");

        GameObject managerObject = Make("GameManager");
        // The GameManager is not activated here; it wakes at the end of the list below.
        managerObject.AddComponent<GameManager>();

        // These wake in this order, with GameManager last so every object it uses has already
        // woken.
        Activate(boneManagerObject, graphObject, yardObject, playerObject, uiObject, tutorialObject, managerObject);
    }
}
