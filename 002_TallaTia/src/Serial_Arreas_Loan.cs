/*
 * Builds the repayment schedule of a serial loan, where a fixed principal instalment is paid each
 * period and interest is charged on the falling balance, and then estimates the loan's internal
 * rate of return. Calculate_New_Serial_Arreas_Loan is the entry point: it checks the interest
 * method, allocates the instalment and year tables on the Loan, fills in missing terms through
 * Finnts or calculate_instalment_free_periods, checks arrears, sets row 0 and the day counters in
 * Calculate_zero_Instalment, then calls Calculate_Repayment_Plan once per instalment until the
 * balance reaches zero. Dates travel as eight-digit day-month-year strings; dnr360 turns them into
 * 360-day numbers and dat360 turns those back into dates. The working fields are shared state
 * between these methods, so the methods depend on running in this order on one instance.
 * Calculate_Zero passes slices of the finished tables to a Newton iteration, and
 * Write_Output_Result ends every run, including failed ones.
 */
using System;
using System.Globalization;

namespace TallaTia
{
    /// <summary>
    /// Keeps every intermediate value in fields rather than parameters, so each method reads what
    /// the previous step left behind.
    /// </summary>
    class Serial_Arreas_Loan
    {
        /// <summary>
        /// Class name written into log entries and into the comment added when a run ends in Status
        /// 9.
        /// </summary>
        private readonly string programName = "Serial_Arreas_Loan";
        /// <summary>
        /// Threshold in percentage points of annual rate: when the second IRR estimate exceeds the
        /// first by less than this, Calculate_Zero keeps the first and fits no curve. For example,
        /// estimates of 5.00 and 5.08 differ by 0.08, so 5.00 is kept.
        /// </summary>
        private readonly double ws_max_irr_diff = 0.1;

        /// <summary>
        /// The loan being processed. Calculate_New_Serial_Arreas_Loan replaces this with the
        /// caller's object, so every table, status and comment is written straight into the input.
        /// </summary>
        private Loan thisLoan = new Loan();

        /// <summary>
        /// Running year totals. Calculate_zero_Instalment seeds them, Calculate_Repayment_Plan adds
        /// each instalment to them, and Write_Output_Result copies them into the out_Year_Sum
        /// fields. The balance total only decreases, by each principal instalment.
        /// </summary>
        public double ws_Year_Sum_Interest;
        public int ws_Year_Sum_Fee;
        public int ws_Year_Sum_Instalment;
        public double ws_Year_Sum_Balance_To_Be_Repayed;
        public int ws_Year_Sum_To_Be_Payed;
        /// <summary>
        /// Totals over all instalments, kept next to the year totals. Interest, fee and instalment
        /// are added as amounts truncated to whole units.
        /// </summary>
        public double ws_Instalment_Sum_Interest;
        public int ws_Instalment_Sum_Fee;
        public double ws_Instalment_Sum_Instalment;
        public double ws_Instalment_Sum_Balance_To_Be_Repayed;
        public double ws_Instalment_Sum_To_Be_Payed;
        /// <summary>
        /// Cash flows for the Newton iteration. Put_Into_IRR_Table fills this from
        /// Instalment_To_Be_Payed_Array and puts zeros in for tuning periods.
        /// Calculate_Internal_Rate_Of_return allocates a new array on every call.
        /// </summary>
        public double[] ws_Instalments_To_Be_Payed;

        public int Switch_First_Year;

        /// <summary>
        /// Set by Check_if_Arrears: 0 when the loan is not behind plan, 1 when it is behind by at
        /// most one instalment and the overdue part is carried as interest, and 2 when it is behind
        /// by more, which stops the plan.
        /// </summary>
        public int Switch_Arrears;
        public bool Switch_Administration_Fee_to_Be_Added;
        /// <summary>
        /// When true, Find_Any_Repayment_changes adds no comment for a new instalment amount. It is
        /// set to false before the plan loop.
        /// </summary>
        private bool Switch_In_Finnts = false;

        public DateTime dt_next_due_date;
        public DateTime dt_old_due_date;
        public DateTime dt_end_of_year_date;
        public DateTime dt_Future_change_new_interest_rate_from_date;
        /// <summary>
        /// Default DateTime that dat360 returns when a day number gives no valid date.
        /// </summary>
        public DateTime dt_NullDate;

        public DateTime dt_Next_Interest_Date;
        public DateTime dt_Old_Interest_Date;
        public DateTime dt_InstalmentChange;
        public DateTime dt_New_Interest_Rate_on_Running_Loan;
        /// <summary>
        /// Calendar dates rebuilt from day numbers by dat360. They are used only to count real days
        /// for the non-continental methods.
        /// </summary>
        public DateTime dt_PreviousInterestCalculation;
        public DateTime dt_NextInterestCalculation;
        public DateTime dt_date_today;

        public double ws_calulated_Interest;
        /// <summary>
        /// Rate in percent used for interest. It starts at nominal_interest and is replaced by
        /// Future_change_new_interest_rate once that rate's start day falls before the due date
        /// being computed.
        /// </summary>
        public double ws_current_Interest_Rate;
        public double ws_Balance_minus_instalment;
        public double ws_rest_Balance;
        /// <summary>
        /// Set by fixStringDate to the number of days it removed to make a February date valid: 1
        /// when day 30 became 29, and 2 when it ended at 28. Callers add it back to the day number,
        /// so a day-30 date keeps its place on the 360-day scale.
        /// </summary>
        public int ws_daysToBeAdded;
        private int ws_tuning_instalments;

        private double ws_startBalance;

        private int ws_start_number_of_instalment_changes;
        private int ws_Instalment_number;
        private int ws_current_Year;
        private int ws_next_yyyy;

        /// <summary>
        /// Interest after rounding by Round_up_Interest_at_kapitalization. Calculate_Repayment_Plan
        /// charges this amount, not the raw interest, in the amount due.
        /// </summary>
        private double ws_r;
        private double ws_interest;
        private double ws_fee;
        private double ws_fee_previous_Capitaliztion;
        private double ws_instalment;
        private double ws_balance;
        /// <summary>
        /// Accrued interest and fee added into an instalment row. Both are reset to zero after each
        /// recorded instalment and when Status is 2.
        /// </summary>
        private double ws_interest_to_DueDate;
        private double ws_interest_accrued;
        private double ws_fee_accrued;
        private double ws_sum_interest;
        private double ws_sum_fee;

        /// <summary>
        /// Last-instalment test of Calculate_zero_Instalment: the instalment enlarged by
        /// Percent_Last_Instalment is compared with the balance plus accruals.
        /// </summary>
        private double ws_closing_Instalment;
        private double ws_closing_Balance;
        private int ws_number_of_instalment_changes;

        private string ws_Next_Due_Date;

        /// <summary>
        /// Every ws_dayNumber field holds a 360-day number from dnr360, where each month has 30
        /// days and 1 January 1964 is day 1. Differences between them give interest days under the
        /// continental method, and 0 means no such event is pending.
        /// </summary>
        private int ws_dayNumberNewInterestRateFrom;
        private int ws_dayNumberNextEndOfMonth;
        private int ws_dayNumberInstalmentChange;
        private int ws_dayNumberNextAdmFee;
        private int ws_dayNumberDisbursment;
        private int ws_dayNumberPreviousCapitalization;
        private int ws_dayNumberNextCapitalization;
        private int ws_dayNumberNextCapDay;
        private int ws_dayNumberEndOfYear;
        private int ws_dayNumberNextAction;
        private int ws_dayNumberNextDueDate;
        /// <summary>
        /// Day number of the due date that the current instalment belongs to. Find_Next_Due_date
        /// moves it forward, and rate and instalment changes are compared against it.
        /// </summary>
        private int ws_nextDueDateNumber;
        private int ws_dayNumberPreviousDueDate;
        private int ws_dayNumberNextInterestCalculation;
        private int ws_dayNumberPreviousInterestCalculation;
        private int ws_dayNumberNewInterestRateOnRunningLoan;
        private int ws_dayNumberToday;
        private int ws_dayNumberFutureChangeObsDate;
        private int ws_dayNumberFirstCapitalizationDate;

        /// <summary>
        /// Interest days of the current period. Check_if_Arrears, Find_Any_Repayment_changes and
        /// Calculate_Repayment_Plan all use it, and each one overwrites it before using it.
        /// </summary>
        private int ws_numberOfInterestDays;
        private int ws_number_of_days_in_arrears;
        private int ws_nextInterestDateNumber;
        private int ws_oldInterestDayNumber;
        private int ws_interestDays;

        private double ws_original_Instalment_on_loan;
        private double ws_Original_Current_Balance;
        private string ws_Original_date_next_due_date;
        private double ws_Original_Nominal_Interest;

        /// <summary>
        /// Whole periods between disbursement and the first due date beyond the first period. They
        /// become leading zero cash flows in the IRR table.
        /// </summary>
        private int ws_number_of_tuning_periods;
        /// <summary>
        /// Length of the cash-flow table. Put_Into_IRR_Table sets it and
        /// Calculate_Internal_Rate_Of_return reads it for new loans, so the table has to be filled
        /// first.
        /// </summary>
        private int ws_Total_Number_of_Periods;
        private int ws_changes;

        /// <summary>
        /// Set to 1 when InterestRateMethode names the continental method, which counts interest
        /// days as differences of 360-day numbers.
        /// </summary>
        private int ws_kontinental_method;
        /// <summary>
        /// Set to 2 for the English or actual/actual names, which makes Process_End_of_Year take
        /// Below_fraction_line from the real length of each year. No code in this class resets
        /// either flag.
        /// </summary>
        private int ws_english_method;

        /// <summary>
        /// Length of a capitalisation period in 360-day units: 360, 180, 90 or 30 for 1, 2, 4 or 12
        /// capitalisations a year.
        /// </summary>
        private int ws_Number_of_Capitalization_Days;

        /// <summary>
        /// How far an existing loan is behind plan: Current_Balance minus Balance_according_plan.
        /// </summary>
        private double ws_arrears_amount;

