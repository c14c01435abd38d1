/*
 * Fills one entry of the custom songs list from a CustomSong and tweens its height when it is
 * selected. Awake records the starting height so UpdateHeight can return to it. UpdateUI stores
 * the song, sets the icon and texts, shows the workshop marker, and wires the button click to open
 * the map details on the owning panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomMapButton : MonoBehaviour
{
    [SerializeField] private Image icon;

    [SerializeField] private TextMeshProUGUI mapName;
    [SerializeField] private TextMeshProUGUI mapperName;
    [SerializeField] private TextMeshProUGUI bpmAndLength;

    [SerializeField] private Image steamLogo;

    [Space]
    [SerializeField] private float selectedHeight;

    [SerializeField] private AutoTween heightTween;

    private RectTransform rt;
    private float startHeight;

    public CustomSong assignedSong;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        // Taken from the layout size, this is the height used whenever the entry is not selected.
        startHeight = rt.sizeDelta.y;
    }

    public void UpdateUI(CustomSong song, MenuCustomSongsPanel customSongsPanel)
    {
        assignedSong = song;

        icon.overrideSprite = song.Thumbnail;

        mapName.text = song.Artist + " - " + song.DisplayName;
        mapperName.text = song.mapperName;
        bpmAndLength.text = $"{song.bpm} bpm" + "\t \t " + song.Length().ToTime();

        // -- To store the assigned song
        GetComponent<Button>().onClick.AddListener(() =>
        {
            customSongsPanel.ShowMapDetails(assignedSong);
        });

        steamLogo.gameObject.SetActive(song.downloadedFromWorkshop);
    }

    public void UpdateHeight(bool selected)
    {
        // Only the height changes; the current width is kept.
        Vector2 newSize = new(rt.sizeDelta.x, selected ? selectedHeight : startHeight);

        heightTween.Play(rt.LeanSize(newSize, heightTween.time));
    }
}
