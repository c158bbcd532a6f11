/*
 * Keeps one settings object alive for the whole session and writes it to PlayerPrefs on pause and
 * on quit. Awake keeps the first instance and destroys any later copy before that copy can load.
 * The surviving instance then reads the stored settings, falling back to built-in defaults on
 * first launch.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's preferences, kept in PlayerPrefs as base64 of PrefsModelSerializer's bytes. The
/// object survives scene loads and also carries the menu's request into the game scene.
/// </summary>
public class Prefs : MonoBehaviour
{
	public static Prefs instance;

	public bool loadTutorial;
	public bool showMenu = true;
	public bool newGameRequest;
	public string loadGameFromResources;

	private PrefsModel ser;
	public PrefsModel Ser { get { return ser; } set { ser = value; } }

	public void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		useGUILayout = false;
		DontDestroyOnLoad(gameObject);
		Load();
	}

	public void Load()
	{
		string encoded = PlayerPrefs.GetString(Constants.PREFS_KEY, string.Empty);
		// Nothing is stored yet, either on first launch or after the prefs were cleared. Defaults
		// are built in memory and are written only at the next Save.
		if (encoded.EmptyOrNull())
		{
			Ser = new PrefsModel();
			Ser.SetSize = 6;
			Ser.AiDifficulty = AIDifficulty.MEDIUM;
			Ser.DoubleBlankPoints = 0;
			Ser.NumPlayers = 2;
			Ser.SoundFx = true;
			Ser.Music = true;
			Ser.PlayerNic = "Player";
			Ser.LastVersionLaunched = Constants.DISPLAY_VERSION;
			return;
		}
		using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encoded)))
		{
			Ser = new PrefsModelSerializer().Deserialize(ms, null, typeof(PrefsModel)) as PrefsModel;
		}
	}

	public void Save()
	{
		using (MemoryStream ms = new MemoryStream())
		{
			new PrefsModelSerializer().Serialize(ms, Ser);
			PlayerPrefs.SetString(Constants.PREFS_KEY, Convert.ToBase64String(ms.ToArray()));
		}
		// Flushes PlayerPrefs to disk at once rather than waiting for the engine to do it.
		PlayerPrefs.Save();
	}

	public void OnApplicationPause(bool pausing)
	{
		if (pausing) Save();
	}

	public void OnApplicationQuit()
	{
		Save();
	}
}
