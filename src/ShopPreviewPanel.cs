/*
 * Shows a live preview of the skins picked in the shop, working on a copy of the saved loadout so
 * previewing never changes what is saved. Each refresh bumps an update counter, pops the panel
 * back from zero scale, toggles the built-in default shapes for each slot and loads any chosen
 * skin through Addressables. Each load callback compares its captured counter with the current one
 * and drops itself if a newer refresh has started. Spawned objects and created sprites are tracked
 * so the next refresh can destroy them.
 */
using System;
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;

public class ShopPreviewPanel : MonoBehaviour
{
    [SerializeField] private Transform previewParent;
    
    /// <summary>
    /// Copied from CosmeticsManager in OnEnable and edited only here; a blank or missing entry
    /// means the default skin.
    /// </summary>
    private Dictionary<PlayerSkin.SkinSlot, string> previewLoadout;
    /// <summary>
    /// Holds one spawned skin object per slot, which is destroyed and removed before each new load
    /// for that slot.
    /// </summary>
    private Dictionary<PlayerSkin.SkinSlot, GameObject> previewGameobjects = new Dictionary<PlayerSkin.SkinSlot, GameObject>();
    private List<GameObject> holdNotePreviewGameobjects = new List<GameObject>();
    private int previewUpdates; // a load that completes after a later update is stale

    [Space]
    [SerializeField] private Disc mainDisc;
    [SerializeField] private Line cursor;
    [SerializeField] private Line note;
    [SerializeField] private Disc discSymbol;
    [SerializeField] private SpriteRenderer bgPattern;
    
    [SerializeField] private Line holdStart;
    [SerializeField] private Line holdEnd;
    [SerializeField] private GameObject holdBody;
    
    /// <summary>
    /// The scene's own sprite, kept so it can be restored for the default and is never destroyed;
    /// only sprites created from loaded textures get destroyed.
    /// </summary>
    private Sprite startingBgPattern;

    private void Awake() {
        startingBgPattern = bgPattern.sprite;
    }

    private void OnEnable() {
        previewLoadout = new Dictionary<PlayerSkin.SkinSlot, string>(CosmeticsManager.GetLoadout());

        UpdatePreview();
        
        previewParent.gameObject.SetActive(true);
    }

    private void OnDisable() {
        // Unity's overloaded null check also treats a destroyed Transform as null, so this skips a
        // parent that no longer exists.
        if (previewParent != null)
            previewParent.gameObject.SetActive(false);
    }

    [SerializeField] [Space] private AutoTween scaleUpTween;
    [SerializeField] [Space] private AudioSfx defaultHitsound;

    public void PlayHitsound(string address)
    {
        // A blank address plays the default sound; a loaded clip plays at the default sound's
        // volume and pitch.
        if (string.IsNullOrWhiteSpace(address))
        {
            defaultHitsound.Play();
            return;
        }

        Addressables.LoadAssetAsync<AudioClip>(address).Completed += (handle) =>
        {
            AudioManager.Play(handle.Result, defaultHitsound.Volume, defaultHitsound.Pitch);
        };
    }
    
    public void UpdatePreviewLoadoutSlot(PlayerSkin.SkinSlot slot, string skinAddress)
    {
        if (!previewLoadout.ContainsKey(slot))
        {
            previewLoadout.Add(slot, skinAddress);
        }
        else
        {
            previewLoadout[slot] = skinAddress;
        }
        UpdatePreview();
    }

    void UpdatePreview()
    {
        // Incremented before any load starts, so every callback still pending from an earlier
        // refresh sees a different value and returns without spawning anything.
        previewUpdates++;
        // The preview snaps to zero scale, and the tween grows it back to full size over
        // scaleUpTween.time.
        previewParent.localScale = Vector3.zero;
        scaleUpTween.Play(previewParent.LeanScale(Vector3.one, scaleUpTween.time));

        UpdatePreviewSlot(PlayerSkin.SkinSlot.MainDisc, mainDisc);
        UpdatePreviewSlot(PlayerSkin.SkinSlot.DiscSymbol, discSymbol);
        UpdatePreviewSlot(PlayerSkin.SkinSlot.Note, note);
        UpdatePreviewSlot(PlayerSkin.SkinSlot.Cursor, cursor);
        UpdateBgPattern();
        UpdateHoldNote();
    }

    string GetLoadoutSlot(PlayerSkin.SkinSlot slot)
    {
        if (previewLoadout.ContainsKey(slot))
            return previewLoadout[slot];
        return "";
    }

