/*
 * Drives the local player's turn on the device. Turn-state events from NetManager start the Deal,
 * Draw and Play coroutines. These wait on BoneYard and BoneGraph coroutines and on the request
 * flags set elsewhere, then report their results back through NetManager. LayoutReframeBones lays
 * the hand out on a shelf and computes where the shelf camera should hover, and LateUpdate glides
 * the camera to that spot. HandleTouch turns pointer events into highlighting and picking a hand
 * bone, while GuardOrphanedHilitedBone clears a highlight left behind once input stops.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DevicePlayer : BasePlayer
{
	/// <summary>
	/// Hand bones step 0.06 along -x within a row and 0.11 along +z between rows, 12 to a row.
	/// </summary>
	public static readonly float boneLayoutXSpacing = 0.06f;
	public static readonly float boneLayoutZSpacing = 0.11f;
	/// <summary>
	/// Camera height is clamped to this range. Picking falls back to any hand bone within 0.1 world
	/// units of the hit point.
	/// </summary>
	public static readonly float minCamHeight = 1.1f;
	public static readonly float maxCamHeight = 10.0f;
	public static readonly int boneLayoutBonesPerRow = 12;
	public static readonly float bonePickingMaxDistance = 0.1f;
	public static readonly float zPosFudge = 0.005f;
	
	/// <summary>
	/// Set in Awake, so the most recently awakened instance wins.
	/// </summary>
	public static DevicePlayer instance;
	public Transform camTransform;
	public Camera cam;
	
	public BoxCollider shelfCollider;
	public Transform shelfTransform;
	
	private bool cameraNeedsAdjust = false;
	private Vector3 camTargetPos = Vector3.zero;
	public Vector3 CamTargetPos {
		get { return camTargetPos; }
		set { camTargetPos = value; }
	}
	
	private bool autoDrawRequest = false;
	public bool AutoDrawRequest {
		get { return autoDrawRequest; }
		set { autoDrawRequest = value; }
	}
	
	private Bone pickedBoneYardBone;
	public Bone PickedBoneYardBone {
		get { return pickedBoneYardBone; }
		set { pickedBoneYardBone = value; }
	}
	
	private Bone pickedBone;
	public Bone PickedBone {
		get { return pickedBone; }
		set { pickedBone = value; }
	}
	
	private Bone hilitedBone;
	public Bone HilitedBone {
		get { return hilitedBone; }
		set { hilitedBone = value; }
	}
	
	private bool drawRequest=false;
	public bool DrawRequest {
		get { return drawRequest; }
		set { drawRequest = value; }
	}
	
	private bool passRequest=false;
	public bool PassRequest {
		get { return passRequest; }
		set { passRequest = value; }
	}
	
	private bool cancelRequest=false;
	public bool CancelRequest {
		get { return cancelRequest; }
		set { cancelRequest = value; }
	}
	
	private Ray bonePickingRay = new Ray();
	private RaycastHit bonePickingRaycastHit = new RaycastHit();
	
	private float camFOVAngle;
	public float CamFOVAngle {
		get { return camFOVAngle; }
		set { camFOVAngle = value; }
	}
	
	private Touch touchEvent;
	
	private float lastCurrentPlayerBlinkTime=0;
	
	public override void Awake ()
	{
		base.Awake();
		instance = this;
		
		// Stores half the vertical field of view in radians. For example, 60 degrees gives about
		// 0.524.
		camFOVAngle = cam.fieldOfView * Mathf.Deg2Rad * 0.5f;
	}
	
	public void Start () {
		drawRequest=false;
		passRequest=false;
		
		// Started by name, so it can only be stopped by name.
		StartCoroutine("GuardOrphanedHilitedBone");
	}
	
	public override void InitDelegates() {
		if(GameManager.instance == null || GameManager.instance.NetManager == null) return;
		// Unsubscribes first so repeated calls leave a single subscription; removing a handler
		// that was never added does nothing.
		DeInitDelegates();
		GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates += OnDoPlayerTurnState;
	}
	
	public void DeInitDelegates() {
		GameManager.instance.NetManager.OnDoPlayerTurnStateDelegates -= OnDoPlayerTurnState;
	}
	
	public void OnDestroy() {
		if(GameManager.instance == null || GameManager.instance.NetManager == null) return;
		DeInitDelegates();
	}
	
	public override void ResetState() {
		base.ResetState();
		DrawRequest = false;
		PassRequest = false;
		CancelRequest = false;
		AutoDrawRequest = false;
		
		PickedBone = null;
		PickedBoneYardBone = null;
	}
	
	public void OnDoPlayerTurnState(object sender, BasePlayer player, PlayerTurnStates newState) {
		if(player == this) {
			DoPlayerTurnState(newState);
		}
	}
	/// <summary>
	/// While resuming, the restored TurnStates is kept and only the matching coroutine is
	/// restarted.
	/// </summary>
	private void DoPlayerTurnState(PlayerTurnStates newState) {
		if(GameManager.instance.ResumingGame) {
			switch(newState) {
			case PlayerTurnStates.Dealing:
				StartCoroutine("Deal");
				break;
			case PlayerTurnStates.Drawing:
				StartCoroutine("Draw");
				break;
			case PlayerTurnStates.Playing:
				StartCoroutine("Play");
				break;
			}
		} else {
			// Dealing, Playing and 0 stop all three coroutines and replace the flags outright.
			// Drawing is OR-ed in without stopping Play, which waits for DoneDrawing. Other
			// values, such as DoneDealing or Pass, are just added as bits.
			switch(newState) {
			case PlayerTurnStates.Dealing:
				StopCoroutine("Deal");
				StopCoroutine("Draw");
				StopCoroutine("Play");
				TurnStates = PlayerTurnStates.Dealing;
				StartCoroutine("Deal");
				break;
			case PlayerTurnStates.Drawing:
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
	/// Every 0.2 s, it counts polls where Input.anyKey reports nothing held while a bone is
	/// highlighted or picked. Five such polls, about one second, reset the hand and the graph
	/// highlights.
	/// </summary>
	IEnumerator GuardOrphanedHilitedBone() {
		int noInputCount=0;
		while(true) {
			if(!Input.anyKey) {
				if(HilitedBone != null || PickedBone != null) {
					noInputCount++;
				}
			} else {
				noInputCount = 0;
			}
			if(noInputCount >= 5) {
				HilitedBone = null;
				PickedBone = null;
				LayoutReframeBones();
				BoneGraph.instance.UnHiliteAllSlots();
				noInputCount = 0;
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	public override void DrawBone(Bone bone) {
		base.DrawBone(bone);
		bone.CachedGameObject.layer = Constants.playerBonesLayer;
		bone.CachedRenderer.enabled = true;
		LayoutReframeBones();
	}
	
	public override void RemoveBone(Bone bone) {
		base.RemoveBone(bone);
		LayoutReframeBones();
	}
	
	/// <summary>
	/// Each of Deal, Draw and Play clears ResumingGame, so only the first turn event after a resume
	/// takes the resume path.
	/// </summary>
	public IEnumerator Deal() {
		GameManager.instance.ResumingGame = false;
		
		int bonesPerPlayer = BoneManager.instance.BonesPerPlayer();
		if(Bones.Count < bonesPerPlayer) {
			GameUIController.instance.autoDrawButton.ShowAndEnable();
		}
		
		PickedBoneYardBone = null;
		// Repeats one yard draw task per bone. If the task ends with no bone picked, the loop
		// simply tries again.
		while(Bones.Count < bonesPerPlayer) {
			yield return BoneYard.instance.StartCoroutine("DevicePlayerDrawTask");
			
			// An auto-draw request hands the rest of the deal to DealAutomatically and ends the
			// loop.
			if(AutoDrawRequest) {
				yield return StartCoroutine("DealAutomatically");
				break;
			}
			
			// The picked bone is added to the hand only after its yard animation has finished.
			while(PickedBoneYardBone != null && PickedBoneYardBone.CachedAnimation.isPlaying) {
				yield return null;
			}
			if(PickedBoneYardBone == null) 
				continue;
	
			DrawBone(PickedBoneYardBone);
			GameManager.instance.NetManager.OnDrawBone(this, this, PickedBoneYardBone);
			PickedBoneYardBone.SetFaceUp(false);
			PickedBoneYardBone.Flip();
			FxManager.instance.PlayBoneClickAudioClip();
		}
		
		GameUIController.instance.autoDrawButton.HideAndDisable();
		
		// Waits for all touches to lift and the last flip to finish before reporting DoneDealing
		// one frame after the relayout.
		while(Input.touchCount > 0) { 
			yield return null;
		}
		
		while(PickedBoneYardBone != null && PickedBoneYardBone.CachedAnimation.isPlaying) {
			yield return null;
		}
		
		FxManager.instance.PlayBoneClickAudioClip();
		
		AutoDrawRequest = false;
		PickedBoneYardBone = null;
		
		LayoutReframeBones();
		yield return null;
		
		GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DoneDealing);
	}

	public IEnumerator DealAutomatically() {
		int bonesPerPlayer = BoneManager.instance.BonesPerPlayer();
		GameManager.instance.ResumingGame = false;
		GameManager.instance.ShowBoneYard();
		
		// Draws random yard bones 0.2 s apart until the hand is full, then waits for every bone's
		// animation to stop before laying them out.
		while(Bones.Count < bonesPerPlayer) {
			PickedBoneYardBone = BoneYard.instance.DrawRandomBone();
			DrawBone(PickedBoneYardBone);
			GameManager.instance.NetManager.OnDrawBone(this, this, PickedBoneYardBone);
			PickedBoneYardBone.SetFaceUp(false);
			PickedBoneYardBone.Flip();
			FxManager.instance.PlayBoneClickAudioClip();
			yield return new WaitForSeconds(0.2f);
		}
		
		foreach(Bone bone in Bones) {
			while(bone.CachedAnimation.isPlaying) {
				yield return null;
			}
		}
		LayoutReframeBones();
		yield break;
	}
	
	public IEnumerator Draw() {
		GameManager.instance.ResumingGame = false;
		
		// DrawRequest is cleared here, not in Play, which set off this draw.
		AutoDrawRequest = false;
		PickedBoneYardBone = null;
		DrawRequest = false;
		GameManager.instance.ShowBoneYard();
		
		while(Input.touchCount > 0) { 
			yield return null;
		}
		
		StartCoroutine("DrawShowAutoDrawButtonDelayed");
		
		// Ends when a bone is picked, when the yard is empty or when auto-draw is requested.
		while(PickedBoneYardBone == null && BoneYard.instance.Bones.Count > 0 && !AutoDrawRequest) {
			yield return BoneYard.instance.StartCoroutine("DevicePlayerDrawTask");
		}

		if(AutoDrawRequest)
			PickedBoneYardBone = BoneYard.instance.DrawRandomBone();
		
		// DoneDrawing is reported only when a bone was actually drawn. With an empty yard, only
		// the auto-draw button is hidden.
		if(PickedBoneYardBone) {
			DrawBone(PickedBoneYardBone);
			GameManager.instance.NetManager.OnDrawBone(this, this, PickedBoneYardBone);
			pickedBoneYardBone.SetFaceUp(false);
			pickedBoneYardBone.Flip();
	
			while(pickedBoneYardBone != null && pickedBoneYardBone.CachedAnimation.isPlaying) {
				yield return null;
			}
			FxManager.instance.PlayBoneClickAudioClip();
			
			yield return null;
			GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DoneDrawing);
		}
		GameUIController.instance.autoDrawButton.HideAndDisable();
	}

	IEnumerator DrawShowAutoDrawButtonDelayed() {
		yield return new WaitForSeconds(0.2f);
		GameUIController.instance.autoDrawButton.ShowAndEnable();
	}
	
	public IEnumerator Play() {
		GameManager.instance.ShowBoneGraph();
		yield return null;
		
		GameManager.instance.ResumingGame = false;
		
		pickedBone = null;
		drawRequest=false;
		passRequest=false;
		Bone oneMove = null;
		
		// Without a playable bone, the player sees Draw if the yard still has bones and nothing
		// has been drawn yet. Otherwise the player sees Pass, with a prompt when the yard is
		// empty.
		if(!MoveExists()) {
			if(!HasTurnState(PlayerTurnStates.DoneDrawing)) {
				if(BoneYard.instance.bones.Count > 0) {
					GameUIController.instance.passButton.HideAndDisable();
					GameUIController.instance.drawButton.ShowAndEnable();
				}
				else {
					GameUIController.instance.drawButton.HideAndDisable();
					GameUIController.instance.passButton.ShowAndEnable();
					GameManager.instance.NetManager.OnPrompt(this, 
						String.Format(LocStr.instance.Get("{0} the chicken yard is empty, you must pass!"), Nic), false);
				}
			}
			else {
				GameUIController.instance.passButton.ShowAndEnable();
			}
		}
		else {
			GameUIController.instance.passButton.HideAndDisable();
			GameUIController.instance.drawButton.HideAndDisable();
			// When exactly one hand bone can be played, it is animated as a hint.
			oneMove = GetOneMoveExists();
			if(oneMove != null) {
				oneMove.HiliteAnimation(true);
			}
		}

		// Polls once per frame until this player has played or passed. Picking a bone defers to
		// BoneGraph's slot selection.
		while(!HasTurnState(PlayerTurnStates.DonePlaying) && !HasTurnState(PlayerTurnStates.Pass)) {
			if(PickedBone) {
				yield return BoneGraph.instance.StartCoroutine("BoneSlotSelection");
			}else if(PassRequest) {
				yield return null;
				GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.Pass);
				yield return null;
			}else if(DrawRequest) {
				yield return null;
				GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.Drawing);
				yield return null;
				// Checks every 0.5 s for DoneDrawing, then re-evaluates moves on the freshly shown
				// graph.
				while(!HasTurnState(PlayerTurnStates.DoneDrawing)) {
					yield return new WaitForSeconds(0.5f);
				}
				GameManager.instance.ShowBoneGraph();
				if(MoveExists()) {
					GameUIController.instance.passButton.HideAndDisable();
					oneMove = GetOneMoveExists();
					if(oneMove != null) {
						oneMove.HiliteAnimation(true);
					}
				}
				else {
					GameUIController.instance.passButton.ShowAndEnable();
				}
			}
			yield return null;
		}
		GameUIController.instance.drawButton.HideAndDisable();
		GameUIController.instance.passButton.HideAndDisable();
		
		DrawRequest = false;
		PassRequest = false;
		AutoDrawRequest = false;
	}

	public IEnumerator PickedBoneSlotCallback (Bone bone, BoneSlot slot)
	{
		// The bone leaves the hand before the move is sent. A slot without a parent bone starts
		// the graph, with parent id -1 and position East.
		RemoveBone(bone);
		
		Bone parentBone = slot.CachedParentBone;
		BonePosition position;
		if(parentBone) {
			position = parentBone.PositionOfSlot(slot);
		} else {
			position = BonePosition.East;
		}
		
		BoneGraphNodeModel playBoneGraphNode = new BoneGraphNodeModel(
			PlayerIndex,
			bone.BoneId,
			parentBone == null ? (sbyte)-1 : (sbyte)parentBone.BoneId,
			position);
		
		// Picked and highlighted bones are cleared before the move is sent. DonePlaying follows a
		// frame later, which ends Play's loop.
		PickedBone = null;
		HilitedBone = null;
		GameManager.instance.NetManager.OnPlayBone(this, playBoneGraphNode);
		
		yield return null;
		GameManager.instance.NetManager.OnDoPlayerTurnState(this, this, PlayerTurnStates.DonePlaying);
		yield return null;
		
		LayoutReframeBones();
	}
	
	private bool MoveExists() {
		// While the round waits for its opening, holding the required opening bone counts as a
		// move. Slots without a parent bone are never matched.
		if(GameManager.instance.State.GameState == GameState.GameInProgress_WaitingForOpening && Bones.Contains(GameManager.instance.RequiredRoundOpeningBone()))
			return true;
		foreach(Bone bone in Bones) {
			foreach(BoneSlot slot in BoneGraph.instance.BoneSlots) {
				if(slot.CachedParentBone != null && slot.CachedParentBone.MatchesBoneOnGraph(bone)) {
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the single hand bone that fits any slot, or null when none fits or when two
	/// different bones fit. One bone matching several slots still counts as one.
	/// </summary>
	private Bone GetOneMoveExists() {
		Bone oneMoveExists = null;
		if(GameManager.instance.State.GameState == GameState.GameInProgress_WaitingForOpening && Bones.Contains(GameManager.instance.RequiredRoundOpeningBone()))
			return GameManager.instance.RequiredRoundOpeningBone();
		foreach(Bone bone in Bones) {
			foreach(BoneSlot slot in BoneGraph.instance.BoneSlots) {
				if(slot.CachedParentBone != null && slot.CachedParentBone.MatchesBoneOnGraph(bone)) {
					if(oneMoveExists == null) {
						oneMoveExists = bone;
					} else if(bone != oneMoveExists) {
						return null;
					}
				}
			}
		}
		return oneMoveExists;
	}

	public void ReturnBoneCallback(Bone bone) {
		// Bones not in the hand are ignored.
		if(!Bones.Contains(bone)) 
			return;
		FxManager.instance.PlayBoneClickAudioClip();
		BoneGraph.instance.UnHiliteAllSlots();
		PickedBone = null;
		HilitedBone = null;
		LayoutReframeBones();
	}
	
	private void SetHilitedBone(Bone newBone, Vector3 camToBoneDirection) {
		// Relayout first returns any previous highlight to its shelf spot.
		if(HilitedBone == newBone)
			return;
		LayoutReframeBones();
		
		HilitedBone = newBone;
		// Lifts the bone 0.2 units back along the touch ray toward the camera, then moves it 20%
		// toward the screen centre on the near plane. It keeps the lifted height, nudges z by 0.05
		// and turns it 90 degrees about y.
		camToBoneDirection.Normalize();
		camToBoneDirection *= -1.0f;
		HilitedBone.CachedTransform.position = HilitedBone.CachedTransform.position + 0.2f * camToBoneDirection;
		float y = HilitedBone.CachedTransform.position.y;
		HilitedBone.CachedTransform.position =
			Vector3.Lerp(HilitedBone.CachedTransform.position,
						 cam.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height/2, cam.nearClipPlane)), 0.2f);
		HilitedBone.CachedTransform.position = 
			new Vector3(HilitedBone.CachedTransform.position.x, y, HilitedBone.CachedTransform.position.z + 0.05f);
		HilitedBone.CachedTransform.localEulerAngles = new Vector3(0, 90f, 0);
		
		HilitedBone.HoldingBoneAnimation(true);
	}
	
	public void HideBones() {
		foreach(Bone bone in Bones) {
			bone.CachedGameObject.active = false;
		}
	}
	
	public void ShowBones() {
		foreach(Bone bone in Bones) {
			bone.CachedGameObject.active = true;
		}
	}
	
	private Bounds layoutBounds;
	/// <summary>
	/// An empty hand returns at once, leaving the camera and shelf as they were. Any running bone
	/// animation is stopped and the bone is re-parented face up.
	/// </summary>
	public void LayoutReframeBones() {
		float x=0;
		float z=0;
		int boneNumber=0;
		int boneRowNumber=0;
		if(Bones.Count == 0) 
			return;

		for(int i=0; i<Bones.Count; i++) {
			Bone bone = Bones[i];
			if(bone.CachedAnimation.isPlaying) {
				bone.CachedAnimation.Stop();
			}
			x-=boneLayoutXSpacing;
			bone.ResetState();
			
			bone.CachedTransform.parent = CachedTransform;
			bone.SetFaceUp(true);
			bone.CachedTransform.localPosition = new Vector3(x, 0.0f, z);
			bone.CachedTransform.localRotation = Quaternion.identity;
			bone.CachedGameObject.layer = Constants.playerBonesLayer;
			bone.CachedRenderer.enabled = true;
			
			// The bounds start from the first bone's world renderer bounds and grow to enclose
			// each following bone.
			if(i==0) {
				layoutBounds = bone.CachedRenderer.bounds;
			}else{
				layoutBounds.Encapsulate(bone.CachedRenderer.bounds);
			}
			// After the twelfth bone in a row, x resets and z moves up a row. For example, index
			// 12 lands at x -0.06, z 0.11.
			if(boneNumber == boneLayoutBonesPerRow-1) {
				boneNumber=0;
				x=0;
				z+=boneLayoutZSpacing;
				boneRowNumber++;
			}else{
				boneNumber++;
			}
		}
		
		// Height is half the bounds diagonal divided by sin(half FOV). For example, a 0.8 diagonal
		// at 60 degrees gives 0.8, which is clamped to 1.1. The camera z is then bounds min.z -
		// 0.005 + 1.1*tan(30 degrees), which is about min.z + 0.63.
		float totalDistance = Vector3.Distance(layoutBounds.min, layoutBounds.max);
		float totalDistanceToOppEdge = totalDistance * 0.5f;
		float xCamCenter = layoutBounds.center.x;
		float yCamHeight = totalDistanceToOppEdge / Mathf.Abs(Mathf.Sin(CamFOVAngle));
		
		yCamHeight = Mathf.Clamp(yCamHeight, minCamHeight, maxCamHeight);
		float longDist = yCamHeight * Mathf.Tan(CamFOVAngle);
		
		float zCamCenter = layoutBounds.min.z - zPosFudge + longDist;
		// A zero target marks the first layout, which snaps the camera into place. Later layouts
		// only move the target for LateUpdate to glide toward.
		if(CamTargetPos == Vector3.zero) {
			CamTargetPos = new Vector3(xCamCenter, 
										yCamHeight,
										zCamCenter);
			camTransform.position = CamTargetPos;
		} else {
			CamTargetPos = new Vector3(xCamCenter, 
										yCamHeight,
										zCamCenter);
		}
		
		LayoutPlayerShelfCollider(true);
		cameraNeedsAdjust = true;
	}
	
	public void LayoutPlayerShelfCollider(bool colliderEnable) {
		if(colliderEnable) {
			// The shelf sits one bounds-height below the hand's centre and extends 0.104 beyond it
			// along x.
			shelfTransform.position = new Vector3(layoutBounds.center.x, layoutBounds.center.y - layoutBounds.size.y, layoutBounds.center.z);
			shelfCollider.size = new Vector3(layoutBounds.size.x+0.104f, layoutBounds.size.y, layoutBounds.size.z);
		}else{
			shelfTransform.position = Vector3.zero;
			shelfCollider.size = Vector3.zero;
		}
	}

	void LateUpdate() {
		if(cameraNeedsAdjust) {
			// Each frame covers deltaTime*10 of the remaining distance, about a sixth at 60 fps,
			// and stops within 0.001. Lerp clamps t, so frames longer than 0.1 s snap to the
			// target.
			camTransform.position = Vector3.Lerp(camTransform.position, CamTargetPos, Time.deltaTime*10f);
			if(Vector3.Distance(camTransform.position, CamTargetPos) < 0.001f) {
				cameraNeedsAdjust = false;
			}
		}
	}

	public bool IsAllowedToPickSelfBone() {
		return !IsDrawingState() && !IsDealingState() && IsPlayingState();
	}

	/// <summary>
	/// Returning false leaves the event unhandled. Events from other cameras or outside the
	/// OwnShelf display mode are refused.
	/// </summary>
	public bool HandleTouch(ref POINTER_INFO ptr)
	{
		if (!enabled)
			return false;
		if (ptr.camera != cam)
			return false;
		if (GameManager.instance.DisplayMode != DisplayMode.OwnShelf)
			return false;
		switch (ptr.evt) {
		case POINTER_INFO.INPUT_EVENT.TAP:
			// Let the graph handle taps during selection
			if (PickedBone != null)
				return false;

			// A tap promotes the highlighted bone to picked, which Play's loop then hands to
			// BoneGraph.
			if (HilitedBone != null && IsAllowedToPickSelfBone ()) {
				PickedBone = HilitedBone;
				PickedBone.CachedAnimation.Stop ();
			}
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS: {
				if (PickedBone != null)
					return false;

				// A press highlights the bone under the pointer. If the hit object is not a bone,
				// the nearest hand bone within picking range is used instead.
				if (HilitedBone == null && IsAllowedToPickSelfBone ()) {
					if (ptr.hitInfo.transform == null)
						return false;
					hitInfoBone = ptr.hitInfo.transform.GetComponent<Bone> ();
					if (hitInfoBone == null) {
						hitInfoBone = NearestBoneToHit (ptr.hitInfo);
					}
					if (hitInfoBone == null)
						return false;

					SetHilitedBone (hitInfoBone, ptr.ray.direction);
					hitInfoBone = null;
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE:
			break;
		// Releasing, dragging or releasing off the shelf drops both highlight and pick and relays
		// the hand out. RELEASE_OFF and DRAG yield to the graph when slots are being picked.
		case POINTER_INFO.INPUT_EVENT.RELEASE:
			HilitedBone = null;
			PickedBone = null;
			LayoutReframeBones ();
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			// Let the graph handle drags during selection when there are picked slots
			if (PickedBone != null && BoneGraph.instance.State == BoneGraphState.pickSlot && BoneGraph.instance.PickedSlots.Count > 0)
				return false;
			HilitedBone = null;
			PickedBone = null;
			LayoutReframeBones ();
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			// Let the graph handle drags during selection when there are picked slots
			if (PickedBone != null && BoneGraph.instance.State == BoneGraphState.pickSlot && BoneGraph.instance.PickedSlots.Count > 0)
				return false;
			PickedBone = null;
			HilitedBone = null;
			LayoutReframeBones ();
			break;
		}
		
		return true;
	}
	
	/// <summary>
	/// Scans the hand for the closest bone centre strictly within bonePickingMaxDistance of the hit
	/// point, returning null if none is that close.
	/// </summary>
	private Bone NearestBoneToHit(RaycastHit hit) {
		Bone nearestBone = null;
		float nearestDistance = float.PositiveInfinity;
		float hitDistance;
		foreach(Bone bone in Bones) {
			hitDistance = Vector3.Distance(hit.point, bone.CachedTransform.position);
			if(hitDistance < bonePickingMaxDistance && hitDistance < nearestDistance) {
				nearestDistance = hitDistance; nearestBone=bone;
			}
		}
		if(nearestDistance < bonePickingMaxDistance) {
			return nearestBone;
		}
		return null;
	}

	/// <summary>
	/// Holds the press target only within the PRESS branch and is reset to null after use.
	/// </summary>
	Bone hitInfoBone;
}
