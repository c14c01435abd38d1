/// <summary>
/// Note sides, with Right as 0 and Left as 1.
/// </summary>
public enum NoteSide
{
    Right = 0,
    Left = 1
}
