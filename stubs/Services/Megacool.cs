// Stand-in for the Megacool SDK (GIF/screenshot sharing): shares nothing; prints and keeps each share the game asks for.
using System.Collections.Generic;

public enum MegacoolSharingStrategy { LINK }

public class MegacoolRecordingConfig { }

public class MegacoolShareConfig
{
    public string Message { get; set; }
    public string ModalTitle { get; set; }
    public MegacoolSharingStrategy Strategy { get; set; }
}

public class Megacool
{
    public enum GifColorTableType { GifColorTableAnalyzeFirst }

    static Megacool instance;
    public static Megacool Instance => instance ??= new Megacool();

    public GifColorTableType GifColorTable { get; set; }
    /// <summary>For the host and tests: the shares the game asked for, oldest first.</summary>
    public readonly List<MegacoolShareConfig> Shares = new List<MegacoolShareConfig>();

    /// <summary>Nothing to start: no recording is made.</summary>
    public void Start() { }

    public void ShareScreenshot(MegacoolRecordingConfig recordingConfig, MegacoolShareConfig shareConfig)
    {
        Shares.Add(shareConfig);
        UnityEngine.Debug.Log($"Megacool share ({shareConfig.ModalTitle}): {shareConfig.Message}");
    }
}
