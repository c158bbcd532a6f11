/*
 * Runs the main menu scene. On Start it sets up labels and input delegates, sizes the play button
 * to its localized text, and shows the resume button only when PlayerPrefs hold an unfinished
 * saved game. Button handlers play a click sound and then switch panels through panelManager, open
 * an external page, or set flags on Prefs.instance before loading "game scene". New-game handlers
 * write each choice straight into Prefs.instance.Ser and redraw the panel through
 * UpdateNewGamePanel, which also keeps HARD difficulty tied to the double-9 set. Prompts go to the
 * "PromptMessages" channel, with promptStar shown for three seconds each time.
 */
using UnityEngine;
using System.Collections;

public class MenuUIController : MonoBehaviour
{
    public const string RENVELIN_URL        = "http://studio.example";
    public const string RELEASE_NOTES_URL   = "http://studio.example/chickie-dominos/release-notes/";
    public const string SELDADOR_URL           = "http://artist.example";
    public const string AXIALIS_URL         = "http://axialis.com";
    public const string AHASOFT_URL         = "http://aha-soft.com";
    public const string MAILTO_URL          = "mailto:friend@mail.example?subject=Play%20Chickie%20Dominos!";
    public const string TWITTER_URL         = "http://twitter.com/share?_=1306855720050&count=none&original_referer=http%3A%2F%2Fstudio.example%2F&text=Play%20Chickie%20Dominos!%20&url=http%3A%2F%2Fstudio.example";
    public const string FACEBOOK_URL        = "http://www.facebook.com/pages/Chickie-Dominos-2/000000000000000";
    public const string YOUTUBE_URL         = "http://www.youtube.com/user/exampledev";

