/*
 * Builds a new Song asset from an osu! beatmap file. It decodes the file with OsuParsers, copies
 * the title, artist and version, and derives the offset and BPM from the first timing point.
 * Sliders and hit circles become notes spread over two discs, and any other hit object kind is
 * skipped. Each new-combo flag switches which disc receives the notes that follow, and both discs
 * are sorted by time at the end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public static class OsuConverter
{
    public static Song Convert(string filePath)
    {
        var song = ScriptableObject.CreateInstance<Song>();

        // Decode Beatmap
        var beatmap = OsuParsers.Decoders.BeatmapDecoder.Decode(filePath);

        song.DisplayName = beatmap.MetadataSection.Title;
        song.Artist = beatmap.MetadataSection.Artist;
        song.DifficultyName = beatmap.MetadataSection.Version;
        Debug.Log(song.Artist + " - " + song.DisplayName);
        
        string beatmapCreator = beatmap.MetadataSection.Creator;
        Debug.Log($"Beatmap by: {beatmapCreator}");

        // Only the first timing point is read, so later tempo changes in the beatmap are not
        // carried over.
        song.firstBeatOffsetInMs = beatmap.TimingPoints[0].Offset;
        // BeatLength is milliseconds per beat, so BPM is 60000 divided by it; for example, 500 ms
        // gives 1 / 500 * 1000 * 60 = 120.
        song.bpm = 1 / (float)beatmap.TimingPoints[0].BeatLength * 1000 * 60;
        
        var leftNotes = new List<Note>();
        var rightNotes = new List<Note>();
        // Notes start on the right disc; the first new combo moves later notes to the left.
        var currentHitObjectList = rightNotes;

        foreach (var hitObject in beatmap.HitObjects)
        {
            var note = new Note()
            {
                time = hitObject.StartTime,
                type = NoteType.Normal
            };

            if(hitObject is OsuParsers.Beatmaps.Objects.Slider slider)
            {
                note.type = NoteType.HoldStart;
                // A slider becomes two notes. Its HoldEnd note is added before the HoldStart note
                // below, so the final sort is what puts them back in time order.
                currentHitObjectList.Add(new Note()
                {
                    time = slider.EndTime,
                    type = NoteType.HoldEnd
                });
            }
            else if (hitObject is OsuParsers.Beatmaps.Objects.HitCircle)
            {
                note.type = NoteType.Normal;
            }
            else
            {
                continue;
            }

            currentHitObjectList.Add(note);

            // The toggle comes after the add, so the flagged object stays on the current disc and
            // only the objects after it move. Skipped objects never toggle, even when flagged.
            if (hitObject.IsNewCombo)
            {
                currentHitObjectList = currentHitObjectList == leftNotes ? rightNotes : leftNotes;
            }
        }
        

        // Sorting is needed because each hold end was inserted ahead of its start.
        song.leftDiscNotes = leftNotes.OrderBy(note => note.time).ToArray();
        song.rightDiscNotes = rightNotes.OrderBy(note => note.time).ToArray();
        
        Debug.Log($"Found {leftNotes.Count + rightNotes.Count} hitObjects");

        return song;
    }
}
