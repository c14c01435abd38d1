/// <summary>
/// Note kinds numbered 0 to 3: Normal, Reverse, HoldStart and HoldEnd.
/// </summary>
public enum NoteType
{
    Normal = 0,
    Reverse = 1,
    HoldStart = 2,
    HoldEnd = 3
}
