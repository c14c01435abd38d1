// Stand-in for StandaloneFileBrowser (SFB): no dialog is shown; each panel answers with the path(s) the host queued in NextPaths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Host setting: what the user picks in the next panel (consumed by it); empty stands for a cancelled panel.</summary>
        public static List<string> NextPaths { get; set; } = new List<string>();
        /// <summary>The title of the last panel the game opened (null when none).</summary>
        public static string LastTitle { get; private set; }

        static string[] Answer(string title, bool multiselect)
        {
            LastTitle = title;
            string[] paths = (NextPaths ?? new List<string>()).Where(p => !string.IsNullOrEmpty(p)).ToArray();
            NextPaths = new List<string>();
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) => Answer(title, multiselect);
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => Answer(title, multiselect);
        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb) => cb?.Invoke(Answer(title, multiselect));
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb) => cb?.Invoke(Answer(title, multiselect));
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) => Answer(title, multiselect);
        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb) => cb?.Invoke(Answer(title, multiselect));
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer(title, false).FirstOrDefault() ?? "";
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) => Answer(title, false).FirstOrDefault() ?? "";
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb) => cb?.Invoke(SaveFilePanel(title, directory, defaultName, extension));
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb) => cb?.Invoke(SaveFilePanel(title, directory, defaultName, extensions));
    }
}
