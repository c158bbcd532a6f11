using UnityEngine;

/// <summary>
/// The event hub between the players and the game: turn states, draws, plays and prompts pass
/// through it.
/// </summary>
public abstract class NetManager : MonoBehaviour
{
	public delegate void DoPlayerTurnStateDelegate(object sender, BasePlayer player, PlayerTurnStates state);

	public DoPlayerTurnStateDelegate OnDoPlayerTurnStateDelegates;

	public abstract void OnDoPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates state);
	public abstract void OnDrawBone(object sender, BasePlayer player, Bone bone);
	public abstract void OnPlayBone(object sender, BoneGraphNodeModel playNode);
	public abstract void OnPrompt(object sender, string text, bool silent);
}
