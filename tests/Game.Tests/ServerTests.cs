using UnityEngine;
using Xunit;

public class ServerTests : ServerScene
{
	[Fact]
	public void TheRatingTableAndAnOpponentsProfileComeFromTheServer()
	{
		StartGame();
		StartServer();
		SaveAs("rival", "Rival", 300);
		UntilPlayers(1);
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
}
