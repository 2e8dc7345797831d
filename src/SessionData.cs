using System;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// An opened storage kept by AuthenticationBroker under a session ID
    /// </summary>
    public class SessionData
    {
        public CloudStorage Storage { get; set; }
        public DateTime SessionStartedTime { get; set; }
        public string AppKey { get; set; }
        public string AppSecrect { get; set; }
        public string SessionID { get; set; }
    }
}
