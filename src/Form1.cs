/*
 * Startup updater window that installs and launches HDM330.exe. On load it reads the command line
 * into a boot mode and test flag, probes the update sites with HEAD requests, and may ask for
 * proxy credentials. An existing HDM330.exe is either started as is, after which the app exits, or
 * deleted in force-overwrite mode. When no copy remains, getNewExeFile asks http_mod for a
 * download URL and localSaveFile starts an asynchronous WebClient download. The progress handler
 * drives the bar and label, and the completion handler reports the result, starts the new exe on
 * success and ends the application.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace HDM330Downloader
{
    [DesignerGenerated]
    public class Form1 : Form
    {
        /// <summary>
        /// Folder of the running assembly, filled in Form1_Load before any file check. Every
        /// HDM330.exe path is built by appending a backslash and the file name to it.
        /// </summary>
        private string AppPath;
        /// <summary>
        /// Created lazily by localSaveFile, then disposed and reset to null by the completion
        /// handler.
        /// </summary>
        private WebClient downloadClient = null;
        private IContainer components;

        [AccessedThroughProperty("PBar")]
        private ProgressBar _PBar;
        [AccessedThroughProperty("lblMSG")]
        private Label _lblMSG;
        [AccessedThroughProperty("PictureBox1")]
        private PictureBox _PictureBox1;
        [AccessedThroughProperty("Button1")]
        private Button _Button1;

        public Form1()
        {
            // Load is hooked before InitializeComponent, so all startup work runs when the form
            // first loads rather than in the constructor.
            Load += Form1_Load;
            AppPath = "";
            downloadClient = null;
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void Form1_Load(object sender, EventArgs e)
        {
            DebugModule.PrintLog("HDM330 Downloader 起動");

            // Reset on every load. Only a "TST" argument (any case) in position one or two turns
            // it on.
            Common.gTestFlag = false;

            // Stops requests from waiting for a 100-Continue reply. The OR adds TLS 1.2 to the
            // enabled protocols without removing any.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            // Element 0 is the program path, so user arguments start at index 1. The whole array
            // is later handed to http_mod.getNewProgramFilePath.
            Common.cmds = System.Environment.GetCommandLineArgs();

            if (Common.cmds.Length > 1)
            {
                var param_str = Common.cmds[1].Trim();

                // For example, "v=3" selects force overwrite, "tst" selects normal start plus test
                // mode, and any other first argument selects normal start.
                if (param_str.StartsWith("v="))
                {
                    Common.gBoot = _BOOT_OPT._FORCE_OVERWRITE;
                }
                else if (param_str.ToUpper() == "TST")
                {
                    Common.gTestFlag = true;
                    Common.gBoot = _BOOT_OPT._NORMAL_START;
                }
                else
                {
                    Common.gBoot = _BOOT_OPT._NORMAL_START;
                }

                // The test flag can also come second, so "v=3 TST" gives force overwrite together
                // with test mode.
                if ((Common.cmds.Length > 2) && (Common.cmds[2].ToUpper() == "TST"))
                {
                    Common.gTestFlag = true;
                }
            }
            else
            {
                // With no arguments at all, the existing exe is replaced rather than launched.
                Common.gBoot = _BOOT_OPT._FORCE_OVERWRITE;
            }

            AppInitFunc();

            DebugModule.PrintLog("App初期化");

            // 0 means a site answered, 2 means proxy authentication (407) is required, and -1
            // means anything else. localSaveFile reads the stored value to decide whether to
            // attach proxy credentials.
            Common.NetStatus = this.checkWebConnect();

            switch (Common.NetStatus)
            {
                case 0:
                    DebugModule.PrintLog("WEB接続OK");
                    break;
                case 2:
                    DebugModule.PrintLog("PROXY設定必要");
                    // Cleared before the dialog opens, so localSaveFile only applies what is in
                    // these fields after ProxyAuth closes.
                    Common.ProxyUser = "";
                    Common.ProxyPass = "";

                    var wnd = new ProxyAuth();
                    wnd.ShowDialog();
                    wnd.Dispose();
                    break;
                case -1:
                    DebugModule.PrintLog("WEB接続NG");
                    Interaction.MsgBox("インターネットへの接続が確認できませんでした。\r\n終了します。",
                            MsgBoxStyle.Critical);
                    // EndApp terminates the process, so nothing after the switch runs when no
                    // connection was found.
                    Close();
                    ProjectData.EndApp();
                    break;
            }
            AppPath = Common.GetAppPath();

            DebugModule.PrintLog("現在PATH：" + AppPath);


            // If the exe is present, force-overwrite mode deletes it and goes on to download a new
            // copy. Normal start launches it and exits instead.
            if (System.IO.File.Exists(AppPath + "\\HDM330.exe"))
            {
                if (Common.gBoot == _BOOT_OPT._FORCE_OVERWRITE)
                {
                    string bk_file;
                    bk_file = "tmp330.exe.bk";

                    // The exe is first renamed to the backup name and the renamed file is then
                    // deleted, which frees the original path for the download.
                    System.IO.File.Move(AppPath + "\\HDM330.exe", AppPath + "\\" + bk_file);

                    var fi = new System.IO.FileInfo(AppPath + "\\" + bk_file);

                    fi.Delete();

                    DebugModule.PrintLog(AppPath + "\\HDM330.exe削除");

                    int i = 0;

                    // Polls until the exe path is gone. With i running from 0 to 50 and a 500 ms
                    // sleep per pass, the app gives up after about 25 seconds: when i reaches 50
                    // it shows a message and exits.
                    do
                    {
                        if (System.IO.File.Exists(AppPath + "\\HDM330.exe") == false)
                        {
                            break;
                        }

                        if (i == 50)
                        {
                            Interaction.MsgBox("元のHDM-10000.exeの削除ができませんでした**");
                            this.Close();
                            ProjectData.EndApp();
                        }
                        System.Threading.Thread.Sleep(500);
                        fi.Refresh();
                        i = checked(i + 1);
                    }
                    while (i <= 50);
                }
                else
                {
                    System.Diagnostics.Process.Start(AppPath + "\\HDM330.exe");

                    this.Close();
                    ProjectData.EndApp();
                }
            }

            // Reached when no exe existed or after it was removed.
            getNewExeFile();
        }

        /// <summary>
        /// A true result means rtn_path holds the download URL. On failure, a non-empty rtn_path is
        /// shown as the error text and an empty one gets a generic message, then the app exits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void getNewExeFile()
        {
            DebugModule.PrintLog("HDM3300.exeのダウンロード関数");
            string rtn_path;

            rtn_path = "";

            if (http_mod.getNewProgramFilePath(Common.cmds, ref rtn_path))
            {
                localSaveFile(rtn_path);
                return;
            }

            if (rtn_path.Trim() != "")
            {
                DebugModule.PrintLog(rtn_path + " が受信できませんでした");
                Interaction.MsgBox(rtn_path, MsgBoxStyle.OkOnly);
            }
            else
            {
                DebugModule.PrintLog("HDM330.exe がダウンロードできる状態にありません。");
                Interaction.MsgBox("HDM330.exe がダウンロードできる状態にありません。", MsgBoxStyle.OkOnly);
            }

            this.Close();
            ProjectData.EndApp();
        }

        /// <summary>
        /// The bar starts at a 0 to 100 range, which the progress handler swaps for the byte total
        /// once it is known.
        /// </summary>
        private void AppInitFunc()
        {
            lblMSG.Text = "";
            PBar.Maximum = 100;
            PBar.Value = 0;
        }


        /// <summary>
        /// The only way to close the window, because ControlBox is off. The application ends at
        /// once, whatever stage the download is in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void Button1_Click(object sender, EventArgs e)
        {
            this.Close();
            ProjectData.EndApp();
        }


        /// <summary>
        /// The download always overwrites AppPath\HDM330.exe. pURL must be an absolute URI,
        /// otherwise the Uri constructor throws UriFormatException.
        /// </summary>
        private void localSaveFile(string pURL)
        {
            string path = AppPath + "\\HDM330.exe";

            DebugModule.PrintLog(pURL + "のダウンロード開始 → " + path);

            var uri = new System.Uri(pURL);

            if (downloadClient is null)
            {
                downloadClient = new WebClient();

                // Uses the system proxy. Credentials are attached only when the probe reported 407
                // (status 2).
                downloadClient.Proxy = WebRequest.GetSystemWebProxy();
                if (Common.NetStatus == 2)
                {
                    downloadClient.Proxy.Credentials = new System.Net.NetworkCredential(Common.ProxyUser, Common.ProxyPass);
                }
                // Plain assignment, so the enabled protocols become exactly TLS 1.1 and 1.2,
                // replacing the set built in Form1_Load.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // Handlers are attached only when the client is created, so they are never
                // subscribed twice.
                downloadClient.DownloadProgressChanged += downloadClient_DownloadProgressChanged;
                downloadClient.DownloadFileCompleted += downloadClient_DownloadFileCompleted;

            }

            // Returns immediately. The result arrives through DownloadFileCompleted, which ends
            // the app.
            downloadClient.DownloadFileAsync(uri, path);

        }

        private void downloadClient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // When the size is known, the bar's range becomes the byte count: for example,
            // 2,500,000 bytes gives Maximum 2500000. If the size is unknown (-1), Maximum stays at
            // 100. The checked cast throws OverflowException above int.MaxValue.
            if (e.TotalBytesToReceive > 0 && PBar.Maximum != e.TotalBytesToReceive)
            {
                PBar.Maximum = checked((int)e.TotalBytesToReceive);
            }
            // The clamp keeps Value within Maximum, which the ProgressBar would otherwise reject
            // with ArgumentOutOfRangeException.
            PBar.Value = checked((int)Math.Min(e.BytesReceived, PBar.Maximum));
            lblMSG.Text = e.ProgressPercentage + "% (" + e.TotalBytesToReceive.ToString("0,0") + "byte 中 " + e.BytesReceived.ToString("0,0") + "byte) ダウンロードが終了しました。";

            // Forces an immediate repaint so each event shows up without waiting for the message
            // loop.
            PBar.Refresh();
            lblMSG.Refresh();

        }


        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void downloadClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            bool flg;

            flg = false;
            if (e.Cancelled)
            {
                DebugModule.PrintLog("ダウンロード：キャンセルされました");
                lblMSG.Text = "キャンセルされました。";
            }
            else if (e.Error != null)
            {
                DebugModule.PrintLog("ダウンロード：" + e.Error.Message);
                lblMSG.Text = "エラー:{" + e.Error.Message + "}";
            }
            else
            {
                DebugModule.PrintLog("ダウンロード：完了しました");
                lblMSG.Text = "ダウンロードが完了しました。";
                flg = true;
            }
            Interaction.MsgBox(lblMSG.Text, MsgBoxStyle.OkOnly);

            downloadClient.Dispose();
            downloadClient = null;

            if (flg == true)
            {
                System.Diagnostics.Process.Start(AppPath + "\\HDM330.exe");
            }
            this.Close();
            ProjectData.EndApp();
        }

        /// <summary>
        /// Tries urls[0] and then urls[1], stopping at the first success with 0 and storing that
        /// URL in http_mod._domain_kb. If both fail, the second attempt decides the result: a 407
        /// on the first and a timeout on the second gives -1.
        /// </summary>
        public int checkWebConnect()
        {
            int ret = 0;
            int loop1 = 0;

            var urls = new string[] { "https://www.hdm.updates-primary.example/hdm330/",
                                      "https://www.hdm.updates-secondary.example/hdm330/"};
            // A comma-separated UPDATE_URLS variable replaces both defaults. Only indexes 0 and 1
            // are tried, so a single entry that fails leads to an IndexOutOfRangeException on the
            // second pass, which the catch turns into -1.
            urls = System.Environment.GetEnvironmentVariable("UPDATE_URLS")?.Split(',') ?? urls;
            do
            {
                // Without any available network interface the attempt counts as -1 and no request
                // is sent.
                if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {

                    System.Net.WebResponse objResp = null;
                    try
                    {
                        var kb_url = urls[loop1];

                        DebugModule.PrintLog("WEB接続確認開始：" + kb_url);

                        System.Net.HttpWebRequest objReq = (HttpWebRequest)System.Net.WebRequest.Create(kb_url);
                        // HEAD fetches only headers, so the probe downloads no body.
                        objReq.Method = "HEAD";

                        DebugModule.PrintLog("WEB接続確認受信開始");
                        // GetResponse throws WebException on error statuses, so reaching the next
                        // line means the site answered.
                        objResp = objReq.GetResponse();

                        ret = 0;
                        http_mod._domain_kb = kb_url;

                        break;
                    }
                    catch (Exception ex)
                    {
                        DebugModule.PrintLog("WEB接続確認失敗：" + ex.Message);

                        // The 407 is recognised by its message text, in either the Japanese or the
                        // English framework wording.
                        if (ex.Message.IndexOf("(407) プロキシ認証が必要です") >= 0)
                        {
                            ret = 2;
                        }
                        else if (ex.Message.IndexOf("(407) Proxy Authentication Required") >= 0)
                        {
                            ret = 2;
                        }
                        else
                        {
                            ret = -1;
                        }
                    }
                    finally
                    {
                        // Closes the response so its connection is released, whether the attempt
                        // succeeded or failed.
                        if (!(objResp is null))
                        {
                            objResp.Close();
                        }
                    }
                }
                else
                {
                    ret = -1;
                }

                loop1 = checked(loop1 + 1);
            }
            while (loop1 <= 1);

            return ret;
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            PBar = new ProgressBar();
            lblMSG = new Label();
            PictureBox1 = new PictureBox();
            Button1 = new Button();
            ((ISupportInitialize)PictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // PBar
            // 
            PBar.Location = new Point(62, 18);
            PBar.Name = "PBar";
            PBar.Size = new Size(289, 25);
            PBar.TabIndex = 2;
            // 
            // lblMSG
            // 
            lblMSG.Location = new Point(14, 50);
            lblMSG.Name = "lblMSG";
            lblMSG.Size = new Size(337, 23);
            lblMSG.TabIndex = 3;
            lblMSG.Text = "lblMSG";
            lblMSG.TextAlign = ContentAlignment.MiddleRight;
            // 
            // PictureBox1
            // 
            PictureBox1.Image = HDM330Downloader.My.Resources.Resources.downloader;
            PictureBox1.Location = new Point(14, 11);
            PictureBox1.Name = "PictureBox1";
            PictureBox1.Size = new Size(39, 36);
            PictureBox1.TabIndex = 4;
            PictureBox1.TabStop = false;
            // 
            // Button1
            // 
            Button1.Location = new Point(276, 79);
            Button1.Name = "Button1";
            Button1.Size = new Size(75, 23);
            Button1.TabIndex = 0;
            Button1.Text = "キャンセル";
            Button1.Click += Button1_Click;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(363, 111);
            this.ControlBox = false;
            this.Controls.Add(Button1);
            this.Controls.Add(PictureBox1);
            this.Controls.Add(lblMSG);
            this.Controls.Add(PBar);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "HDM-330Downloader";
            ((ISupportInitialize)PictureBox1).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Backing-field properties. The setters are Synchronized, so each assignment locks on the
        /// form instance.
        /// </summary>
        internal virtual ProgressBar PBar
        {
            get
            {
                return _PBar;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _PBar = value;
            }
        }

        internal virtual Label lblMSG
        {
            get
            {
                return _lblMSG;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lblMSG = value;
            }
        }

        internal virtual PictureBox PictureBox1
        {
            get
            {
                return _PictureBox1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _PictureBox1 = value;
            }
        }

        internal virtual Button Button1
        {
            get
            {
                return _Button1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Button1 = value;
            }
        }
    }
}
