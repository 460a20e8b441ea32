/*
 * Fills a Loan object from an XML file by streaming it with XmlTextReader. The reader remembers
 * the name of the most recent element, and on each text node it matches that name
 * case-insensitively against English and Norwegian tag names to pick the loan field that receives
 * the value. Most values land in out_ fields, and a few are also copied into a second plain field.
 * Repeated schedule rows go into per-instalment and per-year arrays, with the slot chosen by index
 * counters kept on the loan itself. After the read, CalculationCommentsTranspose rewrites the
 * calculation comments. Failures that escape the inner handlers stop the read, are logged, and
 * mark the loan with Status 9.
 */
using System;
using System.Xml;

namespace TallaTia
{
   /// <summary>
   /// Holds no instance fields, only one static field, so a single instance can be reused for any
   /// number of loans.
   /// </summary>
   class ReadFileIntoCurrentLoan
    {
        /// <summary>
        /// Source label passed to Log.applogg when the read fails, so log entries from this reader
        /// carry it.
        /// </summary>
        private static string programName = "CalculationKey";

        /// <summary>
        /// Mutates currentLoan in place and returns nothing. The outer catch takes every exception
        /// from the read, so the caller learns of a failure only through currentLoan.Status being 9
        /// and the log entry. Fields that do not appear in the file keep whatever values the loan
        /// already had, so the result is the file merged over the loan's prior state.
        /// </summary>
        public void ReadFileIntoLoan(string inputFile, Loan currentLoan)
        {
            try
            {
                // Carries the name of the last element opened. End tags do not clear it, so a text
                // node is attributed to the nearest preceding start tag. It is empty until the
                // first element, and an empty name matches none of the tags below.
                string localElementName = string.Empty;

                // inputFile is handed to XmlTextReader as a path or URI. The using block closes
                // the reader before the comments are transposed, including when an exception
                // leaves the block early.
                using (XmlTextReader myReader = new XmlTextReader(inputFile))
                {
                    // With no resolver set, external resources the file refers to, such as DTDs,
                    // are not fetched.
                    myReader.XmlResolver = null;
                    // Read walks the nodes one at a time in document order. So the order of
                    // elements in the file, not the order of the checks below, decides which array
                    // slot a value lands in.
                    while (myReader.Read())
                    {
                        switch (myReader.NodeType)
                        {
                            case XmlNodeType.Element:      // The node is an element.
                                // Overwritten on each start tag, including wrapper elements that
                                // contain only whitespace. Whitespace between tags comes back as a
                                // Whitespace node rather than Text, so it never reaches the field
                                // checks. A self-closing element sets the name but yields no text
                                // node, so its field stays unchanged.
                                localElementName = myReader.Name;
                                // Attribute values are stepped over; only element text feeds the
                                // loan.
                                while (myReader.MoveToNextAttribute())
                                { }
                                break;
                            // Only plain Text nodes are matched. A value wrapped in CDATA arrives
                            // as a CDATA node and is not read.
                            case XmlNodeType.Text:
                                // Each check below is a separate if rather than else-if, so every
                                // text node is tested against the whole list. ToUpper makes the
                                // match case-insensitive: "kontoNummer" and "ACCOUNTNUMBER" both
                                // select the account number. The number is kept as text, so
                                // leading zeros survive.
                                if (localElementName.ToUpper().CompareTo("ACCOUNTNUMBER") == 0 || localElementName.ToUpper().CompareTo("KONTONUMMER") == 0)
                                {
                                    currentLoan.out_AccountNumber = myReader.Value;
                                    try
                                    {
                                        currentLoan.out_AccountNumber.ToString();
                                    }
                                    catch
                                    {
                                        currentLoan.out_AccountNumber = "1";
                                    }
                                }
                                // The STATUS tag fills out_Status. The separate Status field is
                                // set only by the failure paths further down.
                                if (localElementName.ToUpper().CompareTo("CALCULATIONSTATUS") == 0 || localElementName.ToUpper().CompareTo("STATUS") == 0)
                                {
                                    // Int32.Parse throws on text that is not a whole number, such
                                    // as "2.0". This parse, like every parse outside the two inner
                                    // try blocks, then jumps to the outer catch. The rest of the
                                    // file is skipped, and only fields set before this node keep
                                    // their new values.
                                    currentLoan.out_Status = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("LOANPRODUCTNAME") == 0 || localElementName.ToUpper().CompareTo("LÅNPRODUKTNAVN") == 0)
                                {
                                    // The product name goes into both the out_ field and
                                    // LoanProductName, so the two copies agree after the read.
                                    currentLoan.out_LoanProductName = myReader.Value;
                                    currentLoan.LoanProductName = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("CALCULATIONCOMMENTS") == 0 || localElementName.ToUpper().CompareTo("KOMMENTARER") == 0)
                                {
                                    currentLoan.out_CalculationComments = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("CALCULATIONKEY") == 0)
                                {
                                    currentLoan.out_CalculationKey = myReader.Value;
                                }
                                // Loan type, like most descriptive codes here, is stored as raw
                                // text with no check against allowed values.
                                if (localElementName.ToUpper().CompareTo("LOANTYPE") == 0 || localElementName.ToUpper().CompareTo("LÅNETYPE") == 0)
                                {
                                    currentLoan.out_LoanType = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("LOANEXISTS_OR_NEW") == 0 || localElementName.ToUpper().CompareTo("LÅNETEKSISTERERELLERNYTT") == 0)
                                {
                                    currentLoan.out_LoanExists_or_New = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("PAYMENT_IN_ARREARS_OR_PREPAY") == 0 || localElementName.ToUpper().CompareTo("ETTERSKUDD_ELLER_FORSKUDD") == 0)
                                {
                                    currentLoan.out_Payment_in_arrears_or_Prepay = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("STARTFEE_TO_BE_ADDED_OR_SUBTRACTED") == 0 || localElementName.ToUpper().CompareTo("STARTGEBYR_LEGGES_TIL") == 0)
                                {
                                    currentLoan.out_StartFee_To_Be_added_or_Subtracted = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("ADMINISTRATION_FEE_TYPE") == 0 || localElementName.ToUpper().CompareTo("ADMINISTRASJONS_GEBYR_TYPE") == 0)
                                {
                                    currentLoan.out_Administration_Fee_Type = myReader.Value;
                                }
                                // Three tag names map to the interest method: the English one and
                                // two Norwegian spellings.
                                if (localElementName.ToUpper().CompareTo("INTERESTRATEMETHODE") == 0 || localElementName.ToUpper().CompareTo("RENTEBEREGNINGSMETODE") == 0  || localElementName.ToUpper().CompareTo("RENTEMETODE") == 0)
                                {
                                    currentLoan.out_InterestRateMethode = myReader.Value; 
                                }
                                if (localElementName.ToUpper().CompareTo("VALIDATIONMETHOD") == 0 || localElementName.ToUpper().CompareTo("VALIDERINGSMETODE") == 0)
                                {
                                    currentLoan.out_ValidationMethod = myReader.Value;
                                }
                                // Three tag names feed this one field. If more than one appears,
                                // the last in the file wins.
                                if (localElementName.ToUpper().CompareTo("STATUS_IF_LOAN_IS_RUNNING") == 0 || localElementName.ToUpper().CompareTo("STATUS_EKSISTERENDE_LÅN") == 0 || localElementName.ToUpper().CompareTo("BEREGN_NYTT_TERMBEL_ELLER_TID") == 0)
                                {
                                    currentLoan.out_Status_if_loan_is_running = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("ROWTYPE") == 0 || localElementName.ToUpper().CompareTo("REKKETYPE") == 0)
                                {
                                    currentLoan.out_RowType = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("INTERNALRATEOFRETURN_TO_BE_CALCULATED") == 0 || localElementName.ToUpper().CompareTo("SKAL_EFFEKTIV_RENTE_BEREGNES") == 0)
                                {
                                    // Stored upper-cased, so "ja" and "Ja" are both kept as "JA".
                                    currentLoan.out_InternalRateOfReturn_to_be_calculated = myReader.Value.ToUpper();
                                }
                                if (localElementName.ToUpper().CompareTo("INTEREST_AND_FEE_CODE") == 0 || localElementName.ToUpper().CompareTo("RENTEBEREGNINGSKODE") == 0)
                                {
                                    currentLoan.out_Interest_and_Fee_code = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("START_CALCULATION_IN_ELEMENT") == 0 || localElementName.ToUpper().CompareTo("START_BEREGNING_I_ELEMENT") == 0)
                                {
                                    currentLoan.out_Start_Calculation_in_Element = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_REPAYMENTS") == 0 || localElementName.ToUpper().CompareTo("ANTALL_INNBETALINGER") == 0)
                                {
                                    // Counts such as repayments, instalments and days between
                                    // instalments must be whole numbers; anything else aborts the
                                    // read.
                                    currentLoan.out_Number_of_repayments = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_INSTALMENTS") == 0 || localElementName.ToUpper().CompareTo("ANTALL_TERMINER") == 0)
                                {
                                    currentLoan.out_Number_of_Instalments = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_DAYS_BETWEEN_INSTALMENTS") == 0 || localElementName.ToUpper().CompareTo("ANTALL_TERMINDAGER") == 0)
                                {
                                    currentLoan.out_Number_of_days_between_Instalments = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_EXEMPT_FROM_REPAYMENT") == 0 || localElementName.ToUpper().CompareTo("ANTALL_AVDRAGSFRIE_TERMINER") == 0)
                                {
                                    currentLoan.out_Number_of_exempt_from_repayment = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_INSTALMENTS_EACH_YEAR") == 0 || localElementName.ToUpper().CompareTo("ANTALL_TERMINER_PR_ÅR") == 0)
                                {
                                    currentLoan.out_Number_of_Instalments_each_year = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NUMBER_OF_CAPITALIZATIONS_EACH_YEAR") == 0 || localElementName.ToUpper().CompareTo("ANTALL_KAPITALISERINGER_PR_ÅR") == 0)
                                {
                                    currentLoan.out_Number_of_capitalization_each_year = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("CAPITALIZATION_AT_DUE_DATE") == 0 || localElementName.ToUpper().CompareTo("KAPITALISERING_VED_FORFALL") == 0)
                                {
                                    currentLoan.out_Capitalization_At_Due_Date = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("BELOW_FRACTION_LINE") == 0 || localElementName.ToUpper().CompareTo("UNDER_BRØKSTREKEN") == 0)
                                {
                                    currentLoan.out_Below_fraction_line = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("BALANCE_ACCORDING_PLAN") == 0 || localElementName.ToUpper().CompareTo("BETALINGSPLAN") == 0)
                                {
                                    // Double.Parse uses the current culture's number format, so
                                    // the file's separators must match the machine's settings.
                                    // Under a culture with a comma decimal separator, "1500,75"
                                    // gives 1500.75. Under one where the comma is the group
                                    // separator, the same text gives 150075.
                                    currentLoan.out_Balance_according_plan = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("CURRENT_BALANCE") == 0 || localElementName.ToUpper().CompareTo("SALDO") == 0)
                                {
                                    // The balance is parsed twice from the same text, once into
                                    // the output field and once into Current_Balance.
                                    currentLoan.out_Current_Balance = Double.Parse(myReader.Value);
                                    currentLoan.Current_Balance = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("DISBURSE_BALANCE") == 0 || localElementName.ToUpper().CompareTo("UTBETALT_BELØP") == 0)
                                {
                                    // The disbursed amount is likewise written to both the output
                                    // field and Disburse_balance.
                                    currentLoan.out_Disburse_balance = Double.Parse(myReader.Value);
                                    currentLoan.Disburse_balance = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("BALANCE_TO_BE_REPAYED_FROM_NOW") == 0 || localElementName.ToUpper().CompareTo("RESTLÅN") == 0)
                                {
                                    currentLoan.out_Balance_to_be_repayed_from_now = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INCURRED_INTEREST") == 0 || localElementName.ToUpper().CompareTo("PÅLØPT_RENTE") == 0)
                                {
                                    currentLoan.out_Incurred_Interest = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INCURRED_FEE") == 0 || localElementName.ToUpper().CompareTo("PÅLØPT_OMK") == 0)
                                {
                                    currentLoan.out_Incurred_Fee = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INTEREST_BALANCE") == 0 || localElementName.ToUpper().CompareTo("RENTE_SALDO") == 0)
                                {
                                    currentLoan.out_Interest_Balance = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INTEREST_TO_DAY") == 0 || localElementName.ToUpper().CompareTo("RENTE_I_DAG") == 0)
                                {
                                    currentLoan.out_Interest_To_Day = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INTEREST_CAPITALIZED_THIS_YEAR") == 0 || localElementName.ToUpper().CompareTo("RENTER_KAPITALISERTE_I_ÅR") == 0)
                                {
                                    currentLoan.out_Interest_capitalized_this_Year = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("FEE_CAPITALIZED_THIS_YEAR") == 0 || localElementName.ToUpper().CompareTo("OMKOSTNINGER_KAPITALISERT_I_ÅR") == 0)
                                {
                                    currentLoan.out_Fee_capitalized_this_Year = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("PAYED_INSTALMENT_THIS_YEAR") == 0 || localElementName.ToUpper().CompareTo("BETALT_AVDRAG_I_ÅR") == 0)
                                {
                                    currentLoan.out_Payed_instalment_this_Year = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_ON_LOAN") == 0 || localElementName.ToUpper().CompareTo("TERMINBELØP_AVDRAG") == 0)
                                {
                                    // The instalment amount is filled into both
                                    // out_Instalment_on_loan and Instalment_on_loan.
                                    currentLoan.out_Instalment_on_loan = Double.Parse(myReader.Value);
                                    currentLoan.Instalment_on_loan = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("LAST_INSTALMENT_FOR_THIS_LOAN") == 0 || localElementName.ToUpper().CompareTo("SISTE_TERMBEL_AVDR") == 0)
                                {
                                    currentLoan.out_Last_Instalment_for_this_Loan = Double.Parse(myReader.Value);
                                }
                                try
                                {
                                    // This parse has its own handler. A fee that is not a whole
                                    // number, such as "250.50", sets out_Arrangement_fee to 0 and
                                    // reading continues instead of aborting the file.
                                    if (localElementName.ToUpper().CompareTo("ARRANGEMENT_FEE") == 0 || localElementName.ToUpper().CompareTo("ETABLERINGS_GEBYR") == 0)
                                    {
                                        currentLoan.out_Arrangement_fee = Int32.Parse(myReader.Value);
                                    }
                                }
                                catch 
                                {
                                    // The fallback zero replaces any value an earlier
                                    // arrangement-fee element had set.
                                    currentLoan.out_Arrangement_fee = 0;
                                }
                                if (localElementName.ToUpper().CompareTo("PERIODIC_ADMINISTRATION_FEE") == 0 || localElementName.ToUpper().CompareTo("ADMINISTRASJONSGEBYR") == 0)
                                {
                                    currentLoan.out_Periodic_Administration_Fee = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_FEE") == 0 || localElementName.ToUpper().CompareTo("TERMINGEBYR") == 0)
                                {
                                    currentLoan.out_Instalment_Fee = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("ROUNDOFF_DAILY") == 0 || localElementName.ToUpper().CompareTo("RENTEAVRUNDING_DAGLIG") == 0)
                                {
                                    currentLoan.out_RoundOff_Daily = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("ROUNDOFF_AT_CAPITALIZATION") == 0 || localElementName.ToUpper().CompareTo("RENTEAVRUNDING_VED_KAPITALISERING") == 0)
                                {
                                    currentLoan.out_RoundOff_at_Capitalization = Double.Parse(myReader.Value);
                                }
                                // The percent is parsed as a whole number, so "12.5" aborts the
                                // read.
                                if (localElementName.ToUpper().CompareTo("PERCENT_LAST_INSTALMENT") == 0 || localElementName.ToUpper().CompareTo("PROSENT_SISTE_AVDRAG") == 0 || localElementName.ToUpper().CompareTo("PROSENTSISTEAVDRAG") == 0)
                                {
                                    currentLoan.out_Percent_Last_Instalment = Int32.Parse(myReader.Value);
                                }
                                // Dates here and below are kept as raw text; no date format is
                                // checked while reading.
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_OBSDATE") == 0 || localElementName.ToUpper().CompareTo("DATO_FOR_FREMTIDIGE_ENDRINGER") == 0 || localElementName.ToUpper().CompareTo("OBSDATO") == 0)
                                {
                                    currentLoan.out_Future_change_obsDate = myReader.Value;
                                }
                                // Unlike the interval below, this count is kept as text, so a
                                // non-numeric value passes through. The interval's Int32.Parse
                                // would abort on the same input.
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_NUMBER_OF_INSTALMENT_CHANGES") == 0 || localElementName.ToUpper().CompareTo("ANTALL_TERMINBELØPSENDRINGER") == 0)
                                {
                                    currentLoan.out_Future_change_number_of_instalment_changes = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_INSTALMENT_CHANGE_INTERVAL") == 0 || localElementName.ToUpper().CompareTo("INTERVAL_FOR_FREMTIDIGE_ENDRINGER_AV_TERMINBELØP") == 0)
                                {
                                    // The interval must be a whole number.
                                    currentLoan.out_Future_change_instalment_change_interval = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_INSTALMENT_CHANGE_PERCENT") == 0 || localElementName.ToUpper().CompareTo("PROSENT_SATS_FOR_ENDRING_AV_TERMINBELØP") == 0)
                                {
                                    currentLoan.out_Future_change_instalment_change_percent = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_INSTALMENT_CHANGE_AMOUNT") == 0 || localElementName.ToUpper().CompareTo("BELØP_VED_FREMTIDIGE_ENDRINGER_AV_TERMINBELØP") == 0 || localElementName.ToUpper().CompareTo("BELØP_VED_TERMINBELØPSENDRING") == 0)
                                {
                                    currentLoan.out_Future_change_instalment_change_amount = Double.Parse(myReader.Value);
                                }
                                // Writes out_Future_change_new_instalment, the same field the
                                // later block fills for the same English tag.
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_NEW_INSTALMENT") == 0 || localElementName.ToUpper().CompareTo("NYTT_TERMINBELØP_AVDRAG") == 0)
                                {
                                    currentLoan.out_Future_change_new_instalment = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_NEW_INTEREST_RATE_FROM_DATE") == 0 || localElementName.ToUpper().CompareTo("NY_RENTESATS_FRA_DATO") == 0)
                                {
                                    currentLoan.out_Future_change_new_interest_rate_from_date = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_NEW_INTEREST_RATE") == 0 || localElementName.ToUpper().CompareTo("NY_RENTESATS") == 0)
                                {
                                    currentLoan.out_Future_change_new_interest_rate = Double.Parse(myReader.Value);
                                }
                                // Second mapping to out_Future_change_new_instalment. The English
                                // tag matches here too and is parsed again to the same value; this
                                // block adds a different Norwegian tag name.
                                if (localElementName.ToUpper().CompareTo("FUTURE_CHANGE_NEW_INSTALMENT") == 0 || localElementName.ToUpper().CompareTo("NYTT_TERMINBELØP_VED_FREMTIDIG_ENDRING") == 0)
                                {
                                    currentLoan.out_Future_change_new_instalment = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_TODAY") == 0 || localElementName.ToUpper().CompareTo("DAGENS_BEREGNINGS_DATO") == 0)
                                {
                                    currentLoan.out_date_today = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_FOR_DISBURSEMENT") == 0  || localElementName.ToUpper().CompareTo("UTBETALINGSDATO") == 0)
                                {
                                    currentLoan.out_date_for_disbursement = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_NEXT_DUE_DATE") == 0 || localElementName.ToUpper().CompareTo("NESTEFORFALLSDATO") == 0)
                                {
                                    currentLoan.out_date_next_due_date = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_LAST_DUE_DATE") == 0 || localElementName.ToUpper().CompareTo("SISTEFORFALLSDATO") == 0)
                                {
                                    currentLoan.out_date_last_due_date = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_INTEREST_CALCULATED_TO") == 0 || localElementName.ToUpper().CompareTo("RENTER_BEREGNET_TIL_OG_MED") == 0 || localElementName.ToUpper().CompareTo("RENTER_BEREGNET_TIL_DATO") == 0)
                                {
                                    currentLoan.out_date_interest_calculated_to = myReader.Value;
                                }
                                try
                                {
                                    // The nominal rate has its own handler, so a non-numeric rate
                                    // does not abort the file.
                                    if (localElementName.ToUpper().CompareTo("NOMINAL_INTEREST") == 0 || localElementName.ToUpper().CompareTo("NOMINELL_RENTE") == 0 || localElementName.ToUpper().CompareTo("NOMINELL_RENTESATS") == 0)
                                    {
                                        currentLoan.out_nominal_interest = Double.Parse(myReader.Value);
                                    }
                                }
                                catch
                                {
                                    // Sets Status, not the out_Status read from the STATUS tag, so
                                    // the two may differ after the read.
                                    currentLoan.Status = 9;
                                    // Replaces any comments read so far. A comments element later
                                    // in the file would in turn overwrite this message.
                                    currentLoan.out_CalculationComments = "Unumerisk rentesats, ingen kalkulasjoner utført" + Environment.NewLine;
                                    // Leaves only the switch for this text node. The while loop
                                    // keeps reading, so later elements still fill their fields;
                                    // the remaining checks are skipped for this node alone.
                                    break;
                                }

                                // These rates have no handler of their own: a non-numeric value
                                // aborts the rest of the read.
                                if (localElementName.ToUpper().CompareTo("INTERNAL_RATE_WITHOUT_FEE") == 0  || localElementName.ToUpper().CompareTo("EFFEKTIV_RENTE_UTEN_GEBYRER") == 0)
                                {
                                    currentLoan.out_internal_rate_without_fee = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INTERNAL_RATE_OF_RETURN") == 0 || localElementName.ToUpper().CompareTo("EFFEKTIV_RENTE") == 0)
                                {
                                    currentLoan.out_internal_rate_of_return = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEARLY_INTEREST_RATE") == 0 || localElementName.ToUpper().CompareTo("INTERN_ÅRSRENTE") == 0)
                                {
                                    currentLoan.out_yearly_interest_rate = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("NEW_NOMINAL_INTEREST_RATE_FOR_EXISTING_LOAN") == 0 || localElementName.ToUpper().CompareTo("NY_NOMINELL_RENTESATS_PÅ_EKSISTERENDE_LÅN") == 0)
                                {
                                    currentLoan.out_new_nominal_interest_rate_for_existing_loan = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("DATE_FOR_NEW_INTEREST_RATE_ON_EXISTING_LOAN") == 0 || localElementName.ToUpper().CompareTo("DATO_FOR_NY_NOMINELL_RENTESATS_PÅ_EKSISTERENDE_LÅN") == 0)
                                {
                                    currentLoan.out_date_for_new_interest_rate_on_existing_loan = myReader.Value;
                                }
                                if (localElementName.ToUpper().CompareTo("NEW_INSTALMENT_ON_EXISTING_LOAN") == 0 || localElementName.ToUpper().CompareTo("NYTT_TERMINBELØP_AVDRAG_PÅ_EKSISTERENDE_LÅN") == 0 || localElementName.ToUpper().CompareTo("NYTT_TERMINBELØP_AVDRAG_PÅ_LØPENDE_LÅN") == 0)
                                {
                                    currentLoan.out_recalculated_instalment_on_existing_loan = Double.Parse(myReader.Value);
                                }
                                // Kept as text without interpretation.
                                if (localElementName.ToUpper().CompareTo("NEWLOANASEXISTING") == 0)
                                {
                                    currentLoan.out_newLoanAsExisting = myReader.Value;
                                }
                                // Each instalment row goes into slot Instalments_Index. The index
                                // starts at whatever value the loan holds and is never reset here,
                                // so a loan that already carries rows gets the file's rows after
                                // them.
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_NUMBER_ARRAY") == 0)
                                {
                                    currentLoan.Instalment_Number_Array[currentLoan.Instalments_Index] = myReader.Value;
                                }

                                if (localElementName.ToUpper().CompareTo("INSTALMENT_DATE_ARRAY") == 0)
                                {
                                    currentLoan.Instalment_Date_Array[currentLoan.Instalments_Index] = myReader.Value;
                                }

                                if (localElementName.ToUpper().CompareTo("INSTALMENT_INTEREST_ARRAY") == 0)
                                {
                                    currentLoan.Instalment_Interest_Array[currentLoan.Instalments_Index] = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_FEE_ARRAY") == 0)
                                {
                                    // Per-row fees are parsed as whole numbers; "12.5" aborts the
                                    // read.
                                    currentLoan.Instalment_Fee_Array[currentLoan.Instalments_Index] = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_INSTALMENT_ARRAY") == 0)
                                {
                                    currentLoan.Instalment_Instalment_Array[currentLoan.Instalments_Index] = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_BALANCE_TO_BE_REPAYED_ARRAY") == 0)
                                {
                                    currentLoan.Instalment_Balance_To_Be_Repayed_Array[currentLoan.Instalments_Index] = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_TO_BE_PAYED_ARRAY") == 0)
                                {
                                    // Only this element advances the index, so it closes a row.
                                    // With the index at 0 and a row ordered NUMBER, DATE,
                                    // INTEREST, FEE, INSTALMENT, BALANCE, TO_BE_PAYED, all seven
                                    // values land in slot 0 and the index becomes 1.
                                    currentLoan.Instalment_To_Be_Payed_Array[currentLoan.Instalments_Index] = Double.Parse(myReader.Value);
                                    currentLoan.Instalments_Index++;
                                }
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_INTEREST_DAYS_ARRAY") == 0)
                                {
                                    // If interest days follows TO_BE_PAYED in the file, it fills
                                    // the slot after the row it belongs to. Placed before
                                    // TO_BE_PAYED, it stays in the same slot as the rest of its
                                    // row.
                                    currentLoan.Instalment_Interest_Days_Array[currentLoan.Instalments_Index] = Double.Parse(myReader.Value);
                                }



                                // Yearly rows use their own counter, Year_Index, which only this
                                // element advances. If a year row lists TO_BE_PAYED first, the
                                // other five values go to the next slot. With the index at 2,
                                // TO_BE_PAYED fills slot 2, the index becomes 3, and REPAYMENT
                                // through BALANCE fill slot 3.
                                if (localElementName.ToUpper().CompareTo("YEAR_TO_BE_PAYED_ARRAY") == 0)
                                {
                                    currentLoan.Year_To_Be_Payed_Array[currentLoan.Year_Index] = Double.Parse(myReader.Value);
                                    // Three year rows read from index 0 leave Year_Index at 3.
                                    currentLoan.Year_Index++;
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_REPAYMENT_ARRAY") == 0)
                                {
                                    // The year column is stored as text, unlike the numeric year
                                    // arrays around it.
                                    currentLoan.Year_Repayment_Array[currentLoan.Year_Index] = myReader.Value;
                                }

                                if (localElementName.ToUpper().CompareTo("YEAR_INTEREST_ARRAY") == 0)
                                {
                                    currentLoan.Year_Interest_Array[currentLoan.Year_Index] = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_FEE_ARRAY") == 0)
                                {
                                    // Yearly fees are whole numbers; a decimal value aborts the
                                    // read.
                                    currentLoan.Year_Fee_Array[currentLoan.Year_Index] = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_INSTALMENT_ARRAY") == 0)
                                {
                                    currentLoan.Year_Instalment_Array[currentLoan.Year_Index] = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_BALANCE_TO_BE_REPAYED_ARRAY") == 0)
                                {
                                    currentLoan.Year_Balance_To_Be_Repayed_Array[currentLoan.Year_Index] = Double.Parse(myReader.Value);
                                }

                                // Totals go into single fields rather than arrays, so a repeated
                                // total element keeps only its last value.
                                if (localElementName.ToUpper().CompareTo("YEAR_SUM_INTEREST") == 0)
                                {
                                    currentLoan.out_Year_Sum_Interest = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_SUM_FEE") == 0)
                                {
                                    // The fee total is parsed as a whole number.
                                    currentLoan.out_Year_Sum_Fee = Int32.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_SUM_TO_BE_PAYED") == 0)
                                {
                                    currentLoan.out_Year_Sum_To_Be_Payed = Double.Parse(myReader.Value);
                                }
                                if (localElementName.ToUpper().CompareTo("YEAR_SUM_BALANCE_TO_BE_REPAYED") == 0)
                                {
                                    currentLoan.out_Year_Sum_Balance_To_Be_Repayed = Double.Parse(myReader.Value);
                                }

                                // Any element name not matched anywhere in this list passes
                                // through without effect.
                                if (localElementName.ToUpper().CompareTo("INSTALMENT_SUM_INTEREST") == 0)
                                {
                                    currentLoan.out_Instalment_Sum_Interest = Double.Parse(myReader.Value);
                                }


                                // Ends handling for this text node. Other node types, such as end
                                // tags, comments and processing instructions, fall through the
                                // switch untouched.
                                break;
                        }
                    }
                }

                // Reached only when no exception escaped to the outer catch, including after the
                // nominal-rate fallback has set its message.
                CalculationCommentsTranspose CommentsTranspose = new CalculationCommentsTranspose();
                // Whatever comments text the loan holds is transformed and written back: text read
                // from the file, the fallback message, or the loan's prior value if no comments
                // element appeared.
                string transposedString = CommentsTranspose.transposeComments(currentLoan.out_CalculationComments );
                currentLoan.out_CalculationComments = transposedString;
                

            }
            catch (Exception myErr)
            {
                // Logs at level 4 with the exception message and the fixed label string.
                Log.applogg(4, programName, "setSplitterDistance()", myErr.Message.ToString());
                // Marks the loan failed through Status. Fields assigned before the failing node
                // keep their new values, and the comments are left untransposed.
                currentLoan.Status = 9;
            }
        }
    }
}
