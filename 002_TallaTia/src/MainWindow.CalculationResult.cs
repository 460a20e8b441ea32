/*
 * Builds the fixed-width text report for a calculated loan and shows it in
 * textBox_calculatedLoanData, along with several helpers that work on the shared currentLoan
 * object. viewCalculationResult reads currentLoan's out_ summary fields and its yearly and
 * per-instalment arrays. It takes labels from the TallaTiaParameters language tables when a
 * language was found, and aligns every value by counting characters in a monospaced font. Problems
 * are reported through the colour of textBox_Info and through statBarText. getCalculationKey and
 * verifyCalculationKey build the same plaintext and pass the same encryption parameters, so a key
 * made by one only validates in the other while both stay in step. The remaining helpers toggle
 * detail panels, turn digit-string dates into short dates and map interest-method text to a code.
 */
namespace TallaTia
{
    using Microsoft.Win32;
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Serialization;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes the whole report in one pass by repeatedly appending to the text box: a header,
        /// the loan summary, the loan settings, any calculation comments, a yearly table and then a
        /// per-instalment table. Any exception outside the two table loops jumps to the outer
        /// catch, which leaves the report cut off at the point of failure.
        /// </summary>
        private void viewCalculationResult()
        {
            try
            {
                // Padding sources: text1 (44 dots) and text2 (37 dots) give the dot leaders
                // between labels and values, and text3 (4 dots) pads the fee line. Each leader is
                // cut to the width left over after the label and the value.
                string text1 = "............................................";
                string text2 = ".....................................";
                string text3 = "....";
                string text4 = string.Empty;
                int num = 0;
                // Uses the current culture's date separator to join the day, month and year pieces
                // of the summary dates.
                string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
                string userName = Environment.UserName;
                Environment.MachineName.ToString();
                string str20 = TallaTiaParameters.currentParameters.ApplicationOwner.ToString();
                // Makes the output box writable before the report text is assigned to it.
                this.textBox_calculatedLoanData.IsReadOnly = false;
                string str1 = "Produkt.:";
                string str2 = "Lånebeløp";
                string str3 = "Etableringsgebyr";
                string str4 = "Utbetalt beløp";
                string str5 = "Terminbeløp pr.";
                string str6 = "Avdrag pr.";
                string str7 = "Nominell rentesats ved start";
                string str8 = "Effektiv rente uten gebyrer";
                string str9 = "Effektiv rente inkludert gebyrer";
                string str10 = " Dagsrente i dag";
                string str11 = "Antall betalinger i året";
                string str12 = "Antall terminer totalt";
                string str13 = "Sum renter å betale";
                string str14 = "Sum gebyrer å betale";
                string str15 = "Sum å betale";
                string str16 = "Utbetalingsdato";
                string str17 = "Første forfall";
                string str18 = "Siste forfall";
                string str19 = "Lånet varer i";
                string str21 = "År og";
                string str22 = "Måneder";
                string str23 = "Lånetype:";
                string str24 = "Rentemetode:";
                string str25 = "Valideringsmetode:";
                string str26 = "Innbetaling:";
                string str27 = "Renter og gebyrer legges til:";
                string str28 = "Etableringsgebyrer:";
                string str29 = "ved start";
                string str30 = "Gebyr ved hvert forfall";
                string str31 = "Beregnet betalingsplan";
                string str32 = "bruker:";
                string str33 = "År";
                string str34 = "Renter";
                string str35 = "Gebyr";
                string str36 = "Avdrag";
                string str37 = "Restgjeld";
                string str38 = "Å betale";
                string str39 = "Nr";
                string str40 = "Dato";
                string str41 = "Ut.";
                string str42 = "effektiv rente ikke beregnet";
                // The info box starts yellow-green and is switched to orange-red at the end when
                // the loan has a positive out_Status.
                this.textBox_Info.Background = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Colors.YellowGreen);
                // A monospaced font is required because every column and dot leader is aligned by
                // character count, not by pixel width.
                this.textBox_calculatedLoanData.FontFamily = new System.Windows.Media.FontFamily("Courier New");
                this.textBox_calculatedLoanData.FontSize = 11.0;
                // Replaces each default label with its entry from the long or short text table.
                // The indices are fixed positions in those tables.
                if (TallaTiaParameters.languageFound)
                {
                    str1 = TallaTiaParameters.LongTextArray[86].ToString();
                    str2 = TallaTiaParameters.LongTextArray[137].ToString();
                    str3 = TallaTiaParameters.LongTextArray[87].ToString();
                    str4 = TallaTiaParameters.LongTextArray[246].ToString();
                    str5 = TallaTiaParameters.LongTextArray[89].ToString();
                    str6 = TallaTiaParameters.LongTextArray[90].ToString();
                    str7 = TallaTiaParameters.LongTextArray[91].ToString();
                    str8 = TallaTiaParameters.LongTextArray[92].ToString();
                    str9 = TallaTiaParameters.LongTextArray[93].ToString();
                    str10 = TallaTiaParameters.LongTextArray[94].ToString();
                    str11 = TallaTiaParameters.LongTextArray[95].ToString();
                    str12 = TallaTiaParameters.LongTextArray[96].ToString();
                    str13 = TallaTiaParameters.LongTextArray[97].ToString();
                    str14 = TallaTiaParameters.LongTextArray[98].ToString();
                    str15 = TallaTiaParameters.LongTextArray[99].ToString();
                    str16 = TallaTiaParameters.LongTextArray[208].ToString();
                    str17 = TallaTiaParameters.LongTextArray[209].ToString();
                    str18 = TallaTiaParameters.LongTextArray[210].ToString();
                    str19 = TallaTiaParameters.LongTextArray[211].ToString();
                    str21 = TallaTiaParameters.LongTextArray[108].ToString();
                    str22 = TallaTiaParameters.LongTextArray[129].ToString();
                    str23 = TallaTiaParameters.LongTextArray[212].ToString();
                    str24 = TallaTiaParameters.LongTextArray[213].ToString();
                    str25 = TallaTiaParameters.LongTextArray[141].ToString();
                    str26 = TallaTiaParameters.LongTextArray[214].ToString();
                    str27 = TallaTiaParameters.LongTextArray[215].ToString();
                    str28 = TallaTiaParameters.LongTextArray[216].ToString();
                    str29 = TallaTiaParameters.ShortTextArray[217].ToString();
                    str30 = TallaTiaParameters.LongTextArray[218].ToString();
                    str31 = TallaTiaParameters.LongTextArray[219].ToString();
                    str32 = TallaTiaParameters.ShortTextArray[220].ToString();
                    str33 = TallaTiaParameters.ShortTextArray[221].ToString();
                    str34 = TallaTiaParameters.ShortTextArray[222].ToString();
                    str35 = TallaTiaParameters.ShortTextArray[223].ToString();
                    str36 = TallaTiaParameters.ShortTextArray[107].ToString();
                    str37 = TallaTiaParameters.ShortTextArray[247].ToString();
                    str38 = TallaTiaParameters.ShortTextArray[226].ToString();
                    str39 = TallaTiaParameters.ShortTextArray[227].ToString();
                    str40 = TallaTiaParameters.ShortTextArray[228].ToString();
                    str41 = TallaTiaParameters.ShortTextArray[229].ToString();
                    str42 = TallaTiaParameters.LongTextArray[445].ToString();
                }
                this.textBox_calculatedLoanData.Text = Environment.NewLine + str20 + ", " + str1 + " " + this.currentLoan.out_LoanProductName + Environment.NewLine;
                // The input file name is shown only when it is longer than three characters.
                if (this.currentLoan.inputLoanFileName.Length > 3)
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + this.currentLoan.inputLoanFileName.ToString().TrimStart(this.spaceChar) + Environment.NewLine;
                // A status above 8 puts the calculation comments near the top of the report as
                // well as in the later comment block.
                if (this.currentLoan.out_Status > 8)
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + this.currentLoan.out_CalculationComments.ToString().TrimStart(this.spaceChar) + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " --------------------------------------------------------------" + Environment.NewLine;
                string str43 = this.currentLoan.out_Current_Balance.ToString();
                // Label, dots and value together fill 44 characters. For example, a 9-character
                // label with the value "250000" gets 44 - (6 + 9) = 29 dots. If label plus value
                // is longer than 44, the negative Substring length throws and the outer catch ends
                // the report here.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str2 + " " + text1.Substring(0, 44 - (str43.Length + str2.Length)) + this.currentLoan.out_Current_Balance.ToString() + Environment.NewLine;
                string str44 = this.currentLoan.out_Arrangement_fee.ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str3 + " " + text1.Substring(0, 44 - (str44.Length + str3.Length)) + this.currentLoan.out_Arrangement_fee.ToString() + Environment.NewLine;
                string str45 = this.currentLoan.out_Disburse_balance.ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str4 + " " + text1.Substring(0, 44 - (str45.Length + str4.Length)) + this.currentLoan.out_Disburse_balance.ToString() + Environment.NewLine + Environment.NewLine;
                string str46 = "";
                // For loan type "S" the line uses the repayment label, and for other types it uses
                // the instalment label. In both cases the text of the repayment-frequency combo
                // box is appended.
                if (this.currentLoan.out_LoanType.ToUpper().CompareTo("S") == 0)
                    str46 = str6 + " " + this.comboBox_Repayment_Each.Text;
                else
                    str46 = str5 + " " + this.comboBox_Repayment_Each.Text;
                // A label longer than 44 characters is first cut to 43.
                if (str46.Length > 44)
                {
                    string str47 = str46.Substring(0, 43).ToString();
                    str46 = str47;
                }
                string str48 = this.currentLoan.out_Instalment_on_loan.ToString();
                num = str48.Length + str46.Length;
                // If label plus value still exceed 44, the label is cut by the value's length. For
                // example, a 40-character label with a 6-character value becomes 34 characters,
                // which leaves 4 dots.
                if (str48.Length + str46.Length > 44)
                    str46 = str46.Substring(0, str46.Length - str48.Length).ToString();
                string str49 = "   " + str46 + " " + text1.Substring(0, 44 - (str48.Length + str46.Length)) + str48.PadLeft(2);
                // For type "S" a suffix from the short text table is added after the amount.
                if (this.currentLoan.LoanType == "S")
                    str49 += TallaTiaParameters.ShortTextArray[450].ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + str49 + Environment.NewLine + Environment.NewLine;
                // The rate is rounded to two decimals and 0.0001 is added before formatting. For
                // example, 3.456 becomes 3.46, then 3.4601, which prints as "3.46". The "##0.00"
                // format always shows at least one integer digit and two decimals.
                double num1 = Math.Round(this.currentLoan.out_nominal_interest, 2) + 0.0001;
                string str50 = num1.ToString("##0.00");
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str7 + " " + text1.Substring(0, 44 - (str50.Length + str7.Length)) + str50.PadLeft(2) + Environment.NewLine;
                string str51 = this.currentLoan.out_internal_rate_without_fee.ToString();
                // out_yearly_interest_rate is scaled by 100 to print it as a percentage.
                double num2 = this.currentLoan.out_yearly_interest_rate * 100.0;
                Math.Round(num2, 2);
                // The two effective-rate lines appear only when the flag is exactly "YES".
                // Otherwise a single "not calculated" line takes their place.
                if (this.currentLoan.out_InternalRateOfReturn_to_be_calculated == "YES")
                {
                    str49 = num2.ToString("##0.00");
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str8 + " " + text1.Substring(0, 44 - (str49.Length + str8.Length)) + str49.PadLeft(2) + Environment.NewLine;
                    string str52 = this.currentLoan.out_internal_rate_of_return.ToString("##0.00");
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str9 + " " + text1.Substring(0, 44 - (str52.Length + str9.Length)) + str52.PadLeft(2) + Environment.NewLine + Environment.NewLine;
                }
                else
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str42 + " " + Environment.NewLine + Environment.NewLine;
                string str53 = this.currentLoan.out_Interest_To_Day.ToString("##0.00");
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str10 + " " + text1.Substring(0, 44 - (str53.Length + str10.Length)) + str53.PadLeft(2) + Environment.NewLine + Environment.NewLine;
                string str55 = this.currentLoan.out_Number_of_Instalments_each_year.ToString();
                // These rows use text2 and put no space between the label and the dots, so label,
                // dots and value together fill exactly 37 characters.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str11 + text2.Substring(0, 37 - (str55.Length + str11.Length)) + str55.ToString() + Environment.NewLine;
                string str56 = this.currentLoan.out_Number_of_repayments.ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str12 + text2.Substring(0, 37 - (str56.Length + str12.Length)) + str56.ToString() + Environment.NewLine + Environment.NewLine;
                // Total interest is rounded to whole units and clipped to its first 15 characters
                // before padding.
                string str57 = Math.Round(this.currentLoan.out_Year_Sum_Interest, 0).ToString();
                string str58;
                if (str57.Length > 15)
                    str58 = str57.Substring(0, 15);
                else
                    str58 = str57;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str13 + text2.Substring(0, 37 - (str58.Length + str13.Length)) + str58.ToString() + Environment.NewLine;
                string str59 = this.currentLoan.out_Year_Sum_Fee.ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str14 + text2.Substring(0, 37 - (str59.Length + str14.Length)) + str59.ToString() + Environment.NewLine;
                string str60 = this.currentLoan.out_Year_Sum_To_Be_Payed.ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str15 + text2.Substring(0, 37 - (str60.Length + str15.Length)) + str60.ToString() + Environment.NewLine + Environment.NewLine;
                // The stored date string is cut into a two-character, a two-character and a
                // four-character piece, which are joined with the culture's separator. A string
                // shorter than eight characters throws here.
                string str61 = this.currentLoan.out_date_for_disbursement.Substring(0, 2).ToString() + dateSeparator + this.currentLoan.out_date_for_disbursement.Substring(2, 2).ToString() + dateSeparator + this.currentLoan.out_date_for_disbursement.Substring(4, 4).ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str16 + text2.Substring(0, 37 - (str61.Length + str16.Length)) + str61.ToString() + Environment.NewLine;
                string str62 = this.currentLoan.out_date_next_due_date.Substring(0, 2).ToString() + dateSeparator + this.currentLoan.out_date_next_due_date.Substring(2, 2).ToString() + dateSeparator + this.currentLoan.out_date_next_due_date.Substring(4, 4).ToString();
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str17 + text2.Substring(0, 37 - (str62.Length + str17.Length)) + str62.ToString() + Environment.NewLine;
                string str63;
                // Unlike the other two dates, a last due date that is too short is caught and
                // replaced with a zero placeholder, so the report continues.
                try
                {
                    str63 = this.currentLoan.out_date_last_due_date.Substring(0, 2).ToString() + dateSeparator + this.currentLoan.out_date_last_due_date.Substring(2, 2).ToString() + dateSeparator + this.currentLoan.out_date_last_due_date.Substring(4, 4).ToString();
                }
                catch
                {
                    str63 = "00.00.0000";
                }
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str18 + text2.Substring(0, 37 - (str63.Length + str18.Length)) + str63.ToString() + Environment.NewLine;
                string str64 = this.currentLoan.no.ToString();
                // The duration line prints the no and no2 fields between the year and month
                // labels, without any dot leader.
                string str65 = str19 + " " + this.currentLoan.no.ToString() + " " + str21 + " " + this.currentLoan.no2.ToString() + " " + str22;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str65.ToString() + Environment.NewLine;
                int index = int.Parse(this.currentLoan.ValidationMethod.ToString());
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " --------------------------------------------------------------" + Environment.NewLine;
                // The settings section echoes the texts currently shown in the input combo boxes,
                // not values from the loan object.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str23 + " " + this.comboBox_Loan_Type.Text.ToString() + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str25 + " " + TallaTiaParameters.ValidationMethodsText[index].ToString() + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str24 + " " + this.comboBox_InterestRateMethod.Text + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str26 + " " + this.comboBox_Repayment_Each.Text.ToString() + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str27 + " " + this.comboBox_Number_of_capitalization_each_year.Text.ToString() + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str28 + " " + this.comboBox_StartFee_To_Be_added_or_Subtracted.Text.ToString() + " " + str29 + " " + Environment.NewLine;
                num1 = this.currentLoan.out_Instalment_Fee;
                string str66 = ((int) num1).ToString();
                // The fee is truncated to an integer and padded to four characters with dots. For
                // example, 45.9 becomes "..45". A fee of five or more digits makes the Substring
                // throw.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str30 + " " + text3.Substring(0, 4 - str66.Length) + ((int) num1).ToString() + "   " + Environment.NewLine;
                // Non-empty comments are also copied into textBox_Info. They are split on line
                // feeds, and each piece is written on its own indented line with leading spaceChar
                // characters removed.
                if (this.currentLoan.out_CalculationComments != "")
                {
                    this.textBox_Info.Text = this.currentLoan.out_CalculationComments.ToString();
                    foreach (string str67 in this.currentLoan.out_CalculationComments.Split('\n'))
                        this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + "   " + str67.ToString().TrimStart(this.spaceChar) + Environment.NewLine;
                }
                num = 0;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + Environment.NewLine;
                // The schedule heading is stamped with the current local time and the logged-in
                // user name.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str31 + " " + DateTime.Now.ToString() + "(" + str32 + " " + userName + ")" + Environment.NewLine;
                // Runs of spaces of falling lengths that serve as right-alignment padding. Each
                // column takes a prefix of the right length from one of these runs.
                string str68 = "                  ";
                string str69 = "            ";
                string str70 = "           ";
                string str71 = "          ";
                string str72 = "         ";
                string str73 = "        ";
                string str74 = "       ";
                string str75 = "      ";
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " --------------------------------------------------------------" + Environment.NewLine;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + Environment.NewLine;
                // The header labels are clipped to their column widths so that the padding
                // arithmetic below never goes negative.
                if (str34.Length > 10)
                    str34 = str34.Substring(0, 10);
                if (str35.Length > 5)
                    str35 = str35.Substring(0, 5);
                if (str36.Length > 9)
                    str36 = str36.Substring(0, 9);
                if (str38.Length > 9)
                    str38 = str38.Substring(0, 9);
                this.textBox_calculatedLoanData.Text += "         ";
                // The yearly header uses column widths 5, 10, 5, 9 and 11, and then 9 for the
                // amount-to-pay label.
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + str68.Substring(0, 5 - str33.Length) + str33;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str71.Substring(0, 10 - str34.Length) + str34;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str75.Substring(0, 5 - str35.Length) + str35;
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str72.Substring(0, 9 - str36.Length) + str36;
                // A remaining-debt label of 11 or more characters skips the padding and is
                // appended as it is.
                if (str37.Length < 11)
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str70.Substring(0, 11 - str37.Length) + str37;
                else
                    this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str37.PadLeft(9);
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + " " + str38.PadLeft(9);
                this.textBox_calculatedLoanData.Text += Environment.NewLine;
                string str76 = "";
                try
                {
                    // One row per year from index 0 through Year_Index inclusive. The columns are
                    // year, interest (rounded, width 11), fee (width 6), instalment (width 10),
                    // remaining balance (rounded, width 12) and amount to pay (width 10).
                    for (; num <= this.currentLoan.Year_Index; ++num)
                    {
                        str76 += " ";
                        str76 = str76 + "         " + this.currentLoan.Year_Repayment_Array[num];
                        string str78 = this.currentLoan.Year_Interest_Array[num].ToString();
                        string str79 = Math.Round(this.currentLoan.Year_Interest_Array[num], 0).ToString();
                        str76 = str76 + str71.Substring(0, 11 - str79.Length) + str79;
                        string str81 = this.currentLoan.Year_Fee_Array[num].ToString();
                        str76 = str76 + str74.Substring(0, 6 - str81.Length) + str81;
                        string str83 = this.currentLoan.Year_Instalment_Array[num].ToString();
                        str76 = str76 + str71.Substring(0, 10 - str83.Length) + this.currentLoan.Year_Instalment_Array[num].ToString();
                        string str85 = this.currentLoan.Year_Balance_To_Be_Repayed_Array[num].ToString();
                        string str86 = Math.Round(this.currentLoan.Year_Balance_To_Be_Repayed_Array[num], 0).ToString();
                        str76 = str76 + str69.Substring(0, 12 - str86.Length) + str86;
                        string str88 = this.currentLoan.Year_To_Be_Payed_Array[num].ToString();
                        str76 = str76 + str71.Substring(0, 10 - str88.Length) + this.currentLoan.Year_To_Be_Payed_Array[num].ToString();
                        str76 = str76 + " " + Environment.NewLine;
                    }
                }
                catch
                {
                }
                // The per-instalment header is built with PadLeft instead of cut space strings, so
                // over-long labels widen the line rather than throw.
                string str90 = str76 + " " + Environment.NewLine;
                string str91 = str90 + str39.PadLeft(4);
                string str92 = str91 + " " + str40.PadLeft(7);
                string str93 = str92 + " " + str34.PadLeft(12);
                string str94 = str93 + " " + str35.PadLeft(5);
                string str95 = str94 + " " + str36.PadLeft(9);
                string str96 = str95 + " " + str37.PadLeft(11);
                string str97 = str96 + " " + str38.PadLeft(9);
                string str98 = str97 + Environment.NewLine;
                // A first-row label longer than 8 characters is cut to 3. When the loan came from
                // an input file, "0" is used instead.
                if (str41.Length > 8)
                {
                    str41 = str41.Substring(0, 3);
                }
                if (this.currentLoan.inputLoanFileName.Length > 0)
                    str41 = "0";
                // This writes into the loan's own Instalment_Number_Array, so slot 0 of that array
                // stays changed after the report is built.
                this.currentLoan.Instalment_Number_Array[0] = str41.PadLeft(3);
                num = 0;
                string str99 = "   ";
                try
                {
                    // One row per instalment from index 0 through Instalments_Index. The number is
                    // right-aligned in 3 characters and the date, formatted by formateToDate, in
                    // 12. It is followed by interest (9), fee (6), instalment (10), balance (12)
                    // and amount to pay (10).
                    for (; num <= this.currentLoan.Instalments_Index; ++num)
                    {
                        str98 += " ";
                        string str100 = this.currentLoan.Instalment_Number_Array[num].ToString();
                        str98 = str98 + str99.Substring(0, 3 - str100.Length) + this.currentLoan.Instalment_Number_Array[num];
                        string date = this.currentLoan.Instalment_Date_Array[num];
                        string str102 = this.formateToDate(date);
                        str98 = str98 + str69.Substring(0, 12 - str102.Length) + str102;
                        string str104 = Math.Round(this.currentLoan.Instalment_Interest_Array[num], 0).ToString();
                        string str105;
                        // Values wider than their column keep only their rightmost characters. For
                        // example, "1234567890" in the 9-wide interest column becomes "234567890".
                        if (str104.Length > 9)
                        {
                            int startIndex = str104.Length - 9;
                            string text6 = str104.Substring(startIndex, 9);
                            str105 = text6;
                        }
                        else
                            str105 = str104;
                        str98 = str98 + str73.Substring(0, 9 - str105.Length) + str105;
                        string str107 = this.currentLoan.Instalment_Fee_Array[num].ToString();
                        str98 = str98 + str74.Substring(0, 6 - str107.Length) + this.currentLoan.Instalment_Fee_Array[num].ToString();
                        string str109 = this.currentLoan.Instalment_Instalment_Array[num].ToString();
                        string str110;
                        if (str109.Length > 10)
                        {
                            int startIndex = str109.Length - 10;
                            string text6 = str109.Substring(startIndex, 10);
                            str110 = text6;
                        }
                        else
                            str110 = str109;
                        str98 = str98 + str71.Substring(0, 10 - str110.Length) + str110;
                        string str112 = Math.Round(this.currentLoan.Instalment_Balance_To_Be_Repayed_Array[num], 0).ToString();
                        string str113;
                        if (str112.Length > 12)
                        {
                            int startIndex = str112.Length - 12;
                            string text6 = str112.Substring(startIndex, 12);
                            str113 = text6;
                        }
                        else
                            str113 = str112;
                        str98 = str98 + str69.Substring(0, 12 - str113.Length) + str113;
                        string str115 = this.currentLoan.Instalment_To_Be_Payed_Array[num].ToString();
                        string str116;
                        if (str115.Length > 10)
                        {
                            int startIndex = str115.Length - 10;
                            string text6 = str115.Substring(startIndex, 10);
                            str116 = text6;
                        }
                        else
                            str116 = str115;
                        str98 = str98 + str71.Substring(0, 10 - str116.Length) + str116;
                        str98 = str98 + " " + Environment.NewLine;
                    }
                }
                catch (Exception ex)
                {
                    Log.applogg(3, TallaTia.MainWindow.programName, "viewCalculationResult(1)", ex.Message.ToString());
                    this.statBarText.Text = ex.Message;
                }
                this.textBox_calculatedLoanData.Text = this.textBox_calculatedLoanData.Text + str98;
                // Any positive status adds the comments to the status bar and turns the info box
                // orange-red.
                if (this.currentLoan.out_Status > 0)
                {
                    this.statBarText.Text = this.statBarText.Text + this.currentLoan.out_CalculationComments.ToString();
                    this.textBox_Info.Background = (System.Windows.Media.Brush)new SolidColorBrush(System.Windows.Media.Colors.OrangeRed);
                }
                bool currentUserLicenceValid = TallaTiaParameters.currentUserLicenceValid;
            }
            catch (Exception ex)
            {
                // Failures outside the table loops are logged at level 4 under this method's name
                // and shown in the status bar.
                Log.applogg(4, TallaTia.MainWindow.programName, "viewCalculationResult()", ex.Message.ToString());
                this.statBarText.Text = ex.Message;
            }
        }

        /// <summary>
        /// Reads the first two characters as the day, the next two as the month and the next four
        /// as the year, then returns the date as a short date in the current thread culture. An
        /// input of length two or less returns an empty string. Input that is too short for the
        /// cuts, non-numeric or an impossible date is logged, shown in the status bar and also
        /// returns an empty string.
        /// </summary>
        private string formateToDate(string inDate)
        {
            string str1 = "";
            try
            {
                if (inDate.Length > 2)
                {
                    int day = int.Parse(inDate.Substring(0, 2).ToString());
                    int month = int.Parse(inDate.Substring(2, 2).ToString());
                    int year = int.Parse(inDate.Substring(4, 4).ToString());
                    DateTime dateTime = new DateTime(year, month, day);
                    new System.Globalization.CultureInfo(this.currentLoan.currentCultureName);
                    // ToShortDateString uses the thread's current culture, so the width of the
                    // date column depends on the machine settings.
                    string str2 = dateTime.ToShortDateString();
                    string str3 = str2;
                    return str3;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, TallaTia.MainWindow.programName, "formateToDate()", ex.Message.ToString());
                this.statBarText.Text = ex.Message;
            }
            return str1;
        }

        /// <summary>
        /// Toggles the four loan-detail panels together and flips ShowLoanDetailsCanvas so that the
        /// next call does the reverse. Hidden keeps the panels' layout space, while Visible shows
        /// them again.
        /// </summary>
        private void XXX_LoanDetailsCanvasShowOrCollapse(object sender, EventArgs e)
        {
            try
            {
                if (this.ShowLoanDetailsCanvas)
                {
                    this.groupBoxNewInterestRate.Visibility = Visibility.Hidden;
                    this.groupBoxInterestChanges.Visibility = Visibility.Hidden;
                    this.AllLoanDetails3.Visibility = Visibility.Hidden;
                    this.groupBoxFee.Visibility = Visibility.Hidden;
                    this.ShowLoanDetailsCanvas = false;
                }
                else
                {
                    this.groupBoxNewInterestRate.Visibility = Visibility.Visible;
                    this.groupBoxInterestChanges.Visibility = Visibility.Visible;
                    this.AllLoanDetails3.Visibility = Visibility.Visible;
                    this.groupBoxFee.Visibility = Visibility.Visible;
                    this.ShowLoanDetailsCanvas = true;
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, TallaTia.MainWindow.programName, "LoanDetailsCanvasShowCollapse()", ex.Message.ToString());
                this.statBarText.Text = ex.Message;
            }
        }

        private void cleanBeforeWritingOutput()
        {
            string str = string.Empty;
        }

        /// <summary>
        /// The plaintext is a fixed prefix, followed by the first two characters of
        /// date_for_disbursement and the default ToString of Instalment_on_loan, encrypted through
        /// CalculationKey.Encrypt. It returns an empty string when the date is too short or the
        /// encryption throws.
        /// </summary>
        private string getCalculationKey()
        {
            string str1 = "";
            string passPhrase1 = "1234567890123456";
            string passPhrase2 = "PASSPHRASE_PLACEHOLDER";
            string passPhrase3 = "SALT_PLACEHOLDER";
            string hashAlgorithm = "SHA1";
            int passwordIterations = 2;
            string initVector = "INIT_VECTOR_0000";
            int keySize = 256;
            try
            {
                // verifyCalculationKey rebuilds this same plaintext from the out_ fields, so the
                // prefix, the parameters and the number formatting must match on both sides.
                str1 = TallaTia.CalculationKey.Encrypt(passPhrase1 + this.currentLoan.date_for_disbursement.Substring(0, 2).ToString() + this.currentLoan.Instalment_on_loan.ToString(), passPhrase2, passPhrase3, hashAlgorithm, passwordIterations, initVector, keySize);
            }
            catch (Exception ex)
            {
                Log.applogg(4, TallaTia.MainWindow.programName, "getCalculationKey()", ex.Message.ToString());
                this.statBarText.Text = ex.Message;
            }
            return str1;
        }

        /// <summary>
        /// Clears out_Future_change_obsDate on the loan object. A failure is only logged.
        /// </summary>
        private void Initialize_Return_Object()
        {
            try
            {
                this.currentLoan.out_Future_change_obsDate = "";
            }
            catch (Exception ex)
            {
                Log.applogg(4, TallaTia.MainWindow.programName, "Initialize_Return_Object()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Compares the displayed method text against the first four entries of
        /// InterestCalculationMethodsText and returns its position as "0" to "3". Text that matches
        /// none of them, null input and a failed lookup all return "0".
        /// </summary>
        private string getInterestRateMethodCode(string interestRateMethodText)
        {
            string str1 = "";
            string str2 = "0";
            try
            {
                str1 = interestRateMethodText.ToString();
                if (str1.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[0].ToString()) == 0)
                    str2 = "0";
                else if (str1.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[1].ToString()) == 0)
                    str2 = "1";
                else if (str1.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[2].ToString()) == 0)
                    str2 = "2";
                else if (str1.CompareTo(TallaTiaParameters.InterestCalculationMethodsText[3].ToString()) == 0)
                    str2 = "3";
                return str2;
            }
            catch (Exception ex)
            {
                Log.applogg(4, TallaTia.MainWindow.programName, "getInterestRateMethodCode()", ex.Message.ToString());
                return str2;
            }
        }

        /// <summary>
        /// Decrypts out_CalculationKey and compares the result with a plaintext rebuilt from
        /// out_date_for_disbursement and out_Instalment_on_loan. This only gives a meaningful
        /// result after the output fields have been filled in.
        /// </summary>
        private void verifyCalculationKey()
        {
            string passPhrase1 = "1234567890123456";
            string passPhrase2 = "PASSPHRASE_PLACEHOLDER";
            string passPhrase3 = "SALT_PLACEHOLDER";
            string hashAlgorithm = "SHA1";
            int passwordIterations = 2;
            string initVector = "INIT_VECTOR_0000";
            int keySize = 256;
            try
            {
                string str1 = TallaTia.CalculationKey.Decrypt(this.currentLoan.out_CalculationKey, passPhrase2, passPhrase3, hashAlgorithm, passwordIterations, initVector, keySize);
                string str2 = passPhrase1 + this.currentLoan.out_date_for_disbursement.Substring(0, 2).ToString() + this.currentLoan.out_Instalment_on_loan.ToString();
                // On a mismatch the loan gets status 9 and an invalid-key comment, and its
                // repayment tables and output amounts are reset to zero.
                if (str1.CompareTo(str2) != 0)
                {
                    this.currentLoan.Status = 9;
                    this.currentLoan.out_CalculationComments = this.currentLoan.out_CalculationComments + Environment.NewLine + "Ugyldig kalkulasjonsnøkkel";
                    this.Initialize_Repayment_Tables();
                    this.currentLoan.out_Current_Balance = 0.0;
                    this.currentLoan.out_Instalment_on_loan = 0.0;
                    this.currentLoan.out_internal_rate_of_return = 0.0;
                }
            }
            catch (Exception ex)
            {
                // A failed decryption or a date that is too short resets more than a mismatch
                // does. Both the input and output fields are set to status 9 and "New", the
                // current balance is zeroed and the balance text box is cleared.
                this.currentLoan.Status = 9;
                this.currentLoan.LoanExists_or_New = "New";
                this.currentLoan.Current_Balance = 0.0;
                this.currentLoan.out_CalculationComments = this.currentLoan.out_CalculationComments + Environment.NewLine + "Ugyldig kalkulasjonsnøkkel";
                this.Initialize_Repayment_Tables();
                this.currentLoan.out_Current_Balance = 0.0;
                this.currentLoan.out_Instalment_on_loan = 0.0;
                this.currentLoan.out_internal_rate_of_return = 0.0;
                this.currentLoan.out_Status = 9;
                this.currentLoan.out_LoanExists_or_New = "New";
                this.textBox_Current_Balance.Text = string.Empty;
                Log.applogg(4, TallaTia.MainWindow.programName, "verifyCalculationKey()", ex.Message.ToString());
            }
        }
    }
}
