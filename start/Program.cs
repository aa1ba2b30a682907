// The start: registers the scenes and prefabs that the game's scene files would hold, loads the
// first scene and runs frames in real time until the game quits. The player's input comes as lines
// on standard input:
//   press <button>  presses a GUI button, named <Class>.<Method> after the handler it calls
//   key <KeyCode>   presses a key for one frame, e.g. "key Escape"
//   tap <x> <y>     taps the screen at that pixel
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Application.persistentDataPath = Host.DefaultDataPath();
		Host.Register();
		Engine.Start(Host.firstScene);
		var commands = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while((line = Console.ReadLine()) != null)
				commands.Add(line);
		});
		reader.IsBackground = true;
		reader.Start();
		// The next command waits until the game has run on for a moment after the last, as a player's
		// hand would, so that its page, popup or tween and a tap's click have settled.
		const float settle = 1f;
		float ready = settle;
		while(!Engine.quitting)
		{
			string command;
			if(Time.time >= ready && commands.TryTake(out command))
			{
				Host.Command(command);
				ready = Time.time + settle;
			}
			Engine.Step();
			Thread.Sleep((int)(Time.deltaTime * 1000));
		}
		return 0;
	}
}
