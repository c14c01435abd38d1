// Stand-in for StandaloneFileBrowser (SFB): no dialog is shown; an open-file panel answers with the path(s) the host
// queued in NextPaths, leaving out those its filters do not offer (an empty answer is a cancelled panel).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;
        /// <summary>The name is what the dialog would show; no dialog is shown.</summary>
        public ExtensionFilter(string filterName, params string[] filterExtensions) => Extensions = filterExtensions;
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Host setting: what the user picks in the next panel (used up by it).</summary>
        public static List<string> NextPaths { get; set; } = new List<string>();

        /// <summary>Calls back at once with the queued paths of the filters' extensions ("" or "*" takes any); the first only unless multiselect.</summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string[] offered = extensions.SelectMany(f => f.Extensions).ToArray();
            bool Offered(string path) => offered.Any(e => e == "" || e == "*"
                || string.Equals(Path.GetExtension(path).TrimStart('.'), e, StringComparison.OrdinalIgnoreCase));
            string[] picked = NextPaths.Where(p => !string.IsNullOrEmpty(p) && Offered(p)).ToArray();
            NextPaths = new List<string>();
            cb(multiselect ? picked : picked.Take(1).ToArray());
        }
    }
}
