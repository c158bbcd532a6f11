/*
 * Plays the game's sound effects and looping theme through the one AudioSource on this object, and
 * clones the music-note and last-move-marker prefabs. Every effect goes through PlayFx, which
 * checks the saved SoundFx flag at the moment of the call, so Prefs must be awake and loaded
 * first. Callers reach this object through the static instance that Awake sets.
 */
using UnityEngine;

/// <summary>
/// Sounds and effects. Sounds play only while the preferences' SoundFx is on, the theme only while
/// Music is on.
/// </summary>
public class FxManager : MonoBehaviour
{
	public static FxManager instance;

	public AudioClip boneClickAudioClip, buttonPressAudioClip, roundUpAudioClip, slotPickWarningAudioClip, themeSong, uiEventAudioClip;
	/// <summary>
	/// One chickie call per player index.
	/// </summary>
	public AudioClip[] chickieAudioClips;
	public GameObject fireworksPrefab;
	public ChickieMusicNotes musicNotesPrefab;
	public LastMoveMarker lastMoveMarkerPrefab;

	AudioSource cachedAudioSource;
	public AudioSource CachedAudioSource { get { if (cachedAudioSource == null) { cachedAudioSource = GetComponent<AudioSource>(); } return cachedAudioSource; } }

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	void PlayFx(AudioClip clip)
	{
		if (clip != null && Prefs.instance.Ser.SoundFx)
		{
			CachedAudioSource.PlayOneShot(clip);
		}
	}

	public void PlayBoneClickAudioClip() { PlayFx(boneClickAudioClip); }
	public void PlayButtonPressAudioClip() { PlayFx(buttonPressAudioClip); }
	public void PlayRoundUpAudioClip() { PlayFx(roundUpAudioClip); }
	public void PlaySlotPickWarningAudioClip() { PlayFx(slotPickWarningAudioClip); }
	public void PlayUIEventAudioClip() { PlayFx(uiEventAudioClip); }

	public void PlayChickieAudioClip(BasePlayer player)
	{
		if (chickieAudioClips != null && chickieAudioClips.Length > 0)
		{
			// The modulo wraps the player index over the clips, so with 4 clips player 5 gets clip
			// 1. The length check above keeps the modulo from dividing by zero.
			PlayFx(chickieAudioClips[player.PlayerIndex % chickieAudioClips.Length]);
		}
	}

	public void PlayThemeSong()
	{
		// With Music off this returns without stopping a theme that is already playing.
		if (themeSong == null || !Prefs.instance.Ser.Music) return;
		CachedAudioSource.clip = themeSong;
		CachedAudioSource.loop = true;
		CachedAudioSource.Play();
	}

	public ChickieMusicNotes InstantiateMusicNotes()
	{
		return Instantiate(musicNotesPrefab) as ChickieMusicNotes;
	}

	public LastMoveMarker InstantiateLastMoveMarker()
	{
		return Instantiate(lastMoveMarkerPrefab) as LastMoveMarker;
	}
}
