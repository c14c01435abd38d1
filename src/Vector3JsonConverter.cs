/*
 * Converts a Vector3 to and from one JSON string of x, y and z joined by colons, so (1, 2, 3) is
 * written as 1:2:3 and read back the same way.
 */
using Newtonsoft.Json;
using System.Text;
using UnityEngine;

public class Vector3JsonConverter : JsonConverter<Vector3>
{
    public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(value.x);
        stringBuilder.Append(":");
        stringBuilder.Append(value.y);
        stringBuilder.Append(":");
        stringBuilder.Append(value.z);

        writer.WriteValue(stringBuilder.ToString());
    }

    public override Vector3 ReadJson(JsonReader reader, System.Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        string str = (string)reader.Value;
        // A blank string reads as the zero vector.
        if (string.IsNullOrWhiteSpace(str))
            return Vector3.zero;

        // Components are read by position, so all three parts must be present in x, y, z order;
        // any parts after the third are ignored.
        string[] split = str.Split(':');
        
        return new Vector3()
        {
            x = split[0].ParseAsFloat(),
            y = split[1].ParseAsFloat(),
            z = split[2].ParseAsFloat()
            
        };
    }
    public override bool CanRead { get { return true; } }
    public override bool CanWrite { get { return true; } }
}
