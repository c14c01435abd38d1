/*
 * Draws a row of vertical lines every frame with the Shapes immediate-mode API, one line per audio
 * band. The lines span the camera's width minus the padding, and their height follows the band
 * level. Main-menu events drive the look. The title button tweens the gradient toward the clicked
 * gradient, and each screen change tweens a shared alpha: lines fade in on the title screen and
 * out on any other.
 */
using System.Linq;
using UnityEngine;
using Shapes;
using UnityEngine.Rendering.Universal;

public class LineVisualizer : ImmediateModeShapeDrawer
{
    [SerializeField]
    private int lineCount = 64;
    [SerializeField]
    private AudioPeer audioPeer;
    [SerializeField]
    private MainMenu mainMenu;
    [SerializeField]
    private float thickness;
    [Space]
    [SerializeField]
    private float leftPadding = 20, rightPadding = 20;
    [SerializeField]
    private float maxHeight = 5;
    [Space]
    [SerializeField]
    [GradientUsage(true)]
    private Gradient colorGradient;
    [SerializeField]
    [GradientUsage(true)]
    private Gradient colorGradientClicked;
    [SerializeField]
    private AutoTween gradientTween;
    [SerializeField]
    private float fadeOutTime, fadeInTime;
    [SerializeField]
    private LeanTweenType fadeOutType, fadeInType;
    private Gradient currentGradient;
    private float currentAlpha = 1;
    private Camera mainCam;
    private int fadeoutTweenId;

    private void Awake()
    {
        mainCam = Camera.main;
        currentGradient = colorGradient;
        mainMenu.OnMenuScreenChanged += ChangeScreen;
        mainMenu.OnTitleButtonPressed += ChangeGradient;
    }

    public void OnDestroy()
    {
        mainMenu.OnTitleButtonPressed -= ChangeGradient;
    }

    private void ChangeGradient()
    {
        LTDescr tween = LeanTween.value(gameObject, delegate (float val)
        {
            // Blends from the normal gradient toward the clicked one as the tween goes from 0 to
            // 1.
            currentGradient = colorGradient.Lerp(colorGradientClicked, val);
        }, 0.0f, 1.0f, gradientTween.time);

        gradientTween.Play(tween);
    }

    private void ChangeScreen(MainMenu.MenuScreen screen)
    {
        float target = 0;
        float tweenTime = fadeOutTime;
        LeanTweenType easeType = fadeOutType;

        // Returning to the title also snaps the gradient back from the clicked one.
        if (screen == MainMenu.MenuScreen.Title)
        {
            currentGradient = colorGradient;

            target = 1;
            tweenTime = fadeInTime;
            easeType = fadeInType;
        }

        // Cancelling the running fade first means the new tween starts from the current alpha and
        // is the only one writing it.
        LeanTween.cancel(fadeoutTweenId);
        LTDescr tween = LeanTween.value(gameObject, delegate (float val)
        {
            currentAlpha = val;
        }, currentAlpha, target, tweenTime)
        .setEase(easeType);

        // The id is kept so the next screen change can cancel this tween.
        fadeoutTweenId = tween.uniqueId;
    }

    public override void DrawShapes(Camera cam)
    {
        using (Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
        {
            var rect = ScreenRect();

            // The component's transform defines the lines' position/scale.
            Draw.Matrix = transform.localToWorldMatrix;

            Draw.SizeSpace = ThicknessSpace.Noots;

            var step = 1f / (lineCount - 1);
            for (var i = 0; i < lineCount; i++)
            {
                float t = step * i;
                // Multiplying by currentAlpha scales RGB and alpha together, and lines that are
                // fully faded are not drawn.
                var color = currentGradient.Evaluate(t) * currentAlpha;
                if (color.a <= 0)
                {
                    continue;
                }

                var pos = new Vector2(ScreenPosX(rect, t), 0);
                // Each line reaches height above and below y = 0, with the value from
                // AudioBand64Frequency(i) floored at 0.1. For example, maxHeight 5 and a value of
                // 0.4 give a line from −2 to 2.
                var height = maxHeight * Mathf.Max(audioPeer.AudioBand64Frequency(i), .1f);
                var bottom = pos - Vector2.up * height;
                var top = pos + Vector2.up * height;

                Draw.Thickness = thickness;
                Draw.Line(bottom, top, color);
            }
        }
    }

    float ScreenPosX(Rect screenRect, float t)
    {
        return Mathf.Lerp(screenRect.xMin, screenRect.xMax, t);
    }

    /// <summary>
    /// Gets a screen rect in the same space as the background in the game.
    /// </summary>
    /// <returns></returns>
    Rect ScreenRect()
    {
        // Padding is in screen pixels, converted to world x through the main camera. Only the x
        // range is used when placing lines.
        var xMin = mainCam.ScreenToWorldPoint(new Vector3(leftPadding, 0, 0)).x;
        var xMax = mainCam.ScreenToWorldPoint(new Vector3(mainCam.pixelWidth - rightPadding, 0, 0)).x;
        var yMin = 0;
        var yMax = maxHeight;
        return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }
}
