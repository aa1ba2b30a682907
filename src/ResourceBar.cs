/*
 * Shows an integer resource as a label and progress bar that ease toward a new value over several
 * frames, pulsing the icon while they move. NewValue records the target and restarts
 * ValueTweenRoutine, which steps the shown number each frame and redraws via Refresh; SetLimit
 * supplies the maximum that every bar fraction divides by. IconPump, IconPumpRoutine and
 * IconLerpRoutine share two flags so that only one pulse and one ease-back run at a time.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIProgressBar))]
public class ResourceBar : MonoBehaviour
{
	/// <summary>
	/// currentValue is what is drawn; targetValue is where the tween is heading and what value
	/// returns.
	/// </summary>
	private int currentValue;
	private int targetValue;
	private float maxValue;
	private float progressTargetValue;

	[SerializeField]
	private UILabel label;
	public UIProgressBar progress;
	[SerializeField]
	private UI2DSprite icon;
	[SerializeField]
	private float tweenSpeed = 3f;

	private string format = "{0}";

	private bool pumpDone = true;
	private bool lerpDone = true;



	// Start & Loaded

	private void OnLevelWasLoaded()
	{
		PumpReset();
	}

	// Parameters

	public int value
	{
		get
		{
			return targetValue;
		}
		set
		{
			NewValue(value);
		}
	}

	public void NewValue(int newValue)
	{
		targetValue = newValue;
		// The bar target is the fraction of maxValue, clamped to 0..1, so values above the limit
		// show a full bar.
		progressTargetValue = Mathf.Clamp01((float)newValue / maxValue);

		if (gameObject.activeInHierarchy == true)
		{
			// Restarted by name so that only one tween runs; it is started only while active,
			// because coroutines cannot start on an inactive object.
			StopCoroutine("ValueTweenRoutine");
			StartCoroutine("ValueTweenRoutine");
		}
	}
	
	// Reset

	public void Reset(int newValue)
	{
		// Clears the bar and sets the shown number without redrawing the label, so the label keeps
		// its old text until the next Refresh.
		if (progress)
		{
			progress.value = 0f;
		}

		currentValue = newValue;
	}

	// Instant Set

	public void InstantSet(int newValue)
	{
		currentValue = newValue;

		if (progress)
		{
			progress.value = Mathf.Clamp01((float)newValue / maxValue);
		}

		Refresh();
	}

	// Value/Label Change

	private IEnumerator ValueTweenRoutine()
	{
		while (currentValue != targetValue || progress.value != progressTargetValue)
		{
			// Rounding away from currentValue makes each frame step by at least one unit; for
			// example, 10 toward 100 at deltaTime 0.016 and speed 3 gives 14.32, which becomes 15.
			currentValue = targetValue > currentValue ? Mathf.CeilToInt(Mathf.Lerp((float)currentValue, (float)targetValue, Time.deltaTime * tweenSpeed)) : Mathf.FloorToInt(Mathf.Lerp((float)currentValue, (float)targetValue, Time.deltaTime * tweenSpeed));
			
			IconPump();

			Refresh();
			yield return null;
		}
	}

	private void Refresh()
	{
		if (label)
		{
			label.text = string.Format(format, currentValue);
		}

		if (progress)
		{
			progress.value = Mathf.Clamp01((float)currentValue / maxValue);
		}
	}

	public void SetLimit(int maxValue)
	{
		this.maxValue = maxValue;
		// The running tween's bar target follows the new maximum, or the tween would never reach it.
		progressTargetValue = Mathf.Clamp01((float)targetValue / maxValue);

		Refresh();
	}

	private void PumpReset()
	{
		pumpDone = true;
		lerpDone = true;
		if (icon)
		{
			icon.transform.localScale = Vector3.one;
		}
	}


	public void IconPump()
	{
		// A new pulse starts only once the previous 0.05 to 0.1 s lockout has ended, and a new
		// ease-back only if none is running.
		if (pumpDone == true && icon)
		{
			icon.transform.localScale = Vector3.one * Random.Range(1.1f, 1.2f);
			StartCoroutine(IconPumpRoutine());
			if (lerpDone == true)
			{
				StartCoroutine(IconLerpRoutine());
			}
		}
	}

	private IEnumerator IconPumpRoutine()
	{
		pumpDone = false;
		yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
		pumpDone = true;
	}

	private IEnumerator IconLerpRoutine()
	{
		lerpDone = false;
		while (true)
		{
			icon.transform.localScale = Vector3.Lerp(icon.transform.localScale, Vector3.one, Time.deltaTime * 5f);
			// The eased scale only gets close to 1, so below 1.01 it is set exactly to 1 and the
			// loop ends.
			if (icon.transform.localScale.y < 1.01f)
			{
				icon.transform.localScale = Vector3.one;
				lerpDone = true;
				break;
			}
			yield return null;
		}
	}
}
