// Stand-in for the NGUI library: EventDelegate, a method of a behaviour called by its name.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// Calls a parameterless method, public or not, of the target by name. Serialized, so a copy of a
/// prefab calls the copy of its target.
/// </summary>
[Serializable]
public class EventDelegate
{
	[SerializeField] MonoBehaviour receiver;
	[SerializeField] string methodToCall;

	EventDelegate()
	{
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		receiver = target;
		methodToCall = methodName;
	}

	/// <summary>Calls the method; a destroyed target is skipped, a missing method is logged.</summary>
	internal void Execute()
	{
		if(receiver == null || string.IsNullOrEmpty(methodToCall))
			return;
		MethodInfo method = null;
		for(Type t = receiver.GetType(); t != null && method == null; t = t.BaseType)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			method = t.GetMethod(methodToCall, flags, null, Type.EmptyTypes, null);
		}
		if(method == null)
		{
			Debug.LogError("EventDelegate: " + receiver.GetType().Name + " has no method " + methodToCall + "()");
			return;
		}
		try
		{
			method.Invoke(receiver, null);
		}
		catch(TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}
}
