/*
 * Detects the end of a chart and plays the closing sequence. Start finds the latest note time
 * across both discs. Update polls the audio time and, once it passes that time by half a second,
 * raises the static MapEnded flag and starts the cutscene coroutine. The coroutine ends the play,
 * shrinks and hides the gameplay UI in staggered waves, then shows the results panel, or reloads
 * the custom map in the editor when playtesting.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityTemplateProjects;
using Utils;

public class GameEnd : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private ScoreManager scoreManager;

    [Space] [SerializeField] private Transform disc1;

    [SerializeField] private Transform disc2;
    [SerializeField] private Transform bottomUI;
    [SerializeField] private Transform topUI;
    [SerializeField] private Transform accUI;
    [SerializeField] private Transform pauseButtonMobile;
    [SerializeField] private float scaleDownTime;
    [SerializeField] private LeanTweenType scaleDownType;

    [Space] [SerializeField] private EndPanel endPanel;

    [SerializeField] private float scaleUpTime;
    [SerializeField] private LeanTweenType scaleUpType;

    [Space] [SerializeField] private GameObject cursor;

    [SerializeField] [Space] private bool isPlaytest;

    public double lastNoteTime;

    /// <summary>
    /// Start resets this flag on each scene load. Once set, it stays true, so the cutscene starts
    /// at most once per play.
    /// </summary>
    public static bool MapEnded;

    private Song song => timeManager.song;

    // Start is called before the first frame update
    private void Start()
    {
        var all = song.leftDiscNotes.Concat(song.rightDiscNotes);
        // Prepend(0) keeps Max from throwing on a song with no notes; such a song ends half a
        // second in.
        lastNoteTime = all.Select(t => t.timeInSec).Prepend(0).Max();
        MapEnded = false;
    }

    // Update is called once per frame
    private void Update()
    {
        if (MapEnded)
            return;
        // With a last note at 60 s, the end triggers on the first frame whose audio time exceeds
        // 60.5 s. The flag is set before the coroutine starts, so later frames return early.
        if ((timeManager.GetCurrentAudioTime() > lastNoteTime + 0.5f))
        {
            MapEnded = true;
            StartCoroutine(EndCutscene());
        }
    }

    IEnumerator EndCutscene()
    {
        yield return new WaitForSeconds(1);
        
        // EndPlay runs only outside playtests, and only after a one-second pause.
        if (!isPlaytest) scoreManager.EndPlay();

        // The tweens run in three waves: the discs at once, the top and bottom UI after 0.4 s, and
        // the accuracy UI and mobile pause button after 0.65 s. Each object is deactivated when
        // its own tween completes.
        disc1.LeanScaleX(0, scaleDownTime).setEase(scaleDownType).setOnComplete(() =>
        {
            disc1.gameObject.SetActive(false);
        });
        
        disc2.LeanScaleX(0, scaleDownTime).setEase(scaleDownType).setOnComplete(() =>
        {
            disc2.gameObject.SetActive(false);
        });

        bottomUI.LeanScale(Vector3.zero, scaleDownTime).setDelay(0.4f).setEase(scaleDownType).setOnComplete(() =>
        {
            bottomUI.gameObject.SetActive(false);
        });
        
        topUI.LeanScale(Vector3.zero, scaleDownTime).setDelay(0.4f).setEase(scaleDownType).setOnComplete(() =>
        {
            topUI.gameObject.SetActive(false);
        });
        
        accUI.LeanScale(Vector3.zero, scaleDownTime).setDelay(0.65f).setEase(scaleDownType).setOnComplete(() =>
        {
            accUI.gameObject.SetActive(false);
        });
        
        pauseButtonMobile.LeanScale(Vector3.zero, scaleDownTime).setDelay(0.65f).setEase(scaleDownType).setOnComplete(() =>
        {
            pauseButtonMobile.gameObject.SetActive(false);
        });

        // The last wave finishes at 0.65 s plus scaleDownTime, so this wait outlasts every tween
        // by about 0.85 s before the panel appears.
        yield return new WaitForSeconds(scaleDownTime + 1.5f);
        
        if (!isPlaytest) endPanel.gameObject.SetActive(true);
        cursor.SetActive(true);

        // On the playtest path, NoFail is cleared and the song must be a CustomSong, or the cast
        // throws. Its last save path is reset before it is handed to the editor loader and scene 3
        // is loaded.
        if (isPlaytest)
        {
            GameModifiers.NoFail = false;

            //Restart
            CustomSong song = (CustomSong) timeManager.song;

            song.ResetLastSavePath();
            
            MainMenu.playedState = MainMenu.PlayState.PlayedCustomMap;
            EditorMapLoader.customMapToLoad = song;
            TransitionManager.instance.LoadScene(3);
        }
    }
}
