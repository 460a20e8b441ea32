/*
 * Holds the main window's startup licence check, help and log launching, a blink timer, and the
 * filling of the loan form either from a chosen loan product or from a saved loan file.
 * setProductDefaults looks up the selected product in TallaTiaProducts.LoanProductsList and resets
 * the in and out fields of currentLoan. It then copies the product's values into the controls and
 * finishes with setLoanTextDetails and setFirstDueDate. loadLoanFromFile instead rebuilds the
 * repayment tables, clears the out fields and reads the file into currentLoan. It then either
 * shows the loan in the form and recalculates it, or only shows the stored result. The methods
 * share currentLoan, CurrentProductNumber and one-shot switches that stop the first due date and
 * disbursement date from being set more than once; each method catches its exceptions and logs
 * them at level 4.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TallaTia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Button Help for Calculator clicked
        /// </summary>
        private void HelpLoanButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the user documentation only for a licensed user; anyone else gets the handler
            // of the about menu item instead. Any exception, such as a file that cannot be
            // started, ends in the catch and is only logged.
            try
            {
                // This file logs with level 1 for a method start and level 4 for a caught
                // exception.
                Log.applogg(1, programName, "HelpLoanButton_Click(0)", "Starting".ToString());
                if (TallaTiaParameters.currentUserLicenceValid)
                {
                    var currentParameters = TallaTiaParameters.currentParameters;
                    string currentLanguageTwoLettersCode;
                    // The variable receives the three-letter language code, so a code XXX makes
                    // the name TallaTiaUserDocumentation_XXX.mht in the application code
                    // directory.
                    currentLanguageTwoLettersCode = currentParameters.currentUserLanguageThreeLettersCode.ToString();
                    string fileToRead = currentParameters.ApplicationCodeDirectory + "TallaTiaUserDocumentation_"
                         + currentLanguageTwoLettersCode + ".mht";
                    if (File.Exists(fileToRead))
                    {
                        // Process.Start with a document path relies on the system to pick the
                        // program that opens .mht files.
                        _ = System.Diagnostics.Process.Start(fileToRead);
                    }
                    else
                    {
                        // No language-specific file exists, so the generic document is started
                        // without an existence check; if it is missing too, the catch logs the
                        // error.
                        _ = System.Diagnostics.Process.Start(currentParameters.ApplicationCodeDirectory + "TallaTiaUserDocumentation.mht");
                    }
                }
                else
                {
                    // The same sender and event arguments are passed on, so that handler runs
                    // exactly as if its menu item had been clicked.
                    kortOmLånometeretToolStripMenuItem_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "HelpLoanButton_Click()", ex.Message.ToString());
            }
        }

        // Show tail logfile
        private void ViewLog_Click(object sender, RoutedEventArgs e)
        {
            // Starts TailLogFile.exe from the application directory and gives it the current log
            // file path as its only command-line argument.
            try
            {
                Log.applogg(1, programName, "ViewLog_Click(0)", "Starting".ToString());
                Process process = new Process();
                string exe = TallaTiaParameters.ApplicationDirectory + "TailLogFile.exe";
                process.StartInfo.FileName = exe;
                process.StartInfo.Arguments = TallaTiaParameters.currentParameters.ApplicationLogFile.ToString();
                process.Start();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "ViewLog_Click()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Each call creates and starts a separate DispatcherTimer, so its Tick runs on the UI
        /// thread and may touch window state directly.
        /// </summary>
        private void setTimer()
        {
            // Create a timer
            DispatcherTimer timer = new();
            // The timer is only local; while it runs it keeps raising timer_Tick every 500 ms.
            timer.Tick += new EventHandler(timer_Tick);
            // Set the timer interval to 0.5 seconds
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Start();
        }

        /// <summary>
        /// BlinkOn flips on every tick only while BlinkCreateNewProduct is set, giving one on/off
        /// cycle per second; once the flag is cleared, BlinkOn keeps whichever value it had last.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Perform the blinking operation
            if (BlinkCreateNewProduct)
            {
                BlinkOn = !BlinkOn;
            }
        }

        /// <summary>
        /// Loan Calulater Startup event
        /// </summary>
        private void GarnevikMeterParentForm_Shown()
        {
            // Runs the startup checks in a fixed order: a licence override, then the trial lock or
            // the welcome window, then the agreement dialog.
            try
            {
                // A non-empty startup file sets the shared licence flag itself, so later checks in
                // the window, such as the help button, also treat this run as licensed.
                if (inputFileAtStartup != "")
                {
                    TallaTiaParameters.currentUserLicenceValid = true;
                }
                bool currentUserLicenceValid = TallaTiaParameters.currentUserLicenceValid;
                // The trial lock needs both an invalid licence and a startup count above 4, so
                // counts of 1 to 4 still run the full calculator without a key.
                if (!currentUserLicenceValid && TallaTiaParameters.currentParameters.numberOfStartups > 4)
                {
                    GarnevikMeterByeLicence.Visibility = Visibility.Visible;
                    // Built-in Norwegian text, used only when no language file was found, telling
                    // the user the trial has ended and pointing to the help menu for buying a
                    // licence.
                    string notValidText = "Lånometeret er ferdig utprøvet" + Environment.NewLine + "Utprøving uten lisensnøkkel er utløpt"
                         + Environment.NewLine + Environment.NewLine + "Se under menyvalget Hjelp/Kjøp lisens" + Environment.NewLine + Environment.NewLine + " ";
                    if (TallaTiaParameters.languageFound)
                    {
                        // With a language file, entry 3 of DescriptionTextArray replaces the
                        // built-in text, and the dialog gets its own title.
                        notValidText = TallaTiaParameters.DescriptionTextArray[3].ToString();
                        _ = MessageBox.Show(notValidText, "GarnevikMeter Calculator ", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        _ = MessageBox.Show(notValidText, "Lånometer kalkulator ", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Disabling these controls leaves the locked user no way to pick a product,
                    // enter an amount or run any calculation.
                    buttonCalculateGeneral.IsEnabled = false;
                    buttonCaclulateNewInstallment.IsEnabled = false;
                    button_LoanAmount.IsEnabled = false;
                    comboBox_Select_Product.IsEnabled = false;

                    buttonRecalculateRepaymentPlan.IsEnabled = false;
                }
                else
                {
                    // The welcome window is only offered on the unlocked path and only when the
                    // parameters ask for it; ShowDialog blocks until it closes.
                    if (TallaTiaParameters.currentParameters.showWelcomWindow)
                    {
                        var nyWindow = new Introduction();
                        _ = nyWindow.ShowDialog();
                    }
                }
                // The agreement dialog is checked on both paths, after the licence message or the
                // welcome window, and also blocks until closed.
                if (!TallaTiaParameters.currentParameters.AgreementAccepted)
                {
                    var nyWindow = new Agreement("just close");
                    _ = nyWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "GarnevikMeterParentForm_Shown()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Gives the capitalisation combo its five entries back, after a serial loan cut the list
        /// down to its first entry.
        /// </summary>
        private void setCapitalizationList()
        {
            // Clearing first stops entries piling up on repeated calls and also drops the current
            // selection; setProductDefaults then picks indexes 0 to 4, which rely on this order.
            comboBox_Number_of_capitalization_each_year.Items.Clear();
            for (int capitalization = 0; capitalization < 5; capitalization++)
            {
                comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[capitalization].ToString());
            }
        }

        /// <summary>
        /// Loads the defaults of the product chosen in comboBox_Select_Product into currentLoan and
        /// the form, and returns the form to a new, uncalculated loan with no file name.
        /// </summary>
        private void setProductDefaults()
        {
            string productName = "";
            // With no selection, or an item that is not a LoanProduct, this member access throws
            // before the try below, so the exception reaches the caller instead of being logged.
            productName = (comboBox_Select_Product.SelectedItem as LoanProduct).productName.ToString();
            string productType = "";
            string paymentMethod = "";
            int i = 0;
            bool productNameFound = false;
            // reset field with calculated loan data
            textBox_calculatedLoanData.Text = string.Empty;
            // Clear "before" Out fields, provided default value
            object sender = new object();
            // setFirstDueDate below has handler-style parameters but does not read them, so null
            // values are passed.
            sender = null;
            EventArgs e = new EventArgs();
            e = null;
            try
            {
                try
                {
                    // Linear search by name: the first product whose name matches wins, and i
                    // counts positions to give its list index; with no match, CurrentProductNumber
                    // keeps its earlier value but productNameFound stays false.
                    foreach (LoanProduct product in TallaTiaProducts.LoanProductsList)
                    {
                        if (product.productName.ToString() == productName.ToString())
                        {
                            productNameFound = true;
                            CurrentProductNumber = i;
                            break;
                        }
                        i++;
                    }
                }
                catch
                {
                }

                // These in-fields are reset whether or not the product is found, marking the loan
                // as new with no future changes.
                currentLoan.Instalment_on_loan = 0;
                currentLoan.Future_change_instalment_change_amount = 0;
                currentLoan.Future_change_instalment_change_interval = 0;
                currentLoan.Future_change_instalment_change_percent = 0;
                currentLoan.Future_change_new_instalment = 0;
                currentLoan.Future_change_new_interest_rate = 0;
                currentLoan.Future_change_new_interest_rate_from_date = string.Empty;
                currentLoan.Future_change_number_of_instalment_changes = string.Empty;
                currentLoan.Future_change_obsDate = string.Empty;
                currentLoan.LoanExists_or_New = "New";

                // The out_ fields mirror the reset of the in-fields above.
                currentLoan.out_Instalment_on_loan = 0;
                currentLoan.out_Future_change_instalment_change_amount = 0;
                currentLoan.out_Future_change_instalment_change_interval = 0;
                currentLoan.out_Future_change_instalment_change_percent = 0;
                currentLoan.out_Future_change_new_instalment = 0;
                currentLoan.out_Future_change_new_interest_rate = 0;
                currentLoan.out_Future_change_new_interest_rate_from_date = string.Empty;
                currentLoan.out_Future_change_number_of_instalment_changes = string.Empty;
                currentLoan.out_Future_change_obsDate = string.Empty;
                currentLoan.out_LoanExists_or_New = "New";

                // i is reset because the search counter has served its purpose; below it is used
                // as a scratch variable.
                i = 0;
                if (productNameFound)
                {
                    // productType is reused later in this block as a scratch string for other
                    // product values.
                    productType = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productType.ToString();
                    paymentMethod = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productPayment_in_arrears_or_Prepay.ToString();
                    // setLoanTextDetails below reads the loan's type, while the loan-type handler
                    // waits for a calculation.
                    currentLoan.LoanType = productType.ToUpper();
                    currentLoan.Payment_in_arrears_or_Prepay = paymentMethod.ToUpper();
                    // Type and payment code pick the loan-type entry: A/E gives 0, A/F gives 1,
                    // S/E gives 2 and S/F gives 3.
                    if (productType.ToUpper().CompareTo("A") == 0 && paymentMethod.ToUpper().CompareTo("E") == 0)
                    {
                        comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[0].ToString();
                        comboBox_Loan_Type.SelectedIndex = 0;
                    }
                    else if (productType.ToUpper().CompareTo("A") == 0 && paymentMethod.ToUpper().CompareTo("F") == 0)
                    {
                        comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[1].ToString();
                        comboBox_Loan_Type.SelectedIndex = 1;
                    }
                    else if (productType.ToUpper().CompareTo("S") == 0 && paymentMethod.ToUpper().CompareTo("E") == 0)
                    {
                        comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[2].ToString();
                        comboBox_Loan_Type.SelectedIndex = 2;
                    }
                    else if (productType.ToUpper().CompareTo("S") == 0 && paymentMethod.ToUpper().CompareTo("F") == 0)
                    {
                        comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[3].ToString();
                        comboBox_Loan_Type.SelectedIndex = 3;
                    }
                    else
                    {
                        // For any other combination only the text is cleared; SelectedIndex keeps
                        // whatever was selected before.
                        comboBox_Loan_Type.Text = string.Empty;
                    }

                    textBox_Current_Balance.Text
                    = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productCurrent_Balance.ToString();

                    textBox_Instalment_on_loan.Text
                        = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productInstalment_on_loan.ToString();

                    // int.Parse throws FormatException if the value's text is not a whole number;
                    // the outer catch then ends the method with later fields unset and the message
                    // in the status bar.
                    currentLoan.Instalment_on_loan = int.Parse(TallaTiaProducts.LoanProductsList[CurrentProductNumber].productInstalment_on_loan.ToString());
                    currentLoan.out_Instalment_on_loan = currentLoan.Instalment_on_loan;

                    textBox_Nominel_Interest_Rate.Text
                            = TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNominal_interest.ToString();

                    productType = TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_Instalments_each_year.ToString();

                    productType = TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_days_between_Instalments.ToString();

                    // The day interval picks the repayment entry: 30 gives 0, 90 gives 1, 180
                    // gives 2 and 360 gives 3; any other interval leaves the combo and
                    // currentLoan.comboBox_Repayment_Each_index as they were.
                    if (TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments == 30)
                    {
                        comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[0].ToString();
                        currentLoan.comboBox_Repayment_Each_index = 0;
                    }
                    if (TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments == 90)
                    {
                        comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[1].ToString();
                        currentLoan.comboBox_Repayment_Each_index = 1;

                    }
                    if (TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments == 180)
                    {
                        comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[2].ToString();
                        currentLoan.comboBox_Repayment_Each_index = 2;
                    }
                    if (TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments == 360)
                    {
                        comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[3].ToString();
                        currentLoan.comboBox_Repayment_Each_index = 3;
                    }

                    i = int.Parse(TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_Instalments.ToString());
                    int pquot = int.Parse(TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_days_between_Instalments.ToString());
                    // Both operands are integers, so the division truncates before the double is
                    // formed; 90 instalments every 30 days give 360/30 = 12 a year and 90/12 = 7
                    // whole years. An interval of 0 or above 360 makes the divisor 0 and throws
                    // DivideByZeroException.
                    double pquotx = TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_Instalments / ((360 / TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments));
                    int pquot2 = int.Parse(pquotx.ToString());
                    textBox_Year_Repayment.Text = pquot2.ToString();
                    // Fewer instalments than one year gives 0 whole years, for example 6 monthly
                    // instalments (6/12 = 0), so the product's stored repayment years are shown
                    // instead.
                    if (pquot2 == 0)
                    {
                        textBox_Year_Repayment.Text
                                    = TallaTiaProducts.LoanProductsList
                                    [CurrentProductNumber].productRepaymentYears.ToString();
                    }

                    int prem = 0;
                    // The same per-year count as above; continuing the example, DivRem(90, 12)
                    // gives quotient 7 and remainder 6, so the months box shows 6.
                    int divi = (360 / TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_days_between_Instalments);
                    int quot = Math.DivRem(TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_Instalments, divi, out prem);
                    // The remainder counts the instalments beyond whole years, which equals months
                    // only for 30-day intervals; with 90-day intervals, 10 instalments give 2.
                    textBox_Months_Repayment.Text = prem.ToString();
                    // A zero remainder falls back to the product's stored repayment months.
                    if (prem == 0)
                    {
                        textBox_Months_Repayment.Text = TallaTiaProducts.LoanProductsList
                                    [CurrentProductNumber].productRepaymentMonths.ToString();
                    }

                    // setFirstDueDate later adds this interval to today's date to find the first
                    // due date.
                    currentLoan.Number_of_days_between_Instalments = int.Parse((TallaTiaProducts.LoanProductsList
                    [CurrentProductNumber].productNumber_of_days_between_Instalments).ToString());

                    // A serial product cuts the list down to its first entry below; an annuity
                    // product gets the whole list back, so that its index exists.
                    if (TallaTiaProducts.LoanProductsList[CurrentProductNumber].productType.ToString().CompareTo("S") != 0)
                    {
                        setCapitalizationList();
                    }
                    // The index is picked in order: capitalisation as often as instalments with Y
                    // for due-date capitalisation gives 0, then 12 gives 1, 4 gives 2, 2 gives 3
                    // and 1 gives 4, with 1 for any other count. A monthly product with 12
                    // capitalisations gives 0 with Y and 1 otherwise.
                    if (TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_capitalizations_each_year
                        == TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_Instalments_each_year
                        && TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productCapitalization_At_Due_Date.ToUpper().ToString().CompareTo("Y") == 0)
                    {
                        comboBox_Number_of_capitalization_each_year.SelectedIndex = 0;
                    }
                    else
                    {
                        if (TallaTiaProducts.LoanProductsList
                            [CurrentProductNumber].productNumber_of_capitalizations_each_year == 12)
                        {
                            comboBox_Number_of_capitalization_each_year.SelectedIndex = 1;
                        }
                        else
                        {
                            if (TallaTiaProducts.LoanProductsList
                                    [CurrentProductNumber].productNumber_of_capitalizations_each_year == 4)
                            {
                                comboBox_Number_of_capitalization_each_year.SelectedIndex = 2;
                            }
                            else
                            {
                                if (TallaTiaProducts.LoanProductsList
                               [CurrentProductNumber].productNumber_of_capitalizations_each_year == 2)
                                {
                                    comboBox_Number_of_capitalization_each_year.SelectedIndex = 3;
                                }
                                else
                                {
                                    if (TallaTiaProducts.LoanProductsList
                                [CurrentProductNumber].productNumber_of_capitalizations_each_year == 1)
                                    {
                                        comboBox_Number_of_capitalization_each_year.SelectedIndex = 4;
                                    }
                                    else
                                    {
                                        comboBox_Number_of_capitalization_each_year.SelectedIndex = 1;
                                    }
                                }
                            }
                        }
                    }
                    _ = comboBox_Number_of_capitalization_each_year.SelectedIndex.ToString();

                    // A serial product gets the repayment label and a one-entry capitalisation
                    // list; setLoanTextDetails does the same for LoanType S, which holds the
                    // upper-cased type set above.
                    if (TallaTiaProducts.LoanProductsList
                                                [CurrentProductNumber].productType.ToString().CompareTo("S") == 0)
                    {
                        if (TallaTiaParameters.languageFound)
                        {
                            // Entry 107 of LongTextArray is the label used for serial loans, while
                            // entry 106 below is used for the others.
                            buttonCaclulateNewInstallment.Content = TallaTiaParameters.LongTextArray[107].ToString();
                            comboBox_Number_of_capitalization_each_year.Items.Clear();
                            comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString());
                            comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                        }
                        else
                        {
                            // Built-in Norwegian labels, used when no language file was found.
                            buttonCaclulateNewInstallment.Content = "Avdrag";
                            comboBox_Number_of_capitalization_each_year.Items.Clear();
                            comboBox_Number_of_capitalization_each_year.Items.Add("ved forfall");
                            comboBox_Number_of_capitalization_each_year.Text = "ved forfall";

                        }
                    }
                    else
                    {
                        if (TallaTiaParameters.languageFound)
                        {
                            buttonCaclulateNewInstallment.Content = TallaTiaParameters.LongTextArray[106].ToString();
                        }
                        else
                        {
                            buttonCaclulateNewInstallment.Content = "Terminbeløp";
                        }
                    }

                    textBox_Arrangement_Fee.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productArrangementFee.ToString();

                    // These product fields already hold combo indexes and are assigned directly;
                    // an index outside the combo's items throws and the outer catch ends the
                    // method.
                    comboBox_StartFee_To_Be_added_or_Subtracted.SelectedIndex = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productStartFee_To_Be_added_or_SubtractedIndex;

                    productType = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productInterestRateMethodIndex.ToString();
                    comboBox_InterestRateMethod.SelectedIndex = int.Parse(productType);
                    textBox_Instalment_Fee.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productInstalment_Fee.ToString();
                    textBox_InstalmenmtFreePeriods.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productNumber_of_exempt_from_repayment.ToString();
                    Combobox_calculate_IRR.SelectedIndex = int.Parse(TallaTiaProducts.LoanProductsList[CurrentProductNumber].productInternalRateOfReturn_to_be_calculatedIndex.ToString());
                    Combobox_avr_rte_dagl.SelectedIndex = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productRoundOff_DailyIndex;
                    combobox_avr_rte_ved_cap.SelectedIndex = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productRoundOff_at_CapitalizationIndex;
                    comboBox_persent_last_instalment.SelectedIndex = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productPercent_Last_InstalmentIndex;
                    comboBox_ValidationMethod.SelectedIndex = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productValidationMethodIndex;
                    textBox_New_Instalment_Date.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_obsDate.ToString();
                    textBox_Future_change_instalment_change_percent.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_instalment_change_percent.ToString();
                    textBox_Future_change_new_instalment.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_new_instalment.ToString();
                    textBox_New_Interest_Rate_From.Text = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_new_interest_rate_from_date.ToString();
                    productType = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_new_interest_rate.ToString();
                    // The new interest rate is copied only when its text is non-empty; otherwise
                    // the box keeps its earlier text.
                    if (productType != "" && productType != null)
                    {
                        textBox_New_Nominal_Interest_Rate.Text
                        = TallaTiaProducts.LoanProductsList[CurrentProductNumber].productFuture_change_new_interest_rate.ToString();
                    }
                    // Changes meant for an existing loan are dropped, since product defaults
                    // always describe a new loan.
                    currentLoan.new_nominal_interest_rate_for_existing_loan = 0;
                    currentLoan.date_for_new_interest_rate_on_existing_loan = string.Empty;
                    currentLoan.recalculated_instalment_on_existing_loan = 0;
                    textBox_date_for_new_interest_rate_on_existing_loan.Text = string.Empty;
                    textBox_Future_change_new_instalment.Text = string.Empty;
                }
                // From here the steps run whether or not the product was found, clearing the
                // existing-loan fields and any earlier calculation output.
                textBox_New_Interest_Rate_From.Text = string.Empty;
                comboBox_Status_if_loan_is_running.Text = string.Empty;
                textBox_new_nominal_interest_rate_for_existing_loan.Text = string.Empty;
                currentLoan.out_new_nominal_interest_rate_for_existing_loan = 0;
                currentLoan.out_date_for_new_interest_rate_on_existing_loan = string.Empty;
                currentLoan.out_recalculated_instalment_on_existing_loan = 0;
                textBox_calculatedLoanData.Text = string.Empty;
                // setLoanTextDetails needs currentLoan.LoanType from above, and setFirstDueDate
                // needs Number_of_days_between_Instalments; the due date only changes while its
                // one-shot switch is still set.
                setLoanTextDetails();
                setFirstDueDate(sender, e);

                // Focus passes between the two boxes and ends on the balance box.
                textBox_Current_Balance.Focus();
                textBox_Instalment_on_loan.Focus();
                textBox_Current_Balance.Focus();
                // Clearing the flag and hiding the file name marks the form as a fresh product
                // loan that has not been calculated or tied to a file.
                firstCalculationDone = false;
                textBox_LoanFileName.Text = string.Empty;
                textBox_LoanFileName.Visibility = Visibility.Hidden;
                textBox_LoanFileName.IsReadOnly = true;
            }
            catch (Exception ex)
            {
                // Errors go both to the log and to the status bar, so the user sees why the form
                // was only partly filled.
                Log.applogg(4, programName, "setProductDefaults()", ex.Message.ToString());
                statBarText.Text = ex.Message;
            }
        }

        /// <summary>
        /// Sets the first due date once: the switch is cleared only at the end of a successful run,
        /// so after an exception the next call tries again.
        /// </summary>
        private void setFirstDueDate(object sender, EventArgs e)
        {
            try
            {
                if (currentLoan.switchSetFirstDueDate)
                {
                    // Set first due date at program start
                    DateTime MyDateTime = DateTime.Now;
                    int monthToday = MyDateTime.Month;
                    int dayToday = MyDateTime.Day;
                    int yearToday = MyDateTime.Year;
                    // The first due date starts as today plus one instalment interval.
                    MyDateTime = MyDateTime.AddDays(currentLoan.Number_of_days_between_Instalments);

                    dateTimePicker_First_duedate.SelectedDate = MyDateTime;
                    int monthDuedate = dateTimePicker_First_duedate.SelectedDate.Value.Month;
                    int yearDueDate = dateTimePicker_First_duedate.SelectedDate.Value.Year;
                    string dayDuedate = dateTimePicker_First_duedate.SelectedDate.Value.Day.ToString();
                    // If the added days stay in the current month and year, for example day 1 plus
                    // 30 days in a 31-day month, the month is moved on by one; in month 12 the cap
                    // keeps it at 12.
                    if (monthDuedate == monthToday && yearDueDate == yearToday)
                    {
                        monthDuedate = monthDuedate + 1;
                        if (monthDuedate > 12)
                        {
                            monthDuedate = 12;
                        }
                    }
                    // Day 31 taken into a shorter month is cut to that month's last day, for
                    // example 30 in month 4 and 28 or 29 in month 2, so the parse below does not
                    // fail on a missing day.
                    if (dayDuedate == "31")
                    {
                        if (monthDuedate == 4 || monthDuedate == 6 || monthDuedate == 9 || monthDuedate == 11 || monthDuedate == 2)
                        {
                            dayDuedate = DateTime.DaysInMonth(yearDueDate, monthDuedate).ToString();
                        }
                    }

                    // The text is read by DateTime.Parse under the current culture, so that
                    // culture must read day, month and year in this order with this separator;
                    // otherwise the parse throws or reads the parts the other way.
                    string dueDate = dayDuedate + currentLoan.currentDateSeparator + monthDuedate.ToString() + currentLoan.currentDateSeparator + yearDueDate.ToString();
                    dateTimePicker_First_duedate.SelectedDate = DateTime.Parse(dueDate);
                    currentLoan.switchSetFirstDueDate = false;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setFirstDueDate()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Sets the disbursement date picker to the present moment once; the switch then stops
        /// later calls from overwriting a date the user chose.
        /// </summary>
        private void setFirstDisbursementDate()
        {
            try
            {
                if (currentLoan.switchSetFirstDisbursementDate)
                {
                    // Set first disbursement date at program start
                    DateTime MyDateTime = DateTime.Now;
                    dateTimePicker_Disbursement_date.SelectedDate = MyDateTime;
                    currentLoan.switchSetFirstDisbursementDate = false;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setDisbursementDate()", ex.Message.ToString());
            }
        }
        private void initialize_Out()
        {
            // Clear "before" Out and populate in fields
            try
            {
                // Clearing these before a file is read keeps values of the previously loaded loan
                // from leaking into the new one.
                currentLoan.out_CalculationComments = "";
                currentLoan.out_Instalment_on_loan = 0;
                currentLoan.out_Disburse_balance = 0;
                // An empty element in the file is not read, so the loan before must not remain.
                currentLoan.out_newLoanAsExisting = string.Empty;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "initialize_Out()", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Get InterestRateMethod text
        /// </summary>
        private string getInterestRateMethodText(string interestRateMethodCode)
        {
            // Whatever the code, the text returned is entry 0 of InterestCalculationMethodsText;
            // the parse only checks that the code is a number, and a non-numeric or null code is
            // logged and still returns entry 0.
            string interestRateMethod = TallaTiaParameters.InterestCalculationMethodsText[0].ToString();
            try
            {
                _ = int.Parse(interestRateMethodCode.ToString());
                interestRateMethod = TallaTiaParameters.InterestCalculationMethodsText[0].ToString();
            }
            catch(Exception ex)
            {
                Log.applogg(4, programName, "getInterestRateMethodText()", ex.Message.ToString());
            }
            return interestRateMethod;
        }
        // Load from File
        private void loadLoanFromFile()
        {
            // Loads a saved loan into currentLoan and the window; the product combo is hidden and
            // the reset button relabelled, since the form now comes from a file rather than a
            // product.
            try
            {
                comboBox_Select_Product.Visibility = Visibility.Hidden;
                ResetAllButton.Content = textGetAllDataOnceAgain;
                ResetAllButton.ToolTip = textGetAllDataOnceAgain;

                // Both date switches are turned off so setFirstDueDate and
                // setFirstDisbursementDate cannot replace the dates read from the file with
                // today's.
                currentLoan.newLoan = false;
                currentLoan.loanLoadedFromFile = true;
                currentLoan.calculation_done = true;
                currentLoan.switchSetFirstDueDate = false;
                currentLoan.switchSetFirstDisbursementDate = false;
                thisFileNumber = TallaTiaParameters.currentFileNumber;
                currentLoan.LoanFileName = currentLoan.inputLoanFileName;
                // Tables and out fields are reset before the read, so anything the file lacks
                // stays empty instead of keeping the previous loan's values.
                Initialize_Repayment_Tables();
                initialize_Out();

                var readFileIntoCurrentLoan = new ReadFileIntoCurrentLoan();
                readFileIntoCurrentLoan.ReadFileIntoLoan(currentLoan.LoanFileName, currentLoan);
                _ = currentLoan.out_InterestRateMethode.ToString();
                // After the read, the interest method text from the file is turned into a code by
                // getInterestRateMethodCode.
                currentLoan.out_InterestRateMethode = getInterestRateMethodCode(currentLoan.out_InterestRateMethode);

                // A status below 8 means the loan is shown in the form and calculated again; from
                // 8 upwards only the stored result is shown.
                if (currentLoan.out_Status < 8)
                {
                    currentLoan.switchSetFirstDueDate = false;
                    currentLoan.switchSetFirstDisbursementDate = false;
                    putValuesFromFileToWindowForExistingLoan();
                    resetInputTemplate();
                    setTopLineText();
                    setLoanMenuContentFromFile();
                    comboBox_Status_if_loan_is_running.Text = string.Empty;
                    object sender = new object();
                    sender = null;
                    EventArgs e = new EventArgs();
                    e = null;
                    // The calculate handler is called directly with null sender and arguments, as
                    // if the button had been clicked.
                    button_Calculate_Click(sender, e);
                }
                else
                {
                    viewCalculationResult();
                }
                // These flags are set only after a successful load; an exception skips them and
                // leaves the earlier state.
                currentLoan.loanFileLoaded = true;
                textBox_Current_Balance.Focus();

                calculateWithNewInterestRate = false;
                buttonRecalculateRepaymentPlan.Visibility = Visibility.Hidden;
                button_ClearInterestChanges.Visibility = Visibility.Hidden;
                currentLoan.newLoanSaved = true;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "loadLoanFromFile()", ex.Message.ToString());
                // A failed load adds the message to the loan's calculation comments and removes
                // any override cursor, so a wait cursor set elsewhere does not stay on screen.
                currentLoan.CalculationComments += ex.Message.ToString();
                Mouse.OverrideCursor = null;
            }
        }

       /// <summary>
       /// Fits the button label and the list of what can be recalculated to currentLoan.LoanType,
       /// which must already be set, and clears the status combo's text so nothing is selected.
       /// </summary>
       private void setLoanTextDetails()
        {
            try
            {
                // An annuity offers two recalculation choices, entries 0 and 1 of
                // whatToBeRecalculatedArray; any other type offers only entry 2.
                if (currentLoan.LoanType == "A")
                {
                    if (TallaTiaParameters.languageFound)
                    {
                        buttonCaclulateNewInstallment.Content =
                            TallaTiaParameters.LongTextArray[106].ToString(); //"Terminbeløp";
                        comboBox_Status_if_loan_is_running.Items.Clear();
                        comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[0].ToString());
                        comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[1].ToString()); // "Terminbeløp";
                        comboBox_Status_if_loan_is_running.Text = string.Empty;
                    }
                    else
                    {
                        buttonCaclulateNewInstallment.Content = "terminbeløp";
                        comboBox_Status_if_loan_is_running.Items.Clear();
                        comboBox_Status_if_loan_is_running.Items.Add("Løpetid");
                        comboBox_Status_if_loan_is_running.Items.Add("Terminbeløp");
                        comboBox_Status_if_loan_is_running.Text = string.Empty;
                    }
                }
                else
                {
                    if (TallaTiaParameters.languageFound)
                    {
                        buttonCaclulateNewInstallment.Content = TallaTiaParameters.LongTextArray[106].ToString(); // "Terminbeløp";
                        comboBox_Status_if_loan_is_running.Items.Clear();
                        comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[2].ToString());
                        comboBox_Status_if_loan_is_running.Text = string.Empty;
                    }
                    else
                    {
                        buttonCaclulateNewInstallment.Content = "avdrag";
                        comboBox_Status_if_loan_is_running.Items.Clear();
                        comboBox_Status_if_loan_is_running.Items.Add("Betalingsplan");
                        comboBox_Status_if_loan_is_running.Text = string.Empty;
                    }
                }

                bool loanExists_or_New = currentLoan.newLoan;

                // For a serial loan this overrides the label set above with the repayment label
                // and cuts the capitalisation list to one entry; setProductDefaults puts the full
                // list back for other product types.
                if (currentLoan.LoanType == "S")
                {
                    if (TallaTiaParameters.languageFound)
                    {
                        buttonCaclulateNewInstallment.Content =
                            TallaTiaParameters.LongTextArray[107].ToString();
                        comboBox_Number_of_capitalization_each_year.Items.Clear();
                        comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString());
                        comboBox_Number_of_capitalization_each_year.Text
                            = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                    }
                    else
                    {
                        buttonCaclulateNewInstallment.Content = "Avdrag";
                        comboBox_Number_of_capitalization_each_year.Items.Clear();
                        comboBox_Number_of_capitalization_each_year.Items.Add("ved forfall");
                        comboBox_Number_of_capitalization_each_year.Text = "ved forfall";
                    }
                }
                setSplitterDistance();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setLoanTextDetails()", ex.Message.ToString());
            }
        }

        private void setSplitterDistance()
        {
            try
            {
                if (!splittContainer2_Splittermoved)
                {
                    _ = loanLoadedIntoObject;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setSplitterDistance()", ex.Message.ToString());
            }
        }

        private void Initialize_Repayment_Tables()
        {
            try
            {
                int i = 0;
                // Initializing Profile arrays
                currentLoan.Instalments_Index = 0;
                // New arrays replace the old ones, so each load starts with empty tables; code
                // holding the old arrays keeps their old contents.
                currentLoan.Instalment_Number_Array = new string[602];
                currentLoan.Instalment_Date_Array = new string[602];
                currentLoan.Instalment_Interest_Array = new double[602];
                currentLoan.Instalment_Fee_Array = new int[602];
                currentLoan.Instalment_Instalment_Array = new double[602];
                currentLoan.Instalment_Balance_To_Be_Repayed_Array = new double[602];
                currentLoan.Instalment_To_Be_Payed_Array = new double[602];
                currentLoan.Instalment_Interest_Days_Array = new double[602];

                currentLoan.Year_Index = 0;
                currentLoan.Year_Repayment_Array = new string[52];
                currentLoan.Year_Interest_Array = new double[52];
                currentLoan.Year_Fee_Array = new int[52];
                currentLoan.Year_Instalment_Array = new double[52];
                currentLoan.Year_Balance_To_Be_Repayed_Array = new double[52];
                currentLoan.Year_To_Be_Payed_Array = new double[52];
                // Only year rows 0 to 50 get a space and zeros; row 51 keeps the array default,
                // which is null for the string array.
                for (; i < 51; i++)
                {
                    currentLoan.Year_Repayment_Array[i] = " ";
                    currentLoan.Year_Interest_Array[i] = 0;
                    currentLoan.Year_Fee_Array[i] = 0;
                    currentLoan.Year_Instalment_Array[i] = 0;
                    currentLoan.Year_Balance_To_Be_Repayed_Array[i] = 0;
                    currentLoan.Year_To_Be_Payed_Array[i] = 0;
                }
                i = 0;
                // Every instalment row gets a space for its text fields and zero for its amounts.
                for (; i < 602; i++)
                {
                    currentLoan.Instalment_Number_Array[i] = " ";
                    currentLoan.Instalment_Date_Array[i] = " ";
                    currentLoan.Instalment_Interest_Array[i] = 0;
                    currentLoan.Instalment_Fee_Array[i] = 0;
                    currentLoan.Instalment_Instalment_Array[i] = 0;
                    currentLoan.Instalment_Balance_To_Be_Repayed_Array[i] = 0;
                    currentLoan.Instalment_To_Be_Payed_Array[i] = 0;
                    currentLoan.Instalment_Interest_Days_Array[i] = 0;
                }
                currentLoan.Year_Index = 0;
                currentLoan.Instalments_Index = 0;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setSplitterDistance()", ex.Message.ToString());
            }
        }

    }
}
