/*
 * Tweens the camera's background colour to the selected map pack's colour, listening to
 * MapPack.OnSelected only while enabled. It can also tween back to the colour captured in Awake.
 */
using UnityEngine;

public class MainMenuBackgroundColorChanger : MonoBehaviour
{
	[SerializeField]
	private float colorChangeTime;
	private Camera _cam;
	private Camera cam
	{
		get 
		{
			if(_cam == null)
				_cam = GetComponent<Camera>();
			return _cam;
		}
	}

	private int tweenId;
	private Color defaultColor;

	// Internal Methods

	private void Awake()
	{
		defaultColor = cam.backgroundColor;
	}

	private void OnEnable()
	{
		MapPack.OnSelected += ChangeColor;
	}
	private void OnDisable()
	{
		MapPack.OnSelected -= ChangeColor;
	}

	// Public Methods

	private void ChangeColor(MapPack mapPack)
	{
		ChangeColor(mapPack.backgroundColor);
	}
	public void DefaultColor()
	{
		ChangeColor(defaultColor);
	}
	public void ChangeColor(Color color)
	{
		// Cancelling the previous tween by its id keeps two colour tweens from fighting when
		// selections change quickly.
		LeanTween.cancel(tweenId);
		tweenId = cam.LeanBackgroundColor(color, colorChangeTime).setEase(LeanTweenType.easeOutQuad).uniqueId;
	}
}
