// Stand-in for the NGUI library: UITweener and the alpha, colour, scale and position tweeners.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays forward (towards `to`) or in reverse (towards `from`) while enabled, one step each Update,
/// and disables itself at the end. An enabled tweener plays as soon as its object runs.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	/// <summary>How the progress is shaped: evenly, or bouncing into the end value.</summary>
	public enum Method { Linear, BounceIn }

	public Method method = Method.Linear;
	public float duration = 1f;

	// Progress from 0 (from) to 1 (to), and the way it goes.
	[NonSerialized] float played;
	[NonSerialized] bool backwards;

	/// <summary>Called each time the tweener reaches the end of its way.</summary>
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>The progress: 0 at `from`, 1 at `to`.</summary>
	public float tweenFactor { get { return played; } }

	public void PlayForward()
	{
		Play(false);
	}

	public void PlayReverse()
	{
		Play(true);
	}

	void Play(bool reverse)
	{
		backwards = reverse;
		enabled = true;
	}

	/// <summary>Puts the tweener back to where its way starts: `from` forward, `to` in reverse.</summary>
	public void ResetToBeginning()
	{
		played = backwards ? 1f : 0f;
		Sample(played);
	}

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		played += backwards ? -step : step;
		bool done = backwards ? played <= 1e-5f : played >= 1f - 1e-5f;
		if(done)
			played = backwards ? 0f : 1f;
		Sample(played);
		if(!done)
			return;
		enabled = false;
		foreach(EventDelegate d in onFinished.ToArray())
			d.Execute();
	}

	void Sample(float factor)
	{
		Apply(Shape(Mathf.Clamp01(factor)));
	}

	float Shape(float t)
	{
		if(method != Method.BounceIn || t <= 0f || t >= 1f)
			return t;
		// Four falling arcs, each lower than the last, the last one landing on 1.
		const float k = 7.5625f, w = 2.75f;
		if(t < 1f / w)
			return k * t * t;
		if(t < 2f / w)
		{
			t -= 1.5f / w;
			return k * t * t + 0.75f;
		}
		if(t < 2.5f / w)
		{
			t -= 2.25f / w;
			return k * t * t + 0.9375f;
		}
		t -= 2.625f / w;
		return k * t * t + 0.984375f;
	}

	/// <summary>Applies the value at t, where 0 is `from` and 1 is `to`.</summary>
	protected abstract void Apply(float t);

	/// <summary>The object's tweener of that kind, added if it has none, set to play forward from its start.</summary>
	internal static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if(tween == null)
			tween = go.AddComponent<T>();
		tween.duration = duration;
		tween.played = 0f;
		tween.backwards = false;
		tween.enabled = true;
		return tween;
	}

	/// <summary>After Begin: a tween of no duration jumps to its end at once.</summary>
	internal void EndIfInstant()
	{
		if(duration > 0f)
			return;
		played = 1f;
		Sample(1f);
		enabled = false;
	}

	internal static float Lerp(float from, float to, float t) { return from * (1f - t) + to * t; }
	internal static Vector3 Lerp(Vector3 from, Vector3 to, float t) { return from * (1f - t) + to * t; }

	internal static Color Lerp(Color from, Color to, float t)
	{
		return new Color(Lerp(from.r, to.r, t), Lerp(from.g, to.g, t), Lerp(from.b, to.b, t), Lerp(from.a, to.a, t));
	}
}

/// <summary>Fades the alpha of the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	// The value when the object has no widget or panel.
	[SerializeField] float ownAlpha = 1f;

	public float value
	{
		get
		{
			UIRect rect = GetComponent<UIRect>();
			if(rect is UIPanel)
				return ((UIPanel)rect).alpha;
			if(rect is UIWidget)
				return ((UIWidget)rect).alpha;
			return ownAlpha;
		}
		set
		{
			ownAlpha = value;
			UIRect rect = GetComponent<UIRect>();
			if(rect is UIPanel)
				((UIPanel)rect).alpha = value;
			else if(rect is UIWidget)
				((UIWidget)rect).alpha = value;
		}
	}

	protected override void Apply(float t)
	{
		value = Lerp(from, to, t);
	}
}

/// <summary>Tints the widget on its object.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	// The value when the object has no widget.
	[SerializeField] Color ownColor = Color.white;

	Color value
	{
		get
		{
			UIWidget widget = GetComponent<UIWidget>();
			return widget != null ? widget.color : ownColor;
		}
		set
		{
			ownColor = value;
			UIWidget widget = GetComponent<UIWidget>();
			if(widget != null)
				widget.color = value;
		}
	}

	protected override void Apply(float t)
	{
		value = Lerp(from, to, t);
	}
}

/// <summary>Scales its object's transform.</summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void Apply(float t)
	{
		value = Lerp(from, to, t);
	}

	/// <summary>Scales the object from its present scale to the given one over the duration.</summary>
	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Begin<TweenScale>(go, duration);
		tween.from = tween.value;
		tween.to = scale;
		tween.EndIfInstant();
		return tween;
	}
}

/// <summary>Moves its object's transform in its parent's space.</summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void Apply(float t)
	{
		value = Lerp(from, to, t);
	}

	/// <summary>Moves the object from its present position to the given one over the duration.</summary>
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Begin<TweenPosition>(go, duration);
		tween.from = tween.value;
		tween.to = pos;
		tween.EndIfInstant();
		return tween;
	}
}
