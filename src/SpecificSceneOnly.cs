/*
 * Deactivates its game object on enable unless the active scene's path matches the serialized
 * scene reference.
 */
using Tymski;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpecificSceneOnly : MonoBehaviour
{
    [SerializeField] private SceneReference scene;

    private void OnEnable()
    {
        if (SceneManager.GetActiveScene().path != scene.ScenePath)
        {
            gameObject.SetActive(false);
        }
    }
}
