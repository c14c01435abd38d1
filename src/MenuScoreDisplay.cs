/*
 * Leaderboard row that shows a name, a score and combo/accuracy. On hover it swaps its main panel
 * for a metadata panel with the score's date and mutators. UpdateUI fills in the texts and sets
 * `set`, and hovering does nothing before that. Pointer enter scales the main panel down and the
 * metadata panel up after `delay`, and pointer exit does the reverse.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuScoreDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Transform mainPanel;
    [SerializeField] private Transform metadataPanel;

    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI comboAndAccText;
    [SerializeField, Space] private TextMeshProUGUI dateText;
    [SerializeField] private TextMeshProUGUI modsText;
    [SerializeField, Space] private AutoTween scaleDownTween;
    [SerializeField, Space] private AutoTween scaleUpTween;
    [SerializeField] private float delay = 0.25f;
    [SerializeField] private AudioSfx pointerEnterSfx;

    private ScoreMetadata metadata;

    private void Start()
    {
        mainPanel.gameObject.SetActive(true);
        metadataPanel.gameObject.SetActive(false);
    }


    public void UpdateUI(string nick, int score, string combo, string acc, string grade, string separator = "\n", ScoreMetadata scoreMetadata = null)
    {
        bool active = gameObject.activeSelf;
        // The object is deactivated while its texts change, then returned to its earlier active
        // state.
        gameObject.SetActive(false);

        nameText.text = nick;
        // A score of 0 shows as blank. Otherwise digits are grouped with spaces, for example
        // 1234567 becomes "1 234 567".
        scoreText.text = score == 0 ? "" : $"{score:## ### ###}";
        // For example, "120x", "98%" and "S" with the default separator give "120x", a newline,
        // then "98% S".
        comboAndAccText.text = $"{combo}{separator}{acc} {grade}";

        metadata = scoreMetadata;

        gameObject.SetActive(active);
        set = true;
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!set)
            return;
        
        metadataPanel.gameObject.SetActive(true);

        // The main panel is deactivated once it reaches zero scale. The metadata panel waits
        // `delay` before scaling up.
        scaleDownTween.Play(mainPanel.LeanScale(Vector3.zero, scaleDownTween.time)).setOnComplete(() => { mainPanel.gameObject.SetActive(false); });
        scaleUpTween.Play(metadataPanel.LeanScale(Vector3.one, scaleUpTween.time)).setDelay(delay);

        pointerEnterSfx.Play();

        // Without metadata, a fixed fallback date and "None" mutators are shown.
        if (metadata == null)
        {
            string time = Convert.ToDateTime("23.02.2022", new CultureInfo("pl-PL")).ToShortDateString();
            dateText.text = $"{time}";
            modsText.text = $"<b>Mutators: </b>\nNone";
        }
        else
        {
            // The stored date is parsed with the pl-PL culture (day.month.year) and shown in the
            // current culture's short date format. Text that pl-PL cannot parse makes Convert
            // throw.
            string time = Convert.ToDateTime(metadata.date, new CultureInfo("pl-PL")).ToShortDateString();
            dateText.text = $"{time}";
            modsText.text = $"<b>Mutators: </b>\n{metadata.mods}";
        }
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        // Unlike enter, this does not check `set`. The main panel is reactivated at once so it can
        // scale back up.
        mainPanel.gameObject.SetActive(true);
        scaleDownTween.Play(metadataPanel.LeanScale(Vector3.zero, scaleDownTween.time)).setOnComplete(() => { metadataPanel.gameObject.SetActive(false); });
        scaleUpTween.Play(mainPanel.LeanScale(Vector3.one, scaleUpTween.time)).setDelay(delay);
    }


    /// <summary>
    /// A serializable pair of the date and mutators text shown on hover.
    /// </summary>
    [Serializable]
    public class ScoreMetadata
    {
        public string date;
        public string mods;
        
        public ScoreMetadata(string date, string mods)
        {
            this.date = date;
            this.mods = mods;
        }
    }
    
    /// <summary>
    /// Becomes true on the first UpdateUI call and is never reset in this class.
    /// </summary>
    public bool set;
}
