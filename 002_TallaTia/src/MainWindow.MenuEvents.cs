/*
 * Handles the main window's menu commands and a few input events: reloading parameters and
 * reapplying font and texts, resetting the screen for a new loan, toggling the toolbar, opening
 * help documents and licence information, the startup sequence of licence gating and welcome and
 * agreement dialogs, filling the product combo box, flagging recalculation after date or
 * instalment edits, colouring a date field by parse validity, and placing watermark text in an
 * empty date picker. The handlers share state through fields of the partial class, such as
 * currentLoan, loanLoadedIntoObject and isToolbarVisible, and through the static
 * TallaTiaParameters. Each handler wraps its work in a try/catch that passes the exception message
 * to Log.applogg with level 4 and the method name, so a failure is logged and the window stays
 * open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace TallaTia
{
    public partial class MainWindow : System.Windows.Window
    {

        // Menu Tools - Parameters
        private void Open_Parameters_Click(object sender, RoutedEventArgs e)
        {
            // The parameters dialog is modal, so the static AppParameters.ParametersContentChanged
            // flag is read only after the user has closed it; when nothing changed, the window is
            // left as it was.
            try
            {
                AppParameters AppParametersWindow = new AppParameters();
                AppParametersWindow.ShowDialog();
                if (AppParameters.ParametersContentChanged)
                {
                    firstCalculationDone = false; // tvinger ny beregning ved endring på parametre, eks ny språkfil.
                    isLanguageTextLoaded = false; //  can be changed in parameter window
                    // Parameters are reloaded before the font and Startup run because
                    // setApplicationFont reads currentParameters.Font, so the order of these calls
                    // matters.
                    TallaTiaParameters.getApplicationparameters(); // cuurentparameters objekt
                    setApplicationFont();
                    Startup(); // new startup with correct texts will be run at return to MainWindow
                    // Called after the reload and Startup, so the new calculation starts from the
                    // parameters just read.
                    initiateCalculation();
                    SetF1CommandBinding();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "Open_Parameters_Click()", ex.Message.ToString()); ;
            }
        }
        public void setApplicationFont()
        {
            // The Font parameter is read as Name=Value pairs separated by a comma and a space, and
            // only the Name and Size keys are applied to this window. For example, "Name=Arial,
            // Size=12" sets FontFamily to Arial and FontSize to 12, and any other key is ignored.
            string fontParameterToSplit = TallaTiaParameters.currentParameters.Font;

            // The separator is exactly ", ", so pairs separated by a comma without a following
            // space stay joined and their key no longer matches Name or Size.
            string[] fontSplitList = fontParameterToSplit.Split(new string[] { ", " }, StringSplitOptions.None);
            try
            {
                foreach (string fontSplit in fontSplitList)
                {
                    // A pair without "=" gives a one-element array; if its key is Name or Size,
                    // reading index 1 throws, the catch logs it, and the remaining pairs are not
                    // processed.
                    string[] fontSplitnameAndValue = fontSplit.Split(new string[] { "=" }, StringSplitOptions.None);
                    if (fontSplitnameAndValue[0].ToString() == "Name")
                    {
                        System.Windows.Media.FontFamilyConverter fontFamilyConverter = new System.Windows.Media.FontFamilyConverter();
                        // FontFamilyConverter turns the family name text into a FontFamily; a name
                        // that cannot be converted throws and is logged, while pairs already
                        // applied stay in effect.
                        this.FontFamily = (System.Windows.Media.FontFamily)fontFamilyConverter.ConvertFromString(fontSplitnameAndValue[1].ToString());
                    }
                    if (fontSplitnameAndValue[0].ToString() == "Size")
                    {
                        // double.Parse uses the current culture, so the decimal separator in the
                        // Size value must match that culture or the parse throws and is logged.
                        this.FontSize = double.Parse(fontSplitnameAndValue[1].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "setApplicationFont();()", ex.Message.ToString()); ;
            }
        }


        // Menu File - New loan
        private void FileNewLoan_Click(object sender, RoutedEventArgs e)
        {
            // Prepares the screen for a new loan: the file name is cleared and its box hidden,
            // Save is disabled because no file is attached, product selection is shown, and the
            // currentLoan flags are reset so the next calculation counts as the first for a new,
            // unsaved loan.
            try
            {
                currentLoan.inputLoanFileName = "";
                textBox_LoanFileName.Text = currentLoan.inputLoanFileName.ToString();
                textBox_LoanFileName.Visibility = Visibility.Hidden;
                textBox_LoanFileName.IsReadOnly = true;
                FileMenuSave.IsEnabled = false;
                SaveLoanButton.IsEnabled = false;
                comboBox_Select_Product.Visibility = Visibility.Visible;
                ResetAllButton.Content = "Reset all";
                ResetAllButton.ToolTip = "Reset all";
                currentLoan.newLoan = true;
                currentLoan.loanLoadedFromFile = false;
                // Reset all reloads the opened file while this is set.
                currentLoan.loanFileLoaded = false;
                currentLoan.calculation_done = false;
                currentLoan.switchSetFirstDueDate = true;
                currentLoan.switchSetFirstDisbursementDate = true;
                currentLoan.firstCalculationDone = false;
                if (comboBox_Select_Product.SelectedIndex == 0)
                {
                    // Setting SelectedIndex to its current value raises no event, so the product
                    // defaults are applied to the new loan directly.
                    comboBox_Select_Product_SelectedIndexChanged(null, null);
                }
                else
                {
                    // A change of index raises the selection event, and that handler applies the
                    // first product's defaults to the new loan.
                    comboBox_Select_Product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "FileNewLoan_Click()", ex.Message.ToString()); ;
            }
        }

        // Menu File - Save as
        private void FileMenuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu item uses the Save As button handler, passing null sender and
                // arguments, so the menu and the toolbar share one save path.
                SaveLoanAsButton_Click(null, null);
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "FileMenuSaveAs_Click()", ex.Message.ToString()); ;
            }
        }


        // Menu Look - Toolbar on/off
        private void ShowHideToolbar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hiding sets the toolbar height to 0 and moves the data grid's top margin from 55
                // to 23, a shift of 32, so the grid takes the freed space; showing restores height
                // 44 and margin 55.
                if (isToolbarVisible)
                {
                    GarnevikMeterToolbar.Height = 0;
                    isToolbarVisible = false;
                    // The menu header is taken from the loaded language text array, index 8 while
                    // the toolbar is hidden and index 7 while it is shown.
                    ShowHideToolbar.Header = ShowHideToolbar.Header = TallaTiaParameters.LongTextArray[8].ToString();
                    textDataGrid.Margin = new Thickness(0, 23, 0, 2);
                }
                else
                {
                    GarnevikMeterToolbar.Height = 44;
                    isToolbarVisible = true;
                    ShowHideToolbar.Header = ShowHideToolbar.Header = TallaTiaParameters.LongTextArray[7].ToString();
                    textDataGrid.Margin = new Thickness(0, 55, 0, 2);
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "ShowHideToolbar_Click()", ex.Message.ToString()); ;
            }
        }


        // Menu Help Begin
        private void AboutGarnevikMeter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutGarnevikMeter aboutWindow = new AboutGarnevikMeter();
                aboutWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "AboutGarnevikMeter_Click()", ex.Message.ToString()); ;
            }
        }
        private void GarnevikMeterDocumentation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The full documentation opens only with a valid licence; without one, the
                // short-info handler below opens the PDF instead.
                if (TallaTiaParameters.currentUserLicenceValid)
                {
                    string languageCode = TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode.ToString();
                    // The file name carries the three-letter language code, so code "eng" gives
                    // TallaTiaUserDocumentation_eng.mht in the Documentation folder; when that
                    // file does not exist, the file without a language suffix is opened.
                    string docName = TallaTiaParameters.ApplicationDirectory + "\\Documentation\\TallaTiaUserDocumentation_" + languageCode + ".mht";
                    if (File.Exists(docName))
                    {
                        // Process.Start with a document path opens it with the application
                        // associated with its file type.
                        System.Diagnostics.Process.Start(docName);
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(TallaTiaParameters.ApplicationDirectory + "Documentation\\TallaTiaUserDocumentation.mht");
                    }
                }
                else
                {
                    kortOmLånometeretToolStripMenuItem_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "GarnevikMeterDocumentation_Click()", ex.Message.ToString()); ;
            }
        }
        private void kortOmLånometeretToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string languageCode = TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode.ToString();
                // The same language lookup as the documentation: the PDF with the language-code
                // suffix is preferred, and the unsuffixed PDF is used when it does not exist.
                string docName = TallaTiaParameters.ApplicationDirectory + "Documentation\\TallaTiaShortInfo_" + languageCode + ".pdf";
                if (File.Exists(docName))
                {
                    System.Diagnostics.Process.Start(docName);
                }
                else
                {
                    System.Diagnostics.Process.Start(TallaTiaParameters.ApplicationDirectory + "Documentation\\TallaTiaShortInfo.pdf");
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "kortOmLånometeretToolStripMenuItem_Click()", ex.Message.ToString()); ;
            }
        }
        private void GarnevikMeterByeLicence_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string messageheader = string.Empty;
                string title = string.Empty;

                // With a language file loaded, the title and text come from index 118 of the long
                // and description text arrays; otherwise a built-in Norwegian title and text are
                // shown.
                if (TallaTiaParameters.languageFound)
                {
                    title = TallaTiaParameters.LongTextArray[118].ToString();
                    messageheader = TallaTiaParameters.DescriptionTextArray[118].ToString();
                }
                else
                {
                    messageheader = "Lisens for Lånometeret." + System.Environment.NewLine +
                    "En brukerlisens til Lånometeret gir tilgang til å åpne/lagre data," + System.Environment.NewLine +
                    "kopiering av data fra lånometeret med mer.  " + System.Environment.NewLine + System.Environment.NewLine +
                    "Lisensnøkkel kan kjøpes hos www.vendor.example (Kari Selger)" + System.Environment.NewLine +
                    "Oppdatert prisliste finnes på www.vendor.example " + System.Environment.NewLine +
                    "Betal beløpet i nettbanken til konto 0000.00.00000 " + System.Environment.NewLine +
                    "Angi emailadresse som produktnøkkel skal sendes til" + System.Environment.NewLine + System.Environment.NewLine +
                    "Eller send mail til post@vendor.example eller tlf. +47 00000000" + System.Environment.NewLine + System.Environment.NewLine +
                    "Når du har mottatt lisensnøkkelen åpner du Lånometeret,velger menyvalg Verktøy/Innstillinger " + System.Environment.NewLine +
                    "og skriver inn den nye lisenskoden i feltet for 'lisens nummer'" + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine;
                    title = "Lisensnøkkel";

                }
                MessageBox.Show(messageheader, title);
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "GarnevikMeterByeLicence_Click()", ex.Message.ToString()); ;
            }
        }
        private void StartUpWidowsShow()
        {
            try
            {
                // A non-empty startup file name marks the licence as valid and enables editing,
                // Save As, copy and cut, so the two licence checks below are both skipped for this
                // session.
                if (inputFileAtStartup != "")
                {
                    // IF filename come from the explorer, a valid licence is considered to exist !
                    TallaTiaParameters.currentUserLicenceValid = true;
                    MenuItemEdit.IsEnabled = true;
                    FileMenuSaveAs.IsEnabled = true;
                    CopyLoanButton.IsEnabled = true;
                    CutLoanButton.IsEnabled = true;
                }


                // Without a valid licence, saving, opening, copying and cutting are disabled,
                // leaving calculation on screen as the only use.
                if (!TallaTiaParameters.currentUserLicenceValid)
                {
                    GarnevikMeterByeLicence.Visibility = Visibility.Hidden;
                    MenuItemEdit.IsEnabled = false;
                    CopyLoanButton.IsEnabled = false;
                    CutLoanButton.IsEnabled = false;
                    FileMenuSaveAs.IsEnabled = false;
                    FileMenuSave.IsEnabled = false;
                    SaveLoanButton.IsEnabled = false;
                    OpenLoanButton.IsEnabled = false;
                    FileOpenLoan.IsEnabled = false;
                }

                // Without a valid licence and after more than 124 startups, the menu and toolbar
                // are disabled, all but Informasjon, where a licence is bought, and Verktøy >
                // Innstillinger, where its key is entered. The trial-expired message is shown in
                // place of the welcome window.
                if (!TallaTiaParameters.currentUserLicenceValid && TallaTiaParameters.currentParameters.numberOfStartups > 124)
                {
                    LoanFileMenu.IsEnabled = false;
                    MenuItemEdit.IsEnabled = false;
                    ShowHideToolbar.IsEnabled = false;
                    Open_Products.IsEnabled = false;
                    View_Log.IsEnabled = false;
                    GarnevikMeterToolbar.IsEnabled = false;
                    GarnevikMeterByeLicence.Visibility = Visibility.Visible;
                    // The built-in Norwegian text is used only when no language file was found;
                    // otherwise description text index 3 replaces it, and the two cases also use
                    // different window titles.
                    string messageheader = ("Lånometeret er ferdig utprøvet" + System.Environment.NewLine +
                                            "Utprøving uten lisensnøkkel er utløpt" + System.Environment.NewLine + System.Environment.NewLine +
                                            "Se under menyvalget Hjelp/Kjøp lisens" + System.Environment.NewLine + System.Environment.NewLine + " ");
                    if (TallaTiaParameters.languageFound)
                    {
                        messageheader = TallaTiaParameters.DescriptionTextArray[3].ToString();
                        MessageBox.Show(messageheader, "GarnevikMeter Calculator ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(messageheader, "Lånometer kalkulator ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    // The welcome window is shown only outside the expired-trial case and only
                    // when the showWelcomWindow parameter is set.
                    if (TallaTiaParameters.currentParameters.showWelcomWindow)
                    {
                        Introduction introductionWindow = new Introduction();
                        introductionWindow.ShowDialog();
                    }
                }

                // The agreement window appears at each startup as long as the parameters do not
                // record the agreement as accepted, whatever the licence state.
                if (!TallaTiaParameters.currentParameters.AgreementAccepted)
                {
                    Agreement aggrementWindow = new Agreement("just close");
                    aggrementWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "StartUpWidowsShow()", ex.Message.ToString()); ;
            }
        }
        private void viewIntroduction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Introduction introductionWindow = new Introduction();
                introductionWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "viewIntroduction_Click()", ex.Message.ToString()); ;
            }
        }
        private void viewLicenseAgreement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Agreement aggrementWindow = new Agreement("just close");
                aggrementWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "viewLicenseAgreement_Click()", ex.Message.ToString()); ;
            }
        }
        // Menu Help End    


        // initialization Begin
        private void initializeComboboxProducts()
        {
            try
            {
                // ItemsSource is first set to null, because assigning the same list instance again
                // would not be a property change and the combo box would keep showing its old
                // items.
                comboBox_Select_Product.ItemsSource = null;
                comboBox_Select_Product.ItemsSource = TallaTiaProducts.LoanProductsList;
                // Each product is shown in the list by its productName property.
                comboBox_Select_Product.DisplayMemberPath = "productName";
                comboBox_Select_Product.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "initializeComboboxProducts()", ex.Message.ToString()); ;
            }
        }
        // initialization End

        private void button_YYY_Click(object sender, RoutedEventArgs e)
        {
            // Mouse.OverrideCursor sets the wait cursor for the whole application until it is set
            // back to null, as the handler below does.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void button_ZZZ_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        private void dateTimePicker_First_duedate_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving the first due date only marks the loan as needing recalculation; nothing
                // is recomputed here.
                setReadyToRecalculate();
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "dateTimePicker_First_duedate_LostFocus()", ex.Message.ToString()); ;
            }
        }
        private void setReadyToRecalculate()
        {

            try
            {
                // Only after a loan has been loaded into the object are the three calculate
                // buttons coloured GreenYellow to signal that the results are out of date; before
                // that, an edit changes nothing.
                if (loanLoadedIntoObject)
                {
                    buttonCaclulateNewInstallment.Background = Brushes.GreenYellow;
                    button_LoanAmount.Background = Brushes.GreenYellow;
                    buttonCalculateGeneral.Background = Brushes.GreenYellow;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "setReadyToRecalculate()", ex.Message.ToString()); ;
            }
        }

        private void dateTimePicker_Disbursement_date_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving the disbursement date has the same effect as leaving the first due date.
                setReadyToRecalculate();
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "dateTimePicker_Disbursement_date_LostFocus()", ex.Message.ToString()); ;
            }
        }

        private void dateTimePicker_New_Instalment_Date_CalendarClosed(object sender, RoutedEventArgs e)
        {
            try
            {
                // The chosen date is copied into the text box before the loaded-loan check, so the
                // text updates even when no loan is loaded.
                this.textBox_New_Instalment_Date.Text = this.dateTimePicker_New_Instalment_Date.Text.ToString();
                // With a loan loaded, the buttons that start calculation from the changes line and
                // clear the changes are shown and coloured, and the start button is given tab
                // index 14 so it can be reached by keyboard.
                if (loanLoadedIntoObject)
                {
                    button_StartCalculationFromChangesLine.Visibility = Visibility.Visible;
                    button_StartCalculationFromChangesLine.IsTabStop = true;
                    button_StartCalculationFromChangesLine.TabIndex = 14;
                    button_StartCalculationFromChangesLine.Background = Brushes.YellowGreen;
                    button_ClearChanges.Visibility = Visibility.Visible;
                    button_ClearChanges.Background = Brushes.Yellow;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "dateTimePicker_New_Instalment_Date_CalendarClosed()", ex.Message.ToString()); ;
            }
        }

        private void textBox_Future_change_new_instalment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving the new-instalment text box shows the same two buttons as closing the
                // instalment date calendar, without copying any text.
                if (loanLoadedIntoObject)
                {
                    button_StartCalculationFromChangesLine.Visibility = Visibility.Visible;
                    button_StartCalculationFromChangesLine.IsTabStop = true;
                    button_StartCalculationFromChangesLine.TabIndex = 14;
                    button_StartCalculationFromChangesLine.Background = Brushes.YellowGreen;
                    button_ClearChanges.Visibility = Visibility.Visible;
                    button_ClearChanges.Background = Brushes.Yellow;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "textBox_Future_change_new_instalment_LostFocus()", ex.Message.ToString()); ;
            }
        }

        private void Combobox_calculate_IRR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void startDateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The picker background turns green when its text parses exactly in the current
                // culture's short date pattern, and yellow otherwise. With the pattern dd.MM.yyyy,
                // for example, a day written with one digit fails the exact parse, because dd
                // requires two digits.
                Brush colorValid = Brushes.Green;
                string currentDateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                string now = DateTime.Now.ToString();  // + particular culture
                DateTime outputDateTime;
                if (DateTime.TryParseExact(dateTimePicker_New_Interest_Rate_From.Text, currentDateFormat, Thread.CurrentThread.CurrentCulture, DateTimeStyles.None, out outputDateTime))
                {
                    dateTimePicker_New_Interest_Rate_From.Background = colorValid;
                }
                else
                {
                    dateTimePicker_New_Interest_Rate_From.Background = Brushes.Yellow;
                }

            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "startDateTextBox_TextChanged()", ex.Message.ToString()); ;
            }
        }

        // Begin code for put watermark in the picker when empty.

        private T FindVisualChild<T>(DependencyObject depencencyObject) where T : DependencyObject
        {
            // Depth-first search of the visual tree: each child is tested for type T before its
            // own subtree is searched, so the first match in child order is returned; the result
            // is null when the start object is null or nothing matches.
            if (depencencyObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depencencyObject); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depencencyObject, i);
                    T result = (child as T) ?? FindVisualChild<T>(child);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }
        private void dateTimePicker_New_Interest_Rate_From_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Loaded event comes after the template is applied, which is when the inner
                // DatePickerTextBox can be found in the visual tree.
                DatePicker datePicker = sender as DatePicker;
                // Reflection checks that DatePicker declares a non-public instance field named
                // _textBox; when it does not, or the sender is not a DatePicker, the handler does
                // nothing.
                if (datePicker != null && typeof(DatePicker).GetField("_textBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) != null)
                {
                    DatePickerTextBox datePickerTextBox = FindVisualChild<DatePickerTextBox>(datePicker);
                    if (datePickerTextBox != null)
                    {
                        // PART_Watermark is looked up by name in the text box's template, and its
                        // content is replaced with NewInterestRateFromDateWaterMark and centred
                        // vertically, so the text shows while the picker is empty.
                        System.Windows.Controls.ContentControl watermark = datePickerTextBox.Template.FindName("PART_Watermark", datePickerTextBox) as ContentControl;
                        if (watermark != null)
                        {
                            watermark.Content = NewInterestRateFromDateWaterMark.ToString();
                            watermark.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            watermark.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        }
                        else
                        {
                            watermark.Content = string.Empty;
                            watermark.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            watermark.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.applogg(4, MainWindow.programName, "dateTimePicker_New_Interest_Rate_From_Loaded()", ex.Message.ToString()); ;
            }
        }



    }
}
