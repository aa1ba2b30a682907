using UnityEngine;
using System.Collections;
using System.Reflection;

/// <summary>
/// Extension helpers for animations, vectors, transforms and particles.
/// </summary>
public static class BattlesExtension
{
	/// <summary>
	/// Puts the clip back to its start without playing it.
	/// </summary>
	public static void GoToFirstFrame(this Animation anim, string clip)
	{
		anim.Stop();
		anim[clip].speed = 1f;
		anim[clip].normalizedTime = 0f;
	}

	public static void PlayForward(this Animation anim, string clip)
	{
		anim[clip].speed = 1f;
		anim.Play(clip);
	}

	/// <summary>
	/// Plays the clip backwards from where it stands, or from its end when it is at its start.
	/// </summary>
	public static void PlayBackward(this Animation anim, string clip)
	{
		AnimationState state = anim[clip];
		state.speed = -1f;
		if(state.normalizedTime <= 0f)
			state.normalizedTime = 1f;
		anim.Play(clip);
	}

	/// <summary>
	/// Turns the vector around the y axis by the angle in degrees.
	/// </summary>
	public static Vector3 RotateY(this Vector3 v, float degrees)
	{
		return Quaternion.Euler(0f, degrees, 0f) * v;
	}

	/// <summary>
	/// The point across the bounds from v: v mirrored through the centre on the axis where it
	/// lies beyond the bounds, so a unit at a wall lands on its far side.
	/// </summary>
	public static Vector3 RevertClosestPoint(this Vector3 v, Bounds bounds)
	{
		Vector3 d = v - bounds.center;
		if(Mathf.Abs(d.x) - bounds.extents.x > Mathf.Abs(d.z) - bounds.extents.z)
			d.x = -d.x;
		else
			d.z = -d.z;
		return new Vector3(bounds.center.x + d.x, v.y, bounds.center.z + d.z);
	}

	/// <summary>
	/// The first descendant of that name, depth first, or null.
	/// </summary>
	public static Transform Search(this Transform t, string name)
	{
		foreach(Transform child in t)
		{
			if(child.name == name)
				return child;
			Transform found = child.Search(name);
			if(found != null)
				return found;
		}
		return null;
	}

	public static void StartEmission(Transform t, bool withChildren)
	{
		foreach(ParticleSystem ps in Particles(t, withChildren))
			ps.enableEmission = true;
	}

	public static void StopEmission(Transform t)
	{
		foreach(ParticleSystem ps in Particles(t, true))
			ps.enableEmission = false;
	}

	public static void RewindParticles(Transform t)
	{
		foreach(ParticleSystem ps in Particles(t, true))
			ps.time = 0f;
	}

	static ParticleSystem[] Particles(Transform t, bool withChildren)
	{
		if(withChildren)
			return t.GetComponentsInChildren<ParticleSystem>(true);
		return t.particleSystem != null ? new[] { t.particleSystem } : new ParticleSystem[0];
	}

	/// <summary>
	/// Calls the named method with the value after the delay.
	/// </summary>
	public static void Invoke(this MonoBehaviour target, string methodName, object value, float time)
	{
		target.StartCoroutine(InvokeRoutine(target, methodName, value, time));
	}

	static IEnumerator InvokeRoutine(MonoBehaviour target, string methodName, object value, float time)
	{
		yield return new WaitForSeconds(time);
		MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			null, new[] { value.GetType() }, null);
		method.Invoke(target, new[] { value });
	}
}
