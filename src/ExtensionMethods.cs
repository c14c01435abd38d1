/// <summary>
/// Two static flags, TrailerFlag and TutorialFlag, shared process-wide, both starting false.
/// </summary>
public static class ExtensionMethods
{
    public static bool TrailerFlag;
    public static bool TutorialFlag;
}
