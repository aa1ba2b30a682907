using UnityEngine;

/// <summary>
/// Marks the panel of the units list, which the dispatcher hides while exploring.
/// </summary>
public class LSTUnits : MonoBehaviour
{
}
