using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the value of the slider it sits beside; OnEnable refreshes it.
/// </summary>
public class SliderText : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private TMP_Text text;
    [SerializeField] private string format = "0.##";

    private void Awake()
    {
        if (slider == null)
            slider = GetComponentInParent<Slider>();
        if (text == null)
            text = GetComponent<TMP_Text>();
        slider.onValueChanged.AddListener(_ => OnEnable());
    }

    public void OnEnable()
    {
        if (slider != null && text != null)
            text.text = slider.value.ToString(format);
    }
}
