/*
 * Applies the loaded language texts to the main window's labels, menus, tooltips and combo boxes,
 * and drives the repayment plan recalculation when a loan's interest rate or instalment changes.
 * setLanguageText copies numbered entries from the TallaTiaParameters text arrays into the
 * controls and saves the combo box texts back into named arrays. When no language was found, it
 * falls back to fixed Norwegian words and those saved arrays. The recalculation handler first
 * clears earlier future changes through nullify_InterstAndInstalmentChanges. It then picks a mode
 * from the status combo box and calls button_Calculate_Click up to three times, switching
 * currentLoan.LoanExists_or_New between "NEW" and "EXISTS". The mode is chosen by comparing the
 * combo text with the whatToBeRecalculatedArray entries that language loading fills in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Windows.Media.Media3D;
using TallaTia.Properties;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Automation;

namespace TallaTia
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Runs one of two paths, chosen by TallaTiaParameters.languageFound. isLanguageTextLoaded
        /// is set only when the chosen path finishes. Any exception, such as an index past a text
        /// array's end or a null entry hit by ToString, skips the remaining assignments and is
        /// logged at level 4, and the flag is left as it was.
        /// </summary>
        private void setLanguageText()
        {
            string emptyString = System.String.Empty;

            try
            {
                // With a language file, texts come from numbered entries of the long, short,
                // tooltip and description arrays. The same index can serve two arrays: 172 is the
                // short text of the rate group box header and the long text of the rate box
                // tooltip.
                if (TallaTiaParameters.languageFound == true)
                {

                    String strcaltype = @currentLoan.loanCalculated.ToString();


                    buttonCalculateGeneral.Content = TallaTiaParameters.LongTextArray[408].ToString();

                    buttonCalculateGeneral.Content = TallaTiaParameters.LongTextArray[408].ToString();

                    button_showDetails.Content = TallaTiaParameters.LongTextArray[406].ToString();
                    LoanFileMenu.Header = TallaTiaParameters.LongTextArray[40].ToString();
                    FileNewLoan.Header = TallaTiaParameters.LongTextArray[11].ToString();


                    // Tooltip entry 137 serves both the loan amount button and the current balance
                    // box, so both controls show the same tip.
                    button_showDetails.ToolTip = TallaTiaParameters.ToolTipTextArray[406].ToString();
                    button_LoanAmount.ToolTip = TallaTiaParameters.ToolTipTextArray[137].ToString();
                    textBox_Current_Balance.ToolTip = TallaTiaParameters.ToolTipTextArray[137].ToString();


                    FileMenuSave.Header = TallaTiaParameters.LongTextArray[44].ToString();
                    FileMenuSaveAs.Header = TallaTiaParameters.LongTextArray[45].ToString();


                    label_LoanType.Content = TallaTiaParameters.LongTextArray[134].ToString();
                    label_RepaymentEach.Content = TallaTiaParameters.LongTextArray[159].ToString();
                    label_InterestAndFee.Content = TallaTiaParameters.LongTextArray[160].ToString();
                    label_NumberOfRepaymentFreePeriodsFromStart.Content = TallaTiaParameters.LongTextArray[165].ToString();

                    labelStartFeeText.Content = TallaTiaParameters.LongTextArray[166].ToString();

                    button_LoanAmount.Content = TallaTiaParameters.LongTextArray[137].ToString();
                    button_InterestRate.Content = TallaTiaParameters.LongTextArray[167].ToString();
                    button_YearsRepay.Content = TallaTiaParameters.LongTextArray[169].ToString();
                    // The months button takes its caption from the short array, while the
                    // neighbouring buttons use the long array.
                    button_MontsRepay.Content = TallaTiaParameters.ShortTextArray[129].ToString();

                    groupBoxNewInterestRate.Header = TallaTiaParameters.ShortTextArray[172].ToString();
                    groupBoxInterestChanges.Header = TallaTiaParameters.LongTextArray[174].ToString();

                    // Loan type "A" puts short entry 106 on the new-instalment button, and every
                    // other type, including an empty one, gets 107. The fallback branch makes the
                    // same split with fixed words.
                    if (currentLoan.LoanType == "A")
                    {

                        buttonCaclulateNewInstallment.Content = TallaTiaParameters.ShortTextArray[106].ToString();

                    }
                    else
                    {

                        buttonCaclulateNewInstallment.Content = TallaTiaParameters.ShortTextArray[107].ToString();
                    }

                    labelDisburseDate.Content = TallaTiaParameters.ShortTextArray[182].ToString();
                    labelFirstDueDate.Content = TallaTiaParameters.ShortTextArray[183].ToString();
                    labelDueFeeText.Content = TallaTiaParameters.ShortTextArray[184].ToString();

                    // Built from the method texts as they stand before the combo box block below
                    // rewrites them, so it joins the previous texts, each followed by a line
                    // break.
                    String dayCountBasisStrings = TallaTiaParameters.InterestCalculationMethodsText[0].ToString() + Environment.NewLine + TallaTiaParameters.InterestCalculationMethodsText[1].ToString() + Environment.NewLine + TallaTiaParameters.InterestCalculationMethodsText[2].ToString() + Environment.NewLine + TallaTiaParameters.InterestCalculationMethodsText[3].ToString() + Environment.NewLine;

                    label_IterestRateMethod.Content = TallaTiaParameters.LongTextArray[185].ToString();

                    label_ValidationMethod.Content = TallaTiaParameters.LongTextArray[141].ToString();
                    label_Calculate_IRR.Content = TallaTiaParameters.LongTextArray[142].ToString();
                    label_RoundingInterest.Content = TallaTiaParameters.LongTextArray[187].ToString();
                    label_RountUpAtCapitalization.Content = TallaTiaParameters.LongTextArray[188].ToString();
                    label_RoundingAtLastDue.Content = TallaTiaParameters.LongTextArray[190].ToString();

                    comboBox_Repayment_Each.ToolTip = TallaTiaParameters.ToolTipTextArray[199].ToString();

                    ResetAllButton.Content = TallaTiaParameters.LongTextArray[207].ToString();

                    // These window fields keep texts for use outside this method. Save-as reuses
                    // entry 45 and save reuses entry 44, the same entries as the matching menu
                    // items.
                    textOpenFileTitle = TallaTiaParameters.LongTextArray[262].ToString();
                    textSaveAsFileTitle = TallaTiaParameters.LongTextArray[45].ToString();
                    textSaveLoanQuestion = TallaTiaParameters.DescriptionTextArray[277].ToString();
                    textTallaTia = TallaTiaParameters.LongTextArray[2].ToString();
                    textSaveFileTitle = TallaTiaParameters.LongTextArray[44].ToString();
                    textGetAllDataOnceAgain = TallaTiaParameters.LongTextArray[279].ToString();


                    textBox_New_Nominal_Interest_Rate.ToolTip = TallaTiaParameters.LongTextArray[172].ToString();

                    // The new rate box's text is replaced by short entry 172, the same entry used
                    // for the group box header, so any rate typed before is overwritten.
                    textBox_New_Nominal_Interest_Rate.Text = TallaTiaParameters.ShortTextArray[172].ToString();

                    // Each combo box below is cleared before its items are added, so a repeated
                    // call does not duplicate entries. The texts are also copied into the matching
                    // TallaTiaParameters array, which the fallback branch reads, and the first
                    // item is selected.
                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Clear();
                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.ShortTextArray[410].ToString());
                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.ShortTextArray[409].ToString());
                    // Index 0 gets short entry 410 and index 1 gets entry 409, the same order as
                    // the combo items, so an item index maps to the same text in the array.
                    TallaTiaParameters.StartFeeCanBeeText[0] = TallaTiaParameters.ShortTextArray[410].ToString();
                    TallaTiaParameters.StartFeeCanBeeText[1] = TallaTiaParameters.ShortTextArray[409].ToString();
                    comboBox_StartFee_To_Be_added_or_Subtracted.SelectedIndex = 0;

                    comboBox_Repayment_Each.Items.Clear();
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.ShortTextArray[411].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.ShortTextArray[412].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.ShortTextArray[413].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.ShortTextArray[414].ToString());
                    TallaTiaParameters.PaymentEvryText[0] = TallaTiaParameters.ShortTextArray[411].ToString();
                    TallaTiaParameters.PaymentEvryText[1] = TallaTiaParameters.ShortTextArray[412].ToString();
                    TallaTiaParameters.PaymentEvryText[2] = TallaTiaParameters.ShortTextArray[413].ToString();
                    TallaTiaParameters.PaymentEvryText[3] = TallaTiaParameters.ShortTextArray[414].ToString();
                    comboBox_Repayment_Each.SelectedIndex = 0;

                    comboBox_Number_of_capitalization_each_year.Items.Clear();
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.ShortTextArray[415].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.ShortTextArray[416].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.ShortTextArray[417].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.ShortTextArray[418].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.ShortTextArray[419].ToString());
                    TallaTiaParameters.CapitalizationOfInterestAtText[0] = TallaTiaParameters.ShortTextArray[415].ToString();
                    TallaTiaParameters.CapitalizationOfInterestAtText[1] = TallaTiaParameters.ShortTextArray[416].ToString();
                    TallaTiaParameters.CapitalizationOfInterestAtText[2] = TallaTiaParameters.ShortTextArray[417].ToString();
                    TallaTiaParameters.CapitalizationOfInterestAtText[3] = TallaTiaParameters.ShortTextArray[418].ToString();
                    TallaTiaParameters.CapitalizationOfInterestAtText[4] = TallaTiaParameters.ShortTextArray[419].ToString();
                    comboBox_Number_of_capitalization_each_year.SelectedIndex = 0;

                    comboBox_Loan_Type.Items.Clear();
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.ShortTextArray[420].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.ShortTextArray[421].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.ShortTextArray[422].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.ShortTextArray[423].ToString());
                    TallaTiaParameters.LoanTypesText[0] = TallaTiaParameters.ShortTextArray[420].ToString();
                    TallaTiaParameters.LoanTypesText[1] = TallaTiaParameters.ShortTextArray[421].ToString();
                    TallaTiaParameters.LoanTypesText[2] = TallaTiaParameters.ShortTextArray[422].ToString();
                    TallaTiaParameters.LoanTypesText[3] = TallaTiaParameters.ShortTextArray[423].ToString();
                    comboBox_Loan_Type.SelectedIndex = 0;

                    comboBox_InterestRateMethod.Items.Clear();
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.LongTextArray[424].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.LongTextArray[425].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.LongTextArray[426].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.LongTextArray[427].ToString());
                    TallaTiaParameters.InterestCalculationMethodsText[0] = TallaTiaParameters.LongTextArray[424].ToString();
                    TallaTiaParameters.InterestCalculationMethodsText[1] = TallaTiaParameters.LongTextArray[425].ToString();
                    TallaTiaParameters.InterestCalculationMethodsText[2] = TallaTiaParameters.LongTextArray[426].ToString();
                    TallaTiaParameters.InterestCalculationMethodsText[3] = TallaTiaParameters.LongTextArray[427].ToString();
                    comboBox_InterestRateMethod.SelectedIndex = 0;

                    comboBox_ValidationMethod.Items.Clear();
                    comboBox_ValidationMethod.Items.Add(TallaTiaParameters.LongTextArray[428].ToString());
                    comboBox_ValidationMethod.Items.Add(TallaTiaParameters.LongTextArray[429].ToString());
                    TallaTiaParameters.ValidationMethodsText[0] = TallaTiaParameters.LongTextArray[428].ToString();
                    TallaTiaParameters.ValidationMethodsText[1] = TallaTiaParameters.LongTextArray[429].ToString();
                    comboBox_ValidationMethod.SelectedIndex = 0;

                    // These three items are cleared again further down and replaced by the
                    // whatToBeRecalculatedArray texts; only that second set remains in the box.
                    comboBox_Status_if_loan_is_running.Items.Clear();
                    comboBox_Status_if_loan_is_running.Items.Add(TallaTiaParameters.LongTextArray[161].ToString());
                    comboBox_Status_if_loan_is_running.Items.Add(TallaTiaParameters.LongTextArray[162].ToString());
                    comboBox_Status_if_loan_is_running.Items.Add(TallaTiaParameters.LongTextArray[181].ToString());
                    // An empty text is what buttonRecalculateRepaymentPlan_Click reads as no
                    // choice made, and it then replaces it with a default picked by loan type.
                    comboBox_Status_if_loan_is_running.Text = "";

                    // Entry 101 becomes item 0 and entry 100 item 1. Unlike the other boxes, no
                    // item is selected here, whereas the fallback branch selects the first item.
                    Combobox_calculate_IRR.Items.Clear();
                    Combobox_calculate_IRR.Items.Add(TallaTiaParameters.LongTextArray[101].ToString());
                    Combobox_calculate_IRR.Items.Add(TallaTiaParameters.LongTextArray[100].ToString());

                    // These three texts are what the recalculation handler compares the status box
                    // against. Index 0 or 1 leads to the new-interest path; any other text,
                    // including empty, leads to the same-interest path.
                    currentLoan.whatToBeRecalculatedArray[0] = TallaTiaParameters.LongTextArray[431].ToString();
                    currentLoan.whatToBeRecalculatedArray[1] = TallaTiaParameters.LongTextArray[432].ToString();
                    currentLoan.whatToBeRecalculatedArray[2] = TallaTiaParameters.LongTextArray[433].ToString();

                    comboBox_Status_if_loan_is_running.Items.Clear();
                    comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[0]);
                    comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[1]);
                    comboBox_Status_if_loan_is_running.Items.Add(currentLoan.whatToBeRecalculatedArray[2]);

                    // Kept in a window field only; no control receives it in this method.
                    NewInterestRateFromDateWaterMark = TallaTiaParameters.ShortTextArray[434].ToString();

                    textBox_Info.Text = TallaTiaParameters.LongTextArray[435].ToString();

                    // This menu block runs last, so its values are the ones that remain. The loan
                    // file menu ends with long entry 9 rather than entry 40 set above, and the
                    // new, save and save-as items receive their earlier entries again.
                    LoanFileMenu.Header = TallaTiaParameters.LongTextArray[9].ToString();
                    FileNewLoan.Header = TallaTiaParameters.LongTextArray[11].ToString();
                    FileOpenLoan.Header = TallaTiaParameters.LongTextArray[12].ToString();
                    FileMenuSave.Header = TallaTiaParameters.LongTextArray[44].ToString();
                    FileMenuSaveAs.Header = TallaTiaParameters.LongTextArray[45].ToString();
                    FileMenuPrint.Header = TallaTiaParameters.LongTextArray[17].ToString();
                    FileExit.Header = TallaTiaParameters.LongTextArray[19].ToString();
                    MenuItemEdit.Header = TallaTiaParameters.LongTextArray[20].ToString();
                    angreToolStripMenuItem.Header = TallaTiaParameters.LongTextArray[21].ToString();
                    MenuItemCopy.Header = TallaTiaParameters.LongTextArray[24].ToString();
                    MenuItemCut.Header = TallaTiaParameters.LongTextArray[23].ToString();
                    MenuItemPaste.Header = TallaTiaParameters.LongTextArray[25].ToString();
                    ShowHideToolbar.Header = TallaTiaParameters.LongTextArray[7].ToString();
                    ToolsMenuItems.Header = TallaTiaParameters.LongTextArray[439].ToString();
                    Open_Products.Header = TallaTiaParameters.LongTextArray[437].ToString();
                    Open_Parameters.Header = TallaTiaParameters.LongTextArray[436].ToString();
                    View_Log.Header = TallaTiaParameters.LongTextArray[438].ToString();
                    MenuItemInformation.Header = TallaTiaParameters.LongTextArray[53].ToString();
                    GarnevikMeterDocumentation.Header = TallaTiaParameters.LongTextArray[55].ToString();
                    GarnevikMeterByeLicence.Header = TallaTiaParameters.LongTextArray[116].ToString();
                    viewLicenseAgreement.Header = TallaTiaParameters.LongTextArray[6].ToString();
                    AboutGarnevikMeter.Header = TallaTiaParameters.LongTextArray[5].ToString();

                }
                else
                {



                    // Without a language file, only a few texts are fixed Norwegian words. Every
                    // combo box except the status and IRR boxes is filled from the
                    // TallaTiaParameters arrays, which hold what the other branch last stored or
                    // any values given to them earlier.
                    if (currentLoan.LoanType == "A")
                    {

                        buttonCaclulateNewInstallment.Content = "Terminbeløp";

                    }
                    else
                    {

                        buttonCaclulateNewInstallment.Content = "Avdrag";
                    }


                    // The picker's text is set first and then replaced via SelectedDate, so the
                    // picker ends up showing the current date.
                    dateTimePicker_New_Interest_Rate_From.Text = "ny rte.dato";


                    DateTime todaysDate = DateTime.Now;

                    dateTimePicker_New_Interest_Rate_From.SelectedDate = todaysDate;

                    // These fixed words stand in the place of the whatToBeRecalculatedArray texts.
                    // The handler compares the box against that array, so a choice only matches
                    // when the array holds the same words.
                    comboBox_Status_if_loan_is_running.Items.Clear();
                    comboBox_Status_if_loan_is_running.Items.Add("Løpetid");
                    comboBox_Status_if_loan_is_running.Items.Add("Terminbeløp");
                    comboBox_Status_if_loan_is_running.Items.Add("Betalingsplan");
                    comboBox_Status_if_loan_is_running.Text = "";

                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Clear();
                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.StartFeeCanBeeText[0].ToString());
                    comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.StartFeeCanBeeText[1].ToString());
                    comboBox_StartFee_To_Be_added_or_Subtracted.SelectedIndex = 0;

                    comboBox_Repayment_Each.Items.Clear();
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.PaymentEvryText[0].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.PaymentEvryText[1].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.PaymentEvryText[2].ToString());
                    comboBox_Repayment_Each.Items.Add(TallaTiaParameters.PaymentEvryText[3].ToString());
                    comboBox_Repayment_Each.SelectedIndex = 0;

                    comboBox_Number_of_capitalization_each_year.Items.Clear();
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString());
                    comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString());
                    comboBox_Number_of_capitalization_each_year.SelectedIndex = 0;

                    comboBox_Loan_Type.Items.Clear();
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.LoanTypesText[0].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.LoanTypesText[1].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.LoanTypesText[2].ToString());
                    comboBox_Loan_Type.Items.Add(TallaTiaParameters.LoanTypesText[3].ToString());
                    comboBox_Loan_Type.SelectedIndex = 0;

                    comboBox_InterestRateMethod.Items.Clear();
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[0].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[1].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[2].ToString());
                    comboBox_InterestRateMethod.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[3].ToString());
                    comboBox_InterestRateMethod.SelectedIndex = 0;

                    comboBox_ValidationMethod.Items.Clear();
                    comboBox_ValidationMethod.Items.Add(TallaTiaParameters.ValidationMethodsText[0].ToString());
                    comboBox_ValidationMethod.Items.Add(TallaTiaParameters.ValidationMethodsText[1].ToString());
                    comboBox_ValidationMethod.SelectedIndex = 0;

                    // Item 0 is "Nei" and item 1 is "Ja", the same order as entries 101 and 100 in
                    // the other branch, and the first item is selected.
                    Combobox_calculate_IRR.Items.Clear();
                    Combobox_calculate_IRR.Items.Add("Nei");
                    Combobox_calculate_IRR.Items.Add("Ja");
                    Combobox_calculate_IRR.SelectedIndex = 0;

                    textBox_Info.Text = "Venter på kalkulsjon";

                }

                // Reached only when neither branch threw, so the flag means every assignment above
                // completed.
                isLanguageTextLoaded = true;

            }
            catch (Exception e1)
            {
                Log.applogg(4, programName, "setLanguageText()", e1.Message.ToString());
            }

        }


        /// <summary>
        /// Recalculates the repayment plan for a new interest rate or instalment. The status box
        /// text selects one of two paths, and both end with setSplitterDistance. Any exception
        /// shows its message in the status bar and is logged; steps already done are not undone,
        /// and calculateWithNewInterestRate stays true.
        /// </summary>
        private void buttonRecalculateRepaymentPlan_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleared at the end of the new-interest path only; the same-interest path and an
                // exception leave it true.
                calculateWithNewInterestRate = true;

                // Clears the last run's future-change inputs and outputs and newLoanAsExisting, so
                // only the steps below can set them again.
                nullify_InterstAndInstalmentChanges();

                // An empty status means no choice was made. Type "A" becomes
                // whatToBeRecalculatedArray[1] and takes the new-interest path, "S" becomes [2]
                // and takes the same-interest path, and any other type stays empty and also takes
                // the same-interest path.
                if (comboBox_Status_if_loan_is_running.Text.CompareTo("") == 0)
                {
                    if (currentLoan.LoanType == "A")
                    {

                        comboBox_Status_if_loan_is_running.Text = currentLoan.whatToBeRecalculatedArray[1].ToString();
                    }
                    else if (currentLoan.LoanType == "S")
                    {

                        comboBox_Status_if_loan_is_running.Text = currentLoan.whatToBeRecalculatedArray[2].ToString();
                    }
                    else
                    {
                        comboBox_Status_if_loan_is_running.Text = "";
                    }

                }

                // Entry 0 or 1 selects the new-interest path, which makes up to three
                // calculations; any other text goes to the else branch.
                if (comboBox_Status_if_loan_is_running.Text.CompareTo(currentLoan.whatToBeRecalculatedArray[0].ToString()) == 0 || comboBox_Status_if_loan_is_running.Text.CompareTo(currentLoan.whatToBeRecalculatedArray[1].ToString()) == 0)
                {

                    // Before any calculation, with a non-empty date, the plan is first computed
                    // without the change. The date, rate and status are held and blanked, the loan
                    // is calculated as NEW, and the fields are then restored for the change round.
                    if ((firstCalculationDone == false) && (textBox_New_Interest_Rate_From.Text.CompareTo("") > 0))
                    {
                        //Save fields values
                        string holdDate = textBox_New_Interest_Rate_From.Text;
                        string holdInterestRate = textBox_New_Nominal_Interest_Rate.Text;
                        string holdStatusRunning = comboBox_Status_if_loan_is_running.Text;

                        //Clearn up fields
                        textBox_New_Interest_Rate_From.Text = System.String.Empty; ;
                        textBox_New_Nominal_Interest_Rate.Text = System.String.Empty;
                        comboBox_Status_if_loan_is_running.Text = System.String.Empty;

                        currentLoan.Instalment_on_loan.ToString();
                        currentLoan.out_Instalment_on_loan.ToString();
                        currentLoan.Future_change_new_interest_rate.ToString();

                        // NEW only for this base run. The loan is switched to EXISTS with
                        // newLoanAsExisting "yes" right after, and that is the state in which the
                        // change round below is calculated.
                        currentLoan.LoanExists_or_New = "NEW";

                        button_Calculate_Click(sender, e);
                        currentLoan.LoanExists_or_New = "EXISTS";

                        currentLoan.newLoanAsExisting = "yes";
                        currentLoan.Instalment_on_loan.ToString();
                        currentLoan.out_Instalment_on_loan.ToString();
                        currentLoan.Future_change_new_interest_rate.ToString();

                        // re-insert first recaculation values
                        textBox_Instalment_on_loan.Text = currentLoan.out_Instalment_on_loan.ToString();
                        // The instalment box has just taken out_Instalment_on_loan from the base
                        // run. The held rate is written to both the new-rate box and the
                        // existing-loan rate box.
                        textBox_New_Interest_Rate_From.Text = holdDate.ToString();
                        textBox_New_Nominal_Interest_Rate.Text = holdInterestRate.ToString(); ;
                        textBox_new_nominal_interest_rate_for_existing_loan.Text = holdInterestRate.ToString(); ;
                        comboBox_Status_if_loan_is_running.Text = holdStatusRunning.ToString();
                    }

                    // When a calculation was already done, there is no base run. The held fields
                    // are written back unchanged, the instalment box again takes
                    // out_Instalment_on_loan from the latest run, and LoanExists_or_New keeps
                    // whatever value it has.
                    if ((firstCalculationDone == true) && (textBox_New_Interest_Rate_From.Text.CompareTo("") > 0))
                    {



                        string holddate = textBox_New_Interest_Rate_From.Text;
                        string holdinterestrate = textBox_New_Nominal_Interest_Rate.Text;
                        string holdstatusrunning = comboBox_Status_if_loan_is_running.Text;

                        // re-insert first recaculation values
                        textBox_Instalment_on_loan.Text = currentLoan.out_Instalment_on_loan.ToString();
                        textBox_New_Interest_Rate_From.Text = holddate.ToString();
                        textBox_New_Nominal_Interest_Rate.Text = holdinterestrate.ToString();
                        textBox_new_nominal_interest_rate_for_existing_loan.Text = holdinterestrate.ToString();
                        comboBox_Status_if_loan_is_running.Text = holdstatusrunning.ToString();

                        currentLoan.newLoanAsExisting = "yes";



                    }


                    // calculate new interest rate
                    button_Calculate_Click(sender, e);


                    // The calculation just run may leave calculateNewInstalment set. In that case,
                    // a second round feeds the out_ future-change results back in as inputs.
                    if (calculateNewInstalment == true)
                    {
                        textBox_Info.Text = System.String.Empty;

                        // calculate new installment
                        secoundRoundWithNewInstalment = true;

                        // Only the loan's status fields are cleared. The combo box keeps its text,
                        // which the check after this round still reads.
                        currentLoan.out_Status_if_loan_is_running = "";
                        currentLoan.Status_if_loan_is_running = "";

                        // This round's inputs are the first round's out_ values. The computed
                        // from-date also becomes the observation date of the change.
                        currentLoan.Future_change_new_interest_rate_from_date = currentLoan.out_Future_change_new_interest_rate_from_date;
                        currentLoan.Future_change_new_interest_rate = currentLoan.out_Future_change_new_interest_rate;
                        currentLoan.Future_change_new_instalment = currentLoan.out_Future_change_new_instalment;
                        currentLoan.Future_change_obsDate = currentLoan.out_Future_change_new_interest_rate_from_date;

                        // Shows in the change-line boxes the values this round uses.
                        textBox_New_Instalment_Date.Text = currentLoan.out_Future_change_new_interest_rate_from_date;
                        textBox_new_nominal_interest_rate_for_existing_loan.Text = currentLoan.out_Future_change_new_interest_rate.ToString();
                        textBox_Future_change_new_instalment.Text = currentLoan.out_Future_change_new_instalment.ToString();

                        // This round runs as NEW, and secoundRoundWithNewInstalment is true only
                        // across this call.
                        currentLoan.LoanExists_or_New = "NEW";

                        button_Calculate_Click(sender, e);

                        secoundRoundWithNewInstalment = false;

                        calculateNewInstalment = false;
                        // For choice [1], a new instalment of 0 leaves the box blank instead of
                        // showing 0.
                        if ((comboBox_Status_if_loan_is_running.Text.CompareTo(currentLoan.whatToBeRecalculatedArray[1].ToString()) == 0) && (currentLoan.out_Future_change_new_instalment == 0))
                        {
                            textBox_Future_change_new_instalment.Text = string.Empty;

                        }



                    }// end calcute new installment

                    calculateWithNewInterestRate = false;

                }
                else
                {

                    // calculate "same interest"


                    // for post to describtion


                    textBox_New_Instalment_Date.Text = textBox_New_Interest_Rate_From.Text.ToString();
                    // On the same-interest path, the typed date and rate are copied into the
                    // existing-loan boxes. The instalment box shows the instalment currently held
                    // in currentLoan.Instalment_on_loan.
                    textBox_new_nominal_interest_rate_for_existing_loan.Text = textBox_New_Nominal_Interest_Rate.Text.ToString();
                    textBox_Future_change_new_instalment.Text = currentLoan.Instalment_on_loan.ToString();

                    // for post to description

                    currentLoan.new_nominal_interest_rate_for_existing_loan = double.Parse(textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                    // The description fields and the future-change fields receive the same date,
                    // rate and instalment, so both sets describe one change.
                    currentLoan.date_for_new_interest_rate_on_existing_loan = textBox_New_Interest_Rate_From.Text.ToString();
                    currentLoan.recalculated_instalment_on_existing_loan = currentLoan.Instalment_on_loan;


                    currentLoan.Future_change_new_interest_rate_from_date = textBox_New_Interest_Rate_From.Text.ToString();
                    // double.Parse uses the current culture and throws on an empty or non-numeric
                    // rate. For example, an empty rate box jumps to the catch block before any
                    // recalculation, and the message appears in the status bar.
                    currentLoan.Future_change_new_interest_rate = double.Parse(textBox_new_nominal_interest_rate_for_existing_loan.Text.ToString());
                    currentLoan.Future_change_new_instalment = currentLoan.Instalment_on_loan;


                    // The date and the recalculated instalment are also shown in their own boxes.
                    textBox_date_for_new_interest_rate_on_existing_loan.Text = textBox_New_Interest_Rate_From.Text.ToString();
                    textBox_recalculated_instalment_on_existing_loan.Text = currentLoan.Instalment_on_loan.ToString();


                    // Calculated as an existing loan, unlike the NEW rounds in the other branch. A
                    // loan that is still new, or was opened as one, keeps its disbursement and fee,
                    // as the other branch does.
                    currentLoan.LoanExists_or_New = "EXISTS";
                    // ToUpper makes "yes" match in any case. Because
                    // nullify_InterstAndInstalmentChanges cleared newLoanAsExisting at the start,
                    // it stays empty when neither condition holds.
                    if (currentLoan.newLoan || currentLoan.out_newLoanAsExisting.ToUpper() == "YES") currentLoan.newLoanAsExisting = "yes";

                    button_Calculate_Click(sender, e);

                }

                // Runs after either path completes without an exception.
                setSplitterDistance();

            }
            catch (Exception e1)
            {
                statBarText.Text = e1.Message;

                Log.applogg(4, programName, "buttonRecalculateRepaymentPlan_Click()", e1.Message.ToString());

            }
        }

        /// <summary>
        /// Blanks the five change-line boxes and resets currentLoan's input and out_ future-change
        /// fields to empty text or 0, plus newLoanAsExisting, so a recalculation starts with no
        /// change left over. Errors are logged and shown in the status bar.
        /// </summary>
        private void nullify_InterstAndInstalmentChanges()
        {
            try
            {

                textBox_New_Instalment_Date.Text = string.Empty;
                textBox_new_nominal_interest_rate_for_existing_loan.Text = string.Empty;
                textBox_Future_change_new_instalment.Text = string.Empty;
                textBox_date_for_new_interest_rate_on_existing_loan.Text = string.Empty;
                textBox_recalculated_instalment_on_existing_loan.Text = string.Empty;

                currentLoan.Future_change_obsDate = "";
                currentLoan.Future_change_new_instalment = 0;
                currentLoan.Future_change_new_interest_rate = 0;
                currentLoan.Future_change_new_interest_rate_from_date = "";
                currentLoan.new_nominal_interest_rate_for_existing_loan = 0;
                currentLoan.date_for_new_interest_rate_on_existing_loan = "";
                currentLoan.recalculated_instalment_on_existing_loan = 0;

                // The out_ results are reset too, because the second round of the recalculation
                // handler reads them back as inputs and would otherwise carry values from an
                // earlier run.
                currentLoan.out_Future_change_obsDate = "";
                currentLoan.out_Future_change_new_instalment = 0;
                currentLoan.out_Future_change_new_interest_rate = 0;
                currentLoan.out_Future_change_new_interest_rate_from_date = "";
                currentLoan.out_new_nominal_interest_rate_for_existing_loan = 0;
                currentLoan.out_date_for_new_interest_rate_on_existing_loan = "";
                currentLoan.out_recalculated_instalment_on_existing_loan = 0;

                currentLoan.newLoanAsExisting = String.Empty;

            }
            catch (Exception e)
            {
                Log.applogg(4, programName, "nullify_InterstAndInstalmentChanges()", e.Message.ToString());

                statBarText.Text = e.Message;
            }
        }

        /// <summary>
        /// Forwards the click, with the same sender and arguments, to buttonCalculateGeneral_Click,
        /// so the change line's button runs the general calculation. An exception that escapes it
        /// is only logged and is not shown in the status bar.
        /// </summary>
        private void button_StartCalculationFromChangesLine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                buttonCalculateGeneral_Click(sender, e);
            }
            catch (Exception e1)
            {
                Log.applogg(4, programName, "button_StartCalculationFromChangesLine_Click()", e1.Message.ToString());

            }


        }





    }



}
