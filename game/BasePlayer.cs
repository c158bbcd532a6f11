/*
 * Holds one seat's game data: a PlayerStateModel carrying nickname, seat index, peer id and turn
 * flags, plus the hand of Bone objects and the connection and quit flags. GetState writes the
 * hand's bone ids into the model before returning it. SetState adopts a model and draws any listed
 * bones not yet held, so the two work as a save and restore pair. Turn flags are a bit set tested
 * through HasTurnState, and subclasses override the virtual hooks to react to turn changes and to
 * bones entering or leaving the hand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class BasePlayer : MonoBehaviour
{
	public static Color[] playerColors = {Color.green, Color.cyan, Color.blue, Color.yellow};
	public Color playerUIColor = Color.white;
	public Color PlayerUIColor {
		get { return playerUIColor; }
		set { playerUIColor = value; }
	}
	
	private bool connected = false;
	public bool Connected {
		get { return connected; }
		set { connected = value; }
	}
	
	private bool quit = false;
	public bool Quit {
		get { return quit; }
		set { quit = value; }
	}
	
	private PlayerStateModel state = new PlayerStateModel();
	
	public string Nic {
		get { return state.Nic; }
		set { state.Nic = value; }
	}
	
	public byte PlayerIndex {
		get { return state.PlayerIndex; }
		set { state.PlayerIndex = value; }
	}
	
	public string PeerId {
		get { return state.PeerId; }
		set { state.PeerId = value; }
	}
	
	public PlayerTurnStates TurnStates {
		get { return state.TurnStates; }
		set { state.TurnStates = value; }
	}

	private Bone drawedBone;
	public Bone DrawedBone {
		get { return drawedBone; }
		set { drawedBone = value; }
	}
	
	private Transform cachedTransform;
	/// <summary>
	/// Looks up transform on the first read and reuses it afterwards; assigning null makes the next
	/// read look it up again.
	/// </summary>
	public Transform CachedTransform {
		get {
			if(cachedTransform == null) {
				cachedTransform = transform;
			}
			return cachedTransform;
		}
		set { cachedTransform = value; }
	}

	private List<Bone> bones = new List<Bone>(7);
	public List<Bone> Bones {
		get { return bones; }
		set { bones = value; }
	}
	
	public virtual void Awake() {
		useGUILayout = false;
	}
	
	public virtual void InitDelegates() {}
	
	/// <summary>
	/// Clears the turn flags and the hand but keeps the nickname, seat index and peer id held in
	/// the model.
	/// </summary>
	public virtual void ResetState() {
		TurnStates = (PlayerTurnStates)0;
		Connected = false;
		Quit = false;
		DrawedBone = null;
		Bones.Clear();
		state.BoneIds = null;
	}
	
	/// <summary>
	/// A null model is ignored. Bones already in the hand but missing from the model's ids stay in
	/// the hand, because Bones is not cleared here.
	/// </summary>
	public virtual void SetState(PlayerStateModel state) {
		if(state == null) return;

		this.state = state;
		if(state.BoneIds != null){
			foreach(byte boneId in state.BoneIds) {
				Bone bone = BoneManager.instance.BoneWithId(boneId);
				if(!Bones.Contains(bone)){
					DrawBone(bone);
				}
			}
		}
	}
	
	public virtual PlayerStateModel GetState() {
		if (state == null) {
			state = new PlayerStateModel();
		}
		// An empty hand is stored as a null id array, not as a zero-length one.
		if(Bones != null && Bones.Count > 0) {
			state.BoneIds = new byte[Bones.Count];
			for (int i=0; i<Bones.Count; i++) {
				state.BoneIds[i] = Bones[i].BoneId;
			}
		}else{
			state.BoneIds = null;
		}
		return state;
	}
	
	public bool IsDrawingState() {
		return HasTurnState(PlayerTurnStates.Drawing) && !HasTurnState(PlayerTurnStates.DoneDrawing);
	}
	
	public bool IsDealingState() {
		return HasTurnState(PlayerTurnStates.Dealing) && !HasTurnState(PlayerTurnStates.DoneDealing);
	}
	
	public bool IsPlayingState() {
		return HasTurnState(PlayerTurnStates.Playing) && !HasTurnState(PlayerTurnStates.DonePlaying);
	}
	
	/// <summary>
	/// True only when every bit of s is set. For example, flags Drawing|DoneDrawing make
	/// IsDrawingState false. An s of 0 always yields true.
	/// </summary>
	public bool HasTurnState(PlayerTurnStates s) {
		return (TurnStates & s) == s;
	}
	
	public int PointsInHand() {
		int points=0;
		foreach(Bone b in bones) {
			points += b.RankSum();
		}
		return points;
	}
	
	public int PointsInGame() {
		int points=0;
		// Covers rounds 0 through NumRounds() inclusive and skips rounds with no score table. A
		// table that lacks this seat's index throws KeyNotFoundException from the indexer.
		for(byte r=0; r<=GameManager.instance.NumRounds(); r++) {
			Dictionary<byte, int> roundScores;
			if(GameManager.instance.State.PlayerScores.TryGetValue(r, out roundScores)) {
				points += roundScores[PlayerIndex];
			}
		}
		return points;
	}
	
	/// <summary>
	/// Takes the bone out of the yard and parents it at this player's local origin with a
	/// non-trigger collider. A bone that is already held is ignored.
	/// </summary>
	public virtual void DrawBone(Bone bone) {
		if(Bones.Contains(bone)) return;
		BoneYard.instance.DrawBone(bone);
		Bones.Add(bone);
		bone.CachedTransform.parent = CachedTransform;
		bone.CachedTransform.localPosition = Vector3.zero;
		bone.CachedCollider.isTrigger = false;
		DrawedBone = bone;
	}
	
	public virtual void RemoveBone(Bone bone) {
		Bones.Remove(bone);
	}
	
	public override string ToString ()
	{
		return string.Format ("{0} ({1})", Nic, TurnStates);
	}
}
