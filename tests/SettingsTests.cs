/*
 * Tests the process-wide Global.Configuration and the CloudStorageConfiguration it holds. It
 * covers save-and-load round trips, fallbacks for out-of-range values, loading a file another
 * reader holds open, the unlimited browser wait, and loads that fail without replacing the current
 * settings. Tests that swap Global.Configuration keep the old instance and put it back in finally,
 * because every other test reads that static state. The assembly-wide attribute turns off parallel
 * test runs, so no two tests swap it at once.
 */
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveThenLoadRoundTripsChangedValues()
        {
            var path = Path.GetTempFileName();
            // Kept so the finally block can restore the shared configuration even when an
            // assertion fails.
            var saved = Global.Configuration;
            try
            {
                Global.Configuration = new CloudStorageConfiguration
                {
                    LogEnable = true, VerboseLog = true, LogFolderPath = "/tmp/sbx-log", TimeOut = 5000, BrowserAuthTimeOut = -1
                };
                Assert.True(Global.Save(path));

                // Swapping in a fresh default instance before loading proves that the asserted
                // values come from the file, not from the object set above.
                Global.Configuration = new CloudStorageConfiguration();
                Global.Load(path);

                Assert.True(Global.Configuration.LogEnable);
                Assert.True(Global.Configuration.VerboseLog);
                Assert.Equal("/tmp/sbx-log", Global.Configuration.LogFolderPath);
                Assert.Equal(5000, Global.Configuration.TimeOut);
                Assert.Equal(-1, Global.Configuration.BrowserAuthTimeOut);
            }
            finally
            {
                Global.Configuration = saved;
                File.Delete(path);
            }
        }

        [Fact]
        public void OutOfRangeValuesAndEmptyPathFallBackToDefaults()
        {
            // Rejected timeouts are not stored: -5 reads back as -1 and -2 as 60000, while the
            // round-trip test shows -1 kept for BrowserAuthTimeOut.
            var config = new CloudStorageConfiguration { TimeOut = -5, BrowserAuthTimeOut = -2, LogFolderPath = "" };

            Assert.Equal(-1, config.TimeOut);
            Assert.Equal(60000, config.BrowserAuthTimeOut);
            Assert.EndsWith(Path.Combine("ExampleVendorData", "log"), config.LogFolderPath);
            // The Specified flags report false for the values that fell back.
            Assert.False(config.TimeOutSpecified);
            Assert.False(config.LogFolderPathSpecified);
        }

        [Fact]
        public void FileOpenElsewhereForReadingIsLoaded()
        {
            var path = Path.GetTempFileName();
            try
            {
                Assert.True(CloudStorageConfiguration.Save(path, new CloudStorageConfiguration { TimeOut = 1234 }));
                // Another reader that lets others read the file, but not write it.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Load has to open the file for reading only and share it with the existing
                    // read handle; asking for write access or exclusive use would fail here.
                    Assert.Equal(1234, CloudStorageConfiguration.Load(path).TimeOut);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BrowserWaitHasNoLimitAtMinusOne()
        {
            var saved = Global.Configuration;
            try
            {
                Global.Configuration = new CloudStorageConfiguration { BrowserAuthTimeOut = -1 };
                var browser = new BrowserAuthCallback();
                var wait = new Thread(() => browser.EndAuthCallabck()) { IsBackground = true };
                wait.Start();
                // With BrowserAuthTimeOut at -1, the wait must still be blocked after 1.5 seconds;
                // any finite limit shorter than that would let the thread end and Join return
                // true.
                Assert.False(wait.Join(1500));
                browser.OnAuthSuccess();
                // OnAuthSuccess releases the waiting thread, which then has to end within five
                // seconds.
                Assert.True(wait.Join(5000));
            }
            finally
            {
                Global.Configuration = saved;
            }
        }

        [Fact]
        public void MissingOrBrokenFileKeepsCurrentSettings()
        {
            var saved = Global.Configuration;
            var broken = Path.GetTempFileName();
            try
            {
                var current = new CloudStorageConfiguration { TimeOut = 1234 };
                Global.Configuration = current;
                File.WriteAllText(broken, "<CloudStorageConfiguration><TimeOut>x");

                // A missing file, a truncated document and an empty path each leave
                // Global.Configuration as it was instead of resetting it.
                Global.Load(Path.Combine(Path.GetTempPath(), "no-such-settings.cfg"));
                Global.Load(broken);
                Global.Load("");

                // Assert.Same checks the very instance, so even an equal replacement would fail.
                Assert.Same(current, Global.Configuration);
                // The static Load reports a broken file as null instead of throwing.
                Assert.Null(CloudStorageConfiguration.Load(broken));
            }
            finally
            {
                Global.Configuration = saved;
                File.Delete(broken);
            }
        }
    }
}
