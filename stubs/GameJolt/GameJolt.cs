// Stand-in for the GameJolt Unity API's scores: tables kept in memory (one best score per player), answers on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using GameJolt.API.Objects;
using UnityEngine;

namespace GameJolt.API.Objects
{
    public class Score
    {
        public int Value { get; set; }
        public string Text { get; set; }
        public string Extra { get; set; }
        public string UserName { get; set; }
        public string GuestName { get; set; }
        public string PlayerName => string.IsNullOrEmpty(UserName) ? GuestName : UserName;

        public Score(int value, string text, string guestName = "", string extra = "")
        {
            Value = value;
            Text = text;
            GuestName = guestName;
            Extra = extra;
        }

        public override string ToString() => $"GameJolt - Score: {Value} ({Text}) by {PlayerName}";
    }
}

namespace GameJolt.API
{
    public static class Scores
    {
        sealed class Entry { public Score score; public long order; }
        static readonly Dictionary<int, List<Entry>> tables = new Dictionary<int, List<Entry>>();
        static long added;

        static List<Entry> Table(int table)
        {
            if (!tables.TryGetValue(table, out List<Entry> list)) tables[table] = list = new List<Entry>();
            return list;
        }

        static IEnumerable<Score> Ranked(int table) => Table(table).OrderByDescending(e => e.score.Value).ThenBy(e => e.order).Select(e => e.score);

        /// <summary>Adds a guest's score; a table keeps only each player's best one.</summary>
        public static void Add(int value, string text, string guestName, int table = 0, string extra = "", Action<bool> callback = null)
            => Add(new Score(value, text, guestName, extra), table, extra, callback);

        public static void Add(Score score, int table = 0, string extra = "", Action<bool> callback = null)
        {
            if (score == null || string.IsNullOrEmpty(score.PlayerName)) { NextFrame.Post(() => callback?.Invoke(false)); return; }
            score.Extra = extra ?? score.Extra ?? "";
            List<Entry> list = Table(table);
            Entry old = list.FirstOrDefault(e => string.Equals(e.score.PlayerName, score.PlayerName, StringComparison.OrdinalIgnoreCase));
            if (old == null) list.Add(new Entry { score = score, order = ++added });
            else if (score.Value > old.score.Value) { old.score = score; old.order = ++added; }
            NextFrame.Post(() => callback?.Invoke(true));
        }

        /// <summary>The table's best scores; onlyUser gives none, since no GameJolt user is signed in.</summary>
        public static void Get(Action<Score[]> callback, int table = 0, int limit = 10, bool onlyUser = false)
        {
            Score[] result = onlyUser ? new Score[0] : Ranked(table).Take(Math.Max(0, limit)).ToArray();
            NextFrame.Post(() => callback?.Invoke(result));
        }

        /// <summary>The named guest's scores in the table, best first.</summary>
        public static void Get(string guest, Action<Score[]> callback, int table = 0, int limit = 10)
        {
            Score[] result = Ranked(table).Where(s => string.Equals(s.PlayerName, guest, StringComparison.OrdinalIgnoreCase)).Take(Math.Max(0, limit)).ToArray();
            NextFrame.Post(() => callback?.Invoke(result));
        }

        /// <summary>The place the value would take in the table: 1 + the number of better scores.</summary>
        public static void GetRank(int value, int table = 0, Action<int> callback = null)
        {
            int rank = 1 + Table(table).Count(e => e.score.Value > value);
            NextFrame.Post(() => callback?.Invoke(rank));
        }

        /// <summary>For the host and tests: empties every table.</summary>
        public static void Clear() { tables.Clear(); added = 0; }
    }
}
