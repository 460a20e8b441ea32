/*
 * Validates a Loan object, prepares it for a repayment calculation, and then derives its yearly
 * and per-instalment interest rates. Initial_preparation drives the whole pass. It classifies the
 * account, fills defaults such as today's date and instalment spacing, and picks the day-count
 * denominator from the interest method. It then branches to prepare_New_Loan or
 * prepare_Existing_Loan to set the starting balances, runs General_Input_Control, and finally
 * calls Calculate_Instalment_Interest. All loan state lives on the Loan passed in. Problems are
 * reported by setting Status to 9 and appending text codes to CalculationComments, so several
 * codes can pile up. The rates are computed even after Status is set to 9, so Status, not the
 * rates, shows whether the input passed.
 */
using System;
using System.Windows;
using System.Windows.Controls;


/// <summary>
/// Prepares start up values for a mortage loan
/// </summary>
namespace TallaTia
{
    /// <summary>
    /// Holds no loan data beyond two public strings. Every method reads and writes only the Loan it
    /// receives, so results depend on the Loan alone and not on earlier calls on this instance.
    /// </summary>
    public class PrepareCalculation
    {
        //--------------------------------
        // Start setting normal forms
        //--------------------------------
        public string programName = "PrepareCalculation";
        public string CalculationKey = "";

        public PrepareCalculation(Loan thisLoan)
        {
        }

        public void Add_Account_Number(Loan thisLoan)
        {
        }

        /// <summary>
        /// Only probes that nominal_interest can be read. If the read throws, Status becomes 9 and
        /// CalculationComments is replaced, not appended to, by txt005, which wipes any earlier
        /// codes.
        /// </summary>
        public void Initial_control(Loan thisLoan)
        {
            //General control
            try
            {
                var i = thisLoan.nominal_interest;
            }
            catch
            {
                thisLoan.Status = 9;
                thisLoan.CalculationComments = ">txt005>";
            }
        }

