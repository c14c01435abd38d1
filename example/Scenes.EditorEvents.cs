// The map editor's special events mode (scene 3): the events list, the type dropdown with one template per
// event type and its editor panel (sections or trigger times and values), the info box; and the Workshop
// mode: the upload panel with its title, description, tags, preview image and progress bar.
using System;
using System.Collections.Generic;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Scenes.MenuScene;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>Event types as the dropdown lists them: display name, template, description.</summary>
        static readonly (string name, Type type, string description)[] EditorEventTypes =
        {
            ("Anaglyph", typeof(AnaglyphSpawnerEvent), "Splits the picture into red and blue copies to the beat during its sections."),
            ("Audio Bands", typeof(AudioVisualizerEvent), "Shows bars that move with the music during its sections."),
            ("Background Gradient", typeof(BackgroundColorSineWaveEvent), "Waves the background between two colours during its sections."),
            ("Change Size", typeof(ChangeSpecialSectionSizeEvent), "Changes the size of the special section from each trigger on."),
            ("Fadeout", typeof(FadeoutEvent), "Darkens the screen during its sections, with a flash at the end."),
            ("Flash", typeof(FlashEvent), "Flashes the screen in a colour at each trigger."),
            ("Hidden Notes", typeof(HiddenNotesEvent), "Notes fade out before reaching the cursor during its sections."),
            ("Merge Circles", typeof(MergeCirclesEvent), "Moves both discs together between its start and end."),
            ("Rotation Changes", typeof(RotationChangeEvent), "Changes the rotation speed of the discs at each trigger."),
            ("Scale Circles", typeof(ScaleCirclesEvent), "Pulses the left or right disc at each trigger."),
        };

        /// <summary>
        /// Both panels are added to s.canvas and are wired to s.editor, s.timeline and s.modes, so
        /// those members must be set before this runs. The events panel fills s.customEvents and
        /// the Workshop panel fills s.workshop.
        /// </summary>
        static partial void BuildEditorCustomEvents(EditorScene s)
        {
            BuildEditorEventsPanel(s);
            BuildEditorWorkshopPanel(s);
        }

        static void BuildEditorEventsPanel(EditorScene s)
        {
            Transform panel = AddRect(s.canvas, "CustomEvents");
            var events = panel.gameObject.AddComponent<EditorCustomEvents>();
            s.customEvents = events;
            // The panel's game object is stored as the only entry under "customEventsObjects" in
            // the mode manager.
            s.modes.Set("customEventsObjects", new[] { panel.gameObject });

            // the list: one row per event (the template row is cloned)
            Transform list = AddRect(panel, "Events");
            // This row is fully built here, with its name text, Edit and Remove buttons and a
            // hidden selection rectangle. It is then deactivated and handed to the component as
            // listEventTemplate at the end of the method.
            GameObject row = AddRect(list, "Event").gameObject;
            var listEvent = row.AddComponent<EditorCustomListEvent>();
            listEvent.eventName = AddText(row.transform, "Name", "New event");
            listEvent.editButton = AddButton(row.transform, "Edit", "Edit");
            listEvent.removeButton = AddButton(row.transform, "Remove", "Remove");
            // The selection rectangle starts hidden. It is stored through Set by field name rather
            // than by assignment like the other row parts.
            var selection = Add<Rectangle>("Selection", row.transform);
            selection.gameObject.SetActive(false);
            listEvent.Set("selectionRectangle", selection);
            row.SetActive(false);
            // The New event button calls NewEventButton on the component created above.
            AddButton(panel, "NewEvent", "New event", events.NewEventButton);

            // This text is shown when no event is chosen. The description object holds the type
            // dropdown and every type's editor panel.
            GameObject defaultDescription = AddText(panel, "DefaultDescription", "Add a special event or choose one to edit it").gameObject;
            Transform description = AddRect(panel, "EventDescription");
            // The dropdown gets an empty option list and no listener here. The type names live
            // only in the displayName of each customEventTypes entry.
            var type = SettingDropdown(description, "Type", "Type", new List<string>(), null);
            // The help button sits on the panel rather than inside the description object. It
            // calls ToggleInfoBox, and the info text starts empty.
            Button help = AddButton(panel, "Help", "?", events.ToggleInfoBox);
            GameObject infoBox = AddRect(panel, "InfoBox").gameObject;
            var infoText = AddText(infoBox.transform, "Text", "");

            // The confirmation popup starts hidden. Cancel only hides it. Confirm gets no listener
            // here and is passed as confirmButton to the SkinPurchasePopup added at the end.
            GameObject popup = AddRect(panel, "RemovePopup").gameObject;
            AddText(popup.transform, "Text", "Remove this event?");
            var confirm = AddButton(popup.transform, "Confirm", "Remove");
            AddButton(popup.transform, "Cancel", "Cancel", () => popup.SetActive(false));
            popup.SetActive(false);

            // one template and one editor panel per type
            Type typeClass = typeof(EditorCustomEvents).GetNestedType("CustomEventType", System.Reflection.BindingFlags.NonPublic);
            // CustomEventType is a non-public nested type of EditorCustomEvents, found by
            // reflection. Array.CreateInstance builds an array whose element type is that nested
            // type, with one slot per EditorEventTypes entry, so the customEventTypes field is
            // given a typed array rather than an object[].
            Array types = Array.CreateInstance(typeClass, EditorEventTypes.Length);
            for (int i = 0; i < EditorEventTypes.Length; i++)
            {
                // Slot i of the array matches entry i of EditorEventTypes, so the table order is
                // the order of the types.
                var (name, eventType, info) = EditorEventTypes[i];
                // Each type in the table must derive from CustomSongEvent, or this cast throws
                // InvalidCastException.
                var template = (CustomSongEvent)ScriptableObject.CreateInstance(eventType);
                // Replace removes every "Event" in the type name. For example,
                // BackgroundColorSineWaveEvent becomes "Template_BackgroundColorSineWave".
                template.name = "Template_" + eventType.Name.Replace("Event", "");
                DefaultEventValues(template);
                // The panel name is the display name without spaces, so "Background Gradient"
                // becomes "BackgroundGradient". Every panel becomes a child of the description
                // object.
                object entry = Activator.CreateInstance(typeClass).Set("eventTemplate", template)
                    .Set("editor", EventEditorPanel(s, description, name.Replace(" ", ""), template)).Set("displayName", name).Set("description", info);
                types.SetValue(entry, i);
            }

            // The component is wired only after the loop, so customEventTypes receives the filled
            // array.
            events.Set("songEditor", s.editor).Set("defaultDescription", defaultDescription).Set("eventDescription", description.gameObject)
                .Set("typeDropdown", type).Set("listEventTemplate", listEvent).Set("popup", popup.AddComponent<SkinPurchasePopup>().Set("confirmButton", confirm))
                .Set("helpButton", help.gameObject).Set("infoBox", infoBox).Set("infoText", infoText).Set("customEventTypes", types);
        }

        /// <summary>The values a new event of each type starts with (the templates' inspector values).</summary>
        static void DefaultEventValues(CustomSongEvent e)
        {
            // Only four types get values here; the rest keep their class defaults. Because each
            // case is a type pattern, an event gets only the values of the case that matches it.
            switch (e)
            {
                case AudioVisualizerEvent bands: bands.appearTween = new AutoTween { time = 1f, type = LeanTweenType.easeOutQuart }; break;
                case BackgroundColorSineWaveEvent gradient:
                    gradient.colorGradient = new Gradient();
                    // Both gradient colour keys and both alpha keys sit at times 0 and 1, with
                    // alpha 1 at each end.
                    gradient.colorGradient.SetKeys(new[] { new GradientColorKey(new Color(0.2f, 0.1f, 0.5f), 0), new GradientColorKey(new Color(0.8f, 0.2f, 0.4f), 1) },
                        new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
                    break;
                case MergeCirclesEvent merge:
                    // The chained assignment gives startTime and endTime the same value, -99.
                    merge.startTime = merge.endTime = -99;
                    // Only x and y are scaled to 0.8; z stays 1.
                    merge.leftCircleScale = merge.rightCircleScale = new Vector3(0.8f, 0.8f, 1);
                    merge.moveType = merge.scaleType = LeanTweenType.easeInOutQuart;
                    break;
                case ScaleCirclesEvent scale:
                    scale.maxScale = new Vector3(1.2f, 1.2f, 1);
                    scale.scaleTween = new AutoTween { time = 0.2f, type = LeanTweenType.easeOutQuart };
                    break;
            }
        }

        /// <summary>The editor panel of one event type (inactive until an event of that type is chosen).</summary>
        static CustomEventEditorBehaviour EventEditorPanel(EditorScene s, Transform parent, string name, CustomSongEvent template)
        {
            // Each case adds its editor component and controls to this object, which starts
            // inactive. The returned component must derive from CustomEventEditorBehaviour for the
            // cast on return.
            GameObject go = AddRect(parent, name).gameObject;
            go.SetActive(false);
            Transform t = go.transform;
            switch (template)
            {
                case AnaglyphSpawnerEvent _:
                    return Sections(go.AddComponent<AnaglyphEventEditor>(), s, t, false).Set("maxStrengthSlider", SettingSlider(t, "MaxStrength", "MaxStrength", 0, 1, false, null));
                case AudioVisualizerEvent _:
                    return Sections(go.AddComponent<AudioBandsEventEditor>(), s, t, false).Set("appearTimeSlider", SettingSlider(t, "AppearTime", "AppearTime", 0, 10, false, null));
                case BackgroundColorSineWaveEvent _:
                    var gradient = Sections(go.AddComponent<BackgroundGradientEventEditor>(), s, t, false)
                        .Set("speedSlider", SettingSlider(t, "Speed", "Speed", 0, 10, true, null)).Set("gradientImage", Obj("Gradient", t, typeof(RectTransform)).AddComponent<Image>());
                    // The two loops build six 0–255 sliders. For example, side "left" with c "R"
                    // gives the slider named "LeftR" stored in the field "leftColorR"; the last
                    // pass gives "RightB" in "rightColorB".
                    foreach (string side in new[] { "left", "right" })
                        foreach (string c in new[] { "R", "G", "B" })
                        {
                            string slider = (side == "left" ? "Left" : "Right") + c;
                            gradient.Set(side + "Color" + c, SettingSlider(t, slider, slider, 0, 255, true, null));
                        }
                    return gradient;
                case ChangeSpecialSectionSizeEvent _:
                    // The Size slider (0.2 to 2) is added to the template trigger row, so every
                    // trigger carries its own size.
                    return go.AddComponent<ChangeSizeEventEditor>().Set("songEditor", s.editor).Set("timesList", Triggers(s, t, trigger => SettingSlider(trigger, "Size", "Size", 0.2f, 2, false, null)));
                case FadeoutEvent _:
                    return Sections(go.AddComponent<FadeoutEventEditor>(), s, t, true)
                        .Set("fadeOpacitySlider", SettingSlider(t, "FadeOpacity", "FadeOpacity", 0, 1, false, null)).Set("flashOpacitySlider", SettingSlider(t, "FlashOpacity", "FlashOpacity", 0, 1, false, null));
                case FlashEvent _:
                    // Flash passes no row controls. Its opacity, duration and colour sliders sit
                    // on the panel, one set for the whole event.
                    return go.AddComponent<FlashEventEditor>().Set("songEditor", s.editor).Set("timesList", Triggers(s, t, null))
                        .Set("opacitySlider", SettingSlider(t, "Opacity", "Opacity", 0, 1, false, null)).Set("durationSlider", SettingSlider(t, "Duration", "Duration", 0, 10, false, null))
                        .Set("rSlider", SettingSlider(t, "R", "R", 0, 255, true, null)).Set("gSlider", SettingSlider(t, "G", "G", 0, 255, true, null)).Set("bSlider", SettingSlider(t, "B", "B", 0, 255, true, null))
                        .Set("colorImage", Obj("Color", t, typeof(RectTransform)).AddComponent<Image>());
                case HiddenNotesEvent _:
                    return Sections(go.AddComponent<HiddenNotesEventEditor>(), s, t, false);
                case MergeCirclesEvent _:
                    // Merge Circles uses a single time section placed directly on its panel
                    // instead of a section list. TimeSection leaves it active.
                    return go.AddComponent<MergeCirclesEventEditor>().Set("songEditor", s.editor).Set("timeline", s.timeline)
                        .Set("lineDrawer", LineDrawer()).Set("timeSection", TimeSection(t, "Section"));
                case RotationChangeEvent _:
                    // The rotation speed range is given as a Vector2 of 10 and 500. Each trigger
                    // row gets a rotation speed field.
                    return go.AddComponent<RotationChangesEventEditor>().Set("songEditor", s.editor).Set("rotSpeedMinMax", new Vector2(10, 500))
                        .Set("timesList", Triggers(s, t, trigger => SettingField(trigger, "RotationSpeed", "Rotation speed", null)));
                case ScaleCirclesEvent _:
                    // The ease dropdown is created before the component, so it is added to the
                    // panel ahead of the trigger list and sliders. Its four option labels are
                    // fixed here.
                    var ease = SettingDropdown(t, "Ease", "Ease", new List<string> { "Linear", "Ease in", "Ease out", "Ease in and out" }, null);
                    return go.AddComponent<ScaleCircleEventEditor>().Set("songEditor", s.editor)
                        .Set("timesList", Triggers(s, t, trigger => { SideToggle(trigger, "Left"); SideToggle(trigger, "Right"); }))
                        .Set("scaleSlider", SettingSlider(t, "Scale", "Scale", 0.2f, 2, false, null)).Set("durationSlider", SettingSlider(t, "Duration", "Duration", 0, 10, false, null))
                        .Set("easeDropdown", ease).Set("selectedSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)));
            }
            // This is reached only by a template type without a case above. The inactive object
            // made at the top of the method stays under the parent.
            throw new ArgumentException("no editor for " + template.GetType().Name);
        }

        /// <summary>
        /// A new drawer is made on each call, so each list and each editor gets its own instance.
        /// </summary>
        static TimelineLineDrawer LineDrawer() => new TimelineLineDrawer { lineThickness = 0.05f, lineLength = 1f, lineHeight = -1f, timelineLineColor = Color.cyan };

        /// <summary>The section list of a section editor: Add, and a row per section (start, end, set to the current time, remove).</summary>
        static T Sections<T>(T editor, EditorScene s, Transform parent, bool flashDuration) where T : Component
        {
            Transform t = AddRect(parent, "Sections");
            var list = t.gameObject.AddComponent<CustomEventSectionList>();
            CustomEventTimeSection row = TimeSection(t, "Section");
            // Only Fadeout passes true. The FlashDuration slider then goes into the template row,
            // so every section row has one.
            if (flashDuration) SettingSlider(row.transform, "FlashDuration", "FlashDuration", 0, 10, false, null);
            row.gameObject.SetActive(false);
            list.Set("addButton", AddButton(t, "Add", "Add section")).Set("templateTimeSection", row).Set("timeline", s.timeline).Set("lineDrawer", LineDrawer());
            // The same editor is returned after its songEditor and sectionList are set, which lets
            // callers keep chaining Set.
            return editor.Set("songEditor", s.editor).Set("sectionList", list);
        }

        /// <summary>
        /// The section is left active here. Sections deactivates it as a template, while Merge
        /// Circles uses it as it is.
        /// </summary>
        static CustomEventTimeSection TimeSection(Transform parent, string name)
        {
            GameObject go = AddRect(parent, name).gameObject;
            var section = go.AddComponent<CustomEventTimeSection>();
            section.timeStart = AddText(go.transform, "Start", "");
            section.currentTimeButtonStart = AddButton(go.transform, "StartHere", "Start here");
            section.timeEnd = AddText(go.transform, "End", "");
            section.currentTimeButtonEnd = AddButton(go.transform, "EndHere", "End here");
            section.removeButton = AddButton(go.transform, "Remove", "Remove");
            return section;
        }

        /// <summary>The trigger list of a times editor: Add, and a row per trigger (time, set to the current time, remove, and its own controls).</summary>
        static CustomEventTimesList Triggers(EditorScene s, Transform parent, Action<Transform> rowControls)
        {
            Transform t = AddRect(parent, "Triggers");
            var list = t.gameObject.AddComponent<CustomEventTimesList>();
            GameObject go = AddRect(t, "Trigger").gameObject;
            var row = go.AddComponent<CustomEventTimeTrigger>();
            row.time = AddText(go.transform, "Time", "");
            row.currentTimeButton = AddButton(go.transform, "Here", "Set to current time");
            row.removeButton = AddButton(go.transform, "Remove", "Remove");
            // Row controls are added before the row is deactivated and stored as
            // templateTimeTrigger, so they belong to every trigger row built from it. A null
            // callback adds nothing.
            rowControls?.Invoke(go.transform);
            go.SetActive(false);
            list.Set("addButton", AddButton(t, "Add", "Add trigger")).Set("templateTimeTrigger", row).Set("timeline", s.timeline).Set("lineDrawer", LineDrawer());
            return list;
        }

        /// <summary>
        /// The toggle's object carries the Image added with it. Only a label is added here; no
        /// target graphic or group is set.
        /// </summary>
        static Toggle SideToggle(Transform parent, string side)
        {
            GameObject go = Obj(side, parent, typeof(RectTransform), typeof(Image));
            var toggle = go.AddComponent<Toggle>();
            AddText(go.transform, "Label", side);
            return toggle;
        }

        /// <summary>The Workshop mode: a tab that opens the upload panel (title, description, tags, preview, publish; progress; result).</summary>
        static void BuildEditorWorkshopPanel(EditorScene s)
        {
            Transform panel = AddRect(s.canvas, "Workshop");
            // The panel starts hidden and is shown only by the mode-change handler added at the
            // end.
            panel.gameObject.SetActive(false);
            var upload = panel.gameObject.AddComponent<EditorWorkshopUploadPanel>();
            s.workshop = upload;

            Transform form = AddRect(panel, "Upload");
            var title = SettingField(form, "Title", "Title", null);
            // The title field is made non-interactable, so the title cannot be typed in here.
            title.interactable = false;
            var description = SettingField(form, "Description", "Description", null);
            var image = Obj("Preview", form, typeof(RectTransform)).AddComponent<RawImage>();
            // The preview is marked as not the main preview image. The Choose preview button below
            // calls its ChangeImage.
            var preview = image.gameObject.AddComponent<EditorPreviewImage>().Set("editor", s.editor).Set("image", image).Set("isMainPreviewImage", false);
            AddButton(form, "ChoosePreview", "Choose preview image", preview.ChangeImage);
            Transform tags = AddRect(form, "Tags");
            var tagToggles = new List<Toggle>();
            // Toggle names drop spaces ("Special Events" becomes "SpecialEvents"). tagToggles
            // keeps the order of the tag list.
            foreach (string tag in new[] { "Easy", "Normal", "Hard", "Expert", "Special Events" })
                tagToggles.Add(SettingToggle(tags, tag.Replace(" ", ""), tag, null));
            AddButton(form, "Publish", "Publish to the Workshop", upload.SendSong);

            // The form, uploading and finished objects are all left active here; nothing in this
            // method switches between them.
            Transform uploading = AddRect(panel, "Uploading");
            AddText(uploading, "Text", "Uploading...");
            var progress = SettingSlider(uploading, "Progress", "Progress", 0, 1, false, null);

            Transform finished = AddRect(panel, "Finished");
            var result = AddText(finished, "Result", "");
            var logs = AddButton(finished, "CheckLogs", "Check logs", upload.OpenLogs);
            // Close switches the editor to main mode, and the handler at the end then hides the
            // panel.
            AddButton(finished, "Close", "Close", s.modes.ChangeToMain);

            upload.Set("songEditor", s.editor).Set("titleField", title).Set("descriptionField", description).Set("previewImage", preview)
                .Set("tagToggles", tagToggles.ToArray()).Set("uploadPanel", form.gameObject).Set("uploadingPanel", uploading.gameObject)
                .Set("finishedPanel", finished.gameObject).Set("uploadSlider", progress).Set("uploadResultText", result).Set("checkLogsButton", logs);

            // the tab: Workshop mode shows the panel, every other mode hides it
            Button tab = AddButton(s.tabs, "WorkshopTab", "Workshop", s.modes.ChangeToWorkshopUpload);
            // The tab is now the last child of s.tabs, so it is placed at 200 times its index. For
            // example, with two tabs already there, childCount is 3 and x is 400.
            tab.transform.localPosition = new Vector3((s.tabs.childCount - 1) * 200, 0, 0);
            // The lambda captures panel and runs on every mode change, so the panel's visibility
            // always follows the current mode.
            s.modes.OnEditorModeChanged += mode => panel.gameObject.SetActive(mode == SongEditorModeManager.EditorMode.WorkshopUpload);
        }
    }
}
