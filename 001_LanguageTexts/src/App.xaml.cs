using System;
using System.Windows;

namespace LanguageTexts
{
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow's fields create dialog windows before MainWindow itself, so the main window
        /// is created and named here rather than through StartupUri.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Log.applogg(0, "LanguageTexts", "Application_Startup", "Normal");
                MainWindow mainWindow = new MainWindow();
                this.MainWindow = mainWindow;
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                Log.applogg(4, "LanguageTexts", "Application_Startup", ex.Message.ToString());
            }
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                Log.applogg(0, "LanguageTexts", "App_Exit", "Normal exit");
            }
            catch (Exception ex)
            {
                Log.applogg(4, "LanguageTexts", "App_Exit", ex.Message.ToString());
            }
        }
    }
}
