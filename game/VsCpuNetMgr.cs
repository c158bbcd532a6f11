/*
 * Turns each NetManager event straight into a local call. Turn states go to any subscribed
 * delegates and then to GameManager, and played bones go to GameManager. Prompts go to the prompt
 * display, and a drawn bone only saves the game.
 */
using UnityEngine;

/// <summary>
/// The net manager of a game against the computer: everything stays on this device.
/// </summary>
public class VsCpuNetMgr : NetManager
{
	public static VsCpuNetMgr instance;

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	public override void OnDoPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates state)
	{
		if (OnDoPlayerTurnStateDelegates != null)
		{
			OnDoPlayerTurnStateDelegates(sender, player, state);
		}
		GameManager.instance.OnPlayerTurnState(sender, player, state);
	}

	public override void OnDrawBone(object sender, BasePlayer player, Bone bone)
	{
		GameManager.instance.Save();
	}

	public override void OnPlayBone(object sender, BoneGraphNodeModel playNode)
	{
		GameManager.instance.OnPlayBone(playNode);
	}

	public override void OnPrompt(object sender, string text, bool silent)
	{
		MessageManager.Instance().Message(Constants.PROMPT_MESSAGES, text);
		// Silent prompts still show their text; only the UI sound is skipped.
		if (!silent)
		{
			FxManager.instance.PlayUIEventAudioClip();
		}
	}

	public void OnDoGameState(object sender, GameState state)
	{
		GameManager.instance.OnDoGameState(sender, state);
	}
}
