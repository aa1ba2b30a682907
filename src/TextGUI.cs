using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

#region TEXT GUI
/// <summary>
/// Pool of pop-up labels under one grid, reused round-robin; the label, alpha and scale arrays are
/// matched by index, so each grid child needs all three components.
/// </summary>
public class TextGUI : MonoBehaviour {
	
	//This region controls the text messages that appear when something happens
	
	public enum Colors { Purple, Red, Green } //List of options for colors
	
	public static TextGUI instance;
	
	[SerializeField] private UIGrid grid;
	UILabel[] labels;
	TweenAlpha[] alphaTweeners;
	TweenScale[] scaleTweeners;
	
	private readonly Color[] colors = new Color[]{new Color(1,.3529412f,1), new Color(1,0,0), new Color(0,1,0)};
	
	int cursor = -1;
	
	void Awake()
	{
		instance = this;
		
		labels = grid.GetComponentsInChildren<UILabel>();
        alphaTweeners = grid.GetComponentsInChildren<TweenAlpha>();
        scaleTweeners = grid.GetComponentsInChildren<TweenScale>();
		// Called by hand so every label starts hidden before the first message.
		OnLevelWasLoaded();
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	//When a new level loads, all messages are hided
	void OnLevelWasLoaded()
	{
		for (int i = 0; i < labels.Length; i++)
			HideMessage(i);
		
		// Stops pending fade-outs, whose indices would otherwise hide labels reused later.
		StopAllCoroutines();	
	}
	/// <summary>
    /// The message will be hided after its cycle
    /// </summary>
    /// <param name="key">language key</param>
    /// <param name="color">Color.</param>
    /// <param name="data">Object data to format messages</param>
    public void ShowMessage(
        [Optional, DefaultParameterValue("gui_warning_defaulterror")] string key, 
        [Optional, DefaultParameterValue(Colors.Red)] Colors color, 
        params object[] data)
    {		
		// Round-robin reuse: with 3 labels, cursor goes 0,1,2,0, so a fourth message takes over
		// the oldest label.
		cursor++;
		if(cursor >= labels.Length) cursor = 0;
		
		labels[cursor].localize.key = key;
		labels[cursor].Localize();
        if (data.Length > 0)
            labels[cursor].text = string.Format(labels[cursor].text, data);

		labels[cursor].color = colors[(int)color];
		
		labels[cursor].gameObject.SetActive(true);
		// Moved last so the grid places the newest message at the end of the list.
		labels[cursor].transform.SetAsLastSibling();
		labels[cursor].transform.localPosition = Vector3.zero;
		
		alphaTweeners[cursor].PlayForward();
		scaleTweeners[cursor].PlayForward();
		
		grid.Reposition();	
		
		StartCoroutine(MessageFadeOut(cursor));
	}
	
	void HideMessage(int i)
	{
		alphaTweeners[i].PlayForward(); //Play forward first to sample when the tween starts (to reset again!)
		scaleTweeners[i].PlayForward();
		alphaTweeners[i].ResetToBeginning();
		scaleTweeners[i].ResetToBeginning();
		
		labels[i].gameObject.SetActive(false);
	}
	//Fades out, and hides a message
	IEnumerator MessageFadeOut(int i)
	{
		// Visible for 2 s, then 0.33 s of reverse tween before it is disabled.
		float endTime = Time.time + 2.0f;
		
		while(Time.time < endTime)
		{
			if(labels[i].transform.localPosition.y > 200) //If the messages goes too high in the screen because other ones added over it
			{
				HideMessage(i);
				yield break;
			}
			yield return null;
		}
		
		alphaTweeners[i].PlayReverse();
		scaleTweeners[i].PlayReverse();
		
		endTime = Time.time + 0.33f;
		
		while(Time.time < endTime)
		{
			if(labels[i].transform.localPosition.y > 200) //If the messages goes too high in the screen because other ones added over it
			{
				HideMessage(i);
				yield break;
			}
			yield return null;
		}
		
		labels[i].gameObject.SetActive(false);
	}
}
#endregion
