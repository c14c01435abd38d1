// The custom maps part of the menu (scene 1): the panel of PackSelectionModeSwitcher's second mode with
// its map list, search field, details (difficulty buttons, play, edit, delete with its confirm popup),
// the info and leaderboard tabs, the create and open-folder buttons, the loader and the starter map creator.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Example
{
    public static partial class Scenes
    {
        static partial void BuildMenuCustomMaps(MenuScene menu)
        {
            var loader = Add<CustomSongsLoader>("CustomSongsLoader");
            Add<DefaultSongCreator>("DefaultSongCreator").Set("defaultSong", SampleSong());

            // the panel the mode switcher shows; it loads the maps each time it is shown
            Transform root = menu.customSongsPanel;
            root.gameObject.SetActive(false);
            var panel = root.gameObject.AddComponent<MenuCustomSongsPanel>();
            menu.customMaps = panel;
            // after a custom map is played, the main menu comes back on this mode
            menu.mainMenu.Set("packSelectionModeSwitcher", menu.packModeSwitcher);
            GameObject loading = MenuScene.AddText(root, "Loading", "Loading maps...").gameObject;

            // the list: search field and one button per map, cloned from the template
            RectTransform list = MenuScene.AddRect(root, "SongList");
            var search = Obj("Search", list, typeof(RectTransform)).AddComponent<TMP_InputField>();
            search.textComponent = MenuScene.AddText(search.transform, "Text", "");
            search.placeholder = MenuScene.AddText(search.transform, "Placeholder", "Search");
            RectTransform content = MenuScene.AddRect(Obj("Scroll", list, typeof(RectTransform), typeof(ScrollRect)).transform, "Content");
            Button template = MenuScene.AddButton(content, "MapButton", null);
            ((RectTransform)template.transform).sizeDelta = new Vector2(600, 100);
            var mapButton = template.gameObject.AddComponent<CustomMapButton>().Set("selectedHeight", 160f)
                .Set("icon", Add<Image>("Icon", template.transform)).Set("steamLogo", Add<Image>("SteamLogo", template.transform))
                .Set("mapName", MenuScene.AddText(template.transform, "Name", "")).Set("mapperName", MenuScene.AddText(template.transform, "Mapper", ""))
                .Set("bpmAndLength", MenuScene.AddText(template.transform, "BpmAndLength", ""));
            MenuScene.AddButton(list, "Create", "Create map", panel.CreateNewMap);
            MenuScene.AddButton(list, "OpenFolder", "Open folder", list.gameObject.AddComponent<SongFolderButton>().Open);

            // the details of the selected map: info and leaderboard tabs, play, edit, delete
            var view = Obj("Details", root, typeof(RectTransform)).AddComponent<CustomSongsViewPanel>();
            RectTransform unselected = MenuScene.AddRect(view.transform, "Unselected"), selected = MenuScene.AddRect(view.transform, "Selected");
            MenuScene.AddText(unselected, "Hint", "Select a map");
            // the difficulty buttons stay out of the info tab (they pick the difficulty of the leaderboard tab too)
            RectTransform difficulties = MenuScene.AddRect(selected, "Difficulties"), info = MenuScene.AddRect(selected, "Info");
            var difficultyButtons = new Button[4];
            for (int i = 0; i < 4; i++) difficultyButtons[i] = MenuScene.AddButton(difficulties, "Difficulty" + (i + 1), "");
            difficulties.gameObject.SetActive(false);
            Button play = MenuScene.AddButton(selected, "Play", "Play", panel.PlaySelectedSong);
            view.Set("selectedGameObject", selected.gameObject).Set("unselectedGameObject", unselected.gameObject)
                .Set("displayName", MenuScene.AddText(info, "Title", "")).Set("artistAndMapper", MenuScene.AddText(info, "ArtistAndMapper", ""))
                .Set("length", MenuScene.AddText(info, "Length", "")).Set("bpm", MenuScene.AddText(info, "Bpm", ""))
                .Set("difficultiesGameObject", difficulties.gameObject).Set("difficultyButtons", difficultyButtons)
                .Set("difficultyName", MenuScene.AddText(info, "DifficultyName", "")).Set("noteCount", MenuScene.AddText(info, "NoteCount", ""))
                .Set("noteDensity", MenuScene.AddText(info, "NoteDensity", "")).Set("playButton", play).Views();
            MenuScene.AddButton(selected, "Edit", "Edit", panel.EditSelectedSong);
            MenuScene.AddButton(selected, "Delete", "Delete", panel.DeleteSelectedSongPopup);

            RectTransform leaderboards = MenuScene.AddRect(selected, "Leaderboards");
            leaderboards.gameObject.SetActive(false);
            var scores = new MenuScoreDisplay[6];
            for (int i = 0; i < scores.Length; i++) scores[i] = ScoreDisplay(leaderboards, "Score" + (i + 1));
            leaderboards.gameObject.AddComponent<CustomSongsLeaderboardsPanel>().Set("customSongsPanel", panel).Set("songPanel", view)
                .Set("difficultyNameText", MenuScene.AddText(leaderboards, "Difficulty", "")).Set("localScoreDisplays", scores).Views();

            RectTransform tabs = MenuScene.AddRect(selected, "Tabs");
            var group = tabs.gameObject.AddComponent<ToggleGroup>();
            void Tab(string label, bool on, UnityEngine.Events.UnityAction<bool> show)
            {
                GameObject go = Obj(label + "Tab", tabs, typeof(RectTransform), typeof(Image));
                var toggle = go.AddComponent<Toggle>();
                MenuScene.AddText(go.transform, "Label", label);
                toggle.SetIsOnWithoutNotify(on);
                toggle.group = group;
                var hover = go.AddComponent<ScaleOnHoverButton>().Set("clickScaleTween", go.AddComponent<ScaleTween>());
                var tab = go.AddComponent<CustomSongsMenuToggle>().Set("toggle", toggle).Set("scaleOnHover", hover).Set("move", new Vector2(0, 10));
                toggle.onValueChanged.AddListener(tab.Toggle);
                toggle.onValueChanged.AddListener(show);
            }
            Tab("Info", true, on => panel.EnableInfoPanel(on));
            Tab("Leaderboards", false, on => panel.EnableLeaderboardsPanel(on));

            // delete asks first
            GameObject popup = Obj("DeletePopup", root, typeof(RectTransform));
            MenuScene.AddText(popup.transform, "Text", "Delete this map? This cannot be undone.");
            Button confirm = MenuScene.AddButton(popup.transform, "Confirm", "Delete");
            MenuScene.AddButton(popup.transform, "Cancel", "Cancel", () => popup.SetActive(false));
            popup.SetActive(false);

            // the settings builder sets settingsCanvas to the settings panel; until then a closed one
            GameObject settings = Obj("SettingsClosed", root);
            settings.SetActive(false);
            panel.Set("loadingObject", loading).Set("songList", list.gameObject).Set("settingsCanvas", settings)
                .Set("songsLoader", loader).Set("musicPlayer", menu.playlist).Set("mapButtonTemplate", mapButton).Set("songPanel", view)
                .Set("deletePrompt", popup.AddComponent<SkinPurchasePopup>().Set("confirmButton", confirm)).Set("searchField", search)
                .Set("infoPanel", info.gameObject).Set("leaderboardsPanel", leaderboards.gameObject);
        }
    }
}
