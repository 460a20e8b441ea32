// Stand-in for TailLogFile.exe, the outside log viewer that View log in both programs starts
// with the program's log file as its argument. The callers pass the path unquoted, so a path with
// spaces arrives as several arguments: they are joined by one space. It prints the last lines of
// that file and then each line appended to it, until it is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TailLogFile
{
    public static class Program
    {
        private const int LinesShownAtStart = 20;

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: TailLogFile <log file>");
                return 2;
            }
            string logFile = string.Join(" ", args);
            try
            {
                using (FileStream stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream))
                {
                    Queue<string> lastLines = new Queue<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lastLines.Enqueue(line);
                        if (lastLines.Count > LinesShownAtStart) lastLines.Dequeue();
                    }
                    foreach (string shown in lastLines) Console.WriteLine(shown);
                    // The programs open the log, append one line and close it again, so new lines
                    // are read as they come.
                    while (true)
                    {
                        line = reader.ReadLine();
                        if (line == null) Thread.Sleep(500);
                        else Console.WriteLine(line);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                Console.Error.WriteLine("Cannot read the log file " + logFile + ": " + ex.Message);
                return 1;
            }
        }
    }
}
