/*
 * Holds four rising judgement thresholds (perfect, great, ok, miss) and chooses a preset from the
 * global GameModifiers flags. Each preset property builds a new struct on every read.
 */
using System;
using UnityEngine;

#nullable disable
namespace DentedPixel
{
  [Serializable]
  public struct JudgementTimings
  {
    /// <summary>
    /// In each preset the thresholds rise from perfect to miss, e.g. Normal is 40 &lt; 80 &lt; 120
    /// &lt; 145.
    /// </summary>
    public int perfect;
    public int great;
    public int ok;
    public int miss;

    public static JudgementTimings GetForCurrentDifficulty()
    {
      // Rough is checked first, so if both Rough and Easy are set, Hard wins; with neither set,
      // Normal is used.
      return GameModifiers.Rough ? JudgementTimings.Hard : (GameModifiers.Easy ? JudgementTimings.Easy : JudgementTimings.Normal);
    }

    public static JudgementTimings Normal
    {
      get
      {
        return new JudgementTimings()
        {
          perfect = 40,
          great = 80,
          ok = 120,
          miss = 145
        };
      }
    }

    public static JudgementTimings Easy
    {
      get
      {
        return new JudgementTimings()
        {
          perfect = 60,
          great = 100,
          ok = 140,
          miss = 155
        };
      }
    }

    /// <summary>
    /// Every Hard threshold is below Normal's, and every Easy threshold is above it.
    /// </summary>
    public static JudgementTimings Hard
    {
      get
      {
        return new JudgementTimings()
        {
          perfect = 25,
          great = 50,
          ok = 80,
          miss = 110
        };
      }
    }
  }
}
