using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DataTests : Scene
{
	static T Make<T>(int id) where T : Data, new()
	{
		var d = new T { ID = id };
		Item.Push(d);
		return d;
	}

	[Fact]
	public void RegistryFindsItemsByTypeAndID()
	{
		Item.RemoveAll();
		Assert.Equal(1, Data.GetNewID());
		var prefab = Make<PrefabData>(95);
		var art = Make<ArtData>(7);
		Assert.Equal(96, Data.GetNewID());
		Assert.Same(prefab, Data.GetByID(95));
		Assert.Null(Data.GetByID(3));
		Assert.Equal(new Data[] { prefab, art }, Item.GetAll<Data>());
		Assert.Equal(new[] { art }, Item.GetAll<ArtData>());

		List<Data> before = Item.GetAll<Data>();
		Item.Remove(art);
		Assert.Equal(new Data[] { prefab }, Item.GetAll<Data>());
		Item.RemoveAll();
		Assert.Empty(Item.GetAll<Data>());
		Assert.Equal(2, before.Count);
	}
}
