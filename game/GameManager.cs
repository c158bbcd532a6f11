/*
 * Runs the two-player game as a chain of events and coroutines around one shared GameStateModel.
 * Start either resumes the last saved game or calls NewGame, and StartRound then builds the bones,
 * picks the round's opening double and asks every player to deal. Players report back through
 * OnPlayerTurnState, which starts OpeningTurnTask after dealing and drawing, and NextTurnTask
 * after each play or pass. NextTurnTask waits until the bone's animation, begun by OnPlayBone, has
 * finished, then moves the turn on or ends the round. RoundOverTask either starts the next round
 * or hands over to GameOverTask. Save runs after each step, so PlayerPrefs always holds the latest
 * turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs a game against the computer: rounds, turns, the round's opening double, round end, scores,
/// game over, and saving and resuming through PlayerPrefs.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. The last GameManager to wake is the one every other class reaches.
	/// </summary>
	public static GameManager instance;

	/// <summary>
	/// The whole game as saved. Save writes it to PlayerPrefs, and RestoreState replaces it with a
	/// loaded copy.
	/// </summary>
	private GameStateModel state;
	public GameStateModel State { get { return state; } set { state = value; } }

	private NetManager netManager;
	public NetManager NetManager { get { return netManager; } set { netManager = value; } }

	private bool resumingGame = false;
	public bool ResumingGame { get { return resumingGame; } set { resumingGame = value; } }

	/// <summary>
	/// A player's position in this list is its PlayerIndex. SetupPlayers puts the device player at
	/// 0 and the AI at 1.
	/// </summary>
	private List<BasePlayer> players = new List<BasePlayer>(2);
	public List<BasePlayer> Players { get { return players; } set { players = value; } }

	private DisplayMode displayMode = DisplayMode.OwnShelf;
	public DisplayMode DisplayMode { get { return displayMode; } set { displayMode = value; } }

	public float roundOverDelay = 4f;

	/// <summary>
	/// Counts passes in a row. Any play resets it, and so do a new round and a restore. With two
	/// players, two passes in a row and an empty yard end the round.
	/// </summary>
	private int passesInRow = 0;
	/// <summary>
	/// True from OnPlayBone until BoneGraph's Play coroutine has finished. NextTurnTask waits on it
	/// before it reads the board.
	/// </summary>
	private bool playInProgress = false;

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	public void Start()
	{
		if (Prefs.instance.loadTutorial)
		{
			return; // TutorialManager boots its own games
		}
		// The request flag is cleared first, so the next Start tries to resume this game instead
		// of starting another.
		if (Prefs.instance.newGameRequest)
		{
			Prefs.instance.newGameRequest = false;
			NewGame();
		}
		else if (!ResumeGame(Prefs.instance.Ser.LastGameId))
		{
			NewGame();
		}
	}

	/// <summary>
	/// Rounds are numbered from 0, and RoundOverTask ends the game once RoundNumber reaches
	/// SetSize. A double-six set therefore plays 7 rounds, opening with the doubles 6-6 down to
	/// 0-0.
	/// </summary>
	public byte NumRounds()
	{
		return State.SetSize;
	}

	public BasePlayer CurrentTurnPlayer()
	{
		return Players[State.CurrentTurnPlayer];
	}

	public Bone RequiredRoundOpeningBone()
	{
		// A negative id marks a round with no required opening bone, so null is returned.
		if (State == null || State.RoundOpeningRequireBoneId < 0) return null;
		return BoneManager.instance.BoneWithId((byte)State.RoundOpeningRequireBoneId);
	}

	public void NewGame()
	{
		State = new GameStateModel();
		// The "N" format gives 32 hex digits with no hyphens. This string is the key of the game's
		// entry in the saved dictionary.
		State.GameId = Guid.NewGuid().ToString("N");
		State.SetSize = Prefs.instance.Ser.SetSize;
		State.DoubleBlankPoints = Prefs.instance.Ser.DoubleBlankPoints;
		State.ClientType = Prefs.instance.Ser.ClientType;
		State.GameType = Prefs.instance.Ser.GameType;
		State.NumPlayers = 2;
		State.RoundNumber = 0;
		SetupPlayers();
		DevicePlayer.instance.Nic = Prefs.instance.Ser.PlayerNic;
		StartRound();
	}

	/// <summary>
	/// The net manager, the computer player and the players list, created when missing.
	/// </summary>
	void SetupPlayers()
	{
		if (VsCpuNetMgr.instance == null)
		{
			new GameObject("VsCpuNetMgr").AddComponent<VsCpuNetMgr>();
		}
		NetManager = VsCpuNetMgr.instance;
		if (AIPlayer.instance == null)
		{
			GameObject ai = new GameObject("AIPlayer");
			ai.transform.position = new Vector3(0, -10, 0); // out of every camera's view
			ai.AddComponent<AIPlayer>();
		}
		Players = new List<BasePlayer>(2) { DevicePlayer.instance, AIPlayer.instance };
		// Each player's index and UI colour come from its position in the list, so the colours
		// follow the players' order.
		for (byte i = 0; i < Players.Count; i++)
		{
			Players[i].PlayerIndex = i;
			Players[i].PlayerUIColor = BasePlayer.playerColors[i];
			Players[i].InitDelegates();
		}
	}

	void StartRound()
	{
		ResetBoard();
		BoneManager.instance.InstantiateBones(State.SetSize);
		// The opening double drops one rank per round. On a double-nine set, round 0 needs 9-9 and
		// round 3 needs 6-6.
		byte rank = (byte)(State.SetSize - State.RoundNumber);
		State.RoundOpeningRequireBoneId = (sbyte)BoneManager.instance.BoneWithRanks(rank, rank).BoneId;
		State.RoundFinished = false;
		State.BoneGraphNodes.Clear();
		// Player 0 holds the turn only until OpeningTurnTask hands it to the holder of the double
		// or to a drawer.
		State.CurrentTurnPlayer = 0;
		passesInRow = 0;
		BoneYard.instance.AddBones(BoneManager.instance.Bones);
		BoneYard.instance.ShuffleAndLayout();
		BoneGraph.instance.PlayUpdateOpenSlots();
		ResumingGame = false;
		OnDoGameState(this, GameState.WaitingForStart);
		Save();
	}

	/// <summary>
	/// Clears the board, the yard and the hands, and destroys the bones.
	/// </summary>
	public void ResetBoard()
	{
		BoneGraph.instance.ResetState();
		BoneYard.instance.ResetState();
		foreach (BasePlayer player in Players)
		{
			if (player != null) player.ResetState();
		}
		BoneManager.instance.DestroyBones();
		playInProgress = false;
	}

	public void OnDoGameState(object sender, GameState newState)
	{
		// The new state is recorded first. Only the cases below act on it; any other state is only
		// stored.
		State.GameState = newState;
		switch (newState)
		{
		case GameState.WaitingForStart:
			ShowBoneYard();
			foreach (BasePlayer player in Players)
			{
				// Each player is told to deal. Their DoneDealing replies come back through
				// OnPlayerTurnState.
				NetManager.OnDoPlayerTurnState(this, player, PlayerTurnStates.Dealing);
			}
			break;
		case GameState.GameInProgress_WaitingForOpening:
		case GameState.GameInProgress_OpeningMade_WaitingForNextPlay:
		case GameState.GameInProgress_NextPlayMade:
		case GameState.GameInProgress_WaitingForPass:
			// All four in-progress states do the same thing: they give the turn to
			// CurrentTurnPlayer.
			GameUIController.instance.UpdatePlayerInfo(CurrentTurnPlayer());
			NetManager.OnDoPlayerTurnState(this, CurrentTurnPlayer(), PlayerTurnStates.Playing);
			break;
		case GameState.RoundOver:
			StartCoroutine(RoundOverTask());
			break;
		case GameState.GameOver:
			StartCoroutine(GameOverTask());
			break;
		}
	}

	/// <summary>
	/// Heard after the players have heard each turn state.
	/// </summary>
	public void OnPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates newState)
	{
		// Ignores events that arrive before a game exists.
		if (State == null || player == null) return;
		switch (newState)
		{
		case PlayerTurnStates.DoneDealing:
			// The search for the opening double waits until every player has finished dealing.
			// Player 0 draws first if nobody holds it.
			if (Players.TrueForAll(p => p.HasTurnState(PlayerTurnStates.DoneDealing)))
			{
				StartCoroutine(OpeningTurnTask(0));
			}
			break;
		case PlayerTurnStates.DoneDrawing:
			Save();
			if (State.GameState == GameState.WaitingForStart)
			{
				// During the opening search the draw passes to the next player; after player 1
				// draws, (1+1)%2 gives player 0.
				StartCoroutine(OpeningTurnTask((player.PlayerIndex + 1) % Players.Count));
			}
			break;
		case PlayerTurnStates.DonePlaying:
			// A play breaks any run of passes.
			passesInRow = 0;
			StartCoroutine(NextTurnTask(player));
			break;
		case PlayerTurnStates.Pass:
			passesInRow++;
			StartCoroutine(NextTurnTask(player));
			break;
		}
	}

	/// <summary>
	/// The holder of the round's opening double plays first. While nobody holds it, the players
	/// draw one bone each in turn, starting with drawer.
	/// </summary>
	IEnumerator OpeningTurnTask(int drawer)
	{
		// Waiting one frame runs the search after the event that started it, instead of inside it.
		yield return null;
		Bone opening = RequiredRoundOpeningBone();
		BasePlayer holder = Players.Find(p => p.Bones.Contains(opening));
		if (holder == null)
		{
			State.CurrentTurnPlayer = (byte)drawer;
			NetManager.OnPrompt(this, string.Format(LocStr.instance.Get("Nobody holds the double-{0}, {1} draws."), LocStr.instance.Get(Bone.rankNames[opening.TopRank]).ToLower(), Players[drawer].Nic), false);
			// The drawer's turn state is reset with the enum's zero value before it is asked to
			// draw.
			NetManager.OnDoPlayerTurnState(this, Players[drawer], (PlayerTurnStates)0);
			NetManager.OnDoPlayerTurnState(this, Players[drawer], PlayerTurnStates.Drawing);
			yield break;
		}
		State.CurrentTurnPlayer = holder.PlayerIndex;
		foreach (BasePlayer player in Players)
		{
			NetManager.OnDoPlayerTurnState(this, player, (PlayerTurnStates)0);
		}
		OnDoGameState(this, GameState.GameInProgress_WaitingForOpening);
		Save();
	}

	public void OnPlayBone(BoneGraphNodeModel playNode)
	{
		// The node is added to the saved state before its animation starts, so a Save during the
		// animation already includes it.
		State.BoneGraphNodes.Add(playNode);
		playInProgress = true;
		StartCoroutine(PlayNodeTask(playNode));
	}

	IEnumerator PlayNodeTask(BoneGraphNodeModel playNode)
	{
		yield return BoneGraph.instance.StartCoroutine(BoneGraph.instance.Play(playNode));
		playInProgress = false;
	}

	/// <summary>
	/// Ends the turn of player once its bone is on the board (so the new slots exist), then ends the
	/// round or gives the next player the turn.
	/// </summary>
	IEnumerator NextTurnTask(BasePlayer player)
	{
		// Waits at least one frame, and then until the bone has been placed. Only after that do
		// the board's slots and its opening bone include the play.
		yield return null;
		while (playInProgress)
		{
			yield return null;
		}
		// The first play moves the game from WaitingForOpening to OpeningMade. Later plays move it
		// to NextPlayMade. A pass leaves the state unchanged.
		if (State.GameState == GameState.GameInProgress_WaitingForOpening && BoneGraph.instance.RoundOpeningBone() != null)
		{
			State.GameState = GameState.GameInProgress_OpeningMade_WaitingForNextPlay;
		}
		else if (player.HasTurnState(PlayerTurnStates.DonePlaying))
		{
			State.GameState = GameState.GameInProgress_NextPlayMade;
		}
		GameUIController.instance.UpdatePlayerInfo(player);
		if (IsRoundOver(player))
		{
			OnDoGameState(this, GameState.RoundOver);
			yield break;
		}
		NetManager.OnDoPlayerTurnState(this, player, (PlayerTurnStates)0);
		// The turn moves on and wraps round: after player 1 comes player 0.
		State.CurrentTurnPlayer = (byte)((player.PlayerIndex + 1) % Players.Count);
		// Announcing the current state again hands the turn to the new current player.
		OnDoGameState(this, State.GameState);
		Save();
	}

	bool IsRoundOver(BasePlayer player)
	{
		if (player.Bones.Count == 0) return true;
		// With every player passing in a row and nothing left to draw, no one can move, so the
		// round ends.
		if (passesInRow >= Players.Count && BoneYard.instance.Bones.Count == 0) return true;
		// After a double, its four chickie positions must be covered. Any bone of that rank not
		// yet on the board counts as still available, including those in hands or the yard. With
		// two toes still open and only one such bone left, 1 < 2, so the round ends.
		if (BoneGraph.instance.IsInChickieState())
		{
			Bone chickie = BoneGraph.instance.LastPlayedDoubleBone();
			int toesMissing = 4;
			foreach (BonePosition pos in Bone.positionsChickie)
			{
				if (chickie.Pos2Bone.ContainsKey(pos)) toesMissing--;
			}
			int toesOffBoard = 0;
			foreach (Bone bone in BoneManager.instance.Bones)
			{
				if (bone.RankMatches(chickie.TopRank) && !BoneGraph.instance.Bones.Contains(bone)) toesOffBoard++;
			}
			if (toesOffBoard < toesMissing) return true;
		}
		return false;
	}

	/// <summary>
	/// Scores the round (each player the points left in hand), then starts the next round or ends
	/// the game after the last one.
	/// </summary>
	IEnumerator RoundOverTask()
	{
		State.RoundFinished = true;
		// Scores are keyed by PlayerIndex and stored under the round's number, so every round's
		// points stay in the save.
		Dictionary<byte, int> scores = new Dictionary<byte, int>();
		string summary = string.Empty;
		foreach (BasePlayer player in Players)
		{
			NetManager.OnDoPlayerTurnState(this, player, (PlayerTurnStates)0);
			scores[player.PlayerIndex] = player.PointsInHand();
			summary += string.Format(" {0}: {1}", player.Nic, player.PointsInHand());
		}
		State.PlayerScores[State.RoundNumber] = scores;
		Save();
		FxManager.instance.PlayRoundUpAudioClip();
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		NetManager.OnPrompt(this, string.Format(LocStr.instance.Get("Round {0} over!"), State.RoundNumber + 1) + summary, true);
		yield return new WaitForSeconds(roundOverDelay);
		// RoundNumber is 0-based, so reaching NumRounds means the last round has been played.
		if (State.RoundNumber >= NumRounds())
		{
			OnDoGameState(this, GameState.GameOver);
			yield break;
		}
		State.RoundNumber++;
		StartRound();
	}

	IEnumerator GameOverTask()
	{
		State.GameOver = true;
		// The lowest game total wins. The comparison is strict, so on a tie the earlier player in
		// the list wins, which is the device player.
		BasePlayer winner = Players[0];
		foreach (BasePlayer player in Players)
		{
			if (player.PointsInGame() < winner.PointsInGame()) winner = player;
		}
		Prefs.instance.Ser.GamesFinished++;
		// Only a device-player win on HARD difficulty counts toward HardAIGamesWon.
		if (winner == DevicePlayer.instance && Prefs.instance.Ser.AiDifficulty == AIDifficulty.HARD)
		{
			Prefs.instance.Ser.HardAIGamesWon++;
		}
		Save();
		FxManager.instance.PlayRoundUpAudioClip();
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		NetManager.OnPrompt(this, string.Format(LocStr.instance.Get("Game over! {0} wins with {1} points."), winner.Nic, winner.PointsInGame()), true);
		yield return new WaitForSeconds(roundOverDelay);
		Prefs.instance.showMenu = true;
		Application.LoadLevel(Constants.MENU_SCENE);
	}

	/// <summary>
	/// Writes the game with its players into PlayerPrefs.
	/// </summary>
	public void Save()
	{
		// Tutorial games have a null GameId, so this check keeps them from being written.
		if (State == null || State.GameId == null) return;
		// The player states are cleared and filled again, so only the current players' entries are
		// saved.
		State.PlayerStates.Clear();
		foreach (BasePlayer player in Players)
		{
			State.PlayerStates[player.PlayerIndex] = player.GetState();
		}
		Store(State);
	}

	/// <summary>
	/// Writes a game into PlayerPrefs, base64 of a SimpleDictModel keyed by GameId whose values
	/// are base64 GameStateModels, and makes it the last game. Preferences are saved with it.
	/// </summary>
	public static void Store(GameStateModel state)
	{
		// This is a read, modify, write. Other saved games stay as they are, and only this game's
		// entry is replaced.
		SimpleDictModel saves = LoadSaves();
		using (MemoryStream ms = new MemoryStream())
		{
			new GameStateModelSerializer().Serialize(ms, state);
			saves.Dict[state.GameId] = Convert.ToBase64String(ms.ToArray());
		}
		using (MemoryStream ms = new MemoryStream())
		{
			new SimpleDictModelSerializer().Serialize(ms, saves);
			PlayerPrefs.SetString(Constants.GAME_MANAGER_GAMEID_STATE_PREFS_KEY, Convert.ToBase64String(ms.ToArray()));
		}
		Prefs.instance.Ser.LastGameId = state.GameId;
		Prefs.instance.Save();
	}

	static SimpleDictModel LoadSaves()
	{
		SimpleDictModel saves = null;
		// A missing key gives an empty string, which leads to a new, empty dictionary.
		string encoded = PlayerPrefs.GetString(Constants.GAME_MANAGER_GAMEID_STATE_PREFS_KEY, string.Empty);
		if (!encoded.EmptyOrNull())
		{
			using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encoded)))
			{
				saves = new SimpleDictModelSerializer().Deserialize(ms, null, typeof(SimpleDictModel)) as SimpleDictModel;
			}
		}
		// A failed cast or a missing dictionary becomes an empty one, so callers can index into it
		// right away.
		if (saves == null) saves = new SimpleDictModel();
		if (saves.Dict == null) saves.Dict = new Dictionary<string, string>();
		return saves;
	}

	static GameStateModel DecodeState(string encoded)
	{
		// Trimming lets stored text with surrounding whitespace, such as a trailing newline in a
		// resource file, still decode.
		using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encoded.Trim())))
		{
			return new GameStateModelSerializer().Deserialize(ms, null, typeof(GameStateModel)) as GameStateModel;
		}
	}

	/// <summary>
	/// Continues the saved game gameId where it stood; false when there is none to continue.
	/// </summary>
	public bool ResumeGame(string gameId)
	{
		string encoded;
		if (gameId.EmptyOrNull() || !LoadSaves().Dict.TryGetValue(gameId, out encoded)) return false;
		GameStateModel saved = DecodeState(encoded);
		// A finished game is not continued. Start then begins a new one.
		if (saved.GameOver) return false;
		RestoreState(saved);
		// Announcing the restored state again resumes the turn that was saved.
		OnDoGameState(this, State.GameState);
		return true;
	}

	/// <summary>
	/// Boots the saved game named by Prefs.loadGameFromResources (an empty board of the preferred
	/// set when none is named) without starting any turn.
	/// </summary>
	public void BootGameInTutorialMode()
	{
		GameStateModel boot;
		string name = Prefs.instance.loadGameFromResources;
		if (name.EmptyOrNull())
		{
			boot = new GameStateModel();
			boot.GameState = GameState.WaitingForStart;
			boot.SetSize = Prefs.instance.Ser.SetSize;
			boot.NumPlayers = 2;
			boot.RoundOpeningRequireBoneId = (sbyte)(BoneManager.instance.ExpectedBoneCount(boot.SetSize) - 1);
		}
		else
		{
			// The resource's text is base64 in the same format Store writes for a single game.
			boot = DecodeState((Resources.Load(name, typeof(TextAsset)) as TextAsset).text);
		}
		boot.GameId = null; // a tutorial game is never saved
		RestoreState(boot);
	}

	/// <summary>
	/// Rebuilds a saved state: bones in the yard, the played nodes on the board in order, the hands,
	/// and the stored turn flags (ResumingGame keeps them standing).
	/// </summary>
	void RestoreState(GameStateModel saved)
	{
		// SetupPlayers runs before ResetBoard, so the reset clears the players that will be
		// restored.
		State = saved;
		SetupPlayers();
		ResetBoard();
		BoneManager.instance.InstantiateBones(State.SetSize);
		// Every bone goes into the yard first. Played bones are then drawn back out below, so the
		// yard keeps only the bones that were never played.
		BoneYard.instance.AddBones(BoneManager.instance.Bones);
		foreach (BoneGraphNodeModel node in State.BoneGraphNodes)
		{
			Bone bone = BoneManager.instance.BoneWithId(node.BoneId);
			BoneYard.instance.DrawBone(bone);
			bone.CachedRenderer.enabled = true;
			// A parent id of -1 marks the round's opening bone. It goes to the board's origin,
			// raised by boneOffsetY.
			if (node.ParentBoneId == -1)
			{
				BoneGraph.instance.PlayBone(bone, null, BonePosition.None);
				bone.CachedTransform.localPosition = new Vector3(0, BoneGraph.instance.boneOffsetY, 0);
				bone.CachedTransform.localRotation = Quaternion.identity;
			}
			else
			{
				// Nodes are replayed in the order they were saved, so each parent bone is already
				// on the board.
				BoneGraph.instance.PlayBone(bone, BoneManager.instance.BoneWithId((byte)node.ParentBoneId), node.Position);
			}
		}
		foreach (BasePlayer player in Players)
		{
			PlayerStateModel playerState;
			if (State.PlayerStates.TryGetValue(player.PlayerIndex, out playerState))
			{
				player.SetState(playerState);
			}
		}
		BoneYard.instance.ShuffleAndLayout();
		BoneGraph.instance.PlayUpdateOpenSlots();
		// Passes in a row are not saved, so the count restarts at zero after a restore.
		passesInRow = 0;
		ResumingGame = true;
	}

	public void ShowBoneYard()
	{
		// Only one of the two cameras is enabled at a time. This switches the view to the yard.
		BoneGraph.instance.cam.enabled = false;
		BoneYard.instance.cam.enabled = true;
		BoneYard.instance.Reframe();
	}

	public void ShowBoneGraph()
	{
		BoneYard.instance.cam.enabled = false;
		BoneGraph.instance.cam.enabled = true;
		BoneGraph.instance.ReframeOnOpenSlots(0.5f);
	}
}
