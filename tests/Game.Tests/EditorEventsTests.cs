/*
 * Tests for the editor's special events panel and its workshop upload, driven through the engine's
 * UI one frame at a time with EngineLoop so each press takes effect before the next check. Open
 * reuses EditorTests.Open and then switches to the events tab. NewEvent adds an event, picks its
 * type and returns that type's editor. Results are checked against the map reread from disk with
 * EditorTests.Reload, against the workshop's items.json under persistentDataPath, and against
 * WorkshopSongSend.errors.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Example;
using Newtonsoft.Json.Linq;
using SFB;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another; EditorTests uses "engine" too,
    /// because both drive the same static engine and scenes.
    /// </summary>
    [Collection("engine")]
    public class EditorEventsTests : System.IDisposable
    {
        static Scenes.EditorScene E => Scenes.Editor;

        /// <summary>
        /// xUnit disposes the instance after each test, so clearing the static map stops one test's
        /// map from being picked up by a later scene load.
        /// </summary>
        public void Dispose() => EditorMapLoader.customMapToLoad = null;

        /// <summary>Opens the editor on that map (the starter map, in a fresh run, when null) in its special events mode.</summary>
        static void Open(CustomSong map = null)
        {
            EditorTests.Open(map: map);
            // The tab press opens the special events panel, and the 0.1 s run lets the scene
            // update before Panel is searched.
            E.customEventsTab.Press();
            EngineLoop.Run(0.1f);
        }

        static Transform Panel => E.customEvents.transform;
        /// <summary>
        /// One frame after the press lets the button's handlers show their effect before the caller
        /// looks at the UI again.
        /// </summary>
        static void Click(Transform root, string path) { root.Find(path).GetComponent<Button>().Press(); EngineLoop.Step(EngineLoop.FrameTime); }
        /// <summary>
        /// Each event type has its own editor under EventDescription, named by its display name
        /// without spaces, as NewEvent passes it.
        /// </summary>
        static Transform Editor(string name) => Panel.Find("EventDescription/" + name);
        static string Prompt => E.canvas.Find("SavePrompt").GetComponent<TMP_Text>().text;

        /// <summary>Adds an event and chooses its type by the dropdown's display name.</summary>
        static Transform NewEvent(string type)
        {
            Click(Panel, "NewEvent");
            var dropdown = Panel.Find("EventDescription/Type").GetComponent<TMP_Dropdown>();
            // The option is found by its visible text, so callers name types as the dropdown shows
            // them, for example "Hidden Notes".
            dropdown.Choose(dropdown.options.FindIndex(o => o.text == type));
            EngineLoop.Step(EngineLoop.FrameTime);
            // "Hidden Notes" becomes "HiddenNotes", the name of that type's editor object.
            return Editor(type.Replace(" ", ""));
        }

        [Fact]
        public void AnEventEditedInItsPanelIsSavedAndLoadedBackWithItsValues()
        {
            Open();
            Transform flash = NewEvent("Flash");
            // Each trigger takes the editor's current time, which is why the test snaps to 2 s and
            // then 3 s before the two Add presses.
            E.editor.SnapToTime(2);
            Click(flash, "Triggers/Add");
            E.editor.SnapToTime(3);
            Click(flash, "Triggers/Add");
            flash.Find("Opacity").GetComponent<Slider>().value = 0.3f;
            Transform fadeout = NewEvent("Fadeout");
            // The section starts at the current time, 3 s from the last snap, and spans 16 beats,
            // as the end time checked below shows.
            Click(fadeout, "Sections/Add");
            fadeout.Find("Sections/Section(Clone)/FlashDuration").GetComponent<Slider>().value = 2;
            E.editor.SaveSongButton();
            Assert.Equal("Saved", Prompt);

            // Reload reads the .song file, so the checks below cover what was written to disk and
            // not only the editor's memory.
            CustomSong saved = EditorTests.Reload();
            var flashEvent = Assert.IsType<FlashEvent>(saved.customEvents[0]);
            Assert.Equal(new[] { 2f, 3f }, flashEvent.flashes.Select(f => f.time));
            Assert.Equal(0.3f, flashEvent.flashOpacity);
            var fade = Assert.IsType<FadeoutEvent>(saved.customEvents[1]).fadeouts.Single();
            Assert.Equal((3f, 3 + 16 * E.editor.TimePerBeat, 2f), (fade.startTime, fade.endTime, fade.flashDuration));

            // reopened, the list shows them and the panel their values
            Open(saved);
            // The list keeps the order in which the events were added.
            Assert.Equal(new[] { "Flash", "Fadeout" }, E.customEvents.CustomEvents.Select(e => e.eventName.text));
            E.customEvents.CustomEvents[0].editButton.Press();
            EngineLoop.Step(EngineLoop.FrameTime);
            Assert.Equal(0.3f, Editor("Flash").Find("Opacity").GetComponent<Slider>().value);
            Assert.Equal(2, Editor("Flash").GetComponentsInChildren<CustomEventTimeTrigger>().Length);
        }

        [Fact]
        public void SaveRefusesAnEmptyEventAndASecondRotationEvent()
        {
            Open();
            NewEvent("Hidden Notes");
            E.editor.SaveSongButton();
            // A Hidden Notes event with no sections blocks the save.
            Assert.Contains("Hidden Notes needs at least one section", Prompt);

            // a filled event of the same type passes though the panel last showed an empty one, later removed
            Click(NewEvent("Hidden Notes"), "Sections/Add");
            NewEvent("Hidden Notes");
            // Find returns the first row, the empty event from the first step. The last row is the
            // empty one just added, so after both removals only the filled event remains. Each
            // removal waits for the popup's Confirm.
            Click(Panel, "Events/Event(Clone)/Remove");
            Click(Panel, "RemovePopup/Confirm");
            E.customEvents.CustomEvents.Last().removeButton.Press();
            Click(Panel, "RemovePopup/Confirm");
            Assert.Single(E.customEvents.CustomEvents);
            E.editor.SaveSongButton();
            Assert.Equal("Saved", Prompt);

            NewEvent("Change Size");
            E.editor.SaveSongButton();
            Assert.Contains("Change size event needs at least one trigger", Prompt);
            Click(Editor("ChangeSize"), "Triggers/Add");
            NewEvent("Rotation Changes");
            NewEvent("Rotation Changes");
            E.editor.SaveSongButton();
            // The colour tags are stripped so that only the message text is compared.
            Assert.Equal("There can be only one Rotation Speed Changes Event.", Prompt.Replace("<color=red>", "").Replace("</color>", ""));
            // The refused saves leave the file as the last successful save wrote it, holding only
            // the Hidden Notes event.
            Assert.Single(EditorTests.Reload().customEvents);
        }

        static JArray Items() => JArray.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Workshop", "items.json")));

        static void Publish(string description)
        {
            E.canvas.Find("Tabs/WorkshopTab").GetComponent<Button>().Press();
            EngineLoop.Run(0.2f);
            Transform form = E.workshop.transform.Find("Upload");
            var field = form.Find("Description").GetComponent<TMP_InputField>();
            field.text = description;
            // The queued path answers the file browser, so ChoosePreview takes the map folder's
            // thumb.png without opening a dialog.
            StandaloneFileBrowser.NextPaths = new System.Collections.Generic.List<string> { Path.Combine(((CustomSong)E.editor.song).folderPath, "thumb.png") };
            Click(form, "ChoosePreview");
            EngineLoop.Run(0.1f);
            form.Find("Tags/Hard").GetComponent<Toggle>().isOn = true;
            Click(form, "Publish");
            // The loop allows up to 100 frames for the upload to finish. If it doesn't, the
            // assertion on the result text fails.
            for (int i = 0; i < 100 && !E.workshop.transform.Find("Finished").gameObject.activeSelf; i++) EngineLoop.Step(EngineLoop.FrameTime);
            Assert.StartsWith("<b>Upload complete!</b>", E.workshop.transform.Find("Finished/Result").GetComponent<TMP_Text>().text);
            // Going back to the main mode lets a second Publish press the workshop tab again.
            E.modes.ChangeToMain();
        }

        [Fact]
        public void PublishingCreatesTheItemThenUpdatesIt()
        {
            Open();
            Publish("First");
            JObject item = (JObject)Items().Single();
            ulong id = (ulong)item["id"];
            Assert.Equal(("Metronome - Sample", "First", "Hard"), ((string)item["title"], (string)item["description"], (string)item["tags"]));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Workshop", id.ToString(), "Sample.song")));
            // The item's id is written into the map's file. A second Publish therefore updates
            // that item, as the single item with the same id shows.
            Assert.Equal(id, EditorTests.Reload().steamFileID);

            Publish("Second");
            item = (JObject)Items().Single();
            Assert.Equal((id, "Second"), ((ulong)item["id"], (string)item["description"]));
        }

        [Fact]
        public void AFailedUpdateKeepsThePublishedItem()
        {
            Open();
            string folder = ((CustomSong)E.editor.song).folderPath;
            // One item is owned by the local user and the other has no owner given. Both use the
            // map folder as their content.
            PublishedFileId_t own = SteamUGC.AddItem("Mine", folder, owner: SteamUser.LocalSteamID), other = SteamUGC.AddItem("Theirs", folder);
            // 17 tags of 64 characters overflow the tag list; another user's item refuses the submission
            foreach (var (id, tags) in new[] { (own, Enumerable.Repeat(new string('t', 64), 17).ToArray()), (other, new string[0]) })
            {
                // Passing the item's id makes UploadItem update that item rather than create a new
                // one.
                E.editor.StartCoroutine(WorkshopSongSend.UploadItem("Title", folder, Path.Combine(folder, "thumb.png"), "", tags, null, id));
                EngineLoop.Run(0.2f);
            }
            // Neither failed update removes an item or adds one.
            Assert.Equal(2, Items().Count);
            Assert.Equal(new[] { WorkshopSongSend.Error.UpdateItemFailed }, WorkshopSongSend.errors);
        }

        [Fact]
        public void AMissingTitleIsRefused()
        {
            Open();
            string folder = ((CustomSong)E.editor.song).folderPath;
            IEnumerator upload = WorkshopSongSend.UploadItem("", folder, Path.Combine(folder, "thumb.png"), "", new string[0]);
            E.editor.StartCoroutine(upload);
            EngineLoop.Run(0.2f);
            Assert.Equal(new[] { WorkshopSongSend.Error.LevelNameNullOrEmpty }, WorkshopSongSend.errors);
            // The empty title is refused before the item list file is written.
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "Workshop", "items.json")));
        }
    }
}
