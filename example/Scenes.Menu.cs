// The menu scene (build index 1): title, pack and song selection, mods, the music player, stars,
// leaderboards, feedback and the quit popup. Later parts of the menu (custom maps, achievements,
// settings, shop) plug in through the partial-method hooks called at the end of MenuScene1.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>What scene 1 holds once built: what the later parts of the menu need.</summary>
        public class MenuScene
        {
            /// <summary>The menu canvas (root of all menu UI).</summary>
            public Transform canvas;
            public MainMenu mainMenu;
            /// <summary>The menu music player (the playlist) and the MenuMusicPlayer under it.</summary>
            public MenuPlaylistPlayer playlist;
            public MenuMusicPlayer music;
            /// <summary>The menu's TimeManager, if any (null: the menu has none).</summary>
            public TimeManager time;
            public EventSystem eventSystem;
            /// <summary>The screens the main menu moves between.</summary>
            public RectTransform title, packSelection, songSelection, shop;
            public PackSelectionModeSwitcher packModeSwitcher;
            public MapPackCarousel packs;
            public SongSelectionCarousel songs;
            public ModsPanel mods;
            public MainMenuBackgroundColorChanger background;
            public MenuStarPanel stars;
            /// <summary>The quit / purchase popup the main menu uses.</summary>
            public SkinPurchasePopup popup;
            /// <summary>The custom maps panel (built by BuildMenuCustomMaps).</summary>
            public MenuCustomSongsPanel customMaps;

            /// <summary>The custom maps panel of the pack selection (filled by the custom maps part).</summary>
            public Transform customSongsPanel;
            /// <summary>The game's own pack (the sample map).</summary>
            public MapPack pack;
            public MenuSongLeaderboardDisplay leaderboard;
            public Camera camera;
            public AudioSource musicSource;
            public AudioPeer audioPeer;
            /// <summary>The menu's input ("Menu" map: esc, mods); add actions with input.actions.FindActionMap("Menu").AddAction(Action(name)) and input.Bind.</summary>
            public PlayerInput input;
            public EscFunctions esc;
            public GameObject feedbackPanel;

            /// <summary>A button revealed with the title's buttons (Play, Shop, ...), calling onClick.</summary>
            public Button AddTitleButton(string name, string label, UnityAction onClick)
            {
                // Looks up the "Buttons" child that BuildTitle creates, so call this only after
                // BuildTitle has run, as the hooks after BuildMenuCore do.
                Button button = AddButton(title.Find("Buttons"), name, label, onClick);
                button.gameObject.AddComponent<ScaleTween>();
                // Starts hidden, like the buttons BuildTitle makes.
                button.gameObject.SetActive(false);
                // Reads the main menu's buttons array and writes back a new one with this button's
                // ScaleTween last; with the four from BuildTitle, it becomes the fifth entry,
                // after Quit.
                var buttons = mainMenu.Get<ScaleTween[]>("buttons");
                mainMenu.Set("buttons", buttons.Append(button.GetComponent<ScaleTween>()).ToArray());
                return button;
            }

            /// <summary>A panel that the esc key closes when open (settings, feedback, ...).</summary>
            public void AddEscClosable(GameObject panel)
            {
                // Does the same read, append and write as AddTitleButton, but on the esc handler's
                // list, which BuildMenuCore starts with the feedback panel and the popup; passing
                // the same panel twice adds it twice.
                var panels = esc.Get<GameObject[]>("opennableCanvases");
                esc.Set("opennableCanvases", panels.Append(panel).ToArray());
            }

            /// <summary>
            /// The cast holds because the object is given a RectTransform, which Unity then uses as
            /// its transform.
            /// </summary>
            public static RectTransform AddRect(Transform parent, string name) => (RectTransform)Obj(name, parent, typeof(RectTransform)).transform;

            /// <summary>
            /// Returns a TextMeshProUGUI on a new RectTransform object, already holding its text;
            /// an empty string gives a blank text for the components that fill it later.
            /// </summary>
            public static TextMeshProUGUI AddText(Transform parent, string name, string text)
            {
                var t = Obj(name, parent, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                t.text = text;
                return t;
            }

            /// <summary>A button with a label (none when null) whose click calls the handlers in order.</summary>
            public static Button AddButton(Transform parent, string name, string label, params UnityAction[] onClick)
            {
                // The Image gives the button a graphic that can receive its clicks.
                GameObject go = Obj(name, parent, typeof(RectTransform), typeof(Image));
                var button = go.AddComponent<Button>();
                go.AddComponent<ButtonSfx>();
                // A null label leaves no Label child, as for the music player's toggle handle and
                // the current pack cover.
                if (label != null) AddText(go.transform, "Label", label);
                // Handlers are added in argument order and run in that order; for example, the
                // current pack button selects the pack before moving to song selection.
                foreach (UnityAction a in onClick) button.onClick.AddListener(a);
                return button;
            }
        }

        /// <summary>
        /// Set at the start of MenuScene1, before any of its fields is filled, and replaced by a
        /// new MenuScene on each build of scene 1.
        /// </summary>
        public static MenuScene Menu;

        /// <summary>
        /// By the language's rule for partial methods, a hook that no other part implements is a
        /// call that does nothing.
        /// </summary>
        static partial void BuildMenuCustomMaps(MenuScene menu);
        static partial void BuildMenuAchievements(MenuScene menu);
        static partial void BuildMenuSettings(MenuScene menu);
        static partial void BuildMenuShop(MenuScene menu);

        /// <summary>
        /// Builds scene 1: a fresh MenuScene, published in Menu, is filled by the core and then
        /// passed to each hook in turn.
        /// </summary>
        static void MenuScene1()
        {
            var menu = new MenuScene();
            Menu = menu;
            // The core runs first because the hooks read what it fills in, such as canvas, esc,
            // input, mainMenu and customSongsPanel.
            BuildMenuCore(menu);
            BuildMenuCustomMaps(menu);
            BuildMenuAchievements(menu);
            BuildMenuSettings(menu);
            BuildMenuShop(menu);
        }

        /// <summary>
        /// Fills every MenuScene field except time, which stays null, and customMaps, which is left
        /// to BuildMenuCustomMaps; the steps run so that each Set receives objects that already
        /// exist, apart from the late links noted below.
        /// </summary>
        static void BuildMenuCore(MenuScene m)
        {
            // Makes the scene changer when the menu is the first scene loaded; otherwise the
            // existing one is returned.
            TransitionManagerIfMissing();
            m.camera = Add<Camera>("Main Camera");
            m.camera.tag = "MainCamera";
            m.camera.backgroundColor = new Color(0.1f, 0.1f, 0.15f);
            m.background = m.camera.gameObject.AddComponent<MainMenuBackgroundColorChanger>().Set("colorChangeTime", 0.5f);
            m.eventSystem = Add<EventSystem>("EventSystem");

            // the game's own pack: the sample map
            Song song = PackSong();
            m.pack = ScriptableObject.CreateInstance<MapPack>();
            m.pack.name = m.pack.displayName = "Main Pack";
            m.pack.previewImage = song.Thumbnail;
            m.pack.backgroundColor = new Color(0.3f, 0.15f, 0.35f);
            // TutorialSong caches its Song, so each build of the menu reuses the same tutorial
            // copy instead of copying the clip again.
            m.pack.songs = new[] { song, TutorialSong() };

            // the music: the playlist of every pack's songs, starting with the first song
            GameObject musicObject = Obj("MenuMusic");
            // One AudioSource serves both the music player and the AudioPeer, and it starts with
            // the first song's clip.
            m.musicSource = musicObject.AddComponent<AudioSource>();
            m.musicSource.clip = song.clip;
            m.music = musicObject.AddComponent<MenuMusicPlayer>().Set("src", m.musicSource);
            // packCarousel is set later, once BuildPackSelection has made the carousel.
            m.playlist = musicObject.AddComponent<MenuPlaylistPlayer>().Set("firstSong", song).Set("musicPlayer", m.music)
                .Set("bgColorChanger", m.background);
            m.audioPeer = musicObject.AddComponent<AudioPeer>().Set("musicSource", m.musicSource);

            m.canvas = Obj("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            m.title = MenuScene.AddRect(m.canvas, "Title");
            m.packSelection = MenuScene.AddRect(m.canvas, "PackSelection");
            m.songSelection = MenuScene.AddRect(m.canvas, "SongSelection");
            m.shop = MenuScene.AddRect(m.canvas, "Shop");
            var transition = Obj("Transition", m.canvas, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            GameObject popupObject = Obj("Popup", m.canvas, typeof(RectTransform));
            MenuScene.AddText(popupObject.transform, "Text", "Are you sure?");
            Button confirm = MenuScene.AddButton(popupObject.transform, "Confirm", "Yes");
            // Cancel only hides the popup; Confirm gets no listener here and goes to the popup
            // component as confirmButton.
            MenuScene.AddButton(popupObject.transform, "Cancel", "No", () => popupObject.SetActive(false));
            m.popup = popupObject.AddComponent<SkinPurchasePopup>().Set("confirmButton", confirm);
            // The popup starts inactive; its Cancel button returns it to that state.
            popupObject.SetActive(false);

            var mainMenu = Add<MainMenu>("MainMenu");
            m.mainMenu = mainMenu;
            // Screen moves take 0.5 s with easeOutQuad; the transition group gets a 0.5 s
            // AutoTween, like the one in scene 0.
            mainMenu.Set("titleRectTransform", m.title).Set("musicPlayer", m.playlist).Set("titleMoveType", LeanTweenType.easeOutQuad)
                .Set("packSelectionRectTransform", m.packSelection).Set("songSelectionRectTransform", m.songSelection)
                .Set("screenMoveTime", 0.5f).Set("screenMoveType", LeanTweenType.easeOutQuad).Set("shopRectTransform", m.shop)
                .Set("backgroundColor", m.background).Set("transition", transition).Set("transitionTween", new AutoTween { time = 0.5f })
                .Set("popup", m.popup);

            // Order matters: BuildPackSelection sets m.packs, which BuildSongSelection and the
            // next lines use, and BuildSongSelection sets m.mods, which the input binding at the
            // end needs.
            BuildTitle(m);
            BuildPackSelection(m);
            BuildSongSelection(m);
            MenuScene.AddButton(m.shop, "Back", "Back", mainMenu.GoBack);
            m.playlist.Set("packCarousel", m.packs);

            // the music player panel
            RectTransform player = MenuScene.AddRect(m.canvas, "MusicPlayer");
            // The panel is 400 by 100; its Handle holds the labelless toggle button made below.
            player.sizeDelta = new Vector2(400, 100);
            RectTransform handle = MenuScene.AddRect(player, "Handle");
            var controls = Obj("Controls", player, typeof(RectTransform)).AddComponent<ScaleTween>();
            MenuScene.AddButton(controls.transform, "Previous", "<<", m.playlist.PlayPrevious);
            MenuScene.AddButton(controls.transform, "Pause", "||", m.playlist.Pause);
            MenuScene.AddButton(controls.transform, "Play", ">", m.playlist.Play);
            MenuScene.AddButton(controls.transform, "Next", ">>", m.playlist.PlayNext);
            MenuScene.AddButton(controls.transform, "Random", "?", () => m.playlist.PlayRandom());
            var playerUI = player.gameObject.AddComponent<MenuPlaylistPlayerUI>().Set("playlistPlayer", m.playlist).Set("handle", handle)
                .Set("controlButtons", controls).Set("nowPlayingText", MenuScene.AddText(player, "NowPlaying", ""));
            MenuScene.AddButton(handle, "Toggle", null, playerUI.TogglePanel);

            // feedback, links, line visualizer, cursor, fps
            m.feedbackPanel = Obj("Feedback", m.canvas, typeof(RectTransform));
            MenuScene.AddText(m.feedbackPanel.transform, "Title", "Send feedback");
            // The feedback field takes several lines, with Enter adding a newline rather than
            // submitting.
            var feedbackField = Obj("Text", m.feedbackPanel.transform, typeof(RectTransform)).AddComponent<TMP_InputField>();
            feedbackField.lineType = TMP_InputField.LineType.MultiLineNewline;
            var bugReport = Obj("BugReport", m.feedbackPanel.transform, typeof(RectTransform)).AddComponent<Toggle>();
            MenuScene.AddText(bugReport.transform, "Label", "Bug report");
            var feedback = m.feedbackPanel.AddComponent<FeedbackPrompt>().Set("inputField", feedbackField).Set("bugReportToggle", bugReport);
            // Send runs the prompt's Send first and only then hides the panel.
            MenuScene.AddButton(m.feedbackPanel.transform, "Send", "Send", feedback.Send, () => m.feedbackPanel.SetActive(false));
            MenuScene.AddButton(m.feedbackPanel.transform, "Close", "Close", () => m.feedbackPanel.SetActive(false));
            // Hidden at start; the title's Feedback button shows it, and the Send and Close
            // buttons hide it.
            m.feedbackPanel.SetActive(false);
            var links = Add<WebLinkButton>("Links", m.canvas);
            // The links holder opens a fixed address when its one button is clicked.
            MenuScene.AddButton(links.transform, "Discord", "Discord", () => links.OpenURL("https://discord.com/"));

            var colors = new Gradient();
            // Both gradients stay fully opaque, with alpha 1 at each end; the colours run from
            // cyan to magenta normally and from white to yellow when clicked.
            colors.SetKeys(new[] { new GradientColorKey(Color.cyan, 0), new GradientColorKey(Color.magenta, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            var clicked = new Gradient();
            clicked.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.yellow, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Add<LineVisualizer>("LineVisualizer").Set("audioPeer", m.audioPeer).Set("mainMenu", mainMenu).Set("thickness", 0.1f)
                .Set("colorGradient", colors).Set("colorGradientClicked", clicked).Set("fadeOutTime", 0.3f).Set("fadeInTime", 0.3f);
            Add<CustomCursor>("Cursor", m.canvas);
            Add<FpsCounter>("Fps", m.canvas).Views();

            // input: esc goes back (or closes an open panel), mods opens the mods panel; none during a transition
            GameObject inputObject = Obj("Input");
            // The esc list starts with the feedback panel and the popup; AddEscClosable adds more.
            m.esc = inputObject.AddComponent<EscFunctions>().Set("opennableCanvases", new[] { m.feedbackPanel, popupObject });
            var noSettingsOpen = new UnityEvent();
            noSettingsOpen.AddListener(mainMenu.GoBack);
            m.esc.Set("eventWithNoSettingsOpen", noSettingsOpen);
            // The input asset is made at runtime with one map, Menu, holding two actions, esc and
            // mods.
            var actions = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap map = actions.AddActionMap("Menu");
            map.AddAction(Action("esc"));
            map.AddAction(Action("mods"));
            m.input = inputObject.AddComponent<PlayerInput>();
            m.input.actions = actions;
            m.input.Bind("esc", m.esc.Esc);
            // m.mods exists here only because BuildSongSelection has already run.
            m.input.Bind("mods", m.mods.ToggleButton);
            // Given the PlayerInput that carries both bindings.
            inputObject.AddComponent<DisableInputOnTransition>().Set("input", m.input);
        }

        static void BuildTitle(MenuScene m)
        {
            MainMenu mainMenu = m.mainMenu;
            MenuScene.AddButton(m.title, "TitleButton", "Click to start", mainMenu.ClickTitleButton);
            RectTransform buttonsParent = MenuScene.AddRect(m.title, "Buttons");
            // Each title button starts hidden and is handed back as its ScaleTween; the array
            // order Play, Shop, Feedback, Quit is the order the main menu gets, and AddTitleButton
            // appends after it.
            ScaleTween TitleButton(string name, UnityAction onClick)
            {
                Button b = MenuScene.AddButton(buttonsParent, name, name, onClick);
                b.gameObject.SetActive(false);
                return b.gameObject.AddComponent<ScaleTween>();
            }
            mainMenu.Set("buttons", new[]
            {
                TitleButton("Play", mainMenu.GoToPackSelection),
                TitleButton("Shop", mainMenu.GoToShop),
                TitleButton("Feedback", () => m.feedbackPanel.SetActive(true)),
                TitleButton("Quit", mainMenu.QuitPopup),
            });

            // the title logo, shown while the title screen is
            GameObject titleCanvas = Obj("TitleCanvas", null, typeof(RectTransform), typeof(Canvas));
            GameObject logo = Obj("Logo", titleCanvas.transform, typeof(RectTransform), typeof(CanvasGroup));
            logo.AddComponent<CanvasGroupFadeTween>();
            MenuScene.AddText(logo.transform, "Text", "Two Discs");
            // The logo canvas is a separate root object that starts inactive; the toggler on the
            // title screen is given it.
            titleCanvas.SetActive(false);
            m.title.gameObject.AddComponent<MenuTitleCanvasToggler>().Set("titleCanvas", titleCanvas);
        }

        static void BuildPackSelection(MenuScene m)
        {
            MainMenu mainMenu = m.mainMenu;
            RectTransform packsPanel = MenuScene.AddRect(m.packSelection, "Packs");
            // Left empty here; the custom maps part fills it.
            m.customSongsPanel = MenuScene.AddRect(m.packSelection, "CustomSongs");
            // The switcher lives on the pack selection screen and moves between the two panels
            // made here through the two mode buttons.
            m.packModeSwitcher = m.packSelection.gameObject.AddComponent<PackSelectionModeSwitcher>();
            Button packMode = MenuScene.AddButton(m.packSelection, "PackMode", "Packs", m.packModeSwitcher.GoToPackSelect);
            Button customMode = MenuScene.AddButton(m.packSelection, "CustomMode", "Custom maps", m.packModeSwitcher.GoToCustomSongs);
            // The scales given are 1 for the selected state and 0.8 in x and y for the unselected
            // one.
            m.packModeSwitcher.Set("selectedScale", Vector3.one).Set("unselectedScale", new Vector3(0.8f, 0.8f, 1))
                .Set("packSelectionPanel", packsPanel).Set("customSongsPanel", m.customSongsPanel)
                .Set("packSelectButton", packMode).Set("customSongsButton", customMode);
            MenuScene.AddButton(m.packSelection, "Back", "Back", mainMenu.GoBack);

            m.packs = packsPanel.gameObject.AddComponent<MapPackCarousel>();
            // Has no label, since its Image serves as the current pack's cover; a click selects
            // the pack and then moves to song selection.
            Button current = MenuScene.AddButton(packsPanel, "CurrentPack", null, m.packs.SelectPack, mainMenu.GoToSongSelection);
            Button next = MenuScene.AddButton(packsPanel, "NextPack", ">", m.packs.Next);
            Button previous = MenuScene.AddButton(packsPanel, "PreviousPack", "<", m.packs.Previous);
            var packName = MenuScene.AddText(packsPanel, "PackName", "");
            packName.gameObject.AddComponent<ScaleTween>();
            // The main pack comes first, then the second; only the current pack button gets a
            // ScaleTween.
            m.packs.Set("packs", new[] { m.pack, SecondPack() }).Set("currentPack", current).Set("nextPack", next).Set("previousPack", previous)
                .Set("currentPackCover", current.GetComponent<Image>()).Set("nextPackCover", next.GetComponent<Image>())
                .Set("previousPackCover", previous.GetComponent<Image>()).Set("bottomText", packName)
                .Set("scaleTweenParents", new[] { current.gameObject.AddComponent<ScaleTween>() });
        }

        /// <summary>
        /// Filled by the first SecondPack call and reused after that, so the song copies and their
        /// clips are made once per run, while each call makes a new MapPack.
        /// </summary>
        static Song[] secondPackSongs;

        /// <summary>A second pack: the sample map again under other names, each song with its own clip.</summary>
        static MapPack SecondPack()
        {
            var pack = ScriptableObject.CreateInstance<MapPack>();
            pack.name = pack.displayName = "Second Pack";
            pack.previewImage = PackSong().Thumbnail;
            pack.backgroundColor = new Color(0.1f, 0.3f, 0.3f);
            // Each copy gets its own copy of the clip; their leaderboard IDs are 2 and 3, while
            // the tutorial's is 0.
            pack.songs = secondPackSongs ??= new[] { SongCopy(PackSong(), "Reprise", 2), SongCopy(PackSong(), "Encore", 3) };
            return pack;
        }

        /// <summary>
        /// Builds the song screen: the leaderboard object first, then the song carousel and its
        /// links, the stars and the mods panel; the leaderboard's contents are filled by
        /// BuildLeaderboard once the carousel exists.
        /// </summary>
        static void BuildSongSelection(MenuScene m)
        {
            MainMenu mainMenu = m.mainMenu;
            Transform s = m.songSelection;
            MenuScene.AddButton(s, "Back", "Back", mainMenu.GoBack);

            // the leaderboards come first (object and component), so they hear the carousel's first song change
            GameObject board = Obj("Leaderboard", s, typeof(RectTransform));
            m.leaderboard = board.AddComponent<MenuSongLeaderboardDisplay>();
            GameObject carousel = Obj("Song", s, typeof(RectTransform));
            m.songs = carousel.AddComponent<SongSelectionCarousel>();
            m.songs.pack = m.pack;
            m.packs.Set("songSelectionCarousel", m.songs);
            var thumbnail = Obj("Thumbnail", carousel.transform, typeof(RectTransform), typeof(Image));
            var texts = Obj("Info", carousel.transform, typeof(RectTransform));
            Button next = MenuScene.AddButton(carousel.transform, "Next", ">", m.songs.Next);
            Button previous = MenuScene.AddButton(carousel.transform, "Previous", "<", m.songs.Previous);
            Button play = MenuScene.AddButton(carousel.transform, "Play", "Play", m.songs.PlaySelectedMap);
            // The carousel gets five blank texts, the thumbnail and its ScaleTween, the music and
            // colour links, the pack carousel and an empty Locked object.
            m.songs.Set("title", MenuScene.AddText(texts.transform, "Title", "")).Set("artist", MenuScene.AddText(texts.transform, "Artist", ""))
                .Set("difficulty", MenuScene.AddText(texts.transform, "Difficulty", "")).Set("noteCount", MenuScene.AddText(texts.transform, "NoteCount", ""))
                .Set("length", MenuScene.AddText(texts.transform, "Length", "")).Set("thumbnail", thumbnail.GetComponent<Image>())
                .Set("next", next).Set("previous", previous).Set("thumbnailScaleTween", thumbnail.AddComponent<ScaleTween>())
                .Set("textScaleTween", texts.AddComponent<ScaleTween>()).Set("musicPlayer", m.playlist).Set("backgroundColorChanger", m.background)
                .Set("mapPackCarousel", m.packs).Set("playButton", play).Set("lockedGameobject", Obj("Locked", carousel.transform));
            var swipe = carousel.AddComponent<SwipeGest>();
            // A swipe left moves to the next song and a swipe right to the previous one, the same
            // as the arrow buttons.
            swipe.onSwipeLeft.AddListener(m.songs.Next);
            swipe.onSwipeRight.AddListener(m.songs.Previous);
            // Needs m.songs and m.leaderboard, both set above.
            BuildLeaderboard(m, board);

            // stars
            GameObject starPanel = Obj("Stars", s, typeof(RectTransform));
            // Range(1, 5) gives five descriptions, Star1 to Star5.
            m.stars = starPanel.AddComponent<MenuStarPanel>().Set("songSelection", m.songs)
                .Set("starCounter", MenuScene.AddText(starPanel.transform, "Count", ""))
                .Set("starDescriptions", Enumerable.Range(1, 5).Select(i => MenuScene.AddText(starPanel.transform, "Star" + i, "")).ToArray())
                .Set("comboText", MenuScene.AddText(starPanel.transform, "Combo", ""));

            // mods: the button with the active mod count, the panel of toggles
            GameObject modsPanel = Obj("Mods", m.canvas, typeof(RectTransform));
            // The panel hangs under the menu canvas, not under the song selection screen, and is
            // hidden at the end of this method.
            m.mods = modsPanel.AddComponent<ModsPanel>();
            // The mods button sits on the song screen while the panel it toggles lies elsewhere;
            // its ModsCounter child is given the blank count text.
            Button modsButton = MenuScene.AddButton(s, "ModsButton", "Mods", m.mods.TogglePanel);
            Add<ModsCounter>("Count", modsButton.transform).Set("modCountText", MenuScene.AddText(modsButton.transform, "CountText", ""));
            var description = MenuScene.AddRect(modsPanel.transform, "Description").gameObject;
            string[] labels = { "Auto", "No-Fail", "Drowsy", "Rapid", "No-Hold", "Easy", "Rough", "Reflection" };
            // labels[(int)mod] assumes every ModName value lies between 0 and 7 and that its place
            // matches this list: value 2 shows "Drowsy", and a value of 8 or more would throw
            // IndexOutOfRangeException.
            var toggles = ((ModToggle.ModName[])Enum.GetValues(typeof(ModToggle.ModName))).Select(mod =>
            {
                GameObject go = Obj(mod.ToString(), modsPanel.transform, typeof(RectTransform), typeof(Image));
                var toggle = go.AddComponent<Toggle>();
                MenuScene.AddText(go.transform, "Label", labels[(int)mod]);
                var modToggle = go.AddComponent<ModToggle>().Set("modName", mod).Set("icon", go.GetComponent<Image>())
                    .Set("onColor", Color.white).Set("offColor", Color.gray).Set("modsPanel", m.mods);
                toggle.onValueChanged.AddListener(modToggle.ToggleMod);
                // The transforms, in enum order, become the panel's modToggles.
                return go.transform;
            }).ToArray();
            m.mods.Set("menu", mainMenu).Set("scoreMultText", MenuScene.AddText(modsPanel.transform, "ScoreMultiplier", ""))
                .Set("modToggles", toggles).Set("descriptionPanel", description)
                .Set("descriptionText", MenuScene.AddText(description.transform, "Text", ""));
            modsPanel.SetActive(false);
        }

        /// <summary>
        /// Builds the leaderboard's two tabs: Global, with a friends-only toggle, a personal best,
        /// a placeholder for no score and a scroll list; and Local, with fixed rows. Needs
        /// m.leaderboard and m.songs.
        /// </summary>
        static void BuildLeaderboard(MenuScene m, GameObject board)
        {
            GameObject global = Obj("Global", board.transform, typeof(RectTransform));
            GameObject local = Obj("Local", board.transform, typeof(RectTransform));
            Button showGlobal = MenuScene.AddButton(board.transform, "ShowGlobal", "Global", () => m.leaderboard.ShowScores(true));
            Button showLocal = MenuScene.AddButton(board.transform, "ShowLocal", "Local", () => m.leaderboard.ShowScores(false));
            var friends = Obj("FriendsOnly", global.transform, typeof(RectTransform)).AddComponent<Toggle>();
            MenuScene.AddText(friends.transform, "Label", "Friends only");
            // Each change of the toggle goes to SetFriendsOnly with its new value.
            friends.onValueChanged.AddListener(m.leaderboard.SetFriendsOnly);
            GameObject set = Obj("PersonalBest", global.transform, typeof(RectTransform));
            GameObject unset = Obj("NoPersonalBest", global.transform, typeof(RectTransform));
            MenuScene.AddText(unset.transform, "Text", "No score set yet");
            var scroll = Obj("Scores", global.transform, typeof(RectTransform)).AddComponent<ScrollRect>();

            // The global row is a prefab template that the leaderboard gets together with the
            // scroll view's transform as parent, while the five local rows are scene objects built
            // by ScoreDisplay.
            GameObject template = Prefab("GlobalScore", typeof(RectTransform));
            Transform main = template.PrefabChild("Main", typeof(RectTransform)).transform, meta = template.PrefabChild("Metadata", typeof(RectTransform)).transform;
            TextMeshProUGUI PrefabText(Transform parent, string name)
            {
                GameObject go = Prefab(name, typeof(RectTransform), typeof(TextMeshProUGUI));
                // Each text is its own prefab, moved under the template's Main or Metadata part;
                // false keeps its local position, rotation and scale.
                go.transform.SetParent(parent, false);
                return go.GetComponent<TextMeshProUGUI>();
            }
            template.AddComponent<MenuScoreDisplay>().Set("mainPanel", main).Set("metadataPanel", meta)
                .Set("nameText", PrefabText(main, "Name")).Set("scoreText", PrefabText(main, "Score")).Set("comboAndAccText", PrefabText(main, "ComboAcc"))
                .Set("dateText", PrefabText(meta, "Date")).Set("modsText", PrefabText(meta, "Mods"));

            // Range(1, 5) makes the rows Score1 to Score5 under Local.
            m.leaderboard.Set("songSelection", m.songs).Set("globalScores", global).Set("localScores", local)
                .Set("showGlobalButton", showGlobal.gameObject).Set("showLocalButton", showLocal.gameObject)
                .Set("pbDisplay", ScoreDisplay(set.transform, "Score")).Set("setScoreGameobject", set).Set("unsetScoreGameObject", unset)
                .Set("localScoreDisplays", Enumerable.Range(1, 5).Select(i => ScoreDisplay(local.transform, "Score" + i)).ToArray())
                .Set("globalScoreTemplate", template.GetComponent<MenuScoreDisplay>()).Set("globalScoresParent", scroll.transform)
                .Set("globalScoresScrollView", scroll).Set("friendsOnlyToggle", friends);
        }

        /// <summary>
        /// Builds in the scene the same layout as the GlobalScore template, with name, score and
        /// combo texts under Main and date and mods texts under Metadata, so one MenuScoreDisplay
        /// fits both.
        /// </summary>
        static MenuScoreDisplay ScoreDisplay(Transform parent, string name)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform));
            Transform main = Obj("Main", go.transform, typeof(RectTransform)).transform, meta = Obj("Metadata", go.transform, typeof(RectTransform)).transform;
            return go.AddComponent<MenuScoreDisplay>().Set("mainPanel", main).Set("metadataPanel", meta)
                .Set("nameText", MenuScene.AddText(main, "Name", "")).Set("scoreText", MenuScene.AddText(main, "Score", ""))
                .Set("comboAndAccText", MenuScene.AddText(main, "ComboAcc", "")).Set("dateText", MenuScene.AddText(meta, "Date", ""))
                .Set("modsText", MenuScene.AddText(meta, "Mods", ""));
        }
    }
}
