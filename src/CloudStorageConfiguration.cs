/*
 * Holds the library's log, timeout and HTTPS certificate settings in a form XmlSerializer can read
 * and write. Each log and timeout property is backed by a private field that starts at the
 * matching Global default. Getters fall back to those defaults for an empty log path or a timeout
 * below -1. The Specified properties let XmlSerializer leave out values equal to their defaults.
 * Load and Save swallow every error and report it as null or false.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace AppLimit.CloudComputing.SharpBox
{
    public class CloudStorageConfiguration
    {
        #region Public Properties
        #region Log Config
        [XmlElement("LogEnable")]
        public bool LogEnable
        {
            get { return LogEnableOptional; }
            set { LogEnableOptional = value; }
        }

        [XmlElement("VerboseLog")]
        public bool VerboseLog
        {
            get { return VerboseLogOptional; }
            set { VerboseLogOptional = value; }
        }

        /// <summary>
        /// XmlSerializer writes VerboseLog only while this is true, that is, while the value
        /// differs from the default.
        /// </summary>
        [XmlIgnore]
        public bool VerboseLogSpecified
        {
            get { return VerboseLog != Global.DefaultVerboseLog; }
        }

        [XmlElement("LogFolderPath")]
        public string LogFolderPath
        {
            get
            {
                if (!string.IsNullOrEmpty(LogFolderPathOptional))
                {
                    return LogFolderPathOptional;
                }
                return Global.DefaultLogFolderPath;
            }
            set
            {
                LogFolderPathOptional = value;
            }
        }

        [XmlIgnore]
        public bool LogFolderPathSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(LogFolderPath) &&
                        LogFolderPath != Global.DefaultLogFolderPath;
            }
        }
        #endregion

        #region Timeout
        [XmlElement("TimeOut")]
        public int TimeOut
        {
            get
            {
                // -1 is kept as a valid value and anything lower reads as the default. Example: a
                // stored -5 returns Global.DefaultTimeOut, which is -1.
                if (TimeOutOptional >= -1)
                    return TimeOutOptional;

                return Global.DefaultTimeOut;
            }
            set
            {
                TimeOutOptional = value;
            }
        }

        [XmlIgnore]
        public bool TimeOutSpecified
        {
            get
            {
                return TimeOut >= -1 && TimeOut != Global.DefaultTimeOut;
            }
        }


        [XmlElement("BrowserAuthTimeOut")]
        public int BrowserAuthTimeOut
        {
            get
            {
                // BrowserAuthCallback waits this many milliseconds. -1 passes through as an
                // unbounded wait, while -2 or lower gives the default of 60000.
                if (BrowserAuthTimeOutOptional >= -1)
                    return BrowserAuthTimeOutOptional;

                return Global.DefaultBrowserAuthTimeOut;
            }
            set
            {
                BrowserAuthTimeOutOptional = value;
            }
        }

        [XmlIgnore]
        public bool BrowserAuthTimeOutSpecified
        {
            get
            {
                return BrowserAuthTimeOut >= -1 && BrowserAuthTimeOut != Global.DefaultBrowserAuthTimeOut;
            }
        }

        #endregion


        [XmlElement("HttpsCertificationPath")]
        public string HttpsCertificationPath { get; set; }
        [XmlElement("HttpsCertificationPassword")]
        public string HttpsCertificationPassword { get; set; }



        [OptionalField]
        private bool LogEnableOptional = Global.DefaultLogEnable;

        [OptionalField]
        private bool VerboseLogOptional = Global.DefaultVerboseLog;

        [OptionalField]
        private string LogFolderPathOptional = Global.DefaultLogFolderPath;


        [OptionalField]
        private int TimeOutOptional = Global.DefaultTimeOut;

        [OptionalField]
        private int BrowserAuthTimeOutOptional = Global.DefaultBrowserAuthTimeOut;
        #endregion

        #region Public Method
        /// <summary>
        /// Deserialization builds the object through its parameterless constructor, so the field
        /// initializers supply defaults for any element the file lacks. A missing, unreadable or
        /// malformed file returns null.
        /// </summary>
        static public CloudStorageConfiguration Load(string filePath)
        {
            try
            {
                using (Stream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(CloudStorageConfiguration));
                    return serializer.Deserialize(reader) as CloudStorageConfiguration;
                }

            }
            catch
            {
            }
            return null;
        }

        static public bool Save(string filePath, CloudStorageConfiguration config)
        {
            try
            {
                // The old file is deleted first and the writer opens with append set to false, so
                // the new XML replaces the old content.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    var serializer = new XmlSerializer(typeof(CloudStorageConfiguration));
                    serializer.Serialize(writer, config);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion
    }
}
