/*
 * Drives the real game scene through a Bot, either from a new game or from a hand-built
 * GameStateModel that Resume stores and reopens through the menu's resume button. The live
 * singletons (BoneGraph, BoneYard, the two players, GameManager) are then checked. The helpers
 * turn "a:b" strings into double-6 bone ids, build graph nodes and saved games, and snapshot the
 * board and hands as strings so states can be compared across a quit and a restart. BoneOf needs a
 * loaded game, so it is only called after Resume or NewGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 3, 4 and 9: a game against the computer played through pointer events, saved as it goes and
// resumed, the remote seat; then the rules those jobs rest on.
public class GameTests
{
    // Bone id in a double-6 set: ids follow (top, bottom) with top <= bottom.
    static byte Id(int a, int b)
    {
        // Ids run row by row over the lower rank: row t starts at 7t - t(t-1)/2 and holds t:t to
        // t:6. For example 5:5 gives 35 - 10 + 0 = 25, 0:0 gives 0 and 6:6 gives 42 - 15 = 27;
        // swapping a and b gives the same id.
        int t = Math.Min(a, b), u = Math.Max(a, b);
        return (byte)(t * 7 - t * (t - 1) / 2 + (u - t));
    }

    static BoneGraphNodeModel N(byte player, string bone, string parent = null, BonePosition position = BonePosition.East)
    {
        // A null parent becomes -1, the root marker the opening double uses; every double-6 id up
        // to 27 fits the sbyte cast.
        return new BoneGraphNodeModel(player, Parse(bone), parent == null ? (sbyte)-1 : (sbyte)Parse(parent), position);
    }

    static byte Parse(string bone)
    {
        // Only characters 0 and 2 are read, so ranks must be single digits, e.g. "3:5" gives Id(3,
        // 5) = 18 + 2 = 20.
        return Id(bone[0] - '0', bone[2] - '0');
    }

    static Bone BoneOf(string bone)
    {
        return BoneManager.instance.BoneWithId(Parse(bone));
    }

    // Round 1 of a double-6 game (the double-five opens) with the opening of 5:5 complete:
    // open ends 0, 1, 2 and 3.
    static List<BoneGraphNodeModel> Opening()
    {
        // Players alternate starting with player 1 as opener, and the four spokes take North,
        // South, East and West of the double.
        return new List<BoneGraphNodeModel> { N(1, "5:5"), N(0, "0:5", "5:5", BonePosition.North), N(1, "1:5", "5:5", BonePosition.South),
            N(0, "2:5", "5:5", BonePosition.East), N(1, "3:5", "5:5", BonePosition.West) };
    }

    static GameStateModel Saved(GameState gameState, byte turn, string hand0, string hand1, IEnumerable<BoneGraphNodeModel> nodes, byte doubleBlankPoints = 0)
    {
        // Hands are space-separated "a:b" lists and each needs at least one bone, since an empty
        // string reaches Parse as an empty token.
        GameStateModel game = new GameStateModel();
        game.GameId = "saved";
        game.RoundNumber = 1;
        game.SetSize = 6;
        game.NumPlayers = 2;
        game.DoubleBlankPoints = doubleBlankPoints;
        game.GameState = gameState;
        game.CurrentTurnPlayer = turn;
        game.RoundOpeningRequireBoneId = (sbyte)Id(5, 5);
        game.BoneGraphNodes.AddRange(nodes);
        // A round-0 entry worth 3 to player 0 and 9 to player 1, so game totals include it: the
        // double-blank test expects 50 + 3 = 53.
        game.PlayerScores[0] = new Dictionary<byte, int> { { 0, 3 }, { 1, 9 } };
        string[] hands = { hand0, hand1 };
        for (byte i = 0; i < 2; i++)
        {
            PlayerStateModel player = new PlayerStateModel();
            player.Nic = i == 0 ? "Ann" : "Android";
            player.PlayerIndex = i;
            // Only the player on turn gets Playing, and nobody does while the save waits for the
            // start; tests needing other flags overwrite them afterwards.
            player.TurnStates = i == turn && gameState != GameState.WaitingForStart ? PlayerTurnStates.Playing : (PlayerTurnStates)0;
            player.BoneIds = hands[i].Split(' ').Select(Parse).ToArray();
            game.PlayerStates[i] = player;
        }
        return game;
    }

    /// <summary>
    /// Stores the game as the game itself saves one, then resumes it from the menu.
    /// </summary>
    static Bot Resume(GameStateModel game, AIDifficulty difficulty = AIDifficulty.EASY)
    {
        Bot bot = new Bot();
        // Difficulty travels through Prefs, since the GameStateModel built here carries none.
        Prefs.instance.Ser.AiDifficulty = difficulty;
        Prefs.instance.Ser.DoubleBlankPoints = game.DoubleBlankPoints; // the menu's choice the game began with, which the computer reads
        bot.StoreGameAndReopenMenu(game);
        bot.Do("press resumeButton");
        return bot;
    }

    static string Board()
    {
        // Each bone becomes one space-free token "id<parent@position", e.g. "25<-1@None" for the
        // root; graph order is kept, and the token count equals the bone count.
        return string.Join(" ", BoneGraph.instance.Bones.Select(b => b.BoneId + "<" + (b.CachedParentBone == null ? -1 : b.CachedParentBone.BoneId) + "@" + (b.CachedParentBone == null ? BonePosition.None : b.CachedParentBone.PositionOfBone(b))));
    }

    static string Hand(BasePlayer player)
    {
        return string.Join(" ", player.Bones.Select(b => b.BoneId).OrderBy(i => i));
    }

    static bool TurnOf(BasePlayer player)
    {
        // Both must hold: the turn pointer names the player and its state has Playing set.
        return GameManager.instance.CurrentTurnPlayer() == player && player.IsPlayingState();
    }

    [Fact]
    public void WholeGamePlayedThroughPointerEventsReachesGameOverAndTheMenu()
    {
        Bot bot = new Bot();
        bot.NewGame(6, AIDifficulty.EASY);
        GameStateModel game = GameManager.instance.State;
        Assert.True(bot.PlayUntil(() => game.GameOver, 3000), bot.Driver.Show());
        Assert.Equal(7, game.PlayerScores.Count);
        Assert.All(game.PlayerScores.Values, round => Assert.Equal(2, round.Count));
        Assert.True(bot.Driver.RunUntil(() => Application.loadedLevelName == Constants.MENU_SCENE, 10));
        bot.Driver.Run(0.2f);
        Assert.Equal(1, Prefs.instance.Ser.GamesFinished);
        Assert.DoesNotContain("resumeButton", bot.Driver.Show());
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void QuitMidGameThenResumeInTheNextRunContinuesWhereItStood()
    {
        Bot bot = new Bot();
        bot.NewGame(6, AIDifficulty.MEDIUM);
        GameStateModel game = GameManager.instance.State;
        // The snapshot is taken on the device player's turn with at least three bones down, so the
        // resumed game should reopen on that same turn.
        Assert.True(bot.PlayUntil(() => game.RoundNumber == 1 && BoneGraph.instance.Bones.Count >= 3 && TurnOf(DevicePlayer.instance), 2000), bot.Driver.Show());
        string board = Board(), mine = Hand(DevicePlayer.instance), theirs = Hand(AIPlayer.instance);
        int yard = BoneYard.instance.Bones.Count, scored = DevicePlayer.instance.PointsInGame();
        bot.Do("quit");

        // A new Bot over the same prefs file stands for the next launch; only what quitting wrote
        // there carries over.
        Bot next = new Bot(bot.PrefsFile);
        next.Do("press resumeButton");
        Assert.True(next.Driver.RunUntil(() => GameManager.instance != null && TurnOf(DevicePlayer.instance), 5));
        Assert.Equal(board, Board());
        Assert.Equal(mine, Hand(DevicePlayer.instance));
        Assert.Equal(theirs, Hand(AIPlayer.instance));
        Assert.Equal(yard, BoneYard.instance.Bones.Count);
        Assert.Equal(scored, DevicePlayer.instance.PointsInGame());
        // The board must grow past the snapshot's bone count, so play continues from the restored
        // state.
        Assert.True(next.PlayUntil(() => BoneGraph.instance.Bones.Count > board.Split(' ').Length, 200));
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void RemoteSeatMirrorsTheTurnStatesSentToIt()
    {
        Bot bot = Resume(Saved(GameState.GameInProgress_OpeningMade_WaitingForNextPlay, 0, "0:0 3:4", "4:4 4:6", Opening()));
        DominosNetPlayer seat = new GameObject("remote seat").AddComponent<DominosNetPlayer>();
        seat.InitDelegates();
        NetManager net = GameManager.instance.NetManager;
        net.OnDoPlayerTurnState(this, seat, PlayerTurnStates.Dealing);
        net.OnDoPlayerTurnState(this, seat, PlayerTurnStates.DoneDealing);
        // Flags sent to the seat combine: Dealing then DoneDealing leaves both set.
        Assert.Equal(PlayerTurnStates.Dealing | PlayerTurnStates.DoneDealing, seat.TurnStates);
        net.OnDoPlayerTurnState(this, seat, PlayerTurnStates.Playing);
        net.OnDoPlayerTurnState(this, seat, PlayerTurnStates.Drawing);
        net.OnDoPlayerTurnState(this, AIPlayer.instance, (PlayerTurnStates)0);
        // The dealing flags are gone by now, and the zero sent to the computer player leaves this
        // seat untouched.
        Assert.Equal(PlayerTurnStates.Playing | PlayerTurnStates.Drawing, seat.TurnStates);
        GameManager.instance.ResumingGame = true;
        net.OnDoPlayerTurnState(this, seat, (PlayerTurnStates)0);
        // While ResumingGame is set a zero state is ignored; outside a resume it clears every
        // flag.
        Assert.Equal(PlayerTurnStates.Playing | PlayerTurnStates.Drawing, seat.TurnStates);
        GameManager.instance.ResumingGame = false;
        net.OnDoPlayerTurnState(this, seat, (PlayerTurnStates)0);
        Assert.Equal((PlayerTurnStates)0, seat.TurnStates);
    }

    [Fact]
    public void TheBoardPansPinchZoomsAndReframesOnATapWhenNothingIsInView()
    {
        Bot bot = Resume(Saved(GameState.GameInProgress_NextPlayMade, 0, "0:0 3:4", "4:4 4:6", Opening()));
        Transform cam = BoneGraph.instance.camTransform;
        bot.Driver.Run(2);
        Vector3 start = cam.position;
        bot.Do("pan 100 0");
        Assert.True(cam.position.x < start.x);
        float height = cam.position.y;
        bot.Do("pinch in");
        Assert.True(cam.position.y > height);
        height = cam.position.y;
        bot.Do("pinch out");
        Assert.True(cam.position.y < height);
        // Four long pans take every bone and open slot out of view.
        for (int i = 0; i < 4; i++) bot.Do("pan 400 0");
        Assert.False(BoneGraph.instance.AreBonesOrSlotsVisible());
        bot.Do("tap table");
        bot.Driver.Run(2);
        Assert.False(BoneGraph.instance.AreBonesOrSlotsVisible(), cam.position + " " + BoneGraph.instance.State);
    }

    [Theory]
    [InlineData(6, new[] { BonePosition.North, BonePosition.South, BonePosition.East, BonePosition.West })]
    [InlineData(9, new[] { BonePosition.East, BonePosition.West, BonePosition.EE, BonePosition.EW, BonePosition.WE, BonePosition.WW })]
    public void TheOpenerOpensTheSetsOpeningSlots(byte setSize, BonePosition[] opening)
    {
        Bot bot = new Bot();
        bot.NewGame(setSize, AIDifficulty.EASY);
        // The required opener is the set's top double, so its TopRank equals the set size.
        Bone required = GameManager.instance.RequiredRoundOpeningBone();
        Assert.Equal(setSize, required.TopRank);
        Assert.True(bot.PlayUntil(() => BoneGraph.instance.Bones.Count == 1 && BoneGraph.instance.BoneSlots.Count > 1, 300), bot.Driver.Show());
        Assert.Equal(required, BoneGraph.instance.RoundOpeningBone());
        // Both sides are sorted, so only which positions are open matters.
        Assert.Equal(opening.OrderBy(p => p), BoneGraph.instance.BoneSlots.Select(s => required.PositionOfSlot(s)).OrderBy(p => p));
    }

    [Fact]
    public void NobodyHoldsTheRequiredDoubleSoThePlayersDrawInTurnUntilOneDoes()
    {
        // Neither five-bone hand holds the required 5:5, so it must come from the yard.
        Bot bot = Resume(Saved(GameState.WaitingForStart, 0, "0:0 0:1 0:2 0:3 0:4", "1:1 1:2 1:3 1:4 1:6", new BoneGraphNodeModel[0]));
        Assert.True(bot.Driver.RunUntil(() => MessageManager.Instance().messageDisplays[0].spriteText.Text.Contains("Nobody holds the double-five"), 3));
        Assert.True(bot.PlayUntil(() =>
        {
            BasePlayer holder = GameManager.instance.Players.Find(p => p.Bones.Contains(BoneOf("5:5")));
            return holder != null && TurnOf(holder);
        }, 600), bot.Driver.Show());
        // Anything above ten bones in the two hands was drawn. Taking turns from the device means
        // it drew half or one more: 3 and 2 draws give 6 - 5 = 1, 3 and 3 give 0.
        int draws = DevicePlayer.instance.Bones.Count + AIPlayer.instance.Bones.Count - 10;
        int deviceDraws = DevicePlayer.instance.Bones.Count - 5;
        Assert.InRange(deviceDraws * 2 - draws, 0, 1); // the device player drew first, then turn about
        Assert.Equal(GameState.GameInProgress_WaitingForOpening, GameManager.instance.State.GameState);
    }

    [Fact]
    public void AChickieTakesItsThreeToesBeforeAnyOtherPlay()
    {
        List<BoneGraphNodeModel> nodes = Opening();
        // The 3:3 at North of 3:5 is the chickie under test.
        nodes.Add(N(1, "3:3", "3:5", BonePosition.North));
        Bot bot = Resume(Saved(GameState.GameInProgress_NextPlayMade, 0, "1:2 3:4", "4:4 4:6", nodes));
        Bone chickie = BoneOf("3:3");
        Assert.True(bot.Driver.RunUntil(() => TurnOf(DevicePlayer.instance), 2));
        // Every slot belongs to the chickie although ends 0, 1 and 2 are open, so the 1:2 in hand
        // cannot play yet.
        Assert.All(BoneGraph.instance.BoneSlots, s => Assert.Equal(chickie, s.CachedParentBone));
        Assert.Equal(new[] { BonePosition.West, BonePosition.WE, BonePosition.WW }, BoneGraph.instance.BoneSlots.Select(s => chickie.PositionOfSlot(s)).OrderBy(p => p));
        Assert.True(bot.Act());
        Assert.True(bot.Driver.RunUntil(() => TurnOf(AIPlayer.instance), 3));
        Assert.Equal(chickie, BoneOf("3:4").CachedParentBone);
        Assert.Contains(BoneOf("1:2"), DevicePlayer.instance.Bones);
        Assert.Equal(2, BoneGraph.instance.BoneSlots.Count);
    }

    [Fact]
    public void AChickieThatCannotGetItsToesEndsTheRoundAndTheDoubleBlankScoresFifty()
    {
        List<BoneGraphNodeModel> nodes = Opening();
        // Every open end now shows a 3. Once 3:3 is played, five of the seven bones with a 3 are
        // down and the computer holds the other two, one short of three toes.
        nodes.Add(N(0, "0:3", "0:5", BonePosition.North));
        nodes.Add(N(1, "1:3", "1:5", BonePosition.North));
        nodes.Add(N(0, "2:3", "2:5", BonePosition.North));
        Bot bot = Resume(Saved(GameState.GameInProgress_NextPlayMade, 0, "0:0 3:3", "1:1 3:4 3:6 4:6", nodes, 50));
        Assert.True(bot.Driver.RunUntil(() => TurnOf(DevicePlayer.instance), 2));
        Assert.True(bot.Act()); // the 3:3, its only fitting domino
        Assert.True(bot.Driver.RunUntil(() => GameManager.instance.State.RoundFinished, 3), bot.Driver.Show());
        Dictionary<byte, int> scores = GameManager.instance.State.PlayerScores[1];
        // Each hand is scored by what it still holds: the device's 0:0 counts the 50 set above,
        // the computer's 1:1, 3:4, 3:6 and 4:6 give 2 + 7 + 9 + 10 = 28.
        Assert.Equal(50, scores[0]);
        Assert.Equal(2 + 7 + 9 + 10, scores[1]);
        Assert.Equal(53, DevicePlayer.instance.PointsInGame());
        Assert.True(bot.Driver.RunUntil(() => GameManager.instance.State.RoundNumber == 2, 10));
        Assert.Equal(BoneOf("4:4"), GameManager.instance.RequiredRoundOpeningBone());
    }

    [Fact]
    public void EveryonePassingWithAnEmptyYardEndsTheRound()
    {
        GameStateModel game = Saved(GameState.GameInProgress_NextPlayMade, 0, "4:4 4:6", "6:6 4:5", Opening());
        game.PlayerStates[0].TurnStates = PlayerTurnStates.Playing | PlayerTurnStates.Drawing | PlayerTurnStates.DoneDrawing;
        Bot bot = Resume(game);
        BoneYard.instance.Bones.Clear(); // the rest of the yard was drawn
        // Neither 4:4 nor 4:6 fits ends 0 to 3, and the device has already drawn, so only passing
        // is offered.
        Assert.True(bot.Driver.RunUntil(() => Bot.Visible("passButton"), 3), bot.Driver.Show());
        Assert.False(Bot.Visible("drawButton"));
        bot.Do("press passButton");
        Assert.True(bot.Driver.RunUntil(() => GameManager.instance.State.RoundFinished, 10), bot.Driver.Show());
        // Hand pips: 4+4+4+6 = 18 for the device, 6+6+4+5 = 21 for the computer, which cannot play
        // either.
        Assert.Equal(18, GameManager.instance.State.PlayerScores[1][0]);
        Assert.Equal(21, GameManager.instance.State.PlayerScores[1][1]);
    }

    [Theory]
    [InlineData(AIDifficulty.EASY)]
    [InlineData(AIDifficulty.MEDIUM)]
    [InlineData(AIDifficulty.HARD)]
    public void TheComputerPlaysOnlyLegalMoves(AIDifficulty difficulty)
    {
        // With ends 0 to 3 open only 0:4, 1:6 and 2:2 fit; 4:6 and 6:6 match no end.
        Bot bot = Resume(Saved(GameState.GameInProgress_NextPlayMade, 1, "0:0 3:4", "0:4 1:6 2:2 4:6 6:6", Opening()), difficulty);
        List<Bone> before = new List<Bone>(AIPlayer.instance.Bones);
        Assert.True(bot.Driver.RunUntil(() => TurnOf(DevicePlayer.instance), 600), bot.Driver.Show());
        Bone played = before.Single(b => !AIPlayer.instance.Bones.Contains(b));
        Assert.Contains(played, new[] { BoneOf("0:4"), BoneOf("1:6"), BoneOf("2:2") });
        Bone parent = played.CachedParentBone;
        BonePosition at = parent.PositionOfBone(played);
        // A bone at North of its parent must match the parent's top rank, any other position its
        // bottom rank.
        Assert.True(played.RankMatches(at == BonePosition.North ? parent.TopRank : parent.BottomRank), played + " on " + parent + " at " + at);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LastMoveMarker>());
    }

    [Fact]
    public void TheHardComputerPlaysTheDoubleBlankThatEndsTheRound()
    {
        List<BoneGraphNodeModel> nodes = Opening();
        // Every end shows 0 and the computer holds 0:0 plus the only zeros left, 0:4 and 0:6, so a
        // double blank played now can never get three toes.
        nodes.Add(N(1, "0:1", "1:5", BonePosition.North));
        nodes.Add(N(0, "0:2", "2:5", BonePosition.North));
        nodes.Add(N(1, "0:3", "3:5", BonePosition.North));
        Bot bot = Resume(Saved(GameState.GameInProgress_NextPlayMade, 1, "1:1 2:6 3:4", "0:0 0:4 0:6", nodes, 50), AIDifficulty.HARD);
        Assert.True(bot.Driver.RunUntil(() => AIPlayer.instance.Bones.Count < 3, 60), bot.Driver.Show());
        Assert.Contains(BoneOf("0:0"), BoneGraph.instance.Bones);
    }
}
