using UnityEngine;

/// <summary>
/// A bar that grows out from its middle: Value 0..1 sets the horizontal scale of the fill.
/// </summary>
public class ScaleToMiddleSlider : MonoBehaviour
{
    [SerializeField] private Transform fill;

    private float value = 1f;

    public float Value
    {
        get => value;
        set
        {
            this.value = Mathf.Clamp01(value);
            Transform bar = fill != null ? fill : transform;
            bar.localScale = new Vector3(this.value, bar.localScale.y, bar.localScale.z);
        }
    }
}
