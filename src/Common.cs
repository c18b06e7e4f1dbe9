/*
 * Shared static state for the download form: the boot mode, the raw command-line arguments, the
 * test flag, the connection-probe result, the proxy credentials and a helper returning the
 * executable's folder.
 */
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace HDM330Downloader
{
    [StandardModule]
    sealed class Common
    {
        public const string ExeFile = "HDM330.exe";
        public static _BOOT_OPT gBoot;
        public static string[] cmds;
        public static bool gTestFlag;

        public static int NetStatus;

        public static string ProxyUser = "";
        public static string ProxyPass = "";

        public static string GetAppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
