/*
 * Manages the custom song's difficulties in the editor: it lists entry -1 plus each additional
 * difficulty as buttons, and adds, clones, selects or deletes additional ones. Every change ends
 * in SelectDifficulty, which switches the song's current difficulty, reloads the editor's settings
 * and timeline, copies the name into the metadata and rebuilds the list. RefreshUI saves the song
 * before rebuilding. The song property casts with as, so it is null unless the editor holds a
 * CustomSong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static CustomSong;

public class EditorDifficultyPanel : MonoBehaviour
{
    [SerializeField]
    private SongEditor songEditor;

    [SerializeField]
    private EditorDifficultyButton difficultyButtonTemplate;
    
    [SerializeField]
    private Button addNewButton;
    [SerializeField]
    private Button cloneButton;
    
    [SerializeField]
    private SkinPurchasePopup deletePopup;

    private CustomSong song => songEditor.song as CustomSong;


    void OnEnable() => RefreshUI();

    public void DeleteDifficultyPrompt(int index)
    {
        // Deletion runs only from the popup's confirm callback, which captures the index.
        deletePopup.Popup(() => DeleteDifficulty(index));
    }

    void DeleteDifficulty(int index)
    {
        song.additionalDifficulties.RemoveAt(index);
        // Removal shifts the indices of later difficulties, so selection falls back to index -1.
        SelectDifficulty(-1);
    }
    
    public void SelectDifficulty(int index)
    {
        song.ChangeDifficulty(index);

        // Load stuff from song
        songEditor.LoadDifficultySettings();
        songEditor.LoadTimeline();
        // This runs after the loads, so the metadata name matches the newly current difficulty.
        songEditor.currentMetaData.DifficultyName = song.GetCurrentDifficulty().DifficultyName;
        RefreshUI();
    }

    public void NewDifficulty()
    {
        song.additionalDifficulties.Add(new DifficultyData
        {
            DifficultyName = "Normal",
            DifficultySettings = new DifficultySettings
            {
                healthDrainPerSecond = 0,
                noteAppearTime = 0.75f,
                rotationSpeed = 65,
            },
            RightDiscNotes = Array.Empty<Note>(),
            LeftDiscNotes = Array.Empty<Note>(),
            SongEvents = Array.Empty<SongEvent>(),
            SpecialSections = Array.Empty<SpecialSection>(),
            Breaks = new List<Break>()
        });
        
        // New difficulties are appended, so the new one sits at Count - 1.
        SelectDifficulty(song.additionalDifficulties.Count - 1);
    }

    public void CloneDifficulty()
    {
        DifficultyData original = song.GetCurrentDifficulty();
        
        DifficultyData copy = original.Clone();
        copy.DifficultyName += " clone";

        // Create a copy of the song events
        List<SongEvent> songEvents = new List<SongEvent>();
        // The copy gets its own SongEvent objects, sorted by time, in place of the array Clone
        // produced.
        foreach (SongEvent songEvent in original.SongEvents.OrderBy(songEvent => songEvent.time))
        {
            songEvents.Add(new SongEvent
            {
                time = songEvent.time,
                colorChange = songEvent.colorChange,
                colorChangeEvent = songEvent.colorChangeEvent,
                particles = songEvent.particles,
                particlesEvent = songEvent.particlesEvent,
                specialSection = songEvent.specialSection,
            });
        }

        copy.SongEvents = songEvents.ToArray();
        
        song.additionalDifficulties.Add(copy);
        SelectDifficulty(song.additionalDifficulties.Count - 1);
    }

    void RefreshUI()
    {
        // Saves first, so the counts and densities shown reflect the current edits.
        songEditor.SaveSong();
        
        // The template is active only while cloning, so the copies start active while the template
        // itself stays hidden.
        difficultyButtonTemplate.gameObject.SetActive(true);
        
        // Clears every earlier button, leaving only the template.
        foreach (Transform child in difficultyButtonTemplate.transform.parent)
            if (child != difficultyButtonTemplate.transform)
                Destroy(child.gameObject);

        // Starts at -1 so that entry is listed before the additional difficulties.
        for (int i = -1; i < song.additionalDifficulties.Count; i++)
        {
            DifficultyData diff = song.GetDifficulty(i);
            EditorDifficultyButton button = Instantiate(difficultyButtonTemplate, difficultyButtonTemplate.transform.parent);
            button.UpdateUI(this, diff.DifficultyName, i, diff.NoteCount(), diff.NoteDensity(), song.currentDifficultyIndex == i);
        }
        
        difficultyButtonTemplate.gameObject.SetActive(false);
        
        // Add and clone stay visible while there are at most two additional difficulties, so the
        // list grows to at most three additional ones.
        addNewButton.gameObject.SetActive(song.additionalDifficulties.Count <= 2);
        cloneButton.gameObject.SetActive(song.additionalDifficulties.Count <= 2);
    }
}