        /// <summary>
        /// Runs the whole calculation for one loan and writes all results into inputLoan. Status 9
        /// marks a failed step, and each later stage checks for it and is skipped, but the output
        /// is still written. An exception anywhere appends its message to CalculationComments and
        /// the output is still written.
        /// </summary>
        public void Calculate_New_Serial_Arreas_Loan(Loan inputLoan)
        {
            try
            {
                thisLoan = inputLoan;

                // Copies of the input terms. The plan loop changes the instalment, due date, rate
                // and balance on the Loan, and the end of this method restores them from these
                // copies.
                ws_current_Interest_Rate = thisLoan.nominal_interest;
                ws_Balance_minus_instalment = thisLoan.Balance_to_be_repayed_from_now;
                ws_Original_date_next_due_date = thisLoan.date_next_due_date;
                ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;
                ws_Original_Current_Balance = thisLoan.Current_Balance;
                ws_Original_Nominal_Interest = thisLoan.nominal_interest;

                // Matching is exact after upper-casing. The EURO group is accepted but sets no
                // flag, so it counts real calendar days like the English method but keeps the
                // Below_fraction_line it was given.
                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") == 0)
                {
                    ws_kontinental_method = 1;
                }
                else if (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") == 0)
                {
                    ws_english_method = 2;
                }
                else if (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("EUROPEISK") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("NORWEGIAN BANK") == 0 || thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") == 0)
                {
                    ;
                }
                else
                {
                    // An unrecognised method fails the loan: Status 9 skips the plan, a coded
                    // comment is added and the IRR is set to 0.
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt050>";
                    thisLoan.internal_rate_of_return = 0;
                }

                // The instalment tables have 601 rows, row 0 plus up to 600, and the year tables
                // have 52. Calculate_Repayment_Plan forces the last payment once Instalments_Index
                // passes 599 or Year_Index passes 50, so the plan ends while rows remain.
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

                Initialize_Repayment_Tables();

                // Dates are eight-digit strings: two day digits, two month digits and four year
                // digits. Inserting the separator gives a string that DateTime.Parse reads in the
                // current culture. A shorter string makes Substring throw, and the outer catch
                // turns that into a comment.
                string tempDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(4, 4).ToString();

                if (thisLoan.Status != 9)
                {
                    // A first due date on day 31 is moved to day 30 to fit the 30-day month model.
                    // The corrected date is written back without separators.
                    tempDate = verifyFirstDueDate(tempDate);
                    thisLoan.date_next_due_date = tempDate.Replace(thisLoan.currentDateSeparator, "");
                    dt_next_due_date = DateTime.Parse(tempDate);
                    ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
                    ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;

                    // A new loan has no interest history, so the date interest was calculated to
                    // is cleared.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                    {
                        thisLoan.date_interest_calculated_to = "";
                    }
                    else
                    {
                        // An existing loan counts interest from date_interest_calculated_to. When
                        // that string cannot be cut into its parts, today is used instead, a
                        // comment is added, and today is written back, so
                        // Calculate_zero_Instalment later reads the same date.
                        try
                        {
                            tempDate = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                   thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                   thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                        }
                        catch
                        {
                            tempDate = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                   thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                   thisLoan.date_today.Substring(4, 4).ToString();

                            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt051>";

                            thisLoan.date_interest_calculated_to = thisLoan.date_today;
                        }
                    }
                    // For a new loan tempDate still holds the first due date here.
                    // Calculate_zero_Instalment later replaces this value with the disbursement
                    // date.
                    dt_Old_Interest_Date = DateTime.Parse(tempDate);

                    ws_startBalance = thisLoan.Current_Balance;

                    tempDate = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_today.Substring(4, 4).ToString();

                    dt_date_today = DateTime.Parse(tempDate);

                    // Today's day number. Calculate_Zero extrapolates the IRR to this point, and
                    // Calculate_Internal_Rate_Of_return_2 counts days from it.
                    ws_dayNumberToday = dnr360(dt_date_today);

                    if (thisLoan.Status != 9)
                    {
                        try
                        {
                            // A missing or non-numeric count of instalment changes becomes 0.
                            ws_start_number_of_instalment_changes = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes);
                        }
                        catch
                        {
                            ws_start_number_of_instalment_changes = 0;
                        }


                        // Beregningsnøkler ...
                        if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_amount != 0 && thisLoan.Number_of_exempt_from_repayment == 0)
                        {
                            // Only the first matching branch of this ladder runs. Finnts derives a
                            // missing instalment, instalment count or balance. Exempt periods go
                            // to calculate_instalment_free_periods, which turns the instalment
                            // into a later change. A running loan whose Status_if_loan_is_running
                            // is INSTALMENT also passes through Finnts.
                            Finnts();
                        }
                        else if (thisLoan.Current_Balance == 0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                        {
                             Finnts();
                        }
                        else if (thisLoan.Number_of_exempt_from_repayment > 0)
                        {
                            calculate_instalment_free_periods();
                        }
                        else if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_percent != 0)
                        {
                            Finnts();
                        }
                        else if (thisLoan.Instalment_on_loan == 0 && thisLoan.Future_change_instalment_change_amount == 0 && thisLoan.Number_of_exempt_from_repayment == 0)
                        {
                            Finnts();
                        }
                        else if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)
                        {
                            Finnts();
                        }

                        // Clears the tables again and resets both indices, so the plan starts at
                        // row 0.
                        Initialize_Repayment_Tables();

                        if (thisLoan.Status != 9)
                        {
                            Switch_In_Finnts = false;

                            // A planned new instalment equal to the current one, with no change
                            // date, is dropped. This keeps Find_Any_Repayment_changes from
                            // reporting a change that changes nothing.
                            if (thisLoan.Instalment_on_loan == thisLoan.Future_change_new_instalment && thisLoan.Future_change_obsDate.CompareTo("") == 0)
                            {
                                thisLoan.Future_change_new_instalment = 0;
                            }

                            // Needs the due date and today parsed above, because it compares
                            // dt_date_today with dt_next_due_date.
                            Check_if_Arrears();

                            // More than one instalment overdue: the loan gets Status 4 and neither
                            // a plan nor an IRR.
                            if (Switch_Arrears == 2)
                            {
                                thisLoan.Status = 4;
                            }
                            else
                            {
                                // The order matters. Calculate_zero_Instalment places
                                // capitalisation days using the year end found first. The next
                                // action needs both the next month end and the next due date that
                                // Calculate_zero_Instalment sets.
                                Find_First_End_of_Year();
                                Calculate_zero_Instalment();
                                Calculate_dayNumberNextAction();

                                // A zero remaining balance means no further instalments. The due
                                // date is moved back one period, and the last-instalment fields
                                // are filled from row 1.
                                if (thisLoan.Balance_to_be_repayed_from_now == 0)
                                {
                                    thisLoan.Instalments_Index = 1;
                                    tempDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                        thisLoan.date_next_due_date.Substring(4, 4).ToString();

                                    DateTime thisDate = DateTime.Parse(tempDate);
                                    thisDate = thisDate.AddDays(thisLoan.Number_of_days_between_Instalments * -1);

                                    thisLoan.date_next_due_date = thisDate.ToString();
                                    Calculate_Last_Instalment();
                                }
                                else if (thisLoan.Status < 9)
                                {
                                    // Each call records one instalment and lowers the balance.
                                    // Even with a zero instalment the loop ends, because the row
                                    // limit in Calculate_Repayment_Plan turns the whole balance
                                    // into the instalment.
                                    while (thisLoan.Balance_to_be_repayed_from_now > 0)
                                    {
                                        Calculate_Repayment_Plan();
                                    }
                                }

                                // Set from the row count before the IRR stage. After it, the value
                                // is replaced by the instalment count plus ws_tuning_instalments.
                                thisLoan.Number_of_repayments = thisLoan.Instalments_Index;
                                if (thisLoan.Status != 9)
                                {Calculate_Zero();}

                                thisLoan.Number_of_repayments = thisLoan.Number_of_Instalments + ws_tuning_instalments;
                                // Restores the terms the plan changed, so the caller gets its own
                                // input back next to the computed tables. The second assignment
                                // wins, so Current_Balance ends as the input value, or as the
                                // balance Finnts derived.
                                thisLoan.Current_Balance = ws_startBalance;
                                thisLoan.Current_Balance = ws_Original_Current_Balance;
                                thisLoan.Instalment_on_loan = ws_original_Instalment_on_loan;
                                thisLoan.date_next_due_date = ws_Original_date_next_due_date;
                                thisLoan.nominal_interest = ws_Original_Nominal_Interest;

                                // The periodic administration fee is added once, after the plan,
                                // to both the incurred fee and the outstanding balance.
                                thisLoan.Incurred_Fee = thisLoan.Incurred_Fee + thisLoan.Periodic_Administration_Fee;
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Periodic_Administration_Fee;
                                // For a new loan capitalised at due dates, Year_Index is moved one
                                // row past the last year written.
                                if (thisLoan.Status < 9 && thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                                {
                                    thisLoan.Year_Index = thisLoan.Year_Index + 1;
                                }
                            }
                        }
                    }
                }

                // A failed run is tagged in the comments with the class name.
                if (thisLoan.Status == 9)
                {thisLoan.CalculationComments = thisLoan.CalculationComments + this.programName.ToString() + " Calculate_New_Serial_Arreas_Loan status=9";}

                Write_Output_Result();
            }
            catch (Exception e)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + " Calculate_Annuity_areas_Loan ERROR catched message=" + e.Message.ToString();
                Write_Output_Result();
            }
        }

        /// <summary>
        /// Sets thisLoan.internal_rate_of_return from the finished plan. It runs only when the loan
        /// has not failed, is not in Status 2, is at most one instalment in arrears, and
        /// InternalRateOfReturn_to_be_calculated is not NEI or NO. Existing loans are measured from
        /// a row of the plan onward, with the balance at that point as the present value. New loans
        /// are measured from disbursement.
        /// </summary>
        public void Calculate_Zero()
        {
            if (thisLoan.Status != 9 && thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NEI") != 0 && thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NO") != 0 && Switch_Arrears <= 1 && thisLoan.Status != 2 && thisLoan.Status != 9)
            {
                string tempDate;
                // Existing loan: each estimate treats the balance after one row as the amount owed
                // and the payments that follow as its repayment.
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                {
                    // Lån som skal skrives om
                    tempDate = " ";

                    tempDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();

                    DateTime thisDate1 = DateTime.Parse(tempDate);
                    ws_dayNumberNextDueDate = dnr360(thisDate1);

                    // At most one instalment per capitalisation period.
                    if (thisLoan.Number_of_Instalments_each_year <= thisLoan.Number_of_capitalization_each_year)
                    {
                        // With at least four rows, up to three estimates are taken from successive
                        // starting rows. If they rise in the expected way, a curve through them is
                        // evaluated at today's day number.
                        if (ws_Instalment_number >= 4)
                        {
                            int nx = 0;
                            int ny = 0;
                            int nz = 0;

                            // nx, ny and nz are the day numbers of rows 1 to 3, the x positions of
                            // the three estimates.
                            tempDate = thisLoan.Instalment_Date_Array[1].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[1].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[1].Substring(4, 4).ToString();

                            DateTime thisDate = DateTime.Parse(tempDate);
                            nx = dnr360(thisDate);

                            tempDate = thisLoan.Instalment_Date_Array[2].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[2].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[2].Substring(4, 4).ToString();

                            thisDate = DateTime.Parse(tempDate);
                            ny = dnr360(thisDate);

                            tempDate = thisLoan.Instalment_Date_Array[3].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[3].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Instalment_Date_Array[3].Substring(4, 4).ToString();

                            thisDate = DateTime.Parse(tempDate);
                            nz = dnr360(thisDate);

                            double zr;
                            double yr;
                            double yrd;
                            double xr;
                            double yr1;
                            double a;
                            double b;

                            // First estimate zr: payments from element 1 onward, valued against
                            // the balance after row 0.
                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                            thisLoan.Start_Calculation_in_Element = 1;
                            Calculate_Internal_Rate_Of_return();
                            zr = thisLoan.internal_rate_of_return;
                            
                            if (thisLoan.Status != 9)
                            {
                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                                thisLoan.Start_Calculation_in_Element = 2;
                                Calculate_Internal_Rate_Of_return();
                                yr = thisLoan.internal_rate_of_return;

                                // If the second estimate failed, or if the estimates fall, the
                                // first estimate is kept.
                                if (thisLoan.Status == 9 || zr > yr)
                                {
                                    thisLoan.internal_rate_of_return = zr;
                                }
                                else
                                {
                                    // The difference is rounded to three decimals before the
                                    // 0.1-point test.
                                    if (System.Math.Round(yr - zr, 3) < this.ws_max_irr_diff)
                                    {
                                        thisLoan.internal_rate_of_return = zr;
                                    }
                                    else
                                    {
                                        thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[2];
                                        thisLoan.Start_Calculation_in_Element = 3;
                                        Calculate_Internal_Rate_Of_return();
                                        yr1 = thisLoan.internal_rate_of_return;

                                        if (thisLoan.Status == 9 || yr > yr1)
                                        {
                                            thisLoan.internal_rate_of_return = zr;
                                        }
                                        else
                                        {
                                            // yrd and xr are the slopes of the estimates per day,
                                            // between rows 1 and 2 and between rows 2 and 3. a and
                                            // b define value = a × day + b through the first
                                            // point. Example: nx 21675, ny 21705, nz 21735 with
                                            // estimates 5.0, 5.3 and 5.9 give yrd 0.01, xr 0.02, a
                                            // 0.005 and b -103.375. With today at 21660 the result
                                            // is 4.925.
                                            yrd = (yr - zr) / (ny - nx);
                                            xr = (yr1 - yr) / (nz - ny);

                                            a = yrd * yrd / xr;
                                            b = zr - a * nx;

                                            // Sjekk her på sjekkepunktet 
                                            double testVerdi = yrd * xr;

                                            double ydr = System.Math.Abs(yrd);
                                            double xxr = System.Math.Abs(xr);

                                            // Slopes of opposite sign, or a first slope steeper
                                            // than the second, keep the first estimate, so only a
                                            // rise that steepens is extrapolated.
                                            if (testVerdi < 0)
                                            {
                                                thisLoan.internal_rate_of_return = zr;
                                            }
                                            else if (ydr > xxr)
                                            {
                                                thisLoan.internal_rate_of_return = zr;
                                            }
                                            else
                                            {
                                                thisLoan.internal_rate_of_return = a * ws_dayNumberToday + b;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        else if (ws_Instalment_number == 1)
                        {
                            // One row left: the closed-form annual rate from
                            // Calculate_Internal_Rate_Of_return_2.
                            Calculate_Internal_Rate_Of_return_2();
                        }
                        else
                        {
                            // Otherwise one estimate is taken, with the balance after row 1 as the
                            // amount owed.
                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                            thisLoan.Start_Calculation_in_Element = 1;
                            Calculate_Internal_Rate_Of_return();
                        }
                    }
                    else
                    {
                        // More instalments than capitalisations: estimates are tied to
                        // capitalisation days instead of single rows.
                        int totalRepayments;
                        int countSteps;

                        if (ws_Instalment_number >= 4)
                        {
                            // The first window ends one capitalisation period after the first
                            // capitalisation day. Each scan below finds the first row dated on or
                            // after the current window end, and the window then moves on one
                            // period.
                            ws_dayNumberNextCapitalization = ws_dayNumberFirstCapitalizationDate + ws_Number_of_Capitalization_Days;
                            totalRepayments = ws_Instalment_number - 1;

                            int nx = 0;
                            int ny = 0;
                            int nz = 0;

                            countSteps = 1;
                            while (countSteps <= totalRepayments)
                            {
                                tempDate = thisLoan.Instalment_Date_Array[countSteps].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                thisLoan.Instalment_Date_Array[countSteps].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                thisLoan.Instalment_Date_Array[countSteps].Substring(4, 4).ToString();

                                DateTime thisDate = DateTime.Parse(tempDate);
                                nx = dnr360(thisDate);

                                if (nx >= (ws_dayNumberNextCapitalization))
                                { 
                                    break; 
                                }
                                else
                                { 
                                    countSteps = countSteps + 1; 
                                }
                            }

                            // If no row reaches a window, the code falls through to the
                            // count-based averaging after this block.
                            if (countSteps <= totalRepayments)
                            {
                                double xr;
                                double yr;
                                double zr;
                                double yrd;
                                double yr1;
                                double a;
                                double b;

                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[countSteps];
                                thisLoan.Start_Calculation_in_Element = countSteps + 1;
                                Calculate_Internal_Rate_Of_return();
                                zr = thisLoan.internal_rate_of_return;

                                ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;

                                if (thisLoan.Status == 9)
                                {
                                    return;
                                }

                                while (countSteps <= totalRepayments)
                                {
                                    tempDate = thisLoan.Instalment_Date_Array[countSteps].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[countSteps].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                    thisLoan.Instalment_Date_Array[countSteps].Substring(4, 4).ToString();

                                    DateTime thisDate = DateTime.Parse(tempDate);
                                    ny = dnr360(thisDate);


                                    if (ny >= (ws_dayNumberNextCapitalization))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        countSteps = countSteps + 1;
                                    }
                                }

                                if (countSteps <= totalRepayments)
                                {
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[countSteps];
                                    thisLoan.Start_Calculation_in_Element = countSteps + 1;
                                    Calculate_Internal_Rate_Of_return();
                                    yr = thisLoan.internal_rate_of_return;

                                    ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;

                                    if (thisLoan.Status == 9)
                                    {
                                        return;
                                    }

                                    // Same acceptance tests as in the one-per-period case, but the
                                    // difference is not rounded.
                                    if (zr > yr)
                                    {
                                        thisLoan.internal_rate_of_return = zr;
                                        return;
                                    }

                                    if (yr - zr < this.ws_max_irr_diff)
                                    {
                                        thisLoan.internal_rate_of_return = zr;
                                        return;
                                    }

                                    while (countSteps <= totalRepayments)
                                    {
                                        tempDate = thisLoan.Instalment_Date_Array[countSteps].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                        thisLoan.Instalment_Date_Array[countSteps].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                        thisLoan.Instalment_Date_Array[countSteps].Substring(4, 4).ToString();

                                        DateTime thisDate = DateTime.Parse(tempDate);
                                        nz = dnr360(thisDate);

                                        if (nz >= (ws_dayNumberNextCapitalization))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            countSteps = countSteps + 1;
                                        }
                                    }

                                    if (countSteps <= totalRepayments)
                                    {
                                        thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[countSteps];
                                        thisLoan.Start_Calculation_in_Element = countSteps + 1;
                                        Calculate_Internal_Rate_Of_return();
                                        yr1 = thisLoan.internal_rate_of_return;

                                        ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;

                                        if (thisLoan.Status != 9)
                                        {
                                            // Same curve as in the one-per-period case, applied
                                            // without the slope checks.
                                            yrd = (yr - zr) / (ny - nx);
                                            xr = (yr1 - yr) / (nz - ny);

                                            a = yrd * yrd / xr;
                                            b = zr - a * nx;
                                            thisLoan.internal_rate_of_return = a * ws_dayNumberToday + b;
                                        }
                                        return;
                                    }
                                }
                            }
                        }

                        // Reached when fewer than four rows were recorded or a window had no row.
                        if (thisLoan.Number_of_Instalments == 1)
                        {
                            Calculate_Internal_Rate_Of_return_2();
                        }
                        else if (thisLoan.Number_of_Instalments == 2)
                        {
                            // Two instalments: one estimate, valued against row 0's balance.
                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                            thisLoan.Start_Calculation_in_Element = 1;
                            Calculate_Internal_Rate_Of_return();
                        }
                        else
                        {
                            // Averages estimates from up to one capitalisation period's worth of
                            // starting rows. Example: 12 instalments and 4 capitalisations a year
                            // give 3, so in a plan of 20 instalments rows 1 to 3 each start an
                            // estimate, and the result is the mean of the three.
                            totalRepayments = thisLoan.Number_of_Instalments - 1;

                            countSteps = 1;
                            double insr = 0;

                            double f_testNumberOfInstalments = thisLoan.Number_of_Instalments_each_year / thisLoan.Number_of_capitalization_each_year;
                            f_testNumberOfInstalments = System.Math.Round(f_testNumberOfInstalments, 0);

                            // The rounded quotient prints without decimals, so it parses as an
                            // integer.
                            Int32 i_testNumberOfInstalments = Int32.Parse(f_testNumberOfInstalments.ToString());

                            if (totalRepayments > i_testNumberOfInstalments)
                            {
                                totalRepayments = i_testNumberOfInstalments;
                            }

                            while (true)
                            {
                                if (countSteps > totalRepayments)
                                { break; }

                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[countSteps];
                                countSteps = countSteps + 1;
                                thisLoan.Start_Calculation_in_Element = countSteps;
                                Calculate_Internal_Rate_Of_return();

                                // A failed estimate ends the averaging loop.
                                if (thisLoan.Status == 9)
                                { break; }
                                else
                                {
                                    insr = insr + thisLoan.internal_rate_of_return;
                                }
                            }

                            if (countSteps > 0)
                            {
                                countSteps = countSteps - 1;
                                thisLoan.internal_rate_of_return = insr / totalRepayments;
                            }
                        }
                    }
                }
                else
                {
                    // Lån som skal etableres
                    int remainingDays;
                    int noOfDays;
                    int noOfNormalPeriods;

                    remainingDays = 0;
                    noOfDays = 0;
                    noOfNormalPeriods = 0;

                    // New loan: the present value is the disbursed amount, adjusted for interest
                    // on the days by which the first period differs from whole periods.
                    tempDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    dt_Next_Interest_Date = DateTime.Parse(tempDate);
                    ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);

                    if (ws_kontinental_method == 1)
                    {ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);}
                    else
                    {ws_dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);}

                    // Example with 30-day periods: disbursement day 21600 and first due day 21620
                    // give 20 days, no tuning periods, and 10 days short of a full period. A due
                    // day of 21675 gives 75 days, one tuning period and 15 extra days.
                    noOfDays = ws_nextDueDateNumber - ws_dayNumberDisbursment;

                    if (noOfDays < thisLoan.Number_of_days_between_Instalments)
                    {
                        ws_number_of_tuning_periods = 0;
                        noOfNormalPeriods = ws_dayNumberDisbursment + thisLoan.Number_of_days_between_Instalments - ws_nextDueDateNumber;
                    }
                    else
                    {
                        ws_number_of_tuning_periods = noOfDays / thisLoan.Number_of_days_between_Instalments - 1;
                        noOfNormalPeriods = noOfDays - (ws_number_of_tuning_periods + 1) * thisLoan.Number_of_days_between_Instalments;
                    }

                    if (noOfNormalPeriods == 0)
                    {
                        thisLoan.Calculated_zero = thisLoan.Disburse_balance;
                    }
                    else
                    {
                        // remainingDays receives the interest on those days at Current_Balance and
                        // the nominal rate, truncated to a whole amount. For example, 100000 at 5
                        // percent for 10 days over 36000 gives 138. It is subtracted when the
                        // first period is short and added otherwise.
                        remainingDays = (int)((thisLoan.Current_Balance * thisLoan.nominal_interest * noOfNormalPeriods) / thisLoan.Below_fraction_line);

                        if (noOfDays < thisLoan.Number_of_days_between_Instalments)
                        {
                            remainingDays = 0 - remainingDays;
                        }

                        thisLoan.Calculated_zero = thisLoan.Disburse_balance + remainingDays;
                    }

                    // The cash flows start at element 1, the first repayment after disbursement.
                    thisLoan.Start_Calculation_in_Element = 1;
                    if (thisLoan.Status != 9)
                    {Calculate_Internal_Rate_Of_return();}
                }
            }
        }

        /// <summary>
        /// Closed-form annual rate for a single remaining payment. The payment-to-balance ratio,
        /// over the days from today to row 0's date on the 360-day scale, is compounded to a
        /// 365-day year, rounding to three decimals along the way. Example: balance 10000, payment
        /// 10100 and 90 days give a period gain of 0.01 and an exponent of 4.056, so 1.01^4.056 - 1
        /// rounds to 0.041 and the result is 4.1.
        /// </summary>
        private void Calculate_Internal_Rate_Of_return_2()
        {

            DateTime dateToday;
            int repaymentDate_dayNumber = 0;

            dateToday = DateTime.Parse(thisLoan.Instalment_Date_Array[0].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                thisLoan.Instalment_Date_Array[0].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                thisLoan.Instalment_Date_Array[0].Substring(4, 4).ToString());

            repaymentDate_dayNumber = dnr360(dateToday) - ws_dayNumberToday;

            double loanAmount = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
            
            double percentage = thisLoan.Instalment_To_Be_Payed_Array[0] / loanAmount;
            percentage = System.Math.Round(percentage - 1, 3);

            double noOfDaysYear = System.Math.Round(365.0 / repaymentDate_dayNumber, 3);

            double interestRate = System.Math.Round((System.Math.Pow((1 + percentage), noOfDaysYear) - 1), 3);
            interestRate = interestRate * 100;

            thisLoan.internal_rate_of_return = System.Math.Round(interestRate, 3);
        }
        /// <summary>
        /// Uses Newton's method to find the periodic rate r at which the payments in
        /// ws_Instalments_To_Be_Payed, the first one period away, are worth Calculated_zero, and
        /// stores r annualised in percent. Callers set Calculated_zero and
        /// Start_Calculation_in_Element first. The last estimate is kept in
        /// start_value_for_iteration, so repeated calls from Calculate_Zero start near the previous
        /// answer.
        /// </summary>
        public void Calculate_Internal_Rate_Of_return()
        {
            int IRRelements = 0;
            int IRRelement = 0;
            double q = 0;
            double faktor;
            double try_1;
            double try_2;
            double result;
            double gammel_iteration;
            double new_iteration;
            int test = 0;
            int end_of_IRR_table = 0;

            // Nominal annual rate without fees: the period rate compounded over a year. For
            // example, 0.004167 a month gives about 5.116 percent.
            q = 1 + thisLoan.termin_interest_rate;
            thisLoan.internal_rate_without_fee = (System.Math.Pow(q, thisLoan.Number_of_Instalments_each_year) - 1) * 100;

            IRRelements = thisLoan.Number_of_Instalments;
            // Allocated and zeroed on every call, so no cash flows from an earlier estimate
            // remain.
            ws_Instalments_To_Be_Payed = new double[602];

            for (IRRelement = 0; IRRelement < 601; IRRelement++)
            {ws_Instalments_To_Be_Payed[IRRelement] = 0;}

            Put_Into_IRR_Table();

            double result_rest;
            double max_irr_diff = 0.0001;
            int countIterations = 0;

            if (thisLoan.start_value_for_iteration == 0)
            {
                thisLoan.start_value_for_iteration = thisLoan.termin_interest_rate;
            }

            faktor = thisLoan.start_value_for_iteration;

            // New loans run over ws_Total_Number_of_Periods, which Put_Into_IRR_Table has just
            // set. Existing loans run over Number_of_Instalments entries; entries past the copied
            // rows are zero and add nothing.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {end_of_IRR_table = ws_Total_Number_of_Periods;}
            else
            {end_of_IRR_table = IRRelements;}

            countIterations = countIterations + 1;

            // result is f(r) = Calculated_zero - sum of payment_t / (1+r)^(t+1), and result_rest
            // is its derivative, the sum of (t+1) × payment_t / (1+r)^(t+2). try_2 holds the
            // growing power of (1+r).
            try_1 = 1 + faktor;
            try_2 = try_1;
            result = thisLoan.Calculated_zero;
            result_rest = 0;

            for (test = 0; test < end_of_IRR_table; test++)
            {
                result = result - ws_Instalments_To_Be_Payed[test] / try_2;
                try_2 = try_2 * try_1;
                result_rest = result_rest + (((double)test + 1) * ws_Instalments_To_Be_Payed[test] / try_2);
            }

            // Newton step: the next estimate is r - f(r)/f'(r). faktor moves to it only when the
            // step is at least 0.0001.
            gammel_iteration = faktor - result / result_rest;
            new_iteration = gammel_iteration - faktor;

            if (new_iteration >= max_irr_diff)
            {
                faktor = gammel_iteration;
            }

            // Iterates while the step is positive and larger than 0.0001. A smaller or negative
            // step ends the loop, and gammel_iteration, the latest Newton estimate, becomes the
            // answer.
            while (new_iteration > max_irr_diff)
            {
                countIterations = countIterations + 1;
                try_1 = 1 + faktor;
                try_2 = try_1;
                result = thisLoan.Calculated_zero;
                result_rest = 0;

                for (test = 0; test < end_of_IRR_table; test++)
                {
                    result = result - ws_Instalments_To_Be_Payed[test] / try_2;
                    try_2 = try_2 * try_1;
                    result_rest = result_rest + (((double)test + 1) * ws_Instalments_To_Be_Payed[test] / try_2);
                }

                gammel_iteration = faktor - result / result_rest;
                new_iteration = gammel_iteration - faktor;

                if (new_iteration >= max_irr_diff)
                {
                    faktor = gammel_iteration;
                }
            }


            // Sjekk på antall iterasjoner
            int noOfIterations = 55;
            // More than 55 iterations sets Status 9 and adds a coded comment. The annualisation
            // below still runs.
            if (countIterations > noOfIterations)
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt052>";
                    thisLoan.internal_rate_of_return = 0;
                }


            // Annualises the period rate as (1 + r)^n - 1 in percent, where n is the number of
            // instalments a year. For example, 0.004 a month gives about 4.907. Results above 1000
            // percent set Status 7 and report 0.
            double irr_result_per_day = 0;
            irr_result_per_day = (System.Math.Pow((1 + gammel_iteration), thisLoan.Number_of_Instalments_each_year) - 1) * 100;

            if (irr_result_per_day > 1000)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt053>";
                thisLoan.Status = 7;
                thisLoan.internal_rate_of_return = 0;
            }
            else
            {
                thisLoan.internal_rate_of_return = irr_result_per_day;
            }

            // Kept as the starting point for the next call.
            thisLoan.start_value_for_iteration = gammel_iteration;

        }

        /// <summary>
        /// Copies the scheduled payments from Instalment_To_Be_Payed_Array into
        /// ws_Instalments_To_Be_Payed and sets ws_Total_Number_of_Periods. Any LoanExists_or_New
        /// value other than EXISTS or EXISTING is treated as a new loan.
        /// </summary>
        public void Put_Into_IRR_Table()
        {
            int repayment_element = 1;
            int ws_element = 0;
            int x;
            int count_linjer = 0;

            // Lån som skal skrives om
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0)
            {
                // New loan: the gap from disbursement to the first due date decides how many extra
                // whole periods come first. With 30-day periods, a gap of 30 or less gives none,
                // and a gap of 75 gives 75 / 30 - 1 = 1 leading zero payment. The total counts row
                // 0 as well, so rows 1 to total - 1 are copied after the zeros.
                x = ws_nextDueDateNumber - ws_dayNumberDisbursment;

                if (x == thisLoan.Number_of_days_between_Instalments)
                {
                    ws_number_of_tuning_periods = 0;
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1;
                }
                else if (x < thisLoan.Number_of_days_between_Instalments)
                {
                    ws_number_of_tuning_periods = 0;
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1 + ws_number_of_tuning_periods;
                }
                else
                {
                    ws_number_of_tuning_periods = x / thisLoan.Number_of_days_between_Instalments - 1;
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1 + ws_number_of_tuning_periods;
                }

                if (ws_number_of_tuning_periods > 0)
                {
                    count_linjer = 0;

                    while (count_linjer < ws_number_of_tuning_periods)
                    {
                        ws_Instalments_To_Be_Payed[ws_element] = 0;
                        count_linjer = count_linjer + 1;
                        ws_element = ws_element + 1;
                    }
                }

                while (repayment_element < ws_Total_Number_of_Periods)
                {
                    ws_Instalments_To_Be_Payed[ws_element] = thisLoan.Instalment_To_Be_Payed_Array[repayment_element];
                    repayment_element = repayment_element + 1;
                    ws_element = ws_element + 1;
                }

                // Gives the Newton iteration its default start when no start value is stored.
                if (thisLoan.start_value_for_iteration == 0)
                {
                    thisLoan.start_value_for_iteration = thisLoan.termin_interest_rate;
                }
            }
            else
            {
                //Lån som bare skal reberegnes
                ws_element = 0;
                repayment_element = 0;

                // Existing loan: payments are copied from row Start_Calculation_in_Element onward.
                // With 24 instalments and a start of 2, the table holds rows 2 to 23.
                if (thisLoan.Start_Calculation_in_Element > 0)
                {
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments - thisLoan.Start_Calculation_in_Element;
                    repayment_element = thisLoan.Start_Calculation_in_Element;
                }
                else
                {ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments;}

                while (ws_element < ws_Total_Number_of_Periods)
                {
                    ws_Instalments_To_Be_Payed[ws_element] = thisLoan.Instalment_To_Be_Payed_Array[repayment_element];
                    repayment_element = repayment_element + 1;
                    ws_element = ws_element + 1;
                }
            }
        }

        /// <summary>
        /// Computes and records one instalment. Interest runs from the last interest day, on the
        /// balance before the payment; it is rounded and added to fee and principal. Then all dates
        /// and the row index move on to the next instalment. Calculate_New_Serial_Arreas_Loan calls
        /// this repeatedly while the balance is above zero.
        /// </summary>
        public void Calculate_Repayment_Plan()
        {
            // If the previous step moved the due date into a later year, a new year row is opened
            // before this instalment is recorded. One call advances one year.
            if (ws_next_yyyy > ws_current_Year)
            {
                Process_End_of_Year();
            }

            // Interest and fees carried from elsewhere, such as arrears interest from
            // Check_if_Arrears, are taken into this instalment and cleared on the Loan, so they
            // are charged only once.
            ws_interest = 0;
            ws_interest = ws_interest + thisLoan.Incurred_Interest;
            thisLoan.Incurred_Interest = 0;
            ws_fee = thisLoan.Instalment_Fee + thisLoan.Incurred_Fee;
            thisLoan.Incurred_Fee = 0;

            // Must run before interest is computed. It can switch the rate partway through the
            // period, after adding the old-rate part to ws_interest, and it can change the
            // instalment.
            Find_Any_Repayment_changes();

            Calculate_Administration_Fee();

            Calculate_Investment_management_Fee();

            // Row or year limit reached: Status 1 and a coded comment are set, and the whole
            // balance becomes the instalment, so this row closes the loan.
            if (thisLoan.Instalments_Index > 599 || thisLoan.Year_Index > 50)
            {
                thisLoan.Status = 1;
                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt054>";
                thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
            }

            // The continental method takes the difference of 360-day numbers. The others turn both
            // day numbers back into dates and count real days, so 15 January to 15 February gives
            // 30 in the first case and 31 in the second.
            if (ws_kontinental_method == 1)
            {
                ws_numberOfInterestDays = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
            }
            else
            {
                dt_NextInterestCalculation = dat360(ws_dayNumberNextInterestCalculation);
                dt_PreviousInterestCalculation = dat360(ws_dayNumberPreviousInterestCalculation);

                TimeSpan difference = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                ws_numberOfInterestDays = (int)(difference.TotalDays);
            }

            ws_r = 0;

            if (thisLoan.Balance_to_be_repayed_from_now == 0 || thisLoan.Balance_to_be_repayed_from_now < 0)
            {
                ws_interest = 0;
                ws_r = 0;
            }
            else
	        {
                // Interest = balance × rate in percent × days / Below_fraction_line. For example,
                // 100000 at 5 percent for 30 days over 36000 gives 416.67.
                ws_interest = ws_interest + thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays / thisLoan.Below_fraction_line;
            }
 
        
            // Rounded by the loan's RoundOff_at_Capitalization rule, and the rounded amount is
            // what is charged.
            if (ws_interest != 0)
            {
                Round_up_Interest_at_kapitalization();
                ws_interest = ws_r;
            }



            thisLoan.calulated_Interest = thisLoan.calulated_Interest + ws_interest;
            
            // A balance smaller than the instalment makes this the final payment: the instalment
            // becomes the balance and the balance becomes 0.
            if (thisLoan.Balance_to_be_repayed_from_now < thisLoan.Instalment_on_loan)
            {
                thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Balance_to_be_repayed_from_now = 0;
            }
            else
            {
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now - thisLoan.Instalment_on_loan;
                ws_Balance_minus_instalment = ws_Balance_minus_instalment - thisLoan.Instalment_on_loan;
            }

            double ws_inst2;
            // Total due for the row: principal plus rounded interest plus fee.
            ws_inst2 = thisLoan.Instalment_on_loan + ws_r + ws_fee;

            ws_Instalment_number = thisLoan.Instalments_Index;

            // Instalment, fee and total due are stored truncated to whole amounts. Interest keeps
            // its decimals and includes any accrued interest.
            thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = ws_Instalment_number.ToString();
            thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = ws_Next_Due_Date.ToString();
            thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = ws_interest + ws_interest_accrued;
            thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = (int)ws_fee + (int)ws_fee_accrued;
            thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] = (int)thisLoan.Instalment_on_loan;
            thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = thisLoan.Balance_to_be_repayed_from_now;
            thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = (int)ws_inst2;
            thisLoan.Instalment_Interest_Days_Array[thisLoan.Instalments_Index] = ws_numberOfInterestDays;

            // The year row accumulates the sums, while its balance column takes the balance after
            // this payment.
            thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Year_Interest_Array[thisLoan.Year_Index] + ws_interest;
            thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + (int)ws_fee;
            thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] + (int)thisLoan.Instalment_on_loan;
            thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
            thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)ws_inst2;

            ws_Year_Sum_Interest = ws_Year_Sum_Interest + ws_interest;
            ws_Year_Sum_Fee = ws_Year_Sum_Fee + (int)ws_fee;
            ws_Year_Sum_Instalment = ws_Year_Sum_Instalment + (int)thisLoan.Instalment_on_loan;
            ws_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed - thisLoan.Instalment_on_loan;
            ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + (int)ws_inst2;

            ws_Instalment_Sum_Interest = ws_Instalment_Sum_Interest + (int)ws_interest;
            ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + (int)ws_fee;
            ws_Instalment_Sum_Instalment = ws_Instalment_Sum_Instalment + (int)thisLoan.Instalment_on_loan;
            ws_Instalment_Sum_Balance_To_Be_Repayed = ws_Instalment_Sum_Balance_To_Be_Repayed - thisLoan.Instalment_on_loan;
            ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + (int)ws_inst2;

            dt_old_due_date = dt_next_due_date;
            dt_Old_Interest_Date = dt_Next_Interest_Date;

            ws_interest = 0;

            if (thisLoan.Balance_to_be_repayed_from_now == 0)
            {
                Prepare_Last_instalment();
            }
            else
            {
                // Is the next instalment the last instalment ...

                double x;

                // Closing test: if the remaining balance is below the instalment enlarged by
                // Percent_Last_Instalment, the next instalment takes it all and later instalment
                // changes are cancelled. Example: an instalment of 1000 at 50 percent gives 1500,
                // so a balance of 1200 is paid as one last instalment of 1200 instead of 1000 and
                // then 200.
                x = thisLoan.Instalment_on_loan + thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment / 100;

                if (thisLoan.Balance_to_be_repayed_from_now < x || thisLoan.Balance_to_be_repayed_from_now < thisLoan.Instalment_on_loan)
                {
                    thisLoan.Future_change_number_of_instalment_changes = "0";
                    thisLoan.Future_change_instalment_change_interval = 0;
                    thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
                }

                // Moves to the next due date. Find_Next_Due_date also advances the string date and
                // the day counters.
                dt_next_due_date = dt_next_due_date.AddDays(thisLoan.Number_of_days_between_Instalments);

                Find_Next_Due_date();

                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0)
                {
                    dt_Next_Interest_Date = dt_next_due_date;
                }
                else
                {
                    dt_Next_Interest_Date = dt_next_due_date;
                }

                // The next call writes the next row. Accruals are cleared because this row charged
                // them.
                thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
                ws_fee_accrued = 0;
                ws_interest_accrued = 0;
            }
        }

        /// <summary>
        /// Once the balance reaches zero, fills the last due date and last instalment and sets
        /// Number_of_Instalments. Existing loans have their first real instalment in row 0, so the
        /// count is the index plus 1. New loans use row 0 for the disbursement, so the index itself
        /// is the count.
        /// </summary>
        public void Prepare_Last_instalment()
        {
            if (thisLoan.Balance_to_be_repayed_from_now != 0)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt055>";
            }
            else
            {
                thisLoan.date_last_due_date = ws_Next_Due_Date;
                thisLoan.Last_Instalment_for_this_Loan = thisLoan.Instalment_on_loan;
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
        /// Has no body, so administration fees add nothing to the plan.
        /// </summary>
        public void Calculate_Administration_Fee()
        {
        }

        /// <summary>
        /// Has no body, so investment management fees add nothing to the plan.
        /// </summary>
        public void Calculate_Investment_management_Fee()
        { }

        /// <summary>
        /// Compares an existing loan's balance with its planned balance and sets Switch_Arrears;
        /// new loans are never in arrears. When the loan is behind by at most one instalment,
        /// interest on Balance_to_be_repayed_from_now from the next due date to today is stored as
        /// Incurred_Interest, and the planned balance is raised to the current balance.
        /// </summary>
        public void Check_if_Arrears()
        {
            Switch_Arrears = 0;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
            {
                if (thisLoan.Current_Balance > thisLoan.Balance_according_plan)
                {
                    Switch_Arrears = 1;
                    // Calendar days from the next due date to today.
                    TimeSpan difference = dt_date_today - dt_next_due_date;
                    ws_numberOfInterestDays = (int)(difference.TotalDays);

                    ws_arrears_amount = thisLoan.Current_Balance - thisLoan.Balance_according_plan;

                    // Example: a balance of 51000 against a planned 50000 is 1000 behind. With an
                    // instalment of 1000 that is case 1; with 800 it is case 2.
                    if (ws_arrears_amount > thisLoan.Instalment_on_loan)
                    {
                        Switch_Arrears = 2;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt057>";}
                    else
                    {
                        difference = dt_date_today - dt_next_due_date;
                        ws_numberOfInterestDays = (int)(difference.TotalDays);

                        // Interest = balance × rate × days / Below_fraction_line. It is kept on
                        // the Loan so Calculate_Repayment_Plan adds it to the first instalment.
                        ws_interest = thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays / thisLoan.Below_fraction_line;
                        thisLoan.Incurred_Interest = thisLoan.Incurred_Interest + ws_interest;
                        dt_Old_Interest_Date = dt_date_today;
                        ws_dayNumberNextDueDate = ws_dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
                        thisLoan.Balance_according_plan = thisLoan.Current_Balance;
                    }
                }
            }
        }

        /// <summary>
        /// Applies scheduled changes that fall before the instalment being computed: a one-off new
        /// instalment amount, a new interest rate from a given day, and repeated instalment steps
        /// by amount or percent. Any exception is logged, and the plan continues with the values
        /// set so far.
        /// </summary>
        public void Find_Any_Repayment_changes()
        {
            try
            {
                DateTime dateTimeString;
                dateTimeString = new DateTime();

                // One-off new instalment: applied once its day number is reached, provided the
                // amount is positive and not exactly 9.99999999e8. The change day is then cleared,
                // so it applies only once.
                if (ws_dayNumberInstalmentChange <= ws_dayNumberNextAction && ws_dayNumberInstalmentChange != 0 && thisLoan.Future_change_new_instalment != 0
                    && thisLoan.Future_change_new_instalment > 0 && thisLoan.Future_change_new_instalment != 9.99999999e8)
                {
                    ws_instalment = thisLoan.Future_change_new_instalment;
                    thisLoan.Instalment_on_loan = thisLoan.Future_change_new_instalment;
                    ws_dayNumberInstalmentChange = 0;

                    if (Switch_In_Finnts == false)
                    { thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt078>" + thisLoan.Future_change_new_instalment.ToString() + ">txt062>" + thisLoan.Future_change_obsDate.ToString(); }
                }

                // A rate change inside the current period. Interest from the last interest day to
                // the change day is charged now at the old rate. The rate is then switched and the
                // last interest day moved to the change day, so Calculate_Repayment_Plan charges
                // the rest of the period at the new rate. Example: a change 10 days into a 30-day
                // period gives 10 days at the old rate here and 20 at the new rate later.
                if (ws_dayNumberNewInterestRateFrom != 0 && ws_dayNumberNewInterestRateFrom < ws_nextDueDateNumber)
                {
                    ws_changes = ws_changes + 1;

                    if (ws_kontinental_method == 1)
                    {ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);}
                    else
                    {ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);}

                    if (ws_kontinental_method == 1)
                    {
                        ws_numberOfInterestDays = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
                        ws_numberOfInterestDays = ws_dayNumberNewInterestRateFrom - ws_dayNumberPreviousInterestCalculation;
                    }
                    else
                    {
                        dt_NextInterestCalculation = dat360(ws_dayNumberNewInterestRateFrom);
                        dt_PreviousInterestCalculation = dat360(ws_dayNumberPreviousInterestCalculation);

                        TimeSpan dateDifference = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                        ws_numberOfInterestDays = (int)(dateDifference.TotalDays);
                    }

                    ws_interest = ws_interest + (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                    ws_current_Interest_Rate = thisLoan.Future_change_new_interest_rate;
                    ws_oldInterestDayNumber = ws_dayNumberNewInterestRateFrom;
                    ws_dayNumberPreviousInterestCalculation = ws_dayNumberNewInterestRateFrom;
                }



                // Sjekk endring av rente!!!

                if (ws_dayNumberNewInterestRateFrom != 0 && ws_dayNumberNewInterestRateFrom < ws_nextDueDateNumber)
                {
                    // This block runs right after the one above under the same condition. Clearing
                    // the change day and date here makes the rate change happen only once.
                    ws_changes = 1;
                    ws_interestDays = ws_dayNumberNewInterestRateFrom - ws_oldInterestDayNumber;

                    ws_current_Interest_Rate = thisLoan.Future_change_new_interest_rate;
                    ws_oldInterestDayNumber = ws_dayNumberNewInterestRateFrom;
                    ws_dayNumberNewInterestRateFrom = 0;
                    dt_Future_change_new_interest_rate_from_date = dateTimeString;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt063>" + thisLoan.Future_change_new_interest_rate.ToString() + ">txt064>" + thisLoan.Future_change_new_interest_rate_from_date.ToString();
                }

                // Sjekk endring av avdrag!!!!

                if (thisLoan.Future_change_number_of_instalment_changes != "0" || thisLoan.Future_change_instalment_change_interval != 0 || thisLoan.Future_change_obsDate != "")
                {
                    // Instalment steps. A count of F skips one pass by turning into G. G applies a
                    // step on every later instalment, with no limit. A number applies a step when
                    // the change day is before the next due date and then counts down.
                    if (thisLoan.Future_change_number_of_instalment_changes != "0" && thisLoan.Future_change_number_of_instalment_changes != "")
                    {
                        if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "F")
                        {thisLoan.Future_change_number_of_instalment_changes = "G";}
                        else if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G" || ws_dayNumberInstalmentChange < ws_nextDueDateNumber)
                        {
                            ws_changes = ws_changes + 1;

                            if (thisLoan.Future_change_instalment_change_percent != 0)
                            {
                                // A percent step scales the instalment; for example, 1000 with 10
                                // percent gives 1100. An amount step adds to it and is capped at
                                // the balance.
                                thisLoan.Instalment_on_loan = thisLoan.Instalment_on_loan + thisLoan.Instalment_on_loan * thisLoan.Future_change_instalment_change_percent / 100;
                            }
                            else
                            {
                                thisLoan.Instalment_on_loan = thisLoan.Instalment_on_loan + thisLoan.Future_change_instalment_change_amount;
                                if (thisLoan.Instalment_on_loan > thisLoan.Balance_to_be_repayed_from_now)
                                { thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now; }
                                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + thisLoan.Future_change_obsDate.ToString() + ">txt079>" + thisLoan.Instalment_on_loan.ToString() + ">txt080>";
                            }

                            if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() != "G")
                            {
                                // Counts down. While steps remain, the next change day is interval
                                // × 360 day numbers later, so the interval is in years; count 3
                                // with interval 1 leaves 2 and moves the change one 360-day year
                                // on. A non-numeric count throws and is logged by the catch.
                                int i_x = 0;
                                i_x = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString());

                                i_x = i_x - 1;

                                if (i_x > 0)
                                {
                                    thisLoan.Future_change_number_of_instalment_changes = i_x.ToString();
                                    ws_dayNumberInstalmentChange = ws_dayNumberInstalmentChange + thisLoan.Future_change_instalment_change_interval * 360;
                                }
                                else
                                {
                                    thisLoan.Future_change_instalment_change_interval = 0;
                                    thisLoan.Future_change_number_of_instalment_changes = "0";
                                    ws_dayNumberInstalmentChange = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.applogg(4, this.programName, "Find_Any_Repayment_changes()", e.Message.ToString());
            }
        }

        /// <summary>
        /// Opens the next year row and labels it with the year. For the English method the divisor
        /// becomes 100 times the length of the year of the next interest date in the Julian
        /// calendar, where every year divisible by four has 366 days.
        /// </summary>
        public void Process_End_of_Year()
        {
            thisLoan.Year_Index = thisLoan.Year_Index + 1;
            ws_current_Year = ws_current_Year + 1;
            thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = ws_current_Year.ToString();

            DateTime dt_days = dt_Next_Interest_Date;

            System.Globalization.Calendar[] calendars;
            Calendar currentCalendar;
            int year;

            calendars = new System.Globalization.Calendar[] { new System.Globalization.JulianCalendar() };

            currentCalendar = calendars[0];

            year = dt_days.Year;

            int daysInYear;
            daysInYear = currentCalendar.GetDaysInYear(year);

            if (ws_english_method == 2)
            {
                thisLoan.Below_fraction_line = daysInYear * 100;
            }

            // Year-end date of the new year.
            string tempDate = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator +
                ws_current_Year.ToString();

            dt_end_of_year_date = DateTime.Parse(tempDate);
        }

        /// <summary>
        /// Starts the year counter at the disbursement year for new loans and at today's year for
        /// existing ones, and stores 31 December of that year with its day number. dnr360 counts
        /// day 31 as 30, so the year end of 2024 is 60 × 360 + 11 × 30 + 30 = 21960.
        /// </summary>
        public void Find_First_End_of_Year()
        {
            string tempDate;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                tempDate = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_for_disbursement.Substring(4, 4).ToString();
            }
            else
            {
                tempDate = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_today.Substring(4, 4).ToString();
            }

            DateTime dt_days = DateTime.Parse(tempDate);
            
            int year;

            year = dt_days.Year;

            ws_current_Year = year;

            tempDate = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator + year.ToString();

            dt_end_of_year_date = DateTime.Parse(tempDate);
            ws_dayNumberEndOfYear = dnr360(dt_end_of_year_date);
        }

        /// <summary>
        /// Advances the string due date by Number_of_days_between_Instalments / 30 months, in the
        /// two month digits, and moves the day counters to the new due date. Example: with 30-day
        /// periods 15032024 becomes 15042024; with 90 days 15112024 becomes 15022025. Twelve is
        /// subtracted only once, so a rollover adds exactly one year.
        /// </summary>
        public void Find_Next_Due_date()
        {
            string g = " ";

            g = ws_Next_Due_Date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                ws_Next_Due_Date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                ws_Next_Due_Date.Substring(4, 4).ToString();

            int ws_Y;
            int ws_YYYY;
            int month_ws_YYYY;
            Int32 ws_MM;
            ws_MM = 0;
            ws_Y = 0;
            ws_YYYY = 0;
            ws_MM = Int32.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
            int ws_dd;
            ws_dd = Int32.Parse(ws_Next_Due_Date.Substring(2, 2).ToString());
            ws_YYYY = Int32.Parse(ws_Next_Due_Date.Substring(4, 4).ToString());

            ws_Y = ws_MM;
            month_ws_YYYY = ws_dd + (thisLoan.Number_of_days_between_Instalments / 30);
            ws_next_yyyy = ws_YYYY;

            if (month_ws_YYYY > 12)
            {
                month_ws_YYYY = month_ws_YYYY - 12;

                ws_next_yyyy = ws_YYYY + 1;
            }

            if (ws_Y < 10)
            { ws_Next_Due_Date = "0" + ws_Y.ToString(); }
            else
            { ws_Next_Due_Date = ws_Y.ToString(); }

            if (month_ws_YYYY < 10)
            { ws_Next_Due_Date = ws_Next_Due_Date.ToString() + "0" + month_ws_YYYY.ToString(); }
            else
            { ws_Next_Due_Date = ws_Next_Due_Date.ToString() + month_ws_YYYY.ToString(); }

            ws_Next_Due_Date = ws_Next_Due_Date.ToString() + ws_next_yyyy.ToString();

            // The interest period that ends now becomes the previous period for the next
            // instalment.
            ws_dayNumberPreviousInterestCalculation = ws_dayNumberNextInterestCalculation;
            ws_nextDueDateNumber = ws_nextDueDateNumber + thisLoan.Number_of_days_between_Instalments;

            g = ws_Next_Due_Date.Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                ws_Next_Due_Date.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                ws_Next_Due_Date.Substring(4, 4).ToString();

            // fixStringDate lowers an impossible February day, such as 30, until the string
            // parses.
            DateTime dt_date1 = DateTime.Parse(fixStringDate(g));
            ws_nextDueDateNumber = dnr360(dt_date1);

            // The new due date is both the next action and the end of the next interest period.
            ws_dayNumberNextAction = ws_nextDueDateNumber;
            ws_dayNumberNextInterestCalculation = ws_nextDueDateNumber;
        }
       
        /// <summary>
        /// Used when the balance is already zero before the plan. Takes the last due date from
        /// date_next_due_date, the last instalment from the row at Instalments_Index, and one less
        /// than that index as the number of repayments.
        /// </summary>
        public void Calculate_Last_Instalment()
        {
            if (thisLoan.Balance_to_be_repayed_from_now != 0)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt055>";
            }

            thisLoan.date_last_due_date = thisLoan.date_next_due_date;
            thisLoan.Last_Instalment_for_this_Loan = thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index];
            thisLoan.Number_of_repayments = thisLoan.Instalments_Index - 1;
        }

        /// <summary>
        /// Sets the starting state for the plan: day numbers for disbursement or the last interest
        /// calculation, next due date, month end, capitalisation and fee days, plus the first
        /// instalment and year rows and the starting balance. New loans, and loans flagged
        /// newLoanAsExisting YES, get row 0 as a disbursement row and start the plan at row 1.
        /// Existing loans start at row 0, with this year's paid totals already in the year row.
        /// </summary>
        public void Calculate_zero_Instalment()
        {
            string d = " ";
            string f = " ";
            string g = " ";

            int y = Int32.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString());
            ws_fee = thisLoan.Instalment_Fee;
            ws_current_Interest_Rate = thisLoan.nominal_interest;
            ws_instalment = thisLoan.Instalment_on_loan;
            DateTime thisDate;

            try
            { ws_number_of_instalment_changes = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString()); }
            catch
            {
                ws_start_number_of_instalment_changes = 0;
            }
            DateTime thisDate1;

            // Lån som skal skrives om
            if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0 || (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0))
            {
                d = " ";
                ws_next_yyyy = Int32.Parse(thisLoan.date_next_due_date.Substring(4, 4).ToString());

                d = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_for_disbursement.Substring(4, 4).ToString();

                dt_Old_Interest_Date = DateTime.Parse(d);

                if (ws_kontinental_method == 1)
                {ws_dayNumberDisbursment = dnr360(dt_Old_Interest_Date);}
                else
                {ws_dayNumberDisbursment = dnr360(dt_Old_Interest_Date);}

                ws_dayNumberPreviousInterestCalculation = ws_dayNumberDisbursment;

                d = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(4, 4).ToString();

                thisDate1 = DateTime.Parse(d);
                dt_Next_Interest_Date = DateTime.Parse(d);

                ws_nextDueDateNumber = dnr360(thisDate1);
                ws_dayNumberNextDueDate = ws_nextDueDateNumber;

                if (ws_kontinental_method == 1)
                {
                    ws_nextDueDateNumber = dnr360(thisDate1);
                    ws_nextInterestDateNumber = ws_nextDueDateNumber;
                    ws_oldInterestDayNumber = dnr360(dt_Old_Interest_Date);
                }
                else
                {
                    ws_dayNumberNextDueDate = dnr360(thisDate1);
                    ws_dayNumberNextInterestCalculation = ws_dayNumberNextDueDate;
                    ws_dayNumberPreviousInterestCalculation = ws_dayNumberDisbursment;
                }

                ws_dayNumberNextAction = ws_dayNumberNextDueDate;

                ws_dayNumberPreviousInterestCalculation = ws_dayNumberDisbursment;
                ws_dayNumberNextInterestCalculation = ws_dayNumberNextDueDate;

                // ValidationMethod 1 starts interest one day earlier, so the first period carries
                // one extra interest day.
                if (thisLoan.ValidationMethod.ToUpper().CompareTo("1") == 0)
                {
                    ws_dayNumberPreviousInterestCalculation--;
                }

                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                ws_balance = thisLoan.Current_Balance;

                // Row 0 records the disbursement: no interest or principal, the arrangement fee as
                // the only amount paid, and the full balance outstanding.
                thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = ">txt088>";
                thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = thisLoan.date_for_disbursement;
                thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = 0;
                thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee;
                thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] = 0;
                thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee;

                // Year row 0 is labelled with the disbursement year and starts with the
                // arrangement fee.
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;

                ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + thisLoan.Arrangement_fee;
                ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + thisLoan.Arrangement_fee;

                ws_Year_Sum_Fee = ws_Year_Sum_Fee + thisLoan.Arrangement_fee;
                ws_Year_Sum_Balance_To_Be_Repayed = thisLoan.Balance_to_be_repayed_from_now;
                ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + thisLoan.Arrangement_fee;

                // A non-empty string compares greater than an empty one, so a future rate change
                // is parsed only when one is given.
                if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                {
                    d = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                    thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();

                    dt_Future_change_new_interest_rate_from_date = DateTime.Parse(d);
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }

                if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0)
                {
                    d = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();

                    dt_New_Interest_Rate_on_Running_Loan = DateTime.Parse(d);
                    ws_dayNumberNewInterestRateOnRunningLoan = dnr360(dt_New_Interest_Rate_on_Running_Loan);
                }

                // The end of the disbursement month is taken as day 30 on the 360-day scale. For
                // February, fixStringDate lowers the day until it parses, and ws_daysToBeAdded
                // restores the day-30 position; 28 February 2023 plus 2 is one example.
                f = "30" + thisLoan.currentDateSeparator + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                DateTime dt_date1 = DateTime.Parse(fixStringDate(f));

                ws_dayNumberNextEndOfMonth = dnr360(dt_date1);
                ws_dayNumberNextEndOfMonth = ws_dayNumberNextEndOfMonth + ws_daysToBeAdded;

                // The administration fee day is one 360-day year after that month end.
                ws_dayNumberNextAdmFee = ws_dayNumberNextEndOfMonth + 360;

                dt_date1 = dat360(ws_dayNumberNextAdmFee);



                // Day number of a scheduled instalment change, which Find_Any_Repayment_changes
                // reads.
                if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                {
                    d = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                        thisLoan.Future_change_obsDate.Substring(4, 4).ToString();

                    dt_InstalmentChange = DateTime.Parse(d);
                    ws_dayNumberInstalmentChange = dnr360(dt_InstalmentChange);
                }

                // The first repayment goes to row 1.
                thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
                Switch_First_Year = 1;
            }
            else
            {

                d = " ";

                // Existing loan: the next due date comes from the stored string, with the February
                // correction added back to its day number.
                d = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(4, 4).ToString();

                thisDate1 = DateTime.Parse(fixStringDate(d));

                ws_dayNumberNextDueDate = dnr360(thisDate1);
                ws_dayNumberNextDueDate = ws_dayNumberNextDueDate + ws_daysToBeAdded;
                ws_next_yyyy = Int32.Parse(thisLoan.date_next_due_date.Substring(4, 4).ToString());

                // Month end of today's month.
                f = "30" + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(4, 4).ToString();

                thisDate1 = DateTime.Parse(fixStringDate(f));

                ws_dayNumberNextEndOfMonth = dnr360(thisDate1);
                ws_dayNumberNextEndOfMonth = ws_dayNumberNextEndOfMonth + ws_daysToBeAdded;

                ws_dayNumberNextInterestCalculation = ws_dayNumberNextDueDate;

                // Interest runs from date_interest_calculated_to, which
                // Calculate_New_Serial_Arreas_Loan has already set to a usable date.
                d = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                    thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();

                thisDate1 = DateTime.Parse(d);
                ws_dayNumberPreviousInterestCalculation = dnr360(thisDate1);

                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                ws_balance = thisLoan.Current_Balance;
                ws_sum_interest = thisLoan.Interest_Balance;
                ws_sum_fee = thisLoan.Fee_Balance;
                ws_fee_previous_Capitaliztion = thisLoan.Fee_Balance;

                // The first computed instalment overwrites row 0.
                thisLoan.Instalments_Index = 0;

                // The outstanding fee balance is repaid together with the principal.
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance + thisLoan.Fee_Balance;

                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = thisDate1.Year.ToString();

                // Year row 0 starts with what was already capitalised and paid this year, and its
                // instalment column is the paid amount less interest and fees. The to-be-paid cell
                // is assigned several times; the value it keeps is ws_Year_Sum_To_Be_Payed below,
                // which is paid plus capitalised interest and fee.
                thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Interest_capitalized_this_Year;
                thisLoan.Year_Fee_Array[thisLoan.Year_Index] = (int)thisLoan.Fee_capitalized_this_Year;
                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)thisLoan.Interest_capitalized_this_Year + (int)thisLoan.Fee_capitalized_this_Year;

                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = (int)thisLoan.Payed_instalment_this_Year;
                thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Interest_Array[thisLoan.Year_Index] - thisLoan.Year_Fee_Array[thisLoan.Year_Index];

                if (Switch_Arrears == 1)
                {
                    thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)ws_arrears_amount;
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
                    g = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();

                    thisDate1 = DateTime.Parse(g);
                    dt_Future_change_new_interest_rate_from_date = DateTime.Parse(g);

                    ws_dayNumberNewInterestRateFrom = dnr360(thisDate1);
                }

                try
                {
                    // A new rate for the running loan is ignored when dated before today. An
                    // unreadable date is reported in the comments and ignored.
                    if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0 || thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("0") > 0)
                    {
                        if (thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 1).ToString() == System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator)
                        {
                            g = thisLoan.date_for_new_interest_rate_on_existing_loan;
                        }
                        else
                        {
                            g = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();
                        }

                        thisDate1 = DateTime.Parse(g);
                        ws_dayNumberNewInterestRateOnRunningLoan = dnr360(thisDate1);

                        if (ws_dayNumberNewInterestRateOnRunningLoan < ws_dayNumberToday)
                        {
                            ws_dayNumberNewInterestRateOnRunningLoan = 0;
                        }
                    }
                }
                catch (Exception e1)
                {
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt085>" + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString() + ", >txt086>";
                    ws_dayNumberNewInterestRateOnRunningLoan = 0;

                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt087>" + e1.Message;
                }

                // An unreadable instalment change date fails the loan with Status 9.
                try
                {
                    if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                    {
                        g = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.Future_change_obsDate.Substring(4, 4).ToString();

                        thisDate1 = DateTime.Parse(g);
                        ws_dayNumberFutureChangeObsDate = dnr360(thisDate1);

                        ws_dayNumberInstalmentChange = ws_dayNumberFutureChangeObsDate;
                    }

                }
                catch
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt067>" + thisLoan.Future_change_obsDate.ToString();
                }

                int today;
                // today holds the current month, read from the month digits of date_today.
                today = Int32.Parse(thisLoan.date_today.Substring(2, 2).ToString());

                // The next capitalisation day depends on how often interest is capitalised. Yearly
                // it is 30 December; half-yearly it is 30 June or the year end; quarterly it is
                // the next quarter end, counted back from the year end in 90-day steps; monthly it
                // is the next month end. Example: in May with four a year, the year end minus 180
                // is 30 June.
                if (thisLoan.Number_of_capitalization_each_year == 0)
                {
                    ws_dayNumberNextCapitalization = 0;
                    ws_Number_of_Capitalization_Days = 0;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 1)
                {
                    d = "30" + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + "12" + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_today.Substring(4, 4).ToString();
                    thisDate = DateTime.Parse(d);
                    ws_dayNumberNextCapDay = dnr360(thisDate);

                    ws_Number_of_Capitalization_Days = 360;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 2)
                {
                    if (today < 7)
                    {
                        d = "30" + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + "06" + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + dt_end_of_year_date.Year.ToString();
                        thisDate = DateTime.Parse(d);
                        ws_dayNumberNextCapDay = dnr360(thisDate);
                    }
                    else
                    {ws_dayNumberNextCapDay = ws_dayNumberEndOfYear;}
                    
                    ws_Number_of_Capitalization_Days = 180;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 4)
                {
                    if (today < 4) 
                    {ws_dayNumberNextCapDay = ws_dayNumberEndOfYear - 3 * 90;}
                    else if (today < 7)
                    {ws_dayNumberNextCapDay = ws_dayNumberEndOfYear - 2 * 90;}
                    else if (today < 10)
                    {ws_dayNumberNextCapDay = ws_dayNumberEndOfYear - 1 * 90;}
                    else
                    {ws_dayNumberNextCapDay = ws_dayNumberEndOfYear;}

                    ws_Number_of_Capitalization_Days = 90;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 12)
                {
                    ws_Number_of_Capitalization_Days = 30;
                    ws_dayNumberNextCapDay = ws_dayNumberNextEndOfMonth;
                }

                ws_dayNumberFirstCapitalizationDate = ws_dayNumberNextCapDay;

                // The administration fee day is the 30th of the disbursement month in the current
                // year. It is moved on by 360-day years until it is not before the next due date.
                d = "30" + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_today.Substring(4, 4).ToString();
                
                thisDate1 = DateTime.Parse(fixStringDate(d));


                ws_dayNumberNextAdmFee = dnr360(thisDate1);
                ws_dayNumberNextAdmFee = ws_dayNumberNextAdmFee + ws_daysToBeAdded;

                Switch_First_Year = 1;

                while (ws_dayNumberNextAdmFee < ws_dayNumberNextDueDate)
                {
                    ws_dayNumberNextAdmFee = ws_dayNumberNextAdmFee + 360;
                    Switch_First_Year = 9;
                }
            }

            // The previous capitalisation day is one period before the next one, but not before
            // disbursement.
            ws_dayNumberPreviousCapitalization = ws_dayNumberNextCapDay - ws_Number_of_Capitalization_Days;

            ws_dayNumberNextCapitalization = ws_dayNumberPreviousCapitalization;

            if (ws_dayNumberPreviousCapitalization < ws_dayNumberDisbursment)
            {
                ws_dayNumberPreviousCapitalization = ws_dayNumberDisbursment;
            }

            // Status 2 starts with no accrued interest or fees.
            if (thisLoan.Status == 2)
            {
                ws_interest_to_DueDate = 0;
                ws_interest_accrued = 0;
                ws_fee_accrued = 0;
                ws_sum_interest = 0;
                ws_sum_fee = 0;
            }

            // If one enlarged instalment already covers the balance plus accruals, the whole
            // balance is taken as the instalment and any interest to the due date is rounded.
            ws_closing_Instalment = thisLoan.Instalment_on_loan + thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment / 100;
            ws_closing_Balance = ws_balance + ws_interest_accrued + ws_fee_accrued;

            if (ws_closing_Instalment >= ws_closing_Balance)
            {
                ws_interest = ws_interest_to_DueDate;

                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();
                    ws_interest_to_DueDate = ws_r;
                }

                ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
            }

            // Interest for a single day on the current balance.
            thisLoan.Interest_To_Day = thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * 1 / thisLoan.Below_fraction_line;

            Switch_First_Year = 1;
        }

        /// <summary>
        /// Fills in missing loan terms before the plan. Without exempt periods it derives an
        /// instalment from balance and count, a count from balance and instalment, or a balance
        /// from instalment and repayments. With exempt periods it moves the instalment into a
        /// one-off change that starts after those periods.
        /// </summary>
        public void Finnts()
        {
            if (thisLoan.Number_of_exempt_from_repayment <= 0)
            {
                if (thisLoan.Instalment_on_loan < 1 && thisLoan.Number_of_Instalments > 0 && thisLoan.Balance_to_be_repayed_from_now > 0)
                {
                    // Example: a balance of 100000 over 120 instalments gives 833.33, rounded to
                    // 833. When no instalment was given, the derived value also becomes the value
                    // restored at the end.
                    thisLoan.Instalment_on_loan = Math.Round((thisLoan.Balance_to_be_repayed_from_now / thisLoan.Number_of_Instalments), 0);

                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt081>" + thisLoan.Instalment_on_loan.ToString();

                    if (ws_original_Instalment_on_loan == 0)
                    {ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;}
                }

                if (thisLoan.Number_of_Instalments <= 0 && thisLoan.Current_Balance > 0 && thisLoan.Instalment_on_loan > 0)
                {
                    Int32 i32, x32;
                    double x;
                    double i;
                    x = thisLoan.Instalment_on_loan;
                    i = thisLoan.Balance_to_be_repayed_from_now;

                    // Both values are truncated to integers before dividing, so 100000 / 833 gives
                    // 120, and any remainder is left to the closing test.
                    x32 = (int)x;
                    i32 = (int)i;

                    thisLoan.Number_of_Instalments = i32 / x32;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt082>"; 
                }

                if (thisLoan.Current_Balance == 0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                {
                    if (thisLoan.Number_of_repayments > 0 && thisLoan.Instalment_on_loan > 0)
                    {
                        // ADD puts the arrangement fee into the balance; otherwise the fee is
                        // taken from the disbursed amount. Example: 1000 × 12 with a fee of 500
                        // gives balance and disbursement of 12500 with ADD, or balance 12000 and
                        // disbursement 11500 without it. ws_Original_Current_Balance is updated so
                        // the final restore keeps the derived balance.
                        if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
                        {
                            thisLoan.Balance_to_be_repayed_from_now = thisLoan.Instalment_on_loan * thisLoan.Number_of_repayments;
                            thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                            thisLoan.Balance_to_be_repayed_from_now = Math.Truncate(thisLoan.Balance_to_be_repayed_from_now);
                            thisLoan.Current_Balance = thisLoan.Balance_to_be_repayed_from_now;
                            thisLoan.Balance_according_plan = thisLoan.Balance_to_be_repayed_from_now;
                            thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now;
                            ws_Original_Current_Balance = thisLoan.Current_Balance;

                            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt069>" + thisLoan.Current_Balance.ToString();
                        }
                        else
                        {
                            thisLoan.Balance_to_be_repayed_from_now = thisLoan.Instalment_on_loan * thisLoan.Number_of_repayments;
                            thisLoan.Balance_to_be_repayed_from_now = Math.Truncate(thisLoan.Balance_to_be_repayed_from_now);
                            thisLoan.Current_Balance = thisLoan.Balance_to_be_repayed_from_now;
                            thisLoan.Balance_according_plan = thisLoan.Balance_to_be_repayed_from_now;
                            thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now;
                            ws_Original_Current_Balance = thisLoan.Current_Balance;
                            thisLoan.Disburse_balance = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;

                            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt069>" + thisLoan.Current_Balance.ToString();
                        }
                    }
                }
            }

            int obsDayNumber;
            obsDayNumber = 0;

            if (thisLoan.Number_of_exempt_from_repayment > 0)
            {
                int i;
                i = (int)thisLoan.Instalment_on_loan;
                thisLoan.Instalment_on_loan = 0;

                int x;
                // The change date is disbursement plus the exempt periods on the 360-day scale. It
                // is written in the current culture's short date form with the separators removed.
                x = thisLoan.Number_of_days_between_Instalments * thisLoan.Number_of_exempt_from_repayment;

                DateTime DateTimeString = DateTime.Parse(thisLoan.date_for_disbursement.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                                                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                                                        thisLoan.date_for_disbursement.Substring(4, 4).ToString());

                obsDayNumber = dnr360(DateTimeString);
                obsDayNumber = obsDayNumber + x;

                DateTimeString = dat360(obsDayNumber);

                string obsDate;
                obsDate = DateTimeString.ToShortDateString();
                string dtSeperator = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;

                thisLoan.Future_change_obsDate = obsDate.Replace(dtSeperator, "");

                thisLoan.Future_change_number_of_instalment_changes = "1";

                if (i > 0)
                {
                    thisLoan.Future_change_new_instalment = i;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt083>" + thisLoan.Number_of_exempt_from_repayment.ToString() + ">txt084>";
                }
                else
                {
                    // Without a given instalment, the new one spreads the balance over the
                    // repayments left after the exempt periods, or over 600 less those periods
                    // when no repayment count is known. Example: 120000 over 120 repayments with
                    // 24 exempt gives 1250.
                    if (thisLoan.Number_of_repayments > 0)
                    { thisLoan.Future_change_new_instalment = thisLoan.Balance_to_be_repayed_from_now / (thisLoan.Number_of_repayments - thisLoan.Number_of_exempt_from_repayment); }
                    else
                    { thisLoan.Future_change_new_instalment = thisLoan.Balance_to_be_repayed_from_now / (600 - thisLoan.Number_of_exempt_from_repayment); }

                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt083>" + thisLoan.Number_of_exempt_from_repayment.ToString() + ">txt084>";
                }
            }
        }

        /// <summary>
        /// Rounds ws_interest up to the step chosen by RoundOff_at_Capitalization, which is 1, 5,
        /// 10, 25, 50 or 100, and leaves the result in ws_r. For 1234.5 the steps give 1235, 1235,
        /// 1240, 1250, 1250 and 1300. Any other setting keeps the amount truncated to two decimals,
        /// so 1234.567 becomes 1234.56.
        /// </summary>
        public void Round_up_Interest_at_kapitalization()
        {
            long p1, p3, p4;

            long rest;
            long koer;

            // p1 is the whole part, p3 its last digit, and koer the first two decimal digits.
            p1 = (long)ws_interest;
            ws_r = p1 + 1;

            p1 = 0;
            p3 = 0;
            p4 = 0;
            rest = 0;
            koer = 0;

            // The text handling expects the current culture to write a comma before the decimals.
            // Appending "00,00", or ",00" for a whole amount, guarantees at least two decimal
            // digits and a second part after Split. Example: 1234.5 becomes "1234,500,00", so koer is 50.
            string s1 = (ws_interest).ToString();
            s1 = s1.Contains(",") ? s1 + "00,00" : s1 + ",00";

            string[] s2 = s1.Split(',');

            if (s2[1].CompareTo(null) == 0)
            {
                koer = 0;
            }
            else
            {
                koer = Int32.Parse(s2[1].Substring(0, 2));
            }

            p1 = (long)ws_interest;

            int numberOfWords;
            numberOfWords = s2[0].Length;

            p3 = Int64.Parse(s2[0].Substring(numberOfWords - 1, 1));

            if (thisLoan.RoundOff_at_Capitalization == 1 && koer > 0)
            {
                p1 = p1 + 1;
                koer = 0;
            }

            if (thisLoan.RoundOff_at_Capitalization == 5)
            {
                // A last digit of 0 or 5 with no decimals is already on the step. Otherwise the
                // amount rounds up to the next multiple of 5.
                if (p3 != 0 && p3 != 5 || koer != 0)
                {
                    if (p3 < 5)
                    {
                        p1 = p1 + 5 - p3;
                        koer = 0;
                    }
                    else
                    {
                        p1 = p1 + 10 - p3;
                        koer = 0;
                    }
                }
            }

            if (thisLoan.RoundOff_at_Capitalization == 10)
            {
                if (p3 != 0 || koer != 0)
                {
                    p1 = p1 + 10 - p3;
                    koer = 0;
                }
            }

            if (thisLoan.RoundOff_at_Capitalization == 25)
            {
                // p4 is the last two digits of the whole part, or the whole amount when that is 10
                // or less.
                if (p1 > 10)
                { p4 = Int32.Parse(s2[0].Substring(numberOfWords - 2, 2)); }
                else
                { p4 = p1; }

                // A multiple of 25 with no decimals stays as it is; anything else goes up to the
                // next multiple of 25.
                if (p4 != 0 && p4 != 25 && p4 != 50 && p4 != 75 || koer != 0)
                {
                    if (p4 < 25)
                    {
                        p1 = p1 + 25 - p4;
                        koer = 0;
                    }
                    else
                        if (p4 < 50)
                        {
                            p1 = p1 + 50 - p4;
                            koer = 0;
                        }
                        else
                            if (p4 < 75)
                            {
                                p1 = p1 + 75 - p4;
                                koer = 0;
                            }
                            else
                                if (p4 < 100)
                                {
                                    p1 = p1 + 100 - p4;
                                    koer = 0;
                                }
                }
            }

            if (thisLoan.RoundOff_at_Capitalization == 50)
            {
                if (p1 > 10)
                { p4 = Int32.Parse(s2[0].Substring(numberOfWords - 2, 2)); }
                else
                { p4 = p1; }

                // For the 50 step, a whole part ending in 00 is left as it is even with decimals,
                // because p4 is tested before koer.
                if (p4 != 0)
                {
                    if (p4 != 50 || koer != 0)
                    {
                        if (p4 < 50)
                        {
                            p1 = p1 + 50 - p4;
                            koer = 0;

                        }
                        else
                            if (p4 < 100)
                            {
                                p1 = p1 + 100 - p4;
                                koer = 0;
                            }
                    }
                }
            }

            if (thisLoan.RoundOff_at_Capitalization == 100)
            {
                if (p1 > 10)
                { p4 = Int32.Parse(s2[0].Substring(numberOfWords - 2, 2)); }
                else
                { p4 = p1; }

                // Any amount not on a hundred goes up to the next hundred.
                if (p4 != 0 || koer != 0)
                {
                    p1 = p1 + 100 - p4;
                    koer = 0;
                }
            }

            rest = p1;

            string tempNewRate = rest.ToString() + "," + koer.ToString("00");
            ws_r = Convert.ToDouble(tempNewRate);
        }

        /// <summary>
        /// Final step of every run. It replaces marker values with 0, passes the coded comment text
        /// through CalculationCommentsTranspose and stores what it returns, and copies the year
        /// totals to the out_Year_Sum fields.
        /// </summary>
        public void Write_Output_Result()
        {
            ClearUp_Before_Write_Output_Result();

            CalculationCommentsTranspose commentsTranspose = new CalculationCommentsTranspose();
            string transposedComments = commentsTranspose.transposeComments(thisLoan.CalculationComments);
            thisLoan.CalculationComments = transposedComments;

            thisLoan.out_Year_Sum_Interest = ws_Year_Sum_Interest;
            thisLoan.out_Year_Sum_Fee = ws_Year_Sum_Fee;
            thisLoan.out_Year_Sum_Instalment = ws_Year_Sum_Instalment;
            thisLoan.out_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed;
        }

        /// <summary>
        /// When these fields hold exactly 9.99999999e8, 999.999 or 9.999999999e9, they are reported
        /// as 0.
        /// </summary>
        private void ClearUp_Before_Write_Output_Result()
        {
            if (thisLoan.Future_change_new_interest_rate == 9.99999999e8)
            {
                thisLoan.Future_change_new_interest_rate = 0;
            }

            if (thisLoan.new_nominal_interest_rate_for_existing_loan == 999.999)
            {
                thisLoan.new_nominal_interest_rate_for_existing_loan = 0;
            }

            if (thisLoan.recalculated_instalment_on_existing_loan == 9.999999999e9)
            {
                thisLoan.recalculated_instalment_on_existing_loan = 0;
            }
        }

        /// <summary>
        /// Turns a date into a day number on a 360-day scale, where every month has 30 days and day
        /// 31 counts as 30: (year - 1964) × 360 + (month - 1) × 30 + day. Example: 15 March 2024
        /// gives 60 × 360 + 2 × 30 + 15 = 21675. As a result, 28 February and 1 March are three
        /// numbers apart.
        /// </summary>
        public int dnr360(DateTime ddmmyyyy)
        {
            int day_number;
            int month_number;
            int dateIndex = 1964;
            int monthvalue = 360;
            int february = 1;
            int day_30 = 31;
            int day_31 = 30;
            day_number = ddmmyyyy.Day;
            month_number = ddmmyyyy.Month;
            int yearnumber = ddmmyyyy.Year;

            if (day_number == day_30)
            {day_number = day_31;}

            return (yearnumber - dateIndex) * monthvalue + (month_number - february) * day_31 + day_number;
        }

        /// <summary>
        /// Turns a 360-day number back into a date. The quotient by 360 gives the year after 1964,
        /// and the remainder gives the month and day; an exact multiple of 360 means 30 December of
        /// the year before. Example: 21675 leaves 75, which is month 3 day 15, so 15 March 2024;
        /// 21600 gives 30 December 2023.
        /// </summary>
        public DateTime dat360(int dnr360)
        {
            int day_number;
            int month_number;
            int year_number;
            string sx;
            int dateIndex = 1963;
            int dateIndex_1 = 1964;
            int december = 12;
            int day_30 = 30;
            int monthvalue = 360;
            int february = 1;

            dt_NullDate = new DateTime();
            DateTime dat360;
            dat360 = new DateTime();
            Int32 rest = 0;
            decimal dr;
            decimal monthvalue1;
            decimal test;
            dr = new decimal();
            monthvalue1 = new decimal();
            test = new decimal();

            year_number = dnr360 / monthvalue;

            test = dnr360;
            monthvalue1 = monthvalue;

            dr = decimal.Remainder(test, monthvalue1);

            if (dr == 0)
            {
                year_number = dateIndex + year_number;
                day_number = day_30;
                month_number = december;
            }
            else
            {
                year_number = dateIndex_1 + year_number;

                // A remainder that is a multiple of 30 is day 30 of that month; otherwise the
                // month is one more than the quotient.
                decimal test3 = decimal.Remainder(dr, day_30);
                rest = (Int32)dr / day_30;

                if (test3 == 0)
                {
                    day_number = day_30;
                    month_number = rest;
                }
                else
                {
                    day_number = (int)test3;
                    month_number = rest + february;
                }
            }

            string sx2 = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;

            // Day and month are padded to two digits before the date string is built with the
            // current culture's separator.
            string myDay = "00" + day_number.ToString();
            String day_number1 = myDay.Substring(1, 2).ToString();

            if (day_number < 10)
            {day_number1 = myDay.Substring(1, 2).ToString();}
            else
            {day_number1 = day_number.ToString();}

            string myMonth = "00" + month_number.ToString();


            string month_number1 = "00";
            if (month_number < 10)
            { month_number1 = myMonth.Substring(1, 2).ToString(); }
            else
            { month_number1 = month_number.ToString(); }

            sx = day_number1.ToString() + sx2 + month_number1.ToString() + sx2 + year_number.ToString();


            int ag = 0;
            string rv = day_number1;
            string rt = "";
            // Days 29 and 30 of February exist on the 30-day scale but not in the calendar. When a
            // February parse fails, the day is lowered step by step to 28, with up to four
            // attempts, so 30 February 2023 comes back as 28 February. Any other failure adds a
            // coded comment and returns dt_NullDate.
            while (ag < 4)
            {
                try
                {
                    dat360 = System.DateTime.Parse(sx);
                    ag = 4;
                }
                catch
                {
                    if (month_number1.ToUpper().CompareTo("02") == 0)
                    {
                        if (rv.ToUpper().CompareTo("31") == 0)
                        { rt = "30"; }
                        if (rv.ToUpper().CompareTo("30") == 0)
                        { rt = "29"; }
                        if (rv.ToUpper().CompareTo("29") == 0)
                        { rt = "28"; }

                        rv = rt;

                        sx = rv.ToString() + sx2 + month_number1.ToString() + sx2 + year_number.ToString();
                        ag = ag + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt076>" + sx.ToString();

                        dat360 = dt_NullDate;
                        ag = 4;
                    }
                }
            }
            return dat360;
        }

        /// <summary>
        /// Blanks year rows 0 to 50 and instalment rows 0 to 599 and resets both indices. The
        /// arrays must already exist; otherwise the exception is only logged.
        /// </summary>
        private void Initialize_Repayment_Tables()
        {
            try
            {
                int i = 0;
                for (i = 0; i < 51; i++)
                {
                    thisLoan.Year_Repayment_Array[i] = " ";
                    thisLoan.Year_Interest_Array[i] = 0;
                    thisLoan.Year_Fee_Array[i] = 0;
                    thisLoan.Year_Instalment_Array[i] = 0;
                    thisLoan.Year_Balance_To_Be_Repayed_Array[i] = 0;
                    thisLoan.Year_To_Be_Payed_Array[i] = 0;
                }

                for (i = 0; i < 600; i++)
                {
                    thisLoan.Instalment_Number_Array[i] = " ";
                    thisLoan.Instalment_Date_Array[i] = " ";
                    thisLoan.Instalment_Interest_Array[i] = 0;
                    thisLoan.Instalment_Fee_Array[i] = 0;
                    thisLoan.Instalment_Instalment_Array[i] = 0;
                    thisLoan.Instalment_Balance_To_Be_Repayed_Array[i] = 0;
                    thisLoan.Instalment_To_Be_Payed_Array[i] = 0;
                    thisLoan.Instalment_Interest_Days_Array[i] = 0;
                }

                thisLoan.Year_Index = 0;
                thisLoan.Instalments_Index = 0;

            }
            catch (Exception e)
            {
                Log.applogg(4, this.programName, "Initialize_Repayment_Tables()", e.Message.ToString());
            }
        }
        
        /// <summary>
        /// Handles repayment-free periods by setting the instalment to 0 and scheduling one amount
        /// step that raises it afterwards. The step is the given instalment, or
        /// Balance_according_plan spread over the remaining instalments and rounded. The change day
        /// is the next due date plus Number_of_exempt_from_repayment - 1 periods. When no one-off
        /// new instalment is set, with three exempt 30-day periods from due day D, the change day
        /// is D + 60. The rows due at D, D + 30 and D + 60 then carry no principal, and the
        /// instalment rises from D + 90.
        /// </summary>
        private void calculate_instalment_free_periods()
        {
            double dr = 0;

            if (thisLoan.Instalment_on_loan > 0)
            {dr = thisLoan.Instalment_on_loan; thisLoan.Instalment_on_loan = 0;}

            string s;

            s = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator +
                thisLoan.date_next_due_date.Substring(4, 4).ToString();

            dt_next_due_date = DateTime.Parse(s);

            int x;
            x = dnr360(dt_next_due_date);
            x = x + thisLoan.Number_of_days_between_Instalments * (thisLoan.Number_of_exempt_from_repayment - 1);


            DateTime DateTimeString;
            DateTimeString = new DateTime();

            DateTimeString = dat360(x);

            // Stored in the current culture's short date form, with thisLoan.currentDateSeparator
            // removed.
            thisLoan.Future_change_obsDate = DateTimeString.ToShortDateString();

            thisLoan.Future_change_obsDate = thisLoan.Future_change_obsDate.Replace(thisLoan.currentDateSeparator, "");

            thisLoan.Future_change_number_of_instalment_changes = "1";

            if (dr > 0)
            {
                thisLoan.Future_change_instalment_change_amount = dr;
            }
            else
            {
                thisLoan.Future_change_instalment_change_amount = thisLoan.Balance_according_plan / (thisLoan.Number_of_Instalments - thisLoan.Number_of_exempt_from_repayment);
                thisLoan.Future_change_instalment_change_amount = Math.Round(thisLoan.Future_change_instalment_change_amount, 0);
            }
        }

        /// <summary>
        /// The next action is whichever comes first, the next month end or the next due date.
        /// Find_Any_Repayment_changes compares the one-off instalment change day with it.
        /// </summary>
        public void Calculate_dayNumberNextAction()
        {
            if (ws_dayNumberNextEndOfMonth < ws_dayNumberNextDueDate)
            { ws_dayNumberNextAction = ws_dayNumberNextEndOfMonth; }
            else
            { ws_dayNumberNextAction = ws_dayNumberNextDueDate; }
        }

        /// <summary>
        /// Real-day counterpart of dat360: adds the number of days to 1 January 1964, so 1 gives 2
        /// January 1964. Each call also appends a note to CalculationComments.
        /// </summary>
        public DateTime dat365(int dnr365)
        {
            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + " Entry dat365 to be created " + dnr365.ToString() + System.Environment.NewLine;
            DateTime origin = new DateTime(1964, 1, 1, 0, 0, 0);
            return origin.AddDays(dnr365);
        }
        /// <summary>
        /// Counts whole days from 1 January 1964, which is day 0 here, unlike dnr360 where it is
        /// day 1. Each call also appends a note to CalculationComments.
        /// </summary>
        public int dnr365(DateTime ddmmyyyy)
        {
            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + " Entry dnr365 to be created " + ddmmyyyy.ToString() + System.Environment.NewLine;
            DateTime origin = new DateTime(1964, 1, 1, 0, 0, 0);
            TimeSpan dateDifference = ddmmyyyy - origin;
            return (dateDifference.Days);
        }


        /// <summary>
        /// Returns a date string that DateTime.Parse accepts, reading the day at positions 0–1, the
        /// month at 3–4 and the year at 6–9. It records in ws_daysToBeAdded how far a February day
        /// was lowered. Example: 30.02.2023 fails, becomes 29.02.2023 (1), which fails, then
        /// 28.02.2023 (2), which parses. A failure outside February adds a coded comment and
        /// returns an empty string.
        /// </summary>
        public string fixStringDate(string s1)
        {
            string g;
            g = s1;
            int i = 0; //process flag
            // Reset on every call, so callers must read it before calling again.
            ws_daysToBeAdded = 0;

            int day = Int32.Parse(s1.Substring(0, 2).ToString());
            int month = Int32.Parse(s1.Substring(3, 2).ToString());
            int yyyy = Int32.Parse(s1.Substring(6, 4).ToString());
            string ls = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string hstr;
            string myDay = "";

            if (day > 9)
                myDay = "00" + day.ToString();
            else
                myDay = "000" + day.ToString();

            string day_number1 = myDay.Substring(2, 2).ToString();
            string nstr = "";

            hstr = day_number1;

            string myMonth = "00" + month.ToString();
            string month_number1 = "00";

            if (month < 10)
                month_number1 = myMonth.Substring(1, 2).ToString();
            else
                month_number1 = month.ToString();

            while (i < 4)
            {
                try
                {
                    DateTime dat360 = System.DateTime.Parse(g);
                    i = 4;
                }
                catch
                {
                    if (month_number1.ToUpper().CompareTo("02") == 0)
                    {
                        if (hstr.ToUpper().CompareTo("31") == 0) { nstr = "30"; }
                        if (hstr.ToUpper().CompareTo("30") == 0) { nstr = "29"; ws_daysToBeAdded = 1; }
                        if (hstr.ToUpper().CompareTo("29") == 0) { nstr = "28"; ws_daysToBeAdded = 2; }

                        hstr = nstr;

                        g = hstr.ToString() + ls + month_number1.ToString() + ls + yyyy.ToString();
                        i = i + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt076>" + g.ToString();

                        g = "";
                        return g;
                    }
                }
            }
            return g;
        }

        /// <summary>
        /// Writes loggingText at level 4 under this class name and ignores any failure while
        /// logging.
        /// </summary>
        private void writeToLog(string loggingMethod, string loggingText)
        {
            try
            {
                Log.applogg(4, this.programName.ToString(), "writeToLog()", loggingText.ToString());
            }
            catch
            { }
        }

        /// <summary>
        /// Moves a due date on day 31 to day 30 of the same month, using
        /// thisLoan.currentDateSeparator; other dates come back unchanged. It expects one-character
        /// separators, so 31.05.2024 becomes 30.05.2024. If the parts cannot be parsed, the message
        /// is appended to the comments and the input is returned.
        /// </summary>
        private string verifyFirstDueDate(string firstDueDate)
        {
            string newInstalmentDate = "";

            try
            {
                newInstalmentDate = firstDueDate;

                int day = Int32.Parse(firstDueDate.Substring(0, 2).ToString());
                int month = Int32.Parse(firstDueDate.Substring(3, 2).ToString());
                int yyyy = Int32.Parse(firstDueDate.Substring(6, 4).ToString());

                if (day == 31)
                {
                    string dd2 = "30";

                    string myMonth = "00" + month.ToString();
                    string month_number1 = "00";

                    if (month < 10)
                        month_number1 = myMonth.Substring(1, 2).ToString();
                    else
                        month_number1 = month.ToString();

                    newInstalmentDate = dd2.ToString() + thisLoan.currentDateSeparator + month_number1.ToString() + thisLoan.currentDateSeparator + yyyy.ToString();

                    return newInstalmentDate;

                }

                return newInstalmentDate;
            }
            catch (Exception e)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + newInstalmentDate + " " + e.Message.ToString();
                return newInstalmentDate;
            }
        }

    }
}
