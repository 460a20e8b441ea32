/*
 * Runs the main window of a loan calculator. The constructor loads application parameters, builds
 * the UI and runs Startup. Startup fills the option lists, then either prepares a new loan from
 * the selected product or loads one from file, and only after that sets loanLoadedIntoObject so
 * that the change handlers start reacting. Loan input and results pass through the shared
 * currentLoan object and a set of flag fields, and buttonCalculateGeneral_Click reads those flags
 * to choose between a two-pass calculation for exemption periods, a recalculation after an
 * interest change, or a normal calculation that may run a second round for a new instalment. The
 * remaining handlers open, save and print loans through file dialogs and a temporary text file,
 * and most of them log exceptions at level 4 instead of letting them escape.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Data.SqlClient;

namespace TallaTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Definitions
        #region Properties
        string inputFileAtStartup = "";
        int CurrentProductNumber;
        bool formatCurrentBalance = true;
        /// <summary>
        /// Holds the loan file name that Startup copies into currentLoan.inputLoanFileName. When it
        /// is empty, Startup prepares a new loan from the selected product; otherwise it loads the
        /// loan from that file.
        /// </summary>
        String sfil = "";
      
        int thisFileNumber;
        bool isToolbarVisible = true;
        String textOpenFileTitle = "Velg en fil";
        String textSaveAsFileTitle = "Lagre som";
        String textSaveLoanQuestion = "Lagre lånet til fil ? ";
        String textTallaTia = "LånoMeter Kalkulator";
        String textSaveFileTitle = "Lagre ";
        String textGetAllDataOnceAgain = "Hent dataene på nytt";
        char[] spaceChar = new char[] { ' ' };         
        string NewInterestRateFromDateWaterMark = "velg dato";
        /// <summary>
        /// Set to true only while buttonCalculateGeneral_Click runs its second call to
        /// button_Calculate_Click, and cleared again right after that call.
        /// </summary>
        bool secoundRoundWithNewInstalment;
        /// <summary>
        /// When this is true after the first calculation, buttonCalculateGeneral_Click copies the
        /// out_ future-change values back into the inputs and calculates a second time. It is then
        /// reset to false.
        /// </summary>
        bool calculateNewInstalment;
        /// <summary>
        /// Gates the year-repayment LostFocus handler and printing, and it selects the
        /// exemption-period path in buttonCalculateGeneral_Click while it is false. Changing the
        /// product resets it to false.
        /// </summary>
        bool firstCalculationDone = false;
        /// <summary>
        /// Set by the new-interest-rate TextChanged handler once a from-date is present. While it
        /// is true, buttonCalculateGeneral_Click routes to buttonRecalculateRepaymentPlan_Click
        /// instead of the normal calculation.
        /// </summary>
        bool calculateWithNewInterestRate;
        /// <summary>
        /// Stays false until the end of Startup, so selection and text-change events raised while
        /// the form is being filled do not trigger recalculations.
        /// </summary>
        bool loanLoadedIntoObject = false;      
        bool splittContainer2_Splittermoved = false;
        /// <summary>
        /// Read after VerifyStringNumeric returns. Only when it is true is the checked text written
        /// back into the interest-rate box.
        /// </summary>
        bool stringModified;
        bool writeFileForSave;       
        bool ShowLoanDetailsCanvas = false;
        /// <summary>
        /// The animation runs between 30 and 39 and reverses automatically. At SpeedRatio 2 each
        /// 1.5 s pass takes 0.75 s, so one forward-and-back iteration takes 1.5 s and the 30
        /// repeats last 45 s.
        /// </summary>
        DoubleAnimation da = new DoubleAnimation();
        public DispatcherTimer TheTimer;
        bool isLanguageTextLoaded = false;
        /// <summary>
        /// Toggled every 500 ms by Timer_Tick, but only while BlinkCreateNewProduct is true, so it
        /// alternates on and off about twice a second.
        /// </summary>
        bool BlinkOn = false;
        bool BlinkCreateNewProduct = false;
        bool isApplicationLoaded = false;
        /// <summary>
        /// While this is true, a product change still applies the product defaults and dates but
        /// skips the automatic calculation.
        /// </summary>
        bool isLanguageChanged = false;
        bool isParametersChanged = false;
        public bool isSubWindowOpened;
        #endregion

        #region Loan Definition characteristics
        /// <summary>
        /// The single loan object that the inputs, calculations, file loading and saving all read
        /// from and write to.
        /// </summary>
        public Loan currentLoan = new Loan();
        #endregion
        #endregion
        #region Window Startup
        public MainWindow()
        {      
            try
            {
                LoanParameters thisLoanProductParamtere = new LoanParameters();
                thisLoanProductParamtere = new LoanParameters();

                // Both licence flags start as false before the application parameters are read, so
                // the Startup checks see false unless something later sets them to true.
                TallaTiaParameters.currentUserLicenceValid = false;
                TallaTiaParameters.currentUserAcceptedLicence = false;

                TallaTiaParameters.getApplicationparameters();
                Log.applogg(1, programName, "MainWindow()","StartUp".ToString());
                // InitializeComponent must run before any line that touches named controls, such
                // as the textBox_Current_Balance background set below.
                InitializeComponent();
                HookUpLayoutEvents();
                setApplicationFont();

                da.From = 30* 1;
                da.To = 39* 1 ;
                da.AutoReverse = true;
                da.RepeatBehavior = new RepeatBehavior(30);
                da.Duration = new Duration(TimeSpan.FromSeconds(1.5)); 
                da.SpeedRatio = 2.0;
                textBox_Current_Balance.Background = new SolidColorBrush(Colors.Azure); 

                 // Order matters here: Startup fills the lists and loads or prepares the loan
                 // before initiateCalculation runs. An exception anywhere in this block is logged,
                 // and the window stays open with whatever state was reached.
                 Startup();
                 initiateCalculation();
                 SetF1CommandBinding();    
                 StartUpWidowsShow();
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "MainWindow()", x.Message.ToString());
            }
        }
        #endregion

        #region Timer.  Tikker blir brukt for å blinke Stjernene som viser at en nødvendig operasjon ikke er utført
        /// <summary>
        /// Fires every 500 ms once Window_Loaded starts the timer. It does nothing while
        /// BlinkCreateNewProduct is false.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.BlinkCreateNewProduct==true)
            {
                BlinkOn = !BlinkOn;
            } 
        }
        #endregion
        #region Window load and close

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer is created here, not in the constructor, so it starts only after the
                // window has loaded. Its 500 ms interval is written as days, hours, minutes,
                // seconds and milliseconds.
                TheTimer = new System.Windows.Threading.DispatcherTimer();
                TheTimer.Tick += new EventHandler(Timer_Tick);
                TheTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                TheTimer.Start();
                // ShowLoanDetailsCanvas is set to the inverse of the full-screen setting: full
                // screen gives false, otherwise true. It is set before the show-or-collapse
                // handler runs, which is called with a null sender and null args.
                if (TallaTiaParameters.currentParameters.showFullScreen)
                {
                    ShowLoanDetailsCanvas = false;
                }
                else 
                {
                    ShowLoanDetailsCanvas = true;
                }
                ButtonLoanDetailsCanvasShowOrCollapse(null, null);
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "Window_Loaded()", x.Message.ToString());
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A failure while saving parameters is only logged. The CancelEventArgs are left
                // untouched, so the window still closes.
                TallaTiaParameters.saveApplicationParameters();
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "Window_Closing()", x.Message.ToString());
            }
        }
        #endregion

        #region Input form validations
        private void textBox_Year_Repayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens until a first calculation exists. After that, leaving the field
                // marks both recalculation buttons yellow-green, clears the instalment text and
                // runs initiateCalculation again.
                if (firstCalculationDone == true)
                {
                    buttonCaclulateNewInstallment.Background = Brushes.YellowGreen;
                    button_LoanAmount.Background = Brushes.YellowGreen;
                    textBox_Instalment_on_loan.Text = "";
                    initiateCalculation();
                }
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "textBox_Year_Repayment_LostFocus()", x.Message.ToString());
                statBarText.Text = x.Message;
            }
        }

        private void textBox_New_Nominal_Interest_Rate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Ignores changes made while Startup is still filling the form, because
                // loanLoadedIntoObject is set only at its end.
                if (this.loanLoadedIntoObject == true)
                {
                    try
                    {
                        string s1 = (VerifyStringNumeric(textBox_New_Nominal_Interest_Rate.Text.ToString()));
                        if (this.stringModified == true)
                        {
                            // Assigning Text inside its own TextChanged handler raises the event
                            // again, so the handler runs a second time with the written value.
                            textBox_New_Nominal_Interest_Rate.Text = s1.ToString();
                        }
                    }
                    catch (Exception x)
                    {
                        Log.applogg(4, programName, "textBox_New_Nominal_Interest_Rate_TextChanged()", x.Message.ToString());
                        statBarText.Text = x.Message;
                    }
                    // A new rate takes effect only once a from-date has been entered. Then the
                    // recalculation button is shown with tab index 14, the clear button is shown,
                    // and calculateWithNewInterestRate diverts the next general calculation.
                    if (this.textBox_New_Interest_Rate_From.Text.CompareTo("") != 0)
                    {
                        this.buttonRecalculateRepaymentPlan.Visibility = System.Windows.Visibility.Visible;
                        this.buttonRecalculateRepaymentPlan.IsTabStop = true;
                        this.buttonRecalculateRepaymentPlan.TabIndex = 14;
                        this.buttonRecalculateRepaymentPlan.Background = System.Windows.Media.Brushes.YellowGreen;
                        this.button_ClearInterestChanges.Visibility = System.Windows.Visibility.Visible;
                        this.button_ClearInterestChanges.Background = System.Windows.Media.Brushes.Yellow;
                        this.calculateWithNewInterestRate = true;
                        // An empty status is filled from the list built in Startup: loan type "A"
                        // takes entry 1, "S" takes entry 2, and any other type leaves it empty.
                        if (this.comboBox_Status_if_loan_is_running.Text.CompareTo("") == 0)
                        {
                            if (currentLoan.LoanType == "A")
                            {
                                this.comboBox_Status_if_loan_is_running.Text = currentLoan.whatToBeRecalculatedArray[1].ToString();
                            }
                            else if (currentLoan.LoanType == "S")
                            {
                                this.comboBox_Status_if_loan_is_running.Text = currentLoan.whatToBeRecalculatedArray[2].ToString();
                            }
                            else
                            {
                                this.comboBox_Status_if_loan_is_running.Text = "";
                            }
                        }
                    }
                }
            }
            catch (Exception y)
            {
                Log.applogg(4, programName, "textBox_New_Nominal_Interest_Rate_TextChanged(9)", y.Message.ToString());
                statBarText.Text = y.Message;
            }
        }
        #endregion

        #region Startup and initialization
        private void Startup()
        {
            try
            {
                // The three slots default to empty strings, so the lookups by index 1 and 2
                // elsewhere find a value even if the status combobox holds fewer items.
                currentLoan.whatToBeRecalculatedArray = new String[3];
                currentLoan.whatToBeRecalculatedArray[0] = "";
                currentLoan.whatToBeRecalculatedArray[1] = "";
                currentLoan.whatToBeRecalculatedArray[2] = "";
                
                if (this.isLanguageTextLoaded == false)
                {
                    setLanguageText();
                }

                TallaTiaProducts thisTallaTiaProducts = new TallaTiaProducts();
                // getProducts is called through the type, not through the instance created on the
                // line above.
                TallaTiaProducts.getProducts();


                this.comboBoxSelectLanguage.ItemsSource = TallaTiaParameters.LanguagesArray;
                this.comboBoxSelectLanguage.SelectedIndex = TallaTiaParameters.LanguagesIndex;
        
                initializeComboboxProducts();


                // With a valid licence only the Save menu items are enabled. The Save and Save As
                // toolbar buttons stay disabled in both branches until a loan is opened or saved.
                if (TallaTiaParameters.currentUserLicenceValid == false)
                {
                    FileMenuSave.IsEnabled = false;
                    FileMenuSaveAs.IsEnabled = false;
                    SaveLoanButton.IsEnabled = false;
                    SaveLoanAsButton.IsEnabled = false;
                }
                else
                {
                    FileMenuSave.IsEnabled = true;
                    FileMenuSaveAs.IsEnabled = true;
                    SaveLoanButton.IsEnabled = false;
                    SaveLoanAsButton.IsEnabled = false;
                }

                int i = 0;
                // Copies the status combobox entries in order into the three-slot array. The
                // combobox must hold at most three items, because a fourth would throw and end
                // Startup through the catch.
                foreach (object x in this.comboBox_Status_if_loan_is_running.Items)
                {
                    currentLoan.whatToBeRecalculatedArray[i] = x.ToString();
                    i = i + 1;
                }

                this.Combobox_avr_rte_dagl.Items.Clear();
                this.Combobox_avr_rte_dagl.Items.Add("0");
                this.Combobox_avr_rte_dagl.Items.Add("1");
                this.Combobox_avr_rte_dagl.Items.Add("5");
                this.Combobox_avr_rte_dagl.Items.Add("10");
                this.Combobox_avr_rte_dagl.Items.Add("50");
                this.Combobox_avr_rte_dagl.Items.Add("100");
                // Index 0 selects "0" in this list.
                this.Combobox_avr_rte_dagl.SelectedIndex = 0;

                this.combobox_avr_rte_ved_cap.Items.Clear();
                this.combobox_avr_rte_ved_cap.Items.Add("0");
                this.combobox_avr_rte_ved_cap.Items.Add("1");
                this.combobox_avr_rte_ved_cap.Items.Add("5");
                this.combobox_avr_rte_ved_cap.Items.Add("10");
                this.combobox_avr_rte_ved_cap.Items.Add("50");
                this.combobox_avr_rte_ved_cap.Items.Add("100");
                // Index 1 selects "1" in this list.
                this.combobox_avr_rte_ved_cap.SelectedIndex = 1;  /// Jump to 1

                this.comboBox_persent_last_instalment.Items.Clear();
                this.comboBox_persent_last_instalment.Items.Add("0");
                this.comboBox_persent_last_instalment.Items.Add("1");
                this.comboBox_persent_last_instalment.Items.Add("5");
                this.comboBox_persent_last_instalment.Items.Add("10");
                this.comboBox_persent_last_instalment.Items.Add("15");
                this.comboBox_persent_last_instalment.Items.Add("20");
                this.comboBox_persent_last_instalment.Items.Add("30");
                this.comboBox_persent_last_instalment.Items.Add("40");
                this.comboBox_persent_last_instalment.Items.Add("50");
                // Index 3 selects "10" in this list of last-instalment percentages.
                this.comboBox_persent_last_instalment.SelectedIndex = 3;
                
                currentLoan.inputLoanFileName = sfil.ToString();
                // An empty file name means a new loan. The product name comes from the current
                // product selection, and an empty selection makes the cast or member access throw,
                // which is caught and leaves the name as an empty string.
                if (sfil == "")
                {
                    comboBox_Select_Product.Visibility = Visibility.Visible;
                    comboBox_Select_Product.Focus();
                    ResetAllButton.Visibility = Visibility.Visible;
                    try
                    {
                        String productName = ((LoanProduct)comboBox_Select_Product.SelectedItem).productName.ToString();
                        currentLoan.LoanProductName = productName.ToString();
                    }
                    catch
                    {
                        currentLoan.LoanProductName = "";
                    }
                    // The due-date and disbursement-date switches are set to true before their
                    // setters run. The due-date switch is set again after
                    // setFirstDisbursementDate.
                    currentLoan.switchSetFirstDueDate = true;
                    setProductDefaults();

                    currentLoan.switchSetFirstDisbursementDate = true;
                    setFirstDisbursementDate();

                    currentLoan.switchSetFirstDueDate = true;

                    currentLoan.newLoan = true;
                    this.currentLoan.LoanExists_or_New = "New";
                }
                else
                {
                    // A loan taken from a file starts with calculationNumber -1 before
                    // loadLoanFromFile reads it.
                    currentLoan.calculationNumber = -1;
                    loadLoanFromFile();
                }
                this.setMenus();
                // Only from this point do the product-selection and interest-rate handlers react
                // to changes.
                loanLoadedIntoObject = true;
                buttonCalculateGeneral.Focus();
                this.isApplicationLoaded = true;

                textBox_LoanFileName.Visibility = Visibility.Hidden ;
                textBox_LoanFileName.IsReadOnly = true;
                statBarText.Text = "Ready";


                // The licence item and its separator are collapsed when the licence is valid.
                // Otherwise only the item is made visible, and the separator is left in its XAML
                // state.
                if (TallaTiaParameters.currentUserLicenceValid)
                {
              
                    this.GarnevikMeterByeLicence.Visibility = System.Windows.Visibility.Collapsed;
                    this.GarnevikMeterByeLicenceSeparator.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.GarnevikMeterByeLicence.Visibility = System.Windows.Visibility.Visible;       
                }

            }
            catch (Exception x) 
            {
                Log.applogg(4, programName, "Startup()", x.Message.ToString()); 
            }    
        }


        private void setMenus()
        {

        }
        #endregion

        #region Loan products ComboBox product select and initialization of product parameters
        private void comboBox_Select_Product_SelectedIndexChanged(Object sender, EventArgs e)
        {
            try
            {
                // Reacts only for new loans after Startup has finished, so a loan loaded from file
                // is never overwritten by product defaults.
                if (this.loanLoadedIntoObject == true && currentLoan.newLoan == true)
                {
                    this.setButtonPropertyAfterCalculatuon();
                    this.textBox_calculatedLoanData.Text = string.Empty;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    firstCalculationDone = false;
                    // The product is found by SelectedIndex in LoanProductsList, so the list order
                    // must match the combobox order. An index of -1 would throw and be logged.
                    currentLoan.LoanProductName = TallaTiaProducts.LoanProductsList[comboBox_Select_Product.SelectedIndex].productName.ToString();
                    setProductDefaults();
                    currentLoan.switchSetFirstDueDate = true;
                    // Defaults are applied first, then the due date and the disbursement date,
                    // each after setting its switch to true. After that the loan is recalculated,
                    // unless a language change is in progress.
                    this.setFirstDueDate(sender, e);
                    currentLoan.switchSetFirstDisbursementDate = true;
                    this.setFirstDisbursementDate();
                    if (isLanguageChanged == false)
                    {
                        buttonCalculateGeneral_Click(null, null);
                    }                              
                }
            }
            catch (Exception  x)
            {
                Log.applogg(4, programName, "comboBox_Select_Product_SelectedIndexChanged()", x.Message.ToString());
            }
        }
        #endregion
        #region Calculate plus sub routines calling this method
        /// <summary>
        /// Chooses one of three calculation paths from the current flags, then resets both
        /// exemption counters to 0. As a result, exemption periods count for one calculation only.
        /// </summary>
        private void buttonCalculateGeneral_Click(System.Object sender, System.EventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {                
                // A first calculation of a new loan with an instalment and exemption periods needs
                // the two-pass method. For example, an instalment of 5000 with 2 exempt periods
                // takes this branch, but the same loan after firstCalculationDone is set does not.
                if (firstCalculationDone == false && currentLoan.Instalment_on_loan > 0 && currentLoan.Number_of_exempt_from_repayment > 0)
                {
                    calculateNewLoanWithExemptionPeriods();
                }
                else if (this.calculateWithNewInterestRate == true)
                {               
                    this.buttonRecalculateRepaymentPlan_Click(sender, e);                   
                }
                else
                {            
                    this.button_Calculate_Click(sender, e);                                       
                    // When the first pass asks for a new instalment, the future-change outputs are
                    // copied back into the inputs. The loan is then marked "NEW" and calculated
                    // again.
                    if (this.calculateNewInstalment)
                    {            
                        this.secoundRoundWithNewInstalment = true;
                        this.currentLoan.out_Status_if_loan_is_running = "";
                        this.currentLoan.Status_if_loan_is_running = "";
                        this.currentLoan.Future_change_new_interest_rate_from_date = this.currentLoan.out_Future_change_new_interest_rate_from_date;
                        this.currentLoan.Future_change_new_interest_rate = this.currentLoan.out_Future_change_new_interest_rate;
                        this.currentLoan.Future_change_new_instalment = this.currentLoan.out_Future_change_new_instalment;
                        this.currentLoan.Future_change_obsDate = this.currentLoan.out_Future_change_new_interest_rate_from_date;
                        this.textBox_New_Instalment_Date.Text = this.currentLoan.out_Future_change_new_interest_rate_from_date;
                        this.currentLoan.LoanExists_or_New = "NEW";

                        this.button_Calculate_Click(sender, e);

                        this.secoundRoundWithNewInstalment = false;
                        this.calculateNewInstalment = false;
                        // After the second round, the new-instalment box is cleared when the
                        // status matches the first recalculation option and no new instalment came
                        // out.
                        if (this.comboBox_Status_if_loan_is_running.Text.CompareTo(this.currentLoan.whatToBeRecalculatedArray[0].ToString()) == 0 && this.currentLoan.out_Future_change_new_instalment == 0)
                        {
                            this.textBox_Future_change_new_instalment.Text = string.Empty;
                        }
                    }
                }
                currentLoan.Number_of_exempt_from_repayment = 0;
                currentLoan.out_Number_of_exempt_from_repayment = 0; 
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "buttonCalculateGeneral_Click()", x.Message.ToString());
                Mouse.OverrideCursor = null;
            }
            
            // The wait cursor is cleared here on both the success path and the error path. The
            // catch also clears it before logging returns.
            Mouse.OverrideCursor = null;
        }

        #region Shortcut and quick buttons from input form
        /// <summary>
        /// Only highlights the instalment field in light yellow. It does not start a calculation.
        /// </summary>
        private void button_CalculateLoan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                textBox_Instalment_on_loan.Background = new SolidColorBrush(Colors.LightYellow);
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "button_CalculateLoan_Click()", x.Message.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Runs two calculations. The first has no exemption periods, to get the instalment and the
        /// resulting balance. The second uses the saved exemption count. Afterwards the count and
        /// its text box are cleared.
        /// </summary>
        private void calculateNewLoanWithExemptionPeriods()
        {
            try
            {
                //  In order to calculate a new loan first calculate newinstalment and then based on this calculate new total loan amount/current balance. 
                //  No exemption periods in the first unreal calculation
                object sender = new object();
                // button_Calculate_Click is called with a null sender and null args.
                sender = null;
                EventArgs e = new EventArgs();
                e = null;

                // The exemption count is saved before it is set to 0, so it can be restored for
                // the second pass.
                int currentExemptPeriod = this.currentLoan.Number_of_exempt_from_repayment;
                // int.Parse throws on empty or non-numeric text. If the instalment parse below
                // throws, the count has already been set to 0 and the field cleared, and the catch
                // only logs the error.
                int repaymentPeriods = int.Parse(this.textBox_Year_Repayment.Text.ToString());
                this.currentLoan.Number_of_exempt_from_repayment = 0;
                this.textBox_InstalmenmtFreePeriods.Text = string.Empty;
                {
                    if (int.Parse( this.textBox_Instalment_on_loan.Text.ToString()) > 0 && repaymentPeriods > 0)
                    {
                        // The current balance is cleared before the first pass, so that pass works
                        // it out from the instalment.
                        this.textBox_Current_Balance.Text = "";

                        this.button_Calculate_Click(sender, e);

                        // The saved count is restored into both the text box and the loan fields
                        // before the second pass. For example, 3 exempt periods become 0 for pass
                        // one and 3 again for pass two.
                        this.textBox_InstalmenmtFreePeriods.Text = currentExemptPeriod.ToString();
                        this.currentLoan.Number_of_exempt_from_repayment = currentExemptPeriod;
                        this.currentLoan.out_Number_of_exempt_from_repayment = currentExemptPeriod; 
                        this.button_Calculate_Click(sender, e);
                    }
                }
                this.currentLoan.Number_of_exempt_from_repayment = 0;
                this.currentLoan.out_Number_of_exempt_from_repayment = 0;                
                this.textBox_InstalmenmtFreePeriods.Text = string.Empty;

            }
            catch (Exception x) 
            { 
                Log.applogg(4, programName, "calculateNewLoanWithExemptionPeriods()", x.Message.ToString()); 
            }      
        }
        #endregion


        #region Buttons form file

        private void App_Exit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Log.applogg(0, "MainWindow", "App_Exit_Click", "App_Exit_Click".ToString());

            // Shuts down the whole application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.applogg(1, programName, "CloseButton_Click(0)", "Starting".ToString());
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "CloseButton_Click()", x.Message.ToString());
            }
        }

        private void NewLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Starting a new loan is done only by selecting the first product. Any follow-up
                // work happens in the handler for that selection change.
                comboBox_Select_Product.SelectedIndex = 0;          
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "NewLoanButton_Click()", x.Message.ToString());
            }
        }


        private void OpenLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Text files (*.lan)|*.lan|All files (*.*)|*.*";

                // The dialog opens in the user's private data directory from the application
                // parameters, and the .lan filter is listed first.
                openFileDialog.InitialDirectory = TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory.ToString();

                Nullable<bool> result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    string filename = openFileDialog.FileName;
                    // loadLoanFromFile takes no arguments, so the chosen name is stored on
                    // currentLoan before it is called.
                    currentLoan.inputLoanFileName = filename;
                    loadLoanFromFile();
                    textBox_LoanFileName.Text = currentLoan.inputLoanFileName.ToString();
                    textBox_LoanFileName.Visibility = Visibility.Visible;
                    textBox_LoanFileName.IsReadOnly = true;
                    // Save is enabled only after a file has been opened, because Save writes to
                    // the file name shown in textBox_LoanFileName.
                    FileMenuSave.IsEnabled = true;
                    SaveLoanButton.IsEnabled = true;
                }

            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "OpenLoanButton_Click()", x.Message.ToString());
            }
        }

        private void SaveLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Save writes in place only when the displayed file name exists on disk. Otherwise
                // it falls back to Save As with a null sender and null args.
                if (System.IO.File.Exists(textBox_LoanFileName.Text.ToString()))
                {
                    Write_Default_Output_File();
                    FileMenuSave.IsEnabled = true;
                    SaveLoanButton.IsEnabled = true;
                    SaveLoanAsButton.IsEnabled = true;
                    textBox_LoanFileName.Visibility = Visibility.Visible;
                    textBox_LoanFileName.IsReadOnly = true;
                }
                else
                {
                 SaveLoanAsButton_Click(null,null);
                }
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "SaveLoanButton_Click()", x.Message.ToString());
            }
        }

        private void SaveLoanAsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Saving goes ahead only when the results text is longer than 11 characters. If it
                // is not, nothing happens and no message is shown.
                if (textBox_calculatedLoanData.Text.Length > 11)
                {
                    string thisDate = DateTime.Now.ToString();
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    // The suggested name is "Loan" followed by the current date and time. Colons
                    // become underscores and dots are removed, so a time part such as 14:05:09
                    // becomes 14_05_09.
                    string FileName = "Loan" + thisDate;
                    FileName = FileName.Replace(":", "_");                  
                    dlg.FileName = FileName.Replace(".", "");
                    dlg.DefaultExt = ".lan";
                    dlg.Filter = "Text documents (.lan)|*.lan";
                    dlg.InitialDirectory = TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory.ToString();
                    // Show save file dialog box

                    Nullable<bool> result = dlg.ShowDialog();
                    // Process save file dialog box results
                    if (result == true)
                    {
                        // Save document

                        string filename = dlg.FileName;
                        // Save As sets LoanFileName, whereas Open sets inputLoanFileName.
                        // Write_Default_Output_File is called after this assignment.
                        currentLoan.LoanFileName = filename;
                        Write_Default_Output_File();
                        FileMenuSave.IsEnabled = true;
                        SaveLoanButton.IsEnabled = true;
                        SaveLoanAsButton.IsEnabled = true;
                        textBox_LoanFileName.Text = currentLoan.LoanFileName.ToString();
                        textBox_LoanFileName.Visibility = Visibility.Visible;
                        textBox_LoanFileName.IsReadOnly = true;
                    }
                }

            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "SaveLoanAsButton_Click()", x.Message.ToString());
            }
        }
        

        private void PrintLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed until a first calculation exists. The schedule text is
                // written as-is to the temporary file.
                if (firstCalculationDone )
                {
                    // GetTempFileName creates an empty .tmp file; the schedule text is written
                    // into the same name with .txt, which Windows opens with a text viewer.
                    string fileName = System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(), ".txt");
                    System.IO.File.WriteAllText(fileName, this.textBox_calculatedLoanData.Text.ToString());
                    string filePath = fileName;

                    try
                    {                       
                        // Opens the file through the shell, so which program shows it depends on
                        // the .txt file association.
                        Process.Start(filePath);
                    }
                    catch (System.ComponentModel.Win32Exception win32Ex)
                    {                
                        // case of "There is no Application associated with the given file"
                        if (win32Ex.ErrorCode == unchecked((int)0x80004005))
                            System.Windows.MessageBox.Show(win32Ex.Message);
                    }
                    catch (Exception x)
                    {
                        // other exception
                        System.Windows.MessageBox.Show(x.Message);
                    }              
                }
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "PrintLoanButton_Click()", x.Message.ToString());
                statBarText.Text = x.Message; 
            }
        }


        private void CutLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Writes a start entry to the log. No further action follows in this handler.
                Log.applogg(1, programName, "CutLoanButton_Click(0)", "Starting".ToString());
            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "CutLoanButton_Click()", x.Message.ToString());
            }
        }

        private void CopyLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Writes a start entry to the log. No further action follows in this handler.
                Log.applogg(1, programName, "CopyLoanButton_Click(0)", "Starting".ToString());

            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "CopyLoanButton_Click()", x.Message.ToString());
            }
        }


        private void PasteLoanButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Writes a start entry to the log. No further action follows in this handler.
                Log.applogg(1, programName, "PasteLoanButton_Click(0)", "Starting".ToString());

            }
            catch (Exception x)
            {
                Log.applogg(4, programName, "PasteLoanButton_Click()", x.Message.ToString());
            }
        }             
        #endregion        
    }
}
