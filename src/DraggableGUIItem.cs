using UnityEngine;

/// <summary>
/// Forwards NGUI drag messages to handlers assigned through Set, passing itself so one handler can
/// serve many items.
/// </summary>
public class DraggableGUIItem : GUIItem
{
	public delegate void EventHandler (DraggableGUIItem item);

	// item events
	public EventHandler onDragStart;
	public EventHandler onDragEnd;
	public EventHandler onDrop;
	
	/// <summary>
	/// Sets the reference data to DraggableGUIItem sender 
	/// whenever drag & drop events are fired.
	/// </summary>
	public void Set (int index, EventHandler onDragStart, EventHandler onDragEnd, EventHandler onDrop)
	{
		this.index = index;
		this.onDragStart = onDragStart;
		this.onDragEnd = onDragEnd;
		this.onDrop = onDrop;
	}
	
	/// <summary>
	/// Called by NGUI's drag message; private still works because messages are sent by name.
	/// </summary>
	private void OnDragStart()
	{
		if (onDragStart != null)
			onDragStart (this);
	}
	
	private void OnDragEnd()
	{
		if (onDragEnd != null)
			onDragEnd (this);
	}
	
	private void OnDrop()
	{
		if (onDrop != null)
			onDrop (this);
	}
}
