using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Prime31;
using UnityEngine;
using Xunit;

public class ServerTests : Scene
{
	Process server;

	/// <summary>Starts the game server's stand-in on 127.0.0.1 and points the game's setting at it.</summary>
	void StartServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = Process.Start(new ProcessStartInfo("dotnet", "GameServer.dll " + port)
		{
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardOutput = true
		});
		server.StandardOutput.ReadLine();
		DataTransfer.serverUrl = "http://127.0.0.1:" + port;
	}

	/// <summary>Runs frames until the answers have come.</summary>
	static void Until(Func<bool> done)
	{
		for(int i = 0; i < 1000 && !done(); i++)
		{
			Engine.Step();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	void SaveAs(string udid, string name, int rating)
	{
		SystemInfo.deviceUniqueIdentifier = udid;
		PPlayer.name = name;
		Production.SetResource(ResourceType.RatingPvP, rating);
		DataLoader.SaveProfile();
	}

	[Fact]
	public void TheRatingTableAndAnOpponentsProfileComeFromTheServer()
	{
		StartGame();
		StartServer();
		SaveAs("rival", "Rival", 300);
		int count = 0;
		DataTransfer.OnReciveRatingCount = c => count = c;
		Until(() =>
		{
			if(Time.frameCount % 20 == 0)
				Static.instance.StartCoroutine(DataTransfer.GetRatingCount());
			return count == 1;
		});
		SaveAs("me", "Me", 100);

		GUIManager.instance.ShowRating();
		GUIItemList rows = Field<GUIItemList>(GUIManager.instance, "ratingList");
		Until(() => rows.activeCount == 2);
		Assert.Equal("Rival", Field<UILabel>(rows.list[0], "nameLabel").text);
		Assert.Equal("Me", Field<UILabel>(rows.list[1], "nameLabel").text);

		string profile = null;
		DataTransfer.OnReciveProfile += p => profile = p;
		Static.instance.StartCoroutine(DataTransfer.Attack("rival"));
		Until(() => profile != null);
		Serializer rival = Serializer.DeserializePlayer(profile, false);
		rival.PItems.ForEach(PItem.Remove);
		Assert.Equal("Rival", PItem.GetAll<PPlayer>(rival.PItems)[0]._name);
		Assert.Equal(PItem.GetAll<PBuilding>().Count, PItem.GetAll<PBuilding>(rival.PItems).Count);
	}

	[Fact]
	public void AGemPurchaseAddsGemsOnlyWhenTheStoreAnswersPaid()
	{
		StartGame();
		int gems = PPlayer.resources[ResourceType.Gem];
		Host.Press("GUIManager.ShowBankMenu");
		Host.Press("buyButton");
		Assert.Equal(gems, PPlayer.resources[ResourceType.Gem]);

		GoogleIAB.answerPaid = true;
		Host.Press("buyButton");
		IABController.Purchase offer = IABController.instance.purchases[0];
		Assert.Equal(gems + offer.rubyCount + offer.getBonus(), PPlayer.resources[ResourceType.Gem]);
	}

	public override void Dispose()
	{
		GoogleIAB.answerPaid = false;
		if(server != null)
			server.Kill();
		base.Dispose();
	}
}
