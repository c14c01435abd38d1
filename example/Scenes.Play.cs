// The play scene (build index 2, and 4 for the editor's play-test): the song clock, two discs with
// their note clickers and spawners, score, health, the end of map and the results panel, input.
using System;
using System.IO;
using Lean.Pool;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityTemplateProjects;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Cache for SampleSong: null until the first call builds the map, then every later call
        /// returns this same instance.
        /// </summary>
        static CustomSong sample;

        /// <summary>The sample map shipped with the host, loaded once with its audio and cover.</summary>
        public static CustomSong SampleSong()
        {
            if (sample != null) return sample;
            // The map folder sits beside the running program, so the map, its audio and its cover
            // are all read from disk relative to AppContext.BaseDirectory.
            string folder = Path.Combine(AppContext.BaseDirectory, "SampleMap");
            sample = ScriptableObject.CreateInstance<CustomSong>();
            // Load runs first because the audio and thumbnail file names used on the next lines
            // are read from the loaded map.
            sample.Load(Path.Combine(folder, "Sample.song"));
            sample.clip = AudioDecoder.Decode(File.ReadAllBytes(Path.Combine(folder, sample.audioFileName)), AudioType.WAV, sample.DisplayName);
            // The 1×1 size is only a starting size: LoadImage resizes the texture to the decoded
            // image, so the sprite rect built from cover.width and cover.height afterwards spans
            // the whole picture, pivoted at its centre.
            var cover = new Texture2D(1, 1);
            cover.LoadImage(File.ReadAllBytes(Path.Combine(folder, sample.thumbnailFileName)));
            sample.Thumbnail = Sprite.Create(cover, new Rect(0, 0, cover.width, cover.height), new Vector2(0.5f, 0.5f));
            sample.PreviewColor = new Color(0.2f, 0.1f, 0.4f);
            // Note angles are calculated last, once the map data and its clip are in place.
            sample.CalculateNoteAngles();
            return sample;
        }

        /// <summary>
        /// Cache for PackSong, built from the sample map on first use and reused afterwards.
        /// </summary>
        static Song packSong;

        /// <summary>The sample map as a song of the game's own pack (not a custom map).</summary>
        public static Song PackSong()
        {
            if (packSong != null) return packSong;
            CustomSong map = SampleSong();
            // PackSong calls SampleSong, so asking for the pack song also loads the sample map,
            // audio and cover if they are not loaded yet.
            packSong = ScriptableObject.CreateInstance<Song>();
            packSong.name = map.DisplayName;
            // Reflection copies every public instance field declared for Song from the map; static
            // and const (literal) fields are skipped, since a const cannot be set. Reference
            // fields such as arrays or the clip end up shared between the two objects, not
            // duplicated. GetValue on the map only works because the map is itself a Song.
            foreach (var field in typeof(Song).GetFields())
                if (!field.IsStatic && !field.IsLiteral) field.SetValue(packSong, field.GetValue(map));
            // Set after the copy so this ID overrides whatever leaderboard ID the map carried.
            packSong.leaderboardID = 1;
            return packSong;
        }

        /// <summary>What scene 2 holds once built, for tests and other builders.</summary>
        public class PlayScene
        {
            /// <summary>
            /// BuildPlay fills time, score, health, end, endPanel, both discs and clickers and
            /// canvas; camera, events, background, breaks, breakUI and sections are not set there
            /// and stay null unless one of the builders called at its end assigns them.
            /// </summary>
            public TimeManager time;
            public ScoreManager score;
            public HealthManager health;
            public GameEnd end;
            public EndPanel endPanel;
            public DiscController leftDisc, rightDisc;
            public NoteClicker leftClicker, rightClicker;
            public Transform canvas;
            public Camera camera;
            public CustomEventHandler events;
            public BackgroundEffectsManager background;
            public BreakManager breaks;
            public GameObject breakUI;
            public SpecialSectionManager sections;
        }

        /// <summary>
        /// The most recently built play scene; PlayScene2 replaces it on every build.
        /// </summary>
        public static PlayScene Play;

        /// <summary>
        /// The normal play scene is built with playtest false; the flag only reaches GameEnd's
        /// isPlaytest.
        /// </summary>
        static void PlayScene2() => Play = BuildPlay(false);

        // parts of the play scene that other files add
        static partial void BuildPlayAchievements(PlayScene play);
        /// <summary>
        /// Partial methods without an implementing part are removed together with their calls, so
        /// BuildPlay works whether or not those parts exist.
        /// </summary>
        static partial void BuildPlaySkins(PlayScene play);

        static PlayScene BuildPlay(bool playtest)
        {
            var s = new PlayScene();
            // The MainCamera tag lets Camera.main find this camera.
            Add<Camera>("Main Camera").tag = "MainCamera";
            Add<UnityEngine.EventSystems.EventSystem>("EventSystem");

            GameObject clock = Obj("TimeManager");
            s.time = clock.AddComponent<TimeManager>();
            // This one AudioSource on the clock object is handed to TimeManager, AudioPeer and
            // SpeedMods, so timing, audio analysis and speed changes all act on the same playing
            // audio.
            var source = clock.GetComponent<AudioSource>();
            s.time.Set("source", source);
            clock.AddComponent<SongLoader>();
            // With no song queued in SongLoader, the clock falls back to the sample map as a pack
            // song, so the scene can be opened without picking a song first.
            if (SongLoader.songToLoad == null) s.time.song = PackSong();
            var peer = clock.AddComponent<AudioPeer>().Set("musicSource", source);

            s.canvas = Obj("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            // TopUI, BottomUI and AccUI are the HUD roots; GameEnd receives all three below, along
            // with both disc transforms.
            Transform top = Obj("TopUI", s.canvas).transform, bottom = Obj("BottomUI", s.canvas).transform;
            Transform accUI = Obj("AccUI", s.canvas).transform;

            // the player: two discs
            GameObject player = Obj("Player");
            player.tag = "Player";
            player.AddComponent<PlayfieldScaler>();
            // The left disc is built first, then the right; they sit at x = -3 and x = +3 under
            // the player.
            var (leftDisc, leftClicker) = BuildDisc(s, player.transform, false);
            var (rightDisc, rightClicker) = BuildDisc(s, player.transform, true);
            s.leftDisc = leftDisc; s.rightDisc = rightDisc; s.leftClicker = leftClicker; s.rightClicker = rightClicker;
            // Button and touch input get the same discs and clickers, and AutoModInput below is
            // given both input components.
            var buttons = player.AddComponent<ButtonInput>()
                .Set("leftAction", InputActionReference.Create(Action("left"))).Set("rightAction", InputActionReference.Create(Action("right")))
                .Set("leftDisc", leftDisc).Set("rightDisc", rightDisc).Set("leftClicker", leftClicker).Set("rightClicker", rightClicker);
            var touch = player.AddComponent<TouchInput>()
                .Set("leftDisc", leftDisc).Set("rightDisc", rightDisc).Set("leftClicker", leftClicker).Set("rightClicker", rightClicker);

            // score, health and the end of the map
            GameObject managers = Obj("Managers");
            // The results panel is created hidden; GameEnd, ScoreManager and the sharing controls
            // all receive this same panel.
            s.endPanel = Add<EndPanel>("EndPanel", s.canvas).Views();
            s.endPanel.gameObject.SetActive(false);
            // Menu on the results panel loads scene 1 through the transition manager.
            Button menu = MenuScene.AddButton(s.endPanel.transform, "Menu", "Menu", () => TransitionManager.instance.LoadScene(1));
            // ScoreManager must exist before BuildResultsSharing, which hands it to the share and
            // send components; the menu button is passed so it can be hidden for screenshots.
            s.score = s.canvas.gameObject.AddComponent<ScoreManager>().Set("timeManager", s.time).Set("endPanel", s.endPanel);
            BuildResultsSharing(s, menu);
            s.score.scoreText = Add<TextMeshProUGUI>("Score", top);
            s.score.comboText = Add<TextMeshProUGUI>("Combo", top);
            s.health = managers.AddComponent<HealthManager>().Set("timeManager", s.time);
            s.end = managers.AddComponent<GameEnd>().Set("timeManager", s.time).Set("scoreManager", s.score)
                .Set("disc1", leftDisc.transform).Set("disc2", rightDisc.transform).Set("bottomUI", bottom).Set("topUI", top)
                .Set("accUI", accUI).Set("endPanel", s.endPanel).Set("isPlaytest", playtest).Views();
            managers.AddComponent<AutoModInput>().Set("timeManager", s.time).Set("touchInput", touch).Set("buttonInput", buttons)
                .Set("noteClickerRight", rightClicker).Set("noteClickerLeft", leftClicker);
            managers.AddComponent<MirrorMod>().Set("leftCircle", leftDisc.transform).Set("rightCircle", rightDisc.transform);
            // The same MasterMixer resource that AddSettingsAppliers loads for volume settings.
            var mixer = (UnityEngine.Audio.AudioMixer)Resources.Load("MasterMixer");
            managers.AddComponent<SpeedMods>().Set("source", source).Set("musicMixer", mixer)
                .Set("normalSnapshot", new UnityEngine.Audio.AudioMixerSnapshot()).Set("wetSnapshot", new UnityEngine.Audio.AudioMixerSnapshot());
            // the pause panel: a fail or esc shows it (the fail text only on a fail)
            var pause = managers.AddComponent<PauseAndRestart>().Set("timeManager", s.time).Set("healthManager", s.health);
            // The pause panel holds the fail text, a percentage text and three buttons wired to
            // PauseAndRestart, and stays hidden until pause code shows it.
            RectTransform pausePanel = MenuScene.AddRect(s.canvas, "PausePanel");
            pause.Set("panel", pausePanel.gameObject).Set("failText", MenuScene.AddText(pausePanel, "Failed", "Failed").gameObject)
                .Set("percentageText", MenuScene.AddText(pausePanel, "Percentage", ""));
            MenuScene.AddButton(pausePanel, "Continue", "Continue", pause.Continue);
            MenuScene.AddButton(pausePanel, "Restart", "Restart", pause.Restart);
            MenuScene.AddButton(pausePanel, "Menu", "Menu", pause.Menu);
            pausePanel.gameObject.SetActive(false);
            // A separate action asset with a "Play" map holding only the esc action drives
            // PlayerInput here, and esc is bound to PauseAndRestart.Esc.
            var actions = ScriptableObject.CreateInstance<InputActionAsset>();
            actions.AddActionMap("Play").AddAction(Action("esc"));
            var input = managers.AddComponent<PlayerInput>();
            input.actions = actions;
            input.Bind("esc", pause.Esc);
            var stars = Add<StarSpawner>("StarSpawner", s.canvas);
            // The star prefab carries a Core child and is spawned by StarSpawner into the
            // StarPanel when GameEndSpawnStars triggers it.
            Transform star = Prefab("Star").transform;
            Prefab("Core").transform.SetParent(star);
            stars.Set("starPrefab", star).Set("starPanel", Obj("StarPanel", s.canvas, typeof(CanvasGroup)).transform).Views();
            managers.AddComponent<GameEndSpawnStars>().Set("timeManager", s.time).Set("starSpawner", stars).Views();
            // The custom event handler is added here but is not stored in s.events.
            managers.AddComponent<CustomEventHandler>().Set("timeManager", s.time).Set("audioPeer", peer)
                .Set("leftDisc", leftDisc).Set("rightDisc", rightDisc).Set("mainCanvas", s.canvas.GetComponent<Canvas>());

            // the HUD
            Add<AccuracyIndicator>("Accuracy", accUI).Set("scoreManager", s.score).Views();
            GameObject healthBar = Obj("Health", top);
            healthBar.AddComponent<ScaleToMiddleSlider>().Views();
            healthBar.AddComponent<HealthSlider>().Set("healthManager", s.health);
            Add<ProgressCircle>("Progress", top).Set("timeManager", s.time);
            var lines = Add<JudgementLines>("JudgementLines", bottom);
            Transform sections = Obj("Sections", lines.transform).transform;
            // Seven judgement sections from early to late, symmetric around Perfect, each 40×10
            // under the Sections parent.
            foreach (string section in new[] { "MissEarly", "OkEarly", "GoodEarly", "Perfect", "GoodLate", "OkLate", "MissLate" })
                ((RectTransform)Obj(section, sections, typeof(RectTransform)).transform).sizeDelta = new Vector2(40, 10);
            lines.Set("judgementLineTemplate", Obj("Line", lines.transform, typeof(RectTransform), typeof(CanvasGroup)).transform)
                .Set("judgementSectionsParent", sections).Views();
            Add<JudgementBar>("JudgementBar", bottom);
            // The partial builders and BuildPlayEvents run last so they receive a PlayScene whose
            // managers, discs and canvas are already filled in.
            BuildPlayAchievements(s);
            BuildPlaySkins(s);
            // The Volume that AddSettingsAppliers returns is not kept in the play scene.
            AddSettingsAppliers();
            BuildPlayEvents(s);
            return s;
        }

        /// <summary>The results panel's share button (Megacool), name field and Send (the leaderboard bridge, then scene 0) and rankings (its top ten).</summary>
        static void BuildResultsSharing(PlayScene s, Button menu)
        {
            // Every control here goes onto the results panel, so it shows and hides with that
            // panel.
            Transform panel = s.endPanel.transform;
            var share = Add<MegacoolScoreShare>("ScoreShare", s.canvas);
            GameObject shareButton = MenuScene.AddButton(panel, "Share", "Share score", share.ShareScore).gameObject;
            share.Set("scoreManager", s.score).Set("timeManager", s.time).Set("shareButton", shareButton)
                .Set("disableForScreenshotsGameobjects", new[] { shareButton, menu.gameObject });

            // One leaderboard bridge serves both sending the score and fetching rankings.
            var bridge = panel.gameObject.AddComponent<CoroutineLeaderboardServerBridge>();
            var send = Obj("SendScore", panel, typeof(RectTransform)).AddComponent<LeaderboardSendEntry>().Set("scoreManager", s.score).Set("leaderboard", bridge);
            // The name field is created without an end-edit handler; instead SetUsername listens
            // to onValueChanged, so the name updates on each edit.
            SettingField(send.transform, "Name", "Name", null).onValueChanged.AddListener(send.SetUsername);
            MenuScene.AddButton(send.transform, "Send", "Send", send.SendScore);
            GameObject rankings = Obj("Rankings", panel, typeof(RectTransform));
            rankings.AddComponent<LeaderBoardGetScores>().Set("rankingsText", MenuScene.AddText(rankings.transform, "Text", "")).Set("leaderboard", bridge);
        }

        /// <summary>
        /// Builds one disc with its controller, clicker, spawner and rotation manager on a single
        /// object; right selects the side, the name and the x position.
        /// </summary>
        static (DiscController, NoteClicker) BuildDisc(PlayScene s, Transform player, bool right)
        {
            GameObject disc = Obj(right ? "RightDisc" : "LeftDisc", player);
            disc.transform.localPosition = new Vector3(right ? 3 : -3, 0, 0);
            var controller = disc.AddComponent<DiscController>();
            var clicker = disc.AddComponent<NoteClicker>();
            var spawner = disc.AddComponent<NoteSpawner>();
            var rotation = disc.AddComponent<RotationManager>();

            // The cursor sits 2 units up from a rotating parent, so turning CursorRotation swings
            // it round a circle of radius 2 about the disc centre.
            GameObject cursorRotation = Obj("CursorRotation", disc.transform);
            cursorRotation.AddComponent<CursorRotator>().Set("timeManager", s.time).Set("rotationManager", rotation);
            Transform cursor = Obj("Cursor", cursorRotation.transform).transform;
            cursor.localPosition = new Vector3(0, 2, 0);

            controller.cursor = cursor;
            controller.rightDisc = right;
            // The visible ring gets DiscOffsetOverTime; a second Disc named Reflection gets a
            // DiscReflector aimed at that ring.
            var ring = Add<Disc>("Disc", disc.transform);
            ring.gameObject.AddComponent<DiscOffsetOverTime>();
            Add<Disc>("Reflection", disc.transform).gameObject.AddComponent<DiscReflector>().targetDisc = ring;
            controller.Set("clicker", clicker).Set("disc", ring).Views();
            rotation.Set("timeManager", s.time).Set("discController", controller);

            // Two miss effects: one whose root carries the ScaleTween handed to the clicker, and a
            // scaled one whose Text child carries its own ScaleTween.
            GameObject miss = Prefab("Miss", typeof(ScaleTween));
            GameObject scaledMiss = Prefab("ScaledMiss");
            scaledMiss.PrefabChild("Text", typeof(ScaleTween));
            clicker.cursor = cursor;
            clicker.Set("discController", controller).Set("songTimeManager", s.time).Set("rotationManager", rotation)
                .Set("missPrefab", miss.GetComponent<ScaleTween>()).Set("scaledMissPrefab", scaledMiss).Views();

            // Builds a note prefab whose Body sits 2 units up, matching the cursor radius; an
            // approach circle (default on) and an optional marker component are parented under the
            // body with their local positions kept.
            Transform NotePrefab(string name, Type marker = null, bool approach = true)
            {
                GameObject note = Prefab(name);
                GameObject body = note.PrefabChild("Body");
                body.transform.localPosition = new Vector3(0, 2, 0);
                if (approach) note.PrefabChild("ApproachCircle", typeof(ApproachCircle)).transform.SetParent(body.transform, false);
                if (marker != null) note.PrefabChild("Marker", marker).transform.SetParent(body.transform, false);
                return note.transform;
            }

            // The hold body prefab has one arc Disc and an end line whose Line child draws it;
            // HoldBody receives the arc array and the end line transform.
            GameObject hold = Prefab("HoldBody");
            GameObject endLine = hold.PrefabChild("EndLine");
            endLine.PrefabChild("Line", typeof(Line));
            hold.AddComponent<HoldBody>().Set("arcs", new[] { hold.PrefabChild("Arc", typeof(Disc)).GetComponent<Disc>() })
                .Set("endLineTransform", endLine.transform);
            GameObject particles = Prefab("ClickParticles", typeof(ParticleSystem));

            // Spawned notes go under a Notes child of the disc; reverse notes get a RegularPolygon
            // marker and hold ends have no approach circle.
            spawner.Set("discController", controller).Set("songTimeManager", s.time).Set("rotationManager", rotation)
                .Set("noteClicker", clicker).Set("cursorRotation", cursorRotation.transform)
                .Set("noteSpawnParent", Obj("Notes", disc.transform).transform)
                .Set("notePrefab", NotePrefab("Note")).Set("reverseNotePrefab", NotePrefab("ReverseNote", typeof(RegularPolygon)))
                .Set("holdStartPrefab", NotePrefab("HoldStart")).Set("holdBodyPrefab", hold.transform)
                .Set("holdEndPrefab", NotePrefab("HoldEnd", approach: false)).Set("chordNoteIndicator", Prefab("ChordIndicator").transform)
                .Set("noteClickParticles", particles.GetComponent<ParticleSystem>());
            // Only the controller and clicker are returned; the spawner and rotation manager
            // remain reachable only as components on the disc object.
            return (controller, clicker);
        }
    }
}
