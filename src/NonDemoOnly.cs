/*
 * Declares no members, so it adds no behavior of its own to the object it is on.
 */
using UnityEngine;

public class NonDemoOnly : MonoBehaviour
{
    
}
