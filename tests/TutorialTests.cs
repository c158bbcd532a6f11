using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 6: the tutorial from the menu's tutorial button, lesson by lesson, with next and previous.
public class TutorialTests
{
    // The first prompt of each lesson (Tut70_Undo has none).
    static readonly string[] FirstPrompts =
    {
        "Welcome, in 5 minutes you will be an expert!",
        "Chickie Dominos uses a full dozen dominos...",
        "Goal: Be the first player to draw all your dominos.",
        "Each player draws 5 dominos when playing the Double-6 set.",
        "At the opening of each round, the first domino played is called the 'Spinner'.",
        "Each round opens with a Double, called the 'Spinner'.",
        "Another version of the game uses a Double-9 set...",
        "Each player draws 7 dominos when playing the Double-9 set.",
        "With a Double-9 set, the round opening Double is found by the same rules.",
        "Rule: On your turn, you must play if you can.",
        "When a Double is played, it's called a 'Chickie'!",
        "Rule: On your turn, if you cannot play, you must draw one domino.",
        "Rule: After drawing one, if you still cannot play, you must Pass.",
        "Rule: If a Chickie is played, but cannot be completed, then the round ends.",
        null,
        "Collisions may occur in Chickie Dominos! Fun!",
        "When playing vs. Android, it is fair play, and random draw. The AI does not know what dominos you hold.",
        "Double-Blank is usually worth 0 points.",
        "Finished... Play now!",
    };

    static string Prompt { get { return MessageManager.Instance().messageDisplays[0].spriteText.Text; } }

    static string Name(Bone bone) { return bone == null ? null : bone.TopRank + ":" + bone.BottomRank; }

