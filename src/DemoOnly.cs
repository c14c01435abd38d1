/*
 * Deactivates its own GameObject each time it is enabled.
 */
using UnityEngine;

public class DemoOnly : MonoBehaviour
{
    void OnEnable()
    {
        gameObject.SetActive(false);
    }
}