        public void Initial_preparation(Loan thisLoan)
        {
            //Set account types
            try
            {
                // An account number longer than three characters marks the loan EXISTING. Shorter
                // values leave LoanExists_or_New as the caller set it. Substring(0, 4) below
                // cannot fail here because the length test ran first. A null AccountNumber makes
                // ToString throw, and the catch replaces it with a single space while leaving the
                // new or existing flag untouched.
                if ((thisLoan.AccountNumber.ToString().Length > 3)
                    && (thisLoan.AccountNumber.ToString().CompareTo(null) > 0))
                {
                    thisLoan.LoanExists_or_New = "EXISTING";
                    // Existing accounts whose first four characters are 9190 get fee type "o".
                    // Every other existing account gets "s".
                    if (thisLoan.AccountNumber.Substring(0, 4) == "9190")
                    {
                        thisLoan.Administration_Fee_Type = "o";
                    }
                    else
                    {
                        thisLoan.Administration_Fee_Type = "s";
                    }
                }
            }
            catch
            {
                thisLoan.AccountNumber = " ";
            }

            //Serielån
            if (thisLoan.LoanType.ToUpper().ToString() == "S"
                || thisLoan.LoanType.ToUpper().ToString() == "SERIE"
                || thisLoan.LoanType.ToUpper().ToString() == "SERIELÅN")
            {
                // For the three series spellings the capitalization count is forced to equal the
                // instalment count. General_Input_Control later skips its allowed-value check on
                // the capitalization count for these loan types.
                thisLoan.Number_of_capitalization_each_year = thisLoan.Number_of_Instalments_each_year;
            }

            //Set instalments
            if (thisLoan.Number_of_Instalments_each_year > 0)
            {
                // The spacing assumes 30-day months. For example, 12 instalments a year give 12 /
                // 12 × 30 = 30 days, 4 give 3 × 30 = 90, and 2 give 180.
                thisLoan.Number_of_days_between_Instalments = (12 / thisLoan.Number_of_Instalments_each_year) * 30;
            }
            else if ((thisLoan.Number_of_Instalments_each_year == 0)
                && (thisLoan.Number_of_days_between_Instalments == 30))
            {
                // With no instalment count but 30 days between instalments, the loan is treated as
                // monthly. A zero count with any other spacing is left for General_Input_Control
                // to judge.
                thisLoan.Number_of_Instalments_each_year = 12;
            }

            // Set today
            if (thisLoan.date_today == null)
            {
                // Fills a missing date_today from the clock. It takes the first ten characters of
                // the current culture's default DateTime text and removes currentDateSeparator.
                // The result is compact digits only when that culture prints the day, month and
                // four-digit year within those ten characters.
                DateTime dt = System.DateTime.Now;
                thisLoan.date_today
                    = dt.ToString().Substring(0, 10).Replace(thisLoan.currentDateSeparator, "");
            }

            //Set below fraction line
            if ((thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("") == 0))
            {
                // An empty method is grouped with the continental names and gets the fixed 36000
                // denominator here, although General_Input_Control later rejects the empty value
                // with txt024.
                thisLoan.Below_fraction_line = 36000;
            }
            else if ((thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") == 0))
            {
                // The actual-day methods take the year length from the current clock, not from the
                // loan's own dates. A 365-day year gives 36500 and a leap year gives 36600.
                DateTime dt = System.DateTime.Now;
                // The Gregorian calendar gives the civil year and its 365/366 day count.
                System.Globalization.Calendar ky = new System.Globalization.GregorianCalendar();
                Int32 ifDay = 0;

                ifDay = ky.GetYear(dt);

                thisLoan.Below_fraction_line
                    = ky.GetDaysInYear(ifDay) * 100;
            }
            else if (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") == 0)
            {
                thisLoan.Below_fraction_line = 36000;
            }
            else if ((thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") == 0)
                || (thisLoan.InterestRateMethode.ToUpper().CompareTo("ACT") == 0))
            {
                // NORGES BANK and ACT use a fixed 36500 whether or not the year is a leap year.
                thisLoan.Below_fraction_line = 36500;
            }
            else
            {
                // Any other method name stops here with Status 9 and txt006. Because Status is
                // then 9, General_Input_Control skips all of its checks, so no further codes are
                // added for this pass.
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt006>";
            }

            //Preparing ----------->>

            //Preparing calculation for a new Loan
            if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
            {
                // Only NEW, in any letter case, reaches the new-loan path. Every other value,
                // including EXISTING, EXISTS or an invalid string, goes to prepare_Existing_Loan.
                prepare_New_Loan(thisLoan);
            }
            else
            {   //Preparing calculation for an existing Loan
                prepare_Existing_Loan(thisLoan);
            }

            if (thisLoan.Number_of_Instalments_each_year > 0)
            {
                // Recomputes the spacing with the instalment count as it now stands, including the
                // 12 set for a zero count with 30-day spacing. After this step the input checks
                // run first and the interest calculation runs last.
                thisLoan.Number_of_days_between_Instalments = (12 / thisLoan.Number_of_Instalments_each_year) * 30;
            }

            //Control
            General_Input_Control(thisLoan);

            //End preparing input <<------------

            //Calculation
            Calculate_Instalment_Interest(thisLoan);
        }

        /// <summary>
        /// For a new loan, copies Current_Balance into the plan, to-repay and disburse balances and
        /// then applies the arrangement fee. For example, a balance of 100000 with a fee of 1000
        /// and ADD gives 101000 for the current, plan and to-repay balances while Disburse_balance
        /// stays 100000. Any other setting leaves those three at 100000 and lowers Disburse_balance
        /// to 99000. It then checks the amounts and any future-change request.
        /// </summary>
        public void prepare_New_Loan(Loan thisLoan)
        {
            IFormatProvider culture = System.Globalization.CultureInfo.InvariantCulture;
            // Set once a future-change observation date has already produced a code. This stops
            // the completeness chain below from adding more codes for the same request.
            bool futureChangeChecked = false;

            thisLoan.Balance_according_plan = thisLoan.Current_Balance;
            thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
            thisLoan.Disburse_balance = thisLoan.Current_Balance;

            // DATE OF CALCULATION?
            thisLoan.date_interest_calculated_to = thisLoan.date_for_disbursement;

            // Any value other than ADD, including an invalid one, takes the subtract branch here.
            // General_Input_Control reports invalid values afterwards.
            if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
            {
                thisLoan.Balance_to_be_repayed_from_now
                    = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                thisLoan.Current_Balance
                    = thisLoan.Current_Balance + thisLoan.Arrangement_fee;
                thisLoan.Balance_according_plan
                    = thisLoan.Balance_according_plan + thisLoan.Arrangement_fee;
            }
            else
            {
                thisLoan.Disburse_balance
                    = thisLoan.Disburse_balance - thisLoan.Arrangement_fee;
            }
            //Control
            if (((thisLoan.Current_Balance <= 0) && (thisLoan.Instalment_on_loan <= 0))
                ||
                ((thisLoan.Instalment_on_loan <= 0) && (thisLoan.Number_of_repayments <= 0)))
            {
                // Adds txt007 when there is neither a positive balance nor a positive instalment,
                // or neither an instalment nor a repayment count. A single positive instalment
                // satisfies both tests.
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt007>";
            }
            // Any non-empty observation date sorts after the empty string, so this branch runs for
            // every non-empty value, including "0".
            if (thisLoan.Future_change_obsDate.ToUpper().CompareTo("") > 0)
            {
                try
                {
                    // Expects at least eight characters as ddMMyyyy. A shorter value adds txt009.
                    String tmpObsDate = thisLoan.Future_change_obsDate.Substring(0, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.Future_change_obsDate.Substring(2, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                    // Parse reads the rebuilt day-separator-month-separator-year text under the
                    // current culture's rules for date order.
                    DateTime ObsDate = DateTime.Parse(tmpObsDate);

                    // An observation date that comes with no instalment-count change, no change
                    // amount, no new instalment and no new rate requests nothing, so txt008 is
                    // added. Status is set to 9 only if it is still 0 or below, so a higher status
                    // already set is kept.
                    if ((thisLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("0") == 0)
                     && (thisLoan.Future_change_instalment_change_amount <= 0)
                     && (thisLoan.Future_change_new_instalment == 0)
                     && (thisLoan.Future_change_new_interest_rate == 0))
                    {
                        if (thisLoan.Status <= 0)
                        {
                            thisLoan.Status = 9;
                        }
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt008>";
                        futureChangeChecked = true;
                    }
                }
                catch
                {
                    // Catches a Substring or Parse failure on the observation date. This code is
                    // appended without a line break, unlike most of the others.
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments
                        = thisLoan.CalculationComments + ">txt009>";
                    futureChangeChecked = true;
                }
            }

            // Runs only when no observation date was handled above.
            if (!futureChangeChecked)
            {
                // A new rate without a from-date gives txt036 and skips the rest of this chain.
                if ((thisLoan.Future_change_new_interest_rate != 0)
                        && (thisLoan.Future_change_new_interest_rate_from_date == ""))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt036>";
                }
                else if (
                            (thisLoan.Future_change_obsDate.CompareTo("") == 0)
                         || (thisLoan.Future_change_obsDate.CompareTo("0") == 0)
                        )
                {
                    if (
                            (thisLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("") != 0)
                         && (thisLoan.Future_change_number_of_instalment_changes.ToUpper().CompareTo("0") != 0)
                        )
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt010>";
                    }
                    else if ((thisLoan.Future_change_instalment_change_amount != 0))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt011>";
                    }
                    else if (thisLoan.Future_change_instalment_change_percent != 0)
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt012>";
                    }
                    else if ((thisLoan.Future_change_instalment_change_amount != 0)
                            && (thisLoan.Future_change_number_of_instalment_changes.CompareTo("") == 0))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt013>";
                    }
                    else if ((thisLoan.Future_change_instalment_change_amount != 0)
                        && (thisLoan.Future_change_number_of_instalment_changes.CompareTo("0") == 0))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt014>";
                    }
                    else if ((thisLoan.Future_change_instalment_change_percent != 0)
                            && (thisLoan.Future_change_number_of_instalment_changes.CompareTo("") == 0))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt015>";
                    }
                    else if ((thisLoan.Future_change_instalment_change_percent != 0)
                        && (thisLoan.Future_change_number_of_instalment_changes.CompareTo("0") == 0))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt016>";
                    }
                    else if ((thisLoan.Number_of_exempt_from_repayment != 0))
                    {
                        // Exempt periods only add txt017, the count and txt018 to the comments.
                        // Status is not changed.
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt017>" + thisLoan.Number_of_exempt_from_repayment.ToString()
                            + ">txt018>";
                    }
                }
            }
        }


        /// <summary>
        /// For an existing loan, the caller's plan and disburse balances are normally kept, and the
        /// to-repay balance is reset to Current_Balance. The exception is newLoanAsExisting set to
        /// YES, where the arrangement fee is applied as for a new loan. With ADD, the fee is added
        /// to the to-repay, current and plan balances as they already stand.
        /// </summary>
        public void prepare_Existing_Loan(Loan thisLoan)
        {
            //Set has already been paid
            if (thisLoan.newLoanAsExisting.ToUpper().CompareTo("YES") == 0)
            {
                if (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") == 0)
                {
                    thisLoan.Balance_to_be_repayed_from_now
                        = thisLoan.Balance_to_be_repayed_from_now + thisLoan.Arrangement_fee;
                    thisLoan.Current_Balance
                        = thisLoan.Current_Balance + thisLoan.Arrangement_fee;
                    thisLoan.Balance_according_plan
                        = thisLoan.Balance_according_plan + thisLoan.Arrangement_fee;
                }
                else
                {
                    // Any value other than ADD takes this branch. The amount still to repay stays
                    // at the current balance, and the payout starts from it, as for a new loan.
                    thisLoan.Disburse_balance
                        = thisLoan.Current_Balance - thisLoan.Arrangement_fee;
                    //=> first repayment
                    thisLoan.Balance_to_be_repayed_from_now
                        = thisLoan.Current_Balance;
                }
            }
            else
            {
                // Balance_according_plan and Disburse_balance keep whatever values the caller
                // supplied.
                thisLoan.Balance_to_be_repayed_from_now = thisLoan.Current_Balance;
            }


            //Control second repayment
            if ((thisLoan.Number_of_exempt_from_repayment != 0))
            {
                // Same note as for new loans, but here it is added whatever the future-change
                // fields hold.
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                    + ">txt017>" + thisLoan.Number_of_exempt_from_repayment.ToString()
                    + ">txt018>";
            }

            //Control
            if (((thisLoan.Current_Balance <= 0) && (thisLoan.Instalment_on_loan <= 0))
                ||
                ((thisLoan.Instalment_on_loan <= 0) && (thisLoan.Number_of_repayments <= 0)))
            {
                // Same balance, instalment and repayment test as for new loans, reported with its
                // own code, txt019.
                thisLoan.Status = 9;
                thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine + ">txt019>";
            }
        }

        /// <summary>
        /// Validates every input field. Codes accumulate because the checks are independent.
        /// Several Substring calls sit outside any try, so dates must have eight characters in
        /// ddMMyyyy form.
        /// </summary>
        public void General_Input_Control(Loan thisLoan)
        {
            IFormatProvider culture = System.Globalization.CultureInfo.InvariantCulture;

            // The whole block is skipped when an earlier step already set Status 9. Inside the
            // block every test runs, so one pass can append many codes.
            if (thisLoan.Status != 9)
            {
                #region "Control input variables"
                // Accepted loan types, compared after upper-casing, are S, SERIE, SERIELÅN, A,
                // ANNUITET and ANNUITETSLÅN.
                if (!((thisLoan.LoanType.ToUpper().ToString() == "S") || (thisLoan.LoanType.ToUpper().ToString() == "SERIE") || (thisLoan.LoanType.ToUpper().ToString() == "SERIELÅN")
                    || (thisLoan.LoanType.ToUpper().ToString() == "A")
                    || (thisLoan.LoanType.ToUpper().ToString() == "ANNUITET") || (thisLoan.LoanType.ToUpper().ToString() == "ANNUITETSLÅN")))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt020>";
                }
                // EXISTS is accepted here alongside EXISTING. Both have already been prepared
                // through prepare_Existing_Loan.
                if ((thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") != 0)
                      && (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTING") != 0)
                      && (thisLoan.LoanExists_or_New.ToUpper().CompareTo("EXISTS") != 0)
                      )
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt021>";//"Error: The variable: LoanExists_or_New is wrong. ";
                }
                // E and F are the only values for which Calculate_Instalment_Interest sets a
                // yearly rate.
                if ((thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") != 0)
                    && (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") != 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt022>";
                }
                // The prepare methods treat anything but ADD as subtract, so this check is where
                // other values are caught.
                if ((thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("ADD") != 0)
                    && (thisLoan.StartFee_To_Be_added_or_Subtracted.ToUpper().CompareTo("SUBTRACT") != 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt023>";
                }
                // Same names as the denominator selection in Initial_preparation, but without the
                // empty string.
                if ((thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("KONTINENTAL (NORSK METODE)") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("CONTINENTAL") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGELSK") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("ENGLISH") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("EURO") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("NORGES BANK") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("ACT") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) VIRKELIG") != 0)
               && (thisLoan.InterestRateMethode.ToUpper().CompareTo("365(366)/365(366) ACTUAL") != 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt024>";
                }
                // ValidationMethod must be 0 or 1. The next test rejects 1 for any series spelling
                // with txt026.
                if ((thisLoan.ValidationMethod.ToUpper().CompareTo("0") != 0)
                    && (thisLoan.ValidationMethod.ToUpper().CompareTo("1") != 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt025>";
                }
                if (((thisLoan.LoanType.ToUpper().ToString() == "S") || (thisLoan.LoanType.ToUpper().ToString() == "SERIE") || (thisLoan.LoanType.ToUpper().ToString() == "SERIELÅN"))
                    && (thisLoan.ValidationMethod.ToUpper().CompareTo("1") == 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt026>";
                }
                // More than 600 repayments gives txt027. Exactly 600 passes.
                if (thisLoan.Number_of_repayments > 600)
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + ">txt027>";
                }
                // Checked only when no day spacing is set. The count must then be 1, 2, 3, 4, 6 or
                // 12, each of which divides 12 evenly in the spacing formula. When both spacing
                // and count are zero, txt028 and txt029 are both added.
                if ((thisLoan.Number_of_days_between_Instalments == 0)
                        && (thisLoan.Number_of_Instalments_each_year != 1)
                        && (thisLoan.Number_of_Instalments_each_year != 2)
                        && (thisLoan.Number_of_Instalments_each_year != 3)
                        && (thisLoan.Number_of_Instalments_each_year != 4)
                        && (thisLoan.Number_of_Instalments_each_year != 6)
                        && (thisLoan.Number_of_Instalments_each_year != 12))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt028>";
                }
                if ((thisLoan.Number_of_days_between_Instalments == 0)
                        && (thisLoan.Number_of_Instalments_each_year == 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt029>";
                }
                // Y copies the instalment count into the capitalization count before the check
                // below. For example, 6 instalments with Y give a capitalization count of 6, which
                // then fails with txt030 on non-series loans.
                if (thisLoan.Capitalization_At_Due_Date.ToString().ToUpper().CompareTo("Y") == 0)
                {
                    thisLoan.Number_of_capitalization_each_year = thisLoan.Number_of_Instalments_each_year;
                }
                // For non-series types the capitalization count must be 1, 2, 4 or 12.
                if ((thisLoan.Number_of_capitalization_each_year != 1)
                    && (thisLoan.Number_of_capitalization_each_year != 2)
                    && (thisLoan.Number_of_capitalization_each_year != 4)
                    && (thisLoan.Number_of_capitalization_each_year != 12)
                    && !((thisLoan.LoanType.ToUpper().ToString() == "S") || (thisLoan.LoanType.ToUpper().ToString() == "SERIE") || (thisLoan.LoanType.ToUpper().ToString() == "SERIELÅN")))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt030>";
                }

                // Dates are held as ddMMyyyy digits and rebuilt as dd, MM and yyyy joined by
                // currentDateSeparator. With the separator "." this gives dd.MM.yyyy for
                // DateTime.Parse.
                var tmpDate
                              = thisLoan.date_for_disbursement.Substring(0, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.date_for_disbursement.Substring(2, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                var tmpDate1
                              = thisLoan.date_next_due_date.Substring(0, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.date_next_due_date.Substring(2, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.date_next_due_date.Substring(4, 4).ToString();
                DateTime tmp_DT = System.DateTime.Now;
                IFormatProvider culturex
                    = System.Globalization.CultureInfo.InvariantCulture;

                try
                {
                    DateTime ForDate = DateTime.Parse(tmpDate);

                    // The next due date must fall strictly after disbursement, so a due date on
                    // the disbursement day gives txt031. A parse failure of either date gives
                    // txt032, which also catches a day beyond the month's length.
                    if (DateTime.Parse(tmpDate1) <= ForDate)
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments
                            + Environment.NewLine + ">txt031>";//"Error: The variable: date_next_due_date is wrong due in the past. ";
                    }
                }
                catch (System.Exception)
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments
                        + Environment.NewLine + ">txt032>";
                }

                //Checks if the loan has a obsDate for change. If so, the date has to be after the date for disbursement
                if (thisLoan.Future_change_obsDate.ToUpper().CompareTo("") > 0)
                {
                    tmpDate
                          = thisLoan.date_for_disbursement.Substring(0, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.date_for_disbursement.Substring(2, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.date_for_disbursement.Substring(4, 4).ToString();

                    try
                    {
                        tmpDate1
                            = thisLoan.Future_change_obsDate.Substring(0, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.Future_change_obsDate.Substring(2, 2).ToString()
                                + thisLoan.currentDateSeparator
                                + thisLoan.Future_change_obsDate.Substring(4, 4).ToString();
                        DateTime tmpForDate = DateTime.Parse(tmpDate);

                        // Equal dates pass here, so an observation date on the disbursement day is
                        // accepted.
                        if (DateTime.Parse(tmpDate1) < tmpForDate)
                        {
                            thisLoan.Status = 9;
                            thisLoan.CalculationComments
                          = thisLoan.CalculationComments + Environment.NewLine
                              + ">txt033>";
                        }
                    }
                    catch
                    {
                        // A failure while building or parsing either date, including an
                        // observation date shorter than eight characters, gives txt034.
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments
                              = thisLoan.CalculationComments + Environment.NewLine
                                  + ">txt034>";
                    }
                }

                // Range checks on day 1..31 and month 1..12. Non-digits give the same code.
                try
                {
                    // Day 31 passes for every month at this step. A day beyond the month's real
                    // length is caught only by the DateTime.Parse check above.
                    if ((int.Parse(thisLoan.date_for_disbursement.Substring(0, 2).ToString()) < 1)
                        || (int.Parse(thisLoan.date_for_disbursement.Substring(0, 2).ToString()) > 31)
                        || (int.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString()) < 1)
                        || (int.Parse(thisLoan.date_for_disbursement.Substring(2, 2).ToString()) > 12))
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                            + ">txt035>";//"Error: The variables: date_for_disbursement is wrong. 
                    }
                }
                catch
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                        + ">txt035>";
                }
                if ((thisLoan.Future_change_new_interest_rate > 0)
                       && (thisLoan.Future_change_new_interest_rate != 999999999))
                {
                    try
                    {
                        thisLoan.LoanExists_or_New.CompareTo("NEW");
                    }
                    catch
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                                + ">txt036>";//"Error: You can only ask for a future interest change on a new loan.
                    }
                }

                // For new loans only, the first due date may lie at most 366 days after
                // disbursement. Disbursement plus 366 days passes, and plus 367 days gives txt037.
                // A parse failure gives txt038.
                if (thisLoan.LoanExists_or_New.ToUpper().CompareTo("NEW") == 0)
                {
                    tmpDate
                        = thisLoan.date_for_disbursement.Substring(0, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.date_for_disbursement.Substring(2, 2).ToString()
                            + thisLoan.currentDateSeparator
                            + thisLoan.date_for_disbursement.Substring(4, 4).ToString();
                    tmpDate1
                       = thisLoan.date_next_due_date.Substring(0, 2).ToString()
                           + thisLoan.currentDateSeparator
                           + thisLoan.date_next_due_date.Substring(2, 2).ToString()
                           + thisLoan.currentDateSeparator
                           + thisLoan.date_next_due_date.Substring(4, 4).ToString();
                    try
                    {
                        System.Globalization.CultureInfo invCulture
                            = System.Globalization.CultureInfo.InvariantCulture;

                        DateTime tmpForDate = DateTime.Parse(tmpDate);

                        if (DateTime.Parse(tmpDate1) > tmpForDate.AddDays(366))
                        {
                            thisLoan.Status = 9;
                            thisLoan.CalculationComments = thisLoan.CalculationComments
                                + Environment.NewLine + ">txt037>";//"Error: The variables: date_for_disbursement and date_next_due_date are wrong. The difference is over 366 days.";
                        }
                    }
                    catch
                    {
                        thisLoan.Status = 9;
                        thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                                 + ">txt038>";
                    }
                }

                //Checks if the loan has a obsDate for change of interest. If so, the date has to be after the date for disbursement
                try
                {
                    // If reading or upper-casing the from-date throws, the outer catch discards
                    // the exception and no code is added.
                    if (thisLoan.Future_change_new_interest_rate_from_date.ToUpper().CompareTo("") > 0)
                    {
                        try
                        {
                            tmpDate
                                = thisLoan.Future_change_new_interest_rate_from_date.Substring(0, 2).ToString()
                                    + thisLoan.currentDateSeparator
                                    + thisLoan.Future_change_new_interest_rate_from_date.Substring(2, 2).ToString()
                                    + thisLoan.currentDateSeparator
                                    + thisLoan.Future_change_new_interest_rate_from_date.Substring(4, 4).ToString();

                            tmpDate1
                                = thisLoan.date_for_disbursement.Substring(0, 2).ToString()
                                    + thisLoan.currentDateSeparator
                                    + thisLoan.date_for_disbursement.Substring(2, 2).ToString()
                                    + thisLoan.currentDateSeparator
                                    + thisLoan.date_for_disbursement.Substring(4, 4).ToString();

                            DateTime ChangeDate = DateTime.Parse(tmpDate);
                            DateTime ForDate = DateTime.Parse(tmpDate1);

                            // A from-date on the disbursement day passes. Only an earlier date
                            // gives txt039.
                            if (ChangeDate < ForDate)
                            {
                                thisLoan.Status = 9;
                                thisLoan.CalculationComments = thisLoan.CalculationComments
                              + Environment.NewLine + ">txt039>";
                            }
                        }
                        catch (System.Exception exx)
                        {
                            // The exception's message is placed in the comments just before
                            // txt040.
                            thisLoan.Status = 9;
                            thisLoan.CalculationComments = thisLoan.CalculationComments +
                                " " + exx.Message.ToString() + " "
                              + Environment.NewLine + ">txt040>";
                        }
                    }
                }
                catch
                { }
                #endregion

                // Adds txt041 for a new loan whose instalment is below 1 and whose repayments do
                // not exceed the exempt ones. Both counts follow the code: 12 repayments with 12
                // exempt append "(12) (12".
                if ((thisLoan.LoanExists_or_New.ToString().CompareTo("NEW") == 0)
                    && (thisLoan.Instalment_on_loan < 1) && (thisLoan.Number_of_repayments
                    <= thisLoan.Number_of_exempt_from_repayment))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments
                        = thisLoan.CalculationComments + Environment.NewLine + ">txt041>("
                        + thisLoan.Number_of_repayments.ToString() + ") ("
                        + thisLoan.Number_of_exempt_from_repayment.ToString();
                }
                // A positive new instalment other than 999999999 requires an observation date. The
                // amount is appended after txt042.
                if ((thisLoan.Future_change_new_instalment > 0)
                        && (thisLoan.Future_change_new_instalment != 999999999)
                        && (thisLoan.Future_change_obsDate.ToString().CompareTo("") == 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments
                        = thisLoan.CalculationComments + Environment.NewLine + ">txt042>"
                        + thisLoan.Future_change_new_instalment.ToString();
                }




                try
                {
                    // An empty Capitalization_At_Due_Date becomes N, and the catch also sets N
                    // when evaluating the field throws. After this step the field holds a value
                    // for the check below.
                    if (thisLoan.Capitalization_At_Due_Date.ToString().ToUpper().CompareTo("") == 0)
                    {
                        thisLoan.Capitalization_At_Due_Date = "N";
                    }
                }
                catch
                {
                    thisLoan.Capitalization_At_Due_Date = "N";
                }

                // After that default the empty string can no longer occur here, so only N and Y
                // pass.
                if ((thisLoan.Capitalization_At_Due_Date.ToString().ToUpper().CompareTo("") != 0)
                    && (thisLoan.Capitalization_At_Due_Date.ToString().ToUpper().CompareTo("N") != 0)
                    && (thisLoan.Capitalization_At_Due_Date.ToString().ToUpper().CompareTo("Y") != 0))
                {
                    thisLoan.Status = 9;
                    thisLoan.CalculationComments = thisLoan.CalculationComments + Environment.NewLine
                               + ">txt043>";
                }

                // Future rate change
                if ((thisLoan.date_for_new_interest_rate_on_existing_loan.CompareTo("") > 0)
                    && (thisLoan.Status_if_loan_is_running.ToUpper().ToString().ToUpper().CompareTo("INSTALMENT") == 0))
                {
                    thisLoan.CalculationComments
                        = thisLoan.CalculationComments + Environment.NewLine + ">txt044>"
                        + thisLoan.date_for_new_interest_rate_on_existing_loan.ToString() + " >txt045>"
                        + thisLoan.new_nominal_interest_rate_for_existing_loan.ToString()
                        + ">txt046>" + thisLoan.recalculated_instalment_on_existing_loan.ToString()
                        + ">txt047>";
                    // Once the comment is written, the three fields are overwritten. Because the
                    // date is now empty, a later run of this method does not repeat the same
                    // comment.
                    thisLoan.new_nominal_interest_rate_for_existing_loan = 999.999;
                    thisLoan.date_for_new_interest_rate_on_existing_loan = "";
                    thisLoan.recalculated_instalment_on_existing_loan = 9999999999;
                }
            }
        }


        /// <summary>
        /// Turns the nominal percentage into an effective yearly rate using m capitalizations a
        /// year. It then finds the per-instalment rate that compounds to that yearly rate over n
        /// instalments a year. Results are fractions, not percentages.
        /// </summary>
        public void Calculate_Instalment_Interest(Loan thisLoan)
        {
            double tmp_yearly_interest_rate = 0;
            double contaTmp1 = 0, contaTmp2 = 0;
            // ratio1 is the compounding base of 1, and ratio2 turns a percentage into a fraction.
            double ratio1 = 1, ratio2 = 100;

            //Calculates yearly interest rate (€) and the average effective year-rate (US-country) 
            if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("E") == 0)
            {
                // E compounds the per-period rate. For example, nominal 6 with m 12 gives (1 +
                // 0.005)^12 − 1 ≈ 0.061678.
                thisLoan.yearly_interest_rate =
                    Math.Pow((1 + ((thisLoan.nominal_interest / thisLoan.Number_of_capitalization_each_year) / ratio2)), thisLoan.Number_of_capitalization_each_year) - 1;
            }
            else if (thisLoan.Payment_in_arrears_or_Prepay.ToUpper().CompareTo("F") == 0)
            {
                // For F the factor 1 + p / (100 − p), where p is the nominal rate per period,
                // equals 1 / (1 − p / 100). Nominal 6 with m 12 gives p 0.5, a factor ≈ 1.0050251,
                // and a yearly rate ≈ 0.06200. Any value other than E or F leaves
                // yearly_interest_rate as the Loan already held it.
                tmp_yearly_interest_rate = ratio1 + (thisLoan.nominal_interest / thisLoan.Number_of_capitalization_each_year / ((ratio2) - (thisLoan.nominal_interest / thisLoan.Number_of_capitalization_each_year)));
                thisLoan.yearly_interest_rate = Math.Pow(tmp_yearly_interest_rate, thisLoan.Number_of_capitalization_each_year) - 1;
            }

            //Calculates the instalment rate
            contaTmp1 = ratio1 + thisLoan.yearly_interest_rate;
            // ratio1 is a double, so 1 / n is computed in floating point. With n 12, the E example
            // gives 1.061678^(1/12) − 1 ≈ 0.005, which is back to the monthly rate because m
            // equals n.
            contaTmp2 = ratio1 / thisLoan.Number_of_Instalments_each_year;
            thisLoan.termin_interest_rate = Math.Pow(contaTmp1, contaTmp2) - 1;
        }
    }

}
