/*
 * Pairs a log file's path with the time it was created.
 */
using System;

namespace AppLimit.CloudComputing.SharpBox
{
    internal class logFileInfo
    {
        public string logFilePath;
        public DateTime createTime;
    }
}
