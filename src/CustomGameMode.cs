/// <summary>
/// Static flags skip, practice and playtest, shared process-wide, all starting false.
/// </summary>
public static class CustomGameMode
{
    public static bool skip;
    public static bool practice;
    public static bool playtest;
}
