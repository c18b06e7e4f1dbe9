// Stand-in for HDM330.exe, the main program that HDM330Downloader fetches and starts:
// it appends a line with its arguments to HDM330.started in its own folder, and exits.
using System;
using System.IO;

class HDM330
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.ChangeExtension(typeof(HDM330).Assembly.Location, ".started"),
            "HDM330 started: " + string.Join(" ", args) + Environment.NewLine);
    }
}
