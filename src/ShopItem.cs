/*
 * Drives one shop entry: its rarity outline colour, its preview image, and its use and preview
 * buttons, whose click handlers are replaced rather than stacked each time they are set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    [SerializeField] private Image outline;
    [Space]
    [SerializeField] private Button useButton;
    [SerializeField] private Button previewButton;
    [Space]
    [SerializeField] private Image previewSprite;
    [Space]
    [SerializeField] private GameObject selectedText;
    
    public SkinSet.Skin assignedSkin;

    [SerializeField][Space] Color[] rarityColors = new Color[4];

    #region Methods
    public void SetRarity(SkinSet.SkinRarity rarity)
    {
        // The rarity's enum value indexes rarityColors, so Normal through Mythic take entries 0 to
        // 3.
        outline.color = rarityColors[(int)rarity];
    }
    
    public void SetPreviewSprite(Sprite sprite)
    {
        previewSprite.sprite = sprite;
    }
    
    //Assigns a Callback to the use button, replacing any previous listeners
    public void SetUseButton(UnityAction callback, string text)
    {
        // Relies on useButtonText cached in Awake, so it must run after Awake.
        useButtonText.text = text;
        useButton.onClick.RemoveAllListeners();
        useButton.onClick.AddListener(callback);
    }
    
    public void SetPreviewButton(UnityAction callback)
    {
        previewButton.onClick.RemoveAllListeners();
        previewButton.onClick.AddListener(callback);
    }

    public void SetInUseState(bool state)
    {
        // The selected label and the use button are shown exclusively, so an item already in use
        // offers no use button.
        selectedText.gameObject.SetActive(state);
        useButton.gameObject.SetActive(!state);
    }

    #endregion
    
    private TextMeshProUGUI useButtonText;

    private void Awake() {
        useButtonText = useButton.GetComponentInChildren<TextMeshProUGUI>();
    }
}
