// Stand-in for the OsuParsers library: a small reader of the .osu beatmap text format
// ([Metadata] names, the slider multiplier of [Difficulty], [TimingPoints], [HitObjects]: what the converter reads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OsuParsers.Beatmaps;
using OsuParsers.Beatmaps.Objects;

namespace OsuParsers.Beatmaps.Sections
{
    public class BeatmapMetadataSection
    {
        public string Title = "", Artist = "", Creator = "", Version = "";
    }

    public class BeatmapDifficultySection
    {
        /// <summary>
        /// Only the slider multiplier is kept here; the OsuParsers difficulty section also holds HP
        /// drain, circle size, overall difficulty, approach rate and slider tick rate.
        /// </summary>
        public double SliderMultiplier = 1.4;
    }
}

namespace OsuParsers.Beatmaps.Objects
{
    public class TimingPoint
    {
        public int Offset;
        /// <summary>Ms per beat; negative on inherited points, where -100/BeatLength is the slider velocity multiplier.</summary>
        public double BeatLength;
        public bool Inherited;
    }

    public class HitObject
    {
        public int StartTime, EndTime;
        public bool IsNewCombo;
    }

    public class HitCircle : HitObject { }

    public class Slider : HitObject
    {
        public int Repeats = 1;
        public double PixelLength;
    }

    public class Spinner : HitObject { }
}

namespace OsuParsers.Beatmaps
{
    public class Beatmap
    {
        public Sections.BeatmapMetadataSection MetadataSection = new Sections.BeatmapMetadataSection();
        public Sections.BeatmapDifficultySection DifficultySection = new Sections.BeatmapDifficultySection();
        public List<TimingPoint> TimingPoints = new List<TimingPoint>();
        public List<HitObject> HitObjects = new List<HitObject>();
    }
}

namespace OsuParsers.Decoders
{
    public static class BeatmapDecoder
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);
        static int I(string s) => (int)Math.Round(D(s));

        public static Beatmap Decode(string path) => Decode(File.ReadAllLines(path));

        public static Beatmap Decode(IEnumerable<string> lines)
        {
            var map = new Beatmap();
            string section = "";
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                // Sections other than these four are skipped, so [General], [Editor], [Events] and
                // [Colours] leave nothing on the map, unlike OsuParsers, which decodes them.
                switch (section)
                {
                    case "Metadata": case "Difficulty":
                        int colon = line.IndexOf(':');
                        if (colon > 0) KeyValue(map, line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                        break;
                    case "TimingPoints": map.TimingPoints.Add(ParseTimingPoint(line)); break;
                    case "HitObjects": map.HitObjects.Add(ParseHitObject(map, line)); break;
                }
            }
            return map;
        }

        static void KeyValue(Beatmap map, string key, string v)
        {
            var m = map.MetadataSection;
            // Keys other than these five are dropped here, whereas OsuParsers also reads keys such
            // as TitleUnicode, Source, Tags and the beatmap IDs.
            switch (key)
            {
                case "Title": m.Title = v; break;
                case "Artist": m.Artist = v; break;
                case "Creator": m.Creator = v; break;
                case "Version": m.Version = v; break;
                case "SliderMultiplier": map.DifficultySection.SliderMultiplier = D(v); break;
            }
        }

        // time,beatLength,meter,sampleSet,sampleIndex,volume,uninherited,effects
        static TimingPoint ParseTimingPoint(string line)
        {
            var f = line.Split(',');
            var tp = new TimingPoint { Offset = I(f[0]), BeatLength = D(f[1]) };
            tp.Inherited = f.Length > 6 ? f[6].Trim() == "0" : tp.BeatLength < 0;
            return tp;
        }

        // x,y,time,type,hitSound,objectParams...,hitSample
        static HitObject ParseHitObject(Beatmap map, string line)
        {
            var f = line.Split(',');
            int type = I(f[3]);
            HitObject h;
            if ((type & 2) != 0)
            {
                h = new Slider { Repeats = I(f[6]), PixelLength = D(f[7]) };
            }
            else if ((type & 8) != 0) h = new Spinner();
            else if ((type & 128) != 0) h = new HitObject();
            else h = new HitCircle();

            h.StartTime = h.EndTime = I(f[2]);
            h.IsNewCombo = (type & 4) != 0;
            if (h is Slider sl) sl.EndTime = sl.StartTime + (int)Math.Round(SliderDuration(map, sl));
            else if (h is Spinner) h.EndTime = I(f[5]);
            else if ((type & 128) != 0) h.EndTime = I(f[5].Split(':')[0]);
            return h;
        }

        // duration = length / (SliderMultiplier * 100 * SV) * beatLength * slides
        static double SliderDuration(Beatmap map, Slider s)
        {
            TimingPoint red = null, current = null;
            foreach (var tp in map.TimingPoints)
            {
                if (tp.Offset > s.StartTime) continue;
                if (current == null || tp.Offset >= current.Offset) current = tp;
                if (!tp.Inherited && (red == null || tp.Offset >= red.Offset)) red = tp;
            }
            if (red == null) red = map.TimingPoints.FirstOrDefault(tp => !tp.Inherited);
            double beatLength = red != null ? red.BeatLength : 500;
            double sv = current != null && current.Inherited && current.BeatLength < 0
                ? Math.Min(10, Math.Max(0.1, -100 / current.BeatLength)) : 1;
            return s.PixelLength / (map.DifficultySection.SliderMultiplier * 100 * sv) * beatLength * s.Repeats;
        }
    }
}
