/*
 * Tracks the remove-ads purchase in a static flag persisted in PlayerPrefs. On Awake, if the flag
 * is not set, it waits for Codeless IAP to initialize and restores the flag from an existing
 * receipt. Completing the purchase sets the flag, saves it and raises OnAdsRemoved.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchasesManager : IAPListener
{
    public static event Action OnAdsRemoved;

    public static bool removeAds;
    /// <summary>
    /// PlayerPrefs key that stores 1 once the remove-ads product has been purchased.
    /// </summary>
    private const string FakePrefsStringRemoveAds = "DxDirect3D";
    private const string productId = "removeads";

    public void Awake()
    {
        removeAds = PlayerPrefs.GetInt(FakePrefsStringRemoveAds, 0) == 1;
        if (!removeAds)
        {
            // Runs only when the stored flag is not yet set. An existing receipt for the product
            // completes the purchase again, which restores the flag.
            WaitUtils.WaitUntil(() => CodelessIAPStoreListener.initializationComplete,
                () =>
                {
                    var product = CodelessIAPStoreListener.Instance.GetProduct(productId);
                    if (product.hasReceipt)
                        CompleteRemoveAdsPurchase(product);
                });
        }
    }

    public void CompleteRemoveAdsPurchase(Product product)
    {
        // Purchases of any other product id are ignored.
        if (product.definition.id != productId)
        {
            return;
        }

        removeAds = true;
        
        PlayerPrefs.SetInt(FakePrefsStringRemoveAds, 1);
        // Saved immediately so the flag persists even if the app is closed right after the
        // purchase.
        PlayerPrefs.Save();
        
        OnAdsRemoved?.Invoke();
    }

    /// <summary>
    /// Deletes the stored flag. The static removeAds value in memory is left unchanged.
    /// </summary>
    public void ResetPref()
    {
        PlayerPrefs.DeleteKey(FakePrefsStringRemoveAds);
        PlayerPrefs.Save();
    }
}
