/// <summary>
/// A single static flag, IsEndpoint, shared process-wide, starting false.
/// </summary>
public static class Endpoint
{
    public static bool IsEndpoint;
}
