using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class AuthCallbackFormTests
    {
        [Fact]
        public void SignInWindowOpens()
        {
            var shown = new ManualResetEvent(false);
            var closed = new ManualResetEvent(false);
            AuthCallbackForm form = null;
            var ui = new Thread(() =>
            {
                form = new AuthCallbackForm { CallbackUrl = "http://127.0.0.1:1/" };
                form.Shown += (s, e) =>
                {
                    shown.Set();
                    form.Close();
                };
                form.BeginAuthCallback(new Uri("http://127.0.0.1:1/authorize"));
                closed.Set();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            Assert.True(shown.WaitOne(20000));
            Assert.True(closed.WaitOne(20000));
            Assert.Equal("Login", form.Text);
        }
    }
}
