namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Level of a log message
    /// </summary>
    public enum LogLevel
    {
        Debug
    }

    /// <summary>
    /// Verbosity of a log message
    /// </summary>
    public enum LogVerbosity
    {
        Verbose
    }
}
