/*
 * Acts as a list entry for a custom song event. While selected, it animates a dashed selection
 * rectangle and fades it out as the entry's world height nears the top or bottom bound. Select and
 * Unselect toggle the rectangle and the flag that gates both Update and LateUpdate. Every fade
 * lerps from the colour Awake cached, so Awake must run first.
 */
using Shapes;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class EditorCustomListEvent : MonoBehaviour
{
    public Button removeButton;
    public Button editButton;
    public TextMeshProUGUI eventName;
    
    [SerializeField]
    private Rectangle selectionRectangle;
    [SerializeField]
    private float selectionSpeed = 5f;

    [Space]
    [SerializeField]
    private float maxHeight = 5f;
    [SerializeField]
    private float minHeight = -3f;
    [SerializeField]
    private float dissappearDistance = 1f;
    
    public CustomSongEvent customEvent;
    private Color selectionRectangleColor;

    private RectTransform rt;
    
    private bool selected = false;
    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        selectionRectangleColor = selectionRectangle.Color;
    }

    public void Select()
    {
        selectionRectangle.gameObject.SetActive(true);
        selected = true;
    }

    public void Unselect()
    {
        selectionRectangle.gameObject.SetActive(false);
        selected = false;
    }

    void Update()
    {
        if (!selected)
            return;

        // Advances the dash offset by selectionSpeed per second, wrapped at 360 so it stays
        // bounded.
        selectionRectangle.DashOffset = (selectionRectangle.DashOffset + Time.deltaTime * selectionSpeed) % 360f;
    }
    
    void LateUpdate()
    {
        if (!selected)
            return;
        
        float y = rt.position.y;

        if (y > maxHeight - dissappearDistance)
        {
            // With maxHeight 5 and distance 1, y = 4.5 gives t = 0.5, a half-faded rectangle; at
            // or above 5 it is fully clear.
            float t = Mathf.InverseLerp(maxHeight - dissappearDistance, maxHeight, y);
            selectionRectangle.Color = Color.Lerp(selectionRectangleColor, Color.clear, t);
        }
        else if (y < minHeight + dissappearDistance)
        {
            // This mirrors the top case: with minHeight -3, y = -2.5 maps to t = 0.5.
            float t = Mathf.InverseLerp(minHeight + dissappearDistance, minHeight, y);
            selectionRectangle.Color = Color.Lerp(selectionRectangleColor, Color.clear, t);
        }
        else
        {
            selectionRectangle.Color = selectionRectangleColor;
        }
    }
}
