/*
 * Base behaviour for replacing a default game object with a cosmetic skin. On Start it resolves an
 * asset key from the player's loadout slot, or from an inspector debug string, and loads that
 * asset through SkinLoader. When the asset is ready, ApplySkin spawns it beside this object, hides
 * this object unless disableOnSwap is cleared, and then calls PostProcessSpawnedSkin. Subclasses
 * override ApplySkin or PostProcessSpawnedSkin to handle their slot type.
 */
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityTemplateProjects;

public class PlayerSkin : MonoBehaviour
{
    /// <summary>Specifies the type of skin (type of object effected by the skin). Used to properly load the skin and make it what needs to be</summary>
    [SerializeField] protected SkinSlot skinSlot;
    public enum SkinSlot
    {
        DiscSymbol = 0,
        Cursor,
        MainDisc,
        BackgroundPattern,
        Note,
        HoldNote,
        Hitsound
    }

    [Space] [SerializeField] protected AudioPeer audioPeer;
    [SerializeField] protected TimeManager timeManager;

    [Space] [SerializeField] private bool debug;
    [Space] [SerializeField] private string debugAssetString;
    /// <summary>
    /// With debug on, the inspector string replaces the loadout lookup, which lets a skin be tested
    /// without changing the player's cosmetics.
    /// </summary>
    protected string assetString
    {
        get 
        {
            if (!debug)
                return CosmeticsManager.GetLoadoutSlot(skinSlot);

            return debugAssetString;
        }
    }

    /// <summary>
    /// Subclasses that nest the skin inside this object set this to false in Awake, so this object
    /// stays visible.
    /// </summary>
    protected bool disableOnSwap = true;

    private void Start()
    {
        LoadSkin();
    }

    protected virtual void LoadSkin()
    {
        // An empty key keeps the default object as it is, and no load is started.
        if (string.IsNullOrEmpty(assetString))
            return;

        AsyncOperationHandle<Object> skinAssetHandle = SkinLoader.GetSkin(assetString);

        // An asset that is already loaded is applied at once. Otherwise it is applied in the
        // Completed callback, so ApplySkin runs once in either case.
        if (skinAssetHandle.IsDone)
        {
            ApplySkin(skinAssetHandle.Result);
            return;
        }

        skinAssetHandle.Completed += (handle) => { ApplySkin(handle.Result); };
    }

    protected virtual void ApplySkin(Object skin)
    {
        GameObject skinAsGameObject = skin as GameObject;

        GameObject spawnedSkin = Instantiate(skinAsGameObject, transform.position, transform.rotation);

        // The spawned skin becomes a sibling of this object, at this object's position and
        // rotation.
        spawnedSkin.transform.SetParent(transform.parent);
        spawnedSkin.transform.localScale = Vector3.one;

        if(disableOnSwap)
        {
            gameObject.SetActive(false);
        }

        // Handle being in an Editor's Preview Box
        if (spawnedSkin.TryGetComponent(out ScaleToBeat result))
        {
            result.audioPeer = audioPeer;
            result.timeManager = timeManager;
        }

        // Disc symbols keep the prefab's own scale instead of the unit scale set above.
        if (skinSlot == SkinSlot.DiscSymbol)
            spawnedSkin.transform.localScale = skinAsGameObject.transform.localScale; // Fix an Editor issue in which the skin's size is different from the default


        if (skinSlot == SkinSlot.Cursor)
        {
            DiscController controller = GetComponentInParent<DiscController>();

            // The cursor's current first child is moved under the new cursor and reset to its
            // local origin, so it follows the skin.
            var oldSymbol = controller.cursor.GetChild(0);

            oldSymbol.SetParent(spawnedSkin.transform);
            oldSymbol.localPosition = Vector3.zero;
            oldSymbol.localRotation = Quaternion.identity;

            // DiscController and NoteClicker are both pointed at the new cursor, so both of them
            // follow the skin from now on.
            controller.cursor = spawnedSkin.transform;

            GetComponentInParent<NoteClicker>().cursor = spawnedSkin.transform;
        }

        PostProcessSpawnedSkin(spawnedSkin);
    }

    protected virtual void PostProcessSpawnedSkin(GameObject spawnedSkin) { }
    

}
