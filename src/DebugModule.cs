/*
 * Appends one line per PrintLog call, a local 'yyyy/MM/dd HH:mm:ss' timestamp, a space and the
 * message, to HDM330Downloader.log under Common.GetAppPath.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace HDM330Downloader
{
    [StandardModule]
    sealed class DebugModule
    {
        public const string LogFile = "HDM330Downloader.log";

        public static void PrintLog(string msg)
        {
            File.AppendAllText(Common.GetAppPath() + "\\" + LogFile,
                DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + msg + "\r\n");
        }
    }
}
