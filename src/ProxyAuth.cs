/*
 * Proxy sign-in dialog. OK copies the typed user name and password into Common and onto the
 * process-wide default web proxy, then reruns Form1's connection check. A result of 0 is logged as
 * success and closes the dialog; any other result is logged, an error box is shown and the dialog
 * stays open for another attempt. Cancel only closes it. InitializeComponent builds the controls
 * and wires both handlers, and the rest of the class reaches the controls through the wrapper
 * properties.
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
using HDM330Downloader.My;

namespace HDM330Downloader
{
    [DesignerGenerated]
    public class ProxyAuth : Form
    {
        private IContainer components;

        [AccessedThroughProperty("Label1")]
        private Label _Label1;
        [AccessedThroughProperty("Label2")]
        private Label _Label2;
        [AccessedThroughProperty("txtUser")]
        private TextBox _txtUser;
        [AccessedThroughProperty("txtPass")]
        private TextBox _txtPass;
        [AccessedThroughProperty("btnOK")]
        private Button _btnOK;
        [AccessedThroughProperty("btnCancel")]
        private Button _btnCancel;

        public ProxyAuth()
        {
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Saved to Common before the check, so a failed attempt still leaves these values in
            // place.
            Common.ProxyUser = txtUser.Text;
            Common.ProxyPass = txtPass.Text;

            // checkWebConnect takes no credentials; it picks these up through DefaultWebProxy,
            // which other requests in the process also use.
            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(Common.ProxyUser, Common.ProxyPass);

            if (MyProject.Forms.Form1.checkWebConnect() == 0)
            {
                DebugModule.PrintLog("プロキシ認証OK");
                this.Close();
            }
            else
            {
                DebugModule.PrintLog("プロキシ認証NG");
                // The fields keep their text, so the user can fix them and press Enter, the
                // AcceptButton, to try again.
                Interaction.MsgBox("プロキシ認証に失敗しました。", MsgBoxStyle.Critical);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The designer container is released only on explicit disposal; the finally still
                // runs the base Form's disposal if that throws.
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
            Label1 = new Label();
            Label2 = new Label();
            txtUser = new TextBox();
            txtPass = new TextBox();
            btnOK = new Button();
            btnCancel = new Button();
            this.SuspendLayout();
            // 
            // Label1
            // 
            Label1.Location = new Point(12, 15);
            Label1.Name = "Label1";
            Label1.Size = new Size(72, 19);
            Label1.TabIndex = 4;
            Label1.Text = "ユーザー名";
            // 
            // Label2
            // 
            Label2.Location = new Point(12, 40);
            Label2.Name = "Label2";
            Label2.Size = new Size(72, 19);
            Label2.TabIndex = 5;
            Label2.Text = "パスワード";
            // 
            // txtUser
            // 
            txtUser.Location = new Point(90, 12);
            txtUser.Name = "txtUser";
            txtUser.Size = new Size(180, 19);
            txtUser.TabIndex = 0;
            // 
            // txtPass
            // 
            txtPass.Location = new Point(90, 37);
            txtPass.Name = "txtPass";
            txtPass.PasswordChar = '*';
            txtPass.Size = new Size(180, 19);
            txtPass.TabIndex = 1;
            // 
            // btnOK
            // 
            btnOK.Location = new Point(114, 68);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(195, 68);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "キャンセル";
            btnCancel.Click += btnCancel_Click;
            // 
            // ProxyAuth
            // 
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 103);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOK);
            this.Controls.Add(txtPass);
            this.Controls.Add(txtUser);
            this.Controls.Add(Label2);
            this.Controls.Add(Label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyAuth";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "プロキシ認証";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal virtual Label Label1
        {
            get
            {
                return _Label1;
            }
            // Setting the property only replaces the field under a lock on the form; handlers
            // wired in InitializeComponent stay on the old control.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        internal virtual Label Label2
        {
            get
            {
                return _Label2;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        internal virtual TextBox txtUser
        {
            get
            {
                return _txtUser;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtUser = value;
            }
        }

        internal virtual TextBox txtPass
        {
            get
            {
                return _txtPass;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtPass = value;
            }
        }

        internal virtual Button btnOK
        {
            get
            {
                return _btnOK;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _btnOK = value;
            }
        }

        internal virtual Button btnCancel
        {
            get
            {
                return _btnCancel;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _btnCancel = value;
            }
        }
    }
}
