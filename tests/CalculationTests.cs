/*
 * Checks the loans that LoanCalculation.NewLoan sets up and LoanCalculation.Run fills in. Each
 * test builds its own loan, changes fields before the run, then compares the resulting status,
 * instalment amount, comment text and per-instalment arrays with hand-worked values. AssertRow
 * reads one index across five parallel arrays, so a row number is an instalment number, and row 0
 * is the disbursement row. Status 0 marks a completed run and 9 a rejected input. No state is
 * shared between tests.
 */
using TallaTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 100000 at 5 % over 120 monthly instalments from 01.01.2025, through the chain that
    /// StartCalculation runs. Amounts are whole kroner and interest is rounded up.
    /// </summary>
    public class CalculationTests
    {
        /// <summary>
        /// Dates are ddMMyyyy strings, so 01022025 is 1 February 2025. Amounts are compared as
        /// exact doubles, so a value that is one rounding step off fails the test.
        /// </summary>
        private static void AssertRow(Loan loan, int row, string date, double interest, double principal, double balance, double payment)
        {
            Assert.Equal(date, loan.Instalment_Date_Array[row]);
            Assert.Equal(interest, loan.Instalment_Interest_Array[row]);
            Assert.Equal(principal, loan.Instalment_Instalment_Array[row]);
            Assert.Equal(balance, loan.Instalment_Balance_To_Be_Repayed_Array[row]);
            // The amount to pay is interest plus principal plus any instalment fee: 417 + 643 =
            // 1060 here, and 421 + 842 + 50 = 1313 in the fee test.
            Assert.Equal(payment, loan.Instalment_To_Be_Payed_Array[row]);
        }

        [Fact]
        public void AnnuityInArrears()
        {
            // NewLoan takes the loan type, the payment timing, the amount, the nominal rate in
            // percent and the number of instalments. A with E is the annuity in arrears that this
            // test is named for.
            Loan loan = LoanCalculation.Run(LoanCalculation.NewLoan("A", "E", 100000, 5, 120));

            Assert.Equal(0, loan.Status);
            // The level payment on 100000 at 5/12 % a month over 120 months works out to about
            // 1060.66; the run stores 1060.
            Assert.Equal(1060, loan.Instalment_on_loan);
            Assert.Contains("terminbeløp beregnet til 1060", loan.CalculationComments);
            // 100000 × 5 % / 12 = 416.67, rounded up to 417; 1060 − 417 = 643.
            AssertRow(loan, 1, "01022025", 417, 643, 99357, 1060);
            // 99357 × 5 % / 12 = 413.99, rounded up to 414.
            AssertRow(loan, 2, "01032025", 414, 646, 98711, 1060);
            // The rounding leaves more than 10 % of an instalment after 120, paid in a 121st.
            Assert.Equal(121, loan.Instalments_Index);
            // The extra row falls one month after the 120th due date of 01.01.2035. It clears the
            // 183 left and adds 1 krone of interest.
            AssertRow(loan, 121, "01022035", 1, 183, 0, 184);
        }

        [Fact]
        public void AnnuityWithInterestInAdvance()
        {
            Loan loan = LoanCalculation.Run(LoanCalculation.NewLoan("A", "F", 100000, 5, 120));

            Assert.Equal(0, loan.Status);
            // The monthly rate in advance, 5 % / 12, is 0.41841 % in arrears: 1061.68 a month.
            Assert.Equal(1062, loan.Instalment_on_loan);
            // In advance, row 1 repays the same 643 but pays 419 interest: 419 + 643 = 1062.
            AssertRow(loan, 1, "01022025", 419, 643, 99357, 1062);
            Assert.Equal(120, loan.Instalments_Index);
            // No 121st row is needed here. The last row repays 1083 and pays 5 interest: 1083 + 5
            // = 1088.
            AssertRow(loan, 120, "01012035", 5, 1083, 0, 1088);
        }

        [Fact]
        public void SerialInArrears()
        {
            Loan loan = LoanCalculation.Run(LoanCalculation.NewLoan("S", "E", 100000, 5, 120));

            Assert.Equal(0, loan.Status);
            // 100000 / 120 = 833.33.
            Assert.Equal(833, loan.Instalment_on_loan);
            Assert.Contains("Avdrag er beregnet til 833", loan.CalculationComments);
            // The serial principal stays at 833 while the interest falls with the balance, so the
            // payment drops: 417 + 833 = 1250, then 414 + 833 = 1247.
            AssertRow(loan, 1, "01022025", 417, 833, 99167, 1250);
            AssertRow(loan, 2, "01032025", 414, 833, 98334, 1247);
            // 40 kroner are left after 119 × 833 + 833, under 10 %: the last instalment takes them.
            Assert.Equal(120, loan.Instalments_Index);
            AssertRow(loan, 120, "01012035", 4, 873, 0, 877);
            // Disbursed in early January, the plan's first year is that year.
            Loan january = LoanCalculation.NewLoan("S", "E", 100000, 5, 120);
            // Both dates move to the 5th, which keeps one month between disbursement and first due
            // date. Only index 1 of Year_Repayment_Array is checked.
            january.date_for_disbursement = "05012025";
            january.date_next_due_date = "05022025";
            Assert.Equal("2026", LoanCalculation.Run(january).Year_Repayment_Array[1]);
        }

        [Fact]
        public void SerialWithInterestInAdvance()
        {
            Loan loan = LoanCalculation.Run(LoanCalculation.NewLoan("S", "F", 100000, 5, 120));

            Assert.Equal(0, loan.Status);
            Assert.Equal(833, loan.Instalment_on_loan);
            // The first month's interest is paid at disbursement, each later one a month ahead.
            AssertRow(loan, 0, "01012025", 417, 0, 100000, 417);
            AssertRow(loan, 1, "01022025", 414, 833, 99167, 1247);
            Assert.Equal(120, loan.Instalments_Index);
            // Only the closing balance is checked, so the plan must reach exactly zero at row 120.
            Assert.Equal(0, loan.Instalment_Balance_To_Be_Repayed_Array[120]);
        }

        [Fact]
        public void ActualDaysOverA365DayYear()
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 120);
            // Only the interest method changes, so the payment stays 1060, but the interest now
            // follows the days in each month.
            loan.InterestRateMethode = "NORGES BANK";
            LoanCalculation.Run(loan);

            // 100000 × 5 × 31 / 36500 = 424.66; then 99365 × 5 × 28 / 36500 = 381.12.
            AssertRow(loan, 1, "01022025", 425, 635, 99365, 1060);
            // 425 + 635 = 1060; then 382 + 678 = 1060, and 99365 − 678 = 98687.
            AssertRow(loan, 2, "01032025", 382, 678, 98687, 1060);
        }

        [Theory]
        [InlineData("A")]
        [InlineData("S")]
        public void InterestIsRoundedUpToTheStepOrKeepsItsCents(string loanType)
        {
            // 123600 × 5 % / 12 = 515, rounded up to the next 10.
            Loan stepped = LoanCalculation.NewLoan(loanType, "E", 123600, 5, 120);
            // A step of 10 lifts 515 to 520.
            stepped.RoundOff_at_Capitalization = 10;
            Assert.Equal(520, LoanCalculation.Run(stepped).Instalment_Interest_Array[1]);
            // 99852 × 5 % / 12 = 416.05, not rounded.
            Loan unrounded = LoanCalculation.NewLoan(loanType, "E", 99852, 5, 120);
            // A step of 0 keeps the interest at two decimals. Row 1 gives the same interest for A
            // and S, because both start from the full amount.
            unrounded.RoundOff_at_Capitalization = 0;
            Assert.Equal(416.05, LoanCalculation.Run(unrounded).Instalment_Interest_Array[1]);
        }

        [Fact]
        public void QuarterlyAnnuity()
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 40);
            // Four instalments a year, 90 days apart, capitalised four times a year. The first due
            // date moves to 01.04.2025 so that it lies one quarter after disbursement.
            loan.Number_of_Instalments_each_year = 4;
            loan.Number_of_days_between_Instalments = 90;
            loan.Number_of_capitalization_each_year = 4;
            loan.date_next_due_date = "01042025";
            LoanCalculation.Run(loan);

            Assert.Equal(3192, loan.Instalment_on_loan);
            // 100000 × 5 % / 4 = 1250; 3192 − 1250 = 1942.
            AssertRow(loan, 1, "01042025", 1250, 1942, 98058, 3192);
            // 98058 × 5 % / 4 = 1225.73, rounded up to 1226; 1226 + 1966 = 3192.
            AssertRow(loan, 2, "01072025", 1226, 1966, 96092, 3192);
            Assert.Equal(40, loan.Instalments_Index);
            Assert.Equal(0, loan.Instalment_Balance_To_Be_Repayed_Array[40]);
            // Capitalised at each month end from 30.01, the quarter's interest compounds:
            // more than the 1250 of one simple quarter.
            Loan monthly = LoanCalculation.NewLoan("A", "E", 100000, 5, 40);
            monthly.Number_of_Instalments_each_year = 4;
            monthly.Number_of_days_between_Instalments = 90;
            // With N, interest is not capitalised at the due date.
            monthly.Capitalization_At_Due_Date = "N";
            monthly.date_next_due_date = "01042025";
            Assert.Equal(1258, LoanCalculation.Run(monthly).Instalment_Interest_Array[1]);
        }

        [Fact]
        public void ArrangementFeeAddedToOrSubtractedFromTheLoan()
        {
            Loan added = LoanCalculation.NewLoan("S", "E", 100000, 5, 120);
            // No StartFee setting is given for this loan, and the fee is added: the balance
            // becomes 101000 while 100000 is paid out.
            added.Arrangement_fee = 1000;
            added.Instalment_Fee = 50;
            LoanCalculation.Run(added);
            Loan subtracted = LoanCalculation.NewLoan("S", "E", 100000, 5, 120);
            subtracted.Arrangement_fee = 1000;
            // With SUBTRACT, the payout shrinks to 99000 and the balance stays at 100000.
            subtracted.StartFee_To_Be_added_or_Subtracted = "SUBTRACT";
            LoanCalculation.Run(subtracted);

            Assert.Equal(101000, added.Current_Balance);
            Assert.Equal(100000, added.Disburse_balance);
            // 101000 / 120 = 841.67; the instalment fee is paid with each instalment.
            Assert.Equal(842, added.Instalment_on_loan);
            Assert.Equal(50, added.Instalment_Fee_Array[1]);
            // 101000 × 5 % / 12 = 420.83, rounded up to 421; 101000 − 842 = 100158.
            AssertRow(added, 1, "01022025", 421, 842, 100158, 1313);
            Assert.Equal(100000, subtracted.Current_Balance);
            Assert.Equal(99000, subtracted.Disburse_balance);
            // With the fee taken from the payout, the schedule matches the plain serial loan row
            // for row.
            AssertRow(subtracted, 1, "01022025", 417, 833, 99167, 1250);
        }

        [Fact]
        public void ANewLoanRecalculatedWithANewRatePaysOutTheSameAmountEachTime()
        {
            Loan loan = LoanCalculation.NewLoan("S", "E", 200000, 5, 120);
            loan.Arrangement_fee = 1500;
            loan.StartFee_To_Be_added_or_Subtracted = "SUBTRACT";
            LoanCalculation.Run(loan);
            // "Beregn betalingsplan på nytt" calculates the loan, still new, as an existing one.
            loan.LoanExists_or_New = "EXISTS";
            loan.newLoanAsExisting = "yes";
            loan.Future_change_new_interest_rate = 6;
            loan.Future_change_new_interest_rate_from_date = "01012026";
            LoanCalculation.Run(loan);
            // 200000 − 1500 = 198500 must hold after each rerun, so repeated runs must not
            // subtract the fee again.
            Assert.Equal(198500, loan.Disburse_balance);
            LoanCalculation.Run(loan);
            Assert.Equal(198500, loan.Disburse_balance);
        }

        [Fact]
        public void InstalmentFreePeriodsPayInterestOnly()
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 120);
            loan.Number_of_exempt_from_repayment = 6;
            LoanCalculation.Run(loan);

            Assert.Contains("Det er innmeldt 6 avdragsfrie terminer", loan.CalculationComments);
            // Row 6 is the last free period: it pays only the 417 interest, and the balance stays
            // at 100000.
            AssertRow(loan, 6, "01072025", 417, 0, 100000, 417);
            // The remaining 114 instalments must clear the full 100000, which raises the payment
            // above 1060: 417 + 687 = 1104.
            AssertRow(loan, 7, "01082025", 417, 687, 99313, 1104);
            Assert.Equal(120, loan.Instalments_Index);
            Assert.Equal(0, loan.Instalment_Balance_To_Be_Repayed_Array[120]);
            // A serial loan with its instalment given starts repaying it after the free periods.
            foreach (string payment in new[] { "E", "F" })
            {
                Loan serial = LoanCalculation.NewLoan("S", payment, 120000, 5, 120);
                serial.Number_of_exempt_from_repayment = 3;
                // Here the instalment is given as 1000 instead of calculated. Rows 1 to 3 repay
                // nothing and rows 4 and 5 repay 1000, both in arrears and in advance.
                serial.Instalment_on_loan = 1000;
                LoanCalculation.Run(serial);
                Assert.Equal(0, serial.Instalment_Instalment_Array[3]);
                Assert.Equal(1000, serial.Instalment_Instalment_Array[4]);
                Assert.Equal(1000, serial.Instalment_Instalment_Array[5]);
            }
        }

        [Fact]
        public void SolvesForTheLoanAmount()
        {
            // The amount field emptied, as button_LoanAmount_Click does.
            Loan loan = LoanCalculation.NewLoan("A", "E", 0, 5, 120);
            // An amount of 0 together with a payment makes the run solve for the amount.
            loan.Instalment_on_loan = 1060;
            LoanCalculation.Run(loan);

            Assert.Equal(0, loan.Status);
            Assert.Equal(99940, loan.Current_Balance);
            Assert.Contains("Lånebeløp er beregnet til 99940", loan.CalculationComments);
            Assert.Equal(120, loan.Instalments_Index);
            // The plan built from 99940 must end at zero after exactly 120 instalments.
            Assert.Equal(0, loan.Instalment_Balance_To_Be_Repayed_Array[120]);
        }

        [Fact]
        public void NewInterestRateFromADate()
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 120);
            loan.Future_change_new_interest_rate = 6;
            loan.Future_change_new_interest_rate_from_date = "01012026";
            LoanCalculation.Run(loan);

            Assert.Contains("Ny sats = 6 % fra 01012026", loan.CalculationComments);
            // The instalment covers the higher rate to come.
            Assert.Equal(1101, loan.Instalment_on_loan);
            // Row 12 still uses 5 %: 91603 + 716 = 92319, and 92319 × 5 % / 12 = 384.66, rounded
            // up to 385.
            AssertRow(loan, 12, "01012026", 385, 716, 91603, 1101);
            // 91603 × 6 % / 12 = 458.02, rounded up.
            AssertRow(loan, 13, "01022026", 459, 642, 90961, 1101);
            Assert.Equal(120, loan.Instalments_Index);
            Assert.Equal(0, loan.Instalment_Balance_To_Be_Repayed_Array[120]);
        }

        [Fact]
        public void NewInstalmentOnAnExistingLoan()
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 120);
            loan.LoanExists_or_New = "EXISTS";
            // The balance equals the plan balance, so this loan is on plan. The second loan below
            // is 500 above it.
            loan.Balance_according_plan = 100000;
            loan.Instalment_on_loan = 1060;
            loan.new_nominal_interest_rate_for_existing_loan = 5;
            loan.date_for_new_interest_rate_on_existing_loan = "01012026";
            // The rate stays at 5 %; only the payment changes to 1200.
            loan.recalculated_instalment_on_existing_loan = 1200;
            LoanCalculation.Run(loan);

            Assert.Equal(0, loan.Status);
            Assert.Contains("nytt terminbeløp =  1200 fra 01012026", loan.CalculationComments);
            // The existing loan's plan starts at its next due date; the change applies from
            // the first due date after 01.01.2026.
            Assert.Equal("01012026", loan.Instalment_Date_Array[11]);
            Assert.Equal(1060, loan.Instalment_To_Be_Payed_Array[11]);
            // Row 11 is the last row at the old 1060.
            Assert.Equal(92106, loan.Instalment_Balance_To_Be_Repayed_Array[11]);
            // 92106 × 5 % / 12 = 383.78, rounded up.
            AssertRow(loan, 12, "01022026", 384, 816, 91290, 1200);
            // 500 above plan, under one instalment: 100500 × 5 % × 10 days / 36000 = 139.58
            // from the due date 01.02 to today.
            Loan behind = LoanCalculation.NewLoan("A", "E", 100500, 5, 0);
            behind.LoanExists_or_New = "EXISTS";
            behind.Balance_according_plan = 100000;
            behind.Instalment_on_loan = 1060;
            behind.date_today = "11022025";
            LoanCalculation.Run(behind);
            // The value is checked to two decimal places.
            Assert.Equal(139.58, behind.Incurred_Interest, 2);
        }

        [Theory]
        [InlineData("no amount", "FEIL. To av følgende felt må registreres")]
        [InlineData("next due date before disbursement", "Feil, neste forfall må være større enn utbetalingsdato")]
        [InlineData("capitalisation not allowed", "Feil, antall kapitaliseringer pr. år er feil")]
        [InlineData("unreadable change date", "Feil format i Endringsdato")]
        [InlineData("letters in the disbursement date", "Feil i utbet. dato / mnd.")]
        public void RejectedInputGivesStatus9AndThatRunsMessage(string fault, string message)
        {
            Loan loan = LoanCalculation.NewLoan("A", "E", 100000, 5, 120);
            if (fault == "no amount") loan.Current_Balance = 0;
            if (fault == "next due date before disbursement") loan.date_next_due_date = "01122024";
            // N together with 6 capitalisations a year is refused.
            if (fault == "capitalisation not allowed") { loan.Capitalization_At_Due_Date = "N"; loan.Number_of_capitalization_each_year = 6; }
            // 0 cannot be read as a date.
            if (fault == "unreadable change date") loan.Future_change_obsDate = "0";
            // A letter inside the eight-character date.
            if (fault == "letters in the disbursement date") loan.date_for_disbursement = "01a12025";

            LoanCalculation.Run(loan);

            Assert.Equal(9, loan.Status);
            Assert.Contains(message, loan.CalculationComments);
            // Whatever the fault, the comment text must not contain >txt.
            Assert.DoesNotContain(">txt", loan.CalculationComments);
        }
    }
}
