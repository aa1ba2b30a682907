// Stand-in for the NGUI library: EventDelegate, a method of a behaviour called by its name.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// Calls a method, public or not, of the target by name: with no argument, or with the value of a
/// property of another object, read when it is called. Serialized, so a copy of a prefab calls the
/// copy of its target.
/// </summary>
[Serializable]
public class EventDelegate
{
	[SerializeField] MonoBehaviour receiver;
	[SerializeField] string methodToCall;
	[SerializeField] Component argumentSource;
	[SerializeField] string argumentProperty;

	EventDelegate()
	{
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		receiver = target;
		methodToCall = methodName;
	}

	/// <summary>A delegate whose argument is the named property of the source.</summary>
	public EventDelegate(MonoBehaviour target, string methodName, Component argumentSource, string argumentProperty) : this(target, methodName)
	{
		this.argumentSource = argumentSource;
		this.argumentProperty = argumentProperty;
	}

	public MonoBehaviour target { get { return receiver; } }
	public string methodName { get { return methodToCall; } }

	/// <summary>Calls the method; a destroyed target is skipped, a missing method is logged.</summary>
	internal void Execute()
	{
		if(receiver == null || string.IsNullOrEmpty(methodToCall))
			return;
		object[] args = null;
		if(argumentSource != null)
			args = new[] { argumentSource.GetType().GetProperty(argumentProperty).GetValue(argumentSource) };
		MethodInfo method = null;
		for(Type t = receiver.GetType(); t != null && method == null; t = t.BaseType)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			method = t.GetMethod(methodToCall, flags, null, args == null ? Type.EmptyTypes : new[] { args[0].GetType() }, null);
		}
		if(method == null)
		{
			Debug.LogError("EventDelegate: " + receiver.GetType().Name + " has no method " + methodToCall + "()");
			return;
		}
		try
		{
			method.Invoke(receiver, args);
		}
		catch(TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}
}
