// The menu scene (build index 1): title, pack and song selection, mods, the music player, stars,
// leaderboards; later parts (custom maps, achievements, settings, shop) plug in through the
// partial-method hooks called at the end of BuildMenu.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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
            /// <summary>The menu's TimeManager, if any (null when the scene has none).</summary>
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
        }

        public static MenuScene Menu;

        static partial void BuildMenuCustomMaps(MenuScene menu);
        static partial void BuildMenuAchievements(MenuScene menu);
        static partial void BuildMenuSettings(MenuScene menu);
        static partial void BuildMenuShop(MenuScene menu);

        static void MenuScene1()
        {
            var menu = new MenuScene();
            Menu = menu;
            BuildMenuCore(menu);
            BuildMenuCustomMaps(menu);
            BuildMenuAchievements(menu);
            BuildMenuSettings(menu);
            BuildMenuShop(menu);
        }

        static void BuildMenuCore(MenuScene menu)
        {
        }
    }
}
