/// <summary>
/// Which neighbours a wall piece joins: +2 for a wall at -z, +1 for a wall at -x. It indexes the
/// four sprites of each level.
/// </summary>
public enum WallOrient
{
	alone = 0,
	backX = 1,
	backZ = 2,
	both = 3
}