    // The menu re-shows the tutorial button at normal size every 1.2 s until the tutorial is done.
    static bool TutorialButtonPulses(Bot bot)
    {
        Transform button = UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.gameObject.name == "tutorialButton").transform;
        button.localScale = new Vector3(2, 2, 2);
        bot.Driver.Run(1.5f);
        return button.localScale == Vector3.one;
    }

    // The prompts the screen showed since the last look (the events before the scene line).
    static IEnumerable<string> NewPrompts(string screen)
    {
        return screen.Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => !l.StartsWith("[")).Where(l => l.StartsWith("prompt: > ")).Select(l => l.Substring("prompt: > ".Length));
    }

    [Fact]
    public void TutorialButtonRunsEveryLessonInOrderThenMarksTheTutorialDoneAndReturnsToTheMenu()
    {
        Bot bot = new Bot();
        Assert.True(TutorialButtonPulses(bot));
        var order = new List<int>();
        var prompts = Enumerable.Range(0, FirstPrompts.Length).Select(i => new List<string>()).ToArray();
        string screen = bot.Do("press tutorialButton");
        bool wentBack = false;
        float start = Time.time;
        while (TutorialManager.instance != null && Time.time - start < 300)
        {
            int lesson = TutorialManager.instance.curTaskIndex;
            prompts[lesson].AddRange(NewPrompts(screen));
            if (order.Count == 0 || order[order.Count - 1] != lesson)
            {
                order.Add(lesson);
                Assert.Equal(lesson > 0, Bot.Visible("prevButton"));
                // Next shows on a new lesson only once it is over, unless the lesson shows it itself
                // (Tut70 is over at once, Tut80 and Tut82 show it).
                if (lesson < 14 || lesson > 16) Assert.False(Bot.Visible("nextButton"), "next on lesson " + lesson);
                if (lesson == 2 && !wentBack)
                {
                    // Previous goes back one lesson; next is there at once on a lesson already seen.
                    wentBack = true;
                    screen = bot.Do("press prevButton");
                    Assert.Equal(1, TutorialManager.instance.curTaskIndex);
                    order.Add(1);
                    Assert.True(Bot.Visible("nextButton"));
                    screen = bot.Do("press nextButton");
                    continue;
                }
            }
            if (Bot.Visible("nextButton"))
            {
                screen = bot.Do("press nextButton");
            }
            else
            {
                if (!bot.Act()) bot.Driver.Run(0.2f);
                screen = bot.Driver.Show();
            }
        }
        Assert.Equal(new[] { 0, 1, 2, 1, 2 }.Concat(Enumerable.Range(3, 16)), order);
        for (int i = 0; i < FirstPrompts.Length; i++)
        {
            Assert.Equal(FirstPrompts[i], prompts[i].FirstOrDefault());
        }
        Assert.Equal(Constants.MENU_SCENE, Application.loadedLevelName);
        Assert.True(Prefs.instance.Ser.TutorialCompleted);
        Assert.False(TutorialButtonPulses(bot));
        Assert.Empty(Debug.Errors);
    }

    // Loads the game scene in tutorial mode at the lesson.
    internal static Bot StartLesson(int lesson)
    {
        Bot bot = new Bot();
        // The driver's press would also run 0.2 s; the index has to be set before TutorialTask reads it.
        Assert.True(UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.gameObject.name == "tutorialButton").Press());
        Assert.True(bot.Driver.RunUntil(() => TutorialManager.instance != null, 1));
        TutorialManager.instance.curTaskIndex = lesson;
        TutorialManager.instance.HighestTaskIndex = lesson;
        return bot;
    }

    // ... and runs until the lesson waits for the player.
    static Bot AtLesson(int lesson)
    {
        Bot bot = StartLesson(lesson);
        Assert.True(bot.Driver.RunUntil(() => TutorialManager.instance.CurTask != null && !GameUIController.instance.ModalPanelIsShowing, 10));
        Assert.Equal(TutorialManager.instance.TutTasks[lesson], TutorialManager.instance.CurTask);
        return bot;
    }

    static string Table()
    {
        return string.Join(",", DevicePlayer.instance.Bones.Select(Name)) + " | " + string.Join(",", BoneGraph.instance.Bones.Select(Name))
            + " | turn " + GameManager.instance.State.CurrentTurnPlayer;
    }

    // Left alone for a few seconds, the lesson keeps waiting: same hand, board and turn, no "Good!".
    static void AssertWaits(Bot bot)
    {
        string table = Table();
        bot.Driver.Show();
        bot.Driver.Run(4);
        Assert.DoesNotContain("Good!", NewPrompts(bot.Driver.Show()));
        Assert.NotEqual("> Good!", Prompt);
        Assert.Equal(table, Table());
        Assert.False(Bot.Visible("nextButton"));
    }

    static void AssertWentOn(Bot bot)
    {
        Assert.True(bot.Driver.RunUntil(() => Bot.Visible("nextButton"), 5), bot.Driver.Show());
        Assert.Equal("> Good!", Prompt);
        Assert.Empty(Debug.Errors);
    }

    [Theory]
    [InlineData(3, 5)] // Tut22: double-6 set
    [InlineData(6, 7)] // Tut30, second part: double-9 set
    [InlineData(7, 7)] // Tut32: double-9 set
    public void DrawingLessonGoesOnOnlyWhenTheHandIsFull(int lesson, int handSize)
    {
        Bot bot = AtLesson(lesson);
        bot.Driver.Run(0.5f); // a finger reaches the yard (a tap in the first two frames is lost)
        for (int i = 0; i < handSize - 1; i++) bot.Do("tap yard 0");
        Assert.Equal(handSize - 1, DevicePlayer.instance.Bones.Count);
        AssertWaits(bot);
        bot.Do("tap yard 0");
        AssertWentOn(bot);
        Assert.Equal(handSize, DevicePlayer.instance.Bones.Count);
    }

    [Theory]
    [InlineData(9, "6:6", null)]   // Tut40: the double-six opens the board
    [InlineData(10, null, "3:3")]  // Tut42: onto a toe of the double-3
    [InlineData(17, "0:0", "0:6")] // Tut85: the double blank
    public void PlayingLessonGoesOnOnceTheDominoIsDraggedOntoTheBoard(int lesson, string played, string parent)
    {
        Bot bot = AtLesson(lesson);
        AssertWaits(bot);
        List<Bone> hand = DevicePlayer.instance.Bones.ToList();
        Assert.True(bot.Act());
        AssertWentOn(bot);
        Bone bone = hand.Except(DevicePlayer.instance.Bones).Single();
        Assert.Equal(hand.Count - 1, DevicePlayer.instance.Bones.Count);
        Assert.Contains(bone, BoneGraph.instance.Bones);
        if (played != null) Assert.Equal(played, Name(bone));
        Assert.Equal(parent, Name(bone.CachedParentBone));
    }

    [Fact]
    public void DrawLessonGoesOnOnceTheDrawnDominoIsPicked()
    {
        Bot bot = AtLesson(11); // Tut50
        AssertWaits(bot);
        int hand = DevicePlayer.instance.Bones.Count, yard = BoneYard.instance.Bones.Count;
        bot.Do("press drawButton");
        AssertWaits(bot);
        bot.Do("tap yard 0");
        AssertWentOn(bot);
        Assert.Equal(hand + 1, DevicePlayer.instance.Bones.Count);
        Assert.Equal(yard - 1, BoneYard.instance.Bones.Count);
    }

    [Fact]
    public void PassLessonGoesOnOnceTheTurnPassesToTheComputer()
    {
        Bot bot = AtLesson(12); // Tut60
        AssertWaits(bot);
        int hand = DevicePlayer.instance.Bones.Count;
        bot.Do("press passButton");
        AssertWentOn(bot);
        Assert.Same(AIPlayer.instance, GameManager.instance.CurrentTurnPlayer());
        Assert.Equal(hand, DevicePlayer.instance.Bones.Count);
    }
}
