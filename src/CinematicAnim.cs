using UnityEngine;

/// <summary>
/// A scripted caster animation. Play starts the cast clip, whose animation event doCast fires
/// onCast at the moment of the cast.
/// </summary>
public class CinematicAnim : MonoBehaviour
{
	public delegate void EventHandler();

	public EventHandler onCast;
	public string castState = "cast";

	public void Play()
	{
		GetComponent<Animator>().Play(castState);
	}

	public void doCast()
	{
		if (onCast != null)
		{
			onCast();
		}
	}
}
