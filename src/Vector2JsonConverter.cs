/*
 * Converts a Vector2 to and from one JSON string of x and y joined by a colon, so (3, 4) is
 * written as 3:4.
 */
using Newtonsoft.Json;
using System.Text;
using UnityEngine;

public class Vector2JsonConverter : JsonConverter<Vector2>
{
    public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(value.x);
        stringBuilder.Append(":");
        stringBuilder.Append(value.y);

        writer.WriteValue(stringBuilder.ToString());
    }

    public override Vector2 ReadJson(JsonReader reader, System.Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        string str = (string)reader.Value;
        // A blank string reads as the zero vector.
        if (string.IsNullOrWhiteSpace(str))
            return Vector2.zero;

        // Components are read by position, so the string needs both parts; any parts after the
        // second are ignored.
        string[] split = str.Split(':');
        
        return new Vector2()
        {
            x = split[0].ParseAsFloat(),
            y = split[1].ParseAsFloat(),
        };
    }
    public override bool CanRead { get { return true; } }
    public override bool CanWrite { get { return true; } }
}
