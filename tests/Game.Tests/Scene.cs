using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine stand-in afresh, with the player's files in a folder of its own,
/// builds its scenes through the start's own code, and fails on any error that the game logged.
/// </summary>
public abstract class Scene : IDisposable
{
	protected readonly StringWriter log = new StringWriter();

	static Scene current;

	protected Scene()
	{
		current = this;
		Host.newProfile = "TownProfile";
		NewProcess();
		Engine.output = log;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	// The game's static fields as a new run of the program has them, taken before the first run.
	static List<KeyValuePair<FieldInfo, object>> firstRun;

	/// <summary>
	/// A new run of the program: no objects, and the game's static fields as they start, so that
	/// nothing of the run before remains (its events' handlers, its lists, its flags).
	/// </summary>
	static void NewProcess()
	{
		Engine.Reset();
		if(firstRun == null)
		{
			firstRun = new List<KeyValuePair<FieldInfo, object>>();
			foreach(Type t in Array.FindAll(typeof(GUIManager).Assembly.GetTypes(), t => !t.ContainsGenericParameters))
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(!f.IsLiteral)
						firstRun.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
				}
			}
			return;
		}
		foreach(var pair in firstRun)
		{
			object now = pair.Key.GetValue(null);
			if(now is IList && !(now is Array) || now is IDictionary)
			{
				// Lists kept in readonly fields are emptied and refilled in place.
				var fresh = Copy(pair.Value);
				if(now is IList)
				{
					((IList)now).Clear();
					foreach(object o in (IList)fresh)
						((IList)now).Add(o);
				}
				else
				{
					((IDictionary)now).Clear();
					foreach(DictionaryEntry e in (IDictionary)fresh)
						((IDictionary)now)[e.Key] = e.Value;
				}
			}
			else if(!pair.Key.IsInitOnly)
			{
				pair.Key.SetValue(null, Copy(pair.Value));
			}
		}
	}

	static object Copy(object value)
	{
		if(value is Delegate || value is UnityEngine.Object)
			return null;
		if(value is Array)
			return ((Array)value).Clone();
		if(value is IList || value is IDictionary)
		{
			object copy = Activator.CreateInstance(value.GetType());
			if(value is IList)
				foreach(object o in (IList)value)
					((IList)copy).Add(o);
			else
				foreach(DictionaryEntry e in (IDictionary)value)
					((IDictionary)copy)[e.Key] = e.Value;
			return copy;
		}
		return value;
	}

	/// <summary>Loads a scene that build makes, as the first scene of the player.</summary>
	protected void Start(Action build)
	{
		Engine.RegisterScene("Test", build);
		Engine.Start("Test");
	}

	/// <summary>Starts the game as the start does, for a player who has no saved profile yet and
	/// starts from that one, and lets its first frames run.</summary>
	protected void StartGame(string profile = "TownProfile")
	{
		Host.newProfile = profile;
		Host.Register();
		Engine.Start(Host.firstScene);
		Engine.Run(1f);
	}

	/// <summary>Quits and starts the game again, as a second run with the same player's files.</summary>
	protected void Restart()
	{
		NewProcess();
		Engine.output = log;
		StartGame();
	}

	/// <summary>Presses the button of that name once the player sees it, within a second.</summary>
	protected internal static void Press(string button)
	{
		for(int frame = 0; !Host.Press(button); frame++)
		{
			if(frame == 50)
				Assert.Fail("No button " + button + ", " + current.Look());
			Engine.Step();
		}
	}

	/// <summary>Presses a button of a list's item by the name that the screen gives it: the item's
	/// class and place in its list, and the button's own name where it is not the item.</summary>
	protected internal static void Press(GUIItem item, string button = null)
	{
		Transform t = item.transform.parent;
		while(t.GetComponent<GUIItemList>() == null)
			t = t.parent;
		Press(item.GetType().Name + " " + t.GetComponent<GUIItemList>().list.IndexOf(item) + (button == null ? "" : " " + button));
	}

	/// <summary>Looks at the screen as the player does, and gives what look printed.</summary>
	protected string Look()
	{
		Host.Command("look");
		string text = log.ToString();
		return text.Substring(text.LastIndexOf("Scene "));
	}

	/// <summary>A field of the game's, public or not, as the inspector shows it.</summary>
	protected static T Field<T>(object owner, string name)
	{
		for(System.Type t = owner.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
			if(f != null)
				return (T)f.GetValue(owner);
		}
		throw new System.ArgumentException(name);
	}

	protected void NoErrors()
	{
		Assert.True(Engine.errors.Count == 0, log.ToString());
	}

	public virtual void Dispose()
	{
		NoErrors();
		Engine.Reset();
	}
}
