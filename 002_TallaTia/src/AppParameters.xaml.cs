/*
 * Lets the user view and edit the application settings held in the shared static
 * TallaTiaParameters and write them back through its save method. The constructor applies the
 * stored font, hides the OK button and calls startUp. startUp copies every setting and text table
 * into the controls, and only then sets isDataLoaded, so change handlers ignore that first fill.
 * Later edits reach setReadyToSave, which shows OK and raises the static ParametersContentChanged
 * flag. OK always calls prepareToSave when changes are pending; Cancel and closing call it only if
 * the user agrees. prepareToSave copies the controls back into TallaTiaParameters before
 * saveApplicationParameters runs, while the language choice, licence key and reset act on the
 * shared state at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTia
{
    /// <summary>
    /// Interaction logic for AppParameters.xaml
    /// </summary>
    public partial class AppParameters : Window
    {
        public bool isSubWindowOpened;
        /// <summary>
        /// Passed as the source name in every Log.applogg call in this class, next to the name of
        /// the method that caught the exception.
        /// </summary>
        private static String programName = "AppParameters";

        /// <summary>
        /// Static, so its value outlives this window. The constructor and Cancel set it to false,
        /// and setReadyToSave is the only place in this class that sets it to true.
        /// </summary>
        public static bool ParametersContentChanged = false;
        private String newLanguageTextFile = "";
        private String newLanguageCode = String.Empty;
        private String newLanguageThreeLettersCode = String.Empty;
        /// <summary>
        /// False until startUp has filled every control. The guarded handlers check it so that text
        /// and selection events raised by that fill are not counted as user edits. If startUp
        /// throws part way, it stays false and those guarded handlers never mark changes.
        /// </summary>
        private bool isDataLoaded;
        /// <summary>
        /// Set by OK after saving, so closing neither asks again nor clears ParametersContentChanged,
        /// which tells the main window to apply the new settings.
        /// </summary>
        private bool isSavedByOK;
        private bool languageChanged;
        private int newLanguageNumber;


        /// <summary>
        /// Builds the dialog in a fixed order: controls first, then the window font, then the
        /// cleared change flag and hidden OK button, and finally the field values.
        /// </summary>
        public AppParameters()
        {
            // Must come first, because it creates the named controls that every later step uses.
            this.InitializeComponent();

            // Reads the saved Font string and applies its Name and Size to this window before any
            // field is filled.
            setApplicationFont();
            // The flag is static, so it may still hold a value from an earlier opening of this
            // dialog. Each new window starts with no pending changes.
            AppParameters.ParametersContentChanged = false;

            // OK stays hidden until setReadyToSave shows it, so an unchanged dialog can only be
            // left through Cancel or the window's close button.
            button_OK_Save.Visibility = Visibility.Hidden;

            startUp();
        }

        /// <summary>
        /// Saves only when something was marked changed; otherwise it just closes the window.
        /// prepareToSave logs and swallows its own errors, so saveApplicationParameters still runs
        /// even when copying stopped at a field that failed to parse.
        /// </summary>
        private void button_OK_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AppParameters.ParametersContentChanged)
                {
                    prepareToSave();
                    TallaTiaParameters.saveApplicationParameters();
                    isSavedByOK = true;

                }//if (ParametersContentChanged)


                this.Close();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "button_OK_Save_Click()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Asks whether to save pending changes. Yes copies the controls and saves; No leaves the
        /// controls uncopied. Values that the language and licence key handlers have already
        /// written into TallaTiaParameters stay in memory either way.
        /// </summary>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (AppParameters.ParametersContentChanged)
                {
                    if (System.Windows.Forms.MessageBox.Show("Changes done.  Save before exit? Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        prepareToSave();
                        TallaTiaParameters.saveApplicationParameters();
                    }
                    // Cleared before Close whatever the answer, so Window_Closing, raised by that
                    // Close call, finds no pending changes and does not prompt a second time.
                    AppParameters.ParametersContentChanged = false;
                }//if (ParametersContentChanged)

                this.Close();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "button_Cancel_Click()", eX.Message.ToString());
            }//catch
        }


        /// <summary>
        /// Fills the controls from TallaTiaParameters in a fixed order. An exception anywhere, such
        /// as a null setting or a text table shorter than the indexes read below, is logged. The
        /// controls after that point stay unfilled and isDataLoaded stays false.
        /// </summary>
        private void startUp()
        {
            try
            {
                textBox_SystemOwner.Text = TallaTiaParameters.currentParameters.ApplicationOwner.ToString();

                textBox_AppFolder.Text = TallaTiaParameters.currentParameters.ApplicationCodeDirectory.ToString();

                textBox_CommonDataFolder.Text = TallaTiaParameters.currentParameters.ApplicationCommonDataDirectory.ToString();

                textBox_LogFile.Text = TallaTiaParameters.currentParameters.ApplicationLogFile.ToString();

                textBox_LogSeverityGreatherThan.Text = TallaTiaParameters.currentParameters.logSeverityGreatherThan.ToString();

                textBox_PrivateFolder.Text = TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory.ToString();

                textBox_ConfigFile.Text = TallaTiaParameters.currentParameters.applicationConfigurationFile.ToString();

                textBox_ProductFile.Text = TallaTiaParameters.currentParameters.ProductFile.ToString();

                textBox_Comment.Text = TallaTiaParameters.currentParameters.ConfigComments.ToString();

                textBox_NumberInMRU.Text = TallaTiaParameters.currentParameters.numberOfFilesInMRU_List.ToString();

                textBox_Font.Text = TallaTiaParameters.currentParameters.Font.ToString();

                // Each of these four if/else blocks has the same effect as assigning the stored
                // boolean to IsChecked.
                if (TallaTiaParameters.currentParameters.askToSaveBeforeQuit)
                {
                    CheckBox_askBeforeQuit.IsChecked = true;
                }
                else
                {
                    CheckBox_askBeforeQuit.IsChecked = false;
                }//else

                if (TallaTiaParameters.currentParameters.showWelcomWindow)
                {
                    CheckBox_showWelcomWindow.IsChecked = true;
                }
                else
                {
                    CheckBox_showWelcomWindow.IsChecked = false;
                }//else

                if (TallaTiaParameters.currentParameters.showUserTerms)
                {
                    CheckBox_showUserTerms.IsChecked = true;
                }
                else
                {
                    CheckBox_showUserTerms.IsChecked = false;
                }//else

                if (TallaTiaParameters.currentParameters.showFullScreen)
                {
                    CheckBox_showFullScreen.IsChecked = true;
                }
                else
                {
                    CheckBox_showFullScreen.IsChecked = false;
                }//else

                TextBox_LicenseKey.Text = TallaTiaParameters.currentParameters.productLicenceKey.ToString();

                // Only a key of exactly 29 characters switches the background to white. For any
                // other length the box keeps the background it already had.
                if (TallaTiaParameters.currentParameters.productLicenceKey.Length == 29)
                {
                    TextBox_LicenseKey.Background = new SolidColorBrush(Colors.White);
                }


                // The seven severity boxes are numbered from 1 while the array is read from index
                // 0, so box N shows entry N-1. prepareToSave writes them back with the same
                // offset, and the array needs at least seven entries.
                textBox_severityText1.Text = TallaTiaParameters.severityCodesText[0].ToString();
                textBox_severityText2.Text = TallaTiaParameters.severityCodesText[1].ToString();
                textBox_severityText3.Text = TallaTiaParameters.severityCodesText[2].ToString();
                textBox_severityText4.Text = TallaTiaParameters.severityCodesText[3].ToString();
                textBox_severityText5.Text = TallaTiaParameters.severityCodesText[4].ToString();
                textBox_severityText6.Text = TallaTiaParameters.severityCodesText[5].ToString();
                textBox_severityText7.Text = TallaTiaParameters.severityCodesText[6].ToString();

                // Shown for information only. The box is read-only and disabled, and prepareToSave
                // does not copy it back, so the start counter cannot be changed from this dialog.
                TextBox_NumberOfStartups.Text = TallaTiaParameters.currentParameters.numberOfStartups.ToString();
                TextBox_NumberOfStartups.IsReadOnly = true;
                TextBox_NumberOfStartups.IsEnabled = false;



                // The remaining text tables use boxes numbered from 0, so each box maps to the
                // same index. In the order below, the tables need at least four, four, four, five,
                // two, four and two entries.
                textBox_ProductStatusType0.Text = TallaTiaParameters.ProductStatusTypesText[0].ToString();
                textBox_ProductStatusType1.Text = TallaTiaParameters.ProductStatusTypesText[1].ToString();
                textBox_ProductStatusType2.Text = TallaTiaParameters.ProductStatusTypesText[2].ToString();
                textBox_ProductStatusType3.Text = TallaTiaParameters.ProductStatusTypesText[3].ToString();

                textBox_LoanType0.Text = TallaTiaParameters.LoanTypesText[0].ToString();
                textBox_LoanType1.Text = TallaTiaParameters.LoanTypesText[1].ToString();
                textBox_LoanType2.Text = TallaTiaParameters.LoanTypesText[2].ToString();
                textBox_LoanType3.Text = TallaTiaParameters.LoanTypesText[3].ToString();

                textBox_LoanPaymentEvry0.Text = TallaTiaParameters.PaymentEvryText[0].ToString();
                textBox_LoanPaymentEvry1.Text = TallaTiaParameters.PaymentEvryText[1].ToString();
                textBox_LoanPaymentEvry2.Text = TallaTiaParameters.PaymentEvryText[2].ToString();
                textBox_LoanPaymentEvry3.Text = TallaTiaParameters.PaymentEvryText[3].ToString();


                textBox_CapitalizationOfInterestAtText0.Text = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                textBox_CapitalizationOfInterestAtText1.Text = TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString();
                textBox_CapitalizationOfInterestAtText2.Text = TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString();
                textBox_CapitalizationOfInterestAtText3.Text = TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString();
                textBox_CapitalizationOfInterestAtText4.Text = TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString();

                textBox_StartFeeToBee_0.Text = TallaTiaParameters.StartFeeCanBeeText[0].ToString();
                textBox_StartFeeToBee_1.Text = TallaTiaParameters.StartFeeCanBeeText[1].ToString();

                textBox_InterestCalculationMethodsText0.Text = TallaTiaParameters.InterestCalculationMethodsText[0].ToString();
                textBox_InterestCalculationMethodsText1.Text = TallaTiaParameters.InterestCalculationMethodsText[1].ToString();
                textBox_InterestCalculationMethodsText2.Text = TallaTiaParameters.InterestCalculationMethodsText[2].ToString();
                textBox_InterestCalculationMethodsText3.Text = TallaTiaParameters.InterestCalculationMethodsText[3].ToString();

                textBox_validationMethod0.Text = TallaTiaParameters.ValidationMethodsText[0].ToString();
                textBox_validationMethod1.Text = TallaTiaParameters.ValidationMethodsText[1].ToString();


                // Runs before isDataLoaded is set, so the SelectionChanged raised by selecting the
                // stored index does not mark a change.
                fillComboBoxLanguages();

                // Set last, so from here on the guarded handlers treat events as user edits.
                isDataLoaded = true;

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "startUp()", eX.Message.ToString());
            }//catch

        }//private void startUp()


        /// <summary>
        /// Binds the language list to the shared LanguagesArray and selects the stored
        /// LanguagesIndex.
        /// </summary>
        private void fillComboBoxLanguages()
        {
            try
            {
                // WPF does not allow ItemsSource to be set while Items holds entries, so the list
                // is emptied first.
                this.Combobox_Language.Items.Clear();

                this.Combobox_Language.ItemsSource = TallaTiaParameters.LanguagesArray;

                // Selecting the stored index raises SelectionChanged, which does nothing here
                // because isDataLoaded is still false during startUp.
                Combobox_Language.SelectedIndex = TallaTiaParameters.LanguagesIndex;

            }//try

            catch (Exception ex)
            {
                Log.applogg(4, AppParameters.programName, "fillComboBoxLanguages()", ex.Message.ToString());
            }//catch
        }//private void fillComboBoxLanguages()


        /// <summary>
        /// Shows OK in green-yellow and raises the change flag. Calling it again changes nothing
        /// further; in this class only the constructor and Cancel lower the flag again.
        /// </summary>
        private void setReadyToSave()
        {
            try
            {
                button_OK_Save.Visibility = Visibility.Visible;
                button_OK_Save.Background = Brushes.GreenYellow;

                AppParameters.ParametersContentChanged = true;

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "setReadyToSave()", eX.Message.ToString());
            }//catch

        }//private void setReadyToSave()
        /// <summary>
        /// Like the other guarded LostFocus handlers, it marks the settings changed whenever the
        /// box loses focus after loading, even when its text was not edited.
        /// </summary>
        private void textBox_severityText7_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText7_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Initialization ends after the markup values have been applied, so this height replaces
        /// any height set there.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Height = 555;
        }

        /// <summary>
        /// Left empty; edits to the comment are caught by textBox_Comment_TextChanged instead.
        /// </summary>
        private void textBox_Comment_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// TextChanged fires on every keystroke, so the comment counts as changed as soon as it is
        /// typed, without waiting for focus to leave. The isDataLoaded check skips the change
        /// raised when startUp fills the box.
        /// </summary>
        private void textBox_Comment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_Comment_TextChanged()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Marks the owner name changed on focus leave; the typed text is only copied into the
        /// settings by prepareToSave.
        /// </summary>
        private void textBox_SystemOwner_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_SystemOwner_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Accepts any text. Unlike the common data and private folder boxes, no check is made that
        /// the folder exists.
        /// </summary>
        private void textBox_AppFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_AppFolder_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Marks a change only when the typed folder exists or has just been created. Declining
        /// creation leaves the typed path in the box without marking it, though prepareToSave still
        /// copies it if another edit leads to a save. For an empty box, Directory.Exists returns
        /// false and, after Yes, CreateDirectory throws; that exception is logged.
        /// </summary>
        private void textBox_CommonDataFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    String commonDataDirectory = textBox_CommonDataFolder.Text.ToString();

                    if (Directory.Exists(commonDataDirectory))
                    {
                        setReadyToSave();

                    }//if (Directory.Exists(commonDataDirectory))
                    else
                    {
                        if (System.Windows.Forms.MessageBox.Show("Directory does not exist, create new?   Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            // CreateDirectory creates every missing folder along the path, not
                            // only the last one.
                            DirectoryInfo dir = Directory.CreateDirectory(commonDataDirectory);

                            setReadyToSave();
                        }//if (System.Windows.Forms.MessageBox.Show("Directory does not exist, create new?
                    }//else
                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CommonDataFolder_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Same rule as the common data folder: marked changed only when the folder exists or the
        /// user agrees to create it.
        /// </summary>
        private void textBox_PrivateFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    String privateFolder = textBox_PrivateFolder.Text.ToString();

                    if (Directory.Exists(privateFolder))
                    {
                        setReadyToSave();

                    }//if (Directory.Exists(privateFolder))
                    else
                    {
                        // A failed creation, for example on an invalid path, throws before
                        // setReadyToSave, so the box is not marked changed.
                        if (System.Windows.Forms.MessageBox.Show("Create new directory? Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            Directory.CreateDirectory(privateFolder);

                            setReadyToSave();
                        }//if (System.Windows.Forms.MessageBox.Show("Create new directory?
                    }//else
                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_PrivateFolder_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// The configuration file name is accepted without any existence check. button_Reset_Click
        /// later deletes the file named here.
        /// </summary>
        private void textBox_ConfigFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ConfigFile_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// The product file name is accepted without any existence check.
        /// </summary>
        private void textBox_ProductFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ProductFile_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// The log file name is accepted without any existence check.
        /// </summary>
        private void textBox_LogFile_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LogFile_LostFocus()", eX.Message.ToString());
            }//catch
        }


        /// <summary>
        /// Severity box 1 holds entry 0 of severityCodesText.
        /// </summary>
        private void textBox_severityText1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Severity box 2 holds entry 1 of severityCodesText.
        /// </summary>
        private void textBox_severityText2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Severity box 3 holds entry 2 of severityCodesText.
        /// </summary>
        private void textBox_severityText3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText3_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Severity box 4 holds entry 3 of severityCodesText.
        /// </summary>
        private void textBox_severityText4_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText4_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Severity box 5 holds entry 4 of severityCodesText.
        /// </summary>
        private void textBox_severityText5_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText5_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Severity box 6 holds entry 5 of severityCodesText.
        /// </summary>
        private void textBox_severityText6_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_severityText6_LostFocus()", eX.Message.ToString());
            }//catch
        }


        /// <summary>
        /// Text that int.Parse rejects is replaced by "-1" on an orange-red background, so
        /// prepareToSave, which parses it again, can copy every field after it.
        /// </summary>
        private void textBox_LogSeverityGreatherThan_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    // The parsed value is not kept; the call only throws for text that is not an
                    // integer, such as an empty box or 2.5, which sends control to the catch
                    // below.
                    int.Parse(textBox_LogSeverityGreatherThan.Text.ToString());
                    setReadyToSave();
                    textBox_LogSeverityGreatherThan.Background = new SolidColorBrush(Colors.White);

                }//if (isDataLoaded)

            }//try

            catch (Exception eX)
            {
                textBox_LogSeverityGreatherThan.Background = new SolidColorBrush(Colors.OrangeRed);
                textBox_LogSeverityGreatherThan.Text = "-1";
                Log.applogg(4, AppParameters.programName, "textBox_LogSeverityGreatherThan_LostFocus()", eX.Message.ToString());
            }//catch
        }





        /// <summary>
        /// These text-table handlers skip the isDataLoaded check, so any focus leave, with or
        /// without an edit, marks the settings changed.
        /// </summary>
        private void textBox_StartFeeToBee_0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_StartFeeToBee_0_LostFocus()", eX.Message.ToString());
            }//catch

        }//private void textBox_StartFeeToBee_0_LostFocus(object sender, RoutedEventArgs e)


        /// <summary>
        /// Start fee box 1 holds entry 1 of StartFeeCanBeeText.
        /// </summary>
        private void textBox_StartFeeToBee_1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_StartFeeToBee_1_LostFocus()", eX.Message.ToString());
            }//catch

        }//private void textBox_StartFeeToBee_1_LostFocus(object sender, RoutedEventArgs e)
        /// <summary>
        /// Product status box 0 holds entry 0 of ProductStatusTypesText; boxes 1 to 3 follow the
        /// same index.
        /// </summary>
        private void textBox_ProductStatusType0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ProductStatusType0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_ProductStatusType1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ProductStatusType1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_ProductStatusType2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ProductStatusType2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_ProductStatusType3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_ProductStatusType3_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Loan type box 0 holds entry 0 of LoanTypesText; boxes 1 to 3 follow the same index.
        /// </summary>
        private void textBox_LoanType0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanType0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanType1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanType1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanType2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanType2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanType3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanType3_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Payment box 0 holds entry 0 of PaymentEvryText; boxes 1 to 3 follow the same index.
        /// </summary>
        private void textBox_LoanPaymentEvry0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanPaymentEvry0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanPaymentEvry1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanPaymentEvry1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanPaymentEvry2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanPaymentEvry2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_LoanPaymentEvry3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_LoanPaymentEvry3_LostFocus()", eX.Message.ToString());
            }//catch
        }





        /// <summary>
        /// Capitalization box 0 holds entry 0 of CapitalizationOfInterestAtText; boxes 1 to 4
        /// follow the same index, five entries in all.
        /// </summary>
        private void textBox_CapitalizationOfInterestAtText0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CapitalizationOfInterestAtText0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_CapitalizationOfInterestAtText1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CapitalizationOfInterestAtText1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_CapitalizationOfInterestAtText2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CapitalizationOfInterestAtText2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_CapitalizationOfInterestAtText3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CapitalizationOfInterestAtText3_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_CapitalizationOfInterestAtText4_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_CapitalizationOfInterestAtText4_LostFocus()", eX.Message.ToString());
            }//catch
        }



        /// <summary>
        /// Interest method box 0 holds entry 0 of InterestCalculationMethodsText; boxes 1 to 3
        /// follow the same index.
        /// </summary>
        private void textBox_InterestCalculationMethodsText0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_InterestCalculationMethodsText0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_InterestCalculationMethodsText1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_InterestCalculationMethodsText1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_InterestCalculationMethodsText2_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_InterestCalculationMethodsText2_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_InterestCalculationMethodsText3_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_InterestCalculationMethodsText3_LostFocus()", eX.Message.ToString());
            }//catch
        }




        /// <summary>
        /// Validation box 0 holds entry 0 of ValidationMethodsText, and box 1 holds entry 1.
        /// </summary>
        private void textBox_validationMethod0_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_validationMethod0_LostFocus()", eX.Message.ToString());
            }//catch
        }

        private void textBox_validationMethod1_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                setReadyToSave();

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "textBox_validationMethod1_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Copies every control back into TallaTiaParameters in a fixed order. Only the two
        /// int.Parse calls can throw on user text, and an exception there skips every assignment
        /// after it. For example, if the MRU box held text that does not parse, the font, check
        /// boxes, licence key and all text tables would keep their old values.
        /// </summary>
        private void prepareToSave()
        {
            try
            {
                TallaTiaParameters.currentParameters.ConfigComments = textBox_Comment.Text.ToString();

                TallaTiaParameters.currentParameters.ApplicationOwner = textBox_SystemOwner.Text.ToString();
                TallaTiaParameters.currentParameters.ApplicationCodeDirectory = textBox_AppFolder.Text.ToString();

                TallaTiaParameters.currentParameters.ApplicationCommonDataDirectory = textBox_CommonDataFolder.Text.ToString();
                TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory = textBox_PrivateFolder.Text.ToString();

                TallaTiaParameters.currentParameters.applicationConfigurationFile = textBox_ConfigFile.Text.ToString();
                TallaTiaParameters.currentParameters.ProductFile = textBox_ProductFile.Text.ToString();

                TallaTiaParameters.currentParameters.ApplicationLogFile = textBox_LogFile.Text.ToString();


                // Parsed again here, even though textBox_NumberInMRU_TextChanged already checks
                // the text as it changes.
                TallaTiaParameters.currentParameters.numberOfFilesInMRU_List = int.Parse(textBox_NumberInMRU.Text.ToString());

                // Both Font and ApplicationFont take the trimmed text from the box, so the full
                // form stored earlier by Button_Font_Click is replaced here.
                TallaTiaParameters.currentParameters.Font = textBox_Font.Text.ToString();
                TallaTiaParameters.currentParameters.ApplicationFont = textBox_Font.Text.ToString();

                // IsChecked is a nullable bool, so == true treats both false and null as
                // unchecked; the three check boxes below follow the same rule.
                if (CheckBox_askBeforeQuit.IsChecked == true)
                {
                    TallaTiaParameters.currentParameters.askToSaveBeforeQuit = true;
                }//if (CheckBox_askBeforeQuit.IsChecked == true)

                else
                {
                    TallaTiaParameters.currentParameters.askToSaveBeforeQuit = false;
                }//else



                if (CheckBox_showWelcomWindow.IsChecked == true)
                {
                    TallaTiaParameters.currentParameters.showWelcomWindow = true;
                }//if (CheckBox_showWelcomWindow.IsChecked == true)

                else
                {
                    TallaTiaParameters.currentParameters.showWelcomWindow = false;
                }//else

                if (CheckBox_showUserTerms.IsChecked == true)
                {
                    TallaTiaParameters.currentParameters.showUserTerms = true;
                }//if (CheckBox_showUserTerms.IsChecked == true)

                else
                {
                    TallaTiaParameters.currentParameters.showUserTerms = false;
                }//else

                if (CheckBox_showFullScreen.IsChecked == true)
                {
                    TallaTiaParameters.currentParameters.showFullScreen = true;
                }//if (CheckBox_showFullScreen.IsChecked == true)

                else
                {
                    TallaTiaParameters.currentParameters.showFullScreen = false;
                }//else

                // Stores the key as typed, with no length check; the 29-character test in startUp
                // only affects the background colour.
                TallaTiaParameters.currentParameters.productLicenceKey = TextBox_LicenseKey.Text.ToString();

                // Same offset as in startUp: box N is written to index N-1.
                TallaTiaParameters.severityCodesText[0] = textBox_severityText1.Text.ToString();
                TallaTiaParameters.severityCodesText[1] = textBox_severityText2.Text.ToString();
                TallaTiaParameters.severityCodesText[2] = textBox_severityText3.Text.ToString();
                TallaTiaParameters.severityCodesText[3] = textBox_severityText4.Text.ToString();
                TallaTiaParameters.severityCodesText[4] = textBox_severityText5.Text.ToString();
                TallaTiaParameters.severityCodesText[5] = textBox_severityText6.Text.ToString();
                TallaTiaParameters.severityCodesText[6] = textBox_severityText7.Text.ToString();
                // This parse sits between the severity texts and the other tables, so a failure
                // here leaves every table below unchanged.
                TallaTiaParameters.currentParameters.logSeverityGreatherThan = int.Parse(textBox_LogSeverityGreatherThan.Text.ToString());

                TallaTiaParameters.StartFeeCanBeeText[0] = textBox_StartFeeToBee_0.Text.ToString();
                TallaTiaParameters.StartFeeCanBeeText[1] = textBox_StartFeeToBee_1.Text.ToString();


                TallaTiaParameters.ProductStatusTypesText[0] = textBox_ProductStatusType0.Text.ToString();
                TallaTiaParameters.ProductStatusTypesText[1] = textBox_ProductStatusType1.Text.ToString();
                TallaTiaParameters.ProductStatusTypesText[2] = textBox_ProductStatusType2.Text.ToString();
                TallaTiaParameters.ProductStatusTypesText[3] = textBox_ProductStatusType3.Text.ToString();

                TallaTiaParameters.LoanTypesText[0] = textBox_LoanType0.Text.ToString();
                TallaTiaParameters.LoanTypesText[1] = textBox_LoanType1.Text.ToString();
                TallaTiaParameters.LoanTypesText[2] = textBox_LoanType2.Text.ToString();
                TallaTiaParameters.LoanTypesText[3] = textBox_LoanType3.Text.ToString();


                TallaTiaParameters.PaymentEvryText[0] = textBox_LoanPaymentEvry0.Text.ToString();
                TallaTiaParameters.PaymentEvryText[1] = textBox_LoanPaymentEvry1.Text.ToString();
                TallaTiaParameters.PaymentEvryText[2] = textBox_LoanPaymentEvry2.Text.ToString();
                TallaTiaParameters.PaymentEvryText[3] = textBox_LoanPaymentEvry3.Text.ToString();



                TallaTiaParameters.CapitalizationOfInterestAtText[0] = textBox_CapitalizationOfInterestAtText0.Text.ToString();
                TallaTiaParameters.CapitalizationOfInterestAtText[1] = textBox_CapitalizationOfInterestAtText1.Text.ToString();
                TallaTiaParameters.CapitalizationOfInterestAtText[2] = textBox_CapitalizationOfInterestAtText2.Text.ToString();
                TallaTiaParameters.CapitalizationOfInterestAtText[3] = textBox_CapitalizationOfInterestAtText3.Text.ToString();
                TallaTiaParameters.CapitalizationOfInterestAtText[4] = textBox_CapitalizationOfInterestAtText4.Text.ToString();


                TallaTiaParameters.InterestCalculationMethodsText[0] = textBox_InterestCalculationMethodsText0.Text.ToString();
                TallaTiaParameters.InterestCalculationMethodsText[1] = textBox_InterestCalculationMethodsText1.Text.ToString();
                TallaTiaParameters.InterestCalculationMethodsText[2] = textBox_InterestCalculationMethodsText2.Text.ToString();
                TallaTiaParameters.InterestCalculationMethodsText[3] = textBox_InterestCalculationMethodsText3.Text.ToString();


                TallaTiaParameters.ValidationMethodsText[0] = textBox_validationMethod0.Text.ToString();
                TallaTiaParameters.ValidationMethodsText[1] = textBox_validationMethod1.Text.ToString();
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "prepareToSave()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Left empty; the number is checked on every change by textBox_NumberInMRU_TextChanged.
        /// </summary>
        private void textBox_NumberInMRU_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// For example, clearing the box gives an empty string, int.Parse throws, and the catch
        /// writes 0 into the box. Setting Text inside this handler raises TextChanged again. 0
        /// parses, so that nested call marks the settings changed.
        /// </summary>
        private void textBox_NumberInMRU_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    // Parsed only so that non-numeric text throws; prepareToSave parses the box
                    // again when saving.
                    int help1 = int.Parse(textBox_NumberInMRU.Text.ToString());

                    setReadyToSave();
                    textBox_NumberInMRU.Background = new SolidColorBrush(Colors.White);
                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                textBox_NumberInMRU.Background = new SolidColorBrush(Colors.Orange);
                textBox_NumberInMRU.Text = "0";
                Log.applogg(4, AppParameters.programName, "textBox_NumberInMRU_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// LostFocus on a check box marks changes even when it was not toggled. The Click handlers
        /// further down cover toggles by mouse or keyboard.
        /// </summary>
        private void CheckBox_askBeforeQuit_LostFocus(object sender, RoutedEventArgs e)
        {

            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_askBeforeQuit.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_askBeforeQuit.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_askBeforeQuit_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Marks a change when the welcome window check box loses focus after loading.
        /// </summary>
        private void CheckBox_showWecomWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_showWelcomWindow.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showWelcomWindow.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_showWecomWindow_LostFocus()", eX.Message.ToString());
            }//catch

        }

        /// <summary>
        /// Marks a change when the user terms check box loses focus after loading.
        /// </summary>
        private void CheckBox_showUserTerms_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_showUserTerms_LostFocus()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Marks a change when the full screen check box loses focus after loading.
        /// </summary>
        private void CheckBox_showFullScreen_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_showFullScreen_LostFocus()", eX.Message.ToString());
            }//catch
        }



        /// <summary>
        /// Click is raised when the box is toggled, so the change is marked at once rather than on
        /// focus leave.
        /// </summary>
        private void CheckBox_showUserTerms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_showUserTerms_Click()", eX.Message.ToString());
            }//catch

        }

        /// <summary>
        /// Marks the full screen setting changed as soon as the box is toggled.
        /// </summary>
        private void CheckBox_showFullScreen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                CheckBox_showUserTerms.Background = new SolidColorBrush(Colors.Orange);
                CheckBox_showUserTerms.IsChecked = false;
                Log.applogg(4, AppParameters.programName, "CheckBox_showFullScreen_Click()", eX.Message.ToString());
            }//catch

        }


        /// <summary>
        /// Marks the welcome window setting changed as soon as the box is toggled.
        /// </summary>
        private void CheckBox_showWelcomWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "CheckBox_showWelcomWindow_Click()", eX.Message.ToString());
            }//catch

        }


        /// <summary>
        /// Marks the ask-before-quit setting changed as soon as the box is toggled.
        /// </summary>
        private void CheckBox_askBeforeQuit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    setReadyToSave();

                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "CheckBox_askBeforeQuit_Click()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Writes the typed key into three shared values at once, before any save. It also sets
        /// licenceKeyChanged on every focus leave after loading, whether or not the key was edited.
        /// The saved productLicenceKey is updated only by prepareToSave.
        /// </summary>
        private void TextBox_LicenseKey_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    TallaTiaParameters.licenceKeyChanged = true;
                    TallaTiaParameters.thisLicenceKey = TextBox_LicenseKey.Text;
                    TallaTiaParameters.currentUserLicenceKey = TextBox_LicenseKey.Text;
                    setReadyToSave();
                }//if (isDataLoaded)

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "TextBox_LicenseKey_LostFocus()", eX.Message.ToString());
            }//catch
        }
        #region fonts and texts


        /// <summary>
        /// Uses the Windows Forms font dialog, so the result is a System.Drawing font, converted
        /// piecewise: its Name becomes a WPF FontFamily and its Size becomes this window's
        /// FontSize. Nothing changes when the dialog returns Cancel.
        /// </summary>
        private void Button_Font_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    System.Windows.Forms.FontDialog Dialog = new System.Windows.Forms.FontDialog();
                    if (Dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        Dialog.ToString();

                        // Holds the full ToString form for now; prepareToSave later replaces it
                        // with the trimmed text from textBox_Font.
                        TallaTiaParameters.currentParameters.ApplicationFont = Dialog.Font.ToString();

                        string help1 = Dialog.Font.ToString();
                        // System.Drawing.Font.ToString gives text of the form [Font: Name=Arial,
                        // Size=12, ...]. Removing the first 7 characters and the final bracket
                        // leaves Name=Arial, Size=12, ..., the form that setApplicationFont
                        // splits.
                        help1 = help1.Remove(0, 7);
                        help1 = help1.Remove(help1.Length - 1);

                        textBox_Font.Text = help1.ToString();

                        System.Windows.Media.FontFamilyConverter fontConverter = new System.Windows.Media.FontFamilyConverter();
                        // Applies the new family to this dialog at once.
                        this.FontFamily = (System.Windows.Media.FontFamily)fontConverter.ConvertFromString(Dialog.Font.Name);

                        // The size goes to a string and back. ToString and Double.Parse both use
                        // the current culture, so the decimal separator matches.
                        string help2 = Dialog.Font.Size.ToString();
                        this.FontSize = Double.Parse(help2.ToString());

                        setReadyToSave();
                    }//if (Dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)

                }//if (isDataLoaded)

            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "Button_Font_Click()", eX.Message.ToString());
            }//catch

        }


        /// <summary>
        /// Parses the stored Font string as key=value pairs separated by a comma and a space, and
        /// applies only the Name and Size keys. For example, Name=Segoe UI, Size=10, Units=3 gives
        /// FontFamily Segoe UI and FontSize 10, and Units is ignored. A bad size or family name
        /// throws inside the loop; the exception is logged and stops the remaining pairs from being
        /// applied.
        /// </summary>
        public void setApplicationFont()
        {
            String[] words = TallaTiaParameters.currentParameters.Font.Split(new string[] { ", " }, StringSplitOptions.None);
            try
            {
                foreach (String fontWords in words)
                {
                    string[] font_Strings;
                    // A pair with no = yields a one-element array. It is ignored unless its text
                    // is exactly Name or Size, in which case reading index 1 throws.
                    font_Strings = fontWords.Split(new string[] { "=" }, StringSplitOptions.None);

                    if (font_Strings[0].ToString() == "Name")
                    {
                        System.Windows.Media.FontFamilyConverter fontConverter = new System.Windows.Media.FontFamilyConverter();
                        this.FontFamily = (System.Windows.Media.FontFamily)fontConverter.ConvertFromString(font_Strings[1].ToString());
                    }


                    if (font_Strings[0].ToString() == "Size")
                    {
                        this.FontSize = Double.Parse(font_Strings[1].ToString());
                    }

                }//foreach (String fontWords in words)




            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "setApplicationFont();()", eX.Message.ToString());

            }//catch (Exception eX)


        }//public void setApplicationFont()





        /// <summary>
        /// Starts the separate LanguageTexts6.exe from the application directory and returns at
        /// once, without waiting for it to finish. The path is plain string concatenation, so
        /// ApplicationDirectory needs a trailing separator. If the file cannot be started, Start
        /// throws and the error is logged.
        /// </summary>
        private void Button_LanguageTexts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process process_LanguagaTextsNew = new Process();
                String processPath_LanguagaTextsNew = TallaTiaParameters.ApplicationDirectory + "LanguageTexts6.exe";

                process_LanguagaTextsNew.StartInfo.FileName = processPath_LanguagaTextsNew;
                process_LanguagaTextsNew.Start();



            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "Button_LanguageTexts_Click()", eX.Message.ToString());
            }//catch
        }


        #endregion


        /// <summary>
        /// Nothing happens unless the user answers Yes and the configuration file named in the
        /// settings exists. A missing or null file name ends the handler without any message.
        /// </summary>
        private void button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Forms.MessageBox.Show("Reset all settings to basic settings? Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    string applicationConfigurationFile = "";
                    // Catches a null value on the way to the file name, whose ToString would
                    // throw. The empty string then fails File.Exists, so nothing is deleted.
                    try
                    {
                        applicationConfigurationFile = TallaTiaParameters.currentParameters.applicationConfigurationFile.ToString();
                    }
                    catch
                    {
                        applicationConfigurationFile = "";
                    }

                    if (File.Exists(applicationConfigurationFile))
                    {
                        // The start counter counts the trial, so a reset keeps it.
                        int numberOfStartups = TallaTiaParameters.currentParameters.numberOfStartups;
                        File.Delete(applicationConfigurationFile);
                        // Loading without the file sets the defaults in memory. They are saved
                        // now, and again by the main window when it closes below.
                        TallaTiaParameters.getApplicationparameters();
                        TallaTiaParameters.currentParameters.numberOfStartups = numberOfStartups;
                        TallaTiaParameters.saveApplicationParameters();
                        // Restart launches a new process of this executable. Shutdown then ends
                        // this WPF application, since the Windows Forms call does not end it. The
                        // new process starts with the default settings.
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();

                    }

                }//if (System.Windows.Forms.MessageBox.Show
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "button_Reset_Click()", eX.Message.ToString());
            }//catch
        }

        /// <summary>
        /// Raised both by the window's close button and by this.Close() in Save and Cancel. When
        /// changes are pending and were not saved by OK, it reuses the Cancel prompt. e.Cancel is
        /// never set, so the window closes whichever answer is given.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (AppParameters.ParametersContentChanged && !isSavedByOK)
                {
                    button_Cancel_Click(null, null);
                }//if (ParametersContentChanged)


            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "Window_Closing()", eX.Message.ToString());
            }//catch

        }//private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)

        /// <summary>
        /// Applies the chosen language to the shared TallaTiaParameters at once, then marks the
        /// settings changed so the choice is saved with the rest. DEFAULT, in any letter case,
        /// clears the text file and codes and sets index 0. Any other name is compared with every
        /// row of LanguagesTable; the loop does not stop at a match, so with duplicate names the
        /// last matching row wins.
        /// </summary>
        private void Combobox_Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isDataLoaded)
                {
                    // SelectedItem is null when nothing is selected, and ToString then throws. The
                    // exception is logged and nothing else changes.
                    string combo_language = Combobox_Language.SelectedItem.ToString();
                    String combo_language_code = "";
                    String combo_language_ThreeLettersCode = String.Empty;
                    Int32 help_Language_counter = 0;

                    if (combo_language.ToUpper().ToString() == "DEFAULT")
                    {
                        TallaTiaParameters.languageFound = false;
                        TallaTiaParameters.LanguagesIndex = 0;

                        TallaTiaParameters.currentApplicationTextFile = "";
                        // combo_language_code is still the empty string, both here and in the
                        // loop, so currentUserLanguageCode is set to empty in both branches.
                        TallaTiaParameters.currentUserLanguageCode = combo_language_code;
                        TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode = String.Empty;
                    }//if (combo_language.ToUpper().ToString() == "DEFAULT")
                    else
                    {
                        foreach (DataRow row in TallaTiaParameters.LanguagesTable.Rows)
                        {
                            if (row["languages_language"].ToString() == combo_language)
                            {
                                TallaTiaParameters.languageFound = true;
                                // The counter is the row's position in LanguagesTable. For
                                // example, a match in the third row stores LanguagesIndex 2, which
                                // fillComboBoxLanguages selects the next time the dialog opens.
                                TallaTiaParameters.LanguagesIndex = help_Language_counter;

                                TallaTiaParameters.currentApplicationTextFile = row["languages_textFile"].ToString();
                                TallaTiaParameters.currentUserLanguageCode = combo_language_code;
                                TallaTiaParameters.WindowsTreeLettersLanguageName = row["languages_ThreeLettersCode"].ToString();

                                // Called only after the text file name and the three-letter code
                                // are stored in the shared fields. Afterwards the three-letter
                                // code and the language name are also copied into
                                // currentParameters, so they are saved with the other settings.
                                TallaTiaParameters.getAppText();
                                TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode = TallaTiaParameters.WindowsTreeLettersLanguageName.ToString();
                                TallaTiaParameters.currentParameters.currentLanguage = row["languages_language"].ToString();
                            }//if (row["languages_language"].ToString() == combo_language)

                            // Counts every row, matched or not, so the index stays aligned with
                            // the row position.
                            help_Language_counter++;
                        }//foreach (DataRow row in LanguagesTable.Rows)
                    }//else

                    // Clears any cursor override so the normal cursor shows again.
                    System.Windows.Input.Mouse.OverrideCursor = null;

                    setReadyToSave();
                }//if (isDataLoaded)
            }//try

            catch (Exception eX)
            {
                Log.applogg(4, AppParameters.programName, "Combobox_Language_SelectionChanged()", eX.Message.ToString());
            }//catch
        }//private void Combobox_Language_SelectionChanged(object sender, SelectionChangedEventArgs e)


    }//public partial class AppParameters : Window
}
