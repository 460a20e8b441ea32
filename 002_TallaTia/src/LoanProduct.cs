/*
 * Carries the settings of one selected loan product as public auto-properties, with no logic,
 * defaults or validation of its own. Many values whose names read as rates, fees, counts or dates
 * are held as strings. Several settings are ints whose names end in Index. Any parsing or range
 * checking therefore falls to the code that fills or reads an instance.
 */
namespace TallaTia
{
    /// <summary>
    /// Stores information about a selected loan product
    /// </summary>
    public class LoanProduct
    {
        public int productSeqNo { get; set; }
        public string productNumber { get; set; }
        public string productName { get; set; }
        /// <summary>
        /// productStatusText and productStatusIndex are set independently, and nothing here keeps
        /// the text and the index in agreement. The same holds for productType and
        /// productTypeIndex.
        /// </summary>
        public string productStatusText { get; set; }
        public int productStatusIndex { get; set; }
        public string productComments { get; set; }
        public string productType { get; set; }
        public int productTypeIndex { get; set; }
        public string productPayment_in_arrears_or_Prepay { get; set; }
        /// <summary>
        /// This index and the string productStartFeeToBe are separate properties, and this class
        /// does not tie them to each other.
        /// </summary>
        public int productStartFee_To_Be_added_or_SubtractedIndex { get; set; }
        public string productStartFeeToBe { get; set; }
        public string productAdministration_Fee_Type { get; set; }
        public string productArrangementFee { get; set; }
        public string productPeriodic_Administration_Fee { get; set; }
        public string productInstalment_on_loan { get; set; }
        public string productInstalment_Fee { get; set; }
        public int productToBePaiedEveryIndex { get; set; }
        /// <summary>
        /// Repayment years and months are strings, while the instalment and capitalization counts
        /// below are ints that read as 0 until they are set.
        /// </summary>
        public string productRepaymentYears { get; set; }
        public string productRepaymentMonths { get; set; }
        public int productNumber_of_exempt_from_repayment { get; set; }
        public int productNumber_of_Instalments_each_year { get; set; }
        public int productNumber_of_capitalizations_each_year { get; set; }
        public string productCapitalization_At_Due_Date { get; set; }
        public int productCapitalizeInterestAndFeeAtIndex { get; set; }
        public string productBalance_according_plan { get; set; }
        public string productCurrent_Balance { get; set; }
        public int productNumber_of_Instalments { get; set; }
        public int productNumber_of_days_between_Instalments { get; set; }
        public int productInterestRateMethodIndex { get; set; }
        public int productValidationMethodIndex { get; set; }
        public string productStatus_if_loan_is_running { get; set; }
        public string productRowType { get; set; }

        public int productInternalRateOfReturn_to_be_calculatedIndex { get; set; }

        public string productInterest_and_Fee_code { get; set; }
        public string productStart_Calculation_in_Element { get; set; }

        /// <summary>
        /// Unlike productNumber_of_Instalments, which is an int, this count is stored as a string.
        /// </summary>
        public string productNumber_of_repayments { get; set; }
        public int productRoundOff_DailyIndex { get; set; }
        public int productRoundOff_at_CapitalizationIndex { get; set; }
        public int productPercent_Last_InstalmentIndex { get; set; }

        /// <summary>
        /// Every member of the future-change group is a string, so an unset one is null rather than
        /// a default date or number.
        /// </summary>
        public string productFuture_change_obsDate { get; set; }
        public string productFuture_change_number_of_instalment_changes { get; set; }
        public string productFuture_change_instalment_change_interval { get; set; }
        public string productFuture_change_instalment_change_percent { get; set; }
        public string productFuture_change_instalment_change_amount { get; set; }
        public string productFuture_change_new_interest_rate_from_date { get; set; }
        public string productFuture_change_new_interest_rate { get; set; }
        public string productFuture_change_new_instalment { get; set; }

        public string productNominal_interest { get; set; }
        public string productNew_nominal_interest_rate_for_existing_loan { get; set; }
        public string productDate_for_new_interest_rate_on_existing_loan { get; set; }
        public string productRecalculated_instalment_on_existing_loan { get; set; }
        /// <summary>
        /// Held as a string rather than a bool, so any check of whether the product appears in a
        /// select list has to compare text.
        /// </summary>
        public string productShowInSelectList { get; set; }
    }
}