    /// <summary>
    /// Set by the first controller to run Awake; any later controller destroys its own GameObject
    /// instead of replacing this.
    /// </summary>
    public static MenuUIController instance;
    public UIPanelManager panelManager;
    public UIButton playNowCpuButton, resumeButton, tutorialButton;
    public UIPanel mainPanel;
    public SpriteText versionLabel;
    public UIButton promptStar, hiscoresButton, achievementsButton, upgradeToPaidButton;
    public UIPanel newGamePanel;
    public UITextField nicTextField;
    public SpriteText setLabel;
    public UIRadioBtn double6SetButton, double9SetButton, aiEasyButton, aiMediumButton, aiHardButton;
    public SpriteText doubleBlankPoints;
    public UIRadioBtn doubleBlank0Button, doubleBlank50Button;
    public UIPanel creditsPanel, socialPanel;
    public UIButton smsTextButton;
    /// <summary>
    /// Filled by CheckForSavedGame from the stored save; in this class it only decides whether the
    /// resume button is shown.
    /// </summary>
    private GameStateModel gameState;
    AudioSource cachedAudioSource;
    /// <summary>
    /// Looks up the AudioSource on first read and caches it. If none is found the field stays null,
    /// so the next read looks again.
    /// </summary>
    public AudioSource CachedAudioSource
    {
        get
        {
            if (cachedAudioSource == null)
            {
                cachedAudioSource = GetComponent<AudioSource>();
            }
            return cachedAudioSource;
        }
        set
        {
            cachedAudioSource = value;
        }
    }
    public void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
    /// <summary>
    /// InitUI, LocalizeUI and CheckForSavedGame run in that order in the first frame. Unused assets
    /// are then released and a collection is forced, and two frames pass before the theme song.
    /// Debug builds skip the song.
    /// </summary>
    public IEnumerator Start()
    {
        InitUI();
        LocalizeUI();
        CheckForSavedGame();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        yield return null;
        yield return null;
        if (!Debug.isDebugBuild)
        {
            FxManager.instance.PlayThemeSong();
        }
    }
    public void OnApplicationPause(bool pausing)
    {
    }
    public void OnDestroy()
    {
    }
    /// <summary>
    /// Hides the upgrade button for the whole prompt sequence so it cannot be pressed mid-run. The
    /// three prompts come 0.5, 1.5 and 4.5 s after start, and the button returns at 7.5 s.
    /// </summary>
    IEnumerator UpsellPaidVersionTaskAndroid()
    {
        upgradeToPaidButton.HideAndDisable();
        yield return new WaitForSeconds(0.5f);
        Prompt(LocStr.instance.Get("Get the paid version today!"), false);
        yield return new WaitForSeconds(1.0f);
        Prompt(LocStr.instance.Get("No banner ads! And coming soon..."), false);
        yield return new WaitForSeconds(3.0f);
        Prompt(LocStr.instance.Get("Multiplayer over WiFi!"), false);
        yield return new WaitForSeconds(3.0f);
        upgradeToPaidButton.ShowAndEnable();
    }
    /// <summary>
    /// The save is Base64 text holding a serialized SimpleDictModel that maps game ids to further
    /// Base64 text, each holding a GameStateModel. The resume button is hidden first, so every
    /// early return leaves it hidden.
    /// </summary>
    public void CheckForSavedGame()
    {
        string encodedSaves = PlayerPrefs.GetString(Constants.GAME_MANAGER_GAMEID_STATE_PREFS_KEY, string.Empty);
        resumeButton.HideAndDisable();
        if (encodedSaves.Equals(string.Empty))
        {
            return;
        }
        // Only the entry for the last played game id is considered; other saved entries are
        // ignored.
        string gameid = Prefs.instance.Ser.LastGameId;
        if (gameid.EmptyOrNull())
        {
            return;
        }
        SimpleDictModel saves;
        SimpleDictModelSerializer savesSerializer = new SimpleDictModelSerializer();
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Convert.FromBase64String(encodedSaves)))
        {
            saves = savesSerializer.Deserialize(ms, null, typeof(SimpleDictModel)) as SimpleDictModel;
        }
        if (!saves.Dict.ContainsKey(gameid))
        {
            return;
        }
        string encodedState = saves.Dict[gameid];
        GameStateModelSerializer stateSerializer = new GameStateModelSerializer();
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Convert.FromBase64String(encodedState)))
        {
            gameState = stateSerializer.Deserialize(ms, null, typeof(GameStateModel)) as GameStateModel;
        }
        // A game whose RoundNumber is 0, or whose GameOver is true, leaves resume hidden.
        // RoundNumber 2 with GameOver false shows it.
        if (gameState.RoundNumber > 0 && !gameState.GameOver)
        {
            resumeButton.ShowAndEnable();   
        }
    }
    /// <summary>
    /// Clears any prompts still queued from an earlier visit. The tutorial nudge starts only while
    /// the tutorial is not yet completed.
    /// </summary>
    void InitUI()
    {
        versionLabel.Text = "2.04";
        promptStar.HideAndDisable();
        MessageManager.Instance().ClearMessages("PromptMessages");
        nicTextField.SetCommitDelegate(OnNewGameNicCommit);
        nicTextField.AddFocusDelegate(OnNewGameNicFocus);
        if (!Prefs.instance.Ser.TutorialCompleted)
        {
            StartCoroutine(TutorialButtonTask());
        }
    }
    /// <summary>
    /// After 0.5 s, it hides the tutorial button, resets its scale and shows it again every 1.2 s.
    /// TutorialCompleted is checked after each wait, so the loop ends within one cycle of
    /// completion. StopAllCoroutines in OnQuitButton also ends it.
    /// </summary>
    IEnumerator TutorialButtonTask()
    {
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            tutorialButton.HideAndDisable();
            tutorialButton.transform.localScale = Vector3.one;
            tutorialButton.ShowAndEnable();
            yield return new WaitForSeconds(1.2f);
            if (Prefs.instance.Ser.TutorialCompleted)
            {
                yield break;
            }
        }
    }
    void LocalizeUI()
    {
        LocalizePlayNowButton();
    }
    /// <summary>
    /// Fills the text with the lowercased computer description, then widens the button to 1.1 times
    /// the rendered text width, keeping its height. For example, text measuring 200 units gives a
    /// 220-unit button.
    /// </summary>
    void LocalizePlayNowButton()
    {
        float extra = 1.1f;
        playNowCpuButton.Text = string.Format(LocStr.instance.Get("play now vs {0}"), PlatformSetup.instance.ComputerDesc.ToLower());
        SpriteText cpubtnText = playNowCpuButton.spriteText;
        // Takes the absolute value so the width is positive whichever corner has the larger x.
        float width = Mathf.Abs(cpubtnText.TopLeft.x - cpubtnText.BottomRight.x);
        playNowCpuButton.SetSize(width * extra, playNowCpuButton.height);
    }
    /// <summary>
    /// With silent set, no sound plays, but the star still shows. Each call starts its own 3 s hide
    /// timer, so prompts at 0 s and 2 s leave the star hidden from 3 s on.
    /// </summary>
    void Prompt(string msg, bool silent)
    {
        MessageManager.Instance().Message("PromptMessages", msg);
        if (!silent)
        {
            FxManager.instance.PlayUIEventAudioClip();
        }
        promptStar.ShowAndEnable();
        StartCoroutine(PromptStarTask());
    }
    IEnumerator PromptStarTask()
    {
        yield return new WaitForSeconds(3.0f);
        promptStar.HideAndDisable();
    }
    /// <summary>
    /// Reads the preferences and sets the radios and labels to match, without playing sound. HARD
    /// difficulty forces SetSize to 9 before drawing. A SetSize other than 6 or 9 leaves the set
    /// radios and label as they were.
    /// </summary>
    void UpdateNewGamePanel()
    {
        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD)
        {
            Prefs.instance.Ser.SetSize = 9;
        }
        nicTextField.Text = Prefs.instance.Ser.PlayerNic;
        switch (Prefs.instance.Ser.SetSize)
        {
            case 6:
            {
                double6SetButton.Value = true;
                double9SetButton.Value = false;
                // The localized template is lowercased and filled with the localized name at
                // rankNames[6], then the whole result is lowercased again.
                setLabel.Text = string.Format(LocStr.instance.Get("double-{0} set").ToLower(), LocStr.instance.Get(Bone.rankNames[6])).ToLower();
                break;
            }
            case 9:
            {
                double6SetButton.Value = false;
                double9SetButton.Value = true;
                setLabel.Text = string.Format(LocStr.instance.Get("double-{0} set").ToLower(), LocStr.instance.Get(Bone.rankNames[9])).ToLower();
                break;
            }
        }
        // ai difficulty
        aiEasyButton.Value = Prefs.instance.Ser.AiDifficulty == AIDifficulty.EASY;
        aiMediumButton.Value = Prefs.instance.Ser.AiDifficulty == AIDifficulty.MEDIUM;
        aiHardButton.Value = Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD;
        // double-blank points
        doubleBlank0Button.Value = Prefs.instance.Ser.DoubleBlankPoints == 0;
        doubleBlank50Button.Value = Prefs.instance.Ser.DoubleBlankPoints == 50;
        string blankWord = LocStr.instance.Get(Bone.rankNames[0]).ToLower();
        string doubleWord = LocStr.instance.Get("double").ToLower();
        // The label joins the localized words for "double" and rankNames[0] with a hyphen, then
        // adds the point value after a colon.
        doubleBlankPoints.Text = string.Format("{0}-{1}: {2}", doubleWord, blankWord, Prefs.instance.Ser.DoubleBlankPoints);        
    }
    /// <summary>
    /// Recreates the banner that the play, social and credits handlers destroy when leaving the
    /// main panel.
    /// </summary>
    public void OnReturnToMainPanel()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        panelManager.BringIn(mainPanel);
        MessageManager.Instance().ClearMessages("PromptMessages");
        MLAdMobManager.instance.CreateBanner();
    }
    public void OnRenvelinLink()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(RENVELIN_URL);
    }
    /// <summary>
    /// Stopping all coroutines ends the tutorial pulse and pending star timers. The thank-you
    /// prompt and its sound then get 0.5 s before Application.Quit.
    /// </summary>
    public void OnQuitButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        StopAllCoroutines();
        StartCoroutine(OnQuitTask());
    }
    IEnumerator OnQuitTask()
    {
        MessageManager.Instance().ClearMessages("PromptMessages");
        Prompt(LocStr.instance.Get("Thanks for playing!"), false);
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }
    /// <summary>
    /// Clearing all three flags is what separates resume from the tutorial (loadTutorial true) and
    /// new game (newGameRequest true) paths. The banner is removed and AdViewIsShowing cleared
    /// before the scene changes.
    /// </summary>
    public void OnResumeGame()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        Prefs.instance.loadTutorial = false;
        Prefs.instance.showMenu = false;
        Prefs.instance.newGameRequest = false;
        AdMobAndroid.destroyBanner();
        MLAdMobManager.instance.AdViewIsShowing = false;
        Application.LoadLevel("game scene");
    }
    /// <summary>
    /// Refreshes the new-game panel from the preferences before bringing it in, so it opens showing
    /// the stored choices.
    /// </summary>
    public void OnPlayVsCpu()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        UpdateNewGamePanel();
        panelManager.BringIn(newGamePanel);
        AdMobAndroid.destroyBanner();
        MLAdMobManager.instance.AdViewIsShowing = false;
    }
    /// <summary>
    /// Sets only loadTutorial; newGameRequest and showMenu keep whatever values they already held,
    /// and the banner is not destroyed here.
    /// </summary>
    public void OnTutorialButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        Prefs.instance.loadTutorial = true;
        Application.LoadLevel("game scene");
    }
    /// <summary>
    /// Hides the SMS button each time the social panel opens.
    /// </summary>
    public void OnSocialButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        panelManager.BringIn(socialPanel);
        smsTextButton.HideAndDisable();
        AdMobAndroid.destroyBanner();
        MLAdMobManager.instance.AdViewIsShowing = false;
    }
    IEnumerator OnSocialButtonTask()
    {
        yield return new WaitForSeconds(1.0f);
    }
    public void OnCreditsButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        panelManager.BringIn(creditsPanel);
        AdMobAndroid.destroyBanner();
        MLAdMobManager.instance.AdViewIsShowing = false;
    }
    public void OnWhatsNewButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        Application.OpenURL(RELEASE_NOTES_URL);
    }
    public void OnUpdradeToPaidButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL("https://market.android.com/details?id=com.example.dominos2");
    }
    /// <summary>
    /// Does nothing, not even a sound, when 6 is already chosen. Choosing 6 lowers HARD to MEDIUM,
    /// since UpdateNewGamePanel would otherwise force the set back to 9.
    /// </summary>
    public void OnNewGameDouble6()
    {
        if (Prefs.instance.Ser.SetSize == 6)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.SetSize = 6;
        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD)
        {
            Prefs.instance.Ser.AiDifficulty = AIDifficulty.MEDIUM;
        }
        UpdateNewGamePanel();
    }
    /// <summary>
    /// Leaves difficulty alone, because every level is allowed with the double-9 set.
    /// </summary>
    public void OnNewGameDouble9()
    {
        if (Prefs.instance.Ser.SetSize == 9)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.SetSize = 9;
        UpdateNewGamePanel();
    }
    /// <summary>
    /// SetSize is not changed here; UpdateNewGamePanel switches it to 9. For example, a double-6
    /// set on MEDIUM becomes double-9 on HARD.
    /// </summary>
    public void OnNewGameAIHard()
    {
        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.AiDifficulty = AIDifficulty.HARD;
        UpdateNewGamePanel();
    }
    public void OnNewGameAIMedium()
    {
        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.MEDIUM)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.AiDifficulty = AIDifficulty.MEDIUM;
        UpdateNewGamePanel();
    }
    public void OnNewGameAIEasy()
    {
        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.EASY)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.AiDifficulty = AIDifficulty.EASY;
        UpdateNewGamePanel();
    }
    /// <summary>
    /// Follows the same pattern as the other option handlers: no change and no sound when already
    /// selected, otherwise store the value and redraw.
    /// </summary>
    public void OnNewGameDoubleBlank50()
    {
        if (Prefs.instance.Ser.DoubleBlankPoints == 50)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.DoubleBlankPoints = 50;
        UpdateNewGamePanel();
    }
    public void OnNewGameDoubleBlank0()
    {
        if (Prefs.instance.Ser.DoubleBlankPoints == 0)
        {
            return;
        }
        FxManager.instance.PlayUIEventAudioClip();
        Prefs.instance.Ser.DoubleBlankPoints = 0;
        UpdateNewGamePanel();
    }
    /// <summary>
    /// Options and nickname are already in Prefs.instance.Ser through the handlers and the commit
    /// delegate. This only sets the scene flags, clearing loadGameFromResources, before loading.
    /// </summary>
    public void OnNewGameOKButton()
    {
        FxManager.instance.PlayButtonPressAudioClip();
        Prefs.instance.newGameRequest = true;
        Prefs.instance.loadTutorial = false;
        Prefs.instance.loadGameFromResources = null;
        Application.LoadLevel("game scene");
        AdMobAndroid.destroyBanner();
        MLAdMobManager.instance.AdViewIsShowing = false;
    }
    /// <summary>
    /// Stores the trimmed text only when the field commits, so an edit that is never committed is
    /// not saved.
    /// </summary>
    public void OnNewGameNicCommit(IKeyFocusable field)
    {
        Prefs.instance.Ser.PlayerNic = field.Content.Trim();
    }
    public void OnNewGameNicFocus(IKeyFocusable field)
    {
    }
    public void OnSeldadorLink()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(SELDADOR_URL);
    }
    public void OnIconsLink()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(AXIALIS_URL);
    }
    public void OnIcons2Link()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(AHASOFT_URL);
    }
    public void OnReviewAndRateButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        string s = string.Empty;
        s = "https://market.android.com/details?id=com.example.dominos2";
        Application.OpenURL(s);
    }
    public void OnTwitterButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(TWITTER_URL);
    }
    public void OnYouTubeButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(YOUTUBE_URL);
    }
    public void OnFaceBookButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(FACEBOOK_URL);
    }
    public void OnEmailButton()
    {
        FxManager.instance.PlayUIEventAudioClip();
        Application.OpenURL(MAILTO_URL);
    }

    protected enum RADIOBTN_CONTROL_STATE
    {
        True,
        False,
        Disabled,
        Over,
        Active,
    };
}
