using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine stand-in afresh, builds its scene through the host side, and fails
/// on any error that the game logged.
/// </summary>
public abstract class Scene : IDisposable
{
	protected readonly StringWriter log = new StringWriter();

	protected Scene()
	{
		Engine.Reset();
		Engine.output = log;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>Loads a scene that build makes, as the first scene of the player.</summary>
	protected void Start(Action build)
	{
		Engine.RegisterScene("Test", build);
		Engine.Start("Test");
	}

	public virtual void Dispose()
	{
		Assert.True(Engine.errors.Count == 0, log.ToString());
	}
}
