/*
 * Shows accuracy as a smoothed percentage, or the combo count when the player swaps the two.
 * Accuracy changes and swap-preference changes both call UpdateAcc, which stores a new target or
 * writes the combo text directly. Update eases the shown value toward the target and formats it.
 */
using UnityEngine;
using TMPro;
using System.Globalization;
using UnityTemplateProjects;

public class AccuracyIndicator : MonoBehaviour
{
    [SerializeField] private ScoreManager scoreManager;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private float valueLerpSpeed = 5f;

    private float currentAcc = 1f;
    private float displayedAcc = 1f;

    private void Start()
    {
        UpdateAcc(1);
    }

    private void OnEnable()
    {
        scoreManager.OnBaseValueUpdate += UpdateToAccuracy;
        PlayerPreferences.OnSwapAccuracyComboChanged += UpdateOnSwap;
    }

    private void OnDisable()
    {
        scoreManager.OnBaseValueUpdate -= UpdateToAccuracy;
        PlayerPreferences.OnSwapAccuracyComboChanged -= UpdateOnSwap;
    }

    private void UpdateToAccuracy() => UpdateAcc(ScoreManager.accuracy);

    private void UpdateOnSwap(bool state) => UpdateAcc(ScoreManager.accuracy);

    private void Update()
    {
        // While swapped, the text holds the combo written by UpdateAcc, so Update must not
        // overwrite it.
        if (PlayerPreferences.SwapAccuracyCombo)
        {
            return;
        }
        // Each frame closes a fraction of the gap: 5 × 0.016 ≈ 8% at 60 fps, so 0.9 toward 1 shows
        // about 0.908.
        displayedAcc = Mathf.Lerp(displayedAcc, currentAcc, valueLerpSpeed * Time.deltaTime);

        var accText = displayedAcc * 100;
        text.text = $"{accText.ToString("#00.00", CultureInfo.InvariantCulture)}%";
    }

    private void UpdateAcc(float acc)
    {
        if (PlayerPreferences.SwapAccuracyCombo)
        {
            // Update combo instead
            text.text = $"{ScoreManager.combo}x";
            
            return;
        }

        currentAcc = acc;
    }
}
