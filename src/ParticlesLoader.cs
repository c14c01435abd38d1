/*
 * Loads a fixed list of particle prefabs through Addressables at startup and keeps each prefab's
 * ParticleSystem under its address name. GetParticles returns null before loading has begun. It
 * throws for a name that is not in the list or whose load has not completed yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public static class ParticlesLoader
{
    private static Dictionary<string, ParticleSystem> particleSystems;    
    [RuntimeInitializeOnLoadMethod]
    public static void LoadParticles()
    {
        particleSystems = new Dictionary<string, ParticleSystem>();    
        
        AsyncOperationHandle<GameObject> loadHandle;
        foreach (string particleName in particleNames)
        {
            loadHandle = Addressables.LoadAssetAsync<GameObject>(particleName);
            
            // A load that is already done is stored at once; otherwise the entry is added when the
            // load completes, so the dictionary can keep filling after this method returns.
            if (loadHandle.IsDone)
            {
                particleSystems.Add(particleName, loadHandle.Result.GetComponent<ParticleSystem>());

            }
            else
            {
                loadHandle.Completed += (handle) =>
                {
                    // The lambda captures this iteration's name, so each completion adds its
                    // system under its own key.
                    particleSystems.Add(particleName, handle.Result.GetComponent<ParticleSystem>());
                };
            }
            
        }
    }
    
    private static readonly string[] particleNames = new string[]
    {
        "BeamsParticles",
        "FireworksParticles",
        "SprinklesParticles",
        "StarsParticles",
    };

    public static ParticleSystem GetParticles(string name) => particleSystems?[name];

}
