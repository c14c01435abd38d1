// Stand-in for the Megacool SDK (GIF/screenshot sharing): starts, prints and keeps the shares asked for and shares nothing.
using System.Collections.Generic;

public enum MegacoolSharingStrategy { CHANNEL, LINK }

public class MegacoolRecordingConfig { }

public class MegacoolShareConfig
{
    public string Message { get; set; }
    public string ModalTitle { get; set; }
    public MegacoolSharingStrategy Strategy { get; set; }
}

public class Megacool
{
    public enum GifColorTableType { GifColorTableFixed, GifColorTableAnalyzeFirst, GifColorTableDynamic }

    static Megacool instance;
    public static Megacool Instance => instance ??= new Megacool();

    public bool Started { get; private set; }
    public GifColorTableType GifColorTable { get; set; }
    /// <summary>For the host and tests: the share configurations the game asked for.</summary>
    public readonly List<MegacoolShareConfig> Shares = new List<MegacoolShareConfig>();

    public void Start() => Started = true;
    public void ShareScreenshot(MegacoolRecordingConfig recordingConfig = null, MegacoolShareConfig shareConfig = null)
    {
        Shares.Add(shareConfig ?? new MegacoolShareConfig());
        UnityEngine.Debug.Log($"Megacool share ({Shares[^1].ModalTitle}): {Shares[^1].Message}");
    }
}
