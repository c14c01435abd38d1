// Stand-in for StandaloneFileBrowser (SFB): no dialog is shown; each panel answers with the path(s) the host queued in NextPaths
// (an open-file panel only with those of its types, as its dialog offers no others).
using System;
using System.Collections.Generic;
using System.IO;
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

        static string[] Answer(string title, bool multiselect, params string[] extensions)
        {
            LastTitle = title;
            // no extension, "" or "*" offers every file
            bool Offered(string path) => extensions.Length == 0 || extensions.Any(e => e == "" || e == "*"
                || string.Equals(Path.GetExtension(path).TrimStart('.'), e, StringComparison.OrdinalIgnoreCase));
            string[] paths = (NextPaths ?? new List<string>()).Where(p => !string.IsNullOrEmpty(p) && Offered(p)).ToArray();
            NextPaths = new List<string>();
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        static string[] Of(ExtensionFilter[] filters) => (filters ?? new ExtensionFilter[0]).SelectMany(f => f.Extensions ?? new string[0]).ToArray();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) => Answer(title, multiselect, extension ?? "");
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => Answer(title, multiselect, Of(extensions));
        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb) => cb?.Invoke(OpenFilePanel(title, directory, extension, multiselect));
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb) => cb?.Invoke(OpenFilePanel(title, directory, extensions, multiselect));
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) => Answer(title, multiselect);
        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb) => cb?.Invoke(Answer(title, multiselect));
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Answer(title, false).FirstOrDefault() ?? "";
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) => Answer(title, false).FirstOrDefault() ?? "";
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb) => cb?.Invoke(SaveFilePanel(title, directory, defaultName, extension));
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb) => cb?.Invoke(SaveFilePanel(title, directory, defaultName, extensions));
    }
}
