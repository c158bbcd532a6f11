/*
 * These xUnit tests drive the menu scene through a Bot that sends console commands ("show", "press
 * X", "type X text", "drag slot N"). The Bot returns the screen as text, and its Driver advances
 * game time with Run and RunUntil. The checks cover visible buttons, Prefs.instance.Ser,
 * GameManager state, the Host.Log entries for opened urls and banners, Host.QuitRequested, and an
 * empty Debug.Errors. The menu, prefs and game managers are singletons, so each test starts from a
 * new Bot. One test runs Program.Main on a background task with the console swapped and restores
 * the console in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Jobs 1, 2, 5 and 7: the menu scene as a new user meets it, the new game panel, preferences kept
// from one run to the next, and the menu's panels and links.
public class MenuTests
{
    static bool Logged(string entry)
    {
        // This tests whether one whole log entry equals the text, not whether any entry contains
        // it, so callers pass the full "url ..." line.
        return Host.Log.Contains(entry);
    }

    // Writes a saved game past round 0 and over through GameManager.Store and reopens the menu.
    static void SaveGameOverAndReopenMenu(Bot bot)
    {
        // The round is past 0 and GameOver is set, so the menu must hide resume on the game-over
        // flag alone, even though a game past its first round would otherwise get the button.
        GameStateModel state = new GameStateModel();
        // The "N" format gives a 32-digit hex id without hyphens, so each call stores a game with
        // its own id.
        state.GameId = Guid.NewGuid().ToString("N");
        state.SetSize = 6;
        state.NumPlayers = 2;
        state.RoundNumber = 3;
        state.GameOver = true;
        bot.StoreGameAndReopenMenu(state);
    }

    // Job 1.
    [Fact]
    public void MenuStartShowsVersionThemePulsingTutorialAndResumeOnlyForAGameToContinue()
    {
        Bot bot = new Bot();
        string screen = bot.Do("show");
        Assert.Contains("versionLabel: 2.04", screen);
        Assert.Contains("sound theme song", screen);
        Assert.False(Bot.Visible("resumeButton"));

        // While the tutorial is not done, the pulse shows the button again every 1.2 s; once it
        // is done, the pulse stops and a hidden button stays hidden.
        UIButton tutorial = MenuUIController.instance.tutorialButton;
        // Two hide-and-wait rounds show that the pulse repeats. Each wait allows 1.3 s, just over
        // the 1.2 s period, so a single missed pulse fails the test.
        for (int pulse = 0; pulse < 2; pulse++)
        {
            tutorial.HideAndDisable();
            Assert.False(Bot.Visible("tutorialButton"));
            Assert.True(bot.Driver.RunUntil(() => Bot.Visible("tutorialButton"), 1.3f));
        }
        Prefs.instance.Ser.TutorialCompleted = true;
        // Running one full period after marking the tutorial done lets any pulse that was already
        // due pass before the hide. The 3 s wait that follows then covers more than two periods
        // with no pulse.
        bot.Driver.Run(1.3f);
        tutorial.HideAndDisable();
        Assert.False(bot.Driver.RunUntil(() => Bot.Visible("tutorialButton"), 3f));

        // A game left in its first round: no resume.
        bot.NewGame(6, AIDifficulty.EASY);
        // Options, then its menu button, leaves the game for the menu scene without playing a
        // round, so the saved game is still at round 0.
        bot.Do("press optionsPanelButton");
        bot.Do("press optionsMenuButton");
        Assert.Equal(Constants.MENU_SCENE, Application.loadedLevelName);
        Assert.False(Bot.Visible("resumeButton"));

        // A game played past its first round: resume.
        bot.NewGame(6, AIDifficulty.EASY);
        // This stops at 600 bot actions or when round 0 ends. On failure, the message is the
        // driver's screen dump.
        Assert.True(bot.PlayUntil(() => GameManager.instance.State.RoundNumber > 0, 600), bot.Driver.Show());
        // A modal panel left open at the round's end would stand over the options button, so the
        // test waits up to 10 s for it to close.
        bot.Driver.RunUntil(() => !GameUIController.instance.ModalPanelIsShowing, 10);
        bot.Do("press optionsPanelButton");
        bot.Do("press optionsMenuButton");
        Assert.Contains("resumeButton \"resume game\"", bot.Do("show"));

        // A game that is over: no resume.
        SaveGameOverAndReopenMenu(bot);
        Assert.False(Bot.Visible("resumeButton"));
        Assert.Empty(Debug.Errors);
    }

    // Job 2.
    [Fact]
    public void NewGamePanelChoicesStartTheGame()
    {
        Bot bot = new Bot();
        // These are the panel's defaults when no prefs were stored: the double-6 set, medium AI, 0
        // points for the double-blank, and the nic shown as Player.
        string screen = bot.Do("press playNowCpuButton");
        Assert.Contains("double6SetButton (*)", screen);
        Assert.Contains("aiMediumButton (*)", screen);
        Assert.Contains("doubleBlank0Button (*)", screen);
        Assert.Contains("doubleBlankPoints: double-blank: 0", screen);
        Assert.Contains("nicTextField [Player]", screen);

        // Hard forces the double-9 set; the double-6 set drops hard to medium.
        screen = bot.Do("press aiHardButton");
        Assert.Contains("double9SetButton (*)", screen);
        Assert.Contains("double6SetButton ( )", screen);
        Assert.Contains("aiHardButton (*)", screen);
        Assert.Contains("setLabel: double-nine set", screen);
        screen = bot.Do("press double6SetButton");
        Assert.Contains("double6SetButton (*)", screen);
        Assert.Contains("aiMediumButton (*)", screen);
        Assert.Contains("aiHardButton ( )", screen);
        Assert.Contains("setLabel: double-six set", screen);

        // Choosing easy after the double-9 set keeps that set, so only hard ties AI level and set
        // together.
        bot.Do("press double9SetButton");
        screen = bot.Do("press aiEasyButton");
        Assert.Contains("double9SetButton (*)", screen);
        Assert.Contains("aiEasyButton (*)", screen);
        screen = bot.Do("press doubleBlank50Button");
        Assert.Contains("doubleBlank50Button (*)", screen);
        Assert.Contains("doubleBlankPoints: double-blank: 50", screen);
        bot.Driver.Type("nicTextField", "  Ann  "); // the console's "type" command trims the line itself
        // Typing writes the nic to the prefs at once, before the game starts, with the padding
        // removed.
        Assert.Equal("Ann", Prefs.instance.Ser.PlayerNic);

        bot.Do("press okButton");
        // The ok button loads the game scene. The wait lasts until the GameManager exists and has
        // built its state, up to 2 s.
        Assert.True(bot.Driver.RunUntil(() => GameManager.instance != null && GameManager.instance.State != null, 2));
        Assert.Equal(Constants.GAME_SCENE, Application.loadedLevelName);
        GameStateModel state = GameManager.instance.State;
        Assert.Equal(9, state.SetSize);
        Assert.Equal(50, state.DoubleBlankPoints);
        Assert.Equal(0, state.RoundNumber);
        Assert.Equal("Ann", DevicePlayer.instance.Nic);
        Assert.Equal(AIDifficulty.EASY, Prefs.instance.Ser.AiDifficulty);
        Assert.Equal(2000, AIPlayer.instance.MaxTurnTimePolitenessMs); // the easy computer's pace
        Assert.Contains("double-9 set", bot.Do("show"));
        Assert.Empty(Debug.Errors);
    }

    // Job 5.
    [Fact]
    public void PreferencesChosenBeforeQuittingAreShownInTheNextRun()
    {
        Bot first = new Bot();
        first.Do("press playNowCpuButton");
        first.Do("press aiHardButton");
        first.Do("press doubleBlank50Button");
        first.Do("type nicTextField Ann");
        first.Do("press newGameBackButton");
        first.Do("press quitButton");
        // Quit ends the run only after a short delay, so the test waits up to 1 s for the request.
        Assert.True(first.Driver.RunUntil(() => Host.QuitRequested, 1));

        // The second Bot opens the first one's prefs file, which stands for the next launch
        // reading what the last run stored.
        Bot next = new Bot(first.PrefsFile);
        string screen = next.Do("press playNowCpuButton");
        Assert.Contains("double9SetButton (*)", screen);
        Assert.Contains("aiHardButton (*)", screen);
        Assert.Contains("doubleBlank50Button (*)", screen);
        Assert.Contains("nicTextField [Ann]", screen);
        Assert.Empty(Debug.Errors);
    }

    // Job 7.
    [Fact]
    public void MenuPanelsOpenTheirLinksReturnToMainWithABannerAndQuitWithThanks()
    {
        Bot bot = new Bot();
        bot.Do("press whatsNewButton");
        bot.Do("press reviewButton");
        bot.Do("press upgradeToPaidButton");
        Assert.True(Logged("url http://studio.example/chickie-dominos/release-notes/"));
        // Review and upgrade both open the same market page, so that entry must be logged exactly
        // twice.
        Assert.Equal(2, Host.Log.Count(e => e == "url https://market.android.com/details?id=com.example.dominos2"));
        // Opening these links from the main menu requests no new banner.
        Assert.False(Logged("banner requested"));

        string screen = bot.Do("press socialButton");
        // The social panel replaces the main menu, so neither the SMS button nor the play button
        // is on screen.
        Assert.DoesNotContain("smsTextButton", screen);
        Assert.DoesNotContain("playNowCpuButton", screen);
        bot.Do("press twitterButton");
        bot.Do("press facebookButton");
        bot.Do("press youTubeButton");
        bot.Do("press emailButton");
        Assert.True(Logged("url " + MenuUIController.TWITTER_URL));
        Assert.True(Logged("url " + MenuUIController.FACEBOOK_URL));
        Assert.True(Logged("url " + MenuUIController.YOUTUBE_URL));
        Assert.True(Logged("url mailto:friend@mail.example?subject=Play%20Chickie%20Dominos!"));
        // No ad view shows while the social panel is open.
        Assert.False(MLAdMobManager.instance.AdViewIsShowing);
        screen = bot.Do("press socialBackButton");
        Assert.Contains("playNowCpuButton", screen);
        // Back from social shows the main menu again and requests a banner, which makes the ad
        // view show.
        Assert.Contains("banner requested", screen);
        Assert.True(MLAdMobManager.instance.AdViewIsShowing);

        bot.Do("press creditsButton");
        Assert.False(MLAdMobManager.instance.AdViewIsShowing);
        bot.Do("press studioLinkButton");
        bot.Do("press artistLinkButton");
        bot.Do("press iconsLinkButton");
        bot.Do("press icons2LinkButton");
        Assert.True(Logged("url http://studio.example"));
        Assert.True(Logged("url http://artist.example"));
        Assert.True(Logged("url http://axialis.com"));
        Assert.True(Logged("url http://aha-soft.com"));
        Assert.Contains("banner requested", bot.Do("press creditsBackButton"));
        Assert.True(MLAdMobManager.instance.AdViewIsShowing);

        screen = bot.Do("press quitButton");
        Assert.Contains("prompt: Thanks for playing!", screen);
        // Pressing quit only shows the thanks prompt. The quit request follows after 0.5 s of game
        // time.
        Assert.False(Host.QuitRequested);
        bot.Driver.Run(0.5f);
        Assert.True(Host.QuitRequested);
        Assert.Empty(Debug.Errors);
    }

    // A player at the console who types a line, then nothing more.
    class TypingThenIdle : TextReader
    {
        /// <summary>
        /// The queue holds the typed lines in order. Each is handed out once.
        /// </summary>
        readonly Queue<string> lines;

        public TypingThenIdle(params string[] typed) { lines = new Queue<string>(typed); }

        public override string ReadLine()
        {
            if (lines.Count > 0) return lines.Dequeue();
            // Once the lines run out, the reader blocks for good instead of returning null. Main
            // therefore never sees end of input and can only finish through the quit button.
            Thread.Sleep(Timeout.Infinite);
            return null;
        }
    }

    // Job 7 from the start: the game runs on between commands, so the quit button ends the program.
    [Fact]
    public void TheQuitButtonEndsTheProgramWithNoFurtherCommand()
    {
        TextReader stdin = Console.In;
        TextWriter stdout = Console.Out;
        StringWriter screen = new StringWriter();
        // The drag on the menu gets the "no table on the screen" reply, then the quit button is
        // pressed.
        Console.SetIn(new TypingThenIdle("drag slot 0", "press quitButton"));
        Console.SetOut(screen);
        try
        {
            // Main takes the prefs file path as its only argument. A new Bot is built just to get
            // a fresh path.
            Task<int> run = Task.Run(() => Program.Main(new[] { new Bot().PrefsFile }));
            // If the program does not end within 5 s of the quit press, Wait returns false and the
            // test fails.
            Assert.True(run.Wait(5000));
        }
        finally
        {
            // The real console is put back whether or not the run finished, so later tests write
            // to the real output.
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }
        Assert.Contains("no table on the screen", screen.ToString());
        Assert.Contains("prompt: Thanks for playing!", screen.ToString());
    }

    // The spinner lesson takes the board's open slots away two seconds after its last prompt; a
    // drag under way then lets go at the last point it aimed at, and the host goes on.
    [Fact]
    public void ADragWhoseSlotGoesFromTheBoardLetsGoAndTheHostGoesOn()
    {
        Bot bot = TutorialTests.StartLesson(4);
        // This waits up to 10 s for the lesson's last prompt, from which the two seconds are
        // counted.
        Assert.True(bot.Driver.RunUntil(() => MessageManager.Instance().messageDisplays[0].spriteText.Text == "> After the Opening, any of the Spinner's 4 toes may be played.", 10));
        // At 1.8 s the slots are still there and only the opener is on the board, so the drag
        // starts about 0.2 s before the slots go.
        bot.Driver.Run(1.8f);
        Assert.Equal(1, BoneGraph.instance.Bones.Count);
        string screen = bot.Driver.Execute("drag slot 0");
        Assert.Contains("[game scene]", screen);
        // The drag outlives its slot, yet the domino still lands at North on the opener, the last
        // point it aimed at, and the scene carries on.
        Assert.Contains("board: 6:6 (opener), 5:6 on 6:6 at North", screen);
        Assert.Empty(Debug.Errors);
    }
}
