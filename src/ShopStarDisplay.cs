/*
 * Shows the available star count, setting it when enabled and refreshing it on every
 * StarSystem.OnStarsChanged event while enabled.
 */
using TMPro;
using UnityEngine;

public class ShopStarDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI starDisplay;

    private void OnEnable() {
        UpdateStarCounter();
        StarSystem.OnStarsChanged += UpdateStarCounter;
    }

    private void OnDisable() {
        StarSystem.OnStarsChanged -= UpdateStarCounter;
    }

    private void UpdateStarCounter() {
        starDisplay.text = StarSystem.AvailableStars.ToString();
    }
}
