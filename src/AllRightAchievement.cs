/*
 * Grants the achievement when a map ends with no wrong input. RegisterEvents caches the touch and
 * button input components on the Player-tagged object, subscribes to both, and resets the flag.
 * Any wrong input clears the flag until the next registration. UnRegisterEvents uses those cached
 * references, so it must follow RegisterEvents.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AllRightAchievement", menuName = "ScriptableObjects/Achievements/AllRightAchievement")]
public class AllRightAchievement : CustomEventAchievement, IMapEndAchievement
{
    [System.NonSerialized]
    private bool canAchieve = true;

    [System.NonSerialized]
    private TouchInput touchInput;

    [System.NonSerialized]
    private ButtonInput buttonInput;

    public override void RegisterEvents()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        touchInput = player.GetComponent<TouchInput>();
        buttonInput = player.GetComponent<ButtonInput>();

        touchInput.OnInput += CheckInput;
        buttonInput.OnInput += CheckInput;

        canAchieve = true;
    }

    public override void UnRegisterEvents()
    {
        touchInput.OnInput -= CheckInput;
        buttonInput.OnInput -= CheckInput;
    }

    private void CheckInput(bool right)
    {
        if (!right)
            canAchieve = false;
    }

    public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
    {
        if (canAchieve)
            achieved = true;
    }
}
