/*
 * Hosts the sign-in page in an embedded browser inside a fixed-size, topmost dialog and checks
 * every finished navigation against CallbackUrl. Pages of the sign-in flow itself don't match and
 * are ignored, so the dialog stays open through them. When the callback page loads, the
 * ProcessCallbackParameters subscriber judges its URL; the dialog then shows a success or failure
 * message and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AppLimit.CloudComputing.SharpBox
{
    internal class AuthCallbackForm : Form, oAuth2Callback
    {
        public delegate bool OnProcessCallbackParameters(Uri url);
        public event OnProcessCallbackParameters ProcessCallbackParameters;
        /// <summary>
        /// Read as a prefix on every Navigated event, so it has to be set before BeginAuthCallback.
        /// </summary>
        public string CallbackUrl;
        private Uri _requestUri;

        private IContainer components;
        private WebBrowser webBrowser;

        public AuthCallbackForm()
        {
            InitializeComponent();
            webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (!e.Url.ToString().StartsWith(CallbackUrl))
            {
                return;
            }

            // With no subscriber the callback page stays on screen and the dialog remains open.
            if (ProcessCallbackParameters != null)
            {
                if (ProcessCallbackParameters(e.Url))
                {
                    OnAuthSuccess();
                    // Setting OK is what lets BeginAuthCallback return true; on the failure branch
                    // the result stays unset, so Close ends ShowDialog with something other than
                    // OK.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    OnAuthFailed();
                }
                Close();
            }
        }

        /// <summary>
        /// Modal: blocks the calling thread until the form closes; true only when the handler
        /// accepted the callback. The URI is stored before ShowDialog because the Load handler
        /// navigates to it.
        /// </summary>
        public bool BeginAuthCallback(Uri uri)
        {
            _requestUri = uri;
            return (ShowDialog() == DialogResult.OK);
        }

        /// <summary>
        /// Returns at once, because the modal wait already took place inside BeginAuthCallback.
        /// </summary>
        public bool EndAuthCallabck()
        {
            return true;
        }

        public void OnAuthing()
        {

        }

        public void OnAuthFailed()
        {
            // Invoke reruns this same method on the form's UI thread, where the browser control
            // may be touched, and waits for it to finish.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    OnAuthFailed();
                }));
                return;
            }
            webBrowser.DocumentText = "Failed to authorize with your account";
        }

        public void OnAuthSuccess()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    OnAuthSuccess();
                }));
                return;
            }
            webBrowser.DocumentText = "Successfully authorize with your account";
        }

        private void AuthCallbackForm_Load(object sender, EventArgs e)
        {
            CenterToScreen();
            webBrowser.Navigate(_requestUri.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new Size(384, 561);
            this.webBrowser.TabIndex = 0;
            // 
            // AuthCallbackForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 561);
            this.Controls.Add(this.webBrowser);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthCallbackForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Login";
            this.TopMost = true;
            this.Load += new EventHandler(this.AuthCallbackForm_Load);
            this.ResumeLayout(false);
        }
    }
}
