// Stand-in for the leaderboard package's CoroutineLeaderboardServerBridge and LeaderboardEntry: an in-memory server answering on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class LeaderboardEntry
{
    public string name;
    public string value;
    public LeaderboardEntry(string name, string value) { this.name = name; this.value = value; }
    public int GetValueAsInt() => (int)Math.Round(GetValueAsFloat());
    public float GetValueAsFloat() => float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0;
}

public class CoroutineLeaderboardServerBridge : MonoBehaviour
{
    static readonly Dictionary<string, double> server = new Dictionary<string, double>();

    /// <summary>Host setting: false makes every request fail (an unreachable server).</summary>
    public static bool ServerReachable { get; set; } = true;
    public void SendUserValue(string userName, float value, Action onSuccess, Action onFail) => Send(userName, value, onSuccess, onFail);

    static void Send(string userName, double value, Action onSuccess, Action onFail)
    {
        bool ok = ServerReachable && !string.IsNullOrEmpty(userName);
        if (ok && (!server.TryGetValue(userName, out double old) || value > old)) server[userName] = value;
        NextFrame.Post(() => (ok ? onSuccess : onFail)?.Invoke());
    }

    /// <summary>Entries ranked best first, from index start, at most count of them.</summary>
    public void RequestEntries(int start, int count, Action<List<LeaderboardEntry>> onSuccess, Action onFail)
    {
        List<LeaderboardEntry> page = server.OrderByDescending(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal)
            .Skip(Math.Max(0, start)).Take(Math.Max(0, count))
            .Select(e => new LeaderboardEntry(e.Key, e.Value.ToString(CultureInfo.InvariantCulture))).ToList();
        bool ok = ServerReachable;
        NextFrame.Post(() => { if (ok) onSuccess?.Invoke(page); else onFail?.Invoke(); });
    }

    /// <summary>For the host and tests: empties the server.</summary>
    public static void ClearServer() => server.Clear();
}
