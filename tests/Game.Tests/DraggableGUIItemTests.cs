using UnityEngine;
using Xunit;

public class DraggableGUIItemTests : Scene
{
	[Fact]
	public void DragMessagesReachTheHandlersWithTheItem()
	{
		var item = new GameObject("Slot").AddComponent<DraggableGUIItem>();
		DraggableGUIItem started = null, dropped = null;
		item.Set(3, i => started = i, null, i => dropped = i);
		item.gameObject.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		item.gameObject.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		item.gameObject.SendMessage("OnDrop", SendMessageOptions.DontRequireReceiver);
		Assert.Same(item, started);
		Assert.Same(item, dropped);
		Assert.Equal(3, item.index);
	}
}
