using UnityEngine;

public class PlayerNoteSkin : PlayerSkin
{
    private void Awake()
    {
        disableOnSwap = false;
    }

    protected override void PostProcessSpawnedSkin(GameObject spawnedSkin)
    {
        spawnedSkin.transform.SetParent(transform);
        spawnedSkin.transform.localScale = Vector3.one;

        GetComponent<Shapes.ShapeRenderer>().enabled = false;

        HiddenNoteBehaviour HNB = GetComponentInParent<HiddenNoteBehaviour>();

        if (HNB != null)
        {
            HNB.InitShapes();
        }
    }
}
