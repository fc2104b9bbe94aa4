using UnityEngine;

/// <summary>
/// The scenes, built in code: the objects that each scene holds.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
	}
}
