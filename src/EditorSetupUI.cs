/*
 * Shows and edits song metadata for the SongEditor. Each time the panel is enabled, it copies the
 * preview time, names and difficulty settings into the input fields, and the public handlers write
 * field edits straight back into editor.currentMetaData. The preview time can come from typed text
 * or from the editor's timeline position, and both paths go through one clamping and rounding
 * step.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class EditorSetupUI : MonoBehaviour
{
    [SerializeField]
    private SongEditor editor;
    [SerializeField]
    private TMP_InputField previewTimeInputField;
    [SerializeField]
    private TMP_InputField nameField;
    [SerializeField]
    private TMP_InputField artistField;
    [SerializeField]
    private TMP_InputField diffField;

    [SerializeField]
    private TMP_InputField rotationSpeedField;
    [SerializeField]
    private TMP_InputField appearTimeField;

    /// <summary>
    /// Refills every field from the editor on each enable, so the panel shows values that were
    /// changed elsewhere while it was hidden.
    /// </summary>
    private void OnEnable()
    {
        previewTimeInputField.text = editor.currentMetaData.PreviewTimeSeconds.ToString(CultureInfo.CurrentCulture);
        nameField.text = editor.currentMetaData.DisplayName;
        artistField.text = editor.currentMetaData.Artist;
        diffField.text = editor.currentMetaData.DifficultyName;

        rotationSpeedField.text = editor.difficultySettings.rotationSpeed.ToString(CultureInfo.CurrentCulture);
        appearTimeField.text = editor.difficultySettings.noteAppearTime.ToString(CultureInfo.CurrentCulture);
    }

    public void ChangeTimeInput(string input)
    {
        if (!float.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out var time))
            return;

        ChangePreviewTime(time);
    }

    public void ChangeTimeButton()
    {
        ChangePreviewTime(editor.TimelineTime);
    }

    private void ChangePreviewTime(float time)
    {
        // Limits the time to the song and keeps two decimals: 12.347 becomes 1234.7, rounds to
        // 1235 and ends as 12.35, while -3 becomes 0.
        time = Mathf.Clamp(time, 0, editor.songLength);
        time = Mathf.Round(time * 100) * 0.01f;

        // Writing the value back shows the clamped and rounded time rather than what was typed.
        previewTimeInputField.text = time.ToString(CultureInfo.CurrentCulture);

        editor.currentMetaData.PreviewTimeSeconds = time;
    }

    public void ChangeDisplayName(string input)
    {
        editor.currentMetaData.DisplayName = input;
    }

    public void ChangeArtistName(string input)
    {
        editor.currentMetaData.Artist = input;
    }

    public void ChangeDifficultyName(string input)
    {
        editor.currentMetaData.DifficultyName = input;
    }
}
