/*
 * Spawns a star on the results screen each time StarSystem reports one earned, placing it at the
 * score, accuracy or combo text and staggering the spawns in the order the events arrive.
 */
using UnityEngine;

public class GameEndSpawnStars : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private StarSpawner starSpawner;

    [Space]
    [SerializeField] private float delayBetweenStars = 0.25f;
    [SerializeField] private float initialDelay = 2f;

    [Header("UI references")]
    [SerializeField] private GameObject accuracyText;
    [SerializeField] private GameObject scoreText;
    [SerializeField] private GameObject comboText;

    private int starCount;

    private void Awake() {
        StarSystem.OnStarGet += OnStarGet;
        starCount = 0;
    }

    private void OnDestroy() {
        StarSystem.OnStarGet -= OnStarGet;
    }
    
    void OnStarGet(int starIndex)
    {

        // Any index outside 0 to 4 falls back to the world origin.
        Vector3 spawnPos = starIndex switch {
            0 => scoreText.transform.position, // Score
            1 => accuracyText.transform.position, // Accuracy
            2 => comboText.transform.position,
            3 => accuracyText.transform.position,
            4 => comboText.transform.position,
            _ => Vector3.zero
        };

        // The delay grows by delayBetweenStars for each earlier star: with the defaults, the third
        // star (starCount 2) waits 0.25 × 2 + 2 = 2.5 seconds.
        starSpawner.SpawnStarCameraCanvas(spawnPos, delayBetweenStars * starCount + initialDelay, timeManager.song.starMultiplier);
        
        starCount++;
    }
}
