/*
 * Keeps a remote seat's turn flags in step with NetManager turn-state events, with no coroutines,
 * input or layout. The flags change by the same replace-or-OR rules as the local player's. Events
 * arriving while the game is resuming are ignored, leaving the restored flags untouched.
 */
using UnityEngine;

public class DominosNetPlayer : BasePlayer
{
	/// <summary>
	/// Subscribes without removing an earlier subscription first.
	/// </summary>
	public override void InitDelegates() {
		if(GameManager.instance == null || GameManager.instance.NetManager == null) return;
		GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates += OnDoPlayerTurnState;
	}
	
	private void DeInitDelegates() {
		GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates -= OnDoPlayerTurnState;
	}
	
	public void OnDestroy() {
		if(GameManager.instance == null || GameManager.instance.NetManager == null) return;
		DeInitDelegates();
	}
	
	public void OnDoPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates newState) {
		if(player == this) {
			DoPlayerTurnState(newState);
		}
	}
	private void DoPlayerTurnState(PlayerTurnStates newState) {
		if(GameManager.instance.ResumingGame) {
			return;
		} else {
			// Dealing, Playing and 0 replace all flags. Drawing and other values are OR-ed onto
			// the existing bits.
			switch(newState) {
			case PlayerTurnStates.Dealing:
				TurnStates = PlayerTurnStates.Dealing;
				break;
			case PlayerTurnStates.Drawing:
				TurnStates |= newState;
				break;
			case (PlayerTurnStates)0:
				TurnStates = (PlayerTurnStates)0;
				break;
			case PlayerTurnStates.Playing:
				TurnStates = PlayerTurnStates.Playing;
				break;
			default:
				TurnStates |= newState;
				break;
			}
		}
	}
}
