/*
 * Drives the song editor's custom event panel: a list of event entries, a type dropdown and one
 * editor panel per event type. On Start it fills the dropdown, rebuilds the list from the song's
 * JSON special events, and hooks into the song editor's save check and save events. Selecting an
 * entry syncs the dropdown to that entry's event type and shows the matching editor. Choosing a
 * dropdown type replaces the selected entry's event with a fresh copy of that type's template.
 * Entry buttons are bound by list position, so every insertion or removal rebinds them all.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditorCustomEvents : MonoBehaviour
{
    [SerializeField] private SongEditor songEditor;

    [SerializeField] private GameObject defaultDescription;
    [SerializeField] private GameObject eventDescription;

    [SerializeField] private TMP_Dropdown typeDropdown;

    [SerializeField] private EditorCustomListEvent listEventTemplate;

    [SerializeField] private SkinPurchasePopup popup;

    [Space]
    [SerializeField] private GameObject helpButton;
    [SerializeField] private GameObject infoBox;
    [SerializeField] private TextMeshProUGUI infoText;
    [Space]
    [SerializeField] private CustomEventType[] customEventTypes;

    /// <summary>
    /// Holds the list entries in the same order as their UI rows and as the saved SpecialEvents
    /// array.
    /// </summary>
    private List<EditorCustomListEvent> customEvents = new List<EditorCustomListEvent>();
    public List<EditorCustomListEvent> CustomEvents => customEvents;

    /// <summary>
    /// A value of -1 means nothing is selected; selectedEvent may only be read while this holds a
    /// valid index.
    /// </summary>
    private int selectedIndex = -1;
    private EditorCustomListEvent selectedEvent => customEvents[selectedIndex];

    private void Start()
    {
        PopulateTypeDropdown();

        LoadCustomEvents();

        // Saving and validation run when the song editor raises these events, and OnDestroy
        // detaches both handlers again.
        songEditor.OnCustomSongSaved += SaveCustomEvents;
        songEditor.OnSaveCheck += ValidateCustomEvents;
    }

    private void OnDestroy()
    {
        songEditor.OnCustomSongSaved -= SaveCustomEvents;
        songEditor.OnSaveCheck -= ValidateCustomEvents;
    }

    #region Dropdown

    private void PopulateTypeDropdown()
    {
        // The placeholder at index 0 shifts every real type up by one, so for example
        // customEventTypes[1] appears as option 2.
        List<TMP_Dropdown.OptionData> dataList = new List<TMP_Dropdown.OptionData>()
        {
            new TMP_Dropdown.OptionData("Choose Event Type")
        };
        dataList.AddRange(customEventTypes.Select(eventType => new TMP_Dropdown.OptionData(eventType.displayName)));
        typeDropdown.options = dataList;

        // The value is set before the listener is attached, so this initial reset does not call
        // ChooseEventType.
        typeDropdown.value = -1;
        typeDropdown.RefreshShownValue();

        typeDropdown.onValueChanged.AddListener(ChooseEventType);
    }

    private void ChooseEventType(int eventTypeIndex)
    {
        // Index 0 means the placeholder was picked, which clears the selected entry's event.
        CustomEventType customEventType = eventTypeIndex == 0 ? null : customEventTypes[eventTypeIndex - 1];

        if (customEventType != null)
        {
            bool noEvent = selectedEvent.customEvent == null;

            // The event is replaced only when its runtime type differs from the chosen type, so
            // re-picking the current type keeps the settings already made.
            if (noEvent || selectedEvent.customEvent.GetType() != customEventType.eventTemplate.GetType())
            {
                if (!noEvent)
                {
                    // The old event instance is destroyed before it is replaced, because nothing
                    // else refers to it once it leaves this entry.
                    Destroy(selectedEvent.customEvent);
                }

                CustomSongEvent newEvent = eventTypeIndex != 0 ? Instantiate(customEventType.eventTemplate) : null;

                selectedEvent.customEvent = newEvent;

                selectedEvent.eventName.text = customEventType.displayName;
            }
        }
        else
        {
            selectedEvent.customEvent = null;

            selectedEvent.eventName.text = "New event";
        }

        
        // skipOverlapCheck forces a refresh even though the index is unchanged, so the editor
        // panel switches to the new event instance.
        SelectEvent(selectedIndex, true);
    }

    #endregion

    #region Event Panel

    private void OnEnable()
    {
        // Each time the panel opens it starts with nothing selected and the info box closed.
        Deselect();

        ToggleInfoBox(false);
    }

    private void Deselect()
    {
        // Unselect is called only when something is selected, because selectedEvent would index
        // with -1 otherwise.
        if (selectedIndex != -1)
            selectedEvent.Unselect();

        selectedIndex = -1;

        defaultDescription.SetActive(true);
        eventDescription.SetActive(false);
    }

    private void EnableEventDescription()
    {
        defaultDescription.SetActive(false);
        eventDescription.SetActive(true);
    }

    public void NewEventButton() => NewEvent();

    public void NewEvent(bool autoSelect = true, CustomSongEvent assignedEvent = null)
    {
        // The template is cloned under its own parent, so the new row joins the same list
        // container and the template itself stays untouched.
        EditorCustomListEvent newEvent = Instantiate(listEventTemplate, listEventTemplate.transform.parent);

        // The index is captured before Add, so it equals the new entry's position once the entry
        // is appended.
        int newIndex = customEvents.Count;

        if (assignedEvent != null)
        {
            newEvent.customEvent = assignedEvent;

            // The label comes from the configured type whose template has the same runtime type.
            // First throws if no configured type matches.
            string displayName = customEventTypes.First(type => type.eventTemplate.GetType() == assignedEvent.GetType()).displayName;

            newEvent.eventName.text = displayName;
        }
        else
        {
            newEvent.eventName.text = "New event";
        }

        newEvent.gameObject.SetActive(true);

        customEvents.Add(newEvent);

        // All buttons are rebound after adding, so the new row's edit and remove buttons get their
        // index.
        UpdateListIndexes();

        // Select the new event by default
        if (autoSelect)
            SelectEvent(newIndex);
    }

    private void UpdateListIndexes()
    {
        for (int i = 0; i < customEvents.Count; i++)
        {
            var customEvent = customEvents[i];

            // Save the index in a local variable
            // The lambda when passed as a listener does not see that variable directly, the value changes as soon as a new lambda is created
            var index = i;

            // Old listeners are removed first, so repeated rebinding does not stack several
            // handlers on one button.
            customEvent.editButton.onClick.RemoveAllListeners();
            customEvent.editButton.onClick.AddListener(() =>
            {
                SelectEvent(index);
            });

            customEvent.removeButton.onClick.RemoveAllListeners();
            customEvent.removeButton.onClick.AddListener(() =>
            {
                // Deletion waits for the popup to confirm it, and it uses the index that was bound
                // at the time of the latest rebinding.
                popup.Popup(() =>
                {
                    DeleteEvent(index);
                });
            });
        }
    }

    private void SelectEvent(int index, bool skipOverlapCheck = false)
    {
        // Clicking the entry that is already selected does nothing unless a refresh is forced.
        if (!skipOverlapCheck && selectedIndex == index)
            return;
        
        // Deselect runs before selectedIndex changes, so the previously selected row is the one
        // that gets unselected.
        Deselect();

        selectedIndex = index;
        selectedEvent.Select();

        ShowEventEditor(selectedEvent.customEvent);
        EnableEventDescription();
    }

    private void ShowEventEditor(CustomSongEvent songEvent)
    {
        // 0 stands for the placeholder option; a matching type at array position i gives i + 1,
        // the same numbering the dropdown uses.
        int editorIndex = 0;

        if (songEvent != null)
        {
            for (int i = 0; i < customEventTypes.Length; i++)
            {
                if (customEventTypes[i].eventTemplate.GetType() == songEvent.GetType())
                {
                    editorIndex = i + 1;
                    break;
                }
            }
        }

        // The dropdown is written only when its value differs. Assigning a different value
        // notifies ChooseEventType, which then sees a matching type and leaves the event in place.
        if (typeDropdown.value != editorIndex)
        {
            typeDropdown.value = editorIndex;
            typeDropdown.RefreshShownValue();
        }

        // Every editor is hidden first, so at most one editor panel is visible after this call.
        HideAllEditors();

        if (editorIndex != 0)
        {
            var eventType = customEventTypes[editorIndex - 1];

            var editor = eventType.editor;

            editor.Init(songEvent);
            editor.Toggle(true);

            infoText.text = eventType.description;
        }

        // The help button is shown only when a real type is shown, because infoText is updated
        // only in that case.
        helpButton.SetActive(editorIndex != 0);
    }

    private void HideAllEditors()
    {
        foreach (var type in customEventTypes)
        {
            type.ToggleEditor(false);
        }
    }

    private void DeleteEvent(int index)
    {
        var editorEvent = customEvents[index];

        // Deselect must run before RemoveAt, because it reads the selected entry by its old index.
        Deselect();

        customEvents.RemoveAt(index);

        // Entries after the removed one move down by one, so they are rebound. For example,
        // deleting index 1 of three rebinds the former index 2 to 1.
        UpdateListIndexes();

        Destroy(editorEvent.gameObject);
    }

    /// <summary>
    /// Runs as the song editor's save check. It passes each entry's event to the editor of its
    /// matching type, and on the first failure it shows that message and returns false, which stops
    /// checking the rest.
    /// </summary>
    private bool ValidateCustomEvents()
    {
        foreach (var listEvent in customEvents)
        {
            CustomSongEvent songEvent = listEvent.customEvent;

            int editorIndex = 0;

            if (songEvent != null)
            {
                for (int i = 0; i < customEventTypes.Length; i++)
                {
                    if (customEventTypes[i].eventTemplate.GetType() == songEvent.GetType())
                    {
                        editorIndex = i;
                        break;
                    }
                }
            }

            var editor = customEventTypes[editorIndex].editor;

            bool validationResult = editor.ValidateEvent(songEvent, out string message);

            if (!validationResult)
            {
                songEditor.SaveErrorPrompt(message);
                return false;
            }
        }

        return true;
    }

    #endregion

    #region JSON

    private void LoadCustomEvents()
    {
        // The song is cast to CustomSong, whose SpecialEvents holds one JSON string per event.
        CustomSong song = (CustomSong)songEditor.song;

        if (song.SpecialEvents == null || song.SpecialEvents.Length == 0)
            return;

        foreach (var item in song.SpecialEvents)
        {
            var instantiatedEvent = CustomSongEvent.FromJson(item);

            // Loaded entries are appended without selecting any of them, so their order matches
            // the saved array.
            NewEvent(false, instantiatedEvent);
        }
    }

    private void SaveCustomEvents()
    {
        CustomSong song = (CustomSong)songEditor.song;

        // The array is rebuilt from scratch, so entries that were deleted disappear from the saved
        // song.
        song.SpecialEvents = new string[customEvents.Count];

        for (int i = 0; i < customEvents.Count; i++)
        {
            var listEvent = customEvents[i];
            var songEvent = listEvent.customEvent;

            // Each event is renamed after its position before serializing, so the third entry is
            // saved as "Special Event 2".
            songEvent.name = $"Special Event {i}";

            song.SpecialEvents[i] = songEvent.ToJson();
        }
    }

    #endregion

    #region Info box

    /// <summary>
    /// Tracks whether the info box is open, so the parameterless ToggleInfoBox can flip it.
    /// </summary>
    private bool infoBoxOpen = false;

    [System.Serializable]
    private class CustomEventType
    {
        public CustomSongEvent eventTemplate;
        public CustomEventEditorBehaviour editor;
        public string displayName;
        [TextArea(5,20)]
        public string description;

        public void ToggleEditor(bool state)
        {
            editor.gameObject.SetActive(state);
        }
    }

    public void ToggleInfoBox()
    {
        ToggleInfoBox(!infoBoxOpen);
    }

    public void ToggleInfoBox(bool state)
    {
        infoBoxOpen = state;

        var helpButtonText = helpButton.GetComponentInChildren<TextMeshProUGUI>();

        // The help button's label shows "X" while the box is open and "?" while it is closed.
        helpButtonText.text = state ? "X" : "?";

        infoBox.gameObject.SetActive(state);
    }

    #endregion
}
