/*
 * Copies another disc's dash offset onto this object's Disc every frame so both scroll together.
 */
using Shapes;
using UnityEngine;

public class DiscReflector : MonoBehaviour
{
    public Disc targetDisc;

    private Disc disc;

    private void Start()
    {
        disc = GetComponent<Disc>();
    }

    private void Update()
    {
        disc.DashOffset = targetDisc.DashOffset;
    }
}
