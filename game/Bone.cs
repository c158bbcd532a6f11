using System.Collections.Generic;
using UnityEngine;

public class Bone : MonoBehaviour {
	public const float boneParallelSpace = 0.1072f;
	public const float boneOrthogonalSpace = 0.08576f;
	public const float boneChickieToeXSpace = 0.06432f;
	public const float boneChickieToeZSpace = 0.09648f;
	public const byte boneChickieLimitAngle = 30;
	
	public static readonly BonePosition[] positionsNSEW = new BonePosition[] {BonePosition.North, BonePosition.South, BonePosition.East, BonePosition.West};
	public static readonly BonePosition[] positionsChickie = new BonePosition[] {BonePosition.East, BonePosition.West, BonePosition.EE, BonePosition.EW, BonePosition.WE, BonePosition.WW};
	public static readonly BonePosition[] positionsChickieE = new BonePosition[] {BonePosition.EE, BonePosition.East, BonePosition.EW};
	public static readonly BonePosition[] positionsChickieW = new BonePosition[] {BonePosition.WE, BonePosition.West, BonePosition.WW};
	public static readonly BonePosition[] positionsNS = new BonePosition[] {BonePosition.North, BonePosition.South};
	
	public static readonly string[] chickieNames = new string[] {"Blanks", "Ones", "Twos", "Threes", "Fours", "Fives", "Sixes", "Sevens", "Eights", "Nines"};
	public static readonly string[] rankNames = new string[] {"Blank", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine"};

	// Bone GameObject
	private GameObject cachedGameObject;
	public GameObject CachedGameObject {
		// Accessed in ResetState in Update
		get { if (cachedGameObject == null) { cachedGameObject = gameObject; } return cachedGameObject; }
		set { cachedGameObject = value; }
	}
	
	private Dictionary<BonePosition, Bone> pos2Bone = new Dictionary<BonePosition, Bone>();
	public Dictionary<BonePosition, Bone> Pos2Bone {
		get { return pos2Bone; }
		set { pos2Bone = value; }
	}

	private Dictionary<BonePosition, BoneSlot> pos2Slot = new Dictionary<BonePosition, BoneSlot>();
	public Dictionary<BonePosition, BoneSlot> Pos2Slot {
		get { return pos2Slot; }
		set { pos2Slot = value; }
	}

	// Bone HingeJoint
	private HingeJoint cachedHingeJoint;
	public HingeJoint CachedHingeJoint {
		 // Accessed in ResetState in Update
		get { if (cachedHingeJoint == null) { cachedHingeJoint = CachedGameObject.GetComponent<HingeJoint>(); } return cachedHingeJoint; }
		set { cachedHingeJoint = value; }
	}

	// Bone rigidbody
	private Rigidbody cachedRigidBody;
	public Rigidbody CachedRigidBody {
		 // Accessed in ResetState and Update
		get { if (cachedRigidBody == null) { cachedRigidBody = CachedGameObject.GetComponent<Rigidbody>(); } return cachedRigidBody; }
		set { cachedRigidBody = value; }
	}

	// Accessed in Update
	private Renderer cachedRenderer;
	public Renderer CachedRenderer {
		get { if (cachedRenderer == null) { cachedRenderer = CachedGameObject.GetComponent<Renderer>(); } return cachedRenderer; }
		set { cachedRenderer = value; }
	}

	// Accessed in Update
	// For hilite mode, the target for the bone to turn and face
	private Transform lookTargetTransform;
	public Transform LookTargetTransform {
		get {
			return lookTargetTransform;
		}
		set {
			// Setting a transform turns Update on; setting null turns it off.
			lookTargetTransform = value; enabled = lookTargetTransform; // Look forward to next update
		}
	}

	// Accessed in Update
	private Bone lookTargetBone;
	public Bone LookTargetBone {
		get {
			return lookTargetBone;
		}
		set {
			// Set the new target to the origin, if null (to reset the bone)
			lookTargetBone = value; if (lookTargetBone) { LookTargetTransform = lookTargetBone.CachedTransform; } else { lookTargetTransform = null; } enabled = lookTargetTransform; // Look forward to next update
		}
	}

	// Bone parent bone
	private Bone cachedParentBone;
	public Bone CachedParentBone {
		// Accessed in ResetState, AddParentsToList, DevicePlayer
		get { if (CachedTransform.parent == null) { cachedParentBone = null; } else { cachedParentBone = CachedTransform.parent.GetComponent<Bone>(); } return cachedParentBone; }
		set { cachedParentBone = value; }
	}

	// Bone transform
	private Transform cachedTransform;
	public Transform CachedTransform {
		get { if (cachedTransform == null) { cachedTransform = transform; } return cachedTransform; }
	}

	// Accessed in ResetState and Atlas
	private BoxCollider cachedCollider;
	public BoxCollider CachedCollider {
		get { if (cachedCollider == null) { cachedCollider = CachedGameObject.GetComponent<BoxCollider>(); } return cachedCollider;	}
		set { cachedCollider = value; }
	}

	// Accessed in Update and BoneGraph
	private Animation cachedAnimation;
	public Animation CachedAnimation {
		get { if (cachedAnimation == null) { cachedAnimation = CachedGameObject.GetComponent<Animation>(); } return cachedAnimation; }
		set { cachedAnimation = value; }
	}

	public Quaternion LookTargetRotation {
		get { return lookTargetRotation; }
		set { lookTargetRotation = value; }
	}

	private byte boneId;
	public byte BoneId {
		get { return boneId; }
		set { boneId = value; }
	}

	private byte topRank;
	public byte TopRank {
		get { return topRank; }
		set { topRank = value; }
	}

	private byte bottomRank;
	public byte BottomRank {
		get { return bottomRank; }
		set { bottomRank = value; }
	}
	
	private bool flippedNS;
	private bool faceUp;

	// Accessed in FixedUpdate and OnCollision methods, set to null in ResetState
	private Bone hitBone;
	public Bone HitBone {
		get { return hitBone; }
		set { hitBone = value; }
	}

	// Position of look target, level with this bone
	private Vector3 lookTargetPosition;

	// Quaternion rotation of look target
	private Quaternion lookTargetRotation;

	// Bone animation clips
	private AnimationClip flipAnim;
	private AnimationClip spinAnim;
	private AnimationClip hiliteAnim;
	
	void Awake() {
		useGUILayout = false;
		
		flipAnim = animation["bone flip face up"].clip;
		spinAnim = animation["bone spin new"].clip;
		hiliteAnim = animation["BoneHilite"].clip;
	}

	/// Called in between frames to turn this bone toward its look target
	void Update() {
		// Calculate the turn of this bone
		if (LookTargetBone != null && LookTargetTransform != null) {
			lookTargetPosition = new Vector3(LookTargetTransform.position.x, CachedTransform.position.y, LookTargetTransform.position.z);
			// A double faces sideways to its target, and a chickie faces toward or away from it
			// depending on which of its ranks matches the target's exposed end.
			if (IsDouble()) {
				// Doubles always point away from their target
				LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position) * Quaternion.Euler(0, 90, 0);
			} else if (LookTargetBone.GetFlippedNS()) {
				// Flipped N-S bones may already have their correct relative position
				if (TopRank == LookTargetBone.BottomRank) {
					LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position) * Quaternion.Euler(0, 180, 0);
				} else {
					LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position);
				}
			} else {
				if (TopRank == LookTargetBone.TopRank) {
					LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position) * Quaternion.Euler(0, 180, 0);
				} else {
					LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position);
				}
			}
			
			// Apply the turn on this bone
			CachedTransform.rotation = Quaternion.Lerp(CachedTransform.rotation, LookTargetRotation, Time.deltaTime * 10);
		} else if (LookTargetTransform != null) {
			// No look target bone, so look along target transform (in an upward slot for example)
			lookTargetPosition = new Vector3(LookTargetTransform.position.x, CachedTransform.position.y, LookTargetTransform.position.z);
			LookTargetRotation = Quaternion.LookRotation(lookTargetPosition - CachedTransform.position) * Quaternion.Euler(0, 90, 0);
			CachedTransform.rotation = Quaternion.Lerp(CachedTransform.rotation, LookTargetRotation, Time.deltaTime * 10);
		}
	}

	public void FixedUpdate() {
		// Disabling here also stops Update's look turning until a look target is set again.
		if (HitBone == null) {
			enabled = false; return;
		}
		
		Vector3 awayFromChickieRoot = Vector3.zero;
		if (HitBone.IsDouble() && HitBone.CachedParentBone != null) {
			// If it's a double, step back and calculate relationship to the that bine's playdir source
			awayFromChickieRoot = CachedRigidBody.position - HitBone.CachedParentBone.FirstChickieParent().CachedRigidBody.position;
		} else {
			// Otherwise, include it in the normal hit bone resolution
			awayFromChickieRoot = CachedRigidBody.position - HitBone.FirstChickieParent().CachedRigidBody.position;
		}
		
		// The push grows with distance from the hit bone's chickie root and with frame time, so
		// bones farther away are pushed harder.
		CachedRigidBody.AddForce(100 * Time.deltaTime * awayFromChickieRoot, ForceMode.Acceleration);
	}

	void OnCollisionStay(Collision collisionInfo) {
		if (Debug.isDebugBuild) {
			Debug.Log(string.Format("OnCollisionStay {0} + {1}", gameObject, collisionInfo.gameObject));
		}
		
		// State is cleared first so that every early return below leaves the bone idle. Only a
		// contact that passes every check turns physics pushing back on.
		HitBone = null; enabled = false;
		if (CachedParentBone == null) { return; } // Don't want the device bone to move around for any collisions
		
		HitBone = collisionInfo.collider.GetComponent<Bone>();
		if (HitBone == null) { return; } // Bone isn't hilited so skip it. We aren't on one
		if (HitBone.CachedParentBone == null) { HitBone = null; return; } // Bone isn't connected if it has no parent. Exit.
		if (HitBone == DevicePlayer.instance.PickedBone) { return; } // Don't want to hit ourself
		// This reads the field hitBone, which holds the same value as HitBone here.
		if (CachedParentBone == hitBone.CachedParentBone) { return; } // Bones that have same parent aren't interacting with each other. Neighbors, though.
		
		enabled = true;
	}
	
	void OnCollisionExit() {
		HitBone = null; enabled = false;
	}

	// When a collider is inside of another collider's trigger volume
	public void OnTriggerEnter(Collider otherCollider) {
		if (CachedParentBone == null) { return; } // device bone had no parent, exit
		if (this == DevicePlayer.instance.PickedBone) { return; } // We are picked up
		
		HitBone = otherCollider.GetComponent<Bone>();
		if (HitBone == null) { return; } // Bone isn't hilited so skip it. We aren't on one
		if (HitBone == DevicePlayer.instance.PickedBone) { return; } // They are picked up, they aren't on the graph
		
		// Any overlap between two graph bones, where neither is held, switches the whole graph to
		// physics layout.
		BoneGraph.instance.EnablePhysicsLayout();
	}

	// When a collider has overlapped another colliders trigger volume
	public void OnTriggerStay(Collider otherCollider) {
		if (CachedParentBone == null) { return; } // device bone had no parent, exit
		if (this == DevicePlayer.instance.PickedBone) { return; } // We are picked up
		
		HitBone = otherCollider.GetComponent<Bone>();
		if (HitBone == null) { return; } // Bone isn't hilited so skip it. We aren't on one
		if (HitBone == DevicePlayer.instance.PickedBone) { return; } // They are picked up, they aren't on the graph
		
		BoneGraph.instance.EnablePhysicsLayout();
	}
	
	public bool RankMatches(byte rank) {
		if (topRank == rank || bottomRank == rank) { return true; }
		return false;
	}
	
	public bool RankMatches(Bone otherBone) {
		return (RankMatches(otherBone.topRank) || RankMatches(otherBone.bottomRank));
	}

	// AI entrypoint
	public bool MatchesBoneOnGraph(Bone newBone) {
		// If we are unconnected and we aren't the opening bone, we didn't work
		if (CachedParentBone == null && this != BoneGraph.instance.RoundOpeningBone()) { return false; }
		
		if (IsDouble()) {
			// Our vertical top here matches the vertical top positions of the double that may be placed
			if (topRank == newBone.topRank) { return true; }
			if (topRank == newBone.bottomRank) { return true; }
		} else {
			// We are not a double, so NS slots are what a double may be placed on
			if (!Pos2Bone.ContainsKey(BonePosition.North)) {
				if (topRank == newBone.topRank) { return true; }
				if (topRank == newBone.bottomRank) { return true; }
			}
			if (!Pos2Bone.ContainsKey(BonePosition.South)) {
				if (bottomRank == newBone.topRank) { return true; }
				if (bottomRank == newBone.bottomRank) { return true; }
			}
		}
		
		return false;
	}

	// Returns the rank on this bone associated with a slot. Warning! May return -1 if slot is irrelevant to rank.
	public int RankOfSlot(BoneSlot slot) {
		// A double returns its rank for any slot, including one it does not own.
		if (IsDouble()) {
			// Doubles have the same rank NS, and so are consumed both directions
			return TopRank;
		}
		
		BonePosition pos = PositionOfSlot(slot);
		
		if (pos == BonePosition.None) {
			return -1;
		}
		
		switch (pos) {
			case BonePosition.North:
				return TopRank;
			case BonePosition.South:
				return BottomRank;
		}
		
		return -1;
	}
	
	public byte RankSum() {
		if (IsDoubleBlank()) {
			// A double blank scores a configured value instead of 0.
			return GameManager.instance.State.DoubleBlankPoints;
		} else {
			return (byte)(TopRank + BottomRank);
		}
	}
	
	public bool IsDoubleBlank() {
		return (TopRank == 0 && BottomRank == 0);
	}
	
	public bool IsDouble() {
		return TopRank == BottomRank;
	}
	
	public bool GetFlippedNS() {
		return flippedNS;
	}

	public void SetFlippedNS(bool flipped) {
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one;
		
		flippedNS = flipped;
		
		if (flippedNS) {
			// This rotates relative to the current rotation, so the 180-degree turn is applied
			// again on each call with true. SetFaceUp sets absolute angles instead.
			CachedTransform.Rotate(0, 180, 0);
		}
	}

	public bool GetFaceUp() {
		return faceUp;
	}
	
	public void SetFaceUp(bool faceUp) {
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one;
		
		this.faceUp = faceUp;
		
		float rotX = 0;
		float rotY = (flippedNS) ? 180 : 0;
		float rotZ = (faceUp) ? 0 : 180;
		// Face-down is a 180-degree roll around z, and a N-S flip is a 180-degree yaw.
		CachedTransform.localEulerAngles = new Vector3(rotX, rotY, rotZ);
	}

	public void ResetState() {
		Pos2Slot.Clear();
		Pos2Bone.Clear();
		HitBone = null;
		
		CachedAnimation.wrapMode = WrapMode.Default;
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one; CachedTransform.localPosition = Vector3.zero; CachedTransform.localRotation = Quaternion.identity;
		// Back to trigger and kinematic, so a reset bone is moved by code, not by physics.
		CachedCollider.isTrigger = true;
		CachedRigidBody.isKinematic = true;
		CachedHingeJoint.connectedBody = null;
		
		LookTargetRotation = Quaternion.identity; LookTargetBone = null; LookTargetTransform = null;
		// Flip is set before face so that SetFaceUp writes absolute angles last.
		SetFlippedNS(false); SetFaceUp(true);
	}

	// Gets the top of the chickie now until we hit the parent double bone
	public Bone FirstChickieParent() {
		// The walk up stops at the first double or at an unparented bone. A chain of chickies
		// therefore resolves to the double it hangs from.
		if (IsDouble()) {
			// Don't traverse up to unconnected bones or out of a double chickie family
			return this;
		} else {
			if (CachedParentBone == null) {
				// Should only happen for unconnected boned
				return this;
			} else {
				return CachedParentBone.FirstChickieParent();
			}
		}
	}
	
	public List<BoneSlot> Slots() {
		return new List<BoneSlot>(Pos2Slot.Values);
	}

	// Pivot point of the hinge joint for a child connected at the given position
	private Vector3 PivotLocalPosForChildBonePosition(BonePosition childPos) {
		var pivotLocalPos = Vector3.zero;
		
		// New insertion bone connects by pivoting off edge from the insertion, will spin about the pivot point
		switch (childPos) {
			case BonePosition.North:
				pivotLocalPos = new Vector3(0, 0, CachedCollider.size.z * -0.5f);
				break;
			case BonePosition.South:
				pivotLocalPos = new Vector3(0, 0, CachedCollider.size.z *  0.5f);
				break;
			case BonePosition.East:
				pivotLocalPos = new Vector3(CachedCollider.size.x * -0.5f, 0, 0);
				break;
			case BonePosition.West:
				pivotLocalPos = new Vector3(CachedCollider.size.x *  0.5f, 0, 0);
				break;
			case BonePosition.EE:
				pivotLocalPos = new Vector3(CachedCollider.size.x * -0.5f, 0, CachedCollider.size.z * -0.5f);
				break;
			case BonePosition.WE:
				pivotLocalPos = new Vector3(CachedCollider.size.x *  0.5f, 0, CachedCollider.size.z * -0.5f);
				break;
			case BonePosition.EW:
				pivotLocalPos = new Vector3(CachedCollider.size.x * -0.5f, 0, CachedCollider.size.z *  0.5f);
				break;
			case BonePosition.WW:
				pivotLocalPos = new Vector3(CachedCollider.size.x *  0.5f, 0, CachedCollider.size.z *  0.5f);
				break;
		}
		
		return pivotLocalPos;
	}

	public BoneSlot AddBoneAtSlotOrPosition(Bone childBone, BoneSlot slot, BonePosition parentChildPosition) {
		// Any is not a concrete position, so a placement must name a slot or a specific position.
		if (parentChildPosition == BonePosition.Any) { return null; }
		
		if (slot == null) {
			slot = ResolveOrCreateSlot(parentChildPosition);
			// A newly created slot stays hidden because it is consumed right away by ReleaseSlot
			// below.
			slot.CachedGameObject.active = false; // Will be active after turn as unconnected
		} else {
			// When a slot is given, the position passed in is ignored and replaced by the slot's
			// own key. If the slot is not on this bone, the result is None.
			parentChildPosition = PositionOfSlot(slot);
		}
		
		// The height comes from the graph's board offset, not from the slot, so every placed bone
		// rests on the same plane.
		childBone.CachedTransform.position = new Vector3(slot.CachedTransform.position.x, BoneGraph.instance.boneOffsetY, slot.CachedTransform.position.z);
		childBone.CachedTransform.rotation = slot.CachedTransform.rotation;
		childBone.CachedTransform.parent = CachedTransform;
		
		BonePosition childBonePosition = BonePosition.None;
		
		if (childBone.IsDouble()) {
			if (parentChildPosition == BonePosition.North) {
				childBone.CachedTransform.Rotate(0, 90, 0);
				// A double turns 90 degrees to sit across the line of play. Its local z is
				// replaced with the orthogonal spacing, negative on the North side and positive on
				// the South side.
				childBone.CachedTransform.localPosition = new Vector3(slot.CachedTransform.localPosition.x, slot.CachedTransform.localPosition.y, -boneOrthogonalSpace);
				childBonePosition = BonePosition.East;
			} else if (parentChildPosition == BonePosition.South) {
				childBone.CachedTransform.Rotate(0, 90, 0);
				childBone.CachedTransform.localPosition = new Vector3(slot.CachedTransform.localPosition.x, slot.CachedTransform.localPosition.y, boneOrthogonalSpace);
				childBonePosition = BonePosition.East;
			} else {
				// A double can only attach North or South. For any other position this returns
				// null, after the child has already been reparented to this bone.
				return null;
			}
		} else {
			// Regular chickie
			if (flippedNS) {
				if (BottomRank == childBone.TopRank) {
					childBone.SetFlippedNS(true);
					childBonePosition = BonePosition.North;
				} else {
					childBone.SetFlippedNS(false);
					childBonePosition = BonePosition.South;
				}
			} else {
				if (TopRank == childBone.TopRank) {
					childBone.SetFlippedNS(true);
					childBonePosition = BonePosition.North;
				} else {
					childBone.SetFlippedNS(false);
					childBonePosition = BonePosition.South;
				}
			}
		}
		
		// A position that already holds a bone returns null, but by this point the child has
		// already been moved, reparented and had its flip state set; only the link maps and joint
		// are left untouched.
		if (Pos2Bone.ContainsKey(parentChildPosition)) { return null; }
		// Links are kept in both directions: the parent records the child under the slot position,
		// and the child records the parent under its own side (East for a double, North or South
		// for a chickie).
		Pos2Bone[parentChildPosition] = childBone;
		childBone.Pos2Bone[childBonePosition] = this;

		childBone.CachedHingeJoint.connectedBody = CachedRigidBody;
		// The anchor sits on the child's edge facing the parent, so the child swings about the
		// joint point. For North it is half the collider depth toward -z.
		childBone.CachedHingeJoint.anchor = PivotLocalPosForChildBonePosition(childBonePosition);

		// Apply angle limitation if chickie outside toe
		if (IsDouble() && childBone.IsChickieOutsideToe()) {
			JointLimits limits = new JointLimits();
			limits.min = -Bone.boneChickieLimitAngle;
			limits.max = Bone.boneChickieLimitAngle;
			childBone.CachedHingeJoint.limits = limits;
		}
		
		// The slot is dropped from Pos2Slot but not deactivated or returned here. If it was not
		// found, ReleaseSlot does nothing.
		ReleaseSlot(slot);
		return slot;
	}

	public bool IsChickieOutsideToe() {
		// This assumes the bone has a parent and throws on an unconnected bone.
		if (CachedParentBone.IsDouble()) {
			switch (CachedParentBone.PositionOfBone(this)) {
				case BonePosition.EE: case BonePosition.WE: case BonePosition.EW: case BonePosition.WW:
					return true;
			}
		}
		return false;
	}

	/// Get child slot's parent relation.
	public BonePosition PositionOfSlot(BoneSlot slot) {
		foreach (KeyValuePair<BonePosition, BoneSlot> entry in Pos2Slot) {
			if (entry.Value == slot) {
				return entry.Key;
			}
		}
		return BonePosition.None;
	}

	/// Get child bone's parent relation. The reverse of PositionOfSlot.
	public BonePosition PositionOfBone(Bone bone) {
		foreach (KeyValuePair<BonePosition, Bone> entry in Pos2Bone) {
			if (entry.Value == bone) {
				return entry.Key;
			}
		}
		return BonePosition.None;
	}

	public BoneSlot AnyOpenSlot() {
		// Dictionary order is unspecified, so which slot counts as first is arbitrary.
		foreach (BoneSlot openSlot in Pos2Slot.Values) { // Just pick first one
			return openSlot;
		}
		return null;
	}

	public BonePosition AnyOpenPosition() {
		foreach (BonePosition pos in Pos2Slot.Keys) { // Just pick first one
			return pos;
		}
		return BonePosition.None;
	}

	// Query for a position, scene graph lazy init
	public BoneSlot ResolveOrCreateSlot(BonePosition pos) {
		BoneSlot slot = null;
		
		// Any never creates a slot and returns null when no slot is open.
		if (pos == BonePosition.Any) { return AnyOpenSlot(); } // Could be null
		if (Pos2Slot.TryGetValue(pos, out slot)) { return slot; }

		// Spawn new slot only as needed
		slot = BoneManager.instance.GetBoneSlot();
		Pos2Slot[pos] = slot;
		
		slot.CachedTransform.parent = CachedTransform;
		slot.CachedParentBone = this;
		slot.CachedGameObject.active = true;
		
		switch (pos) {
			case BonePosition.West:
				slot.CachedTransform.localPosition = new Vector3(boneOrthogonalSpace, 0, 0);
				slot.CachedTransform.localEulerAngles = new Vector3(0, -90, 0);
				break;
			case BonePosition.East:
				slot.CachedTransform.localPosition = new Vector3(-boneOrthogonalSpace, 0, 0);
				slot.CachedTransform.localEulerAngles = new Vector3(0, 90, 0);
				break;
			case BonePosition.North:
				// North lies toward local -z and East toward local -x, one bone length or one bone
				// width out from the center.
				slot.CachedTransform.localPosition = new Vector3(0, 0, -boneParallelSpace);
				slot.CachedTransform.localRotation = Quaternion.identity;
				break;
			case BonePosition.South:
				slot.CachedTransform.localPosition = new Vector3(0, 0, boneParallelSpace);
				slot.CachedTransform.localEulerAngles = new Vector3(0, 180, 0);
				break;
			case BonePosition.EE:
				slot.CachedTransform.localPosition = new Vector3(-boneChickieToeXSpace, 0, -boneChickieToeZSpace);
				// The toe slots sit at the corners, angled by the graph's leaf degrees and
				// mirrored across both axes. For example, EW uses 180 minus the angle.
				slot.CachedTransform.localEulerAngles = new Vector3(0, BoneGraph.instance.ChickieLeafDegrees, 0);
				break;
			case BonePosition.EW:
				slot.CachedTransform.localPosition = new Vector3(-boneChickieToeXSpace, 0,  boneChickieToeZSpace);
				slot.CachedTransform.localEulerAngles = new Vector3(0, 180 - BoneGraph.instance.ChickieLeafDegrees, 0);
				break;
			case BonePosition.WE:
				slot.CachedTransform.localPosition = new Vector3( boneChickieToeXSpace, 0, -boneChickieToeZSpace);
				slot.CachedTransform.localEulerAngles = new Vector3(0, -BoneGraph.instance.ChickieLeafDegrees, 0);
				break;
			case BonePosition.WW:
				slot.CachedTransform.localPosition = new Vector3( boneChickieToeXSpace, 0, boneChickieToeZSpace);
				slot.CachedTransform.localEulerAngles = new Vector3(0, -180 + BoneGraph.instance.ChickieLeafDegrees, 0);
				break;
		}
		
		return slot;
	}
	
	public void ReleaseSlot(BoneSlot slotToRelease) {
		if (slotToRelease == null) { return; }
		BonePosition pos = PositionOfSlot(slotToRelease);
		if (pos == BonePosition.None) { return; }
		Pos2Slot.Remove(pos);
	}

	// Add special case slots on the opening bones
	public void SetupSlotsForOpeningMove() {
		// Only set sizes 6 and 9 get opening slots: four N/S/E/W slots for 6, and six E/W and toe
		// slots for 9. Any other size adds none.
		switch  (BoneManager.instance.SetSize) {
			case 6:
				foreach (BonePosition openingPos in positionsNSEW) {
					if (!Pos2Bone.ContainsKey(openingPos)) {
						ResolveOrCreateSlot(openingPos).SetHiliteMode(BoneSlotHiliteMode.PlayHilite);
					}
				}
				break;
			case 9:
				foreach (BonePosition openingPos in positionsChickie) {
					if (!Pos2Bone.ContainsKey(openingPos)) {
						ResolveOrCreateSlot(openingPos).SetHiliteMode(BoneSlotHiliteMode.PlayHilite);
					}
				}
				break;
		}
	}

	// Add extra slots for special cases on the chickies
	public void SetupSlotsForChickie() {
		// If we are the East chickie, open up the East..East, East and East..West slots
		Bone parentBone;
		// The East chickie is the one whose West link is its own parent. It opens its East side
		// and both East toes.
		if (Pos2Bone.TryGetValue(BonePosition.West, out parentBone) && parentBone == CachedParentBone) {
			foreach (BonePosition chickiePos in positionsChickieE) {
				if (!Pos2Bone.ContainsKey(chickiePos)) {
					ResolveOrCreateSlot(chickiePos).SetHiliteMode(BoneSlotHiliteMode.PlayHilite);
				}
			}
		// If we are the West chickie, open up the West..East, West and West..West slots
		} else if (Pos2Bone.TryGetValue(BonePosition.East, out parentBone) && parentBone == CachedParentBone) {
			foreach (BonePosition chickiePos in positionsChickieW) {
				if (!Pos2Bone.ContainsKey(chickiePos)) {
					ResolveOrCreateSlot(chickiePos).SetHiliteMode(BoneSlotHiliteMode.PlayHilite);
				}
			}
		}
	}

	// Add leaf slots for last round options on a bone
	public void SetupSlotsForLeafNode() {
		foreach (BonePosition leafPos in positionsNS) {
			if (!Pos2Bone.ContainsKey(leafPos)) {
				ResolveOrCreateSlot(leafPos).SetHiliteMode(BoneSlotHiliteMode.PlayHilite);
			}
		}
	}

	public void HoldingBoneAnimation(bool animate) {
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one;
		CachedTransform.localEulerAngles = Vector3.zero;
		
		if (animate) {
			CachedTransform.localEulerAngles = new Vector3(0, 90, 0);
			CachedAnimation.clip = hiliteAnim;
			CachedAnimation.wrapMode = WrapMode.Loop;
			CachedAnimation.Play();
		}
	}

	public string ChickieName() {
		// Ranks above 9 go past the end of the name table.
		return chickieNames[TopRank];
	}
	
	public List<Bone> ParentBones() {
		List<Bone> parents = new List<Bone>();
		AddParentsToList(parents);
		return parents;
	}
	
	private void AddParentsToList(List<Bone> parents) {
		Bone parentBone = CachedParentBone;
		if (parentBone) {
			parents.Add(parentBone);
			parentBone.AddParentsToList(parents);
		}
	}

	// All bones below this one in the hierarchy
	public HashSet<Bone> ChildBones() {
		// GetComponentsInChildren includes this bone, which is then removed.
		HashSet<Bone> bonesInChildren = new HashSet<Bone>(GetComponentsInChildren<Bone>());
		bonesInChildren.Remove(this);
		return bonesInChildren;
	}
	
	public int BoneConnectionCount() {
		return Pos2Bone.Count;
	}

	// Make sure we've connected enough opening bones
	public bool IsOpeningCompleted() {
		int connections = 0;
		switch (BoneManager.instance.SetSize) {
			case 6:
				foreach (BonePosition openingPos in positionsNSEW) {
					if (Pos2Bone.ContainsKey(openingPos)) { connections += 1; }
				}
				// The opening is complete only when every opening position for the set size holds
				// a bone. Any other set size never completes.
				return (connections == 4);
			case 9:
				foreach (BonePosition openingPos in positionsChickie) {
					if (Pos2Bone.ContainsKey(openingPos)) { connections += 1; }
				}
				return (connections == 6);
		}
		return false;
	}
	
	public bool IsChickieCompleted() {
		int connections = 0;
		foreach (BonePosition chickiePos in positionsChickie) {
			if (Pos2Bone.ContainsKey(chickiePos)) { connections += 1; }
		}
		// Six positions are counted but completion needs exactly four, so a chickie with five or
		// six links reports not completed.
		return (connections == 4);
	}

	public void HiliteAnimation(bool animate) {
		CachedAnimation.Stop();
		if (animate) {
			CachedAnimation.clip = hiliteAnim;
			CachedAnimation.wrapMode = WrapMode.Loop;
			CachedAnimation.Play();
		} else {
			CachedTransform.localScale = Vector3.one;
			CachedTransform.localEulerAngles = Vector3.zero;
		}
	}

	public void Flip() {
		// The face state is toggled without the transform being set, so the animation's final pose
		// decides what is shown.
		faceUp = !faceUp; // This doesn't work very well. Use SetFaceUp instead.
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one;
		CachedTransform.localEulerAngles = Vector3.zero;
		CachedAnimation.clip = flipAnim;
		CachedAnimation.wrapMode = WrapMode.Once;
		CachedAnimation.Play();
	}
	
	public void Spin() {
		CachedAnimation.Stop();
		CachedTransform.localScale = Vector3.one;
		CachedTransform.localEulerAngles = Vector3.zero;
		CachedAnimation.clip = spinAnim;
		CachedAnimation.wrapMode = WrapMode.Once;
		CachedAnimation.Play();
	}
	
	// Tutorial: shows the bone with its material at the given alpha
	public void Fade(float alpha) {
		CachedGameObject.active = true;
		CachedRenderer.enabled = true;
		Color color = CachedRenderer.material.color;
		color.a = alpha;
		CachedRenderer.material.color = color;
	}

	public void Hide() {
		CachedRenderer.enabled = false;
	}

	public void SetState(BoneState boneState) {
		switch (boneState) {
			case BoneState.HIDDEN:
				Hide();
				break;
			case BoneState.INGRAPH:
				CachedGameObject.active = true;
				CachedRenderer.enabled = true;
				SetFaceUp(true);
				CachedGameObject.layer = Constants.bonegraphBonesLayer;
				break;
		}
	}

	public void SetColor(Color color) {
		CachedRenderer.material.color = color;
	}

	// Rotation about z and about y
	public float zRot {
		get { return CachedTransform.localEulerAngles.z; }
		set { Vector3 angles = CachedTransform.localEulerAngles; angles.z = value; CachedTransform.localEulerAngles = angles; }
	}

	public float rot {
		get { return CachedTransform.localEulerAngles.y; }
		set { Vector3 angles = CachedTransform.localEulerAngles; angles.y = value; CachedTransform.localEulerAngles = angles; }
	}

	// Highest rank first; among equal highest ranks, the lower row (the lower rank) first
	public static int SortByHighestRankLowestRow(Bone a, Bone b) {
		int byHighest = Mathf.Max(b.TopRank, b.BottomRank).CompareTo(Mathf.Max(a.TopRank, a.BottomRank));
		if (byHighest != 0) { return byHighest; }
		return Mathf.Min(a.TopRank, a.BottomRank).CompareTo(Mathf.Min(b.TopRank, b.BottomRank));
	}

	public override string ToString() {
		return string.Format("Bone {0} ({1}:{2})", BoneId, TopRank, BottomRank);
	}
}
