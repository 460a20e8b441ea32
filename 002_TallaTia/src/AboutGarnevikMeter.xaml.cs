/*
 * An about dialog that closes when OK is clicked; an exception thrown while closing is logged with
 * severity code 4 under programName.
 */
using System;
using System.Windows;

namespace TallaTia
{
    /// <summary>
    /// Interaction logic for AboutGarnevikMeter.xaml
    /// </summary>
    public partial class AboutGarnevikMeter : Window
    {
        /// <summary>
        /// Program name that Log.applogg records with this dialog's entries.
        /// </summary>
        private static string programName = "AboutGarnevikMeter";

        public AboutGarnevikMeter()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex) { Log.applogg(4, programName, "buttonOK_Click()", ex.Message.ToString()); }
        }
    }
}
