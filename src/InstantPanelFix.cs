/*
 * Refreshes this object's UIPanel on enable and again at the end of that frame, and invalidates
 * the first child's UIPanel clipping on request.
 */
using UnityEngine;
using System.Collections;

public class InstantPanelFix : MonoBehaviour
{
    private UIPanel panel;
    private UIPanel clippingPanel;

	// Use this for initialization
	void Awake ()
	{
        panel = GetComponent<UIPanel>();
        // The first child must carry a UIPanel.
        clippingPanel = transform.GetChild(0).GetComponent<UIPanel>();
	}

    void OnEnable()
    {
        panel.Refresh();
        StartCoroutine(RefreshRoutine());
    }

    IEnumerator RefreshRoutine()
    {
        yield return new WaitForEndOfFrame();
        panel.Refresh();
    }

    public void InvalidateClippingOfChildPanels()
    {
        clippingPanel.InvalidateClipping();
    }
}
