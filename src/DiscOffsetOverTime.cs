/*
 * Scrolls the Disc on the same object by advancing its dash offset at speed per second, dropping
 * back by 1 past 1.
 */
using Shapes;
using UnityEngine;

public class DiscOffsetOverTime : MonoBehaviour
{
    [SerializeField] private float speed = 1;

    private Disc disc;

    private void Awake()
    {
        disc = GetComponent<Disc>();
    }

    private void Update()
    {
        disc.DashOffset += speed * Time.deltaTime;

        if (disc.DashOffset > 1)
        {
            disc.DashOffset -= 1;
        }
    }
}
