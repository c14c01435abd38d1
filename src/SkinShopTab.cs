/*
 * Builds one shop tab for a skin set. The scene's template item stands for the default skin and
 * has no assigned skin; a clone is made for each skin in the set. Unlocked skins get a Use button,
 * and locked ones get a Buy button that opens the confirm popup. Using a skin saves it to the
 * loadout and refreshes the in-use markers, while previewing either updates the preview panel or,
 * for the hitsound slot, plays the sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkinShopTab : MonoBehaviour
{
    [SerializeField] private SkinSet skinSet;
    [SerializeField] private ShopItem itemTemplate;
    [SerializeField] private SkinPurchasePopup buyPopup;

    [SerializeField] private Sprite classicSkinSprite;

    [SerializeField] [Space]
    private bool forcePreviewSprite;
    [SerializeField] private Sprite ovverrideSkinSprite;
    [SerializeField] [Space] private AudioSfx useSfx;
    [SerializeField] private AudioSfx buySfx;

    [Header("Preview")]
    [SerializeField] private ShopPreviewPanel shopPreviewPanel;
    
    private bool isHitsound => skinSet.skinSlot == PlayerSkin.SkinSlot.Hitsound;
    
    public static event Action<SkinSet.Skin> OnBuySkin;
    
    private List<ShopItem> shopItems = new List<ShopItem>();
    
    // Load the tabs generation
    private void Start() {
        // Set up default skin with a default preview
        itemTemplate.SetPreviewSprite(forcePreviewSprite ? ovverrideSkinSprite : classicSkinSprite);
        // Passing null saves an empty address, which the loadout reads as the default skin.
        itemTemplate.SetUseButton(() => 
        {
            UseSkin(null);
            
            if (!isHitsound)
                shopPreviewPanel.UpdatePreviewLoadoutSlot(skinSet.skinSlot, "");
            
        }, "Use");

        itemTemplate.SetPreviewButton(() =>
        {
            if (!isHitsound)
                shopPreviewPanel.UpdatePreviewLoadoutSlot(skinSet.skinSlot, "");
            else
                shopPreviewPanel.PlayHitsound("");
        });
        
        shopItems.Add(itemTemplate);
        
        // Must run before the items are generated, since each skin's unlocked flag decides between
        // its Use and Buy buttons.
        skinSet.LoadUnlocks();

        GenerateShopItems();
        SetInUseButtons();
    }

    void SetInUseButtons()
    {
        string currentSkinAddress = CosmeticsManager.GetLoadoutSlot(skinSet.skinSlot);
        
        foreach (var shopItem in shopItems)
        {
             // The template has no assigned skin, so it maps to the empty address and is marked in
             // use when the saved slot is blank.
             string slotAddress = shopItem.assignedSkin?.assetAddress ?? "";

             shopItem.SetInUseState(currentSkinAddress == slotAddress);
        }
    }

    private void GenerateShopItems()
    {
        foreach (var skin in skinSet.skins)
        {
            // Clones sit beside the template under the same parent, and every button is set afresh
            // on each clone.
            ShopItem item = Instantiate(itemTemplate, itemTemplate.transform.parent);
            item.SetRarity(skin.rarity);
            item.SetPreviewSprite(forcePreviewSprite ? ovverrideSkinSprite : skin.previewSprite);
            item.assignedSkin = skin;
            shopItems.Add(item);
            
            if (skin.unlocked)
            {
                item.SetUseButton(() =>
                {
                    UseSkin(skin);
                    
                    if (!isHitsound)
                        shopPreviewPanel.UpdatePreviewLoadoutSlot(skinSet.skinSlot, skin.assetAddress);
                    
                }, "Use");
            }
            else
            {
                string buyText = $"Buy ({skinSet.GetPrice(skin.rarity)})";
                item.SetUseButton(() => BuyPopup(skin, item), buyText);
            }
            
            item.SetPreviewButton(() =>
            {
                if (!isHitsound)
                    shopPreviewPanel.UpdatePreviewLoadoutSlot(skinSet.skinSlot, skin.assetAddress);
                else
                    shopPreviewPanel.PlayHitsound(skin.assetAddress);
            });
        }
    }

    void BuyPopup(SkinSet.Skin skin, ShopItem shopItem)
    {
        buyPopup.Popup(() => BuySkin(skin, shopItem));
    }

    void BuySkin(SkinSet.Skin boughtSkin, ShopItem shopItem)
    {
        // An unaffordable purchase stops here, though the popup still closes because its hide
        // listener runs next.
        if (!StarSystem.CanAfford(skinSet.GetPrice(boughtSkin.rarity))) return;
        OnBuySkin?.Invoke(boughtSkin);
        
        buySfx.Play();
        
        //Grab the skin and set it to unlocked
        var skin = skinSet.skins.Find(a => a == boughtSkin);
        skin.unlocked = true;
        // IndexOf matches through Equals, also by address; this position becomes the bit AddUnlock
        // sets, so it must agree with the list order LoadUnlocks reads.
        int indexOfSkin = skinSet.skins.IndexOf(skin);
        
        //Add the unlock to the cosmetics manager
        CosmeticsManager.AddUnlock(skinSet.skinSlot, indexOfSkin);
        
        //Deduct the price 
        StarSystem.RemoveStars(skinSet.GetPrice(skin.rarity));
        
        // Swaps the Buy action for Use, so the bought item works without rebuilding the tab.
        shopItem.SetUseButton(() =>
        {
            UseSkin(skin);
            if (!isHitsound)
                shopPreviewPanel.UpdatePreviewLoadoutSlot(skinSet.skinSlot, skin.assetAddress);
        }, "Use");
    }

    void UseSkin(SkinSet.Skin skin)
    {
        useSfx.Play();
            
        CosmeticsManager.SetLoadoutSlot(skinSet.skinSlot, skin != null ? skin.assetAddress : "");
        SetInUseButtons();
    }
}
