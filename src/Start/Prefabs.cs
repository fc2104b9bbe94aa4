using UnityEngine;

/// <summary>
/// The prefabs that the code loads from Resources, built in code.
/// </summary>
public static class Prefabs
{
	public static void Register()
	{
	}
}
