/*
 * An about dialog whose only action is closing when OK is clicked; an exception thrown while
 * closing is logged with severity code 4 under this window's name.
 */
using System;
using System.Windows;

namespace LanguageTexts
{
    /// <summary>
    /// Interaction logic for AboutLanguageText.xaml
    /// </summary>
    public partial class AboutLanguageText : Window
    {
        /// <summary>
        /// Program name that Log.applogg records with this dialog's entries.
        /// </summary>
        private static string programName = "AboutLanguageText";

        public AboutLanguageText()
        {
            InitializeComponent();
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception eX) { Log.applogg(4, programName, "button_OK_Click()", eX.Message.ToString()); }
        }
    }
}
