/*
 * An asset describing every skin for one slot, with prices set by rarity. Skins compare equal by
 * asset address. LoadUnlocks maps the slot's saved bitmask onto the list by position, so
 * reordering the list changes which skins count as unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "ScriptableObjects/SkinSet", fileName = "SkinSet")]
public class SkinSet : ScriptableObject
{
    [Serializable]
    public class Skin
    {
        public string assetAddress;
        public Sprite previewSprite;
        public SkinRarity rarity;
        /// <summary>
        /// Not saved with the asset; LoadUnlocks fills it from the saved bitmask.
        /// </summary>
        [NonSerialized]
        public bool unlocked;

        public Skin(string _assetAddress)
        {
            assetAddress = _assetAddress;
            previewSprite = null;
            rarity = SkinRarity.Normal;
            unlocked = false;
        }

        public Skin(string _assetAddress, Sprite _previewSprite)
        {
            assetAddress = _assetAddress;
            previewSprite = _previewSprite;
            rarity = SkinRarity.Normal;
            unlocked = false;
        }
        
        public static bool operator ==(Skin skin1, Skin skin2)
        {
            // Compares addresses through null-conditional access, so two null skins are equal, and
            // so are a null skin and a skin whose address is null.
            return (skin1?.assetAddress == skin2?.assetAddress);
        }
        
        public static bool operator !=(Skin skin1, Skin skin2)
        {
            return (skin1?.assetAddress != skin2?.assetAddress);
        }
        
        public bool Equals(Skin other)
        {
            return assetAddress == other.assetAddress;
        }
        
        public override bool Equals(object obj) => 
            obj is Skin other && Equals(other);
        
        public override int GetHashCode() => 
            assetAddress?.GetHashCode() ?? default;
    }

    public enum SkinRarity
    {
        Normal,
        Rare,
        Epic,
        Mythic
    }
    
    public PlayerSkin.SkinSlot skinSlot;
    /// <summary>
    /// Indexed by rarity value; the defaults are Normal 5, Rare 10, Epic 25 and Mythic 50.
    /// </summary>
    [SerializeField] private int[] itemPrices = {  5, 10, 25, 50 };
    [NonSerialized] private Dictionary<string, Sprite> skinPreviews = new Dictionary<string, Sprite>();
    public List<Skin> skins;

    public void LoadUnlocks()
    {
        int unlocksFlags = CosmeticsManager.GetUnlocks(skinSlot);

        // The int's four bytes give 32 bits, with bit n marking skin n; on a little-endian
        // machine, flags of 9 unlock skins 0 and 3. With more than 32 skins, the loop would index
        // past the BitArray and throw.
        BitArray unlockedBits = new BitArray(BitConverter.GetBytes(unlocksFlags));

        for (int unlockIndex = 0; unlockIndex < skins.Count; unlockIndex++)
        {
            skins[unlockIndex].unlocked = unlockedBits[unlockIndex];
        }
    }

    public int GetPrice(SkinRarity rarity)
    {
        return itemPrices[(int)rarity];
    }
}
