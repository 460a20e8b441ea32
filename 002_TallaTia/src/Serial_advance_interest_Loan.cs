/*
 * Builds a repayment plan for a loan held in a Loan object with a fixed instalment per period.
 * Each period is charged interest on the balance left after that period's instalment, and a yearly
 * internal rate of return is then estimated from the planned payments.
 * Calculate_Serial_Advanced_Interest_Loan parses ddMMyyyy strings and picks a day-count method;
 * Finnts or calculate_instalment_free_periods may derive missing inputs; it then checks arrears,
 * builds row 0 in Calculate_zero_Instalment, and calls Calculate_Repayment_Plan once per row until
 * the balance reaches zero. Dates are mostly day numbers on a 360-day scale from dnr360 and
 * dat360, and the rate, balances, interest-period bounds and totals are instance fields shared by
 * all methods, so the methods depend on being called in that order. Calculate_Zero then feeds the
 * rows to a Newton-Raphson solver, and Write_Output_Result copies totals back on every path,
 * failures included.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace TallaTia
{
    class Serial_advance_interest_Loan
    {

        /// <summary>
        /// Yearly totals that grow with each plan row and are copied to the out_Year_Sum_ fields by
        /// Write_Output_Result. Fee and amount-due totals add values truncated to whole numbers,
        /// and the balance total is decreased by each instalment instead of added to.
        /// </summary>
        public double ws_Year_Sum_Interest;
        public int ws_Year_Sum_Fee;
        public double ws_Year_Sum_Instalment;
        public double ws_Year_Sum_Balance_To_Be_Repayed;
        public double ws_Year_Sum_To_Be_Payed;
        /// <summary>
        /// Per-instalment totals kept alongside the yearly ones; interest is truncated to a whole
        /// number before it is added here, unlike the yearly interest total.
        /// Calculate_zero_Instalment seeds them from row 0 for a new loan or from the current
        /// balance for an existing one.
        /// </summary>
        public double ws_Instalment_Sum_Interest;
        public int ws_Instalment_Sum_Fee;
        public double ws_Instalment_Sum_Instalment;
        public double ws_Instalment_Sum_Balance_To_Be_Repayed;
        public double ws_Instalment_Sum_To_Be_Payed;

        /// <summary>
        /// Cash-flow vector handed to the Newton-Raphson solver: slot k holds the payment made k+1
        /// periods after the outlay. Calculate_Internal_Rate_Of_return allocates it afresh on each
        /// call and Put_Into_IRR_Table fills it; slots it does not fill stay zero and add nothing
        /// to the sums.
        /// </summary>
        public double[] ws_Instalments_To_Be_Payed;

        public int Switch_First_Year;
        /// <summary>
        /// 0 when there are no arrears or the loan is new, 1 when Current_Balance exceeds
        /// Balance_according_plan by at most one instalment, 2 when by more. Value 2 stops the plan
        /// with Status 4 and also keeps Calculate_Zero from estimating a rate.
        /// </summary>
        public int Switch_Arrears;
        public bool Switch_Administration_Fee_to_Be_Added;
        /// <summary>
        /// When false, a one-off instalment change taken from Future_change_new_instalment is
        /// reported in CalculationComments. The entry method sets it to false just before the
        /// arrears check.
        /// </summary>
        bool Switch_In_Finnts;



        /// <summary>
        /// Calendar due date of the row being built; each row moves it on by
        /// Number_of_days_between_Instalments actual days, while the string ws_Next_Due_Date moves
        /// by whole months.
        /// </summary>
        public System.DateTime dt_next_due_date;
        public System.DateTime dt_old_due_date;
        public System.DateTime dt_end_of_year_date;
        public System.DateTime dt_Future_change_new_interest_rate_from_date;
        /// <summary>
        /// Default DateTime that dat360 returns when it cannot build a valid date.
        /// </summary>
        public System.DateTime dt_NullDate;
        public System.DateTime dt_Next_Interest_Date;
        public System.DateTime dt_Old_Interest_Date;
        public System.DateTime dt_InstalmentChange;
        /// <summary>
        /// Calendar dates rebuilt from the 360-scale interest bounds so the non-continental methods
        /// can count actual days between them.
        /// </summary>
        public System.DateTime dt_PreviousInterestCalculation, dt_NextInterestCalculation;
        public System.DateTime dt_date_today;

        /// <summary>
        /// Running total of the rounded interest charged across all plan rows.
        /// </summary>
        public double ws_calulated_Interest;
        /// <summary>
        /// Rate used for the current row. It starts at nominal_interest and is replaced by
        /// Future_change_new_interest_rate once the change day falls before the next due day
        /// number; its unit must match Below_fraction_line, as both appear in balance times rate
        /// times days divided by Below_fraction_line.
        /// </summary>
        public double ws_current_Interest_Rate;
        /// <summary>
        /// Balance on which a row's interest is charged. Calculate_zero_Instalment starts it at
        /// Current_Balance minus one instalment, and it drops by the instalment after each row's
        /// interest, so every row charges interest on what remains after that row's payment.
        /// </summary>
        public double ws_Balance_minus_instalment;
        public double ws_rest_Balance;
        /// <summary>
        /// Days that fixStringDate dropped when it moved an impossible February day back to a real
        /// date: 1 when it settled on the 29th, 2 when on the 28th. fixStringDate resets it to 0 on
        /// each call, so it must be read right after the call it belongs to.
        /// </summary>
        public int ws_daysToBeAdded;

        int ws_tuning_instalments;
        double ws_startBalance;
        int ws_start_number_of_instalment_changes;
        int ws_Instalment_number;
        int ws_current_Year;
        int ws_next_yyyy;
        /// <summary>
        /// Program name passed to Log.applogg by writeToLog.
        /// </summary>
        string programName = "Serial_Arreas_Loan";
        /// <summary>
        /// Output of Round_up_Interest_at_kapitalization; each caller copies it back into its
        /// interest field right after the call.
        /// </summary>
        double ws_r;
        double ws_interest;
        double ws_fee;
        double ws_fee_previous_Capitaliztion;
        double ws_instalment;
        double ws_balance;
        double ws_interest_to_DueDate;
        /// <summary>
        /// Accrued interest and fee taken into the closing check at the end of
        /// Calculate_zero_Instalment; Status 2 clears them.
        /// </summary>
        double ws_interest_accrued;
        double ws_fee_accrued;
        double ws_sum_interest;
        double ws_sum_fee;
        /// <summary>
        /// Hold the closing check made at the end of Calculate_zero_Instalment: one enlarged
        /// instalment compared with balance plus accruals.
        /// </summary>
        double ws_closing_Instalment;
        double ws_closing_Balance;
        int ws_number_of_instalment_changes;
        string ws_Next_Due_Date;
        /// <summary>
        /// 360-scale day from which Future_change_new_interest_rate applies; 0 means no rate change
        /// is pending. Find_Any_Repayment_changes resets it to 0 once the new rate has been
        /// switched in, so the change is made once.
        /// </summary>
        int ws_dayNumberNewInterestRateFrom;
        int ws_dayNumberNextEndOfMonth;
        /// <summary>
        /// 360-scale day of the next instalment change, taken from Future_change_obsDate; 0 means
        /// none is pending. A counted repeating change moves it on by the change interval times 360
        /// days.
        /// </summary>
        int ws_dayNumberInstalmentChange;
        /// <summary>
        /// For an existing loan, the 360-scale day of the next administration fee: the 30th of the
        /// disbursement month in today's year, pushed on by 360 days until it is not before the
        /// next due day.
        /// </summary>
        int ws_dayNumberNextAdmFee;
        int ws_dayNumberDisbursment;
        int ws_dayNumberPreviousCapitalization;
        int ws_dayNumberNextCapitalization;
        int ws_dayNumberNextCapDay;
        int ws_dayNumberEndOfYear;
        /// <summary>
        /// Day number the instalment change day is compared with; Find_Next_Due_date sets it as
        /// each row is finished.
        /// </summary>
        int ws_dayNumberNextAction;
        int ws_dayNumberNextDueDate;
        /// <summary>
        /// Bounds of the interest period for the row being built, on the 360 scale. The continental
        /// method charges next minus previous days; the others convert both with dat360 and count
        /// calendar days between them.
        /// </summary>
        int ws_dayNumberNextInterestCalculation;
        int ws_dayNumberPreviousInterestCalculation;
        int ws_dayNumberNewInterestRateOnRunningLoan;
        int ws_dayNumberToday;
        int ws_dayNumberFutureChangeObsDate;
        int ws_dayNumberFirstCapitalizationDate;
        /// <summary>
        /// Interest days of the current row, stored per row in Instalment_Interest_Days_Array.
        /// </summary>
        int ws_numberOfInterestDays;
        /// <summary>
        /// 360-scale day of the next due date; rate changes dated before it are applied in the
        /// current row.
        /// </summary>
        int ws_nextDueDateNumber;
        int ws_nextInterestDateNumber;
        int ws_oldInterestDayNumber;
        int ws_interestDays;
        double ws_original_Instalment_on_loan;
        double ws_Original_Current_Balance;
        string ws_Original_date_next_due_date;
        double ws_Original_Nominal_Interest;
        /// <summary>
        /// Whole periods beyond the first between disbursement and the first due date of a new
        /// loan; that many zero payments lead the cash-flow vector so discounting starts at
        /// disbursement.
        /// </summary>
        int ws_number_of_tuning_periods;
        /// <summary>
        /// For a new loan, the number of slots the solver discounts; for an existing one, the
        /// number of payments Put_Into_IRR_Table copies.
        /// </summary>
        int ws_Total_Number_of_Periods;
        int ws_changes;
        /// <summary>
        /// Day-count flags set from InterestRateMethode: 1 selects 30/360 day differences, 2 makes
        /// Process_End_of_Year set Below_fraction_line from the length of the year. The third group
        /// of names accepted by the entry method sets no flag, so those loans count calendar days
        /// with Below_fraction_line as given.
        /// </summary>
        int ws_kontinental_method;
        int ws_english_method;
        int ws_euro_method;
        int ws_norwegian_bank_method = 0;
        int ws_Number_of_Capitalization_Days;
        double ws_arrears_amount;
        /// <summary>
        /// Threshold in percentage points, as internal_rate_of_return is a yearly percent: if the
        /// second estimate exceeds the first by less than this, Calculate_Zero keeps the first.
        /// </summary>
        double ws_max_irr_diff = 0.1;
        string ws_Start_Status_if_loan_is_running = "";





        //----------------------------------------------------------------------------------------
        //  Here it begins
        //----------------------------------------------------------------------------------------

        object nullObject = new object();
        System.EventArgs nullEventsArgs = new System.EventArgs();
        /// <summary>
        /// The loan every method reads and writes; the entry method points it at the caller's
        /// object before anything else runs.
        /// </summary>
        Loan thisLoan = new Loan();




        /// <summary>
        /// Runs the whole calculation for one loan. The order matters: originals are saved first
        /// because the plan consumes Instalment_on_loan, Current_Balance, date_next_due_date and
        /// nominal_interest, and they are restored after the rate estimate; the rate method must be
        /// known before any interest is counted; row 0 must exist before the per-row loop. Status 9
        /// set by an earlier step skips the later steps guarded by it, but output is still written.
        /// Any exception appends its message and output is written too.
        /// </summary>
        public void Calculate_Serial_Advanced_Interest_Loan(Loan inputLoan)
        {
            try
            {

                thisLoan = inputLoan;

                ws_current_Interest_Rate = thisLoan.nominal_interest;  //   0,015;
                ws_Start_Status_if_loan_is_running = thisLoan.Status_if_loan_is_running;
                ws_Balance_minus_instalment = thisLoan.Balance_to_be_repayed_from_now;
                ws_Original_date_next_due_date = thisLoan.date_next_due_date;
                ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;
                ws_Original_Current_Balance = thisLoan.Current_Balance;
                ws_Original_Nominal_Interest = thisLoan.nominal_interest;  //   0,015;


                // Dates
                // -----
                string wDate = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(4, 4).ToString();
                // date_today is ddMMyyyy without separators; it is rebuilt as day, separator,
                // month, separator, year, e.g. 15032024 becomes 15.03.2024 with a dot separator,
                // and parsed with the current culture, so that culture must read the day before
                // the month.
                dt_date_today = System.DateTime.Parse(wDate);  //  -- Date today
                // Today as a 360-scale day number; the rate extrapolation in Calculate_Zero and
                // the single-payment formula measure time from it.
                ws_dayNumberToday = dnr360(dt_date_today);  // Day number today

                // Interest rate calculation methods
                // ---------------------------------
                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") == 0
                    )
                {
                    // The method name is matched in upper case, so the case of the input does not
                    // matter.
                    ws_kontinental_method = 1;
                }
                else
                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") == 0
                    )
                {
                    ws_english_method = 2;
                }
                else
                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("EUROPEISK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("NORWEGIAN BANK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("ACT") == 0
                    )
                {
                }
                else
                {
                    // An unknown method name stops the calculation: the later steps check Status 9
                    // first, and the rate is reported as zero with a coded message.
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt050>";
                    thisLoan.internal_rate_of_return = 0.0;
                }

                // Reset Repayment plan Arrays
                // ---------------------------
                thisLoan.Instalments_Index = 0;
                // 601 instalment slots and 52 year slots: once Instalments_Index passes 599 or
                // Year_Index passes 50 the plan takes the whole remaining balance in one more row,
                // which is written at index 600 or year 51 and still fits.
                thisLoan.Instalment_Number_Array = new string[601];
                thisLoan.Instalment_Date_Array = new string[601];
                thisLoan.Instalment_Interest_Array = new double[601];
                thisLoan.Instalment_Fee_Array = new int[601];
                thisLoan.Instalment_Instalment_Array = new double[601];
                thisLoan.Instalment_Balance_To_Be_Repayed_Array = new double[601];
                thisLoan.Instalment_To_Be_Payed_Array = new double[601];
                thisLoan.Instalment_Interest_Days_Array = new double[601];
                //
                thisLoan.Year_Index = 0;
                thisLoan.Year_Repayment_Array = new string[52];
                thisLoan.Year_Interest_Array = new double[52];
                thisLoan.Year_Fee_Array = new int[52];
                thisLoan.Year_Instalment_Array = new double[52];
                thisLoan.Year_Balance_To_Be_Repayed_Array = new double[52];
                thisLoan.Year_To_Be_Payed_Array = new double[52];

                // Clears the new arrays and sets both indexes to 0; it must run after the arrays
                // above are created.
                Initialize_Repayment_Tables();

                string ws = thisLoan.date_next_due_date.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(4, 4).ToString();

                if (thisLoan.Status != 9)
                {  // ok inputs
                    // verifyFirstDueDate turns a day 31 into 30 so the first due date sits on the
                    // 360-day grid; the result, without separators, replaces date_next_due_date
                    // and seeds ws_Next_Due_Date.
                    ws = verifyFirstDueDate(ws);
                    thisLoan.date_next_due_date = ws.Replace(thisLoan.currentDateSeparator,"");
                    dt_next_due_date = System.DateTime.Parse(ws);
                    ws_Next_Due_Date = thisLoan.date_next_due_date.ToString();
                    ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;

                    // A new loan has no date that interest is calculated to. For an existing loan,
                    // a date string too short for the Substring calls throws, and today's date is
                    // used instead with a coded message.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                    {
                        thisLoan.date_interest_calculated_to = "";
                    }
                    else
                    {
                        try
                        {
                            ws = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();

                        }
                        catch
                        {
                            ws = thisLoan.date_today.Substring(0, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_today.Substring(4, 4).ToString();
                            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt051>";
                            thisLoan.date_interest_calculated_to = thisLoan.date_today;
                        }
                    }
                    // For a new loan ws still holds the first due date here;
                    // Calculate_zero_Instalment later replaces this value with the disbursement
                    // date.
                    dt_Old_Interest_Date = System.DateTime.Parse(ws);
                    ws_startBalance = thisLoan.Current_Balance;

                    if (thisLoan.Status != 9)
                    {
                        try
                        {
                            // A count that is not a number counts as no instalment changes.
                            ws_start_number_of_instalment_changes = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes);
                        }
                        catch
                        {
                            ws_start_number_of_instalment_changes = 0;
                        }

                        // Test if loan is settled, then calculate payoff fee
                        if (thisLoan.Instalment_on_loan == 0.0 &&
                            thisLoan.Future_change_instalment_change_amount != 0.0 &&
                            thisLoan.Number_of_exempt_from_repayment == 0
                            )
                        {
                            // This and the following branches are tested in order and at most one
                            // runs. Most hand the loan to Finnts to derive a missing instalment,
                            // count or balance; a positive count of periods exempt from repayment
                            // goes to calculate_instalment_free_periods instead; when none
                            // matches, the inputs are used as given.
                            Finnts();
                        }
                        else if (thisLoan.Current_Balance == 0.0)
                        {
                            Finnts();
                        }
                        else if (thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                        {
                            Finnts();
                        }
                        else if (thisLoan.Number_of_exempt_from_repayment > 0)
                        {
                            // Reached only when the three branches before did not match; sets up
                            // the repayment holiday as a future instalment change.
                            calculate_instalment_free_periods();
                        }
                        else if (thisLoan.Instalment_on_loan == 0.0 &&
                                 thisLoan.Future_change_instalment_change_percent != 0.0
                                )
                        {
                            Finnts();
                        }
                        else if (thisLoan.Instalment_on_loan == 0.0 &&
                                 thisLoan.Future_change_instalment_change_amount == 0.0 &&
                                 thisLoan.Number_of_exempt_from_repayment == 0
                                )
                        {
                            Finnts();
                        }
                        else if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)
                        {
                            // A running-loan status of INSTALMENT also goes through Finnts, even
                            // when an instalment is given.
                            Finnts();
                        }



                        // Reset again so the plan starts at index 0 with empty tables, whatever
                        // ran above.
                        Initialize_Repayment_Tables();  //    Reset arrays
                        if (thisLoan.Status != 9)
                        {
                            Switch_In_Finnts = false;
                            // Remove purposeless future changes
                            if (thisLoan.Instalment_on_loan == thisLoan.Future_change_new_instalment &&
                                thisLoan.Future_change_obsDate.CompareTo("") == 0
                                )
                            {
                                // A future instalment equal to the current one with no observation
                                // date would change nothing, so it is cleared before the plan sees
                                // it.
                                thisLoan.Future_change_new_instalment = 0.0;
                            }
                            // Must run after dt_next_due_date and dt_date_today are set, as it
                            // counts overdue days between them.
                            Check_if_Arrears();
                            if (Switch_Arrears == 2)
                            {
                                // Arrears larger than one instalment: no plan is built and
                                // Calculate_Zero is not reached.
                                thisLoan.Status = 4;
                            }
                            else
                            {
                                // Calculate EOY date
                                Find_First_End_of_Year();
                                // Calculate instalment schedule
                                Calculate_zero_Instalment();





                                // Find_First_End_of_Year has set the year the plan starts in, and
                                // Calculate_zero_Instalment has written row 0 and the first
                                // interest period; the interest field is cleared before the rows
                                // are built.
                                ws_interest = 0.0;

                                // Nothing left to repay after row 0: a single row is kept, and the
                                // due date is moved back one period before the last-instalment
                                // fields are filled, e.g. 15042024 with 30 days becomes 16032024.
                                if (thisLoan.Balance_to_be_repayed_from_now <= 0.0)
                                {
                                    thisLoan.Instalments_Index = 1;
                                    ws = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                                              thisLoan.currentDateSeparator +
                                              thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                                              thisLoan.currentDateSeparator +
                                              thisLoan.date_next_due_date.Substring(4, 4).ToString();
                                    DateTime myDate1 = System.DateTime.Parse(ws);
                                    myDate1 = myDate1.AddDays((thisLoan.Number_of_days_between_Instalments) * -1);
                                    thisLoan.date_next_due_date = myDate1.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
                                    Calculate_Last_Instalment();
                                }
                                else
                                {
                                    if (thisLoan.Status < 9)
                                    {
                                        // Each call writes one row and lowers the balance. The
                                        // loop ends because once Instalments_Index passes 599 the
                                        // row takes the whole remaining balance.
                                        while (thisLoan.Balance_to_be_repayed_from_now > 0)
                                        {

                                            Calculate_Repayment_Plan();
                                        }
                                    }
                                }
                                // Row count after the plan; it is replaced by
                                // Number_of_Instalments plus ws_tuning_instalments once the rate
                                // estimate is done.
                                thisLoan.Number_of_repayments = thisLoan.Instalments_Index;

                                if (thisLoan.Status != 9)
                                {
                                    Calculate_Zero();
                                }

                                thisLoan.Number_of_repayments = thisLoan.Number_of_Instalments + ws_tuning_instalments;
                                // Puts back the inputs the plan consumed. Of the two
                                // Current_Balance assignments the second wins, so the value Finnts
                                // may have stored in ws_Original_Current_Balance is the one kept.
                                thisLoan.Current_Balance = ws_startBalance;
                                thisLoan.Current_Balance = ws_Original_Current_Balance;
                                thisLoan.Instalment_on_loan = ws_original_Instalment_on_loan;
                                thisLoan.date_next_due_date = ws_Original_date_next_due_date;
                                thisLoan.nominal_interest = ws_Original_Nominal_Interest;
                                // The periodic administration fee is added once to both the
                                // incurred fee and the remaining balance in the output.
                                thisLoan.Incurred_Fee = thisLoan.Incurred_Fee + thisLoan.Periodic_Administration_Fee;
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Periodic_Administration_Fee;

                            }

                        }
                    }
                }


                // Output is written on every path, including Status 9 and arrears.
                Write_Output_Result();



            }
            catch (Exception ex)
            {
                // Any exception, such as a date string too short or not readable, ends the
                // calculation here; its message is appended and output is still written.
                thisLoan.CalculationComments = thisLoan.CalculationComments + " Calculate_Annuity_areas_Loan ERROR catched message=" + ex.Message.ToString();
                Write_Output_Result();
            }
        }


        /// <summary>
        /// Chooses how to estimate the yearly rate of return and stores it in
        /// internal_rate_of_return. Nothing is done for Status 2 or 9, when
        /// InternalRateOfReturn_to_be_calculated is NEI or NO, or for arrears above one instalment.
        /// Existing loans estimate from several starting rows and may extrapolate to today; new
        /// loans solve once from disbursement with a first-period adjustment. It relies on the
        /// rows, Number_of_Instalments and ws_Instalment_number left by the plan.
        /// </summary>
        public void Calculate_Zero()
        {
            if (thisLoan.Status != 9 &&
                thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NEI") != 0 &&
                thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NO") != 0 &&
                Switch_Arrears <= 1 &&
                thisLoan.Status != 2 &&
                thisLoan.Status != 9
                )
            {
                String ws = " ";
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                {
                    ws = " ";
                    ws = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                         thisLoan.currentDateSeparator +
                         thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                         thisLoan.currentDateSeparator +
                         thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    DateTime dt = System.DateTime.Parse(ws);
                    // date_next_due_date has been restored to the input value by now, so this is
                    // the first due date of the input.
                    ws_dayNumberNextDueDate = dnr360(dt);


                    // At most one instalment per capitalization: the rate is estimated with rows
                    // 0, 1 and 2 as starting points and, when it keeps rising, extrapolated along
                    // the row dates to today.
                    if (thisLoan.Number_of_Instalments_each_year <= thisLoan.Number_of_capitalization_each_year)
                    {

                        if (ws_Instalment_number >= 4)
                        {

                            // 360-scale dates of rows 1 to 3, used as the x values of the
                            // extrapolation.
                            int day1;
                            int day2;
                            int day3;
                            ws = thisLoan.Instalment_Date_Array[1].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[1].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[1].Substring(4, 4).ToString();
                            dt = System.DateTime.Parse(ws);
                            day1 = dnr360(dt);
                            ws = thisLoan.Instalment_Date_Array[2].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[2].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[2].Substring(4, 4).ToString();
                            dt = System.DateTime.Parse(ws);
                            day2 = dnr360(dt);
                            ws = thisLoan.Instalment_Date_Array[3].Substring(0, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[3].Substring(2, 2).ToString() + System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.Instalment_Date_Array[3].Substring(4, 4).ToString();
                            dt = System.DateTime.Parse(ws);
                            day3 = dnr360(dt);
                            // First estimate: the balance after row 0 is the outlay and the
                            // payments from row 0 on are discounted. Each later solve starts
                            // Newton-Raphson from the root of the solve before.
                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                            thisLoan.Start_Calculation_in_Element = 0;
                            Calculate_Internal_Rate_Of_return();
                            double IRR_1 = thisLoan.internal_rate_of_return;
                            double IRR_2;
                            double IRR_3;
                            double IRR_4;
                            double IRR_5;
                            double IRR_6;
                            double gradient_arrears;

                            if (thisLoan.Status != 9)
                            {
                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                                thisLoan.Start_Calculation_in_Element = 1;
                                Calculate_Internal_Rate_Of_return();
                                IRR_2 = thisLoan.internal_rate_of_return;

                                // If the second solve failed, the first estimate stands and Status
                                // 9 stays as the solver set it.
                                if (thisLoan.Status == 9)
                                {
                                    thisLoan.internal_rate_of_return = IRR_1;
                                }
                                else
                                if (IRR_1 > IRR_2)
                                {
                                    // A falling estimate keeps the first one.
                                    thisLoan.internal_rate_of_return = IRR_1;
                                }
                                else
                                if (Math.Round(IRR_2 - IRR_1, 3) < ws_max_irr_diff)
                                {
                                    // A rise smaller than ws_max_irr_diff after rounding to three
                                    // decimals also keeps the first, e.g. 5.000 and 5.080 differ
                                    // by 0.080 and keep 5.000.
                                    thisLoan.internal_rate_of_return = IRR_1;
                                }

                                else
                                {
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[2];
                                    thisLoan.Start_Calculation_in_Element = 2;
                                    Calculate_Internal_Rate_Of_return();
                                    IRR_3 = thisLoan.internal_rate_of_return;

                                    if (thisLoan.Status == 9 || IRR_2 > IRR_3)
                                    {
                                        thisLoan.internal_rate_of_return = IRR_1;
                                    }
                                    else
                                    {

                                        // Extrapolation: gradient_arrears is the change per day
                                        // from the first to the second estimate and IRR_4 from the
                                        // second to the third; the result is a line through day1
                                        // and IRR_1 with slope gradient_arrears squared over
                                        // IRR_4, read at today. Example: 5.0, 5.3 and 5.9 at days
                                        // 100, 130 and 160 give slopes 0.01 and 0.02, slope 0.005,
                                        // intercept 4.5, and 4.95 for today at day 90.
                                        gradient_arrears = (IRR_2 - IRR_1) / (day2 - day1);
                                        IRR_4 = (IRR_3 - IRR_2) / (day3 - day2);
                                        IRR_5 = (gradient_arrears * gradient_arrears) / (IRR_4);
                                        IRR_6 = IRR_1 - IRR_5 * (day1);
                                        double ccc = gradient_arrears * IRR_4;
                                        double dd = Math.Abs(gradient_arrears);
                                        double ee = Math.Abs(IRR_4);
                                        // Slopes of opposite sign, or a first slope steeper than
                                        // the second, keep the first estimate.
                                        if (ccc < 0.0)
                                        {
                                            thisLoan.internal_rate_of_return = IRR_1;
                                        }
                                        else
                                        if (dd > ee)
                                        {
                                            thisLoan.internal_rate_of_return = IRR_1;
                                        }
                                        else
                                        {
                                            thisLoan.internal_rate_of_return = IRR_5 * ws_dayNumberToday + IRR_6;
                                        }
                                    }
                                }
                            }
                        }
                        else if (ws_Instalment_number == 1)
                        {
                            // A single row is valued with the closed formula in
                            // Calculate_Internal_Rate_Of_return_2.
                            Calculate_Internal_Rate_Of_return_2();
                        }
                        else
                        {
                            // Other row counts below four: one solve with the balance after row 1
                            // as outlay and the payments from row 0 on.
                            thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                            thisLoan.Start_Calculation_in_Element = 0;
                            Calculate_Internal_Rate_Of_return();
                        }
                    }
                    else
                    {
                        // More instalments than capitalizations per year: the starting rows are
                        // the first rows dated on or after successive capitalization days,
                        // ws_Number_of_Capitalization_Days apart, and the same keep-or-extrapolate
                        // rules apply. If fewer than three such rows are found, irr_calculated
                        // stays false and a fallback below sets the rate.
                        bool irr_calculated = false;

                        if (ws_Instalment_number >= 4)
                        {
                            int day1 = 0;
                            int day2 = 0;
                            int day3 = 0;
                            bool capitalization_found = false;
                            ws_dayNumberNextCapitalization = ws_dayNumberFirstCapitalizationDate + ws_Number_of_Capitalization_Days;

                            // Only rows before the last one are scanned.
                            int save_Instalment_number = ws_Instalment_number - 1;
                            int wCount = 1;
                            for (wCount = 1; wCount <= save_Instalment_number; wCount++)
                            {
                                ws = thisLoan.Instalment_Date_Array[wCount].Substring(0, 2).ToString() +
                                     System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                     thisLoan.Instalment_Date_Array[wCount].Substring(2, 2).ToString() +
                                     System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                     thisLoan.Instalment_Date_Array[wCount].Substring(4, 4).ToString();
                                dt = System.DateTime.Parse(ws);
                                day1 = dnr360(dt);
                                if (day1 >= ws_dayNumberNextCapitalization)
                                {
                                    capitalization_found = true;
                                    break;
                                }
                            }

                            if (capitalization_found)
                            {
                                irr_calculated = true;
                                // The row found becomes the outlay row, and the next search
                                // continues from this same row index.
                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[wCount];
                                thisLoan.Start_Calculation_in_Element = wCount;
                                Calculate_Internal_Rate_Of_return();
                                double IRR_1 = thisLoan.internal_rate_of_return;
                                double IRR_2;
                                double IRR_3;
                                double IRR_4;
                                double IRR_5;
                                double IRR_6;
                                double gradient_arrears;
                                ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;

                                if (thisLoan.Status != 9)
                                {
                                    capitalization_found = false;
                                    for (; wCount <= save_Instalment_number; wCount++)
                                    {
                                        ws = thisLoan.Instalment_Date_Array[wCount].Substring(0, 2).ToString() +
                                             System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                             thisLoan.Instalment_Date_Array[wCount].Substring(2, 2).ToString() +
                                             System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                             thisLoan.Instalment_Date_Array[wCount].Substring(4, 4).ToString();
                                        dt = System.DateTime.Parse(ws);
                                        day2 = dnr360(dt);
                                        if (day2 >= ws_dayNumberNextCapitalization)
                                        {
                                            capitalization_found = true;
                                            break;
                                        }
                                    }

                                    // No second capitalization row: the fallback below sets the
                                    // rate.
                                    if (!capitalization_found)
                                    {
                                        irr_calculated = false;
                                    }
                                    else
                                    {
                                        thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[wCount];
                                        thisLoan.Start_Calculation_in_Element = wCount;
                                        Calculate_Internal_Rate_Of_return();
                                        IRR_2 = thisLoan.internal_rate_of_return;
                                        ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;

                                        if (thisLoan.Status != 9)
                                        {
                                            if (IRR_1 > IRR_2)
                                            {
                                                thisLoan.internal_rate_of_return = IRR_1;
                                            }
                                            else if (IRR_2 - IRR_1 < ws_max_irr_diff)
                                            {
                                                // Unlike the branch above, the difference is not
                                                // rounded before the comparison.
                                                thisLoan.internal_rate_of_return = IRR_1;
                                            }

                                            else
                                            {
                                                // 3
                                                capitalization_found = false;
                                                for (; wCount <= save_Instalment_number; wCount++)
                                                {
                                                    ws = thisLoan.Instalment_Date_Array[wCount].Substring(0, 2).ToString() +
                                                         System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                                         thisLoan.Instalment_Date_Array[wCount].Substring(2, 2).ToString() +
                                                         System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                                         thisLoan.Instalment_Date_Array[wCount].Substring(4, 4).ToString();
                                                    dt = System.DateTime.Parse(ws);
                                                    day3 = dnr360(dt);
                                                    if (day3 >= ws_dayNumberNextCapitalization)
                                                    {
                                                        capitalization_found = true;
                                                        break;
                                                    }
                                                }

                                                if (!capitalization_found)
                                                {
                                                    irr_calculated = false;
                                                }
                                                else
                                                {
                                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[wCount];
                                                    thisLoan.Start_Calculation_in_Element = wCount;
                                                    Calculate_Internal_Rate_Of_return();
                                                    IRR_3 = thisLoan.internal_rate_of_return;
                                                    ws_dayNumberNextCapitalization = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;
                                                    if (thisLoan.Status != 9 && IRR_3 <= IRR_2)
                                                    {
                                                        thisLoan.internal_rate_of_return = IRR_1;
                                                    }
                                                    else if (thisLoan.Status != 9)
                                                    {
                                                        // Same extrapolation as in the branch above, here
                                                        // without the steepness check.
                                                        gradient_arrears = (IRR_2 - IRR_1) / (day2 - day1);
                                                        IRR_4 = (IRR_3 - IRR_2) / (day3 - day2);
                                                        IRR_5 = (gradient_arrears * gradient_arrears) / (IRR_4);
                                                        IRR_6 = IRR_1 - IRR_5 * (day1);
                                                        thisLoan.internal_rate_of_return = (IRR_5 * ws_dayNumberToday) + IRR_6;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Fallback when the capitalization rows did not give three estimates.
                        if (!irr_calculated)
                        {
                            if (thisLoan.Number_of_Instalments == 1)
                            {
                                Calculate_Internal_Rate_Of_return_2();
                            }
                            else if (thisLoan.Number_of_Instalments == 2)
                            {
                                // Two instalments: one solve with the balance after row 0 as
                                // outlay.
                                thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                                thisLoan.Start_Calculation_in_Element = 0;
                                Calculate_Internal_Rate_Of_return();
                            }
                            else
                            {
                                double average_irr;
                                int number_of_irr;

                                // Averages up to one estimate per instalment in a capitalization
                                // interval, and never more than the instalment count minus one;
                                // e.g. 12 instalments and 4 capitalizations a year give at most 3.
                                number_of_irr = thisLoan.Number_of_Instalments - 1;	// -1 For Holding Back Last Elements
                                int save_start_element = 1;
                                average_irr = 0.0;
                                double irr_everynth;
                                irr_everynth = thisLoan.Number_of_Instalments_each_year / thisLoan.Number_of_capitalization_each_year;
                                irr_everynth = Math.Round(irr_everynth, 0);
                                int irr_everynth2;
                                irr_everynth2 = Int32.Parse(irr_everynth.ToString());
                                if (number_of_irr > irr_everynth2)
                                {
                                    number_of_irr = irr_everynth2;
                                }


                                while (true)
                                {
                                    if (save_start_element > number_of_irr) { break; }
                                    // Estimate k uses the balance after row k as outlay and the
                                    // payments from row k+1 on; e.g. with three estimates, rows 1,
                                    // 2 and 3 are the outlays.
                                    thisLoan.Calculated_zero = thisLoan.Instalment_Balance_To_Be_Repayed_Array[save_start_element];
                                    save_start_element++;
                                    thisLoan.Start_Calculation_in_Element = save_start_element;
                                    Calculate_Internal_Rate_Of_return();
                                    // A failed solve ends the loop with the sum gathered so far.
                                    if (thisLoan.Status == 9)
                                    {
                                        break;
                                    }
                                    average_irr = average_irr + thisLoan.internal_rate_of_return;
                                }
                                if (save_start_element > 0)
                                {
                                    save_start_element--;
                                    thisLoan.internal_rate_of_return = average_irr / number_of_irr;
                                }
                            }
                        }

                    }
                }
                else
                {//NEW

                    // New loan: one solve from disbursement. The first due date may lie more or
                    // less than one period after disbursement, so whole extra periods become
                    // leading zero payments, and the odd days adjust the outlay by simple
                    // interest.
                    int dayNumberDue2;
                    dayNumberDue2 = 0;
                    int wDayNumberDue;
                    wDayNumberDue = 0;
                    int wCountLoop;
                    wCountLoop = 0;

                    ws = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                             thisLoan.currentDateSeparator +
                             thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                             thisLoan.currentDateSeparator +
                             thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    dt_Next_Interest_Date = System.DateTime.Parse(ws);
                    ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);
                    if (ws_kontinental_method == 1)
                    {
                        ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);
                    }

                    // 360-scale days from disbursement to the first due date. With 30-day periods,
                    // 75 days give one extra period and 15 odd days; 20 days give no extra period
                    // and a first period 10 days short.
                    wCountLoop = ws_nextDueDateNumber - ws_dayNumberDisbursment;
                    if (wCountLoop < thisLoan.Number_of_days_between_Instalments)
                    {
                        ws_number_of_tuning_periods = 0;
                        wDayNumberDue = ws_dayNumberDisbursment + thisLoan.Number_of_days_between_Instalments - ws_nextDueDateNumber;
                    }
                    else
                    {
                        ws_number_of_tuning_periods = (wCountLoop / thisLoan.Number_of_days_between_Instalments) - 1;
                        wDayNumberDue = wCountLoop - ((ws_number_of_tuning_periods + 1) * thisLoan.Number_of_days_between_Instalments);
                    }

                    if (wDayNumberDue == 0)
                    {
                        thisLoan.Calculated_zero = thisLoan.Disburse_balance;
                    }
                    else
                    {
                        // Simple interest on Current_Balance for the odd days, truncated to a
                        // whole number, e.g. 100000 at 5 for 15 days over 36000 gives 208. It is
                        // subtracted from the outlay when the first period is short and added when
                        // it is long.
                        dayNumberDue2 = (int)(thisLoan.Current_Balance * thisLoan.nominal_interest * wDayNumberDue / thisLoan.Below_fraction_line);
                        if (wCountLoop < thisLoan.Number_of_days_between_Instalments)
                        {
                            dayNumberDue2 = 0 - dayNumberDue2;
                        }
                        thisLoan.Calculated_zero = thisLoan.Disburse_balance + dayNumberDue2;
                    }


                    // For a new loan Put_Into_IRR_Table ignores this value and copies rows 1
                    // onwards after the leading zeros.
                    thisLoan.Start_Calculation_in_Element = 1;
                    if (thisLoan.Status != 9)
                    {
                        Calculate_Internal_Rate_Of_return();
                    }

                }
            }
        }





        /// <summary>
        /// Closed-form rate for a single payment: the gain is the amount due over the balance,
        /// minus one, raised to 365 over the 360-scale days from today to the row 0 date. Example:
        /// balance 10000, amount due 10150 and 90 days give 0.015, exponent 4.056 and 6.2 per cent.
        /// Each intermediate value is rounded to three decimals.
        /// </summary>
        private void Calculate_Internal_Rate_Of_return_2()
        {
            DateTime wDateField;
            int wDayNumberField = 0;
            wDateField = System.DateTime.Parse(thisLoan.Instalment_Date_Array[0].Substring(0, 2).ToString() +
                                               System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                               thisLoan.Instalment_Date_Array[0].Substring(2, 2).ToString() +
                                               System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                               thisLoan.Instalment_Date_Array[0].Substring(4, 4).ToString());
            wDayNumberField = dnr360(wDateField) - ws_dayNumberToday;
            double originalCredit;
            double IRR_P;
            double IRR_Z;
            double IRR;

            originalCredit = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
            IRR_P = thisLoan.Instalment_To_Be_Payed_Array[0] / originalCredit - 1.0;
            IRR_P = Math.Round(IRR_P, 3);

            IRR_Z = 365.0 / wDayNumberField;
            IRR_Z = Math.Round(IRR_Z, 3);

            IRR = Math.Pow((1.0 + IRR_P), IRR_Z) - 1.0;
            IRR = Math.Round(IRR, 3);

            thisLoan.internal_rate_of_return = Math.Round(IRR * 100, 3);

        }








        //----------------------------------------------------------------------------------------
        //
        // Calculate_Internal_Rate_Of_return:  Solve IRR equation with Newton - Raphsons iteration
        // =======================================================================================
        //
        // Input: the repayment plan, outlay in Calculated_zero and the amounts to be payed per period.
        // Start value from the previous calculation, the next start value is sent back when the calculation has finished.
        //
        public void Calculate_Internal_Rate_Of_return()
        {
            // Solves for the periodic rate x in: outlay equals the sum of payment k divided by (1
            // + x) to the power k+1. z_new is the outlay minus the discounted payments, and
            // z_arrears is the derivative of the discounted sum, so each pass sets x to x minus
            // z_new over z_arrears. The loop continues only while a step raises x by more than
            // IRR_ITER; a smaller or negative step ends it, and that last value is the result.
            int number_of_instalments;
            int wCount;
            number_of_instalments = 0;
            number_of_instalments = thisLoan.Number_of_Instalments;
            int wCount2;

            ws_Instalments_To_Be_Payed = new double[602];
            wCount = 0;
            for (wCount = 0; wCount < 601; wCount++)
            {
                ws_Instalments_To_Be_Payed[wCount] = 0.0;
            }


            // Fills the vector; for a new loan it also sets ws_Total_Number_of_Periods, which is
            // read just below.
            Put_Into_IRR_Table();

            double irr_approx;
            double x_original;
            double iteration_divisor;
            double z_new;
            double z_difference;
            double z_arrears;
            double IRR_P;
            double IRR_ITER;

            int iteration_count;
            int count_last_element;
            // The iteration count is checked only after the loop has ended.
            int max_iterations = 55;

            irr_approx = 0.0;
            x_original = 0.0;
            iteration_divisor = 0.0;
            IRR_P = 0.0;
            IRR_ITER = 0.00010;

            iteration_count = 0;
            wCount2 = 0;
            count_last_element = 0;

            // Calculate first guess
            if (thisLoan.start_value_for_iteration == 0.0)
            {
                // The first solve starts from termin_interest_rate; later solves start from the
                // root stored at the end of the one before.
                thisLoan.start_value_for_iteration = thisLoan.termin_interest_rate;
            }
            x_original = thisLoan.start_value_for_iteration;   // Termin interest rate hold on
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                // A new loan discounts the leading zero periods as well.
                count_last_element = ws_Total_Number_of_Periods;
            }
            else
            {
                // An existing loan discounts Number_of_Instalments slots; those beyond the copied
                // payments hold zero.
                count_last_element = number_of_instalments;
            }
            // Newton - Raphsons iteration
            iteration_count = iteration_count + 1;
            IRR_P = 1.0 + x_original;    //  ONE PLUS IRR
            irr_approx = IRR_P;
            z_new = thisLoan.Calculated_zero;   //    GLOB_LOAN_ORIG_CREDIT;
            z_arrears = 0.0;
            for (wCount2 = 0; wCount2 < count_last_element; wCount2++)
            {
                z_new = z_new - (ws_Instalments_To_Be_Payed[wCount2] / irr_approx);  // (1+Xn)**Vn
                irr_approx = irr_approx * IRR_P;
                z_arrears = z_arrears + ((wCount2 + 1) * ws_Instalments_To_Be_Payed[wCount2] / irr_approx);

            }
            // Example: outlay 1000 and one payment of 1100, starting at x = 0, give z_new -100 and
            // z_arrears 1100, so x becomes 0.0909, then about 0.0999, approaching 0.1.
            iteration_divisor = x_original - (z_new / z_arrears);
            z_difference = iteration_divisor - x_original;
            if (z_difference >= IRR_ITER)
            {
                x_original = iteration_divisor;
            }

            while (z_difference > IRR_ITER)
            {
                iteration_count++;
                IRR_P = 1.0 + x_original;    //  ONE PLUS IRR
                irr_approx = IRR_P;
                z_new = thisLoan.Calculated_zero; // GLOB_LOAN_ORIG_CREDIT;
                z_arrears = 0.0;
                wCount2 = 0;
                int wCount4 = 1;
                while (wCount2 < count_last_element)
                {
                    z_new = z_new - (ws_Instalments_To_Be_Payed[wCount2] / irr_approx); // (1+Xn)**Vn
                    irr_approx = irr_approx * IRR_P;
                    z_arrears = z_arrears + (wCount4 * ws_Instalments_To_Be_Payed[wCount2] / irr_approx);
                    wCount4++;
                    wCount2++;
                }
                iteration_divisor = x_original - (z_new / z_arrears);
                z_difference = iteration_divisor - x_original;
                if (z_difference >= IRR_ITER)
                {
                    x_original = iteration_divisor;
                }
            }

            // Check for iteration list
            if (iteration_count > max_iterations)
            {
                // More than 55 passes counts as no convergence: Status 9 and a zero rate.
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt052>";
                thisLoan.internal_rate_of_return = 0.0;
            }
            if (thisLoan.Status != 9)
            {
                double yearly_rate;
                yearly_rate = 0.0;
                // The periodic rate is compounded over Number_of_Instalments_each_year into a
                // yearly percent, e.g. 0.004 with 12 instalments gives about 4.907.
                yearly_rate = ((Math.Pow((1.0 + iteration_divisor), (double)thisLoan.Number_of_Instalments_each_year)) - 1.0) * 100;

                if (yearly_rate > 1000.0)
                {
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt053>";
                    // A yearly rate above 1000 per cent is rejected with Status 7 and a zero rate.
                    thisLoan.Status = 7;
                    thisLoan.internal_rate_of_return = 0.0;
                }
                else
                {
                    thisLoan.internal_rate_of_return = yearly_rate;
                }
                // The root is kept as the start value for the next solve.
                thisLoan.start_value_for_iteration = iteration_divisor;

            }
        }




        //----------------------------------------------------------------------------------------
        //
        // Put_Into_IRR_Table
        //

        public void Put_Into_IRR_Table()
        {
            // Copies the plan's amounts due into ws_Instalments_To_Be_Payed. For a loan not marked
            // EXISTS or EXISTING it counts extra whole periods between disbursement and the first
            // due date, puts that many zeros first and then rows 1 to Number_of_Instalments; e.g.
            // 75 days with 30-day periods give one zero and ws_Total_Number_of_Periods of
            // Number_of_Instalments plus two. It relies on ws_nextDueDateNumber and
            // ws_dayNumberDisbursment already set. For an existing loan it copies from row
            // Start_Calculation_in_Element onwards.
            int wCount2 = 0;
            int wCount = 1;
            int wCount3 = 0;
            int number_of_zeros = thisLoan.Number_of_Instalments + 1;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 &&
                thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0
                )
            {
                wCount3 = ws_nextDueDateNumber - ws_dayNumberDisbursment;
                if (wCount3 == thisLoan.Number_of_days_between_Instalments)
                {
                    ws_number_of_tuning_periods = 0;
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1;
                }
                else
                {
                    if (wCount3 < thisLoan.Number_of_days_between_Instalments)
                    {
                        ws_number_of_tuning_periods = 0;
                        ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1 + ws_number_of_tuning_periods;
                    }
                    else
                    {
                        ws_number_of_tuning_periods = (wCount3 / thisLoan.Number_of_days_between_Instalments) - 1;
                        ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments + 1 + ws_number_of_tuning_periods;

                    }

                }
                if (ws_number_of_tuning_periods > 0)
                {
                    int j = 0;
                    while (j < ws_number_of_tuning_periods)
                    {
                        ws_Instalments_To_Be_Payed[wCount2] = 0.0;
                        j = j + 1;
                        wCount2 = wCount2 + 1;
                    }
                }
                // Row 0, the disbursement row, is left out because the outlay comes from
                // Calculated_zero.
                while (wCount < number_of_zeros)
                {
                    ws_Instalments_To_Be_Payed[wCount2] = thisLoan.Instalment_To_Be_Payed_Array[wCount];
                    wCount = wCount + 1;
                    wCount2 = wCount2 + 1;
                }
                if (thisLoan.start_value_for_iteration == 0.0)
                {
                    thisLoan.start_value_for_iteration = thisLoan.termin_interest_rate;
                }
            }
            else
            {
                wCount2 = 0;
                wCount = 0;
                wCount3 = 0;
                if (thisLoan.Start_Calculation_in_Element > 0)
                {
                    // Starting at row k leaves Number_of_Instalments minus k payments, e.g. 24
                    // instalments from row 2 give 22.
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments - thisLoan.Start_Calculation_in_Element;
                    wCount = thisLoan.Start_Calculation_in_Element;
                }
                else
                {
                    ws_Total_Number_of_Periods = thisLoan.Number_of_Instalments;
                }
                while (wCount2 < ws_Total_Number_of_Periods)
                {
                    ws_Instalments_To_Be_Payed[wCount2] = thisLoan.Instalment_To_Be_Payed_Array[wCount];
                    wCount = wCount + 1;
                    wCount2 = wCount2 + 1;
                }
            }
        }


        //
        //----------------------------------------------------------------------------------------
        //
        //  Calculate_Repayment_Plan   Calculate instalment transaction by transaction
        //
        //                        The future change may contain a predefined decision making point for
        //                        the applicability of the new future interest rate : FromDate
        //


        public void Calculate_Repayment_Plan()
        {
            //------------------------------------
            // Calculate a repayment instalment
            if (ws_next_yyyy > ws_current_Year)
            {

                // Builds one plan row per call. The year is closed first when the previous row's
                // due date moved into a new year, so this row counts in the new year's totals.
                // After that, interest, balance, arrays and totals are updated, and the due date
                // and interest bounds move on for the next call.
                Process_End_of_Year();
            }
            ws_interest = 0.0;  // ! Always


            // Interest and fees incurred before the plan, such as arrears interest from
            // Check_if_Arrears, go into the first row and are then cleared so later rows do not
            // repeat them.
            ws_interest = ws_interest + thisLoan.Incurred_Interest;
            thisLoan.Incurred_Interest = 0.0;                      // Reset capitalized interest
            ws_fee = thisLoan.Instalment_Fee + thisLoan.Incurred_Fee;
            thisLoan.Incurred_Fee = 0.0;


            // Must run before the interest below. A rate change inside the period adds interest up
            // to the change day into ws_interest at the old rate and moves the previous
            // calculation day to the change day, so the days counted next use the new rate.
            Find_Any_Repayment_changes();

            Calculate_Administration_Fee();
            Calculate_Investment_management_Fee();

            // Row limit: at index 600 or year 51 the instalment is set to the whole remaining
            // balance with Status 1, so this row ends the plan and still fits in the arrays.
            if (thisLoan.Instalments_Index > 599 || thisLoan.Year_Index > 50)
            {
                thisLoan.Status = 1;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt054>";
                thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
            }
            //
            // Calculate interest up to date and calculate ws_r equal to current interest
            // ---------------------------------------------------------------------------
            //
            if (ws_kontinental_method == 1)
            {

                // Continental: 360-scale difference, e.g. 15 January to 15 February is 30 days;
                // the other methods count the 31 calendar days between the converted dates.
                ws_numberOfInterestDays = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
            }
            else
            {
                dt_NextInterestCalculation = dat360(ws_dayNumberNextInterestCalculation);
                dt_PreviousInterestCalculation = dat360(ws_dayNumberPreviousInterestCalculation);
                TimeSpan ts = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                double wDays = ts.TotalDays;
                ws_numberOfInterestDays = (int)wDays;

            }
            ws_r = 0.0;
            // Nothing left after this row's instalment means no interest for the row.
            if (ws_Balance_minus_instalment == 0 || ws_Balance_minus_instalment < 0.0)
            {
                ws_interest = 0;
                ws_r = 0.0;
            }
            else
            {
                // Interest on the balance left after this row's payment, e.g. 90000 at rate 5 for
                // 30 days with Below_fraction_line 36000 gives 375.
                ws_interest = ws_interest + (ws_Balance_minus_instalment * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;

            }

            if (ws_interest != 0)
            {
                // Rounding runs only for non-zero interest; otherwise ws_r stays 0 from above, so
                // the copy below gives zero interest.
                Round_up_Interest_at_kapitalization();

            }
            ws_interest = ws_r;
            ws_calulated_Interest = ws_calulated_Interest + ws_interest;


            //
            // Reduce balance
            // --------------

            if (thisLoan.Balance_to_be_repayed_from_now < thisLoan.Instalment_on_loan)
            {
                // Final row: the instalment shrinks to what is left and the balance becomes zero,
                // which ends the plan loop.
                thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Balance_to_be_repayed_from_now = 0.0;
                ws_Balance_minus_instalment = 0.0;
            }
            else
            {
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now - thisLoan.Instalment_on_loan;
                ws_Balance_minus_instalment = ws_Balance_minus_instalment - thisLoan.Instalment_on_loan;
            }
            //
            // Calculate new instalment
            //
            double calculated_Receivable;
            String wBalXX;
            String wDate;
            // Amount due for the row: instalment, rounded interest and fee; it is stored truncated
            // to a whole number.
            calculated_Receivable = thisLoan.Instalment_on_loan + ws_r + ws_fee;
            string wNumber;
            // Index of the last row written; Calculate_Zero uses it to choose how to estimate the
            // rate.
            ws_Instalment_number = thisLoan.Instalments_Index;
            wNumber = ws_Instalment_number.ToString();
            thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = wNumber;
            // ws_Next_Due_Date is ddMMyyyy; it is rebuilt with the culture's date separator
            // because fixStringDate reads day, month and year at fixed positions 0, 3 and 6.
            wDate = ws_Next_Due_Date.Substring(0, 2).ToString() +
                   System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + ws_Next_Due_Date.Substring(2, 2).ToString() +
                   System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator + ws_Next_Due_Date.Substring(4, 4).ToString();

            // Month stepping in Find_Next_Due_date keeps the day, so a 30th can land in February;
            // fixStringDate moves it back, e.g. 30022023 is stored as 28022023.
            wDate = fixStringDate(wDate);
            wBalXX = wDate.Replace(thisLoan.currentDateSeparator, "");
            thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = wBalXX.ToString();
            thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = ws_interest;
            thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = (int)ws_fee;
            // Instalment and amount due are stored as whole numbers, while interest keeps its
            // cents.
            thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] = (int)thisLoan.Instalment_on_loan;
            thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = thisLoan.Balance_to_be_repayed_from_now;
            thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = (int)calculated_Receivable;
            thisLoan.Instalment_Interest_Days_Array[thisLoan.Instalments_Index] = ws_numberOfInterestDays;
            //
            thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Year_Interest_Array[thisLoan.Year_Index] + ws_interest;
            thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + (int)ws_fee;
            thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] + (int)thisLoan.Instalment_on_loan;
            thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
            thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)calculated_Receivable;
            //
            ws_Year_Sum_Interest = ws_Year_Sum_Interest + ws_interest;
            ws_Year_Sum_Fee = ws_Year_Sum_Fee + (int)ws_fee;
            ws_Year_Sum_Instalment = ws_Year_Sum_Instalment + (int)thisLoan.Instalment_on_loan;
            // The balance totals fall by each instalment.
            ws_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed - thisLoan.Instalment_on_loan;
            ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + (int)calculated_Receivable;
            //
            ws_Instalment_Sum_Interest = ws_Instalment_Sum_Interest + (int)ws_interest;
            ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + (int)ws_fee;
            ws_Instalment_Sum_Instalment = ws_Instalment_Sum_Instalment + (int)thisLoan.Instalment_on_loan;
            ws_Instalment_Sum_Balance_To_Be_Repayed = ws_Instalment_Sum_Balance_To_Be_Repayed - thisLoan.Instalment_on_loan;
            ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + (int)calculated_Receivable;
            //
            dt_old_due_date = dt_next_due_date;
            dt_Old_Interest_Date = dt_Next_Interest_Date;
            ws_interest = 0.0;

            //
            // Next due date
            // -------------
            if (thisLoan.Balance_to_be_repayed_from_now == 0)
            {
                // Balance zero: the last-row fields are filled and Instalments_Index is not
                // advanced, so it stays at the last row.
                Prepare_Last_instalment();
            }
            else
            {
                double closing_Instalment;
                // Closing rule: if what remains is below one instalment raised by
                // Percent_Last_Instalment per cent, the next row takes all of it and further
                // instalment changes stop. Example: instalment 1000 and 50 per cent give 1500, so
                // a remainder of 1400 becomes one final instalment of 1400.
                closing_Instalment = thisLoan.Instalment_on_loan + ((thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment) / 100.0);
                if (thisLoan.Balance_to_be_repayed_from_now < closing_Instalment ||
                    thisLoan.Balance_to_be_repayed_from_now < thisLoan.Instalment_on_loan
                    )
                {
                    thisLoan.Future_change_number_of_instalment_changes = "0";
                    thisLoan.Future_change_instalment_change_interval = 0;
                    thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
                }
                // The calendar due date moves by actual days, while Find_Next_Due_date moves
                // ws_Next_Due_Date by whole months; that string is what is written to the rows.
                dt_next_due_date = dt_next_due_date.AddDays((thisLoan.Number_of_days_between_Instalments));  // Days added to next_due_date

                Find_Next_Due_date();

                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0)
                {
                    dt_Next_Interest_Date = dt_next_due_date;
                }
                else
                {
                    dt_Next_Interest_Date = dt_next_due_date;
                }
                // Next row index; that row is written on the next call.
                thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
            }
        }

        /// <summary>
        /// Fills the last-row fields when the plan has reached zero. For a new loan row 0 is the
        /// disbursement row, so the last index equals the number of instalments. For an existing
        /// loan the rows start at index 0 with the first instalment, so one is added and the count
        /// equals the rows written.
        /// </summary>
        public void Prepare_Last_instalment()
        {
            if (thisLoan.Balance_to_be_repayed_from_now != 0.0)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt055>";
            }
            else
            {

                thisLoan.date_last_due_date = ws_Next_Due_Date;
                thisLoan.Last_Instalment_for_this_Loan = thisLoan.Instalment_on_loan;
                thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;      // one or more?
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 ||
                    thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0
                    )
                {
                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index + 1;    // first zero line is a negative display amount with the loan amount plus possibly fees
                }
                else
                {
                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index;      // one or more?
                }
            }
        }




        public void Calculate_Administration_Fee()
        {

        }


        public void Calculate_Investment_management_Fee()
        {

        }

        /// <summary>
        /// Applies only to loans not marked NEW: compares Current_Balance with
        /// Balance_according_plan. A gap of up to one instalment, e.g. 800 against an instalment of
        /// 1000, charges interest on Balance_to_be_repayed_from_now for the days from the due date
        /// to today into Incurred_Interest, which the first plan row carries, and sets
        /// Balance_according_plan to Current_Balance. A larger gap, e.g. 1200, sets Switch_Arrears
        /// to 2 with a coded message.
        /// </summary>
        public void Check_if_Arrears()
        {
            Switch_Arrears = 0;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
            {  // Only for existing loans

                if (thisLoan.Current_Balance > thisLoan.Balance_according_plan)
                {
                    // Arrears exist
                    Switch_Arrears = 1;

                    // Calculate interest
                    TimeSpan ts = dt_date_today - dt_next_due_date;
                    double wDays = ts.TotalDays;
                    ws_numberOfInterestDays = (int)wDays;
                    ws_arrears_amount = thisLoan.Current_Balance - thisLoan.Balance_according_plan;
                    if (ws_arrears_amount > thisLoan.Instalment_on_loan)
                    {
                        // Arrears covers more than one instalment
                        Switch_Arrears = 2;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt057>";
                    }

                    else
                    {
                        ts = dt_date_today - dt_next_due_date;
                        wDays = ts.TotalDays;
                        ws_numberOfInterestDays = (int)wDays;
                        ws_interest = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                        thisLoan.Incurred_Interest = thisLoan.Incurred_Interest + ws_interest;

                        dt_Old_Interest_Date = dt_date_today;
                        ws_dayNumberNextDueDate = ws_dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;

                        thisLoan.Balance_according_plan = thisLoan.Current_Balance;

                    }
                }
            }
        }


        /// <summary>
        /// Applies future changes to the row being built, in order: a one-off new instalment, an
        /// interest rate change part way through the period, and a counted or repeating instalment
        /// change. The rate change adds interest at the old rate up to the change day and then
        /// switches ws_current_Interest_Rate, so the row's remaining days use the new rate. An
        /// instalment change that is not yet due returns early.
        /// </summary>
        public void Find_Any_Repayment_changes()
        {
            DateTime dateField = new System.DateTime();
            double nominal_interest;

            // ------------------------------------
            // Check Future changes
            // ------------------------------------
            if (ws_dayNumberInstalmentChange <= ws_dayNumberNextAction &&
                ws_dayNumberInstalmentChange != 0 &&
                thisLoan.Future_change_new_instalment != 0.0 &&
                thisLoan.Future_change_new_instalment > 0.0 &&
                thisLoan.Future_change_new_instalment != 999999999.0
                )
            {
                // A one-off instalment change applies once its day is on or before the next action
                // day; clearing the day keeps it from applying again. The value 999999999 is
                // excluded, as is any value not above zero.
                ws_instalment = thisLoan.Future_change_new_instalment;
                thisLoan.Instalment_on_loan = thisLoan.Future_change_new_instalment;
                ws_dayNumberInstalmentChange = 0;
                if (Switch_In_Finnts == false)
                {
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt078>" + thisLoan.Future_change_new_instalment.ToString() + ">txt062>" + thisLoan.Future_change_obsDate.ToString();
                }
            }




            // Rate change dated before the next due day: interest on the full remaining balance
            // from the previous calculation day up to the change day is added at the old rate,
            // e.g. 15 January to 1 February counts 16 days under the continental method and 17
            // calendar days otherwise.
            if (ws_dayNumberNewInterestRateFrom != 0 &&
                ws_dayNumberNewInterestRateFrom < ws_nextDueDateNumber
                )
            {
                ws_changes = ws_changes + 1;
                if (ws_kontinental_method == 1)
                {
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                else
                {
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                if (ws_kontinental_method == 1)
                {

                    ws_numberOfInterestDays = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
                    ws_numberOfInterestDays = ws_dayNumberNewInterestRateFrom - ws_dayNumberPreviousInterestCalculation;
                }
                else
                {
                    dt_NextInterestCalculation = dat360(ws_dayNumberNewInterestRateFrom);
                    dt_PreviousInterestCalculation = dat360(ws_dayNumberPreviousInterestCalculation);
                    TimeSpan ts = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                    double wDays = ts.TotalDays;
                    ws_numberOfInterestDays = (int)wDays;

                }
                nominal_interest = thisLoan.Future_change_new_interest_rate - ws_current_Interest_Rate;
                // The days before the change are charged at the old rate.
                nominal_interest = ws_current_Interest_Rate;
                ws_interest = ws_interest + (thisLoan.Balance_to_be_repayed_from_now * nominal_interest * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                ws_current_Interest_Rate = thisLoan.Future_change_new_interest_rate;
                ws_oldInterestDayNumber = ws_dayNumberNewInterestRateFrom;
                ws_dayNumberPreviousInterestCalculation = ws_dayNumberNewInterestRateFrom;

            }
            // The same condition still holds right after the block above; here the new rate is set
            // once more, the pending change day is cleared to 0 and the change is reported, so it
            // is not applied on later rows.
            if (ws_dayNumberNewInterestRateFrom != 0 && ws_dayNumberNewInterestRateFrom < ws_nextDueDateNumber)
            {
                ws_changes = 1;
                DateTime dt1;
                DateTime dt2;
                DateTime dt3;
                DateTime dt4;
                dt1 = dat360(ws_dayNumberNewInterestRateFrom);
                dt2 = dat360(ws_oldInterestDayNumber);
                dt3 = dat360(ws_dayNumberNextInterestCalculation);
                dt4 = dat360(ws_dayNumberPreviousInterestCalculation);


                ws_interestDays = ws_dayNumberNewInterestRateFrom - ws_oldInterestDayNumber;
                if (ws_kontinental_method == 1)
                {
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                else
                {
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }

                if (ws_kontinental_method == 1)
                {

                    ws_numberOfInterestDays = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
                    ws_numberOfInterestDays = ws_dayNumberNewInterestRateFrom - ws_dayNumberPreviousInterestCalculation;
                    ws_numberOfInterestDays = ws_dayNumberNewInterestRateFrom - ws_dayNumberPreviousInterestCalculation;
                }
                else
                {
                    dt_NextInterestCalculation = dat360(ws_dayNumberNextInterestCalculation);
                    dt_PreviousInterestCalculation = dat360(ws_dayNumberPreviousInterestCalculation);
                    TimeSpan ts = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                    double wDays = ts.TotalDays;
                    ws_numberOfInterestDays = (int)wDays;

                }
                nominal_interest = thisLoan.Future_change_new_interest_rate - ws_current_Interest_Rate;
                nominal_interest = ws_current_Interest_Rate;
                ws_current_Interest_Rate = thisLoan.Future_change_new_interest_rate;
                ws_oldInterestDayNumber = ws_dayNumberNewInterestRateFrom;
                ws_dayNumberPreviousInterestCalculation = ws_dayNumberNewInterestRateFrom;
                ws_dayNumberNewInterestRateFrom = 0;
                dt_Future_change_new_interest_rate_from_date = dateField;

                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt063>" + thisLoan.Future_change_new_interest_rate.ToString() + ">txt064>" + thisLoan.Future_change_new_interest_rate_from_date.ToString();
            }

            // Instalment changes by percent or amount, counted down or repeated; the observation
            // date string must be ddMMyyyy.
            if (thisLoan.Future_change_number_of_instalment_changes != "0" ||
                thisLoan.Future_change_instalment_change_interval != 0 ||
                thisLoan.Future_change_obsDate != ""
                )
            {
                if (thisLoan.Future_change_number_of_instalment_changes != "0" &&
                    ws_dayNumberInstalmentChange != 0 &&
                    thisLoan.Future_change_number_of_instalment_changes != "0" &&
                    thisLoan.Future_change_number_of_instalment_changes != ""
                    )
                {
                    // F is turned into G and nothing else changes on this row. From then on, G
                    // applies the change on every call, with no date check and no countdown.
                    if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "F")
                    {
                        thisLoan.Future_change_number_of_instalment_changes = "G";
                    }
                    else
                    {
                        string xxf = thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString();
                        if (xxf != "G")
                        {
                            DateTime xx;
                            xx = System.DateTime.Parse(thisLoan.Future_change_obsDate.Substring(0, 2).ToString() +
                                                              System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                                              thisLoan.Future_change_obsDate.Substring(2, 2).ToString() +
                                                              System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                                              thisLoan.Future_change_obsDate.Substring(4, 4).ToString());

                            // A counted change whose observation day is not before the next due
                            // day waits for a later row.
                            if (dnr360(xx) >= ws_nextDueDateNumber) return;
                        }

                        ws_changes = ws_changes + 1;
                        if (thisLoan.Future_change_instalment_change_percent != 0.0)
                        {
                            // Percent change, e.g. 1000 raised by 10 per cent gives 1100; an
                            // amount change instead adds the amount and is capped at the remaining
                            // balance.
                            thisLoan.Instalment_on_loan = thisLoan.Instalment_on_loan + ((thisLoan.Instalment_on_loan * thisLoan.Future_change_instalment_change_percent) / 100.0);
                            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt079>" + thisLoan.Future_change_instalment_change_percent.ToString() + " %";
                        }
                        else
                        {
                            thisLoan.Instalment_on_loan = thisLoan.Instalment_on_loan + thisLoan.Future_change_instalment_change_amount;
                            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt079>" + thisLoan.Future_change_instalment_change_amount.ToString() + ">txt080>";
                            if (thisLoan.Instalment_on_loan > thisLoan.Balance_to_be_repayed_from_now)
                            {
                                thisLoan.Instalment_on_loan = thisLoan.Balance_to_be_repayed_from_now;
                            }
                        }
                        string xxx = thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString();

                        if (xxx != "G")  //  G = Replacing
                        {
                            // A numeric count is decreased by one. While changes remain, the
                            // change day moves on by the interval times 360 days, so an interval
                            // of 1 moves it one 360-day year; the last change clears the count,
                            // interval and day.
                            int number_changes = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString());
                            number_changes = number_changes - 1;
                            if (number_changes > 0)
                            {
                                thisLoan.Future_change_number_of_instalment_changes = number_changes.ToString();
                                ws_dayNumberInstalmentChange = ws_dayNumberInstalmentChange + (thisLoan.Future_change_instalment_change_interval * 360);
                            }
                            else
                            {
                                thisLoan.Future_change_instalment_change_interval = 0;
                                thisLoan.Future_change_number_of_instalment_changes = "0";
                                ws_dayNumberInstalmentChange = 0;
                            }
                        }
                        // The interest base also falls by the new instalment.
                        ws_Balance_minus_instalment = ws_Balance_minus_instalment - thisLoan.Instalment_on_loan;
                    }
                }
            }

        }

        /// <summary>
        /// Closes the current year row when a row's due date has moved into a new year and the
        /// balance is not yet zero. The row gets the balance and year label, Year_Index and
        /// ws_current_Year move on by one, the next row is labelled, and the end-of-year day number
        /// is recomputed. With a zero balance nothing changes.
        /// </summary>
        public void Process_End_of_Year()
        {
            int wYear;
            int ws_number_of_days_in_year = 0;

            System.Globalization.Calendar[] cal = new System.Globalization.Calendar[1];


            if (thisLoan.Balance_to_be_repayed_from_now != 0.00)
            {
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = ws_current_Year.ToString();
                thisLoan.Year_Index = thisLoan.Year_Index + 1;
                ws_current_Year = ws_current_Year + 1;

                // english method
                if (ws_english_method == 2)
                {

                    // English method: the divisor follows the length of the year, e.g. 36600 for
                    // 2024 and 36500 for 2023. The length comes from GregorianCalendar for the year
                    // of dt_Next_Interest_Date.
                    cal[0] = new System.Globalization.GregorianCalendar();  // Calendar class is abstract
                    wYear = cal[0].GetYear(dt_Next_Interest_Date);
                    ws_number_of_days_in_year = cal[0].GetDaysInYear(wYear);
                    thisLoan.Below_fraction_line = ws_number_of_days_in_year * 100;
                }

                //

                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = ws_current_Year.ToString();

                cal[0] = new System.Globalization.GregorianCalendar();  // Calendar class is abstract
                wYear = cal[0].GetYear(dt_Next_Interest_Date);
                ws_number_of_days_in_year = cal[0].GetDaysInYear(wYear);

                // english method
                if (ws_english_method == 2)
                {
                    thisLoan.Below_fraction_line = ws_number_of_days_in_year * 100;
                }

                //

                String wBalField = "31.12." + ws_current_Year.ToString();
                dt_end_of_year_date = System.DateTime.Parse(wBalField);
                ws_dayNumberEndOfYear = dnr360(dt_end_of_year_date);
            }
        }

        /// <summary>
        /// Sets ws_current_Year to the disbursement year for a new loan or to today's year
        /// otherwise, plus the 360-scale day of 31 December of that year; e.g. 2024 gives 60 times
        /// 360, plus 330, plus 30, which is 21960.
        /// </summary>
        public void Find_First_End_of_Year()
        {
            int startYear;
            startYear = 0;
            string wDateX;

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {

                wDateX = thisLoan.date_for_disbursement.Substring(0, 2).ToString() +
                         thisLoan.currentDateSeparator +
                         thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                         thisLoan.currentDateSeparator +
                         thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                startYear = Int32.Parse(thisLoan.date_for_disbursement.Substring(4, 4).ToString());
            }
            else
            {

                wDateX = thisLoan.date_today.Substring(0, 2).ToString() +
                          thisLoan.currentDateSeparator +
                          thisLoan.date_today.Substring(2, 2).ToString() +
                          thisLoan.currentDateSeparator +
                          thisLoan.date_today.Substring(4, 4).ToString();

                startYear = Int32.Parse(thisLoan.date_today.Substring(4, 4).ToString());
            }

            ws_current_Year = startYear;
            wDateX = "31" + thisLoan.currentDateSeparator + "12" + thisLoan.currentDateSeparator + startYear.ToString();
            dt_end_of_year_date = System.DateTime.Parse(wDateX);
            ws_dayNumberEndOfYear = dnr360(dt_end_of_year_date);

        }


        /// <summary>
        /// Moves ws_Next_Due_Date on by Number_of_days_between_Instalments divided by 30 whole
        /// months, keeping the day; e.g. 15112024 with 90 days becomes 15022025 and ws_next_yyyy
        /// becomes 2025, which makes the next row close the year. The interest period moves on by
        /// one interval, the old next calculation day becoming the previous one.
        /// ws_nextDueDateNumber ends equal to the new next calculation day, and
        /// ws_dayNumberNextAction keeps the intermediate value.
        /// </summary>
        public void Find_Next_Due_date()
        {
            int wday;
            wday = 0;
            int wyear;
            wyear = 0;

            int wmonth;
            wmonth = 0;
            wday = Int32.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
            wmonth = Int32.Parse(ws_Next_Due_Date.Substring(2, 2).ToString());
            wyear = Int32.Parse(ws_Next_Due_Date.Substring(4, 4).ToString());
            wmonth = wmonth + (thisLoan.Number_of_days_between_Instalments / 30);
            ws_next_yyyy = wyear;
            // One wrap covers steps of up to twelve months.
            if (wmonth > 12)
            {
                wmonth = wmonth - 12;
                ws_next_yyyy = wyear + 1;
            }

            // Day and month are written back with two digits so the ddMMyyyy positions stay fixed.
            if (wday < 10)
            {
                ws_Next_Due_Date = "0" + wday.ToString();
            }
            else
            {
                ws_Next_Due_Date = wday.ToString();
            }
            if (wmonth < 10)
            {
                ws_Next_Due_Date = ws_Next_Due_Date.ToString() + "0" + wmonth.ToString();
            }
            else
            {
                ws_Next_Due_Date = ws_Next_Due_Date.ToString() + wmonth.ToString();
            }
            ws_Next_Due_Date = ws_Next_Due_Date.ToString() + ws_next_yyyy.ToString();
            // Next action number
            //
            ws_nextDueDateNumber = ws_nextDueDateNumber + thisLoan.Number_of_days_between_Instalments;
            ws_dayNumberNextAction = ws_nextDueDateNumber;
            ws_dayNumberPreviousInterestCalculation = ws_dayNumberNextInterestCalculation;
            ws_dayNumberNextInterestCalculation = ws_dayNumberNextInterestCalculation + thisLoan.Number_of_days_between_Instalments;
            ws_nextDueDateNumber = ws_dayNumberNextInterestCalculation;
        }


        /// <summary>
        /// Used when nothing is left to repay after row 0; a non-zero balance sets Status 9. Takes
        /// the amount due stored at Instalments_Index as the last instalment and sets
        /// Number_of_repayments one below that index.
        /// </summary>
        public void Calculate_Last_Instalment()
        {
            if (thisLoan.Balance_to_be_repayed_from_now != 0.0)
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt055>";
            }
            thisLoan.date_last_due_date = thisLoan.date_next_due_date;
            thisLoan.Last_Instalment_for_this_Loan = thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index];
            thisLoan.Number_of_repayments = thisLoan.Instalments_Index - 1;
        }


        /// <summary>
        /// Prepares the plan. It sets the rate and an interest base of Current_Balance minus one
        /// instalment, writes row 0 of a new loan or seeds the first year row of an existing one,
        /// and sets the day numbers the plan steps through. A new loan's row 0 carries the
        /// arrangement fee and the rounded interest from disbursement to the first due date, so the
        /// first plan row starts its interest period at that date. It ends by checking whether one
        /// closing instalment covers the whole balance.
        /// </summary>
        public void Calculate_zero_Instalment()
        {
            int ws_dayNumberDisbursment_year;

            ws_dayNumberDisbursment_year = Int32.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString());
            string wDate;
            int zero_interest_days;
            zero_interest_days = 0;

            ws_fee = thisLoan.Instalment_Fee;

            // Loan is settled
            if (thisLoan.Current_Balance < thisLoan.Instalment_on_loan)
            {
                // An instalment above the balance is cut to the balance, so the interest base
                // below cannot start negative.
                thisLoan.Instalment_on_loan = thisLoan.Current_Balance;
            }

            ws_current_Interest_Rate = thisLoan.nominal_interest; //   0.015
            ws_Balance_minus_instalment = thisLoan.Current_Balance - thisLoan.Instalment_on_loan;
            ws_fee = thisLoan.Instalment_Fee;
            ws_current_Interest_Rate = thisLoan.nominal_interest; //   0.015
            ws_instalment = thisLoan.Instalment_on_loan;
            try
            {
                ws_number_of_instalment_changes = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString());
            }
            catch
            {
                ws_start_number_of_instalment_changes = 0;
            }


            // The new-loan path runs when newLoanAsExisting is YES, or when the loan is marked
            // neither EXISTS nor EXISTING, as && binds tighter than ||.
            if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0 ||
                thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0
                )
            {
                // new loan
                // --------
                wDate = " ";
                ws_next_yyyy = Int32.Parse(thisLoan.date_next_due_date.Substring(4, 4).ToString());
                // Disbursement date = date for first Calculated_zero instalment (zero event, no interest or instalment)
                wDate = thisLoan.date_for_disbursement.Substring(0, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                dt_Old_Interest_Date = System.DateTime.Parse(wDate);
                ws_dayNumberDisbursment = dnr360(dt_Old_Interest_Date);

                // Next due date of first instalment
                wDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();
                dt_Next_Interest_Date = System.DateTime.Parse(wDate);
                ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);
                // Days of interest in row 0: 360-scale for the continental method and calendar
                // days otherwise, e.g. 1 February to 1 March 2024 gives 30 and 29.
                if (ws_kontinental_method == 1)
                {
                    ws_nextDueDateNumber = dnr360(dt_Next_Interest_Date);
                    ws_nextInterestDateNumber = ws_nextDueDateNumber;
                    ws_oldInterestDayNumber = dnr360(dt_Old_Interest_Date);
                    zero_interest_days = ws_nextDueDateNumber - ws_dayNumberDisbursment;

                }
                else
                {
                    ws_dayNumberNextDueDate = dnr360(dt_Next_Interest_Date);
                    ws_dayNumberNextInterestCalculation = ws_dayNumberNextDueDate;
                    ws_dayNumberPreviousInterestCalculation = ws_dayNumberDisbursment;
                    TimeSpan ts = dt_Next_Interest_Date - dt_Old_Interest_Date;
                    double twDays;
                    twDays = 0.0;
                    twDays = ts.TotalDays;
                    zero_interest_days = (int)twDays;

                }


                ws_dayNumberPreviousInterestCalculation = ws_dayNumberNextDueDate;
                ws_dayNumberNextInterestCalculation = ws_nextDueDateNumber + thisLoan.Number_of_days_between_Instalments;

                if (thisLoan.ValidationMethod.ToUpper().CompareTo("1") == 0)
                {
                    ws_dayNumberPreviousInterestCalculation = ws_dayNumberPreviousInterestCalculation - 1;

                }
                // Row 0 interest on the whole balance, e.g. 100000 at rate 5 for 30 days with
                // Below_fraction_line 36000 gives 416.67, which is then rounded up according to
                // RoundOff_at_Capitalization.
                ws_interest = (thisLoan.Current_Balance * ws_current_Interest_Rate * zero_interest_days) / thisLoan.Below_fraction_line;

                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();

                }
                ws_interest = ws_r;
                thisLoan.Interest_Balance = ws_interest;
                // Row 0 is labelled with a coded text instead of a number and dated at
                // disbursement.
                thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index] = ">txt088>";
                thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index] = thisLoan.date_for_disbursement;
                thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index] = ws_interest;
                thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee;
                thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] = 0.0;
                thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = thisLoan.Current_Balance;
                // The amount due in row 0 is the arrangement fee plus the interest truncated to a
                // whole number.
                thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = thisLoan.Arrangement_fee + (int)ws_interest;
                thisLoan.Instalment_Interest_Days_Array[thisLoan.Instalments_Index] = zero_interest_days;

                // Load year table with zero instalment values
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = thisLoan.date_next_due_date.Substring(4, 4).ToString();
                // The first year row gets the same amounts as row 0.
                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee + (int)ws_interest;
                thisLoan.Year_Fee_Array[thisLoan.Year_Index] = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                thisLoan.Year_Interest_Array[thisLoan.Year_Index] = ws_interest;
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index] = thisLoan.Balance_to_be_repayed_from_now;
                // SUM values
                ws_Instalment_Sum_Fee = ws_Instalment_Sum_Fee + thisLoan.Arrangement_fee;
                ws_Instalment_Sum_To_Be_Payed = ws_Instalment_Sum_To_Be_Payed + thisLoan.Arrangement_fee + (int)ws_interest;
                ws_Instalment_Sum_Interest = ws_interest;
                ws_Year_Sum_Fee = ws_Year_Sum_Fee + thisLoan.Arrangement_fee;
                ws_Year_Sum_Balance_To_Be_Repayed = thisLoan.Balance_to_be_repayed_from_now;
                ws_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed + thisLoan.Arrangement_fee + (int)ws_interest;
                ws_Year_Sum_Interest = ws_interest;
                // CompareTo with an empty string is above zero for any non-empty string, so a rate
                // change date is read only when given.
                if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                {
                    wDate = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();
                    dt_Future_change_new_interest_rate_from_date = System.DateTime.Parse(wDate);
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                wDate = "30" +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                DateTime wDate2X;
                wDate2X = System.DateTime.Parse(fixStringDate(wDate));
                wDate2X = wDate2X.AddDays(360);
                if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                {
                    wDate = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_obsDate.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                    dt_InstalmentChange = System.DateTime.Parse(wDate);
                    ws_dayNumberInstalmentChange = dnr360(dt_InstalmentChange);
                }
                // Disburse_balance, the outlay the new-loan rate estimate starts from, is the
                // balance less the arrangement fee on both paths, less row 0's interest; e.g.
                // 100000 less 1000 less 417 gives 98583.
                if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
                {
                    thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now - thisLoan.Arrangement_fee;
                }
                else
                {
                    thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Disburse_balance = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;
                }
                thisLoan.Disburse_balance = thisLoan.Disburse_balance - ws_interest;
                wDate = ws_Next_Due_Date.Substring(0, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        ws_Next_Due_Date.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        ws_Next_Due_Date.Substring(4, 4).ToString();
                dt_next_due_date = System.DateTime.Parse(wDate);
                if (ws_kontinental_method == 1)
                {
                    ws_oldInterestDayNumber = dnr360(dt_next_due_date);

                }
                else
                {
                    ws_oldInterestDayNumber = dnr360(dt_next_due_date);
                }
                // The first plan row's interest period runs from the first due date to one
                // interval later, since row 0 already holds interest up to the first due date; the
                // day numbers set earlier in this branch are replaced here.
                ws_dayNumberPreviousInterestCalculation = ws_oldInterestDayNumber;
                ws_nextInterestDateNumber = ws_oldInterestDayNumber + thisLoan.Number_of_days_between_Instalments;
                ws_dayNumberNextInterestCalculation = ws_nextInterestDateNumber;

                // The first plan row is written at index 1.
                thisLoan.Instalments_Index++;
                Switch_First_Year = 1;
                // Nothing to repay: the index stays at 1 for the single row the entry method
                // keeps.
                if (thisLoan.Balance_to_be_repayed_from_now <= 0.0)
                {
                    thisLoan.Instalments_Index = 1;
                    wDate = ws_Next_Due_Date.Substring(0, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            ws_Next_Due_Date.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            ws_Next_Due_Date.Substring(4, 4).ToString();
                    dt_next_due_date = System.DateTime.Parse(wDate);
                }
                ws_nextDueDateNumber = dnr360(dt_next_due_date);
                ws_Instalment_number = 1;

            }
            else
            {
                // Existing loan
                // -------------
                wDate = " ";
                wDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_next_due_date.Substring(4, 4).ToString();
                DateTime wDate2;
                // A February 29 or 30 due date is parsed as the last real day of February and the
                // dropped days are added back; e.g. 30022023 is read as 28 February and 2 is
                // added, giving the 360-scale day of 30 February.
                wDate2 = System.DateTime.Parse(fixStringDate(wDate));
                ws_dayNumberNextDueDate = dnr360(wDate2);
                ws_dayNumberNextDueDate = ws_dayNumberNextDueDate + ws_daysToBeAdded;
                // Day number of the 30th of today's month, corrected the same way for February.
                wDate = "30" +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_today.Substring(2, 2).ToString() +
                        thisLoan.currentDateSeparator +
                        thisLoan.date_today.Substring(4, 4).ToString();
                wDate2 = System.DateTime.Parse(fixStringDate(wDate));
                ws_dayNumberNextEndOfMonth = dnr360(wDate2);
                ws_dayNumberNextEndOfMonth = ws_dayNumberNextEndOfMonth + ws_daysToBeAdded;
                ws_dayNumberNextInterestCalculation = ws_dayNumberNextDueDate;


                // The previous interest calculation day of an existing loan is the date interest
                // is calculated to.
                wDate = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() +
                        System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() +
                        System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                wDate2 = System.DateTime.Parse(wDate);
                ws_dayNumberPreviousInterestCalculation = dnr360(wDate2);



                // Find current balance from newest statement field

                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                ws_balance = thisLoan.Current_Balance;
                ws_sum_interest = thisLoan.Interest_Balance;
                ws_sum_fee = thisLoan.Fee_Balance;
                ws_fee_previous_Capitaliztion = thisLoan.Fee_Balance;
                // An existing loan has no disbursement row, so the first plan row is written at
                // index 0.
                thisLoan.Instalments_Index = 0;
                // The balance to repay includes the outstanding fee balance.
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance + thisLoan.Fee_Balance;

                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = thisLoan.date_next_due_date.Substring(4, 4).ToString();
                // The first year row is labelled with the year of the date interest is calculated
                // to, replacing the label taken from the due date.
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index] = wDate2.Year.ToString();
                // It starts from the interest, fees and instalments already booked this year.
                thisLoan.Year_Interest_Array[thisLoan.Year_Index] = thisLoan.Interest_capitalized_this_Year;
                thisLoan.Year_Fee_Array[thisLoan.Year_Index] = (int)thisLoan.Fee_capitalized_this_Year;
                thisLoan.Year_Instalment_Array[thisLoan.Year_Index] = (int)thisLoan.Payed_instalment_this_Year;
                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + ((int)thisLoan.Interest_capitalized_this_Year) + ((int)thisLoan.Fee_capitalized_this_Year);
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

                // The first year's amount due is set to the instalments paid plus the interest and
                // fees capitalized this year.
                thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] = ws_Year_Sum_To_Be_Payed;
                // Instalment
                if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                {
                    wDate = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() +
                            thisLoan.currentDateSeparator +
                            thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();
                    wDate2 = System.DateTime.Parse(fixStringDate(wDate));
                    dt_Future_change_new_interest_rate_from_date = System.DateTime.Parse(wDate);
                    ws_dayNumberNewInterestRateFrom = dnr360(wDate2);
                }
                if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0 &&
                    thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("0") > 0
                    )
                {
                    wDate = thisLoan.date_for_new_interest_rate_on_existing_loan;
                    wDate = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() +
                            System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() +
                            System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                            thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();
                    fixStringDate(wDate);
                    wDate2 = System.DateTime.Parse(wDate);
                    ws_dayNumberNewInterestRateOnRunningLoan = dnr360(wDate2);
                    // A rate date before today is ignored.
                    if (ws_dayNumberNewInterestRateOnRunningLoan < ws_dayNumberToday)
                    {
                        ws_dayNumberNewInterestRateOnRunningLoan = 0;
                    }
                }

                // An observation date that cannot be read sets Status 9, which keeps the plan loop
                // and the rate estimate from running.
                try
                {
                    if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                    {
                        wDate = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() +
                                System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                thisLoan.Future_change_obsDate.Substring(2, 2).ToString() +
                                System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                                thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                        wDate2 = System.DateTime.Parse(wDate);
                        ws_dayNumberFutureChangeObsDate = dnr360(wDate2);
                        ws_dayNumberInstalmentChange = ws_dayNumberFutureChangeObsDate;
                    }
                }
                catch
                {
                    thisLoan.Status = 9;
                }
                // The administration fee day starts at the 30th of the disbursement month in
                // today's year and moves on by 360 days until it is not before the next due day,
                // e.g. one step when that day has already passed this year.
                wDate = "30" +
                        System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                        System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator +
                        thisLoan.date_today.Substring(4, 4).ToString();
                wDate2 = System.DateTime.Parse(fixStringDate(wDate));
                ws_dayNumberNextAdmFee = dnr360(wDate2);

                ws_dayNumberNextAdmFee = ws_dayNumberNextAdmFee + ws_daysToBeAdded;
                Switch_First_Year = 1;
                while (ws_dayNumberNextAdmFee < ws_dayNumberNextDueDate)
                {
                    ws_dayNumberNextAdmFee = ws_dayNumberNextAdmFee + 360;
                    Switch_First_Year = 9;
                }

            }
            ws_dayNumberPreviousCapitalization = ws_dayNumberNextCapDay - ws_Number_of_Capitalization_Days;
            ws_dayNumberNextCapitalization = ws_dayNumberPreviousCapitalization;
            // The previous capitalization day is not allowed before the disbursement day.
            if (ws_dayNumberPreviousCapitalization < ws_dayNumberDisbursment)
            {
                ws_dayNumberPreviousCapitalization = ws_dayNumberDisbursment;
            }

            //
            if (thisLoan.Status == 2)
            {
                // Status 2 clears the accrued amounts used by the closing check below.
                ws_interest_to_DueDate = 0.0;
                ws_interest_accrued = 0.0;
                ws_fee_accrued = 0.0;
                ws_sum_interest = 0.0;
                ws_sum_fee = 0.0;
            }
            // If one closing instalment covers the balance with accrued interest and fees, the
            // rounded interest to the due date is kept and the whole balance becomes the
            // instalment to pay.
            ws_closing_Instalment = thisLoan.Instalment_on_loan + ((thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment) / 100.0);
            ws_closing_Balance = ws_balance + ws_interest_accrued + ws_fee_accrued;
            if (ws_closing_Instalment >= ws_closing_Balance)
            {
                ws_interest = ws_interest_to_DueDate;
                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();

                }
                ws_interest_to_DueDate = ws_r;
                ws_instalment = thisLoan.Balance_to_be_repayed_from_now;
            }
            // One day's interest on the balance, e.g. 100000 at 5 over 36000 gives about 13.89.
            thisLoan.Interest_To_Day = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * (1.0)) / thisLoan.Below_fraction_line;
            Switch_First_Year = 1;
        }

        /// <summary>
        /// Derives inputs the caller left out before the plan is built. Without periods exempt from
        /// repayment, it can compute the instalment from balance and count, the count from balance
        /// and instalment, or the balance from instalment and number of repayments. With exempt
        /// periods it turns them into a future instalment change: the instalment becomes 0 until
        /// the observation date, when a new instalment takes over.
        /// </summary>
        public void Finnts()
        {
            long whole_instalment_amt;
            long pit_balance;



            // No exempt periods. Examples: a balance of 120000 over 24 instalments gives an
            // instalment of 5000; a balance of 100000 with an instalment of 3000 gives 33
            // instalments, truncated by integer division.
            if (thisLoan.Number_of_exempt_from_repayment <= 0)
            {
                // No instalment and No balance to be repayed from now, first loan disbursement
                if ((thisLoan.Instalment_on_loan < 1.0) &&
                    (thisLoan.Number_of_Instalments > 0) &&
                    (thisLoan.Balance_to_be_repayed_from_now > 0.0)
                   )
                {
                    // Divide balance_to_be_repayed by nunber_of_instalments
                    thisLoan.Instalment_on_loan = Math.Round(thisLoan.Balance_to_be_repayed_from_now / thisLoan.Number_of_Instalments, 0);
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt081>" + thisLoan.Instalment_on_loan.ToString();
                    // The derived instalment also becomes the value restored after the plan when
                    // none was given.
                    if (ws_original_Instalment_on_loan == 0)
                    {
                        ws_original_Instalment_on_loan = thisLoan.Instalment_on_loan;
                    }

                }
                if ((thisLoan.Number_of_Instalments <= 0) &&
                   (thisLoan.Current_Balance > 0.00) &&
                   (thisLoan.Instalment_on_loan > 0.0))
                {
                    whole_instalment_amt = 0;
                    pit_balance = 0;
                    whole_instalment_amt = (long)thisLoan.Instalment_on_loan;
                    pit_balance = (long)thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Number_of_Instalments = ((int)pit_balance / (int)whole_instalment_amt);
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt082>";
                }

                // Balance zero or equal to the arrangement fee, with repayments and an instalment
                // given: the balance is instalment times repayments, truncated, e.g. 2000 times 12
                // gives 24000, or 24500 when an arrangement fee of 500 is added. The result also
                // becomes the current, planned and disbursed balance and the value restored after
                // the plan.
                if (thisLoan.Current_Balance == 0.0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                {
                    if (thisLoan.Number_of_repayments > 0)
                    {
                        if (thisLoan.Instalment_on_loan > 0.0)
                        {
                            if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
                            {
                                // Adds fee to balance_to_be_repayed(This adding is also a save field for total amount)
                                // Disburse_balance remains at value without calculated arrangement_fee
                                //
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Instalment_on_loan * thisLoan.Number_of_repayments;
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                                thisLoan.Balance_to_be_repayed_from_now = Math.Truncate(thisLoan.Balance_to_be_repayed_from_now);
                                thisLoan.Current_Balance = thisLoan.Balance_to_be_repayed_from_now;
                                thisLoan.Balance_according_plan = thisLoan.Balance_to_be_repayed_from_now;
                                thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now;
                                ws_Original_Current_Balance = thisLoan.Current_Balance;

                                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt069>" + thisLoan.Current_Balance.ToString();
                            }
                            else
                            {
                                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Instalment_on_loan * thisLoan.Number_of_repayments;

                                thisLoan.Balance_to_be_repayed_from_now = Math.Truncate(thisLoan.Balance_to_be_repayed_from_now);
                                thisLoan.Current_Balance = thisLoan.Balance_to_be_repayed_from_now;
                                thisLoan.Balance_according_plan = thisLoan.Balance_to_be_repayed_from_now;
                                thisLoan.Disburse_balance = thisLoan.Balance_to_be_repayed_from_now;
                                ws_Original_Current_Balance = thisLoan.Current_Balance;
                                // On this path the arrangement fee is taken from the disbursed
                                // amount instead of added to the balance.
                                thisLoan.Disburse_balance = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;
                                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt069>" + thisLoan.Current_Balance.ToString();
                            }

                        }
                    }
                }
            }
            else
            {

                //--------------------------------------------------------------
                // Future changes: Suspension of repayment, instalment = 0 and
                // number of exempt from repayment <> 0
                //--------------------------------------------------------------

                if (thisLoan.Number_of_exempt_from_repayment > 0)
                {
                    long hold_to_be_instalment;
                    // The held instalment resumes after the holiday; the instalment is set to 0 so
                    // no repayment is taken until then.
                    hold_to_be_instalment = (long)thisLoan.Instalment_on_loan;
                    thisLoan.Instalment_on_loan = 0.0;    //  Do not change this
                    // Holiday length in 360-scale days from disbursement, e.g. 3 periods of 30
                    // days add 90.
                    long dateField = thisLoan.Number_of_days_between_Instalments * thisLoan.Number_of_exempt_from_repayment;

                    DateTime dateField2X;
                    int dateFieldX;
                    dateField2X = System.DateTime.Parse(thisLoan.date_for_disbursement.Substring(0, 2).ToString() +
                                                    thisLoan.currentDateSeparator +
                                                    thisLoan.date_for_disbursement.Substring(2, 2).ToString() +
                                                    thisLoan.currentDateSeparator +
                                                    thisLoan.date_for_disbursement.Substring(4, 4).ToString());

                    dateFieldX = dnr360(dateField2X);
                    dateFieldX = dateFieldX + (int)dateField;
                    dateField2X = dat360(dateFieldX);

                    string dateFieldXX;
                    string hold_dateFieldPart;



                    dateFieldXX = "0" + dateField2X.Day.ToString();
                    // The observation date is the culture's short date without separators, which
                    // reads as ddMMyyyy only where that pattern is day, month and four-digit year.
                    dateFieldXX = dateField2X.ToShortDateString();
                    hold_dateFieldPart = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
                    thisLoan.Future_change_obsDate = dateFieldXX.Replace(hold_dateFieldPart, "");
                    // One change, applied when the observation day is reached.
                    thisLoan.Future_change_number_of_instalment_changes = "1";


                    if (hold_to_be_instalment > 0)
                    {
                        thisLoan.Future_change_new_instalment = hold_to_be_instalment;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt083>" + thisLoan.Number_of_exempt_from_repayment.ToString() + ">txt084>";
                    }
                    else
                    {

                        if (thisLoan.Number_of_repayments > 0)
                        {
                            // With no instalment to resume, the new one spreads the balance over
                            // the repayments left after the holiday, truncated and raised by one,
                            // e.g. 60000 over 24 minus 4 gives 3001.
                            thisLoan.Future_change_new_instalment = thisLoan.Balance_to_be_repayed_from_now / (thisLoan.Number_of_repayments - thisLoan.Number_of_exempt_from_repayment);
                            thisLoan.Future_change_new_instalment = (int)thisLoan.Future_change_new_instalment + 1;
                            thisLoan.Future_change_instalment_change_amount = (int)thisLoan.Future_change_new_instalment;

                        }
                        else
                        {
                            // With no number of repayments, 600 periods less the holiday are
                            // assumed.
                            thisLoan.Future_change_new_instalment = thisLoan.Balance_to_be_repayed_from_now / (600 - thisLoan.Number_of_exempt_from_repayment);

                        }
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt083>" + thisLoan.Number_of_exempt_from_repayment.ToString() + ">txt084>";
                    }

                }

            }

        }

        //  Round_up_Interest_at_kapitalization
        //
        //  FEATURE : rounding up to whole value or to the closest 5, 10, 25, 50 or 100
        //  =======   according to RoundOff_at_Capitalization
        public void Round_up_Interest_at_kapitalization()
        {
            // Rounds ws_interest up to the step in RoundOff_at_Capitalization and leaves the
            // result in ws_r. It reads the cents from the text after the comma and the last one or
            // two digits of the whole part, so it relies on the culture writing decimals with a
            // comma, and the result is parsed back the same way. Examples for 123,45: step 1 gives
            // 124, 5 gives 125, 10 gives 130, 25 gives 125, 50 gives 150, 100 gives 200; any other
            // step keeps 123,45.
            long wIntInt = (long)ws_interest;
            ws_r = wIntInt + 1;
            long wDouDou2 = 0;
            long wDouDou5 = 0;
            long wDouDou25 = 0;
            string bal;
            // The appended "00,00", or ",00" for a whole amount, makes sure a second part exists to
            // read two cent digits from. Example: 123,456 becomes "123,45600,00", which gives whole
            // part "123" and cents 45.
            bal = ws_interest.ToString() + (ws_interest.ToString().Contains(",") ? "00,00" : ",00");
            string[] bal2 = bal.Split(',');
            if (bal2[1].CompareTo(null) == 0)
            {
                wDouDou2 = 0;
            }
            else
            {
                wDouDou2 = Int32.Parse(bal2[1].Substring(0, 2));
            }
            wIntInt = (long)ws_interest;
            int wStrLen = bal2[0].Length;
            wDouDou5 = Int32.Parse(bal2[0].Substring(wStrLen - 1, 1));
            // whole number
            if (thisLoan.RoundOff_at_Capitalization == 1.0)
            {
                if (wDouDou2 > 0)
                {
                    wIntInt = wIntInt + 1;
                    wDouDou2 = 0;
                }
            }
            // closes 5
            if (thisLoan.RoundOff_at_Capitalization == 5.0)
            {
                // A value already on a multiple of 5 with no cents stays; otherwise it goes up to
                // the next multiple, e.g. 125,01 becomes 130.
                if (wDouDou5 != 0 && wDouDou5 != 5 ||
                    wDouDou2 != 0
                    )
                {
                    if (wDouDou5 < 5)
                    {
                        wIntInt = wIntInt + 5 - wDouDou5;
                        wDouDou2 = 0;
                    }
                    else
                    {
                        wIntInt = wIntInt + 10 - wDouDou5;
                        wDouDou2 = 0;
                    }
                }
            }

            // closes 10
            if (thisLoan.RoundOff_at_Capitalization == 10.0)
            {
                if (wDouDou5 != 0 ||
                    wDouDou2 != 0
                    )
                {
                    wIntInt = wIntInt + 10 - wDouDou5;
                    wDouDou2 = 0;
                }
            }
            // closes 25

            if (thisLoan.RoundOff_at_Capitalization == 25.0)
            {
                // Whole parts up to 10 use the value itself as the last two digits, as the text
                // may have only one digit; e.g. 7,20 with step 25 becomes 25.
                if (wIntInt > 10)
                {
                    wDouDou25 = Int32.Parse(bal2[0].Substring(wStrLen - 2, 2));
                }
                else
                {
                    wDouDou25 = wIntInt;
                }
                if (wDouDou25 != 0 &&
                    wDouDou25 != 25 &&
                    wDouDou25 != 50 &&
                    wDouDou25 != 75 ||
                    wDouDou2 != 0
                    )
                {
                    if (wDouDou25 < 25)
                    {
                        wIntInt = wIntInt + 25 - wDouDou25;
                        wDouDou2 = 0;
                    }
                    else
                    if (wDouDou25 < 50)
                    {
                        wIntInt = wIntInt + 50 - wDouDou25;
                        wDouDou2 = 0;
                    }
                    else
                    if (wDouDou25 < 75)
                    {
                        wIntInt = wIntInt + 75 - wDouDou25;
                        wDouDou2 = 0;
                    }
                    else
                    if (wDouDou25 < 100)
                    {
                        wIntInt = wIntInt + 100 - wDouDou25;
                        wDouDou2 = 0;
                    }
                }
            }

            // Closes 50
            if (thisLoan.RoundOff_at_Capitalization == 50.0)
            {
                if (wIntInt > 10)
                {
                    wDouDou25 = Int32.Parse(bal2[0].Substring(wStrLen - 2, 2));
                }
                else
                {
                    wDouDou25 = wIntInt;
                }
                if (wDouDou25 != 0)
                {
                    if (wDouDou25 != 50 ||
                        wDouDou2 != 0
                        )
                    {
                        if (wDouDou25 < 50)
                        {
                            wIntInt = wIntInt + 50 - wDouDou25;
                            wDouDou2 = 0;
                        }
                        else
                        if (wDouDou25 < 100)
                        {
                            wIntInt = wIntInt + 100 - wDouDou25;
                            wDouDou2 = 0;
                        }
                    }
                }

            }
            // Closes 100
            if (thisLoan.RoundOff_at_Capitalization == 100.0)
            {
                if (wIntInt > 10)
                {
                    wDouDou25 = Int32.Parse(bal2[0].Substring(wStrLen - 2, 2));
                }
                else
                {
                    wDouDou25 = wIntInt;
                }
                if (wDouDou25 != 0 ||
                    wDouDou2 != 0
                    )
                {
                    wIntInt = wIntInt + 100 - wDouDou25;
                    wDouDou2 = 0;
                }
            }


            // The result is rebuilt as whole part, comma and two cent digits, and parsed back.
            string ws = wIntInt.ToString() + "," + wDouDou2.ToString("00");
            ws_r = Double.Parse(ws);
        }






        //----------------------------------------------------------------------------------------
        //
        //  Write_Output_Result
        //                 -------
        //                 Put results into the output structure
        //
        public void Write_Output_Result()
        {
            // Placeholder values are cleared and the coded messages in CalculationComments are
            // replaced by the text transposeComments returns, before the totals are copied out.
            ClearUp_Before_Write_Output_Result();

            CalculationCommentsTranspose rq = new CalculationCommentsTranspose();
            String out_CalculationComments = rq.transposeComments(thisLoan.CalculationComments);
            thisLoan.CalculationComments = out_CalculationComments;


            thisLoan.out_Year_Sum_Interest = ws_Year_Sum_Interest;
            thisLoan.out_Year_Sum_Fee = ws_Year_Sum_Fee;
            thisLoan.out_Year_Sum_To_Be_Payed = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_Instalment = ws_Year_Sum_Instalment;
            thisLoan.out_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_To_Be_Payed = ws_Year_Sum_To_Be_Payed;

        }

        /// <summary>
        /// These exact values in the three fields are replaced by 0.0 so they do not reach the
        /// output; the first is the same number Find_Any_Repayment_changes refuses as a new
        /// instalment.
        /// </summary>
        private void ClearUp_Before_Write_Output_Result()
        {
            if (thisLoan.Future_change_new_interest_rate == 999999999.0) thisLoan.Future_change_new_interest_rate = 0.0;
            if (thisLoan.new_nominal_interest_rate_for_existing_loan == 999.999) thisLoan.new_nominal_interest_rate_for_existing_loan = 0.0;
            if (thisLoan.recalculated_instalment_on_existing_loan == 9999999999) thisLoan.recalculated_instalment_on_existing_loan = 0.0;
        }




        //----------------------------------------------------------------------------------------
        //
        //  convert date to whole number, day count scale 360
        //  =================================================
        //
        public int dnr360(DateTime ddmmyyyy)
        {
            // Day number on a 30/360 scale counted from 1964: (year minus 1964) times 360, plus
            // (month minus 1) times 30, plus the day, with day 31 counted as 30. Example: 15 March
            // 2024 gives 21600 plus 60 plus 15, which is 21675. February keeps its real last day,
            // so 28 February to 1 March 2023 is 3 days apart, and callers add back the days
            // fixStringDate reports.
            int ws_day;
            int ws_month;
            int ws_year_start = 1964;
            int ws_year_days = 360;
            int ws_month_start = 1;
            int ws_month_days = 31;
            int ws_day_days = 30;

            ws_day = ddmmyyyy.Day;
            ws_month = ddmmyyyy.Month;
            int ws_year = ddmmyyyy.Year;
            if (ws_day == ws_month_days)
            {
                ws_day = ws_day_days;
            }

            return (((ws_year - ws_year_start) * ws_year_days) + ((ws_month - ws_month_start) * ws_day_days) + ws_day);
        }


        //----------------------------------------------------------------------------------------
        //
        //   dat360: Converts a day number on the 360 day scale to a DateTime value
        //
        //   Day 29 and 30 of February do not exist in the calendar, such dates are
        //   moved back to the last day of February.

        public DateTime dat360(int dnr360)
        {
            // Inverse of dnr360: the year is the number divided by 360 plus 1964, the month is the
            // remainder divided by 30 plus one, and the day is what is left over. A zero remainder
            // means 30 December of the year before, and a zero day means the 30th of the month
            // before. Example: 21675 gives 60 with remainder 75, so 15 March 2024; 21960 gives 30
            // December 2024. The date is parsed with the culture separator in day-month-year
            // order.
            int ws_day;
            int ws_month;
            int ws_year;
            int ws_year_start = 1963;
            int ws_year_start_next = 1964;
            int ws_month_last = 12;
            int ws_day_days = 30;
            int ws_year_days = 360;
            int ws_month_add = 1;
            string wDate;
            int count_date_trials;
            dt_NullDate = new System.DateTime();
            DateTime wDate2 = new DateTime();

            int ws_monthCount = 0;
            decimal wDecimal;
            decimal decimalYearRemainder;
            decimal decimalDayRemainder;

            ws_year = dnr360 / ws_year_days;   //  division, result = integer
            wDecimal = ws_year_days;
            decimalYearRemainder = decimal.Remainder(dnr360, wDecimal);  //  remainder within the year

            if (decimalYearRemainder == 0)
            {
                ws_year = ws_year_start + ws_year;
                ws_day = ws_day_days;
                ws_month = ws_month_last;
            }
            else
            {
                ws_year = ws_year_start_next + ws_year;
                decimalDayRemainder = decimal.Remainder(decimalYearRemainder, ws_day_days);
                ws_monthCount = (int)decimalYearRemainder / ws_day_days;

                if (decimalDayRemainder == 0)
                {
                    ws_day = ws_day_days;
                    ws_month = ws_monthCount;
                }
                else
                {
                    ws_day = (int)decimalDayRemainder;
                    ws_month = ws_monthCount + ws_month_add;
                }
            }

            string wSeparator = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string strDay = "00" + ws_day.ToString();
            string wDay;
            if (ws_day < 10)
            {
                wDay = strDay.Substring(1, 2).ToString();
            }
            else
            {
                wDay = ws_day.ToString();
            }
            string strMonth = "00" + ws_month.ToString();
            string wMonthWord = "00";
            if (ws_month < 10)
            {
                wMonthWord = strMonth.Substring(1, 2).ToString();
            }
            else
            {
                wMonthWord = ws_month.ToString();
            }

            // Parse !
            wDate = wDay.ToString() + wSeparator + wMonthWord.ToString() + wSeparator + ws_year.ToString();
            count_date_trials = 0;
            string ws_DayZero = "";

            // Up to four tries move a February day back one at a time; any other invalid date
            // appends a coded message and returns dt_NullDate.
            while (count_date_trials < 4)
            {
                try
                {
                    wDate2 = DateTime.Parse(wDate);
                    count_date_trials = 4;
                }
                catch
                {
                    if (wMonthWord.ToUpper().CompareTo("02") == 0)
                    {
                        if (wDay.ToUpper().CompareTo("31") == 0)
                        {
                            ws_DayZero = "30";
                        }
                        if (wDay.ToUpper().CompareTo("30") == 0)
                        {
                            ws_DayZero = "29";

                        }
                        if (wDay.ToUpper().CompareTo("29") == 0)
                        {
                            ws_DayZero = "28";

                        }
                        wDay = ws_DayZero;
                        wDate = wDay.ToString() + wSeparator + wMonthWord.ToString() + wSeparator + ws_year.ToString();
                        count_date_trials = count_date_trials + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt076>" + wDate.ToString();
                        wDate2 = dt_NullDate;
                        return (wDate2);
                    }
                }
            }
            return (wDate2);
        }





        //
        //----------------------------------------------------------------------------------------
        //
        //  Initialize_Repayment_Tables
        //                            Reset the year and instalment arrays
        //

        private void Initialize_Repayment_Tables()
        {
            // Clears the first 51 year entries, the first 600 instalment entries and both indexes.
            // The arrays must already exist, as the entry method creates them, and the one extra
            // slot in each keeps its initial value.
            int wCount = 0;

            for (wCount = 0; wCount < 51; wCount++)
            {
                thisLoan.Year_Repayment_Array[wCount] = " ";
                thisLoan.Year_Interest_Array[wCount] = 0.0;
                thisLoan.Year_Fee_Array[wCount] = 0;
                thisLoan.Year_Instalment_Array[wCount] = 0.0;
                thisLoan.Year_Balance_To_Be_Repayed_Array[wCount] = 0.0;
                thisLoan.Year_To_Be_Payed_Array[wCount] = 0.0;
            }
            wCount = 0;
            for (wCount = 0; wCount < 600; wCount++)
            {
                thisLoan.Instalment_Number_Array[wCount] = " ";
                thisLoan.Instalment_Date_Array[wCount] = " ";
                thisLoan.Instalment_Interest_Array[wCount] = 0.0;
                thisLoan.Instalment_Fee_Array[wCount] = 0;
                thisLoan.Instalment_Instalment_Array[wCount] = 0.0;
                thisLoan.Instalment_Balance_To_Be_Repayed_Array[wCount] = 0.0;
                thisLoan.Instalment_To_Be_Payed_Array[wCount] = 0.0;
                thisLoan.Instalment_Interest_Days_Array[wCount] = 0.0;
            }
            thisLoan.Year_Index = 0;
            thisLoan.Instalments_Index = 0;
        }


        /// <summary>
        /// Turns periods exempt from repayment into a future instalment change: the instalment
        /// moves into Future_change_instalment_change_amount and becomes 0. The observation date is
        /// the next due date plus the holiday on the 360 scale, e.g. day 21675 plus 3 periods of 30
        /// gives 21765, which is 15 June 2024. With no instalment given, the amount spreads
        /// Balance_according_plan over the instalments after the holiday, rounded.
        /// </summary>
        private void calculate_instalment_free_periods()
        {
            double instalment_amount;
            instalment_amount = 0;
            if (thisLoan.Instalment_on_loan > 0)
            {
                instalment_amount = thisLoan.Instalment_on_loan;
                thisLoan.Instalment_on_loan = 0;
            }

            int wDays;
            wDays = 0;
            string wDate = thisLoan.date_next_due_date.Substring(0, 2).ToString() +
                    thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(2, 2).ToString() +
                    thisLoan.currentDateSeparator +
                    thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date = System.DateTime.Parse(wDate);
            wDays = dnr360(dt_next_due_date);
            wDays = wDays + (thisLoan.Number_of_days_between_Instalments * thisLoan.Number_of_exempt_from_repayment);
            DateTime date_cal_ed;
            date_cal_ed = default(DateTime);
            date_cal_ed = dat360(wDays);
            // The loan's separator is removed from the short date text, which reads as ddMMyyyy
            // only where the culture's short date pattern is day, month, four-digit year.
            thisLoan.Future_change_obsDate = date_cal_ed.ToShortDateString();
            thisLoan.Future_change_obsDate = thisLoan.Future_change_obsDate.Replace(thisLoan.currentDateSeparator, "");
            thisLoan.Future_change_number_of_instalment_changes = "1";
            if (instalment_amount > 0)
            {
                thisLoan.Future_change_instalment_change_amount = instalment_amount;
            }
            else
            {
                thisLoan.Future_change_instalment_change_amount = thisLoan.Balance_according_plan / (thisLoan.Number_of_Instalments - thisLoan.Number_of_exempt_from_repayment);
                thisLoan.Future_change_instalment_change_amount = Math.Round(thisLoan.Future_change_instalment_change_amount, 0);
            }
        }

        /// <summary>
        /// The next action is whichever comes first: the end-of-month day or the next due day.
        /// </summary>
        public void Calculate_dayNumberNextAction()
        {
            // Calculate next action date number
            // ---------------------------------
            if (ws_dayNumberNextEndOfMonth < ws_dayNumberNextDueDate)
            {
                ws_dayNumberNextAction = ws_dayNumberNextEndOfMonth;
            }
            else
            {
                ws_dayNumberNextAction = ws_dayNumberNextDueDate;
            }
        }


        //----------------------------------------------------------------------------------------
        //
        //  convert between date and whole number, day count scale 365
        //


        public DateTime dat365(int dnr365)
        {
            // Calendar-day offset from 1 January 1964, so that date is day 0 here while dnr360
            // gives it day 1; each call also appends a text line to CalculationComments.
            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + " Entry dat365 to be created " + dnr365.ToString() + Environment.NewLine;
            DateTime forStartDate = new DateTime(1964, 1, 1, 0, 0, 0);
            DateTime dat365 = forStartDate.AddDays(dnr365);
            return (dat365);
        }

        public int dnr365(DateTime ddmmyyyy)
        {
            // Inverse of dat365: whole calendar days since 1 January 1964, e.g. 2 January 1964
            // gives 1.
            thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + " Entry dnr365 to be created " + ddmmyyyy.ToString() + Environment.NewLine;
            DateTime forStartDate = new DateTime(1964, 1, 1, 0, 0, 0);
            TimeSpan span = (ddmmyyyy - forStartDate);
            return (span.Days);
        }

        //  fixStringDate: moves days of February that do not exist back to the last day of February
        //
        public string fixStringDate(string s1)
        {
            // Expects a day, a one-character separator, a month, a separator and a four-digit
            // year, read at positions 0, 3 and 6. A date that parses comes back unchanged. An
            // impossible February day is moved back one day at a time, up to four tries, with
            // ws_daysToBeAdded recording the days dropped. Any other failure appends a coded
            // message and returns an empty string. The result uses the culture separator.
            string s11 = s1;
            ws_daysToBeAdded = 0;
            int xxx = Int32.Parse(s1.Substring(0, 2).ToString());
            int wMonth = Int32.Parse(s1.Substring(3, 2).ToString());
            int wYear = Int32.Parse(s1.Substring(6, 4).ToString());
            String wYearStart = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string strDay;
            if (xxx > 9)
            {
                strDay = "00" + xxx.ToString();
            }
            else
            {
                strDay = "000" + xxx.ToString();
            }
            string wDay = strDay.Substring(2, 2).ToString();
            string ws_DayZero = "";
            if (xxx < 10)
            {
                wDay = strDay.Substring(2, 2).ToString();
            }
            else
            {
                wDay = xxx.ToString();
            }
            String strMonth = "00" + wMonth.ToString();
            string wMonthWord = "00";
            if (wMonth < 10)
            {
                wMonthWord = strMonth.Substring(1, 2).ToString();
            }
            else
            {
                wMonthWord = wMonth.ToString();
            }
            int wCount_date_trials = 0;
            while (wCount_date_trials < 4)
            {
                try
                {
                    DateTime myDate = System.DateTime.Parse(s11);
                    wCount_date_trials = 4;
                }
                catch
                {

                    if (wMonthWord.ToUpper().CompareTo("02") == 0)
                    {
                        if (wDay.ToUpper().CompareTo("31") == 0)
                        {
                            ws_DayZero = "30";
                        }
                        if (wDay.ToUpper().CompareTo("30") == 0)
                        {
                            ws_DayZero = "29";
                            ws_daysToBeAdded = 1;
                        }

                        if (wDay.ToUpper().CompareTo("29") == 0)
                        {
                            ws_DayZero = "28";
                            ws_daysToBeAdded = 2;
                        }
                        wDay = ws_DayZero;
                        s11 = wDay.ToString() + wYearStart + wMonthWord.ToString() + wYearStart + wYear.ToString();
                        wCount_date_trials++;
                    }
                    else
                    {
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt076>" + s11.ToString();
                        s11 = "";
                        return (s11);
                    }
                }
            }
            return (s11);
        }

        //  writeToLog();
        private void writeToLog(string loggingMethod, string loggingText)
        {
            // Any exception from Log.applogg is caught and ignored, so logging cannot stop the
            // calculation.
            try
            {
                Log.applogg(4, programName, "writeToLog()", loggingText.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces day 31 by 30 in a day, separator, month, separator, year string, keeping month
        /// and year, e.g. 31.01.2024 becomes 30.01.2024 with a dot separator; other days come back
        /// unchanged. If the string cannot be read, the error message is appended to
        /// CalculationComments and the input is returned.
        /// </summary>
        private string verifyFirstDueDate(string firstDueDate)
        {
            string firstPaymentRevised = "";
            try
            {
                firstPaymentRevised = firstDueDate;
                int ws_day = Int32.Parse(firstDueDate.Substring(0, 2).ToString());
                int ws_month = Int32.Parse(firstDueDate.Substring(3, 2).ToString());
                int ws_year_start = Int32.Parse(firstDueDate.Substring(6, 4).ToString());

                if (ws_day == 31)
                {
                    string strDay;
                    if (ws_day > 9)
                    {
                        strDay = "00" + ws_day.ToString();
                    }
                    else
                    {
                        strDay = "000" + ws_day.ToString();
                    }
                    string wDay = strDay.Substring(2, 2).ToString();
                    if (ws_day < 10)
                    {
                        wDay = strDay.Substring(2, 2).ToString();
                    }
                    else
                    {
                        wDay = ws_day.ToString();
                    }
                    String strMonth = "00" + ws_month.ToString();
                    string wMonthWord = "00";
                    if (ws_month < 10)
                    {
                        wMonthWord = strMonth.Substring(1, 2).ToString();
                    }
                    else
                    {
                        wMonthWord = ws_month.ToString();
                    }
                    wDay = "30";
                    firstPaymentRevised = wDay.ToString() + thisLoan.currentDateSeparator + wMonthWord.ToString() + thisLoan.currentDateSeparator + ws_year_start.ToString();


                    return (firstPaymentRevised);


                }
                return (firstPaymentRevised);
            }
            catch (Exception x)
            {
                thisLoan.CalculationComments = thisLoan.CalculationComments + firstPaymentRevised + " " + x.Message.ToString();
                return (firstPaymentRevised);
            }



        }



    }
}
