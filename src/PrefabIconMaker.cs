/*
 * An empty component marked to run in both edit mode and play mode.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
 
[ExecuteAlways]
public class PrefabIconMaker : MonoBehaviour
{
}
