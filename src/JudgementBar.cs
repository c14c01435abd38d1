/*
 * Shows or hides the judgement bar's child objects to follow the JudgementBar preference. It
 * applies the current value on Awake and every later change until the object is destroyed.
 */
using Sirenix.Utilities;
using UnityEngine;

public class JudgementBar : MonoBehaviour
{
    [SerializeField] private GameObject[] children;

    private void Awake()
    {
        PlayerPreferences.OnJudgementBarChanged += ToggleChildren;
        ToggleChildren(PlayerPreferences.JudgementBar);
    }

    private void OnDestroy()
    {
        PlayerPreferences.OnJudgementBarChanged -= ToggleChildren;
    }

    private void ToggleChildren(bool state)
    {
        children.ForEach(child => child.SetActive(state));
    }
}
