/// <summary>
/// Which side of a dialog speaks.
/// </summary>
public enum DialogTail
{
	none,
	left,
	right
}
