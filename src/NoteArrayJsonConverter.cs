/*
 * Writes a note array as one compact string and reads it back. Each note becomes time:type:angle,
 * with :1 appended when its angle is overridden, and notes are joined by vertical bars. For
 * example, an overridden note at 1500 ms of type 2 at angle 90 becomes 1500:2:90:1.
 */
using Newtonsoft.Json;
using System;
using System.Text;

public class NoteArrayJsonConverter : JsonConverter<Note[]>
{
    public override void WriteJson(JsonWriter writer, Note[] notes, JsonSerializer serializer)
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < notes.Length; i++)
        {
            Note note = notes[i];

            // The type is written as its integer value, so reordering NoteType members changes the
            // meaning of saved strings.
            string noteStr = $"{note.time}:{(int)note.type}:{note.angleFromFirst}" + (note.OverrideAngle ? ":1" : "");
            stringBuilder.Append(noteStr);

            //append ‘|’ separator if not last index
            if (i < notes.Length - 1)
            {
                stringBuilder.Append('|');
            }
        }

        writer.WriteValue(stringBuilder.ToString());
    }

    public override Note[] ReadJson(JsonReader reader, Type objectType, Note[] existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        string str = (string)reader.Value;
        if (string.IsNullOrWhiteSpace(str))
            return Array.Empty<Note>();

        //split by notes
        string[] notesSplit = str.Split('|');

        Note[] notes = new Note[notesSplit.Length];

        for (int i = 0; i < notesSplit.Length; i++)
        {
            //split notes by ‘:’
            string[] noteSplit = notesSplit[i].Split(':');

            // Writing through a ref fills the array element itself, so the setter calls below
            // change the stored note and not a copy.
            ref Note note = ref notes[i];
            note = new()
            {
                time = noteSplit[0].ParseAsFloat(),
                type = (NoteType)int.Parse(noteSplit[1]),
                angleFromFirst = noteSplit[2].ParseAsFloat()
            };

            // The override is on only when a fourth part exists and is exactly 1; a missing or
            // different fourth part leaves it off.
            bool overrideAngle = noteSplit.Length > 3 && noteSplit[3].Equals("1");
            note.SetOverrideAngle(overrideAngle);

            if (overrideAngle)
            {
                // NewAngle itself is never written, so an overridden note gets its saved angle
                // back as the fixed angle.
                note.SetNewAngle(note.angleFromFirst);
            }
        }

        return notes;
    }

    public override bool CanRead { get { return true; } }
    public override bool CanWrite { get { return true; } }
}
