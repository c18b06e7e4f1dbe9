/*
 * Tests of the downloader, from direct calls to whole runs. StubSite, a class fixture shared by
 * every test here, compiles a small HDM330.exe with mcs, places it under hdm330/ and tst/test/,
 * and starts stubs/update_server.py on a free port. Unit tests call Form1.checkWebConnect and
 * http_mod.getNewProgramFilePath in process; the others run the built downloader under mono from a
 * fresh temp folder, with UPDATE_URLS naming the servers, and answer its windows with xdotool. The
 * HDM330.started file the compiled program writes beside itself shows it was started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace HDM330Downloader.Tests
{
    // stubs/update_server.py serving a site with the HDM330.exe stand-in, with the stub proxy's user:pass.
    public class StubSite : IDisposable
    {
        public readonly string Site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public readonly int Port = DownloaderTests.FreePort();
        private readonly Process server;

        public StubSite()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up to the first ancestor holding stubs; TrimEnd lets GetDirectoryName drop a
            // whole level even when the path ends in a slash.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            Directory.CreateDirectory(Path.Combine(Site, "hdm330"));
            // Only tst/test/ holds a copy under tst/, so a run with base tst/ succeeds only if the
            // test segment is added.
            Directory.CreateDirectory(Path.Combine(Site, "tst", "test"));
            Process.Start("mcs", "-out:" + Path.Combine(Site, "hdm330", "HDM330.exe") + " " + Path.Combine(root, "stubs", "HDM330.cs")).WaitForExit();
            File.Copy(Path.Combine(Site, "hdm330", "HDM330.exe"), Path.Combine(Site, "tst", "test", "HDM330.exe"));
            // Arguments: script, port, site root, and the user:pass a proxied request must carry.
            server = Process.Start("python3", string.Join(" ", Path.Combine(root, "stubs", "update_server.py"), Port, Site, "user:pass"));
            // Waits up to 10 polls, about 5 s, for the port to accept connections.
            DownloaderTests.Until(() => DownloaderTests.Answers(Port), 10);
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class DownloaderTests : IClassFixture<StubSite>
    {
        private readonly StubSite stub;
        /// <summary>
        /// A port found free and then released, so nothing is expected to answer there.
        /// </summary>
        private readonly string dead = "http://127.0.0.1:" + FreePort() + "/hdm330/";

        public DownloaderTests(StubSite stub)
        {
            this.stub = stub;
        }

        private string Url(string path)
        {
            return "http://127.0.0.1:" + stub.Port + "/" + path;
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A refused connection raises SocketException and gives false; other exceptions propagate.
        /// </summary>
        public static bool Answers(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string Xdo(string args)
        {
            // Only standard output is read; xdotool search prints one window id per line, so an
            // empty result means no match.
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        private static bool Shown(string name)
        {
            return Xdo("search --onlyvisible --name " + name) != "";
        }

        // Polls every half second, at most tries times; says whether it came true.
        public static bool Until(Func<bool> done, int tries = 60)
        {
            // done is checked before each sleep and once more at the end, so it runs up to tries +
            // 1 times; the default 60 allows about 30 s.
            for (int i = 0; i < tries && !done(); i++)
            {
                Thread.Sleep(500);
            }
            return done();
        }

        // Enter on a message box (titled with the assembly name) whenever one is shown.
        private static void PressEnter()
        {
            // %1 is the first window found; the anchors keep the form, searched elsewhere as
            // ^HDM-330Downloader$, from matching.
            Xdo("search --onlyvisible --name ^HDM330Downloader$ key --window %1 Return");
        }

        // Runs the built downloader from a copy of its folder, as stubs/start does, until it exits.
        private static bool Run(string dir, string args, string urls, Action step, string proxy = null)
        {
            // Copies the downloader with its side files and the System.* libraries, so dir is its
            // own folder; the tests look for its log and HDM330.exe there.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.*"))
            {
                if (Path.GetFileName(file).StartsWith("HDM330Downloader.exe") || Path.GetFileName(file).StartsWith("System."))
                {
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                }
            }
            var si = new ProcessStartInfo("mono", Path.Combine(dir, "HDM330Downloader.exe") + " " + args) { UseShellExecute = false };
            // Lets Mono resolve the backslash paths the downloader builds, such as the log path.
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            si.EnvironmentVariables["UPDATE_URLS"] = urls;
            if (proxy != null)
            {
                si.EnvironmentVariables["http_proxy"] = proxy;
            }
            var p = Process.Start(si);
            var until = DateTime.Now.AddSeconds(60);
            // step runs about every 500 ms while the process lives, for at most 60 s; a process
            // still running then is killed.
            while (!p.WaitForExit(500) && DateTime.Now < until)
            {
                step();
            }
            if (!p.HasExited)
            {
                p.Kill();
            }
            // True when the deadline had not passed, that is, the process exited by itself.
            return DateTime.Now < until;
        }

        private static string NewDir(string exe = null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            if (exe != null)
            {
                File.Copy(exe, Path.Combine(dir, "HDM330.exe"));
            }
            return dir;
        }

        private static bool Started(string dir)
        {
            // Waits about 5 s for HDM330.started, written next to the compiled program's exe.
            return Until(() => File.Exists(Path.Combine(dir, "HDM330.started")), 10);
        }

        [Fact]
        public void CheckWebConnect_TakesTheFirstServerThatAnswers()
        {
            var form = new Form1();
            // The refused server is listed first, so the check must move on to the stub and record
            // its base in _domain_kb.
            Environment.SetEnvironmentVariable("UPDATE_URLS", dead + "," + Url("hdm330/"));
            Assert.Equal(0, form.checkWebConnect());
            Assert.Equal(Url("hdm330/"), http_mod._domain_kb);

            Environment.SetEnvironmentVariable("UPDATE_URLS", dead + "," + dead);
            Assert.Equal(-1, form.checkWebConnect());
        }

        [Fact]
        public void CheckWebConnect_BehindProxyWithoutCredentials_Returns2()
        {
            var saved = WebRequest.DefaultWebProxy;
            // Requests now go through the stub without credentials; updates.test is a reserved
            // name that resolves nowhere, so only the proxy can reach it. The process-wide proxy
            // is restored in finally for the other tests.
            WebRequest.DefaultWebProxy = new WebProxy(Url(""));
            try
            {
                Environment.SetEnvironmentVariable("UPDATE_URLS", "http://updates.test/hdm330/,http://updates.test/hdm330/");
                Assert.Equal(2, new Form1().checkWebConnect());
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
            }
        }

        [Fact]
        public void GetNewProgramFilePath_FoundMissingOrNoServer()
        {
            string path = "";
            // gTestFlag is static and shared, so it is cleared to keep 'test/' out of the address.
            Common.gTestFlag = false;
            http_mod._domain_kb = Url("hdm330/");
            Assert.True(http_mod.getNewProgramFilePath(new[] { "HDM330Downloader.exe", "v=2.0" }, ref path));
            Assert.Equal(Url("hdm330/HDM330.exe?v=2.0"), path);

            http_mod._domain_kb = Url("none/");
            // none/ is absent on the stub, so the HEAD request fails, yet path already holds the
            // address.
            Assert.False(http_mod.getNewProgramFilePath(new[] { "HDM330Downloader.exe" }, ref path));
            Assert.Equal(Url("none/HDM330.exe"), path);

            http_mod._domain_kb = "";
            path = "";
            // An empty base returns false before path is touched.
            Assert.False(http_mod.getNewProgramFilePath(new[] { "HDM330Downloader.exe" }, ref path));
            Assert.Equal("", path);
        }

        [Fact]
        public void ForceOverwrite_ReplacesTheOldProgramAndStartsIt()
        {
            var dir = NewDir();
            // The text 'old' must be replaced byte for byte by the served program.
            File.WriteAllText(Path.Combine(dir, "HDM330.exe"), "old");
            Assert.True(Run(dir, "v=2.0", dead + "," + Url("hdm330/"), PressEnter));
            Assert.Equal(File.ReadAllBytes(Path.Combine(stub.Site, "hdm330", "HDM330.exe")), File.ReadAllBytes(Path.Combine(dir, "HDM330.exe")));
            Assert.True(Started(dir));

            // A server that sends no content length: the total is -1.
            var progress = (DownloadProgressChangedEventArgs)Activator.CreateInstance(typeof(DownloadProgressChangedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 0, null, 512L, -1L }, null);
            // Passes if the handler copes with a total of -1; an exception would surface through
            // Invoke and fail the test.
            typeof(Form1).GetMethod("downloadClient_DownloadProgressChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Form1(), new object[] { null, progress });
        }

        [Fact]
        public void NormalStart_StartsTheInstalledProgramWithoutFetching()
        {
            var dir = NewDir(Path.Combine(stub.Site, "hdm330", "HDM330.exe"));
            Assert.True(Run(dir, "run", Url("hdm330/") + "," + Url("hdm330/"), PressEnter));
            Assert.True(Started(dir));
            // The installed program starts without the download-start log entry being written.
            Assert.DoesNotContain("ダウンロード開始", File.ReadAllText(Path.Combine(dir, "HDM330Downloader.log")));

            // A one-letter argument.
            dir = NewDir(Path.Combine(stub.Site, "hdm330", "HDM330.exe"));
            Assert.True(Run(dir, "r", Url("hdm330/") + "," + Url("hdm330/"), PressEnter));
            Assert.True(Started(dir));
        }

        [Fact]
        public void TestMode_FetchesFromTheTestFolder()
        {
            var dir = NewDir();
            Assert.True(Run(dir, "run TST", Url("tst/") + "," + Url("tst/"), PressEnter));
            Assert.True(Started(dir));
        }

        [Fact]
        public void NoServer_ShowsTheMessageAndExits()
        {
            var dir = NewDir();
            Assert.True(Run(dir, "v=2.0", dead + "," + dead, PressEnter));
            // Substring(20) skips the 19-character timestamp and its space, so the first log line
            // must be the startup entry.
            Assert.StartsWith("HDM330 Downloader 起動", File.ReadAllText(Path.Combine(dir, "HDM330Downloader.log")).Substring(20));
            Assert.False(File.Exists(Path.Combine(dir, "HDM330.exe")));
        }

        [Fact]
        public void Button1_EndsTheProgramDuringADownload()
        {
            // HEAD gets Content-Length 0; GET is promised 1000000 bytes but sent only 1000 and the
            // socket is kept in held, so the download stalls part way.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var held = new List<Socket>();
            new Thread(() =>
            {
                // The loop ends when listener.Stop makes AcceptSocket throw.
                try
                {
                    while (true)
                    {
                        var s = listener.AcceptSocket();
                        var buf = new byte[4096];
                        bool head = Encoding.ASCII.GetString(buf, 0, s.Receive(buf)).StartsWith("HEAD");
                        s.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + (head ? "0" : "1000000") + "\r\n\r\n" + (head ? "" : new string('x', 1000))));
                        held.Add(s);
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/hdm330/";

            var dir = NewDir();
            Assert.True(Run(dir, "v=2.0", url + "," + url, () =>
            {
                // WINDOW, X, Y, WIDTH, HEIGHT: the form is scaled to its font, so Button1's centre (313, 90) of 363x111 is too.
                var g = Xdo("search --onlyvisible --name ^HDM-330Downloader$ getwindowgeometry --shell %1").Split('\n', '=');
                // Split on newlines and '=', the KEY=value lines put the window id at 1, width at
                // 7 and height at 9; fewer parts means the form is not up yet. A 726x222 window
                // gives a click at (626, 180).
                if (g.Length > 9)
                {
                    Xdo("mousemove --window " + g[1] + " " + int.Parse(g[7]) * 313 / 363 + " " + int.Parse(g[9]) * 90 / 111 + " sleep 0.3 click 1");
                }
            }));
            listener.Stop();
            // The program ended mid-download, so HDM330.exe was never started.
            Assert.False(Started(dir));
        }

        [Fact]
        public void ProxyAuth_AsksAgainAfterAWrongPasswordThenDownloads()
        {
            var dir = NewDir();
            // typed lets the dialog steps run only on the first call; later calls just dismiss
            // message boxes.
            bool typed = false, stayed = false;
            Assert.True(Run(dir, "", "http://updates.test/hdm330/,http://updates.test/hdm330/", () =>
            {
                if (typed)
                {
                    PressEnter();
                    return;
                }
                typed = true;
                // The OK button is searchable as its own window named OK, so its appearance marks
                // the dialog.
                Until(() => Shown("^OK$"));
                Thread.Sleep(1000);
                // txtUser and txtPass, above the OK button.
                Xdo("search --onlyvisible --name ^OK$ mousemove --window %1 36 -51 sleep 0.3 click 1 sleep 0.3 type user");
                // In the layout the user box top is 56 and the password box top 31 above OK's top,
                // each 19 high, so y -51 and -22 fall inside them.
                Xdo("search --onlyvisible --name ^OK$ mousemove --window %1 36 -22 sleep 0.3 click 1 sleep 0.3 type wrong");
                // Return presses OK, the AcceptButton; the wrong password makes the check fail and
                // an error box titled HDM330Downloader appear.
                Xdo("key Return");
                Until(() => Shown("^HDM330Downloader$"));
                // Presses Enter until the error box is gone; Until calls done once more after
                // success, so one extra Enter is sent.
                Until(() =>
                {
                    PressEnter();
                    Thread.Sleep(500);
                    return !Shown("^HDM330Downloader$");
                });
                // The dialog must still be open after the failed try.
                stayed = Shown("^OK$");
                // End and five BackSpaces delete the five letters of 'wrong' before 'pass' is
                // typed.
                Xdo("search --onlyvisible --name ^OK$ mousemove --window %1 36 -22 sleep 0.3 click 1 sleep 0.3 key End BackSpace BackSpace BackSpace BackSpace BackSpace type pass");
                Xdo("key Return");
            }, Url("")));
            Assert.True(stayed);
            Assert.Equal(File.ReadAllBytes(Path.Combine(stub.Site, "hdm330", "HDM330.exe")), File.ReadAllBytes(Path.Combine(dir, "HDM330.exe")));
            Assert.True(Started(dir));
        }
    }
}
