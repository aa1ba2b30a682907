using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A test with the game server's stand-in, started on 127.0.0.1 on a free port, which the game's
/// setting points at; other players are profiles saved under their ids.
/// </summary>
public abstract class ServerScene : Scene
{
	Process server;

	/// <summary>Starts the game server's stand-in on 127.0.0.1, accepting clients from that version
	/// on, and points the game's setting at it.</summary>
	protected void StartServer(int minVersion = DataTransfer.version)
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = Process.Start(new ProcessStartInfo("dotnet", "GameServer.dll " + port + " " + minVersion)
		{
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardOutput = true
		});
		server.StandardOutput.ReadLine();
		DataTransfer.serverUrl = "http://127.0.0.1:" + port;
	}

	/// <summary>Runs frames until the answers have come.</summary>
	protected static void Until(Func<bool> done)
	{
		for(int i = 0; i < 1000 && !done(); i++)
		{
			Engine.Step();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	/// <summary>Saves the player's profile as another player's, with that name and PvP rating.</summary>
	protected static void SaveAs(string udid, string name, int rating)
	{
		SystemInfo.deviceUniqueIdentifier = udid;
		PPlayer.name = name;
		Production.SetResource(ResourceType.RatingPvP, rating);
		DataLoader.SaveProfile();
	}

	/// <summary>Waits until the server holds that many players.</summary>
	protected static void UntilPlayers(int players)
	{
		int count = 0;
		DataTransfer.OnReciveRatingCount = c => count = c;
		Until(() =>
		{
			if(Time.frameCount % 20 == 0)
				Static.instance.StartCoroutine(DataTransfer.GetRatingCount());
			return count == players;
		});
	}

	public override void Dispose()
	{
		if(server != null)
			server.Kill();
		DataTransfer.serverUrl = null;
		base.Dispose();
	}
}
