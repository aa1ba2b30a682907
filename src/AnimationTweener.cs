using UnityEngine;

/// <summary>
/// Plays a clip of its legacy Animation as a tween: forward to its end, in reverse back to its
/// start. The tween is done when the clip stops at that end.
/// </summary>
public class AnimationTweener : Tweener
{
	[SerializeField] private string clipName;

	public override void ResetToBeginning()
	{
		base.ResetToBeginning();
		animation.GoToFirstFrame(clipName);
	}

	public override void PlayForward()
	{
		animation.PlayForward(clipName);
		base.PlayForward();
	}

	public override void PlayReverse()
	{
		animation.PlayBackward(clipName);
		base.PlayReverse();
	}

	protected override bool TweenForward()
	{
		return !animation.isPlaying && animation[clipName].normalizedTime >= 1f;
	}

	protected override bool TweenReverse()
	{
		return !animation.isPlaying && animation[clipName].normalizedTime <= 0f;
	}

	/// <summary>
	/// The animation samples the clip itself.
	/// </summary>
	public override void ApplyValue()
	{
	}
}
