namespace JALMELOR.Components
{
    /// <summary>
    /// Severity codes for Log.applogg: each value is the index of its name in severityCodesText.
    /// </summary>
    public static class LogSeverityLevelKeywords
    {
        public const int error = 4;
    }
}
