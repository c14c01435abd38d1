/*
 * Drives the tutorial's tap hints. FirstPart stores the right hint's x, moves it to
 * rightTapStartX, and hides the line and left hint; SecondPart restores that x and shows them
 * again. Each frame, each side's hint brightens when its next note is within the ok window and
 * fades back otherwise, and its label reads Hold or Tap. Whenever a clicker dequeues a note, that
 * side's icon pops to clickScale and tweens back.
 */
using UnityEngine;
using UnityTemplateProjects;

using TMPro;

public class MobileTutorial : MonoBehaviour
{
    public TimeManager timeManager;
    public NoteClicker leftClicker;
    public NoteClicker rightClicker;

    [SerializeField, Space]
    private float rightTapStartX = -400f;

    [SerializeField, Space]
    private GameObject line;
    [SerializeField]
    private CanvasGroup leftTap, rightTap;
    [SerializeField]
    private TextMeshProUGUI leftText, rightText;
    [SerializeField] private Vector3 clickScale;
    [SerializeField] private AutoTween scaleTween;
    [SerializeField, Space]
    private float alphaAppearSpeed = 20f;
    [SerializeField]
    private float alphaDissapearSpeed = 5f;
    private float startAlpha;
    private Vector3 leftStartScale, rightStartScale;

    private float secondPartRightX;



    public void FirstPart() {
        var rightTapTransform = rightTap.GetComponent<RectTransform>();
        // SecondPart restores this stored x, so FirstPart has to run first; otherwise the hint
        // moves to x 0.
        secondPartRightX = rightTapTransform.anchoredPosition.x;
        rightTapTransform.anchoredPosition = new Vector2(rightTapStartX, rightTapTransform.anchoredPosition.y);

        line.SetActive(false);
        leftTap.gameObject.SetActive(false);
    }

    public void SecondPart() {
        var rightTapTransform = rightTap.GetComponent<RectTransform>();
        rightTapTransform.anchoredPosition = new Vector2(secondPartRightX, rightTapTransform.anchoredPosition.y);

        line.SetActive(true);
        leftTap.gameObject.SetActive(true);
    }
    private void Start()
    {
        startAlpha = leftTap.alpha;
        leftClicker.OnNoteDequeued += () => ScaleIcon(false);
        rightClicker.OnNoteDequeued += () => ScaleIcon(true);

        leftStartScale = leftTap.transform.localScale;
        rightStartScale = rightTap.transform.localScale;
    }

    private void ScaleIcon(bool right)
    {
        Transform icon = right ? rightTap.transform : leftTap.transform;
        Vector3 startScale = right ? rightStartScale : leftStartScale;
        // The product is per component: clickScale (1.2,1.2,1) applied to a start scale of (2,2,1)
        // gives (2.4,2.4,1).
        icon.localScale = Vector3.Scale(clickScale, startScale);

        scaleTween.Play(icon.LeanScale(startScale, scaleTween.time));
    }

    private void Update()
    {
        float currentTime = (float)timeManager.GetCurrentAudioTime();
        FadeIcons(rightClicker.notesToClick, currentTime);
        FadeIcons(leftClicker.notesToClick, currentTime);
    }

    private void FadeIcons(System.Collections.Generic.Queue<Note> queue, float currentTime) 
    {
        bool appear = false;
        // The side is found by reference comparison with the right clicker's queue; any other
        // queue counts as left.
        bool right = queue == rightClicker.notesToClick;
        if (queue.Count > 0)
        {
            var note = queue.Peek();
            // Audio seconds are multiplied by 1000 and compared with note.time and the ok window.
            // For example, at 2.000 s, a note at 2080 with ok 100 makes the hint appear.
            appear = Mathf.Abs(currentTime * 1000 - note.time) <= DentedPixel.JudgementTimings.GetForCurrentDifficulty().ok;
            SetText(right ? rightText : leftText, note);
        }

        var group = right ? rightTap : leftTap;
        float targetAlpha = appear ? 1 : startAlpha;
        float speed = appear ? alphaAppearSpeed : alphaDissapearSpeed;
        // The alpha moves a deltaTime·speed fraction toward its target each frame, a third of the
        // way at 60 fps with speed 20. Lerp clamps the fraction at 1, so at low frame rates it
        // snaps. With an empty queue the hint fades to startAlpha and its label keeps its last
        // text.
        group.alpha = Mathf.Lerp(group.alpha, targetAlpha, Time.deltaTime * speed);
    }

    private static void SetText(TMP_Text text, Note note) 
    {
        bool hold = note.type is NoteType.HoldStart or NoteType.HoldEnd;
        text.text = hold ? "Hold" : "Tap";
    }
}
