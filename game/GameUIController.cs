using UnityEngine;

/// <summary>
/// The game scene's controls: the draw, pass, auto-draw and options buttons, the players' HUD,
/// and the one dispatcher of pointer events to the shelf, the board and the yard.
/// </summary>
public class GameUIController : MonoBehaviour
{
	public static GameUIController instance;

	public UIPanelManager panelManager;
	/// <summary>
	/// Panel index 1 is the options panel.
	/// </summary>
	public UIPanel optionsPanel, hudPanel;
	public UIButton playerShelf, autoDrawButton, drawButton, passButton, optionsPanelButton;
	public SpriteText currPlayerPoints, currPlayerBoneCount;
	public SpriteText[] playerStats;

	private bool modalPanelIsShowing = false;
	private bool modalBeforeOptions = false;
	/// <summary>
	/// While true the board's touches and the game buttons are ignored.
	/// </summary>
	public bool ModalPanelIsShowing { get { return modalPanelIsShowing; } set { modalPanelIsShowing = value; } }

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
		UIManager.AddMouseTouchPtrListener(OnPointer);
	}

	public void OnDestroy()
	{
		UIManager.RemoveMouseTouchPtrListener(OnPointer);
	}

	public void Update()
	{
		if (!ModalPanelIsShowing && Input.touchCount >= 2)
		{
			BoneGraph.instance.HandleTouches();
		}
	}

	/// <summary>
	/// Each pointer event goes to the shelf, then the board, then the yard, stopping at the first
	/// that takes it. Two-finger touches are the board's pinch, handled in Update.
	/// </summary>
	void OnPointer(POINTER_INFO ptr)
	{
		if (ModalPanelIsShowing || Input.touchCount >= 2) return;
		if (DevicePlayer.instance.HandleTouch(ref ptr)) return;
		if (BoneGraph.instance.HandleTouch(ref ptr)) return;
		BoneYard.instance.HandleTouch(ref ptr);
	}

	public void OnShowPlayerStatsHudPanel()
	{
		panelManager.BringIn(hudPanel);
		for (int i = 0; i < playerStats.Length && i < GameManager.instance.Players.Count; i++)
		{
			BasePlayer player = GameManager.instance.Players[i];
			playerStats[i].Text = string.Format(LocStr.instance.Get("{0}: {1} points, {2} dominos"), player.Nic, player.PointsInGame(), player.Bones.Count);
			playerStats[i].SetColor(player.PlayerUIColor);
		}
	}

	public void UpdatePlayerInfo(BasePlayer player)
	{
		currPlayerPoints.Text = string.Format(LocStr.instance.Get("{0}: {1} points"), player.Nic, player.PointsInGame());
		currPlayerPoints.SetColor(player.PlayerUIColor);
		currPlayerPoints.Hide(false);
		currPlayerBoneCount.Text = string.Format(LocStr.instance.Get("{0} dominos"), player.Bones.Count);
		currPlayerBoneCount.SetColor(player.PlayerUIColor);
		currPlayerBoneCount.Hide(false);
	}

	public void OnDrawButton()
	{
		if (ModalPanelIsShowing) return;
		FxManager.instance.PlayButtonPressAudioClip();
		drawButton.HideAndDisable(); // one draw a turn
		DevicePlayer.instance.DrawRequest = true;
	}

	public void OnPassButton()
	{
		if (ModalPanelIsShowing) return;
		FxManager.instance.PlayButtonPressAudioClip();
		passButton.HideAndDisable();
		DevicePlayer.instance.PassRequest = true;
	}

	public void OnAutoDrawButton()
	{
		if (ModalPanelIsShowing) return;
		FxManager.instance.PlayButtonPressAudioClip();
		DevicePlayer.instance.AutoDrawRequest = true;
		BoneYard.instance.AutoDrawRequest = true;
	}

	public void OnOptionsButton()
	{
		FxManager.instance.PlayButtonPressAudioClip();
		modalBeforeOptions = ModalPanelIsShowing;
		panelManager.BringIn(optionsPanel);
		ModalPanelIsShowing = true;
	}

	public void OnOptionsResumeButton()
	{
		FxManager.instance.PlayButtonPressAudioClip();
		panelManager.Dismiss();
		ModalPanelIsShowing = modalBeforeOptions;
	}

	/// <summary>
	/// Back to the menu; the game stays saved for resume, a tutorial is left.
	/// </summary>
	public void OnOptionsMenuButton()
	{
		FxManager.instance.PlayButtonPressAudioClip();
		if (TutorialManager.instance != null)
		{
			TutorialManager.instance.QuitTutorial();
			return;
		}
		GameManager.instance.Save();
		Prefs.instance.showMenu = true;
		Application.LoadLevel(Constants.MENU_SCENE);
	}
}
