/// <summary>
/// A single static flag, merged, shared process-wide, starting false.
/// </summary>
public static class DiscMergeState
{
    public static bool merged;
}
