using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BoneGraph : MonoBehaviour {

	public static BoneGraph instance;
	
	public Camera cam; //main camera
	public Transform camTransform; //main camera's transform	
	public Transform camTarget; //camera will focus on this tranform
	public Collider groundCollider; //main detection pad collider
	public float boneSlotOffsetY; //distance to maintain from table for open slots when opening a game
	public float boneOffsetY; //distance to maintain from table for bone siding animation
	public float boneModalOffsetY; //distance to maintain from table for a picked up bone
	public float reframeHitMaxDistance;
	public float boneGraphAdjustmentDegrees;
	public float camMinHeight; //closest camera can be to table
	public float camMaxHeight; //farthest camera can be from table
	public float camTouchDragFactor;
	public float pinchRateFactor; //affects speed of pinch zoom
	
	public Color defaultBoneColor = Color.white; //tutorial: a bone's usual colour
	public Color openTipColor = Color.yellow; //tutorial: a bone that fits an open slot
	
	private Dictionary<BonePosition,int> positionsAngleTable; //rotation angle for each position around a bone
	
	private BoneGraphState state; //what the bone graph is doing at a high level
	private bool stateIsUserInterruptable;  //whether user input may change the current state
	
	private List<Bone> bones = new List<Bone>(); //all bones on board
	private List<BoneSlot> boneSlots = new List<BoneSlot>(); //all open slots

	private float camFOVAngle; //half of the camera field of view in radians; used to map screen pans onto the table
	private float camHeightCalculated = 0.4f;  //ideal camera height from table calculated
	private float camHeightFudged = 0.4f; //the ideal camera height multiplied with a fudge factor
	private float camHeightClamped = 0.4f; //forced into the height range the camera can have above the table
	private float camSmoothTime = 0.05f; //smoothing time for camera reframing

	//camera movement
	public static readonly float camHeightFudgeFactor = 0.8f;
	private float camXVelocity;  //classic smoothing velocities wrt x,y,z
	private float camYVelocity; //classic smoothing velocities wrt x,y,z
	private float camZVelocity; //classic smoothing velocities wrt x,y,z
	private Bounds camFocusBounds; //bones or slots the camera will focus on
	
	private Ray ray;  //off of cam; transform a point on screen to a position on the ground plane
	private int chickieLeafDegrees = 45; //rotation of chickie leaf positions
	private float lastPinchDistance; //pinch distance of the previous frame
	private float pinchDistance; //distance currently between two taps
	private float pinchDelta;//how much distance changed since last frame
	private bool pinchIn; //is your startu pinching in, or are your fingers separating
	private Vector3 inputScreenDelta; //mapping 2D space pans onto 3D space for camera pan
	private Vector3 cameraLerpTarget; //helper var for camera
	private Vector2 pinchMidPoint; //halfway between two input points
	private RaycastHit raycastHit; //when we need controller to produce information about what it hit on screen
	
	//slots the picked bone currently overlaps and may be played on
	private HashSet<BoneSlot> pickedSlots = new HashSet<BoneSlot>();
	
	private Transform cachedTransform;
	private LastMoveMarker lastMoveMarker;  //retainer
	private ChickieMusicNotes lastChickieMusicNotes;  //retainer

	private int playerBonesYRegion;
	private GameObject cachedGameObject;
	
	public GameObject CachedGameObject {
		get {
			if (cachedGameObject == null) {
				cachedGameObject = gameObject;
			}
			return cachedGameObject;
		}
		set {
			cachedGameObject = value;
		}
	}
	
	public bool StateIsUserInterruptable {
		set {
			stateIsUserInterruptable = value;
		}
		get {
			return stateIsUserInterruptable;
		}
	}
	
	public BoneGraphState State {
		get {
			return state;
		}
		set {
			state = value;
		}
	}
	
	public float CamFOVAngle {
		get {
			return camFOVAngle;
		}
		set {
			camFOVAngle = value;
		}
	}
	
	public HashSet<BoneSlot> PickedSlots {
		get {
			return pickedSlots;
		}
		set {
			pickedSlots = value;
		}
	}
		
	public int ChickieLeafDegrees {
		get {
			return chickieLeafDegrees;
		}
		set {
			chickieLeafDegrees = value;
		}
	}
	
	public List<BoneSlot> BoneSlots {
		get {
			return boneSlots;
		}
		set {
			boneSlots = value;
		}
	}
	
	public List<Bone> Bones {
		get {
			return bones;
		}
		set {
			bones = value;
		}
	}
	
	public Transform CachedTransform {
		get {
			if (cachedTransform == null) {
				cachedTransform = transform;
			}
			return cachedTransform;
		}
		set {
			cachedTransform = value;
		}
	}
	
	void Awake() {
		instance = this;
		InitPositionsAngleTable();
		useGUILayout = false;
		// Half of the vertical field of view in radians, used later with Mathf.Tan to scale screen
		// pans by camera height.
		camFOVAngle = cam.fieldOfView * Mathf.Deg2Rad * 0.5f;
	}
	
	// Use this for initialization
	void Start () {
		state = BoneGraphState.normal;
		StateIsUserInterruptable = true;
	}
	
	/// <summary>
	/// Reframing runs in LateUpdate so the camera moves after other scripts have placed bones this
	/// frame. Each axis is damped on its own; x and z follow camTarget, y follows camHeightClamped
	/// rather than the target's height.
	/// </summary>
	public void LateUpdate() {
		if (state == BoneGraphState.reframe) {
			camTransform.position = new Vector3(
				Mathf.SmoothDamp(camTransform.position.x,
				camTarget.position.x,
				ref camXVelocity,
				camSmoothTime),
				Mathf.SmoothDamp(camTransform.position.y,
				camHeightClamped,
				ref camYVelocity,
				camSmoothTime),
				Mathf.SmoothDamp(camTransform.position.z,
				camTarget.position.z,
				ref camZVelocity,
				camSmoothTime));

			// Reframing ends only once all three damping velocities drop below 0.001. Until then
			// the state stays reframe, and HandleTouch only leaves it on a tap or drag.
			if ((Mathf.Abs(camXVelocity) < 0.001f) &&
				(Mathf.Abs(camYVelocity) < 0.001f) &&
				(Mathf.Abs(camZVelocity) < 0.001f)) {
					state = BoneGraphState.normal;
			}
		}
	}
		
	/// <summary>
	/// Chickie positions sit chickieLeafDegrees past each main direction. With the default 45,
	/// chLeft is 45, chRight 135, chBtm 225 and chTop 315. The table is built once in Awake, so
	/// changing ChickieLeafDegrees later does not change these angles.
	/// </summary>
	private void InitPositionsAngleTable() {
		if (positionsAngleTable != null) {
			return;
		}
		
		positionsAngleTable = new Dictionary<BonePosition,int>(8);
		positionsAngleTable.Add(BonePosition.North,0);
		positionsAngleTable.Add(BonePosition.EE,chickieLeafDegrees);
		positionsAngleTable.Add(BonePosition.East,90);
		positionsAngleTable.Add(BonePosition.EW,90 + chickieLeafDegrees);
		positionsAngleTable.Add(BonePosition.South,180);
		positionsAngleTable.Add(BonePosition.WW,180 + chickieLeafDegrees);
		positionsAngleTable.Add(BonePosition.West,270);
		positionsAngleTable.Add(BonePosition.WE,270 + chickieLeafDegrees);
	}
			
	public void ResetState() {
		// Coroutines are stopped first so a running Play or slot selection cannot touch bones or
		// slots while they are cleared.
		StopAllCoroutines();
		
		if (lastMoveMarker != null) {
			Destroy(lastMoveMarker.CachedGameObject);
		}
		
		if (lastChickieMusicNotes != null) {
			Destroy(lastChickieMusicNotes.CachedGameObject);
		}
		
		// Slots are recycled while Bones still holds every bone, because recycling also clears
		// each bone's Pos2Slot.
		RecycleBoneSlots();
		
		Bones.Clear();
		State = BoneGraphState.reframe;
	}
	
	//tutorial: the i-th place of a row of bones laid out in front of the camera target
	public Vector3 PickupPosForBoneIndex(int i) {
		return new Vector3(camTarget.position.x + (i * Bone.boneOrthogonalSpace), boneModalOffsetY, camTarget.position.z - Bone.boneParallelSpace);
	}
	
	public bool IsInPickSlotState() {
		return State == BoneGraphState.pickSlot;
	}

	//if no bone on board, just will return null
	public Bone RoundOpeningBone() {
		if (Bones.Count == 0) {
			return null;
		}
		return Bones[0];
	}
	
	public List<Bone> DirectChildrenOfBone(Bone parentBone) {
		List<Bone> children = new List<Bone>(6);
		foreach (Bone bone in Bones) {
			if ( bone.CachedParentBone == parentBone ) {
				children.Add(bone);
			}
		}
		return children;
	}

	public Bone LastPlayedDoubleBone() {
		// The loop stops at i > 0, so the round opening bone at index 0 is never returned even
		// when it is a double.
		for(int i = Bones.Count-1; i > 0; i--) {
			if (Bones[i].IsDouble()) {
				return Bones[i];
			}
		}
		return null;
	}

	//if chickie completed, then returns false, else returns true
	public bool IsInChickieState() {
		Bone doubleBone = LastPlayedDoubleBone();
		if (doubleBone == null) {
			return false;
		}
		// A double that opened the round never counts as a chickie. LastPlayedDoubleBone already
		// skips index 0; this check repeats that rule.
		if ( doubleBone == RoundOpeningBone() ) {
			return false;
		}
		return !doubleBone.IsChickieCompleted();
	}
		
	public byte CountBonesMatchingRank(byte rank) {
		byte qty = 0;
		foreach (Bone bone in Bones) {
			if ( bone.RankMatches(rank) ) {
				qty++;
			}
		}
		return qty;
	}
	
	public HashSet<Bone> BonesMatchingRank(byte rank) {
		HashSet<Bone> matchingBones = new HashSet<Bone>();
		foreach (Bone bone in Bones) {
			if ( bone.RankMatches(rank) ) {
				matchingBones.Add(bone);
			}
		}
		return matchingBones;
	}
			
	//parentBone and position used for flipping things at the proper angle wrt graph orienattion (chickie counter clockwise spin)
	//parentBone null means this is the round opening move
	public void PlayBone(Bone playBone, Bone parentBone, BonePosition position) {
		playBone.ResetState();
				
		//connectivity must be locked in before graph node can add proper slots
		Bones.Add(playBone);
						
		if (parentBone != null) {
			BoneSlot boneSlot = parentBone.AddBoneAtSlotOrPosition(playBone,null,position);
			// The slot the bone took is handed straight back to the recycler. Its reference may
			// still be in BoneSlots until RecycleBoneSlots runs.
			BoneManager.instance.CachedSlotRecycler.ReuseGameObject(boneSlot.CachedGameObject);
		} else {
			playBone.CachedTransform.parent = CachedTransform;
			// A bone with no parent is the round opener. It is parented to this graph and set at
			// the table center, lifted by boneOffsetY.
			playBone.CachedTransform.position = new Vector3(0,boneOffsetY,0);			
		}
		
		// Layer 9 is the layer this controller uses to take bones out of pick detection;
		// BoneSlotSelection sets the same layer on the picked bone.
		playBone.CachedGameObject.layer = Constants.bonegraphBonesLayer; //if we play a bone, we want to turn off detection for this bone
	}
	
	public bool UndoBone(Bone bone) {
		if (!Bones.Contains(bone)) {
			return false;
		}
		
		// The opener, or any bone with no parent, cannot be undone; the whole graph hangs from it.
		if (bone == RoundOpeningBone() || bone.CachedParentBone == null) {
			return false;
		}

		Bone parentBone = bone.CachedParentBone;
		
		BonePosition origPosition = parentBone.PositionOfBone(bone);
		
		if (origPosition == BonePosition.None) {
			return false;		
		}
		
		// The parent's position entry is removed before ResolveOrCreateSlot, so that position is
		// free again and gets an open slot.
		parentBone.Pos2Bone.Remove(origPosition);
		
		BoneSlots.Add(parentBone.ResolveOrCreateSlot(origPosition));
		
		bone.ResetState();
		Bones.Remove(bone);
		
		if (lastChickieMusicNotes != null) {
			Destroy(lastChickieMusicNotes.CachedGameObject);
		}
		
		if (lastMoveMarker != null) {
			Destroy(lastMoveMarker.CachedGameObject);				
		}
		
		return true;
	}
	
	/// <summary>
	/// Chooses the overlapped slot whose center is nearest the dropped bone. Callers make sure
	/// PickedSlots is not empty; if it were, a null slot would be passed on.
	/// </summary>
	private IEnumerator PlayBoneOnNearestPickedSlot(Bone bone) {
		BoneSlot pickedSlot = null;
		float minDistance = float.PositiveInfinity;
		float testDistance = 0;
		
		foreach (BoneSlot slot in PickedSlots) {
			testDistance = Vector3.Distance(slot.CachedTransform.position,bone.CachedTransform.position);
			if (testDistance < minDistance) {
				minDistance = testDistance;
				pickedSlot = slot;
			}
		}

		yield return DevicePlayer.instance.StartCoroutine(DevicePlayer.instance.PickedBoneSlotCallback(bone,pickedSlot));
	}
	
	public Bone LastPlayedBone() {
		if (Bones.Count == 0) {
			return null;
		}
		return Bones[Bones.Count-1];
	}
	
	public IEnumerator Play(BoneGraphNodeModel playNode) {
		BasePlayer player = GameManager.instance.Players[playNode.PlayerId];				
		Bone bone = BoneManager.instance.BoneWithId(playNode.BoneId);		
		// A ParentBoneId of -1 marks the round opening move, which has no parent bone.
		Bone parentBone = (playNode.ParentBoneId == -1) ? null : BoneManager.instance.BoneWithId((byte)playNode.ParentBoneId);
		BonePosition position = playNode.Position;
		BoneSlot slot = null;
		
		if (parentBone != null) {
			slot = parentBone.ResolveOrCreateSlot(position);
		} else {
			// When there is no parent, the opening slot is expected at index 0. This relies on
			// PlaySetupBoneSlotForOpeningMove having run, and throws if BoneSlots is empty.
			slot = BoneSlots[0];  //0 if round opener, otherwise it will be the only slot on screen
		}
		
		slot.CachedGameObject.active = false;
		// The collider is reset to solid here, because BoneSlotHitCallback may have left it in a
		// different state while a bone was dragged over it.
		slot.CachedCollider.isTrigger = false; //may have been set differently when user raycasted it
		ReframeOnPosition(slot.CachedTransform.position,0.5f);
						
		if (parentBone) {
			PlayBone(bone,parentBone,position);
		} else {
			//phys based won't work for root bone, at table level dead center looking down at camera
			PlayBone(bone,null,BonePosition.None);
			// Position and rotation are set both before and after the spin animation, so the
			// opener always ends up dead center and unrotated whatever the animation left.
			bone.CachedTransform.localPosition = new Vector3(0,boneOffsetY,0);
			bone.CachedTransform.localRotation = Quaternion.identity;
			bone.Spin();
			while (bone.CachedAnimation.isPlaying) {
				yield return null;
			}
			bone.CachedTransform.localPosition = new Vector3(0,boneOffsetY,0);
			bone.CachedTransform.localRotation = Quaternion.identity;
		}
		
		// All slots are cleared here. PlayUpdateOpenSlots rebuilds them from the new board at the
		// end of this coroutine.
		RecycleBoneSlots(); //preparing logically to fill automatically those opened up
		
		FxManager.instance.PlayBoneClickAudioClip();
		
		//only matters if this was play of a double bone
		if (bone.IsDouble()) {
			FxManager.instance.PlayChickieAudioClip(player);
			
			if (lastChickieMusicNotes != null) {
				Destroy(lastChickieMusicNotes.CachedGameObject);
			}
			
			lastChickieMusicNotes = FxManager.instance.InstantiateMusicNotes();
			lastChickieMusicNotes.CachedTransform.position = bone.CachedTransform.position;
			lastChickieMusicNotes.CachedTransform.parent = bone.CachedTransform;
			// The notes remove themselves after 2 seconds. The reference is also kept so a later
			// double, undo or reset can remove them sooner.
			Destroy(lastChickieMusicNotes.CachedGameObject,2.0f);
			
		}
		
		//mark the last move of other players
		if (!(player is DevicePlayer)) {
			if (lastMoveMarker != null) {
				Destroy(lastMoveMarker.CachedGameObject);					
			}
			
			lastMoveMarker = FxManager.instance.InstantiateLastMoveMarker();
			lastMoveMarker.CachedTransform.parent = bone.CachedTransform;
			lastMoveMarker.CachedTransform.localPosition = Vector3.zero;
			lastMoveMarker.SetPlayerNic(player.Nic,player.PlayerUIColor);
			lastMoveMarker.StartCoroutine("RotationFixTask");
		} else {
			if (lastMoveMarker != null) {
				Destroy(lastMoveMarker.CachedGameObject);			
			}
		}
												
		// This method is not a coroutine, so StartCoroutine by name runs it at once and yields no
		// wait. The real pause is the 0.5 second wait after it.
		yield return StartCoroutine("PlayUpdateOpenSlots");
		yield return new WaitForSeconds(0.5f);
	}
	
	//returns all open slots to the recycler and clears the bones' slot lookups
	public void RecycleBoneSlots() {
		foreach (Bone bone in Bones) {
			bone.Pos2Slot.Clear();
		}
		PickedSlots.Clear();
		foreach (BoneSlot boneSlot in BoneSlots) {
			BoneManager.instance.CachedSlotRecycler.ReuseGameObject(boneSlot.CachedGameObject);
		}
		BoneSlots.Clear();
	}
	
	public void PlayUpdateOpenSlots() {
		RecycleBoneSlots();
		
		// The rules are checked in order: an unfinished chickie, then an unfinished opening, then
		// no bones at all, then open leaves on every non-double bone. Only one of these sets up
		// slots.
		if (IsInChickieState()) {
			LastPlayedDoubleBone().SetupSlotsForChickie();
		} else if (RoundOpeningBone() != null && ! RoundOpeningBone().IsOpeningCompleted()) {
			RoundOpeningBone().SetupSlotsForOpeningMove();
		} else if (RoundOpeningBone() == null ) {  //have not played opening move
			PlaySetupBoneSlotForOpeningMove();
        } else {
            foreach (Bone bone in bones) {
				if (! bone.IsDouble()) {
					bone.SetupSlotsForLeafNode();
				}
			}
		}
		
		// BoneSlots is rebuilt from each bone's own slot list, so it holds only slots a bone owns.
		// The lone opening slot from PlaySetupBoneSlotForOpeningMove is added directly instead.
		foreach (Bone bone in Bones) {
			BoneSlots.AddRange(bone.Slots());
		}
		
		enabled = true; //this is ON / OFF switch for this controller
	}
	
	//places a single open slot at the table center for the round opening move
	public void PlaySetupBoneSlotForOpeningMove() {
		RecycleBoneSlots();

		BoneSlot boneSlot = BoneManager.instance.GetBoneSlot();
		boneSlot.CachedTransform.parent = CachedTransform;
		boneSlot.CachedTransform.localPosition = new Vector3(0,boneSlotOffsetY,0);
		boneSlot.CachedTransform.localRotation = Quaternion.identity;
		boneSlot.CachedGameObject.active = true;
		BoneSlots.Add(boneSlot);
	}
	
	public void HideBoneGraph() {
		if (Bones == null || Bones.Count == 0) {
			return;
		}
		Bones[0].CachedGameObject.SetActiveRecursively(false);
	}
	
	//autofocus on open slots if any
	//if no open slots, reframe on bones
	public void ReframeOnOpenSlots(float smoothTime) {
		// while not nearly all bones of the set are played, reframe on all bones and slots
		if (Bones.Count < (BoneManager.instance.SetSize - 1) ) {
			ReframeOnAllBonesAndSlots(smoothTime);
			return;
		}
		
		if (BoneSlots.Count > 0) {
			camFocusBounds = BoneSlots[0].CachedRenderer.bounds;

			foreach (BoneSlot boneSlot in BoneSlots) {
				camFocusBounds.Encapsulate(boneSlot.CachedRenderer.bounds);
			}
			
		} else if (Bones.Count > 0) { //no open slots
			camFocusBounds = bones[0].CachedRenderer.bounds;
			
			foreach (Bone bone in bones) {
				camFocusBounds.Encapsulate(bone.CachedRenderer.bounds);
			}
		}
		
		camTarget.position = camFocusBounds.center;
			
		// Half the bounds diagonal is used as a radius. For example, a radius of 1 with a 60
		// degree field of view gives a height of 1 / sin(30 degrees) = 2. The 0.8 fudge factor
		// brings that to 1.6, which is then clamped to camMinHeight..camMaxHeight.
		float camCenterOffset = Vector3.Distance(camFocusBounds.min,camFocusBounds.max)/2;

        camHeightCalculated = camCenterOffset / Mathf.Abs(Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad / 2));
		
		camHeightFudged = camHeightFudgeFactor * camHeightCalculated;
		camHeightClamped = Mathf.Clamp(camHeightFudged,camMinHeight,camMaxHeight);
		
		camSmoothTime = smoothTime;
		
		if (state != BoneGraphState.reframe) {
			state = BoneGraphState.reframe;
		}
		
		enabled = true;
	}
	
	public void ReframeOnAllBonesAndSlots(float smoothTime) {
		if (boneSlots.Count > 0) {
			camFocusBounds = boneSlots[0].CachedRenderer.bounds;
		} else if (bones.Count > 0) {
			camFocusBounds = bones[0].CachedRenderer.bounds;
		} else {
			return;
		}
		
		foreach (BoneSlot boneSlot in boneSlots) {
			camFocusBounds.Encapsulate(boneSlot.CachedRenderer.bounds);
		}

		foreach (Bone bone in bones) {
			camFocusBounds.Encapsulate(bone.CachedRenderer.bounds);
		}

		float camCenterOffset = Vector3.Distance(camFocusBounds.min,camFocusBounds.max)/2;
		
        camHeightCalculated = camCenterOffset / Mathf.Abs(Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad / 2));
		
		camHeightFudged = camHeightFudgeFactor * camHeightCalculated;
		
		camHeightClamped = Mathf.Clamp(camHeightFudged,camMinHeight,camMaxHeight);
		
		// The target is moved back in z by a tenth of the radius. For a radius of 2, that shift is
		// 0.2.
		camTarget.position = new Vector3(camFocusBounds.center.x,camFocusBounds.center.y,camFocusBounds.center.z - (camCenterOffset * 0.1f));
		camSmoothTime = smoothTime;
		
		if (state != BoneGraphState.reframe) {
			state = BoneGraphState.reframe;
		}
		
		enabled = true;
	}
	
	public void ReframeOnOtherBones(List<GameObject> bones, float smoothTime) {
		if (bones == null) {
			return;
		}
		
		if (bones.Count == 0) {
			return;
		}
			
		// The reframe state is entered with no check of StateIsUserInterruptable, so this can
		// override a gesture.
		camFocusBounds = bones[0].renderer.bounds;

		foreach (GameObject bone in bones) {
			camFocusBounds.Encapsulate(bone.renderer.bounds);
		}
		
		camTarget.position = camFocusBounds.center;
		
		float camCenterOffset = Vector3.Distance(camFocusBounds.min,camFocusBounds.max)/2;
		
        camHeightCalculated = camCenterOffset / Mathf.Abs(Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad / 2));
		
		camHeightFudged = camHeightFudgeFactor * camHeightCalculated;
		camHeightClamped = Mathf.Clamp(camHeightFudged,camMinHeight,camMaxHeight);
		
		camSmoothTime = smoothTime;
		
		if (state != BoneGraphState.reframe) {
			state = BoneGraphState.reframe;
		}
		
		enabled = true;
	}
	
	public void ReframeOnPosition(Vector3 pos, float smoothTime) {
		camTarget.position = pos;
		camSmoothTime = smoothTime;
		state = BoneGraphState.reframe;
		enabled = true;
	}
	
	public bool AreBonesOrSlotsVisible() {
		foreach (BoneSlot boneSlot in BoneSlots) {
			if (boneSlot.CachedRenderer.isVisible) {
				return true;
			}
		}

		foreach (Bone bone in Bones) {
			if (bone.CachedRenderer.isVisible) {
				return true;
			}
		}
		return false;
	}
	
	//two finger pinch zoom; near the board the camera also drifts toward the pinch midpoint
	public bool HandleTouches() {
		if (!StateIsUserInterruptable) {
			return true;
		}
		
		State = BoneGraphState.gesture;
		
		// Callers must make sure there are at least two touches; Input.touches[1] throws
		// otherwise. When either finger lifts, the pinch baseline is reset so the next pinch
		// starts fresh.
		if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[1].phase == TouchPhase.Ended) {
			lastPinchDistance = 0;
			state = BoneGraphState.normal;
			return true;
		}

		pinchDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
		// On the first frame of a pinch, only the baseline distance is recorded; no zoom is
		// applied.
		if (lastPinchDistance < 0.001f) {
			lastPinchDistance = pinchDistance;
			return true;
		}
		pinchDelta = Mathf.Abs(pinchDistance - lastPinchDistance);
		// A jump larger than the current finger distance is treated as a glitch, and that frame is
		// dropped.
		if (pinchDelta > pinchDistance) {
			return true;
		}
		// pinchIn is true when the fingers spread apart, and that lowers the camera (zooms in) by
		// pinchDelta times pinchRateFactor.
		pinchIn = (lastPinchDistance - pinchDistance) < 0;
		
		if (pinchIn) {
			camHeightClamped = Mathf.Clamp(camHeightClamped - (pinchDelta * pinchRateFactor),camMinHeight,camMaxHeight);						
		} else {
			camHeightClamped = Mathf.Clamp(camHeightClamped + (pinchDelta * pinchRateFactor),camMinHeight,camMaxHeight);						
		}
		
		pinchMidPoint = ( Input.touches[0].position + Input.touches[1].position) * 0.5f;
		
		ray = cam.ScreenPointToRay(pinchMidPoint);
		
		if (groundCollider.Raycast(ray,out raycastHit,float.PositiveInfinity)) {			
			cameraLerpTarget = new Vector3(raycastHit.point.x,camHeightClamped,raycastHit.point.z);
			// When the pinch midpoint is more than 0.1 away from every bone and slot, only the
			// height changes. This keeps the camera from drifting over empty table.
			if (DistanceFromEdgeOfBoneGraph(raycastHit.point) > 0.1f) {
						camTransform.position = new Vector3(camTransform.position.x,Mathf.Lerp(camTransform.position.y,cameraLerpTarget.y,0.2f),camTransform.position.z);					
			} else {
				//horizontal follow speed scales with the camera height
				float equateSlowdToHeightFactor = (camTransform.position.y / camMaxHeight) * 0.05f;			
				camTransform.position = new Vector3(
					Mathf.Lerp(camTransform.position.x,cameraLerpTarget.x,equateSlowdToHeightFactor),
					Mathf.Lerp(camTransform.position.y,cameraLerpTarget.y,0.2f),
					Mathf.Lerp(camTransform.position.z,cameraLerpTarget.z,equateSlowdToHeightFactor));
			}
		}
		
		lastPinchDistance = pinchDistance;
		
		state = BoneGraphState.gesture;
		return true;
	}
	
	/// <summary>
	/// Returns the distance to the nearest bone or slot center. With no bones and no slots it
	/// returns positive infinity.
	/// </summary>
	private float DistanceFromEdgeOfBoneGraph(Vector3 position) {
		float minDistance = float.PositiveInfinity;
		float testDistance;
		foreach (Bone bone in Bones) {
			testDistance = Vector3.Distance(bone.CachedTransform.position,position);
			if (testDistance < minDistance) {
				minDistance = testDistance;
			}
		}
		
		foreach (BoneSlot boneSlot in BoneSlots) {
			testDistance = Vector3.Distance(boneSlot.CachedTransform.position,position);
			if (testDistance < minDistance) {
				minDistance = testDistance;
			}
		}
		return minDistance;
	}
	
	//the caller passes each touch in; the controller decides how to react
	//depending on its current state and what was hit
	public bool HandleTouch(ref POINTER_INFO ptr) {

		if (!enabled) {
			return false; //when its not show, not interactable
		}
		
		if (ptr.hitInfo.transform == null) {
			return false;
		}
		
		//with no bones and no slots on the table there is nothing to interact with
		if (Bones.Count == 0 && BoneSlots.Count == 0) {  
			return false;
		}
		
		if (!StateIsUserInterruptable) {
			return true;
		}
				
		switch (State) {
		
		case BoneGraphState.pickSlot:
			if (ptr.camera != cam) {
				// When the touch came through another camera, such as a GUI camera, it is
				// re-raycast against the ground so the picked bone still follows the finger.
				ray = cam.ScreenPointToRay(ptr.devicePos);
				groundCollider.Raycast(ray,out ptr.hitInfo,float.PositiveInfinity);
			}
			
			switch (ptr.evt) {
			
			case POINTER_INFO.INPUT_EVENT.MOVE:
				if (DevicePlayer.instance.PickedBone != null) {
					MovePickedBone(ref ptr.hitInfo);
				}
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				if (DevicePlayer.instance.PickedBone != null) {
					MovePickedBone(ref ptr.hitInfo);
				}
				break;
			case POINTER_INFO.INPUT_EVENT.PRESS:
				if (DevicePlayer.instance.PickedBone != null) {
					MovePickedBone(ref ptr.hitInfo);
				}
				break;
			// Ending pickSlot lets the BoneSlotSelection loop exit and then drop or return the
			// bone.
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:  //released away from the picked bone; abort slot picking
				state = BoneGraphState.normal;
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
				state = BoneGraphState.normal;
				break;
			}
			break;
		
		case BoneGraphState.normal:
			if (ptr.camera != cam) {
				return false; //any other camera means click did not happen within game boundaries
			}
			
			switch (ptr.evt) {
				
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (! AreBonesOrSlotsVisible()) {
					ReframeOnAllBonesAndSlots(0.5f);
				}
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				if ((DevicePlayer.instance.PickedBone != null) || (DevicePlayer.instance.HilitedBone != null))
				{
					return true; //ignore drags while a bone is hilited or picked
				}

				//camera pan input
				inputScreenDelta = new Vector3(ptr.inputDelta.x/Screen.height,0,ptr.inputDelta.y/Screen.width);
				
				camTransform.position = new Vector3(camTransform.position.x - (3 * inputScreenDelta.x * camTransform.position.y * Mathf.Tan(CamFOVAngle)),
					camTransform.position.y,
					camTransform.position.z - (4 * inputScreenDelta.z * camTransform.position.y * Mathf.Tan(CamFOVAngle)));
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				if (! AreBonesOrSlotsVisible()) {
					ReframeOnAllBonesAndSlots(0.5f);
				}
				break;				
			case POINTER_INFO.INPUT_EVENT.RELEASE:
				if (! AreBonesOrSlotsVisible()) {
					ReframeOnAllBonesAndSlots(0.5f);
				}
				break;
			}
			break;
			
		case BoneGraphState.gesture:
			state = BoneGraphState.normal;
			break;
		case BoneGraphState.reframe:
			switch (ptr.evt) {
			case POINTER_INFO.INPUT_EVENT.TAP:
				state = BoneGraphState.normal;
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				state = BoneGraphState.normal;
				break;
			}
			break;
		}
		return true;
	}
	
	private void MovePickedBone(ref RaycastHit hitInfo) {
		// The bone is shifted in +z by a quarter of the camera height, so it sits above the finger
		// and is not hidden by it.
		DevicePlayer.instance.PickedBone.CachedTransform.position = new Vector3(hitInfo.point.x,boneModalOffsetY,hitInfo.point.z + (camTransform.position.y*0.25f));
	}
		
		/// <summary>
		/// This runs for as long as the device player holds a bone. Dropping the bone with
		/// overlapped slots plays it on the nearest one; dropping it with none returns it. If
		/// PickedBone changed to another bone in the meantime, neither happens.
		/// </summary>
		public IEnumerator BoneSlotSelection() {
		Bone bone = DevicePlayer.instance.PickedBone;
		if (bone == null) {
			yield break;
		}
		
		state = BoneGraphState.pickSlot;		
		bone.CachedAnimation.Stop();
		// The bone is made a trigger so that overlapping slots report through BoneSlotHitCallback
		// without any physical push.
		bone.CachedCollider.isTrigger = true;
		bone.SetFaceUp(true);  //for looking
		bone.SetFlippedNS(false);
		bone.CachedTransform.parent = CachedTransform;
		bone.CachedTransform.localEulerAngles = new Vector3(0,90,0);
		bone.CachedGameObject.layer = Constants.bonegraphBonesLayer;
		
		PickedSlots.Clear();

		while (DevicePlayer.instance.PickedBone && state == BoneGraphState.pickSlot) {
			yield return null;
		}
		
		if (PickedSlots.Count > 0 && bone == DevicePlayer.instance.PickedBone) {
			yield return StartCoroutine("PlayBoneOnNearestPickedSlot",bone);
		} else if (bone == DevicePlayer.instance.PickedBone) {
			yield return DevicePlayer.instance.StartCoroutine("ReturnBoneCallback",bone);
		}
		
		foreach (BoneSlot boneSlot in PickedSlots) {
			boneSlot.SetHiliteMode(BoneSlotHiliteMode.OFF);
		}
		
		PickedSlots.Clear();
		state = BoneGraphState.normal;
	}
	
	public IEnumerator HiliteBonesOfRankTask(byte rank) {
		HashSet<Bone> hiLiteBones = BonesMatchingRank(rank);
		while (true) {
			
			foreach (Bone bone in hiLiteBones) {
				bone.CachedRenderer.enabled = false;				
			}
			yield return new WaitForSeconds(0.1f);
			
			foreach (Bone bone in hiLiteBones) {
				bone.CachedRenderer.enabled = true;				
			}
			yield return new WaitForSeconds(0.3f);
		}
	}
	
	public void UnHiliteAllSlots() {
		foreach (BoneSlot boneSlot in boneSlots) {
			boneSlot.SetHiliteMode(BoneSlotHiliteMode.OFF);
		}
	}
	
	//hands every played bone except the round opener over to physics
	public void EnablePhysicsLayout() {
		foreach (Bone bone in Bones) {
			if (bone.CachedParentBone != null) {
				// Only child bones are set loose. The round opener stays kinematic and acts as the
				// fixed anchor.
				bone.CachedRigidBody.isKinematic = false;
				bone.CachedCollider.isTrigger = false;
			}
		}
	}
	
	public void BoneSlotHitCallback(BoneSlot slot, Bone bone, bool triggerActive) {
		if (triggerActive) {
			Bone parentBone = slot.CachedParentBone;
			
			// Trigger events from any bone other than the one being held are ignored, so sliding
			// bones cannot mark slots.
			if (bone != DevicePlayer.instance.PickedBone) {
				return; //bone we are picking up, but not the one in my hand; could be sliding it off wrong
			}
			
			if (parentBone == null) {
				//slot for the round opening move
				if (bone == GameManager.instance.RequiredRoundOpeningBone()) {
					PickedSlots.Add(slot);
					slot.SetHiliteMode(BoneSlotHiliteMode.LEFT);	
					bone.LookTargetTransform = slot.CachedTransform;
				} else {
					pickedSlots.Remove(slot);											
					slot.SetHiliteMode(BoneSlotHiliteMode.BOTH);									
				}
			} else if (!parentBone.MatchesBoneOnGraph(bone)) {
				PickedSlots.Remove(slot);														
				slot.SetHiliteMode(BoneSlotHiliteMode.BOTH);						
			} else {
				bone.LookTargetBone = parentBone;
				slot.SetHiliteMode(BoneSlotHiliteMode.LEFT);				
				PickedSlots.Add(slot);						
			}
		} else {
			pickedSlots.Remove(slot);
			slot.SetHiliteMode(BoneSlotHiliteMode.OFF);			
		}
	}
}
