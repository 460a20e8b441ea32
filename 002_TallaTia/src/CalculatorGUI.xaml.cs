/*
 * Fills a WPF loan calculator form from a loan object and reruns the calculation on request.
 * Loaded or returned values sit in currentLoan's out_ fields. The loaders copy them into the plain
 * working fields and into the controls, turning codes into combo texts from the TallaTiaParameters
 * tables. Stored dates are eight-character strings that are split 2+2+4, joined with a date
 * separator and parsed in the current culture. button_Calculate_Click runs the calculation in a
 * fixed order and then calls resetInputTemplate, which rewrites the form from the returned out_
 * values. Failures are logged through Log.applogg at level 4.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace TallaTia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies each loaded out_ value into currentLoan's working field and shows it in its
        /// control. Amounts are formatted with group separators, codes become combo texts and
        /// stored dates become picker dates. The copying runs top to bottom inside a single try, so
        /// the first exception ends it. Fields and controls set before that point keep their new
        /// values, and the rest keep their old ones.
        /// </summary>
        private void putValuesFromFileToWindowForExistingLoan()
        {
            try
            {
                // Stored dates are rebuilt as part1 + sd + part2 + sd + part3 and read by
                // DateTime.Parse under the current culture. The order of the first two parts must
                // therefore match the culture's date order.
                string sd = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                // The balance goes through ToString and double.Parse, both in the current culture,
                // so it round-trips to a double that can take a numeric format string.
                string LoanString = currentLoan.out_Current_Balance.ToString();
                double i = double.Parse(LoanString);
                currentLoan.LoanExists_or_New = currentLoan.out_LoanExists_or_New;
                // Group separators, and the decimals of an amount that has them: 1234567 shows as
                // "1 234 567" and 150000,5 as "150 000,5" in nb-NO.
                textBox_Current_Balance.Text = i.ToString("#,##0.##");
                textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.out_new_nominal_interest_rate_for_existing_loan.ToString();
                textBox_recalculated_instalment_on_existing_loan.Text = currentLoan.out_recalculated_instalment_on_existing_loan.ToString();
                textBox_Nominel_Interest_Rate.Text = currentLoan.out_nominal_interest.ToString();
                currentLoan.Balance_according_plan = currentLoan.out_Balance_according_plan;
                currentLoan.Disburse_balance = currentLoan.out_Disburse_balance;
                currentLoan.Instalment_on_loan = currentLoan.out_Instalment_on_loan;
                LoanString = currentLoan.Instalment_on_loan.ToString();
                i = double.Parse(LoanString);
                // "N0" rounds to whole units, so 1234,56 shows as "1 235" in nb-NO. The fee boxes
                // below use "#,##0.##", which keeps up to two decimals.
                textBox_Instalment_on_loan.Text = i.ToString("N0");
                currentLoan.Arrangement_fee = currentLoan.out_Arrangement_fee;
                LoanString = currentLoan.Arrangement_fee.ToString();
                i = double.Parse(LoanString);
                textBox_Arrangement_Fee.Text = i.ToString("#,##0.##");
                currentLoan.Instalment_Fee = currentLoan.out_Instalment_Fee;
                LoanString = currentLoan.Instalment_Fee.ToString();
                i = double.Parse(LoanString);
                textBox_Instalment_Fee.Text = i.ToString("#,##0.##");
                currentLoan.date_for_disbursement = currentLoan.out_date_for_disbursement;
                // The first two, next two and last four characters of the stored string are used.
                // A string shorter than eight characters throws ArgumentOutOfRangeException, and
                // the remaining fields are then skipped.
                DateTime d11 = DateTime.Parse(currentLoan.out_date_for_disbursement.Substring(0, 2).ToString() + sd + currentLoan.out_date_for_disbursement.Substring(2, 2).ToString() + sd + currentLoan.out_date_for_disbursement.Substring(4, 4).ToString());
                dateTimePicker_Disbursement_date.SelectedDate = d11;
                d11 = DateTime.Parse(currentLoan.out_date_next_due_date.Substring(0, 2).ToString() + sd + currentLoan.out_date_next_due_date.Substring(2, 2).ToString() + sd + currentLoan.out_date_next_due_date.Substring(4, 4).ToString());
                dateTimePicker_First_duedate.SelectedDate = d11;
                currentLoan.LoanExists_or_New = currentLoan.out_LoanExists_or_New;
                currentLoan.newLoanAsExisting = currentLoan.out_newLoanAsExisting;
                currentLoan.LoanType = currentLoan.out_LoanType;
                currentLoan.Payment_in_arrears_or_Prepay = currentLoan.out_Payment_in_arrears_or_Prepay;
                // The two codes pick one of four texts: A or S with E or F gives indices 0 to 3.
                // Any other pair, including lower-case codes, clears the combo.
                if (currentLoan.LoanType == "A" && currentLoan.Payment_in_arrears_or_Prepay == "E") comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[0].ToString();
                else if (currentLoan.LoanType == "A" && currentLoan.Payment_in_arrears_or_Prepay == "F") comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[1].ToString();
                else if (currentLoan.LoanType == "S" && currentLoan.Payment_in_arrears_or_Prepay == "E") comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[2].ToString();
                else if (currentLoan.LoanType == "S" && currentLoan.Payment_in_arrears_or_Prepay == "F") comboBox_Loan_Type.Text = TallaTiaParameters.LoanTypesText[3].ToString();
                else comboBox_Loan_Type.Text = "";
                currentLoan.StartFee_To_Be_added_or_Subtracted = currentLoan.out_StartFee_To_Be_added_or_Subtracted;
                // Only the exact upper-case codes match. Anything else leaves the combo blank.
                if (currentLoan.StartFee_To_Be_added_or_Subtracted == "ADD") comboBox_StartFee_To_Be_added_or_Subtracted.Text = TallaTiaParameters.StartFeeCanBeeText[0].ToString(); // legges til
                else if (currentLoan.StartFee_To_Be_added_or_Subtracted == "SUBTRACT") comboBox_StartFee_To_Be_added_or_Subtracted.Text = TallaTiaParameters.StartFeeCanBeeText[1].ToString(); // trekkes fra
                else comboBox_StartFee_To_Be_added_or_Subtracted.Text = "";
                currentLoan.InterestRateMethode = currentLoan.out_InterestRateMethode;
                LoanString = currentLoan.out_InterestRateMethode.ToString();
                // The stored method is used directly as the combo index. A non-numeric value
                // throws FormatException here, and an out-of-range number also throws.
                // button_Calculate_Click stores this field through
                // convertInterestRateMethodFormCalculation before the form is refreshed.
                comboBox_InterestRateMethod.SelectedIndex = int.Parse(LoanString.ToString());
                currentLoan.Number_of_days_between_Instalments = currentLoan.out_Number_of_days_between_Instalments;
                currentLoan.Number_of_Instalments_each_year = currentLoan.out_Number_of_Instalments_each_year;
                // Only 30, 90, 180 or 360 days between instalments map to the four
                // payment-frequency texts. Any other spacing blanks the combo.
                if (currentLoan.Number_of_days_between_Instalments == 30) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[0].ToString();
                else if (currentLoan.Number_of_days_between_Instalments == 90) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[1].ToString();
                else if (currentLoan.Number_of_days_between_Instalments == 180) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[2].ToString();
                else if (currentLoan.Number_of_days_between_Instalments == 360) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[3].ToString();
                else comboBox_Repayment_Each.Text = "";
                // The loaded values decide the capitalisation, and the combo shows them, since the
                // calculation that follows the load reads the combo.
                currentLoan.Capitalization_At_Due_Date = currentLoan.out_Capitalization_At_Due_Date;
                currentLoan.Number_of_capitalization_each_year = currentLoan.out_Number_of_capitalization_each_year;
                // A serial loan before this one cut the list down to its first entry.
                if (currentLoan.LoanType != "S") setCapitalizationList();
                // Capitalisation at due date wins over the yearly count. Otherwise 12, 4, 2 or 1
                // selects entries 1 to 4. This chain has no else, so any other count leaves the
                // combo text as it was.
                if (currentLoan.Capitalization_At_Due_Date == "Y") comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                else if (currentLoan.Number_of_capitalization_each_year == 12) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString();
                else if (currentLoan.Number_of_capitalization_each_year == 4) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString();
                else if (currentLoan.Number_of_capitalization_each_year == 2) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString();
                else if (currentLoan.Number_of_capitalization_each_year == 1) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString();
                currentLoan.Number_of_exempt_from_repayment = currentLoan.out_Number_of_exempt_from_repayment;
                textBox_InstalmenmtFreePeriods.Text = currentLoan.Number_of_exempt_from_repayment.ToString();
                // With free periods the working instalment is set to 0. The instalment box set
                // earlier still shows the loaded amount.
                if (currentLoan.Number_of_exempt_from_repayment > 0) currentLoan.Instalment_on_loan = 0;
                currentLoan.date_interest_calculated_to = currentLoan.out_date_interest_calculated_to;
                currentLoan.RoundOff_Daily = currentLoan.out_RoundOff_Daily;
                currentLoan.RoundOff_at_Capitalization = currentLoan.out_RoundOff_at_Capitalization;
                currentLoan.Percent_Last_Instalment = currentLoan.out_Percent_Last_Instalment;
                Combobox_avr_rte_dagl.Text = currentLoan.RoundOff_Daily.ToString();
                combobox_avr_rte_ved_cap.Text = currentLoan.RoundOff_at_Capitalization.ToString();
                comboBox_persent_last_instalment.Text = currentLoan.Percent_Last_Instalment.ToString();
                currentLoan.ValidationMethod = currentLoan.out_ValidationMethod;
                // Validation codes "0" and "1" pick the first two texts. Any other code blanks the
                // combo.
                if (currentLoan.ValidationMethod == "0") comboBox_ValidationMethod.Text = TallaTiaParameters.ValidationMethodsText[0].ToString();
                else if (currentLoan.ValidationMethod == "1") comboBox_ValidationMethod.Text = TallaTiaParameters.ValidationMethodsText[1].ToString();
                else comboBox_ValidationMethod.Text = "";
                currentLoan.Future_change_instalment_change_amount = currentLoan.out_Future_change_instalment_change_amount;
                currentLoan.Future_change_obsDate = currentLoan.out_Future_change_obsDate;
                // The instalment-date box is written again further down with the from-date of the
                // new interest rate, and that later value is what stays.
                textBox_New_Instalment_Date.Text = currentLoan.Future_change_obsDate;
                currentLoan.Future_change_number_of_instalment_changes = currentLoan.out_Future_change_number_of_instalment_changes;
                currentLoan.Future_change_instalment_change_percent = currentLoan.out_Future_change_instalment_change_percent;
                textBox_Future_change_instalment_change_percent.Text = currentLoan.Future_change_instalment_change_percent.ToString();
                currentLoan.Future_change_new_interest_rate = currentLoan.out_Future_change_new_interest_rate;
                textBox_New_Nominal_Interest_Rate.Text = currentLoan.Future_change_new_interest_rate.ToString();
                // The rate box for an existing loan is written three times in this method. The
                // value that remains is out_new_nominal_interest_rate_for_existing_loan, set near
                // the end.
                textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.Future_change_new_interest_rate.ToString();
                currentLoan.Future_change_new_interest_rate_from_date = currentLoan.out_Future_change_new_interest_rate_from_date;
                textBox_New_Interest_Rate_From.Text = currentLoan.Future_change_new_interest_rate_from_date;
                textBox_New_Instalment_Date.Text = currentLoan.Future_change_new_interest_rate_from_date; // valuedate
                currentLoan.Future_change_new_instalment = currentLoan.out_Future_change_new_instalment;
                textBox_Future_change_new_instalment.Text = currentLoan.Future_change_new_instalment.ToString();

                // The counts are only copied here. resetInputTemplate later splits the repayment
                // count into years and remaining instalments for display.
                currentLoan.Number_of_Instalments = currentLoan.out_Number_of_Instalments;
                currentLoan.Number_of_repayments = currentLoan.out_Number_of_repayments;

                // These four controls are set last, so they show the existing-loan values no
                // matter what the future-change steps above put in them.
                textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.out_new_nominal_interest_rate_for_existing_loan.ToString();
                textBox_date_for_new_interest_rate_on_existing_loan.Text = currentLoan.out_date_for_new_interest_rate_on_existing_loan.ToString();
                textBox_recalculated_instalment_on_existing_loan.Text = currentLoan.out_recalculated_instalment_on_existing_loan.ToString();
                textBox_Nominel_Interest_Rate.Text = currentLoan.out_nominal_interest.ToString();

            }
            catch (Exception exc)
            {
                // Only the log gets the error. The status bar is not touched, so the user sees a
                // partly filled form.
                Log.applogg(4, MainWindow.programName, "putValuesFromFileToWindowForExistingLoan()", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Rewrites the input controls from the out_ values that the calculation returns. It splits
        /// the repayment count, fills in an empty balance, and shows or clears the future-change
        /// fields. For a loan with free periods and a change amount, it turns the change into an
        /// existing-loan rate change. It ends by updating the buttons, which happens only if no
        /// step before it threw.
        /// </summary>
        private void resetInputTemplate()
        {
            try
            {
                string xt = "";
                string sd = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                // The repayment count is split into whole years and leftover instalments. For 26
                // repayments at 12 a year, the result is 2 and 2.
                if (currentLoan.out_Number_of_repayments > currentLoan.out_Number_of_Instalments_each_year)
                {
                    try
                    {
                        currentLoan.no = currentLoan.out_Number_of_repayments / currentLoan.out_Number_of_Instalments_each_year;
                        currentLoan.no2 = currentLoan.out_Number_of_repayments - (currentLoan.out_Number_of_Instalments_each_year * currentLoan.no);
                        textBox_Year_Repayment.Text = currentLoan.no.ToString();
                        textBox_Months_Repayment.Text = currentLoan.no2.ToString();
                    }
                    catch
                    {
                        textBox_Year_Repayment.Text = "0";
                        textBox_Months_Repayment.Text = "0";
                    }
                }
                else
                {
                    // When the count is no larger than the yearly count, everything goes into the
                    // second box and the year box is left blank. 10 at 12 a year shows "" and
                    // "10", and 12 at 12 shows "" and "12".
                    currentLoan.no = 0;
                    currentLoan.no2 = currentLoan.out_Number_of_repayments;
                    textBox_Year_Repayment.Text = "";
                    textBox_Months_Repayment.Text = currentLoan.out_Number_of_repayments.ToString();
                }
                textBox_Instalment_on_loan.Text = currentLoan.out_Instalment_on_loan.ToString();
                // A balance the user already typed is kept. Only a blank or "0" box is filled, and
                // it gets the plain ToString form without group separators.
                if (textBox_Current_Balance.Text.CompareTo("") == 0 || textBox_Current_Balance.Text.CompareTo("0") == 0)    // Hvis hele Loanet er disbursed
                {
                    textBox_Current_Balance.Text = currentLoan.out_Current_Balance.ToString();
                }

                if (currentLoan.out_Future_change_new_interest_rate != 0)
                {
                    textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.out_Future_change_new_interest_rate.ToString();
                    xt = currentLoan.out_Future_change_obsDate.ToString();
                    xt = currentLoan.out_new_nominal_interest_rate_for_existing_loan.ToString();
                }
                // An empty or single-space observation date means there is no planned instalment
                // change. Any other value is split 2+2+4, and a value shorter than eight
                // characters throws into the outer catch.
                if (currentLoan.out_Future_change_obsDate.ToUpper().CompareTo("") != 0 && currentLoan.out_Future_change_obsDate.ToUpper().CompareTo(" ") != 0)
                {
                    xt = currentLoan.out_Future_change_obsDate.Substring(0, 2).ToString() + sd + currentLoan.out_Future_change_obsDate.Substring(2, 2).ToString() + sd + currentLoan.out_Future_change_obsDate.Substring(4, 4).ToString();
                    textBox_New_Instalment_Date.Text = xt;
                }
                // A non-empty date still has to be at least eight characters long, or the
                // Substring calls throw before the boxes are set.
                if (currentLoan.out_date_for_new_interest_rate_on_existing_loan != "")
                {
                    xt = currentLoan.out_date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + sd + currentLoan.out_date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + sd + currentLoan.out_date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();
                    textBox_date_for_new_interest_rate_on_existing_loan.Text = xt;
                    textBox_date_for_new_interest_rate_on_existing_loan.Text = currentLoan.out_date_for_new_interest_rate_on_existing_loan.ToString();
                    textBox_recalculated_instalment_on_existing_loan.Text = currentLoan.out_recalculated_instalment_on_existing_loan.ToString();
                }

                // When a new instalment date is shown, the new-instalment box takes the
                // recalculated existing-loan instalment if a new interest date is filled in.
                // Otherwise it takes the planned future instalment. Without a date the box is
                // cleared.
                if (textBox_New_Instalment_Date.Text.ToString().CompareTo("") != 0 && textBox_New_Instalment_Date.Text.ToString().CompareTo(" ") != 0)
                {
                    if (textBox_New_Interest_Rate_From.Text.CompareTo("") != 0)
                    {
                        textBox_Future_change_new_instalment.Text = currentLoan.out_recalculated_instalment_on_existing_loan.ToString();
                    }
                    else
                    {
                        textBox_Future_change_new_instalment.Text = currentLoan.out_Future_change_new_instalment.ToString();
                    }
                }
                else
                {
                    textBox_Future_change_new_instalment.Text = string.Empty;
                }
                currentLoan.Balance_according_plan = currentLoan.out_Balance_according_plan;
                currentLoan.Disburse_balance = currentLoan.out_Disburse_balance;
                // This branch runs only when the loan has free periods, an observation date and a
                // positive change amount. It turns the planned change into a change on the
                // existing loan at the current nominal rate.
                if (currentLoan.out_Number_of_exempt_from_repayment > 0 && currentLoan.out_Future_change_obsDate.CompareTo("") != 0 && currentLoan.out_Future_change_instalment_change_amount > 0)
                {
                    // Both amounts go through int.Parse of their text. A change amount of 500 on
                    // an instalment of 2000 gives 2500, while an amount with decimals throws
                    // FormatException into the outer catch.
                    int above = int.Parse(currentLoan.out_Future_change_instalment_change_amount.ToString());
                    above += int.Parse(currentLoan.out_Instalment_on_loan.ToString());
                    textBox_Future_change_new_instalment.Text = above.ToString();
                    // The change keeps the current rate and takes effect from the observation
                    // date. The same date, rate and instalment are copied into both the
                    // future-change fields and the existing-loan fields.
                    currentLoan.out_Future_change_new_interest_rate_from_date = currentLoan.out_Future_change_obsDate;
                    currentLoan.Future_change_obsDate = currentLoan.out_Future_change_obsDate;
                    currentLoan.out_Future_change_new_interest_rate = currentLoan.nominal_interest;
                    currentLoan.Future_change_new_interest_rate_from_date = currentLoan.out_Future_change_new_interest_rate_from_date;
                    currentLoan.Future_change_new_interest_rate = currentLoan.out_Future_change_new_interest_rate;
                    currentLoan.Future_change_new_instalment = above;
                    currentLoan.new_nominal_interest_rate_for_existing_loan = currentLoan.Future_change_new_interest_rate;
                    currentLoan.date_for_new_interest_rate_on_existing_loan = currentLoan.Future_change_new_interest_rate_from_date;
                    currentLoan.recalculated_instalment_on_existing_loan = currentLoan.Future_change_new_instalment;
                    // The next calculation reads the plan back from the form: the interest-only
                    // instalment, then the new instalment at the same rate from the change date.
                    // The free periods and the change amount are in those already.
                    textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.nominal_interest.ToString();
                    textBox_InstalmenmtFreePeriods.Text = string.Empty;
                    currentLoan.Future_change_instalment_change_amount = 0;
                }
                // A loan read from file starts without a pending rate change or status choice, so
                // these three controls are emptied.
                if (currentLoan.loanLoadedFromFile == true)
                {
                    textBox_New_Interest_Rate_From.Text = string.Empty;
                    textBox_New_Nominal_Interest_Rate.Text = string.Empty;
                    comboBox_Status_if_loan_is_running.Text = string.Empty;
                }
                // An existing loan with no new-rate date and no new instalment date has no pending
                // change. Its rate and new-instalment boxes are therefore emptied.
                if (currentLoan.LoanExists_or_New.CompareTo("EXISTS") == 0 && textBox_date_for_new_interest_rate_on_existing_loan.Text.CompareTo("") == 0)
                {
                    if (textBox_New_Instalment_Date.Text.CompareTo("") == 0 || textBox_New_Instalment_Date.Text.CompareTo(" ") == 0)
                    {
                        textBox_new_nominal_interest_rate_for_existing_loan.Text = string.Empty;
                        textBox_Future_change_new_instalment.Text = string.Empty;
                    }
                }
                setButtonPropertyAfterCalculatuon();
            }
            catch (Exception eq)
            {
                // Any failure is logged and also shown in the status bar. The rest of the refresh,
                // including the button update, is skipped.
                Log.applogg(4, MainWindow.programName, "resetInputTemplate()", eq.Message.ToString());
                statBarText.Text = eq.Message;
            }
        }


        private void setTopLineText()
        {
            try
            {
                bool languageFound = TallaTiaParameters.languageFound;
                if (currentLoan.LoanFileName != null)
                {
                    int n = currentLoan.LoanFileName.Length;
                    if (n > 32)
                    {
                        string s32 = @" .... " + currentLoan.LoanFileName.Substring(n - 32, 32);
                    }
                    else
                    {
                        string sn = currentLoan.LoanFileName;
                    }
                }
            }
            catch (Exception e)
            {
                Log.applogg(4, MainWindow.programName, "setTopLineText()", e.Message.ToString());
            }
        }

        /// <summary>
        /// Fills the form from the out_ values with fixed Norwegian texts for the loan type and
        /// start fee, and shows amounts in plain ToString form. This method has no try/catch, so a
        /// parse, Substring or division error is thrown to whoever called it.
        /// </summary>
        private void setLoanMenuContentFromFile()
        {
            string l = currentLoan.out_LoanProductName.ToString();
            string l1 = "";
            int i = 0;
            bool flag = false;
            while (i < TallaTiaProducts.Number_Of_Products)
            {
                i++;
            }
            i = 0;
            if (flag)
            {
                l = currentLoan.out_LoanType.ToString();
                l1 = currentLoan.out_Payment_in_arrears_or_Prepay.ToString();
                // The codes are upper-cased before comparing, so "a" and "e" are accepted here
                // too.
                if (l.ToUpper().CompareTo("A") == 0 && l1.ToUpper().CompareTo("E") == 0) comboBox_Loan_Type.Text = "Annuitet etterskudd";
                else if (l.ToUpper().CompareTo("A") == 0 && l1.ToUpper().CompareTo("F") == 0) comboBox_Loan_Type.Text = "Annuitet forskudd";
                else if (l.ToUpper().CompareTo("S") == 0 && l1.ToUpper().CompareTo("E") == 0) comboBox_Loan_Type.Text = "Serie etterskudd";
                else if (l.ToUpper().CompareTo("S") == 0 && l1.ToUpper().CompareTo("F") == 0) comboBox_Loan_Type.Text = "Serie forskudd";
                else comboBox_Loan_Type.Text = "";

                textBox_Current_Balance.Text = currentLoan.out_Current_Balance.ToString();
                textBox_Instalment_on_loan.Text = currentLoan.out_Instalment_on_loan.ToString();
                textBox_Nominel_Interest_Rate.Text = currentLoan.out_nominal_interest.ToString();
                l = currentLoan.out_LoanType.ToString();
                l1 = currentLoan.out_Payment_in_arrears_or_Prepay.ToString();
                l = currentLoan.out_Number_of_Instalments_each_year.ToString();
                // These are separate ifs with no fallback, so a spacing other than 30, 90, 180 or
                // 360 leaves the combo text unchanged.
                if (currentLoan.out_Number_of_days_between_Instalments == 30) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[0].ToString();
                if (currentLoan.out_Number_of_days_between_Instalments == 90) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[1].ToString();
                if (currentLoan.out_Number_of_days_between_Instalments == 180) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[2].ToString();
                if (currentLoan.out_Number_of_days_between_Instalments == 360) comboBox_Repayment_Each.Text = TallaTiaParameters.PaymentEvryText[3].ToString();

                int no = int.Parse(currentLoan.out_Number_of_Instalments.ToString());
                int no2 = int.Parse(currentLoan.out_Number_of_days_between_Instalments.ToString());
                // The number of instalments a year is 360 divided by the spacing. At 30 days that
                // is 12, and 26 instalments then give 2 in the year box through integer division.
                // int.Parse of r1's text works because r1 holds that whole-number quotient.
                double r1 = currentLoan.out_Number_of_Instalments / (360 / currentLoan.out_Number_of_days_between_Instalments);
                int r2 = int.Parse(r1.ToString());
                textBox_Year_Repayment.Text = r2.ToString();
                int r3 = 0;
                // DivRem gives the leftover instalments, so 26 at 12 a year puts 2 in the second
                // box. A spacing above 360 makes the divider 0 and throws DivideByZeroException.
                int DividerRepaymentsPerDay = 360 / currentLoan.out_Number_of_days_between_Instalments;
                int r4 = Math.DivRem(currentLoan.out_Number_of_Instalments, DividerRepaymentsPerDay, out r3);
                textBox_Months_Repayment.Text = r3.ToString();

                // An empty capitalisation flag is stored back as "N", so the choice below goes by
                // the yearly count.
                if (currentLoan.out_Capitalization_At_Due_Date == "") currentLoan.out_Capitalization_At_Due_Date = "N";

                // The due-date text is chosen only when the flag is "Y" and the yearly
                // capitalisation count equals the instalments per year. Otherwise 12, 4, 2 or 1
                // selects entries 1 to 4, and any other count blanks the combo.
                if (currentLoan.out_Number_of_capitalization_each_year == currentLoan.out_Number_of_Instalments_each_year && currentLoan.out_Capitalization_At_Due_Date.ToUpper().ToString().CompareTo("Y") == 0) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                else if (currentLoan.out_Number_of_capitalization_each_year == 12) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString();
                else if (currentLoan.out_Number_of_capitalization_each_year == 4) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString();
                else if (currentLoan.out_Number_of_capitalization_each_year == 2) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString();
                else if (currentLoan.out_Number_of_capitalization_each_year == 1) comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString();
                else comboBox_Number_of_capitalization_each_year.Text = "";

                textBox_Arrangement_Fee.Text = currentLoan.out_Arrangement_fee.ToString();
                l = currentLoan.out_StartFee_To_Be_added_or_Subtracted.ToString();
                // Unlike the other loader, an unknown start-fee code shows "Ingen" instead of a
                // blank.
                if (l.ToUpper().CompareTo("ADD") == 0) comboBox_StartFee_To_Be_added_or_Subtracted.Text = "Legges til";
                else if (l.ToUpper().CompareTo("SUBTRACT") == 0) comboBox_StartFee_To_Be_added_or_Subtracted.Text = "Trekkes fra";
                else comboBox_StartFee_To_Be_added_or_Subtracted.Text = "Ingen";

                comboBox_InterestRateMethod.Text = currentLoan.out_InterestRateMethode.ToString();
                textBox_Instalment_Fee.Text = currentLoan.out_Instalment_Fee.ToString();
                textBox_InstalmenmtFreePeriods.Text = currentLoan.out_Number_of_exempt_from_repayment.ToString();
                Combobox_avr_rte_dagl.Text = currentLoan.out_RoundOff_Daily.ToString();
                combobox_avr_rte_ved_cap.Text = currentLoan.out_RoundOff_at_Capitalization.ToString();
                comboBox_persent_last_instalment.Text = currentLoan.out_Percent_Last_Instalment.ToString();
                // The validation code is used as the index into the text table. A non-numeric code
                // or one beyond the table's length throws.
                comboBox_ValidationMethod.Text = TallaTiaParameters.ValidationMethodsText[int.Parse(currentLoan.out_ValidationMethod.ToString())];
                textBox_New_Instalment_Date.Text = currentLoan.out_Future_change_obsDate.ToString();
                textBox_Future_change_instalment_change_percent.Text = currentLoan.out_Future_change_instalment_change_percent.ToString();
                // The future rate and future instalment are shown only when an observation date
                // exists, and are cleared otherwise.
                if (currentLoan.out_Future_change_obsDate.CompareTo("") != 0) textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.out_Future_change_new_interest_rate.ToString();
                else textBox_new_nominal_interest_rate_for_existing_loan.Text = string.Empty;
                if (currentLoan.out_Future_change_obsDate.CompareTo("") != 0) textBox_Future_change_new_instalment.Text = currentLoan.out_Future_change_new_instalment.ToString();
                else textBox_Future_change_new_instalment.Text = string.Empty;

                if (currentLoan.out_Future_change_new_interest_rate_from_date.CompareTo("") != 0)
                {
                    l = currentLoan.out_Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();
                    textBox_New_Interest_Rate_From.Text = l.ToString();
                }
                else textBox_New_Interest_Rate_From.Text = string.Empty;
                // The new nominal rate box follows its from-date box: it is empty exactly when no
                // from-date is shown.
                if (textBox_New_Interest_Rate_From.Text.CompareTo("") == 0) textBox_New_Nominal_Interest_Rate.Text = string.Empty;
                else textBox_New_Nominal_Interest_Rate.Text = currentLoan.out_Future_change_new_interest_rate.ToString();
                // The date parts are joined with currentLoan.currentDateSeparator but parsed with
                // DateTime.Parse in the current culture, so the two have to agree.
                l = currentLoan.out_date_for_disbursement.Substring(0, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_date_for_disbursement.Substring(2, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_date_for_disbursement.Substring(4, 4).ToString();
                DateTime d33 = DateTime.Parse(l);
                dateTimePicker_Disbursement_date.SelectedDate = d33;
                l = currentLoan.out_date_next_due_date.Substring(0, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_date_next_due_date.Substring(2, 2).ToString() + currentLoan.currentDateSeparator + currentLoan.out_date_next_due_date.Substring(4, 4).ToString();
                d33 = DateTime.Parse(l);
                dateTimePicker_First_duedate.SelectedDate = d33;
            }
        }

        /// <summary>
        /// Runs one calculation and refreshes the form. Steps run in order: reset the tables and
        /// the return object, prepare the inputs, calculate, set up and read the output, convert
        /// the interest method, then refresh the inputs and show the result. An exception at any
        /// step skips all later steps.
        /// </summary>
        private void button_Calculate_Click(object sender, EventArgs e)
        {
            string l = "";
            try
            {
                statBarText.Text = "";
                setTopLineText();
                Initialize_Repayment_Tables();
                Initialize_Return_Object();
                // The repayment tables and the return object are set up before PrepareValues and
                // StartCalculation run.
                PrepareValues();                            // forbereder variabler
                writeFileForSave = false;
                StartCalculation();
                // loanCalculated is set as soon as StartCalculation returns, before the results
                // are read back.
                currentLoan.loanCalculated = true;
                initialize_Out();
                readReturnFromCalculation();
                l = currentLoan.out_InterestRateMethode.ToString();
                // The method the calculation returns is converted and stored in both the out_ and
                // the working field. putValuesFromFileToWindowForExistingLoan later parses this
                // field as a combo index.
                currentLoan.out_InterestRateMethode = convertInterestRateMethodFormCalculation(l);
                currentLoan.InterestRateMethode = currentLoan.out_InterestRateMethode;
                // The inputs are refreshed from the out_ values before viewCalculationResult shows
                // the result.
                resetInputTemplate();
                viewCalculationResult();
                // After at least one earlier calculation on this loan, this window's slot in
                // LoanFileStatusArray is marked "ToBeSaved".
                if (currentLoan.calculationNumber > 0)
                {
                    TallaTiaParameters.LoanFileStatusArray[thisFileNumber] = "ToBeSaved";
                }
                angreToolStripMenuItem.IsEnabled = true;
                // Focusing the balance box and selecting its text lets the next typed value
                // replace the balance directly.
                textBox_Current_Balance.Focus();
                textBox_Current_Balance.SelectAll();
                // calculation_done is set only after the refresh and display succeed, and the
                // progress bar then stops its indeterminate animation.
                currentLoan.calculation_done = true;
                StatusBarProgressBar.IsIndeterminate = false;
            }
            catch (Exception eq)
            {
                // The failing step's message goes to the log and the status bar. calculation_done
                // and the remaining steps are not reached.
                Log.applogg(4, programName, "button_Calculate_Click()", eq.Message.ToString());
                statBarText.Text = eq.Message;
            }
        }
    }
}
