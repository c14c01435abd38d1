/*
 * Tests that a song map read with the song's own Json.NET settings writes back to equal JSON, and
 * that note arrays survive a comma-decimal culture. They also check that note angles, breaks,
 * special sections and BPM lookup follow from the map. Read fills a fresh Song instance from JSON,
 * and Write emits only the five map fields so they can be compared with the source map. Tests that
 * read the map call Engine.Start first.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection name one at a time, so these never run alongside
    /// other tests in "engine".
    /// </summary>
    [Collection("engine")]
    public class SongDataTests
    {
        /// <summary>
        /// Notes are pipe-separated colon fields; the fifth field on the last right note is what
        /// the first test expects to set OverrideAngle. Every value is written as the serializer
        /// emits it, so the write-back comparison holds.
        /// </summary>
        const string Map = @"{
  ""rightDiscNotes"": ""1000:0:0|1500:1:45.5|2000:2:90|2600:3:120:1"",
  ""leftDiscNotes"": ""1250:0:0|1750:2:30|2250:3:60"",
  ""timingPoints"": [ { ""time"": 0.0, ""bpm"": 120.0 }, { ""time"": 2000.0, ""bpm"": 150.0 } ],
  ""rotationSpeedChanges"": [ { ""time"": 1500.0, ""rotationSpeed"": 180.0 } ],
  ""songEvents"": [
    { ""time"": 500.0, ""colorChange"": true,
      ""colorChangeEvent"": { ""color"": ""1:0.5:0:1"", ""oneShot"": true, ""holdDuration"": 0.25, ""transitionTime"": 0.5, ""transitionBackTime"": 1.0 },
      ""particles"": true, ""particlesEvent"": { ""duration"": 2.0, ""particles"": ""BeamsParticles"" }, ""specialSection"": false }
  ]
}";

        static Song Read(string json)
        {
            // Unity ScriptableObjects are made through CreateInstance, not a constructor, so JSON
            // is populated into an existing instance.
            Song song = ScriptableObject.CreateInstance<Song>();
            JsonConvert.PopulateObject(json, song, Song.SongSerializerSettings());
            return song;
        }

        /// <summary>
        /// An anonymous object limits output to the map fields, so other Song members don't break
        /// the deep comparison.
        /// </summary>
        static JObject Write(Song song) => JObject.Parse(JsonConvert.SerializeObject(new
        {
            song.rightDiscNotes, song.leftDiscNotes, song.timingPoints, song.rotationSpeedChanges, song.songEvents
        }, Song.SongSerializerSettings()));

        [Fact]
        public void MapReadsAndWritesBackEqual()
        {
            Engine.Start();
            Song song = Read(Map);

            Assert.Equal(NoteType.HoldEnd, song.rightDiscNotes[3].type);
            Assert.True(song.rightDiscNotes[3].OverrideAngle);
            Assert.Equal(new Color(1, 0.5f, 0, 1), song.songEvents[0].colorChangeEvent.color);
            Assert.Equal("Beams", song.songEvents[0].particlesEvent.particles.name);
            // The written JSON is the failure message, showing how it differs.
            Assert.True(JToken.DeepEquals(JObject.Parse(Map), Write(song)), Write(song).ToString());
        }

        [Fact]
        public void NoteArrayWrittenUnderCommaCultureReadsBackEqual()
        {
            // The finally block restores the culture so later code on this thread is unaffected.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator, and the note string is expected to
                // carry it. The round trip then checks that reading uses the same convention.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var settings = Song.SongSerializerSettings();
                Note[] notes = { new Note { time = 1234.5f, type = NoteType.Reverse, angleFromFirst = 12.25f } };
                string json = JsonConvert.SerializeObject(notes, settings);
                Assert.Contains("1234,5", json);
                Note[] back = JsonConvert.DeserializeObject<Note[]>(json, settings);
                Assert.Equal(notes, back);
            }
            finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void NoteAnglesFollowRotationSpeedAndReverses()
        {
            Engine.Start();
            Song song = Read(Map);
            // Fixed difficulty values make the expected angles below exact.
            song.difficultySettings = new DifficultySettings { noteAppearTime = 1, rotationSpeed = 90 };
            song.CalculateNoteAngles();

            // right: 1 s at 90°/s, then from 1.5 s on 180°/s, reversing after the reverse note at 1.5 s
            AssertAngles(new[] { 0f, -45f, 45f, 120f }, song.rightDiscNotes);
            // left: 0.25 s at 90°/s up to the change at 1.5 s, then 180°/s
            AssertAngles(new[] { 0f, -67.5f, -157.5f }, song.leftDiscNotes);
        }

        static void AssertAngles(float[] expected, Note[] notes)
        {
            // Lengths are compared first so a missing note fails before indexing. Angles are
            // matched to two decimal places.
            Assert.Equal(expected.Length, notes.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], notes[i].angleFromFirst, 2);
        }

        [Fact]
        public void BreaksSectionsAndBpmFollowTheMap()
        {
            Engine.Start();
            Song song = Read(Map);
            // A note at 12000 ms leaves a long gap after the last map note at 2600 ms, and exactly
            // one break is expected inside it.
            song.leftDiscNotes = song.leftDiscNotes.Append(new Note { time = 12000 }).ToArray();
            song.CreateBreaks();
            Assert.Equal(new Break(3600, 10000), Assert.Single(song.breaks));

            // A mono clip of 44100 × 20 samples at 44100 Hz lasts 20 s. The last section, with no
            // later event, is expected to end at 19500 ms within it.
            song.clip = AudioClip.Create("clip", 44100 * 20, 1, 44100, false);
            song.songEvents = new[]
            {
                new SongEvent { time = 1000, specialSection = true },
                new SongEvent { time = 3000, specialSection = true },
                new SongEvent { time = 8000 },
                new SongEvent { time = 9000, specialSection = true },
            };
            song.CalculateSpecialSectionTimings();
            // The special event at 3000 falls inside an open section and starts nothing new. The
            // plain event at 8000 closes that section.
            Assert.Equal(new[] { new SpecialSection(1000, 8000), new SpecialSection(9000, 19500) }, song.specialSections);

            // BpmOnTime takes seconds while timing points are in ms: 1.5 s precedes the 2000 ms
            // point (120), and 2.5 s follows it (150).
            Assert.Equal(120f, song.BpmOnTime(1.5f));
            Assert.Equal(150f, song.BpmOnTime(2.5f));
        }
    }
}
