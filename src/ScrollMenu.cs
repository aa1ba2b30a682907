/*
 * Holds one shared frame with a title, prev/next, close and return buttons and a fade panel,
 * reached by windows through its static instance. Show turns the frame and fade panel on, shows or
 * hides each button and stores four callbacks, replacing whatever an earlier caller left. Only
 * when the frame was inactive does it play the open animation and fade-in and stop a pending
 * fade-panel shutdown. The button methods call the stored callbacks when they are set, and
 * CloseButton then fades the frame out over half a second.
 */
using UnityEngine;
using System.Collections;

public class ScrollMenu : MonoBehaviour
{
	public delegate void EventHandler();
	
	public static ScrollMenu instance;
	
	[SerializeField] private UIButton prevButton, nextButton, closeButton, returnButton;
	[SerializeField] private UIPanel scrollPanel;
	[SerializeField] private UIPanel fadePanel;
	public UILabel titleLabel;
	private string titleFormat;

	public EventHandler onPrevButton, onNextButton, onCloseButton, onReturnButton;
	
	void Awake()
	{
		instance = this;
		// The open animation plays three times faster than its authored speed.
		scrollPanel.animation["ScrollOpen"].speed = 3.0f;
		
		HideInstant();
	}
	
	void Start()
	{
		HideInstant();		
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public bool ScrollMenuIsEnabled()
	{
		return scrollPanel.cachedGameObject.activeInHierarchy;
	}
	
	public void Show(
		bool showPrevNextButtons, 
		bool showCloseButton, 
		bool showReturnButton, 
		bool showTitle, 
		EventHandler prevFunc = null, 
		EventHandler nextFunc = null, 
		EventHandler closeFunc = null, 
		EventHandler returnFunc = null)
	{	
		// Read before the panel is activated, so it is true only when the menu was hidden.
		bool firstShow = !ScrollMenuIsEnabled();

		NGUITools.SetActive(scrollPanel.gameObject, true);
        NGUITools.SetActive(fadePanel.gameObject, true);
		
		NGUITools.SetActive(prevButton.gameObject, showPrevNextButtons);
		NGUITools.SetActive(nextButton.gameObject, showPrevNextButtons);
		
		NGUITools.SetActive(closeButton.gameObject, showCloseButton);
		NGUITools.SetActive(returnButton.gameObject, showReturnButton);
		
        NGUITools.SetActive(titleLabel.parent.gameObject, showTitle);
		
		onPrevButton = prevFunc;
		onNextButton = nextFunc;
		onCloseButton = closeFunc;
		onReturnButton = returnFunc;
		
        if (firstShow)
		{
			scrollPanel.animation.Play();
            fadePanel.animation.PlayForward("FadeOut");
            // A HideSmooth still waiting would switch the fade panel off after this reopen; it is
            // stopped by name, which matches the way HideSmooth starts it.
            StopCoroutine("DisableFadeoutPanel");
		}
	}
	
    public void HideSmooth()
    {
        NGUITools.SetActive(scrollPanel.gameObject, false);
        fadePanel.animation.PlayBackward("FadeOut");
        // The fade panel stays active through the reverse fade and is switched off after 0.5
        // seconds.
        StartCoroutine("DisableFadeoutPanel");

    }
	
    public void HideInstant()
    {
        NGUITools.SetActive(scrollPanel.gameObject, false);
        NGUITools.SetActive(fadePanel.gameObject, false);
    }
	
    IEnumerator DisableFadeoutPanel()
    {
        yield return new WaitForSeconds(0.5f);
        NGUITools.SetActive(fadePanel.gameObject, false);
    }
	
	public void ShowPrevNext(bool showPrev, bool showNext)
	{
		NGUITools.SetActive(prevButton.gameObject, showPrev);
		NGUITools.SetActive(nextButton.gameObject, showNext);
	}
	
	
	public void ShowPrevNext(bool showPrevNext)
	{
		NGUITools.SetActive(prevButton.gameObject, showPrevNext);
		NGUITools.SetActive(nextButton.gameObject, showPrevNext);
	}
	
	/// <summary>
	/// Formats the title's current text, so it must follow a Localize that produced a {0}; calling
	/// it twice formats text that is already formatted.
	/// </summary>
	public void AddTitleData(object arg)
	{
		titleLabel.text = string.Format(titleLabel.text, arg);
	}
	
	public void PrevButton()
	{
		if (onPrevButton != null) 
			onPrevButton();
	}
	
	public void NextButton()
	{
		if (onNextButton != null) 
			onNextButton();
	}
	
	public void ReturnButton()
	{
		if (onReturnButton != null) 
			onReturnButton();
	}
	
	public void CloseButton()
	{
		if(onCloseButton != null) 
			onCloseButton();
		
		// The close callback runs before the menu fades out.
		HideSmooth();
	}
}
