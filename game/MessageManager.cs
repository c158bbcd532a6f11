/*
 * Shows text on named SpriteText displays and hides each one again after its fadeDelay. Message
 * and ClearMessages both bump the display's shown counter. Each fade coroutine clears the display
 * only if the counter still holds the value it started with.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Named message displays. A message stays up fadeDelay seconds, then the display clears.
/// </summary>
public class MessageManager : MonoBehaviour
{
	[System.Serializable]
	public class MessageDisplay
	{
		public string name;
		public SpriteText spriteText;
		public float fadeDelay = 3f;
		[System.NonSerialized] public int shown;
	}

	static MessageManager instance;
	public MessageDisplay[] messageDisplays;

	public static MessageManager Instance()
	{
		return instance;
	}

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	MessageDisplay Display(string name)
	{
		foreach (MessageDisplay display in messageDisplays)
		{
			if (display.name == name) return display;
		}
		return null;
	}

	public void Message(string displayName, string text)
	{
		MessageDisplay display = Display(displayName);
		if (display == null) return;
		display.spriteText.Text = text;
		display.spriteText.Hide(false);
		// With fadeDelay 3, messages at 0 s and 2 s set shown to 1 and then 2. The first coroutine
		// wakes at 3 s, sees 2 and leaves the text up; the second clears it at 5 s.
		StartCoroutine(FadeTask(display, ++display.shown));
	}

	IEnumerator FadeTask(MessageDisplay display, int shown)
	{
		yield return new WaitForSeconds(display.fadeDelay);
		// A newer message restarted the delay.
		if (display.shown == shown) ClearDisplay(display);
	}

	public void ClearMessages(string displayName)
	{
		MessageDisplay display = Display(displayName);
		if (display == null) return;
		display.shown++;
		ClearDisplay(display);
	}

	void ClearDisplay(MessageDisplay display)
	{
		display.spriteText.Text = string.Empty;
		display.spriteText.Hide(true);
	}
}
