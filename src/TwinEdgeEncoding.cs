/*
 * Swaps ten characters not allowed in file names for brace tokens and back, so "a:b?" encodes to
 * "a{c}b{q}". Both directions run the same replacement list in the same order. The decode flag
 * flips the direction of each pair.
 */
using System;

public static class TwinEdgeEncoding
{
    public static string Encode(string text, bool decode = false)
    {
        text = TryReplace(text, "+", "{p}", decode);
        text = TryReplace(text, "\\", "{bs}", decode);
        text = TryReplace(text, "/", "{s}", decode);
        text = TryReplace(text, ":", "{c}", decode);
        text = TryReplace(text, "*", "{a}", decode);
        text = TryReplace(text, "?", "{q}", decode);
        text = TryReplace(text, "\"", "{ap}", decode);
        text = TryReplace(text, "<", "{la}", decode);
        text = TryReplace(text, ">", "{ra}", decode);
        text = TryReplace(text, "|", "{pi}", decode);
        return text;
    }

    public static string Decode(string text)
    {
        return Encode(text, true);
    }

    private static string TryReplace(string input, string replace, string replaced, bool invert = false)
    {
        // With invert false, replace becomes replaced. With invert true, replaced becomes replace.
        // The Contains checks skip Replace when nothing matches.
        if (input.Contains(replace) && !invert) input = input.Replace(replace, replaced);
        if (input.Contains(replaced) & invert) input = input.Replace(replaced, replace);
        return input;
    }
}
