/*
 * Registers itself as the static instance in Awake and offers lazily cached lookups for its
 * GameObject, Transform and legacy ParticleEmitter, fetching each component on first access.
 */
using UnityEngine;

public class ChickieMusicNotes : MonoBehaviour
{
	public static ChickieMusicNotes instance;
	
	#region Cached properties

	Transform cachedTransform;
	ParticleEmitter cachedParticleEmitter;
	GameObject cachedGameObject;

	public GameObject CachedGameObject
	{
		get {
			if (cachedGameObject == null)
			{
				cachedGameObject = gameObject;
			}
			
			return cachedGameObject;
		}
		set {
			cachedGameObject = value;
		}
	}

	public Transform CachedTransform
	{
		get {
			if (cachedTransform == null)
			{
				cachedTransform = CachedGameObject.GetComponent<Transform>();
			}
			
			return cachedTransform;
		}
	}
	
	/// <summary>
	/// When no ParticleEmitter is attached, the cache stays null and the lookup repeats on every
	/// access.
	/// </summary>
	public ParticleEmitter CachedParticleEmitter
	{
		get {
			if (cachedParticleEmitter == null)
			{
				cachedParticleEmitter = CachedGameObject.GetComponent<ParticleEmitter>();
			}
			
			return cachedParticleEmitter;
		}
	}

	#endregion
	
	/**
	 * There can be only one.
	 */
	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}
	
}
