// Stand-in for Lean Pool (Lean.Pool): Spawn reuses despawned clones of the same prefab; Despawn deactivates them, now or after a delay.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        /// <summary>Each live clone and the pool it was spawned from.</summary>
        public static readonly Dictionary<GameObject, LeanGameObjectPool> Links = new Dictionary<GameObject, LeanGameObjectPool>();
        static readonly Dictionary<GameObject, LeanGameObjectPool> pools = new Dictionary<GameObject, LeanGameObjectPool>();
        static readonly Dictionary<GameObject, int> spawnCount = new Dictionary<GameObject, int>();

        public static GameObject Spawn(GameObject prefab, Transform parent = null, bool worldPositionStays = false)
        {
            Transform t = prefab.transform;
            return worldPositionStays || parent == null ? Spawn(prefab, t.position, t.rotation, parent)
                : Spawn(prefab, parent.TransformPoint(t.localPosition), parent.rotation * t.localRotation, parent);
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if (prefab == null) { Debug.LogError("Attempting to spawn a null prefab."); return null; }
            LeanGameObjectPool pool = PoolFor(prefab);
            GameObject clone = pool.Spawn(position, rotation, parent);
            Links[clone] = pool;
            spawnCount[clone] = spawnCount.TryGetValue(clone, out int n) ? n + 1 : 1;
            return clone;
        }

        public static T Spawn<T>(T prefab, Transform parent = null, bool worldPositionStays = false) where T : Component
            => prefab == null ? null : Spawn(prefab.gameObject, parent, worldPositionStays).GetComponent<T>();
        public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
            => prefab == null ? null : Spawn(prefab.gameObject, position, rotation, parent).GetComponent<T>();
        public static void Despawn(GameObject clone, float delay = 0)
        {
            if (clone == null) return;
            if (delay > 0)
            {
                spawnCount.TryGetValue(clone, out int spawn);
                EngineLoop.Delay(delay, () => { if (!spawnCount.TryGetValue(clone, out int now) || now == spawn) Despawn(clone); });
                return;
            }
            if (Links.TryGetValue(clone, out LeanGameObjectPool pool))
            {
                Links.Remove(clone);
                if (pool) { pool.Despawn(clone); return; }
            }
            else if (!clone.activeSelf) return;
            else Debug.LogWarning("You're attempting to despawn " + clone.name + ", but it wasn't spawned from a pool; it will be destroyed.");
            Object.Destroy(clone);
        }

        static LeanGameObjectPool PoolFor(GameObject prefab)
        {
            if (pools.TryGetValue(prefab, out LeanGameObjectPool pool) && pool) return pool;
            foreach (GameObject dead in Links.Where(l => !l.Key || !l.Value).Select(l => l.Key).ToArray()) Links.Remove(dead);
            foreach (GameObject dead in spawnCount.Keys.Where(k => !k).ToArray()) spawnCount.Remove(dead);
            pool = new GameObject(prefab.name + " (Pool)").AddComponent<LeanGameObjectPool>();
            pool.Prefab = prefab;
            pools[prefab] = pool;
            return pool;
        }
    }

    /// <summary>One prefab's pool: a scene object that holds its despawned clones, inactive, as children.</summary>
    public class LeanGameObjectPool : MonoBehaviour
    {
        public GameObject Prefab;
        readonly List<GameObject> despawned = new List<GameObject>();
        public int Spawned { get; private set; }

        /// <summary>
        /// Reuses the most recently despawned clone first. Unlike the real LeanGameObjectPool, it
        /// has no capacity, preload or spawn and despawn notification settings, so a clone's
        /// components are never told that they were spawned or despawned.
        /// </summary>
        internal GameObject Spawn(Vector3 position, Quaternion rotation, Transform parent)
        {
            despawned.RemoveAll(c => !c);
            GameObject clone;
            if (despawned.Count > 0)
            {
                clone = despawned[despawned.Count - 1];
                despawned.RemoveAt(despawned.Count - 1);
                clone.transform.SetParent(parent, false);
                clone.transform.SetPositionAndRotation(position, rotation);
                clone.SetActive(true);
            }
            else
            {
                clone = Instantiate(Prefab, parent, false);
                clone.transform.SetPositionAndRotation(position, rotation);
                clone.name = Prefab.name + " " + (Spawned + despawned.Count + 1);
                clone.SetActive(true);
            }
            Spawned++;
            return clone;
        }

        internal void Despawn(GameObject clone)
        {
            clone.SetActive(false);
            clone.transform.SetParent(transform, false);
            despawned.Add(clone);
            Spawned = System.Math.Max(0, Spawned - 1);
        }
    }
}
