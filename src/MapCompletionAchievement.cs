/*
 * Tracks completion for each entry in a configured list of maps and grants the achievement when
 * all or any entries are done. Each finished map updates at most one entry, which is checked
 * against score thresholds and against modifier rules read from GameModifiers. Completion flags
 * live only in memory. SaveProgress packs them into an int bitmask and LoadProgress unpacks it, so
 * the order of entries in the list defines the bit positions.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;

[CreateAssetMenu(fileName = "MapCompletionAchievement", menuName = "ScriptableObjects/Achievements/MapCompletionAchievement")]
public class MapCompletionAchievement : Achievement, IMapEndAchievement
{
    private enum CompletionType
    {
        RequireAll,
        RequireAny
    }

    /// <summary>
    /// RequireAll on an empty list is met at once, because All is true with no elements; RequireAny
    /// on an empty list never is.
    /// </summary>
    [SerializeField, Space] private CompletionType completionType;

    [Serializable]
    private class MapCompletion
    {
        public bool anyMap;
        public Song map;

        [Space] public bool requireAccuracy;
        /// <summary>
        /// These are fractions from 0 to 1, compared directly against the values passed to
        /// OnMapFinished.
        /// </summary>
        [Range(0f, 1f)] public float accToAchieve;

        public bool requireCombo;
        [Range(0f, 1f)] public float comboToAchieve;

        public bool requireScorePercent;
        [Range(0f, 1f)] public float scorePercentToAchieve;

        [Space] public bool requireMods;
        public bool needsAuto;
        public bool needsNoFail;
        public bool needsSlowdown;
        public bool needsSpeedup;
        public bool needsNoHold;
        public bool needsEasy;
        public bool needsHard;
        public bool needsMirror;

        /// <summary>
        /// By default Auto and NoFail are forbidden, and the other disallow flags start off.
        /// </summary>
        public bool disallowMods = true;
        public bool disallowAuto = true;
        public bool disallowNoFail = true;
        public bool disallowSlowdown;
        public bool disallowSpeedup;
        public bool disallowNoHold;
        public bool disallowEasy;
        public bool disallowHard;
        public bool disallowMirror;

        /// <summary>
        /// This flag is not serialized into the asset; LoadProgress restores it from the saved
        /// bits.
        /// </summary>
        [NonSerialized] public bool completed;
    }

    [SerializeField] private MapCompletion[] mapsToAchieve;

    public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
    {
        // An entry for this exact song takes precedence over an anyMap entry; in each search only
        // the first match is used.
        MapCompletion map = mapsToAchieve.FirstOrDefault(map => map.map == song) ?? mapsToAchieve.FirstOrDefault(map => map.anyMap);

        if (map == null)
            return;

        // Thresholds are inclusive, so an accuracy of 0.9 against 0.9 passes. Any failed check
        // returns without marking the entry, and an entry that is already completed is never
        // cleared.
        if (map.requireAccuracy)
            if (accPercent < map.accToAchieve)
                return;

        if (map.requireCombo)
            if (comboPercent < map.comboToAchieve)
                return;

        if (map.requireScorePercent)
            if (scorePercent < map.scorePercentToAchieve)
                return;

        // Each needs flag requires that modifier to be on; the disallow block below can still
        // reject the same run.
        if (map.requireMods)
        {
            if (map.needsAuto)
                if (GameModifiers.Auto == false) return;

            if (map.needsNoFail)
                if (GameModifiers.NoFail == false) return;

            if (map.needsSlowdown)
                if (GameModifiers.Drowsy == false) return;

            if (map.needsSpeedup)
                if (GameModifiers.Rapid == false) return;

            if (map.needsNoHold)
                if (GameModifiers.NoHold == false) return;

            if (map.needsEasy)
                if (GameModifiers.Easy == false) return;

            if (map.needsHard)
                if (GameModifiers.Rough == false) return;

            if (map.needsMirror)
                if (GameModifiers.Reflection == false) return;
        }

        if (map.disallowMods)
        {
            if (map.disallowAuto)
                if (GameModifiers.Auto == true) return;

            if (map.disallowNoFail)
                if (GameModifiers.NoFail == true) return;

            if (map.disallowSlowdown)
                if (GameModifiers.Drowsy == true) return;

            if (map.disallowSpeedup)
                if (GameModifiers.Rapid == true) return;

            if (map.disallowNoHold)
                if (GameModifiers.NoHold == true) return;

            if (map.disallowEasy)
                if (GameModifiers.Easy == true) return;

            if (map.disallowHard)
                if (GameModifiers.Rough == true) return;

            if (map.disallowMirror)
                if (GameModifiers.Reflection == true) return;
        }

        map.completed = true;
    }

    public override bool CompletionCondition()
    {
        return completionType switch
        {
            CompletionType.RequireAll => mapsToAchieve.All(map => map.completed),
            CompletionType.RequireAny => mapsToAchieve.Any(map => map.completed),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    public override void LoadProgress()
    {
        var save = AchievementSaveSystem.GetAchievementProgress(displayName);

        achieved = save.achieved;
        claimed = save.claimed;

        // On a little-endian platform, bit i of this array is the 2^i bit written by SaveProgress.
        BitArray bitArray = new BitArray(BitConverter.GetBytes(save.achievementProgress));

        for (int i = 0; i < mapsToAchieve.Length; i++)
        {
            mapsToAchieve[i].completed = bitArray[i];
        }
    }

    public override void SaveProgress()
    {
        int bits = 0;

        for (int i = 0; i < mapsToAchieve.Length; i++)
        {
            if (mapsToAchieve[i].completed)
            {
                // Entry i sets bit 2^i, so entries 0 and 2 completed give 1 + 4 = 5.
                bits += (int)Mathf.Pow(2, i);
            }
        }

        // The saved achieved value is recomputed from the entries rather than taken from the
        // field.
        AchievementSaveSystem.UpdateAchievementProgress(displayName, CompletionCondition(), claimed, bits);
    }
}
