/// <summary>
/// Extension-method form of TwinEdgeEncoding, so any string can call Encode or Decode directly.
/// </summary>
public static class StringEncodingExtensions
{
    public static string Encode(this string text)
    {
        return TwinEdgeEncoding.Encode(text);
    }

    public static string Decode(this string text)
    {
        return TwinEdgeEncoding.Decode(text);
    }
}
