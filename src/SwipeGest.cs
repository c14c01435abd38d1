/*
 * Turns a quick first-finger touch into an up, down, left or right swipe event. Enhanced-touch
 * callbacks record the screen position and timestamp on finger down, then on finger up.
 * DetectSwipe then filters the gesture by duration and distance. SwipeDirection picks the matching
 * axis by dot product, invokes that event and plays the swipe sound.
 */
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine;
using UnityEngine.Events;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

public class SwipeGest : MonoBehaviour
{
    [SerializeField] private AudioSfx sfxOnSwipe;
    [SerializeField] private float minimumDistance = 350.0f;
    [SerializeField] private float maximumTime = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float directionTreshold = 0.8f; // The higher the more exact swipe will be needed
    private Vector2 startPos;
    private Vector2 endPos;
    private float startTime;
    private float endTime;

    public UnityEvent onSwipeUp;
    public UnityEvent onSwipeDown;
    public UnityEvent onSwipeLeft;
    public UnityEvent onSwipeRight;

    private Camera mainCam;

    private void Awake()
    {
        mainCam = Camera.main;
    }

    private void OnEnable()
    {
        // Enhanced touch has to be enabled before its finger callbacks fire; OnDisable
        // unsubscribes first and disables afterwards.
        EnhancedTouchSupport.Enable();
        Touch.onFingerDown += SwipeStart;
        Touch.onFingerUp += SwipeEnd;

    }

    private void OnDisable()
    {
        Touch.onFingerDown -= SwipeStart;
        Touch.onFingerUp -= SwipeEnd;
        EnhancedTouchSupport.Disable();
    }

    private void SwipeStart(Finger finger)
    {
        // Only finger index 0 is tracked, so extra fingers in a multi-touch never start or end a
        // swipe.
        if (finger.index != 0) return;

        startPos = finger.screenPosition;
        startTime = (float)finger.currentTouch.startTime;
    }

    private void SwipeEnd(Finger finger)
    {
        if (finger.index != 0) return;

        endPos = finger.screenPosition;
        endTime = (float)finger.currentTouch.time;
        DetectSwipe();

    }

    private void DetectSwipe()
    {
        // Gestures that take longer than maximumTime seconds, measured from the touch's start time
        // to its last time, are dropped before distance is checked.
        if (endTime - startTime > maximumTime) return;
        
        // Comparing squared lengths avoids taking a square root.
        if ((endPos - startPos).sqrMagnitude > minimumDistance * minimumDistance)
        {
            Vector2 direction = (endPos - startPos).normalized;
            SwipeDirection(direction);
        }
    }

    private void SwipeDirection(Vector2 dir)
    {
        // dir is unit length, so each dot product is the cosine of the angle to that axis; with a
        // threshold of 0.8 a swipe must lie within about 37 degrees of it. Checks run up, down,
        // left, then right, and the first match returns; a diagonal that matches none fires
        // nothing.
        if (Vector2.Dot(Vector2.up, dir) > directionTreshold)
        {
            onSwipeUp?.Invoke();
            sfxOnSwipe.Play();
            return;
        }
        if (Vector2.Dot(Vector2.down, dir) > directionTreshold)
        {
            onSwipeDown?.Invoke();
            sfxOnSwipe.Play();
            return;
        }
        if (Vector2.Dot(Vector2.left, dir) > directionTreshold)
        {
            onSwipeLeft?.Invoke();
            sfxOnSwipe.Play();
            return;
        }
        if (Vector2.Dot(Vector2.right, dir) > directionTreshold)
        {
            onSwipeRight?.Invoke();
            sfxOnSwipe.Play();
            return;
        }
    }
}
