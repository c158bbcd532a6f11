/*
 * Holds values shared across the game: the display version, scene names, preference key strings
 * built around PREFS_VERSION, store links, resource names, and physics layer numbers with their
 * bit masks.
 */
using UnityEngine;

public class Constants {

	public const string DISPLAY_VERSION="2.04"; // displayed version
	public const string PREFS_VERSION="2.0"; // for prefs keys versioning (so as to invalidate older playerprefs, just incrementing the string works)
	/// <summary>
	/// These keys are static readonly rather than const because string.Format runs when the type is
	/// initialized, not at compile time; with PREFS_VERSION "2.0" this key reads "game saves
	/// (2.0)".
	/// </summary>
	public static readonly string GAME_MANAGER_GAMEID_STATE_PREFS_KEY=string.Format("game saves ({0})",PREFS_VERSION); // for resurrecting sinked games
	public static readonly string GAME_MANAGER_GAMEID_METADATA_PREFS_KEY=string.Format("game saves metadata ({0})",PREFS_VERSION); // for resurrecting sinked games metadata
	public static readonly string PREFS_KEY=string.Format("preferences ({0})",PREFS_VERSION); // for preferences serialization

	public const string GAME_SCENE="game scene";
	public const string MENU_SCENE="menu scene";

	public const string kRTATimesLaunchedSinceAsked="kRTATimesLaunchedSinceAsked";

	public const string PAID_APP_STORE_URL="https://market.android.com/details?id=com.renvelin.dominos2";
	public const string LITE_APP_STORE_URL="https://market.android.com/details?id=com.renvelin.dominos2";

	// notification
	public const string MP_CONNECTION_BANNER="chickie dominos 2";

	// prompt messages resource name
	public const string PROMPT_MESSAGES="PromptMessages";

	public const string PREFS_KEY_LANG="language";

	/// <summary>
	/// Each mask is a single bit at its layer index, for example 1&lt;&lt;10 = 1024 for bone slots,
	/// and masks can be OR'd to test several layers in one raycast.
	/// </summary>
	public const int boneyardBonesLayer=8;
	public const int boneyardBonesLayerMask=1<<boneyardBonesLayer;
	public const int bonegraphBonesLayer=9;
	public const int bonegraphBonesLayerMask=1<<bonegraphBonesLayer;
	public const int bonegraphBoneSlotsLayer=10;
	public const int bonegraphBoneSlotsLayerMask=1<<bonegraphBoneSlotsLayer;
	public const int playerBonesLayer=11;
	public const int playerBonesLayerMask=1<<playerBonesLayer;
	public const int guiLayer=12;
	public const int guiLayerMask=1<<guiLayer;
	public const int tableLayer=13;
	public const int tableLayerMask=1<<tableLayer;

}
