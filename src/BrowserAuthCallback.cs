/*
 * Opens the sign-in address by starting a process whose file name is the URI. EndAuthCallabck then
 * blocks on a shared event until OnAuthSuccess or OnAuthFailed sets it, or until
 * BrowserAuthTimeOut runs out.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox
{
    class BrowserAuthCallback : oAuth2Callback
    {
        Process proc = new Process();
        AutoResetEvent authEvent = new AutoResetEvent(false);

        public bool BeginAuthCallback(Uri uri)
        {
            proc.EnableRaisingEvents = false;
            proc.StartInfo.FileName = uri.ToString();
            proc.Start();
            return true;
        }

        public bool EndAuthCallabck()
        {
            // Waits BrowserAuthTimeOut milliseconds (default 60000), without limit when it is -1.
            // OnAuthSuccess or OnAuthFailed ends the wait early.
            authEvent.WaitOne(Global.Configuration.BrowserAuthTimeOut);
            // True is returned even when the wait timed out.
            return true;
        }

        public void OnAuthing()
        {

        }

        public void OnAuthFailed()
        {
            authEvent.Set();
        }

        public void OnAuthSuccess()
        {
            authEvent.Set();
        }
    }
}
