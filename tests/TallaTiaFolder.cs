using System;
using System.Globalization;
using System.IO;
using System.Threading;
using TallaTia;

namespace Tests
{
    /// <summary>
    /// Points the calculator's per-user folder at a new temporary directory, through the
    /// application-data folder that LoanParameters reads from the environment.
    /// </summary>
    public sealed class TallaTiaFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public TallaTiaFolder()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO");
            // The folder must exist, or the framework names no application-data folder at all.
            Directory.CreateDirectory(Path.Combine(Root, "appdata"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            TallaTiaParameters.currentParameters = new LoanParameters();
        }

        /// <summary>The folder as the program names it, with its trailing separator.</summary>
        public string Private => TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(Root, true);
        }
    }
}
