/*
 * Saves the loan held in currentLoan as an indented UTF-8 XML file at its own LoanFileName, and
 * maps an interest method name from the calculation to an entry of InterestCalculationMethodsText.
 * Writing is one straight pass: a Loans root holding a single Loan element whose children follow
 * in a fixed order, each value turned to text as it is written. The writeFileForSave field decides
 * whether the interest method goes out as a code or as its text, and a completed write clears it.
 * Both methods log any exception through Log.applogg instead of passing it to the caller.
 */
using System;
using System.Windows;
using System.Xml;
using static TallaTia.TallaTiaParameters;

namespace TallaTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes one Loan record with an XmlTextWriter. Numbers and dates go through ToString()
        /// with no culture given, so they follow the current culture, and a reader must parse them
        /// the same way. For example, 1500.5 comes out as "1500,5" under a Norwegian culture. Any
        /// exception stops the write partway and is only logged. In that case writeFileForSave
        /// stays as it was, and the file may be left incomplete.
        /// </summary>
        public void Write_Default_Output_File()
        {
            try
            {
                // The current Windows user name is read once here and written into the file header
                // comment below.
                string userNameForLog = System.Environment.UserName;
                // Runs before the writer opens the file, so whatever it prepares is in place
                // before any field is read from currentLoan.
                cleanBeforeWritingOutput();

                // Creates the file at LoanFileName, or overwrites it if it exists. Encoding.UTF8
                // emits a byte-order mark and can carry the Norwegian letters used in the element
                // names.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(currentLoan.LoanFileName, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                // Passing false writes standalone="no" in the XML declaration.
                writer.WriteStartDocument(false);
                writer.WriteDocType("Loan", null, null, null);

                writer.WriteComment("Loan'o'meter (Lånemeter) Copyright Mr. Jon Sample, jon.sample@mail.example");
                writer.WriteComment("Loan'o'meter (Lånemeter) user is " + userNameForLog);

                writer.WriteStartElement("Loans");

                // Opens the single Loan record with an empty namespace. It stays open until the
                // first of the two WriteEndElement calls at the end.
                writer.WriteStartElement("Loan", "");
                writer.WriteElementString("LoanFileName", currentLoan.LoanFileName);
                writer.WriteElementString("KontoNummer", currentLoan.AccountNumber);
                writer.WriteElementString("LoanProductName", currentLoan.LoanProductName);
                writer.WriteElementString("CalculationStatus", currentLoan.Status.ToString());
                // The comments element is always written empty.
                writer.WriteElementString("Kommentarer", "");
                // The key is produced by getCalculationKey at write time, so it reflects the
                // loan's state at that moment.
                string key = getCalculationKey();
                writer.WriteElementString("CalculationKey", key.ToString());

                writer.WriteElementString("Lånetype", currentLoan.LoanType);
                writer.WriteElementString("LånetEksistererEllerNytt", currentLoan.LoanExists_or_New);
                writer.WriteElementString("EtterSkudd_eller_Forskudd", currentLoan.Payment_in_arrears_or_Prepay);
                writer.WriteElementString("Startgebyr_legges_til", currentLoan.StartFee_To_Be_added_or_Subtracted);
                writer.WriteElementString("Administration_Fee_Type", currentLoan.Administration_Fee_Type);
                // When the file is written for saving, the method is stored as the code that
                // getInterestRateMethodCode returns. Otherwise InterestRateMethode is stored
                // exactly as held.
                if (writeFileForSave)
                {
                    writer.WriteElementString("Renteberegningsmetode", getInterestRateMethodCode(currentLoan.InterestRateMethode));
                }
                else 
                {
                    writer.WriteElementString("Renteberegningsmetode", currentLoan.InterestRateMethode);
                }
                
                writer.WriteElementString("VALIDERINGSMETODE", currentLoan.ValidationMethod);
                writer.WriteElementString("Beregn_nytt_termbel_eller_tid", currentLoan.Status_if_loan_is_running.ToString());
                writer.WriteElementString("Rekketype", currentLoan.RowType);
                writer.WriteElementString("Skal_Effektiv_rente_beregnes", currentLoan.InternalRateOfReturn_to_be_calculated);
                writer.WriteElementString("Rente_og_Omkostningskode", currentLoan.Interest_and_Fee_code.ToString());
                writer.WriteElementString("Start_beregning_i_element", currentLoan.Start_Calculation_in_Element.ToString());
                writer.WriteElementString("antall_Innbetalinger", currentLoan.Number_of_repayments.ToString());
                writer.WriteElementString("antall_Terminer", currentLoan.Number_of_Instalments.ToString());
                writer.WriteElementString("antall_Termindager", currentLoan.Number_of_days_between_Instalments.ToString());
                writer.WriteElementString("antall_Avdragsfrie_Terminer", currentLoan.Number_of_exempt_from_repayment.ToString());
                writer.WriteElementString("antall_Terminer_pr_år", currentLoan.Number_of_Instalments_each_year.ToString());
                writer.WriteElementString("antall_Kapitaliseringer_pr_år", currentLoan.Number_of_capitalization_each_year.ToString());
                writer.WriteElementString("kapitalisering_ved_forfall", currentLoan.Capitalization_At_Due_Date);
                writer.WriteElementString("Under_brøkstreken", currentLoan.Below_fraction_line.ToString());
                // The reload calculates the loan again from the amount before the fee, and a fee
                // added to the loan is added again. For example, 200000 with an added fee of 1500
                // is calculated as 201500 and written as 200000. Only a new loan, or one
                // recalculated as existing, had the fee added.
                double loanAmount = currentLoan.Current_Balance;
                // "ADD" is compared case-sensitively, while the two other fields are upper-cased
                // first. If either of those is null, ToUpper throws and the write ends in the
                // catch.
                if (currentLoan.StartFee_To_Be_added_or_Subtracted == "ADD"
                    && (currentLoan.LoanExists_or_New.ToUpper() == "NEW" || currentLoan.newLoanAsExisting.ToUpper() == "YES"))
                    loanAmount = loanAmount - currentLoan.Arrangement_fee;
                // Both balance elements receive the same adjusted amount, not
                // Balance_according_plan from the loan.
                writer.WriteElementString("Balance_according_plan", loanAmount.ToString());
                writer.WriteElementString("Current_Balance", loanAmount.ToString());
                writer.WriteElementString("Disburse_balance", currentLoan.Disburse_balance.ToString());
                writer.WriteElementString("Balance_to_be_repayed_from_now", currentLoan.Balance_to_be_repayed_from_now.ToString());
                writer.WriteElementString("K_Null", currentLoan.Calculated_zero.ToString());
                writer.WriteElementString("Påløpte_Renter", currentLoan.Incurred_Interest.ToString());
                writer.WriteElementString("Påløpte_Omkostninger", currentLoan.Incurred_Fee.ToString());
                writer.WriteElementString("RenteSaldo", currentLoan.Interest_Balance.ToString());
                writer.WriteElementString("INTEREST_TO_DAY", currentLoan.Interest_To_Day.ToString());
                writer.WriteElementString("Renter_Kapitalisert_i_År", currentLoan.Interest_capitalized_this_Year.ToString());
                writer.WriteElementString("Omkostninger_Kapitalisert_i_År", currentLoan.Fee_capitalized_this_Year.ToString());
                writer.WriteElementString("Betalt_Avdrag_i_År", currentLoan.Payed_instalment_this_Year.ToString());
                writer.WriteElementString("Terminbeløp_Avdrag", currentLoan.Instalment_on_loan.ToString());
                writer.WriteElementString("Siste_TermBel_Avdr", currentLoan.Last_Instalment_for_this_Loan.ToString());
                writer.WriteElementString("Arrangement_fee", currentLoan.Arrangement_fee.ToString());
                writer.WriteElementString("Periodic_Administration_Fee", currentLoan.Periodic_Administration_Fee.ToString());
                writer.WriteElementString("TerminGebyr", currentLoan.Instalment_Fee.ToString());
                writer.WriteElementString("RenteAvrunding_Daglig", currentLoan.RoundOff_Daily.ToString());
                writer.WriteElementString("RenteAvrunding_ved_Kapitalisering", currentLoan.RoundOff_at_Capitalization.ToString());
                writer.WriteElementString("Prosent_Siste_Avdrag", currentLoan.Percent_Last_Instalment.ToString());
                writer.WriteElementString("Obsdato", currentLoan.Future_change_obsDate);
                writer.WriteElementString("Antall_TerminbeløpsEndringer", currentLoan.Future_change_number_of_instalment_changes);
                writer.WriteElementString("Interval_ved_TerminbeløpsEndringer", currentLoan.Future_change_instalment_change_interval.ToString());
                writer.WriteElementString("Prosent_TerminbeløpsEndring", currentLoan.Future_change_instalment_change_percent.ToString());
                writer.WriteElementString("Beløp_ved_TerminbeløpsEndring", currentLoan.Future_change_instalment_change_amount.ToString());
                writer.WriteElementString("Ny_Rentesats_fra_Dato", currentLoan.Future_change_new_interest_rate_from_date);
                writer.WriteElementString("Ny_Rentesats", currentLoan.Future_change_new_interest_rate.ToString());
                writer.WriteElementString("Nytt_TerminBeløp_Avdrag", currentLoan.Future_change_new_instalment.ToString());
                writer.WriteElementString("Dagens_Dato", currentLoan.date_today.ToString());
                writer.WriteElementString("UtbetalingsDato", currentLoan.date_for_disbursement.ToString());
                writer.WriteElementString("NesteForfallsDato", currentLoan.date_next_due_date.ToString());
                writer.WriteElementString("SisteForfallsDato", currentLoan.date_last_due_date.ToString());
                writer.WriteElementString("Renter_Beregnet_til_Dato", currentLoan.date_interest_calculated_to.ToString());
                writer.WriteElementString("Nominell_rentesats", currentLoan.nominal_interest.ToString());
                // Both effective rates are rounded to three decimals before writing; for example,
                // 5.12345 becomes 5.123. The remaining rates and effects are written unrounded.
                writer.WriteElementString("Effektiv_Rente_Uten_Gebyrer", Math.Round(currentLoan.internal_rate_without_fee, 3).ToString());
                writer.WriteElementString("Effektiv_rente", Math.Round(currentLoan.internal_rate_of_return, 3).ToString());
                writer.WriteElementString("Effekt_av_rentemetode", currentLoan.effect_of_interest_method.ToString());
                writer.WriteElementString("Effekt_av_gebyrene", currentLoan.effect_of_fee.ToString());
                writer.WriteElementString("Intern_TerminRente", currentLoan.termin_interest_rate.ToString());
                writer.WriteElementString("Intern_Årsrente", currentLoan.yearly_interest_rate.ToString());
                writer.WriteElementString("StartVerdi_for_Iterasjon", currentLoan.start_value_for_iteration.ToString());
                writer.WriteElementString("Ny_nominell_rentesats_på_eksisterende_lån", currentLoan.new_nominal_interest_rate_for_existing_loan.ToString());
                writer.WriteElementString("dato_for_Ny_nominell_rentesats_på_eksisterende_lån", currentLoan.date_for_new_interest_rate_on_existing_loan);
                writer.WriteElementString("Nytt_TerminBeløp_Avdrag_på_eksisterende_lån", currentLoan.recalculated_instalment_on_existing_loan.ToString());
                writer.WriteElementString("newLoanAsExisting", currentLoan.newLoanAsExisting.ToString());

                // The two end calls close Loan and then Loans, in that order. The document stays
                // well formed only if every start is matched.
                writer.WriteEndElement();
                writer.WriteEndElement();

                // Flush pushes any buffered text to the file, and Close releases the file handle.
                writer.Flush();
                writer.Close();
                // The flag is cleared only after a full write, so the next write stores the method
                // text unless the flag is set again.
                writeFileForSave = false;
            }
            catch (Exception ei)
            {
                // Only the message is logged, under the method's name. The caller gets no signal
                // that the file was not written.
                Log.applogg(4, programName, "Write_Default_Output_File()", ei.Message.ToString());
            }
        }

        /// <summary>
        /// Turns a method name from the calculation into the matching entry of
        /// InterestCalculationMethodsText. Four names map to indexes 0 to 3. Any other text, and
        /// any exception, yields the entry at index 0.
        /// </summary>
        private string convertInterestRateMethodFormCalculation(string intRetMetFromCalculation)
        {
            // The default is set before the try block, so the catch can return it as well.
            string intRetMet = InterestCalculationMethodsText[0].ToString();
            try
            {
                // CompareTo is case-sensitive, so only exact upper-case names match. "EURO" gives
                // index 2, but "Euro" falls through and keeps index 0. A null argument throws here
                // and returns the default through the catch.
                if (intRetMetFromCalculation.CompareTo("KONTINENTAL") == 0)
                {
                    intRetMet = InterestCalculationMethodsText[0].ToString();
                }
                else if (intRetMetFromCalculation.CompareTo("365(366)/365(366) VIRKELIG") == 0)
                {
                    intRetMet = InterestCalculationMethodsText[1].ToString();
                }
                else if (intRetMetFromCalculation.CompareTo("EURO") == 0)
                {
                    intRetMet = InterestCalculationMethodsText[2].ToString();
                }
                else if (intRetMetFromCalculation.CompareTo("NORGES BANK") == 0)
                {
                    intRetMet = InterestCalculationMethodsText[3].ToString();
                }

                return intRetMet;
            }
            catch (Exception ei)
            {
                // The failure is logged under this method's name, and the default text is still
                // returned, so callers always receive a string.
                Log.applogg(4, programName, "convertInterestRateMethodFormCalculation()", ei.Message.ToString());
                return intRetMet;
            }
        }
    }
}
