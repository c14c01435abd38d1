/*
 * References for one section row: start and end labels, their current-time buttons and a remove
 * button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomEventTimeSection : MonoBehaviour
{
    public Button currentTimeButtonStart;
    public Button currentTimeButtonEnd;
    public Button removeButton;

    public TextMeshProUGUI timeStart;
    public TextMeshProUGUI timeEnd;
}
