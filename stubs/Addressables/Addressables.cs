// Stand-in for Unity Addressables: LoadAssetAsync completes with the asset that the host registered for
// the key, else with a blank placeholder of the asked type (a GameObject prefab carrying the component
// for component types). Loads complete at once; Completed handlers run when added.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, object> assets = new Dictionary<string, object>();

        /// <summary>Registers the asset that loads under a key (host scene set-up and tests).</summary>
        public static void Register(string key, object asset) => assets[key] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            string k = key?.ToString() ?? "";
            if (!assets.TryGetValue(k, out object asset) || !(asset is T))
                assets[k] = asset = Placeholder(typeof(T), k);
            return new AsyncOperationHandle<T>((T)asset);
        }

        static object Placeholder(Type type, string key)
        {
            if (type == typeof(AudioClip)) return AudioClip.Create(key, 44100, 1, 44100, false);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = key };
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                return EngineLoop.CreatePrefab(key, typeof(Transform) == type ? new Type[0] : new[] { type }).GetComponent(type);
            return EngineLoop.CreatePrefab(key);
        }

        public static void Release<T>(AsyncOperationHandle<T> handle) { }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public AsyncOperationHandle(T result) { Result = result; }
        public T Result { get; }
        public bool IsDone => true;
        public float PercentComplete => 1;
        public event Action<AsyncOperationHandle<T>> Completed { add => value(this); remove { } }
    }
}
