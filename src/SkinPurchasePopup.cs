/*
 * Shows a confirm popup whose button runs only the latest callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinPurchasePopup : MonoBehaviour
{
    [SerializeField] private Button confirmButton;

    public void Popup(UnityEngine.Events.UnityAction callback)
    {
        gameObject.SetActive(true);
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(callback);
        // Added after the callback, so the popup hides once the callback has run.
        confirmButton.onClick.AddListener(() => gameObject.SetActive(false));
    }
}
