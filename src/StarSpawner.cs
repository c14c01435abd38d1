/*
 * Plays the flight of reward stars from a screen point to the star counter panel. Each spawn runs
 * a coroutine that waits, shows the panel, pops a star in with a scale-up and spin, then moves it
 * along a curved spline to the counter. When the star arrives it is destroyed and the counter
 * panel blinks and adds that star's value. The three star tweens are shared by every star in
 * flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class StarSpawner : MonoBehaviour
{
    [Header("Star movement")]
    [SerializeField] private Vector2 endViewportPos;
    [SerializeField] private float starScale = 1.5f;

    [SerializeField] private Transform starPrefab;

    [SerializeField] private AutoTween scaleUpTween;
    [SerializeField] private AutoTween moveTween;
    [SerializeField] private AutoTween rotateTween;

    [SerializeField] private float moveDelay;
    [SerializeField] private float middlePointOffsetDistance = 2;
    [SerializeField] private float posRandomRadius = 1;

    [Header("Star Panel")]
    [SerializeField] private Transform starPanel;

    [SerializeField] private CanvasGroup starPanelBlink;

    [SerializeField] private TextMeshProUGUI starCounter;

    [SerializeField] private AutoTween starPanelBlinkTween;
    [SerializeField] private float blinkDissapearDelay = 0.25f;

    [Header("Panel Hiding")]
    [SerializeField] private float starPanelTimeToHide = 2f;
    [SerializeField] private AutoTween starPanelHideTween;

    [Header("Sfx")]
    [SerializeField] private AudioSfx appearSfx;
    [SerializeField] private AudioSfx blinkSfx;
    
    private Camera mainCam;

    /// <summary>
    /// The counter starts at StarSystem.AvailableStars and grows only as stars land. This lets the
    /// shown number lag behind the saved total until each flight ends; for example it shows 10,
    /// then 12 when a star worth 2 arrives.
    /// </summary>
    private int displayedStars;

    private CanvasGroup starPanelGroup;

    private Vector3 WorldEndPos => mainCam.ViewportToWorldPoint(endViewportPos).WithZ(0);

    
    private void Awake()
    {
        starPanelGroup = starPanel.GetComponent<CanvasGroup>();
        mainCam = Camera.main;

        displayedStars = StarSystem.AvailableStars;
        starCounter.text = displayedStars.ToString();

        // These three tweens are reused by every star coroutine that runs at the same time, so
        // each of them has autoCancel cleared.
        scaleUpTween.autoCancel = false;
        moveTween.autoCancel = false;
        rotateTween.autoCancel = false;
    }

    public void SpawnStarCameraCanvas(Vector3 startPos, float delay, int starValue)
    {
        // The world position is projected to screen space and back through the main camera,
        // placing the star at that point in camera space.
        var convertedStartPos = RectTransformUtility.WorldToScreenPoint(mainCam, startPos);

        StartCoroutine(StarCoroutine(mainCam.ScreenToWorldPoint(convertedStartPos), delay, starValue));
    }

    public void SpawnStarOverlayCanvas(Vector3 startPos, float delay, int starValue)
    {
        // Overlay canvas positions are turned into world positions through the main camera, with z
        // forced to 0.
        StartCoroutine(StarCoroutine(ClassExtensions.OverlayCanvasPosToWorldPos(startPos, mainCam).WithZ(0), delay, starValue));
    }

    private IEnumerator StarCoroutine(Vector3 startPos, float delay, int starValue)
    {
        yield return new WaitForSeconds(delay);

        ShowPanel();

        // A random offset of up to posRandomRadius spreads out stars that are spawned at the same
        // point.
        startPos += (Vector3)Random.insideUnitCircle * posRandomRadius;
        startPos = startPos.WithZ(0);

        var star = Instantiate(starPrefab, startPos, Quaternion.identity);

        appearSfx.Play();

        // The star's first child is detached so it stays behind at the spawn point, and it is
        // destroyed after 2 seconds.
        var starCore = star.GetChild(0);
        starCore.SetParent(null);
        Destroy(starCore.gameObject, 2);

        // The scale starts at (0,0,1) so the star pops in from nothing, and z stays 1 while x and
        // y grow to starScale.
        star.transform.localScale = Vector3.forward;
        scaleUpTween.Play(star.LeanScale(starScale.ToVector3().WithZ(1), scaleUpTween.time));
        rotateTween.Play(star.LeanRotateAroundLocal(Vector3.forward, -360, rotateTween.time));

        yield return new WaitForSeconds(moveDelay);

        var endPos = WorldEndPos;
        var direction = (endPos - startPos).normalized;
        // This is the flight direction rotated -90 degrees about the z axis, the sideways
        // direction along which the midpoint is pushed.
        var perp = (Quaternion.AngleAxis(-90, Vector3.forward) * direction);

        var middle = new Vector3((startPos.x + endPos.x) / 2, (startPos.y + endPos.y) / 2);

        var rand = new Squirrel3(0);
        // coeff chooses which side of the straight line the midpoint is pushed to, by
        // middlePointOffsetDistance.
        var coeff = rand.Bool() ? 1 : -1;

        middle += perp * middlePointOffsetDistance * coeff;
        middle = middle.WithZ(0);

        // The first and last points appear twice, so they serve as the spline's end control points
        // and the path runs from startPos through middle to endPos.
        Vector3[] path = { startPos, startPos, middle, endPos, endPos };

        moveTween.Play(star.LeanMoveSpline(path, moveTween.time)).setOnComplete(() =>
        {
            Destroy(star.gameObject);
            BlinkStarPanel(starValue);
        });

        // After 90% of the flight the star shrinks back to (0,0,1) over the last 10%, so it
        // vanishes as it reaches the counter.
        yield return new WaitForSeconds(moveTween.time * 0.9f);

        scaleUpTween.Play(star.LeanScale(Vector3.forward, moveTween.time * 0.1f));
    }

    private void ShowPanel()
    {
        // A pending hide is cancelled, so each new star restarts the starPanelTimeToHide countdown
        // with the panel fully visible.
        starPanelHideTween.Cancel();

        starPanel.gameObject.SetActive(true);
        starPanelGroup.alpha = 1;
        starPanelHideTween.Play(starPanelGroup.LeanAlpha(0, starPanelHideTween.time))
            .setDelay(starPanelTimeToHide).setOnComplete(() => 
            { 
                starPanel.gameObject.SetActive(false);
            });
    }

    private void BlinkStarPanel(int starValue)
    {
        // The blink overlay flashes to full alpha and fades out after blinkDissapearDelay.
        starPanelBlink.alpha = 1;
        starPanelBlinkTween.Play(starPanelBlink.LeanAlpha(0, starPanelBlinkTween.time)).setDelay(blinkDissapearDelay);

        displayedStars += starValue;
        starCounter.text = displayedStars.ToString();

        blinkSfx.Play();
    }
}
