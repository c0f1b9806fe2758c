/*
 * Sandbox folder helpers (WPF-free).
 */
using System.IO;
using System.Linq;

namespace com.ibm.team.filesystem.ui.util
{
    public static class SandboxUtil
    {
        /// <summary>The name of the sandbox's first top-level folder, or null when it has none.</summary>
        public static string GetATopLevelFolderInTheSandbox(string sandbox)
        {
            return Directory.Exists(sandbox) ? Directory.GetDirectories(sandbox).Select(Path.GetFileName).OrderBy(n => n).FirstOrDefault() : null;
        }
    }
}