    /// <summary>
    /// Shows or hides the default shape at once, removes the old spawned skin, then loads the new
    /// prefab; until that load completes, a slot with a custom skin shows nothing.
    /// </summary>
    void UpdatePreviewSlot(PlayerSkin.SkinSlot slot, Behaviour defaultSkin)
    {
        string addr = GetLoadoutSlot(slot);
        bool defaultIsVisible = string.IsNullOrWhiteSpace(addr);
        defaultSkin.enabled = defaultIsVisible;
        if (previewGameobjects.ContainsKey(slot))
        {
            GameObject lastLoadedGameobject = previewGameobjects[slot];
            previewGameobjects.Remove(slot);
            Destroy(lastLoadedGameobject);
        }

        if (!defaultIsVisible)
        {
            int update = previewUpdates;
            Addressables.LoadAssetAsync<GameObject>(addr).Completed += (handle) =>
            {
                if (update != previewUpdates)
                    return;
                //Spawn exsisting prefab
                GameObject skinGameobject = Instantiate(handle.Result, defaultSkin.transform.position, defaultSkin.transform.rotation, defaultSkin.transform);
                skinGameobject.transform.localPosition = Vector3.zero;
                skinGameobject.SetLayerIncludingChildren(defaultSkin.gameObject.layer);

                //Basically always want to destroy ScaleToBeat. Its never set in slots besides the notes
                ScaleToBeat[] scalesToBeat = skinGameobject.GetComponentsInChildren<ScaleToBeat>();
                foreach (ScaleToBeat scaler in scalesToBeat)
                {
                    Destroy(scaler);
                }
                    
                //Check for particle, want to disable that 
                if (slot == PlayerSkin.SkinSlot.Cursor)
                {
                    ParticleSystem particle = skinGameobject.GetComponentInChildren<ParticleSystem>();
                    if (particle != null)
                        Destroy(particle);
                }

                // The slot's key was removed before this load began and stale callbacks return
                // early, so Add never meets an existing key here.
                previewGameobjects.Add(slot, skinGameobject);
            };
        }
    }

    void UpdateBgPattern()
    {
        string bgPatternAddress = GetLoadoutSlot(PlayerSkin.SkinSlot.BackgroundPattern);  
        // For a blank address the default sprite comes back at once, and any sprite built from an
        // earlier texture is destroyed first.
        if (string.IsNullOrWhiteSpace(bgPatternAddress))
        {
            if (bgPattern.sprite != startingBgPattern)
                Destroy(bgPattern.sprite);
            bgPattern.sprite = startingBgPattern; 
        }
        else
        {
            int update = previewUpdates;
            Addressables.LoadAssetAsync<Texture2D>(bgPatternAddress).Completed += (handle) =>
            {
                if (update != previewUpdates)
                    return;
                Texture2D textureLoaded = handle.Result;
                Sprite spriteFromTexture = Sprite.Create(textureLoaded, new Rect(0.0f, 0.0f, textureLoaded.width, textureLoaded.height), new Vector2(0.5f, 0.5f));
                // The old created sprite is destroyed only once its replacement is ready, so the
                // previous pattern stays visible while the new one loads.
                if (bgPattern.sprite != startingBgPattern)
                    Destroy(bgPattern.sprite);
                bgPattern.sprite = spriteFromTexture;
            };
        }
    }

    void UpdateHoldNote()
    {
        string address = GetLoadoutSlot(PlayerSkin.SkinSlot.HoldNote); 
        
        bool isDefault = string.IsNullOrWhiteSpace(address);

        // Show or hide the default holdnote sprites
        holdStart.enabled = isDefault;
        holdEnd.enabled = isDefault;
        holdBody.SetActive(isDefault);
        
        // Always destroy the children of that gameobject before continuing
        foreach (var go in holdNotePreviewGameobjects)
            Destroy(go);
            
        // Don't continue for default skin
        if (isDefault)
            return;
        
        // Starts a fresh list for the pieces this load will spawn, since the old entries were just
        // destroyed.
        holdNotePreviewGameobjects = new List<GameObject>();
        
        int update = previewUpdates;
        Addressables.LoadAssetAsync<GameObject>(address).Completed += (handle) =>
        {
            if (update != previewUpdates)
                return;
            var bundle = handle.Result.GetComponent<HoldNoteSkinBundle>();
            
            holdNotePreviewGameobjects.Add(SpawnPrefabAt(bundle.holdStartPrefab, holdStart.gameObject));
            holdNotePreviewGameobjects.Add(SpawnPrefabAt(bundle.holdEndPrefab, holdEnd.gameObject));

            // Reads the default body's arc from its Disc, including inactive objects because
            // holdBody may have just been deactivated, and converts radians to degrees for
            // HoldBody.
            var angleStart = holdBody.GetComponentInChildren<Disc>(true).AngRadiansStart * Mathf.Rad2Deg;
            var angleEnd = holdBody.GetComponentInChildren<Disc>(true).AngRadiansEnd * Mathf.Rad2Deg;
            
            // The body is parented to holdBody's parent rather than holdBody, because holdBody was
            // deactivated above and its children would be hidden with it.
            GameObject body = SpawnPrefabAt(bundle.holdBodyPrefab, holdBody, holdBody.transform.parent);
            HoldBody bodyComponent = body.GetComponent<HoldBody>();
            bodyComponent.SetAngles(angleStart, angleEnd);
            // The HoldBody component is used once to set the arc and is then destroyed; the body
            // object stays and is tracked so it can be removed later.
            Destroy(bodyComponent);
            holdNotePreviewGameobjects.Add(body);
        };
    }

    /// <summary>
    /// Spawns at the default's world pose, then zeroes the local position, so the object sits at
    /// its parent's origin; with parentOverride, that is the override's origin rather than the
    /// default's position.
    /// </summary>
    internal static GameObject SpawnPrefabAt(GameObject prefab, GameObject defaultSkin, Transform parentOverride = null)
    {
        GameObject spawnedObject = Instantiate(prefab, defaultSkin.transform.position, defaultSkin.transform.rotation, parentOverride == null ? defaultSkin.transform : parentOverride);
        spawnedObject.transform.localPosition = Vector3.zero;
        spawnedObject.SetLayerIncludingChildren(defaultSkin.gameObject.layer);
        return spawnedObject;
    }
}
