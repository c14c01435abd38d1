/*
 * A fail from HealthManager.OnLose and the esc key both lead to Pause, which stops the clock and
 * shows the panel with the percentage played. The failed flag decides whether the fail text shows
 * and whether Continue respawns. Restart reloads the active scene and Menu loads build index 1,
 * both through TransitionManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityTemplateProjects;

/// <summary>
/// The play scene's pause and restart control; Percentage is the share of the map played, 0 to 100.
/// A fail or esc pauses the song clock and shows the panel: Continue, Restart or Menu.
/// </summary>
public class PauseAndRestart : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private HealthManager healthManager;
    [SerializeField] private GameObject panel;
    [SerializeField] private GameObject failText;
    [SerializeField] private TextMeshProUGUI percentageText;

    private bool failed;

    public double Percentage
    {
        get
        {
            float length = timeManager.song.Length();
            // Guards against a zero-length song. Lead-in time is negative and is clamped to 0; 30
            // seconds into a 120-second song gives 25.
            if (length <= 0)
                return 0;
            return Mathf.Clamp01((float)timeManager.GetCurrentAudioTime() / length) * 100.0;
        }
    }

    private void OnEnable()
    {
        HealthManager.OnLose += Fail;
    }

    private void OnDisable()
    {
        HealthManager.OnLose -= Fail;
    }

    private void Fail()
    {
        failed = true;
        Pause();
    }

    public void Esc(InputAction.CallbackContext ctx)
    {
        // Only the press phase acts, and esc does nothing once the map has ended.
        if (!ctx.started || GameEnd.MapEnded)
            return;

        if (panel.activeSelf)
            Continue();
        else
            Pause();
    }

    private void Pause()
    {
        timeManager.Pause();
        failText.SetActive(failed);
        // The format rounds to a whole number, so 49.6 shows as "50%".
        percentageText.text = $"{Percentage:0}%";
        panel.SetActive(true);
    }

    public void Continue()
    {
        // Respawns only after a fail. Clearing the flag keeps a later esc pause from showing the
        // fail text.
        if (failed)
            healthManager.Respawn();
        failed = false;
        panel.SetActive(false);
        timeManager.Unpause();
    }

    public void Restart()
    {
        TransitionManager.instance.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void Menu()
    {
        TransitionManager.instance.LoadScene(1);
    }
}
