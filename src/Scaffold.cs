using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The construction scaffold over a building of size cells: Generate lays a segment along each
/// cell of the two front sides and shows the main sprite of the building site when asked.
/// </summary>
public class Scaffold : MonoBehaviour
{
	public int size = 1;
	public bool withMainSprite;
	public GameObject mainSprite;
	public GameObject segment;
	public float cellSize = 1f;

	private readonly List<GameObject> segments = new List<GameObject>();

	/// <summary>
	/// Segments are centred on the scaffold's position; each call replaces the earlier ones.
	/// </summary>
	public void Generate()
	{
		foreach (GameObject old in segments)
		{
			Destroy(old);
		}
		segments.Clear();

		mainSprite.SetActive(withMainSprite);

		float half = size * cellSize * 0.5f;
		for (int i = 0; i < size; i++)
		{
			float along = (i + 0.5f) * cellSize - half;
			AddSegment(new Vector3(along, 0, -half));
			AddSegment(new Vector3(-half, 0, along));
		}
	}

	private void AddSegment(Vector3 localPosition)
	{
		GameObject copy = Instantiate(segment) as GameObject;
		copy.transform.parent = transform;
		copy.transform.localPosition = localPosition;
		copy.SetActive(true);
		segments.Add(copy);
	}
}
