using UnityEngine;

// Used as a container for all the holdnote prefabs
public class HoldNoteSkinBundle : MonoBehaviour
{
    public GameObject holdStartPrefab;
    public GameObject holdBodyPrefab;
    public GameObject holdEndPrefab;
}
