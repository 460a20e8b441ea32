using System;
using System.Globalization;
using System.Windows.Forms;

namespace TallaTia
{
    class Annuity_Arrears_Loan
    {
        /// <summary>
        /// The status text as the caller supplied it; the entry method puts it back after the final
        /// plan, because the solving paths overwrite Status_if_loan_is_running.
        /// </summary>
        private string ws_Start_Status_if_loan_is_running = "";
        private CultureInfo culture = new CultureInfo("pt-BR");
        private string currentCultureName = CultureInfo.CurrentCulture.Name;
        private string currentCultureParentName = CultureInfo.CurrentCulture.Parent.Name;
        /// <summary>
        /// Read from the current culture when the instance is created; used as the date separator
        /// in several of the existing-loan date strings built in Calculate_zero_Instalment.
        /// </summary>
        private string currentDateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator.ToString();
        private string currentNumberSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator.ToString();
        /// <summary>
        /// The currency decimal separator of the current culture; the rounding methods place it
        /// between whole units and the two kept fraction digits before parsing the result back.
        /// </summary>
        private string currentDecimalPoint = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString();
        /// <summary>
        /// Replaced by the caller's Loan at the start of Calculate_Annuity_Arreas_Loan, and every
        /// method below works on that object.
        /// </summary>
        private Loan thisLoan = new Loan();
        private string programName = "Annuity_Arrears_Loan";
        /// <summary>
        /// Threshold on the rise between two rate estimates, in percentage points because
        /// internal_rate_of_return is stored as an annual percentage: a rise below 0.10 keeps the
        /// earlier estimate instead of trying a further start row.
        /// </summary>
        private double max_irr_diff = .10;

        /// <summary>
        /// Running totals for the year and instalment summaries. Calculate_zero_Instalment seeds
        /// them with the opening row, Calculate_Next_DueDate adds each due-date row, and
        /// Write_Output_Result copies the year totals into the Loan's out fields.
        /// </summary>
        public double
             ws_Year_Sum_Interest,
             ws_Year_Sum_Fee,
             ws_Year_Sum_Instalment,
             ws_Year_Sum_Balance_To_Be_Repayed,
             ws_Year_Sum_To_Be_Payed,
             ws_Instalment_Sum_Interest,
             ws_Instalment_Sum_Fee,
             ws_Instalment_Sum_Instalment,
             ws_Instalment_Sum_Balance_To_Be_Repayed,
             ws_Instalment_Sum_To_Be_Payed;

        /// <summary>
        /// Cash flows handed to the Newton solver: slot i holds the payment due i+1 periods after
        /// the rate's start point, with leading zeros for tuning periods on new loans.
        /// Calculate_Internal_Rate_Of_return allocates it afresh on each call.
        /// </summary>
        public double[] ws_Instalments_To_Be_Payed;

        /// <summary>
        /// Switch_Arrears is 0 when no arrears were found, 1 when the overdue amount is at most one
        /// instalment and has been absorbed, and 2 when it exceeds one instalment, which stops the
        /// plan and sets Status 4.
        /// </summary>
        public int Switch_First_Year, Switch_Arrears;

        /// <summary>
        /// When true, each pass of Calculate_Repayment_Plan calls Calculate_Administration_Fee,
        /// which sets Status 1.
        /// </summary>
        public bool Switch_Administration_Fee_to_Be_Added;

        /// <summary>
        /// Switch_Last_Instalment ends plan generation once the closing test passes,
        /// Switch_Loan_in_Credit marks a due date that pushed the balance below zero, Switch_H is
        /// raised after a loan amount has been solved, and Switch_In_Finnts keeps the change
        /// notices out of CalculationComments while a solver builds trial plans.
        /// </summary>
        private bool
            Switch_Last_Instalment = false,
            Switch_Loan_in_Credit = false,
            Switch_H = false,
            Switch_In_Finnts = false;

        /// <summary>
        /// dt_NullDate is the default DateTime that dat360 returns when a built date cannot be
        /// parsed; the other dates are calendar forms of day numbers kept below.
        /// </summary>
        public DateTime
            dt_next_due_date,
            dt_end_of_year_date,
            dt_Future_change_new_interest_rate_from_date,
            dt_NullDate,
            dt_Next_Interest_Date,
            dt_Old_Interest_Date,
            dt_InstalmentChange,
            dt_New_Interest_Rate_on_Running_Loan,
            dt_PreviousInterestCalculation,
            dt_NextInterestCalculation,
            dt_date_today;

        public double
            ws_current_Interest_Rate,
            ws_Balance_minus_instalment,
            ws_rest_Balance;

        /// <summary>
        /// Set by fixStringDate to how many days a February day 30 had to be lowered by, so callers
        /// can add it back to the day number and keep the 30-day month count.
        /// </summary>
        public int
            ws_daysToBeAdded;

        /// <summary>
        /// ws_start_number_of_istalment_changes keeps the caller's change count so it can be
        /// restored at the end; Instalment_number is the row number of the last due date written
        /// and decides which rate method Calculate_Zero uses.
        /// </summary>
        private int
            ws_tuning_instalments = 0,
            ws_start_number_of_istalment_changes=0,
            Instalment_number,
            current_Year,
            next_yyyy;

        /// <summary>
        /// Money working fields. The *_previous_DueDate and *_previous_capitalization values are
        /// snapshots of the running sums ws_sum_interest and ws_sum_fee, so the interest or fee for
        /// a period is the running sum minus the snapshot. ws_interest is the input and ws_r the
        /// output of the rounding methods.
        /// </summary>
        private double
            ws_startBalance,
            ws_r,
            ws_interest,
            ws_fee,
            ws_fee_previous_DueDate,
            ws_fee_previous_Capitaliztion,
            ws_fee_to_capitalization,
            ws_instalment,
            ws_balance,
            ws_help_balance,
            ws_interest_to_DueDate,
            ws_interest_to_capitalization,
            ws_interest_previous_DueDate,
            ws_interest_previous_capitalization,
            ws_fee_to_DueDate,
            ws_interest_accrued,
            ws_fee_accrued,
            ws_sum_interest,
            ws_sum_interest_capitalized,
            ws_sum_fee,
            ws_sum_fee_capitalized,
            ws_first_fee,
            ws_term_repayment,
            closing_Instalment,
            closing_Balance;

        /// <summary>
        /// Remaining instalment changes, counted down by Check_Instalment_Changes.
        /// </summary>
        private int
            ws_number_of_instalment_changes;

        private string
            ws_Next_Due_Date;

        /// <summary>
        /// Day numbers on the 360-day scale of dnr360. Every event the plan can reach (month end,
        /// due date, capitalization day, end of year, rate or instalment change) is kept as one of
        /// these, and for the change dates a value of 0 switches the change off.
        /// </summary>
        private int
            dayNumberNewInterestRateFrom,
            dayNumberNextEndOfMonth,
            dayNumberInstalmentChange,
            dayNumberNextAdmFee,
            dayNumberDisbursment,
            dayNumberPreviousCapitalization,
            dayNumberNextCapitalization,
            dayNumberNextCapDay,
            dayNumberEndOfYear,
            dayNumberNextAction,
            dayNumberNextDueDate,
            dayNumberPreviousDueDate,
            dayNumberNextInterestCalculation,
            dayNumberPreviousInterestCalculation,
            dayNumberNewInterestRateOnRunningLoan,
            dayNumberToday,
            dayNumberFutureChangeObsDate,
            dayNumberFirstCapitalizationDate,
            numberOfInterestDays;

        private double
            ws_original_Instalment_on_loan;

        /// <summary>
        /// kontinental_method is 1 when interest days are counted as day-number differences and
        /// english_method is 2 when actual days are counted with a year-length denominator; both
        /// stay 0 for the other accepted method names. Number_of_Capitalization_Days is the spacing
        /// of capitalization days on the 360-day scale: 360, 180, 90, 30 or 0.
        /// </summary>
        private int
            number_of_tuning_periods,
            ws_Total_Number_of_Periods,
            changes,
            kontinental_method,
            english_method,
            Number_of_Capitalization_Days;

        /// <summary>
        /// initial_Instalment holds the given instalment while calculate_Loan_Amount reruns plans,
        /// and arrears_amount is the overdue balance found by Check_if_Arrears.
        /// </summary>
        private double initial_Instalment, arrears_amount;

