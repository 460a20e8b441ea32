/*
 * Builds test loans and runs them through the calculation chain. NewLoan sets the culture to nb-NO
 * before building the Loan, because the Loan and the calculators read the date separator as they
 * are created. The loan is new, repaid monthly, and its dates are eight digits with no separator.
 * Run changes the Loan it is given and returns that same object. It runs three preparation steps
 * in a fixed order, then at most one calculator chosen by the loan type and the payment mode.
 */
using System.Globalization;
using System.Threading;
using TallaTia;

namespace Tests
{
    /// <summary>
    /// Fills a Loan as PrepareValues does for a new loan and runs it through the chain that
    /// StartCalculation runs: PrepareCalculation, then the calculator for its type and payment.
    /// </summary>
    public static class LoanCalculation
    {
        /// <summary>
        /// Instalments and repayments both take the same count, and only the annuity type "A"
        /// capitalizes at the due date.
        /// </summary>
        public static Loan NewLoan(string loanType, string payment, double balance, double interest, int instalments)
        {
            // The Loan and the calculators take the date separator from the culture when created.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO");
            return new Loan
            {
                LoanType = loanType,
                Payment_in_arrears_or_Prepay = payment,
                LoanExists_or_New = "NEW",
                StartFee_To_Be_added_or_Subtracted = "ADD",
                InterestRateMethode = "KONTINENTAL",
                Future_change_obsDate = "",
                Future_change_new_interest_rate_from_date = "",
                date_today = "01012025",
                date_for_disbursement = "01012025",
                date_next_due_date = "01022025",
                date_interest_calculated_to = "01012025",
                Current_Balance = balance,
                Number_of_Instalments = instalments,
                Number_of_repayments = instalments,
                Number_of_days_between_Instalments = 30,
                Number_of_Instalments_each_year = 12,
                Number_of_capitalization_each_year = 12,
                Capitalization_At_Due_Date = loanType == "A" ? "Y" : "N",
                nominal_interest = interest,
                InternalRateOfReturn_to_be_calculated = "NO",
                RoundOff_at_Capitalization = 1,
                Percent_Last_Instalment = 10,
                RoundOff_Daily = 0
            };
        }

        /// <summary>
        /// Account number, initial control and initial preparation run in this order, each on the
        /// same loan, before any calculator sees it.
        /// </summary>
        public static Loan Run(Loan loan)
        {
            PrepareCalculation prepareCalculation = new PrepareCalculation(loan);
            prepareCalculation.Add_Account_Number(loan);
            prepareCalculation.Initial_control(loan);
            prepareCalculation.Initial_preparation(loan);
            // The four conditions exclude each other, so a type other than "A" or "S", or a
            // payment mode other than "E" or "F", leaves the loan prepared but not calculated.
            if (loan.LoanType == "A" && loan.Payment_in_arrears_or_Prepay == "E") new Annuity_Arrears_Loan().Calculate_Annuity_Arreas_Loan(loan);
            if (loan.LoanType == "A" && loan.Payment_in_arrears_or_Prepay == "F") new Annuity_advance_interest_Loan().Calculate_Annuity_Advance_Interest_Loan(loan);
            if (loan.LoanType == "S" && loan.Payment_in_arrears_or_Prepay == "E") new Serial_Arreas_Loan().Calculate_New_Serial_Arreas_Loan(loan);
            if (loan.LoanType == "S" && loan.Payment_in_arrears_or_Prepay == "F") new Serial_advance_interest_Loan().Calculate_Serial_Advanced_Interest_Loan(loan);
            return loan;
        }
    }
}
