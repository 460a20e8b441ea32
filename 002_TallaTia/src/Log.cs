/*
 * Appends one line per call to the application log file when a message's severity exceeds the
 * configured threshold. The threshold, the severity texts and the file path are read from
 * TallaTiaParameters.
 */
using System;
using System.IO;

namespace TallaTia
{
    public static class Log
    {
        public static void applogg(int severity, string program, string method, string logtext)
        {
            try
            {
                string outtext = "";
                // The comparison is strict: with a threshold of 2, severity 2 is dropped and
                // severity 3 is written.
                if (severity > TallaTiaParameters.currentParameters.logSeverityGreatherThan)
                {
                    try
                    {
                        // A null entry gives Unknown, and a severity outside the text table's
                        // range also gives Unknown through the catch.
                        if (TallaTiaParameters.severityCodesText[severity] != null)
                        { outtext = TallaTiaParameters.severityCodesText[severity].ToString(); }
                        else { outtext = "Unknown"; }
                    }
                    catch
                    {
                        outtext = "Unknown";
                    }

                    // The file is reopened in append mode for every message and closed before
                    // returning.
                    TextWriter tw = new StreamWriter(TallaTiaParameters.currentParameters.ApplicationLogFile, true);
                    tw.WriteLine(DateTime.Now.ToString() +
                        " Severity=" + outtext +
                        " User=" + Environment.UserName.ToString() +
                        " Licence=" +
                        " Program=" + program +
                        " Method=" + method +
                        " Message=" + logtext);
                    tw.Flush();

                    tw.Close();
                    tw.Dispose();
                }
            }
            catch (Exception ex)
            {
                string errorText = "Log() error=" + ex.Message.ToString();
            }
        }
    }
}
