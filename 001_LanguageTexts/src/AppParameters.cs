/*
 * Shows the shared settings held in Parameters.currentParameters and Parameters.severityCodesText
 * in a WPF window, lets the user edit paths, numbers, checkboxes, the font and colours, and writes
 * them back before Parameters.saveApplicationParameters runs. The constructor calls startUp, which
 * fills the controls and then sets isDataLoaded, and then setColors, which turns stored colour
 * strings into brushes; the text, checkbox and font handlers ignore events until isDataLoaded is
 * set. Every edit handler ends in setReadyToSave, which raises the static ParametersContentChanged
 * flag that OK and Cancel test before calling prepareToSave and saving. Colour pickers park each
 * colour in a swatch control, and prepareToSave reads it back from there as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace LanguageTexts
{
    /// <summary>
    /// Settings window for the application parameters
    /// </summary>
    public partial class AppParameters : Window
    {
        // variables for internal use
        public bool isSubWindowOpened = false;
        /// <summary>
        /// Becomes true only as the last step of startUp, so the handlers that test it stay silent
        /// while the boxes are being filled. If startUp throws first, it stays false and no text or
        /// checkbox edit can mark the window changed. The colour pickers do not test it and can
        /// still mark a change.
        /// </summary>
        private bool isDataLoaded = false;
        /// <summary>
        /// Static, so it belongs to the class rather than to one window. setReadyToSave sets it to
        /// true and nothing here sets it back, so after one edit a later AppParameters window also
        /// starts with it true and saves on OK without any new edit.
        /// </summary>
        public static bool ParametersContentChanged = false;
        /// <summary>
        /// Window copy of Parameters.currentParameters.isLabelBackground_Transeperant. startUp
        /// loads it and setColors reads it to decide whether to paint label backgrounds. The
        /// transparency toggle and the label colour picker change it, and prepareToSave writes it
        /// back.
        /// </summary>
        private bool isLabelBackground_Transeperant = false; 
        /// <summary>
        /// Passed as the source name in every Log.applogg call of this class, next to the method
        /// name written as a literal.
        /// </summary>
        static string programName ="AppParameters";

        public AppParameters()
        {
            InitializeComponent();
            // startUp must run before setColors, because setColors reads
            // isLabelBackground_Transeperant, which startUp copies from the parameters. setColors
            // then repaints the boxes that startUp filled. Both methods catch their own errors, so
            // a failure in one does not stop the other or keep the window from opening.
            startUp(); 
            setColors();
        }
        /// <summary>
        /// Saves only when ParametersContentChanged is set; when no change is recorded it just
        /// closes the window.
        /// </summary>
        void button_OK_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ParametersContentChanged == true)
                {
                    // prepareToSave catches its own exceptions. If copying stops partway, for
                    // instance on a number box that does not parse, the save below still runs with
                    // the fields copied so far and the older values for the rest.
                    prepareToSave(); // collect all changes
                    Parameters.saveApplicationParameters();
                }
                // If saveApplicationParameters throws, the catch logs it and Close is skipped, so
                // the window stays open with the edits still in its controls.
                this.Close();
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "button_OK_Save_Click()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Offers to save when ParametersContentChanged is set; answering No closes without copying
        /// the controls back. Some values are written directly rather than through prepareToSave:
        /// Parameters.ApplicationFont by the font dialog, and the menu bar and toolbar flags by
        /// their Click handlers. These keep their new values in memory either way.
        /// </summary>
        void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ParametersContentChanged == true)
                {
                    if (System.Windows.Forms.MessageBox.Show("Changes done.  Save before exit? Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        prepareToSave(); // collect all changes
                        Parameters.saveApplicationParameters();
                        
                    }
                }
                // Reached after either answer, so Cancel closes the window unless an exception
                // from the save path sends control to the catch first.
                this.Close();
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "button_Cancel_Click()",ex.Message.ToString()); ;
            }
        }
       
        /// <summary>
        /// Fires whenever focus leaves the box, even if its text did not change, so just tabbing
        /// through a field after loading marks the window changed and shows the save button. This
        /// box maps to Parameters.severityCodesText[6].
        /// </summary>
        void textBox_severityText7_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText7_LostFocus()",ex.Message.ToString()); ;
            }
        }

        void Window_Initialized(object sender, EventArgs e)
        {
            // Sets the height to 555 WPF device-independent units (1/96 inch each), replacing
            // whatever height was in effect when this handler runs.
            this.Height = 555; // Main Window must have correct size   555
        } // end Window_Initialized

        /// <summary>
        /// Maps to Parameters.currentParameters.ConfigComments, both in startUp and in
        /// prepareToSave.
        /// </summary>
        void textBox_Comment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_Comment_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to ApplicationOwner in startUp and prepareToSave.
        /// </summary>
        void textBox_SystemOwner_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)  { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_SystemOwner_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to ApplicationCodeDirectory; only the text is stored, and nothing here checks that
        /// the folder exists.
        /// </summary>
        void textBox_AppFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)  { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_AppFolder_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to ApplicationCommonDataDirectory in startUp and prepareToSave.
        /// </summary>
        void textBox_CommonDataFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_CommonDataFolder_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to ApplicationPrivateDataDirectory in startUp and prepareToSave.
        /// </summary>
        void textBox_PrivateFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_PrivateFolder_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to applicationConfigurationFile in startUp and prepareToSave.
        /// </summary>
        void textBox_ConfigFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_ConfigFile_LostFocus()",ex.Message.ToString()); ;
            }
        }
        
        /// <summary>
        /// Maps to ApplicationLogFile in startUp and prepareToSave.
        /// </summary>
        void textBox_LogFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_LogFile_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Severity boxes 1 to 7 map to Parameters.severityCodesText[0] to [6], so this first box
        /// is index 0. The same one-off mapping is used when loading and when saving.
        /// </summary>
        void textBox_severityText1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText1_LostFocus()",ex.Message.ToString()); ;
            }
        }

        void textBox_severityText2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText2_LostFocus()",ex.Message.ToString()); ;
            }
        }

        void textBox_severityText3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText3_LostFocus()",ex.Message.ToString()); ;
            }
        }

        void textBox_severityText4_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText4_LostFocus()",ex.Message.ToString()); ;
            }
        }
     
        void textBox_severityText5_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText5_LostFocus()",ex.Message.ToString()); ;
            }
        }

        void textBox_severityText6_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_severityText6_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Checks that the log threshold box holds an int when focus leaves it. The value is stored
        /// only later, by prepareToSave, which parses the same text again.
        /// </summary>
        void textBox_LogSeverityGreatherThan_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)
                {
                    // Parsed only to test it; the result is discarded. int.Parse throws
                    // FormatException for text such as "3.5" or "abc" and OverflowException for a
                    // number beyond Int32, such as "9999999999". Either exception jumps to the
                    // catch without marking a change.
                    int.Parse(textBox_LogSeverityGreatherThan.Text.ToString()); // if not ok -->
                    setReadyToSave();
                    // A valid value resets the box to white. That replaces any text-box background
                    // colour loaded by setColors or chosen with the picker.
                    textBox_LogSeverityGreatherThan.Background = new SolidColorBrush(Colors.White);
                }
            }
            catch (Exception ex)
            {
                textBox_LogSeverityGreatherThan.Background = new SolidColorBrush(Colors.OrangeRed);
                // The box is reset to "-1", which does parse, so a later prepareToSave stores -1
                // instead of failing at this field. The next focus loss on "-1" turns the box
                // white again and marks a change.
                textBox_LogSeverityGreatherThan.Text = "-1";
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_LogSeverityGreatherThan_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Common end point of the edit handlers. It makes the OK/Save button visible and green,
        /// raises the static ParametersContentChanged flag that OK and Cancel check, and updates
        /// the status bar. Failures are logged here and not passed on to the calling handler.
        /// </summary>
        void setReadyToSave()
        {
            try
            {
                button_OK_Save.Visibility = Visibility.Visible;
                button_OK_Save.Background = Brushes.GreenYellow;
                ParametersContentChanged = true;
                StatusBarText.Background = Brushes.GreenYellow;
                StatusBarText.Text = "Changes done, ready to save";
            }
            catch (Exception e)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "setReadyToSave()", e.Message.ToString());
            }
        }

        /// <summary>
        /// Lets the user choose a font, shows it in textBox_Font and applies it to this window at
        /// once. Nothing happens until startUp has finished loading.
        /// </summary>
        void Button_Font_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)
                {
                    System.Windows.Forms.FontDialog fontdialog = new System.Windows.Forms.FontDialog();
                    // Any dialog result other than Cancel is taken as acceptance.
                    if (fontdialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        // The full Font.ToString text goes into Parameters.ApplicationFont right
                        // away, before any save. prepareToSave later sets ApplicationFont again
                        // from textBox_Font, that is, from the shortened form built below.
                        Parameters.ApplicationFont = fontdialog.Font.ToString();
                        string s = fontdialog.Font.ToString();
                        // System.Drawing.Font.ToString wraps its description as "[Font: ...]".
                        // Removing the first seven characters and then the last one leaves only
                        // the inner list of name, size and other settings for the box.
                        s = s.Remove(0, 7);
                        s = s.Remove(s.Length - 1);
                        textBox_Font.Text = s.ToString();

                        System.Windows.Media.FontFamilyConverter ffconvert = new System.Windows.Media.FontFamilyConverter();
                        // Only the family name goes through FontFamilyConverter, so style choices
                        // such as bold are not applied here. Child controls that set no font of
                        // their own inherit this window's FontFamily and FontSize.
                        this.FontFamily = (FontFamily)ffconvert.ConvertFromString(fontdialog.Font.Name);
                        string size = fontdialog.Font.Size.ToString();
                        // The size makes a round trip through a string in the current culture. A
                        // size of 8.25 therefore becomes the double 8.25 whether the culture
                        // writes "8.25" or "8,25", and that number is applied as the WPF FontSize
                        // unchanged.
                        this.FontSize = Convert.ToDouble(size);
                        setReadyToSave();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_Font_Click()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Copies each stored value into its control. Every value is read with ToString, so a null
        /// string property throws NullReferenceException. The catch then ends the method, the
        /// controls after that point keep their XAML content, and isDataLoaded stays false.
        /// </summary>
        void startUp()
        {
            try
            {
                // Worked case: if ApplicationLogFile is null, the owner, code folder and common
                // data boxes are filled. The log file box and all later ones are not, and text and
                // checkbox edits are ignored from then on.
                textBox_SystemOwner.Text = Parameters.currentParameters.ApplicationOwner.ToString();
                textBox_AppFolder.Text = Parameters.currentParameters.ApplicationCodeDirectory.ToString();
                textBox_CommonDataFolder.Text = Parameters.currentParameters.ApplicationCommonDataDirectory.ToString();
                textBox_LogFile.Text = Parameters.currentParameters.ApplicationLogFile.ToString();
                // The log threshold and, further down, the MRU count are shown as text. Their
                // LostFocus validators and prepareToSave parse them back with int.Parse.
                textBox_LogSeverityGreatherThan.Text = Parameters.currentParameters.logSeverityGreatherThan.ToString();
                textBox_LanguageFile.Text = Parameters.currentParameters.ApplicationLanguagesFile.ToString();
                textBox_PrivateFolder.Text = Parameters.currentParameters.ApplicationPrivateDataDirectory.ToString();
                textBox_ConfigFile.Text = Parameters.currentParameters.applicationConfigurationFile.ToString();
                textBox_Comment.Text = Parameters.currentParameters.ConfigComments.ToString();  //   ConfigComments
                textBox_NumberInMRU.Text = Parameters.currentParameters.numberOfFilesInMRU_List.ToString();
                textBox_Font.Text = Parameters.currentParameters.Font.ToString();
                // Each stored flag is copied onto its checkbox. prepareToSave copies back
                // IsChecked == true, so an indeterminate (null) state would be saved as false.
                if (Parameters.currentParameters.askToSaveBeforeQuit == true) { CheckBox_askBeforeQuit.IsChecked = true; }
                else { CheckBox_askBeforeQuit.IsChecked = false; }
                if (Parameters.currentParameters.showWelcomWindow == true) { CheckBox_showWelcomWindow.IsChecked = true; }
                else { CheckBox_showWelcomWindow.IsChecked = false; }
                if (Parameters.currentParameters.showUserTerms == true) { CheckBox_showUserTerms.IsChecked = true; }
                else { CheckBox_showUserTerms.IsChecked = false; }
                if (Parameters.currentParameters.showMenuBar == true) { CheckBox_showMenuBar.IsChecked = true; }
                else { CheckBox_showMenuBar.IsChecked = false; }
                if (Parameters.currentParameters.showToolBar == true) { CheckBox_showToolBar.IsChecked = true; }
                else { CheckBox_showToolBar.IsChecked = false; }
                // The label transparency flag has no control of its own. It is kept in the window
                // field and read by setColors, which runs after this method.
                if(Parameters.currentParameters.isLabelBackground_Transeperant == true) { isLabelBackground_Transeperant = true; }
                else { isLabelBackground_Transeperant = false; }
                TextBox_LicenseKey.Text = Parameters.currentParameters.productLicenceKey.ToString();
                // Parameters.severityCodesText must hold at least seven entries, because indexes 0
                // to 6 feed the seven severity boxes.
                textBox_severityText1.Text = Parameters.severityCodesText[0].ToString();
                textBox_severityText2.Text = Parameters.severityCodesText[1].ToString();
                textBox_severityText3.Text = Parameters.severityCodesText[2].ToString();
                textBox_severityText4.Text = Parameters.severityCodesText[3].ToString();
                textBox_severityText5.Text = Parameters.severityCodesText[4].ToString();
                textBox_severityText6.Text = Parameters.severityCodesText[5].ToString();
                textBox_severityText7.Text = Parameters.severityCodesText[6].ToString();
                TextBox_NumberOfStartups.Text = Parameters.currentParameters.numberOfStartups.ToString();
                // The start counter is shown but locked: it is read-only and disabled, and
                // prepareToSave does not write it back.
                TextBox_NumberOfStartups.IsReadOnly = true;
                TextBox_NumberOfStartups.IsEnabled = false;
                // Set last, so the LostFocus and Click guards open only after every control above
                // holds its stored value.
                isDataLoaded = true;
                
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "startUp()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Maps to productLicenceKey. The text is stored as typed, with no format check here.
        /// </summary>
        void TextBox_LicenseKey_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "TextBox_LicenseKey_LostFocus()",ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// On an exception the checkbox turns orange and is unchecked, so a later save stores
        /// showUserTerms as false.
        /// </summary>
        void CheckBox_showUserTerms_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showUserTerms_LostFocus()",ex.Message.ToString());
            }
        }

     
       
        /// <summary>
        /// askBeforeQuit has both this LostFocus handler and a Click handler, so a click followed
        /// by leaving the box calls setReadyToSave twice. The call only sets state, so repeating it
        /// changes nothing.
        /// </summary>
        void CheckBox_askBeforeQuit_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                CheckBox_askBeforeQuit.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_askBeforeQuit.IsChecked = false;
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_askBeforeQuit_LostFocus()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Handles CheckBox_showWelcomWindow. On an error it unchecks the box, and prepareToSave
        /// would then store showWelcomWindow as false.
        /// </summary>
        void CheckBox_showWecomWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true ) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                CheckBox_showWelcomWindow.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showWelcomWindow.IsChecked = false;
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showWecomWindow_LostFocus()", ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// A click marks the change as soon as the box is toggled, without waiting for focus to
        /// leave. The checked value itself is read only in prepareToSave.
        /// </summary>
        void CheckBox_showUserTerms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showUserTerms_Click()", ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Only the change flag is raised here. showWelcomWindow in the parameters changes only
        /// when prepareToSave runs.
        /// </summary>
        void CheckBox_showWelcomWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showWelcomWindow_Click()",ex.Message.ToString()); ;
            }
        }


    
 
        /// <summary>
        /// As with the welcome checkbox, askToSaveBeforeQuit is updated only by prepareToSave, not
        /// by this click.
        /// </summary>
        void CheckBox_askBeforeQuit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_askBeforeQuit_Click()", ex.Message.ToString());
            }
        }

    
        /// <summary>
        /// Validates the MRU count when focus leaves the box, in the same way as the log threshold
        /// box but with "0" as the fallback.
        /// </summary>
        void textBox_NumberInMRU_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) 
                {
                    // int.Parse accepts surrounding spaces and a sign, so " 7 " and "-2" both
                    // pass; there is no range check. The parse serves only as a test here.
                    int s = int.Parse(textBox_NumberInMRU.Text.ToString()); // if not ok -->
                    setReadyToSave();
                    textBox_NumberInMRU.Background = new SolidColorBrush(Colors.White);
                }
            }
            catch (Exception ex)
            {
                textBox_NumberInMRU.Background = new SolidColorBrush(Colors.Orange);
                // Reset to "0" on an orange background so that prepareToSave can still parse the
                // box. Otherwise its int.Parse would throw and stop the copy of every later field.
                textBox_NumberInMRU.Text = "0";
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_NumberInMRU_LostFocus()", ex.Message.ToString()); ;
            }
        }

        /// <summary>
        /// Make ready to save all parameters
        /// </summary>
        void prepareToSave()
        {
            // Copies the controls back into Parameters.currentParameters and
            // Parameters.severityCodesText in the order written. A throw at any step, such as an
            // unparsable number or a null brush, is logged by the catch and ends the copying.
            // Earlier fields then hold new values, later ones keep their old values, and both
            // callers save anyway.
            try
            {
                // Preset from start-up
                Parameters.currentParameters.ConfigComments = textBox_Comment.Text.ToString();
                Parameters.currentParameters.ApplicationOwner = textBox_SystemOwner.Text.ToString();
                Parameters.currentParameters.ApplicationCodeDirectory = textBox_AppFolder.Text.ToString();
                Parameters.currentParameters.ApplicationCommonDataDirectory = textBox_CommonDataFolder.Text.ToString();
                Parameters.currentParameters.ApplicationPrivateDataDirectory = textBox_PrivateFolder.Text.ToString();
                Parameters.currentParameters.applicationConfigurationFile = textBox_ConfigFile.Text.ToString();
                Parameters.currentParameters.ApplicationLogFile = textBox_LogFile.Text.ToString();
                Parameters.currentParameters.ApplicationLanguagesFile = textBox_LanguageFile.Text.ToString();
                // This is the first step that can fail on user text. If the MRU box holds
                // something int.Parse rejects, copying stops here, before the font, the
                // checkboxes, the license key, the severity texts and all colours.
                Parameters.currentParameters.numberOfFilesInMRU_List = int.Parse(textBox_NumberInMRU.Text.ToString());
                Parameters.currentParameters.Font = textBox_Font.Text.ToString();
                // Both Font and ApplicationFont get the shortened text shown in the box, replacing
                // the full font string that the font dialog stored in ApplicationFont.
                Parameters.ApplicationFont = textBox_Font.Text.ToString();

                // IsChecked is a nullable bool, so the == true test maps both false and null to
                // false.
                if (CheckBox_askBeforeQuit.IsChecked == true)   { Parameters.currentParameters.askToSaveBeforeQuit = true; }
                else { Parameters.currentParameters.askToSaveBeforeQuit = false; }
                
                if (CheckBox_showWelcomWindow.IsChecked == true)  { Parameters.currentParameters.showWelcomWindow = true; }
                else { Parameters.currentParameters.showWelcomWindow = false; }
                if (CheckBox_showUserTerms.IsChecked == true) { Parameters.currentParameters.showUserTerms = true; }
                else { Parameters.currentParameters.showUserTerms = false; }
                if (CheckBox_showMenuBar.IsChecked == true) { Parameters.currentParameters.showMenuBar = true; }
                else { Parameters.currentParameters.showMenuBar = false; }
                // Stored from the window field, not from a control. It reflects the last state set
                // by startUp, the transparency toggle or the label colour picker.
                if (isLabelBackground_Transeperant == true) { Parameters.currentParameters.isLabelBackground_Transeperant = true; }
                else { Parameters.currentParameters.isLabelBackground_Transeperant = false; }
                if (CheckBox_showToolBar.IsChecked == true) { Parameters.currentParameters.showToolBar = true; }
                else { Parameters.currentParameters.showToolBar = false; }
                Parameters.currentParameters.productLicenceKey = TextBox_LicenseKey.Text.ToString();
                // The seven severity texts go back to indexes 0 to 6, the same mapping startUp
                // read them from.
                Parameters.severityCodesText[0] = textBox_severityText1.Text.ToString();
                Parameters.severityCodesText[1] = textBox_severityText2.Text.ToString();
                Parameters.severityCodesText[2] = textBox_severityText3.Text.ToString();
                Parameters.severityCodesText[3] = textBox_severityText4.Text.ToString();
                Parameters.severityCodesText[4] = textBox_severityText5.Text.ToString(); 
                Parameters.severityCodesText[5] = textBox_severityText6.Text.ToString();
                Parameters.severityCodesText[6] = textBox_severityText7.Text.ToString();
                // Parsed again from the box. After each focus loss the validator leaves either
                // text that parses or "-1" here.
                Parameters.currentParameters.logSeverityGreatherThan = int.Parse(textBox_LogSeverityGreatherThan.Text.ToString());
                // Colours are saved as Brush.ToString text. For a SolidColorBrush that is the
                // #AARRGGBB form: opaque green 0,128,0 gives "#FF008000", which BrushConverter in
                // setColors turns back into a brush. The text-box background is read from the
                // swatch textBox_BackgroundColor.
                Parameters.currentParameters.textBoxBackgroundColor = textBox_BackgroundColor.Background.ToString();               // new/changed parameters
                // Foreground colours are read from the Foreground of their swatch and background
                // colours from the Background; the label foreground below is the exception.
                Parameters.currentParameters.textBoxForegroundColor = textBox_ForegroundColor.Foreground.ToString();               // new/changed parameters
                // The top grid colour is read from TopGrid itself rather than from a swatch.
                // setColors and the top grid picker give both the same brush.
                Parameters.currentParameters.topGridBackgroundColor = TopGrid.Background.ToString();                    // new/changed parameters
                Parameters.currentParameters.TopToolBarBackgroundColor = textBox_TopToolBarBackgroundColor.Background.ToString(); // new/changed parameters
                Parameters.currentParameters.menuBarBackgroundColor = textBox_menuBarBackgroundColor.Background.ToString();            // new/changed parameters
                // Label foreground is kept in the Background of its swatch, as noted in setColors,
                // so it is read from Background here.
                Parameters.currentParameters.labelForegroundColor = textBox_labelForegroundColor.Background.ToString();            // new/changed parameters
                Parameters.currentParameters.buttonBackgroundColor = textBox_ButtonBackgroundColor.Background.ToString();              // new/changed parameters
                // Button foreground comes from textBox_ButtonForegroundColor.Foreground, which
                // setColors and Button_ForeGroundColor_Click set.
                Parameters.currentParameters.buttonForegroundColor = textBox_ButtonForegroundColor.Foreground.ToString();              // new/changed parameters
                Parameters.currentParameters.backGroundCanvasColor = textBox_BackgroundCanvasColor.Background.ToString();               // new/changed parameters
                Parameters.currentParameters.dataGridBackgroundColor = textBox_DataGridBackgroundColor.Background.ToString();              // new/changed parameters
                Parameters.currentParameters.dataGridForegroundColor = textBox_DataGridForegroundColor.Foreground.ToString();              // new/changed parameters
                Parameters.currentParameters.labelBackgroundColor = textBox_labelBackgroundColor.Background.ToString();               // new/changed parameters
                Parameters.currentParameters.labelForegroundColor = textBox_labelForegroundColor.Background.ToString();               // new/changed parameters
            }
            catch (Exception e)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "prepareToSave()", e.Message.ToString());
            }
        }

        /// <summary>
        /// Maps to ApplicationLanguagesFile in startUp and prepareToSave.
        /// </summary>
        void textBox_LanguageFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true) { setReadyToSave(); }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "textBox_LanguageFile_LostFocus()", ex.Message.ToString());

            }
        }

        /// <summary>
        /// Unlike most edit handlers, this one writes its value straight into
        /// Parameters.currentParameters. The menu bar flag therefore changes in memory before any
        /// save, and answering No on Cancel does not undo it.
        /// </summary>
        void CheckBox_showMenuBar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)
                {
                    // IsChecked == true turns a null state into false. prepareToSave later writes
                    // the same value again from the checkbox.
                    Parameters.currentParameters.showMenuBar = CheckBox_showMenuBar.IsChecked == true;
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showMenuBar_Click()", ex.Message.ToString());
            }
        }

        void CheckBox_showToolBar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded == true)
                {
                    // The same direct write as the menu bar handler, here for showToolBar.
                    Parameters.currentParameters.showToolBar = CheckBox_showToolBar.IsChecked == true;
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "CheckBox_showToolBar_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the text-box background colour and applies it to each box and checkbox listed
        /// below. The colour is left in the swatch textBox_BackgroundColor, from which
        /// prepareToSave saves textBoxBackgroundColor. Unlike the text handlers, this one does not
        /// test isDataLoaded.
        /// </summary>
        void Button_TextBoxBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                // AllowFullOpen = false disables the dialog's Define Custom Colors button, and
                // ShowHelp = true adds a Help button. The same settings are used by every colour
                // picker in this window.
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                // On Cancel no control and no change flag is touched.
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The WinForms System.Drawing.Color is rebuilt as a WPF Color from its four
                    // ARGB bytes; for example A 255, R 0, G 128, B 0 gives the WPF colour
                    // #FF008000.
                    textBox_BackgroundColor.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    textBox_AppFolder.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    textBox_LanguageFile.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    textBox_BackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    // The swatch brush is turned into text and parsed back. This gives one new
                    // SolidColorBrush of the same colour, which the controls below share.
                    Brush brush = (Brush)bc.ConvertFromString(textBox_BackgroundColor.Background.ToString());
                    textBox_LanguageFile.Background = brush;
                    textBox_SystemOwner.Background = brush;
                    textBox_AppFolder.Background = brush;
                    textBox_CommonDataFolder.Background = brush;
                    textBox_PrivateFolder.Background = brush;
                    textBox_ConfigFile.Background = brush;
                    textBox_LogFile.Background = brush;
                    textBox_LogSeverityGreatherThan.Background = brush;
                    textBox_LanguageFile.Background = brush;
                    textBox_Comment.Background = brush;
                    textBox_NumberInMRU.Background = brush;
                    textBox_Font.Background = brush;
                    CheckBox_askBeforeQuit.Background = brush;
                    CheckBox_showWelcomWindow.Background = brush;
                    CheckBox_showUserTerms.Background = brush;
                    CheckBox_showToolBar.Background = brush;
                    TextBox_LicenseKey.Background = brush;
                    TextBox_NumberOfStartups.Background = brush;
                    textBox_severityText1.Background = brush;
                    textBox_severityText2.Background = brush;
                    textBox_severityText3.Background = brush;
                    textBox_severityText4.Background = brush;
                    textBox_severityText5.Background = brush;
                    textBox_severityText6.Background = brush;
                    textBox_severityText7.Background = brush;
                    // The picker button takes the colour too, as setColors does at start.
                    Button_TextBoxBackGroundColor.Background = brush;
                    
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_TextBoxBackgroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the text-box foreground colour. The swatch textBox_ForegroundColor keeps it in its
        /// Foreground, which is where prepareToSave reads textBoxForegroundColor.
        /// </summary>
        void Button_TextBoxForegroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_ForegroundColor.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    textBox_AppFolder.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    textBox_LanguageFile.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    // A shared brush built from the swatch's colour text becomes the text colour
                    // of each box and checkbox below.
                    Brush brush = (Brush)bc.ConvertFromString(textBox_ForegroundColor.Foreground.ToString());
                    textBox_LanguageFile.Foreground = brush;
                    textBox_SystemOwner.Foreground = brush;
                    textBox_AppFolder.Foreground = brush;
                    textBox_CommonDataFolder.Foreground = brush;
                    textBox_PrivateFolder.Foreground = brush;
                    textBox_ConfigFile.Foreground = brush;
                    textBox_LogFile.Foreground = brush;
                    textBox_LogSeverityGreatherThan.Foreground = brush;
                    textBox_LanguageFile.Foreground = brush;
                    textBox_Comment.Foreground = brush;
                    textBox_NumberInMRU.Foreground = brush;
                    textBox_Font.Foreground = brush;
                    CheckBox_askBeforeQuit.Foreground = brush;
                    CheckBox_showWelcomWindow.Foreground = brush;
                    CheckBox_showUserTerms.Foreground = brush;
                    CheckBox_showToolBar.Foreground = brush;
                    TextBox_LicenseKey.Foreground = brush;
                    TextBox_NumberOfStartups.Foreground = brush;
                    textBox_severityText1.Foreground = brush;
                    textBox_severityText2.Foreground = brush;
                    textBox_severityText3.Foreground = brush;
                    textBox_severityText4.Foreground = brush;
                    textBox_severityText5.Foreground = brush;
                    textBox_severityText6.Foreground = brush;
                    textBox_severityText7.Foreground = brush;
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_TextBoxForegroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs once from the constructor, after startUp, and paints the window from the stored
        /// colour strings in Parameters.currentParameters. Besides the working controls it fills
        /// each colour swatch and picker button, because prepareToSave later reads the colours back
        /// from those swatches.
        /// </summary>
        void setColors()
        {
            try 
            { 
                // Each stored colour string is converted in turn: button foreground, button
                // background, top grid, canvas, data grid, labels, toolbar and menu bar, then text
                // boxes. A null or unparsable string throws, the catch ends the method, and every
                // later group keeps its XAML look; only the label background, null by default, is
                // skipped when it is null.
                BrushConverter bc = new BrushConverter();
                ColorConverter cc = new ColorConverter();
                // Each stored string must be text that BrushConverter understands, such as a
                // colour name or the hex form like #FF008000 that Brush.ToString writes in
                // prepareToSave.
                Brush s = (Brush)bc.ConvertFromString(Parameters.currentParameters.buttonForegroundColor.ToString());
                Button_BackGroundColor.Foreground = s;
                button_Cancel.Foreground = s;
                button_OK_Save.Foreground = s;
                Button_Font.Foreground = s;
                // The foreground picker button shows the button text colour as its own background,
                // so the button itself serves as a sample.
                Button_ForeGroundColor.Background = s;
                // Gives the text-box foreground swatch visible text, so that the Foreground colour
                // it gets at the end of this method can be seen.
                textBox_ForegroundColor.Text = "FORE";
                textBox_ButtonForegroundColor.Foreground = s;
                // Buttons Background color
                s = (Brush)bc.ConvertFromString(Parameters.currentParameters.buttonBackgroundColor.ToString());
                Button_BackGroundColor.Background = s;
                button_Cancel.Background = s;
                button_OK_Save.Background = s;
                Button_Font.Background = s;
                textBox_ButtonBackgroundColor.Background = s;
                Button_BackGroundColor.Background = s;
                // TopGridBackground
                Brush newBrush = (Brush)bc.ConvertFromString(Parameters.currentParameters.topGridBackgroundColor.ToString());
                TopGrid.Background = newBrush;
                Button_TopToobarBackgroundColor.Background = newBrush;
                textBox_TopGridBackgroundColor.Background = newBrush;
                Button_TopGridBackGroundColor.Background = newBrush;

                // The canvas colour is parsed twice: once as a Color for the gradient and once as
                // a Brush for its swatch and button.
                System.Windows.Media.Color color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(Parameters.currentParameters.backGroundCanvasColor.ToString());
                // Add appends to whatever stops DataBackGroundCanvasBrush already holds. This pair
                // fades from the stored colour at offset 0 to white at offset 1, and
                // Button_BackGroundCanvasColor_Click appends another pair on each pick.
                this.DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop { Color = color, Offset = 0 });

                
                this.DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop { Color = System.Windows.Media.Colors.White, Offset = 1 });
                s = (Brush)bc.ConvertFromString(Parameters.currentParameters.backGroundCanvasColor.ToString());
                Button_BackGroundCanvasColor.Background = s;
                textBox_BackgroundCanvasColor.Background = s;
                // dataGrid
                s = (Brush)bc.ConvertFromString(Parameters.currentParameters.dataGridBackgroundColor.ToString());
                Button_DataGridBackGroundColor.Background = s;
                textBox_DataGridBackgroundColor.Background = s;
                s = (Brush)bc.ConvertFromString(Parameters.currentParameters.dataGridForegroundColor.ToString());
                Button_DataGridForeGroundColor.Background = s;
                // The foreground goes on the swatch's Foreground, which is where prepareToSave
                // reads dataGridForegroundColor.
                textBox_DataGridForegroundColor.Foreground = s;
                // all labels that have the same color
                // In transparent mode the labels keep the background given in XAML, which sets
                // none. The swatch textBox_labelBackgroundColor is not filled either, so it keeps
                // its default until a colour is picked, and prepareToSave stores that default as
                // labelBackgroundColor.
                if (this.isLabelBackground_Transeperant == false && Parameters.currentParameters.labelBackgroundColor != null)
                {
                    Brush nb = (Brush)bc.ConvertFromString(Parameters.currentParameters.labelBackgroundColor.ToString());
                    this.label_TopToobarBackgroundColor.Background = nb;
                    label_liceseKey.Background = nb;
                    label_labelBackgroundColor.Background = nb;
                    label_labelForegroundColor.Background = nb;
                    label_TextBoxBackgroundColors.Background = nb;
                    label_SystemOwner.Background = nb;
                    label_AppFolder.Background = nb;
                    label_DataFolder.Background = nb;
                    label_Comment.Background = nb;
                    label_NumberInMRU_List.Background = nb;
                    this.label_askBeforeQuit.Background = nb;
                    this.CheckBox_askBeforeQuit.Background = nb;
                    this.label_showWelcomWindow.Background = nb;
                    this.label_showUserTerms.Background = nb;
                    this.label_showMenuBar.Background = nb;
                    this.label_showToolBar.Background = nb;
                    this.label_liceseKey.Background = nb;
                    this.label_Language.Background = nb;
                    this.label_NumberOfStartups.Background = nb;
                    this.label_LogFile.Background = nb;
                    this.label_LogSeverityGreateherThan.Background = nb;
                    this.label_LanguageFile.Background = nb;
                    this.label_CodeFolder.Background = nb;
                    this.label_ConfigFile.Background = nb;
                    this.label_TextBoxBackgroundColors.Background = nb;
                    this.label_TextBoxForegroundColors.Background = nb;
                    this.label_TopGridBackgroundColors.Background = nb;
                    this.label_TopToobarBackgroundColor.Background = nb;
                    this.label_menuBarBackgroundColor.Background = nb;
                    this.label_labelForegroundColor.Background = nb;
                    this.Button_labelBackgroundColor.Background = nb;
                    this.label_ButtonBackgroundColors.Background = nb;
                    this.label_ButtonForegroundColors.Background = nb;
                    this.label_ButtonBackgroundCanvasColors.Background = nb;
                    this.label_DataGridBackgroundColors.Background = nb;
                    this.label_DataGridForegroundColors.Background = nb;
                    this.label_severityKode1.Background = nb;
                    this.label_severityKode2.Background = nb;
                    this.label_severityKode3.Background = nb;
                    this.label_severityKode4.Background = nb;
                    this.label_severityKode5.Background = nb;
                    this.label_severityKode6.Background = nb;
                    this.label_severityKode7.Background = nb;
                    textBox_labelBackgroundColor.Background = nb;
                }
                // all labels that have labelForegroundColor
                Brush nf = (Brush)bc.ConvertFromString(Parameters.currentParameters.labelForegroundColor.ToString());
                this.label_labelForegroundColor.Foreground = nf;
                this.label_TextBoxBackgroundColors.Foreground = nf;
                this.label_SystemOwner.Foreground = nf;
                this.label_AppFolder.Foreground = nf;
                this.label_DataFolder.Foreground = nf;
                this.label_Comment.Foreground = nf;
                this.label_NumberInMRU_List.Foreground = nf;
                this.label_askBeforeQuit.Foreground = nf;
                this.CheckBox_askBeforeQuit.Foreground = nf;
                this.label_showWelcomWindow.Foreground = nf;
                this.label_showUserTerms.Foreground = nf;
                this.label_showMenuBar.Foreground = nf;
                this.label_showToolBar.Foreground = nf;
                this.label_liceseKey.Foreground = nf;
                this.label_Language.Foreground = nf;
                this.label_NumberOfStartups.Foreground = nf;
                this.label_LogFile.Foreground = nf;
                this.label_LogSeverityGreateherThan.Foreground = nf;
                this.label_LanguageFile.Foreground = nf;
                this.label_CodeFolder.Foreground = nf;
                this.label_ConfigFile.Foreground = nf;
                this.label_TextBoxBackgroundColors.Foreground = nf;
                this.label_TextBoxForegroundColors.Foreground = nf;
                this.label_TopGridBackgroundColors.Foreground = nf;
                this.label_TopToobarBackgroundColor.Foreground = nf;
                this.label_menuBarBackgroundColor.Foreground = nf;
                this.label_labelBackgroundColor.Foreground = nf;
                this.label_labelForegroundColor.Foreground = nf;
                this.label_ButtonBackgroundColors.Foreground = nf;
                this.label_ButtonForegroundColors.Foreground = nf;
                this.label_DataGridBackgroundColors.Foreground = nf;
                this.label_DataGridForegroundColors.Foreground = nf;
                this.label_severityKode1.Foreground = nf;
                this.label_severityKode2.Foreground = nf;
                this.label_severityKode3.Foreground = nf;
                this.label_severityKode4.Foreground = nf;
                this.label_severityKode5.Foreground = nf;
                this.label_severityKode6.Foreground = nf;
                this.label_severityKode7.Foreground = nf;
                this.groupBoxMessageCodes.Foreground = nf;
                this.textBox_labelForegroundColor.Background = nf;    // in this special case Forgroundcolor is stored iin textbox.Background. Text is just buttoncolorchange
                this.Button_labelForegroundColor.Background = nf;
                this.label_ButtonBackgroundCanvasColors.Foreground = nf;
                
                
                // Toolbar menubar
                Brush tbc = (Brush)bc.ConvertFromString(Parameters.currentParameters.TopToolBarBackgroundColor.ToString());
                textBox_TopToolBarBackgroundColor.Background = tbc;
                Button_TopToobarBackgroundColor.Background = tbc;
                Brush mbc = (Brush)bc.ConvertFromString(Parameters.currentParameters.menuBarBackgroundColor.ToString());
                textBox_menuBarBackgroundColor.Background = mbc;
                Button_menuBarBackgroundColor.Background = mbc;
                // Textboxes
                Brush tbcc = (Brush)bc.ConvertFromString(Parameters.currentParameters.textBoxBackgroundColor.ToString());
                textBox_LanguageFile.Background = tbcc;
                textBox_SystemOwner.Background = tbcc;
                textBox_AppFolder.Background = tbcc;
                textBox_CommonDataFolder.Background = tbcc;
                textBox_PrivateFolder.Background = tbcc;
                textBox_ConfigFile.Background = tbcc;
                textBox_LogFile.Background = tbcc;
                textBox_LogSeverityGreatherThan.Background = tbcc;
                textBox_LanguageFile.Background = tbcc;
                textBox_Comment.Background = tbcc;
                textBox_NumberInMRU.Background = tbcc;
                textBox_Font.Background = tbcc;
                CheckBox_askBeforeQuit.Background = tbcc;
                CheckBox_askBeforeQuit.Background = tbcc;
                CheckBox_showWelcomWindow.Background = tbcc;
                CheckBox_showUserTerms.Background = tbcc;
                CheckBox_showToolBar.Background = tbcc;
                TextBox_LicenseKey.Background = tbcc;
                TextBox_NumberOfStartups.Background = tbcc;
                textBox_severityText1.Background = tbcc;
                textBox_severityText2.Background = tbcc;
                textBox_severityText3.Background = tbcc;
                textBox_severityText4.Background = tbcc;
                textBox_severityText5.Background = tbcc;
                textBox_severityText6.Background = tbcc;
                textBox_severityText7.Background = tbcc;
                textBox_BackgroundColor.Background = tbcc;
                Button_TextBoxBackGroundColor.Background = tbcc;
                // The text-box foreground goes to the same boxes, and as the last step to the
                // swatch.
                Brush tbcr = (Brush)bc.ConvertFromString(Parameters.currentParameters.textBoxForegroundColor.ToString());
                textBox_LanguageFile.Foreground = tbcr;
                textBox_SystemOwner.Foreground = tbcr;
                textBox_AppFolder.Foreground = tbcr;
                textBox_CommonDataFolder.Foreground = tbcr;
                textBox_PrivateFolder.Foreground = tbcr;
                textBox_ConfigFile.Foreground = tbcr;
                textBox_LogFile.Foreground = tbcr;
                textBox_LogSeverityGreatherThan.Foreground = tbcr;
                textBox_LanguageFile.Foreground = tbcr;
                textBox_Comment.Foreground = tbcr;
                textBox_NumberInMRU.Foreground = tbcr;
                textBox_Font.Foreground = tbcr;
                CheckBox_askBeforeQuit.Foreground = tbcr;
                CheckBox_askBeforeQuit.Foreground = tbcr;
                CheckBox_showWelcomWindow.Foreground = tbcr;
                CheckBox_showUserTerms.Foreground = tbcr;
                CheckBox_showToolBar.Foreground = tbcr;
                TextBox_LicenseKey.Foreground = tbcr;
                TextBox_NumberOfStartups.Foreground = tbcr;
                textBox_severityText1.Foreground = tbcr;
                textBox_severityText2.Foreground = tbcr;
                textBox_severityText3.Foreground = tbcr;
                textBox_severityText4.Foreground = tbcr;
                textBox_severityText5.Foreground = tbcr;
                textBox_severityText6.Foreground = tbcr;
                textBox_severityText7.Foreground = tbcr;
                // prepareToSave reads textBoxForegroundColor from this swatch.
                textBox_ForegroundColor.Foreground = tbcr;

            }
            catch (Exception e) { Log.applogg(SEVERITYENUM.Exception, programName, "setColors()", e.Message.ToString()); }
        }

        /// <summary>
        /// Picks the top grid colour and applies it at once to TopGrid, which prepareToSave reads,
        /// and to the swatch and picker button.
        /// </summary>
        void Button_TopGridBackGroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The swatch is set first, because the shared brush below is parsed from its
                    // colour text.
                    textBox_TopGridBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_TopGridBackgroundColor.Background.ToString());
                    TopGrid.Background = brush;
                    Button_TopGridBackGroundColor.Background = brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_TopGridBackGroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Only the swatch textBox_TopToolBarBackgroundColor changes, and prepareToSave reads
        /// TopToolBarBackgroundColor from it. No other control is repainted here.
        /// </summary>
        void Button_TopToobarBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_TopToolBarBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_TopToolBarBackgroundColor.Background.ToString());
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_TopToobarBackgroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// As with the toolbar picker, the new menu bar colour lives only in the swatch until
        /// prepareToSave copies it.
        /// </summary>
        void Button_menuBarBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_menuBarBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_menuBarBackgroundColor.Background.ToString());
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_menuBarBackgroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the label text colour. It is kept in the swatch's Background (see setColors) and
        /// applied to the label foregrounds and to the picker button's text.
        /// </summary>
        void Button_labelForegroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The swatch is set first; the brush for the labels is then parsed from its
                    // colour text, so every label shares one brush.
                    textBox_labelForegroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_labelForegroundColor.Background.ToString());
                    // labels
                    this.label_labelForegroundColor.Foreground = brush;
                    this.label_TextBoxBackgroundColors.Foreground = brush;
                    this.label_SystemOwner.Foreground = brush;
                    this.label_AppFolder.Foreground = brush;
                    this.label_DataFolder.Foreground = brush;
                    this.label_Comment.Foreground = brush;
                    this.label_NumberInMRU_List.Foreground = brush;
                    this.label_askBeforeQuit.Foreground = brush;
                    this.CheckBox_askBeforeQuit.Foreground = brush;
                    this.label_showWelcomWindow.Foreground = brush;
                    this.label_showUserTerms.Foreground = brush;
                    this.label_showMenuBar.Foreground = brush;
                    this.label_showToolBar.Foreground = brush;
                    this.label_liceseKey.Foreground = brush;
                    this.label_Language.Foreground = brush;
                    this.label_NumberOfStartups.Foreground = brush;
                    this.label_LogFile.Foreground = brush;
                    this.label_LogSeverityGreateherThan.Foreground = brush;
                    this.label_LanguageFile.Foreground = brush;
                    this.label_CodeFolder.Foreground = brush;
                    this.label_ConfigFile.Foreground = brush;
                    this.label_TextBoxBackgroundColors.Foreground = brush;
                    this.label_TextBoxForegroundColors.Foreground = brush;
                    this.label_TopGridBackgroundColors.Foreground = brush;
                    this.label_TopToobarBackgroundColor.Foreground = brush;
                    this.label_menuBarBackgroundColor.Foreground = brush;
                    this.label_labelForegroundColor.Foreground = brush;
                    this.Button_labelForegroundColor.Foreground = brush;
                    this.label_ButtonBackgroundColors.Foreground = brush;
                    this.label_labelBackgroundColor.Foreground = brush;
                    this.label_ButtonForegroundColors.Foreground = brush;
                    this.label_DataGridBackgroundColors.Foreground = brush;
                    this.label_DataGridForegroundColors.Foreground = brush;
                    this.label_ButtonBackgroundCanvasColors.Foreground = brush;
                    this.label_severityKode1.Foreground = brush;
                    this.label_severityKode2.Foreground = brush;
                    this.label_severityKode3.Foreground = brush;
                    this.label_severityKode4.Foreground = brush;
                    this.label_severityKode5.Foreground = brush;
                    this.label_severityKode6.Foreground = brush;
                    this.label_severityKode7.Foreground = brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_labelForegroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the label background colour, paints the labels and the picker button and
        /// askBeforeQuit checkbox with it, and leaves transparent mode.
        /// </summary>
        void Button_labelBackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The swatch keeps the colour. It is what prepareToSave saves as
                    // labelBackgroundColor and what the transparency toggle restores when
                    // transparency is switched off.
                    textBox_labelBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_labelBackgroundColor.Background.ToString());
                    // labels
                    this.label_labelBackgroundColor.Background = brush;
                    this.label_labelForegroundColor.Background = brush;
                    this.label_TextBoxBackgroundColors.Background = brush;
                    this.label_SystemOwner.Background = brush;
                    this.label_AppFolder.Background = brush;
                    this.label_DataFolder.Background = brush;
                    this.label_Comment.Background = brush;
                    this.label_NumberInMRU_List.Background = brush;
                    this.label_askBeforeQuit.Background = brush;
                    this.CheckBox_askBeforeQuit.Background = brush;
                    this.label_showWelcomWindow.Background = brush;
                    this.label_showUserTerms.Background = brush;
                    this.label_showMenuBar.Background = brush;
                    this.label_showToolBar.Background = brush;
                    this.label_liceseKey.Background = brush;
                    this.label_Language.Background = brush;
                    this.label_NumberOfStartups.Background = brush;
                    this.label_LogFile.Background = brush;
                    this.label_LogSeverityGreateherThan.Background = brush;
                    this.label_LanguageFile.Background = brush;
                    this.label_CodeFolder.Background = brush;
                    this.label_ConfigFile.Background = brush;
                    this.label_TextBoxBackgroundColors.Background = brush;
                    this.label_TextBoxForegroundColors.Background = brush;
                    this.label_TopGridBackgroundColors.Background = brush;
                    this.label_TopToobarBackgroundColor.Background = brush;
                    this.label_menuBarBackgroundColor.Background = brush;
                    this.label_labelForegroundColor.Background = brush;
                    this.Button_labelBackgroundColor.Background = brush;
                    this.label_ButtonBackgroundColors.Background = brush;
                    this.label_ButtonForegroundColors.Background = brush;
                    this.label_ButtonBackgroundCanvasColors.Background = brush;
                    this.label_DataGridBackgroundColors.Background = brush;
                    this.label_DataGridForegroundColors.Background = brush;
                    this.label_severityKode1.Background = brush;
                    this.label_severityKode2.Background = brush;
                    this.label_severityKode3.Background = brush;
                    this.label_severityKode4.Background = brush;
                    this.label_severityKode5.Background = brush;
                    this.label_severityKode6.Background = brush;
                    this.label_severityKode7.Background = brush;
                    // Final step
                    isLabelBackground_Transeperant = false;
                    // The flag was cleared just before, so prepareToSave will store a solid label
                    // background, and the next click on the transparency toggle makes the labels
                    // transparent again.
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_labelBackgroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the button text colour. The swatch textBox_ButtonForegroundColor keeps it in its
        /// Foreground, and the picker button shows it as its background.
        /// </summary>
        void Button_ForeGroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog's ARGB bytes become a brush on the swatch; the brush below is a
                    // new copy parsed from the swatch's colour text.
                    textBox_ButtonForegroundColor.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_ButtonForegroundColor.Foreground.ToString());
                    // ButtonForeGround colors
                    textBox_ButtonForegroundColor.Foreground = brush;
                    // The text "FORE" gives the swatch something to draw, so that its foreground
                    // colour is visible.
                    textBox_ButtonForegroundColor.Text = "FORE";

                    Button_ForeGroundColor.Background = brush;
                  
                    Button_Font.Foreground = brush;
                    button_OK_Save.Foreground =  brush;
                    button_Cancel.Foreground =  brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_labelForegroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the button background colour; the swatch background is what prepareToSave stores
        /// as buttonBackgroundColor.
        /// </summary>
        void Button_BackGroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_ButtonBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    // The picker button, Cancel, OK and Font take the new colour, the same buttons
                    // that setColors paints at start.
                    Brush brush = (Brush)bc.ConvertFromString(textBox_ButtonBackgroundColor.Background.ToString());
                    // ButtonBackGround colors
                    Button_BackGroundColor.Background = brush;
                    button_Cancel.Background = brush;
                    button_OK_Save.Background = brush;
                    Button_Font.Background = brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_labelForegroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Picks the canvas colour used by the gradient brush DataBackGroundCanvasBrush, and keeps
        /// it in the swatch for prepareToSave.
        /// </summary>
        void Button_BackGroundCanvasColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_BackgroundCanvasColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_BackgroundCanvasColor.Background.ToString());
                    // BackGroundCanvass
                    Button_BackGroundCanvasColor.Background = brush;

                    // The swatch's brush text is parsed as a Color so that the gradient can use
                    // it.
                    System.Windows.Media.Color color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(textBox_BackgroundCanvasColor.Background.ToString());
                    // Each pick appends one stop at offset 0 and one at offset 1 to those already
                    // present, so the collection grows by two with every pick.
                    this.DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop { Color = color, Offset = 0 });
                    this.DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop { Color = System.Windows.Media.Colors.White, Offset = 1 });
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_BackGroundCanvasColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Stores the data grid background only in the swatch and its picker button.
        /// </summary>
        void Button_DataGridBackGroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_DataGridBackgroundColor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_DataGridBackgroundColor.Background.ToString());
                    // Only the picker button copies the colour; the swatch already holds it for
                    // prepareToSave.
                    Button_DataGridBackGroundColor.Background = brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_DataGridBackGroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Stores the data grid text colour in the swatch's Foreground, and gives the swatch the
        /// text "FORE" so that the colour can be seen.
        /// </summary>
        void Button_DataGridForeGroundColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
                colorDlg.AllowFullOpen = false;
                colorDlg.ShowHelp = true;
                if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textBox_DataGridForegroundColor.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorDlg.Color.A, colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B));
                    // Make new color known
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(textBox_DataGridForegroundColor.Foreground.ToString());
                    Button_DataGridForeGroundColor.Background = brush;
                    textBox_DataGridForegroundColor.Text = "FORE";
                    textBox_DataGridForegroundColor.Foreground = brush;
                    // Final step
                    setReadyToSave();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_DataGridForeGroundColor_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Toggles the label backgrounds between transparent and the swatch colour, flipping
        /// isLabelBackground_Transeperant, which prepareToSave stores.
        /// </summary>
        void Button_labelBackgroundTransperant_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BrushConverter bc = new BrushConverter();
                // The brush is built before the branch. If the swatch has no background, ToString
                // on null throws, the catch logs it, and neither the flag nor any label changes.
                Brush brush = (Brush)bc.ConvertFromString(textBox_labelBackgroundColor.Background.ToString());
                // Currently transparent: switch back to a solid background using the swatch
                // colour, which is the colour last loaded by setColors or chosen with the label
                // background picker.
                if(this.isLabelBackground_Transeperant == true)
                {
                    this.isLabelBackground_Transeperant = false;
                    this.label_labelBackgroundColor.Background = brush;
                    this.label_labelForegroundColor.Background = brush;
                    this.label_TextBoxBackgroundColors.Background = brush;
                    this.label_SystemOwner.Background = brush;
                    this.label_AppFolder.Background = brush;
                    this.label_DataFolder.Background = brush;
                    this.label_Comment.Background = brush;
                    this.label_NumberInMRU_List.Background = brush;
                    this.label_askBeforeQuit.Background = brush;
                    this.CheckBox_askBeforeQuit.Background = brush;
                    this.label_showWelcomWindow.Background = brush;
                    this.label_showUserTerms.Background = brush;
                    this.label_showMenuBar.Background = brush;
                    this.label_showToolBar.Background = brush;
                    this.label_liceseKey.Background = brush;
                    this.label_Language.Background = brush;
                    this.label_NumberOfStartups.Background = brush;
                    this.label_LogFile.Background = brush;
                    this.label_LogSeverityGreateherThan.Background = brush;
                    this.label_LanguageFile.Background = brush;
                    this.label_CodeFolder.Background = brush;
                    this.label_ConfigFile.Background = brush;
                    this.label_TextBoxBackgroundColors.Background = brush;
                    this.label_TextBoxForegroundColors.Background = brush;
                    this.label_TopGridBackgroundColors.Background = brush;
                    this.label_TopToobarBackgroundColor.Background = brush;
                    this.label_menuBarBackgroundColor.Background = brush;
                    this.label_labelForegroundColor.Background = brush;
                    this.Button_labelBackgroundColor.Background = brush;
                    this.label_ButtonBackgroundColors.Background = brush;
                    this.label_ButtonForegroundColors.Background = brush;
                    this.label_ButtonBackgroundCanvasColors.Background = brush;
                    this.label_DataGridBackgroundColors.Background = brush;
                    this.label_DataGridForegroundColors.Background = brush;
                    this.label_severityKode1.Background = brush;
                    this.label_severityKode2.Background = brush;
                    this.label_severityKode3.Background = brush;
                    this.label_severityKode4.Background = brush;
                    this.label_severityKode5.Background = brush;
                    this.label_severityKode6.Background = brush;
                    this.label_severityKode7.Background = brush;
                }
                else
                {
                    // Currently solid: a null Background makes WPF draw no background, so the
                    // parent shows through. Button_labelBackgroundColor and CheckBox_askBeforeQuit
                    // lose theirs too.
                    this.isLabelBackground_Transeperant = true;
                    this.label_labelBackgroundColor.Background = null;
                    this.label_labelForegroundColor.Background = null;
                    this.label_TextBoxBackgroundColors.Background = null;
                    this.label_SystemOwner.Background = null;
                    this.label_AppFolder.Background = null;
                    this.label_DataFolder.Background =null;
                    this.label_Comment.Background = null;
                    this.label_NumberInMRU_List.Background = null;
                    this.label_askBeforeQuit.Background = null;
                    this.CheckBox_askBeforeQuit.Background = null;
                    this.label_showWelcomWindow.Background = null;
                    this.label_showUserTerms.Background = null;
                    this.label_showMenuBar.Background = null;
                    this.label_showToolBar.Background = null;
                    this.label_liceseKey.Background = null;
                    this.label_Language.Background = null;
                    this.label_NumberOfStartups.Background = null;
                    this.label_LogFile.Background = null;
                    this.label_LogSeverityGreateherThan.Background = null;
                    this.label_LanguageFile.Background = null;
                    this.label_CodeFolder.Background = null;
                    this.label_ConfigFile.Background = null;
                    this.label_TextBoxBackgroundColors.Background = null;
                    this.label_TextBoxForegroundColors.Background = null;
                    this.label_TopGridBackgroundColors.Background = null;
                    this.label_TopToobarBackgroundColor.Background = null;
                    this.label_menuBarBackgroundColor.Background =null;
                    this.label_labelForegroundColor.Background =null;
                    this.Button_labelBackgroundColor.Background =null;
                    this.label_ButtonBackgroundColors.Background =null;
                    this.label_ButtonForegroundColors.Background =null;
                    this.label_ButtonBackgroundCanvasColors.Background =null;
                    this.label_DataGridBackgroundColors.Background =null;
                    this.label_DataGridForegroundColors.Background =null;
                    this.label_severityKode1.Background = null;
                    this.label_severityKode2.Background = null;
                    this.label_severityKode3.Background = null;
                    this.label_severityKode4.Background = null;
                    this.label_severityKode5.Background = null;
                    this.label_severityKode6.Background = null;
                    this.label_severityKode7.Background = null;
                }
                // Called after either branch, so each toggle raises the change flag, even when it
                // returns the labels to their loaded state.
                setReadyToSave();
            }
            catch (Exception ex)
            {
                Log.applogg(SEVERITYENUM.Exception, programName, "Button_labelBackgroundTransperant_Click()", ex.Message.ToString());
            }
        }

     
    }
}
