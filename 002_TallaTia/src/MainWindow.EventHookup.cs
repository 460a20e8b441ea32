/*
 * Connects the main window's controls to their event handlers. This covers the window's own
 * closing and loading events, the file, view, tools and information menus, the toolbar, the main
 * loan inputs, interest rate changes, changes to an existing loan, the loan detail fields and the
 * result button. The method only subscribes handlers and does no work of its own. Several menu
 * items and toolbar buttons share one handler, so changing such a handler changes every control
 * bound to it.
 */
using System.Windows;
using System.Windows.Forms;

using System.IO;
using TallaTia;

namespace TallaTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so one value is shared by every window instance. It is public and writable, and
        /// holds the literal class name.
        /// </summary>
        public static string programName = "MainWindow";        

        /// <summary>
        /// Attaches the event handlers of the window, its menus, toolbar and input controls.
        /// </summary>
        private void HookUpLayoutEvents()
        {
            // Each += adds another subscription, so this method should run once per window. A
            // second call would make every handler below fire twice for each event.
            Closing += Window_Closing;
            Loaded += Window_Loaded;

            // File menu
            FileNewLoan.Click += FileNewLoan_Click;
            // The menu item reuses the toolbar's open handler, so opening from either place runs
            // the same code.
            FileOpenLoan.Click += OpenLoanButton_Click;
            FileMenuSave.Click += SaveLoanButton_Click;
            // Save As is the one file command whose menu item and toolbar button
            // (SaveLoanAsButton) are bound to different handlers. Check both when changing save-as
            // behaviour.
            FileMenuSaveAs.Click += FileMenuSaveAs_Click;
            FileMenuPrint.Click += PrintLoanButton_Click;
            // Exit and the toolbar toggle share the same mouse enter and leave handlers, so their
            // hover behaviour is defined in one place.
            FileExit.MouseEnter += MouseEnterExitArea;
            FileExit.MouseLeave += MouseLeaveArea;
            FileExit.Click += FileExit_Click;

            // View and tools menus
            ShowHideToolbar.MouseEnter += MouseEnterExitArea;
            ShowHideToolbar.MouseLeave += MouseLeaveArea;
            ShowHideToolbar.Click += ShowHideToolbar_Click;
            Open_Products.Click += Open_Products_Click;
            Open_Parameters.Click += Open_Parameters_Click;
            View_Log.Click += ViewLog_Click;

            // Information menu
            GarnevikMeterDocumentation.Click += GarnevikMeterDocumentation_Click;
            GarnevikMeterByeLicence.Click += GarnevikMeterByeLicence_Click;
            viewLicenseAgreement.Click += viewLicenseAgreement_Click;
            AboutGarnevikMeter.Click += AboutGarnevikMeter_Click;

            // Toolbar
            NewLoanButton.Click += FileNewLoan_Click;
            // The toolbar's new, open, save and print buttons reuse the same handlers as the
            // matching file menu items.
            OpenLoanButton.Click += OpenLoanButton_Click;
            SaveLoanButton.Click += SaveLoanButton_Click;
            SaveLoanAsButton.Click += SaveLoanAsButton_Click;
            PrintLoanButton.Click += PrintLoanButton_Click;
            PasteLoanButton.Click += PasteLoanButton_Click;
            HelpLoanButton.Click += HelpLoanButton_Click;
            CloseButton.Click += CloseButton_Click;

            // Main input
            comboBox_Select_Product.SelectionChanged += comboBox_Select_Product_SelectedIndexChanged;
            button_LoanAmount.Click += button_LoanAmount_Click;
            // LostFocus handlers run only when the user leaves the box. Input is therefore
            // processed once per edit rather than on every keystroke.
            textBox_Current_Balance.LostFocus += textBox_Current_Balance_LostFocus;
            buttonCalculateGeneral.Click += buttonCalculateGeneral_Click;
            buttonCaclulateNewInstallment.Click += buttonCaclulateNewInstallment_Click;
            ResetAllButton.Click += ResetAllButton_Click;
            // TextChanged fires on every keystroke, so this handler also sees partial input, such
            // as an empty box or a half-typed number, while the rate is being entered.
            textBox_Nominel_Interest_Rate.TextChanged += textBox_Nominel_Interest_Rate_TextChanged;
            textBox_Year_Repayment.LostFocus += textBox_Year_Repayment_LostFocus;
            textBox_Months_Repayment.LostFocus += textBox_Months_Repayment_LostFocus;
            comboBoxSelectLanguage.SelectionChanged += comboBoxSelectLanguage_SelectionChanged;
            button_showDetails.Click += ButtonLoanDetailsCanvasShowOrCollapse;

            // New interest rate
            dateTimePicker_New_Interest_Rate_From.SelectedDateChanged += dateTimePicker_New_Interest_Rate_From_SelectedDateChanged;
            // This Loaded event belongs to the picker itself. It is separate from the window's
            // Loaded event subscribed above.
            dateTimePicker_New_Interest_Rate_From.Loaded += dateTimePicker_New_Interest_Rate_From_Loaded;
            textBox_New_Nominal_Interest_Rate.TextChanged += textBox_New_Nominal_Interest_Rate_TextChanged;
            button_ClearInterestChanges.Click += button_ClearInterestChanges_Click;
            buttonRecalculateRepaymentPlan.Click += buttonRecalculateRepaymentPlan_Click;

            // Changes on an existing loan
            dateTimePicker_New_Instalment_Date.CalendarClosed += dateTimePicker_New_Instalment_Date_CalendarClosed;
            textBox_new_nominal_interest_rate_for_existing_loan.LostFocus += textBox_new_nominal_interest_rate_for_existing_loan_LostFocus;
            textBox_Future_change_new_instalment.LostFocus += textBox_Future_change_new_instalment_LostFocus;
            button_StartCalculationFromChangesLine.Click += button_StartCalculationFromChangesLine_Click;
            button_ClearChanges.Click += button_ClearChanges_Click;

            // Loan details
            dateTimePicker_Disbursement_date.LostFocus += dateTimePicker_Disbursement_date_LostFocus;
            dateTimePicker_First_duedate.LostFocus += dateTimePicker_First_duedate_LostFocus;
            textBox_Arrangement_Fee.LostFocus += textBox_Arrangement_Fee_LostFocus;
            comboBox_StartFee_To_Be_added_or_Subtracted.SelectionChanged += comboBox_StartFee_To_Be_added_or_Subtracted_SelectionChanged;
            textBox_Instalment_Fee.LostFocus += textBox_Instalment_Fee_LostFocus;
            textBox_InstalmenmtFreePeriods.LostFocus += textBox_InstalmenmtFreePeriods_LostFocus;
            comboBox_Repayment_Each.SelectionChanged += comboBox_Repayment_Each_SelectionChanged;
            comboBox_Number_of_capitalization_each_year.SelectionChanged += comboBox_Number_of_capitalization_each_year_SelectionChanged;
            comboBox_Loan_Type.SelectionChanged += comboBox_Loan_Type_SelectionChanged;
            comboBox_InterestRateMethod.SelectionChanged += comboBox_InterestRateMethod_SelectionChanged;
            comboBox_ValidationMethod.SelectionChanged += comboBox_ValidationMethod_SelectionChanged;
            Combobox_calculate_IRR.SelectionChanged += Combobox_calculate_IRR_SelectionChanged;
            Combobox_avr_rte_dagl.SelectionChanged += Combobox_avr_rte_dagl_SelectionChanged;
            combobox_avr_rte_ved_cap.SelectionChanged += combobox_avr_rte_ved_cap_SelectionChanged;
            comboBox_persent_last_instalment.SelectionChanged += comboBox_persent_last_instalment_SelectionChanged;

            // Result
            buttonViewResult.Click += PrintLoanButton_Click;
        }
    }
}
