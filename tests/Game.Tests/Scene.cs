using System;
using System.IO;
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

	protected Scene()
	{
		NewProcess();
		Engine.output = log;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// What a new run of the program starts without: every object, and the game's static events,
	/// whose handlers belonged to the objects of the run before.
	/// </summary>
	static void NewProcess()
	{
		Engine.Reset();
		foreach(System.Type t in System.Array.FindAll(typeof(GUIManager).Assembly.GetTypes(), t => !t.ContainsGenericParameters))
		{
			foreach(var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if(typeof(System.Delegate).IsAssignableFrom(f.FieldType) && !f.IsLiteral && !f.IsInitOnly)
					f.SetValue(null, null);
			}
		}
	}

	/// <summary>Loads a scene that build makes, as the first scene of the player.</summary>
	protected void Start(Action build)
	{
		Engine.RegisterScene("Test", build);
		Engine.Start("Test");
	}

	/// <summary>Starts the game as the start does, and lets its first frames run.</summary>
	protected void StartGame()
	{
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
