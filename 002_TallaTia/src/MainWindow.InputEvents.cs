/*
 * Handles the main loan window's input events and decides from the form's fields and a few flags
 * which calculation to start. The flags are firstCalculationDone, loanLoadedIntoObject and fields
 * of currentLoan. Most change and lost-focus handlers run nothing themselves; once a first
 * calculation exists they paint the calculate buttons green-yellow as a cue, and resetButtonColors
 * or setButtonPropertyAfterCalculatuon set them back to grey (#FFDDDDDD). Reset and clear handlers
 * blank text boxes and zero the matching change fields on currentLoan, and a language change
 * reloads texts and calls Startup. Nearly all handlers catch exceptions and pass the message to
 * Log.applogg at level 4 with the method's name, some also to the status bar.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTia
{
    public partial class MainWindow
    {
        /// <summary>
        /// Picks one calculation path per click, tested in this order, so an earlier match wins
        /// even when the fields of a later branch are also filled. Whichever path runs, the two
        /// highlighted buttons go back to grey afterwards, and also after a caught exception, so a
        /// failed run does not leave them marked.
        /// </summary>
        private void buttonCaclulateNewInstallment_Click(object sender, EventArgs e)
        {
            try // 00201
            {
                // The exemption path is only taken before the first calculation, and only when the
                // loan already has both an instalment above zero and at least one exempt period.
                // After one calculation this branch is skipped for good until firstCalculationDone
                // is reset.
                if ((!firstCalculationDone) && (currentLoan.Instalment_on_loan > 0.0) &&
                     (currentLoan.Number_of_exempt_from_repayment > 0)
                   )
                {
                    calculateNewLoanWithExemptionPeriods();
                }
                else if ((textBox_New_Interest_Rate_From.Text.CompareTo(string.Empty) != 0) &&
                            (textBox_Instalment_on_loan.Text.CompareTo(string.Empty) != 0))
                {
                    // Both the new-rate date field and the instalment field hold text, so the
                    // repayment plan is recalculated with the same sender and args this click
                    // received.
                    buttonRecalculateRepaymentPlan_Click(sender, e);
                }
                else if ((textBox_Instalment_on_loan.Text.CompareTo(string.Empty) != 0) &&
                          (textBox_Year_Repayment.Text.CompareTo(string.Empty) == 0) &&
                               (textBox_Months_Repayment.Text.CompareTo(string.Empty) == 0))
                {
                    // The instalment is kept and both term fields are exactly empty.
                    // CompareTo(string.Empty) is 0 only for "", so a field holding a single space
                    // does not match here and falls through.
                    button_Calculate_Click(sender, e);
                }
                else if ((textBox_Instalment_on_loan.Text.CompareTo(string.Empty) != 0) &&
                          (textBox_Year_Repayment.Text.CompareTo("0") == 0) &&
                               (textBox_Months_Repayment.Text.CompareTo("0") == 0))
                {
                    // Same as above for term fields that read exactly "0"; "00" or " 0" do not
                    // match and reach the final branch.
                    button_Calculate_Click(sender, e);
                }
                else
                {
                    // Every other case, for example years "5" with an instalment "1000", blanks
                    // the instalment text before calling button_Calculate_Click, so the old
                    // instalment text is not handed on to it.
                    textBox_Instalment_on_loan.Text = string.Empty;
                    button_Calculate_Click(sender, e);
                }

                resetButtonColors();
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "buttonCaclulateNewInstallment_Click()", exc.Message.ToString());
                resetButtonColors();
            }
        }

        /// <summary>
        /// Only changes colours: once a loan has been loaded into the object, any edit of the
        /// nominal rate marks both calculate buttons, and nothing is recalculated until one of them
        /// is clicked.
        /// </summary>
        private void textBox_Nominel_Interest_Rate_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try                                                                                                           // 00202
            {
                if (loanLoadedIntoObject)
                {
                    this.buttonCaclulateNewInstallment.Background = System.Windows.Media.Brushes.GreenYellow;
                    this.button_LoanAmount.Background = System.Windows.Media.Brushes.GreenYellow;
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_Nominel_Interest_Rate_TextChanged()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Greys only the two buttons that the rate and fee handlers highlight;
        /// setButtonPropertyAfterCalculatuon greys three more. The brush is converted from the ARGB
        /// hex string on each call.
        /// </summary>
        private void resetButtonColors()
        {
            try                                                                                                           // 00203
            {
                BrushConverter bc = new BrushConverter();
                this.buttonCaclulateNewInstallment.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
                this.button_LoanAmount.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "resetButtonColors()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Clears the current balance, then either runs the exemption calculation (same test as in
        /// buttonCaclulateNewInstallment_Click) or fills the term from the year and month fields
        /// when none is set, and calls button_Calculate_Click. Only the second path resets the
        /// button colours.
        /// </summary>
        private void button_LoanAmount_Click(object sender, RoutedEventArgs e)
        {
            try                                                                                                           // 00204
            {
                textBox_Current_Balance.Text = string.Empty;
                if ((!firstCalculationDone) && (currentLoan.Instalment_on_loan > 0.0) && (currentLoan.Number_of_exempt_from_repayment > 0))
                {
                    calculateNewLoanWithExemptionPeriods();
                }
                else
                {
                    // The term is derived only when the loan has no repayment count yet; an
                    // existing count is kept and the year and month fields are not read.
                    if (currentLoan.Number_of_repayments < 1)
                    {
                        // ii holds years and jj months; both start at 0, so an empty field adds
                        // nothing to the term.
                        int ii = 0;
                        int jj = 0;
                        string tempString = string.Empty;

                        tempString = textBox_Year_Repayment.Text.ToString();
                        if (tempString == "")
                        {
                            // For an empty year field ii stays 0 and currentLoan.no is set to 0.
                            // Only the exact empty string counts here, unlike the month field
                            // below, which also accepts a single space.
                            currentLoan.no = 0;
                        }
                        else
                        {
                            tempString = tempString.Replace(" ", "");
                            // Spaces are removed first, so "1 0" parses as 10. Any other non-digit
                            // makes int.Parse throw; the catch logs it and the calculation below
                            // is skipped.
                            ii = int.Parse(tempString);
                        }
                        tempString = textBox_Months_Repayment.Text.ToString();
                        if ((tempString == "") || (tempString == " "))
                        {
                            currentLoan.no = 0;
                        }
                        else
                        {
                            tempString = tempString.Replace(" ", "");
                            jj = int.Parse(tempString);
                        }


                        // Instalments per year times years plus loose months, e.g. 12 × 5 + 6 =
                        // 66; the same 66 becomes Number_of_repayments, so a second click no
                        // longer enters this block.
                        currentLoan.Number_of_Instalments = currentLoan.Number_of_Instalments_each_year * ii;
                        currentLoan.Number_of_Instalments = currentLoan.Number_of_Instalments + jj;
                        currentLoan.Number_of_repayments = currentLoan.Number_of_Instalments;
                    }

                    // Parsed with the culture, so the group separators of an opened loan's "N0"
                    // instalment pass. An empty field is not parsed, and the calculation then
                    // reports the missing amounts.
                    if ((textBox_Instalment_on_loan.Text.ToString() != string.Empty) && (double.Parse(textBox_Instalment_on_loan.Text.ToString()) > 0) && (currentLoan.Number_of_repayments > 0))
                    {
                        textBox_Current_Balance.Text = string.Empty;
                    }

                    // Runs whether or not the instalment condition above held; that condition only
                    // decides whether the balance is cleared again.
                    button_Calculate_Click(sender, e);

                    resetButtonColors();
                }
            }
            catch (Exception Exc)
            {
                // The logged name is buttonCalculateLoanAmount_Click(), not this method's name, so
                // log entries from here carry that string.
                Log.applogg(4, programName, "buttonCalculateLoanAmount_Click()", Exc.Message.ToString());
            }
        }

        /// <summary>
        /// Toggles the details view by window height alone: 372 when hidden, 925 when shown, with
        /// ShowLoanDetailsCanvas recording which state the next click switches from. The button
        /// text and tooltip come from the language arrays at index 406 (show) or 430 (hide) when a
        /// language file was found, otherwise from the built-in Norwegian texts.
        /// </summary>
        private void ButtonLoanDetailsCanvasShowOrCollapse(object sender, RoutedEventArgs e)
        {
            try                                                                                                     // 00205
            {
                if (this.ShowLoanDetailsCanvas)
                {
                    this.ShowLoanDetailsCanvas = false;
                    // Resizes Application.Current.MainWindow, so the height applies to the
                    // application's main window.
                    Application.Current.MainWindow.Height = 372;
                    if (TallaTiaParameters.languageFound)
                    {
                        button_showDetails.Content = TallaTiaParameters.LongTextArray[406].ToString();
                        button_showDetails.ToolTip = TallaTiaParameters.ToolTipTextArray[406].ToString();
                    }
                    else
                    {
                        button_showDetails.Content = "Vis alle detaljene";
                        button_showDetails.ToolTip = "Vis alle detaljene";
                    }
                }
                else
                {
                    this.ShowLoanDetailsCanvas = true;
                    Application.Current.MainWindow.Height = 925;
                    if (TallaTiaParameters.languageFound)
                    {
                        button_showDetails.Content = TallaTiaParameters.LongTextArray[430].ToString();
                        button_showDetails.ToolTip = TallaTiaParameters.ToolTipTextArray[430].ToString();
                    }
                    else
                    {
                        button_showDetails.Content = "Skjul alle detaljene";
                        button_showDetails.ToolTip = "Skjul alle detaljene";
                    }
                }

            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "ButtonLoanDetailsCanvasShowOrCollapse()", Exc.Message.ToString());
                statBarText.Text = Exc.Message;
            }
        }
        /// <summary>
        /// Starts over in one of two ways: a loan opened from a file is reloaded from that file,
        /// while a new loan gets the product defaults, cleared flags, hidden change buttons and
        /// status "NEW". Both paths end by clearing the interest-change fields and the info text.
        /// </summary>
        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            try                                                                                                     // 00206
            {
                // Set before the branch so both the reload and the defaults path see it.
                currentLoan.switchSetFirstDueDate = true;
                if (currentLoan.loanFileLoaded)
                {

                    // The typed change fields are emptied before loadLoanFromFile fills the form
                    // again.
                    nullify_InterstAndInstalmentChanges();
                    nullify_InterstChanges();
                    loadLoanFromFile();
                }
                else
                {
                    setProductDefaults();
                    firstCalculationDone = false;
                    calculateWithNewInterestRate = false;
                    button_ClearInterestChanges.Visibility = Visibility.Hidden;
                    buttonRecalculateRepaymentPlan.Visibility = Visibility.Hidden;
                    button_StartCalculationFromChangesLine.Visibility = Visibility.Hidden;
                    button_ClearChanges.Visibility = Visibility.Hidden;
                    textBox_recalculated_instalment_on_existing_loan.Text = string.Empty;
                    textBox_date_for_new_interest_rate_on_existing_loan.Text = string.Empty;
                    currentLoan.LoanExists_or_New = "NEW";
                    currentLoan.Status_if_loan_is_running = "";
                    nullify_InterstAndInstalmentChanges();
                    nullify_InterstChanges();
                }

                // Passing null for sender and args works because button_ClearInterestChanges_Click
                // reads neither.
                button_ClearInterestChanges_Click(null, null);
                textBox_Info.Text = string.Empty;
            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "ResetAllButton_Click()", Exc.Message.ToString());
                statBarText.Text = Exc.Message;
            }
        }

        /// <summary>
        /// Empties only the rate-change inputs and the status combo and hides the recalculate
        /// button; unlike button_ClearInterestChanges_Click it leaves currentLoan's fields and the
        /// flag calculateWithNewInterestRate as they are.
        /// </summary>
        private void nullify_InterstChanges()
        {
            try                                                                                                           // 00207
            {
                textBox_New_Interest_Rate_From.Text = string.Empty;
                textBox_New_Nominal_Interest_Rate.Text = string.Empty;
                comboBox_Status_if_loan_is_running.Text = string.Empty;
                buttonRecalculateRepaymentPlan.Visibility = Visibility.Hidden;
            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "nullify_InterstChanges()", Exc.Message.ToString());
                statBarText.Text = Exc.Message;
            }
        }

        private void xxxxxxxxxxxxxxx_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets all five calculation-related buttons back to the neutral grey, including the
        /// general calculate, recalculate and clear-interest buttons that resetButtonColors leaves
        /// alone.
        /// </summary>
        private void setButtonPropertyAfterCalculatuon()
        {
            try                                                                                                           // 00208
            {
                BrushConverter bc = new BrushConverter();
                this.buttonCaclulateNewInstallment.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
                this.button_LoanAmount.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
                this.buttonCalculateGeneral.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
                this.buttonRecalculateRepaymentPlan.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
                this.button_ClearInterestChanges.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "setButtonPropertyAfterCalculatuon()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Runs no calculation; it only marks the general calculate button green-yellow as a cue to
        /// the user.
        /// </summary>
        private void initiateCalculation()
        {
            try                                                                                                           // 00209
            {
                this.buttonCalculateGeneral.Background = Brushes.YellowGreen;
            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "initiateCalculation()", Exc.Message.ToString());
            }
        }

        /// <summary>
        /// A fee edited after the first calculation marks both calculate buttons and the general
        /// one; before the first calculation nothing changes.
        /// </summary>
        private void textBox_Arrangement_Fee_LostFocus(object sender, RoutedEventArgs e)
        {

            try                                  // 00210
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }

            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_Arrangement_Fee_LostFocus()", exc.Message.ToString());
            }
        }

        private void textBox_Current_Balance_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the other lost-focus handlers this one tests currentLoan.calculation_done rather
        /// than firstCalculationDone, and marks only the new-instalment button plus the general
        /// one.
        /// </summary>
        private void textBox_Current_Balance_LostFocus(object sender, RoutedEventArgs e) // 201
        {
            try
            {
                if (!currentLoan.calculation_done)
                {
                    BrushConverter bc = new BrushConverter();
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_Current_Balance_LostFocus()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the trimmed input re-formatted as a double when the whole string parses;
        /// otherwise it drops every character that is not a single digit, the loan's decimal point
        /// or its number separator, and beeps once per dropped character. The shared field
        /// stringModified tells the caller whether anything was dropped, and null is returned if an
        /// exception is caught.
        /// </summary>
        private string VerifyStringNumeric(string inputString)
        {
            try                                                                                                           // 00211
            {
                string outString = string.Empty;
                string inputString2 = string.Empty;
                string[] ar;
                string temp = string.Empty; ;

                inputString2 = inputString.Trim();
                outString = inputString.Trim();

                // Reset on each call, so callers must read it right after this call. A string that
                // parses whole leaves it false even when the re-formatted text differs, e.g. "5.0"
                // with '.' as decimal point returns "5" unflagged, and the caller then keeps the
                // text as typed.
                stringModified = false;


                double kk;
                if (double.TryParse(inputString2, out kk))
                {
                    outString = kk.ToString();
                }
                else
                {
                    ar = new string[inputString2.Length];
                    string onlyString = string.Empty;

                    char[] tegnene = inputString2.ToCharArray();
                    int teller = 0;
                    int offsetTeller = 0;
                    foreach (char tk in tegnene)
                    {
                        onlyString = tk.ToString();

                        // A single character passes TryParse only when it is a digit; letters,
                        // spaces and other signs fail unless they equal the decimal point or
                        // separator.
                        if (!(double.TryParse(onlyString, out kk))
                             && (onlyString != currentLoan.currentDecimalPoint)
                            && (onlyString != currentLoan.currentNumberSeparator))
                        {
                            SystemSounds.Hand.Play();
                            stringModified = true;
                            // Each removal shifts the later characters one place left, so
                            // offsetTeller counts removals to map the position back. For "1a2b":
                            // 'a' at 1 with offset 0 gives "12b"; 'b' at 3 with offset 1 removes
                            // index 2, giving "12".
                            outString = outString.Remove(teller - offsetTeller, 1);
                            offsetTeller = offsetTeller + 1;
                        }

                        teller = teller + 1;
                    }
                }

                return outString;
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "verifyStringNumeric()", exc.Message.ToString());
                return null;
            }
        }

        private void dateTimePicker_New_Interest_Rate_From_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) // 201
        {

            try
            {
                // Copies the picker's displayed text, so the text box holds the date in the
                // picker's display format.
                this.textBox_New_Interest_Rate_From.Text = this.dateTimePicker_New_Interest_Rate_From.Text.ToString();
                // A rate typed before its date is taken up now, as typing it after the date does.
                if (this.textBox_New_Nominal_Interest_Rate.Text.CompareTo("") != 0)
                {
                    textBox_New_Nominal_Interest_Rate_TextChanged(null, null);
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "dateTimePicker_New_Interest_Rate_From_SelectedDateChanged()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Clears the rate-change inputs and their computed results on screen and in currentLoan,
        /// drops the existing-loan link and sets the loan back to "NEW". It also hides both change
        /// buttons and turns calculateWithNewInterestRate off.
        /// </summary>
        private void button_ClearInterestChanges_Click(object sender, RoutedEventArgs e)                // 202
        {
            try
            {
                textBox_New_Interest_Rate_From.Text = string.Empty;
                textBox_New_Nominal_Interest_Rate.Text = string.Empty;
                comboBox_Status_if_loan_is_running.Text = string.Empty;
                textBox_recalculated_instalment_on_existing_loan.Text = string.Empty;
                textBox_date_for_new_interest_rate_on_existing_loan.Text = string.Empty;
                currentLoan.out_date_for_new_interest_rate_on_existing_loan = "";
                currentLoan.Future_change_instalment_change_amount = 0.0;

                // The yellow is followed at the end by setButtonPropertyAfterCalculatuon, which
                // sets this button's background back to grey.
                button_ClearInterestChanges.Background = System.Windows.Media.Brushes.Yellow;
                buttonRecalculateRepaymentPlan.Visibility = Visibility.Hidden;
                button_ClearInterestChanges.Visibility = Visibility.Hidden;
                calculateWithNewInterestRate = false;

                currentLoan.newLoanAsExisting = string.Empty;
                currentLoan.LoanExists_or_New = "NEW";
                setButtonPropertyAfterCalculatuon();
                // Cleared last; if this changes the picker's selected date, its
                // SelectedDateChanged handler copies the now empty text into
                // textBox_New_Interest_Rate_From, which is already blank.
                dateTimePicker_New_Interest_Rate_From.Text = string.Empty;
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "button_ClearInterestChanges_Click()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Clears the future-change inputs (date, rate, instalment) and zeroes or blanks both the
        /// input and the out_ copies of those values on currentLoan, then hides the clear and
        /// start-from-change buttons. It is also called from the free-periods handler when exempt
        /// periods are entered.
        /// </summary>
        private void button_ClearChanges_Click(object sender, RoutedEventArgs e)                        // 203
        {
            try
            {
                textBox_New_Instalment_Date.Text = string.Empty;
                textBox_new_nominal_interest_rate_for_existing_loan.Text = string.Empty;
                textBox_Future_change_new_instalment.Text = string.Empty;
                button_ClearChanges.Visibility = Visibility.Hidden;

                currentLoan.Future_change_instalment_change_amount = 0.0;
                textBox_recalculated_instalment_on_existing_loan.Text = string.Empty;
                textBox_date_for_new_interest_rate_on_existing_loan.Text = string.Empty;
                currentLoan.out_Future_change_new_interest_rate_from_date = string.Empty;
                currentLoan.out_Future_change_new_instalment = 0.0;
                currentLoan.out_Future_change_new_instalment = 0.0;

                currentLoan.Future_change_new_instalment = 0.0;
                currentLoan.out_Future_change_instalment_change_amount = 0.0;
                button_StartCalculationFromChangesLine.Visibility = Visibility.Hidden;
                currentLoan.date_for_new_interest_rate_on_existing_loan = string.Empty;
                currentLoan.out_date_for_new_interest_rate_on_existing_loan = string.Empty;
                currentLoan.newLoanAsExisting = string.Empty;
                
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "button_ClearChanges_Click()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// After the first calculation a positive number of free periods replaces the instalment:
        /// the instalment is blanked and zeroed, any future change is cleared, and the count is
        /// stored on the loan. The buttons are marked even before the first calculation, since that
        /// step sits outside the check.
        /// </summary>
        private void textBox_InstalmenmtFreePeriods_LostFocus(object sender, RoutedEventArgs e)      // 204
        {
            try
            {
                if (firstCalculationDone)
                {
                    int freePeriodsInteger = 0;
                    if (textBox_InstalmenmtFreePeriods.Text.CompareTo(string.Empty) != 0)
                    {
                        try
                        {
                            freePeriodsInteger = int.Parse(textBox_InstalmenmtFreePeriods.Text.ToString());
                        }
                        catch
                        {
                            // Text that is not an integer beeps, empties the field and counts as
                            // zero.
                            freePeriodsInteger = 0;
                            SystemSounds.Hand.Play();
                            textBox_InstalmenmtFreePeriods.Text = string.Empty;
                        }
                    }

                    // Zero or a negative count leaves Number_of_exempt_from_repayment as it was,
                    // e.g. an earlier 3 stays 3 when "0" is typed.
                    if (freePeriodsInteger > 0)
                    {
                        textBox_Instalment_on_loan.Text = "";
                        currentLoan.Instalment_on_loan = 0.0;
                        textBox_New_Instalment_Date.Text = "";
                        currentLoan.Future_change_obsDate = "";
                        currentLoan.Future_change_instalment_change_amount = 0.0;
                        currentLoan.Number_of_exempt_from_repayment = freePeriodsInteger;
                        button_ClearChanges_Click(sender, e);
                    }
                }

                this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                initiateCalculation();
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_InstalmenmtFreePeriods_LostFocus()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Strips invalid characters from the new rate, writing the cleaned text back only when
        /// something was dropped. It then stores the change date and, if a date is set, shows the
        /// change buttons, defaults the new instalment and stores the parsed rate. The inner try
        /// lets the date still be recorded when the cleanup fails.
        /// </summary>
        private void textBox_new_nominal_interest_rate_for_existing_loan_LostFocus(object sender, RoutedEventArgs e)        // 205
        {
            try
            {
                try
                {
                    string modStr = VerifyStringNumeric(this.textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                    if (stringModified)
                    {
                        this.textBox_new_nominal_interest_rate_for_existing_loan.Text = modStr.ToString();
                    }
                }
                catch (Exception exc)
                {
                    Log.applogg(4, programName, "textBox_new_nominal_interest_rate_for_existing_loan_LostFocus()", exc.Message.ToString());
                    statBarText.Text = exc.Message;
                }

                // Stored even when empty, so blanking the date field also blanks the loan's change
                // date.
                currentLoan.Future_change_new_interest_rate_from_date = this.textBox_New_Instalment_Date.Text.ToString();
                if (this.textBox_New_Instalment_Date.Text.CompareTo(string.Empty) != 0)
                {
                    this.button_ClearChanges.Visibility = Visibility.Visible;
                    this.button_StartCalculationFromChangesLine.Visibility = Visibility.Visible;
                    if (this.textBox_Future_change_new_instalment.Text.CompareTo( string.Empty) == 0)
                    {
                        // Only filled when empty, so an instalment the user typed for the change
                        // is kept.
                        this.textBox_Future_change_new_instalment.Text = this.textBox_Instalment_on_loan.Text.ToString();
                    }
                    // double.Parse throws on an empty or non-numeric rate field. The outer catch
                    // then logs it, after the two buttons above have already been made visible.
                    currentLoan.new_nominal_interest_rate_for_existing_loan = double.Parse(this.textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                }


            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_new_nominal_interest_rate_for_existing_loan_LostFocus()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }


        }

        /// <summary>
        /// Marks only the new-instalment button and the general button, not button_LoanAmount as
        /// the other selection handlers do.
        /// </summary>
        private void comboBox_InterestRateMethod_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try                                                                         // 206
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_InterestRateMethod_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }

        }

        /// <summary>
        /// Maps the selected text to a pair of codes by position in LoanTypesText: 0 gives "A"/"E",
        /// 1 "A"/"F", 2 "S"/"E", 3 "S"/"F", and anything else falls back to "A"/"E". The "S" types
        /// also force the validation method to its first entry. Before the first calculation the
        /// selection is not mapped here at all.
        /// </summary>
        private void comboBox_Loan_Type_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)       // 207
        {
            try
            {
                if (firstCalculationDone)
                {
                    string selectionString = "";
                    // Compares the item's ToString with the texts, so the combo items must be
                    // those strings; a null SelectedItem throws and is caught below.
                    selectionString = comboBox_Loan_Type.SelectedItem.ToString();
                    if (selectionString.CompareTo(TallaTiaParameters.LoanTypesText[0].ToString()) == 0)
                    {
                        currentLoan.LoanType = "A";
                        currentLoan.Payment_in_arrears_or_Prepay = "E";
                    }
                    else if (selectionString.CompareTo(TallaTiaParameters.LoanTypesText[1].ToString()) == 0)
                    {
                        currentLoan.LoanType = "A";
                        currentLoan.Payment_in_arrears_or_Prepay = "F";
                    }
                    else if (selectionString.CompareTo(TallaTiaParameters.LoanTypesText[2].ToString()) == 0)
                    {
                        currentLoan.LoanType = "S";
                        currentLoan.Payment_in_arrears_or_Prepay = "E";
                        // If the index actually changes,
                        // comboBox_ValidationMethod_SelectionChanged fires and, with
                        // firstCalculationDone true, marks the buttons as well.
                        comboBox_ValidationMethod.SelectedIndex = 0;
                    }
                    else if (selectionString.CompareTo(TallaTiaParameters.LoanTypesText[3].ToString()) == 0)
                    {
                        currentLoan.LoanType = "S";
                        currentLoan.Payment_in_arrears_or_Prepay = "F";
                        comboBox_ValidationMethod.SelectedIndex = 0;
                    }
                    else
                    {
                        currentLoan.LoanType = "A";
                        currentLoan.Payment_in_arrears_or_Prepay = "E";
                    }
                    initiateCalculation();
                    setReadyToRecalculate();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_Loan_Type_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Like the other selection handlers: only marks the calculate buttons once a first
        /// calculation exists.
        /// </summary>
        private void combobox_avr_rte_ved_cap_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try                                                                     // 208
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "combobox_avr_rte_ved_cap_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Same marking as the handler above, for this combo's selection.
        /// </summary>
        private void Combobox_avr_rte_dagl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try                                                                                 // 209
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "Combobox_avr_rte_dagl_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Same marking for the last-instalment percentage combo.
        /// </summary>
        private void comboBox_persent_last_instalment_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try                                                                                     // 210
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_persent_last_instalment_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Besides marking the buttons, it blanks the instalment. The next
        /// buttonCaclulateNewInstallment_Click then finds it empty, skips the branches that need an
        /// instalment and calls button_Calculate_Click from the final branch.
        /// </summary>
        private void textBox_Months_Repayment_LostFocus(object sender, RoutedEventArgs e)                 // 211
        {
            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    textBox_Instalment_on_loan.Text = "";
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_Months_Repayment_LostFocus()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Same marking after the first calculation when the instalment fee field loses focus.
        /// </summary>
        private void textBox_Instalment_Fee_LostFocus(object sender, RoutedEventArgs e)             // 212
        {

            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }

            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "textBox_Instalment_Fee_LostFocus()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// Ignored until isApplicationLoaded is set. "DEFAULT" in any letter case turns language
        /// texts off; any other name is looked up in LanguagesTable, whose row position becomes
        /// LanguagesIndex, and its texts are loaded with getAppText before Startup rebuilds the
        /// window. The user language code is set to an empty string in both cases.
        /// </summary>
        private void comboBoxSelectLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)    // 213
        {
            try
            {
                if (isApplicationLoaded)
                {
                    isLanguageChanged = true;
                    isLanguageTextLoaded = false;
                    string languageSelected = comboBoxSelectLanguage.SelectedItem.ToString();
                    string currentAsDevicePointCode = string.Empty;
                    string currentAsTreeLetterCode = "";
                    int tabNoCount = 0;
                    // Cleared before Startup, so the gated handlers treat the form as not
                    // calculated from here on.
                    firstCalculationDone = false;

                    if (languageSelected.ToUpper().ToString() == "DEFAULT")
                    {
                        TallaTiaParameters.languageFound = false;
                        TallaTiaParameters.LanguagesIndex = 0;
                        TallaTiaParameters.currentApplicationTextFile = "";
                        TallaTiaParameters.currentUserLanguageCode = currentAsDevicePointCode;
                        TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode = "";
                        isParametersChanged = true;
                        Startup();
                    }
                    else
                    {
                        // The loop does not stop at a match, so if two rows carry the same name,
                        // each runs getAppText and Startup and the last one's settings remain.
                        foreach (DataRow rw in TallaTiaParameters.LanguagesTable.Rows)
                        {
                            if (rw["languages_language"].ToString() == languageSelected)
                            {
                                TallaTiaParameters.languageFound = true;
                                TallaTiaParameters.LanguagesIndex = tabNoCount;
                                TallaTiaParameters.currentApplicationTextFile = rw["languages_textFile"].ToString();
                                TallaTiaParameters.currentUserLanguageCode = currentAsDevicePointCode;
                                TallaTiaParameters.WindowsTreeLettersLanguageName = rw["languages_ThreeLettersCode"].ToString();
                                TallaTiaParameters.getAppText();
                                TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode = TallaTiaParameters.WindowsTreeLettersLanguageName.ToString();
                                TallaTiaParameters.currentParameters.currentLanguage = rw["languages_language"].ToString();
                                isParametersChanged = true;
                                Startup();
                            }
                            tabNoCount++;
                        }
                    }
                }

                // Runs even when the application is not loaded yet: the picker is blanked and its
                // Loaded handler is called by hand to set it up again.
                dateTimePicker_New_Interest_Rate_From.Text = string.Empty;
                dateTimePicker_New_Interest_Rate_From_Loaded(dateTimePicker_New_Interest_Rate_From, null);
                // Clears any cursor override, such as the wait cursor set by Open_Products_Click,
                // so the default cursor shows again.
                Mouse.OverrideCursor = null;
                isLanguageChanged = false;
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBoxSelectLanguage_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        private void comboBox_ValidationMethod_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                // The logged name says LostFocus although this is the selection-changed handler.
                Log.applogg(4, programName, "comboBox_ValidationMethod_LostFocus()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        private void comboBox_Number_of_capitalization_each_year_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_Number_of_capitalization_each_year_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        private void comboBox_Repayment_Each_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_Repayment_Each_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        private void comboBox_StartFee_To_Be_added_or_Subtracted_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (firstCalculationDone)
                {
                    this.buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    this.button_LoanAmount.Background = Brushes.YellowGreen;
                    initiateCalculation();
                }
            }
            catch (Exception exc)
            {
                Log.applogg(4, programName, "comboBox_StartFee_To_Be_added_or_Subtracted_SelectionChanged()", exc.Message.ToString());
                statBarText.Text = exc.Message;
            }
        }

        /// <summary>
        /// While a sub-window is flagged open, a click only clears that flag and returns, so the
        /// application shuts down on the next click.
        /// </summary>
        protected void FileExit_Click(object sender, RoutedEventArgs args)      // 214
        {
            if (isSubWindowOpened)
            {
                isSubWindowOpened = false;
                return;
            }

            Application.Current.Shutdown();
        }

        protected void ToolsSpellingHints_Click(object sender, RoutedEventArgs args)  // 215
        {
            string StrText = String.Empty;
        }

        protected void MouseEnterExitArea(object sender, RoutedEventArgs args)     // 216
        {
        }

        protected void MouseEnterToolsHintsArea(object sender, RoutedEventArgs args)  // 217
        {
        }

        protected void MouseLeaveArea(object sender, RoutedEventArgs args)            // 218
        {
        }

        /// <summary>
        /// Binds the window-level Help command (F1 in WPF's default gestures) to CanHelpExecute and
        /// HelpExecuted; each call adds one more binding to CommandBindings.
        /// </summary>
        private void SetF1CommandBinding()            // 219
        {
            CommandBinding openBinding = new CommandBinding(ApplicationCommands.Help);
            openBinding.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            openBinding.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            this.CommandBindings.Add(openBinding);
        }

        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)   // 220
        {
            // Help is always available, so F1 is never disabled.
            e.CanExecute = true;
        }

        void HelpExecuted(object sender, ExecutedRoutedEventArgs e)               // 221
        {
            // Shows a Yes/No box and ignores which button was pressed.
            System.Windows.MessageBox.Show("type something!", "Help!", System.Windows.MessageBoxButton.YesNo);
        }

        /// <summary>
        /// After the first calculation, writes the result text to a new temporary file and hands
        /// its path to Process.Start. Only a Win32Exception with the single error code tested here
        /// shows a message; other Win32Exceptions pass silently, and any other exception is shown
        /// in a message box.
        /// </summary>
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)     // 222
        {
            try
            {
                if (firstCalculationDone)
                {
                    // GetTempFileName creates an empty file with a unique name; WriteAllText then
                    // overwrites it with the results.
                    var tempFilePath = Path.GetTempFileName();
                    File.WriteAllText(tempFilePath, textBox_calculatedLoanData.Text.ToString());

                    string file = tempFilePath;
                    try
                    {
                        Process.Start(file);
                    }
                    catch (System.ComponentModel.Win32Exception noAppException)
                    {
                        if (noAppException.ErrorCode == -2147467259)
                            MessageBox.Show(noAppException.Message);
                    }
                    catch (Exception otherException)
                    {
                        MessageBox.Show(otherException.Message);
                    }
                }
            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "buttonViewResult_Click()", Exc.Message.ToString());
                statBarText.Text = Exc.Message;
            }
        }

        private void MouseLeaveArea(object sender, System.Windows.Input.MouseEventArgs e)  // 223
        {
        }

        /// <summary>
        /// Opens the product editor modally and, only if it reports changed content, reloads the
        /// product list and the products combo with a wait cursor.
        /// </summary>
        private void Open_Products_Click(object sender, RoutedEventArgs e)                 // 224
        {
            try
            {
                AppProducts appProducts = new AppProducts();
                appProducts.ShowDialog();
                if (TallaTiaProducts.ProductContentChanged)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Emptied first so getProducts refills the list instead of adding to the old
                    // entries.
                    TallaTiaProducts.AllLoanProductsList.Clear();
                    TallaTiaProducts.getProducts();
                    initializeComboboxProducts();
                    // Reset so the next dialog close reloads only if something changes again.
                    TallaTiaProducts.ProductContentChanged = false;
                }
            }
            catch (Exception Exc)
            {
                Log.applogg(4, programName, "Open_Products_Click()", Exc.Message.ToString());
            }
        }
    }
}
