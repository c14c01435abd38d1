/// <summary>
/// Two static flags, RightCalculated and LeftCalculated, both starting false.
/// </summary>
public static class NoteAngleFlags
{
    public static bool RightCalculated;
    public static bool LeftCalculated;
}
