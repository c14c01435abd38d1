/*
 * Starts Addressables loads for every non-empty skin address in the saved loadout and keeps each
 * handle keyed by its address. LoadSkins must run first. After that, callers can wait with the
 * YieldAsyncHandles coroutine or poll IsDoneLoading, fetch a handle with GetSkin, and release all
 * handles with UnloadSkins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SkinLoader : MonoBehaviour
{
    private static string[] skinsToPreload;
    private static Dictionary<string, AsyncOperationHandle<Object>> loadedSkins;
    
    public static void UnloadSkins()
    {
        if (loadedSkins == null || loadedSkins.Count == 0)
            return;
            
        foreach (KeyValuePair<string, AsyncOperationHandle<Object>> handle in loadedSkins)
        {
            Addressables.Release(handle.Value);
        }
    }
    
    public static void LoadSkins()
    {
        // Rebuilds the address list from the current loadout on each call.
        GetSkinsToPreload();

        loadedSkins = new Dictionary<string, AsyncOperationHandle<Object>>();

        foreach (string element in skinsToPreload)
        {
            AsyncOperationHandle<Object> skinToLoad = Addressables.LoadAssetAsync<Object>(element);
            loadedSkins.Add(element, skinToLoad);
        }
    }

    private static void GetSkinsToPreload()
    {
        var loadout = CosmeticsManager.GetLoadout();

        List<string> skins = new List<string>();
        foreach (var element in loadout)
        {
            // An empty address means the default skin, which has nothing to load.
            if(string.IsNullOrEmpty(element.Value))
                continue;
            skins.Add(element.Value);
        }

        skinsToPreload = skins.ToArray();
    }

    public static IEnumerator YieldAsyncHandles()
    {
        // Waits one frame before checking the handles; each handle still running is then yielded,
        // so the coroutine resumes only after it completes.
        yield return null;
        foreach (KeyValuePair<string, AsyncOperationHandle<Object>> handle in loadedSkins)
        {
            if (!handle.Value.IsDone)
            {
                yield return handle.Value;
            }
        }
    }

    public static void Print()
    {
        loadedSkins.ForEach(skin => Debug.Log(skin.Value.PercentComplete));
    }

    public static bool IsDoneLoading()
    {
        return loadedSkins.All(skin => skin.Value.IsDone);
    }

    public static AsyncOperationHandle<Object> GetSkin(string assetAddress)
    {
        // Throws KeyNotFoundException for any address that LoadSkins did not start, such as the
        // empty default.
        return loadedSkins[assetAddress];
    }
}