        /// <summary>
        /// Runs the whole calculation for one loan and leaves the results in it. An exception
        /// anywhere inside is caught, its message appended to CalculationComments, and
        /// Write_Output_Result still runs so the caller gets whatever was filled in.
        /// </summary>
        public void Calculate_Annuity_Arreas_Loan(Loan inputLoan)
        {
            try
            {
                thisLoan = inputLoan;
                ws_current_Interest_Rate = thisLoan.nominal_interest;
                ws_Start_Status_if_loan_is_running = thisLoan.Status_if_loan_is_running;
                ws_Balance_minus_instalment = thisLoan.Balance_to_be_repayed_from_now;

                // Loan dates arrive as eight characters ddMMyyyy; they are rebuilt as day,
                // separator, month, separator, year and parsed with the current culture, which
                // therefore has to read the day first.
                string e = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_today.Substring(4, 4).ToString();

                dt_date_today = DateTime.Parse(e);
                // Today as a day number, used to drop change dates that lie in the past and as the
                // point the rate estimate is extrapolated to.
                dayNumberToday = dnr360(dt_date_today);

                // Method names are matched in upper case. Continental names set
                // kontinental_method, English or actual names set english_method, and the other
                // accepted names leave both flags at 0, which makes Calculate_Interest count
                // actual days.
                if (
                           (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0)
                        || (thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") == 0)
                        || (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") == 0)
                    )
                {
                    kontinental_method = 1;
                }
                else
                {
                    if (
                               (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") == 0)
                            || (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") == 0)
                            || (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") == 0)
                            || (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") == 0)
                        )
                    {
                        english_method = 2;
                    }
                    else
                    {
                        // A name outside all three lists stops the calculation with Status 9 and a
                        // message key; the later steps test Status against 9 and skip their work.
                        if (
                             (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") != 0)
                             && (thisLoan.InterestRateMethode.ToUpper().CompareTo("EUROPEISK") != 0)
                             && (thisLoan.InterestRateMethode.ToUpper().CompareTo("NORWEGIAN BANK") != 0)
                             && (thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") != 0)
                             && (thisLoan.InterestRateMethode.ToUpper().CompareTo("ACT") != 0)
                            )
                        {
                            thisLoan.Status = 9;
                            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt050>"; // InterestRateMethode
                            thisLoan.internal_rate_of_return = 0;
                        }
                    }
                }

                // The arrays are sized for 601 instalment rows and 52 year rows; the guard in
                // Calculate_Repayment_Plan cuts a plan off past 597 rows or 50 years.
                thisLoan.Instalments_Index = 0;
                thisLoan.Instalment_Number_Array = new string[601];
                thisLoan.Instalment_Date_Array = new string[601];
                thisLoan.Instalment_Interest_Array = new double[601];
                thisLoan.Instalment_Fee_Array = new int[601];
                thisLoan.Instalment_Instalment_Array = new double[601];
                thisLoan.Instalment_Balance_To_Be_Repayed_Array = new double[601];
                thisLoan.Instalment_To_Be_Payed_Array = new double[601];
                thisLoan.Instalment_Interest_Days_Array = new double[601];
                thisLoan.Year_Index = 0;
                thisLoan.Year_Repayment_Array = new string[52];
                thisLoan.Year_Interest_Array = new double[52];
                thisLoan.Year_Fee_Array = new int[52];
                thisLoan.Year_Instalment_Array = new double[52];
                thisLoan.Year_Balance_To_Be_Repayed_Array = new double[52];
                thisLoan.Year_To_Be_Payed_Array = new double[52];

                // Clears the freshly allocated rows and resets both indexes before anything is
                // written.
                Initialize_Repayment_Tables();

                e = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(4, 4).ToString();

                // Everything below runs only when the method name was accepted.
                if (thisLoan.Status != 9)
                {
                    dt_next_due_date = DateTime.Parse(e);
                    ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
                    ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;

                    // New loans have no interest history, so the interest-calculated-to date is
                    // blanked; e still holds the next due date and becomes dt_Old_Interest_Date.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                    {
                        thisLoan.date_interest_calculated_to = "";
                    }
                    else
                    {
                        // Any exception while cutting the interest date text falls back to today's
                        // date, records a message key and stores today as the interest date.
                        try
                        {
                            e = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                        }
                        catch
                        {
                            // Problem with day, for instance 29 in febuary
                            e = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                thisLoan.date_today.Substring(4, 4).ToString();
                            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt051>";
                            thisLoan.date_interest_calculated_to = thisLoan.date_today;
                        }
                    }
                    dt_Old_Interest_Date = DateTime.Parse(e);

                    // The caller's balance is kept so it can be written back once the solvers have
                    // overwritten Current_Balance.
                    ws_startBalance = thisLoan.Current_Balance;
                    if (thisLoan.Status != 9)
                    {
                        try
                        {
                            // A non-numeric change count, such as the letter codes
                            // Check_Instalment_Changes understands, counts as zero here.
                            ws_start_number_of_istalment_changes = int.Parse(thisLoan.Future_change_number_of_instalment_changes);
                        }
                        catch
                        {
                            ws_start_number_of_istalment_changes = 0;
                        }

                        // Decides whether Finnts must solve something first: no instalment but a
                        // change amount, a zero balance or one equal to the arrangement fee, no
                        // instalment with a percent change, no instalment and no change, or a
                        // running loan marked INSTALMENT. Loans with instalment-free periods go to
                        // calculate_instalment_free_periods instead, and a loan with both a
                        // balance and an instalment is solved only when marked INSTALMENT.
                        if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_amount != 0 && thisLoan.Number_of_exempt_from_repayment == 0)
                        {
                            Finnts();
                        }
                        else
                        {
                            if (thisLoan.Current_Balance == 0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                            {
                                Finnts();
                                // The year fee total left over from the trial plans of a solved
                                // loan amount is reset.
                                ws_Year_Sum_Fee = 0;
                            }
                            else
                            {
                                if (thisLoan.Number_of_exempt_from_repayment > 0)
                                {
                                    calculate_instalment_free_periods();
                                }
                                else
                                {
                                    if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_percent != 0)
                                    {
                                        Finnts();
                                    }
                                    else
                                    {
                                        if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_amount == 0 && thisLoan.Number_of_exempt_from_repayment == 0)
                                        {
                                            Finnts();
                                        }
                                        else if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)
                                        {
                                            Finnts();
                                        }
                                    }
                                }
                            }
                        }

                        // The solvers leave their last trial plan in the tables, so they are
                        // cleared and the final plan starts from row 0.
                        Initialize_Repayment_Tables();

                        if (thisLoan.Status != 9)
                        {
                            double ws_cba = thisLoan.Current_Balance;
                            Switch_In_Finnts = false;

                            // A requested new instalment equal to the current one with no change
                            // date would change nothing, so it is cleared.
                            if (thisLoan.Instalment_on_loan == thisLoan.Future_change_new_instalment &&
                                    thisLoan.Future_change_obsDate.CompareTo("") == 0)
                            {
                                thisLoan.Future_change_new_instalment = 0;
                            }

                            // Arrears above one instalment end the calculation here with Status 4,
                            // before any plan is built.
                            Check_if_Arrears();

                            if (Switch_Arrears == 2)
                            {
                                thisLoan.Status = 4;
                            }
                            else
                            {
                                // These three calls set up the start state in this order: the
                                // first year end, then the opening row and all event day numbers,
                                // then the first event to process.
                                Find_First_End_of_Year();
                                Calculate_zero_Instalment();
                                Calculate_dayNumberNextAction();

                                // With nothing left to repay no plan is generated; only the
                                // closing adjustment of the instalment sums runs.
                                if (thisLoan.Balance_to_be_repayed_from_now == 0)
                                {
                                    thisLoan.Instalments_Index = 1;

                                    e = thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                        thisLoan.date_next_due_date.Substring(4, 4).ToString();
                                    DateTime SD = DateTime.Parse(e);
                                    SD = SD.AddDays(thisLoan.Number_of_days_between_Instalments * -1);
                                    Calculate_Last_Instalment();
                                }
                                else
                                {
                                    if (thisLoan.Status < 9)
                                    {
                                        // Calculate_Repayment_Plan loops by itself until the
                                        // balance is no longer positive; the outer condition is
                                        // checked again when it returns.
                                        while (thisLoan.Balance_to_be_repayed_from_now > 0)
                                        {
                                            Calculate_Repayment_Plan();
                                        }
                                    }
                                }

                                thisLoan.Number_of_repayments = thisLoan.Instalments_Index;
                                ws_cba = thisLoan.Number_of_Instalments;
                                ws_cba = thisLoan.Instalments_Index;

                                if (thisLoan.Status != 9)
                                {
                                    // The rate estimate runs on the finished plan rows, before the
                                    // balances and status text are restored below.
                                    Calculate_Zero();
                                }

                                // After the rate step the caller's balance, change count and
                                // status text are written back, because solving and plan
                                // generation changed them.
                                thisLoan.Number_of_repayments = thisLoan.Number_of_Instalments + ws_tuning_instalments;
                                thisLoan.Current_Balance = ws_startBalance;
                                thisLoan.Future_change_number_of_instalment_changes = ws_start_number_of_istalment_changes.ToString();
                                thisLoan.Status_if_loan_is_running = ws_Start_Status_if_loan_is_running;

                                // The periodic administration fee is added once to the incurred
                                // fee and to the outstanding balance.
                                thisLoan.Incurred_Fee = thisLoan.Incurred_Fee + thisLoan.Periodic_Administration_Fee;
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Periodic_Administration_Fee;

                                if (thisLoan.Status < 9)
                                {
                                    // The year table is rebuilt from the instalment rows only for
                                    // new loans that capitalize at each due date; other loans keep
                                    // the year rows written during the plan. The instalment totals
                                    // are recalculated from the rows whenever Status is below 9.
                                    if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0 &&
                                            thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                                    {
                                        e = thisLoan.Year_Index.ToString();
                                        Generate_year_sum_table();
                                    }
                                    generate_Instalment_sum_table();
                                }

                                // Counts that no solver or plan step set are taken from the row
                                // index, the instalment count being one less than the index.
                                if (thisLoan.Number_of_Instalments == 0)
                                {
                                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index - 1;
                                }

                                if (thisLoan.Number_of_repayments == 0)
                                {
                                    thisLoan.Number_of_repayments = thisLoan.Instalments_Index;
                                }
                            }
                        }
                    }
                }

                // Output is written even when Status reports an error.
                Write_Output_Result(thisLoan);
            }
            catch (Exception ex)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + (" Calculate_Annuity_areas_Loan ERROR catched message=" + ex.Message.ToString());
                Write_Output_Result(thisLoan);
            }
        }

        /// <summary>
        /// Handles a grace period: the loan first pays one period's interest plus the instalment
        /// fee, truncated and raised by 1, and an instalment change is scheduled for the first due
        /// date after the free periods. Example: balance 100000 at 0.005 a period with fee 50 gives
        /// 550, so 551 while free. The change amount lifts the instalment to the caller's
        /// instalment if one was given, otherwise to an annuity over the remaining instalments.
        /// </summary>
        private void calculate_instalment_free_periods()
        {
            double out_instalment = 0, interest;

            int nper;

            if (thisLoan.Instalment_on_loan > 0)
            {
                out_instalment = thisLoan.Instalment_on_loan;
            }

            thisLoan.Instalment_on_loan = (thisLoan.Balance_to_be_repayed_from_now * thisLoan.termin_interest_rate) + thisLoan.Instalment_Fee;
            thisLoan.Instalment_on_loan = Math.Truncate(thisLoan.Instalment_on_loan) + 1;

            string ws_a = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(4, 4).ToString();

            dt_next_due_date = DateTime.Parse(ws_a);

            dayNumberNextDueDate = dnr360(dt_next_due_date);
            // The change day lies Number_of_exempt_from_repayment intervals after the next due
            // date on the 360-day scale; interval 30 and 3 free periods put it 90 day numbers
            // later.
            dayNumberNextDueDate += (thisLoan.Number_of_days_between_Instalments * thisLoan.Number_of_exempt_from_repayment);
            DateTime ws_date;
            ws_date = new DateTime();
            ws_date = dat360(dayNumberNextDueDate);

            // The date is stored as text with the separators removed; ToShortDateString follows
            // the current culture, so the digit order is whatever that culture prints.
            thisLoan.Future_change_obsDate = ws_date.ToShortDateString();
            thisLoan.Future_change_obsDate = thisLoan.Future_change_obsDate.Replace(thisLoan.currentDateSeparator, "");
            thisLoan.Future_change_number_of_instalment_changes = "1";

            if (out_instalment > 0)
            {
                // With a given instalment, the change amount is the step from the interest-only
                // payment up to it.
                thisLoan.Future_change_instalment_change_amount = out_instalment - thisLoan.Instalment_on_loan;
                return;
            }

            interest = thisLoan.termin_interest_rate;
            // Otherwise an annuity i·B/(1−(1+i)^−n) over the instalments left after the free
            // periods is computed, truncated, raised by 1 and given the fee. Example: B 100000, i
            // 0.005, n 100: (1.005)^−100 ≈ 0.6073, so 500/0.3927 ≈ 1273.2, giving 1274 plus the
            // fee.
            nper = thisLoan.Number_of_Instalments - thisLoan.Number_of_exempt_from_repayment;
            double a = 1 + interest;
            double b = 1 / Math.Pow(a, nper);
            double instalment = (thisLoan.Balance_to_be_repayed_from_now * interest) / (1 - b);

            instalment = Math.Truncate(instalment);
            instalment += 1;
            instalment += thisLoan.Instalment_Fee;
            thisLoan.Future_change_instalment_change_amount = instalment - thisLoan.Instalment_on_loan;
        }

        /// <summary>
        /// Estimates the effective annual rate for the finished plan and stores it in
        /// internal_rate_of_return. It is skipped at Status 9 or 2, when the caller answered NEI or
        /// NO, or when Switch_Arrears is 2. New loans discount all payments from disbursement;
        /// existing loans start from rows of the plan and, when several start rows give clearly
        /// rising results, extrapolate to today.
        /// </summary>
        public void Calculate_Zero()
        {
            try
            {
                if ((thisLoan.Status != 9) &&
                    (thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NEI") != 0)
                    && (thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NO") != 0)
                    && (Switch_Arrears <= 1) && (thisLoan.Status != 2)
                    && (thisLoan.Status != 9))
                {

                    // Existing loans: the result depends on which plan row is taken as the
                    // starting balance, so up to three start rows are tried.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                    {
                        string e = " ";
                        e = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(4, 4).ToString();

                        DateTime ws_dt_to_parse;
                        ws_dt_to_parse = DateTime.Parse(e);
                        dayNumberNextDueDate = dnr360(ws_dt_to_parse);

                        int IRR1 = 0, ws_date2 = 0, ws_date3 = 0;
                        double IRR2, IRR3, IRR2Diff, SLP, irr_intcpt;

                        // When instalments are no more frequent than capitalizations, the first
                        // three due-date rows serve as start points.
                        if (thisLoan.Number_of_Instalments_each_year <= thisLoan.Number_of_capitalization_each_year)
                        {
                            // Three start rows are tried only when Instalment_number is at least
                            // 4.
                            if (Instalment_number >= 4)
                            {
                                IRR1 = 0;
                                ws_date2 = 0;
                                ws_date3 = 0;
                                // Day numbers of the dates in rows 1 to 3 become the x values of
                                // the extrapolation; these dates are rebuilt with the culture's
                                // own date separator.
                                e = thisLoan.Instalment_Date_Array[1].Substring(0, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[1].Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[1].Substring(4, 4).ToString();

                                ws_dt_to_parse = DateTime.Parse(e);
                                IRR1 = dnr360(ws_dt_to_parse);

                                e = thisLoan.Instalment_Date_Array[2].Substring(0, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[2].Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[2].Substring(4, 4).ToString();

                                ws_dt_to_parse = DateTime.Parse(e);
                                ws_date2 = dnr360(ws_dt_to_parse);

                                e = thisLoan.Instalment_Date_Array[3].Substring(0, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[3].Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[3].Substring(4, 4).ToString();

                                ws_dt_to_parse = DateTime.Parse(e);
                                ws_date3 = dnr360(ws_dt_to_parse);


                                // First estimate: row 0's balance is the amount owed and the
                                // payments from row 1 on repay it.
                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                                thisLoan.Start_Calculation_in_Element = 1;

                                Calculate_Internal_Rate_Of_return();
                                IRR2 = thisLoan.internal_rate_of_return;

                                if (thisLoan.Status != 9)
                                {
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                                    thisLoan.Start_Calculation_in_Element = 2;
                                    Calculate_Internal_Rate_Of_return();
                                    IRR3 = thisLoan.internal_rate_of_return;

                                    // A falling result, or a rise under max_irr_diff, keeps the
                                    // first estimate; only a clear rise leads to a third run.
                                    if ((thisLoan.Status == 9) || (IRR2 > IRR3))
                                    {
                                        thisLoan.internal_rate_of_return = IRR2;
                                    }
                                    else
                                    {
                                        if (Math.Round(IRR3 - IRR2, 3) < max_irr_diff)
                                        {
                                            thisLoan.internal_rate_of_return = IRR2;
                                        }
                                        else
                                        {
                                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[2];
                                            thisLoan.Start_Calculation_in_Element = 3;
                                            Calculate_Internal_Rate_Of_return();
                                            double IRR4 = thisLoan.internal_rate_of_return;

                                            if ((thisLoan.Status == 9) || (IRR3 > IRR4))
                                            {
                                                thisLoan.internal_rate_of_return = IRR2;
                                            }
                                            else
                                            {
                                                // IRR2Diff and the reused IRR3 become the per-day
                                                // slopes between the three estimates; the fit has
                                                // slope s1²/s2 through the first point and is
                                                // evaluated at today's day number. Example:
                                                // estimates 5.0, 5.3, 5.9 at day numbers 100, 130,
                                                // 160 give slopes 0.01 and 0.02, SLP 0.005,
                                                // intercept 4.5, and at today = 90 the rate 4.95.
                                                IRR2Diff = (IRR3 - IRR2) / (ws_date2 - IRR1);
                                                IRR3 = (IRR4 - IRR3) / (ws_date3 - ws_date2);
                                                SLP = (IRR2Diff * IRR2Diff) / IRR3;
                                                irr_intcpt = IRR2 - (SLP * IRR1);

                                                double h = IRR2Diff * IRR3;
                                                double abs1 = Math.Abs(IRR2Diff);
                                                double abs2 = Math.Abs(IRR3);

                                                // Slopes of opposite sign, or a first slope steeper
                                                // than the second, fall back to the first estimate.
                                                if (h < 0)
                                                {
                                                    thisLoan.internal_rate_of_return = IRR2;
                                                }
                                                else
                                                {
                                                    if (abs1 > abs2)
                                                    {
                                                        thisLoan.internal_rate_of_return = IRR2;
                                                    }
                                                    else
                                                    {
                                                        thisLoan.internal_rate_of_return = (SLP * dayNumberToday) + irr_intcpt;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With fewer rows, a one-row plan uses the one-period formula and
                                // otherwise row 1 is the only start point.
                                if (Instalment_number == 1)
                                {
                                    Calculate_Internal_Rate_Of_return_2();
                                }
                                else
                                {
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                                    thisLoan.Start_Calculation_in_Element = 1;
                                    Calculate_Internal_Rate_Of_return();
                                }
                            }
                        }
                        else
                        {
                            // Instalments more frequent than capitalizations: start points are the
                            // first rows on or after successive capitalization days, spaced
                            // Number_of_Capitalization_Days apart.
                            int SC = 1, SI = 0, last_element = 0;
                            double sch = 0;
                            bool use_short_method = true;

                            if (Instalment_number >= 4)
                            {
                                use_short_method = false;
                                // The first target is one capitalization period after the first
                                // capitalization day, and each search moves the target on by one
                                // more period.
                                dayNumberNextCapitalization = dayNumberFirstCapitalizationDate + Number_of_Capitalization_Days;
                                last_element = Instalment_number - 1;

                                SC = Find_Element_At_Capitalization(SC, last_element, out IRR1);
                                // A start row beyond the last usable row means too few
                                // capitalization days fall inside the plan, so the averaging
                                // method below is used.
                                if (SC > last_element)
                                {
                                    use_short_method = true;
                                }
                                else
                                {
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[SC];
                                    thisLoan.Start_Calculation_in_Element = SC + 1;
                                    Calculate_Internal_Rate_Of_return();
                                    IRR2 = thisLoan.internal_rate_of_return;

                                    dayNumberNextCapitalization = dayNumberNextCapitalization + Number_of_Capitalization_Days;

                                    if (thisLoan.Status != 9)
                                    {
                                        SC = Find_Element_At_Capitalization(SC, last_element, out ws_date2);
                                        if (SC > last_element)
                                        {
                                            use_short_method = true;
                                        }
                                        else
                                        {
                                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[SC];
                                            thisLoan.Start_Calculation_in_Element = SC + 1;
                                            Calculate_Internal_Rate_Of_return();
                                            IRR3 = thisLoan.internal_rate_of_return;

                                            dayNumberNextCapitalization = dayNumberNextCapitalization + Number_of_Capitalization_Days;

                                            if (thisLoan.Status != 9)
                                            {
                                                if (IRR2 > IRR3)
                                                {
                                                    thisLoan.internal_rate_of_return = IRR2;
                                                }
                                                else
                                                {
                                                    if (IRR3 - IRR2 < max_irr_diff)
                                                    {
                                                        thisLoan.internal_rate_of_return = IRR2;
                                                    }
                                                    else
                                                    {
                                                        SC = Find_Element_At_Capitalization(SC, last_element, out ws_date3);
                                                        if (SC > last_element)
                                                        {
                                                            use_short_method = true;
                                                        }
                                                        else
                                                        {
                                                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[SC];
                                                            thisLoan.Start_Calculation_in_Element = SC + 1;
                                                            Calculate_Internal_Rate_Of_return();
                                                            double IRR4 = thisLoan.internal_rate_of_return;

                                                            dayNumberNextCapitalization = dayNumberNextCapitalization + Number_of_Capitalization_Days;

                                                            if (thisLoan.Status != 9)
                                                            {
                                                                // The same slope fit as in the other branch, here
                                                                // applied without the sign and steepness checks.
                                                                IRR2Diff = (IRR3 - IRR2) / (ws_date2 - IRR1);
                                                                double IRR3Diff = (IRR4 - IRR3) / (ws_date3 - ws_date2);
                                                                SLP = (IRR2Diff * IRR2Diff) / IRR3Diff;
                                                                irr_intcpt = IRR2 - (SLP * IRR1);
                                                                thisLoan.internal_rate_of_return = (SLP * dayNumberToday) + irr_intcpt;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (use_short_method)
                            {
                                // One instalment uses the one-period formula; two instalments use
                                // row 0's balance against the payments from row 1.
                                if (thisLoan.Number_of_Instalments == 1)
                                {
                                    Calculate_Internal_Rate_Of_return_2();
                                }
                                else
                                {
                                    if (thisLoan.Number_of_Instalments == 2)
                                    {
                                        thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                                        thisLoan.Start_Calculation_in_Element = 1;
                                        Calculate_Internal_Rate_Of_return();
                                    }
                                    else
                                    {
                                        // Otherwise the estimates from start rows 1 to SC are
                                        // averaged, SC being the smaller of instalments − 1 and
                                        // instalments per capitalization. Example: 12 instalments
                                        // and 4 capitalizations a year give ph 3, so rows 1 to 3
                                        // are tried and the sum is divided by 3.
                                        SC = thisLoan.Number_of_Instalments - 1;

                                        SI = 1;
                                        IRR2 = 0;

                                        sch = thisLoan.Number_of_Instalments_each_year / thisLoan.Number_of_capitalization_each_year;
                                        sch = Math.Round(sch, 0);
                                        // The ratio is rounded to a whole number and read back
                                        // through its text form.
                                        int ph = int.Parse(sch.ToString());

                                        if (SC > ph)
                                        {
                                            SC = ph;
                                        }

                                        while (1 == 1)
                                        {
                                            if (SI > SC)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[SI];
                                                SI++;
                                                thisLoan.Start_Calculation_in_Element = SI;
                                                Calculate_Internal_Rate_Of_return();
                                                if (thisLoan.Status == 9)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    IRR2 += thisLoan.internal_rate_of_return;
                                                }
                                            }
                                        }


                                        if (SI > 0)
                                        {
                                            SI--;
                                            if (IRR2 != 0)
                                            {
                                                thisLoan.internal_rate_of_return = IRR2 / SC;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // New loans: the amount owed at the start point is the disbursed balance
                        // adjusted by simple interest for the part of an interval not covered by
                        // whole periods, and Put_Into_IRR_Table begins the payment list with one
                        // zero per tuning period.
                        int SIIH = 0;
                        int days_since_last_instalment_payed = 0;
                        int d = 0;
                        string e = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(4, 4).ToString();

                        dt_Next_Interest_Date = DateTime.Parse(e);
                        dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                        if (kontinental_method == 1)
                        {
                            dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                        }
                        else
                        {
                            dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                        }

                        // d is the gap from disbursement to the first due date in day numbers.
                        // With interval 30, d 75 gives 1 tuning period and 15 leftover days; d 20
                        // gives none and 10 days short of a full interval, whose interest is then
                        // subtracted.
                        d = dayNumberNextDueDate - dayNumberDisbursment;

                        if (d < thisLoan.Number_of_days_between_Instalments)
                        {
                            number_of_tuning_periods = 0;
                            days_since_last_instalment_payed = (dayNumberDisbursment + thisLoan.Number_of_days_between_Instalments) - dayNumberNextDueDate;
                        }
                        else
                        {
                            number_of_tuning_periods = (d / thisLoan.Number_of_days_between_Instalments - 1);
                            days_since_last_instalment_payed = d - ((number_of_tuning_periods + 1) * thisLoan.Number_of_days_between_Instalments);

                        }

                        if (days_since_last_instalment_payed == 0)
                        {
                            thisLoan.Calculated_zero = thisLoan.Disburse_balance;
                        }
                        else
                        {
                            // Simple interest on the current balance, truncated to whole units; a
                            // balance of 100000 at rate 5 for 15 days with Below_fraction_line
                            // 36000 gives 208.
                            SIIH = (int)(thisLoan.Current_Balance * thisLoan.nominal_interest * days_since_last_instalment_payed / thisLoan.Below_fraction_line);
                            if (d < thisLoan.Number_of_days_between_Instalments)
                            {
                                SIIH = 0 - SIIH;
                            }

                            thisLoan.Calculated_zero = thisLoan.Disburse_balance + SIIH;
                        }

                        thisLoan.Start_Calculation_in_Element = 1;
                        if (thisLoan.Status != 9)
                        {
                            Calculate_Internal_Rate_Of_return();
                        }
                    }
                }
                int SJ = thisLoan.Status;
            }
            catch (Exception ex)
            {
                thisLoan.out_CalculationComments = thisLoan.out_CalculationComments + "CalculateLoan() error=" + ex.Message.ToString();
                Log.applogg(4, programName, "InitializeItCalculateLoanemsAtStart()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Walks forward from element and returns the first row whose due date is on or after
        /// dayNumberNextCapitalization, passing that date's day number out; if no row qualifies it
        /// returns last_element + 1, with dayNumber holding the last row's day number, or 0 when
        /// element already started past last_element.
        /// </summary>
        private int Find_Element_At_Capitalization(int element, int last_element, out int dayNumber)
        {
            dayNumber = 0;

            while (element <= last_element)
            {
                string e = thisLoan.Instalment_Date_Array[element].Substring(0, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                    thisLoan.Instalment_Date_Array[element].Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                    thisLoan.Instalment_Date_Array[element].Substring(4, 4).ToString();

                DateTime ws_dt_to_parse = DateTime.Parse(e);
                dayNumber = dnr360(ws_dt_to_parse);
                if (dayNumber >= dayNumberNextCapitalization)
                {
                    break;
                }
                element++;
            }

            return element;
        }

        /// <summary>
        /// One-period estimate for a single-payment plan: the return of row 0's payment over its
        /// balance is compounded over 365 days using the day-number distance from today to row 0's
        /// date. Example: balance 1000, payment 1010, 30 days: 0.01 compounded 365/30 ≈ 12.167
        /// times gives 0.129, stored as 12.9.
        /// </summary>
        private void Calculate_Internal_Rate_Of_return_2()
        {
            DateTime dt_to_parse;
            int date = 0;

            dt_to_parse = DateTime.Parse(thisLoan.Instalment_Date_Array[0].Substring(0, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[0].Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[0].Substring(4, 4).ToString());

            date = dnr360(dt_to_parse);

            date = date - dayNumberToday;

            double unit_1 = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
            // The period return, the exponent and the annual result are each rounded to three
            // decimals before the next step uses them.
            double unit_4 = Math.Round(((thisLoan.Instalment_To_Be_Payed_Array[0] / unit_1) - 1), 3);
            double unit_2 = Math.Round((double)365 / date, 3);
            double unit_3 = Math.Round(Math.Pow((1 + unit_4), unit_2) - 1, 3);
            thisLoan.internal_rate_of_return = Math.Round((unit_3 * 100), 3);
        }

        /// <summary>
        /// Solves for the periodic rate r at which the payments in ws_Instalments_To_Be_Payed,
        /// discounted period by period, add up to Calculated_zero, using Newton's method: n is the
        /// remaining difference and unit_2 its derivative with respect to r. The first guess is
        /// start_value_for_iteration, or termin_interest_rate when that is 0, and the solved rate
        /// is stored back as the start value for the next call.
        /// </summary>
        public void Calculate_Internal_Rate_Of_return()
        {
            int x = 0;
            int z = 0;

            x = thisLoan.Number_of_Instalments;

            ws_Instalments_To_Be_Payed = new double[602];

            for (z = 0; z < 601; z++)
            {
                ws_Instalments_To_Be_Payed[z] = 0;
            }

            Put_Into_IRR_Table();

            double r = 0;
            double u = 0;
            double p = 0;
            double n = 0;
            double unit_2 = 0;
            double newvalue = 0;
            double newdifference = 0;
            double okdifference = 0.0001;
            int q = 0;
            int i = 0;
            int number_of_periods = 0;

            if (thisLoan.start_value_for_iteration == 0)
            {
                thisLoan.start_value_for_iteration = (double)thisLoan.termin_interest_rate;
            }

            r = (double)thisLoan.start_value_for_iteration;

            // New loans discount over the tuning periods plus the instalments; existing loans over
            // Number_of_Instalments slots, which Put_Into_IRR_Table fills from the start row and
            // leaves at zero past its count.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                number_of_periods = ws_Total_Number_of_Periods;
            }
            else
            {
                number_of_periods = x;
            }

            q = q + 1;
            u = 1 + r;
            p = u;
            n = thisLoan.Calculated_zero;
            unit_2 = 0;

            // After step i, p is (1+r)^(i+2), so payment i was discounted by (1+r)^(i+1) and its
            // derivative term is (i+1)·payment/(1+r)^(i+2).
            for (i = 0; i < number_of_periods; i++)
            {
                n = n - (ws_Instalments_To_Be_Payed[i] / p);
                p = p * u;
                unit_2 = unit_2 + ((i + 1) * ws_Instalments_To_Be_Payed[i] / p);
            }

            newvalue = r - (n / unit_2);
            newdifference = newvalue - r;
            // Only a step that raises r by at least okdifference is taken. The loop below
            // continues while the last step raised r by more than that, so a step that lowers r or
            // moves it less ends the search and newvalue is the result.
            if (newdifference >= okdifference)
            {
                r = newvalue;
            }
 
            // The pass count is checked after the loop: more than 55 passes marks Status 9 and
            // clears the rate.
            int max_no_of_iterations = 55;

            while (newdifference > okdifference)
            {

                q = q + 1;
                u = 1 + r;
                p = u;
                n = thisLoan.Calculated_zero;
                unit_2 = 0;

                for (i = 0; i < number_of_periods; i++)
                {
                    n = n - (ws_Instalments_To_Be_Payed[i] / p);
                    p = p * u;
                    unit_2 = unit_2 + ((i + 1) * ws_Instalments_To_Be_Payed[i] / p);
                }

                newvalue = r - (n / unit_2);
                newdifference = newvalue - r;
                if (newdifference >= okdifference)
                {
                    r = newvalue;
                }
            }

            if (q > max_no_of_iterations)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt052>");
                thisLoan.internal_rate_of_return = 0;
            }

            if (thisLoan.Status != 9)
            {
                double ans = 0;
                // The periodic rate is compounded over Number_of_Instalments_each_year and given
                // in percent; 0.01 a month over 12 gives about 12.68.
                ans = (Math.Pow(1 + newvalue, thisLoan.Number_of_Instalments_each_year) - 1) * 100;

                // A result above 1000 percent is rejected with Status 7 and a message key.
                if (ans > 1000)
                {
                    thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt053>");

                    thisLoan.Status = 7;
                    thisLoan.internal_rate_of_return = 0;
                }
                else
                {
                    thisLoan.internal_rate_of_return = ans;
                }

                thisLoan.start_value_for_iteration = newvalue;
            }

        }

        /// <summary>
        /// Fills the cash-flow array for the solver and sets ws_Total_Number_of_Periods, which the
        /// solver reads right after. Loans not marked EXISTS or EXISTING get one zero per tuning
        /// period, then the payments of rows 1 to Number_of_Instalments; example: a due date 75 day
        /// numbers after disbursement with interval 30 gives 75/30 − 1 = 1 tuning period, so slot 0
        /// is 0 and row 1's payment lands in slot 1. Existing loans copy Number_of_Instalments −
        /// Start_Calculation_in_Element payments from the start row.
        /// </summary>
        public void Put_Into_IRR_Table()
        {
            int x = 0;
            int i = 1;
            int ws_date = 0;
            int ws_number_of_Instalments = thisLoan.Number_of_Instalments + 1;
            if ((thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0) && (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0))
            {

                ws_date = dayNumberNextDueDate - dayNumberDisbursment;

                if (ws_date <= thisLoan.Number_of_days_between_Instalments)
                {
                    number_of_tuning_periods = 0;
                }
                else
                {
                    number_of_tuning_periods = ((ws_date / thisLoan.Number_of_days_between_Instalments) - 1);
                }

                ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + number_of_tuning_periods;

                if (number_of_tuning_periods > 0)
                {
                    for (int hg = 0; hg < number_of_tuning_periods; hg++)
                    {
                        ws_Instalments_To_Be_Payed[x] = 0;
                        x++;
                    }
                }

                while (i < ws_number_of_Instalments)
                {
                    ws_Instalments_To_Be_Payed[x] = thisLoan.Instalment_To_Be_Payed_Array[i];
                    i++;
                    x++;
                }

                if (thisLoan.start_value_for_iteration == 0)
                {
                    thisLoan.start_value_for_iteration = (double)thisLoan.termin_interest_rate;
                }
            }
            else
            {
                x = 0;
                i = 0;
                ws_date = 0;

                if (thisLoan.Start_Calculation_in_Element > 0)
                {
                    ws_Total_Number_of_Periods = (thisLoan.Number_of_Instalments - thisLoan.Start_Calculation_in_Element);
                    i = (int)thisLoan.Start_Calculation_in_Element;
                }
                else
                {
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments;
                }

                while (x < ws_Total_Number_of_Periods)
                {
                    ws_Instalments_To_Be_Payed[x] = thisLoan.Instalment_To_Be_Payed_Array[i];
                    i++;
                    x++;
                }
            }
        }

        /// <summary>
        /// Advances the plan one event at a time until the balance is no longer positive. Each pass
        /// applies due rate or instalment changes, accrues interest up to dayNumberNextAction, then
        /// runs the actions that fall on that day number in the fixed order month end, due date,
        /// capitalization day, year end. Because Calculate_dayNumberNextAction only ever picks a
        /// month end or a due date, capitalization and year-end actions fire only when their day
        /// numbers coincide with one of those.
        /// </summary>
        private void Calculate_Repayment_Plan()
        {
            while (thisLoan.Balance_to_be_repayed_from_now > 0)
            {
                // Runaway guard: past 597 rows or 50 years the plan is cut off with Status 1, and
                // the remaining balance with accrued interest and fee becomes the instalment.
                if ((thisLoan.Instalments_Index > 597) || (thisLoan.Year_Index > 50))
                {
                    thisLoan.Status = 1;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt054>");
                    ws_instalment = thisLoan.Balance_to_be_repayed_from_now + ws_interest_accrued + ws_fee_accrued;
                    thisLoan.Balance_to_be_repayed_from_now = 0;
                    return;
                }

                Find_Any_Repayment_changes();
                // Interest is accrued before the actions, since a due date or capitalization day
                // uses the sums up to that day.
                Calculate_Interest();

                if (dayNumberNextAction == dayNumberNextEndOfMonth)
                {
                    Calculate_End_Of_Month();
                }

                if (dayNumberNextAction == dayNumberNextDueDate)
                {
                    Calculate_Next_DueDate();
                }

                // When interest is capitalized at each due date, Calculate_Next_DueDate does it,
                // so the separate capitalization day is skipped.
                if ((dayNumberNextAction == dayNumberNextCapDay) && (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") != 0))
                {
                    do_capitalization();
                }

                if (dayNumberNextAction == dayNumberEndOfYear)
                {
                    Process_End_of_Year();
                }

                if (Switch_Administration_Fee_to_Be_Added)
                {
                    Calculate_Administration_Fee();
                }

                Calculate_dayNumberNextAction();

                // Repeats the closing test with the values stored by the last due date and ends
                // the plan when it holds.
                if (closing_Balance <= closing_Instalment)
                {
                    Switch_Last_Instalment = true;
                    thisLoan.Balance_to_be_repayed_from_now = 0;
                }

                if ((thisLoan.Balance_to_be_repayed_from_now == 0) || (Switch_Last_Instalment))
                {
                    Calculate_Last_Instalment();
                }
            }
        }

        /// <summary>
        /// Records where the plan ended. The balance must already be zero, otherwise Status 9 is
        /// set. The last due date is stored as ddMMyyyy from characters 0–1, 3–4 and 6–9 of the
        /// date's text, which relies on the current culture printing day, month and four-digit year
        /// in that layout. Existing loans count one more instalment than the row index because
        /// their due-date rows start at 0.
        /// </summary>
        public void Prepare_Last_instalment()
        {

            if (thisLoan.Balance_to_be_repayed_from_now != 0)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt055>");
            }
            else
            {
                string y, x = dt_next_due_date.ToString();
                y = x.Substring(0, 2).ToString() + x.Substring(3, 2).ToString() + x.Substring(6, 4).ToString();
                thisLoan.date_last_due_date = y;
                thisLoan.Last_Instalment_for_this_Loan = ws_instalment;
                thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;
            }

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 || thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0)
            {
                thisLoan.Number_of_Instalments = thisLoan.Instalments_Index + 1;
            }
            else
            {
                thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;
            }
        }

        /// <summary>
        /// Sets Status 1 and adds a message key; no fee amount is computed here.
        /// </summary>
        public void Calculate_Administration_Fee()
        {
            thisLoan.Status = 1;
            thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt056>");
        }

        public void Calculate_Investment_management_Fee()
        {
        }

        /// <summary>
        /// For existing loans, compares the balance with the planned balance. Arrears above one
        /// instalment set Switch_Arrears 2 and a message key. Smaller arrears set 1: interest for
        /// the days from the due date to today is added to Incurred_Interest, the due date moves
        /// one interval on and the planned balance becomes the current one. Example: planned 50000,
        /// current 50800, instalment 1000: 800 is within one instalment, and 12 days at rate 5 with
        /// Below_fraction_line 36000 on a balance to repay of 50800 add about 84.67.
        /// </summary>
        public void Check_if_Arrears()
        {
            Switch_Arrears = 0;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
            {
                if (thisLoan.Current_Balance <= thisLoan.Balance_according_plan)
                {

                }
                else
                {
                    Switch_Arrears = 1;

                    var ts = dt_date_today - dt_next_due_date;
                    double days = ts.TotalDays;
                    numberOfInterestDays = (int)days;

                    arrears_amount = thisLoan.Current_Balance - thisLoan.Balance_according_plan;
                    if (arrears_amount > thisLoan.Instalment_on_loan)
                    {
                        Switch_Arrears = 2;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt057>");
                    }
                    else
                    {
                        ts = dt_date_today - dt_next_due_date;
                        days = ts.TotalDays;
                        numberOfInterestDays = (int)days;

                        ws_interest = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * numberOfInterestDays) / thisLoan.Below_fraction_line;
                        thisLoan.Incurred_Interest = thisLoan.Incurred_Interest + ws_interest;
                        dt_Old_Interest_Date = dt_date_today;
                        dayNumberNextDueDate = dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
                        thisLoan.Balance_according_plan = thisLoan.Current_Balance;
                    }
                }
            }
        }

        /// <summary>
        /// Accrues simple interest on the outstanding balance from the previous interest day to
        /// dayNumberNextAction, adds it to the running sum ws_sum_interest and to
        /// calulated_Interest, and moves the previous interest day on.
        /// </summary>
        public void Calculate_Interest()
        {
            int dpdd = 0;

            if (kontinental_method == 1)
            {
                dpdd = dayNumberNextAction;
            }
            else
            {
                if (dayNumberNextAction == dayNumberNextEndOfMonth)
                {
                    dat360(dayNumberNextAction);
                    dpdd = dayNumberNextAction;
                    dayNumberNextInterestCalculation = dayNumberNextAction;
                }
                else
                {
                    dat360(dayNumberNextAction);
                    dpdd = dayNumberNextAction;
                    dayNumberNextInterestCalculation = dpdd;
                }
            }
            if (kontinental_method == 1)
            {
                dayNumberNextInterestCalculation = dpdd;
                numberOfInterestDays = dayNumberNextInterestCalculation - dayNumberPreviousInterestCalculation;
            }
            else
            {
                // The other methods turn both day numbers back into calendar dates and count
                // actual days between them, so a stretch that crosses a 31st or the end of
                // February can count differently from the day-number difference.
                dt_NextInterestCalculation = dat360(dayNumberNextInterestCalculation);
                dt_PreviousInterestCalculation = dat360(dayNumberPreviousInterestCalculation);
                var ts = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                double days = ts.TotalDays;
                numberOfInterestDays = (int)days;
                dayNumberNextInterestCalculation = dpdd;
            }
            // The rate is in percent, as the ×100 in the English denominator shows: balance 100000
            // at rate 5 over 30 days with Below_fraction_line 36000 gives 416.67.
            ws_interest = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * numberOfInterestDays) / thisLoan.Below_fraction_line;
            thisLoan.calulated_Interest = thisLoan.calulated_Interest + ws_interest;

            ws_sum_interest = ws_sum_interest + ws_interest;
            dayNumberPreviousInterestCalculation = dayNumberNextInterestCalculation;
        }

        /// <summary>
        /// Moves the month-end marker 30 day numbers on and, for existing loans with daily
        /// rounding, rounds the running interest total with Round_up_Interest_Daily.
        /// </summary>
        public void Calculate_End_Of_Month()
        {
            if (dayNumberDisbursment == dayNumberNextAction)
            {
                int tempdnr = dayNumberDisbursment;
                int tempdnr2 = dayNumberNextEndOfMonth;
            }

            dayNumberNextEndOfMonth = dayNumberNextEndOfMonth + 30;

            if ((thisLoan.RoundOff_Daily != 0) && (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0))
            {
                ws_interest = ws_sum_interest;
                if (ws_interest != 0)
                {
                    Round_up_Interest_Daily();
                    ws_sum_interest = ws_r;
                }
            }


        }

        /// <summary>
        /// Books one due date: capitalizes if due-date capitalization is set, applies any scheduled
        /// instalment change, splits the interest and fee since the previous due date out of the
        /// running sums, decides whether this is the last instalment, reduces the balance and
        /// writes the row at Instalments_Index. Unless this was the last instalment, it then moves
        /// the due date one interval on and increments the row index.
        /// </summary>
        public void Calculate_Next_DueDate()
        {
            if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0)
            {
                do_capitalization();
            }
            Check_Instalment_Changes();

            // On the first row the running interest is rounded with the capitalization rule before
            // it is split.
            if (thisLoan.Instalments_Index == 1)
            {
                ws_interest = ws_sum_interest;
                Round_up_Interest_at_kapitalization();
                ws_sum_interest = ws_r;
            }

            // Interest for this period is the running sum minus the snapshot at the previous due
            // date; the snapshot then moves up to the running sum, and both are rounded with the
            // daily rule when non-zero.
            ws_interest_to_DueDate = ws_sum_interest - ws_interest_previous_DueDate;
            ws_interest_previous_DueDate = ws_sum_interest;
            ws_interest = ws_interest_previous_DueDate;

            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_interest_previous_DueDate = ws_r;
            }

            ws_interest = ws_interest_to_DueDate;
            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_interest_to_DueDate = ws_r;
            }

            // Accrued interest is what has built up since the last capitalization and has not yet
            // been added to the balance.
            ws_interest_accrued = ws_sum_interest - ws_interest_previous_capitalization;
            ws_sum_fee = ws_sum_fee + ws_fee;
            ws_fee_to_DueDate = ws_sum_fee - ws_fee_previous_DueDate;
            ws_fee_previous_DueDate = ws_sum_fee;

            // Status 2 clears the interest and fee amounts for the row and the running sums.
            if (thisLoan.Status == 2)
            {
                ws_interest_to_DueDate = 0;
                ws_fee_to_DueDate = 0;
                ws_interest_accrued = 0;
                ws_fee_accrued = 0;
                ws_sum_interest = 0;
                ws_sum_fee = 0;
            }

            // closing_Instalment allows Percent_Last_Instalment on top of the instalment: 2000
            // with 10 gives 2200, so a balance plus accrued amounts of 2150 is settled in one last
            // payment instead of leaving a small remainder.
            closing_Instalment = ws_instalment + ((ws_instalment * thisLoan.Percent_Last_Instalment) / 100);
            closing_Balance = thisLoan.Balance_to_be_repayed_from_now + ws_interest_accrued + ws_fee_accrued;

            if (closing_Balance <= closing_Instalment)
            {
                Switch_Last_Instalment = true;
                do_capitalization();
                ws_interest = ws_interest_to_DueDate;
                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();
                    ws_interest_to_DueDate = ws_r;
                }
            }

            // The last payment is the whole balance, which by now includes the capitalized
            // interest and fee.
            if (Switch_Last_Instalment)
            {
                ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Balance_to_be_repayed_from_now = 0;
                Prepare_Last_instalment();
            }
            else
            {
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now - ws_instalment;
            }

            // A negative balance means the instalment overpaid; pending interest and fee are
            // capitalized against it.
            if (thisLoan.Balance_to_be_repayed_from_now < 0)
            {
                Switch_Loan_in_Credit = true;
                do_capitalization();
            }

            // Repayment part of the payment: an instalment of 1000 with interest 400 and fee 50
            // repays 550.
            ws_term_repayment = ws_instalment - ws_interest_to_DueDate - ws_fee_to_DueDate;

            if (Switch_Last_Instalment)
            {
                // For the last row this works out to zero, since the repayment already equals
                // instalment − interest − fee.
                ws_help_balance = ws_instalment - ws_term_repayment - ws_interest_to_DueDate - ws_fee_to_DueDate;
            }
            else
            {
                ws_help_balance = thisLoan.Balance_to_be_repayed_from_now + ws_fee_accrued + ws_interest_accrued;

            }

            if (Switch_Loan_in_Credit)
            {
                Switch_Loan_in_Credit = false;
                ws_help_balance = thisLoan.Balance_to_be_repayed_from_now;
            }


            ws_interest = ws_help_balance;
            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_help_balance = ws_r;
            }

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                Instalment_number = thisLoan.Instalments_Index - 1;
            }
            else Instalment_number = thisLoan.Instalments_Index;

            Instalment_number = thisLoan.Instalments_Index;

            thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = Instalment_number.ToString();
            // The row date is cut from dt_next_due_date's text at characters 0–1, 3–4 and 6–9,
            // with the same layout assumption as Prepare_Last_instalment.
            string x = dt_next_due_date.ToString();
            string h = x.Substring(0, 2).ToString() + x.Substring(3, 2).ToString() + x.Substring(6, 4).ToString();
            thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = h.ToString();
            thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = ws_interest_to_DueDate;
            thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = (int)ws_fee_to_DueDate;
            ws_first_fee = 0;
            // Repayment and payment are stored truncated to whole units, while interest and the
            // balance after payment keep their fractions.
            thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] = (int)ws_term_repayment;
            thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = ws_help_balance;
            thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = (int)ws_instalment;

            thisLoan.Instalment_Interest_Days_Array[thisLoan.Instalments_Index] = numberOfInterestDays;
            // The year row collects whole payments; Process_End_of_Year later subtracts interest
            // and fee from it to leave the repayment.
            thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] + (int)ws_instalment;
            thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)ws_instalment;

            ws_Year_Sum_Interest = ws_Year_Sum_Interest + ws_interest_to_DueDate;
            ws_Year_Sum_Fee = ws_Year_Sum_Fee + (int)ws_fee_to_DueDate;
            ws_Year_Sum_Instalment = ws_Year_Sum_Instalment + (int)ws_term_repayment;
            // The balance totals are lowered by each repayment rather than summed.
            ws_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed - ws_term_repayment;
            ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + (int)ws_instalment;
            ws_Instalment_Sum_Interest = ws_Instalment_Sum_Interest + (int)ws_interest_to_DueDate;
            ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + (int)ws_fee_to_DueDate;
            ws_Instalment_Sum_Instalment = ws_Instalment_Sum_Instalment + (int)ws_term_repayment;
            ws_Instalment_Sum_Balance_To_Be_Repayed = ws_Instalment_Sum_Balance_To_Be_Repayed - ws_term_repayment;
            ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + (int)ws_instalment;

            if (Switch_Last_Instalment == false)
            {
                // Next due date: one interval later on the 360-day scale, with its calendar date
                // from dat360.
                dayNumberNextDueDate = dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
                dt_next_due_date = dat360(dayNumberNextDueDate);
                thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
                dayNumberPreviousDueDate = dayNumberNextDueDate;

                // A running loan marked INSTALMENT that has passed its instalment count is closed
                // with one final row holding the whole remaining balance.
                if ((thisLoan.Status_if_loan_is_running.ToUpper().ToString().ToUpper().CompareTo("INSTALMENT") == 0) && thisLoan.Instalments_Index > thisLoan.Number_of_Instalments)
                {
                    do_capitalization();
                    ws_fee = 0;
                    Switch_Last_Instalment = true;
                    thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
                    thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = (int)thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Balance_to_be_repayed_from_now = 0;
                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;
                }
            }
        }

        /// <summary>
        /// Applies a scheduled instalment change at a due date. The change count text steers it:
        /// "F" becomes "G" and skips this due date, "G" applies the change at every later due date
        /// that passes the checks without counting down, "X" is not counted down, and a number
        /// counts down. A change applies as a percent if Future_change_instalment_change_percent is
        /// set, else as an amount, else by replacing the instalment with
        /// Future_change_new_instalment; the last two are capped at the outstanding balance.
        /// </summary>
        public void Check_Instalment_Changes()
        {

            if ((thisLoan.Future_change_number_of_instalment_changes != "0") ||
                    (thisLoan.Future_change_instalment_change_interval != 0) || (thisLoan.Future_change_obsDate != ""))
            {
                if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "F")
                {
                    thisLoan.Future_change_number_of_instalment_changes = "G";
                }
                else
                {
                    if ((thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G") ||
                        ((dayNumberInstalmentChange <= dayNumberNextDueDate) && (dayNumberInstalmentChange != 0 || ws_number_of_instalment_changes != 0)))
                    {
                        changes++;
                        int h;

                        // No change while still inside the instalment-free periods, when there is
                        // neither a grace period nor a change date, or before the change date.
                        if ((thisLoan.Number_of_exempt_from_repayment >= thisLoan.Instalments_Index) ||
                                ((thisLoan.Number_of_exempt_from_repayment == 0) && (thisLoan.Future_change_obsDate.ToString().CompareTo("") == 0)) ||
                                (dayNumberFutureChangeObsDate > dayNumberNextDueDate))
                        {
                            return;
                        }

                        bool change_allowed = (ws_number_of_instalment_changes > 0) || (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G");

                        if ((thisLoan.Future_change_instalment_change_percent != 0) && change_allowed)
                        {
                            // Percent change: an instalment of 2000 at 5 becomes 2100.
                            ws_instalment = ws_instalment + ((ws_instalment * thisLoan.Future_change_instalment_change_percent) / 100);
                            if (!Switch_In_Finnts)
                            {
                                string xx = dt_next_due_date.ToString();
                                string tt = xx.Substring(0, 2).ToString() + xx.Substring(3, 2).ToString() + xx.Substring(6, 4).ToString();
                                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + tt + ">txt058" + thisLoan.Future_change_instalment_change_percent.ToString() + ">txt059" + ws_instalment.ToString());
                            }
                        }
                        else
                        {
                            if (thisLoan.Future_change_instalment_change_amount != 0)
                            {
                                if (change_allowed)
                                {
                                    ws_instalment = ws_instalment + thisLoan.Future_change_instalment_change_amount;
                                    if (!Switch_In_Finnts)
                                    {
                                        string xx = dt_next_due_date.ToString();

                                        string tt = xx.Substring(0, 2).ToString() + xx.Substring(3, 2).ToString() + xx.Substring(6, 4).ToString();
                                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + tt + ">txt060> " + ws_instalment.ToString());
                                    }
                                }

                                if (ws_instalment > thisLoan.Balance_to_be_repayed_from_now)
                                {
                                    ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
                                }
                            }
                            else
                            {
                                if (change_allowed)
                                {
                                    ws_instalment = thisLoan.Future_change_new_instalment;
                                    if (!Switch_In_Finnts)
                                    {
                                        string xx = dt_next_due_date.ToString();

                                        string tt = xx.Substring(0, 2).ToString() + xx.Substring(3, 2).ToString() + xx.Substring(6, 4).ToString();
                                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + tt + ">txt060> " + ws_instalment.ToString());
                                    }
                                }

                                if (ws_instalment > thisLoan.Balance_to_be_repayed_from_now)
                                {
                                    ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
                                }
                            }
                        }

                        if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() != "G")
                        {
                            if ((thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() != "X"))
                            {
                                if (ws_number_of_instalment_changes > 0)
                                {
                                    ws_number_of_instalment_changes--;
                                }
                            }

                            // After a counted change the next one is scheduled
                            // Future_change_instalment_change_interval years later, at 360 day
                            // numbers a year, or switched off when the interval is 0.
                            h = thisLoan.Future_change_instalment_change_interval;
                            if (h > 0)
                            {
                                dayNumberInstalmentChange = dayNumberInstalmentChange + (h * 360);
                            }
                            else
                            {
                                dayNumberInstalmentChange = 0;
                            }
                        }

                        // With one change or none left, no further change day is kept.
                        if (ws_number_of_instalment_changes <= 1)
                        {
                            dayNumberInstalmentChange = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ties go to the due date; Calculate_Repayment_Plan then also runs the month-end step,
        /// because both day numbers match the next action.
        /// </summary>
        public void Calculate_dayNumberNextAction()
        {
            if (dayNumberNextEndOfMonth < dayNumberNextDueDate)
            {
                dayNumberNextAction = dayNumberNextEndOfMonth;
            }
            else
            {
                dayNumberNextAction = dayNumberNextDueDate;
            }
        }

        /// <summary>
        /// Applies changes falling on or before the next event: a new instalment from its date, a
        /// new rate from a future date, and a new rate or recalculated instalment on a running
        /// loan. Before a rate switch, interest up to the switch day is booked at the old rate and
        /// the previous interest day moves to the switch day, so Calculate_Interest charges the new
        /// rate only from there.
        /// </summary>
        public void Find_Any_Repayment_changes()
        {
            DateTime ws_empty_dateTime = new DateTime();

            // A new instalment of 0, a negative one or 999999999 is not applied.
            if ((dayNumberInstalmentChange <= dayNumberNextAction) && dayNumberInstalmentChange != 0 && thisLoan.Future_change_new_instalment != 0 && thisLoan.Future_change_new_instalment > 0 && thisLoan.Future_change_new_instalment != 999999999)
            {
                ws_instalment = thisLoan.Future_change_new_instalment;
                dayNumberInstalmentChange = 0;
                if (!Switch_In_Finnts)
                {
                    thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt061>" + thisLoan.Future_change_new_instalment.ToString() + ">txt062>" + thisLoan.Future_change_obsDate.ToString());
                }
            }

            if ((DateTime.Compare(dt_Future_change_new_interest_rate_from_date, ws_empty_dateTime) != 0) &&
                    (dayNumberNewInterestRateFrom <= dayNumberNextAction && dayNumberNewInterestRateFrom != 0))
            {
                changes++;
                if (kontinental_method == 1)
                {
                    dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                else
                {
                    dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }

                if ((dayNumberNewInterestRateFrom <= dayNumberNextAction) && dayNumberNewInterestRateFrom != 0)
                {
                    dat360(dayNumberNewInterestRateFrom);
                    // A new rate of 999999999 is not applied, but the change day is still cleared.
                    if (!(thisLoan.Future_change_new_interest_rate.ToString().CompareTo("999999999") == 0))
                    {
                        numberOfInterestDays = dayNumberNewInterestRateFrom - dayNumberPreviousInterestCalculation;

                        ws_interest = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * numberOfInterestDays) / thisLoan.Below_fraction_line;

                        thisLoan.calulated_Interest = thisLoan.calulated_Interest + ws_interest;
                        ws_sum_interest = ws_sum_interest + ws_interest;
                        ws_current_Interest_Rate = thisLoan.Future_change_new_interest_rate;
                        dayNumberPreviousInterestCalculation = dayNumberNewInterestRateFrom;

                        if (!Switch_In_Finnts)
                        {
                            string xx = dt_next_due_date.ToString();

                            string tt = xx.Substring(0, 2).ToString() + xx.Substring(3, 2).ToString() + xx.Substring(6, 4).ToString();
                            thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt063>" + thisLoan.Future_change_new_interest_rate.ToString() + ">txt064>" + thisLoan.Future_change_new_interest_rate_from_date.ToString());
                        }
                    }
                    dayNumberNewInterestRateFrom = 0;
                    dayNumberNewInterestRateOnRunningLoan = 0;
                }
            }

            // A running-loan change that falls exactly on the next event day is applied on the
            // following pass instead.
            if (((dayNumberNewInterestRateOnRunningLoan != 0) && (dayNumberNewInterestRateOnRunningLoan <= dayNumberNextAction))
                   && (dayNumberNewInterestRateOnRunningLoan != dayNumberNextAction))
            {
                changes = 1;
                // A new rate of 999.999 skips the rate part, and a recalculated instalment of
                // 9999999999 skips the instalment part.
                if (thisLoan.new_nominal_interest_rate_for_existing_loan != 999.999)
                {
                    numberOfInterestDays = dayNumberNewInterestRateOnRunningLoan - dayNumberPreviousInterestCalculation;

                    ws_interest = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * numberOfInterestDays) / thisLoan.Below_fraction_line;
                    ws_current_Interest_Rate = thisLoan.new_nominal_interest_rate_for_existing_loan;

                    thisLoan.calulated_Interest = thisLoan.calulated_Interest + ws_interest;
                    ws_sum_interest = ws_sum_interest + ws_interest;
                    dayNumberPreviousInterestCalculation = dayNumberNewInterestRateOnRunningLoan;

                    if (!Switch_In_Finnts)
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt063>" + thisLoan.new_nominal_interest_rate_for_existing_loan.ToString() + ">txt064>" + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString());
                    }
                    dayNumberNewInterestRateOnRunningLoan = 0;
                    dt_New_Interest_Rate_on_Running_Loan = ws_empty_dateTime;
                }

                if (thisLoan.recalculated_instalment_on_existing_loan != 9999999999.0)
                {
                    if (!Switch_In_Finnts)
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt061>" + thisLoan.recalculated_instalment_on_existing_loan.ToString() + ">txt062>" + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString());
                    }
                    ws_instalment = thisLoan.recalculated_instalment_on_existing_loan;
                    dayNumberNewInterestRateOnRunningLoan = 0;
                    dt_New_Interest_Rate_on_Running_Loan = ws_empty_dateTime;
                }
            }

        }

        /// <summary>
        /// Closes the current year row and opens the next. The closed row keeps the balance and
        /// turns its collected payments into repayment by subtracting interest and fee. For the
        /// English method the interest denominator becomes the days of the new year times 100,
        /// 36500 or 36600, taken from the Julian calendar. The next year end is the day number of
        /// day 31 of month 12 of the new year, which dnr360 counts as day 30.
        /// </summary>
        public void Process_End_of_Year()
        {
            try
            {
                int SCTRCAL09 = 0;
                // A zero balance leaves the year row to Calculate_Last_Instalment.
                if (thisLoan.Balance_to_be_repayed_from_now != 0)
                {
                    thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = current_Year.ToString();
                    thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Interest_Array[thisLoan.Year_Index] - thisLoan.Year_Fee_Array[thisLoan.Year_Index];

                    thisLoan.Year_Index = thisLoan.Year_Index + 1;
                    current_Year = current_Year + 1;

                    if (english_method == 2)
                    {
                        JulianCalendar ws_cal4 = new JulianCalendar();
                        SCTRCAL09 = current_Year;
                        int days = ws_cal4.GetDaysInYear(SCTRCAL09);
                        thisLoan.Below_fraction_line = days * 100;
                    }

                    thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = current_Year.ToString();

                    JulianCalendar cal = new JulianCalendar();
                    SCTRCAL09 = current_Year;
                    int daysInYear = cal.GetDaysInYear(SCTRCAL09);

                    if (english_method == 2)
                    {
                        thisLoan.Below_fraction_line = daysInYear * 100;
                    }

                    string ws_date_to_parse = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator +
                        current_Year.ToString();

                    dt_end_of_year_date = DateTime.Parse(ws_date_to_parse);
                    dayNumberEndOfYear = dnr360(dt_end_of_year_date);
                }
                int wse = thisLoan.Status;
            }
            catch (Exception ex)
            {
                thisLoan.CalculationComments = "Fatal error.  No calculation done, " + ex.Message.ToString();
                Log.applogg(4, programName, "Process_End_of_Year()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Sets current_Year and dayNumberEndOfYear from the start date: disbursement for new
        /// loans, the interest-calculated-to date for existing ones. The year is worked out twice,
        /// first through the Julian calendar and then from DateTime.Year, and the second result is
        /// what remains in the fields.
        /// </summary>
        public void Find_First_End_of_Year()
        {
            try
            {
                int SCTRCAL09 = 0;

                string ws_date_to_parse;
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                {
                    ws_date_to_parse = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                }
                else
                {
                    ws_date_to_parse = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                }

                DateTime ws_dt_to_parse = DateTime.Parse(ws_date_to_parse);

                System.Globalization.Calendar[] cals = new System.Globalization.Calendar[] {
                        new System.Globalization.JulianCalendar() };

                SCTRCAL09 = cals[0].GetYear(ws_dt_to_parse);
                current_Year = SCTRCAL09;
                ws_date_to_parse = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator + SCTRCAL09.ToString();
                dt_end_of_year_date = DateTime.Parse(ws_date_to_parse);
                dayNumberEndOfYear = dnr360(dt_end_of_year_date);

                SCTRCAL09 = ws_dt_to_parse.Year;
                current_Year = SCTRCAL09;
                ws_date_to_parse = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator + SCTRCAL09.ToString();
                dt_end_of_year_date = DateTime.Parse(ws_date_to_parse);
                dayNumberEndOfYear = dnr360(dt_end_of_year_date);
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "Find_First_End_of_Year()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Moves the text due date ws_Next_Due_Date on by Number_of_days_between_Instalments / 30
        /// months, keeping the day and wrapping past month 12 into the next year, and moves
        /// dayNumberNextDueDate on by the interval. Example: day 15, month 11 and interval 90 give
        /// month 14, written as month 02 of the next year.
        /// </summary>
        public void Find_Next_Due_date()
        {
            try
            {
                string w_dt_to_parse = ws_Next_Due_Date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    ws_Next_Due_Date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    ws_Next_Due_Date.Substring(4, 4).ToString();

                int w_dd = 0;
                int w_mm = 0;
                int w_yyyy = 0;
                int w_y_dd = 0;
                int w_y_mm = 0;
                w_dd = int.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
                w_mm = int.Parse(ws_Next_Due_Date.Substring(2, 2).ToString());
                w_yyyy = int.Parse(ws_Next_Due_Date.Substring(4, 4).ToString());
                w_y_dd = w_dd;
                w_y_mm = w_mm + (thisLoan.Number_of_days_between_Instalments / 30);
                next_yyyy = w_yyyy;
                if (w_y_mm > 12)
                {
                    w_y_mm = w_y_mm - 12;
                    next_yyyy = w_yyyy + 1;
                }

                if (w_y_dd < 10)
                {
                    ws_Next_Due_Date = "0" + w_y_dd.ToString();
                }
                else
                {
                    ws_Next_Due_Date = w_y_dd.ToString();
                }

                if (w_y_mm < 10)
                {
                    ws_Next_Due_Date = ws_Next_Due_Date.ToString() + "0" + w_y_mm.ToString();
                }
                else
                {
                    ws_Next_Due_Date = ws_Next_Due_Date.ToString() + w_y_mm.ToString();
                }

                ws_Next_Due_Date = ws_Next_Due_Date.ToString() + next_yyyy.ToString();

                dayNumberNextDueDate = dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "Find_Next_Due_date()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Finishes the summaries when the plan ends: the current year row takes the closing
        /// balance and its payable total less interest and fee as repayment, then the instalment
        /// sums are adjusted against row 0's balance.
        /// </summary>
        public void Calculate_Last_Instalment()
        {
            try
            {
                int wee;
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Year_Instalment_Array[thisLoan.Year_Index] =
                    thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Interest_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Fee_Array[thisLoan.Year_Index];

                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                {
                    wee = int.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
                    // For existing loans whose capitalization and instalment frequencies differ,
                    // unless the due day is 30, row 0's amounts and the instalment sums are
                    // cleared and no adjustment is made.
                    if (thisLoan.Number_of_capitalization_each_year != thisLoan.Number_of_Instalments_each_year && wee != 30)
                    {
                        thisLoan.Instalment_Interest_Array[0] = 0;
                        thisLoan.Instalment_Fee_Array[0] = 0;
                        thisLoan.Instalment_Instalment_Array[0] = 0;
                        ws_Instalment_Sum_Interest = 0;
                        ws_Instalment_Sum_Fee = 0;
                        ws_Instalment_Sum_Instalment = 0;
                        return;
                    }
                }



                // ws_v1 is row 0's balance minus the repayment sum plus row 0's repayment; a
                // non-zero value is moved from the interest sum into the repayment sum, which
                // brings that sum to row 0's balance plus row 0's repayment, up to truncation.
                // Example: balance 10000, repayment sum 9990 and row 0's repayment 0 move 10 from
                // interest to repayment.
                double ws_v1 = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0] - ws_Instalment_Sum_Instalment;

                ws_v1 = ws_v1 + thisLoan.Instalment_Instalment_Array[0];

                if (ws_v1 != 0)
                {
                    ws_Instalment_Sum_Instalment = ws_Instalment_Sum_Instalment + (int)ws_v1;
                    ws_Instalment_Sum_Interest = ws_Instalment_Sum_Interest - (int)ws_v1;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "Calculate_Last_Instalment()", ex.Message.ToString());
            }



        }

        /// <summary>
        /// Sets up everything the plan loop needs before its first pass: the working instalment,
        /// fee and rate, the opening row, the previous and next interest days, the first month end,
        /// the capitalization schedule, the change days and the administration fee day. New loans
        /// start at disbursement with a row 0 for it; existing loans start at the
        /// interest-calculated-to date with balances, incurred interest and this year's figures
        /// from the Loan. It relies on Find_First_End_of_Year having set dayNumberEndOfYear, which
        /// the half-year and quarter schedules count back from.
        /// </summary>
        public void Calculate_zero_Instalment()
        {
            try
            {
                ws_fee = thisLoan.Instalment_Fee;
                ws_current_Interest_Rate = thisLoan.nominal_interest;
                ws_instalment = thisLoan.Instalment_on_loan;
                try
                {
                    // A non-numeric count such as F, G or X leaves ws_number_of_instalment_changes
                    // at its earlier value.
                    ws_number_of_instalment_changes = int.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString());
                }
                catch
                {
                    ws_start_number_of_istalment_changes = 0;
                }

                string ws_date_to_parse;
                DateTime ws_dt_to_parse;

                string ws_date_to_parse1;
                DateTime ws_dt_to_parse1;

                int wse;
                DateTime ws_dt_to_parse2;
                DateTime ws_dt_to_parse3;
                // New loans, and new loans to be treated as existing, start at disbursement.
                if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0 ||
                    (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0))
                {
                    ws_date_to_parse = " ";
                    ws_date_to_parse = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                    dt_Old_Interest_Date = DateTime.Parse(ws_date_to_parse);

                    if (kontinental_method == 1)
                    {
                        dayNumberDisbursment = dnr360(dt_Old_Interest_Date);
                    }
                    else
                    {
                        dayNumberDisbursment = dnr360(dt_Old_Interest_Date);
                    }

                    ws_date_to_parse = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    dt_Next_Interest_Date = DateTime.Parse(ws_date_to_parse);
                    thisLoan.date_last_due_date = dt_next_due_date.ToString();

                    if (kontinental_method == 1)
                    {
                        dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                        dayNumberNextInterestCalculation = dayNumberNextDueDate;
                        dayNumberPreviousInterestCalculation = dayNumberDisbursment;
                    }
                    else
                    {
                        dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                        dayNumberNextInterestCalculation = dayNumberNextDueDate;
                        dayNumberPreviousInterestCalculation = dayNumberDisbursment;
                    }

                    dayNumberNextAction = dayNumberNextDueDate;

                    // ValidationMethod 1 moves the interest start one day back, so the
                    // disbursement day itself earns interest.
                    if (thisLoan.ValidationMethod.ToUpper().CompareTo("1") == 0)
                    {
                        dayNumberPreviousInterestCalculation = dayNumberPreviousInterestCalculation - 1;
                    }

                    thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                    ws_balance = thisLoan.Current_Balance;
                    // Row 0 is the disbursement row: its date is the disbursement date and its
                    // payment and fee are the arrangement fee, which also opens the year and
                    // instalment totals.
                    thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = ">txt088>";
                    thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = thisLoan.date_for_disbursement;
                    thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = 0;
                    thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee;
                    thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Arrangement_fee;
                    thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee;
                    thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                    thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                    ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + thisLoan.Arrangement_fee;
                    ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + thisLoan.Arrangement_fee;
                    ws_Year_Sum_Fee = ws_Year_Sum_Fee + thisLoan.Arrangement_fee;
                    ws_Year_Sum_Balance_To_Be_Repayed = thisLoan.Balance_to_be_repayed_from_now;
                    ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + thisLoan.Arrangement_fee;

                    // CompareTo("") > 0 holds for any non-empty text, so the block runs whenever a
                    // date was given.
                    if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                    {
                        ws_date_to_parse = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();

                        dt_Future_change_new_interest_rate_from_date = DateTime.Parse(ws_date_to_parse);
                        dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);

                        // For a new loan treated as existing, the instalment change is tied to the
                        // rate-change day.
                        if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
                        {
                            dayNumberInstalmentChange = dayNumberNewInterestRateFrom;
                        }
                        bool tmp = Switch_In_Finnts;
                    }

                    if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0)
                    {
                        ws_date_to_parse = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();

                        dt_New_Interest_Rate_on_Running_Loan = DateTime.Parse(ws_date_to_parse);
                        dayNumberNewInterestRateOnRunningLoan = dnr360(dt_New_Interest_Rate_on_Running_Loan);
                    }

                    // The first month end is day 30 of the disbursement month; fixStringDate
                    // lowers it to a valid February day and reports the lowered days in
                    // ws_daysToBeAdded, which are added back so the day number is still that of
                    // day 30.
                    ws_date_to_parse1 = "30" + thisLoan.currentDateSeparator + thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator + thisLoan.date_for_disbursement.Substring(4, 4).ToString();

                    ws_dt_to_parse = DateTime.Parse(fixStringDate(ws_date_to_parse1));

                    dayNumberNextEndOfMonth = dnr360(ws_dt_to_parse);
                    dayNumberNextEndOfMonth = dayNumberNextEndOfMonth + ws_daysToBeAdded;
                    // The administration fee day is one 360-day year after the first month end.
                    dayNumberNextAdmFee = dayNumberNextEndOfMonth + 360;
                    ws_dt_to_parse = dat360(dayNumberNextAdmFee);

                    if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                    {
                        ws_date_to_parse = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                            thisLoan.Future_change_obsDate.Substring(4, 4).ToString();

                        dt_InstalmentChange = DateTime.Parse(ws_date_to_parse);
                        dayNumberInstalmentChange = dnr360(dt_InstalmentChange);
                        bool tmp = Switch_In_Finnts;
                    }

                    wse = int.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString());

                    // Capitalization schedule by count per year: 0 none, 1 on day 30 of month 12
                    // of the disbursement year every 360, 2 on the half-year or year end every
                    // 180, 4 on the next quarter end every 90, 12 on each month end every 30;
                    // other counts leave the fields as they were.
                    if (thisLoan.Number_of_capitalization_each_year == 0)
                    {
                        dayNumberNextCapitalization = 0;
                        Number_of_Capitalization_Days = 0;
                    }
                    else
                    {
                        if (thisLoan.Number_of_capitalization_each_year == 1)
                        {
                            ws_date_to_parse1 = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "12" + DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                            ws_dt_to_parse1 = DateTime.Parse(ws_date_to_parse1);
                            dayNumberNextCapDay = dnr360(ws_dt_to_parse1);
                            Number_of_Capitalization_Days = 360;
                        }
                        else
                        {
                            if (thisLoan.Number_of_capitalization_each_year == 2)
                            {
                                if (wse < 7)
                                {
                                    ws_date_to_parse1 = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "06" + DateTimeFormatInfo.CurrentInfo.DateSeparator + dt_end_of_year_date.Year.ToString();
                                    ws_dt_to_parse1 = DateTime.Parse(ws_date_to_parse1);
                                    dayNumberNextCapDay = dnr360(ws_dt_to_parse1);
                                }
                                else
                                {
                                    dayNumberNextCapDay = dayNumberEndOfYear;
                                }
                                Number_of_Capitalization_Days = 180;
                            }
                            else
                            {
                                if (thisLoan.Number_of_capitalization_each_year == 4)
                                {
                                    // Quarter ends are counted back from the year end: a
                                    // disbursement in month 5 is in the second quarter, so the
                                    // first capitalization is year end − 180, the day number of
                                    // day 30 of month 6.
                                    if (wse < 4)
                                    {
                                        dayNumberNextCapDay = dayNumberEndOfYear - 270;
                                    }
                                    else
                                    {
                                        if (wse < 7)
                                        {
                                            dayNumberNextCapDay = dayNumberEndOfYear - 180;
                                        }
                                        else
                                        {
                                            if ((wse < 10))
                                            {
                                                dayNumberNextCapDay = dayNumberEndOfYear - 90;
                                            }
                                            else
                                            {
                                                dayNumberNextCapDay = dayNumberEndOfYear;
                                            }
                                        }
                                    }
                                    Number_of_Capitalization_Days = 90;
                                }
                                else
                                {
                                    if (thisLoan.Number_of_capitalization_each_year == 12)
                                    {
                                        Number_of_Capitalization_Days = 30;
                                        dayNumberNextCapDay = dayNumberNextEndOfMonth;
                                    }
                                }
                            }
                        }
                    }
                    // The first capitalization day is kept as the base for the start rows in
                    // Calculate_Zero.
                    dayNumberFirstCapitalizationDate = dayNumberNextCapDay;
                    Switch_First_Year = 1;
                }
                else
                {
                    // Existing loans start from the interest-calculated-to date: the outstanding
                    // balance includes Fee_Balance, already incurred interest seeds the running
                    // sum, and year row 0 takes this year's capitalized interest, fee and paid
                    // instalments.
                    ws_date_to_parse = " ";
                    ws_date_to_parse = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();

                    ws_dt_to_parse2 = DateTime.Parse(fixStringDate(ws_date_to_parse));
                    dayNumberNextDueDate = dnr360(ws_dt_to_parse2);
                    dayNumberNextDueDate = dayNumberNextDueDate + ws_daysToBeAdded;
                    ws_date_to_parse = "30" + thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();

                    ws_dt_to_parse2 = DateTime.Parse(fixStringDate(ws_date_to_parse));
                    dayNumberNextEndOfMonth = dnr360(ws_dt_to_parse2);
                    dayNumberNextEndOfMonth = dayNumberNextEndOfMonth + ws_daysToBeAdded;

                    // The first interest stop is whichever of next due date and month end comes
                    // first.
                    if (dayNumberNextDueDate > dayNumberNextEndOfMonth)
                    {
                        dayNumberNextInterestCalculation = dayNumberNextEndOfMonth;
                    }
                    else
                    {
                        dayNumberNextInterestCalculation = dayNumberNextDueDate;
                    }

                    ws_date_to_parse = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                       thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                       thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();

                    ws_dt_to_parse2 = DateTime.Parse(ws_date_to_parse);
                    dayNumberPreviousInterestCalculation = dnr360(ws_dt_to_parse2);

                    thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                    ws_balance = thisLoan.Current_Balance;
                    // Interest incurred but not yet capitalized joins the running sum, so it is
                    // capitalized or paid at the first event.
                    ws_sum_interest = ws_sum_interest + thisLoan.Incurred_Interest;
                    ws_sum_fee = thisLoan.Incurred_Fee + ws_fee;
                    ws_fee_previous_Capitaliztion = thisLoan.Fee_Balance;
                    ws_fee_previous_DueDate = ws_sum_fee;
                    thisLoan.Instalments_Index = 0;
                    thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance + thisLoan.Fee_Balance;
                    ws_date_to_parse = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();

                    ws_dt_to_parse3 = DateTime.Parse(fixStringDate(ws_date_to_parse));
                    thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = ws_dt_to_parse3.Year.ToString();
                    thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Interest_capitalized_this_Year;
                    thisLoan.Year_Fee_Array[thisLoan.Year_Index] = (int)thisLoan.Fee_capitalized_this_Year;
                    thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = (int)thisLoan.Payed_instalment_this_Year;
                    thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)thisLoan.Interest_capitalized_this_Year + (int)thisLoan.Fee_capitalized_this_Year;

                    // Absorbed arrears (Switch_Arrears 1) are added to this year's payable total.
                    if (Switch_Arrears == 1)
                    {
                        thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)arrears_amount;
                    }

                    ws_Instalment_Sum_Balance_To_Be_Repayed = thisLoan.Balance_to_be_repayed_from_now;
                    ws_Instalment_Sum_To_Be_Payed = thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index];
                    ws_Year_Sum_Interest = thisLoan.Interest_capitalized_this_Year;
                    ws_Year_Sum_Fee = (int)thisLoan.Fee_capitalized_this_Year;
                    ws_Year_Sum_To_Be_Payed = (int)thisLoan.Payed_instalment_this_Year;
                    ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + (int)thisLoan.Interest_capitalized_this_Year;
                    ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + (int)thisLoan.Fee_capitalized_this_Year;
                    ws_Year_Sum_Balance_To_Be_Repayed = thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = ws_Year_Sum_To_Be_Payed;

                    if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                    {
                        ws_date_to_parse = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();

                        ws_dt_to_parse2 = DateTime.Parse(ws_date_to_parse);

                        dt_Future_change_new_interest_rate_from_date = DateTime.Parse(ws_date_to_parse);
                        bool tmp = Switch_In_Finnts;
                        dayNumberNewInterestRateFrom = dnr360(ws_dt_to_parse2);
                        // Change days before today are dropped for existing loans.
                        if (dayNumberNewInterestRateFrom < dayNumberToday)
                        {
                            dayNumberNewInterestRateFrom = 0;
                        }
                    }

                    if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0 || thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("0") > 0)
                    {
                        try
                        {
                            ws_date_to_parse = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + currentDateSeparator +
                                thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + currentDateSeparator +
                                thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();

                            ws_dt_to_parse2 = DateTime.Parse(ws_date_to_parse);
                            bool tmp = Switch_In_Finnts;
                            dayNumberNewInterestRateOnRunningLoan = dnr360(ws_dt_to_parse2);
                            if (dayNumberNewInterestRateOnRunningLoan < dayNumberToday)
                            {
                                dayNumberNewInterestRateOnRunningLoan = 0;
                            }
                        }
                        catch
                        {
                            dayNumberNewInterestRateOnRunningLoan = 0;
                            thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt066>");
                        }
                    }

                    // An unreadable instalment change date stops the calculation with Status 9 and
                    // a message key naming the date.
                    try
                    {
                        if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                        {
                            ws_date_to_parse = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() + currentDateSeparator +
                                thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + currentDateSeparator +
                                thisLoan.Future_change_obsDate.Substring(4, 4).ToString();

                            ws_dt_to_parse2 = DateTime.Parse(ws_date_to_parse);
                            dayNumberFutureChangeObsDate = dnr360(ws_dt_to_parse2);
                            dayNumberInstalmentChange = dayNumberFutureChangeObsDate;
                            bool tmp = Switch_In_Finnts;
                        }
                    }
                    catch
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt067>" + thisLoan.Future_change_obsDate.ToString() + ".");
                    }

                    // The capitalization schedule for existing loans is placed from today's month.
                    wse = int.Parse(thisLoan.date_today.Substring(2, 2).ToString());

                    if (thisLoan.Number_of_capitalization_each_year == 0)
                    {
                        dayNumberNextCapitalization = 0;
                        Number_of_Capitalization_Days = 0;
                    }
                    else
                    {
                        if (thisLoan.Number_of_capitalization_each_year == 1)
                        {
                            ws_date_to_parse1 = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "12" +
                                DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_today.Substring(4, 4).ToString();

                            ws_dt_to_parse1 = DateTime.Parse(ws_date_to_parse1);
                            dayNumberNextCapDay = dnr360(ws_dt_to_parse1);
                            Number_of_Capitalization_Days = 360;
                        }
                        else
                        {
                            if (thisLoan.Number_of_capitalization_each_year == 2)
                            {
                                if (wse < 7)
                                {
                                    ws_date_to_parse1 = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "06" +
                                        DateTimeFormatInfo.CurrentInfo.DateSeparator + dt_end_of_year_date.Year.ToString();

                                    ws_dt_to_parse1 = DateTime.Parse(ws_date_to_parse1);
                                    dayNumberNextCapDay = dnr360(ws_dt_to_parse1);
                                }
                                else
                                {
                                    dayNumberNextCapDay = dayNumberEndOfYear;
                                }
                                Number_of_Capitalization_Days = 180;
                            }
                            else
                            {
                                if (thisLoan.Number_of_capitalization_each_year == 4)
                                {
                                    if (wse < 4)
                                    {
                                        dayNumberNextCapDay = dayNumberEndOfYear - 270;
                                    }
                                    else
                                    {
                                        if (wse < 7)
                                        {
                                            dayNumberNextCapDay = dayNumberEndOfYear - 180;
                                        }
                                        else
                                        {
                                            if (wse < 10)
                                            {
                                                dayNumberNextCapDay = dayNumberEndOfYear - 90;
                                            }
                                            else
                                            {
                                                dayNumberNextCapDay = dayNumberEndOfYear;
                                            }
                                        }
                                    }
                                    Number_of_Capitalization_Days = 90;
                                }
                                else
                                {
                                    if (thisLoan.Number_of_capitalization_each_year == 12)
                                    {
                                        Number_of_Capitalization_Days = 30;
                                        dayNumberNextCapDay = dayNumberNextEndOfMonth;
                                    }
                                }
                            }
                        }
                    }

                    dayNumberFirstCapitalizationDate = dayNumberNextCapDay;

                    // The administration fee day uses the disbursement month in today's year and
                    // is moved on by whole 360-day years until it is not before the next due date.
                    ws_date_to_parse = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_today.Substring(4, 4).ToString();

                    ws_dt_to_parse1 = DateTime.Parse(fixStringDate(ws_date_to_parse));
                    dayNumberNextAdmFee = dnr360(ws_dt_to_parse1);
                    dayNumberNextAdmFee = dayNumberNextAdmFee + ws_daysToBeAdded;
                    Switch_First_Year = 1;
                    while (dayNumberNextAdmFee < dayNumberNextDueDate)
                    {
                        dayNumberNextAdmFee = dayNumberNextAdmFee + 360;
                        Switch_First_Year = 9;
                    }
                }

                // The previous capitalization day is one period before the next, raised to
                // dayNumberDisbursment when it would be earlier.
                dayNumberPreviousCapitalization = dayNumberNextCapDay - Number_of_Capitalization_Days;
                dayNumberNextCapitalization = dayNumberPreviousCapitalization;

                if (dayNumberPreviousCapitalization < dayNumberDisbursment)
                {
                    dayNumberPreviousCapitalization = dayNumberDisbursment;
                }

                if (thisLoan.Status == 2)
                {
                    ws_interest_to_DueDate = 0;
                    ws_fee_to_DueDate = 0;
                    ws_interest_accrued = 0;
                    ws_fee_accrued = 0;
                    ws_sum_interest = 0;
                    ws_sum_fee = 0;
                }

                // The closing test of a due date is also made on the opening balance: if one
                // instalment with its allowed extra covers it, interest is capitalized and the
                // whole balance becomes the instalment.
                closing_Instalment = thisLoan.Instalment_on_loan + ((thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment) / 100);
                closing_Balance = ws_balance + ws_interest_accrued + ws_fee_accrued;

                if (closing_Instalment >= closing_Balance)
                {
                    do_capitalization();
                    ws_interest = ws_interest_to_DueDate;
                    if (ws_interest != 0)
                    {
                        Round_up_Interest_at_kapitalization();
                        ws_interest_to_DueDate = ws_r;
                    }
                    ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
                }

                // New loans move past row 0, so their first due date is written to row 1; existing
                // loans write it to row 0.
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0 || thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
                {
                    thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
                }

                // Interest for one day on the opening balance.
                thisLoan.Interest_To_Day = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * 1) / thisLoan.Below_fraction_line;
                Switch_First_Year = 1;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "Calculate_zero_Instalment()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Adds the interest and fee built up since the last capitalization to the outstanding
        /// balance and to the current year row, then schedules the next capitalization day. When
        /// RoundOff_at_Capitalization is set, both the running interest and its snapshot at the
        /// last capitalization are rounded first, so the amount added is the difference of rounded
        /// values.
        /// </summary>
        private void do_capitalization()
        {

            try
            {
                if (thisLoan.RoundOff_at_Capitalization != 0)
                {
                    ws_interest = ws_sum_interest;

                    if (ws_interest != 0)
                    {
                        Round_up_Interest_at_kapitalization();
                        ws_sum_interest = ws_r;
                    }

                    ws_interest = ws_interest_previous_capitalization;
                    if (ws_interest != 0)
                    {
                        Round_up_Interest_at_kapitalization();
                        ws_interest_previous_capitalization = ws_r;
                    }
                }

                if (Switch_H)
                {
                    int ewq = thisLoan.Status;
                }

                // Interest capitalized now is the running sum minus its value at the last
                // capitalization: with 1200 accrued in total and 800 at the last capitalization,
                // 400 goes onto the balance.
                ws_interest_to_capitalization = ws_sum_interest - ws_interest_previous_capitalization;
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + ws_interest_to_capitalization;
                ws_sum_interest_capitalized = ws_sum_interest_capitalized + ws_interest_to_capitalization;
                ws_interest_previous_capitalization = ws_sum_interest;
                ws_fee_to_capitalization = ws_sum_fee - ws_fee_previous_Capitaliztion;
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + ws_fee_to_capitalization;
                ws_sum_fee_capitalized = ws_sum_fee_capitalized + ws_fee_to_capitalization;
                ws_fee_previous_Capitaliztion = ws_sum_fee;
                thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Year_Interest_Array[thisLoan.Year_Index] + ws_interest_to_capitalization;
                thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + (int)ws_fee_to_capitalization;
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = (int)thisLoan.Balance_to_be_repayed_from_now;
                // The next capitalization day moves one period on, whichever path called.
                dayNumberNextCapDay = dayNumberNextCapDay + Number_of_Capitalization_Days;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "do_capitalization()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Solves for whatever the loan is missing before the real plan is built: the loan amount
        /// when only the instalment is known, the instalment when only the balance is known, or a
        /// new instalment for a running loan marked INSTALMENT. Setting Switch_In_Finnts keeps the
        /// trial plans from writing change notices; the entry method clears it before the final
        /// plan.
        /// </summary>
        public void Finnts()
        {
            Switch_In_Finnts = true;

            // More than 599 instalments stops the run with Status 9 and a message key.
            if (thisLoan.Number_of_Instalments > 599)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt068>" + thisLoan.Instalment_on_loan.ToString());
                thisLoan.Status = 9;
                return;
            }

            // The loan amount is solved when the balance is zero or just the arrangement fee and
            // an instalment, a rate and a count are given; the instalment is solved when it is
            // zero, the balance positive and there are no free periods.
            if ((thisLoan.Current_Balance == 0 || (thisLoan.Current_Balance == thisLoan.Arrangement_fee)) && (thisLoan.Instalment_on_loan > 0 && thisLoan.termin_interest_rate > 0 && thisLoan.Number_of_Instalments > 0))
            {
                calculate_Loan_Amount();
            }
            else
            {
                if ((thisLoan.Current_Balance == thisLoan.Arrangement_fee) && thisLoan.Instalment_on_loan > 0 && thisLoan.Number_of_Instalments > 0)
                {
                    calculate_Loan_Amount();
                }
                else
                {
                    if (thisLoan.Instalment_on_loan == 0 && thisLoan.Current_Balance > 0 && thisLoan.Number_of_Instalments > 0 && thisLoan.Number_of_exempt_from_repayment == 0)
                    {
                        calculate_Instalment_On_Loan();
                        Initialize_Initial_Items_after_Instalment_Calculation();
                    }
                    else
                    {
                        if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)
                        {
                            calculate_Instalment_on_running_Loan();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the loan amount that a given instalment repays in exactly Number_of_Instalments
        /// periods. It starts from the annuity present value, builds a trial plan, and when the
        /// plan ends after a different number of instalments it nudges the amount and rebuilds, for
        /// at most ten adjustment runs.
        /// </summary>
        private void calculate_Loan_Amount()
        {
            double SL4, balance_adjustment;
            int Number_of_instalments_S;
            double correction, correction_times;
            int element = 0;
            int attempts = 0;

            // A zero rate is replaced by 0.00001 so the present-value formula does not divide by
            // zero.
            if (thisLoan.termin_interest_rate == 0)
            {
                thisLoan.termin_interest_rate = 0.00001;
            }

            correction_times = Math.Pow(1.0 + thisLoan.termin_interest_rate, thisLoan.Number_of_Instalments);

            correction = 1 / correction_times;

            // Example: instalment 1000, fee 0, rate 0.01, 12 instalments: (1 − 1.01^−12)/0.01 ≈
            // 11.255, so about 11255.08, then minus the arrangement fee and plus 1.
            SL4 = ((thisLoan.Instalment_on_loan - thisLoan.Instalment_Fee) * (1 - correction)) / thisLoan.termin_interest_rate;
            SL4 = SL4 - thisLoan.Arrangement_fee + 1;
            ws_interest = SL4;
            // The amount is rounded up with the capitalization rounding rule.
            if (ws_interest != 0)
            {
                Round_up_Interest_at_kapitalization();
                SL4 = ws_r;
            }
            thisLoan.Current_Balance = SL4;
            thisLoan.Balance_to_be_repayed_from_now = SL4;
            thisLoan.Balance_according_plan = SL4;
            thisLoan.Disburse_balance = SL4;
            initial_Instalment = thisLoan.Instalment_on_loan;

            // ADD puts the arrangement fee on top of the balance; otherwise it is taken off the
            // amount disbursed.
            if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
            {
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                thisLoan.Current_Balance = thisLoan.Current_Balance + thisLoan.Arrangement_fee;
                thisLoan.Balance_according_plan = thisLoan.Balance_according_plan + thisLoan.Arrangement_fee;
            }
            else
            {
                thisLoan.Disburse_balance = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;
            }

            Number_of_instalments_S = thisLoan.Number_of_Instalments;
            Initialize_Repayment_Tables();
            Initialize_Items_Before_Repayment_Calculation();

            while (thisLoan.Balance_to_be_repayed_from_now > 0)
            {
                Calculate_Repayment_Plan();
            }

            // If the trial plan already has the intended number of instalments the amount stands;
            // otherwise the balance is adjusted and the plan rerun.
            if (Number_of_instalments_S == thisLoan.Number_of_Instalments)
            {
                Initialize_Initial_Items();
            }
            else
            {
                while (attempts < 99)
                {
                    if (thisLoan.Number_of_Instalments > 0)
                    {
                        element = thisLoan.Number_of_Instalments;
                    }
                    else
                    {
                        element = 1;
                    }

                    thisLoan.Instalment_on_loan = initial_Instalment;   //  Put back
                    // The step is the last row's repayment divided by the row count, at least 1: a
                    // last repayment of 600 over 12 rows moves the balance by 50, down when the
                    // plan ran long and up when it ran short.
                    balance_adjustment = thisLoan.Instalment_Instalment_Array[element] / element;
                    if (balance_adjustment == 0)
                    {
                        balance_adjustment++;
                    }

                    if (thisLoan.Number_of_Instalments > Number_of_instalments_S)
                    {
                        thisLoan.Current_Balance = SL4 - balance_adjustment;
                        thisLoan.Balance_to_be_repayed_from_now = SL4 - balance_adjustment;
                        thisLoan.Balance_according_plan = SL4 - balance_adjustment;
                        thisLoan.Disburse_balance = SL4 - balance_adjustment;
                    }
                    else
                    {
                        thisLoan.Current_Balance = SL4 + balance_adjustment;
                        thisLoan.Balance_to_be_repayed_from_now = SL4 + balance_adjustment;
                        thisLoan.Balance_according_plan = SL4 + balance_adjustment;
                        thisLoan.Disburse_balance = SL4 + balance_adjustment;
                    }

                    Initialize_Repayment_Tables();
                    Initialize_Items_Before_Repayment_Calculation();

                    while (thisLoan.Balance_to_be_repayed_from_now > 0)
                    {
                        Calculate_Repayment_Plan();
                    }
                    
                    attempts = attempts + 1;
                    thisLoan.Instalment_on_loan = initial_Instalment;

                    // On a match, or after ten attempts, the balance is truncated, raised by 1 and
                    // copied into every balance field and ws_startBalance; attempts = 100 ends the
                    // loop.
                    if (thisLoan.Number_of_Instalments == Number_of_instalments_S)
                    {
                        thisLoan.Current_Balance = Math.Truncate(thisLoan.Current_Balance) + 1;
                        ws_startBalance = thisLoan.Current_Balance;
                        thisLoan.Disburse_balance = thisLoan.Current_Balance;
                        thisLoan.Balance_according_plan = thisLoan.Current_Balance;
                        thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                        break;
                    }

                    if (attempts > 9)
                    {
                        thisLoan.Current_Balance = Math.Truncate(thisLoan.Current_Balance) + 1;
                        ws_startBalance = thisLoan.Current_Balance;
                        thisLoan.Disburse_balance = thisLoan.Current_Balance;
                        thisLoan.Balance_according_plan = thisLoan.Current_Balance;
                        thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;

                        attempts = 100;
                    }
                }
            }

            // Resets the run state for the final plan the entry method builds.
            Switch_H = true;
            Initialize_Items_Before_Repayment_Calculation();
            thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt069>" + thisLoan.Current_Balance.ToString());
        }

        /// <summary>
        /// Clears the tables and running totals and reloads the due and interest dates after a loan
        /// amount was solved, putting the given instalment back; unlike
        /// Initialize_Items_Before_Repayment_Calculation it does not recompute the day numbers.
        /// </summary>
        private void Initialize_Initial_Items()
        {
            Initialize_Repayment_Tables();
            string x = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(4, 4).ToString();

            dt_next_due_date = DateTime.Parse(x);
            ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
            ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;

            // A missing interest date falls back to the disbursement date.
            if (thisLoan.date_interest_calculated_to.CompareTo("") == 0)
            {
                thisLoan.date_interest_calculated_to = thisLoan.date_for_disbursement.ToString();
            }

            try
            {
                x = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            catch
            {
                x = thisLoan.date_today.ToString();
            }

            dt_Old_Interest_Date = DateTime.Parse(x);
            ws_startBalance = thisLoan.Current_Balance;
            thisLoan.Instalment_on_loan = initial_Instalment;
            Switch_Last_Instalment = false;
            thisLoan.calulated_Interest = 0;
            ws_sum_fee = 0;
            ws_sum_fee_capitalized = 0;
            ws_fee_previous_DueDate = 0;
            ws_sum_interest = 0;
            ws_sum_interest_capitalized = 0;
            ws_interest_previous_capitalization = 0;
            ws_interest_previous_DueDate = 0;
            ws_fee_to_capitalization = 0;
            ws_fee_previous_Capitaliztion = 0;
            ws_Year_Sum_Interest = 0;
            ws_Year_Sum_Fee = 0;
            ws_Year_Sum_Instalment = 0;
            ws_Year_Sum_Balance_To_Be_Repayed = 0;
            ws_Year_Sum_To_Be_Payed = 0;
            ws_Instalment_Sum_Interest = 0;
            ws_Instalment_Sum_Fee = 0;
            ws_Instalment_Sum_Instalment = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed = 0;
            ws_Instalment_Sum_To_Be_Payed = 0;
        }

        /// <summary>
        /// Same reset as Initialize_Initial_Items, used after the instalment was solved, so the
        /// solved instalment is left in place and new loans get a blank interest date.
        /// </summary>
        private void Initialize_Initial_Items_after_Instalment_Calculation()
        {
            Initialize_Repayment_Tables();
            string x = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(4, 4).ToString();

            dt_next_due_date = DateTime.Parse(x);
            ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
            ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.date_interest_calculated_to = "";
            }
            else
            {
                x = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            dt_Old_Interest_Date = DateTime.Parse(x);

            ws_startBalance = thisLoan.Current_Balance;
            Switch_Last_Instalment = false;
            thisLoan.calulated_Interest = 0;
            ws_sum_fee = 0;
            ws_sum_fee_capitalized = 0;
            ws_fee_previous_DueDate = 0;
            ws_sum_interest = 0;
            ws_sum_interest_capitalized = 0;
            ws_interest_previous_capitalization = 0;
            ws_interest_previous_DueDate = 0;
            ws_fee_to_capitalization = 0;
            ws_fee_previous_Capitaliztion = 0;
            ws_Year_Sum_Interest = 0;
            ws_Year_Sum_Fee = 0;
            ws_Year_Sum_Instalment = 0;
            ws_Year_Sum_Balance_To_Be_Repayed = 0;
            ws_Year_Sum_To_Be_Payed = 0;
            ws_Instalment_Sum_Interest = 0;
            ws_Instalment_Sum_Fee = 0;
            ws_Instalment_Sum_Instalment = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed = 0;
            ws_Instalment_Sum_To_Be_Payed = 0;
        }

        /// <summary>
        /// Resets every running sum and then recomputes the start state, so a solver can run a
        /// fresh plan with changed inputs; it must run before each trial call of
        /// Calculate_Repayment_Plan.
        /// </summary>
        private void Initialize_Items_Before_Repayment_Calculation()
        {
            Switch_Last_Instalment = false;

            thisLoan.calulated_Interest = 0;
            ws_sum_fee = 0;
            ws_sum_fee_capitalized = 0;
            ws_sum_interest = 0;
            ws_sum_interest_capitalized = 0;
            ws_interest_previous_capitalization = 0;
            ws_interest_previous_DueDate = 0;
            ws_fee_to_capitalization = 0;
            ws_fee_previous_Capitaliztion = 0;
            ws_fee_previous_DueDate = 0;

            string x = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date = DateTime.Parse(x);
            ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
            ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.date_interest_calculated_to = "";
            }
            else
            {
                x = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }

            dt_Old_Interest_Date = DateTime.Parse(x);

            ws_Year_Sum_Interest = 0;
            ws_Year_Sum_Fee = 0;
            ws_Year_Sum_Instalment = 0;
            ws_Year_Sum_Balance_To_Be_Repayed = 0;
            ws_Year_Sum_To_Be_Payed = 0;
            ws_Instalment_Sum_Interest = 0;
            ws_Instalment_Sum_Fee = 0;
            ws_Instalment_Sum_Instalment = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed = 0;
            ws_Instalment_Sum_To_Be_Payed = 0;

            ws_fee_previous_Capitaliztion = 0;

            Find_First_End_of_Year();
            Calculate_zero_Instalment();
            Calculate_dayNumberNextAction();
        }

        /// <summary>
        /// Works out the level instalment for the balance and count, then for most loans searches
        /// for the instalment whose plan ends exactly after the intended count, because the plan
        /// applies rounding, fees and calendar days that the formula does not.
        /// </summary>
        private void calculate_Instalment_On_Loan()
        {
            double instalment;
            double interest = 0;
            double in_arrears = 0;
            double p1 = 0;
            double instalment_out = 0;
            double input_instalment_change = thisLoan.Future_change_new_instalment;
            double divideby;
            double image_instalment_to_be_added;
            divideby = 1;
            int NC;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                image_instalment_to_be_added = thisLoan.termin_interest_rate;
            }
            else
            {
                double new_int = 0;
                if (thisLoan.Future_change_new_interest_rate_from_date.ToString().CompareTo("") == 0)
                {
                    new_int = thisLoan.nominal_interest;
                }
                else
                {
                    new_int = thisLoan.Future_change_new_interest_rate;
                }

                // E and F turn the nominal annual rate, in percent, with
                // Number_of_capitalization_each_year compoundings into an effective annual rate: E
                // adds r/m per period, F uses (r/m)/(100 − r/m). That rate is spread over the
                // instalments per year. Example E with 5 and 12: (1 + 0.05/12)^12 − 1 ≈ 0.05116,
                // which over 12 instalments gives back about 0.0041667 a period. Any other code
                // leaves the rate at 0, and the instalment becomes balance / count.
                if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") == 0)
                {
                    p1 = 1 + new_int / thisLoan.Number_of_capitalization_each_year / 100;
                    in_arrears = Math.Pow(p1, thisLoan.Number_of_capitalization_each_year) - 1;
                }
                else if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") == 0)
                {
                    p1 = 1 + new_int / thisLoan.Number_of_capitalization_each_year / (100 - new_int / thisLoan.Number_of_capitalization_each_year);
                    in_arrears = Math.Pow(p1, thisLoan.Number_of_capitalization_each_year) - 1;
                }
                p1 = in_arrears + 1;
                interest = Convert.ToDouble(divideby) / Convert.ToDouble(thisLoan.Number_of_Instalments_each_year);
                image_instalment_to_be_added = Math.Pow(p1, interest) - 1;
            }

            // Annuity instalment: balance 100000 at 0.0041667 over 120 instalments gives
            // (1.0041667)^−120 ≈ 0.6072 and so about 1060.7.
            double ws_a = 1 / Math.Pow((1 + image_instalment_to_be_added), thisLoan.Number_of_Instalments);
            try
            {
                if (image_instalment_to_be_added == 0)
                {
                    instalment = thisLoan.Current_Balance / thisLoan.Number_of_Instalments;
                }
                else
                {
                    instalment = thisLoan.Current_Balance * image_instalment_to_be_added / (1 - ws_a);
                }
            }
            catch
            {
                instalment = 0;
            }
            if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
            {
                instalment_out = thisLoan.Instalment_on_loan;
            }

            // Existing loans add the instalment fee to the computed instalment; new loans do not.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.Instalment_on_loan = instalment;
                NC = (int)thisLoan.Instalment_on_loan;
            }
            else
            {
                thisLoan.Instalment_on_loan = instalment + thisLoan.Instalment_Fee;
                NC = (int)thisLoan.Instalment_on_loan;
            }

            thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
            thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);

            // New loans with a change date and a positive change amount keep the formula result,
            // truncated, without the search below.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0 &&
                    thisLoan.Future_change_obsDate.CompareTo("") > 0 &&
                    thisLoan.Future_change_instalment_change_amount > 0)
            {
                thisLoan.Instalment_on_loan = Math.Truncate(thisLoan.Instalment_on_loan);
                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt070>" + thisLoan.Instalment_on_loan.ToString());
            }
            else
            {
                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                {
                    thisLoan.Instalment_on_loan = instalment_out;
                    thisLoan.Future_change_new_instalment = instalment + thisLoan.Instalment_Fee;
                    thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Future_change_new_instalment);
                }

                // Searches between half and one and a half times the starting instalment for one
                // whose plan has exactly max_convergence instalments. Each trial resets and reruns
                // the plan, then halves the range toward a shorter plan when it ran long or hit
                // the row guard (Status 1) and toward a longer one when it ran short. The loop
                // ends on a match, after 55 passes or with tran_diff 0; conver above 55 hands over
                // to Calculate_Endless_Loan.
                double elow, ehigh;
                int conver, max_convergence;

                elow = (thisLoan.Instalment_on_loan) * 0.50;
                ehigh = (thisLoan.Instalment_on_loan) * 1.50;

                conver = 0;
                max_convergence = 0;

                if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
                {
                    max_convergence = thisLoan.Number_of_Instalments + 1;
                }
                else
                {
                    max_convergence = thisLoan.Number_of_Instalments;
                }

                double tran_diff = thisLoan.Current_Balance;

                if (thisLoan.Status == 1)
                {
                    Calculate_Endless_Loan();
                }
                else
                {
                    int vvpa2 = 2;

                    while (conver < 55)
                    {
                        // A difference under 2 with the right count ends the search after this
                        // pass.
                        if (tran_diff < vvpa2 && thisLoan.Number_of_Instalments == max_convergence)
                        {
                            conver = 55;
                        }

                        thisLoan.Number_of_Instalments = max_convergence;

                        if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                        {
                            thisLoan.Instalment_on_loan = instalment_out;
                        }

                        Initialize_Repayment_Tables();
                        Initialize_Items_Before_Repayment_Calculation();
                        thisLoan.Status = 0;

                        while (thisLoan.Balance_to_be_repayed_from_now > 0)
                        {
                            Calculate_Repayment_Plan();
                        }

                        conver = conver + 1;

                        if (thisLoan.Number_of_Instalments == max_convergence)
                        {
                            tran_diff = 0;
                            conver = 55;
                        }
                        else
                        {
                            if (thisLoan.Status == 1)
                            {
                                elow = thisLoan.Instalment_on_loan;
                                tran_diff = (ehigh - elow) / 2;
                                thisLoan.Instalment_on_loan = ehigh - tran_diff;
                                thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
                                thisLoan.Status = 0;
                            }
                            else
                            {
                                // Example: a range of 500 to 1500 with a plan too long at 1000
                                // moves elow to 1000 and tries 1250.
                                if (thisLoan.Number_of_Instalments > max_convergence)
                                {
                                    elow = thisLoan.Future_change_new_instalment;
                                    tran_diff = (ehigh - elow) / 2;
                                    thisLoan.Instalment_on_loan = elow + tran_diff;
                                    thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                    thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
                                }
                                else
                                {
                                    if (thisLoan.Number_of_Instalments < max_convergence)
                                    {
                                        ehigh = thisLoan.Future_change_new_instalment;
                                        tran_diff = (ehigh - elow) / 2;
                                        thisLoan.Instalment_on_loan = ehigh - tran_diff;
                                        thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                        thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
                                    }
                                    else
                                    {
                                        if (tran_diff == 0)
                                        {
                                            thisLoan.Instalment_on_loan = ehigh;
                                            conver = 56;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (conver > 55)
                    {
                        Calculate_Endless_Loan();
                    }
                    else
                    {
                        bool skip_result = false;

                        if (conver >= 55)
                        {
                            if (conver == 55)
                            {
                                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                                {
                                    if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
                                    {
                                        thisLoan.Instalment_on_loan = instalment_out;
                                    }
                                    else
                                    {
                                        if (thisLoan.Status_if_loan_is_running.CompareTo("") == 0 || thisLoan.Status_if_loan_is_running.CompareTo(" ") == 0 || thisLoan.Status_if_loan_is_running.CompareTo("0") == 0)
                                        {
                                            thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt071>";
                                        }
                                        else
                                        {
                                            thisLoan.Instalment_on_loan = instalment_out;
                                            thisLoan.Future_change_new_instalment = NC;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt072>");

                                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                                {
                                    thisLoan.Instalment_on_loan = instalment_out;
                                }
                                skip_result = true;
                            }
                        }

                        if (!skip_result)
                        {
                            // Existing loans take the result as the future new instalment,
                            // truncated and raised by 1; a running loan marked INSTALMENT also
                            // gets it as the rate-change instalment, with the future rate and its
                            // date moved into the running-loan fields.
                            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 || thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0)
                            {
                                thisLoan.Instalment_on_loan = Math.Truncate(thisLoan.Instalment_on_loan);

                                thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Future_change_new_instalment) + 1;

                                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt073>" + thisLoan.Future_change_new_instalment.ToString());

                                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                                {
                                    thisLoan.Instalment_on_loan = instalment_out;
                                    thisLoan.Status_if_loan_is_running = "";
                                    thisLoan.new_nominal_interest_rate_for_existing_loan = thisLoan.Future_change_new_interest_rate;
                                    thisLoan.date_for_new_interest_rate_on_existing_loan = thisLoan.Future_change_new_interest_rate_from_date;
                                    thisLoan.recalculated_instalment_on_existing_loan = thisLoan.Future_change_new_instalment;
                                    thisLoan.recalculated_instalment_on_loan = thisLoan.Future_change_new_instalment;
                                }
                            }
                            else
                            {
                                thisLoan.Instalment_on_loan = Math.Truncate(thisLoan.Instalment_on_loan);
                                thisLoan.Future_change_new_instalment = input_instalment_change;
                                thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
                                thisLoan.recalculated_instalment_on_loan = thisLoan.Future_change_new_instalment;
                                thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt074>" + thisLoan.Instalment_on_loan.ToString());
                            }
                        }
                    }
                }

                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                {
                    thisLoan.Instalment_on_loan = instalment_out;
                }

                // The status text is set to "0" after solving; the entry method puts the caller's
                // text back after the final plan.
                thisLoan.Status_if_loan_is_running = "0";
            }
            // Counts are cleared so the final plan run sets them afresh.
            thisLoan.Number_of_Instalments = 0;
            thisLoan.Number_of_repayments = 0;
        }

        /// <summary>
        /// Sets an interest-only instalment: N works out to termin_interest_rate again, so the
        /// instalment is one period's rate on balance, interest balance and incurred fee, plus the
        /// instalment fee. Example: 0.004 on 100000 gives 400 plus the fee.
        /// </summary>
        private void Calculate_Endless_Loan()
        {
            double RT, IA, N;
            RT = thisLoan.termin_interest_rate * thisLoan.Number_of_Instalments_each_year;
            IA = thisLoan.Current_Balance + thisLoan.Interest_Balance + thisLoan.Incurred_Fee;
            N = RT * 100;
            N = N / (100 * thisLoan.Number_of_Instalments_each_year);
            IA = IA * N;
            thisLoan.Instalment_on_loan = IA + thisLoan.Instalment_Fee;
            thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
            thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
        }

        /// <summary>
        /// For a running loan: the future rate fields are set aside and, if no instalment count is
        /// known, a plan at the current terms is built to count the remaining instalments; the
        /// fields are then restored. With more than one instalment left,
        /// calculate_Instalment_On_Loan computes the new instalment and the count is put back
        /// afterwards.
        /// </summary>
        private void calculate_Instalment_on_running_Loan()
        {
            double New_interest_rate_old;
            string New_interest_rate_date_old, Status_if_loan_is_running;

            New_interest_rate_old = thisLoan.Future_change_new_interest_rate;
            New_interest_rate_date_old = thisLoan.Future_change_new_interest_rate_from_date;
            Status_if_loan_is_running = thisLoan.Status_if_loan_is_running.ToUpper();
            thisLoan.Future_change_new_interest_rate = 0;
            thisLoan.Future_change_new_interest_rate_from_date = "";

            if (thisLoan.Number_of_Instalments == 0)
            {
                thisLoan.Status_if_loan_is_running = "";
                Check_if_Arrears();
                if (Switch_Arrears == 2)
                {
                    thisLoan.Status = 4;
                    return;
                }
                else
                {
                    Find_First_End_of_Year();
                    Calculate_zero_Instalment();
                    Calculate_dayNumberNextAction();

                    if (thisLoan.Balance_to_be_repayed_from_now == 0)
                    {
                        thisLoan.Instalments_Index = 1;

                        DateTime test = DateTime.Parse(thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.date_next_due_date.Substring(4, 4).ToString());

                        test = test.AddDays((double)thisLoan.Number_of_days_between_Instalments * -1);
                        Calculate_Last_Instalment();
                    }
                    else
                    {
                        if (thisLoan.Status < 9)
                        {
                            while (thisLoan.Balance_to_be_repayed_from_now > 0)
                            {
                                Calculate_Repayment_Plan();
                            }
                        }
                    }

                    thisLoan.Number_of_repayments = thisLoan.Instalments_Index;
                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;
                    thisLoan.Future_change_new_interest_rate_from_date = New_interest_rate_date_old.ToString();
                    thisLoan.Future_change_new_interest_rate = New_interest_rate_old;
                    thisLoan.Status_if_loan_is_running = Status_if_loan_is_running;
                }
            }
            thisLoan.Future_change_new_interest_rate_from_date = New_interest_rate_date_old.ToString();
            thisLoan.Future_change_new_interest_rate = New_interest_rate_old;
            thisLoan.Status_if_loan_is_running = Status_if_loan_is_running;

            if (thisLoan.Number_of_Instalments > 1)
            {
                int Number_of_Instalments = thisLoan.Number_of_Instalments;

                calculate_Instalment_On_Loan();
                Initialize_Initial_Items_after_Instalment_Calculation();
                thisLoan.Number_of_Instalments = Number_of_Instalments;
                thisLoan.Status_if_loan_is_running = "????";
            }
        }

        /// <summary>
        /// Rounds ws_interest up to the step in RoundOff_at_Capitalization and leaves the result in
        /// ws_r. Step 1 rounds any fraction up, 5 and 10 lift the units digit to the next 5 or 10,
        /// and 25, 50 and 100 lift the last two digits to the next multiple. With a culture that
        /// writes a decimal comma, 123.45 gives 124 at step 1, 125 at 5, 130 at 10, 125 at 25, 150
        /// at 50 and 200 at 100; whole multiples stay as they are.
        /// </summary>
        public void Round_up_Interest_at_kapitalization()
        {
            long concat = 0, first_part = 0, last_part = 0;
            long ones = 0;

            long two_five_f = 25;
            long Fifty_f = 50;
            long seventyFive_f = 75;

            ws_r = (long)ws_interest;
            ws_r += 1;

            // Splitting on ',' separates the fraction only where the current culture writes a
            // decimal comma. The appended "00,00" makes sure a second element exists and has at
            // least two digits. Example: 123,45 becomes "123,4500,00", so element 0 is "123" and
            // the first two fraction digits are 45. A whole value such as 123 gets ",00" instead.
            string[] Percent_total = (ws_interest.ToString() + (ws_interest.ToString().Contains(",") ? "00,00" : ",00")).Split(',');

            if (Percent_total[1].CompareTo(null) == 0)
            {
                last_part = 0;
            }
            else
            {
                last_part = int.Parse(Percent_total[1].Substring(0, 2));
            }

            first_part = (long)ws_interest;

            int length = Percent_total[0].Length;

            ones = long.Parse(Percent_total[0].Substring(length - 1, 1)); //tall på enere plassen

            if (thisLoan.RoundOff_at_Capitalization == 1 && last_part > 0)
            {
                first_part++;
                last_part = 0;
            }
            else
            {
                //if round_up5 get closest higher zero or 5
                if (thisLoan.RoundOff_at_Capitalization == 5)
                {
                    if ((ones != 0 && ones != 5) || (last_part != 0))
                    {
                        if (ones < 5)
                        {
                            first_part += (5 - ones);
                            last_part = 0;
                        }
                        else
                        {
                            first_part += (10 - ones);
                            last_part = 0;
                        }
                    }
                }
                else
                {
                    //if round_up10 get closest higher zero
                    if (thisLoan.RoundOff_at_Capitalization == 10)
                    {
                        if ((ones != 0) || (last_part != 0))
                        {
                            first_part += (10 - ones);
                            last_part = 0;
                        }

                    }
                }

                if (thisLoan.RoundOff_at_Capitalization == 25)
                {
                    // Values above 10 take the last two digits of the whole part, smaller ones the
                    // whole part itself, so 7 rounds up to 25 at step 25.
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) && (concat != two_five_f) && (concat != Fifty_f) && (concat != seventyFive_f) || (last_part != 0))
                    {
                        if (concat < two_five_f)
                        {
                            first_part += (two_five_f - concat);
                            last_part = 0;
                        }
                        else if (concat < Fifty_f)
                        {
                            first_part += (Fifty_f - concat);
                            last_part = 0;
                        }
                        else if (concat < seventyFive_f)
                        {
                            first_part += (seventyFive_f - concat);
                            last_part = 0;
                        }
                        else if (concat < 100)
                        {
                            first_part += (100 - concat);
                            last_part = 0;
                        }
                    }
                }

                if (thisLoan.RoundOff_at_Capitalization == 50)
                {
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) && ((concat != Fifty_f) || (last_part != 0)))
                    {
                        if (concat < Fifty_f)
                        {
                            first_part += (Fifty_f - concat);
                            last_part = 0;
                        }
                        else if (concat < 100)
                        {
                            first_part += (100 - concat);
                            last_part = 0;
                        }
                    }
                }

                if (thisLoan.RoundOff_at_Capitalization == 100)
                {
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) || (last_part != 0))
                    {
                        first_part += (100 - concat);
                        last_part = 0;
                    }
                }
            }

            // The result is rebuilt as text with the culture's currency decimal separator and
            // parsed back, so ws_r holds whole units plus the two fraction digits that were kept.
            string koll_kron = first_part.ToString() + currentDecimalPoint + last_part.ToString("00");
            ws_r = double.Parse(koll_kron);
        }

        /// <summary>
        /// Same rounding rules as Round_up_Interest_at_kapitalization, with the step taken from
        /// RoundOff_Daily; callers put the amount in ws_interest first and read ws_r afterwards.
        /// </summary>
        public void Round_up_Interest_Daily()
        {
            long concat = 0, first_part = 0, last_part = 0;
            long ones = 0;

            long two_five_f = 25;
            long Fifty_f = 50;
            long seventyFive_f = 75;

            ws_r = (long)ws_interest;
            ws_r += 1;

            // Text without a comma, such as a value printed with a decimal point, keeps its whole
            // text in element 0 and reads 00 as its fraction.
            string[] Percent_total = (ws_interest.ToString() + (ws_interest.ToString().Contains(",") ? "00,00" : ",00")).Split(',');

            if (Percent_total[1].CompareTo(null) == 0)
            {
                last_part = 0;
            }
            else
            {
                last_part = int.Parse(Percent_total[1].Substring(0, 2));
            }

            first_part = (long)ws_interest;

            int length = Percent_total[0].Length;

            ones = long.Parse(Percent_total[0].Substring(length - 1, 1)); //tall på enere plassen

            // Step 1 with no fraction falls through every other test and keeps the value.
            if (thisLoan.RoundOff_Daily == 1 && last_part > 0)
            {
                first_part += 1;
                last_part = 0;
            }
            else
            {
                //if round_up5 get closest higher zero or 5
                if (thisLoan.RoundOff_Daily == 5)
                {
                    if ((ones != 0 && ones != 5) || (last_part != 0))
                    {
                        if (ones < 5)
                        {
                            first_part += (5 - ones);
                            last_part = 0;
                        }
                        else
                        {
                            first_part += (10 - ones);
                            last_part = 0;
                        }
                    }
                }
                else
                {
                    //if round_up10 get closest higher zero
                    if (thisLoan.RoundOff_Daily == 10)
                    {
                        if ((ones != 0) || (last_part != 0))
                        {
                            first_part += (10 - ones);
                            last_part = 0;
                        }

                    }
                }

                if (thisLoan.RoundOff_Daily == 25)
                {
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) && (concat != two_five_f) && (concat != Fifty_f) && (concat != seventyFive_f) || (last_part != 0))
                    {
                        if (concat < two_five_f)
                        {
                            first_part += (two_five_f - concat);
                            last_part = 0;
                        }
                        else if (concat < Fifty_f)
                        {
                            first_part += (Fifty_f - concat);
                            last_part = 0;
                        }
                        else if (concat < seventyFive_f)
                        {
                            first_part += (seventyFive_f - concat);
                            last_part = 0;
                        }
                        else if (concat < 100)
                        {
                            first_part += (100 - concat);
                            last_part = 0;
                        }
                    }
                }

                if (thisLoan.RoundOff_Daily == 50)
                {
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) && ((concat != Fifty_f) || (last_part != 0)))
                    {
                        if (concat < Fifty_f)
                        {
                            first_part += (Fifty_f - concat);
                            last_part = 0;
                        }
                        else if (concat < 100)
                        {
                            first_part += (100 - concat);
                            last_part = 0;
                        }
                    }
                }

                if (thisLoan.RoundOff_Daily == 100)
                {
                    if (first_part > 10)
                    {
                        concat = int.Parse(Percent_total[0].Substring(length - 2, 2));
                    }
                    else
                    {
                        concat = first_part;
                    }

                    if ((concat != 0) || (last_part != 0))
                    {
                        first_part += (100 - concat);
                        last_part = 0;
                    }
                }
            }

            string koll_kron = first_part.ToString() + currentDecimalPoint + last_part.ToString("00");
            ws_r = double.Parse(koll_kron);
        }

        /// <summary>
        /// Copies the year sums into the out fields. CalculationComments is replaced by its
        /// transposed text.
        /// </summary>
        public void Write_Output_Result(Loan thisLoan)
        {
            var userName = Environment.UserName;

            // The rate values 999999999 and 999.999 are set to 0 before output.
            ClearUp_Before_Write_Output_Result();

            CalculationCommentsTranspose cct = new CalculationCommentsTranspose();
            string txt = cct.transposeComments(thisLoan.CalculationComments);

            thisLoan.CalculationComments = txt;

            thisLoan.out_Year_Sum_Interest = ws_Year_Sum_Interest;
            thisLoan.out_Year_Sum_Fee = (int)ws_Year_Sum_Fee;
            thisLoan.out_Year_Sum_To_Be_Payed = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_Instalment = ws_Year_Sum_Instalment;
            thisLoan.out_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed;

            thisLoan.out_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed;
        }

        /// <summary>
        /// Resets the new rate to 0 when it is 999999999 and the running-loan rate when it is
        /// 999.999, so these values do not reach the output.
        /// </summary>
        private void ClearUp_Before_Write_Output_Result()
        {
            if (thisLoan.Future_change_new_interest_rate == 999999999)
            {
                thisLoan.Future_change_new_interest_rate = 0;
            }

            if (thisLoan.new_nominal_interest_rate_for_existing_loan == 999.999)
            {
                thisLoan.new_nominal_interest_rate_for_existing_loan = 0;
            }

            if (thisLoan.recalculated_instalment_on_existing_loan == 9999999999.0)
            {
                string jj = " ";
            }
        }

        /// <summary>
        /// Turns a date into a day count on a 360-day calendar: 360 days per year since the start
        /// of 1964 and 30 per month, with day 31 counted as 30, so the 30th and 31st of a month get
        /// the same number.
        /// </summary>
        public int dnr360(DateTime ddmmyyyy)
        {
            int ws_dd;
            int ws_mm;
            int ws_yyyy = 1964;

            int days_in_year = 360;
            int days_in_month = 30;
            int first_day_in_month = 1;
            int actual_month_days = 31;

            ws_dd = ddmmyyyy.Day;
            ws_mm = ddmmyyyy.Month;
            int ws_year = ddmmyyyy.Year;

            if (ws_dd == actual_month_days) // 'Adjusts to last day in month
            {
                ws_dd = days_in_month;
            }

            // Example: a date one year and two months after the base year's start, on day 15,
            // gives 360 + 60 + 15 = 435.
            return ((ws_year - ws_yyyy) * days_in_year + (ws_mm - first_day_in_month) * days_in_month + ws_dd);
        }

        /// <summary>
        /// Blanks rows 0–50 of the year arrays and 0–599 of the instalment arrays and resets both
        /// indexes; the arrays must already exist, as allocated by the entry method, otherwise the
        /// exception is logged and the indexes keep their values.
        /// </summary>
        private void Initialize_Repayment_Tables()
        {
            try
            {
                int xcd;

                for (xcd = 0; xcd < 51; xcd++)
                {
                    thisLoan.Year_Repayment_Array[xcd] = " ";
                    thisLoan.Year_Interest_Array[xcd] = 0;
                    thisLoan.Year_Fee_Array[xcd] = 0;
                    thisLoan.Year_Instalment_Array[xcd] = 0;
                    thisLoan.Year_Balance_To_Be_Repayed_Array[xcd] = 0;
                    thisLoan.Year_To_Be_Payed_Array[xcd] = 0;
                }

                xcd = 0;
                for (xcd = 0; xcd < 600; xcd++)
                {
                    thisLoan.Instalment_Number_Array[xcd] = "";
                    thisLoan.Instalment_Date_Array[xcd] = " ";
                    thisLoan.Instalment_Interest_Array[xcd] = 0;
                    thisLoan.Instalment_Fee_Array[xcd] = 0;
                    thisLoan.Instalment_Instalment_Array[xcd] = 0;
                    thisLoan.Instalment_Balance_To_Be_Repayed_Array[xcd] = 0;
                    thisLoan.Instalment_To_Be_Payed_Array[xcd] = 0;
                    thisLoan.Instalment_Interest_Days_Array[xcd] = 0;
                }

                thisLoan.Year_Index = 0;
                thisLoan.Instalments_Index = 0;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "Initialize_Repayment_Tables()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Turns a 360-day number back into a calendar date, the inverse of dnr360. Example: 435
        /// gives year 1964 + 1, remainder 75, so month 2 + 1 = 3 and day 15. The date is built as
        /// day, separator, month, separator, year and parsed with the current culture.
        /// </summary>
        public DateTime dat360(int dnr360)
        {
            int ws_yyyy;
            int ws_mm;
            int ws_dd, ws_j, ws_k;
            string in_da_date;
            int year_of_Julian = 1963;

            int year_of_Gregorian = 1964;
            int months_in_year = 12;
            int days_in_month = 30;
            int days_in_year = 360;
            int first_day_in_month = 1;
            DateTime DAT360_to_return = new DateTime();
            string concept_dato = thisLoan.currentDateSeparator;
            string hehe, hoho;

            decimal ws_hrr, ws_ttt, ws_lll;
            ws_k = (int)dnr360 / days_in_year;

            decimal ri = (decimal)dnr360;
            ws_hrr = (decimal)days_in_year;
            ws_ttt = decimal.Remainder(ri, ws_hrr);

            // A multiple of 360 is day 30 of month 12 of the year before, because dnr360 gives
            // that date (year − 1964)·360 + 330 + 30.
            if (ws_ttt == 0)
            {
                ws_k = year_of_Julian + (int)ws_k;
                ws_dd = days_in_month;
                ws_j = months_in_year;
            }
            else
            {
                ws_k = year_of_Gregorian + (int)ws_k;
                decimal dumpvar = (int)ws_ttt / days_in_month;

                ws_lll = decimal.Remainder(ws_ttt, days_in_month);
                ws_mm = (int)ws_ttt / days_in_month;

                decimal.Remainder(ws_ttt, days_in_month);

                if (ws_lll == 0)
                {
                    ws_dd = days_in_month;
                    ws_j = ws_mm;
                }
                else
                {
                    ws_dd = (int)ws_lll;
                    ws_j = ws_mm + first_day_in_month;
                }
            }

            hehe = concept_dato;
            hoho = "00" + ws_dd.ToString();
            string ws_dd_j = hoho.Substring(1, 2).ToString();

            if (ws_dd < 10)
            {
                ws_dd_j = hoho.Substring(1, 2).ToString();
            }
            else
            {
                ws_dd_j = ws_dd.ToString();
            }

            string ws_mm_j = "00" + ws_j.ToString();
            string ws_mm_j2 = "00";

            if (ws_j < 10)
            {
                ws_mm_j2 = ws_mm_j.Substring(1, 2).ToString();
            }
            else
            {
                ws_mm_j2 = ws_j.ToString();
            }

            in_da_date = ws_dd_j.ToString() + concept_dato + ws_mm_j2.ToString() + concept_dato + ws_k.ToString();

            int switches = 0;
            string bef = ws_dd_j;
            string correct_day = "";

            // Up to four parse attempts: in February an invalid day is stepped down 31, 30, 29 to
            // 28 until it parses, and any other failure records a message key with the date and
            // returns dt_NullDate.
            while (switches < 4)
            {
                try
                {
                    DAT360_to_return = DateTime.Parse(in_da_date);
                    switches = 4;
                }
                catch
                {
                    // react on February problems
                    if (ws_mm_j2.ToUpper().CompareTo("02") == 0)
                    {
                        if (bef.ToUpper().CompareTo("31") == 0)
                        {
                            correct_day = "30";
                        }
                        if (bef.ToUpper().CompareTo("30") == 0)
                        {
                            correct_day = "29";
                        }
                        if (bef.ToUpper().CompareTo("29") == 0)
                        {
                            correct_day = "28";
                        }
                        bef = correct_day;
                        in_da_date = bef.ToString() + concept_dato + ws_mm_j2.ToString() + concept_dato + ws_k.ToString();
                        switches++;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt076>" + in_da_date.ToString());
                        DAT360_to_return = dt_NullDate;
                        switches = 4;
                    }
                }
            }
            return DAT360_to_return;
        }

        /// <summary>
        /// Rebuilds the year rows from the instalment rows by grouping consecutive rows with the
        /// same year, read from characters 4–7 of each row's date. Interest, fee, repayment and
        /// payable amounts are summed per year and the balance of the last row in each year is
        /// kept; Year_Index counts the year changes.
        /// </summary>
        public void Generate_year_sum_table()
        {
            int ix = 0;
            int ec;
            int ed = 0;
            int ee = 0;
            int ws_Current_Year = 0;

            for (ec = 0; ec < 51; ec++)
            {
                thisLoan.Year_Repayment_Array[ec] = " ";
                thisLoan.Year_Interest_Array[ec] = 0;
                thisLoan.Year_Fee_Array[ec] = 0;
                thisLoan.Year_Instalment_Array[ec] = 0;
                thisLoan.Year_Balance_To_Be_Repayed_Array[ec] = 0;
                thisLoan.Year_To_Be_Payed_Array[ec] = 0;
            }

            ix = 0;
            ed = 0;
            ee = 0;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                ed = 0;
            }
            else
            {
                ed = 0;
                thisLoan.Year_Instalment_Array[ix] = (int)thisLoan.Payed_instalment_this_Year;
                thisLoan.Year_Interest_Array[ix] = (int)thisLoan.Interest_capitalized_this_Year;
            }

            // The first year is read from row 0's date; scanning stops at the first row whose date
            // text is too short or not numeric, which with blanked rows is the first unused row.
            ws_Current_Year = int.Parse(thisLoan.Instalment_Date_Array[ed].Substring(4, 4).ToString());
            ec = 0;

            while (ec < 601)
            {
                try
                {
                    ee = int.Parse(thisLoan.Instalment_Date_Array[ec].Substring(4, 4).ToString());

                    if (ee == ws_Current_Year)
                    {
                        thisLoan.Year_Interest_Array[ix] = thisLoan.Year_Interest_Array[ix] + thisLoan.Instalment_Interest_Array[ec];
                        thisLoan.Year_Fee_Array[ix] = thisLoan.Year_Fee_Array[ix] + thisLoan.Instalment_Fee_Array[ec];
                        thisLoan.Year_Instalment_Array[ix] = thisLoan.Year_Instalment_Array[ix] + thisLoan.Instalment_Instalment_Array[ec];
                        thisLoan.Year_Balance_To_Be_Repayed_Array[ix] = thisLoan.Instalment_Balance_To_Be_Repayed_Array[ec];
                        thisLoan.Year_To_Be_Payed_Array[ix] = thisLoan.Year_To_Be_Payed_Array[ix] + thisLoan.Instalment_To_Be_Payed_Array[ec];
                        thisLoan.Year_Repayment_Array[ix] = ee.ToString();
                        ws_Current_Year = ee;
                    }
                    else
                    {
                        // A change of year opens the next row, so the rows must be in date order
                        // for each year to get a single row.
                        ix = ix + 1;
                        thisLoan.Year_Index = thisLoan.Year_Index + 1;

                        thisLoan.Year_Interest_Array[ix] = thisLoan.Year_Interest_Array[ix] + thisLoan.Instalment_Interest_Array[ec];
                        thisLoan.Year_Fee_Array[ix] = thisLoan.Year_Fee_Array[ix] + thisLoan.Instalment_Fee_Array[ec];
                        thisLoan.Year_Instalment_Array[ix] = thisLoan.Year_Instalment_Array[ix] + thisLoan.Instalment_Instalment_Array[ec];
                        thisLoan.Year_Balance_To_Be_Repayed_Array[ix] = thisLoan.Instalment_Balance_To_Be_Repayed_Array[ec];
                        thisLoan.Year_To_Be_Payed_Array[ix] = thisLoan.Year_To_Be_Payed_Array[ix] + thisLoan.Instalment_To_Be_Payed_Array[ec];
                        thisLoan.Year_Repayment_Array[ix] = ee.ToString();

                        ws_Current_Year = ee;
                    }
                    
                    ec = ec + 1;
                }
                catch
                {
                    ec = 601;
                }
            }
        }

        /// <summary>
        /// Sums every row of the instalment arrays, row 0 and unused zero rows included; the
        /// balance total is a sum of the balances over all rows.
        /// </summary>
        public void generate_Instalment_sum_table()
        {
            int tttc = 0;
            int to_date;
            ws_Instalment_Sum_Interest = 0;
            ws_Instalment_Sum_Fee = 0;
            ws_Instalment_Sum_Instalment = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed = 0;
            ws_Instalment_Sum_To_Be_Payed = 0;
            to_date = 0;
            int ec = 0;

            while (ec < 601)
            {
                try
                {
                    ws_Instalment_Sum_Interest = ws_Instalment_Sum_Interest + thisLoan.Instalment_Interest_Array[ec];
                    ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + thisLoan.Instalment_Fee_Array[ec];
                    ws_Instalment_Sum_Instalment = ws_Instalment_Sum_Instalment + thisLoan.Instalment_Instalment_Array[ec];
                    ws_Instalment_Sum_Balance_To_Be_Repayed = ws_Instalment_Sum_Balance_To_Be_Repayed + thisLoan.Instalment_Balance_To_Be_Repayed_Array[ec];
                    ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + thisLoan.Instalment_To_Be_Payed_Array[ec];
                    ec = ec + 1;
                }
                catch
                {
                    ec = 601;
                }
            }
        }

        /// <summary>
        /// Actual-day counterparts of dnr360 and dat360, counting from the start of 1964; each call
        /// also appends a note with its argument to CalculationComments.
        /// </summary>
        public DateTime dat365(int dnr365)
        {
            thisLoan.CalculationComments = thisLoan.CalculationComments + "" + (Environment.NewLine + " Entry dat365 to be created " + dnr365.ToString() + Environment.NewLine);
            DateTime j = new DateTime(1964, 01, 01, 0, 0, 0);
            return j.AddDays(dnr365);
        }

        public int dnr365(DateTime ddmmyyyy)
        {
            thisLoan.CalculationComments = thisLoan.CalculationComments + "" + (Environment.NewLine + " Entry dnr365 to be created " + ddmmyyyy.ToString() + Environment.NewLine);
            DateTime j = new DateTime(1964, 01, 01, 0, 0, 0);
            return (ddmmyyyy - j).Days;
        }

        /// <summary>
        /// Checks that a day, separator, month, separator, year text parses. For February an
        /// invalid day is lowered 31, 30, 29 to 28 until it does, and ws_daysToBeAdded records how
        /// far below 30 it ended. Example: day 30 in a non-leap February fails at 30 and 29 and
        /// parses at 28 with 2 added, so dnr360 of that date plus 2 equals the count for day 30.
        /// Other failures add a message key and return an empty string.
        /// </summary>
        public string fixStringDate(string s1)
        {
            string returnkey = s1;
            int switches = 0;
            ws_daysToBeAdded = 0;
            string hehe = s1.Substring(0, 2).ToString();

            int tgg = int.Parse(s1.Substring(0, 2).ToString());
            int ws_m_j = int.Parse(s1.Substring(3, 2).ToString());
            int ws_yyyy = int.Parse(s1.Substring(6, 4).ToString());
            // The input is read at fixed positions 0, 3 and 6, so it must use a one-character
            // separator, while rebuilt text uses the culture's date separator.
            string concept_dato = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string hoho;

            if (tgg > 9)
            {
                hoho = "00" + tgg.ToString();
            }
            else
            {
                hoho = "000" + tgg.ToString();
            }

            string k = hoho.Substring(2, 2).ToString();
            string k3 = "";

            if (tgg < 10)
            {
                hoho = hoho.Substring(2, 2).ToString();
            }
            else
            {
                tgg.ToString();
            }

            string ws_mm_j = "00" + ws_m_j.ToString();
            string ws_mm_j2 = "00";

            if (ws_m_j < 10)
            {
                ws_mm_j2 = ws_mm_j.Substring(1, 2).ToString();
            }
            else
            {
                ws_mm_j2 = ws_m_j.ToString();
            }

            dt_NullDate = new DateTime();

            while (switches < 4)
            {
                try
                {
                    DateTime pppp = DateTime.Parse(returnkey);
                    switches = 4;
                }
                catch
                {
                    //'react on february problems.
                    if (ws_mm_j2.ToUpper().CompareTo("02") == 0)
                    {
                        if (k.ToUpper().CompareTo("31") == 0)
                        {
                            k3 = "30";
                        }

                        // ws_daysToBeAdded is 1 when day 29 parses and 2 when only day 28 does.
                        if (k.ToUpper().CompareTo("30") == 0)
                        {
                            k3 = "29";
                            ws_daysToBeAdded = 1;
                        }

                        if (k.ToUpper().CompareTo("29") == 0)
                        {
                            k3 = "28";
                            ws_daysToBeAdded = 2;
                        }

                        k = k3;
                        returnkey = k.ToString() + concept_dato + ws_mm_j2.ToString() + concept_dato + ws_yyyy.ToString();
                        switches = switches + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + (Environment.NewLine + ">txt076>" + returnkey.ToString());
                        DateTime k1 = dt_NullDate;
                        returnkey = "";
                        return returnkey;
                    }
                }
            }

            return returnkey;
        }

        /// <summary>
        /// Logs the text through Log.applogg at level 4 and ignores any failure of the logging
        /// call; loggingMethod is not passed on.
        /// </summary>
        private void writeToLog(string loggingMethod, string loggingText)
        {
            try
            {
                Log.applogg(4, programName, "writeToLog()", loggingText.ToString());
            }
            catch
            {
            }
        }
    }
}
