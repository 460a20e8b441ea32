/*
 * Moves loan data between the window's input controls and the shared currentLoan object, and runs
 * one loan calculation on it. PrepareValues reads each control into currentLoan. Selected combo
 * texts are matched by position against TallaTiaParameters text tables and turned into codes, and
 * typed numbers and dates are parsed. StartCalculation runs the PrepareCalculation steps and then
 * picks one of four calculators from LoanType and Payment_in_arrears_or_Prepay, which
 * PrepareValues sets, so those fields must be filled first. readReturnFromCalculation copies
 * currentLoan's fields into their out_ counterparts, so the out_ values are a snapshot of whatever
 * the object held when it ran.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Globalization;
using Microsoft.Win32;

namespace TallaTia {
    public partial class MainWindow : System.Windows.Window {

        /// <summary>
        /// Each out_ field gets the value of its matching currentLoan field at call time. A throw
        /// from any copy outside the two inner try blocks skips every later copy and goes to the
        /// outer catch, which logs at level 4. The out_ fields copied before the throw keep their
        /// new values.
        /// </summary>
        void readReturnFromCalculation() {
            try {
                currentLoan.out_AccountNumber = currentLoan.AccountNumber;
                currentLoan.out_Status = currentLoan.Status;
                currentLoan.out_LoanProductName = currentLoan.LoanProductName;
                currentLoan.out_CalculationComments = currentLoan.CalculationComments;
                currentLoan.out_CalculationKey = currentLoan.CalculateKey;
                currentLoan.out_LoanType = currentLoan.LoanType;
                currentLoan.out_LoanExists_or_New = currentLoan.LoanExists_or_New;
                currentLoan.out_Payment_in_arrears_or_Prepay = currentLoan.Payment_in_arrears_or_Prepay;
                currentLoan.out_StartFee_To_Be_added_or_Subtracted = currentLoan.StartFee_To_Be_added_or_Subtracted;
                currentLoan.out_Administration_Fee_Type = currentLoan.Administration_Fee_Type;
                currentLoan.out_InterestRateMethode = currentLoan.InterestRateMethode;
                currentLoan.out_ValidationMethod = currentLoan.ValidationMethod;
                currentLoan.out_Status_if_loan_is_running = currentLoan.Status_if_loan_is_running;
                currentLoan.out_RowType = currentLoan.RowType;
                // The IRR flag is upper-cased while copied. A null value would throw here and send
                // control to the outer catch. PrepareValues stores it as "YES" or "NO", which are
                // already upper case.
                currentLoan.out_InternalRateOfReturn_to_be_calculated = currentLoan.InternalRateOfReturn_to_be_calculated.ToUpper();
                currentLoan.out_Interest_and_Fee_code = currentLoan.Interest_and_Fee_code;
                currentLoan.out_Start_Calculation_in_Element = currentLoan.Start_Calculation_in_Element;
                currentLoan.out_Number_of_repayments = currentLoan.Number_of_repayments;
                currentLoan.out_Number_of_Instalments = currentLoan.Number_of_Instalments;
                currentLoan.out_Number_of_days_between_Instalments = currentLoan.Number_of_days_between_Instalments;
                currentLoan.out_Number_of_exempt_from_repayment = currentLoan.Number_of_exempt_from_repayment;
                currentLoan.out_Number_of_Instalments_each_year = currentLoan.Number_of_Instalments_each_year;
                currentLoan.out_Number_of_capitalization_each_year = currentLoan.Number_of_capitalization_each_year;
                currentLoan.out_Capitalization_At_Due_Date = currentLoan.Capitalization_At_Due_Date;
                currentLoan.out_Below_fraction_line = currentLoan.Below_fraction_line;
                currentLoan.out_Balance_according_plan = currentLoan.Balance_according_plan;
                currentLoan.out_Current_Balance = currentLoan.Current_Balance;
                currentLoan.out_Disburse_balance = currentLoan.Disburse_balance;
                currentLoan.out_Balance_to_be_repayed_from_now = currentLoan.Balance_to_be_repayed_from_now;
                currentLoan.out_Incurred_Interest = currentLoan.Incurred_Interest;
                currentLoan.out_Incurred_Fee = currentLoan.Incurred_Fee;
                currentLoan.out_Interest_Balance = currentLoan.Interest_Balance;
                currentLoan.out_Interest_To_Day = currentLoan.Interest_To_Day;
                currentLoan.out_Interest_capitalized_this_Year = currentLoan.Interest_capitalized_this_Year;
                currentLoan.out_Fee_capitalized_this_Year = currentLoan.Fee_capitalized_this_Year;
                currentLoan.out_Payed_instalment_this_Year = currentLoan.Payed_instalment_this_Year;
                currentLoan.out_Instalment_on_loan = currentLoan.Instalment_on_loan;
                currentLoan.out_Last_Instalment_for_this_Loan = currentLoan.Last_Instalment_for_this_Loan;
                // The fee copy has its own try so that a throw while reading or assigning it
                // stores 0 and the remaining copies still run, instead of ending the method
                // through the outer catch.
                try {
                    currentLoan.out_Arrangement_fee = currentLoan.Arrangement_fee;
                }
                catch {
                    currentLoan.out_Arrangement_fee = 0;
                }
                currentLoan.out_Periodic_Administration_Fee = currentLoan.Periodic_Administration_Fee;
                currentLoan.out_Instalment_Fee = currentLoan.Instalment_Fee;
                currentLoan.out_RoundOff_Daily = currentLoan.RoundOff_Daily;
                currentLoan.out_RoundOff_at_Capitalization = currentLoan.RoundOff_at_Capitalization;
                currentLoan.out_Percent_Last_Instalment = currentLoan.Percent_Last_Instalment;
                currentLoan.out_Future_change_obsDate = currentLoan.Future_change_obsDate;
                currentLoan.out_Future_change_number_of_instalment_changes = currentLoan.Future_change_number_of_instalment_changes;
                currentLoan.out_Future_change_instalment_change_interval = currentLoan.Future_change_instalment_change_interval;
                currentLoan.out_Future_change_instalment_change_percent = currentLoan.Future_change_instalment_change_percent;
                currentLoan.out_Future_change_instalment_change_amount = currentLoan.Future_change_instalment_change_amount;
                currentLoan.out_Future_change_new_instalment = currentLoan.Future_change_new_instalment;
                currentLoan.out_Future_change_new_interest_rate_from_date = currentLoan.Future_change_new_interest_rate_from_date;
                currentLoan.out_Future_change_new_interest_rate = currentLoan.Future_change_new_interest_rate;
                currentLoan.out_Future_change_new_instalment = currentLoan.Future_change_new_instalment;
                currentLoan.out_date_today = currentLoan.date_today;
                currentLoan.out_date_for_disbursement = currentLoan.date_for_disbursement;
                currentLoan.out_date_next_due_date = currentLoan.date_next_due_date;
                currentLoan.out_date_last_due_date = currentLoan.date_last_due_date;
                currentLoan.out_date_interest_calculated_to = currentLoan.date_interest_calculated_to;
                // A throw while copying the nominal rate sets Status to 9 and writes a fixed
                // message to out_CalculationComments. Copying then goes on with the next field.
                // The transposed comments assigned at the end of this method replace
                // out_CalculationComments again.
                try {
                    currentLoan.out_nominal_interest = currentLoan.nominal_interest;
                }
                catch {
                    currentLoan.Status = 9;
                    currentLoan.out_CalculationComments = "Unumerisk rentesats, ingen kalkulasjoner utført" + Environment.NewLine;
                }
                currentLoan.out_internal_rate_without_fee = currentLoan.internal_rate_without_fee;
                currentLoan.out_internal_rate_of_return = currentLoan.internal_rate_of_return;
                currentLoan.out_yearly_interest_rate = currentLoan.yearly_interest_rate;
                currentLoan.out_new_nominal_interest_rate_for_existing_loan = currentLoan.new_nominal_interest_rate_for_existing_loan;
                currentLoan.out_date_for_new_interest_rate_on_existing_loan = currentLoan.date_for_new_interest_rate_on_existing_loan;
                currentLoan.out_recalculated_instalment_on_existing_loan = currentLoan.recalculated_instalment_on_existing_loan;
                // The raw CalculationComments are passed through transposeComments. The result
                // replaces the plain copy of the comments made earlier in this method, so
                // out_CalculationComments ends up in transposed form.
                CalculationCommentsTranspose ccTrancCopose = new CalculationCommentsTranspose();
                string ccNev = ccTrancCopose.transposeComments(currentLoan.CalculationComments);
                currentLoan.out_CalculationComments = ccNev;
            }
            catch (Exception ex) {
                Log.applogg(4, programName, "setSplitterDistance()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Sets the wait cursor, then runs the three PrepareCalculation steps on currentLoan in
        /// fixed order. It stores the calculation key and dispatches to a calculator. Only after a
        /// calculator returns without throwing does it mark the calculation done and enable saving.
        /// </summary>
        void StartCalculation() {
            try {
                // The cursor is reset to null on both the success path and in the catch, so an
                // exception anywhere in the method does not leave the wait cursor showing.
                Mouse.OverrideCursor = Cursors.Wait;
                // Add_Account_Number, Initial_control and Initial_preparation each receive the
                // same currentLoan and run in this order before the key is assigned.
                PrepareCalculation prepareCalculationNew = new PrepareCalculation(currentLoan);
                prepareCalculationNew.Add_Account_Number(currentLoan);
                prepareCalculationNew.Initial_control(currentLoan);
                prepareCalculationNew.Initial_preparation(currentLoan);
                // The key is assigned after the preparation steps and before any calculator runs.
                currentLoan.CalculateKey = getCalculationKey();
                // Loan type is matched case-insensitively against "A" or the two full annuity
                // words. If the type matches neither this block nor the serial block below, no
                // calculator runs. The counters and save buttons after the blocks are still
                // updated in that case.
                if (currentLoan.LoanType.ToUpper().ToString() == "A" ||
                currentLoan.LoanType.ToUpper().ToString() == "ANNUITET" ||
                currentLoan.LoanType.ToUpper().ToString() == "ANNUITETSLÅN") {
                    // "E" picks the arrears calculator and "F" the advance-interest calculator.
                    // Both tests read the same value, so at most one runs, and a code other than E
                    // or F runs neither.
                    if (currentLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") == 0) {
                        Annuity_Arrears_Loan aalNew = new Annuity_Arrears_Loan();
                        aalNew.Calculate_Annuity_Arreas_Loan(currentLoan);
                    }
                    if (currentLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") == 0) {
                        Annuity_advance_interest_Loan adiNew = new Annuity_advance_interest_Loan();
                        adiNew.Calculate_Annuity_Advance_Interest_Loan(currentLoan);
                    }
                }
                // Serial loans are matched the same way, as "S" or the two full serial words. The
                // same "E"/"F" split then chooses Serial_Arreas_Loan or
                // Serial_advance_interest_Loan.
                if (currentLoan.LoanType.ToUpper().ToString() == "S" ||
                    currentLoan.LoanType.ToUpper().ToString() == "SERIE" ||
                    currentLoan.LoanType.ToUpper().ToString() == "SERIELÅN") {
                    if (currentLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") == 0) {
                        Serial_Arreas_Loan burrowingNew = new Serial_Arreas_Loan();
                        burrowingNew.Calculate_New_Serial_Arreas_Loan(currentLoan);
                    }
                    if (currentLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") == 0) {
                        Serial_advance_interest_Loan siNew = new Serial_advance_interest_Loan();
                        siNew.Calculate_Serial_Advanced_Interest_Loan(currentLoan);
                    }
                }
                // Reached once the dispatch finishes without an exception. firstCalculationDone
                // and the incremented calculationNumber record that a result exists, and the Save
                // As menu item and button become usable.
                firstCalculationDone = true;
                currentLoan.calculationNumber = currentLoan.calculationNumber + 1;
                FileMenuSaveAs.IsEnabled = true;
                SaveLoanAsButton.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex) {
                // On any exception the comments are replaced by a fatal-error text and the message
                // is logged at level 4. The status bar briefly gets the message, and the text it
                // is left showing is "Ready".
                currentLoan.CalculationComments = "Fatal error.  No calculation done";
                Log.applogg(4, programName, "StartCalculation()", ex.Message.ToString());
                statBarText.Text = (ex.Message);
                Mouse.OverrideCursor = null;
                statBarText.Text = "Ready";
            }

        }

        /// <summary>
        /// Reads every input control into currentLoan. Combo texts are compared with
        /// TallaTiaParameters tables and mapped to codes, with a fallback when nothing matches.
        /// Number boxes have spaces stripped before parsing. Some parses have their own try with a
        /// 0 fallback. The others throw to the outer catch, which ends the method, so fields later
        /// in the sequence keep their previous values.
        /// </summary>
        void PrepareValues() {
            string help = string.Empty;
            try {
                // reset for this calculation               
                currentLoan.Status = 0;
                currentLoan.CalculationComments = string.Empty;
                // The product name is read only while the product combo is visible; otherwise
                // LoanProductName keeps its earlier value. If no item is selected, the as-cast
                // yields null and the dereference throws into the outer catch.
                if (comboBox_Select_Product.IsVisible) {
                    help = (comboBox_Select_Product.SelectedItem as LoanProduct).productName.ToString();
                    currentLoan.LoanProductName = help;
                }

                // Both sides are upper-cased before comparing. LoanTypesText entries 0 to 3 map to
                // A/E, A/F, S/E and S/F. Example: text equal to entry 2 gives LoanType "S" with
                // "E", which StartCalculation routes to Serial_Arreas_Loan. Unmatched text falls
                // back to A/E.
                help = comboBox_Loan_Type.Text.ToUpper().ToString();

                if (help.CompareTo(TallaTiaParameters.LoanTypesText[0].ToUpper().ToString()) == 0) {
                    currentLoan.LoanType = "A";
                    currentLoan.Payment_in_arrears_or_Prepay = "E";
                }
                else if (help.CompareTo(TallaTiaParameters.LoanTypesText[1].ToUpper().ToString()) == 0) {
                    currentLoan.LoanType = "A";
                    currentLoan.Payment_in_arrears_or_Prepay = "F";
                }
                else if (help.CompareTo(TallaTiaParameters.LoanTypesText[2].ToUpper().ToString()) == 0) {
                    currentLoan.LoanType = "S";
                    currentLoan.Payment_in_arrears_or_Prepay = "E";
                }
                else if (help.CompareTo(TallaTiaParameters.LoanTypesText[3].ToUpper().ToString()) == 0) {
                    currentLoan.LoanType = "S";
                    currentLoan.Payment_in_arrears_or_Prepay = "F";
                }
                else {
                    currentLoan.LoanType = "A";
                    currentLoan.Payment_in_arrears_or_Prepay = "E";
                }

                // The default is "ADD". Entry 0 gives ADD and entry 1 gives SUBTRACT. Any other
                // text also resets the fee box to "0", so the fee parsing further down reads "0"
                // and keeps the fee at 0.
                help = comboBox_StartFee_To_Be_added_or_Subtracted.Text.ToString();
                currentLoan.StartFee_To_Be_added_or_Subtracted = "ADD";
                if (help.CompareTo(TallaTiaParameters.StartFeeCanBeeText[0].ToString()) == 0) {
                    currentLoan.StartFee_To_Be_added_or_Subtracted = "ADD";
                }
                else if (help.CompareTo(TallaTiaParameters.StartFeeCanBeeText[1].ToString()) == 0) {
                    currentLoan.StartFee_To_Be_added_or_Subtracted = "SUBTRACT";
                }
                else {
                    textBox_Arrangement_Fee.Text = "0";
                    currentLoan.Arrangement_fee = 0;
                }
                // The comparison is case-sensitive here, unlike the loan-type match. Each of the
                // four table entries maps to a fixed method name, and text matching none of them
                // stores the fallback name.
                help = comboBox_InterestRateMethod.Text.ToString();
                if (help.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[0].ToString()) == 0) {
                    currentLoan.InterestRateMethode = "KONTINENTAL";
                }
                else if (help.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[1].ToString()) == 0) {
                    currentLoan.InterestRateMethode = "365(366)/365(366) VIRKELIG";

                }
                else if (help.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[2].ToString()) == 0) {
                    currentLoan.InterestRateMethode = "EURO";

                }
                else if (help.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[3].ToString()) == 0) {
                    currentLoan.InterestRateMethode = "NORGES BANK";
                }
                else {
                    currentLoan.InterestRateMethode = "UKJENT";
                }

                // Double.Parse uses the current culture. Text that does not parse becomes a rate
                // of 0 with no message shown.
                try {
                    help = textBox_Nominel_Interest_Rate.Text.ToString();
                    currentLoan.nominal_interest = Double.Parse(help);
                }
                catch {
                    currentLoan.nominal_interest = 0;
                }

                // The days between instalments are 30, 90, 180 or 360, and instalments per year is
                // 360 divided by that: 12, 4, 2 or 1. These divide evenly, so the integer division
                // loses nothing. Unmatched text falls back to 30 days, which gives 12 per year.
                help = comboBox_Repayment_Each.Text.ToString();
                if (help.CompareTo(TallaTiaParameters.PaymentEvryText[0].ToString()) == 0) {
                    currentLoan.Number_of_days_between_Instalments = 30;
                    currentLoan.Number_of_Instalments_each_year = 360 / currentLoan.Number_of_days_between_Instalments;
                }
                else if (help.CompareTo(TallaTiaParameters.PaymentEvryText[1].ToString()) == 0) {
                    currentLoan.Number_of_days_between_Instalments = 90;
                    currentLoan.Number_of_Instalments_each_year = 360 / currentLoan.Number_of_days_between_Instalments;
                }
                else if (help.CompareTo(TallaTiaParameters.PaymentEvryText[2].ToString()) == 0) {
                    currentLoan.Number_of_days_between_Instalments = 180;
                    currentLoan.Number_of_Instalments_each_year = 360 / currentLoan.Number_of_days_between_Instalments;
                }
                else if (help.CompareTo(TallaTiaParameters.PaymentEvryText[3].ToString()) == 0) {
                    currentLoan.Number_of_days_between_Instalments = 360;
                    currentLoan.Number_of_Instalments_each_year = 360 / currentLoan.Number_of_days_between_Instalments;
                }
                else {
                    currentLoan.Number_of_days_between_Instalments = 30;
                    currentLoan.Number_of_Instalments_each_year = 360 / currentLoan.Number_of_days_between_Instalments;
                }

                // 999 marks "no entry matched". Only entry 0 is compared case-insensitively; it
                // means capitalising at each due date, at the instalment frequency. Entries 1 to 4
                // give 12, 4, 2 and 1 capitalisations a year, with Capitalization_At_Due_Date left
                // at "N".
                help = comboBox_Number_of_capitalization_each_year.Text.ToString();
                currentLoan.Number_of_capitalization_each_year = 999;
                currentLoan.Capitalization_At_Due_Date = "N";
                if (help.ToUpper().CompareTo(TallaTiaParameters.CapitalizationOfInterestAtText[0].ToUpper().ToString()) == 0) {
                    currentLoan.Number_of_capitalization_each_year = currentLoan.Number_of_Instalments_each_year;
                    currentLoan.Capitalization_At_Due_Date = "Y";
                }
                else if (help == TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString()) {
                    currentLoan.Number_of_capitalization_each_year = 12;
                }
                else if (help == TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString()) {
                    currentLoan.Number_of_capitalization_each_year = 4;
                }
                else if (help == TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString()) {
                    currentLoan.Number_of_capitalization_each_year = 2;
                }
                else if (help == TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString()) {
                    currentLoan.Number_of_capitalization_each_year = 1;
                }

                // Unmatched text is treated as entry 0. The combo text is rewritten to that entry,
                // so the form shows the setting actually used.
                if (currentLoan.Number_of_capitalization_each_year == 999) {
                    currentLoan.Number_of_capitalization_each_year = currentLoan.Number_of_Instalments_each_year;
                    currentLoan.Capitalization_At_Due_Date = "Y";
                    comboBox_Number_of_capitalization_each_year.Text = TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString();
                }

                // Spaces are removed first, so "1 500 000" parses as 1500000. If parsing fails,
                // both the field and the box are set to 0 and the method continues.
                help = textBox_Current_Balance.Text.ToString();
                if (help == "" || help == "0") {
                    currentLoan.Current_Balance = 0;
                }
                else {
                    try {
                        help = help.Replace(" ", "");
                        currentLoan.Current_Balance = Double.Parse(help);
                    }
                    catch {
                        currentLoan.Current_Balance = 0;
                        textBox_Current_Balance.Text = "0";
                    }
                }
                // A single space also counts as zero here. Other text is parsed without a local
                // try, so unparseable input ends the method through the outer catch.
                help = textBox_Instalment_on_loan.Text.ToString();
                if (help == "" || help == "0" || help == " ") {
                    currentLoan.Instalment_on_loan = 0;
                }
                else {
                    help = help.Replace(" ", "");
                    currentLoan.Instalment_on_loan = Double.Parse(help);
                }

                help = textBox_Arrangement_Fee.Text.ToString();
                if (help == "" || help == "0") {
                    currentLoan.Arrangement_fee = 0;
                }
                else {
                    // Both currentNumberSeparator and spaces are stripped, and the rest must parse
                    // as an int. A value that is still not a whole number throws to the outer
                    // catch.
                    help = help.Replace(currentLoan.currentNumberSeparator, "").Replace(" ", "");
                    currentLoan.Arrangement_fee = int.Parse(help);
                }

                help = textBox_Instalment_Fee.Text.ToString();
                // Only an empty box is special-cased; "0" parses normally to 0.
                if (help == "") {
                    currentLoan.Instalment_Fee = 0;
                }
                else {
                    help = help.Replace(" ", "");
                    currentLoan.Instalment_Fee = Double.Parse(help);
                }

                help = textBox_InstalmenmtFreePeriods.Text.ToString();
                if (help == "" || help == "0") {
                    currentLoan.Number_of_exempt_from_repayment = 0;
                }
                else {
                    // A nonzero number of exempt periods forces Instalment_on_loan to 0, replacing
                    // the value parsed above. This step must therefore stay after the instalment
                    // parsing.
                    help = help.Replace(" ", "");
                    currentLoan.Number_of_exempt_from_repayment = int.Parse(help);
                    currentLoan.Instalment_on_loan = 0;
                }

                string dateseperator;
                // Dates become strings through the current culture's short date format with its
                // separator removed. With a dd.MM.yyyy pattern, for example, each date becomes
                // eight digits in ddMMyyyy order.
                string date = DateTime.Now.ToShortDateString();
                dateseperator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                help = date.Replace(dateseperator, "");
                currentLoan.date_today = help;

                // SelectedDate is nullable. Reading Value with no date picked throws
                // InvalidOperationException, which ends the method through the outer catch.
                help = dateTimePicker_Disbursement_date.SelectedDate.Value.ToShortDateString();
                currentLoan.date_for_disbursement = help.Replace(dateseperator, "");

                help = dateTimePicker_First_duedate.SelectedDate.Value.ToShortDateString();
                currentLoan.date_next_due_date = help.Replace(dateseperator, "");

                // A loan not marked "EXISTS" counts interest from disbursement. An existing loan
                // keeps its earlier value. The check uses the flag as it stands here, before the
                // recalculation choices further down can set "EXISTS".
                if (currentLoan.LoanExists_or_New.CompareTo("EXISTS") != 0) {
                    currentLoan.date_interest_calculated_to = currentLoan.date_for_disbursement;
                }
                // The year and month counts stay 0 when their boxes are empty; in that case the
                // code writes 0 to currentLoan.no instead.
                int number_of_repayments_Year = 0;
                int number_of_repayments_Month = 0;

                help = textBox_Year_Repayment.Text.ToString();
                if (help == "") {
                    currentLoan.no = 0;
                }
                else {
                    help = help.Replace(" ", "");
                    number_of_repayments_Year = int.Parse(help);
                }

                help = textBox_Months_Repayment.Text.ToString();
                if (help == "" || help == " ") {
                    currentLoan.no = 0;
                }
                else {
                    help = help.Replace(" ", "");
                    number_of_repayments_Month = int.Parse(help);
                }
                string selected;
                // Only index 1 requests the internal rate of return ("YES"). Every other index,
                // including -1 for no selection, stores "NO".
                int selectedIndex = Combobox_calculate_IRR.SelectedIndex;
                selected = Combobox_calculate_IRR.SelectedValue.ToString();
                if (selectedIndex == 1) {
                    // Beregn eff.rente på lånet, hvis annuitetslån:
                    currentLoan.InternalRateOfReturn_to_be_calculated = "YES";
                }
                else {
                    currentLoan.InternalRateOfReturn_to_be_calculated = "NO";
                }

                // Both rounding settings are parsed from the combo text as doubles and fall back
                // to 0 when the text does not parse.
                help = Combobox_avr_rte_dagl.Text.ToString();
                try {
                    currentLoan.RoundOff_Daily = Double.Parse(help);
                }
                catch {
                    currentLoan.RoundOff_Daily = 0;
                }

                help = combobox_avr_rte_ved_cap.Text.ToString();
                try {
                    currentLoan.RoundOff_at_Capitalization = Double.Parse(help);
                }
                catch {
                    currentLoan.RoundOff_at_Capitalization = 0;
                }

                // The last-instalment percent must be a whole number; text such as "50.5", or an
                // empty combo, gives 0.
                help = comboBox_persent_last_instalment.Text.ToString();
                try {
                    currentLoan.Percent_Last_Instalment = int.Parse(help);
                }
                catch {
                    currentLoan.Percent_Last_Instalment = 0;
                }

                // Only text equal to entry 0, ignoring case, gives "0". Every other text,
                // including an empty combo, gives "1".
                help = comboBox_ValidationMethod.Text.ToString();
                if (help.ToUpper().CompareTo(TallaTiaParameters.ValidationMethodsText[0].ToUpper().ToString()) == 0) {
                    currentLoan.ValidationMethod = "0";
                }
                else {
                    currentLoan.ValidationMethod = "1";
                }

                // The future rate is read from the same box again further down, where
                // calculateWithNewInterestRate decides whether this value survives.
                help = textBox_new_nominal_interest_rate_for_existing_loan.Text;
                try {
                    currentLoan.Future_change_new_interest_rate = Double.Parse(help);
                }
                catch {
                    currentLoan.Future_change_new_interest_rate = 0;
                }

                // A non-empty box wins, with the date separators removed. If the box is empty, an
                // already stored date is kept, also with separators removed. If both are empty,
                // the field is left unchanged. The catch clears it if the stored value makes the
                // comparison throw.
                help = textBox_New_Interest_Rate_From.Text.ToString();
                try {
                    if (textBox_New_Interest_Rate_From.Text.CompareTo("") != 0) {
                        currentLoan.Future_change_new_interest_rate_from_date = help.Replace(dateseperator, "");
                    }
                    else if (currentLoan.Future_change_new_interest_rate_from_date.CompareTo("") != 0) {
                        help = currentLoan.Future_change_new_interest_rate_from_date.ToString();
                        currentLoan.Future_change_new_interest_rate_from_date = help.Replace(dateseperator, "");
                    }
                }
                catch {
                    currentLoan.Future_change_new_interest_rate_from_date = "";
                }

                // The observation date is the new-instalment date box with separators removed. An
                // empty box gives an empty string.
                help = textBox_New_Instalment_Date.Text.ToString();
                try {
                    currentLoan.Future_change_obsDate = help.Replace(dateseperator, "");
                }
                catch {
                    currentLoan.Future_change_obsDate = "";
                    currentLoan.Future_change_new_interest_rate_from_date = "";
                }

                // A count of "X", in either case, is replaced by "G" before the checks below
                // compare the count with "0".
                if (currentLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("X") == 0) { currentLoan.Future_change_number_of_instalment_changes = "G"; }

                help = textBox_Future_change_instalment_change_percent.Text.ToString();
                try {
                    currentLoan.Future_change_instalment_change_percent = Double.Parse(help);
                }
                catch {
                    currentLoan.Future_change_instalment_change_percent = 0;
                }
                // When both a change percent and a change amount are set while the count is "0",
                // the count is raised to "1". The amount is not read from a control in this
                // method; the value already stored on currentLoan is used.
                if ((currentLoan.Future_change_instalment_change_percent != 0) && (currentLoan.Future_change_instalment_change_amount != 0) && (currentLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("0") == 0)) {
                    currentLoan.Future_change_number_of_instalment_changes = "1";
                }

                help = textBox_Future_change_new_instalment.Text.ToString();
                try {
                    currentLoan.Future_change_new_instalment = Double.Parse(help);
                }
                catch {
                    currentLoan.Future_change_new_instalment = 0;
                }
                // A nonzero new instalment with a count of "0" also raises the count to "1".
                if ((currentLoan.Future_change_new_instalment != 0) && (currentLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("0") == 0)) {
                    currentLoan.Future_change_number_of_instalment_changes = "1";
                }

                help = textBox_date_for_new_interest_rate_on_existing_loan.Text.ToString();
                help = help.Replace(dateseperator, "");
                currentLoan.date_for_new_interest_rate_on_existing_loan = help.ToString();

                help = textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString();

                try {
                    // When the flag is false, the box value is written to both rate fields. When
                    // it is true, the box is ignored and the stored future rate is copied into
                    // new_nominal_interest_rate_for_existing_loan through a string round trip. A
                    // parse failure sets both fields to 0.
                    if (!calculateWithNewInterestRate) {
                        currentLoan.Future_change_new_interest_rate = Double.Parse(help);
                        currentLoan.new_nominal_interest_rate_for_existing_loan = Double.Parse(help);
                    }
                    else {
                        help = currentLoan.new_nominal_interest_rate_for_existing_loan.ToString();
                        help = currentLoan.Future_change_new_interest_rate.ToString();
                        currentLoan.new_nominal_interest_rate_for_existing_loan = Double.Parse(help);
                    }
                }
                catch {
                    currentLoan.new_nominal_interest_rate_for_existing_loan = 0.0;
                    currentLoan.Future_change_new_interest_rate = 0.0;
                }

                help = textBox_recalculated_instalment_on_existing_loan.Text.ToString();
                try {
                    currentLoan.recalculated_instalment_on_existing_loan = Double.Parse(help);
                }
                catch {
                    currentLoan.recalculated_instalment_on_existing_loan = 0.0;
                }
                // On the second round with a new instalment, the running-loan status is cleared
                // and the status combo is not read. Otherwise, for annuity loans with the
                // recalculate button visible, array entry 0 gives "TERM" and entry 1 gives
                // "INSTALMENT", and both mark the loan "EXISTS". Any other text gives "0".
                if (secoundRoundWithNewInstalment) {
                    currentLoan.Status_if_loan_is_running = "";
                }
                else {
                    help = comboBox_Status_if_loan_is_running.Text;
                    if (currentLoan.LoanType == "A" && buttonRecalculateRepaymentPlan.Visibility == Visibility.Visible) {
                        if (help.CompareTo(currentLoan.whatToBeRecalculatedArray[0]) == 0) {
                            currentLoan.Status_if_loan_is_running = "TERM";
                            currentLoan.LoanExists_or_New = "EXISTS";
                        }
                        else if (help.CompareTo(currentLoan.whatToBeRecalculatedArray[1]) == 0) {
                            currentLoan.Status_if_loan_is_running = "INSTALMENT";
                            calculateNewInstalment = true;
                            currentLoan.LoanExists_or_New = "EXISTS";
                        }
                        else {
                            currentLoan.Status_if_loan_is_running = "0";
                        }
                    }
                    else {
                        // For serial loans, or when the button is hidden, only array entry 2 has
                        // an effect. It sets calculateNewInstalment and marks the loan "EXISTS",
                        // and Status_if_loan_is_running keeps its earlier value.
                        if (help.CompareTo(currentLoan.whatToBeRecalculatedArray[2]) == 0) {
                            calculateNewInstalment = true;
                            currentLoan.LoanExists_or_New = "EXISTS";
                        }
                    }
                }

                // For an existing loan with no from-date but a new-instalment date, the rate, date
                // and instalment come straight from the boxes. These parses have no local try, so
                // bad text ends the method before the instalment count is computed.
                if (currentLoan.LoanExists_or_New == "EXISTS" && textBox_New_Interest_Rate_From.Text.CompareTo("") == 0 && textBox_New_Instalment_Date.Text.CompareTo("") != 0) {
                    currentLoan.new_nominal_interest_rate_for_existing_loan =
                        Double.Parse(textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                    help = textBox_New_Instalment_Date.Text.ToString();
                    help = help.Replace(dateseperator, "");
                    currentLoan.date_for_new_interest_rate_on_existing_loan =
                        help;
                    currentLoan.recalculated_instalment_on_existing_loan =
                        Double.Parse(textBox_Future_change_new_instalment.Text.ToString());
                }

                // This runs after the previous block. When both apply, this block's values for the
                // rate, date and recalculated instalment replace the ones set there.
                if (currentLoan.LoanExists_or_New == "EXISTS" && textBox_recalculated_instalment_on_existing_loan.Text.CompareTo("0") != 0 && textBox_recalculated_instalment_on_existing_loan.Text.CompareTo("") != 0) {
                    currentLoan.new_nominal_interest_rate_for_existing_loan =
                        Double.Parse(textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                    help = textBox_date_for_new_interest_rate_on_existing_loan.Text.ToString();
                    help = help.Replace(dateseperator, "");
                    currentLoan.date_for_new_interest_rate_on_existing_loan =
                        help;
                    currentLoan.recalculated_instalment_on_existing_loan =
                        Double.Parse(textBox_recalculated_instalment_on_existing_loan.Text.ToString());
                }

                // Total instalments are instalments per year times years, plus the months box
                // converted to instalments at the same yearly rate. For monthly repayment, 3 years
                // and 6 months gives 12 * 3 + 6 = 42. Number_of_repayments always equals this total.
                currentLoan.Number_of_Instalments = currentLoan.Number_of_Instalments_each_year * number_of_repayments_Year;
                // The months term uses integer division, so any fraction is dropped. Quarterly
                // repayment with 2 years and 7 months gives 4 * 2 = 8, then 7 * 4 / 12 = 28 / 12 =
                // 2, for 10 instalments.
                currentLoan.Number_of_Instalments += number_of_repayments_Month * currentLoan.Number_of_Instalments_each_year / 12;
                currentLoan.Number_of_repayments = currentLoan.Number_of_Instalments;
            }
            catch (Exception ex) {
                // Any exception that reaches here is logged at level 4 and shown on the status
                // bar. Fields already written in this pass keep their new values, and the rest
                // keep their old ones.
                Log.applogg(4, programName, "PrepareValues()", ex.Message.ToString());
                statBarText.Text = (ex.Message);
            }
        }
    }
}
