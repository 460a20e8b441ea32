/*
 * Appends one line per message to a text log file, filtering by severity and filling in a default
 * log path on first use.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using LanguageTexts;

namespace LanguageTexts
{
    public static class Log
    {
        /// <summary>
        /// Any failure inside, such as a bad path or a locked file, is swallowed, so callers never
        /// see an exception and the failure itself leaves no log entry.
        /// </summary>
        public static void applogg(int severity, string program, string method, string logtext)
        {
            
            try
            {
                // Only severities strictly above the threshold in the settings are written.
                if (severity <= Parameters.currentParameters.logSeverityGreatherThan) return;
                // Create ApplicationLog file if not found
                if (Parameters.currentParameters.ApplicationLogFile == null)
                {
                    // The default path is fixed by the first call that passes the filter and
                    // reused afterwards; it follows the current directory at that moment.
                    Parameters.currentParameters.ApplicationLogFile = Environment.CurrentDirectory.ToString() + "\\LanguageTextAppLog.log";
                }
                string sSeverity = "";
                try
                {
                    // A severity with no entry in severityCodesText is written as "Unknown"
                    // instead of aborting the write.
                    sSeverity = Parameters.severityCodesText[severity].ToString();
                }
                catch
                {
                    sSeverity = "Unknown";
                }
                // Opened in append mode and closed on every call, so no handle stays open between
                // entries.
                TextWriter fOld = new StreamWriter(Parameters.currentParameters.ApplicationLogFile, true);
                fOld.WriteLine(DateTime.Now.ToString() + " Severity=" + sSeverity + " User=" + Environment.UserName.ToString() + " Licence=" + " Program=" + program + " Method=" + method + " Message=" + logtext);
                fOld.Flush();
                fOld.Close(); fOld.Dispose();
            }
            catch (Exception eX)
            {
                string sErrortext = "Log() error=" + eX.Message.ToString(); // Dummy to remove warning messages during developing
            }
        }
    }
}
