using System;
using System.Windows;

namespace TallaTia
{
    public partial class App : Application
    {
        /// <summary>
        /// Writes one log entry with first argument 0; if that call throws, the catch logs the
        /// exception's message with first argument 4 instead.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Log.applogg(0, "LånometerCalculator", "Application_Startup", "Normal".ToString());
            }
            catch (Exception ex)
            {
                Log.applogg(4, "LånometerCalculator", "Application_Startup", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Follows the same pattern as the startup handler: one normal entry with argument 0, and
        /// the exception message with argument 4 if that call throws.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                Log.applogg(0, "LånometerCalculator", "App-Exit)", "Normal exit".ToString());
            }
            catch (Exception ex)
            {
                Log.applogg(4, "LånometerCalculator", "App_Exit)", ex.Message.ToString());
            }
        }
    }
}
