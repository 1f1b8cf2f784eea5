/*
 * Expands percent-delimited tokens such as %APPDATA% inside a path string into folder paths of the
 * current machine and user. The token table is filled once, when the class is first used. Most
 * values come from Environment.GetFolderPath; folders without a SpecialFolder member come from
 * SHGetFolderPath through GetSpecialFolderPath. GetPath then walks the table and substitutes each
 * token in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CALTETIX.ProgramUpdate.Common.Utils
{
    public class KnowFoldersUtils
    {
        /// <summary>
        /// Win32 call that takes a CSIDL folder number, returns an HRESULT that is zero on success,
        /// and writes the path into pszPath.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        /// <summary>
        /// Keys carry both percent signs, so no key occurs inside another: %ALTSTARTUP% is not
        /// matched within %COMMON_ALTSTARTUP%. Values are computed during type initialization and
        /// are not refreshed afterwards. A folder that does not exist on this system, or a failed
        /// shell lookup, yields an empty string, so its token simply disappears. %WORKDIR% is
        /// always mapped to empty, and %COMPUTERSNEARME% becomes the machine name rather than a
        /// folder.
        /// </summary>
        private static readonly Dictionary<string, string> KNOWN_FOLDERS = new Dictionary<string, string> {
                { "%WORKDIR%", "" },
                { "%ADMINTOOLS%", Environment.GetFolderPath(Environment.SpecialFolder.AdminTools) },
                { "%COMMON_ADMINTOOLS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonAdminTools) },
                { "%ALTSTARTUP%", GetSpecialFolderPath(29) },
                { "%COMMON_ALTSTARTUP%", GetSpecialFolderPath(30) },
                { "%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) },
                { "%COMMON_APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) },
                { "%BITBUCKET%", GetSpecialFolderPath(10) },
                { "%CDBURN_AREA%", Environment.GetFolderPath(Environment.SpecialFolder.CDBurning) },
                { "%COMMON_OEM_LINKS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonOemLinks) },
                { "%COMPUTERSNEARME%", Environment.MachineName },
                { "%CONNECTIONS%", GetSpecialFolderPath(49) },
                { "%CONTROLS%", GetSpecialFolderPath(3) },
                { "%COOKIES%", Environment.GetFolderPath(Environment.SpecialFolder.Cookies) },
                { "%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.Desktop) },
                { "%DESKTOPDIRECTORY%", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) },
                { "%COMMON_DESKTOPDIRECTORY%", Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) },
                { "%DRIVES%", GetSpecialFolderPath(17) },
                { "%FAVORITES%", Environment.GetFolderPath(Environment.SpecialFolder.Favorites) },
                { "%COMMON_FAVORITES%", GetSpecialFolderPath(31) },
                { "%FONTS%", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) },
                { "%HISTORY%", Environment.GetFolderPath(Environment.SpecialFolder.History) },
                { "%INTERNET%", GetSpecialFolderPath(1) },
                { "%INTERNET_CACHE%", Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) },
                { "%LOCAL_APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
                { "%MYDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
                { "%COMMON_DOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) },
                { "%MYMUSIC%",Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) },
                { "%COMMON_MUSIC%", Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic) },
                { "%MYPICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) },
                { "%COMMON_PICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures) },
                { "%MYVIDEO%", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) },
                { "%COMMON_VIDEO%", Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos) },
                { "%NETHOOD%", GetSpecialFolderPath(19) },
                { "%NETWORK%", Environment.GetFolderPath(Environment.SpecialFolder.NetworkShortcuts) },
                { "%PERSONAL%", Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
                { "%PRINTERS%", Environment.GetFolderPath(Environment.SpecialFolder.PrinterShortcuts) },
                { "%PRINTHOOD%", GetSpecialFolderPath(27) },
                { "%PROFILE%", GetSpecialFolderPath(40) },
                { "%PROGRAM_FILES%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) },
                { "%PROGRAM_FILESX86%", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) },
                { "%PROGRAM_FILES_COMMON%", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) },
                { "%PROGRAM_FILES_COMMONX86%", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) },
                { "%PROGRAMS%", Environment.GetFolderPath(Environment.SpecialFolder.Programs) },
                { "%COMMON_PROGRAMS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) },
                { "%RECENT%", Environment.GetFolderPath(Environment.SpecialFolder.Recent) },
                { "%RESOURCES%", Environment.GetFolderPath(Environment.SpecialFolder.Resources) },
                { "%RESOURCES_LOCALIZED%", Environment.GetFolderPath(Environment.SpecialFolder.LocalizedResources) },
                { "%SENDTO%", Environment.GetFolderPath(Environment.SpecialFolder.SendTo) },
                { "%STARTMENU%", Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) },
                { "%COMMON_STARTMENU%", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) },
                { "%STARTUP%", Environment.GetFolderPath(Environment.SpecialFolder.Startup) },
                { "%COMMON_STARTUP%", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) },
                { "%SYSTEM%", Environment.GetFolderPath(Environment.SpecialFolder.System) },
                { "%SYSTEMX86%", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) },
                { "%TEMPLATES%", Environment.GetFolderPath(Environment.SpecialFolder.Templates) },
                { "%COMMON_TEMPLATES%", Environment.GetFolderPath(Environment.SpecialFolder.CommonTemplates) },
                { "%WINDOWS%", Environment.GetFolderPath(Environment.SpecialFolder.Windows) }
            };

        /// <summary>
        /// Replaces every occurrence of every key, case-sensitively, in the table's enumeration
        /// order, and leaves text matching no key as is. For example, "%APPDATA%\App\cfg.xml"
        /// becomes the roaming application data folder followed by "\App\cfg.xml", while
        /// "%WORKDIR%\log.txt" becomes "\log.txt". src must not be null, since Replace is called on
        /// it; an empty string comes back empty.
        /// </summary>
        public static string GetPath(string src)
        {
            String dst = src;
            foreach (KeyValuePair<string, string> entry in KNOWN_FOLDERS)
            {
                // Each replacement works on the result of the previous ones, so a substituted
                // value that contains a later key would itself be expanded.
                dst = dst.Replace(entry.Key, entry.Value);
            }
            return dst;
        }

        /// <summary>
        /// Returns the folder for a CSIDL number, or an empty string when the call reports anything
        /// but success. This matches how missing folders from Environment.GetFolderPath appear in
        /// the table.
        /// </summary>
        private static String GetSpecialFolderPath(int pCsidl)
        {
            // The API writes up to MAX_PATH (260) characters into this buffer.
            StringBuilder sb = new StringBuilder(260);
            // A zero owner window and token request the calling user's folder, and flag 0 asks for
            // its current location.
            if (SHGetFolderPath(IntPtr.Zero, pCsidl, IntPtr.Zero, 0, sb) == 0)
            {
                return sb.ToString();
            }
            return "";
        }
    }
}
