/*
 * Scrolls the credits downward at a steady rate while enabled, starting from the top and raising
 * OnOpenCredits each time it opens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
    [SerializeField] private ScrollRect creditsScrollRect = null;
    [SerializeField] private float autoScrollSpeed = 5f;

    public event Action OnOpenCredits;

    private void OnEnable()
    {
        creditsScrollRect.verticalNormalizedPosition = 1;
        OnOpenCredits?.Invoke();
    }

    void Update()
    {
        // At speed 5 the normalized position falls by 0.05 per second, so top to bottom takes
        // about 20 seconds.
        creditsScrollRect.verticalNormalizedPosition -= Time.deltaTime * autoScrollSpeed * 0.01f;
    }
}
