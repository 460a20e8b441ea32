/*
 * Produces the repayment plan of an annuity loan whose interest is charged in advance and
 * estimates its annual internal rate of return, writing every table and total into the caller's
 * Loan. The entry method picks the day-count rule, allocates the instalment and year tables, and
 * lets Finnts solve a missing loan amount or instalment by rerunning the plan. It then runs
 * Calculate_Repayment_Plan, which steps through a 360-day calendar from month end to due date,
 * capitalising interest and closing years on the way. All methods share state through instance
 * fields and thisLoan, so setup must run before each plan pass. Failures set thisLoan.Status and
 * add keys to CalculationComments.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Globalization;

namespace TallaTia
{
    /// <summary>
    /// Holds the working state of one calculation in fields shared by all methods. The
    /// ws_dayNumber* fields are positions in the dnr360 numbering (360 days a year, 30 a month).
    /// The ws_sum_*, *_to_* and *_previous_* fields are running interest and fee totals whose
    /// differences give the amounts per due date or capitalisation. thisLoan carries the inputs,
    /// the result tables and the status. The Initialize_* methods reset only part of this state, so
    /// any code that reruns the plan calls one of them first.
    /// </summary>
    class Annuity_advance_interest_Loan
    {
        /// <summary>
        /// Passed to Log.applogg so log lines from this class carry its name.
        /// </summary>
        readonly string programName = "Annuity_advance_interest_Loan";
        /// <summary>
        /// Per-year running totals, added to as rows are written and copied to the out_Year_Sum_*
        /// fields by Write_Output_Result. Before that, Calculate_Years_Sums recomputes
        /// ws_Year_Sum_Interest and ws_Year_Sum_To_Be_Payed from the year table.
        /// </summary>
        public  double ws_Year_Sum_Interest;
        public  int    ws_Year_Sum_Fee;
        public  double ws_Year_Sum_Instalment;
        public  double ws_Year_Sum_Balance_To_Be_Repayed;
        public  double ws_Year_Sum_To_Be_Payed;
        /// <summary>
        /// Per-instalment running totals. Generate_Instalment_sum_table recomputes them from the
        /// instalment table. Calculate_Last_Instalment moves any gap between the principal total
        /// and the opening balance from the interest total into the principal total.
        /// </summary>
        public  double ws_Instalment_Sum_Interest;
        public  int    ws_Instalment_Sum_Fee;
        public  double ws_Instalment_Sum_Instalment;
        public  double ws_Instalment_Sum_Balance_To_Be_Repayed;
        public  double ws_Instalment_Sum_To_Be_Payed;
        /// <summary>
        /// Cash flows for the Newton iteration, rebuilt on every Calculate_Internal_Rate_Of_return
        /// call. Slot k is discounted by k+1 periods, so leading zeros written by
        /// Put_Into_IRR_Table push every later payment further into the future.
        /// </summary>
        public  double[] Instalments_To_Be_Payed;
        public  int        Switch_First_Year          =  0;
        /// <summary>
        /// Result of Check_if_Arrears. 0 means no arrears or a new loan. 1 means arrears of at most
        /// one instalment; interest on them is accrued and the plan goes on. 2 means larger
        /// arrears; the caller then sets Status 4 and skips the plan, and Calculate_Zero skips the
        /// return.
        /// </summary>
        public  int        Switch_Arrears             =  0;
        /// <summary>
        /// When true, every pass of the plan loop calls Calculate_Administration_Fee, which marks
        /// the result with Status 1. Within this class the flag is only read, so its value comes
        /// from outside.
        /// </summary>
        public bool Switch_Administration_Fee_to_Be_Added;
        /// <summary>
        /// Raised once the remaining balance plus pending interest and fees fits within the closing
        /// instalment. It ends the plan loop and makes do_capitalization count interest days up to
        /// the due date. It also keeps that capitalisation's fee out of the year fee table.
        /// </summary>
        bool   Switch_Last_Instalment    = false;
        /// <summary>
        /// Raised when a deducted instalment left a negative balance. Calculate_Next_DueDate then
        /// capitalises at once, records the balance as it is, and clears the flag.
        /// </summary>
        bool   Switch_Loan_in_Credit     = false;
        bool   Switch_H                  = false;
        /// <summary>
        /// True while Finnts runs its trial plans. Check_Instalment_Changes and
        /// Find_Any_Repayment_changes add their change notes only while it is false, so repeated
        /// trial runs add no notes; the entry method clears it before the final run.
        /// </summary>
        bool   Switch_In_Finnts          = false;
        public  DateTime   dt_next_due_date;
        public  DateTime   dt_end_of_year_date;
        public  DateTime   dt_Future_change_new_interest_rate_from_date;
        /// <summary>
        /// Default DateTime that dat360 returns when it cannot form a valid date.
        /// </summary>
        public  DateTime   dt_NullDate;
        public  DateTime   dt_Next_Interest_Date;
        public  DateTime   dt_Old_Interest_Date;
        public  DateTime   dt_InstalmentChange;
        public  DateTime   dt_New_Interest_Rate_on_Running_Loan;
        public  DateTime   dt_PreviousInterestCalculation;
        public  DateTime   dt_NextInterestCalculation;
        public  DateTime   dt_date_today;
        public  double ws_calulated_Interest;
        public  double ws_current_Interest_Rate;
        public  double ws_Balance_minus_instalment;
        public  double ws_rest_Balance;
        /// <summary>
        /// Set by FixStringDate to the number of days it cut from a day-30 February date so it
        /// would parse: 1 to reach the 29th, 2 to reach the 28th. Callers add it to the dnr360
        /// result so the day number still lands on day 30 of the month.
        /// </summary>
        public  int    daysToBeAdded   = 0;        
        int    ws_tuning_instalments           = 0;
        /// <summary>
        /// Largest rise from the first to the second return estimate in Calculate_Zero that still
        /// keeps the first. With 0.1, estimates 5.00 and 5.08 give 5.00, while 5.00 and 5.20 lead
        /// on to a third estimate.
        /// </summary>
        private double max_irr_diff            = 0.1;
        /// <summary>
        /// Current_Balance as given on entry, or as solved by calculate_Loan_Amount. It is written
        /// back to thisLoan once the final plan has run.
        /// </summary>
        double ws_startBalance                 = 0;
        /// <summary>
        /// Instalment-change count as given on entry. It is restored into
        /// Future_change_number_of_instalment_changes at the end because the solvers and
        /// calculate_instalment_free_periods rewrite that input.
        /// </summary>
        int    ws_start_number_of_istalment_changes = 0;
        /// <summary>
        /// Row index of the last row written by Calculate_Next_DueDate. Calculate_Zero uses it to
        /// choose a method: the closed-form formula for one row, a single start point for two or
        /// three rows, and the three-point estimate for four or more.
        /// </summary>
        int    Instalment_number               = 0;
        /// <summary>
        /// Calendar year of the year-table row being filled; set by Find_First_End_of_Year and
        /// advanced by Process_End_of_Year.
        /// </summary>
        int    current_Year                    = 0;
        int    next_yyyy                       = 0;
        /// <summary>
        /// Output of the two rounding methods, which read ws_interest as their input. Callers copy
        /// ws_r back into whatever field they wanted rounded.
        /// </summary>
        double ws_r                         = 0.0;
        /// <summary>
        /// Scratch value. It holds the interest of the latest step, and any amount is loaded into
        /// it before it is handed to a rounding method.
        /// </summary>
        double ws_interest                  = 0.0;
        double ws_fee                       = 0.0;
        /// <summary>
        /// Cumulative fee total at the previous due date and at the previous capitalisation. The
        /// fee for a due date or a capitalisation is ws_sum_fee minus the matching field.
        /// </summary>
        double ws_fee_previous_DueDate      = 0.0;
        double ws_fee_previous_Capitaliztion = 0.0;
        double ws_fee_to_capitalization     = 0.0;
        /// <summary>
        /// Instalment amount used by the plan. It starts as Instalment_on_loan and is changed by
        /// instalment changes, by a recalculated instalment on a running loan, and at the end by
        /// the remaining balance.
        /// </summary>
        double ws_instalment                = 0.0;
        /// <summary>
        /// Opening balance used by the closing test at the end of Calculate_zero_Instalment.
        /// </summary>
        double ws_balance                   = 0.0;
        /// <summary>
        /// Balance written into the current instalment row.
        /// </summary>
        double ws_help_balance              = 0.0;
        double ws_sum_fee_capitalized       = 0.0;
        /// <summary>
        /// ws_interest_to_DueDate is the interest billed at the current due date, and
        /// ws_interest_to_capitalization the interest accrued since the last capitalisation. The
        /// *_previous_* fields keep ws_sum_interest as it stood at the last due date and the last
        /// capitalisation, so period amounts are differences of cumulative totals.
        /// </summary>
        double ws_interest_to_DueDate       = 0.0;
        double ws_interest_to_capitalization = 0.0;
        double ws_interest_previous_DueDate = 0.0;
        double ws_interest_previous_capitalization = 0.0;
        double ws_fee_to_DueDate            = 0.0;
        double ws_interest_accrued          = 0.0;
        double ws_fee_accrued               = 0.0;
        double ws_sum_interest              = 0.0;
        double ws_sum_fee                   = 0.0;
        /// <summary>
        /// Set to minus the instalment fee for existing loans and cleared after the first row. It
        /// offsets one fee in the first row's fee figure and adds it back to that row's repayment.
        /// </summary>
        double ws_first_fee                 = 0.0;
        double ws_term_repayment            = 0.0;
        /// <summary>
        /// Final-instalment test: the last instalment is due once closing_Balance (balance plus
        /// interest and fees still to be capitalised) is no more than closing_Instalment.
        /// closing_Instalment is the instalment plus Percent_Last_Instalment percent of it, so with
        /// 5 000 and 10 percent any balance up to 5 500 is paid off in one last instalment.
        /// </summary>
        double closing_Instalment           = 0.0;
        double closing_Balance              = 0.0;
        int    ws_number_of_instalment_changes = 0;
        /// <summary>
        /// Extra interest from grossing up accrued interest for payment in advance;
        /// do_capitalization and Calculate_Advance_Interest_for_Due compute it.
        /// </summary>
        double ws_interst_in_advance        = 0.0;
        string ws_Next_Due_Date;
        private string ws_Start_Status_if_loan_is_running = "";
        /// <summary>
        /// Event days in the dnr360 numbering. For the change-date fields, 0 means no change is
        /// pending.
        /// </summary>
        int    ws_dayNumberNewInterestRateFrom = 0;
        int    ws_dayNumberNextEndOfMonth   = 0;
        int    ws_dayNumberInstalmentChange = 0;
        int    ws_dayNumberNextAdmFee       = 0;
        int    ws_dayNumberDisbursment      = 0;
        int    ws_dayNumberPreviousCapitalization = 0;
        int    ws_dayNumberNextCapitalization = 0;
        int    ws_dayNumberNextCapDay       = 0;
        int    ws_dayNumberEndOfYear        = 0;
        int    ws_dayNumberNextAction       = 0;
        int    ws_dayNumberNextDueDate      = 0;
        int    ws_dayNumberPreviousDueDate  = 0;
        int    ws_dayNumberNextInterestCalculation = 0;
        int    ws_dayNumberPreviousInterestCalculation = 0;
        int    ws_dayNumberNewInterestRateOnRunningLoan = 0;
        /// <summary>
        /// Days counted for the latest interest amount. The continental method uses the difference
        /// of 360-day numbers; the other methods count actual calendar days between the dates
        /// dat360 rebuilds.
        /// </summary>
        int    ws_numberOfInterestDays      = 0;
        int    ws_dayNumberToday            = 0;
        int    ws_dayNumberFutureChangeObsDate = 0;
        int    ws_dayNumberFirstCapitalizationDate = 0;
        double ws_original_Instalment_on_loan = 0;
        int    number_of_tuning_periods   = 0;
        int    Total_Number_of_Periods    = 0;
        double Balance_previous_duedate   = 0;
        int    changes                    = 0;
        /// <summary>
        /// Day-count flags set from InterestRateMethode. kontinental_method 1 counts interest days
        /// as 360-day differences. english_method 2 counts actual days and sets Below_fraction_line
        /// to 100 times the days of each new year. For the remaining accepted names both flags stay
        /// 0, and actual days are used with Below_fraction_line unchanged.
        /// </summary>
        int    kontinental_method         = 0;
        int    english_method             = 0;
        /// <summary>
        /// Length of one capitalisation period in 360-day days: 360, 180, 90 or 30 for 1, 2, 4 or
        /// 12 capitalisations a year. When capitalising at due dates it is the instalment period,
        /// and 0 when there is no capitalisation.
        /// </summary>
        int    ws_Number_of_Capitalization_Days = 0;
        /// <summary>
        /// Instalment given to calculate_Loan_Amount. It is put back before each rerun and at the
        /// end, because a plan run can change Instalment_on_loan.
        /// </summary>
        double initial_Instalment         = 0;
        /// <summary>
        /// Current_Balance above Balance_according_plan, found by Check_if_Arrears; it is added to
        /// the current year's total to pay for existing loans.
        /// </summary>
        double arrears_amount             = 0;
        /// <summary>
        /// Replaced by the caller's Loan on entry, so all results are written into the caller's
        /// object.
        /// </summary>
        private Loan thisLoan = new Loan();

        //*********************************
        public  void Calculate_Annuity_Advance_Interest_Loan(Loan inputLoan)
        {
            // Runs the whole calculation for one loan. It validates the day-count method,
            // allocates the tables, runs any solver, checks arrears, runs setup and the plan,
            // estimates the return, restores changed inputs, builds the sum tables and writes the
            // outputs. Any exception is caught at the end. In that case it is logged, and
            // Write_Output_Result is not reached.
            try
            {
                // thisLoan is the caller's object itself, so every table and field written below
                // is visible to the caller even when an exception stops the run halfway.
                thisLoan                = inputLoan;
                ws_current_Interest_Rate= thisLoan.nominal_interest;
                ws_Start_Status_if_loan_is_running = thisLoan.Status_if_loan_is_running;
                ws_Balance_minus_instalment        = thisLoan.Balance_to_be_repayed_from_now;
                // Date inputs are eight-character strings read as two digits, two digits and a
                // four-digit year. They are rejoined with currentDateSeparator so DateTime.Parse
                // reads them in the current culture's field order. A shorter string throws here,
                // and the catch at the end ends the run.
                string dato                        = (thisLoan.date_today.Substring(0, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_today.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_today.Substring(4, 4).ToString());
                dt_date_today                      = System.DateTime.Parse(dato);
                // Today's 360-day number is the reference point for the arrears check, for
                // dropping change dates that are already past, and for the return extrapolation in
                // Calculate_Zero.
                ws_dayNumberToday                  = dnr360(dt_date_today);

                // The method name is compared upper-cased, so any casing of the listed names is
                // accepted. Any other text stops the calculation with Status 9 and a zero return,
                // and only the output step still runs.
                if (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") == 0)
                {
                    kontinental_method = 1;   // + odd days
                }
                else if (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") == 0 || 
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") == 0 || 
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") == 0)
                {
                    english_method = 2;   // + odd days - 360 + 365
                }
                else if (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") == 0 || 
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("EUROPEISK") == 0 ||
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("NORWEGIAN BANK") == 0 || 
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") == 0 || 
                    thisLoan.InterestRateMethode.ToUpper().CompareTo("ACT") == 0)
                {
                    // + odd days - 365
                }
                else
                {
                    thisLoan.Status = 9; //InterestRateMethode "Socalled Seriøsitets test"
                    thisLoan.CalculationComments = thisLoan.CalculationComments                       + System.Environment.NewLine + (">txt050>"); // InterestRateMethode "Socalled Seriøsitets test"  
                    thisLoan.internal_rate_of_return                                                  = 0.0;
                }


                // Tables are sized for 601 instalment rows and 52 year rows. The plan loop stops
                // at instalment index 597 or year index 50, below these sizes.
                thisLoan.Instalments_Index                                     = 0;
                thisLoan.Instalment_Number_Array                               = new string[601];
                thisLoan.Instalment_Date_Array                                 = new string[601];
                thisLoan.Instalment_Interest_Array                             = new double[601];
                thisLoan.Instalment_Fee_Array                                  = new int[601];
                thisLoan.Instalment_Instalment_Array                           = new double[601];
                thisLoan.Instalment_Balance_To_Be_Repayed_Array                = new double[601];
                thisLoan.Instalment_To_Be_Payed_Array                          = new double[601];
                thisLoan.Instalment_Interest_Days_Array                        = new double[601];
                thisLoan.Year_Index                                            = 0;
                thisLoan.Year_Repayment_Array                                  = new string[52];
                thisLoan.Year_Interest_Array                                   = new double[52];
                thisLoan.Year_Fee_Array                                        = new int[52];
                thisLoan.Year_Instalment_Array                                 = new double[52];
                thisLoan.Year_Balance_To_Be_Repayed_Array                      = new double[52];
                thisLoan.Year_To_Be_Payed_Array                                = new double[52];
                // Clears the tables and sets both indexes to 0 before any solver or plan writes
                // into them.
                Initialize_Repayment_Tables();
                string current_date                                            = (thisLoan.date_next_due_date.Substring(0,2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(4, 4).ToString());

                // At this point Status 9 can only come from an unknown interest method. In that
                // case everything but the output step is skipped.
                if (thisLoan.Status != 9)
                {
                    dt_next_due_date                                           = System.DateTime.Parse(current_date);
                    ws_Next_Due_Date                                          = (string)thisLoan.date_next_due_date;
                    ws_original_Instalment_on_loan                            = thisLoan.Instalment_on_loan;
                    // A new loan accrues interest from disbursement, so the interest-calculated-to
                    // date is cleared. An existing loan continues from that date, and a missing or
                    // short value falls back to today with a note in the comments.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                    {
                        thisLoan.date_interest_calculated_to                   = "";
                    }
                    else
                    {
                        try
                        {
                            current_date                                       = (thisLoan.date_interest_calculated_to.Substring(0,2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_interest_calculated_to.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_interest_calculated_to.Substring(4, 4).ToString());
                        }
                        catch
                        {
                            current_date                                       = (thisLoan.date_today.Substring(0,2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_today.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_today.Substring(4, 4).ToString());
                            thisLoan.CalculationComments                       = thisLoan.CalculationComments + System.Environment.NewLine + (">txt051>");
                            thisLoan.date_interest_calculated_to               = (string)thisLoan.date_today;
                        }
                    }
                    dt_Old_Interest_Date                                       = System.DateTime.Parse(current_date);
                    ws_startBalance                                            = thisLoan.Current_Balance;

                    if (thisLoan.Status != 9)
                    {
                        try
                        {
                            // The change count is numeric. Letter values such as F, G or X, which
                            // Check_Instalment_Changes treats specially, fail to parse and count
                            // as 0.
                            ws_start_number_of_istalment_changes                               = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes);
                        }
                        catch
                        {
                            ws_start_number_of_istalment_changes                               = 0;
                        }
                        // At most one solver runs, and the first matching branch wins. The
                        // branches are: instalment 0 with a fixed change amount; a zero balance,
                        // or one equal to the arrangement fee, which solves the loan amount;
                        // repayment-free periods; instalment 0 with a percent change; instalment 0
                        // with no change; and a running loan asking for a new instalment. A loan
                        // with both a balance and an instalment matches none of them and is
                        // planned as given.
                        if (thisLoan.Instalment_on_loan == 0 &&
                            thisLoan.Future_change_instalment_change_amount != 0 &&
                            thisLoan.Number_of_exempt_from_repayment == 0
                           )
                        {
                            Finnts();
                        }
                        else if (thisLoan.Current_Balance == 0.0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee)
                        {
                            Finnts();
                            // The solver's last setup added the arrangement fee to this total, and
                            // the setup below adds it again, so it is cleared here to count the
                            // fee once.
                            ws_Year_Sum_Fee                                         = 0;
                        }
                        else if (thisLoan.Number_of_exempt_from_repayment > 0)
                        {
                            // Repayment-free periods are turned into an interest-only instalment
                            // plus one later instalment change; no trial run is needed.
                            calculate_instalment_free_periods();
                        }
                        else if (thisLoan.Instalment_on_loan == 0 &&
                            thisLoan.Future_change_instalment_change_percent != 0
                           )
                        {
                            Finnts();
                        }
                        else if (thisLoan.Instalment_on_loan == 0 &&
                            thisLoan.Future_change_instalment_change_amount == 0 &&
                            thisLoan.Number_of_exempt_from_repayment == 0
                           )
                        {
                            Finnts();
                        }
                        else if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)  // 2023.08.23
                        {
                            Finnts();
                        }
                        // Clears the rows left by any trial runs and sets both indexes to 0 before
                        // the final run.
                        Initialize_Repayment_Tables();            // Does not harm calling it twice
                        if (thisLoan.Status != 9)
                        {
                            // Trial runs are over, so the final run writes its change notes into
                            // CalculationComments.
                            Switch_In_Finnts = false;
                            // A new instalment equal to the current one, with no change date,
                            // would change nothing, so it is cleared before the plan can apply it.
                            if (thisLoan.Instalment_on_loan == thisLoan.Future_change_new_instalment && 
                                thisLoan.Future_change_obsDate.CompareTo("") == 0
                               )
                            {
                                thisLoan.Future_change_new_instalment = 0;
                            }
                            // Runs before setup because it uses dt_next_due_date from the input
                            // and may add arrears interest to Incurred_Interest. The existing-loan
                            // setup then adds Incurred_Interest to the interest total.
                            Check_if_Arrears();
                            if (Switch_Arrears == 2)
                            {
                                thisLoan.Status = 4;
                            }
                            else
                            {
                                // Setup must run in this order. Calculate_zero_Instalment needs
                                // the first year end for its capitalisation days. The first
                                // next-action day needs the due date and month end that setup has
                                // just set.
                                Find_First_End_of_Year();
                                Calculate_zero_Instalment();
                                Calculate_dayNumberNextAction();
                                // With nothing left to repay no plan rows are built, and
                                // Calculate_Last_Instalment only settles the year row and the
                                // instalment sums.
                                if (thisLoan.Balance_to_be_repayed_from_now == 0.0)
                                {
                                    thisLoan.Instalments_Index                             = 1;
                                    current_date                                           = thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
                                    DateTime newDate                                       = DateTime.Parse(current_date);
                                    newDate                                                = newDate.AddDays(thisLoan.Number_of_days_between_Instalments * -1 );
                                    Calculate_Last_Instalment();
                                }
                                else if (thisLoan.Status < 9)
                                {
                                    // Calculate_Repayment_Plan runs until the balance is no longer
                                    // positive. The rate is reset to the nominal rate before it
                                    // starts, because a solver's trial runs may have left a
                                    // changed rate in ws_current_Interest_Rate.
                                    while (thisLoan.Balance_to_be_repayed_from_now > 0)
                                    {
                                                ws_current_Interest_Rate = thisLoan.nominal_interest;                       // 2023.07.17
                                        Calculate_Repayment_Plan();
                                    }
                                }
                                // Taken from the row index right after the plan, because
                                // Calculate_Zero sizes the cash-flow list from
                                // Number_of_repayments.
                                thisLoan.Number_of_repayments                              = thisLoan.Instalments_Index;
                                if (thisLoan.Status != 9)
                                {
                                    // Estimates the internal rate of return from the rows just
                                    // written.
                                    Calculate_Zero();
                                }
                                // Once the return is estimated, the repayment count reported is
                                // set to the instalment count plus ws_tuning_instalments.
                                thisLoan.Number_of_repayments                               = thisLoan.Number_of_Instalments + ws_tuning_instalments;
                                               // Restores the inputs the run changed: setup and the
                                               // solvers rewrite Current_Balance and the change
                                               // count. Then the periodic administration fee is
                                               // added to both the incurred fee and the balance to
                                               // repay.
                                               thisLoan.Current_Balance                     = ws_startBalance;
                                               thisLoan.Future_change_number_of_instalment_changes   = ws_start_number_of_istalment_changes.ToString();
                                               thisLoan.Incurred_Fee                        = thisLoan.Incurred_Fee + thisLoan.Periodic_Administration_Fee;
                                               thisLoan.Balance_to_be_repayed_from_now      = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Periodic_Administration_Fee;
                                if (thisLoan.Status < 9)
                                {
                                    // For new loans that capitalise at due dates, the year table
                                    // is rebuilt by grouping the instalment rows by calendar year.
                                    // This replaces the year rows the plan wrote.
                                    if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0 && 
                                        thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0
                                       )
                                    {
                                        generate_year_sum_table();    // Used for webClients
                                    }
                                    // Recomputes the instalment totals from all rows, replacing
                                    // the running values.
                                    Generate_Instalment_sum_table();  // Used for webClients
                                }
                                // If a count is still 0 at this point, it is derived from the row
                                // index.
                                if (thisLoan.Number_of_Instalments == 0)
                                {
                                    thisLoan.Number_of_Instalments = thisLoan.Instalments_Index - 1;
                                }
                                if (thisLoan.Number_of_repayments == 0)
                                {
                                    thisLoan.Number_of_repayments = thisLoan.Instalments_Index;
                                }
                                // Replaces the running year totals for interest and total to pay
                                // with sums over the year table.
                                Calculate_Years_Sums();
                           }
                        }
                    }
                }
                Write_Output_Result();
            }
            catch (Exception ex)
            {
                // Any exception ends the run here, for example an unparsable date string or a row
                // index outside a table. It is logged with the comments collected so far, and the
                // out_ fields are not written.
                Log.applogg(4, programName, "Calculate_Annuity_Advance_Interest_Loan", ex.Message.ToString() + thisLoan.CalculationComments.ToString());
            }
        }


        //*********************************
        private void Calculate_Years_Sums()
        {
            try
            {
                // Sums all 52 year rows into the interest and to-pay totals, replacing the running
                // values kept during the plan. Rows the plan did not reach hold 0, so they add
                // nothing.
                double tempobol                           = 0.0;
                int    ij;
                ws_Year_Sum_To_Be_Payed                   = (double)0.0;
                ws_Year_Sum_Interest                      = (double)0.0;
                for (ij = 0; ij < 52; ij++)
                {
                    tempobol                              = thisLoan.Year_Interest_Array[ij] + tempobol;
                    ws_Year_Sum_To_Be_Payed               = ws_Year_Sum_To_Be_Payed     + thisLoan.Year_To_Be_Payed_Array[ij];
                    ws_Year_Sum_Interest                  = ws_Year_Sum_Interest        + thisLoan.Year_Interest_Array[ij];
                }
            }
            catch(Exception ex)
            {
                // On an error the totals stay as far as the loop got, and the error is logged.
                Log.applogg(4, programName, "Calculate_Years_Sums", ex.Message.ToString() + thisLoan.CalculationComments.ToString());
            }
        }


        //*********************************
        private void Calculate_Sums()
        {
            // Adds the interest of rows 0 to Number_of_Instalments and appends the total, together
            // with the loop count, to CalculationComments.
            thisLoan.CalculationComments                  = thisLoan.CalculationComments + System.Environment.NewLine + ("Calculate_Sums() to be created" + thisLoan.Status.ToString());   
            double sum_interest                             = 0.0;
            int ij;
            for (ij = 0; ij < thisLoan.Number_of_Instalments + 1; ij++)
            {
                sum_interest                              = sum_interest + thisLoan.Instalment_Interest_Array[ij];
            }
            thisLoan.CalculationComments                  = thisLoan.CalculationComments + System.Environment.NewLine + ("sum_interest = " + sum_interest.ToString() + " i=" + ij.ToString());   
        }


        //*********************************
        private void calculate_instalment_free_periods()
        {
            // Turns repayment-free periods into an instalment change. During the free periods the
            // loan pays one period's interest plus the fee. From the due date after them, the
            // instalment rises by Future_change_instalment_change_amount, set up as a single
            // change that Check_Instalment_Changes applies.
            double Get_instalment = 0.0;
            double jj;
            double nr;
            if (thisLoan.Instalment_on_loan > 0)
            {
                // A given instalment is kept as the amount to reach once the free periods end.
                Get_instalment                            = thisLoan.Instalment_on_loan;
            }
            // Interest-only instalment, truncated to whole units. A balance of 100 000 at 0.005
            // per period with a fee of 25 gives 525.
            thisLoan.Instalment_on_loan                   = (int)(thisLoan.Balance_to_be_repayed_from_now * thisLoan.termin_interest_rate + thisLoan.Instalment_Fee);
            string dato                                   = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date                              = System.DateTime.Parse(dato);
            // The change date is the next due date moved one period per free instalment in 360-day
            // numbers. For example, 12 free monthly periods move day 21675 (15 March 2024) to
            // 22035 (15 March 2025).
            int xx                                        = dnr360(dt_next_due_date);
            xx                                            = xx + (thisLoan.Number_of_days_between_Instalments * thisLoan.Number_of_exempt_from_repayment);
            DateTime obsDate;
            obsDate                                       = dat360(xx);
            // Stored without separators to match the eight-character input format. This needs the
            // culture's short date to print two-digit day and month and a four-digit year.
            thisLoan.Future_change_obsDate                = obsDate.ToShortDateString();
            thisLoan.Future_change_obsDate                = thisLoan.Future_change_obsDate.Replace(thisLoan.currentDateSeparator, "");
            thisLoan.Future_change_number_of_instalment_changes = "1";
            if (Get_instalment > 0)
            {
                // The rise from the interest-only amount to the given instalment.
                thisLoan.Future_change_instalment_change_amount        = Get_instalment - thisLoan.Instalment_on_loan;
            }
            else
            {
                // Without a given instalment, an annuity is computed over the periods that remain
                // after the free ones, truncated plus 1 and with the fee added. Balance 100 000 at
                // 0.005 with 120 instalments and 12 free ones gives 500 / (1 − 1.005^−108) ≈
                // 1200.57, so 1201, plus a fee of 25 gives 1226. The change amount is then 1226 −
                // 525 = 701.
                jj                                        = thisLoan.termin_interest_rate;
                nr                                        = (thisLoan.Number_of_Instalments - thisLoan.Number_of_exempt_from_repayment);
                jj                                        = 1.0 + jj;
                double jj1                                = (1.0 / Math.Pow(jj, nr));
                double jj2                                = ((thisLoan.Balance_to_be_repayed_from_now * thisLoan.termin_interest_rate) / (1.0 - jj1));
                    jj2                                   = Math.Truncate(jj2) + 1;
                    jj2                                   = jj2 + thisLoan.Instalment_Fee;
                thisLoan.Future_change_instalment_change_amount        = jj2 - thisLoan.Instalment_on_loan;
            }
        }


        //*********************************
        public void Calculate_Zero()
        {
            // Estimates the internal rate of return, unless it was turned off with NEI or NO,
            // Switch_Arrears is 2, or Status is 2 or 9. Existing loans discount only the rows
            // after a chosen start row, and may combine several such estimates. New loans discount
            // all payments from disbursement, with an adjustment for the odd days before the first
            // due date.
            if (thisLoan.Status                          != 9 && 
                thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NEI") != 0 &&
                thisLoan.InternalRateOfReturn_to_be_calculated.ToUpper().CompareTo("NO") != 0 && 
                Switch_Arrears                           < 2 &&
                thisLoan.Status                          != 2 && 
                thisLoan.Status                          != 9
               )
            {
                string current_date;
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                {
                    current_date                                        = " ";
                    // For existing loans the next due day is set back to the input next due date.
                    current_date                                        = (thisLoan.date_next_due_date.Substring(0, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(4, 4).ToString());
                    DateTime Next_Interest_Date                         = System.DateTime.Parse(current_date);
                             ws_dayNumberNextDueDate                    = dnr360(Next_Interest_Date);
                    // With at least as many capitalisations as instalments a year, the start
                    // points are simply the first instalment rows.
                    if (thisLoan.Number_of_Instalments_each_year <= thisLoan.Number_of_capitalization_each_year)
                    {
                        // With four or more rows, up to three estimates are made, starting at rows
                        // 0, 1 and 2. They are compared or extrapolated to today.
                        if (Instalment_number >= 4)
                        {
                            int yr1                                     = 0;
                            int yr2                                     = 0;
                            int yr3                                     = 0;
                            // Row dates from the plan are rebuilt with the current culture's
                            // separator before parsing. yr1, yr2 and yr3 are the 360-day numbers
                            // of rows 1 to 3, used as x-values for the slopes.
                            current_date                                = thisLoan.Instalment_Date_Array[1].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[1].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[1].Substring(4, 4).ToString();
                            Next_Interest_Date                          = System.DateTime.Parse(current_date);
                            yr1                                         = dnr360(Next_Interest_Date);

                            current_date                                = thisLoan.Instalment_Date_Array[2].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[2].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[2].Substring(4, 4).ToString();
                            Next_Interest_Date                          = System.DateTime.Parse(current_date);
                            yr2                                         = dnr360(Next_Interest_Date);

                            current_date                                = thisLoan.Instalment_Date_Array[3].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[3].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[3].Substring(4, 4).ToString();
                            Next_Interest_Date                          = System.DateTime.Parse(current_date);
                            yr3                                         = dnr360(Next_Interest_Date);

                            // Each estimate treats the loan as if it started at one row's balance
                            // and discounts the rows after it. The first starts at row 0's balance
                            // with payments from row 1 on; the second starts at row 1's balance
                            // with payments from row 2 on.
                            thisLoan.Calculated_zero                    = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                            thisLoan.Start_Calculation_in_Element       = 1;
                            Calculate_Internal_Rate_Of_return();
                            double irr1                                   = thisLoan.internal_rate_of_return;
                            if (thisLoan.Status != 9)
                            {
                                thisLoan.Calculated_zero                  = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                                thisLoan.Start_Calculation_in_Element     = 2;
                                Calculate_Internal_Rate_Of_return();
                                double irr2                               = thisLoan.internal_rate_of_return;
                                // The first estimate is kept when the later start gives a lower
                                // rate, or a higher one by less than max_irr_diff after rounding
                                // the difference to three decimals.
                                if (thisLoan.Status == 9 || irr1 > irr2)
                                {
                                    thisLoan.internal_rate_of_return        = irr1;
                                }
                                else  if ((Math.Round(irr2 - irr1, 3)) < max_irr_diff)             //   Temporary : Ipnr should not be bigger than 0.1 from first IPNR
                                {
                                    thisLoan.internal_rate_of_return        = irr1;
                                }
                                else
                                {
                                    thisLoan.Calculated_zero              = thisLoan.Instalment_Balance_To_Be_Repayed_Array[2];
                                    thisLoan.Start_Calculation_in_Element = 3;
                                    Calculate_Internal_Rate_Of_return();
                                    double irr3                           = thisLoan.internal_rate_of_return;
                                    // A third estimate below the second keeps irr1, as does a
                                    // failure in any run.
                                    if (thisLoan.Status == 9 || irr2 > irr3)
                                    {
                                        thisLoan.internal_rate_of_return    = irr1;
                                    }
                                    else
                                    {
                                        // Fits the trend of the estimates against day number and
                                        // evaluates it at today. For yr1–yr3 = 21630, 21660, 21690
                                        // and estimates 5.0, 5.2 and 5.6: helningFram = 0.2/30,
                                        // helningTilbake = 0.4/30, diffhelning = 1/300, and
                                        // nullverdi = 5 − 21630/300 = −67.1. Today 21615 then
                                        // gives 21615/300 − 67.1 = 4.95.
                                        double helningFram      = (irr2-irr1)/(yr2-yr1);
                                        double helningTilbake   = (irr3-irr2)/(yr3-yr2);

                                        double diffhelning      = (helningFram * helningFram) / helningTilbake;    //  2011.07.05 0.1250999
                                        double nullverdi        = (irr1 - (diffhelning * yr1));                     //  2011.07.05 0.910011
                                        double helningProdukt   = helningFram * helningTilbake;
                                               helningFram      = Math.Abs(helningFram);
                                               helningTilbake   = Math.Abs(helningTilbake);
                                        // Opposite slope signs, or a trend that flattens (the
                                        // first slope steeper than the second), fall back to irr1
                                        // instead of extrapolating.
                                        if (helningProdukt < 0)
                                        {
                                            thisLoan.internal_rate_of_return = irr1;
                                        }
                                        else if (helningFram > helningTilbake)
                                        {
                                            thisLoan.internal_rate_of_return = irr1;
                                        }
                                        else
                                        {
                                            thisLoan.internal_rate_of_return = (diffhelning * ws_dayNumberToday) + nullverdi;
                                        }
                                    }
                                }
                            }
                        }
                        else if (Instalment_number == 1)
                        {
                            // With a single row, the closed-form
                            // Calculate_Internal_Rate_Of_return_2 is used.
                            Calculate_Internal_Rate_Of_return_2();
                        }
                        else
                        {
                            // For two or three rows there is one estimate: Calculated_zero is row
                            // 1's balance and the cash flows are copied from row 1 on.
                            thisLoan.Calculated_zero                    = thisLoan.Instalment_Balance_To_Be_Repayed_Array[1];
                            thisLoan.Start_Calculation_in_Element       = 1;
                            Calculate_Internal_Rate_Of_return();
                        }
                    }
                    else
                    {
                        // With more instalments than capitalisations a year, each start point is
                        // the first row dated on or after a capitalisation day. Each estimate
                        // therefore starts just after interest was added to the balance, and
                        // successive searches move one capitalisation period on.
                        bool irr_calculated                             = false;
                        if(Instalment_number >= 4)
                        {
                            double irr1;
                            int times               = 0;
                            int i                   = 0;
                            int yr1                 = 0;
                            int yr2                 = 0;
                            int yr3                 = 0;
                            string current_capitalization;
                            // The first search target is one capitalisation period after the first
                            // capitalisation day. With a first capitalisation day of 21690 and
                            // 90-day periods, the search looks for the first row dated on or after
                            // 21780.
                            ws_dayNumberNextCapitalization                  = ws_dayNumberFirstCapitalizationDate + ws_Number_of_Capitalization_Days;
                            times                                           = Instalment_number - 1;
                            for (i = 1; i <= times; i++)
                            {
                                current_capitalization                      = thisLoan.Instalment_Date_Array[i].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(4, 4).ToString();
                                Next_Interest_Date                          = System.DateTime.Parse(current_capitalization);
                                yr1                                         = dnr360(Next_Interest_Date);

                                if (yr1 >= ws_dayNumberNextCapitalization)
                                {
                                    break;
                                }
                            }
                            // i stays at or below times only if the search found such a row. Its
                            // balance becomes the starting amount, and the following row the first
                            // cash flow.
                            if (i <= times)
                            {
                                thisLoan.Calculated_zero                    = thisLoan.Instalment_Balance_To_Be_Repayed_Array[i];
                                thisLoan.Start_Calculation_in_Element       = i + 1;
                                Calculate_Internal_Rate_Of_return();
                                irr1                                        = thisLoan.internal_rate_of_return;
                                // The next search target moves one capitalisation period on.
                                ws_dayNumberNextCapitalization              = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;
                                irr_calculated                              = true;
                                if (thisLoan.Status != 9)
                                {
                                    for (; i <= times; i++)
                                    {
                                        current_capitalization              = thisLoan.Instalment_Date_Array[i].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(4, 4).ToString();
                                        Next_Interest_Date                  = System.DateTime.Parse(current_capitalization);
                                        yr2                                 = dnr360(Next_Interest_Date);

                                        if (yr2 >= ws_dayNumberNextCapitalization)
                                        {
                                            break;
                                        }
                                    }
                                    // No row on or after the second target means no
                                    // capitalisation-aligned estimate; the fallback below is used
                                    // instead.
                                    if (i > times)
                                    {
                                        irr_calculated                      = false;
                                    }
                                    else
                                    {
                                        thisLoan.Calculated_zero            = thisLoan.Instalment_Balance_To_Be_Repayed_Array[i];
                                        thisLoan.Start_Calculation_in_Element = i + 1;
                                        Calculate_Internal_Rate_Of_return();
                                        double irr2                         = thisLoan.internal_rate_of_return;
                                        ws_dayNumberNextCapitalization      = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;
                                        if (thisLoan.Status != 9)
                                        {
                                            // The same keep-the-first rule as the other branch,
                                            // without rounding the difference.
                                            if (irr1 > irr2)
                                            {
                                                thisLoan.internal_rate_of_return        = irr1;
                                            }
                                            else  if ((irr2 - irr1) < max_irr_diff)             //   Temporary : Ipnr should not be bigger than 0.1 from first IPNR
                                            {
                                                thisLoan.internal_rate_of_return        = irr1;
                                            }
                                            else
                                            {
                                                for (; i <= times; i++)
                                                {
                                                    current_capitalization              = thisLoan.Instalment_Date_Array[i].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[i].Substring(4, 4).ToString();
                                                    Next_Interest_Date                  = System.DateTime.Parse(current_capitalization);
                                                    yr3                                 = dnr360(Next_Interest_Date);
                                                    if (yr3 >= ws_dayNumberNextCapitalization)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (i > times)
                                                {
                                                    irr_calculated                      = false;
                                                }
                                                else
                                                {
                                                    thisLoan.Calculated_zero                = thisLoan.Instalment_Balance_To_Be_Repayed_Array[i];
                                                    thisLoan.Start_Calculation_in_Element   = i + 1;
                                                    Calculate_Internal_Rate_Of_return();
                                                    double irr3                             = thisLoan.internal_rate_of_return;
                                                    ws_dayNumberNextCapitalization          = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;
                                                    // A third estimate no higher than the second keeps
                                                    // irr1.
                                                    if (thisLoan.Status != 9 && irr3 <= irr2)
                                                    {
                                                        thisLoan.internal_rate_of_return = irr1;
                                                    }
                                                    else if (thisLoan.Status != 9)
                                                    {
                                                        // New calculation started at 2023.07.23
                                                        double helningFram      = (irr2 - irr1) / (yr2 - yr1);
                                                        double helningTilbake   = (irr3 - irr2) / (yr3 - yr2);
                                                        // Uses the same extrapolation as the other branch,
                                                        // but without its steepness check.
                                                        double diffhelning      = (helningFram * helningFram) / helningTilbake;    //  2011.07.05 0.1250999
                                                        double nullverdi        = (irr1 - (diffhelning * yr1));                     //  2011.07.05 0.910011
                                                               thisLoan.internal_rate_of_return = (diffhelning * ws_dayNumberToday) + nullverdi;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Fallback when no capitalisation-aligned estimate was made. One
                        // instalment uses the closed form. Two start from row 0's balance. More
                        // average the estimates that start at rows 1 up to the number of
                        // instalments per capitalisation.
                        if (irr_calculated == false)
                        {
                            if (thisLoan.Number_of_Instalments == 1)
                            {
                                Calculate_Internal_Rate_Of_return_2();
                            }
                            else  if (thisLoan.Number_of_Instalments == 2)
                            {
                                thisLoan.Calculated_zero                            = thisLoan.Instalment_Balance_To_Be_Repayed_Array[0];
                                thisLoan.Start_Calculation_in_Element               = 1;
                                Calculate_Internal_Rate_Of_return();
                            }
                            else
                            {
                                int times                                           = thisLoan.Number_of_Instalments - 1;
                                int i                                               = 1;
                                double sum_irr;                  
                                sum_irr                                             = 0.0;
                                // Instalments per capitalisation, rounded: 12 instalments and 4
                                // capitalisations a year give 3, so at most three start points are
                                // averaged.
                                double Number_of_Capitalization_each_year_fract     = (thisLoan.Number_of_Instalments_each_year / thisLoan.Number_of_capitalization_each_year);
                                       Number_of_Capitalization_each_year_fract     = Math.Round(Number_of_Capitalization_each_year_fract,0);
                                // The rounded value prints as a whole number, so Int32.Parse reads
                                // it.
                                int Nr2                                             = Int32.Parse(Number_of_Capitalization_each_year_fract.ToString());
                                if(times > Nr2)
                                {
                                    times                                           = Nr2;
                                }
                                while (true)
                                {
                                    if (i <= times)
                                    {
                                        thisLoan.Calculated_zero                    = thisLoan.Instalment_Balance_To_Be_Repayed_Array[i];
                                        i                                           = i + 1;
                                        thisLoan.Start_Calculation_in_Element       = i;
                                        Calculate_Internal_Rate_Of_return();
                                        // A failed estimate stops the averaging loop.
                                        if (thisLoan.Status == 9) { break; };
                                        sum_irr                                     = sum_irr + thisLoan.internal_rate_of_return;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                if (i > 0)
                                {
                                    i = i - 1;
                                    // The sum is divided by the planned number of start points,
                                    // times.
                                    thisLoan.internal_rate_of_return                = sum_irr / times;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For new loans, all instalments are discounted back to disbursement. The
                    // starting amount is the disbursed balance, adjusted by interest for the days
                    // that do not fill a whole period before the first due date.
                    int number_of_prepay_days               = 0;
                    int number_of_variable_instalment_days  = 0;
                    int number_of_variable_instalment_days2 = 0;
                    current_date                                        = (thisLoan.date_next_due_date.Substring(0, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(2, 2).ToString()) + (thisLoan.currentDateSeparator) + (thisLoan.date_next_due_date.Substring(4, 4).ToString());
                    dt_Next_Interest_Date                               = System.DateTime.Parse(current_date);
                    // Both methods take the first due date's 360-day number.
                    if (kontinental_method == 1)
                    {
                        ws_dayNumberNextDueDate         = dnr360(dt_Next_Interest_Date);     
                    }
                    else
                    {
                        ws_dayNumberNextDueDate         = dnr360(dt_Next_Interest_Date);    
                    }
                    // Days from disbursement to the first due date in 360-day numbers.
                    number_of_prepay_days               = (ws_dayNumberNextDueDate- ws_dayNumberDisbursment);

                    // A first period shorter than one instalment period gives no tuning periods,
                    // and the shortfall becomes a negative adjustment. For example, disbursement
                    // 21600, first due 21620 and period 30 give 10 days.
                    if (number_of_prepay_days < thisLoan.Number_of_days_between_Instalments)
                    {
                        number_of_tuning_periods        = 0;
                        number_of_variable_instalment_days = ws_dayNumberDisbursment + thisLoan.Number_of_days_between_Instalments - ws_dayNumberNextDueDate;
                    }
                    else
                    {
                        // A longer first period turns whole periods beyond the first into zero
                        // cash flows (in Put_Into_IRR_Table), and the leftover days into an
                        // interest adjustment. Disbursement 21600, first due 21645 and period 30
                        // give 0 tuning periods and 15 days.
                        number_of_tuning_periods        = (number_of_prepay_days/ thisLoan.Number_of_days_between_Instalments)-1;
                        number_of_variable_instalment_days = number_of_prepay_days - ((number_of_tuning_periods+1)* thisLoan.Number_of_days_between_Instalments);
                    }

                    if (number_of_variable_instalment_days == 0)
                    {
                        thisLoan.Calculated_zero        = thisLoan.Disburse_balance;
                    }
                    else
                    {
                        // Interest for those days on the current balance, truncated to whole
                        // units. A balance of 100 000 at 5 over 15 days, with Below_fraction_line
                        // 36 000, gives 208, so the starting amount becomes Disburse_balance +
                        // 208.
                        double variable_instalment_amount= thisLoan.Current_Balance * thisLoan.nominal_interest * number_of_variable_instalment_days  / thisLoan.Below_fraction_line;
                            number_of_variable_instalment_days2 = (int)variable_instalment_amount;
                        if (number_of_prepay_days < thisLoan.Number_of_days_between_Instalments)
                        {
                            number_of_variable_instalment_days2 = 0 - number_of_variable_instalment_days2;
                        }
                        thisLoan.Calculated_zero        = thisLoan.Disburse_balance + number_of_variable_instalment_days2;   
                    }
                    // The cash flows start at row 1, the first due date.
                    thisLoan.Start_Calculation_in_Element  = 1;
                    if (thisLoan.Status != 9)
                    {
                        Calculate_Internal_Rate_Of_return();
                    }
                }
            }
        }


        //*********************************
        private void Calculate_Internal_Rate_Of_return_2()
        {
            // Closed-form annual rate for a single payment. Row 0's payment divided by row 0's
            // balance gives the growth over the period. That growth is compounded over 365 divided
            // by the 360-day count from today to row 0's date, and every step is rounded to three
            // decimals. A payment of 10 150 on 10 000 due in 30 days gives Vd 0.015, Vd2 12.167,
            // and 1.015^12.167 − 1 ≈ 0.199, so 19.9.
            int dd; 
            int Element                                   = 0;
            string current_date;
            DateTime dt_IRR;
            current_date                                  = thisLoan.Instalment_Date_Array[Element].Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[Element].Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Instalment_Date_Array[Element].Substring(4, 4).ToString();
            dt_IRR                                        = System.DateTime.Parse(current_date);
            dd                                            = dnr360(dt_IRR) - ws_dayNumberToday;
    
            double di                                     = thisLoan.Instalment_Balance_To_Be_Repayed_Array[Element];
            double Vd                                     = Math.Round((thisLoan.Instalment_To_Be_Payed_Array[Element] / di)-1,3);
            double Vd2                                    = Math.Round((double)365/(double)dd,3);
            double Vd3                                    = Math.Round(Math.Pow(1 + Vd, Vd2) - 1, 3);
            thisLoan.internal_rate_of_return              = Math.Round(Vd3 * 100, 3);
        }


        //*********************************
        public void Calculate_Internal_Rate_Of_return()
        {
            // Solves for the period rate r at which the discounted cash flows equal
            // Calculated_zero, using Newton's method, then annualises it as a percentage. The cash
            // flows come from Put_Into_IRR_Table, and the last rate found is kept as the start
            // value for the next call.
            int total_repayments                            = 0;
            int ii                                          = 0;
            total_repayments                                = thisLoan.Number_of_repayments;
            // A new zeroed array on each call, so slots past the copied rows add nothing to the
            // sums.
            Instalments_To_Be_Payed                         = new double[602];
            for (ii = 0; ii < 601; ii++)
            {
                Instalments_To_Be_Payed[ii]                 = 0.0;
            }
            Put_Into_IRR_Table();
            double irr                                      = 0.0;
            double help_1                                   = 0.0;
            double help_2                                   = 0.0;
            double help_3                                   = 0.0;
            double help_4                                   = 0.0;
            double help_5                                   = 0.0;
            double help_6                                   = 0.0;
            double tol                                      = 0.0001;
            int    iter                                     = 0;
            int    increase                                 = 0;
            int    number_of_iterations                     = 0;
            // The start value is the per-period rate, or the result of the previous call, which
            // speeds up the repeated calls from Calculate_Zero.
            if (thisLoan.start_value_for_iteration == 0) // 2009.05.01
            {
                thisLoan.start_value_for_iteration          = thisLoan.termin_interest_rate;
            }
            irr                                             = thisLoan.start_value_for_iteration;
            // New loans discount Total_Number_of_Periods flows, which Put_Into_IRR_Table has just
            // set (instalments plus leading zeros). Existing loans use the repayment count that
            // the entry method set from the row index.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                number_of_iterations                        = Total_Number_of_Periods;      // 2009.05.01
            }
            else
            {
                number_of_iterations                        = total_repayments;             //  2023.08.08
            }
            iter                                            = iter + 1;
            // One Newton step. help_3 is f(r) = Calculated_zero − Σ CF_k/(1+r)^(k+1), help_5 is
            // its derivative Σ (k+1)·CF_k/(1+r)^(k+2), and help_4 = r − f/f′. For a starting
            // amount of 1 000 and one payment of 1 010 from r = 0.005, f ≈ −4.975 and f′ ≈ 1 000,
            // so help_4 ≈ 0.00998, heading to 0.01.
            help_1                                          = 1 + irr;
            help_2                                          = help_1;
            help_3                                          = thisLoan.Calculated_zero;
            help_5                                          = 0;
            for (increase = 0; increase < number_of_iterations; increase++)
            {
                help_3                                      = help_3 - Instalments_To_Be_Payed[increase] / help_2;
                help_2                                      = help_2 * help_1;
                help_5                                      = help_5 + (increase+1) * Instalments_To_Be_Payed[increase] / help_2;
            }
            help_4                                          = irr - help_3 / help_5;
            help_6                                          = help_4 - irr;
            if (help_6 >= tol)
            {
                irr                                         = help_4;
            }
            int max_iterasjoner                             = 55;
            // Iterates while each step moves r up by more than tol. A downward or smaller step
            // ends the loop, and help_4, the latest estimate, is the one annualised below.
            while (help_6 > tol)
            {
                iter                                        = iter + 1;
                help_1                                      = 1 + irr;
                help_2                                      = help_1;
                help_3                                      = thisLoan.Calculated_zero;
                help_5                                      = 0;
                for (increase = 0; increase < number_of_iterations; increase++)
                {
                    help_3                                  = help_3 - Instalments_To_Be_Payed[increase] / help_2;
                    help_2                                  = help_2 * help_1;
                    help_5                                  = help_5 + (increase+1) * Instalments_To_Be_Payed[increase] / help_2;
                }
                help_4                                      = irr - help_3 / help_5;
                     help_6                                 = help_4 - irr;
                if (help_6 >= tol)
                {
                    irr                                     = help_4;
                }
            }  // while (help_6 > tol)

            // More than 55 steps counts as no solution: Status 9 and a zero return.
            if (iter > max_iterasjoner)
            {
                thisLoan.Status                             = 9;
                thisLoan.CalculationComments                = thisLoan.CalculationComments + System.Environment.NewLine + (">txt052>");
                thisLoan.internal_rate_of_return            = 0.0;
            }
            if (thisLoan.Status != 9)
            {
                double help_7a                              = 0;
                // Compounds the period rate over the instalments per year: 0.01 monthly gives
                // (1.01^12 − 1)·100 = 12.68.
                help_7a                                     = (Math.Pow(1 + help_4, thisLoan.Number_of_Instalments_each_year) - 1) * 100;
                // An annual rate above 1000 percent is rejected with Status 7 and a zero return.
                if (help_7a > 1000)
                {
                    thisLoan.CalculationComments            = thisLoan.CalculationComments + System.Environment.NewLine + (">txt053>");
                    thisLoan.Status                         = 7;
                    thisLoan.internal_rate_of_return        = 0.0;
                }
                else
                {
                    thisLoan.internal_rate_of_return        = help_7a;
                }
                // Kept as the start value for the next call.
                thisLoan.start_value_for_iteration          = help_4;
            }
        }
    

        //*********************************
        public void Put_Into_IRR_Table()
        {
            // Fills Instalments_To_Be_Payed from the instalment rows and sets
            // Total_Number_of_Periods. New loans get leading zeros for the tuning periods followed
            // by every payment from row 1. Existing loans get the payments from
            // Start_Calculation_in_Element on.
            int ii                                        = 0;
            int jj                                        = (int)1;
            int number_of_prepay_days                     = 0;
            // New loans copy rows 1 to Number_of_repayments.
            int stop_helper                               = thisLoan.Number_of_repayments + 1;
            // Anything other than EXISTS or EXISTING is handled as a new loan here.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0 &&
                thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0
               )
            {
                // Uses ws_dayNumberNextDueDate as the caller left it. In Calculate_Zero's new-loan
                // branch this is the first due date.
                number_of_prepay_days                     = (ws_dayNumberNextDueDate-ws_dayNumberDisbursment);  //  dnr360 used to calculate
                if (number_of_prepay_days < thisLoan.Number_of_days_between_Instalments)
                {
                    number_of_tuning_periods              = 0;
                }
                else
                {
                    // Whole periods beyond the first before the first due date. 90 days with
                    // 30-day periods gives 2 leading zero payments.
                    number_of_tuning_periods              = (number_of_prepay_days/thisLoan.Number_of_days_between_Instalments) - 1;
                }
                // The Newton iteration for new loans discounts this many flows.
                Total_Number_of_Periods                   = thisLoan.Number_of_Instalments + number_of_tuning_periods;
                if (number_of_tuning_periods  > 0)
                {
                    int i_frame                           = 0;
                    while(i_frame < number_of_tuning_periods)
                    {
                        Instalments_To_Be_Payed[ii]       = (double)0;
                        i_frame                           = i_frame + 1;
                        ii                                = ii + 1;
                    }
                }
                while (jj < stop_helper)
                {
                    Instalments_To_Be_Payed[ii]           = (double)thisLoan.Instalment_To_Be_Payed_Array[jj];
                    jj                                    = jj + 1;
                    ii                                    = ii + 1;
                }
                if (thisLoan.start_value_for_iteration == 0)   // 2009.05.01
                {
                    thisLoan.start_value_for_iteration    = thisLoan.termin_interest_rate; 
                }
            }
            else
            {
                ii                                        = 0;
                jj                                        = 0;
                number_of_prepay_days                     = 0;
                if (thisLoan.Start_Calculation_in_Element > 0)
                {
                    // Copies rows from the start element on. With 24 instalments and start 3, the
                    // 21 payments of rows 3 to 23 are taken.
                    Total_Number_of_Periods               = thisLoan.Number_of_Instalments - thisLoan.Start_Calculation_in_Element;
                    jj                                    = thisLoan.Start_Calculation_in_Element;
                    while (ii < Total_Number_of_Periods)
                    {
                        Instalments_To_Be_Payed[ii]       = (double)thisLoan.Instalment_To_Be_Payed_Array[jj];
                        jj                                = jj + 1;
                        ii                                = ii + 1;
                    }
                }
                else 
                {
                    // Start 0 copies the first Number_of_Instalments rows from row 0.
                    Total_Number_of_Periods               = thisLoan.Number_of_Instalments;
                    while (ii < Total_Number_of_Periods)
                    {
                        Instalments_To_Be_Payed[ii]       = (double)thisLoan.Instalment_To_Be_Payed_Array[jj];
                        jj                                = jj + 1;
                        ii                                = ii + 1;
                    }
                }
            }
        }


        //*************************************
        private void Calculate_Repayment_Plan()
        {
            // Builds the instalment and year rows by stepping from one event day to the next until
            // the balance is no longer positive. Each pass first applies dated changes, then
            // accrues interest up to the next action day, then handles the events that fall on
            // that day, and finally finds the next action day.
            while (thisLoan.Balance_to_be_repayed_from_now > 0)
            {
                // Keeps the row and year indexes inside the tables. The plan is cut short with
                // Status 1, ws_instalment takes the remaining balance with accrued interest and
                // fee, and the zeroed balance ends the loop without writing a row.
                if (thisLoan.Instalments_Index > 597 || thisLoan.Year_Index > 50)   // 2023.08.09-850
                {
                    thisLoan.Status                                                                  = 1;
                    thisLoan.CalculationComments                                                     = thisLoan.CalculationComments + System.Environment.NewLine + (">txt054>");
                    ws_instalment                                                                    = (int)(thisLoan.Balance_to_be_repayed_from_now + ws_interest_accrued + ws_fee_accrued);
                    thisLoan.Balance_to_be_repayed_from_now                                          = 0;
                    return;
                }
                // Runs first, so a rate or instalment change dated before the next action splits
                // the interest: days before it at the old rate, days after it at the new one.
                Find_Any_Repayment_changes();
                // Interest is accrued up to the action day before any event, so a due date bills
                // interest on the balance before the instalment is deducted.
                Calculate_Interest();
                // The next action day is always a month end or a due date, and both events run
                // when they fall on the same day. Capitalisation and year end happen only on a
                // pass whose action day matches their day.
                if (ws_dayNumberNextAction == ws_dayNumberNextEndOfMonth)
                {
                    Calculate_End_Of_Month();
                }
                if (ws_dayNumberNextAction == ws_dayNumberNextDueDate)
                {
                    Calculate_Next_DueDate();
                }
                // Capitalising at due dates is handled inside Calculate_Next_DueDate, so this
                // separate capitalisation runs only for the other schedules.
                if (ws_dayNumberNextAction == ws_dayNumberNextCapDay && 
                    thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") != 0)
                {
                    do_capitalization();   // will skip if y
                }
                if (ws_dayNumberNextAction == ws_dayNumberEndOfYear)
                {
                    Process_End_of_Year();
                }

                if(Switch_Administration_Fee_to_Be_Added)
                {
                    Calculate_Administration_Fee();   
                }
                // Events moved their own days on, so the next action is recomputed before the
                // final-instalment test.
                Calculate_dayNumberNextAction();
                // Uses the closing figures that the last Calculate_Next_DueDate left. Once they
                // meet, the balance is zeroed and this is the last pass.
                if (closing_Balance <= closing_Instalment)
                {
                    Switch_Last_Instalment                                    = true;
                    thisLoan.Balance_to_be_repayed_from_now                   = 0;
                };

                if (thisLoan.Balance_to_be_repayed_from_now == 0 || Switch_Last_Instalment == true)   // calculate last instalment
                {
                    // For existing loans, the fee added at the last due date is removed again from
                    // the fee and payment totals before the closing sums.
                    if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 ||
                        thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0
                       )
                    {
                        ws_sum_fee                                              = ws_sum_fee - ws_fee;
                        ws_Year_Sum_Fee                                         = ws_Year_Sum_Fee - (int)ws_fee;
                        ws_Year_Sum_To_Be_Payed                                 = ws_Year_Sum_To_Be_Payed - (int)ws_fee;
                        thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]    = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] - ws_fee;
                    }
                    Calculate_Last_Instalment();
                }
            }
        }


        //*********************************
        public void Prepare_Last_instalment()
        {
            // Callers zero the balance before calling this. A non-zero balance means the plan did
            // not end cleanly and sets Status 9 with a note. Otherwise the last due date and last
            // instalment are recorded.
            if (thisLoan.Balance_to_be_repayed_from_now != 0.0)
            {
                thisLoan.Status                      = 9;
                thisLoan.CalculationComments         = thisLoan.CalculationComments + System.Environment.NewLine + (">txt055>"); // Remaining balance is not 0 at the last instalment
            }
            else
            {
                string s1_              = dt_next_due_date.ToString();
                // Relies on the culture printing a two-digit day and month and a four-digit year
                // at positions 0, 3 and 6. For example, "15.03.2024 00:00:00" becomes "15032024".
                string last_date_       = s1_.Substring(0, 2).ToString() + s1_.Substring(3, 2).ToString() + s1_.Substring(6, 4).ToString();
                thisLoan.date_last_due_date         = last_date_;
                thisLoan.Last_Instalment_for_this_Loan = ws_instalment;
                thisLoan.Number_of_Instalments      = thisLoan.Instalments_Index;
            }
            // Existing loans number their rows from 0 and new loans from 1, so an existing loan's
            // instalment count is the index plus one.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 ||
                thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0
               )
            {
                thisLoan.Number_of_Instalments        = thisLoan.Instalments_Index + 1;
            }
            else
            {
                thisLoan.Number_of_Instalments        = thisLoan.Instalments_Index;
            }
        }


        //*********************************
        public void Calculate_Administration_Fee()
        {
            // Marks the result with Status 1 and a note; no fee is computed.
            thisLoan.Status                           = 1;   //Error  Temporary for future interations
            thisLoan.CalculationComments              = thisLoan.CalculationComments + System.Environment.NewLine + (">txt056>"); // Calculated to be implemented later on
        }


        //*********************************
        public void Calculate_Investment_management_Fee()
        {
        }


        //*********************************
        public void Check_if_Arrears()
        {
            // Compares the current balance with the planned balance for existing loans. Current
            // 101 000 against a plan of 100 000 gives arrears of 1 000. With an instalment of 1
            // 500 that is level 1. Arrears above one instalment give level 2, and the plan is
            // skipped.
            Switch_Arrears                            = 0;     
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0 &&                 //skip of loan is new
                thisLoan.Current_Balance              > thisLoan.Balance_according_plan       //does current balance agree to my plan
               )
            {
                Switch_Arrears                        = 1;  
                // Days from the next due date to today, which carry interest on the arrears.
                TimeSpan time_difference              = dt_date_today - dt_next_due_date;
                double temp3                          = time_difference.TotalDays;
                       ws_numberOfInterestDays        = (int)temp3;
                       arrears_amount                 = thisLoan.Current_Balance - thisLoan.Balance_according_plan;
                if (arrears_amount > thisLoan.Instalment_on_loan)
                {
                    Switch_Arrears                    = 2;        
                    thisLoan.CalculationComments      = thisLoan.CalculationComments + System.Environment.NewLine + (">txt057>");      
                }
                else
                {
                    time_difference                   = dt_date_today - dt_next_due_date;
                    temp3                             = time_difference.TotalDays;
                           ws_numberOfInterestDays    = (int)temp3;
                    // Interest for those days on the balance to repay. 100 000 at 5 over 15 days,
                    // with Below_fraction_line 36 000, adds 208.33 to Incurred_Interest.
                    ws_interest                       = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                    thisLoan.Incurred_Interest        = thisLoan.Incurred_Interest + ws_interest;
                    dt_Old_Interest_Date              = dt_date_today;
                    ws_dayNumberNextDueDate                    = ws_dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
                    // Aligns the planned balance with the current one, so a second check finds no
                    // arrears.
                    thisLoan.Balance_according_plan   = thisLoan.Current_Balance;
                }
            }
        }


        //*********************************
        public void Calculate_Interest()
        {
            // Accrues interest on the balance to repay from the previous interest day up to the
            // next action day. The result is added to three running totals: the calculated
            // interest, the interest billed at due dates, and the interest awaiting
            // capitalisation. Then the previous interest day moves up to the action day.
            int repayment_test                        = 0;
            if (kontinental_method == 1)
            {
                // In every branch the interval ends at the next action day.
                repayment_test                        = ws_dayNumberNextAction;
            }
            else
            {
                if (ws_dayNumberNextAction == ws_dayNumberNextEndOfMonth)
                {
                    DateTime origDate                 = dat360(ws_dayNumberNextAction);
                    repayment_test                    = ws_dayNumberNextAction;
                    ws_dayNumberNextInterestCalculation = ws_dayNumberNextAction;
                }
                else
                {
                    DateTime origDate                 = dat360(ws_dayNumberNextAction);
                    repayment_test                    = ws_dayNumberNextAction;
                    ws_dayNumberNextInterestCalculation = repayment_test;
                }
            }
            if (kontinental_method == 1)
            {
                ws_dayNumberNextInterestCalculation   = repayment_test;
                // Continental count: the difference of 360-day numbers, 30 for any full month, so
                // day 21270 to 21300 gives 30.
                ws_numberOfInterestDays               = ws_dayNumberNextInterestCalculation - ws_dayNumberPreviousInterestCalculation;
            }
            else
            {
                // Other methods rebuild both days as dates and count actual days. Day 21270
                // becomes 30 Jan 2023, and day 21300 (30 Feb) becomes 28 Feb 2023, so 29 days.
                dt_NextInterestCalculation            = dat360(ws_dayNumberNextInterestCalculation);
                dt_PreviousInterestCalculation        = dat360(ws_dayNumberPreviousInterestCalculation);
                TimeSpan time_difference              = dt_NextInterestCalculation - dt_PreviousInterestCalculation;
                double temp3                          = time_difference.TotalDays;
                ws_numberOfInterestDays               = (int)temp3;
                ws_dayNumberNextInterestCalculation   = repayment_test;
            }
            // Interest = balance × rate × days / Below_fraction_line. 100 000 at 5 over 29 days,
            // with a divisor of 36 000, gives 402.78.
            ws_interest                               = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
            ws_calulated_Interest                     = ws_calulated_Interest + ws_interest;
            ws_sum_interest                           = ws_sum_interest + ws_interest;
            ws_interest_to_capitalization             = ws_interest_to_capitalization + ws_interest;
            ws_dayNumberPreviousInterestCalculation   = ws_dayNumberNextInterestCalculation;
        }


        //*********************************
        public void Calculate_End_Of_Month()
        {
            // Month ends are 30 days apart in the 360-day numbering.
            ws_dayNumberNextEndOfMonth                    = ws_dayNumberNextEndOfMonth + 30;
            // For existing loans with daily rounding, the interest total so far is rounded at each
            // month end.
            if (thisLoan.RoundOff_Daily != 0 && thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)   // Round off at end of month
            {
                ws_interest                               = ws_sum_interest;
                if (ws_interest != 0)
                {
                    Round_up_Interest_Daily();
                    ws_sum_interest                       = ws_r;
                }
            }
        }


        //*********************************
        public void Calculate_Next_DueDate()
        {
            // Handles one due date. It capitalises if required, applies instalment changes, works
            // out the interest and fee billed, and decides whether this is the last instalment. It
            // then deducts the instalment, writes the row and the year figures, and moves the due
            // date one period on.
            if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0)
            {
                // Capitalising first puts the accrued interest into the balance before the
                // instalment is taken off.
                do_capitalization();
            }
            // Changes take effect at this due date, before it is billed.
            Check_Instalment_Changes();
            if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") != 0)
            {
                // Without capitalisation at due dates, the interest billed is derived from the
                // instalment and the change in balance (see that method).
                Calculate_Advance_Interest_for_Due();
            }
            ws_sum_interest                               = ws_sum_interest + ws_interst_in_advance;


            // On the first row, the whole interest total is rounded up using the capitalisation
            // rounding rule.
            if (thisLoan.Instalments_Index                == 1)
			{
                ws_interest                               = ws_sum_interest;
                Round_up_Interest_at_kapitalization();
                ws_sum_interest                           = ws_r;
            }
            // The interest for this due date is the growth of the cumulative total since the
            // previous due date: 1 250.40 against 820.10 gives 430.30, and both figures are then
            // rounded by the daily rule.
            ws_interest_to_DueDate                        = ws_sum_interest - ws_interest_previous_DueDate;
            ws_interest_previous_DueDate                  = (double)ws_sum_interest;
            ws_interest                                   = ws_interest_previous_DueDate;
            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_interest_previous_DueDate              = ws_r;
            }
            ws_interest                                   = ws_interest_to_DueDate;
            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_interest_to_DueDate                    = ws_r;
            }
            // Interest and fees not yet capitalised, and the fee billed at this due date, are all
            // taken as differences of cumulative totals.
            ws_interest_accrued                           = ws_sum_interest - ws_interest_previous_capitalization;
            ws_sum_fee                                    = ws_sum_fee + ws_fee;
            ws_fee_to_DueDate                             = ws_sum_fee - ws_fee_previous_DueDate;
            ws_fee_accrued                                = ws_sum_fee - ws_fee_previous_Capitaliztion;
            ws_fee_previous_DueDate                       = (double)ws_sum_fee;
            // Status 2 bills and accrues nothing.
            if (thisLoan.Status                           == 2)
            {
                ws_interest_to_DueDate                    = (double)0.0;
                ws_fee_to_DueDate                         = (double)0.0;
                ws_interest_accrued                       = (double)0.0;
                ws_fee_accrued                            = (double)0.0;
                ws_sum_interest                           = (double)0.0;
                ws_sum_fee                                = (double)0.0;
            }
            // With an instalment of 5 000 and Percent_Last_Instalment 10, any closing balance up
            // to 5 500 is paid off as the last instalment.
            closing_Instalment                            = ws_instalment + ((ws_instalment * thisLoan.Percent_Last_Instalment) / 100);
            closing_Balance                               = thisLoan.Balance_to_be_repayed_from_now + ws_fee_to_capitalization + ws_interest_to_capitalization + ws_interst_in_advance;
                    
            // For the last instalment, the remaining interest is capitalised (do_capitalization
            // counts days up to this due date), and then the interest billed is rounded up.
            if (closing_Balance                           <= closing_Instalment)     // Last Instalment
            {
                Switch_Last_Instalment                    = true;
                do_capitalization();                                     // forced by Switch_Last_Instalment
                ws_interest                                = ws_interest_to_DueDate;
                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();
                    ws_interest_to_DueDate                 = ws_r;
                }
            }

            if (Switch_Last_Instalment == true)
            {
                // The last instalment is the whole remaining balance, cut to whole units.
                ws_instalment                             = (int)thisLoan.Balance_to_be_repayed_from_now;              // 2023.07.22 int
                thisLoan.Balance_to_be_repayed_from_now   = 0;
                Prepare_Last_instalment();
            }
            else
            {
                thisLoan.Balance_to_be_repayed_from_now   = (thisLoan.Balance_to_be_repayed_from_now - ws_instalment);
            }

            // A balance below zero capitalises once more, using the credit path below.
            if (thisLoan.Balance_to_be_repayed_from_now < 0)
            {
                Switch_Loan_in_Credit                     = true;
                do_capitalization();
            }
            // Principal paid is what is left of the instalment after interest and fee. A negative
            // ws_first_fee adds one fee back on the first row.
            ws_term_repayment                             = ws_instalment - ws_interest_to_DueDate - ws_fee_to_DueDate - ws_first_fee;
            if (Switch_Last_Instalment == true)
            {
                ws_help_balance = ws_instalment - ws_term_repayment - ws_interest_to_DueDate - ws_fee_to_DueDate;
            }
            else
            {
                // Otherwise the recorded balance includes interest and fees that are not yet
                // capitalised.
                ws_help_balance                           = thisLoan.Balance_to_be_repayed_from_now + ws_fee_to_capitalization + ws_interest_to_capitalization + ws_interst_in_advance;

            }

            // Capitalising at due dates, the balance already contains them; for other schedules
            // the figure is rounded to whole units.
            if(thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0)
            {
                ws_help_balance                           = thisLoan.Balance_to_be_repayed_from_now;
            }
            else
            {
                ws_help_balance                           = Math.Round(ws_help_balance, 0);
            }
            if (Switch_Loan_in_Credit == true)
            {
                Switch_Loan_in_Credit                     = false;
                ws_help_balance                           = thisLoan.Balance_to_be_repayed_from_now;
            }
            // The recorded balance is also passed through the daily rounding rule.
            ws_interest                                   = ws_help_balance;
            if (ws_interest != 0)
            {
                Round_up_Interest_Daily();
                ws_help_balance                           = ws_r;
            }

            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                Instalment_number                         = thisLoan.Instalments_Index - 1;
            }
            else
            {
                Instalment_number                         = thisLoan.Instalments_Index;
            }
            // The row number shown is the row index.
            Instalment_number                             = thisLoan.Instalments_Index;
            thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index]       = (string)Instalment_number.ToString();
            // Same culture-based date cutting as in Prepare_Last_instalment.
            string s1_                                    = dt_next_due_date.ToString();
            string date_                                  = s1_.Substring(0, 2).ToString() + s1_.Substring(3, 2).ToString() + s1_.Substring(6, 4).ToString();
            thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index]         = date_.ToString();
            thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index]     = ws_interest_to_DueDate;
            thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index]          = (int)ws_fee_to_DueDate + (int)ws_first_fee;
            ws_first_fee                                  = 0.0;                    // Is only paided first year
            thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index]   = (int)ws_term_repayment;
            thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index] = ws_help_balance;
            thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index]           = (int)ws_instalment;
            thisLoan.Instalment_Interest_Days_Array[thisLoan.Instalments_Index]         = ws_numberOfInterestDays;
            // The year row collects the payment in both its instalment and its to-pay fields;
            // Process_End_of_Year later turns the instalment field into principal.
            thisLoan.Year_Instalment_Array[thisLoan.Year_Index]       			        = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] + (int)ws_instalment;
            thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]     			        = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)ws_instalment;
            ws_Year_Sum_Interest                          = ws_Year_Sum_Interest        + ws_interest_to_DueDate;
            ws_Year_Sum_Fee                               = ws_Year_Sum_Fee             + (int)ws_fee_to_DueDate;
            ws_Year_Sum_Instalment                        = ws_Year_Sum_Instalment      + (int)ws_term_repayment;
            ws_Year_Sum_Balance_To_Be_Repayed             = ws_Year_Sum_Balance_To_Be_Repayed - ws_term_repayment;
            ws_Year_Sum_To_Be_Payed                       = ws_Year_Sum_To_Be_Payed     + (int)ws_instalment;
            ws_Instalment_Sum_Interest                    = ws_Instalment_Sum_Interest  + (int)ws_interest_to_DueDate;
            ws_Instalment_Sum_Fee                         = ws_Instalment_Sum_Fee       + (int)ws_fee_to_DueDate;
            ws_Instalment_Sum_Instalment                  = ws_Instalment_Sum_Instalment + (int)ws_term_repayment;
            ws_Instalment_Sum_Balance_To_Be_Repayed       = ws_Instalment_Sum_Balance_To_Be_Repayed - ws_term_repayment;
            ws_Instalment_Sum_To_Be_Payed                 = ws_Instalment_Sum_To_Be_Payed + (int)ws_instalment;
            // The previous row's balance, or the current balance when writing row 0.
            int instalmentTest = 0;
            if (thisLoan.Instalments_Index < 1)
            {
                instalmentTest = (int)thisLoan.Balance_to_be_repayed_from_now;
            }
            else
            {
                instalmentTest = (int)thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index - 1];
            }
            if (thisLoan.Instalments_Index > 0)
            {
                // The first row of a loan that capitalises at due dates keeps its figures. Other
                // rows take principal as the drop in recorded balance, and interest as what is
                // left of the payment after principal and fee. For example, with a balance falling
                // from 100 000 to 99 200, a payment of 1 500 and a fee of 25: principal 800,
                // interest 675.
                if (thisLoan.Instalments_Index == 1 && thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0)
                {

                }
                else
                {
                    thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index]    = instalmentTest - (int)thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index];
                    if (Switch_Last_Instalment == false || thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") != 0)
                    {
                        thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index]  = thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] - thisLoan.Instalment_Instalment_Array[thisLoan.Instalments_Index] - thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index];
                    }
                }
            }

            // Moves to the next due date only if this was not the last instalment.
            if (Switch_Last_Instalment == false)             // 2023.08.09
            {
                ws_dayNumberNextDueDate                       = ws_dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
                dt_next_due_date                              = dat360(ws_dayNumberNextDueDate);
                thisLoan.Instalments_Index                    = thisLoan.Instalments_Index + 1;
                ws_dayNumberPreviousDueDate                   = ws_dayNumberNextDueDate;
                ws_fee_to_DueDate                             = 0.0;                   // Is only paided first year

                // && binds tighter than ||, so this reads: (status "1" and index past
                // Number_of_Instalments) or index above 598. Either way the plan is forced to end.
                // The remaining balance is capitalised and booked as the payment of one more row,
                // and rate and fee are zeroed.
                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("1") == 0 &&
                    thisLoan.Instalments_Index > thisLoan.Number_of_Instalments || thisLoan.Instalments_Index > 598)
                {
                    do_capitalization();
                    ws_current_Interest_Rate                  = (double)0.0;
                    ws_fee                                    = (double)0.0;
                    Switch_Last_Instalment                    = true;
                    thisLoan.Instalments_Index                = thisLoan.Instalments_Index + 1;
                    thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index] = (int)thisLoan.Balance_to_be_repayed_from_now;
                    thisLoan.Balance_to_be_repayed_from_now   = 0;
                }
            }
        }


        //*********************************
        private void Calculate_Advance_Interest_for_Due()
        {
            // Works out the interest billed at a due date when capitalisation is on its own
            // schedule. The interest accrued since the last capitalisation is grossed up for
            // payment in advance. The balance after this instalment is then projected with all
            // pending amounts, and principal is the drop from the previous due date. Interest is
            // what remains of the instalment after fee and principal.
            ws_numberOfInterestDays                           = ws_dayNumberNextDueDate - ws_dayNumberPreviousCapitalization;
        // Gross-up: interest 1 000 at rate 6 over 90 days gives 1 000·100 / (100 − 1.5) = 1
        // 015.23, so the advance part is 15.23.
        ws_interst_in_advance                                 = (ws_interest_to_capitalization * 100) / (100 - ws_current_Interest_Rate * ws_numberOfInterestDays/360);  //Due ser nummerikk desimal div i Excel = V
        ws_interst_in_advance                                 = ws_interst_in_advance - ws_interest_to_capitalization;
        ws_fee_to_capitalization                              = ws_fee_to_capitalization + ws_fee;
        ws_fee_to_DueDate                                     = ws_fee_to_DueDate + ws_fee;
        double help1                                          = thisLoan.Balance_to_be_repayed_from_now - ws_instalment + ws_fee_to_capitalization + ws_interest_to_capitalization + ws_interst_in_advance;
        ws_interest                                           = help1;
        Round_up_Interest_at_kapitalization();
        help1                                                 = ws_r;
        // Previous projected balance 100 000 and new 99 300 give principal 700; with an instalment
        // of 1 500 and a fee of 25 the interest billed is 775.
        ws_term_repayment                                     = Balance_previous_duedate - help1;
        ws_interest_to_DueDate                                = ws_instalment - ws_fee_to_DueDate - ws_term_repayment;
        Balance_previous_duedate                              = help1;
    }


    //*********************************
    public void Check_Instalment_Changes()
        {
            // Applies a scheduled instalment change at a due date, either a percentage or a fixed
            // amount, and then schedules the next one. The count field can hold F, which skips the
            // first eligible due date and becomes G. G applies the change at every due date after
            // that. X applies changes without using up the count.
            if (thisLoan.Future_change_number_of_instalment_changes != "0" ||
                thisLoan.Future_change_instalment_change_interval != 0     ||
                thisLoan.Future_change_obsDate != ""
               )
            {
                if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "F")
                {
                    thisLoan.Future_change_number_of_instalment_changes = "G";
                }
                else if(thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G" || 
                   ws_dayNumberInstalmentChange       <= ws_dayNumberNextDueDate
                  )
                {
                    changes                           = changes + 1;
                    bool percent_change_done          = false;
                    if (thisLoan.Future_change_instalment_change_percent != 0)
                    {
                        // No percent change while still within the repayment-free periods, when
                        // there are no free periods and no change date, or before the change date.
                        if (thisLoan.Number_of_exempt_from_repayment >= thisLoan.Instalments_Index ||
                            thisLoan.Number_of_exempt_from_repayment == 0 && thisLoan.Future_change_obsDate.ToString().CompareTo("") == 0 ||
                            ws_dayNumberFutureChangeObsDate > ws_dayNumberNextDueDate
                           )
                        {
                            return;
                        }
                        if (ws_number_of_instalment_changes     > 0 || thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G")
                        {
                            // The rise is truncated to whole units: 5 000 with 3 percent becomes 5
                            // 150.
                            ws_instalment                 = ws_instalment + (int)((ws_instalment * thisLoan.Future_change_instalment_change_percent) / 100);
                            if (Switch_In_Finnts == false)
                            {
                                string s1_                = dt_next_due_date.ToString();
                                string dato_              = s1_.Substring(0, 2).ToString() + s1_.Substring(3, 2).ToString() + s1_.Substring(6, 4).ToString();
                                thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + (dato_ + ">txt058" + thisLoan.Future_change_instalment_change_percent.ToString() + ">txt059" + ws_instalment.ToString());
                            }
                            percent_change_done           = true;
                        }
                    }
                    if (percent_change_done == false)
                    {
                        // No amount change while still within the repayment-free periods.
                        if (thisLoan.Number_of_exempt_from_repayment >= thisLoan.Instalments_Index )
                        {
                            return;
                        }
                        else
                        {
                            if (ws_number_of_instalment_changes > 0 || thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() == "G")
                            {
                                ws_instalment             = ws_instalment + (int)thisLoan.Future_change_instalment_change_amount;
                                if (Switch_In_Finnts == false)
                                {
                                    string s1_            = dt_next_due_date.ToString();
                                    string dato_          = s1_.Substring(0, 2).ToString() + s1_.Substring(3, 2).ToString() + s1_.Substring(6, 4).ToString();
                                    thisLoan.CalculationComments                = thisLoan.CalculationComments + System.Environment.NewLine + (dato_ + ">txt060> " + ws_instalment.ToString());
                                }
                            }
                            // The instalment never exceeds what is left to repay.
                            if (ws_instalment                     > thisLoan.Balance_to_be_repayed_from_now)
                            {
                                ws_instalment     = (int)thisLoan.Balance_to_be_repayed_from_now;
                            }
                        }
                    }
                    // Uses up one change unless the count is X, and moves the change day on by the
                    // interval in 360-day years, so an interval of 2 moves it 720 days. An
                    // interval of 0 means no further change day.
                    if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() != "G")
                    {
                        if (thisLoan.Future_change_number_of_instalment_changes.ToUpper().ToString() != "X")
                        {
                            if (ws_number_of_instalment_changes  > 0)
                            {
                                ws_number_of_instalment_changes = ws_number_of_instalment_changes - 1;
                            }
                        }
                        int helpx2                        = thisLoan.Future_change_instalment_change_interval;
                        if (helpx2                        > 0)
                        {
                            ws_dayNumberInstalmentChange  = ws_dayNumberInstalmentChange + (helpx2 * 360);
                        }
                        else
                        {
                            ws_dayNumberInstalmentChange  = 0;
                        }
                    }
                    // With one change or none left, no further change day is kept.
                    if (ws_number_of_instalment_changes <= 1)
                    {
                        ws_dayNumberInstalmentChange      = 0;
                    }
                }
            }
        }


        //*********************************
        public void Calculate_dayNumberNextAction()
        {
            // The next action is the earlier of the next month end and the next due date, and a
            // tie goes to the due date. Month end 21660 and due 21675 give 21660.
            ws_dayNumberNextAction                        = ws_dayNumberNextEndOfMonth;
            if (ws_dayNumberNextEndOfMonth                >=  ws_dayNumberNextDueDate)
            {
                ws_dayNumberNextAction                    = ws_dayNumberNextDueDate;
            }
        }


        //*********************************
        public void Find_Any_Repayment_changes()
        {
            // Applies three kinds of dated change once their day is not after the next action day:
            // a new instalment, a new rate from a date, and a new rate or instalment on a running
            // loan. A rate change first accrues interest up to its day at the old rate, so
            // interest for a period is split at the change. A day number of 0 means nothing is
            // pending.
            DateTime YYYYMMDD_date;
            YYYYMMDD_date                                 = new DateTime();
            // A positive new instalment takes over from its change day. The value 999999999 is
            // treated as no new instalment here.
            if (ws_dayNumberInstalmentChange              <= ws_dayNumberNextAction &&
                ws_dayNumberInstalmentChange              != 0                      &&
                thisLoan.Future_change_new_instalment     != 0                      &&
                thisLoan.Future_change_new_instalment     > 0                       &&
                thisLoan.Future_change_new_instalment     != 999999999
               )
            {
                ws_instalment                             = thisLoan.Future_change_new_instalment;
                ws_dayNumberInstalmentChange              = 0;
            }
            // A rate change is pending while its date is set (not the default DateTime) and its
            // day number is non-zero and not after the next action.
            if (DateTime.Compare(dt_Future_change_new_interest_rate_from_date,YYYYMMDD_date) != 0 &&
                ws_dayNumberNewInterestRateFrom           <= ws_dayNumberNextAction &&
                ws_dayNumberNewInterestRateFrom           != 0
               )
            {
                changes                                   = changes + 1;

                if (kontinental_method == 1)
                {
                    ws_dayNumberNewInterestRateFrom       = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                else
                {
                    ws_dayNumberNewInterestRateFrom       = dnr360(dt_Future_change_new_interest_rate_from_date);
                }
                if (ws_dayNumberNewInterestRateFrom       <= ws_dayNumberNextAction &&
                    ws_dayNumberNewInterestRateFrom       != 0
                   )
                {
                    dat360(ws_dayNumberNewInterestRateFrom);
                    // For example, a change at day 21615 with the previous interest day 21600 and
                    // the next action 21630: 15 days at the old rate are added here, and
                    // Calculate_Interest adds the other 15 days at the new rate. A new rate of
                    // 999999999 only clears the pending change.
                    if (thisLoan.Future_change_new_interest_rate.ToString().CompareTo("999999999") != 0)
                    {
                        ws_numberOfInterestDays                   = ws_dayNumberNewInterestRateFrom - ws_dayNumberPreviousInterestCalculation;
                        ws_interest                               = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                        ws_calulated_Interest                     = ws_calulated_Interest + ws_interest;
                        ws_sum_interest                           = ws_sum_interest + ws_interest;
                        ws_interest_to_capitalization             = ws_interest_to_capitalization + ws_interest;
                        ws_current_Interest_Rate                  = thisLoan.Future_change_new_interest_rate;
                        ws_dayNumberPreviousInterestCalculation   = ws_dayNumberNewInterestRateFrom;
                    }
                    ws_dayNumberNewInterestRateFrom       = 0;
                }
            }

            // A new rate or a recalculated instalment for a running loan, from its own date.
            if (ws_dayNumberNewInterestRateOnRunningLoan != 0 &&
                ws_dayNumberNewInterestRateOnRunningLoan <= ws_dayNumberNextAction
               )
            {
                changes                 = 1;
                // 999.999 stands for no new rate, and only the instalment part below can apply.
                if (thisLoan.new_nominal_interest_rate_for_existing_loan != 999.999)
                {
                    ws_numberOfInterestDays                     = ws_dayNumberNewInterestRateOnRunningLoan - ws_dayNumberPreviousInterestCalculation;
                    ws_interest                                 = (thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * ws_numberOfInterestDays) / thisLoan.Below_fraction_line;
                    ws_current_Interest_Rate                    = thisLoan.new_nominal_interest_rate_for_existing_loan;
                    ws_calulated_Interest                       = ws_calulated_Interest + ws_interest;
                    ws_sum_interest                             = ws_sum_interest + ws_interest;
                    ws_interest_to_capitalization               = ws_interest_to_capitalization + ws_interest;
                    ws_dayNumberPreviousInterestCalculation     = ws_dayNumberNewInterestRateOnRunningLoan;
                    if (Switch_In_Finnts                        == false)
                    {
                        thisLoan.CalculationComments            = thisLoan.CalculationComments + System.Environment.NewLine + (">txt063>" + thisLoan.new_nominal_interest_rate_for_existing_loan.ToString() + ">txt064>" + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString());  
                    }
                    ws_dayNumberNewInterestRateOnRunningLoan = 0;
                    dt_New_Interest_Rate_on_Running_Loan    = YYYYMMDD_date;
                }
                // 9.999999999e+9 stands for no recalculated instalment.
                if (thisLoan.recalculated_instalment_on_existing_loan != 9.999999999e+9)
                {
                    if (Switch_In_Finnts == false)
                    {
                        thisLoan.CalculationComments            = thisLoan.CalculationComments + System.Environment.NewLine + (">txt061>" + thisLoan.recalculated_instalment_on_existing_loan.ToString() +  ">txt062>" + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString());
                    }
                    ws_instalment                   = thisLoan.recalculated_instalment_on_existing_loan;
                    ws_dayNumberNewInterestRateOnRunningLoan = 0;
                    dt_New_Interest_Rate_on_Running_Loan    = YYYYMMDD_date;
                }
            }
        }


        //*********************************
        public void Process_End_of_Year()
        {
            // Closes the current year row when the balance is not zero. It records the closing
            // balance and the year, turns the collected payments into principal, and opens the
            // next year with its end-of-year day. For the English method it also sets the interest
            // divisor from that year's length.
            int helX                                                             = 0;
            System.Globalization.Calendar[] jc                                   = new System.Globalization.Calendar[1];
            if (thisLoan.Balance_to_be_repayed_from_now                          != 0)
            {
                thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index]   = thisLoan.Balance_to_be_repayed_from_now;
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index]               = current_Year.ToString();
                // The year row's instalment field collects payments; subtracting the year's
                // interest and fee leaves the principal. For example, 18 000 − 4 800 − 300 = 12
                // 900.
                thisLoan.Year_Instalment_Array[thisLoan.Year_Index]              = thisLoan.Year_Instalment_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Interest_Array[thisLoan.Year_Index] - thisLoan.Year_Fee_Array[thisLoan.Year_Index];
                thisLoan.Year_Index                                              = thisLoan.Year_Index + 1;
                current_Year                                                     = current_Year + 1;

                if (english_method         == 1)
                {
                    thisLoan.CalculationComments                                 = thisLoan.CalculationComments + System.Environment.NewLine + (">txt077>");
                }
                thisLoan.Year_Repayment_Array[thisLoan.Year_Index]               = current_Year.ToString();
                jc[0]                                                            = new System.Globalization.JulianCalendar();
                helX                                                             = current_Year;
                int helx                                                         = jc[0].GetDaysInYear(helX); 
                // The English method uses 100 times the days in the new current year
                // as taken from JulianCalendar, that is 36500 or 36600.
                if (english_method                                               == 2)
                {
                    thisLoan.Below_fraction_line                                 = helx * 100;
                }
                // 31 December of the new year; dnr360 maps the 31st to day 30, so the end-of-year
                // day is the last day of the 360-day year.
                string current_date                                              = "31" + (thisLoan.currentDateSeparator) + "12" + (thisLoan.currentDateSeparator) + (current_Year.ToString());
                dt_end_of_year_date                                              = System.DateTime.Parse(current_date);
                ws_dayNumberEndOfYear                                            = dnr360(dt_end_of_year_date);
            }
        }


        //*********************************
        public void Find_First_End_of_Year() //compare with dnr360
        {
            // Sets current_Year and the first end-of-year day from the disbursement date for new
            // loans, or from the interest-calculated-to date for existing ones. For example, a
            // date in 2024 gives current_Year 2024 and day 21960.
            string current_status                                                = "";
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                    current_status                                               = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
            }
            else
            {
                    current_status                                               = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            DateTime date_bk                                                     = System.DateTime.Parse(current_status);
            int   helX                                                           = 0;
            helX                                                                 = date_bk.Year;
            current_Year                                                         = helX;
            current_status                                                       = "31" + (thisLoan.currentDateSeparator) + "12" + (thisLoan.currentDateSeparator) + helX.ToString();
            dt_end_of_year_date                                                  = System.DateTime.Parse(current_status);
            ws_dayNumberEndOfYear                                                = dnr360(dt_end_of_year_date);
        }


        //*********************************
        public void Find_Next_Due_date()
        {
            // Advances the eight-character ws_Next_Due_Date by the period in whole 30-day months
            // and moves the next due day on by the period. The second field is raised by the
            // number of months and wraps past 12 once into the next year. For example, "15112024"
            // with 90 days becomes "15022025".
            int helpMonth                                                        = 0;
            int helpYear                                                         = 0;
            int heltall                                                          = 0;
            int helperHeltall                                                    = 0;
            helpMonth                                                            = int.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
            int helpDay                                                          = int.Parse(ws_Next_Due_Date.Substring(2, 2).ToString());
            helpYear                                                             = int.Parse(ws_Next_Due_Date.Substring(4, 4).ToString());
            heltall                                                              = helpMonth;
            helperHeltall                                                        = helpDay + (thisLoan.Number_of_days_between_Instalments / 30);
                             next_yyyy                                           = helpYear;
            if (helperHeltall                                                    > 12)
            {
                helperHeltall                                                    = helperHeltall - 12;
                             next_yyyy                                           = helpYear + 1;
            }
            if (heltall                                                          < 10)
            {
                ws_Next_Due_Date                                                 = ("0" + heltall.ToString());
            }
            else
            {
                ws_Next_Due_Date                                                 = heltall.ToString();
            }
            if (helperHeltall                                                    < 10)
            {
                ws_Next_Due_Date                                                 = ws_Next_Due_Date.ToString() + "0" + helperHeltall.ToString();
            }
            else
            {
                ws_Next_Due_Date                                                 = ws_Next_Due_Date.ToString() + helperHeltall.ToString();
            }
            ws_Next_Due_Date                                                     = ws_Next_Due_Date.ToString() + next_yyyy.ToString();
            ws_dayNumberNextDueDate                                              = ws_dayNumberNextDueDate + thisLoan.Number_of_days_between_Instalments;
        }


        //*********************************
        public void Calculate_Last_Instalment()
        {
            // Closes the last year row and balances the instalment totals. Normally any difference
            // between the opening balance (row 0) and the principal totals is moved from the
            // interest sum into the principal sum. For example, an opening balance of 100 000
            // against a principal total of 99 990, with row 0 principal 0, moves 10. Existing
            // loans with more instalments than capitalisations, whose next due date does not start
            // with 30, instead clear row 0's amounts and the three sums.
            thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index]       = thisLoan.Balance_to_be_repayed_from_now;
            thisLoan.Year_Instalment_Array[thisLoan.Year_Index]                  = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] - (int)thisLoan.Year_Interest_Array[thisLoan.Year_Index] - thisLoan.Year_Fee_Array[thisLoan.Year_Index];
            double helpp;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW")           != 0)
            {
                // The first two characters of ws_Next_Due_Date.
                int testi                                                        = int.Parse(ws_Next_Due_Date.Substring(0, 2).ToString());
                if (thisLoan.Number_of_capitalization_each_year                 != thisLoan.Number_of_Instalments_each_year && testi != 30)
                {
                    thisLoan.Instalment_Interest_Array[0]                        = 0;
                    thisLoan.Instalment_Fee_Array[0]                             = 0;
                    thisLoan.Instalment_Instalment_Array[0]                      = 0;
                    ws_Instalment_Sum_Interest                                   = 0;
                    ws_Instalment_Sum_Fee                                        = 0;
                    ws_Instalment_Sum_Instalment                                 = 0;
                }
                else
                {
                    helpp                                                        = (thisLoan.Instalment_Balance_To_Be_Repayed_Array[0] - ws_Instalment_Sum_Instalment);
                    helpp                                                        = helpp + thisLoan.Instalment_Instalment_Array[0];   //Fiks 2007.10.30   
                    if (helpp != 0)                                             
                    {
                        ws_Instalment_Sum_Instalment                             = ws_Instalment_Sum_Instalment + (int)helpp;
                        ws_Instalment_Sum_Interest                               = ws_Instalment_Sum_Interest   - (int)helpp;
                    }
                }
            }
            else
            {
                helpp                                                        = (thisLoan.Instalment_Balance_To_Be_Repayed_Array[0] - ws_Instalment_Sum_Instalment);
                helpp                                                        = helpp + thisLoan.Instalment_Instalment_Array[0];   //Fiks 2007.10.30   
                if (helpp != 0)
                {
                    ws_Instalment_Sum_Instalment                             = ws_Instalment_Sum_Instalment + (int)helpp;
                    ws_Instalment_Sum_Interest                               = ws_Instalment_Sum_Interest   - (int)helpp;
                }
            }
        }


        //*********************************
        public void Calculate_zero_Instalment()
        {
            // Prepares the state for a plan run: the starting balance, row 0, the day numbers of
            // the first due date, month end, capitalisation, change dates and administration fee,
            // and the running interest and fee totals. New loans, and those flagged
            // newLoanAsExisting, start at disbursement with row 0 as the disbursement row.
            // Existing loans start at the interest-calculated-to date, carry over incurred
            // interest and fees, and seed the year row from this year's figures. Both paths end
            // with the same closing test.
            ws_fee                                                               = thisLoan.Instalment_Fee;
            ws_instalment                                                        = thisLoan.Instalment_on_loan;
            try
            {
                // An unparsable count leaves ws_number_of_instalment_changes as it was.
                ws_number_of_instalment_changes                                  = Int32.Parse(thisLoan.Future_change_number_of_instalment_changes.ToString());
            }
            catch
            {
                ws_start_number_of_istalment_changes                             = 0;
            }
            string current_date = " ";
            if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES")           == 0 || // 2023.07.21 New status
                (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS")       != 0 && 
                 thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING")     != 0
                )
               )
            {
                current_date                                                     = " ";
                current_date                                                     = thisLoan.date_for_disbursement.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                dt_Old_Interest_Date                                             = System.DateTime.Parse(current_date);
                if (kontinental_method                                           == 1)
                {
                    ws_dayNumberDisbursment                                      = dnr360(dt_Old_Interest_Date);
                }
                else
                {
                    ws_dayNumberDisbursment                                      = dnr360(dt_Old_Interest_Date);
                }
                current_date                                                     = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
                dt_Next_Interest_Date                                            = System.DateTime.Parse(current_date);
                thisLoan.date_last_due_date                                      = dt_next_due_date.ToString();
                if (kontinental_method                                           == 1)
                {
                    ws_dayNumberNextDueDate                                      = dnr360(dt_Next_Interest_Date);
                    ws_dayNumberNextInterestCalculation                          = ws_dayNumberNextDueDate;
                    ws_dayNumberPreviousInterestCalculation                      = ws_dayNumberDisbursment; 
                }
                else
                {
                    ws_dayNumberNextDueDate                                      = dnr360(dt_Next_Interest_Date);
                    ws_dayNumberNextInterestCalculation                          = ws_dayNumberNextDueDate;
                    ws_dayNumberPreviousInterestCalculation                      = ws_dayNumberDisbursment;                  
                }
                // Until Calculate_dayNumberNextAction runs, the first action is the first due
                // date.
                ws_dayNumberNextAction                                           = ws_dayNumberNextDueDate;

                // Validation method 1 starts interest one day earlier, adding one extra interest
                // day to the first period.
                if (thisLoan.ValidationMethod.ToUpper().CompareTo("1")          == 0)
                {
                    ws_dayNumberPreviousInterestCalculation                      = ws_dayNumberPreviousInterestCalculation - 1;
                }
                thisLoan.Balance_to_be_repayed_from_now                          = thisLoan.Current_Balance;
                ws_balance                                                       = thisLoan.Current_Balance;
                Balance_previous_duedate                                         = thisLoan.Current_Balance;
                              // Row 0 is the disbursement: its date, the arrangement fee as fee
                              // and payment, and the full balance. The fee is also counted in the
                              // year and instalment totals.
                              thisLoan.Instalment_Number_Array[thisLoan.Instalments_Index]                 = ">txt088>";
                              thisLoan.Instalment_Date_Array[thisLoan.Instalments_Index]                   = thisLoan.date_for_disbursement;
                              thisLoan.Instalment_Interest_Array[thisLoan.Instalments_Index]               = 0;
                              thisLoan.Instalment_Fee_Array[thisLoan.Instalments_Index]                    = thisLoan.Arrangement_fee;
                              thisLoan.Year_Instalment_Array[thisLoan.Year_Index]                          = thisLoan.Arrangement_fee;
                              thisLoan.Instalment_Balance_To_Be_Repayed_Array[thisLoan.Instalments_Index]  = thisLoan.Balance_to_be_repayed_from_now;
                              thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index]            = thisLoan.Arrangement_fee;
                              thisLoan.Year_Repayment_Array[thisLoan.Year_Index]                           = thisLoan.date_next_due_date.Substring(4, 4).ToString(); 
                              thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]                         = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                              thisLoan.Year_Fee_Array[thisLoan.Year_Index]                                 = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + thisLoan.Arrangement_fee;
                              ws_Instalment_Sum_Fee                                                        = ws_Instalment_Sum_Fee + thisLoan.Arrangement_fee;
                              ws_Instalment_Sum_To_Be_Payed                                                = ws_Instalment_Sum_To_Be_Payed + thisLoan.Arrangement_fee;
                              ws_Year_Sum_Fee                                                              = ws_Year_Sum_Fee + thisLoan.Arrangement_fee;
                              ws_Year_Sum_Balance_To_Be_Repayed                                            = thisLoan.Balance_to_be_repayed_from_now;
                              ws_Year_Sum_To_Be_Payed                                                      = ws_Year_Sum_To_Be_Payed + thisLoan.Arrangement_fee;

                // Change dates are turned into day numbers. For newLoanAsExisting loans, the
                // new-rate date also becomes the instalment-change day.
                if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                {
                    current_date                     = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();
                    dt_Future_change_new_interest_rate_from_date = System.DateTime.Parse(current_date);
                    ws_dayNumberNewInterestRateFrom  = dnr360(dt_Future_change_new_interest_rate_from_date);
                    if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
                    {
                        ws_dayNumberInstalmentChange = ws_dayNumberNewInterestRateFrom;
                    }
                }
                if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0)
                {
                           current_date              = thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();
                    dt_New_Interest_Rate_on_Running_Loan = System.DateTime.Parse(current_date);
                    ws_dayNumberNewInterestRateOnRunningLoan = dnr360(dt_New_Interest_Rate_on_Running_Loan);
                }

                // The first month end is day 30 of the disbursement month. For February,
                // FixStringDate shortens the date until it parses, and daysToBeAdded puts the lost
                // days back. 30/02/2023 becomes 28/02/2023, day 21298, plus 2 gives 21300.
                string dailer_date_kjor                      = "30" + (thisLoan.currentDateSeparator) + 
                                                                thisLoan.date_for_disbursement.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + 
                                                                thisLoan.date_for_disbursement.Substring(4, 4).ToString();

                      current_date                           = FixStringDate(dailer_date_kjor);

                DateTime cc                                  = System.DateTime.Parse(current_date);
                ws_dayNumberNextEndOfMonth                   = dnr360(cc);
                ws_dayNumberNextEndOfMonth                   = ws_dayNumberNextEndOfMonth + daysToBeAdded;
                // The administration fee day is one 360-day year after the first month end.
                ws_dayNumberNextAdmFee                       = ws_dayNumberNextEndOfMonth + 360;
                cc                                           = dat360(ws_dayNumberNextAdmFee);

                if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                {
                    current_date                             = thisLoan.Future_change_obsDate.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                    dt_InstalmentChange                      = System.DateTime.Parse(current_date);
                    ws_dayNumberInstalmentChange             = dnr360(dt_InstalmentChange);
                }

                // The second field of the disbursement date chooses the first capitalisation day
                // for two or four capitalisations a year.
                int main_day                                 = int.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString());
                if (thisLoan.Number_of_capitalization_each_year == 0)
                {
                    ws_dayNumberNextCapitalization           = 0;
                    ws_Number_of_Capitalization_Days         = 0;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 1)
                {
                    // A single yearly capitalisation happens on day 30 of month 12 of the first
                    // year.
                    string date_bk                           = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "12" + DateTimeFormatInfo.CurrentInfo.DateSeparator + (dt_end_of_year_date.Year.ToString());
                    DateTime date_bl                         = System.DateTime.Parse(date_bk);
                    ws_dayNumberNextCapDay                   = dnr360(date_bl);
                    ws_dayNumberNextCapitalization           = ws_dayNumberNextCapDay;
                    ws_Number_of_Capitalization_Days         = 360;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 2)
                {
                    // Half-yearly: second field below 7 gives 30 June, otherwise the year end.
                    if (main_day                       < 7)
                    {
                        string date_bk                       = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "06" + DateTimeFormatInfo.CurrentInfo.DateSeparator + (dt_end_of_year_date.Year.ToString());
                        DateTime date_bl                     = System.DateTime.Parse(date_bk);
                        ws_dayNumberNextCapDay               = dnr360(date_bl);
                        ws_dayNumberNextCapitalization       = ws_dayNumberNextCapDay;
                    }
                    else
                    {
                        ws_dayNumberNextCapDay               = ws_dayNumberEndOfYear;
                    }
                    ws_Number_of_Capitalization_Days         = (int)180;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 4)
                {
                    // Quarterly: the first quarter end on or after the month. With the year end at
                    // 21960, the results are 21690 (30 Mar), 21780 (30 Jun), 21870 (30 Sep) or
                    // 21960.
                    if (main_day                       < 4)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 270);
                    }
                    else if (main_day                  < 7)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 180);
                    }
                    else if (main_day                  < 10)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 90);
                    }
                    else
                    {
                        ws_dayNumberNextCapDay               = ws_dayNumberEndOfYear;
                    }
                    ws_Number_of_Capitalization_Days         = (int)90;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 12)
                {
                    ws_Number_of_Capitalization_Days         = (int)30;
                    // Monthly capitalisation follows the month ends.
                    ws_dayNumberNextCapDay                   = ws_dayNumberNextEndOfMonth;
                }
                ws_dayNumberFirstCapitalizationDate          = ws_dayNumberNextCapDay;
                // Capitalising at due dates overrides the schedule, putting capitalisation on the
                // due dates with the instalment period.
                if (thisLoan.Capitalization_At_Due_Date.ToUpper().CompareTo("Y") == 0) //# 2009.05.01 Added 
                {
                    ws_dayNumberNextCapitalization           = ws_dayNumberNextDueDate;
                    ws_dayNumberNextCapDay                   = ws_dayNumberNextDueDate;
                    ws_Number_of_Capitalization_Days         = thisLoan.Number_of_days_between_Instalments;
                }
                Switch_First_Year                            = 1;
            }
            else
            {
                current_date                                 = " ";
                current_date                                 = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
                // An existing loan's next due day comes from the input date, corrected for a
                // shortened February date.
                DateTime dt_temp                             = System.DateTime.Parse(FixStringDate(current_date));
                ws_dayNumberNextDueDate                      = dnr360(dt_temp);
                ws_dayNumberNextDueDate                      = ws_dayNumberNextDueDate + daysToBeAdded;
                
                
                // The first month end is day 30 of the month of the interest-calculated-to date.
                string datoe                                 = "30" + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + 
                                                               thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + 
                                                               thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                           dt_temp                           = System.DateTime.Parse(FixStringDate(datoe));
                ws_dayNumberNextEndOfMonth                   = dnr360(dt_temp);
                ws_dayNumberNextEndOfMonth                   = ws_dayNumberNextEndOfMonth + daysToBeAdded;
                // Interest is next calculated at whichever comes first, the due date or the month
                // end.
                if (ws_dayNumberNextDueDate                  > ws_dayNumberNextEndOfMonth)
                {
                    ws_dayNumberNextInterestCalculation      = ws_dayNumberNextEndOfMonth;
                }
                else
                {
                    ws_dayNumberNextInterestCalculation      = ws_dayNumberNextDueDate;
                }
                current_date                                 = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + 
                                                               thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + 
                                                               thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
                dt_temp                                      = System.DateTime.Parse(current_date);
                ws_dayNumberPreviousInterestCalculation      = dnr360(dt_temp);
                thisLoan.Balance_to_be_repayed_from_now      = thisLoan.Current_Balance;
                ws_balance                                   = thisLoan.Current_Balance;

                // Interest already incurred is carried into the totals and awaits capitalisation.
                ws_sum_interest                              = ws_sum_interest           + thisLoan.Incurred_Interest;
                ws_interest_to_capitalization                = ws_sum_interest;
                // The fee total includes the incurred fee and this instalment's fee; ws_first_fee
                // offsets that fee in the first row.
                ws_sum_fee                                   = thisLoan.Incurred_Fee     + ws_fee;
                ws_first_fee                                 =(ws_fee * -1);            
                ws_fee_previous_Capitaliztion                = thisLoan.Fee_Balance;     
                ws_fee_to_capitalization                     = ws_fee;
                      thisLoan.Instalments_Index             = 0;
                      // The balance to repay includes fees not yet capitalised.
                      thisLoan.Balance_to_be_repayed_from_now= thisLoan.Current_Balance + thisLoan.Fee_Balance; 
                      thisLoan.Year_Repayment_Array[thisLoan.Year_Index]             = thisLoan.date_next_due_date.Substring(4, 4).ToString(); 
                      // The year row is labelled with today's year, the later assignment winning.
                      thisLoan.Year_Repayment_Array[thisLoan.Year_Index]             = dt_date_today.Year.ToString();
                      // The year row starts from the interest, fees and payments already booked
                      // this year.
                      thisLoan.Year_Interest_Array[thisLoan.Year_Index]              = thisLoan.Interest_capitalized_this_Year;
                      thisLoan.Year_Fee_Array[thisLoan.Year_Index]                   = (int)thisLoan.Fee_capitalized_this_Year;
                      thisLoan.Year_Instalment_Array[thisLoan.Year_Index]            = (int)thisLoan.Payed_instalment_this_Year;
                      thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]           = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)thisLoan.Interest_capitalized_this_Year + (int)thisLoan.Fee_capitalized_this_Year;
                // Arrears are added to what the current year has to pay.
                if (Switch_Arrears == 1)
                {
                      thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]           = thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index] + (int)arrears_amount;
                }
                      ws_Instalment_Sum_Balance_To_Be_Repayed                        = thisLoan.Balance_to_be_repayed_from_now;
                      ws_Instalment_Sum_To_Be_Payed                                  = thisLoan.Instalment_To_Be_Payed_Array[thisLoan.Instalments_Index]; 
                      ws_Year_Sum_Interest                                           = thisLoan.Interest_capitalized_this_Year; 
                      ws_Year_Sum_Fee                                                = (int)thisLoan.Fee_capitalized_this_Year; 
                      ws_Year_Sum_To_Be_Payed                                        = (int)thisLoan.Payed_instalment_this_Year;
                      ws_Year_Sum_To_Be_Payed                                        = ws_Year_Sum_To_Be_Payed + (int)thisLoan.Interest_capitalized_this_Year;
                      ws_Year_Sum_To_Be_Payed                                        = ws_Year_Sum_To_Be_Payed + (int)thisLoan.Fee_capitalized_this_Year;
                      ws_Year_Sum_Balance_To_Be_Repayed                              = thisLoan.Balance_to_be_repayed_from_now;
                      thisLoan.Year_To_Be_Payed_Array[thisLoan.Year_Index]           = ws_Year_Sum_To_Be_Payed;

                if (thisLoan.Future_change_new_interest_rate_from_date.CompareTo("") > 0)
                {
                    current_date                    = (thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2)).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();
                    dt_temp                         = System.DateTime.Parse(current_date);
                            dt_Future_change_new_interest_rate_from_date  = System.DateTime.Parse(current_date);
                    ws_dayNumberNewInterestRateFrom = dnr360(dt_temp);
                    // A change date that is already past today is dropped; 0 means no pending
                    // change.
                    if (ws_dayNumberNewInterestRateFrom < ws_dayNumberToday)
                    {
                        ws_dayNumberNewInterestRateFrom = 0;
                    }
                }
                if (thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0 &&
                    thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("0") > 0
                   )
                {
                    current_date                     = (thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(0, 2)).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.date_for_new_interest_rate_on_existing_loan.Substring(4, 4).ToString();
                    dt_temp                          = System.DateTime.Parse(current_date);
                    ws_dayNumberNewInterestRateOnRunningLoan = dnr360(dt_temp);
                    if (ws_dayNumberNewInterestRateOnRunningLoan < ws_dayNumberToday)
                    {
                        ws_dayNumberNewInterestRateOnRunningLoan = 0;
                    }
                }
                try
                {
                    // An unparsable change date stops the calculation with Status 9 and a note.
                    if (thisLoan.Future_change_obsDate.CompareTo("") > 0)
                    {
                        current_date                = (thisLoan.Future_change_obsDate.Substring(0,2)).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Future_change_obsDate.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                        dt_temp                     = System.DateTime.Parse(current_date);
                        ws_dayNumberFutureChangeObsDate = dnr360(dt_temp);
                        ws_dayNumberInstalmentChange    = ws_dayNumberFutureChangeObsDate;
                    }
                }
                catch
                {
                    thisLoan.Status                 = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + ">txt067>" + thisLoan.Future_change_obsDate.ToString() + ".";
                }
                // Here the capitalisation schedule is chosen from the second field of today's
                // date.
                int main_day                             = int.Parse(thisLoan.date_today.Substring(2, 2).ToString());
                if (thisLoan.Number_of_capitalization_each_year == 0)
                {
                    ws_dayNumberNextCapitalization           = 0;
                    ws_Number_of_Capitalization_Days         = 0;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 1)
                {
                    string date_bk                           = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "12" + DateTimeFormatInfo.CurrentInfo.DateSeparator + thisLoan.date_today.Substring(4, 4).ToString();
                    DateTime date_bl                         = System.DateTime.Parse(date_bk);
                    ws_dayNumberNextCapDay                   = dnr360(date_bl);
                    ws_Number_of_Capitalization_Days         = 360;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 2)
                {
                    if (main_day                       < 7)
                    {
                        string date_bk                       = "30" + DateTimeFormatInfo.CurrentInfo.DateSeparator + "06" + DateTimeFormatInfo.CurrentInfo.DateSeparator + (dt_end_of_year_date.Year.ToString());
                        DateTime date_bl                     = System.DateTime.Parse(date_bk);
                        ws_dayNumberNextCapDay               = dnr360(date_bl);
                    }
                    else
                    {
                        ws_dayNumberNextCapDay               = ws_dayNumberEndOfYear;
                    }
                    ws_Number_of_Capitalization_Days         = 90 + 90;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 4)
                {
                    if (main_day                       < 4)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 270);
                    }
                    else if (main_day                  < 7)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 180);
                    }
                    else if (main_day                  < 10)
                    {
                        ws_dayNumberNextCapDay               = (ws_dayNumberEndOfYear - 90);
                    }
                    else
                    {
                        ws_dayNumberNextCapDay               = ws_dayNumberEndOfYear;
                    }

                    ws_Number_of_Capitalization_Days         = 90;
                }
                else if (thisLoan.Number_of_capitalization_each_year == 12)
                {
                    ws_Number_of_Capitalization_Days         = 30;
                    ws_dayNumberNextCapDay                   = ws_dayNumberNextEndOfMonth;
                }
                ws_dayNumberFirstCapitalizationDate              = ws_dayNumberNextCapDay;
                // The administration fee day starts at day 30 of the disbursement month in today's
                // year.
                string dailer_date_kjor                          = "30" + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.date_for_disbursement.Substring(2, 2).ToString() + (DateTimeFormatInfo.CurrentInfo.DateSeparator) + thisLoan.date_today.Substring(4, 4).ToString();
                           current_date                          = FixStringDate(dailer_date_kjor);
                DateTime dt_temp2                    = System.DateTime.Parse(current_date);
                       ws_dayNumberNextAdmFee                    = dnr360(dt_temp2);
                       ws_dayNumberNextAdmFee                    = ws_dayNumberNextAdmFee + daysToBeAdded;
                Switch_First_Year                    = 1;
                // Moves the fee day on by whole years until it is not before the next due date.
                // For example, 21330 against a due day of 21675 becomes 21690, with the step
                // recorded in Switch_First_Year.
                while (ws_dayNumberNextAdmFee        < ws_dayNumberNextDueDate)
                {
                    ws_dayNumberNextAdmFee           = ws_dayNumberNextAdmFee + 360;
                    Switch_First_Year                = 9;
                }
            }
            //NULLSTILLING
            ws_dayNumberPreviousCapitalization       = ws_dayNumberNextCapDay - ws_Number_of_Capitalization_Days;
            ws_dayNumberNextCapitalization           = ws_dayNumberFirstCapitalizationDate;
            // The first capitalisation period cannot start before disbursement, so a loan
            // disbursed mid-period counts interest from disbursement.
            if (ws_dayNumberPreviousCapitalization   < ws_dayNumberDisbursment)
            {       
                ws_dayNumberPreviousCapitalization   = ws_dayNumberDisbursment;
            }
            if (thisLoan.Status == 2)
            {                           
                ws_interest_to_DueDate               = (double)0.0;
                ws_fee_to_DueDate                    = (double)0.0;
                ws_interest_accrued                  = (double)0.0;
                ws_fee_accrued                       = (double)0.0;
                ws_sum_interest                      = (double)0.0;
                ws_sum_fee                           = (double)0.0;
            }

            // If the first instalment already covers the opening balance, the interest is
            // capitalised now, and the instalment becomes the whole balance.
            closing_Instalment                       = thisLoan.Instalment_on_loan + ((thisLoan.Instalment_on_loan * thisLoan.Percent_Last_Instalment) / 100);
            closing_Balance                          = ws_balance + ws_interest_accrued + ws_fee_accrued;

            if (closing_Instalment                   >= closing_Balance)  //Instalment_number == number instalments
            {
                do_capitalization();
                ws_interest                          = ws_interest_to_DueDate;
                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();
                    ws_interest_to_DueDate           = ws_r;
                }
                ws_instalment                        = (int)thisLoan.Balance_to_be_repayed_from_now;
            }
            // New loans and newLoanAsExisting loans have row 0 as the disbursement row, so their
            // first instalment row is 1.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0 ||     //----   Fixed 2009.04.23 to get the right balance
                thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0        //----   New status 2023.07.21
               )
            {
                thisLoan.Instalments_Index = thisLoan.Instalments_Index + 1;
            }
            // One day's interest on the starting balance at the current rate.
            thisLoan.Interest_To_Day = thisLoan.Balance_to_be_repayed_from_now * ws_current_Interest_Rate * 1 / thisLoan.Below_fraction_line; 
            Switch_First_Year        = 1;
        }


        //*********************************
        private void do_capitalization()
        {
            // Adds the interest accrued since the last capitalisation, grossed up for payment in
            // advance, and the fees since then to the balance to repay. It then records them in
            // the year row and moves the capitalisation days one period on. The days used for the
            // gross-up are normally one capitalisation period. If that period would start before
            // disbursement, the count runs from disbursement to the capitalisation day. With
            // 90-day periods, next capitalisation 21690 and disbursement 21615, the count is 75.
            if ((ws_dayNumberNextCapitalization - ws_Number_of_Capitalization_Days) < ws_dayNumberDisbursment)
            {
                ws_numberOfInterestDays = ws_dayNumberNextCapDay - ws_dayNumberDisbursment;
            }
            else
            {
                ws_numberOfInterestDays = ws_Number_of_Capitalization_Days;
            }
            // The last instalment counts from the start of the current capitalisation period to
            // the due date.
            if (Switch_Last_Instalment == true)
            {
                ws_numberOfInterestDays = ws_dayNumberNextDueDate - (ws_dayNumberNextCapitalization - ws_Number_of_Capitalization_Days);
            }

            // Gross-up for interest paid in advance: interest 2 000 at rate 6 over 180 days gives
            // 2 000·100 / 97 = 2 061.86, so 61.86 is added.
            ws_interst_in_advance                                   = (ws_interest_to_capitalization * 100) / (100 - ws_current_Interest_Rate * ws_numberOfInterestDays/360);
            ws_interst_in_advance                                   = ws_interst_in_advance - ws_interest_to_capitalization;
            ws_interest_to_capitalization                           = ws_interest_to_capitalization + ws_interst_in_advance;
            // Rounded by the capitalisation rule when one is set.
            if (thisLoan.RoundOff_at_Capitalization                 != 0)
            {
                ws_interest                                         = ws_interest_to_capitalization;
                if (ws_interest != 0)
                {
                    Round_up_Interest_at_kapitalization();
                    ws_interest_to_capitalization                   = ws_r;
                }
            }

            thisLoan.Balance_to_be_repayed_from_now                 = thisLoan.Balance_to_be_repayed_from_now + ws_interest_to_capitalization;
            ws_interest_previous_capitalization                     = ws_interest_to_capitalization;
            // Fees since the last capitalisation join the balance as well.
            ws_fee_to_capitalization                                = ws_sum_fee - ws_fee_previous_Capitaliztion;
            thisLoan.Balance_to_be_repayed_from_now                 = thisLoan.Balance_to_be_repayed_from_now + ws_fee_to_capitalization;
            ws_sum_fee_capitalized                                  = ws_sum_fee_capitalized + ws_fee_to_capitalization;
            ws_fee_previous_Capitaliztion                           = ws_sum_fee;

            // The year row gets the capitalised interest, and its fee too except at the last
            // instalment, plus the new balance.
            thisLoan.Year_Interest_Array[thisLoan.Year_Index]       = thisLoan.Year_Interest_Array[thisLoan.Year_Index] + ws_interest_to_capitalization;
            if (Switch_Last_Instalment == false)
            {
                thisLoan.Year_Fee_Array[thisLoan.Year_Index]        = thisLoan.Year_Fee_Array[thisLoan.Year_Index] + (int)ws_fee_to_capitalization;
            }
            thisLoan.Year_Balance_To_Be_Repayed_Array[thisLoan.Year_Index]       = thisLoan.Balance_to_be_repayed_from_now;
            // Both capitalisation days move one period on. The previous capitalisation day becomes
            // the day just passed, which Calculate_Advance_Interest_for_Due counts from.
            ws_dayNumberPreviousCapitalization                      = ws_dayNumberNextCapitalization;
            ws_dayNumberNextCapitalization                          = ws_dayNumberNextCapitalization + ws_Number_of_Capitalization_Days;
            ws_dayNumberPreviousCapitalization                      = ws_dayNumberNextCapDay;
            ws_dayNumberNextCapDay                                  = ws_dayNumberNextCapDay + ws_Number_of_Capitalization_Days;
            // The accumulators restart for the next period.
            ws_interest_to_capitalization                           = (double)0.0;
            ws_fee_to_capitalization                                = (double)0.0;
        }


        //*********************************
        public void Finnts()
        {
            // Dispatches to a solver for the missing figure. If there is no balance (or only the
            // arrangement fee) but an instalment, the loan amount is solved. If there is a balance
            // but no instalment and no free periods, the instalment is solved. A running loan
            // flagged INSTALMENT gets a new instalment. More than 599 instalments is refused with
            // Status 9.
            Switch_In_Finnts = true;
            if (thisLoan.Number_of_Instalments     > 599)
            {
                    thisLoan.CalculationComments   = thisLoan.CalculationComments + System.Environment.NewLine + (">txt068>" + thisLoan.Instalment_on_loan.ToString()); // Calculated repayment period to long. Consider to increase instalment
                    thisLoan.Status                = 9;
            }
            else
            {
                if ((thisLoan.Current_Balance       == 0.0 || thisLoan.Current_Balance == thisLoan.Arrangement_fee) && 
                     thisLoan.Instalment_on_loan    > 0 && 
                     thisLoan.termin_interest_rate  > 0 && 
                     thisLoan.Number_of_Instalments > 0)
                {
                    // Solves the loan amount from the instalment.
                    calculate_Loan_Amount();
                }
                else if ((thisLoan.Current_Balance  == thisLoan.Arrangement_fee ) && 
                     thisLoan.Instalment_on_loan    > 0 && 
                     thisLoan.Number_of_Instalments > 0)
                {
                    calculate_Loan_Amount();
                }
                else if (thisLoan.Instalment_on_loan == 0 && 
                     thisLoan.Current_Balance        > 0 &&
                     thisLoan.Number_of_Instalments  > 0 &&
                     thisLoan.Number_of_exempt_from_repayment == 0
                )
                {
                    // After the instalment is solved, the plan state is reset so the final run
                    // starts fresh.
                    calculate_Instalment_On_Loan();
                    ws_instalment                   = thisLoan.Instalment_on_loan;
                    Initialize_Initial_Items_after_Instalment_Calculation();
                }
                else if (thisLoan.Status_if_loan_is_running.ToString().ToUpper().CompareTo("INSTALMENT") == 0)
                {
                    calculate_Instalment_on_running_Loan();
                }
            }
        }


        //*********************************
        private void calculate_Loan_Amount()
        {
            // Solves the loan amount that a given instalment repays in Number_of_Instalments
            // periods. It starts from the annuity present value, runs the plan, and adjusts the
            // amount if the plan needs a different number of instalments, with at most ten reruns.
            double helper_1                         = 0.0;
            double helper_2                         = 0.0;
            double diffe                            = 0;

            // A zero rate is replaced by a tiny one to avoid dividing by zero.
            if (thisLoan.termin_interest_rate       == 0)
            {
                thisLoan.termin_interest_rate       = 0.00001;
            }
            // Present value of the instalment less its fee. 1 000 a period at 0.005 over 12
            // periods gives 1 000·(1 − 1.005^−12)/0.005 ≈ 11 618.94.
            helper_1                                = Math.Pow(1 + thisLoan.termin_interest_rate, thisLoan.Number_of_Instalments);
            helper_2                                = 1 / helper_1;
            diffe                                   = ((thisLoan.Instalment_on_loan - thisLoan.Instalment_Fee) * (1 - helper_2)) / thisLoan.termin_interest_rate;
            // The arrangement fee is deducted and 1 added, giving 11 619.94 for the example with
            // no fee. Capitalisation rounding mode 1 then gives 11 620.
            diffe                                   = diffe - thisLoan.Arrangement_fee + 1; 
            ws_interest                             = diffe;
            if (ws_interest != 0)
            {
                Round_up_Interest_at_kapitalization();
                diffe                               = ws_r;
            }
            thisLoan.Current_Balance                = diffe;
            thisLoan.Balance_to_be_repayed_from_now = diffe;
            thisLoan.Balance_according_plan         = diffe;
            thisLoan.Disburse_balance               = diffe;
            initial_Instalment                      = thisLoan.Instalment_on_loan;
            // ADD puts the arrangement fee on top of the balance. Otherwise it is deducted from
            // the amount paid out.
            if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
            {
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                thisLoan.Current_Balance                = thisLoan.Current_Balance + thisLoan.Arrangement_fee;
                thisLoan.Balance_according_plan         = thisLoan.Balance_according_plan + thisLoan.Arrangement_fee;
            }
            else
            {
                thisLoan.Disburse_balance               = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;
            }

            int old_no_of_instalment_changes            = 0;
            int helper_1a                               = 0;
            double helper_1b                            = 0;
            int helpNumberOfinstalment                  = 0;
            // The target count, to compare with the count the plan run produces.
            old_no_of_instalment_changes                = thisLoan.Number_of_Instalments;

            Initialize_Repayment_Tables();
            Initialize_Items_Before_Repayment_Calculation();
            while (thisLoan.Balance_to_be_repayed_from_now              > 0)
            {
                Calculate_Repayment_Plan();
            }
            // The plan needed exactly the target count, so the state is reset and the amount kept.
            if (old_no_of_instalment_changes == thisLoan.Number_of_Instalments)
            {
                Initialize_Initial_Items();
            }
            else
            {
                // Otherwise the amount is moved by the last row's principal divided by the count,
                // downwards if the plan needed more instalments than the target and upwards if it
                // needed fewer, and the plan is rerun. A last principal of 600 over 12 instalments
                // moves the amount by 50, with 1 as the smallest step.
                while (helpNumberOfinstalment < 99)
                {
                    if (thisLoan.Number_of_Instalments > 0)
                    {
                        helper_1a = thisLoan.Number_of_Instalments;
                    }
                    else
                    {
                        helper_1a = 1;
                    }                   
                    thisLoan.Instalment_on_loan             = initial_Instalment;
                    helper_1b                               = (thisLoan.Instalment_Instalment_Array[helper_1a] / helper_1a);
                    if (helper_1b == 0)
                    {
                        helper_1b                           = helper_1b + 1;
                    }
                    if (thisLoan.Number_of_Instalments      > old_no_of_instalment_changes)
                    {
                        thisLoan.Current_Balance            = (diffe - helper_1b);
                        thisLoan.Balance_to_be_repayed_from_now = (diffe - helper_1b);
                        thisLoan.Balance_according_plan     = (diffe - helper_1b);
                        thisLoan.Disburse_balance           = (diffe - helper_1b);
                    }
                    else
                    {
                        thisLoan.Current_Balance            = (diffe + helper_1b);
                        thisLoan.Balance_to_be_repayed_from_now = (diffe + helper_1b);
                        thisLoan.Balance_according_plan     = (diffe + helper_1b);
                        thisLoan.Disburse_balance           = (diffe + helper_1b);
                    }
                    Initialize_Repayment_Tables();
                    Initialize_Items_Before_Repayment_Calculation();
                    while (thisLoan.Balance_to_be_repayed_from_now > 0)
                    {
                        Calculate_Repayment_Plan();
                    }
                    helpNumberOfinstalment = helpNumberOfinstalment + 1;
                    thisLoan.Instalment_on_loan             = initial_Instalment;
                    if (old_no_of_instalment_changes        == thisLoan.Number_of_Instalments)
                    {
                        // On a match, the amount is cut to whole units plus 1 and stored as the
                        // start balance and the disbursed and planned balance.
                        thisLoan.Current_Balance            = Math.Truncate(thisLoan.Current_Balance) + 1;
                        ws_startBalance                     = thisLoan.Current_Balance;
                        thisLoan.Disburse_balance           = thisLoan.Current_Balance;
                        thisLoan.Balance_according_plan     = thisLoan.Current_Balance;
                        thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                        break;
                    }
                    else
                    {
                        // After ten reruns without a match, the current amount is taken the same
                        // way.
                        if (helpNumberOfinstalment          > 9)
                        {
                            thisLoan.Current_Balance        = Math.Truncate(thisLoan.Current_Balance) + 1;
                            ws_startBalance                 = thisLoan.Current_Balance;
                            thisLoan.Disburse_balance       = thisLoan.Current_Balance;
                            thisLoan.Balance_according_plan = thisLoan.Current_Balance;
                            thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
                            helpNumberOfinstalment          = 100;
                        }
                    }
                    if (helpNumberOfinstalment              < 99)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // Resets the plan state for the final run by the entry method.
            Initialize_Items_Before_Repayment_Calculation();
            Switch_H                                        = true;
            thisLoan.CalculationComments                    = thisLoan.CalculationComments + System.Environment.NewLine + (">txt069>" + thisLoan.Current_Balance.ToString());    // Loan amount
        }


        //*********************************
        private void Initialize_Initial_Items()
        {
            // Resets the tables, the due-date fields, the interest start date and all running
            // interest, fee and sum totals after a solver run, and puts the given instalment back.
            Initialize_Repayment_Tables();
            string temp                                     = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date                                = System.DateTime.Parse(temp);
            ws_Next_Due_Date                                = thisLoan.date_next_due_date.ToString();
            ws_original_Instalment_on_loan                  = thisLoan.Instalment_on_loan;
            // Without an interest-calculated-to date, interest starts at disbursement.
            if (thisLoan.date_interest_calculated_to.CompareTo("") == 0)
            {
                thisLoan.date_interest_calculated_to = thisLoan.date_for_disbursement.ToString();
            }
            try
            {
                temp = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            catch
            {
                temp = thisLoan.date_today.ToString();
            }
            dt_Old_Interest_Date                            = System.DateTime.Parse(temp);
            ws_startBalance                                 = thisLoan.Current_Balance;
            thisLoan.Instalment_on_loan                     = initial_Instalment;
            Switch_Last_Instalment                          = false;
            ws_calulated_Interest                           = 0;
            ws_sum_fee                                      = 0;
            ws_fee_previous_DueDate                         = 0;
            ws_sum_interest                                 = 0;
            ws_interest_previous_capitalization             = 0;
            ws_interest_previous_DueDate                    = 0;
            ws_fee_to_capitalization                        = 0;
            ws_fee_previous_Capitaliztion                   = 0;
            ws_sum_fee_capitalized                          = 0;
            ws_Year_Sum_Interest                            = 0;
            ws_Year_Sum_Fee                                 = 0;
            ws_Year_Sum_Instalment                          = 0;
            ws_Year_Sum_Balance_To_Be_Repayed               = 0;
            ws_Year_Sum_To_Be_Payed                         = 0;
            ws_Instalment_Sum_Interest                      = 0;
            ws_Instalment_Sum_Fee                           = 0;
            ws_Instalment_Sum_Instalment                    = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed         = 0;
            ws_Instalment_Sum_To_Be_Payed                   = 0;
        }


        //*********************************
        private void Initialize_Initial_Items_after_Instalment_Calculation()
        {
            // Resets tables, due-date fields, interest start date and running totals after the
            // instalment was solved. It also clears ws_fee_to_DueDate. The interest-calculated-to
            // date is cleared for new loans.
            Initialize_Repayment_Tables();

            string temp                                     = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) +  thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date                                = System.DateTime.Parse(temp);
            ws_Next_Due_Date                                = (string)thisLoan.date_next_due_date;
            ws_original_Instalment_on_loan                  = thisLoan.Instalment_on_loan;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.date_interest_calculated_to         = "";
            }
            else
            {
                temp                                        = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            dt_Old_Interest_Date                            = System.DateTime.Parse(temp);
            ws_startBalance                                 = thisLoan.Current_Balance;
            Switch_Last_Instalment                          = false;
            ws_calulated_Interest                           = 0;
            ws_sum_fee                                      = 0;
            ws_fee_previous_DueDate                         = 0;
            ws_fee_to_DueDate                               = 0;
            ws_sum_interest                                 = 0;
            ws_interest_previous_capitalization             = 0;
            ws_interest_previous_DueDate                    = 0;
            ws_fee_to_capitalization                        = 0;
            ws_fee_previous_Capitaliztion                   = 0;
            ws_sum_fee_capitalized                          = 0;
            ws_Year_Sum_Interest                            = 0;
            ws_Year_Sum_Fee                                 = 0;
            ws_Year_Sum_Instalment                          = 0;
            ws_Year_Sum_Balance_To_Be_Repayed               = 0;
            ws_Year_Sum_To_Be_Payed                         = 0;
            ws_Instalment_Sum_Interest                      = 0;
            ws_Instalment_Sum_Fee                           = 0;
            ws_Instalment_Sum_Instalment                    = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed         = 0;
            ws_Instalment_Sum_To_Be_Payed                   = 0;
        }


        //*********************************
        private void Initialize_Items_Before_Repayment_Calculation()
        {
            // Resets the running totals and due-date fields and then runs the three setup steps in
            // their required order, so Calculate_Repayment_Plan can be called straight after.
            // Every solver rerun goes through it.
            Switch_Last_Instalment                          = false;
            ws_calulated_Interest                           = 0;
            ws_sum_fee                                      = 0;
            ws_sum_interest                                 = 0;
            ws_interest_previous_capitalization             = 0;
            ws_interest_previous_DueDate                    = 0;
            ws_fee_to_capitalization                        = 0;
            ws_fee_previous_Capitaliztion                   = 0;
            string temp                                     = thisLoan.date_next_due_date.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_next_due_date.Substring(4, 4).ToString();
            dt_next_due_date                                = System.DateTime.Parse(temp);
            ws_Next_Due_Date                                = (string)thisLoan.date_next_due_date;
            ws_original_Instalment_on_loan                  = thisLoan.Instalment_on_loan;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.date_interest_calculated_to         = "";
            }
            else
            {
                temp                                        = thisLoan.date_interest_calculated_to.Substring(0, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(2, 2).ToString() + (thisLoan.currentDateSeparator) + thisLoan.date_interest_calculated_to.Substring(4, 4).ToString();
            }
            dt_Old_Interest_Date                            = System.DateTime.Parse(temp);
            ws_Year_Sum_Interest                            = 0;
            ws_Year_Sum_Fee                                 = 0;
            ws_Year_Sum_Instalment                          = 0;
            ws_Year_Sum_Balance_To_Be_Repayed               = 0;
            ws_Year_Sum_To_Be_Payed                         = 0;
            ws_Instalment_Sum_Interest                      = 0;
            ws_Instalment_Sum_Fee                           = 0;
            ws_Instalment_Sum_Instalment                    = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed         = 0;
            ws_Instalment_Sum_To_Be_Payed                   = 0;
            ws_fee_previous_Capitaliztion                   = 0;
            ws_sum_fee_capitalized                          = 0;
            Find_First_End_of_Year();
            Calculate_zero_Instalment();
            Calculate_dayNumberNextAction();
        }


        //*********************************
        private void calculate_Instalment_On_Loan()
        {
            // Solves the level instalment that repays the balance in Number_of_Instalments
            // periods. It starts from the annuity formula and then, unless the loan is new with a
            // dated fixed change, halves the gap between a lower and an upper bound, rerunning the
            // plan until it needs exactly that many instalments. If that fails it falls back to an
            // interest-only instalment. Both counts are zeroed at the end, and the entry method
            // fills them in again from the row index.
            double helpp                                    = 0.0;
            double help1                                    = 0.0;
            double deler                                    = 0.0;
            double helper_2                                 = 0.0;
            double helper_3                                 = 0.0;
            double helper_4a                                = (double)thisLoan.Future_change_new_instalment;
            double helper_4                                 = 1.0;   //6001
            int instalment_restCalculation                  = 0;
            bool restart_main_calc                          = false;
            double work_period                              = 0.0;
            double helper_help                              = 0.0;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                // New loans use the period rate as given. Existing loans derive it below from the
                // nominal rate, or from the future rate when one is dated.
                help1                                       = thisLoan.termin_interest_rate;   
            }
            else
            {
                if (thisLoan.Future_change_new_interest_rate_from_date.ToString().CompareTo("") == 0)
                {
                    helper_help                             = thisLoan.nominal_interest;
                }
                else
                {
                    helper_help                             = thisLoan.Future_change_new_interest_rate;
                }
                if (helper_help != 0)
                {
                    if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") == 0)
                    {
                        // Arrears rate E compounds rate/m percent over the m capitalisations a
                        // year: 6 with 4 gives 1.015^4 − 1 = 0.061364.
                        deler                               = 1 + (helper_help / thisLoan.Number_of_capitalization_each_year / 100);
                        helpp                               = Math.Pow(deler, thisLoan.Number_of_capitalization_each_year) - 1;
                    }
                    else if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") == 0)
                    {
                        // Advance rate F compounds rate/m over 100 − rate/m: 6 with 4 gives (1 +
                        // 1.5/98.5)^4 − 1 ≈ 0.062319.
                        deler                               = 1 + (helper_help / thisLoan.Number_of_capitalization_each_year / (100 - helper_help / thisLoan.Number_of_capitalization_each_year));
                        helpp                               = Math.Pow(deler, thisLoan.Number_of_capitalization_each_year) - 1;
                    }
                    deler                                   = 1 + helpp;
                    // The effective yearly rate becomes a rate per instalment period:
                    // 1.062319^(1/12) − 1 ≈ 0.005051 for monthly instalments.
                    work_period                             = helper_4 / thisLoan.Number_of_Instalments_each_year;
                    help1                                   = Math.Pow(deler, work_period) - 1;
                }
            }
            // Annuity payment plus 1. Balance 100 000 at 0.005 over 120 periods gives 500 / (1 −
            // 1.005^−120) + 1 ≈ 1 111.21. At a zero rate the balance is divided evenly instead.
            deler                                           = (1 / Math.Pow((1 + help1), thisLoan.Number_of_Instalments));
            if (help1                                       == 0)
            {
                helper_2                                    = (int)thisLoan.Balance_to_be_repayed_from_now / thisLoan.Number_of_Instalments;
            }
            else
            {
                helper_2                                    = ((thisLoan.Current_Balance * help1) / (1 - deler)) + 1;
            }
            if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
            {
                helper_4a                                   = thisLoan.Instalment_on_loan;
            }
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                thisLoan.Instalment_on_loan                 = helper_2;
                instalment_restCalculation                  = (int)thisLoan.Instalment_on_loan;
            }
            else
            {
                // For existing loans the instalment is cut to whole units and the fee is added.
                thisLoan.Instalment_on_loan                 = (int)helper_2 + thisLoan.Instalment_Fee;
                instalment_restCalculation                  = (int)thisLoan.Instalment_on_loan;
            }
                        thisLoan.recalculated_instalment_on_existing_loan = thisLoan.Instalment_on_loan;
                        thisLoan.Future_change_new_instalment            = Math.Truncate(thisLoan.Instalment_on_loan);
            // A new loan with a dated positive change amount keeps the formula instalment in whole
            // units, without any search.
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0 && thisLoan.Future_change_obsDate.CompareTo("") > 0 && thisLoan.Future_change_instalment_change_amount > 0)
            {
                thisLoan.Instalment_on_loan                 = Math.Truncate(thisLoan.Instalment_on_loan);
                thisLoan.CalculationComments                = thisLoan.CalculationComments + System.Environment.NewLine + (">txt070>" + thisLoan.Instalment_on_loan.ToString()); 
            }
            else
            {
                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                {
                    thisLoan.Instalment_on_loan               = helper_4a;
                    thisLoan.Future_change_new_instalment     = instalment_restCalculation;
                }
                // The search starts between half and one and a half times the instalment.
                helper_4                                      = thisLoan.Instalment_on_loan * 0.5;
                             helper_3                         = thisLoan.Instalment_on_loan * 1.5; //6002
                             instalment_restCalculation       = 0;
                int helper_5                                  = 0;
                if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)  // 2023.07.21 Exist to new status
                {
                    helper_5                                  = (int)thisLoan.Number_of_Instalments;  
                }
                else
                {
                    helper_5                                  = (int)thisLoan.Number_of_Instalments;
                }
                double ws_helper_10                           = thisLoan.Current_Balance;
                // Status 1 here means an earlier plan run was cut short, so the interest-only
                // instalment is used.
                if (thisLoan.Status == 1)
                {
                    Calculate_Endless_Loan();
                }
                else
                {
                    // Up to 55 plan runs; each compares the count the plan needed with the target
                    // helper_5.
                    while (instalment_restCalculation < 55)
                    {
                        int help7;    
                               help7                          = 2;
                        if (ws_helper_10                      < help7 && thisLoan.Number_of_Instalments == helper_5)
                        {
                            instalment_restCalculation = 55;
                        }
                        thisLoan.Number_of_Instalments        = helper_5;
                        if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0 || restart_main_calc == true)
                        {
                            thisLoan.Instalment_on_loan       = helper_4a;
                        }
                        Initialize_Repayment_Tables();
                        Initialize_Items_Before_Repayment_Calculation();
                        while (thisLoan.Balance_to_be_repayed_from_now > 0)
                        {
                            Calculate_Repayment_Plan();
                        }
                        instalment_restCalculation            = instalment_restCalculation + 1;
                        // A matching count ends the search.
                        if (thisLoan.Number_of_Instalments    == helper_5)
                        {
                            ws_helper_10                      = 0;
                            instalment_restCalculation        = 55;
                        }
                        else
                        {
                            // A cut-short plan means the instalment was too low, so it moves
                            // halfway towards the upper bound.
                            if (thisLoan.Status               == 1)
                            {
                                helper_4                      = thisLoan.Instalment_on_loan;
                                ws_helper_10                  = (helper_3 - helper_4) / 2;
                                thisLoan.Instalment_on_loan   = helper_3 - ws_helper_10;
                                thisLoan.Future_change_new_instalment = (int)thisLoan.Instalment_on_loan + 1;
                                thisLoan.Status               = 0;
                            }
                            else if (thisLoan.Number_of_Instalments   > helper_5)
                            {
                                helper_4                      = thisLoan.Future_change_new_instalment;
                                ws_helper_10                  = (helper_3 - helper_4) / 2;
                                thisLoan.Instalment_on_loan   = (int)(helper_4 + ws_helper_10);
                                thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);

                            }
                            else if (thisLoan.Number_of_Instalments  < helper_5)
                            {
                                helper_3                      = thisLoan.Future_change_new_instalment;
                                ws_helper_10                  = (helper_3 - helper_4) / 2;
                                thisLoan.Instalment_on_loan   = helper_3 - ws_helper_10;
                                thisLoan.Future_change_new_instalment = thisLoan.Instalment_on_loan;
                                thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Instalment_on_loan);
                            }
                            else if (ws_helper_10             == 0)
                            {
                                thisLoan.Instalment_on_loan   = helper_3;
                                instalment_restCalculation    = 56;
                            }
                        }
                    }
                    // A search marked above 55 falls back to the interest-only instalment.
                    if(instalment_restCalculation > 55)
                    {
                        Calculate_Endless_Loan();
                    }
                    else if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") == 0 ||
                             thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") == 0
                            )
                    {
                        // Existing loans keep the instalment in whole units, store the new one
                        // plus 1, and note it. A running loan keeps its instalment and records the
                        // new rate, date and recalculated instalment as changes to apply on its
                        // date.
                        thisLoan.Instalment_on_loan       = Math.Truncate(thisLoan.Instalment_on_loan); 
                        thisLoan.Future_change_new_instalment = Math.Truncate(thisLoan.Future_change_new_instalment) + 1; 
                        thisLoan.CalculationComments      = thisLoan.CalculationComments + System.Environment.NewLine + (">txt074>" + thisLoan.Instalment_on_loan.ToString()); 
                        if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                        {
                            thisLoan.Instalment_on_loan   = helper_4a;
                            thisLoan.Status_if_loan_is_running  = "";
                            thisLoan.new_nominal_interest_rate_for_existing_loan = thisLoan.Future_change_new_interest_rate;
                            thisLoan.date_for_new_interest_rate_on_existing_loan = thisLoan.Future_change_new_interest_rate_from_date;
                            thisLoan.recalculated_instalment_on_existing_loan = thisLoan.Future_change_new_instalment;
                        }
                    }
                    else
                    {
                        // New loans keep the instalment in whole units and note it.
                        thisLoan.Instalment_on_loan       = Math.Truncate(thisLoan.Instalment_on_loan);
                            thisLoan.Future_change_new_instalment = thisLoan.Future_change_new_instalment;
                        thisLoan.CalculationComments      = thisLoan.CalculationComments + System.Environment.NewLine + (">txt073>" + thisLoan.Instalment_on_loan.ToString()); 

                    }
                }
                if (thisLoan.Status_if_loan_is_running.ToUpper().CompareTo("INSTALMENT") == 0)
                {
                    thisLoan.Instalment_on_loan                   = helper_4a;
                }
                // Marks the running-loan request as handled and switches on the return
                // calculation.
                thisLoan.Status_if_loan_is_running                = "0";
                thisLoan.InternalRateOfReturn_to_be_calculated    = "YES";
            }
            thisLoan.Number_of_Instalments                = 0;
            thisLoan.Number_of_repayments                 = 0;
        }


        //*********************************
        private void Calculate_Endless_Loan()
        {
            // Interest-only instalment: one period's interest on balance, interest balance and
            // incurred fee, plus the fee. The expression reduces to principal ×
            // termin_interest_rate + Instalment_Fee, so 100 000 at 0.005 gives 500 plus the fee.
            double help2                                      = thisLoan.termin_interest_rate * thisLoan.Number_of_Instalments_each_year;
            double help3hovedStol                             = thisLoan.Current_Balance + thisLoan.Interest_Balance + thisLoan.Incurred_Fee;
            double help3                                      = help2 * 100;
            double help4                                      = thisLoan.Number_of_Instalments_each_year;
            thisLoan.Instalment_on_loan                       = ((help3hovedStol * help3) / (100 * help4)) + thisLoan.Instalment_Fee;
            thisLoan.Future_change_new_instalment             = thisLoan.Instalment_on_loan;
        }


        //*********************************
        private void calculate_Instalment_on_running_Loan()
        {
            // Works out a new instalment for a running loan. The future rate change is put aside
            // while, if no instalment count was given, the plan runs with the current instalment
            // to count the remaining instalments. The saved change is then restored, and with more
            // than one instalment calculate_Instalment_On_Loan solves the new amount.
            double Saved_Future_change_new_interest_rate      = thisLoan.Future_change_new_interest_rate;
            string Saved_Future_change_new_interest_rate_from_date = thisLoan.Future_change_new_interest_rate_from_date;
            string ws_Status_if_loan_is_running               = thisLoan.Status_if_loan_is_running.ToUpper();
            int    helpInstalments                            = thisLoan.Number_of_Instalments;
            thisLoan.Future_change_new_interest_rate          = 0;
            thisLoan.Future_change_new_interest_rate_from_date = "";
            // With no count given, the remaining instalments are counted by running the plan on
            // the current terms.
            if (thisLoan.Number_of_Instalments                == 0)
            {
                thisLoan.Status_if_loan_is_running            = "";
                Check_if_Arrears();
                if (Switch_Arrears                            == 2)
                {
                    thisLoan.Status                           = 4;
                    return;
                }
                Find_First_End_of_Year();
                Calculate_zero_Instalment();
                Calculate_dayNumberNextAction();

                if (thisLoan.Balance_to_be_repayed_from_now   == 0)
                {
                    thisLoan.Instalments_Index = 1;
                    DateTime newDate = DateTime.Parse(thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(2, 2).ToString() + thisLoan.currentDateSeparator + thisLoan.date_next_due_date.Substring(4, 4).ToString());
                    newDate = newDate.AddDays(thisLoan.Number_of_days_between_Instalments * -1);
                    Calculate_Last_Instalment();
                }
                else if (thisLoan.Status                      < 9)
                {
                    while (thisLoan.Balance_to_be_repayed_from_now > 0)
                    {
                        Calculate_Repayment_Plan();
                    }
                }
                thisLoan.Number_of_repayments                 = thisLoan.Instalments_Index;
                thisLoan.Number_of_Instalments                = thisLoan.Instalments_Index;
                thisLoan.Future_change_new_interest_rate_from_date = Saved_Future_change_new_interest_rate_from_date.ToString();
                thisLoan.Future_change_new_interest_rate      = Saved_Future_change_new_interest_rate;
                thisLoan.Status_if_loan_is_running            = ws_Status_if_loan_is_running;
            }
            thisLoan.Future_change_new_interest_rate_from_date = Saved_Future_change_new_interest_rate_from_date.ToString();
            thisLoan.Future_change_new_interest_rate          = Saved_Future_change_new_interest_rate;
            thisLoan.Status_if_loan_is_running                = ws_Status_if_loan_is_running;
            // The solver zeroes the count, so it is put back afterwards.
            if (thisLoan.Number_of_Instalments                > 1)
            {
                helpInstalments                               = thisLoan.Number_of_Instalments;
                calculate_Instalment_On_Loan();
                Initialize_Initial_Items_after_Instalment_Calculation();
                thisLoan.Number_of_Instalments                = helpInstalments;
                thisLoan.Status_if_loan_is_running            = "????";
            }
        }


        //*********************************
        public void Round_up_Interest_at_kapitalization()
        {
            // Rounds ws_interest up to the step set in RoundOff_at_Capitalization and leaves the
            // result in ws_r. The step is compared against the last digit or the last two digits
            // of the whole part and the two kept cents. For 1234.567: mode 1 gives 1235, mode 5
            // gives 1235, mode 10 gives 1240, modes 25 and 50 give 1250, and mode 100 gives 1300.
            // Any other mode keeps 1234.56. A value already on a step with zero cents, such as
            // 1235.00 in mode 5, is left as it is.
            long helper_3                                     = (long)ws_interest;
            ws_r                                              = helper_3 + 1;
            long helper_4                                     = 0;
            long helper_5a                                    = 0;
            long helper_6                                     = 0;
            string[] s1_                                      = new string[2];
            // The value is split at a comma, so the current culture must write decimals with a
            // comma, and double.Parse at the end reads "whole,cents" the same way. "00,00", or
            // ",00" for a whole value, is appended so the split always yields a second element.
            // For 1234.567 the text "1234,56700,00" gives a whole part of 1234 and helper_5a = 56.
            // Further decimals are dropped, not rounded.
            s1_                                               = (ws_interest.ToString() + (ws_interest.ToString().Contains(",") ? "00,00" : ",00")).Split(',');

            if (s1_[1].CompareTo(null)                        == 0)
            {
                helper_5a                                     = 0;
            }
            else
            {
                helper_5a                                     = int.Parse(s1_[1].Substring(0, 2));
            }
            // The whole part, and its last digit, which decides the rounding for modes 5 and 10.
            helper_3                                          = (long)ws_interest;
            int ii                                            = s1_[0].Length;
            s1_[0].Substring(0, ii - 1);
            helper_4                                          = int.Parse(s1_[0].Substring(ii - 1, 1));
            if (thisLoan.RoundOff_at_Capitalization           == 1 && helper_5a > 0)
            {
                helper_3                                      = helper_3 + 1;
                helper_5a                                     = 0;
            }
            if (thisLoan.RoundOff_at_Capitalization == 5)
            {
                if (helper_4 != 0 && helper_4 != 5 || helper_5a != 0)// hvis slutten p 0 eller 5   isfald skal den ikke runde
                {
                    if (helper_4                              < 5)
                    {
                        helper_3                              = helper_3 + (5 - helper_4);
                        helper_5a                             = 0;
                    }
                    else 
                    {
                        helper_3                              = helper_3 + (10 - helper_4);
                        helper_5a                             = 0;
                    }
                }
            }
            if (thisLoan.RoundOff_at_Capitalization == 10)
            {
                if (helper_4 != 0 || helper_5a != 0)
                {
                    helper_3                                  = helper_3 + (10 - helper_4);
                    helper_5a                                 = 0;
                }
            }
            if (thisLoan.RoundOff_at_Capitalization == 25)
            {
                // For modes 25, 50 and 100 the last two digits decide. A whole part of 10 or less
                // is used as it stands, so 7.20 in mode 25 becomes 25.
                if (helper_3                                  > 10)
                {
                    helper_6                                  = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6                                  = helper_3;
                }
                if ((helper_6 != 0 && helper_6 != 25 && helper_6 != 50 && helper_6 != 75) || helper_5a != 0)
                {
                    if (helper_6                              < 25)
                    {
                        helper_3                              = helper_3 + (25 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 50)
                    {
                        helper_3                              = helper_3 + (50 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 75)
                    {
                        helper_3                              = helper_3 + (75 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 100)
                    {
                        helper_3                              = helper_3 + (100 - helper_6);
                        helper_5a                             = 0;
                    }
                }
            }
            if (thisLoan.RoundOff_at_Capitalization           == 50)
            {
                if (helper_3                                  > 10)
                {
                    helper_6                                  = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6                                  = helper_3;
                }
                // In mode 50, a whole part ending in 00 is left with its cents.
                if (helper_6                                  != 0)
                {
                    if (helper_6 != 50 || helper_5a != 0)
                    {
                        if (helper_6                          < 50)
                        {
                            helper_3                          = helper_3 + (50 - helper_6);
                            helper_5a                         = 0;
                        }
                        else if (helper_6                     < 100)
                        {
                            helper_3                          = helper_3 + (100 - helper_6);
                            helper_5a                         = 0;
                        }
                    }
                }
            }
            if (thisLoan.RoundOff_at_Capitalization         == 100)
            {
                if (helper_3                                > 10)
                {
                    helper_6                                = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6                                = helper_3;
                }
                if (helper_6                                != 0 || helper_5a != 0)
                {
                    helper_3                                = helper_3 + (100 - helper_6);
                    helper_5a                               = 0;
                }
            }
            // Joined as whole part, comma and two cents, and read back with double.Parse in the
            // current culture.
            string s2_                                      = helper_3.ToString() + "," + helper_5a.ToString("00");
            ws_r                                            = (double.Parse(s2_));
        }


        //*********************************
        public void Round_up_Interest_Daily()
        {
            // Same rounding as Round_up_Interest_at_kapitalization, with the step from
            // RoundOff_Daily. It is used for month-end interest totals, the interest billed at
            // each due date and recorded balances.
            long helper_3                                     = (long)ws_interest;
            ws_r                                              = helper_3 + 1;
            long helper_4                                     = 0;
            long helper_5a                                    = 0;
            long helper_6                                     = 0;
            string[] s1_                                      = new string[2];
            // Appending "00,00" or ",00" makes the split always yield a cents part; only the first
            // two cent digits are kept.
            s1_ = (ws_interest.ToString() + (ws_interest.ToString().Contains(",") ? "00,00" : ",00")).Split(',');

            if (s1_[1].CompareTo(null)                          == 0)
            {
                helper_5a                                     = 0;
            }
            else
            {
                helper_5a                                     = int.Parse(s1_[1].Substring(0, 2));
            }
            helper_3                                          = (long)ws_interest;
            int ii                                            = s1_[0].Length;
            s1_ [0].Substring(0, ii - 1);
            helper_4                                          = long.Parse(s1_[0].Substring(ii - 1, 1));
            if (thisLoan.RoundOff_Daily                       == 1 && helper_5a > 0)
            {
                helper_3                                      = helper_3 + 1;
                helper_5a                                     = 0;
            }
            if (thisLoan.RoundOff_Daily                       == 5)
            {
                if (helper_4 != 0 && helper_4 != 5 || helper_5a != 0)
                {
                    if (helper_4                              < 5)
                    {
                        helper_3                              = helper_3 + (5 - helper_4);
                        helper_5a                             = 0;
                    }
                    else
                    {
                        helper_3                              = helper_3 + (10 - helper_4);
                        helper_5a                             = 0;
                    }
                }
            }
            if (thisLoan.RoundOff_Daily                       == 10)
            {
                if (helper_4 != 0 || helper_5a != 0)
                {
                    helper_3                                  = helper_3 + (10 - helper_4);
                    helper_5a                                 = 0;
                }
            }
            if (thisLoan.RoundOff_Daily                       == 25)
            {
                if (helper_3                                  > 10)
                {
                    helper_6                                  = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6                                  = helper_3;
                }
                if ((helper_6 != 0 && helper_6 != 25 && helper_6 != 50 && helper_6 != 75) || helper_5a != 0)
                {
                    if (helper_6                              < 25)
                    {
                        helper_3                              = helper_3 + (25 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 50)
                    {
                        helper_3                              = helper_3 + (50 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 75)
                    {
                        helper_3                              = helper_3 + (75 - helper_6);
                        helper_5a                             = 0;
                    }
                    else if (helper_6                         < 100)
                    {
                        helper_3                              = helper_3 + (100 - helper_6);
                        helper_5a                             = 0;
                    }
                }
            }
            if (thisLoan.RoundOff_Daily                       == 50)
            {
                if (helper_3                                  > 10)
                {
                    helper_6                                  = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6                                  = helper_3; 
                }
                if (helper_6                                  != 0)
                {
                    if (helper_6 != 50 || helper_5a != 0)
                    {
                        if (helper_6                          < 50)
                        {
                            helper_3                          = helper_3 + (50 - helper_6);
                            helper_5a                         = 0;
                        }
                        else if (helper_6                     < 100)
                        {
                            helper_3                          = helper_3 + (100 - helper_6);
                            helper_5a                         = 0;
                        }
                    }
                }
            }
            if (thisLoan.RoundOff_Daily                       == 100)
            {
                if (helper_3                                  > 10)
                {
                    helper_6                                  = int.Parse(s1_[0].Substring(ii - 2, 2));
                }
                else
                {
                    helper_6 = helper_3;
                }
                if (helper_6                                 != 0 || helper_5a != 0)
                {
                    helper_3                                 = helper_3 + (100 - helper_6);
                    helper_5a                                = 0;
                }
            }
            string s2_                                       = helper_3.ToString() + "," + helper_5a.ToString("00");
            ws_r                                             = double.Parse(s2_);
        }


        //*********************************
        public void Write_Output_Result()
        {
            // Turns sentinel inputs back into 0, passes the comment keys through
            // transposeComments, and copies the year totals to the out_ fields.
            ClearUp_Before_Write_Output_Result();
            CalculationCommentsTranspose calculationCommentNorwegian = new CalculationCommentsTranspose();
            // This run's comment text is passed through transposeComments and replaces
            // CalculationComments.
            string outComment = calculationCommentNorwegian.transposeComments(thisLoan.CalculationComments);
            thisLoan.CalculationComments = outComment;
            thisLoan.out_Year_Sum_Interest       = ws_Year_Sum_Interest;
            thisLoan.out_Year_Sum_Fee            = ws_Year_Sum_Fee;
            thisLoan.out_Year_Sum_To_Be_Payed    = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_Instalment     = ws_Year_Sum_Instalment;
            thisLoan.out_Year_Sum_Balance_To_Be_Repayed = ws_Year_Sum_Balance_To_Be_Repayed;
            thisLoan.out_Year_Sum_To_Be_Payed    = ws_Year_Sum_To_Be_Payed;
        }


        //*********************************
        private void ClearUp_Before_Write_Output_Result()
        {
            // Sentinels meaning no change are reported as 0.
            if (thisLoan.Future_change_new_interest_rate                == 999999999)
            {
                thisLoan.Future_change_new_interest_rate                = 0;
            }
            if (thisLoan.new_nominal_interest_rate_for_existing_loan    == 999.999)
            {
                thisLoan.new_nominal_interest_rate_for_existing_loan    = 0;
            }
            if (thisLoan.recalculated_instalment_on_existing_loan       == 9.999999999e+9)
            {
                thisLoan.recalculated_instalment_on_existing_loan       = 0;
            }
        }


        //*********************************
        public int dnr360(DateTime ddmmyyyy)
        {
            // Numbers a date in a 360-day calendar from 1964: (year − 1964)·360 + (month − 1)·30 +
            // day, with day 31 counted as 30. 15 March 2024 gives 21600 + 60 + 15 = 21675, and 31
            // December 2024 gives 21960. February ends at day 28 or 29, so callers add
            // daysToBeAdded to reach day 30.
            int dd,mm;
            int base_yyyy                                     = 1964;
            int days                                          = 360;
            int sd                                            = 1;
            int MAXday                                        = 31;
            int MAXreplacement                                = 30;
            dd                                                = ddmmyyyy.Day;
            mm                                                = ddmmyyyy.Month;
            int yyyy                                          = ddmmyyyy.Year;
            if (dd                                            == MAXday)
            {
                dd                                            = MAXreplacement;
            }
            return ((yyyy - base_yyyy) * days + (mm - sd) * MAXreplacement + dd);
        }//dnr360


        //*********************************
        private void Initialize_Repayment_Tables()
        {
            // Clears year rows 0 to 50 and instalment rows 0 to 599, and resets both indexes to 0.
            // Dates become " ", which generate_year_sum_table relies on to find the end of the
            // rows.
            int ii                                                            = 0;
            for (ii = 0; ii < 51; ii++)
            {
                thisLoan.Year_Repayment_Array[ii]                             = " ";
                thisLoan.Year_Interest_Array[ii]                              = 0;
                thisLoan.Year_Fee_Array[ii]                                   = 0;
                thisLoan.Year_Instalment_Array[ii]                            = 0;
                thisLoan.Year_Balance_To_Be_Repayed_Array[ii]                 = 0;
                thisLoan.Year_To_Be_Payed_Array[ii]                           = 0;
            }
            for (ii = 0; ii < 600; ii++)
            {
                thisLoan.Instalment_Number_Array[ii]                          = "";
                thisLoan.Instalment_Date_Array[ii]                            = " ";
                thisLoan.Instalment_Interest_Array[ii]                        = 0;
                thisLoan.Instalment_Fee_Array[ii]                             = 0;
                thisLoan.Instalment_Instalment_Array[ii]                      = 0;
                thisLoan.Instalment_Balance_To_Be_Repayed_Array[ii]           = 0;
                thisLoan.Instalment_To_Be_Payed_Array[ii]                     = 0;
                thisLoan.Instalment_Interest_Days_Array[ii]                   = 0;
            }
            thisLoan.Year_Index                                               = 0;
            thisLoan.Instalments_Index                                        = 0;
        }


        //*********************************
        public DateTime dat360(int dnr360)
        {
            // Inverts dnr360 and returns a real date. A remainder of 0 is day 30 of month 12 of
            // the previous year, so 21960 gives 30 Dec 2024. Otherwise month and day come from the
            // remainder: 21675 gives year 2024, remainder 75, month 3, day 15. The date is built
            // day first with the culture's separator and parsed.
            int dd,mm,yyyy;
            string chr_bk;  // od Date
            int base_yyyy                                     = 1963;
            int base2_yyyy                                    = 1964;
            int mmMAX                                         = 12;
            int ddMAX                                         = 30;
            int days                                          = 360;
            int count                                         = 1;
            DateTime dt_bk,dt_bl;                       
            dt_NullDate                                       = new DateTime();
            dt_bk                                             = new DateTime();
            int test                                          = 0;
            decimal kkr1, kkr2,kkr3;
            kkr1                                              = new decimal();
            kkr2                                              = new decimal();
            kkr3                                              = new decimal();

            yyyy                                              = dnr360 / days;
            Decimal dnr2                                      = (decimal)dnr360;
            kkr1                                              = days;
            kkr2                                              = System.Decimal.Remainder(dnr2, kkr1);
            if (kkr2                                          == 0)
            {
                yyyy                                          = base_yyyy + yyyy;
                dd                                            = ddMAX;
                mm                                            = mmMAX;
            }
            else
            {
                yyyy                                          = base2_yyyy + yyyy;
                    kkr3                                      = System.Decimal.Remainder(kkr2, 30);
                    test                                      = (int)kkr2 / ddMAX;
                if (kkr3                                      == 0)
                {
                    dd                                        = ddMAX;
                    mm                                        = test;
                }
                else
                {
                    dd                                        = (int)kkr3;
                    mm                                        = test + count;
                }
            }
            string jk                                         =  DateTimeFormatInfo.CurrentInfo.DateSeparator; 
            string chr_ll                                     = "00" + dd.ToString();
            string chr_kk                                     = chr_ll.Substring(1, 2).ToString();
            if (dd                                            < 10)
            {
                chr_kk                                        = chr_ll.Substring(1, 2).ToString();
            }
            else
            {
                chr_kk                                        =  dd.ToString();
            }
            string chr_nn                                     = "00" + mm.ToString();
            string chr_mm                                     = "00";
            if (mm                                            < 10 )
            {
                chr_mm                                        = chr_nn.Substring(1, 2).ToString();
            }
            else
            {
                chr_mm                                        = mm.ToString();
            }
            chr_bk                                            = chr_kk.ToString() + jk+chr_mm.ToString() + jk  + yyyy.ToString();
            int count2                                        = 0;
            string chr_dd                                     = chr_kk;
            string modayS                                     = "";
            // A February day that does not parse is stepped down, 30 to 29 to 28, so 30 Feb 2023
            // becomes 28 Feb 2023. Any other parse failure adds a note and returns dt_NullDate.
            while (count2 < 4)
            {
                try
                {
                    dt_bk                                     = System.DateTime.Parse(chr_bk);
                    count2                                    = 4;
                }
                catch
                {
                    if (chr_mm.ToUpper().CompareTo("02") == 0)
                    {
                        if (chr_dd.ToUpper().CompareTo("31") == 0)
                        {
                            modayS                            = "30";
                        }
                        if (chr_dd.ToUpper().CompareTo("30") == 0)
                        {
                            modayS                            = "29";
                        }
                        if (chr_dd.ToUpper().CompareTo("29") == 0)
                        {
                            modayS                            = "28";
                        }
                        chr_dd                                = modayS;
                        chr_bk                                = chr_dd.ToString() + jk + chr_mm.ToString() + jk + yyyy.ToString();
                        count2                                = count2 + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments            = thisLoan.CalculationComments + System.Environment.NewLine + (">txt076>" + chr_bk.ToString()); // Wrong date of Format dat360(" 
                        dt_bk                                 = dt_NullDate;
                        return dt_bk;
                    }
                }
            }
            return dt_bk;
        }


        //*********************************
        public void generate_year_sum_table()
        {
            // Rebuilds the year rows by walking the instalment rows from row 0 and grouping them
            // by the four-digit year at characters 4 to 7 of each date. A new year opens the next
            // year row and raises Year_Index. For existing loans, year row 0 starts from this
            // year's paid instalments and capitalised interest.
            int ij;
            for (ij = 0; ij < 51; ij++)
            {
                thisLoan.Year_Repayment_Array[ij]           = " ";
                thisLoan.Year_Interest_Array[ij]            = 0;
                thisLoan.Year_Fee_Array[ij]                 = 0;
                thisLoan.Year_Instalment_Array[ij]          = 0;
                thisLoan.Year_Balance_To_Be_Repayed_Array[ij] = 0;
                thisLoan.Year_To_Be_Payed_Array[ij]         = 0;
            }
            int ir_ind                                      = 0;
            int ir_ind2                                     = 0;
            int yyyyNext                                    = 0;
            int yyyyLast                                    = 0;
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                ir_ind2                                     = 0;
            }
            else
            {
                ir_ind2                                     = 0;
                thisLoan.Year_Instalment_Array[ir_ind]      = (int)thisLoan.Payed_instalment_this_Year;
                thisLoan.Year_Interest_Array[ir_ind]        = (int)thisLoan.Interest_capitalized_this_Year;
            }
            yyyyLast                                        = int.Parse(thisLoan.Instalment_Date_Array[ir_ind2].Substring(4, 4).ToString());
            // A row whose date is too short, such as the cleared value " ", throws in Substring,
            // and the catch ends the walk there.
            while (ir_ind2                                  < 601)
            {
                try
                {
                    yyyyNext                                = int.Parse(thisLoan.Instalment_Date_Array[ir_ind2].Substring(4, 4).ToString());
                    if (yyyyNext                            == yyyyLast)
                    {
                        thisLoan.Year_Interest_Array[ir_ind]  = thisLoan.Year_Interest_Array[ir_ind] + thisLoan.Instalment_Interest_Array[ir_ind2];
                        thisLoan.Year_Fee_Array[ir_ind]     = thisLoan.Year_Fee_Array[ir_ind] + thisLoan.Instalment_Fee_Array[ir_ind2];
                        thisLoan.Year_Instalment_Array[ir_ind]= thisLoan.Year_Instalment_Array[ir_ind] + thisLoan.Instalment_Instalment_Array[ir_ind2];
                        thisLoan.Year_Balance_To_Be_Repayed_Array[ir_ind] = thisLoan.Instalment_Balance_To_Be_Repayed_Array[ir_ind2];
                        thisLoan.Year_To_Be_Payed_Array[ir_ind]   = thisLoan.Year_To_Be_Payed_Array[ir_ind] + thisLoan.Instalment_To_Be_Payed_Array[ir_ind2];
                        thisLoan.Year_Repayment_Array[ir_ind]   = yyyyNext.ToString();
                        yyyyLast                              = yyyyNext;
                    }
                    else
                    {
                        ir_ind                                = ir_ind + 1;
                        thisLoan.Year_Index                   = thisLoan.Year_Index + 1;
                        thisLoan.Year_Interest_Array[ir_ind]  = thisLoan.Year_Interest_Array[ir_ind] + thisLoan.Instalment_Interest_Array[ir_ind2];
                        thisLoan.Year_Fee_Array[ir_ind]     = thisLoan.Year_Fee_Array[ir_ind] + thisLoan.Instalment_Fee_Array[ir_ind2];
                        thisLoan.Year_Instalment_Array[ir_ind]= thisLoan.Year_Instalment_Array[ir_ind] + thisLoan.Instalment_Instalment_Array[ir_ind2];
                        thisLoan.Year_Balance_To_Be_Repayed_Array[ir_ind] = thisLoan.Instalment_Balance_To_Be_Repayed_Array[ir_ind2];
                        thisLoan.Year_To_Be_Payed_Array[ir_ind]   = thisLoan.Year_To_Be_Payed_Array[ir_ind] + thisLoan.Instalment_To_Be_Payed_Array[ir_ind2];
                        thisLoan.Year_Repayment_Array[ir_ind]   = yyyyNext.ToString();
                        yyyyLast                              = yyyyNext;
                    }
                    ir_ind2                                   = ir_ind2 + 1;
                }
                catch
                {
                    ir_ind2                                   = 601;
                }
            }
        }


        //*********************************
        public void Generate_Instalment_sum_table()
        {
            // Sums all 601 instalment rows into the instalment totals; cleared rows hold 0 and add
            // nothing.
            ws_Instalment_Sum_Interest                          = 0;
            ws_Instalment_Sum_Fee                               = 0;
            ws_Instalment_Sum_Instalment                        = 0;
            ws_Instalment_Sum_Balance_To_Be_Repayed             = 0;
            ws_Instalment_Sum_To_Be_Payed                       = 0;
            int ir_ind                                          = 0;
            while (ir_ind                                       < 601)
            {
                try
                {
                    ws_Instalment_Sum_Interest                  = ws_Instalment_Sum_Interest + thisLoan.Instalment_Interest_Array[ir_ind];
                    ws_Instalment_Sum_Fee                       = ws_Instalment_Sum_Fee + thisLoan.Instalment_Fee_Array[ir_ind];
                    ws_Instalment_Sum_Instalment                = ws_Instalment_Sum_Instalment + thisLoan.Instalment_Instalment_Array[ir_ind];
                    ws_Instalment_Sum_Balance_To_Be_Repayed     = ws_Instalment_Sum_Balance_To_Be_Repayed + thisLoan.Instalment_Balance_To_Be_Repayed_Array[ir_ind];
                    ws_Instalment_Sum_To_Be_Payed               = ws_Instalment_Sum_To_Be_Payed + thisLoan.Instalment_To_Be_Payed_Array[ir_ind];
                    ir_ind                                      = ir_ind + 1;
                }
                catch                
                {
                    ir_ind                                      = 601;
                }
            }
        }


        //*********************************
        public DateTime Dat365(int dnr365)
        {
            // Converts an actual-day count from 1 January 1964 back to a date and adds a note to
            // CalculationComments; 366 gives 1 January 1965.
            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + " Entry dat365 to be created " + dnr365.ToString() + System.Environment.NewLine;
            DateTime myDate = new DateTime(1964, 1, 1, 0, 0, 0);
            myDate = myDate.AddDays(dnr365);
            return myDate;
        }


        //*********************************
        public int Dnr365(DateTime ddmmyyyy)
        {
            // Counts actual days from 1 January 1964 and adds a note to CalculationComments; 1
            // January 1965 gives 366, since 1964 has 366 days.
            thisLoan.CalculationComments = thisLoan.CalculationComments + System.Environment.NewLine + " Entry dnr365 to be created " + ddmmyyyy.ToString()+ System.Environment.NewLine;
            DateTime myDate   = new DateTime(1964, 1, 1, 0, 0, 0);
            int dnr365        = (ddmmyyyy - myDate).Days;
            return dnr365;
        }


        //******************************
        public string FixStringDate(string s1)
        {
            // Makes a date string that the caller will parse valid, and reports in daysToBeAdded
            // how many days it cut off. The string is read as first field, second field and
            // four-digit year. When parsing fails and the second field is "02", the first field
            // steps down 31, 30, 29, 28 until the date parses. For example, "30/02/2023" becomes
            // "28/02/2023" with daysToBeAdded 2. Any other failure adds a note and returns an
            // empty string.
            string s2                                                            = s1;
            daysToBeAdded                                                        = 0;
            int month                                                            = int.Parse(s1.Substring(0, 2).ToString());
            int day                                                              = int.Parse(s1.Substring(3, 2).ToString());
            int year                                                             = int.Parse(s1.Substring(6, 4).ToString());
            string jk                                                            = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string chr_kk                                                        = "";
            if (month                                                            > 9)
            {
                chr_kk                                                           = ("00" + month.ToString());
            }
            else
            {
                chr_kk                                                           = ("000" + month.ToString());
            }
            string chr_dd                                                        = chr_kk.Substring(2, 2).ToString();
            string modayS                                                        = "";
            string nn                                                            = ("00" + day.ToString());
            string chr_mm                                                        = "00";
            if (day                                                              < 10)
            {
                chr_mm                                                           = nn.Substring(1, 2).ToString();
            }
            else
            {
                chr_mm                                                           = day.ToString();
            }
            int count                                                            = 0;
            while (0 == 0)
            {
                try
                {
                    // A successful parse ends the loop.
                    DateTime dt = System.DateTime.Parse(s2);
                    count = 4;
                }
                catch
                {
                    if (chr_mm.ToUpper().CompareTo("02") == 0)
                    {
                        if (chr_dd.ToUpper().CompareTo("31") == 0)
                        {
                            modayS                                               = "30";
                        }
                        if (chr_dd.ToUpper().CompareTo("30") == 0)
                        {
                            modayS                                               = "29";
                                daysToBeAdded                                    = 1;
                        }
                        if (chr_dd.ToUpper().CompareTo("29") == 0)
                        {
                            modayS                                               = "28";
                                daysToBeAdded                                    = 2;
                        }
                        chr_dd                                                   = modayS;
                        s2                                                       = chr_dd.ToString() + jk + chr_mm.ToString() + jk + year.ToString();
                        count                                                    = count + 1;
                    }
                    else
                    {
                        thisLoan.CalculationComments                             = thisLoan.CalculationComments + System.Environment.NewLine + (">txt076>" + s2.ToString()); // Wrong date of Format dat360(" 
                        s2                                                       = "";
                        return s2;
                    }
                }
                // At most four attempts are made.
                if (count                                                        >= 4)
                {
                    break;
                }
            }
            return s2;
        }


        //*********************************
        private void writeToLog(string loggingMethod, string loggingText)
        {
            // Logs the text under this class's name; a failure while logging is ignored.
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
