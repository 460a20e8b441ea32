namespace LanguageTexts
{
    /// <summary>
    /// Severity codes for Log.applogg: each value is the index of its name in
    /// Parameters.severityCodesText.
    /// </summary>
    public static class SEVERITYENUM
    {
        public const int Exception = 3;
    }
}
