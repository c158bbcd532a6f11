/*
 * Runs a step-by-step tutorial as a chain of coroutines. Each step loads a prepared game layout,
 * narrates it with prompts, and sometimes waits for the player to act. TutorialTask looks up the
 * current step by name in tutTasks, runs it with StartCoroutine, then keeps the Next button
 * blinking until it is pressed. OnNextButton and OnPrevButton stop every coroutine, call Cleanup
 * to reset the board and UI, move curTaskIndex and start TutorialTask again. Most steps repeat one
 * order: Cleanup, set Prefs.instance.loadGameFromResources, boot the game in tutorial mode, wait
 * two frames, then FreezeGame before showing the layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; any later instance destroys its own GameObject in Awake
	/// and leaves this pointing at the first.
	/// </summary>
	public static TutorialManager instance;
	
	public UIButton prevButton;
	public UIButton nextButton;
	/// <summary>
	/// Fade delay for messageDisplays[0] while the tutorial shows prompts. Prompt reapplies it each
	/// time, because Cleanup puts the saved delay back.
	/// </summary>
	public float promptFadeDelay;
	
	/// <summary>
	/// Index into tutTasks of the step being run. Unity serializes this public field, so the
	/// Inspector can choose the first step. TutorialTask indexes with it unchecked, so it must stay
	/// within 0 to tutTasks.Length - 1.
	/// </summary>
	public int curTaskIndex = 0;
	private string curTask;
	/// <summary>
	/// Furthest step reached through AdvanceTutTask. Nothing in this class lowers it, so after
	/// Prev, Next can return the player forward up to this step. Example: highest 5, Prev to index
	/// 3, and UpdatePrevNextButtons shows Next at once.
	/// </summary>
	private int highestTaskIndex = 0;
	private bool nextButtonPressed;
	/// <summary>
	/// Player nic read in Start; every Cleanup writes it back into Prefs.
	/// </summary>
	private string previousNic;
	/// <summary>
	/// Fade delay messageDisplays[0] had before Start changed it; every Cleanup restores it.
	/// </summary>
	private float previousPromptFadeDelay;
	
	/// <summary>
	/// Steps in play order, 19 entries at indices 0 to 18. Each string is passed to
	/// StartCoroutine(string), which finds a method of this class by that exact name. Renaming a
	/// step method without changing its string here leaves that step unrunnable.
	/// </summary>
	private string[] tutTasks = new string[] {
		
		"Tut10_Intro",
		
		"Tut20_Double6Set",
		"Tut21_Objective",
		"Tut22_Double6Drawing",
		"Tut24_Double6RoundOpening",
		"Tut26_Double6RoundOpeningSpinner",

		"Tut30_Double9Set",
		"Tut32_Double9Drawing",
		"Tut34_Double9RoundOpeningSpinner",
		
		"Tut40_HaveToPlayIfYouCan",
		"Tut42_HaveToPlayIfYouCanChickie",
		
		"Tut50_DrawIfYouCannotPlay",
		"Tut60_PassIfYouCannotPlay",
		"Tut65_RoundEndingChickie",
		"Tut70_Undo",
		
		"Tut80_Collisions",
		"Tut82_AboutAI",
		"Tut85_Double0Points",
		"Tut90_End"
		
	};


	public float PreviousPromptFadeDelay { get { return previousPromptFadeDelay; } set { previousPromptFadeDelay = value; } }
	public string PreviousNic { get { return previousNic; } set { previousNic = value; } }
	public int HighestTaskIndex { get { return highestTaskIndex; } set { highestTaskIndex = value; } }
	public string CurTask { get { return curTask; } set { curTask = value; } }
	/// <summary>
	/// Assigning a new array replaces the whole step list, and the same exact-name rule applies to
	/// it.
	/// </summary>
	public string[] TutTasks { get { return tutTasks; } set { tutTasks = value; } }
	
	/// <summary>
	/// Returning right after Destroy keeps a duplicate from overwriting instance, so the first
	/// manager stays registered.
	/// </summary>
	public void Awake()
	{
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
	}

	public void Start ()
	{
		// When Prefs says no tutorial should load, the Prev and Next buttons and this object are
		// destroyed, and no step ever starts.
		if(!Prefs.instance.loadTutorial)
		{
			Destroy(prevButton.gameObject);
			Destroy(nextButton.gameObject);
			Destroy(gameObject);
			return;
		}
		
		// Both values must be read before the first Cleanup, because every Cleanup writes them
		// back.
		PreviousNic = Prefs.instance.Ser.PlayerNic;
		PreviousPromptFadeDelay = MessageManager.Instance().messageDisplays[0].fadeDelay;
		
		MessageManager.Instance().messageDisplays[0].fadeDelay = promptFadeDelay;
		// Both buttons start hidden. TutorialTask sets their real state one frame later.
		prevButton.HideAndDisable();
		nextButton.HideAndDisable();
		
		StartCoroutine(TutorialTask());
	}
	
	/// <summary>
	/// Drives one step. It locks GUI input, waits a frame, sets the Prev and Next buttons, and runs
	/// the step named by curTaskIndex to its end. It then loops forever: Next is hidden for one
	/// frame and shown again every two seconds, so it blinks and stays clickable. The loop ends
	/// only when a button handler or QuitTutorial calls StopAllCoroutines.
	/// </summary>
	public IEnumerator TutorialTask()
	{
		// Set all GUI buttons unclickable.
		GameUIController.instance.ModalPanelIsShowing = true;
		
		// Wait til next frame for vars to init
		yield return null;
		
		// Enable buttons.
		UpdatePrevNextButtons();
		
		// Start current task.
		CurTask = TutTasks[curTaskIndex];
		
		// Yielding the started coroutine pauses here until the step finishes. If
		// UpdatePrevNextButtons hid Next, it comes back only when the step ends or when the step
		// shows it itself.
		yield return StartCoroutine(TutTasks[curTaskIndex]);
		
		while(true)
		{
			nextButton.HideAndDisable();
			yield return null;
			nextButton.ShowAndEnable();
			yield return new WaitForSeconds(2f);
		}
	}
	
	/// <summary>
	/// Moves to the next step and raises HighestTaskIndex when it is passed. Past the last step,
	/// the index wraps to 0 and QuitTutorial loads the menu scene. Example with 19 steps: index 18
	/// becomes 19, fails the bound and becomes 0.
	/// </summary>
	private void AdvanceTutTask()
	{
		curTaskIndex++;
		if(curTaskIndex >= TutTasks.Length)
		{
			curTaskIndex = 0;
			QuitTutorial();
		}
		
		if(curTaskIndex > HighestTaskIndex)
		{
			HighestTaskIndex = curTaskIndex;
		}
	}
	
	/// <summary>
	/// Shows four prepared intro layouts in turn. loadGameFromResources is set after each Cleanup,
	/// because Cleanup clears it and the next boot reads it.
	/// </summary>
	public IEnumerator Tut10_Intro()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
		MessageManager.Instance().ClearMessages("PromptMessages");
		Cleanup();
		
		// Prompt first task.
		Prompt(LocStr.instance.Get("Welcome, in 5 minutes you will be an expert!"));
		yield return null; // Give cleanup calls a chance to postpone to wait till next frame, before load a new game.
		
		// Init tutorial game
		Prefs.instance.loadGameFromResources = "tut10_intro1";
		// Boots the layout named just above.
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		// FreezeGame and ShowBoneGraph use instances the boot brings up, so they run only after
		// these two frames.
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Chickie Dominos, or 'Chicken Foot', is a traditional game from the Southwest US."));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("It's fast paced, and the 3-toe branching pattern makes every game interesting..."));
		
		// Clears the first layout mid-step. The frame yield after it keeps the same order as at
		// the start, before the next boot.
		Cleanup();
		
		// Half way message.
		yield return null;
		Prompt(LocStr.instance.Get("Although Chickens have 4 toes, the 3-toe branching pattern is the reason for the name!"));
		
		// Init tutorial game
		Prefs.instance.loadGameFromResources = "tut10_intro2";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
		yield return new WaitForSeconds(2f);
		Cleanup();
		
		yield return null;
		Prefs.instance.loadGameFromResources = "tut10_intro3";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
		yield return new WaitForSeconds(2f);
		Cleanup();
		
		yield return null;
		Prefs.instance.loadGameFromResources = "tut10_intro4";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
	}

	/// <summary>
	/// Boots the same double-6 layout three times. The first two loads fade all bones in with
	/// different framing; the third ends the step frozen, with no prompt.
	/// </summary>
	public IEnumerator Tut20_Double6Set()
	{
	    DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Cleanup();
		
		Prompt(LocStr.instance.Get("Chickie Dominos uses a full dozen dominos..."));
		yield return null;
		
		Prefs.instance.loadGameFromResources = "tut20_double6set";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		
		BoneGraph.instance.ReframeOnAllBonesAndSlots(1f);
		// Fades every bone in BoneManager.instance.Bones, not only the player's.
		foreach (Bone bone in BoneManager.instance.Bones)
		{
			bone.Fade(1f);
		}
		
		Prompt(LocStr.instance.Get("Several versions of the game use a Double-6 set..."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("Players draw 5 dominos each per round, and have 14 second turns."));
		
		yield return new WaitForSeconds(2f);
		Cleanup();
		
		yield return null;
		Prefs.instance.loadGameFromResources = "tut20_double6set";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		foreach (Bone bone in BoneManager.instance.Bones)
		{
			bone.Fade(1f);
		}
		
		Prompt(LocStr.instance.Get("I randomly assigned this layout for each domino."));
		yield return new WaitForSeconds(3f);
		Prompt(LocStr.instance.Get("The layout will stay the same throughout the tutorial."));
		yield return new WaitForSeconds(3f);
		Cleanup();
		
		yield return null;
		Prefs.instance.loadGameFromResources = "tut20_double6set";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
	}
	
	/// <summary>
	/// Loads the double-6 layout, lines the player's own bones up as hidden pickups, then runs a
	/// timed series of prompts.
	/// </summary>
	public IEnumerator Tut21_Objective()
	{
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Cleanup();
		
		Prompt(LocStr.instance.Get("Goal: Be the first player to draw all your dominos."));
		yield return null;
		
		Prefs.instance.loadGameFromResources = "tut20_double6set";
		GameManager.instance.BootGameInTutorialMode();
	    
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		
		// The camera frames the bones in SortByHighestRankLowestRow order. The list is then
		// reversed, so the bone that sorted last gets pickup index 0.
		List<Bone> bonesSortedByRank = BoneManager.instance.BonesForPlayer(DevicePlayer.instance.Nic);
		bonesSortedByRank.Sort(Bone.SortByHighestRankLowestRow);
		BoneGraph.instance.ReframeOnOtherBones(bonesSortedByRank.ConvertAll(b => b.CachedGameObject), 2f);
		bonesSortedByRank.Reverse();
		// Counter is uint and cast to int for PickupPosForBoneIndex; it equals the bone's position
		// in the reversed list.
		uint boneIndex = 0;
		foreach (Bone bone in bonesSortedByRank)
		{
			// Rotation, colour and state are reset before placement, so each bone sits as a plain
			// hidden bone at its pickup position whatever the loaded layout gave it.
			bone.zRot = 0;
			bone.rot = 0;
			bone.SetColor(BoneGraph.instance.defaultBoneColor);
			bone.SetState(BoneState.HIDDEN);
			bone.transform.position = BoneGraph.instance.PickupPosForBoneIndex((int)boneIndex);
			bone.Fade(1f);
			boneIndex++;
		}
		
		// Clearing before each prompt leaves only the latest one on screen.
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("In Chickie Dominos, the dominos are used in two ways:"));
		yield return new WaitForSeconds(2.3f);
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("When building the dominoes 'Plaque', or 'Vanity Tree':"));
		yield return new WaitForSeconds(2.3f);
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("... and when Drawing for the Spinners..."));
		yield return new WaitForSeconds(2.3f);
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Spinners are taken from the Plaque, and played to open new branches..."));
		yield return new WaitForSeconds(2.3f);
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Drawing from the Plaque is as follows..."));
		yield return new WaitForSeconds(1.7f);
		
		// Together with the wait above, this ends the step 3.7 seconds after the last prompt; only
		// then does Next begin blinking.
		yield return new WaitForSeconds(2f);
	}
	
	/// <summary>
	/// Interactive step: unlocks input on the boneyard and waits until the player holds 5 bones.
	/// </summary>
	public IEnumerator Tut22_Double6Drawing()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Each player draws 5 dominos when playing the Double-6 set."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut20_double6set";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneYard();
		 
		Prompt(LocStr.instance.Get("Draw a domino by tapping, or draw many by swiping or pressing the Auto-Draw button..."));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Draw 5 dominos now!"));
		GameUIController.instance.playerShelf.ShowAndEnable();
	    GameUIController.instance.autoDrawButton.ShowAndEnable();
		// Hands the current game state to VsCpuNetMgr after FreezeGame stopped the game's
		// coroutines. Touch is unlocked next so the player can draw.
		VsCpuNetMgr.instance.OnDoGameState(this, GameManager.instance.State.GameState);
				
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		// Polled once per frame. Any count of 5 or more ends the wait, so a swipe that takes the
		// hand from 3 to 6 ends it too.
		while(DevicePlayer.instance.Bones.Count < 5)
			yield return null;
		
		// Freezes again so the game goes no further than the drawing.
		FreezeGame();
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	/// <summary>
	/// Spins the round-opening double on one layout, then plays click sounds over a second layout
	/// while the open slots update.
	/// </summary>
	public IEnumerator Tut24_Double6RoundOpening()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("At the opening of each round, the first domino played is called the 'Spinner'."));
		yield return null;
		
		Prefs.instance.loadGameFromResources = "tut20_double6opening";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.5f);
		// The spin is paired with a click sound. One second later the open slots update and the
		// camera reframes wider over the larger argument.
		BoneGraph.instance.RoundOpeningBone().Spin();
	    FxManager.instance.PlayBoneClickAudioClip();
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Rule: When a Double-6 set, these 4 open slots must be played next, to complete the 'Opening'."));
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		yield return new WaitForSeconds(3f);
		Prompt(LocStr.instance.Get("After the Opening, any of the Spinner's 4 toes may be played."));
		yield return new WaitForSeconds(2f);
		
		Cleanup();
		
		yield return null;
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut20_double6opening2";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
	
		// Demonstrate playing tut20_double6opening
		for(int i = 0; i < 4; i++)
		{
			// Four clicks 0.05 s apart, 0.2 s in all, one for each opening slot named in the
			// prompt.
			FxManager.instance.PlayBoneClickAudioClip();
			yield return new WaitForSeconds(0.05f);
		}
		
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
	}
	
	/// <summary>
	/// Runs the same sequence as Tut24_Double6RoundOpening, on the same two layouts, with different
	/// prompt text.
	/// </summary>
	public IEnumerator Tut26_Double6RoundOpeningSpinner()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Each round opens with a Double, called the 'Spinner'."));
		yield return null;
		
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut20_double6opening";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.5f);
		BoneGraph.instance.RoundOpeningBone().Spin();
		FxManager.instance.PlayBoneClickAudioClip();
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Rule: With a Double-6 set, these 4 directions must be played next, to finish the opening."));
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		yield return new WaitForSeconds(3f);
		Prompt(LocStr.instance.Get("After the opening moves are completed, any of the toes may be played."));
		yield return new WaitForSeconds(2f);
		
		Cleanup();
		
		yield return null;
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut20_double6opening2";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		
		// Demonstrate playing tut20_double6opening2
		for(int i = 0; i < 4; i++)
		{
			FxManager.instance.PlayBoneClickAudioClip();
			yield return new WaitForSeconds(0.05f);
		}
		
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
	}
	
	/// <summary>
	/// The first boot sets no layout, so it uses the current loadGameFromResources. That value is
	/// null after the Cleanup each button handler runs.
	/// </summary>
	public IEnumerator Tut30_Double9Set()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
		
		GameManager.instance.BootGameInTutorialMode();

		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
	    yield return new WaitForSeconds(1f);
		foreach (Bone bone in BoneManager.instance.Bones)
		{
			bone.Fade(1f);
		}
		
		Prompt(LocStr.instance.Get("Another version of the game uses a Double-9 set..."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("Players draw 7 dominos each per round, and have 9 second turns."));
		
		// Bone ids 0 and 11 are picked by id here; id 0 is the double blank in either set.
		Bone double0 = BoneManager.instance.BoneWithId(0);
		double0.Hide();
		double0.Fade(1f);
		Bone bone11 = BoneManager.instance.BoneWithId(11);
		bone11.zRot = 90;
		bone11.SetColor(BoneGraph.instance.defaultBoneColor);
		bone11.SetState(BoneState.INGRAPH);
		bone11.transform.position = BoneGraph.instance.PickupPosForBoneIndex(11);
		bone11.Fade(1f);
		yield return new WaitForSeconds(1.5f);
		// Keys are matched against BoneId below. The loop only replaces values for keys already
		// present and adds none, since it assigns only when ContainsKey is true.
		Dictionary<int, Bone> bonesByHeadIds = BoneManager.instance.BonesMappedByOpenSlotHeadcounts(DevicePlayer.instance.Nic);
		
		List<Bone> playerBones = BoneManager.instance.BonesForPlayer(DevicePlayer.instance.Nic);
		foreach(Bone b in playerBones)
		{
			if(bonesByHeadIds.ContainsKey(b.BoneId))
			{
				bonesByHeadIds[b.BoneId] = b;
			}
		}
		
		// Tints each mapped bone in turn, 0.75 s apart; for example, 4 entries take 3 seconds.
		foreach(Bone bone in bonesByHeadIds.Values)
		{
			bone.SetColor(BoneGraph.instance.openTipColor);
			bone.Fade(1f);
			yield return new WaitForSeconds(.75f);
		}
				
		Cleanup();
		
		yield return null;
		// The second half matches Tut32_Double9Drawing: draw until 7 bones are held.
		Prefs.instance.loadGameFromResources = "tut30_double9set";
		GameManager.instance.BootGameInTutorialMode();

		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneYard();
		 
		Prompt(LocStr.instance.Get("Draw 7 dominos now!"));
		GameUIController.instance.playerShelf.ShowAndEnable();
	    GameUIController.instance.autoDrawButton.ShowAndEnable();
		VsCpuNetMgr.instance.OnDoGameState(this, GameManager.instance.State.GameState);
				
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		// Ends at any count of 7 or more, polled each frame.
		while(DevicePlayer.instance.Bones.Count < 7)
			yield return null;
		
		FreezeGame();
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	/// <summary>
	/// Same drawing sequence as the second half of Tut30_Double9Set, on the double-9 layout.
	/// </summary>
	public IEnumerator Tut32_Double9Drawing()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Each player draws 7 dominos when playing the Double-9 set."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut30_double9set";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneYard();
		 
		Prompt(LocStr.instance.Get("Draw 7 dominos now!"));
		GameUIController.instance.playerShelf.ShowAndEnable();
	    GameUIController.instance.autoDrawButton.ShowAndEnable();
		VsCpuNetMgr.instance.OnDoGameState(this, GameManager.instance.State.GameState);
				
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		while(DevicePlayer.instance.Bones.Count < 7)
			yield return null;
		
		FreezeGame();
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	/// <summary>
	/// Double-9 counterpart of Tut26_Double6RoundOpeningSpinner. It uses six clicks instead of four
	/// and adds two closing prompts.
	/// </summary>
	public IEnumerator Tut34_Double9RoundOpeningSpinner()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("With a Double-9 set, the round opening Double is found by the same rules."));
		yield return null;
		
		Prefs.instance.loadGameFromResources = "tut30_double9opening";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.5f);
		BoneGraph.instance.RoundOpeningBone().Spin();
	    FxManager.instance.PlayBoneClickAudioClip();
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Rule: With a Double-9 set, these 6 directions must be played next, to finish the opening."));
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		yield return new WaitForSeconds(3f);
		Prompt(LocStr.instance.Get("After the opening moves are completed, any of the toes may be played."));
		yield return new WaitForSeconds(2f);
		
		Cleanup();
		
		yield return null;
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut30_double9opening2";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
	
		// Demonstrate playing tut30_double9opening
		for(int i = 0; i < 6; i++)
		{
			// Six clicks 0.05 s apart, 0.3 s in all, matching the 6 directions named in the
			// prompt.
			FxManager.instance.PlayBoneClickAudioClip();
			yield return new WaitForSeconds(0.05f);
		}
		
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
		Prompt(LocStr.instance.Get("Other than drawing and opening moves, play is the same for Double-6 and Double-9 sets."));
		yield return new WaitForSeconds(1f);
		
		Prompt(LocStr.instance.Get("So we'll use Double-6 set for the rest of this tutorial."));
	}
	
	/// <summary>
	/// Unlike the earlier steps, no FreezeGame runs between the boot and the hand-over. The stats
	/// panel and player info are shown, and the game state is passed to GameManager.OnDoGameState
	/// rather than VsCpuNetMgr.
	/// </summary>
	public IEnumerator Tut40_HaveToPlayIfYouCan()
	{
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Rule: On your turn, you must play if you can."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut40_haveToPlayIfYouCan";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.5f);
		GameUIController.instance.UpdatePlayerInfo(DevicePlayer.instance);
		GameUIController.instance.playerShelf.ShowAndEnable();
		GameManager.instance.OnDoGameState(this, GameManager.instance.State.GameState);
		Prompt(LocStr.instance.Get("Example: Play the Double-6 by moving it into position."));
		
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		// The count is captured after the game is live. Any change ends the wait, whether a bone
		// is played or drawn, and whichever bone it is.
		int boneCount = DevicePlayer.instance.Bones.Count;
		while(DevicePlayer.instance.Bones.Count == boneCount)
			yield return null;
		
		// Freezing right after the move stops the game from going on while the result is shown.
		FreezeGame();
		
		FxManager.instance.PlayBoneClickAudioClip();
		yield return new WaitForSeconds(.5f);
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.5f);
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	/// <summary>
	/// Same hand-over as Tut40_HaveToPlayIfYouCan on the Chickie layout, with two rule prompts
	/// shown before the load.
	/// </summary>
	public IEnumerator Tut42_HaveToPlayIfYouCanChickie()
	{
		DismissPanelUnlessOptionsPanel();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("When a Double is played, it's called a 'Chickie'!"));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Rule: The Chickie toes must be played next."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut40_haveToPlayIfYouCanChickie";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		GameUIController.instance.UpdatePlayerInfo(DevicePlayer.instance);
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		GameUIController.instance.playerShelf.ShowAndEnable();
		GameManager.instance.OnDoGameState(this, GameManager.instance.State.GameState);
		Prompt(LocStr.instance.Get("Example: Play onto the Double-3..."));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Tip: You may also look around by 1 finger swiping the ground or pinch 2 fingers to zoom."));
		
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		// Any change in hand size ends the wait, as in Tut40_HaveToPlayIfYouCan.
		int boneCount = DevicePlayer.instance.Bones.Count;
		while(DevicePlayer.instance.Bones.Count == boneCount)
			yield return null;
		
		FreezeGame();
		
		DismissPanelUnlessOptionsPanel();
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	public IEnumerator Tut50_DrawIfYouCannotPlay()
	{
	    // Hides Next even when HighestTaskIndex would allow skipping, so the player must draw
	    // before Next returns.
	    MLUIButtonExtensions.HideAndDisable(nextButton);
		DismissPanelUnlessOptionsPanel();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Rule: On your turn, if you cannot play, you must draw one domino."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut50_drawIfYouCannotPlay";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		GameUIController.instance.UpdatePlayerInfo(DevicePlayer.instance);
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		GameUIController.instance.playerShelf.ShowAndEnable();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		GameManager.instance.OnDoGameState(this, GameManager.instance.State.GameState);
		
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		Prompt(LocStr.instance.Get("Example: Use Draw Button, then pick one..."));
		yield return new WaitForSeconds(1f);
		// Read after the one-second wait, so a draw made during that second is already part of the
		// baseline and does not end the wait.
		int boneCount = DevicePlayer.instance.Bones.Count;
		while(DevicePlayer.instance.Bones.Count == boneCount)
			yield return null;
		
		FreezeGame();
		
		DismissPanelUnlessOptionsPanel();
		// Locks input again once the draw is done.
		GameUIController.instance.ModalPanelIsShowing = true;
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
	}
	
	public IEnumerator Tut60_PassIfYouCannotPlay()
	{
	    // Hides Next as in Tut50_DrawIfYouCannotPlay, so the turn must end before Next returns.
	    MLUIButtonExtensions.HideAndDisable(nextButton);
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Rule: After drawing one, if you still cannot play, you must Pass."));
		yield return new WaitForSeconds(1f);
		
		Prefs.instance.loadGameFromResources = "tut60_haveToPassIfYouCannotPlay";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		GameUIController.instance.UpdatePlayerInfo(DevicePlayer.instance);
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		GameUIController.instance.playerShelf.ShowAndEnable();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		GameManager.instance.OnDoGameState(this, GameManager.instance.State.GameState);
		
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		Prompt(LocStr.instance.Get("Example: Suppose you drawed this domino. Now use the Pass Button."));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Tip: You may also look around by 1 finger swiping the ground or pinch 2 fingers to zoom."));
		
		// Ends as soon as the current turn player is no longer DevicePlayer.instance, so any
		// action that ends the turn ends the wait, not only Pass.
		while(GameManager.instance.CurrentTurnPlayer() == DevicePlayer.instance)
			yield return null;
		
		FreezeGame();
		
		MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Good!"));
		
		DismissPanelUnlessOptionsPanel();
	}
	
	/// <summary>
	/// Non-interactive: loads the round-ending layout, hides the player's bones and highlights the
	/// rank-4 bones.
	/// </summary>
	public IEnumerator Tut65_RoundEndingChickie()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Rule: If a Chickie is played, but cannot be completed, then the round ends."));
		yield return new WaitForSeconds(1f);
		Prompt(LocStr.instance.Get("Let's look at an example..."));
		yield return null;
		
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut65_roundEndingChickie";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		yield return new WaitForSeconds(2f);
		
		Prompt(LocStr.instance.Get("All the 4's are played, so the Chickie-4 cannot be completed."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("End of this round!"));
		// Started on BoneGraph and not awaited, so this step ends at once and Next starts blinking
		// while the highlight runs. This manager's StopAllCoroutines does not stop it; Cleanup's
		// BoneGraph.instance.StopAllCoroutines does.
		StartCoroutine(BoneGraph.instance.HiliteBonesOfRankTask(4));
	}
	
	/// <summary>
	/// Ends at once, so TutorialTask goes straight to blinking Next.
	/// </summary>
	public IEnumerator Tut70_Undo()
	{
		yield break;
	}
	
	/// <summary>
	/// Shows Next from the start, so the player can skip the three collision layouts. Each layout
	/// is booted, frozen and framed with 0.1 as the reframe argument.
	/// </summary>
	public IEnumerator Tut80_Collisions()
	{
		DismissPanelUnlessOptionsPanel();
		MLUIButtonExtensions.ShowAndEnable(nextButton);
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Collisions may occur in Chickie Dominos! Fun!"));
		yield return null;
		
		Prefs.instance.loadGameFromResources = "tut80_collisions1";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		FxManager.instance.PlayBoneClickAudioClip();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.1f);
		yield return new WaitForSeconds(2f);
		
		Cleanup();
		
		yield return null;
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut80_collisions2";
		GameManager.instance.BootGameInTutorialMode();

		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		FxManager.instance.PlayBoneClickAudioClip();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.1f);
		Prompt(LocStr.instance.Get("It's OK because we use physics to layout the dominos!"));
		yield return new WaitForSeconds(3f);
		
		Cleanup();
		
		yield return null;
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut80_collisions3";
		GameManager.instance.BootGameInTutorialMode();

		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		FxManager.instance.PlayBoneClickAudioClip();
		GameUIController.instance.playerShelf.HideAndDisable();
		DevicePlayer.instance.HideBones();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(.1f);
	}
	
	/// <summary>
	/// Text only: no game is loaded. The {0} in each localized template is filled with
	/// PlatformSetup.instance.ComputerDesc, and Next is shown after the first prompt.
	/// </summary>
	public IEnumerator Tut82_AboutAI()
	{
	    DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(String.Format(LocStr.instance.Get("When playing vs. {0}, it is fair play, and random draw. The AI does not know what dominos you hold."), PlatformSetup.instance.ComputerDesc));
		MLUIButtonExtensions.ShowAndEnable(nextButton);
		
		yield return new WaitForSeconds(2f);
		Prompt(String.Format(LocStr.instance.Get("When playing vs. {0}, there are 3 modes..."), PlatformSetup.instance.ComputerDesc));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("Easy: AI plays randomly, but tries not to end the round with Doubles."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("Medium: AI uses some heuristics, and only plays round ending Doubles when it maximizes points."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("Hard: AI uses heuristics plus a 'minimax' type of statistical simulation. Only Double-9 set is allowed in Hard mode."));
		yield return new WaitForSeconds(2f);
		Prompt(LocStr.instance.Get("However, sometimes it's simply the luck of your draw!"));
	}

	public IEnumerator Tut85_Double0Points()
	{
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		// Each prompt in this step localizes Bone.rankNames[0] and puts it into a localized
		// Double-{0} template.
		Prompt(String.Format(LocStr.instance.Get("Double-{0} is usually worth 0 points."), LocStr.instance.Get(Bone.rankNames[0])));
		yield return new WaitForSeconds(1f);
		Prompt(String.Format(LocStr.instance.Get("Optionally, Double-{0} may be worth 50 points."), LocStr.instance.Get(Bone.rankNames[0])));
		yield return new WaitForSeconds(1f);
		Prompt(String.Format(LocStr.instance.Get("Tip: Don't get caught with the Double-{0}!"), LocStr.instance.Get(Bone.rankNames[0])));
		yield return null;
		
		GameUIController.instance.playerShelf.ShowAndEnable();
		Prefs.instance.loadGameFromResources = "tut85_doubleBlanks50";
		GameManager.instance.BootGameInTutorialMode();
		
		// Wait for bones/graph/etc
		DismissPanelUnlessOptionsPanel();
		yield return null;
		yield return null;
		FreezeGame();
		GameManager.instance.ShowBoneGraph();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		GameUIController.instance.UpdatePlayerInfo(DevicePlayer.instance);
		GameUIController.instance.OnShowPlayerStatsHudPanel();
		GameUIController.instance.playerShelf.ShowAndEnable();
		GameManager.instance.OnDoGameState(this, GameManager.instance.State.GameState);
		Prompt(String.Format(LocStr.instance.Get("Example: Play the Double-{0}!"), LocStr.instance.Get(Bone.rankNames[0])));
		
		// Allow touch for hactivity || swipe mode
		GameUIController.instance.ModalPanelIsShowing = false;
		
		// Any change in hand size ends this wait, whichever bone was played.
		int boneCount = DevicePlayer.instance.Bones.Count;
		while(DevicePlayer.instance.Bones.Count == boneCount)
			yield return null;
		
		FreezeGame();
		BoneGraph.instance.PlayUpdateOpenSlots();
		BoneGraph.instance.ReframeOnAllBonesAndSlots(2f);
		
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.ModalPanelIsShowing = true;
		MessageManager.Instance().ClearMessages("PromptMessages");
		// The check below looks for this exact Bone object. Any other played bone also ends the
		// wait above and lands in the first branch.
		Bone double0 = BoneManager.instance.BoneWithId(0);

		if(DevicePlayer.instance.Bones.Contains(double0))
		{
			Prompt(String.Format(LocStr.instance.Get("Oops! You didn't play the Double-{0}!"), LocStr.instance.Get(Bone.rankNames[0])));
			yield return new WaitForSeconds(2f);
			DevicePlayer.instance.HideBones();
		}
		else
		{
			Prompt(LocStr.instance.Get("Good!"));
			DevicePlayer.instance.HideBones();
		}
	}
	
	public IEnumerator Tut90_End()
	{
		// The flag is set before any waiting, so it stays set even if the step is stopped during
		// the fireworks.
		Prefs.instance.Ser.TutorialCompleted = true;
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.playerShelf.HideAndDisable();
	    MessageManager.Instance().ClearMessages("PromptMessages");
		Prompt(LocStr.instance.Get("Finished... Play now!"));
		FxManager.instance.PlayRoundUpAudioClip();
		GameObject fireworks =
			Instantiate(FxManager.instance.fireworksPrefab,
						Vector3.zero,
						Quaternion.identity) as GameObject;
        fireworks.layer = 9;
		
		// The fireworks object is destroyed after 3 seconds, one second before QuitTutorial runs.
		Destroy(fireworks, 3f);
		
		yield return new WaitForSeconds(4f);
		QuitTutorial();
	}
	
	/// <summary>
	/// Cleanup runs first. StopAllCoroutines then ends TutorialTask and the running step, including
	/// the calling step when called from inside one such as Tut90_End. The menu scene is then
	/// loaded by name.
	/// </summary>
	public void QuitTutorial()
	{
		Cleanup();
		
		StopAllCoroutines();
		GameManager.instance.State = null; // maybe prevent OnApplicationQuit crash bug on this isolated scene, ex. quick android home press during task animations.
		Application.LoadLevel("menu scene");
	}
	
	private void Prompt(string msg)
	{
		// Cleanup puts messageDisplays[0].fadeDelay back to the saved value, so each prompt sets
		// the tutorial delay again before showing. Messages go under PromptMessages with a "> "
		// prefix and a UI sound.
		MessageManager.Instance().messageDisplays[0].fadeDelay = promptFadeDelay;
	    MessageManager.Instance().Message("PromptMessages", string.Format("> {0}", msg));
	    FxManager.instance.PlayUIEventAudioClip();
	}
	
	private void DismissPanelUnlessOptionsPanel()
	{
		// Only acts when a panel is open and its index is not 1. The steps call this again after
		// each boot.
		if (GameUIController.instance.panelManager.CurrentPanel != null && GameUIController.instance.panelManager.CurrentPanel.index != 1)
			GameUIController.instance.panelManager.Dismiss();
	}
	
	private void UpdatePrevNextButtons()
	{
		// Prev is hidden only at index 0.
		if(curTaskIndex == 0) prevButton.HideAndDisable();
		else	prevButton.ShowAndEnable();
		
		// Next is hidden at the last index.
		if(curTaskIndex == tutTasks.Length - 1) nextButton.HideAndDisable();
		else	nextButton.ShowAndEnable();
		
		// Runs last and can only hide. Example: index 3 and highest 3 hides Next until
		// TutorialTask's loop shows it after the step; index 2 and highest 3 shows Next at once.
		if(curTaskIndex >= HighestTaskIndex)	nextButton.HideAndDisable();
	}
	
	/// <summary>
	/// StopAllCoroutines runs before Cleanup, so no step code keeps acting on the board being
	/// reset. The index then moves forward and a new TutorialTask starts.
	/// </summary>
	public void OnNextButton()
	{
		nextButton.HideAndDisable();
		FxManager.instance.PlayButtonPressAudioClip();
		StopAllCoroutines();
		Cleanup();
		
		AdvanceTutTask();
		
		StartCoroutine(TutorialTask());
	}
	
	public void OnPrevButton()
	{
		FxManager.instance.PlayButtonPressAudioClip();
		StopAllCoroutines();
		Cleanup();
		
		// Clamped at 0. HighestTaskIndex is left as is, so Next can bring the player back to where
		// they were.
		curTaskIndex--;
		if(curTaskIndex < 0) curTaskIndex = 0;
		
		StartCoroutine(TutorialTask());
	}
	
	/// <summary>
	/// Resets what a step may have changed: layout name, gameplay buttons, counters, board, game
	/// coroutines, the BoneGraph component, the net manager and AI objects, and the saved nic and
	/// fade delay. It runs on every Next, Prev, quit and mid-step reload.
	/// </summary>
	private void Cleanup()
	{
		// Clearing this means every later boot must have its layout name set again after this
		// call.
		Prefs.instance.loadGameFromResources = null;
		
		DismissPanelUnlessOptionsPanel();
		GameUIController.instance.optionsPanelButton.ShowAndEnable();
		GameUIController.instance.playerShelf.HideAndDisable();
		GameUIController.instance.autoDrawButton.HideAndDisable();
		GameUIController.instance.drawButton.HideAndDisable();
		GameUIController.instance.passButton.HideAndDisable();
		GameUIController.instance.currPlayerPoints.Hide(false);
		GameUIController.instance.currPlayerBoneCount.Hide(false);
		GameManager.instance.ResetBoard();
		BoneYard.instance.StopAllCoroutines();
		BoneGraph.instance.StopAllCoroutines();
		BoneGraph.instance.enabled = false;
		// VsCpuNetMgr and AIPlayer are destroyed only when present, so Cleanup can run before any
		// game is booted, as in the first call of Tut10_Intro.
		if(VsCpuNetMgr.instance != null)
			Destroy(VsCpuNetMgr.instance.gameObject);
		
		if(DevicePlayer.instance != null)
			DevicePlayer.instance.StopAllCoroutines();
		
		if(AIPlayer.instance != null)
		{
			AIPlayer.instance.StopAllCoroutines();
			Destroy(AIPlayer.instance.gameObject);
		}
		
		// Writes back the values read in Start.
		Prefs.instance.Ser.PlayerNic = PreviousNic;
		MessageManager.Instance().messageDisplays[0].fadeDelay = PreviousPromptFadeDelay;
		
		// Unloads unused assets and forces a garbage collection after every reset.
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	
	/// <summary>
	/// Halts the loaded game by stopping coroutines on the game manager, both players, the boneyard
	/// and the graph, and hides draw, pass and auto-draw so the player cannot act. All five
	/// instances are used directly, so the steps call this only after the two-frame wait that
	/// follows a boot.
	/// </summary>
	private void FreezeGame()
	{
		GameManager.instance.StopAllCoroutines();
		DevicePlayer.instance.StopAllCoroutines();
		AIPlayer.instance.StopAllCoroutines();
		BoneYard.instance.StopAllCoroutines();
		BoneGraph.instance.StopAllCoroutines();
		GameUIController.instance.drawButton.HideAndDisable();
		GameUIController.instance.passButton.HideAndDisable();
		GameUIController.instance.autoDrawButton.HideAndDisable();
	}
}
