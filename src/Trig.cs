/*
 * Trigger zone that relays trigger enter, exit and tap events to an optional listener object, and
 * shows a bubble while something is inside. On Start the bubble is visible only in an explore
 * scene, when the main hero marker is less than 3 units away.
 */
using UnityEngine;

public class Trig : MonoBehaviour
{
    public GameObject listener;
    public GameObject bubble;

	// Use this for initialization
	void Start ()
	{
		bubble.SetActive( (Static.instance.sManager as ExploreSManager) != null &&
		                   Vector3.Distance( (Static.instance.sManager as ExploreSManager).mainHeroMarker.transform.position, transform.position ) < 3.0f ); 
	}
	
    private void OnTriggerEnter()
    {
        if (listener != null)
        {
            // DontRequireReceiver lets the listener lack a handler without Unity logging an error.
            listener.SendMessage("OnTriggerEnter", SendMessageOptions.DontRequireReceiver);
        }

        bubble.SetActive(true);
    }

    private void OnTriggerExit()
    {
        if (listener != null)
        {
            listener.SendMessage("OnTriggerExit", SendMessageOptions.DontRequireReceiver);
        }
		
        bubble.SetActive(false);
    }

    private void OnTap(Vector3 point)
    {
        if (listener != null)
        {
            listener.SendMessage("OnTap", point, SendMessageOptions.DontRequireReceiver);
        }

        // Every tap also blocks hero control, even when there is no listener.
        HeroMover.BlockControl();
    }
}
