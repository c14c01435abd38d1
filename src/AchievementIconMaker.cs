/*
 * Declares a component with no members, so adding it has no effect at runtime.
 */
using UnityEngine;

public class AchievementIconMaker : MonoBehaviour
{
}
