/*
 * Each test builds a map from the sample map, either saving it and reading it back or handing it
 * straight to a Player. It then steps play time and checks the scene just before and just after
 * each event's time. SaveEventsMap writes a map with a note gap, colour and particle events, a
 * special section and special events into the data folder, and LoadBack reads that file into a new
 * CustomSong. PlaySample and PlayEventsMap set SongLoader.songToLoad before constructing the
 * Player. Every test goes through Engine.Start first, which resets static game state and gives a
 * fresh data folder. The xUnit "engine" collection keeps these tests from running in parallel with
 * the other engine tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Map events in play: special events, background colours and particles, breaks, special sections.</summary>
    [Collection("engine")]
    public class EventTests
    {
        /// <summary>
        /// Opaque targets for the colour events. Blue is also what the sine-wave test expects the
        /// background to have left by 7.5 s.
        /// </summary>
        static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);

        /// <summary>
        /// The SongEvent time is in milliseconds, like note times. Each colour change takes 0.1 s
        /// in, holds 0.5 s and takes 0.2 s back.
        /// </summary>
        static SongEvent Colour(float ms, Color color, bool oneShot) => new SongEvent
        {
            time = ms, colorChange = true,
            colorChangeEvent = new BackgroundColorChange { color = color, oneShot = oneShot, transitionTime = 0.1f, holdDuration = 0.5f, transitionBackTime = 0.2f },
        };

        /// <summary>
        /// The prefab is looked up by name plus "Particles", so "Stars" asks for "StarsParticles".
        /// The particles last 1 s.
        /// </summary>
        static SongEvent Particles(float ms, string name) => new SongEvent
        {
            time = ms, particles = true, particlesEvent = new TimedParticles { duration = 1, particles = ParticlesLoader.GetParticles(name + "Particles") },
        };

        /// <summary>
        /// Creates the event as a ScriptableObject and lets the caller fill its fields before it is
        /// returned. Every special event in these tests is built this way before ToJson.
        /// </summary>
        static T Event<T>(Action<T> set) where T : CustomSongEvent
        {
            T e = ScriptableObject.CreateInstance<T>();
            set(e);
            return e;
        }

        /// <summary>
        /// The sample map with a gap of 6.5 s (5 s to 11.5 s), a one-shot and a plain colour, particles, a special
        /// section (12 s to 14 s) and one special event of each type; saved with CustomSong.Save into the data folder.
        /// The stars background is left out of played maps: its prefab is a private serialized field that the map file
        /// does not carry, so its SpawnPrefabs has nothing to instantiate.
        /// </summary>
        public static CustomSong SaveEventsMap(bool withStars = true)
        {
            var map = ScriptableObject.CreateInstance<CustomSong>();
            map.Load(Path.Combine(AppContext.BaseDirectory, "SampleMap", "Sample.song"));
            map.DisplayName = "Events";
            map.songFileName = "Events.song";
            // Drops every note strictly between 5000 and 11500 ms and keeps notes exactly on
            // either edge. CreateBreaks later turns this gap into the single break that
            // BreaksAndSpecialSections expects from 6000 to 9500 ms.
            map.rightDiscNotes = map.rightDiscNotes.Where(n => n.time <= 5000 || n.time >= 11500).ToArray();
            map.leftDiscNotes = map.leftDiscNotes.Where(n => n.time <= 5000 || n.time >= 11500).ToArray();
            // Song event times are in ms: red one-shot at 1 s, Stars particles at 2 s, plain blue
            // at 3 s, special section marker at 12 s and Beams particles at 14 s.
            map.songEvents = new[] { Colour(1000, Red, true), Particles(2000, "Stars"), Colour(3000, Blue, false),
                new SongEvent { time = 12000, specialSection = true }, Particles(14000, "Beams") };
            // Runs after the notes are filtered and the events are set, so the special section
            // timings and the breaks reflect the 12 s marker and the gap.
            map.CalculateNoteAngles();
            map.CalculateSpecialSectionTimings();
            map.CreateBreaks();

            // The reference song takes the same filtered note arrays. After the round trip the
            // test expects 7 right-disc notes in it.
            var refSong = ScriptableObject.CreateInstance<Song>();
            refSong.rightDiscNotes = map.rightDiscNotes;
            refSong.leftDiscNotes = map.leftDiscNotes;
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.green, 0), new GradientColorKey(Color.magenta, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            // Special event times are in seconds, unlike songEvents. Each window is one that
            // CustomEventHandlerDrivesEachEventAtItsTime probes, for example flash at 2 s, fadeout
            // 3 to 4 s, zoom 4 to 5 s and anaglyph 10 to 11 s.
            var events = new List<CustomSongEvent>
            {
                Event<FlashEvent>(e => e.flashes = new List<FlashEvent.Flash> { new FlashEvent.Flash { time = 2, flashDuration = 0.25f } }),
                Event<FadeoutEvent>(e => e.fadeouts = new List<FadeoutEvent.Fadeout> { new FadeoutEvent.Fadeout(3, 4) { flashDuration = 0.5f } }),
                Event<HiddenNotesEvent>(e => { e.hiddenSections = new List<HiddenNotesEvent.HiddenSection> { new HiddenNotesEvent.HiddenSection(12, 15) }; e.dissapearTimeMultiplier = 0.5f; }),
                Event<ScaleCirclesEvent>(e => { e.scaleTimes = new List<ScaleCirclesEvent.ScaleEvent> { new ScaleCirclesEvent.ScaleEvent(2, ScaleCirclesEvent.Side.Left), new ScaleCirclesEvent.ScaleEvent(2.5f, ScaleCirclesEvent.Side.Right) }; e.maxScale = new Vector3(1.3f, 1.3f, 1); e.scaleTween.time = 0.5f; }),
                Event<ZoomOutCirclesEvent>(e => { e.side = ZoomOutCirclesEvent.Side.Both; e.zoomSections = new List<TimeSection> { new AnaglyphSpawnerEvent.Section(4, 5) }; }),
                Event<AudioVisualizerEvent>(e => { e.fades = new List<AudioVisualizerEvent.Fade> { new AudioVisualizerEvent.Fade(6, 8) }; e.appearTween.time = 0.5f; }),
                Event<BackgroundColorSineWaveEvent>(e => { e.activations = new List<BackgroundColorSineWaveEvent.Activation> { new BackgroundColorSineWaveEvent.Activation(7, 9) }; e.colorGradient = gradient; }),
                Event<ChangeSpecialSectionSizeEvent>(e => e.changes = new List<ChangeSpecialSectionSizeEvent.Change> { new ChangeSpecialSectionSizeEvent.Change { startTime = 12.5f, size = 1.3f } }),
                Event<AnaglyphSpawnerEvent>(e => { e.sections = new List<AnaglyphSpawnerEvent.Section> { new AnaglyphSpawnerEvent.Section(10, 11) }; e.maxStrength = 0.1f; }),
                Event<PreviewModeEvent>(e => e.refSong = refSong),
                Event<RotationChangeEvent>(e => { }),
                Event<MergeCirclesEvent>(e => { e.startTime = 15; e.endTime = 16; e.leftCircleScale = e.rightCircleScale = new Vector3(0.6f, 0.6f, 1); }),
            };
            // With the stars event the list holds 13 events, the count the round-trip test checks.
            // Without it there are 12.
            if (withStars) events.Add(ScriptableObject.CreateInstance<StarsBackgroundEvent>());
            // Serialized in list order, which is the order the round-trip test compares by index.
            map.SpecialEvents = events.Select(e => e.ToJson()).ToArray();
            map.ResetLastSavePath();
            map.Save();
            // Runs after Save because map.folderPath is used as the target. Overwrite is on, so a
            // second save into the same folder does not fail.
            foreach (string file in new[] { "audio.wav", "thumb.png" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "SampleMap", file), Path.Combine(map.folderPath, file), true);
            return map;
        }

        /// <summary>
        /// Reads the map only through its saved file, so the result holds exactly what the file
        /// carries. The clip comes from the sample song, and note angles are recomputed as
        /// SaveEventsMap did.
        /// </summary>
        static CustomSong LoadBack(CustomSong saved)
        {
            var map = ScriptableObject.CreateInstance<CustomSong>();
            map.Load(saved.FilePath);
            map.clip = Example.Scenes.SampleSong().clip;
            map.CalculateNoteAngles();
            return map;
        }

        /// <summary>
        /// Walks up to the TouchInput ancestor; the tests read scales on that transform and on its
        /// parent.
        /// </summary>
        static Transform Root(Component c) => c.GetComponentInParent<TouchInput>().transform;

        [Fact]
        public void SpecialEventsRoundTripThroughTheMapFile()
        {
            Engine.Start();
            CustomSong saved = SaveEventsMap();
            CustomSong loaded = LoadBack(saved);

            // 12 listed special events plus the stars background.
            Assert.Equal(13, loaded.customEvents.Length);
            // Each reloaded event must re-serialize to the saved string, so no field is lost or
            // reordered by the file.
            for (int i = 0; i < saved.SpecialEvents.Length; i++)
                Assert.Equal(saved.SpecialEvents[i], loaded.customEvents[i].ToJson());
            // The zoom section was stored as an AnaglyphSpawnerEvent.Section in a TimeSection
            // list; its times must still read back as 4 and 5.
            var zoom = loaded.customEvents.OfType<ZoomOutCirclesEvent>().Single();
            Assert.Equal((4f, 5f), (zoom.zoomSections[0].startTime, zoom.zoomSections[0].endTime));
            Assert.Equal(2.5f, loaded.customEvents.OfType<ScaleCirclesEvent>().Single().scaleTimes[1].time);
            Assert.Equal(7, loaded.customEvents.OfType<PreviewModeEvent>().Single().refSong.rightDiscNotes.Length);
        }

        [Fact]
        public void EventDataReadsTheGamesTypesOnlyAndUnderAnyLocale()
        {
            Engine.Start();
            // The $type names a Gradient from an assembly called Stubs rather than a game type,
            // and FromJson has to refuse it with a JsonSerializationException.
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => CustomSongEvent.FromJson(
                "{\"$type\":\"BackgroundColorSineWaveEvent, Game\",\"colorGradient\":{\"$type\":\"UnityEngine.Gradient, Stubs\"}}"));

            // The current culture is saved here and restored in finally, so later tests run under
            // the culture they started with.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("fa-IR"); // writes 3.5 as 3٫5
                string fadeout = Event<FadeoutEvent>(e => e.fadeouts = new List<FadeoutEvent.Fadeout> { new FadeoutEvent.Fadeout(3.5f, 4) { flashDuration = 0.5f } }).ToJson();
                string anaglyph = Event<AnaglyphSpawnerEvent>(e => e.sections = new List<AnaglyphSpawnerEvent.Section> { new AnaglyphSpawnerEvent.Section(10.5f, 11) }).ToJson();
                // Written under fa-IR and read under the invariant culture. If the numbers had
                // been written with the Persian decimal separator, 3.5 and 10.5 would not read
                // back.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                FadeoutEvent.Fadeout read = ((FadeoutEvent)CustomSongEvent.FromJson(fadeout)).fadeouts[0];
                Assert.Equal((3.5f, 4f, 0.5f), (read.startTime, read.endTime, read.flashDuration));
                Assert.Equal(10.5f, ((AnaglyphSpawnerEvent)CustomSongEvent.FromJson(anaglyph)).sections[0].startTime);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>The sample map with these colour and particle events and special events.</summary>
        static Player PlaySample(SongEvent[] songEvents, params CustomSongEvent[] events)
        {
            // The sample map's own events are replaced by the given ones.
            Engine.Start();
            var map = ScriptableObject.CreateInstance<CustomSong>();
            map.Load(Path.Combine(AppContext.BaseDirectory, "SampleMap", "Sample.song"));
            map.clip = Example.Scenes.SampleSong().clip;
            map.CalculateNoteAngles();
            map.songEvents = songEvents;
            // The special events go through their JSON form and LoadSpecialEvents is called only
            // after SpecialEvents is set, so nothing touches disk.
            map.SpecialEvents = events.Select(e => e.ToJson()).ToArray();
            map.LoadSpecialEvents();
            SongLoader.songToLoad = map;
            return new Player();
        }

        [Fact]
        public void OneShotParticlesSpawnOnceAndAreRemovedWhole()
        {
            // Attaches Stars particles to the red one-shot at 1 s. Only the particlesEvent of the
            // helper is used, so its time of 0 plays no part.
            SongEvent flash = Colour(1000, Red, true);
            (flash.particles, flash.particlesEvent) = (true, Particles(0, "Stars").particlesEvent);
            using var player = PlaySample(new[] { flash });
            // Counts the spawned prefab's systems, found by their root object "Stars(Clone)".
            ParticleSystem[] Stars() => UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(p => p.transform.root.name == "Stars(Clone)").ToArray();

            player.RunUntil(1.7); // the colour is back at 1.5 s
            Assert.Equal(2, Stars().Length); // one spawn: the system and its child
            player.RunUntil(3.2); // 1 s of particles, destroyed 1 s later
            Assert.Empty(Stars());
        }

        [Fact]
        public void AnaglyphEventWithNoSectionsPlaysWithoutErrors()
        {
            // Only logs of type Exception are collected.
            var errors = new List<string>();
            Application.LogCallback log = (message, _, type) => { if (type == LogType.Exception) errors.Add(message); };
            // The handler is removed in finally so it cannot collect logs from later tests.
            Application.logMessageReceived += log;
            try
            {
                // An empty sections list rather than null.
                using var player = PlaySample(new SongEvent[0], Event<AnaglyphSpawnerEvent>(e => e.sections = new List<AnaglyphSpawnerEvent.Section>()));
                player.RunUntil(3);
            }
            finally { Application.logMessageReceived -= log; }
            Assert.Empty(errors);
        }

        /// <summary>The map with every event, played by Auto.</summary>
        static Player PlayEventsMap()
        {
            Engine.Start();
            // Auto plays the notes without input, so the map runs to its end. The next
            // Engine.Start turns every modifier off again.
            GameModifiers.Auto = true;
            SongLoader.songToLoad = LoadBack(SaveEventsMap(withStars: false));
            return new Player();
        }

        [Fact]
        public void CustomEventHandlerDrivesEachEventAtItsTime()
        {
            using var player = PlayEventsMap();
            var s = player.Scene;
            // Expects exactly one instance of each overlay prefab, named with the "(Clone)"
            // suffix.
            CanvasGroup Overlay(string name) => UnityEngine.Object.FindObjectsOfType<CanvasGroup>().Single(g => g.name == name + "(Clone)");
            // The disc's parent is what the left-side scale event grows toward maxScale 1.3.
            Transform leftScale = s.leftDisc.transform.parent;

            // Just before 2 s, where the flash, the left scale and the Stars particles all start.
            player.RunUntil(1.95);
            Assert.Equal(0, Overlay("Template_FlashCanvas").alpha);
            Assert.Equal(Vector3.one, leftScale.localScale);
            player.RunUntil(2.05);
            Assert.True(Overlay("Template_FlashCanvas").alpha > 0.4f);
            Assert.True(leftScale.localScale.x > 1.2f);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Stars(Clone)" && p.isPlaying);
            // Inside the fadeout from 3 s to 4 s.
            player.RunUntil(3.95);
            Assert.True(Overlay("Template_FadeoutCanvas").alpha > 0.7f);
            // Late in the zoom section from 4 s to 5 s, when the circles have shrunk below 0.85.
            player.RunUntil(4.95);
            Assert.True(Root(s.leftDisc).parent.localScale.x < 0.85f);
            // Inside the visualizer fade from 6 s to 8 s, so every rectangle is above 0.4 alpha.
            player.RunUntil(6.9);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Shapes.Rectangle>().All(r => r.Color.a > 0.4f));
            // Inside the sine-wave activation from 7 s to 9 s, which moves the background away
            // from the blue set at 3 s.
            player.RunUntil(7.5);
            Assert.NotEqual(Blue, s.camera.backgroundColor);
            // Inside the anaglyph section from 10 s to 11 s: blitting is on with a positive
            // strength.
            player.RunUntil(10.9);
            Assert.False(Blit.disableBlit);
            Assert.True(Blit.overrideBlitMaterial.GetFloat(Shader.PropertyToID("_Strength")) > 0);
            // The size change at 12.5 s sets the section's maximum size multiplier to 1.3.
            player.RunUntil(12.6);
            Assert.Equal(1.3f, s.sections.maxSizeMultiplier);
            // Inside the hidden-notes section from 12 s to 15 s, so at least one hidden note's
            // disc is fading.
            player.RunUntil(13.2);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<HiddenNoteBehaviour>(), h => h.GetComponentInChildren<Shapes.Disc>().Color.a < 0.5f);
            // Six more seconds take play past the last note, and the end panel shows.
            player.Frames(6);
            Assert.True(s.endPanel.gameObject.activeInHierarchy);
        }

        [Fact]
        public void OneShotColourReturnsToTheStartingColour()
        {
            Engine.Start();
            using var player = new Player(); // the sample map: a one-shot colour at 2 s, held 0.5 s, back in 1 s
            player.RunUntil(0);
            Color start = player.Scene.camera.backgroundColor;
            // Sums the absolute channel differences between the current background and c. Below
            // 0.01 counts as the same colour.
            float Off(Color c) { Color now = player.Scene.camera.backgroundColor; return Mathf.Abs(now.r - c.r) + Mathf.Abs(now.g - c.g) + Mathf.Abs(now.b - c.b) + Mathf.Abs(now.a - c.a); }
            // Inside the 0.5 s hold after the 0.1 s transition from 2 s.
            player.RunUntil(2.4);
            Assert.True(Off(new Color(0.2f, 0.1f, 0.4f)) < 0.01f);
            // Past the hold and the way back, so the background is at its starting colour again.
            player.RunUntil(3.7);
            Assert.True(Off(start) < 0.01f);
        }

        [Fact]
        public void BreaksAndSpecialSectionsStartAndEndAtTheirTimes()
        {
            using var player = PlayEventsMap();
            var s = player.Scene;
            // The break lies inside the 5 s to 11.5 s gap. The section runs from its 12 s marker
            // to the 14 s end found by CalculateSpecialSectionTimings.
            Assert.Equal((6000f, 9500f), (s.time.song.breaks.Single().startTime, s.time.song.breaks.Single().endTime));
            Assert.Equal((12000f, 14000f), (s.time.song.specialSections.Single().startTime, s.time.song.specialSections.Single().endTime));
            // The ambient particles are a private instance field, so they are read by reflection.
            var ambient = (ParticleSystem)typeof(SpecialSectionManager).GetField("ambientParticles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s.sections);

            player.RunUntil(5.95);
            Assert.False(s.breakUI.activeSelf);
            player.RunUntil(6.05);
            Assert.True(s.breakUI.activeSelf && BreakManager.isInBreak);
            player.RunUntil(9.55);
            Assert.False(BreakManager.isInBreak);
            player.RunUntil(11.95);
            Assert.False(s.breakUI.activeSelf);
            Assert.False(ambient.isPlaying);
            float most = 0;
            // Steps 0.05 s at a time through the special section. At each step the ambient
            // particles must play and the status text scale must be 2.5, and most keeps the
            // largest root scale to show that the circles pulse.
            for (player.RunUntil(12.05); player.SongTime < 13.95; player.Frames(0.05f))
            {
                Assert.True(ambient.isPlaying);
                Assert.Equal(2.5f, s.leftClicker.statusTextStartScale);
                most = Mathf.Max(most, Root(s.leftDisc).localScale.x);
            }
            Assert.True(most > 1.02f);
            // After the section ends, the particles stop and the status text scale is back to 2.
            player.RunUntil(14.05);
            Assert.False(ambient.isPlaying);
            Assert.Equal(2f, s.leftClicker.statusTextStartScale);
        }

        [Fact]
        public void TutorialShowsKeyHintsAndBothParts()
        {
            Engine.Start();
            SongLoader.songToLoad = Example.Scenes.TutorialSong();
            using var player = new Player();
            var s = player.Scene;
            string Hint(DiscController disc) => disc.transform.Find("KeyHint(Clone)").GetComponent<TMPro.TextMeshPro>().text;
            // Passes true so the tutorial is found even while its object is inactive. The tap
            // hints are looked up under its Canvas.
            GameObject Tap(string name) => UnityEngine.Object.FindObjectsOfType<MobileTutorial>(true).Single().transform.Find("Canvas/" + name).gameObject;

            player.RunUntil(1);
            Assert.True(ExtensionMethods.TutorialFlag);
            // Each disc carries a spawned key hint naming its arrow key.
            Assert.Equal(("Left Arrow", "Right Arrow"), (Hint(s.leftDisc), Hint(s.rightDisc)));
            Assert.Equal(Vector3.zero, s.rightDisc.transform.position);
            Assert.False(Tap("LeftTap").activeSelf);
            Assert.True(Tap("RightTap").activeSelf);
            // By 8.1 s the second part has begun: the left tap hint and the line show, and the
            // right disc has moved from the origin to x 3.
            player.RunUntil(8.1);
            Assert.True(Tap("LeftTap").activeSelf && Tap("Line").activeSelf);
            Assert.Equal(new Vector3(3, 0, 0), s.rightDisc.transform.position);
        }
    }
}
