/*
 * Wraps the shell call that looks up a special folder by CSIDL number, such as
 * CSIDL_LOCAL_APPDATA. The path comes back through an out parameter and the Win32 error code as
 * the return value.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Microsoft.LiveFX
{
    internal sealed class InteropHelpers
    {
        public const int CSIDL_LOCAL_APPDATA = 28;

        [DllImport("shell32", EntryPoint = "SHGetSpecialFolderPath", SetLastError = true)]
        private static extern bool SHGetSpecialFolderPath(
            nint hwndOwner,    // hwndOwner is no longer supported and must be set to zero;
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate);

        private InteropHelpers() { }

        /// <summary>
        /// Returns 0 with the path when the buffer was filled. Otherwise path stays null and the
        /// last Win32 error is returned, which SetLastError on the import makes available. fCreate
        /// false means a missing folder is not created.
        /// </summary>
        public static int GetShellFolderPath(int nFolder, out string path)
        {
            int lastError = 0;
            path = null;
            // The shell call requires a buffer of at least MAX_PATH characters, which is 260.
            StringBuilder sbPath = new StringBuilder(260);
            SHGetSpecialFolderPath(System.IntPtr.Zero, sbPath, nFolder, false);

            if (sbPath.Length > 0)
            {
                path = sbPath.ToString();
            }
            else
            {
                lastError = Marshal.GetLastWin32Error();
            }

            return lastError;
        }
    }
}
