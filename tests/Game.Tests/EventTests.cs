using System;
using System.Collections.Generic;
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
        static readonly Color Red = new Color(1, 0, 0, 1), Blue = new Color(0, 0, 1, 1);

        static SongEvent Colour(float ms, Color color, bool oneShot) => new SongEvent
        {
            time = ms, colorChange = true,
            colorChangeEvent = new BackgroundColorChange { color = color, oneShot = oneShot, transitionTime = 0.1f, holdDuration = 0.5f, transitionBackTime = 0.2f },
        };

        static SongEvent Particles(float ms, string name) => new SongEvent
        {
            time = ms, particles = true, particlesEvent = new TimedParticles { duration = 1, particles = ParticlesLoader.GetParticles(name + "Particles") },
        };

        static T Event<T>(Action<T> set) where T : CustomSongEvent
        {
            T e = ScriptableObject.CreateInstance<T>();
            set(e);
            return e;
        }

        /// <summary>
        /// The sample map with a gap of 6 s (5.5 s to 11.5 s), a one-shot and a plain colour, particles, a special
        /// section (12 s to 14 s) and one special event of each type; saved with CustomSong.Save into the data folder.
        /// </summary>
        public static CustomSong SaveEventsMap(bool withStars = true)
        {
            var map = ScriptableObject.CreateInstance<CustomSong>();
            map.Load(Path.Combine(AppContext.BaseDirectory, "SampleMap", "Sample.song"));
            map.DisplayName = "Events";
            map.songFileName = "Events.song";
            map.rightDiscNotes = map.rightDiscNotes.Where(n => n.timeInSec <= 5.5f || n.timeInSec >= 11.5f).ToArray();
            map.leftDiscNotes = map.leftDiscNotes.Where(n => n.timeInSec <= 5.5f || n.timeInSec >= 11.5f).ToArray();
            map.songEvents = new[] { Colour(1000, Red, true), Particles(2000, "Stars"), Colour(3000, Blue, false),
                new SongEvent { time = 12000, specialSection = true }, Particles(14000, "Beams") };
            map.CalculateNoteAngles();
            map.CalculateSpecialSectionTimings();
            map.CreateBreaks();

            var refSong = ScriptableObject.CreateInstance<Song>();
            refSong.rightDiscNotes = map.rightDiscNotes;
            refSong.leftDiscNotes = map.leftDiscNotes;
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.green, 0), new GradientColorKey(Color.magenta, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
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
            if (withStars) events.Add(ScriptableObject.CreateInstance<StarsBackgroundEvent>());
            map.SpecialEvents = events.Select(e => e.ToJson()).ToArray();
            map.ResetLastSavePath();
            map.Save();
            foreach (string file in new[] { "audio.wav", "thumb.png" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "SampleMap", file), Path.Combine(map.folderPath, file), true);
            return map;
        }

        static CustomSong LoadBack(CustomSong saved)
        {
            var map = ScriptableObject.CreateInstance<CustomSong>();
            map.Load(saved.FilePath);
            map.clip = Example.Scenes.SampleSong().clip;
            map.CalculateNoteAngles();
            return map;
        }

        [Fact]
        public void Probe()
        {
            Engine.Start();
            var ps = ParticlesLoader.GetParticles("StarsParticles");
            var pf = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("StarsParticles").Result;
            Console.WriteLine($"PF: {pf.name} {pf == null} {pf.GetComponent<ParticleSystem>() == null} {Environment.StackTrace.Length}");
            Console.WriteLine($"PS: {(object)ps == null} {ps == null} {((object)ps)?.GetType()} {Newtonsoft.Json.JsonConvert.SerializeObject(Particles(2000, "Stars"), Song.SongSerializerSettings())}");
            CustomSong map = LoadBack(SaveEventsMap(false));
            foreach (var s in map.SpecialEvents) Console.WriteLine(s);
            SongLoader.songToLoad = map;
            try
            {
                using var player = new Player();
                var s = player.Scene;
                for (float t = 0.5f; t < 20; t += 0.25f)
                {
                    player.RunUntil(t);
                    var overlays = UnityEngine.Object.FindObjectsOfType<CanvasGroup>().Where(g => g.name.StartsWith("Template_")).Select(g => $"{g.name}={g.alpha:0.00}");
                    Transform pl = s.leftClicker.GetComponentInParent<TouchInput>().transform;
                    var mat = (Material)UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<object>("Template_AnaglyphMaterial").Result;
                    var band = UnityEngine.Object.FindObjectsOfType<Shapes.Rectangle>().FirstOrDefault();
                    var hidden = UnityEngine.Object.FindObjectsOfType<HiddenNoteBehaviour>().Select(h => h.GetComponentInChildren<Shapes.Disc>().Color.a.ToString("0.0"));
                    Console.WriteLine($"pl={pl.localScale} str={mat.GetFloat(Shader.PropertyToID("_Strength")):0.000} band={band?.Color.a:0.00} hidden={string.Join(",", hidden)} merge={s.leftDisc.transform.localScale}");
                    Console.WriteLine($"t={player.SongTime:0.00} cam={s.camera.backgroundColor} L={s.leftDisc.transform.parent.localScale} R={s.rightDisc.transform.parent.localScale} player={s.leftDisc.transform.root.localScale} {string.Join(" ", overlays)} break={s.breakUI.activeSelf} size={s.sections.maxSizeMultiplier} blit={Blit.disableBlit} end={s.endPanel.gameObject.activeInHierarchy}");
                }
            }
            finally { SongLoader.songToLoad = null; }
        }
    }
}
