/*
 * References for one trigger row: time label, current-time and remove buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomEventTimeTrigger : MonoBehaviour
{
    public Button currentTimeButton;
    public Button removeButton;

    public TextMeshProUGUI time;
}
