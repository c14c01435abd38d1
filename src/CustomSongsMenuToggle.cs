/*
 * Slides a toggle by a fixed offset when it is on and back when it is off, making it
 * non-interactive and turning off hover scaling while on. Awake stores the start position and
 * applies the initial state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomSongsMenuToggle : MonoBehaviour
{
    [SerializeField] private Vector2 move;
    [SerializeField] private AutoTween moveTween;

    [Space]

    [SerializeField] private Toggle toggle;

    [SerializeField] private ScaleOnHoverButton scaleOnHover;

    private RectTransform rt;
    private Vector2 startPos;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        startPos = rt.anchoredPosition;
        Toggle(toggle.isOn);
    }

    public void Toggle(bool state)
    {
        // The cast to Vector3 gives z = 0.
        moveTween.Play(rt.LeanMove((Vector3)(state? startPos + move : startPos), moveTween.time));
        toggle.interactable = !state;
        scaleOnHover.enabled = !state;
    }
}
