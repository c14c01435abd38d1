/*
 * Edits tempo, offset and difficulty settings of the SongEditor through text fields. Rotation
 * speed and note appear time are parsed, clamped to inspector ranges and stored at once. Bpm and
 * offset are only shaped in their fields and reach the editor together when ApplyOffsetAndBpm
 * runs. Every handler reads text in the current culture and does nothing when the text fails to
 * parse.
 */
using System.Globalization;
using TMPro;
using Utils;
using UnityEngine;

public class EditorSongSettingsUI : MonoBehaviour
{
    [SerializeField]
    private TimeManager timeManager;
    [SerializeField]
    private SongEditor songEditor;
    [SerializeField]
    private TMP_InputField bpmField;
    [SerializeField]
    private TMP_InputField offsetField;
    [SerializeField]
    private TMP_InputField rotationSpeedField;
    [SerializeField]
    private TMP_InputField appearTimeField;

    [SerializeField]
    private Vector2 rotSpeedMinMax;
    [SerializeField]
    private Vector2 appearTimeMinMax;

    private void OnEnable()
    {
        bpmField.text = songEditor.bpm.ToString(CultureInfo.CurrentCulture);
        offsetField.text = songEditor.songOffsetMs.ToString(CultureInfo.CurrentCulture);
    }

    public void SetRotSpeed(string stringValue)
    {
        if (!float.TryParse(stringValue, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
            return;

        // With rotSpeedMinMax set to (0.5, 4), an input of 10 is stored and shown as 4.
        value = Mathf.Clamp(value, rotSpeedMinMax.x, rotSpeedMinMax.y);
        songEditor.difficultySettings.rotationSpeed = value;
        rotationSpeedField.text = value.ToString(CultureInfo.CurrentCulture);
    }

    public void SetAppearTime(string stringValue)
    {
        if (!float.TryParse(stringValue, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
            return;

        value = Mathf.Clamp(value, appearTimeMinMax.x, appearTimeMinMax.y);
        songEditor.difficultySettings.noteAppearTime = value;
        appearTimeField.text = value.ToString(CultureInfo.CurrentCulture);
    }

    [SerializeField]
    private float bpmMin = 30;

    /// <summary>
    /// Only rewrites the field, and the bpm is not sent to the editor until ApplyOffsetAndBpm. With
    /// bpmMin at 30, an entry of 20 becomes 30, and there is no upper limit.
    /// </summary>
    public void ClampBpm(string stringValue)
    {
        if (!float.TryParse(stringValue, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
            return;

        value = Mathf.Clamp(value, bpmMin, float.PositiveInfinity);
        bpmField.text = value.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Steps the offset held in the field, so 120 with a change of -10 shows 110. The editor keeps
    /// its old offset until the value is applied.
    /// </summary>
    public void ChangeOffset(int change)
    {
        if (!float.TryParse(offsetField.text, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var offset))
            return;

        offsetField.text = (offset + change).ToString(CultureInfo.CurrentCulture);
    }

    public void ApplyOffsetAndBpm()
    {
        if (!float.TryParse(offsetField.text, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var offset))
            return;

        // Both fields must parse, otherwise neither value is applied.
        if (!float.TryParse(bpmField.text, NumberStyles.AllowDecimalPoint | NumberStyles.Float, CultureInfo.CurrentCulture, out var bpm))
            return;

        songEditor.ChangeOffsetAndBpm(offset.Round(), bpm);
    }
}
