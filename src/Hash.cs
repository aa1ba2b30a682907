/*
 * Keeps shared pool, prefab and audio-category names plus fixed rotations and direction vectors in
 * one static place, so other code refers to them by member instead of repeating literals.
 */
using UnityEngine;

public class Hash{

    public const string projectilesPool = "Projectiles";
    public const string particlesPool = "Particles";
    public const string combatPool = "Combat";

	/// <summary>
	/// These are static fields, not constants or readonly, so any code can overwrite them at run
	/// time.
	/// </summary>
	public static Quaternion isometricRotation = new Quaternion (-0.2f, 0.8f, -0.4f, -0.3f);
	public static Quaternion coneUpRotation = new Quaternion (-0.7f, 0f, 0f, 0.7f);
	public static Vector3 isometricUpward = new Vector3(-0.6f, 0.6f, -0.6f);
	public static Vector3 isometricSide = new Vector3(-0.6f, 0, 0.6f);

	public static string[] ruinsPrefabs = new string[]{"Ruins 1", "Ruins 2", "Ruins 3", "Ruins 4"};

	public const string gravePrefab = "Grave";
	public const string ghostPrefab = "Ghost";
	public const string graveDustPrefab = "Grave Dust";
	public const string smokePrefab = "Smoke";
    public const string bigBuidlingExplosionPrefab = "Big Building Explosion";
    public const string smallBuidlingExplosionPrefab = "Small Building Explosion";
    public const string bridgeExplosionPrefab = "Big Building Explosion (no collision)";
    public const string islandHighlightPrefab = "Island Highlight";

    public const string sfxCategory = "SFX";
    public const string musicCategory = "Music";

    
}
