/*
 * Runs a computer domino player. It reacts to turn-state events from the network manager, runs
 * Deal, Draw and Play as Unity coroutines, and picks a bone and a slot to play. When Play finds
 * two or more candidate moves, it scores them with per-move delegates chosen by difficulty; on
 * HARD it also replays moves against every possible opponent hand made from bones that are neither
 * in its own hand nor on the graph. The delegates take no arguments: they read the current move
 * and opponent hand from shared fields and add into two rank dictionaries, which
 * SimFilterResultsAndSelectMove normalizes and combines. A monitor coroutine sets InterruptSim
 * once the turn runs past its maximum time, and each play is delayed until a minimum turn time has
 * passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Facet.Combinatorics;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class AIPlayer
    : BasePlayer
{
    /// <summary>
    /// Evaluators have no parameters because they read SimEvalMove and SimEvalOppHand, which
    /// EvalCandidateMoves sets before each call.
    /// </summary>
    public delegate void MoveEvalDelegate();

    /// <summary>
    /// Set by the first Awake; any later instance destroys its own game object.
    /// </summary>
    public static AIPlayer instance;

    /// <summary>
    /// Raised by PolitenessMonitor when the turn passes maxTurnTimePolitenessMs. The HARD hand loop
    /// in EvalCandidateMoves checks it and stops early.
    /// </summary>
    bool interruptSim = false;

    /// <summary>
    /// Turn timing limits in milliseconds, measured from turnStartTime and set per difficulty by
    /// InitDifficultySettings.
    /// </summary>
    int minTurnTimePolitenessMs;
    int warningTurnTimePolitenessMs;
    int maxTurnTimePolitenessMs;
    System.DateTime turnStartTime;

    Bone pickedBone = null;
    BoneSlot pickedBoneSlot = null;

    /// <summary>
    /// Distinct (hand bone, graph bone) pairs that can be played this turn, rebuilt by
    /// FindCandidateMoves.
    /// </summary>
    HashSet<CandidateMove> candidateMoves;
    /// <summary>
    /// Score from evaluators that look only at the AI's own hand and the graph. Entries start at 0,
    /// and any entry still at or below 0 is dropped before the move is chosen.
    /// </summary>
    Dictionary<CandidateMove, int> candidateAPrioriMoveRank;
    /// <summary>
    /// Net count of simulated opponent hands that favoured each move (+1 or -1 per hand). It is
    /// only filled on HARD.
    /// </summary>
    Dictionary<CandidateMove, int> candidateAPostioriMoveRank;

    /// <summary>
    /// Distinct ranks that can currently be matched on the graph. The count map holds, for each
    /// rank from 0 to SetSize, how many open slots show that rank.
    /// </summary>
    HashSet<byte> openSlotRanksOnBoneGraph;
    Dictionary<byte, byte> openSlotRanksCountOnBoneGraph;

    /// <summary>
    /// Doubles off the graph that FindRoundEndingDoubles marks, using how many graph bones already
    /// match their rank.
    /// </summary>
    HashSet<Bone> boneIsRoundEndingDouble;
    /// <summary>
    /// Measured speed of the HARD hand loop. It is kept across turns and used to skip the hand
    /// simulation when it would run too long.
    /// </summary>
    uint simHandsPerSecond;

    /// <summary>
    /// Move and opponent hand that the current evaluator call reads. SimEvalOppHand is null during
    /// the hand-only pass.
    /// </summary>
    CandidateMove simEvalMove;
    IList<Bone> simEvalOppHand;
    Dictionary<CandidateMove, MoveEvalDelegate> simEvalMoveDelegates;
    Dictionary<CandidateMove, MoveEvalDelegate> simEvalMoveVsOppHandDelegates;
    /// <summary>
    /// All opponent-hand combinations of the opponent's hand size, drawn from the bones the
    /// opponent could hold.
    /// </summary>
    Combinations<Bone> simOpponentHands;



    /// <summary>
    /// A rank inferred from another player's forced pass. It is cleared on every state change
    /// observed from another player, so it only lasts until that player's next state event.
    /// </summary>
    private static int observedRankOpponentDoesntHold = -1;
    
    public Combinations<Bone> SimOpponentHands
    {
        get { return simOpponentHands; }
        set { simOpponentHands = value; }
    }
    
    public HashSet<Bone> BoneIsRoundEndingDouble
    {
        get { return boneIsRoundEndingDouble; }
        set { boneIsRoundEndingDouble = value; }
    }
    
    public CandidateMove SimEvalMove
    {
        get { return simEvalMove; }
        set { simEvalMove = value; }
    }
    
    public IList<Bone> SimEvalOppHand
    {
        get { return simEvalOppHand; }
        set { simEvalOppHand = value; }
    }
    
    public int MinTurnTimePolitenessMs
    {
        get { return minTurnTimePolitenessMs; }
        set { minTurnTimePolitenessMs = value; }
    }
    
    public int WarningTurnTimePolitenessMs
    {
        get { return warningTurnTimePolitenessMs; }
        set { warningTurnTimePolitenessMs = value; }
    }
    
    public int MaxTurnTimePolitenessMs
    {
        get { return maxTurnTimePolitenessMs; }
        set { maxTurnTimePolitenessMs = value; }
    }
    
    public HashSet<byte> OpenSlotRanksOnBoneGraph
    {
        get { return openSlotRanksOnBoneGraph; }
        set { openSlotRanksOnBoneGraph = value; }
    }
    
    public Dictionary<byte, byte> OpenSlotRanksCountOnBoneGraph
    {
        get { return openSlotRanksCountOnBoneGraph; }
        set { openSlotRanksCountOnBoneGraph = value; }
    }
    
    public uint SimHandsPerSecond
    {
        get { return simHandsPerSecond; }
        set { simHandsPerSecond = value; }
    }

    public bool InterruptSim
    {
        get { return interruptSim; }
        set { interruptSim = value; }
    }

    public Dictionary<CandidateMove, int> CandidateAPrioriMoveRank
    {
        get { return candidateAPrioriMoveRank; }
        set { candidateAPrioriMoveRank = value; }
    }

    public Dictionary<CandidateMove, int> CandidateAPostioriMoveRank
    {
        get { return candidateAPostioriMoveRank; }
        set { candidateAPostioriMoveRank = value; }
    }

    public HashSet<CandidateMove> CandidateMoves
    {
        get { return candidateMoves; }
        set { candidateMoves = value; }
    }

    public DateTime TurnStartTime
    {
        get { return turnStartTime; }
        set { turnStartTime = value; }
    }

    public Bone PickedBone
    {
        get { return pickedBone; }
        set { pickedBone = value; }
    }

    public BoneSlot PickedBoneSlot
    {
        get { return pickedBoneSlot; }
        set { pickedBoneSlot = value; }
    }



    public AIPlayer()
    {
    }



    /// <summary>
    /// Keeps a single instance: a later copy destroys its game object and skips the setup below.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (instance != null)
        {
            Destroy(gameObject);

            return;
        }

        instance = this;

        Nic = PlatformSetup.instance.ComputerDesc;

        InitDifficultySettings();
    }

    /// <summary>
    /// Unsubscribes only when the game manager and net manager still exist, because DeInitDelegates
    /// uses both without checking.
    /// </summary>
    public void OnDestroy()
    {
        if (GameManager.instance == null || GameManager.instance.NetManager == null)
        {
            return;
        }

        DeInitDelegates();
    }

    public override void ResetState()
    {
        base.ResetState();

        PickedBone = null;
    }

    /// <summary>
    /// Removes the handler before adding it, so calling this more than once leaves one subscription
    /// and not several.
    /// </summary>
    public override void InitDelegates()
    {
        if (GameManager.instance == null || GameManager.instance.NetManager == null)
        {
            return;
        }

        DeInitDelegates();

        GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates += OnDoPlayerTurnState;
    }

    void DeInitDelegates()
    {
        GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates -= OnDoPlayerTurnState;
    }

    /// <summary>
    /// Events about this player drive its own coroutines. Events about any other player feed the
    /// inference of a rank that player lacks.
    /// </summary>
    public void OnDoPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates newState)
    {
        if (player == this)
        {
            DoPlayerTurnState(newState);
        }
        else
        {
            ObservePlayerTurnState(player, newState);
        }
    }

    /// <summary>
    /// When the pass counts as proof, collects the rank of every open slot. Only when exactly one
    /// rank is open can the passing player be said to hold no bone of that rank; with two or more
    /// open ranks nothing is recorded.
    /// </summary>
    void ObservePlayerTurnState(BasePlayer player, PlayerTurnStates newState)
    {
        observedRankOpponentDoesntHold = -1;

        // A pass proves the opponent holds nothing that fits only when passing was forced
        // (DoneDrawing) or the boneyard is empty. A voluntary pass proves nothing.
        if (newState == PlayerTurnStates.Pass
            && (player.HasTurnState(PlayerTurnStates.DoneDrawing) || BoneYard.instance.Bones.Count == 0))
        {
            HashSet<byte> missingRankSet = new HashSet<byte>();

            foreach (BoneSlot boneSlot in BoneGraph.instance.BoneSlots)
            {
                int missingRank = boneSlot.CachedParentBone.RankOfSlot(boneSlot);

                if (missingRank != -1)
                {
                    missingRankSet.Add((byte)missingRank);
                }
            }

            if (missingRankSet.Count == 1)
            {
                observedRankOpponentDoesntHold = MLHashSetExteions.GetAnyItem(missingRankSet);
            }
            else
            {
                observedRankOpponentDoesntHold = -1;
            }
        }
    }

    /// <summary>
    /// When resuming, the coroutine for the restored state is restarted and TurnStates is left
    /// unchanged. Otherwise Dealing, Playing and 0 stop all three coroutines and replace the flags,
    /// while the remaining states are ORed in. That is how the wait loops in Play see Pass,
    /// DoneDrawing and DonePlaying once those states come back through OnDoPlayerTurnState.
    /// StopCoroutine with a string only stops coroutines started by that name, so the names must
    /// match the StartCoroutine calls.
    /// </summary>
    void DoPlayerTurnState(PlayerTurnStates newState)
    {
        if (GameManager.instance.ResumingGame)
        {
            switch (newState)
            {
                case PlayerTurnStates.Dealing:
                    StartCoroutine("Deal");
                    break;
                case PlayerTurnStates.Drawing:
                    StartCoroutine("Draw");
                    break;
                case PlayerTurnStates.Playing:
                    StartCoroutine("Play");
                    break;
                default:
                    break;
            }
        }
        else
        {
            switch (newState)
            {
                case PlayerTurnStates.Dealing:
                    StopCoroutine("Deal");
                    StopCoroutine("Draw");
                    StopCoroutine("Play");

                    TurnStates = PlayerTurnStates.Dealing;

                    StartCoroutine("Deal");
                    break;
                case PlayerTurnStates.Drawing:
                    // Drawing is added to the current flags instead of replacing them, so Playing
                    // stays set while Draw runs.
                    TurnStates |= newState;
                    StartCoroutine("Draw");
                    break;
                case (PlayerTurnStates)0:
                    StopCoroutine("Deal");
                    StopCoroutine("Draw");
                    StopCoroutine("Play");

                    TurnStates = (PlayerTurnStates)0;
                    break;
                case PlayerTurnStates.Playing:
                    StopCoroutine("Deal");
                    StopCoroutine("Draw");
                    StopCoroutine("Play");

                    TurnStates = PlayerTurnStates.Playing;

                    StartCoroutine("Play");
                    break;
                default:
                    TurnStates |= newState;
                    break;
            }
        }
    }

    /// <summary>
    /// Draws one random bone every 0.07 seconds with a click sound until the hand reaches
    /// BonesPerPlayer, then reports DoneDealing. A hand that is already full reports at once.
    /// </summary>
    protected IEnumerator Deal()
    {
        GameManager.instance.ResumingGame = false;
        GameManager.instance.ShowBoneYard();

        int bonesPerPlayer = BoneManager.instance.BonesPerPlayer();

        if (Bones.Count < bonesPerPlayer)
        {
            while (Bones.Count < bonesPerPlayer)
            {
                DrawBone(BoneYard.instance.DrawRandomBone());

                FxManager.instance.PlayBoneClickAudioClip();

                yield return new WaitForSeconds(0.07F);
            }
        }

        yield return null;

        GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DoneDealing);
    }
    
    /// <summary>
    /// Takes one full turn. TurnStartTime is set first so the politeness timers measure the whole
    /// turn, including the two frames waited before the board is shown.
    /// </summary>
    public IEnumerator Play()
    {
        TurnStartTime = System.DateTime.Now;

        yield return null;
        yield return null;

        GameManager.instance.ResumingGame = false;
        GameManager.instance.ShowBoneGraph();

        DrawedBone = null;
        PickedBone = null;
        PickedBoneSlot = null;

        // One pass per loop: an opening move, a forced pass or draw, or a chosen play. After a
        // draw, DoneDrawing is set and the loop runs again with the new hand.
        while (!(HasTurnState(PlayerTurnStates.DonePlaying) || HasTurnState(PlayerTurnStates.Pass)))
        {
            // A required round opener in hand is played at once into the first slot, with no
            // evaluation.
            PickedBone = CheckForRoundOpeningMove();

            if (PickedBone != null)
            {
                PickedBoneSlot = BoneGraph.instance.BoneSlots[0];

                yield return StartCoroutine(WaitForMinTurnPoliteness());

                yield return StartCoroutine(PlaySelectedBoneAndSlot());

                break;
            }

            FindCandidateMoves();

            // Zero candidates leads to a draw or a pass. One candidate is played without scoring.
            // Two or more run the difficulty-specific evaluation.
            switch (CandidateMoves.Count)
            {
                case 0:
                    // The player passes only when drawing is not possible. Otherwise it asks to
                    // draw and waits for Draw to report DoneDrawing before looking at the hand
                    // again.
                    if (HasTurnState(PlayerTurnStates.DoneDrawing) || BoneYard.instance.Bones.Count == 0)
                    {
                        yield return StartCoroutine(WaitForMinTurnPoliteness());

                        GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.Pass);

                        while (!HasTurnState(PlayerTurnStates.Pass))
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.Drawing);

                        while (!HasTurnState(PlayerTurnStates.DoneDrawing))
                        {
                            yield return null;
                        }
                    }
                    break;

                case 1:
                    GameManager.instance.NetManager.OnPrompt(
                        this, string.Format(LocStr.instance.Get("{0} is thinking..."), Nic), true);

                    CandidateMove move = CandidateMoves.GetAnyItem();

                    PickedBone = move.SelfBone;
                    // AnyOpenSlot picks a free slot on the matched graph bone, and the played bone
                    // goes there.
                    PickedBoneSlot = move.GraphBone.AnyOpenSlot();

                    yield return StartCoroutine(WaitForMinTurnPoliteness());

                    yield return StartCoroutine(PlaySelectedBoneAndSlot());

                    break;

                default:
                    GameManager.instance.NetManager.OnPrompt(
                        this, string.Format(LocStr.instance.Get("{0} is thinking..."), Nic), true);
                    
                    // Order matters: the open-rank counts and the round-ending doubles must exist
                    // before InitAIDelegates picks evaluators. The monitor must be running while
                    // EvalCandidateMoves yields so it can raise InterruptSim.
                    InterruptSim = false;
                    StartCoroutine("PolitenessMonitor");

                    FindOpenRanksOnBoneGraph();
                    
                    FindRoundEndingDoubles();
                    
                    InitAIDelegates();

                    yield return StartCoroutine("EvalCandidateMoves");
                    
                    // Both coroutines are stopped by name. The monitor would otherwise keep
                    // ticking after the evaluation has finished.
                    StopCoroutine("PolitenessMonitor");
                    StopCoroutine("EvalCandidateMoves");

                    yield return null;

                    SimFilterResultsAndSelectMove();

                    // Drops the per-turn collections after the pick. PickedBone and PickedBoneSlot
                    // are set before this and are not cleared by it.
                    AICleanup();

                    if (PickedBone == null || PickedBoneSlot == null)
                    {
                        yield break;
                    }

                    yield return StartCoroutine(WaitForMinTurnPoliteness());

                    yield return StartCoroutine(PlaySelectedBoneAndSlot());

                    break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Draws a single bone per call. After one frame it reports DoneDrawing, which lets Play look
    /// at the hand again.
    /// </summary>
    public IEnumerator Draw()
    {
        GameManager.instance.ResumingGame = false;

        // An empty boneyard ends Draw without reporting DoneDrawing.
        if (BoneYard.instance.bones.Count == 0)
        {
            yield break;
        }

        Bone bone = BoneYard.instance.DrawRandomBone();

        DrawBone(bone);

        yield return null;

        GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DoneDrawing);
    }
    
    /// <summary>
    /// Sets the timing limits for the difficulty. On EASY the 2000 ms maximum comes before the 5000
    /// ms warning, so PolitenessMonitor stops without showing its message.
    /// </summary>
    void InitDifficultySettings()
    {
        switch (Prefs.instance.Ser.AiDifficulty)
        {
            case AIDifficulty.EASY:
                MinTurnTimePolitenessMs = 750;
                MaxTurnTimePolitenessMs = 2000;
                WarningTurnTimePolitenessMs = 5000;
                break;
            case AIDifficulty.MEDIUM:
                MinTurnTimePolitenessMs = 600;
                WarningTurnTimePolitenessMs = 1000;
                MaxTurnTimePolitenessMs = 3000;
                break;
            case AIDifficulty.HARD:
                MinTurnTimePolitenessMs = 500;
                WarningTurnTimePolitenessMs = 3000;
                MaxTurnTimePolitenessMs = 6000;
                break;
        }
    }

    /// <summary>
    /// Chooses the evaluator set for the difficulty. A difficulty outside the three cases leaves
    /// the delegate maps unchanged.
    /// </summary>
    void InitAIDelegates()
    {
        switch (Prefs.instance.Ser.AiDifficulty)
        {
            case AIDifficulty.EASY:
                InitAIDelegatesEasy();
                break;
            case AIDifficulty.MEDIUM:
                InitAIDelegatesMedium();
                break;
            case AIDifficulty.HARD:
                InitAIDelegatesHard();
                break;
        }
    }

    /// <summary>
    /// EASY gives round-ending doubles a -1 score, which removes them from ranking, and gives every
    /// other move a random positive score.
    /// </summary>
    void InitAIDelegatesEasy()
    {
        simEvalMoveDelegates = new Dictionary<CandidateMove, MoveEvalDelegate>(CandidateMoves.Count);

        foreach (CandidateMove move in CandidateMoves)
        {
            // Each entry starts as null so that += gives a single-target delegate. A null entry is
            // skipped by EvalCandidateMoves.
            simEvalMoveDelegates[move] = null;

            if (BoneIsRoundEndingDouble.Contains(move.SelfBone))
            {
                simEvalMoveDelegates[move] += EvalMoveEasy_RoundEndingDouble;
            }
            else
            {
                simEvalMoveDelegates[move] += EvalMoveEasy_Random;
            }
        }
    }

    /// <summary>
    /// MEDIUM scores moves on the opening bone by the opening rule. Other moves get one evaluator
    /// by bone type, unless the AI holds only one bone, in which case they get none and stay at 0.
    /// </summary>
    void InitAIDelegatesMedium()
    {
        simEvalMoveDelegates = new Dictionary<CandidateMove, MoveEvalDelegate>(CandidateMoves.Count);

        Bone initialBone = BoneGraph.instance.RoundOpeningBone();

        foreach (CandidateMove move in CandidateMoves)
        {
            simEvalMoveDelegates[move] = null;

            if (move.GraphBone == initialBone)
            {
                simEvalMoveDelegates[move] += SimEvalMoveDelegate_BestRoundOpeningMove;
            }
            else
            {
                if (Bones.Count == 1)
                {
                    continue;
                }

                if (BoneIsRoundEndingDouble.Contains(move.SelfBone))
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_IsGoodRoundEndingDoubleMove;
                }
                else if (move.SelfBone.IsDouble())
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_IsAGoodDoubleMove;
                }
                else
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_PointsPlusFollowupMovePoints;
                }
            }
        }
    }

    /// <summary>
    /// HARD adds an opponent-hand evaluator to the MEDIUM-style ones. When the opponent holds a
    /// single bone, only the blocking check runs, because the a priori entry stays null.
    /// </summary>
    void InitAIDelegatesHard()
    {
        simEvalMoveDelegates = new Dictionary<CandidateMove, MoveEvalDelegate>(CandidateMoves.Count);
        simEvalMoveVsOppHandDelegates = new Dictionary<CandidateMove, MoveEvalDelegate>(CandidateMoves.Count);

        Bone initialBone = BoneGraph.instance.RoundOpeningBone();

        foreach (CandidateMove move in CandidateMoves)
        {
            simEvalMoveDelegates[move] = null;
            simEvalMoveVsOppHandDelegates[move] = null;

            if (move.GraphBone == initialBone)
            {
                simEvalMoveDelegates[move] += SimEvalMoveDelegate_BestRoundOpeningMove;
            }
            else
            {
                if (Bones.Count == 1)
                {
                    continue;
                }

                if (DevicePlayer.instance.Bones.Count == 1)
                {
                    simEvalMoveVsOppHandDelegates[move] += SimEvalMoveVsOppHandDelegate_PreventOpponentMove;                    
                }
                else if (BoneIsRoundEndingDouble.Contains(move.SelfBone))
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_IsGoodRoundEndingDoubleMove;
                    simEvalMoveVsOppHandDelegates[move] += SimEvalMoveVsOppHandDelegate_IsGoodRoundEndingDoubleMove;
                }
                else if (move.SelfBone.IsDouble())
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_IsAGoodDoubleMove;
                    simEvalMoveVsOppHandDelegates[move] += SimEvalMoveVsOppHandDelegate_IsGoodDoubleMove;
                }
                else
                {
                    simEvalMoveDelegates[move] += SimEvalMoveDelegate_PointsPlusFollowupMovePoints;
                    simEvalMoveVsOppHandDelegates[move] += SimEvalMoveVsOppHandDelegate_PreventOpponentMove;
                }
            }
        }
    }
    
    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so the score lies between 1 and
    /// int.MaxValue - 1. It is always positive and so survives filtering.
    /// </summary>
    void EvalMoveEasy_Random()
    {
        CandidateAPrioriMoveRank[simEvalMove] = Random.Range(1, int.MaxValue);
    }
    
    /// <summary>
    /// A score of -1 is removed in SimFilterResultsAndSelectMove. The move can then only win
    /// through the fallback that picks the highest RankSum when every score is gone.
    /// </summary>
    void EvalMoveEasy_RoundEndingDouble()
    {
        CandidateAPrioriMoveRank[simEvalMove] = -1;
    }
    
    /// <summary>
    /// Wakes once a second and measures elapsed time from TurnStartTime, not from its own start. At
    /// the warning limit it shows the thinking message once; past the maximum it sets InterruptSim
    /// and ends.
    /// </summary>
    IEnumerator PolitenessMonitor()
    {
        bool showedActivityView = false;

        InterruptSim = false;

        while (true)
        {
            yield return new WaitForSeconds(1);

            System.TimeSpan durationOfSim = System.DateTime.Now - TurnStartTime;

            if (!showedActivityView && durationOfSim.TotalMilliseconds >= warningTurnTimePolitenessMs)
            {
                MessageManager.Instance().Message(
                    "PromptMessages", string.Format(LocStr.instance.Get("{0} is thinking..."), Nic));

                showedActivityView = true;
            }

            if (durationOfSim.TotalMilliseconds > maxTurnTimePolitenessMs)
            {
                InterruptSim = true;
                break;
            }
        }
    }

    /// <summary>
    /// Pads the turn to the minimum time. For example, with a minimum of 600 ms and 250 ms already
    /// spent, it waits 0.35 s; past the minimum, it returns without waiting.
    /// </summary>
    public IEnumerator WaitForMinTurnPoliteness()
    {
        System.TimeSpan durationOfTurn = System.DateTime.Now - TurnStartTime;
        double waitTimeMs = minTurnTimePolitenessMs - durationOfTurn.TotalMilliseconds;

        if (waitTimeMs > 0)
        {
            yield return new WaitForSeconds((float)(waitTimeMs / 1000.0));
        }
    }
    
    /// <summary>
    /// Rebuilds all per-turn sets. In the chickie state only the last played double is a legal
    /// parent; otherwise each open slot's parent bone is a parent. Both rank maps start at 0 for
    /// every candidate, so the evaluators can use += and -=.
    /// </summary>
    void FindCandidateMoves()
    {
        BoneIsRoundEndingDouble = new HashSet<Bone>();

        CandidateMoves = new HashSet<CandidateMove>();

        OpenSlotRanksOnBoneGraph = new HashSet<byte>();
        OpenSlotRanksCountOnBoneGraph = new Dictionary<byte, byte>();

        List<Bone> candidateOpenBones = new List<Bone>();

        if (BoneGraph.instance.IsInChickieState())
        {
            candidateOpenBones.Add(BoneGraph.instance.LastPlayedDoubleBone());
        }
        else
        {
            foreach (BoneSlot boneSlot in BoneGraph.instance.BoneSlots)
            {
                candidateOpenBones.Add(boneSlot.CachedParentBone);
            }
        }

        foreach (Bone bone in Bones)
        {
            foreach (Bone parentBone in candidateOpenBones)
            {
                if (parentBone.MatchesBoneOnGraph(bone))
                {
                    CandidateMove candidateMove = new CandidateMove(bone, parentBone);

                    // The same hand bone may fit several slots of one parent, so duplicate pairs
                    // are skipped. This relies on CandidateMove equality.
                    if (!CandidateMoves.Contains(candidateMove))
                    {
                        CandidateMoves.Add(candidateMove);
                    }
                }
            }
        }

        CandidateAPrioriMoveRank = new Dictionary<CandidateMove, int>(CandidateMoves.Count);
        CandidateAPostioriMoveRank = new Dictionary<CandidateMove, int>(CandidateMoves.Count);

        foreach (CandidateMove candidateMove in CandidateMoves)
        {
            CandidateAPrioriMoveRank[candidateMove] = 0;
            CandidateAPostioriMoveRank[candidateMove] = 0;
        }
    }

    /// <summary>
    /// Counts open slots per rank, with keys from 0 to SetSize included, so that lookups by any
    /// bone rank find an entry. A slot with no parent bone is the opening slot: it adds the
    /// required opener's top rank to the set but not to the counts.
    /// </summary>
    void FindOpenRanksOnBoneGraph()
    {
        for (byte i = 0; i <= BoneManager.instance.SetSize; ++i)
        {
            OpenSlotRanksCountOnBoneGraph[i] = 0;
        }

        foreach (BoneSlot boneSlot in BoneGraph.instance.BoneSlots)
        {
            if (boneSlot.CachedParentBone == null)
            {
                Bone roundOpener = GameManager.instance.RequiredRoundOpeningBone();

                if (roundOpener != null)
                {
                    OpenSlotRanksOnBoneGraph.Add(roundOpener.TopRank);
                }
            }
            else
            {
                int slotRank = boneSlot.CachedParentBone.RankOfSlot(boneSlot);

                if (slotRank != -1)
                {
                    OpenSlotRanksOnBoneGraph.Add((byte)slotRank);
                    // A rank can appear on several slots, so the count can go above one.
                    // PointsPlusFollowupMovePoints skips bones with a rank count above one.
                    ++OpenSlotRanksCountOnBoneGraph[(byte)slotRank];
                }
            }
        }
    }

    /// <summary>
    /// Marks each off-graph double whose rank is already matched by many graph bones. With SetSize
    /// 6, totalBonesPerRank is 7, and a double is marked when more than 3 graph bones match its
    /// rank.
    /// </summary>
    void FindRoundEndingDoubles()
    {
        // This set is the full set minus the graph, so it includes
        // both hands and the boneyard.
        HashSet<Bone> bonesOffGraph = new HashSet<Bone>(BoneManager.instance.Bones);

        foreach (Bone bone in BoneGraph.instance.Bones)
        {
            bonesOffGraph.Remove(bone);
        }

        int totalBonesPerRank = BoneManager.instance.SetSize + 1;

        foreach (Bone evalBone in bonesOffGraph)
        {
            if (!evalBone.IsDouble())
            {
                continue;
            }

            int bonesOnGraphMatchingDouble = BoneGraph.instance.Bones.Count(b => b.RankMatches(evalBone.TopRank));

            if (bonesOnGraphMatchingDouble > totalBonesPerRank - 4)
            {
                BoneIsRoundEndingDouble.Add(evalBone);
            }
        }
    }

    /// <summary>
    /// First runs the hand-only evaluators once per move. On HARD, when the hand simulation is
    /// affordable, it then runs each move's opponent evaluator against every simulated hand until
    /// InterruptSim is raised.
    /// </summary>
    IEnumerator EvalCandidateMoves()
    {
        foreach (CandidateMove move in CandidateMoves)
        {
            if (simEvalMoveDelegates[move] != null)
            {
                SimEvalMove = move;
                SimEvalOppHand = null;

                MoveEvalDelegate evalDelegates = simEvalMoveDelegates[move];

                evalDelegates();
            }
        }

        if (Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD
            && EvalCandidateMoves_CreateSimOpponentHands())
        {

            int handsEvaluated = 0;
            foreach (CandidateMove move in CandidateMoves)
            {
                SimEvalMove = move;

                if (simEvalMoveVsOppHandDelegates[move] != null)
                {
                    MoveEvalDelegate evalDelegates = simEvalMoveVsOppHandDelegates[move];

                    foreach (IList<Bone> oppHand in SimOpponentHands)
                    {
                        if (InterruptSim)
                        {
                            break;
                        }

                        SimEvalOppHand = oppHand;

                        evalDelegates();

                        // The check runs before the increment, so it fires on hands 1, 101, 201
                        // and so on. Each time it updates the measured rate and yields a frame so
                        // the monitor and the frame loop keep running.
                        if (handsEvaluated++ % 100 == 0)
                        {
                            TimeSpan elapsedTime = System.DateTime.Now - TurnStartTime;

                            SimHandsPerSecond = (uint)(handsEvaluated / elapsedTime.TotalSeconds);

                            yield return null;
                        }
                    }
                }

                if (InterruptSim)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds all opponent hands of the opponent's current size from the bones not in the AI hand
    /// or on the graph, minus any bones of the inferred missing rank. It then decides whether
    /// evaluating them fits in the time limit. For example, 10 possible bones and a 3-bone opponent
    /// hand give 120 hands.
    /// </summary>
    bool EvalCandidateMoves_CreateSimOpponentHands()
    {
        int numBonesOpponentIsHolding = DevicePlayer.instance.Bones.Count;
        HashSet<Bone> bonesOpponentMightHold = Sim_GetBonesOpponentCouldHold();

        if (observedRankOpponentDoesntHold != -1)
        {
            bonesOpponentMightHold.RemoveWhere(SimRemoveWhereMatchesRankPlayerDoesNotHold);
        }

        Bone[] bonesUserCanHold = new Bone[bonesOpponentMightHold.Count];

        bonesOpponentMightHold.CopyTo(bonesUserCanHold);

        SimOpponentHands = new Combinations<Bone>(bonesUserCanHold, numBonesOpponentIsHolding);

        bool willEvalSimHands = false;

        // Win Phone won't enumerate hands beyond MAX_INT as of the v7.1
        // http://msdn.microsoft.com/en-us/library/system.array.indexof.aspx
        if (SimOpponentHands.Count <= int.MaxValue)
        {
            willEvalSimHands = true;
        }

        // The time estimate is used only after a measured rate above 100 hands per second exists
        // from an earlier turn. For example, 120 hands times 3 moves is 360, and at 200 per second
        // the long division gives 1, which is within 6.
        if (SimHandsPerSecond > 100u)
        {
            long totalCalculations = SimOpponentHands.Count * CandidateMoves.Count;
            long estimatedRuntimeSecs = Mathf.CeilToInt(totalCalculations / (long)SimHandsPerSecond);

            // The estimate divides by SimHandsPerSecond, so it is in seconds. It
            // is compared against the maximum converted to whole seconds. For example, 6000 ms
            // becomes 6.
            if (estimatedRuntimeSecs > maxTurnTimePolitenessMs / 1000)
            {
                willEvalSimHands = false;
            }
        }

        return willEvalSimHands;
    }
    
    /// <summary>
    /// RemoveWhere predicate: drops any bone showing the rank the opponent was shown not to hold.
    /// </summary>
    static bool SimRemoveWhereMatchesRankPlayerDoesNotHold(Bone oppBone)
    {
        if (oppBone.RankMatches((byte)observedRankOpponentDoesntHold))
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Drops every non-positive score. Each remaining map is then scaled to the range 0 to 1 by
    /// (value - min) / (max - min); when all values are equal the divisor becomes max, so every
    /// move scores 0. For example, scores 2 and 6 become 0 and 1.
    /// </summary>
    void SimFilterResultsAndSelectMove()
    {
        CandidateMove candidateMove = null;

        foreach (CandidateMove candidate in CandidateMoves)
        {
            if (CandidateAPrioriMoveRank[candidate] <= 0)
            {
                CandidateAPrioriMoveRank.Remove(candidate);
            }

            if (CandidateAPostioriMoveRank[candidate] <= 0)
            {
                CandidateAPostioriMoveRank.Remove(candidate);
            }
        }

        Dictionary<CandidateMove, float> moveRank
            = new Dictionary<CandidateMove, float>(CandidateAPrioriMoveRank.Count);

        if (CandidateAPrioriMoveRank.Count > 0)
        {
            int min = CandidateAPrioriMoveRank.Min(o => o.Value);
            int max = CandidateAPrioriMoveRank.Max(o => o.Value);
            int dif = max - min;

            if (dif == 0)
            {
                dif = max;
            }

            foreach (KeyValuePair<CandidateMove, int> pair in CandidateAPrioriMoveRank)
            {
                float adjustedMoveScore = (pair.Value - min) * 1.0f / dif;
                float existingMoveRank;

                if (moveRank.TryGetValue(pair.Key, out existingMoveRank))
                {
                    moveRank[pair.Key] = existingMoveRank + adjustedMoveScore;
                }
                else
                {
                    moveRank[pair.Key] = adjustedMoveScore;
                }
            }
        }

        if (CandidateAPostioriMoveRank.Count > 0)
        {
            int min = CandidateAPostioriMoveRank.Min(o => o.Value);
            int max = CandidateAPostioriMoveRank.Max(o => o.Value);
            int dif = max - min;

            if (dif == 0)
            {
                dif = max;
            }

            // The opponent-hand part is weighted by how full the graph is. It gets a fixed weight
            // of 2 when the opponent has one bone left and the AI has more. For example, 14 of 28
            // bones on the graph give 0.25.
            int totalBones = BoneManager.instance.Bones.Length;
            int bonesOnGraph = BoneGraph.instance.Bones.Count;

            float weightRatio;

            if (DevicePlayer.instance.Bones.Count == 1 && Bones.Count > 1)
            {
                weightRatio = 2f;
            }
            else
            {
                weightRatio = 0.5f * bonesOnGraph * 1.0f / totalBones;
            }

            foreach (KeyValuePair<CandidateMove, int> pair in CandidateAPostioriMoveRank)
            {
                float adjustedMoveScore = weightRatio * (pair.Value - min) * 1.0f / dif;
                float existingMoveRank;

                if (moveRank.TryGetValue(pair.Key, out existingMoveRank))
                {
                    moveRank[pair.Key] = existingMoveRank + adjustedMoveScore;
                }
                else
                {
                    moveRank[pair.Key] = adjustedMoveScore;
                }
            }
        }

        // Ties on the combined score go to the bone with the highest RankSum. When no scores
        // survive, the highest RankSum among all candidates is chosen.
        if (moveRank.Count > 0)
        {
            int max = int.MinValue;
            float maxMoveRank = moveRank.Max(o => o.Value);

            var maxRankedMoves = from moveRankValue in moveRank
                                 where moveRankValue.Value == maxMoveRank
                                 select moveRankValue;

            foreach (KeyValuePair<CandidateMove, float> move in maxRankedMoves)
            {
                int moveSizeRank = move.Key.SelfBone.RankSum();

                if (moveSizeRank > max)
                {
                    candidateMove = move.Key;
                    max = moveSizeRank;
                }
            }
        }
        else
        {
            int max = int.MinValue;
            int moveSizeRank = int.MinValue;

            foreach (CandidateMove move in CandidateMoves)
            {
                moveSizeRank = move.SelfBone.RankSum();

                if (moveSizeRank > max)
                {
                    candidateMove = move;
                    max = moveSizeRank;
                }
            }
        }

        // No pick leaves PickedBone unchanged, and Play then ends the turn early when it is null.
        if (candidateMove == null)
        {
            return;
        }

        PickedBone = candidateMove.SelfBone;
        PickedBoneSlot = candidateMove.GraphBone.AnyOpenSlot();
    }

    /// <summary>
    /// For a move onto the round-opening bone, penalizes playing a bone when the hand holds another
    /// double sharing a rank with it, and otherwise rewards the bone's RankSum.
    /// </summary>
    void SimEvalMoveDelegate_BestRoundOpeningMove()
    {
        bool isPreferredDoubleAlternateBone = false;

        foreach (Bone bone in Bones)
        {
            if (bone == SimEvalMove.SelfBone)
            {
                continue;
            }

            if (bone.IsDouble() && bone.RankMatches(SimEvalMove.SelfBone))
            {
                isPreferredDoubleAlternateBone = true;
                break;
            }
        }

        if (isPreferredDoubleAlternateBone)
        {
            // Play solo bone instead of matching double

            CandidateAPrioriMoveRank[SimEvalMove] -= SimEvalMove.SelfBone.RankSum();
        }
        else
        {
            CandidateAPrioriMoveRank[SimEvalMove] += SimEvalMove.SelfBone.RankSum();
        }
    }

    /// <summary>
    /// Rewards a double by twice the points of hand bones that could follow it, including the
    /// double itself, or subtracts 1 when no other hand bone shares its rank.
    /// </summary>
    void SimEvalMoveDelegate_IsAGoodDoubleMove()
    {
        // prefer max very fav double when first played
        if (Prefs.instance.Ser.DoubleBlankPoints > 0 && SimEvalMove.SelfBone.IsDoubleBlank())
        {
            CandidateAPrioriMoveRank[SimEvalMove] = int.MaxValue;

            return;
        }

        int followupDoublesWithChickieToesCount = SimEvalSelfCanFollowUpDoubleWithChickieToesCount(SimEvalMove.SelfBone);

        if (followupDoublesWithChickieToesCount > 0)
        {
            CandidateAPrioriMoveRank[SimEvalMove] += 2 * SimEvalSelfCanFollowupDoubleWithChickieToesPoints(SimEvalMove.SelfBone);
        }
        else
        {
            CandidateAPrioriMoveRank[SimEvalMove] -= 1;
        }
    }
    
    void SimEvalMoveDelegate_IsGoodRoundEndingDoubleMove()
    {
        // prefer max very fav double when first played
        if (Prefs.instance.Ser.DoubleBlankPoints > 0 && SimEvalMove.SelfBone.IsDoubleBlank())
        {
            CandidateAPrioriMoveRank[SimEvalMove] = int.MaxValue;

            return;
        }

        int followupDoublesWithChickieToesCount = SimEvalSelfCanFollowUpDoubleWithChickieToesCount(SimEvalMove.SelfBone);

        // The maximum score goes to a round-ending double that every other bone in hand can
        // follow. Otherwise the score is lowered by the whole hand's points plus the double's own
        // RankSum, so that bone is counted twice.
        if (followupDoublesWithChickieToesCount == Bones.Count - 1)
        {
            CandidateAPrioriMoveRank[SimEvalMove] = int.MaxValue;
        }
        else
        {
            CandidateAPrioriMoveRank[SimEvalMove]
                -= SimEvalSelfPointsInHand() + SimEvalMove.SelfBone.RankSum();
        }
    }

    /// <summary>
    /// Starts from the bone's own RankSum. On a double branch, it subtracts that sum for each other
    /// double in hand sharing a rank with the bone. Otherwise it adds the value of hand bones that
    /// can follow on the newly exposed rank, but only bones whose ranks are each open on at most
    /// one slot and whose top rank is not open at all.
    /// </summary>
    void SimEvalMoveDelegate_PointsPlusFollowupMovePoints()
    {
        int candidateMovePoints = SimEvalMove.SelfBone.RankSum();
        byte followupMoveRank;

        bool candidateMoveBranchWasDouble
            = SimEvalMove.GraphBone.IsDouble();

        // The end that matches the graph bone is covered by the play, so the other end becomes the
        // follow-up rank. When both ends match, the top end is treated as the covered one.
        if (SimEvalMove.GraphBone.RankMatches(SimEvalMove.SelfBone.TopRank))
        {
            followupMoveRank = SimEvalMove.SelfBone.BottomRank;
        }
        else
        {
            followupMoveRank = SimEvalMove.SelfBone.TopRank;
        }

        foreach (Bone aiBone in Bones)
        {
            if (aiBone == SimEvalMove.SelfBone)
            {
                continue;
            }

            if (candidateMoveBranchWasDouble)
            {
                if (aiBone.IsDouble() && aiBone.RankMatches(SimEvalMove.SelfBone))
                {
                    candidateMovePoints -= SimEvalMove.SelfBone.RankSum();
                }

                continue;
            }

            if (OpenSlotRanksCountOnBoneGraph[aiBone.TopRank] > 1)
            {
                continue;
            }

            if (OpenSlotRanksCountOnBoneGraph[aiBone.BottomRank] > 1)
            {
                continue;
            }

            if (aiBone.IsDouble())
            {
                if (aiBone.RankMatches(followupMoveRank) && OpenSlotRanksCountOnBoneGraph[aiBone.TopRank] == 0)
                {
                    candidateMovePoints += SimEvalSelfCanFollowupDoubleWithChickieToesPoints(aiBone);
                }
                else
                {
                    continue;
                }
            }
            else
            {
                if (aiBone.RankMatches(followupMoveRank) && OpenSlotRanksCountOnBoneGraph[aiBone.TopRank] == 0)
                {
                    candidateMovePoints += aiBone.RankSum();
                }
                else
                {
                    continue;
                }
            }
        }

        CandidateAPrioriMoveRank[SimEvalMove] += candidateMovePoints;
    }

    /// <summary>
    /// Casts one vote per simulated hand: +1 when the AI's follow-up points on this double's rank
    /// beat the opponent's, and -1 otherwise, ties included.
    /// </summary>
    void SimEvalMoveVsOppHandDelegate_IsGoodDoubleMove()
    {
        int followupDoublesWithChickieToesPoints = SimEvalSelfCanFollowupDoubleWithChickieToesPoints(SimEvalMove.SelfBone);
        int oppoFollowupDoublesWithChickieToesPoints = SimEvalOppCanFollowupDoubleWithChickieToesPoints(SimEvalMove.SelfBone);

        if (followupDoublesWithChickieToesPoints > oppoFollowupDoublesWithChickieToesPoints)
        {
            CandidateAPostioriMoveRank[SimEvalMove] += 1;
        }
        else
        {
            CandidateAPostioriMoveRank[SimEvalMove] -= 1;
        }
    }

    /// <summary>
    /// Votes per simulated hand. The double-blank and the case where the follow-up count difference
    /// equals the rest of the hand are treated as wins. Otherwise it compares points outside the
    /// double's rank in both hands, and the lower AI total gets +1.
    /// </summary>
    void SimEvalMoveVsOppHandDelegate_IsGoodRoundEndingDoubleMove()
    {
        if (Prefs.instance.Ser.DoubleBlankPoints > 0 && SimEvalMove.SelfBone.IsDoubleBlank())
        {
            CandidateAPostioriMoveRank[SimEvalMove] += 1;

            return;
        }

        int followupDoublesWithChickieToesCount = SimEvalSelfCanFollowUpDoubleWithChickieToesCount(SimEvalMove.SelfBone);
        int oppFollowupDoublesWithChickieToesCount = SimEvalOppCanFollowUpDoubleWithChickieToesCount(SimEvalMove.SelfBone);

        if (followupDoublesWithChickieToesCount - oppFollowupDoublesWithChickieToesCount == Bones.Count - 1)
        {
            CandidateAPostioriMoveRank[SimEvalMove] += 1;
        }
        else
        {
            int pointsInMyHand = 0;
            int pointsInOppHand = 0;

            foreach (Bone myNewHandBone in Bones)
            {
                if (myNewHandBone == SimEvalMove.SelfBone)
                {
                    continue;
                }

                if (myNewHandBone.RankMatches(SimEvalMove.SelfBone))
                {
                    continue;
                }

                pointsInMyHand += myNewHandBone.RankSum();
            }

            foreach (Bone oppBone in SimEvalOppHand)
            {
                if (oppBone.RankMatches(SimEvalMove.SelfBone))
                {
                    continue;
                }

                pointsInOppHand += oppBone.RankSum();
            }

            if (pointsInMyHand < pointsInOppHand)
            {
                CandidateAPostioriMoveRank[SimEvalMove] += 1;
            }
            else
            {
                CandidateAPostioriMoveRank[SimEvalMove] -= 1;
            }
        }
    }

    /// <summary>
    /// Adds a vote for each simulated hand where the opponent holds a bone on the rank this move
    /// covers but not on the rank it exposes. Hands without such a bone add nothing, so the score
    /// never goes below 0.
    /// </summary>
    void SimEvalMoveVsOppHandDelegate_PreventOpponentMove()
    {
        byte followupMoveRank;
        byte parentMoveRank;

        if (SimEvalMove.GraphBone.RankMatches(SimEvalMove.SelfBone.TopRank))
        {
            followupMoveRank = SimEvalMove.SelfBone.BottomRank;
            parentMoveRank = SimEvalMove.SelfBone.TopRank;
        }
        else
        {
            followupMoveRank = SimEvalMove.SelfBone.TopRank;
            parentMoveRank = SimEvalMove.SelfBone.BottomRank;
        }

        bool oppCanPlay = false;

        foreach (Bone oppBone in SimEvalOppHand)
        {
            if (oppBone.RankMatches(parentMoveRank) && !oppBone.RankMatches(followupMoveRank))
            {
                oppCanPlay = true;
            }
        }

        if (oppCanPlay)
        {
            CandidateAPostioriMoveRank[SimEvalMove] += 1;
        }
    }
    
    /// <summary>
    /// Counts other hand bones sharing a rank with the given bone. The bone itself is excluded.
    /// </summary>
    byte SimEvalSelfCanFollowUpDoubleWithChickieToesCount(Bone chickieBone)
    {
        byte satisfiedSelfOnlyDoubles = 0;

        foreach (Bone bone in Bones)
        {
            if (bone == chickieBone)
            {
                continue;
            }

            if (bone.RankMatches(chickieBone))
            {
                ++satisfiedSelfOnlyDoubles;
            }
        }

        return satisfiedSelfOnlyDoubles;
    }

    /// <summary>
    /// Sums RankSum of the given bone and every hand bone sharing a rank with it.
    /// </summary>
    int SimEvalSelfCanFollowupDoubleWithChickieToesPoints(Bone chickieBone)
    {
        int points = 0;

        foreach (Bone bone in Bones)
        {
            if (bone == chickieBone || bone.RankMatches(chickieBone))
            {
                points += bone.RankSum();
            }
        }

        return points;
    }

    /// <summary>
    /// The same count and sum as the self versions, but over SimEvalOppHand. They need that field
    /// set, so they are only valid inside the opponent-hand loop.
    /// </summary>
    byte SimEvalOppCanFollowUpDoubleWithChickieToesCount(Bone chickieBone)
    {
        byte satisfiedOppOnlyDoubles = 0;

        foreach (Bone bone in SimEvalOppHand)
        {
            if (bone == chickieBone)
            {
                continue;
            }

            if (bone.RankMatches(chickieBone))
            {
                ++satisfiedOppOnlyDoubles;
            }
        }

        return satisfiedOppOnlyDoubles;
    }

    int SimEvalOppCanFollowupDoubleWithChickieToesPoints(Bone chickieBone)
    {
        int points = 0;

        foreach (Bone bone in SimEvalOppHand)
        {
            if (bone == chickieBone || bone.RankMatches(chickieBone))
            {
                points += bone.RankSum();
            }
        }

        return points;
    }

    int SimEvalHandSumPointsInHand(IList<Bone> hand)
    {
        int points = 0;

        foreach (Bone bone in hand)
        {
            points += bone.RankSum();
        }

        return points;
    }

    int SimEvalSelfPointsInHand()
    {
        int points = 0;

        foreach (Bone bone in Bones)
        {
            points += bone.RankSum();
        }

        return points;
    }

    /// <summary>
    /// Clears the per-turn collections and evaluator state so the next evaluation starts fresh,
    /// then forces a garbage collection.
    /// </summary>
    void AICleanup()
    {
        CandidateAPostioriMoveRank = null;
        CandidateAPrioriMoveRank = null;
        BoneIsRoundEndingDouble = null;
        CandidateMoves = null;
        OpenSlotRanksOnBoneGraph = null;
        OpenSlotRanksCountOnBoneGraph = null;
        simEvalMoveDelegates = null;
        simEvalMoveVsOppHandDelegates = null;
        SimEvalMove = null;
        SimEvalOppHand = null;

        System.GC.Collect();
    }

    /// <summary>
    /// The full set minus the AI's hand and the graph, which is the opponent's hand plus the
    /// boneyard.
    /// </summary>
    HashSet<Bone> Sim_GetBonesOpponentCouldHold()
    {
        HashSet<Bone> fullList = new HashSet<Bone>(BoneManager.instance.Bones);

        foreach (Bone bone in Bones)
        {
            fullList.Remove(bone);
        }

        foreach (Bone bone in BoneGraph.instance.Bones)
        {
            fullList.Remove(bone);
        }

        return fullList;
    }

    /// <summary>
    /// Returns the required opener only while the game waits for the opening play, only if the bone
    /// is in this hand and not yet on the graph; otherwise it returns null.
    /// </summary>
    Bone CheckForRoundOpeningMove()
    {
        if (GameManager.instance.State.GameState == GameState.GameInProgress_WaitingForOpening)
        {
            Bone suggestedOpening = GameManager.instance.RequiredRoundOpeningBone();

            if (suggestedOpening != null
                && !BoneGraph.instance.Bones.Contains(suggestedOpening)
                && Bones.Contains(suggestedOpening))
            {
                return suggestedOpening;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the bone from the hand and sends the play with the parent's id, or -1 with position
    /// South for the opening slot. It then reports DonePlaying and waits for the bone's animation
    /// to end.
    /// </summary>
    public IEnumerator PlaySelectedBoneAndSlot()
    {
        if (PickedBone == null || PickedBoneSlot == null)
        {
            yield break;
        }

        RemoveBone(PickedBone);

        BonePosition position = BonePosition.South;

        if (PickedBoneSlot.CachedParentBone != null)
        {
            position = PickedBoneSlot.CachedParentBone.PositionOfSlot(PickedBoneSlot);
        }

        BoneGraphNodeModel playBoneGraphNode = new BoneGraphNodeModel(
            PlayerIndex,
            PickedBone.BoneId,
            (PickedBoneSlot.CachedParentBone == null)
                ? (sbyte)-1
                : (sbyte)(PickedBoneSlot.CachedParentBone.BoneId),
            position);

        GameManager.instance.NetManager.OnPlayBone(this, playBoneGraphNode);

        yield return null;

        GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DonePlaying);

        while (PickedBone != null && PickedBone.CachedAnimation.isPlaying)
        {
            yield return null;
        }
    }
}
