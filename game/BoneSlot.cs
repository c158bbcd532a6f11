/*
 * Marks a drop position on the bone graph with a trigger collider. It reports each touching Bone
 * to BoneGraph through BoneSlotHitCallback, passing true on enter and on every stay step and false
 * on exit. SetHiliteMode has BoneManager swap the slot mesh. While the mode is BOTH, the stay
 * handler repeats a warning sound once half a second passes with no slot picked.
 */
using UnityEngine;

public class BoneSlot : MonoBehaviour {
    
    GameObject cachedGameObject=null;
    /// <summary>
    /// Unity's overloaded null check also treats a destroyed object as null, so the getter
    /// refetches in that case; the setter lets callers point the cache at another object.
    /// </summary>
    public GameObject CachedGameObject{get{if(cachedGameObject==null){cachedGameObject=gameObject;} return cachedGameObject;} set{cachedGameObject=value;}}

	Collider cachedCollider=null;
	public Collider CachedCollider{get{if(cachedCollider==null){cachedCollider=CachedGameObject.GetComponent<Collider>();} return cachedCollider;}}

	Renderer cachedRenderer=null;
	public Renderer CachedRenderer{get{if(cachedRenderer==null){cachedRenderer=CachedGameObject.GetComponent<Renderer>();} return cachedRenderer;}}

	Transform cachedTransform=null;
	public Transform CachedTransform{get{if(cachedTransform==null){cachedTransform=transform;} return cachedTransform;}}

	MeshFilter cachedMeshFilter=null;
	public MeshFilter CachedMeshFilter{get{if(cachedMeshFilter==null){cachedMeshFilter=CachedGameObject.GetComponent<MeshFilter>();} return cachedMeshFilter;}}

	float startedHiliteModeWarning;
	public float StartedHiliteModeWarning{get{return startedHiliteModeWarning;} set{startedHiliteModeWarning=value;}}

	BoneSlotHiliteMode hiliteMode=BoneSlotHiliteMode.OFF;
	public BoneSlotHiliteMode HiliteMode{get{return hiliteMode;} set{hiliteMode=value;}}

	Bone hitBone=null;
	public Bone HitBone{get{return hitBone;} set{hitBone=value;}}
	
	Bone cachedParentBone=null;
	/// <summary>
	/// Retries the lookup on each read while no Bone has been found and a parent exists, so a slot
	/// placed under a bone later still resolves.
	/// </summary>
	public Bone CachedParentBone{get{if(cachedParentBone==null && CachedTransform.parent){cachedParentBone=CachedTransform.parent.GetComponent<Bone>();} return cachedParentBone;} set{cachedParentBone=value;}}

	void Awake(){
		// Turns off the OnGUI layout pass for this behaviour.
		useGUILayout=false;
		
		HiliteMode=BoneSlotHiliteMode.OFF;
	}

	void OnTriggerEnter(Collider other){
		// Overwrites hitBone with whatever the other collider carries, so a collider without a
		// Bone leaves it null and no callback is made.
		hitBone=other.GetComponent<Bone>();		
		if(hitBone){
			BoneGraph.instance.BoneSlotHitCallback(this,hitBone,true);
		}
    }
    
	void OnTriggerStay(Collider other){
		hitBone=other.GetComponent<Bone>();		
		if(hitBone!=null){
			BoneGraph.instance.BoneSlotHitCallback(this,hitBone,true);
		}
		
		// if player missed and it's BOTH slots, play the send warning sound
		if(this.hiliteMode==BoneSlotHiliteMode.BOTH){
			// Example: BOTH is set at time 10.0. A stay call at 10.3 is silent, and one at 10.6
			// with no picked slots plays the clip, which then repeats on each later stay call.
			if(BoneGraph.instance.PickedSlots.Count==0 && Time.time-this.startedHiliteModeWarning>0.5f){
				FxManager.instance.PlaySlotPickWarningAudioClip();
			}		
		}
    }
    
	void OnTriggerExit(Collider other){
		hitBone=other.GetComponent<Bone>();		
		if(hitBone){
			BoneGraph.instance.BoneSlotHitCallback(this,hitBone,false);
		}
    }
    
    
	public void SetHiliteMode(BoneSlotHiliteMode newMode){
		
		switch(newMode){
    	case BoneSlotHiliteMode.LEFT:
			// The mesh swap happens only when the requested mode differs from HiliteMode, so a
			// repeated request for BOTH does not restart the warning timer.
			if(this.HiliteMode!=BoneSlotHiliteMode.LEFT){
				BoneManager.instance.SetBoneSlotModeMesh(this,BoneSlotHiliteMode.LEFT);		
			}
			break;
		case BoneSlotHiliteMode.BOTH:
			if(this.HiliteMode!=BoneSlotHiliteMode.BOTH){
				BoneManager.instance.SetBoneSlotModeMesh(this,BoneSlotHiliteMode.BOTH);		
				this.startedHiliteModeWarning=Time.time;
			}
			break;
		case BoneSlotHiliteMode.OFF:
			if(this.HiliteMode!=BoneSlotHiliteMode.OFF){
				BoneManager.instance.SetBoneSlotModeMesh(this,BoneSlotHiliteMode.OFF);		
			}
			break;
    	}
	}
}
