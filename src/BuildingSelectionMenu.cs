using UnityEngine;

/// <summary>
/// Marks the panel of the building selection menu (its buttons are set by the GUI manager).
/// </summary>
public class BuildingSelectionMenu : MonoBehaviour
{
}
