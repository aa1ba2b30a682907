/*
 * Keeps a scene instance for its music clip names and static flags for sound effects and music.
 * Sound effects are muted by both the flag and the category volume. Music is muted by category
 * volume and by stopping or restarting the explore track.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {		
	static public SoundManager instance;

	/// <summary>
	/// Both flags start false, so all sound stays off until SetSFX or SetMusic is called.
	/// </summary>
	static bool sfx;
	static bool music;
	
	public string exploreClipName;
	public string battleClipName;
	
	void Awake()
	{
		instance = this;
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	static public void Play(string clipName, Vector3 position, float volume = 1f)
	{
		if(!sfx)
			return;
		
		float modifier;
		// Sounds at points outside the camera view play at half the requested volume.
		if(GameCamera.ScreenContainsPoint(position))
			modifier = volume;
		else
			modifier = volume * 0.5f;
		AudioController.Play(clipName, modifier);
	}	
	
	static public bool ToggleSFX()
	{
		SetSFX(!sfx);
		return sfx;
	}
	
	static public bool ToggleMusic()
	{
		SetMusic(!music);
		return music;
	}
	
	static public void SetSFX(bool enabled)
	{
		sfx = enabled;
		AudioController.SetCategoryVolume(Hash.sfxCategory, (enabled ? 1 : 0));
	}
	
	static public void SetMusic(bool enabled)
	{
		music = enabled;
		AudioController.SetCategoryVolume(Hash.musicCategory, (enabled ? 1 : 0));

		// Turning music on always starts the explore clip, even during a battle, and reads
		// instance, which Awake sets.
		if(!enabled) AudioController.StopMusic();
			else AudioController.PlayMusic(instance.exploreClipName);
	}
	
	static public void CheckMusic(bool battle = false)
	{
		if(music)
			AudioController.PlayMusic(battle ? instance.battleClipName : instance.exploreClipName);
	}	
}
