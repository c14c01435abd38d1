using UnityEngine;

/// <summary>Skin object that will replace the main disc of a song</summary>
public class PlayerDiscSkin : PlayerSkin
{
    [SerializeField] private Transform reflection;

    private void Awake()
    {
        disableOnSwap = false;
    }

    protected override void PostProcessSpawnedSkin(GameObject spawnedSkin)
    {
        // Replace the disc with the skin
        spawnedSkin.transform.SetParent(transform);
        spawnedSkin.transform.localScale = Vector3.one;

        // Remove the default disc
        GetComponent<Shapes.Disc>().enabled = false;

        // Reflections    
        reflection.gameObject.SetActive(false);
        GameObject reflectionObject = Instantiate(spawnedSkin, reflection.position, reflection.rotation, reflection.parent);
        reflectionObject.transform.localScale = reflection.localScale;

        DiscReflector reflectionBefore = reflection.GetComponent<DiscReflector>(); // Before = reflection just below the spawned skin
        DiscReflector reflectionAfter = reflectionObject.AddComponent<DiscReflector>(); // After = reflection just above the spawned skin

        DiscReflector root = spawnedSkin.AddComponent<DiscReflector>(); // Root = spawned skin

        reflectionAfter.targetDisc = reflectionBefore.targetDisc;
        root.targetDisc = reflectionBefore.targetDisc;

        Color reflectionColor = reflection.GetComponent<Shapes.Disc>().Color;

        foreach (Shapes.ShapeRenderer renderer in reflectionObject.GetComponentsInChildren<Shapes.ShapeRenderer>())
        {
            renderer.SortingOrder = -2;
            renderer.Color *= reflectionColor;
        }
    }
}
