/*
 * Converts a Unity Color to and from one JSON string of its four channels joined by colons, in r,
 * g, b, a order. For example, opaque red (1, 0, 0, 1) is written as 1:0:0:1 and read back the same
 * way.
 */
using Newtonsoft.Json;
using System.Text;
using UnityEngine;

public class ColorJsonConverter : JsonConverter<Color>
{
    public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(value.r);
        stringBuilder.Append(":");
        stringBuilder.Append(value.g);
        stringBuilder.Append(":");
        stringBuilder.Append(value.b);
        stringBuilder.Append(":");
        stringBuilder.Append(value.a);

        writer.WriteValue(stringBuilder.ToString());
    }

    public override Color ReadJson(JsonReader reader, System.Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        string str = (string)reader.Value;
        // An empty or blank string reads as white, not as black or clear.
        if (string.IsNullOrWhiteSpace(str))
            return Color.white;

        // Channels are taken by position, so the string must hold all four in the order WriteJson
        // writes them; any parts after the fourth are ignored.
        string[] split = str.Split(':');

        return new Color()
        {
            r = split[0].ParseAsFloat(),
            g = split[1].ParseAsFloat(),
            b = split[2].ParseAsFloat(),
            a = split[3].ParseAsFloat()
        };
    }

    public override bool CanRead { get { return true; } }
    public override bool CanWrite { get { return true; } }
}
