/*
 * Shows a startup window whose buttons depend on the licence state kept in the static
 * TallaTiaParameters. Window_Loaded reads that shared state to set button visibility and the check
 * box, then sets isFormLoaded. After that, the check box handler can write the show-again choice
 * back and save the parameters. Every button handler and the check box close the window; the buy
 * button also clears buyNewLicence and shows licence text. Exceptions in handlers are logged at
 * level 4 instead of being rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TallaTia
{
    public partial class Introduction : Window
    {
        /// <summary>
        /// Used as the source tag in every log entry written by this window's handlers.
        /// </summary>
        private static string programName = "Introduction";
        #region Lastinn av dialog glob. variabler
        /// <summary>
        /// chekker om vinduet er lastet inn.
        /// </summary>
        private bool isFormLoaded = false;
        #endregion

        #region  Konstruktør
        public Introduction()
        {
          InitializeComponent();
        }

        private void InitializeComponent1()
        {
            try
            {
                Log.applogg(0, "LånometerCalculator", "App-Exit)", "Normal exit".ToString());
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "StartUpWidowsShow()", ex.Message.ToString());

            }
        }
        #endregion

        #region hendelsefunksjoner.
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true lets a ShowDialog caller see that the window ended
            // through OK; the other buttons close without setting it.
            this.DialogResult = true;
            this.Close();
        }
        #endregion

        #region rutinger som brukes av alle tre knappene her i IntroduceVersjonNr...

        private void buttonUseThisVersion_Click(object sender, RoutedEventArgs e)
        {
            //har dette vinduet...fram til Lånometeret starter...
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "buttonUseThisVersion_Click()", ex.Message.ToString());
            }

        }
        private void buttonByeLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //her vises en melding om hvor du kan få kjøpt lisens...
                TallaTiaParameters.currentParameters.buyNewLicence = false;
                Close();
                //vis melding
                string infoText = string.Empty;
                string infoHeadingText = string.Empty;
                // When a language file is loaded, heading and body come from entry 118 of the two
                // text arrays; otherwise the built-in Norwegian text below is used.
                if (TallaTiaParameters.languageFound)
                {
                    
                    infoHeadingText = TallaTiaParameters.LongTextArray[118].ToString();
                    infoText = TallaTiaParameters.DescriptionTextArray[118].ToString();                    
                }
                else
                {
                    // til her så standard...
                    infoText = "Lisens for Lånometeret." + Environment.NewLine +
                                "En brukerlisens til Lånometeret gir tilgang til å åpne/lagre data," + Environment.NewLine +
                                "kopiering av data fra lånometeret med mer.  " + Environment.NewLine +
                                Environment.NewLine +
                                "Lisensnøkkel kan kjøpes hos www.lisensforhandler.example (Ola Nordmann)" + Environment.NewLine +
                                "Oppdatert prisliste finnes på www.lisensforhandler.example " + Environment.NewLine +
                                "Betal beløpet i nettbanken til konto 0000.00.00000 " + Environment.NewLine +
                                "Angi emailadresse som produktnøkkel skal sendes til" + Environment.NewLine +
                                Environment.NewLine +
                                "Eller send email til post@lisensforhandler.example eller tlf. +47 00000000" +Environment.NewLine +
                                Environment.NewLine +
                                "Når du har mottatt lisensnøkkelen åpner du Lånometeret,velger menyvalg Verktøy/Innstillinger " + Environment.NewLine +
                                "og skriver inn den nye lisenskoden i feltet for 'lisens nummer'" + Environment.NewLine +
                                Environment.NewLine +
                                Environment.NewLine;
                    infoHeadingText = "Lisensnøkkel";
                }
                // Shown after Close has been called, so the message appears on its own once the
                // window is closing.
                System.Windows.MessageBox.Show(infoText, infoHeadingText);
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "buttonByeLicense_Click()", ex.Message.ToString());
            }
        }
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "buttonNext_Click()", ex.Message.ToString());
            }
        }
        #endregion

        #region hendelser som brukes ellers her i IntroduceVersjonNr...

        private void checkBox_ShowThisWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The choice is written back only once Window_Loaded has finished, but parameters
                // are saved and the window closed on every click.
                if (isFormLoaded == true)
                {
                    if (checkBox_ShowThisWindow.IsChecked == true)
                    {
                        TallaTiaParameters.currentParameters.showWelcomWindow = true;
                    }
                    else
                    {
                        TallaTiaParameters.currentParameters.showWelcomWindow = false;
                    }
                }
                // Persists all current parameters, not only the show-again flag, so any other
                // pending changes in currentParameters are saved too.
                TallaTiaParameters.saveApplicationParameters();
                Close();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "checkBox_ShowThisWindow_Click()", ex.Message.ToString());
            }
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //først: skjul noen knaper...
                buttonNext.Visibility = Visibility.Hidden;
               
                buttonByeLicense.Visibility = Visibility.Visible;
                //2. Om lisens for nåv. versjon er gyldig skjuler også kjøp knappen igjen...
                if (TallaTiaParameters.currentUserLicenceValid == true)
                {
                    buttonByeLicense.Visibility = Visibility.Hidden;
                    buttonNext.Visibility = Visibility.Visible;
                }
                // This check only re-shows Buy, which is already visible whenever the licence is
                // invalid.
                if (TallaTiaParameters.currentUserAcceptedLicence == true && TallaTiaParameters.currentUserLicenceValid == false)
                {
                    buttonByeLicense.Visibility = Visibility.Visible;
                }
                
                // With an invalid licence, Use-this-version is shown; with a valid one it stays in
                // its default visibility but is disabled.
                if (TallaTiaParameters.currentUserLicenceValid == false)
                {
                    buttonUseThisVersion.Visibility = Visibility.Visible;
                }
                else 
                {
                    buttonUseThisVersion.IsEnabled = false;
                }

                // Mirrors the stored show-again preference into the check box.
                if (TallaTiaParameters.currentParameters.showWelcomWindow  == true)
                {
                    checkBox_ShowThisWindow.IsChecked = true;
                }
                else
                {
                    checkBox_ShowThisWindow.IsChecked = false;

                }

                //hvis bruker valg å legge til lisens
                if(TallaTiaParameters.currentParameters.buyNewLicence == true)
                {
                    buttonNext.Visibility = Visibility.Hidden;
                    buttonByeLicense.Visibility = Visibility.Visible;
                    buttonUseThisVersion.Visibility = Visibility.Hidden;
                }
                
                // Set last, so the check box handler stores the preference only after the layout
                // has been built.
                isFormLoaded = true;
            }
            catch (Exception ex)
            { Log.applogg(4, programName, "Window_Loaded()", ex.Message.ToString()); }
            
        }
        #endregion
    }
}
