using System.Collections.Generic;

public static class MLHashSetExteions
{
	/// <summary>
	/// Any item of the set (the first the enumerator gives), or the default for an empty set.
	/// </summary>
	public static T GetAnyItem<T>(this HashSet<T> set)
	{
		foreach (T item in set) return item;
		return default(T);
	}
}

public static class MLUIButtonExtensions
{
	public static void HideAndDisable(this UIButton button)
	{
		button.Hide(true);
		button.controlIsEnabled = false;
	}

	public static void ShowAndEnable(this UIButton button)
	{
		button.Hide(false);
		button.controlIsEnabled = true;
	}
}

public static class MLStringExtensions
{
	public static bool EmptyOrNull(this string s)
	{
		return string.IsNullOrEmpty(s);
	}
}

public static class MLListExtensions
{
	/// <summary>
	/// Fisher-Yates shuffle in place with the engine's random numbers.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
