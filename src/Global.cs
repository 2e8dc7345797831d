/*
 * Holds process-wide default settings and the current CloudStorageConfiguration, all static. The
 * static constructor fixes the defaults under a folder in the user's application data and builds a
 * configuration from them. If the saved cloudsetting.cfg loads, it replaces that configuration.
 * Load and Save let callers swap in or write out the configuration at another path.
 */
using System;
using System.IO;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Global configuration for Sharpbox
    /// </summary>
    public class Global
    {
        #region Member Variables
        private static string ConfigurationFileFolder;
        private static string ConfigurationFilePath;

        internal static bool DefaultLogEnable;
        internal static bool DefaultVerboseLog;
        internal static string DefaultLogFolderPath;

        internal static int DefaultTimeOut;
        internal static int DefaultBrowserAuthTimeOut;
        #endregion

        #region Public Properties
        public static CloudStorageConfiguration Configuration { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The defaults are assigned before a CloudStorageConfiguration is created because that
        /// class's field initializers read them; created earlier, it would pick up false, null and
        /// 0.
        /// </summary>
        static Global()
        {
            //InitConfigurationFilePath  
            ConfigurationFileFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ExampleVendorData");
            ConfigurationFilePath = Path.Combine(ConfigurationFileFolder, "cloudsetting.cfg");

            //Init DefaultValue
            DefaultLogEnable = false;
            DefaultVerboseLog = false;
            DefaultLogFolderPath = Path.Combine(ConfigurationFileFolder, "log");

            DefaultTimeOut = -1;
            DefaultBrowserAuthTimeOut = 60000;

            //Init Configuration by default vaule
            Configuration = new CloudStorageConfiguration();
            Configuration.LogEnable = DefaultLogEnable;
            Configuration.VerboseLog = DefaultVerboseLog;
            Configuration.LogFolderPath = DefaultLogFolderPath;

            Configuration.TimeOut = DefaultTimeOut;
            Configuration.BrowserAuthTimeOut = DefaultBrowserAuthTimeOut;

            try
            {
                // A failure to create the folder is ignored; the load below then finds no file,
                // and the defaults stay.
                Directory.CreateDirectory(ConfigurationFileFolder);
            }
            catch
            {
            }

            var loadedConfiguration = CloudStorageConfiguration.Load(ConfigurationFilePath);
            if (loadedConfiguration != null)
            {
                Configuration = loadedConfiguration;
            }
        }

        /// <summary>
        /// An empty path, or a file that fails to load, leaves the current configuration unchanged.
        /// </summary>
        public static void Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var loadedConfiguration = CloudStorageConfiguration.Load(filePath);
            if (loadedConfiguration != null)
            {
                Configuration = loadedConfiguration;
            }
        }

        public static bool Save(string filePath)
        {
            try
            {
                string saveFilePath = filePath;
                // An empty path falls back to cloudsetting.cfg in the application data folder.
                if (string.IsNullOrEmpty(saveFilePath))
                {
                    saveFilePath = ConfigurationFilePath;
                }

                CloudStorageConfiguration.Save(saveFilePath, Configuration);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
