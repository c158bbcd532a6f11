/*
 * Enumerations shared across the game: domino positions on a parent, game and board states,
 * difficulty, set and table options. Only PlayerTurnStates is a [Flags] set, with one bit per
 * value, so several turn states can be combined and tested together.
 */
using System;

public enum BonePosition { North, South, East, West, EE, EW, WE, WW, None, Any }

[Flags]
public enum PlayerTurnStates { Dealing = 1, DoneDealing = 2, Drawing = 4, DoneDrawing = 8, Playing = 16, DonePlaying = 32, Pass = 64 }

public enum GameState { EmptyReady, OneReady, TwoReady, ThreeReady, AllReady, WaitingForStart, GameInProgress_WaitingForOpening, GameInProgress_OpeningMade_WaitingForNextPlay, GameInProgress_NextPlayMade, GameInProgress_WaitingForPass, WaitingForRoundStart, GameOver, RoundOver }

public enum AIDifficulty { EASY, MEDIUM, HARD }

public enum ClientType { Untested, Modern, Legacy }

public enum GameType { BrutalDoubles, BlindBrutal, Brutal, Domino, Random }

public enum GroundMaterial { Felt, Wood, Brick, Marble }

public enum BoneSlotHiliteMode { OFF, LEFT, BOTH, Empty, PlayHilite }

public enum BoneGraphState { normal, reframe, gesture, pickSlot }

public enum DisplayMode { OwnShelf }

public enum BoneState { HIDDEN, INGRAPH }
