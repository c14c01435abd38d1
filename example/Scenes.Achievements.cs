// Achievements: the run's set of achievement assets (one of each kind), the AchievementManager of the
// play and menu scenes with its popup and the Steam sync, the menu's achievements list (a row per
// achievement, with its claim button) and the credits screen.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Cache of the run's achievement assets; it stays null until Achievements() first builds
        /// it.
        /// </summary>
        static Achievement[] achievements;

        /// <summary>The run's achievement assets, made once (again after an engine reset), as the project's assets are.</summary>
        public static Achievement[] Achievements()
        {
            // The cached set is reused only while every asset is still alive. A destroyed
            // UnityEngine.Object converts to false, so once the engine has destroyed the assets a
            // fresh set of nine is made and cached. The same happens before the first build, when
            // the field is null.
            if (achievements != null && achievements.All(a => a)) return achievements;
            // Each call makes its own 1×1 texture and sprite with the pivot at the centre, so an
            // asset's achieved and unachieved icons are separate objects.
            Sprite Icon() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            // Creates one asset and fills its common fields, and the asset's name becomes the id.
            // The scene argument defaults to 2 and matters only for the type check a few lines
            // down.
            T Make<T>(string id, string name, string description, int stars, int scene = 2) where T : Achievement
            {
                T a = ScriptableObject.CreateInstance<T>();
                a.name = id;
                a.displayName = name;
                a.description = description;
                a.starReward = stars;
                a.achievedIcon = Icon();
                a.unachievedIcon = Icon();
                // Only assets whose type derives from CustomEventAchievement take a scene index;
                // for any other type the scene argument is ignored.
                if (a is CustomEventAchievement custom) custom.sceneIndex = scene;
                return a;
            }

            // a full combo on any map, Auto and No-Fail not allowed (the entry's defaults)
            var fullCombo = Make<MapCompletionAchievement>("FullCombo", "Full Combo", "Finish any map with a full combo.", 10);
            // The completion entry type is nested and non-public, so it is reached by reflection.
            // Passing true to Activator.CreateInstance lets it use a non-public constructor.
            Type entryType = typeof(MapCompletionAchievement).GetNestedType("MapCompletion", BindingFlags.NonPublic);
            object anyMap = Activator.CreateInstance(entryType, true).Set("anyMap", true).Set("requireCombo", true).Set("comboToAchieve", 1f);
            // Array.CreateInstance gives a one-element array whose element type is the nested
            // entry type rather than object; it holds the single any-map entry.
            Array entries = Array.CreateInstance(entryType, 1);
            entries.SetValue(anyMap, 0);
            fullCombo.Set("mapsToAchieve", entries);
            // The completion type is a non-public nested enum, so its value is built from its
            // underlying number with Enum.ToObject.
            fullCombo.Set("completionType", Enum.ToObject(typeof(MapCompletionAchievement).GetNestedType("CompletionType", BindingFlags.NonPublic), 1));

            // The cache field is assigned only after every asset in the initializer has been made,
            // so a failure part way through leaves the field as it was.
            achievements = new Achievement[]
            {
                fullCombo,
                Make<GetStarsOnOneMapAchievement>("AllStars", "All Stars", "Get all five stars on one map.", 5).Set("minStars", 5),
                Make<ModCountAchievement>("ModMadness", "Mod Madness", "Finish a map with four or more mods on.", 5).Set("minCount", 4),
                Make<MinGraphicsPassAchievement>("Potato", "Potato Mode", "Finish a map with every effect turned off.", 3),
                Make<FailAtPercentAchievement>("SoClose", "So Close", "Fail a map at 90% or later.", 3).Set("minCompletionPercent", 90f),
                Make<WinAfterFailsAchievement>("Persistence", "Persistence", "Finish a map after failing it three times.", 5).Set("minFailCount", 3),
                Make<AllRightAchievement>("AllRight", "All Right", "Finish a map pressing only the right disc.", 10),
                Make<ViewCreditsAchievement>("Credits", "Thank You", "Open the credits.", 1, scene: 1),
                Make<UnlockSkinAchievement>("NewLook", "New Look", "Buy a skin in the shop.", 3, scene: 1),
            };
            return achievements;
        }

        /// <summary>The scene's AchievementManager (and its Steam sync) with the popup under the canvas.</summary>
        public static AchievementManager BuildAchievementManager(Transform canvas)
        {
            // The Steam sync and the manager sit on one object, and the sync is handed the manager
            // only after both components exist.
            GameObject managerObject = Obj("Achievements");
            var steam = managerObject.AddComponent<SteamAchievementsManager>();
            var manager = managerObject.AddComponent<AchievementManager>();
            steam.Set("achievementManager", manager);

            GameObject popup = Obj("AchievementPopup", canvas, typeof(RectTransform), typeof(CanvasGroup));
            MenuScene.AddText(popup.transform, "Title", "Achievement unlocked");
            // 4410 samples at 44100 Hz on one channel gives a 0.1 s clip for the popup sound.
            var sfx = new AudioSfx().Set("clip", AudioClip.Create("AchievementSfx", 4410, 1, 44100, false));
            // Every manager built here gets the same cached array from Achievements(), which is
            // rebuilt only after its assets have been destroyed.
            manager.allAchievements = Achievements();
            manager.Set("tutorial", TutorialSong()).Set("achievementPanel", popup.GetComponent<CanvasGroup>())
                .Set("achievementText", MenuScene.AddText(popup.transform, "Name", ""))
                .Set("achievementIcon", Obj("Icon", popup.transform, typeof(RectTransform)).AddComponent<Image>())
                .Set("achievementParticles", Add<ParticleSystem>("AchievementParticles"))
                .Set("alphaFadeoutTween", new AutoTween { time = 0.5f, type = LeanTweenType.easeInQuad })
                .Set("achievementPopupSfx", sfx);
            return manager;
        }

        /// <summary>
        /// The play scene gets only the manager and its popup; the list and the credits are built
        /// for the menu alone.
        /// </summary>
        static partial void BuildPlayAchievements(PlayScene play) => BuildAchievementManager(play.canvas);

        static partial void BuildMenuAchievements(MenuScene menu)
        {
            AchievementManager manager = BuildAchievementManager(menu.canvas);

            // the achievements list: a row per achievement, cloned from the template row
            GameObject panel = MenuScene.AddRect(menu.canvas, "AchievementsPanel").gameObject;
            MenuScene.AddText(panel.transform, "Title", "Achievements");
            RectTransform list = MenuScene.AddRect(panel.transform, "List");
            // This template row is never shown itself; the spawner wired below receives it as
            // panelTemplate.
            GameObject row = MenuScene.AddRect(list, "Row").gameObject;
            var rowPanel = row.AddComponent<AchievementMenuPanel>();
            Button claim = MenuScene.AddButton(row.transform, "Claim", "Claim");
            // A persistent listener is serialized with the button, unlike one added with
            // AddListener. A clone of the row therefore keeps the call, with the reference inside
            // the row remapped to the clone's own panel.
            claim.onClick.AddPersistentListener(new UnityAction(rowPanel.ClaimStars));
            var stars = Add<StarSpawner>("StarSpawner", panel.transform);
            // The star template gets a Core child before it is handed to the StarSpawner.
            Transform star = Prefab("Star").transform;
            Prefab("Core").transform.SetParent(star);
            stars.Set("starPrefab", star).Set("starPanel", Obj("StarPanel", panel.transform, typeof(CanvasGroup)).transform).Views();
            rowPanel.Set("starSpawner", stars)
                .Set("icon", Obj("Icon", row.transform, typeof(RectTransform)).AddComponent<Image>())
                .Set("displayName", MenuScene.AddText(row.transform, "Name", ""))
                .Set("description", MenuScene.AddText(row.transform, "Description", ""))
                .Set("claimButton", claim)
                .Set("checkmark", Obj("Checkmark", row.transform, typeof(RectTransform)));
            panel.AddComponent<AchievementMenuPanelSpawner>().Set("achievementManager", manager).Set("panelTemplate", rowPanel);
            MenuScene.AddButton(panel.transform, "Back", "Back", () => panel.SetActive(false));
            // The panel starts hidden. Back hides it, the title's Achievements button shows it,
            // and it is also registered with AddEscClosable.
            panel.SetActive(false);
            menu.AddEscClosable(panel);
            menu.AddTitleButton("Achievements", "Achievements", () => panel.SetActive(true));

            // the credits: opened from the title, scrolling by itself
            GameObject credits = MenuScene.AddRect(menu.canvas, "Credits").gameObject;
            // The scroll view's content is its own child rect, and the credit lines are texts
            // under it.
            var scroll = Obj("Scroll", credits.transform, typeof(RectTransform)).AddComponent<ScrollRect>();
            RectTransform content = MenuScene.AddRect(scroll.transform, "Content");
            scroll.content = content;
            foreach (string line in new[] { "Design and code: the game's team", "Music: the pack's artists", "Thanks for playing!" })
                MenuScene.AddText(content, "Line", line);
            // Credits gets the scroll rect and an auto-scroll speed of 5.
            credits.AddComponent<Credits>().Set("creditsScrollRect", scroll).Set("autoScrollSpeed", 5f);
            MenuScene.AddButton(credits.transform, "Back", "Back", () => credits.SetActive(false));
            // Hidden from the start; it opens the same way as the achievements panel, from its
            // title button.
            credits.SetActive(false);
            menu.AddEscClosable(credits);
            menu.AddTitleButton("Credits", "Credits", () => credits.SetActive(true));
        }
    }
}
