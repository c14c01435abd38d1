// The map events of the play scene (scene 2): background colours and particles, breaks, special sections
// and what the special events (CustomSongEvent) find in the scene; the blank templates those events load
// by address; the tutorial map (a song of the game's own with its TutorialEvent).
using System;
using System.Linq;
using System.Reflection;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildPlayEvents(PlayScene s)
        {
            GameObject managers = s.health.gameObject;
            s.events = managers.GetComponent<CustomEventHandler>();
            s.camera = UnityEngine.Object.FindObjectsOfType<Camera>().First(c => c.CompareTag("MainCamera"));
            var peer = s.time.GetComponent<AudioPeer>();
            s.background = managers.AddComponent<BackgroundEffectsManager>().Set("timeManager", s.time);

            // the break indicator, shown during a long gap between notes
            s.breakUI = Obj("Break", s.canvas, typeof(RectTransform), typeof(CanvasGroup));
            Add<TextMeshProUGUI>("Text", s.breakUI.transform).text = "Break";
            s.breakUI.SetActive(false);
            s.breaks = managers.AddComponent<BreakManager>().Set("timeManager", s.time).Set("breakUI", s.breakUI)
                .Set("breakGroup", s.breakUI.GetComponent<CanvasGroup>());

            // special sections: the playfield pulses, vignette, post-processing and particles
            var vignette = Add<ScaleToBeat>("Vignette", s.camera.transform);
            vignette.timeManager = s.time;
            vignette.audioPeer = peer;
            vignette.scaleMinMax = new Vector2(1, 1.05f);
            var volume = Add<Volume>("SectionPostProcessing");
            volume.weight = 0;
            volume.gameObject.SetActive(false);
            s.sections = managers.AddComponent<SpecialSectionManager>().Set("timeManager", s.time).Set("audioPeer", peer)
                .Set("leftSpawner", s.leftDisc.GetComponent<NoteSpawner>()).Set("rightSpawner", s.rightDisc.GetComponent<NoteSpawner>())
                .Set("player", s.leftDisc.transform.parent).Set("vignette", vignette).Set("postProcessing", volume)
                .Set("clickParticles", Prefab("SectionClickParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>())
                .Set("ambientParticles", Add<ParticleSystem>("AmbientParticles"));

            // what special events look for: the combo's panel, each disc's symbol, the notes' shapes, the background pattern
            Transform comboText = s.score.comboText.transform;
            if (!(comboText.parent is RectTransform))
                comboText.SetParent(Obj("ComboPanel", comboText.parent, typeof(RectTransform)).transform, false);
            foreach (DiscController disc in new[] { s.leftDisc, s.rightDisc })
            {
                if (disc.transform.Find("DiscSymbol") == null) Obj("DiscSymbol", disc.transform);
                var spawner = disc.GetComponent<NoteSpawner>();
                foreach (string prefab in new[] { "notePrefab", "reverseNotePrefab", "holdStartPrefab", "holdEndPrefab" })
                {
                    Transform body = spawner.Get<Transform>(prefab).Find("Body");
                    if (body.GetComponent<ShapeRenderer>() == null) body.gameObject.AddComponent<Disc>();
                }
            }
            if (UnityEngine.Object.FindObjectOfType<PlayerBgPatternSkin>() == null)
                Obj("BackgroundPattern", null, typeof(SpriteRenderer)).AddComponent<PlayerBgPatternSkin>()
                    .Set("skinSlot", PlayerSkin.SkinSlot.BackgroundPattern).Set("timeManager", s.time).Set("audioPeer", peer);
        }

        /// <summary>The templates that special events load by address: blank prefabs with the components their code uses.</summary>
        static void RegisterEventTemplates()
        {
            foreach (string key in new[] { "Template_FlashCanvas", "Template_FadeoutCanvas" })
            {
                GameObject overlay = Prefab(key, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
                overlay.PrefabChild("Image", typeof(RectTransform), typeof(Image));
                Addressables.Register(key, overlay);
            }
            Addressables.Register("Template_Anaglyph", Prefab("Template_Anaglyph", typeof(AnaglyphToBeat)));
            Addressables.Register("Template_AnaglyphMaterial", new Material((Shader)null) { name = "Anaglyph" });

            GameObject bands = Prefab("Template_BandVisualizers");
            for (int i = 0; i < 8; i++)
            {
                GameObject bar = bands.PrefabChild("Band" + i, typeof(Rectangle), typeof(ScaleToBeat));
                bar.transform.localPosition = new Vector3(i - 3.5f, -4, 0);
                bar.GetComponent<Rectangle>().Color = new Color(1, 1, 1, 0.5f);
                bar.GetComponent<ScaleToBeat>().Set("band", i).scaleMinMax = new Vector2(0.2f, 2);
            }
            Addressables.Register("Template_BandVisualizers", bands);
        }

        static Song tutorialSong;

        /// <summary>
        /// The tutorial: the sample map as a song of the game's own, the right disc alone until the
        /// cutscene (8 s), then both, with its TutorialEvent and the prefabs that event spawns.
        /// </summary>
        public static Song TutorialSong()
        {
            if (tutorialSong != null) return tutorialSong;
            Song pack = PackSong();
            tutorialSong = SongCopy(pack, "Tutorial", 0);
            const float cutscene = 8;
            // the left notes after the cutscene, less the end of a hold that started before it
            tutorialSong.leftDiscNotes = pack.leftDiscNotes.SkipWhile(n => n.timeInSec <= cutscene || n.type == NoteType.HoldEnd).ToArray();

            GameObject cutsceneGroup = Prefab("TutorialCutscene", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
            cutsceneGroup.GetComponent<CanvasGroup>().alpha = 0;
            cutsceneGroup.PrefabChild("Flash", typeof(RectTransform), typeof(Image));
            GameObject keyHint = Prefab("KeyHint", typeof(TextMeshPro));

            GameObject mobile = Prefab("MobileTutorial");
            GameObject canvas = mobile.PrefabChild("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject line = canvas.PrefabChild("Line", typeof(RectTransform), typeof(Image));
            CanvasGroup Tap(string name, float x, out TextMeshProUGUI text)
            {
                GameObject tap = canvas.PrefabChild(name, typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
                ((RectTransform)tap.transform).anchoredPosition = new Vector2(x, -300);
                tap.GetComponent<CanvasGroup>().alpha = 0.3f;
                text = tap.PrefabChild("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                return tap.GetComponent<CanvasGroup>();
            }
            CanvasGroup leftTap = Tap("LeftTap", -400, out TextMeshProUGUI leftText), rightTap = Tap("RightTap", 400, out TextMeshProUGUI rightText);
            var mobileTutorial = mobile.AddComponent<MobileTutorial>().Set("line", line).Set("leftTap", leftTap).Set("rightTap", rightTap)
                .Set("leftText", leftText).Set("rightText", rightText).Set("clickScale", new Vector3(1.2f, 1.2f, 1));

            var tutorial = ScriptableObject.CreateInstance<TutorialEvent>();
            tutorial.name = "TutorialEvent";
            tutorial.Set("cutsceneGroupPrefab", cutsceneGroup.GetComponent<CanvasGroup>()).Set("buttonText", keyHint.GetComponent<TextMeshPro>())
                .Set("mobileTutorial", mobileTutorial).Set("leftInput", InputActionReference.Create(KeyAction("left", "<Keyboard>/leftArrow")))
                .Set("rightInput", InputActionReference.Create(KeyAction("right", "<Keyboard>/rightArrow")))
                .Set("cutsceneTime", cutscene).Set("fadeOutTime", 1f).Set("fadeOutType", LeanTweenType.easeOutQuad);
            tutorialSong.customEvents = new CustomSongEvent[] { tutorial };
            return tutorialSong;
        }

        /// <summary>A copy of a song of the game's own under another name, with its own clip (a copy of the samples).</summary>
        static Song SongCopy(Song song, string name, int leaderboardID)
        {
            Song copy = UnityEngine.Object.Instantiate(song);
            copy.name = copy.DisplayName = name;
            copy.leaderboardID = leaderboardID;
            var samples = new float[song.clip.samples * song.clip.channels];
            song.clip.GetData(samples, 0);
            copy.clip = AudioClip.Create(name, song.clip.samples, song.clip.channels, song.clip.frequency, false);
            copy.clip.SetData(samples, 0);
            return copy;
        }

        /// <summary>The input action of that name, bound to a key when it has no binding yet (its display string is shown).</summary>
        static InputAction KeyAction(string name, string key)
        {
            InputAction action = Action(name);
            if (action.bindings.Count == 0) action.AddBinding(key);
            return action;
        }
    }
}
