/*
 * Shows one set of objects when ads are removed and another when they are not, based on
 * PurchasesManager.removeAds on enable or on explicit toggle calls.
 */
using UnityEngine;
using Sirenix.Utilities;
using Sirenix.OdinInspector;

public class PurchaseSettings : MonoBehaviour
{
    [SerializeField] private GameObject[] normalObjects;
    [SerializeField] private GameObject[] adsRemovedObjects;

    private void OnEnable()
    {
        // Reads the static flag each time the component is enabled.
        ToggleObjects(PurchasesManager.removeAds);
    }

    public void ToggleRemovedAds()
    {
        ToggleObjects(true);
    }

    public void ToggleNotRemovedAds()
    {
        ToggleObjects(false);
    }

    private void ToggleObjects(bool removeAds)
    {
        // The switch is applied after 0.1 s, with the wait not scaled. Normal objects and
        // ads-removed objects always end up in opposite active states.
        WaitUtils.Wait(0.1f, false, () =>
        {
            for (int i = 0; i < normalObjects.Length; i++)
            {
                normalObjects[i].SetActive(!removeAds);
            }

            for (int i = 0; i < adsRemovedObjects.Length; i++)
            {
                adsRemovedObjects[i].SetActive(removeAds);
            }
        });
        
    }
}
