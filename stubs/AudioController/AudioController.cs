// Stand-in for the ClockStone Audio Toolkit's AudioController: category volumes and the music that
// plays are kept as state; there is no sound device.
using System.Collections.Generic;

public static class AudioController
{
	static readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();

	/// <summary>The music that plays, or null.</summary>
	public static string playingMusic { get; private set; }

	/// <summary>A sound: there is no sound device, so nothing plays.</summary>
	public static void Play(string audioID, float volume) { }

	public static void PlayMusic(string audioID) { playingMusic = audioID; }
	public static void StopMusic() { playingMusic = null; }
	public static void SetCategoryVolume(string name, float volume) { categoryVolumes[name] = volume; }

	public static float GetCategoryVolume(string name)
	{
		float v;
		return categoryVolumes.TryGetValue(name, out v) ? v : 1f;
	}
}
