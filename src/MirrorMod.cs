/*
 * Swaps the world positions of the left and right circles once, at Start, when the Reflection
 * modifier is on.
 */
using UnityEngine;

public class MirrorMod : MonoBehaviour
{
    [SerializeField] private Transform leftCircle;
    [SerializeField] private Transform rightCircle;

    private void Start()
    {
        if (!GameModifiers.Reflection)
            return;

        var cachedLeft = leftCircle.position;
        var cachedRight = rightCircle.position;

        leftCircle.position = cachedRight;
        rightCircle.position = cachedLeft;
    }
}
