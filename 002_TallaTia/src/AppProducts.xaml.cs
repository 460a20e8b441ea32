  /*
   * Drives a WPF window that lists loan products in dataGridProducts and edits the selected one in
   * the fields beside the grid. The constructor sets captions, fills each combo box and binds the
   * grid to TallaTiaProducts.LoanProductsList, which is rebuilt from AllLoanProductsList; choosing
   * a row copies that product's values into the fields. Each field's LostFocus or DropDownClosed
   * handler finds the product by selectedProduct.productSeqNo, writes the value, refreshes the
   * grid and calls setReadyToSave, which sets TallaTiaProducts.ProductContentChanged. The OK and
   * Cancel handlers test that flag before calling TallaTiaProducts.saveProducts, and a 500 ms
   * timer blinks the create button while the list loaded empty.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Microsoft.Win32;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Security.Permissions;
  using System.Windows.Threading;
  
  namespace TallaTia {
  
      public partial class AppProducts : Window   {
        
          /// <summary>
          /// Receives the sequence number given to the latest product created or copied in this
          /// window; the same value is also written back to TallaTiaProducts.Number_Of_Products.
          /// </summary>
          private int CurrentProductNumber;
          private int currentDataGridViewRow;
          /// <summary>
          /// Passed first to every Log.applogg call in this window, beside the handler's own name,
          /// so each log line can be traced back to this window and method.
          /// </summary>
          private static string programName = "AppProducts";
          private bool productNameChanged;
          private bool objectInstanceLoad;
          private bool productLoadedIntoWindow;
          private bool productStatusChanged;
          private bool productNotDeleted;
          private bool newProductFileCreated;
          private bool isProductLoadedIntoRightGrid;
          private bool isProductsLoadedIntoGrid;
          private int currentLoanType = -1;
          private string oldProductFileName = string.Empty;
          private string newProductFileName = string.Empty;
          private bool isRunning;
          /// <summary>
          /// Phase of the create-button blink: timer_Tick paints the button GreenYellow when this
          /// is true and LightGray when it is false, then flips it. It starts true when the list
          /// loads empty, so the first tick shows GreenYellow.
          /// </summary>
          private bool BlinkOn; 
          /// <summary>
          /// While true, timer_Tick keeps blinking the create button. loadProductsIntoDataGridView
          /// sets it when no products exist, and both the create and the copy handler clear it once
          /// a product has been added.
          /// </summary>
          private bool BlinkCreateNewProduct;
          /// <summary>
          /// The product shown in the edit fields. dataGridProducts_SelectionChanged replaces it
          /// with the grid's selected item, and every edit handler reads its productSeqNo to find
          /// the product to change in LoanProductsList. Until a row is selected it holds a fresh
          /// LoanProduct, so an edit made then looks up that object's default productSeqNo.
          /// </summary>
          LoanProduct selectedProduct = new LoanProduct();
  
          /// <summary>
          /// Timer created in Window_Loaded; it calls timer_Tick every 500 ms on the UI thread, so
          /// the tick handler can set button brushes directly.
          /// </summary>
          DispatcherTimer TheTimer;
          /// <summary>
          /// Background of label_InstalmentToBe as the window first drew it. It is captured before
          /// any handler repaints the label, so the label can be restored whenever the instalment
          /// is not zero.
          /// </summary>
          private Brush label_InstalmentToBeBackgroud_Original;
  
  
          /// <summary>
          /// The order of these calls matters: InitializeComponent creates the named controls that
          /// every later call writes to, setLanguageText fills the status list and captions, and
          /// loadProductsIntoDataGridView fills the other lists and binds the grid. A row can only
          /// show its values once those lists exist, and the first row is selected later in
          /// Window_Loaded.
          /// </summary>
          public AppProducts() {
              InitializeComponent();
              startUp();
              // Applies the family and size from TallaTiaParameters.currentParameters.Font to the
              // whole window before any data is shown.
              setApplicationFont();
              setLanguageText();
  
              // Must run after setLanguageText and before any row is selected, because
              // dataGridProducts_SelectionChanged sets SelectedIndex on the combo boxes this call
              // fills.
              loadProductsIntoDataGridView();
              // Starts a 500 ms timer that drives timer_Tick, which only acts while
              // BlinkCreateNewProduct is true.
              setTimer();
  
          } // run on open
        
          
          /// <summary>
          /// Empty body, so the call from the constructor has no effect; the setup happens in the
          /// calls that follow it.
          /// </summary>
          private void startUp() {
          } // startUp
          
          /// <summary>
          /// Sets the captions of the header, buttons and labels from
          /// TallaTiaParameters.LongTextArray and ShortTextArray when a language file was found,
          /// and fills comboBox_ProductStatus in either case. Any exception, such as an index
          /// beyond the loaded texts, ends the remaining assignments and is only logged, so the
          /// window still opens with whatever captions were already set.
          /// </summary>
          private void setLanguageText() { 
              try {
                  if( TallaTiaParameters.languageFound == true) {
                      TopHeaderTextBlock.Text = TallaTiaParameters.LongTextArray[35].ToString(); 
                      button_OK_Save.Content = TallaTiaParameters.LongTextArray[63].ToString(); 
                      button_Cancel.Content = TallaTiaParameters.LongTextArray[64].ToString(); 
                      button_DeleteProduct.Content = TallaTiaParameters.LongTextArray[154].ToString(); 
                      button_CreateNewProduct.Content = TallaTiaParameters.LongTextArray[152].ToString(); 
                      button_CreateNewProductFile.Content = TallaTiaParameters.LongTextArray[283].ToString();
                      button_CopyPasteProduct.Content = TallaTiaParameters.LongTextArray[446].ToString();
                      // These four assignments run after the earlier ones for the same buttons, so
                      // their texts are the ones the buttons finally show.
                      button_DeleteProduct.Content = TallaTiaParameters.LongTextArray[447].ToString(); 
                      button_CreateNewProduct.Content = TallaTiaParameters.LongTextArray[448].ToString(); 
                      button_CreateNewProductFile.Content = TallaTiaParameters.LongTextArray[449].ToString();
                      label_ProductStatus.Content = TallaTiaParameters.LongTextArray[130].ToString();
                      label_ProductName.Content = TallaTiaParameters.LongTextArray[132].ToString();
                      label_Comment.Content = TallaTiaParameters.LongTextArray[133].ToString();
                      label_LoanType.Content = TallaTiaParameters.LongTextArray[134].ToString();
                      label_StartfeeToBee.Content = TallaTiaParameters.LongTextArray[186].ToString();
                      label_StartfeeAmount.Content = TallaTiaParameters.LongTextArray[136].ToString();
                      label_Amount.Content = TallaTiaParameters.LongTextArray[137].ToString();
                      label_Instalment.Content = TallaTiaParameters.LongTextArray[106].ToString();
                      label_InstalmentToBe.Content = TallaTiaParameters.LongTextArray[173].ToString();
                      label_InstalmentFee.Content = TallaTiaParameters.LongTextArray[138].ToString();
                      label_InterstRate.Content = TallaTiaParameters.LongTextArray[167].ToString();
  
                      label_RepaymentEach.Content = TallaTiaParameters.LongTextArray[90].ToString();
                      label_RepaymentsEachYear.Content = TallaTiaParameters.LongTextArray[122].ToString();
                      label_Payback.Content = TallaTiaParameters.LongTextArray[161].ToString();
                      // These two labels read ShortTextArray rather than LongTextArray, so both
                      // arrays are read when languageFound is true; a missing entry in either
                      // throws and ends the method in the catch.
                      label_YearsAnd.Content = TallaTiaParameters.ShortTextArray[108].ToString(); 
                      label_Months.Content = TallaTiaParameters.ShortTextArray[129].ToString();  
                      label_Repayments.Content = TallaTiaParameters.LongTextArray[444].ToString();
                      label_Exemptions.Content = TallaTiaParameters.LongTextArray[165].ToString(); 
                      label_kapitalization.Content = TallaTiaParameters.LongTextArray[200].ToString();
                      label_InterestRateMethod.Content = TallaTiaParameters.LongTextArray[185].ToString();
                      label_ValidationMethod.Content = TallaTiaParameters.LongTextArray[141].ToString();
                      label_CalcIRR.Content = TallaTiaParameters.LongTextArray[142].ToString();
                     label_Uprounding.Content = TallaTiaParameters.LongTextArray[144].ToString();
                     label_UproundAtCapitalization.Content = TallaTiaParameters.LongTextArray[193].ToString();
                     label_AdjustLastInst.Content = TallaTiaParameters.LongTextArray[146].ToString();
                     label_PlusOrMinus.Content = TallaTiaParameters.LongTextArray[147].ToString();
                      //comboBox_ProductStatus
                      comboBox_ProductStatus.Items.Clear();
  
                      // The order of these items must match productStatusIndex, because the
                      // product's stored index picks an entry by position: index 2, the default
                      // for a new product, shows the third text added here.
                      comboBox_ProductStatus.Items.Add(TallaTiaParameters.LongTextArray[440].ToString()); 
                      comboBox_ProductStatus.Items.Add(TallaTiaParameters.LongTextArray[441].ToString());
                      comboBox_ProductStatus.Items.Add(TallaTiaParameters.LongTextArray[442].ToString());
                      comboBox_ProductStatus.Items.Add(TallaTiaParameters.LongTextArray[443].ToString()); 
                      // The checkbox caption is set only on this branch, so without a language
                      // file it keeps its XAML text, as do all the labels and buttons above.
                      checkBox_ShowInSelectList.Content = TallaTiaParameters.LongTextArray[131].ToString();  
                     } // language
                  else {
                      //comboBox_ProductStatus
                      comboBox_ProductStatus.Items.Clear();
  
                      // Without a language file the same four positions are filled with fixed
                      // texts, so the indices stored in productStatusIndex keep pointing at the
                      // same entries.
                      comboBox_ProductStatus.Items.Add("Aktiv");
                      comboBox_ProductStatus.Items.Add("Avsluttet");
                      comboBox_ProductStatus.Items.Add("Ikke i bruk");
                      comboBox_ProductStatus.Items.Add("Kommer på tilbud");
                  } // else
              }
              catch (Exception errmsg) {
                      // The error is logged and swallowed, and the constructor goes on to load the
                      // products even if some captions were not set.
                      Log.applogg(4, programName, "setLanguageText()", errmsg.Message.ToString());  
              } // catch
          } // setLanguageText
          
          /// <summary>
          /// Fills the choice lists of the remaining combo boxes, rebuilds
          /// TallaTiaProducts.LoanProductsList from AllLoanProductsList and binds the grid to it.
          /// Each list's order is part of the data: products store positions into these lists, not
          /// the texts or numbers, so reordering or removing items would change the meaning of
          /// indices already saved.
          /// </summary>
          private void loadProductsIntoDataGridView() { 
              try {
                  // Taken here, before any selection or edit handler has repainted the label, so
                  // the saved brush is the window's own.
                  label_InstalmentToBeBackgroud_Original = label_InstalmentToBe.Background;
  
                  productLoadedIntoWindow = false;
                  // Shows the path of the products file in use; button_CreateNewProductFile_Click
                  // changes both this path and the text later.
                  textBox_ProductsFile.Text = TallaTiaParameters.currentParameters.ProductFile.ToString();
                 
                  //comboBox_LoanTypesText
                  comboBox_LoanTypesText.Items.Clear();
  
                  // Positions 0 to 3 are the indices that comboBox_LoanTypesText_DropDownClosed
                  // maps to productType and productPayment_in_arrears_or_Prepay, so exactly four
                  // entries are added here.
                  comboBox_LoanTypesText.Items.Add(TallaTiaParameters.LoanTypesText[0].ToString());
                  comboBox_LoanTypesText.Items.Add(TallaTiaParameters.LoanTypesText[1].ToString());
                  comboBox_LoanTypesText.Items.Add(TallaTiaParameters.LoanTypesText[2].ToString());
                  comboBox_LoanTypesText.Items.Add(TallaTiaParameters.LoanTypesText[3].ToString());
  
                  //comboBox_StartFee_To_Be_added_or_Subtracted
                  comboBox_StartFee_To_Be_added_or_Subtracted.Items.Clear();
  
                  // Two entries, so productStartFee_To_Be_added_or_SubtractedIndex is 0 or 1; a
                  // new product starts at 0, the first text.
                  comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.StartFeeCanBeeText[0].ToString());
                  comboBox_StartFee_To_Be_added_or_Subtracted.Items.Add(TallaTiaParameters.StartFeeCanBeeText[1].ToString());
  
  
                  //comboBox_Number_of_days_between_Instalments
                  comboBox_Number_of_days_between_Instalments.Items.Clear();
  
                  // Positions 0 to 3 match the switch in
                  // comboBox_Number_of_days_between_Instalments_DropDownClosed, which turns them
                  // into intervals of 30, 90, 180 and 360 days.
                  comboBox_Number_of_days_between_Instalments.Items.Add(TallaTiaParameters.PaymentEvryText[0].ToString());
                  comboBox_Number_of_days_between_Instalments.Items.Add(TallaTiaParameters.PaymentEvryText[1].ToString());
                  comboBox_Number_of_days_between_Instalments.Items.Add(TallaTiaParameters.PaymentEvryText[2].ToString());
                  comboBox_Number_of_days_between_Instalments.Items.Add(TallaTiaParameters.PaymentEvryText[3].ToString());
  
  
                 //comboBox_Number_of_capitalization_each_year
                  comboBox_Number_of_capitalization_each_year.Items.Clear();
  
                  // Positions 0 to 4 match the switch in
                  // comboBox_Number_of_capitalization_each_year_DropDownClosed: 12 capitalizations
                  // a year at the due date, then 12, 4, 2 and 1 a year.
                  comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[0].ToString());
                  comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[1].ToString());
                  comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[2].ToString());
                  comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[3].ToString());
                  comboBox_Number_of_capitalization_each_year.Items.Add(TallaTiaParameters.CapitalizationOfInterestAtText[4].ToString());
  
                  //comboBox_InterestRateMethode
                  comboBox_InterestRateMethode.Items.Clear();
  
                  // The product keeps only the chosen position, in productInterestRateMethodIndex;
                  // a new product starts at 1, the second text.
                  comboBox_InterestRateMethode.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[0].ToString());
                  comboBox_InterestRateMethode.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[1].ToString());
                  comboBox_InterestRateMethode.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[2].ToString());
                  comboBox_InterestRateMethode.Items.Add(TallaTiaParameters.InterestCalculationMethodsText[3].ToString());
  
                 //comboBox_ValidationMethod
                  comboBox_ValidationMethod.Items.Clear();
  
                  // Two entries; productValidationMethodIndex selects one of them, and a new
                  // product starts at 1, the second.
                  comboBox_ValidationMethod.Items.Add(TallaTiaParameters.ValidationMethodsText[0].ToString());
                  comboBox_ValidationMethod.Items.Add(TallaTiaParameters.ValidationMethodsText[1].ToString());
                  //comboBox_InternalRateOfReturn_to_be_calculated
                  comboBox_InternalRateOfReturn_to_be_calculated.Items.Clear();
                  // Position 0 takes LongTextArray[101] and position 1 LongTextArray[100], in the
                  // same order as the fixed pair below, so
                  // productInternalRateOfReturn_to_be_calculatedIndex means the same whichever
                  // branch runs; a new product starts at 1.
                  if( TallaTiaParameters.languageFound == true) { 
                      comboBox_InternalRateOfReturn_to_be_calculated.Items.Add(TallaTiaParameters.LongTextArray[101].ToString());
                      comboBox_InternalRateOfReturn_to_be_calculated.Items.Add(TallaTiaParameters.LongTextArray[100].ToString());
                  }
                  else { 
                      comboBox_InternalRateOfReturn_to_be_calculated.Items.Add("Nei");
                      comboBox_InternalRateOfReturn_to_be_calculated.Items.Add("Ja");
                  } // not language
  
  
                  //comboBox_RoundOff_Daily
                  comboBox_RoundOff_Daily.Items.Clear();
                  
                  // Only the position is stored, in productRoundOff_DailyIndex: for example index
                  // 3 shows "10" and index 1, the new-product default, shows "1".
                  comboBox_RoundOff_Daily.Items.Add("0"); 
                  comboBox_RoundOff_Daily.Items.Add("1"); 
                  comboBox_RoundOff_Daily.Items.Add("5"); 
                  comboBox_RoundOff_Daily.Items.Add("10"); 
                  comboBox_RoundOff_Daily.Items.Add("50"); 
                  comboBox_RoundOff_Daily.Items.Add("100"); 
                 //comboBox_RoundOff_at_Capitalization
                  comboBox_RoundOff_at_Capitalization.Items.Clear();
                  // Same six values as the daily list; productRoundOff_at_CapitalizationIndex 1,
                  // the new-product default, shows "1".
                  comboBox_RoundOff_at_Capitalization.Items.Add("0"); 
                  comboBox_RoundOff_at_Capitalization.Items.Add("1"); 
                  comboBox_RoundOff_at_Capitalization.Items.Add("5"); 
                  comboBox_RoundOff_at_Capitalization.Items.Add("10"); 
                  comboBox_RoundOff_at_Capitalization.Items.Add("50"); 
                  comboBox_RoundOff_at_Capitalization.Items.Add("100"); 
  
  
                  
                 //comboBox_Percent_Last_Instalment
                 comboBox_Percent_Last_Instalment.Items.Clear();
                 // productPercent_Last_InstalmentIndex picks from these six values by position;
                 // index 2, the new-product default, shows "10".
                 comboBox_Percent_Last_Instalment.Items.Add("1"); 
                 comboBox_Percent_Last_Instalment.Items.Add("5"); 
                 comboBox_Percent_Last_Instalment.Items.Add("10"); 
                 comboBox_Percent_Last_Instalment.Items.Add("15"); 
                 comboBox_Percent_Last_Instalment.Items.Add("20"); 
                 comboBox_Percent_Last_Instalment.Items.Add("50"); 
  
                  // Emptied first so the copy below does not append to entries left from an
                  // earlier load.
                  TallaTiaProducts.LoanProductsList.Clear();
  
                  // Copies references, not products: LoanProduct is a reference type, so the edit
                  // handlers change the same objects that AllLoanProductsList holds, while adding
                  // and removing in this window affect LoanProductsList only.
                  foreach (LoanProduct tmpLoanProduct in TallaTiaProducts.AllLoanProductsList)  {
                      TallaTiaProducts.LoanProductsList.Add(tmpLoanProduct); 
                  }
                  // The grid shows LoanProductsList directly, so the grid's SelectedItem is always
                  // one of the list's own objects.
                  dataGridProducts.ItemsSource = TallaTiaProducts.LoanProductsList;
  
                  isProductsLoadedIntoGrid = true;
                  // With no products the create button is painted orange and BlinkCreateNewProduct
                  // starts the blinking in timer_Tick, which then alternates GreenYellow and
                  // LightGray every tick until a product is created or copied.
                  if(TallaTiaProducts.LoanProductsList.Count < 1) {
                      BlinkCreateNewProduct = true;
                      button_CreateNewProduct.Background = new SolidColorBrush(Colors.Orange); 
                      BlinkOn = true;
                  } // if LoanProducts.Count < 1
                 
              }
              catch (Exception errmsg) {
                  // Errors are logged only; the window opens with whatever lists and binding were
                  // set before the exception.
                  Log.applogg(4, programName, "loadProductsIntoDataGrtidView()", errmsg.Message.ToString());  
              } // catch
          } // loadProductsIntoDataGridView
          
          /// <summary>
          /// Writes the products only when some edit set ProductContentChanged, then closes. If
          /// saveProducts throws, Close is skipped, the error is logged and the window stays open
          /// with the edits still in memory.
          /// </summary>
          private void button_OK_Save_Click(object sender, RoutedEventArgs e) {
              try  {
                  if(TallaTiaProducts.ProductContentChanged == true) {
                      TallaTiaProducts.saveProducts();
                  } // Product Content Changed
                  Close();
              } 
              catch (Exception errmsg ) {
                  Log.applogg(4, programName, "button_OK_Save_Click()", errmsg.Message.ToString());  
              } // catch
          } // button_OK_Save_Click
          
          private void setTextToCodes() { 
          } // setTextToCodes
  
          
          private void fixBeforeSave() { 
          } // fixBeforeSave
          
          /// <summary>
          /// Asks whether to save only when something was changed; with no changes it simply
          /// closes.
          /// </summary>
          private void button_Cancel_Click(object sender, RoutedEventArgs e) {
              try {
                  if(TallaTiaProducts.ProductContentChanged == true) {
                      // Answering No closes without writing, so the edits remain only in the
                      // in-memory product objects.
                      if(System.Windows.Forms.MessageBox.Show("Changes done.  Save before exit? Yes/No", "Delete", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes) {
                          TallaTiaProducts.saveProducts();
                      } // Yes
                  } // Product Content is Changed
                  // The flag stays set, so the main window loads the products file again.
                  Close();
              }
              catch (Exception errmsg ) {
                  // When saving throws, Close is not reached and the window stays open; the error
                  // is only logged.
                  Log.applogg(4, programName, "button_Cancel_Click()", errmsg.Message.ToString());  
              } // catch
          } // button_Cancel_Click

          
          /// <summary>
          /// Copies every value of the selected product into the edit controls and makes it the
          /// product that later edits change. The combo boxes get their stored positions, so they
          /// must already be filled by setLanguageText and loadProductsIntoDataGridView.
          /// </summary>
          private void dataGridProducts_SelectionChanged(object sender, SelectionChangedEventArgs e) {    
              try {
                  object item = (object)dataGridProducts.SelectedItem;
                  // Reading productName throws when SelectedItem is null or not a LoanProduct,
                  // which sends an empty selection, such as the one left after ItemsSource is
                  // reset, straight to the catch before selectedProduct is replaced.
                  string SelectedItemName = (dataGridProducts.SelectedItem as LoanProduct).productName.ToString();   
                  // selectedProduct becomes the grid's item itself, an element of
                  // LoanProductsList, so it is the same object the edit handlers later look up by
                  // productSeqNo.
                  selectedProduct = (LoanProduct)item;
                  
                  //textBox_Arrangement_fee
                  textBox_Arrangement_fee.Text = selectedProduct.productArrangementFee.ToString();
  
                  //textBox_productAmount
                  textBox_productAmount.Text = selectedProduct.productCurrent_Balance.ToString();
  
                  //textBox_productInstalment
                  textBox_productInstalment.Text = selectedProduct.productInstalment_on_loan.ToString();
  
                  // textBox_Number_of_exempt_from_repayment
                  textBox_Number_of_exempt_from_repayment.Text = selectedProduct.productNumber_of_exempt_from_repayment.ToString();
  
                  //textBox_nominal_interest
                  textBox_nominal_interest.Text = selectedProduct.productNominal_interest.ToString();
  
                  //comboBox_ProductStatus
                  comboBox_ProductStatus.SelectedIndex = selectedProduct.productStatusIndex;
                  //checkBox_ShowInSelectList
                  if(selectedProduct.productShowInSelectList.ToUpper() == "YES") { 
                      // The stored text is upper-cased before the compare, so "Yes" written by
                      // checkBox_ShowInSelectList_Click and "YES" from a new product both tick the
                      // box; any other text leaves it unticked.
                      checkBox_ShowInSelectList.IsChecked = true;
                  }
                  else { 
                      checkBox_ShowInSelectList.IsChecked = false;
                  }
                  //productName
                  textBox_ProductName.Text = selectedProduct.productName.ToString();
  
                  //productComments
                  textBox_Comment.Text = selectedProduct.productComments.ToString();
  
                  //comboBox_LoanTypes
                  comboBox_LoanTypesText.SelectedIndex = selectedProduct.productTypeIndex;
                  
                  //comboBox_StartFee_To_Be_added_or_Subtracted
                  comboBox_StartFee_To_Be_added_or_Subtracted.SelectedIndex = selectedProduct.productStartFee_To_Be_added_or_SubtractedIndex;
  
                  //label_InstalmentToBe    
                  label_InstalmentToBe.Content = "";
                  // Only the exact text "0" marks the instalment as one to be calculated, painting
                  // the label YellowGreen with its caption; "0.00" keeps the original look. The
                  // instalment box's own handler also treats an empty text this way.
                  if ( textBox_productInstalment.Text.CompareTo("0") == 0 ){
                      label_InstalmentToBe.Background = Brushes.YellowGreen;       
                      if( TallaTiaParameters.languageFound == true) { 
                          label_InstalmentToBe.Content = TallaTiaParameters.LongTextArray[121].ToString();
                      } 
                      else { 
                          label_InstalmentToBe.Content = "Beregnes";
                      } // not language
  
                  } // Instalment amount is 0
                  else { 
                      // Restores the brush saved in loadProductsIntoDataGridView, clearing the
                      // highlight left by a previous product whose instalment was zero.
                      label_InstalmentToBe.Background =  label_InstalmentToBeBackgroud_Original;       
                  }
  
  
                  //textBox_Instalment_Fee
                  textBox_Instalment_Fee.Text = selectedProduct.productInstalment_Fee.ToString();
  
                  //comboBox_Number_of_days_between_Instalments
                  comboBox_Number_of_days_between_Instalments.SelectedIndex = selectedProduct.productToBePaiedEveryIndex;
  
                  // textBox_Number_of_Instalments_each_year
                  textBox_Number_of_Instalments_each_year.Text = selectedProduct.productNumber_of_Instalments_each_year.ToString();
  
                  //textBox_NumberOfRepaymentYears
                  textBox_NumberOfRepaymentYears.Text = selectedProduct.productRepaymentYears.ToString();
  
                  //textBox_NumberOfRepaymentMonths
                  textBox_NumberOfRepaymentMonths.Text = selectedProduct.productRepaymentMonths.ToString();
  
  
                  //textBox_Number_of_Instalments
                  textBox_Number_of_Instalments.Text = selectedProduct.productNumber_of_Instalments.ToString();
  
                  //comboBox_InterestRateMethode
                  comboBox_InterestRateMethode.SelectedIndex = selectedProduct.productInterestRateMethodIndex;
                  //comboBox_ValidationMethod
                  comboBox_ValidationMethod.SelectedIndex = selectedProduct.productValidationMethodIndex;
  
                  //comboBox_InternalRateOfReturn_to_be_calculated
                  comboBox_InternalRateOfReturn_to_be_calculated.SelectedIndex = int.Parse( selectedProduct.productInternalRateOfReturn_to_be_calculatedIndex.ToString());
  
                  //comboBox_Number_of_capitalization_each_year
                  comboBox_Number_of_capitalization_each_year.SelectedIndex = selectedProduct.productCapitalizeInterestAndFeeAtIndex;
  
                  //comboBox_RoundOff_Daily
                  comboBox_RoundOff_Daily.SelectedIndex = selectedProduct.productRoundOff_DailyIndex;
  
                 //comboBox_RoundOff_at_Capitalization
                  comboBox_RoundOff_at_Capitalization.SelectedIndex = selectedProduct.productRoundOff_at_CapitalizationIndex;
  
  
                 //comboBox_Percent_Last_Instalment
                 comboBox_Percent_Last_Instalment.SelectedIndex = selectedProduct.productPercent_Last_InstalmentIndex;
  
  
                  // Reached only when every field was filled without an exception; any earlier
                  // failure leaves this flag as it was.
                  isProductLoadedIntoRightGrid = true;
              } 
              catch (Exception errmsg) {
                  // A failure part-way leaves the fields before it showing the new product and
                  // those after it showing the previous one.
                  Log.applogg(4, programName, "dataGridProducts_SelectionChanged()", errmsg.Message.ToString());  
              } // catch
          } // dataGridProducts_SelectionChanged
          
          /// <summary>
          /// Pattern shared by the edit handlers below: the value goes into the LoanProductsList
          /// entry whose productSeqNo equals selectedProduct.productSeqNo; if none matches, nothing
          /// is written but the window is still marked as changed. Items.Refresh redraws the grid
          /// so its columns show the new value, and setReadyToSave enables saving.
          /// </summary>
          private void textBox_Arrangement_fee_LostFocus(object sender, RoutedEventArgs e) {
              string tmpValue = "";
              try {
                      tmpValue = textBox_Arrangement_fee.Text.ToString();
                      // An empty box is stored as "0"; any other text is stored exactly as typed,
                      // without a check that it is a number.
                      if(tmpValue == ""){
                          tmpValue = "0";
                      } // Empty
                      int tmpProductPosSeqNo = -1;
                      tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                      // FirstOrDefault returns the first product with that sequence number, so
                      // when two products share a productSeqNo only the first of them is ever
                      // edited.
                      LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                      if (tmpLoanProduct != null) { 
                              tmpLoanProduct.productArrangementFee  = tmpValue.ToString();
                      } // found Product
                      TallaTiaProducts.ProductContentChanged = true;
                      button_OK_Save.Background = new SolidColorBrush(Colors.LawnGreen);
                      textBox_Arrangement_fee.Background = new SolidColorBrush(Colors.White);
                      statBarText.Text = "";
                      dataGridProducts.Items.Refresh();
                      setReadyToSave();
              }
              catch (Exception errmsg ) {
                  // On an exception the message goes to the status bar and the box turns orange
                  // and is emptied; the product keeps its earlier value unless the write above had
                  // already happened.
                  statBarText.Text = errmsg.Message.ToString();
                  textBox_Arrangement_fee.Background = new SolidColorBrush(Colors.Orange);
                  textBox_Arrangement_fee.Text = string.Empty;
                  Log.applogg(4, programName, "textBox_Arrangement_fee_LostFocus()", errmsg.Message.ToString());  
              }
          } // textBox_Arrangement_fee_LostFocus
          
          /// <summary>
          /// Called at the end of every edit handler. It makes button_OK_Save visible and green and
          /// sets TallaTiaProducts.ProductContentChanged, the flag that the OK and Cancel handlers
          /// test before saving; setting it again when it is already true has no further effect.
          /// </summary>
          private void setReadyToSave() {
  
              try {
                  button_OK_Save.Visibility = Visibility.Visible;
                  button_OK_Save.Background = Brushes.GreenYellow;
                  TallaTiaProducts.ProductContentChanged = true;
              }
              catch (Exception errmsg) {
                  Log.applogg(4, programName, "setReadyToSave()", errmsg.Message.ToString());  
              }
          } // setReadyToSave
          
          
          /// <summary>
          /// Stores both the chosen position and the caption shown, so productStatusIndex and
          /// productStatusText stay in step with each other.
          /// </summary>
          private void comboBox_ProductStatus_DropDownClosed(object sender, EventArgs e) {
              string tmpValue = "";
              try  {
                  // For a combo box that is not editable, Text is the caption of the selected
                  // entry, so productStatusText receives the language text currently shown rather
                  // than a fixed code.
                  tmpValue = comboBox_ProductStatus.Text.ToString();
                  
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  int tmpStatusIndex = -1;
                  
                  
                  // SelectedIndex is -1 when no entry is chosen; that value is stored unchanged,
                  // as the other combo handlers also do.
                  tmpStatusIndex = comboBox_ProductStatus.SelectedIndex;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productStatusIndex = tmpStatusIndex;
                      tmpLoanProduct.productStatusText  = tmpValue.ToString();
                  } // found Product
                  
                  dataGridProducts.Items.Refresh();
  
                  TallaTiaProducts.ProductContentChanged = true;
                  comboBox_ProductStatus.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  
                  setReadyToSave(); 
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  comboBox_ProductStatus.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_ProductStatus_DropDownClosed()", errmsg.Message.ToString());  
              } 
          } // comboBox_ProductStatus_DropDownClosed
          
          
          /// <summary>
          /// Writes "Yes" or "No" from the box's state; the selection handler upper-cases this text
          /// before comparing it, so the case used here does not matter there.
          /// </summary>
          private void checkBox_ShowInSelectList_Click(object sender, RoutedEventArgs e) {
              try { 
                  int tmpProductPosSeqNo = -1;
                  string tmpValue = "No";
  
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  if(checkBox_ShowInSelectList.IsChecked == true) {
                      tmpValue = "Yes";
                  } 
                  else  {
                      tmpValue = "No";
                  } // not selected
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productShowInSelectList  = tmpValue.ToString();
                  } // foundproduct
  
                      dataGridProducts.Items.Refresh();
                      TallaTiaProducts.ProductContentChanged = true;
                      statBarText.Background = new SolidColorBrush(Colors.White);
                      checkBox_ShowInSelectList.Background = new SolidColorBrush(Colors.White);
                      statBarText.Text = "";
                      setReadyToSave();
  
              }
              catch (Exception errmsg ) {
                statBarText.Text = errmsg.Message.ToString();
                statBarText.Background = new SolidColorBrush(Colors.Orange);
                Log.applogg(4, programName, "checkBox_ShowInSelectList_Click()", errmsg.Message.ToString());  
              }
          } // checkBox_ShowInSelectList_Click
  
  
          /// <summary>
          /// Unlike the fee and amount boxes, an empty name is not replaced and is stored as an
          /// empty string; Items.Refresh then shows the empty name in the grid row.
          /// </summary>
          private void textBox_ProductName_LostFocus(object sender, RoutedEventArgs e) {
              string tmpValue = "";
              try {
                  tmpValue = textBox_ProductName.Text.ToString();
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productName  = tmpValue.ToString();
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  button_OK_Save.Background = new SolidColorBrush(Colors.LawnGreen);
                              
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  textBox_ProductName.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  setReadyToSave();
              } 
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_ProductName.Background = new SolidColorBrush(Colors.Orange);
                  // The box is emptied on failure, so the name shown no longer matches the
                  // product's stored name until another row is selected.
                  textBox_ProductName.Text = string.Empty;
                  Log.applogg(4, programName, "textBox_ProductName_LostFocus()", errmsg.Message.ToString());  
              } // catch
          } // textBox_ProductName_LostFocus
  
          /// <summary>
          /// The comment is stored exactly as typed, including an empty text; the grid is refreshed
          /// so a comment column, if shown, follows the edit.
          /// </summary>
          private void textBox_Comment_LostFocus(object sender, RoutedEventArgs e) {
              string tmpValue = "";
              try {
                  tmpValue = textBox_Comment.Text.ToString();
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productComments  = tmpValue.ToString();
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  textBox_Comment.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  
                  statBarText.Background = new SolidColorBrush(Colors.White);
              
                  dataGridProducts.Items.Refresh();
                  setReadyToSave();
                  
              } 
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_Comment.Background = new SolidColorBrush(Colors.Orange);
                  textBox_Comment.Text = string.Empty;
                  Log.applogg(4, programName, "textBox_Comment_LostFocus()", errmsg.Message.ToString());  
              } // catch
          } // textBox_Comment_LostFocus
          
  
          /// <summary>
          /// Stores the chosen loan type position and sets the two single-letter codes that go with
          /// it, then marks the window as changed.
          /// </summary>
          private void comboBox_LoanTypesText_DropDownClosed(object sender, EventArgs e) {
              try {
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  int  tmpLoanTypeIndex = -1;
  
  
                  tmpLoanTypeIndex = comboBox_LoanTypesText.SelectedIndex;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productTypeIndex  = tmpLoanTypeIndex;
                      // Index 0 gives "A" and "E", 1 gives "A" and "F", 2 gives "S" and "E", and 3
                      // gives "S" and "F": the first letter follows the pair of positions and the
                      // second alternates. Any other index, such as -1 when nothing is chosen,
                      // leaves both letters as they were while productTypeIndex still takes the
                      // new index.
                      switch(tmpLoanTypeIndex) { 
                          case 0: tmpLoanProduct.productType = "A";
                                  tmpLoanProduct.productPayment_in_arrears_or_Prepay = "E";
                                  break;
                          case 1: tmpLoanProduct.productType = "A";
                                  tmpLoanProduct.productPayment_in_arrears_or_Prepay = "F";
                                  break;
                          case 2: tmpLoanProduct.productType = "S";
                                  tmpLoanProduct.productPayment_in_arrears_or_Prepay = "E";
                                  break;
                          case 3: tmpLoanProduct.productType = "S";
                                  tmpLoanProduct.productPayment_in_arrears_or_Prepay = "F";
                                  break; 
                      } // switch
                  } // found Product
  
                  dataGridProducts.Items.Refresh();
                  TallaTiaProducts.ProductContentChanged = true;
                  comboBox_LoanTypesText.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_LoanTypesText_DropDownClosed()", errmsg.Message.ToString());  
              } 
          } // comboBox_LoanTypesText_DropDownClosed
          
          
          /// <summary>
          /// Only the position is stored; with the two entries filled earlier it is 0 or 1, or -1
          /// when nothing is chosen.
          /// </summary>
          private void comboBox_StartFee_To_Be_added_or_Subtracted_DropDownClosed(object sender, EventArgs e) {
              try {
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  int  tmpStartFee_To_Be_added_or_SubtractedIndex = -1;
                  tmpStartFee_To_Be_added_or_SubtractedIndex = comboBox_StartFee_To_Be_added_or_Subtracted.SelectedIndex;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productStartFee_To_Be_added_or_SubtractedIndex  = tmpStartFee_To_Be_added_or_SubtractedIndex;
                  } // foundProduct
  
                      
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  
                  setReadyToSave(); 
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_StartFee_To_Be_added_or_Subtracted_DropDownClosed()", errmsg.Message.ToString());  
              } 
          } // comboBox_StartFee_To_Be_added_or_Subtracted_DropDownClosed
  
          
          /// <summary>
          /// Adds a product with default values, numbered one above
          /// TallaTiaProducts.Number_Of_Products, then rebinds the grid and selects a row. Deleting
          /// a product does not lower Number_Of_Products, so each new product still gets a number
          /// above all earlier ones.
          /// </summary>
          private void button_CreateNewProduct_Click(object sender, RoutedEventArgs e) {
              string tmpNewName = "";
              int tmpNumberOfProducts = 0;
              try { 
                  // Example: with Number_Of_Products at 7 the new product gets productSeqNo 8 and
                  // productNumber "8", and the counter becomes 8.
                  tmpNumberOfProducts= TallaTiaProducts.Number_Of_Products + 1;
                  objectInstanceLoad = false;
                  productLoadedIntoWindow = false; 
                  CurrentProductNumber = tmpNumberOfProducts;
                  TallaTiaProducts.Number_Of_Products = tmpNumberOfProducts;
   
                  // These set the boxes' text before the new row is selected; the selection that
                  // follows sets SelectedIndex again from the product's stored positions.
                  comboBox_RoundOff_Daily.Text= "0";        //productRoundOff_DailyIndex 
                  comboBox_RoundOff_at_Capitalization.Text = "1"; //productRoundOff_at_CapitalizationIndex
                  comboBox_Percent_Last_Instalment.Text = "10";   //productPercent_Last_InstalmentIndex
                  comboBox_RoundOff_Daily.Text= "0";        //productRoundOff_DailyIndex 
                  comboBox_RoundOff_at_Capitalization.Text = "1"; //productRoundOff_at_CapitalizationIndex
                  comboBox_Percent_Last_Instalment.Text = "10";   //productPercent_Last_InstalmentIndex
                  textBox_ProductName.SelectAll();

                 // The caption is followed by the current date and time, so products created one
                 // after another get different names.
                 if( TallaTiaParameters.languageFound == true) {
                      tmpNewName = TallaTiaParameters.DescriptionTextArray[152].ToString() + " " + DateTime.Now.ToString();
                 } // language
                  else  { 
                      tmpNewName = " Nytt produkt,    " + DateTime.Now.ToString();
                  } // not language
                      
                  // Several defaults are positions into the lists filled in
                  // loadProductsIntoDataGridView: productStatusIndex 2 is the third status,
                  // productPercent_Last_InstalmentIndex 2 shows "10" and
                  // productRoundOff_DailyIndex 1 shows "1". The 12 instalments and 12
                  // capitalizations a year match the 30-day interval at productToBePaiedEveryIndex
                  // 0.
                  TallaTiaProducts.LoanProductsList.Add(new LoanProduct() {
                                  productSeqNo = tmpNumberOfProducts,                  
                                  productName = tmpNewName.ToString(),   
                                  productNumber = tmpNumberOfProducts.ToString(),
  
                                  productStatusIndex = 2,   
                                  productComments = tmpNewName.ToString(), 
  
                                  productType="A", 
                                  productPayment_in_arrears_or_Prepay = "E",   
                                  productStartFee_To_Be_added_or_SubtractedIndex = 0,  
                                 
                                  productAdministration_Fee_Type = "0", 
                                  productInterestRateMethodIndex = 1,  
                                  productValidationMethodIndex = 1, 
                                  productStatus_if_loan_is_running = "0", 
                                  productRowType = "0", 
                                  productInternalRateOfReturn_to_be_calculatedIndex = 1,  
                                  productInterest_and_Fee_code = "1",     
                                  productStart_Calculation_in_Element = "2",      
                                 
                                  productNumber_of_repayments = "0",   
                                  productNumber_of_Instalments = 0,    
                                  productNumber_of_days_between_Instalments = 30, 
                                  productNumber_of_exempt_from_repayment  = 0,
  
                                  productNumber_of_Instalments_each_year = 12,  
  
                                  productNumber_of_capitalizations_each_year = 12, 
                                  productCapitalization_At_Due_Date = "Y", 
  
                                  productNominal_interest = "1", 
                                  productBalance_according_plan = "123456", 
                                  productCurrent_Balance = "123456", 
                                  productInstalment_on_loan = "0", 
                                  productArrangementFee = "555",
                                  productPeriodic_Administration_Fee  = " ",
                                  productInstalment_Fee = "11",     
                                  productRoundOff_DailyIndex = 1,                
                                  productRoundOff_at_CapitalizationIndex = 1,    
                                  productPercent_Last_InstalmentIndex = 2, 
  
                                  productFuture_change_obsDate = " ", 
                                  productFuture_change_number_of_instalment_changes = " ", 
                                  productFuture_change_instalment_change_interval = " ", 
                                  productFuture_change_instalment_change_percent = " ", 
                                  productFuture_change_instalment_change_amount = " ", 
                                  productFuture_change_new_interest_rate_from_date = " ", 
                                  productFuture_change_new_interest_rate = " ", 
                                  productFuture_change_new_instalment = " ", 
                                 
                                  productRepaymentYears = "5",    
                                  productRepaymentMonths = "0",    
                                  productToBePaiedEveryIndex = 0, 
  
                                  productNew_nominal_interest_rate_for_existing_loan = " ", 
                                  productDate_for_new_interest_rate_on_existing_loan = " ", 
                                  productRecalculated_instalment_on_existing_loan = "",
                                  productShowInSelectList = "YES"});
                  
                  // Setting ItemsSource to null and back makes the grid read the list again, so
                  // the new row appears; it also clears the selection, which raises
                  // SelectionChanged with no item.
                  dataGridProducts.ItemsSource = null;
                  
                  dataGridProducts.ItemsSource = TallaTiaProducts.LoanProductsList;
                  
                  
                  
                  // The target row is the item count minus 2: with 6 rows counted, index 4 is
                  // selected.
                  int numberOfRowsInGrig = dataGridProducts.Items.Count;
                  numberOfRowsInGrig -= 2;
                  productLoadedIntoWindow = false;
  
                  // The three term boxes are cleared before the selection below, which refills
                  // them from the product it selects.
                  textBox_Number_of_Instalments.Text = "";
                  textBox_NumberOfRepaymentYears.Text = "";
                  textBox_NumberOfRepaymentMonths.Text = "";
                  
                  // Setting SelectedIndex raises dataGridProducts_SelectionChanged, which loads
                  // that row into the fields and into selectedProduct; Focus then moves keyboard
                  // focus to the grid.
                  dataGridProducts.SelectedIndex = numberOfRowsInGrig;
                  dataGridProducts.Focus();
                  
                  // The first column is hidden again after the rebinding above, as Window_Loaded
                  // does when the window opens.
                  dataGridProducts.Columns[0].Visibility = Visibility.Hidden;
  
                  // Stops the blinking: with BlinkCreateNewProduct false, timer_Tick no longer
                  // changes the button, so it keeps this LightGray.
                  button_CreateNewProduct.Background = Brushes.LightGray;
                  BlinkCreateNewProduct = false;
                  setReadyToSave();
  
              }
              catch (Exception errmsg ) {
                  Log.applogg(4, programName, "button_CreateNewProduct_Click()", errmsg.Message.ToString());  
              } // catch
          } // private void button_CreateNewProduct_Click
          
          /// <summary>
          /// Points TallaTiaParameters.currentParameters.ProductFile at a fixed file name in the
          /// application directory, lets TallaTiaProducts create that file, and shows the result
          /// here.
          /// </summary>
          private void button_CreateNewProductFile_Click(object sender, RoutedEventArgs e) {
              try {
                  // The directory and file name are joined as plain text, so ApplicationDirectory
                  // must already end with a path separator for the path to land inside that
                  // directory.
                  string createNewFilewithName = TallaTiaParameters.ApplicationDirectory + "TallaTiaProducts_NEW" + ".xml".ToString();
                  TallaTiaParameters.currentParameters.ProductFile = createNewFilewithName.ToString();
                  TallaTiaParameters.currentParameters.ProductFile.ToString();
                  // The new path is in place before this call, so TallaTiaProducts sees the new
                  // ProductFile when it creates the file.
                  TallaTiaProducts.createNewProductFile();
                  // The window shows the new file and its product, and the main window reloads
                  // the products when this window closes.
                  dataGridProducts.ItemsSource = TallaTiaProducts.LoanProductsList;
                  // Shows the new path in the same box that loadProductsIntoDataGridView filled
                  // with the old one.
                  textBox_ProductsFile.Text = TallaTiaParameters.currentParameters.ProductFile.ToString();
                  setReadyToSave();
              }
              catch (Exception errmsg) {
                    Log.applogg(4, programName, "button_CreateNewProductFile_Click()", errmsg.Message.ToString());  
              } // catch
          } // button_CreateNewProductFile_Click
          
          /// <summary>
          /// Removes the selected product from LoanProductsList only; AllLoanProductsList and
          /// Number_Of_Products are left as they are.
          /// </summary>
          private void button_DeleteProduct_Click(object sender, RoutedEventArgs e) {
              try {
                  int tmpInternalRateOfReturn_to_be_calculatedIndex = comboBox_InternalRateOfReturn_to_be_calculated.SelectedIndex;
  
                  int selectedProductNumber = -1;
                  selectedProductNumber =  selectedProduct.productSeqNo;
                  
                  // The match uses productSeqNo, so if several products share one, only the first
                  // is removed.
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == selectedProductNumber);
                  if (tmpLoanProduct != null) { 
                      // selectedProduct still refers to the removed product, so edits made before
                      // another row is chosen find no match and change nothing, though they still
                      // mark the products as changed.
                      TallaTiaProducts.LoanProductsList.Remove(tmpLoanProduct);
                  } // remove
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();
              }
              catch (Exception errmsg ) {
                  Log.applogg(4, programName, "button_DeleteProduct_Click()", errmsg.Message.ToString());  
              } // catch
          } // button_DeleteProduct_Click
          
          /// <summary>
          /// Runs once the window is shown: it clears any selection, focuses the grid, selects the
          /// first row when there is more than one, hides the first column and starts TheTimer.
          /// </summary>
          private void Window_Loaded(object sender, RoutedEventArgs e) {
              try {
                  dataGridProducts.SelectedItems.Clear();
                  dataGridProducts.Focus();
                  // The first row is selected only when more than one item is counted; with a
                  // single item nothing is selected and the fields stay empty until a row is
                  // clicked.
                  if(dataGridProducts.Items.Count > 1 ) { 
                  dataGridProducts.SelectedIndex = 0; 
                  } // Number Of Products is > 1
                 // Hides the grid's first column; the create and copy handlers hide it again after
                 // they rebind the grid.
                 dataGridProducts.Columns[0].Visibility = Visibility.Hidden;
  
  
  
                  // Like the timer from setTimer, this one calls timer_Tick every 500 ms, and it
                  // stays reachable through TheTimer.
                  TheTimer = new DispatcherTimer();
                  TheTimer.Tick += new EventHandler(timer_Tick);
                  TheTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                  TheTimer.Start();
              }
              catch (Exception errmsg ) {
                  Log.applogg(4, programName, "Window_Loaded()", errmsg.Message.ToString());  
              } // catch
          } // Window_Loaded
          
  
  
          /// <summary>
          /// Stores the chosen position of the rate-of-return list in
          /// productInternalRateOfReturn_to_be_calculatedIndex; -1 is stored as is when nothing is
          /// chosen.
          /// </summary>
          private void comboBox_InternalRateOfReturn_to_be_calculated_DropDownClosed(object sender, EventArgs e) {
              try {
                  int tmpInternalRateOfReturn_to_be_calculatedIndex = comboBox_InternalRateOfReturn_to_be_calculated.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productInternalRateOfReturn_to_be_calculatedIndex  = tmpInternalRateOfReturn_to_be_calculatedIndex;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_InternalRateOfReturn_to_be_calculated_DropDownClosed()", errmsg.Message.ToString());  
              } 
          }//  comboBox_InternalRateOfReturn_to_be_calculated_DropDownClosed
  
          
  
          /// <summary>
          /// An empty box becomes "0"; anything else, numeric or not, is stored as typed in
          /// productInstalment_Fee.
          /// </summary>
          private void textBox_Instalment_Fee_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  
                  string tmpValue = textBox_Instalment_Fee.Text.ToString();
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // nothing in field set to 0
  
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productInstalment_Fee  = tmpValue.ToString();
                      
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  textBox_Instalment_Fee.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();       
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_Instalment_Fee.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "textBox_Instalment_Fee_LostFocus()", errmsg.Message.ToString());  
              }     
          }// textBox_Instalment_Fee_LostFocus
  
          /// <summary>
          /// Writes one amount into both productCurrent_Balance and productBalance_according_plan,
          /// so the two balances stay equal after an edit here.
          /// </summary>
          private void textBox_productAmount_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  string tmpValue = textBox_productAmount.Text.ToString();
                  int tmpProductPosSeqNo = -1;
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // 0
  
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productCurrent_Balance  = tmpValue.ToString();   
                      tmpLoanProduct.productBalance_according_plan  = tmpValue.ToString();   
                  } // found Product
                  
                  dataGridProducts.Items.Refresh();
                  
                  textBox_productAmount.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();    
              }
              
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_productAmount.Background = new SolidColorBrush(Colors.Orange);
                  // Logs with level 2 like the other text-box handlers below, while the combo box
                  // handlers use 4.
                  Log.applogg(2, programName, "textBox_productAmount_LostFocus()", errmsg.Message.ToString());  
              }    
          }
          
          /// <summary>
          /// Stores the instalment text, empty becoming "0", and updates the highlight on
          /// label_InstalmentToBe in the same way dataGridProducts_SelectionChanged does.
          /// </summary>
          private void textBox_productInstalment_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  string tmpValue = textBox_productInstalment.Text.ToString();
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // Nothing set to 0
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productInstalment_on_loan  = tmpValue.ToString();
                       
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  
                  textBox_productInstalment.Background = new SolidColorBrush(Colors.White);
                  label_InstalmentToBe.Content = "";
                  // The test reads the box itself, not the stored value, so it also matches an
                  // empty box, which was stored as "0" above; "0.00" does not match.
                  if ( textBox_productInstalment.Text.CompareTo("0") == 0 || textBox_productInstalment.Text.CompareTo("") == 0){
                      label_InstalmentToBe.Background = Brushes.YellowGreen;       
                      if( TallaTiaParameters.languageFound == true) { 
                          label_InstalmentToBe.Content = TallaTiaParameters.LongTextArray[121].ToString();
                      } 
                      else { 
                          label_InstalmentToBe.Content = "Beregnes";
                      } // not language
  
                  } // Instalment amount is 0
                  else { 
                      label_InstalmentToBe.Background = label_InstalmentToBeBackgroud_Original;       
                  }
  
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();   
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_productInstalment.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(2, programName, "textBox_productInstalment_LostFocus()", errmsg.Message.ToString());  
              }   
          }//  textBox_productInstalment_LostFocus
       
  
  
          /// <summary>
          /// The rate is stored as text, exactly as typed, in productNominal_interest; an empty box
          /// becomes "0", so a rate such as "3.5" is kept unchanged.
          /// </summary>
          private void textBox_nominal_interest_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  string tmpValue = textBox_nominal_interest.Text.ToString();
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // nothing in field set to 0
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productNominal_interest  = tmpValue.ToString();
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  
                  textBox_nominal_interest.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();
               
              }
              
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_nominal_interest.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(2, programName, "textBox_nominal_interest_LostFocus()", errmsg.Message.ToString());  
              } // catch
          }
  
  
          /// <summary>
          /// Turns the chosen interval into days, sets the instalments per year and recalculates
          /// the instalment count from the product's stored years and months.
          /// </summary>
          private void comboBox_Number_of_days_between_Instalments_DropDownClosed(object sender, EventArgs e) {
              try {
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  int tmpComboBox_Number_of_days_between_InstalmentsIndex = -1;
                  tmpComboBox_Number_of_days_between_InstalmentsIndex = comboBox_Number_of_days_between_Instalments.SelectedIndex;
                  int tmpNumber_of_days_between_Instalments = 0;
                  // An index outside 0 to 3, such as -1 when nothing is chosen, leaves the day
                  // count at 0, so the division below throws; the catch then shows the message and
                  // the product is not changed.
                  switch ( tmpComboBox_Number_of_days_between_InstalmentsIndex) {
                      case 0: tmpNumber_of_days_between_Instalments = 30;
                              break;
                      case 1: tmpNumber_of_days_between_Instalments = 90;
                              break;
                      case 2: tmpNumber_of_days_between_Instalments = 180;
                              break;
                      case 3: tmpNumber_of_days_between_Instalments = 360;
                              break;
                  } // switch
                  // 30, 90, 180 and 360 days give 12, 4, 2 and 1 instalments a year.
                  int tmpnumber_of_Installments_each_year = 360/tmpNumber_of_days_between_Instalments;
                  textBox_Number_of_Instalments_each_year.Text = tmpnumber_of_Installments_each_year.ToString();
                  
                  int tmpNumberOfRepaymentYearsInt = -1;
                  int remainder = -1;
                  
                  
                  
                  // When no product matches, the two term values keep their -1 and the year and
                  // month boxes below show -1.
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  if (tmpLoanProduct != null) { 
                      // The loan term in years and months is kept. Text that does not parse
                      // counts as 0.
                      int.TryParse(tmpLoanProduct.productRepaymentYears, out tmpNumberOfRepaymentYearsInt);
                      int.TryParse(tmpLoanProduct.productRepaymentMonths, out remainder);
                      // The instalment count is recalculated for the new interval, the same way
                      // as in the years and months handlers.
                      tmpLoanProduct.productNumber_of_Instalments = (tmpNumberOfRepaymentYearsInt*tmpnumber_of_Installments_each_year) + (remainder*30/tmpNumber_of_days_between_Instalments);
                      textBox_Number_of_Instalments.Text = tmpLoanProduct.productNumber_of_Instalments.ToString();
                      
                      
                      tmpLoanProduct.productToBePaiedEveryIndex  =  tmpComboBox_Number_of_days_between_InstalmentsIndex;
                      tmpLoanProduct.productNumber_of_Instalments_each_year = tmpnumber_of_Installments_each_year;
                      
                      // The parsed numbers are written back, so text that failed to parse is now
                      // stored as "0".
                      tmpLoanProduct.productRepaymentYears = tmpNumberOfRepaymentYearsInt.ToString(); 
                      tmpLoanProduct.productRepaymentMonths = remainder.ToString();  
                      
                  } // found Product
                  // Shows the term as stored, so a value that failed to parse appears as 0 here.
                  textBox_NumberOfRepaymentYears.Text = tmpNumberOfRepaymentYearsInt.ToString();  
                  textBox_NumberOfRepaymentMonths.Text = remainder.ToString();  
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();    
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_Number_of_days_between_Instalments_DropDownClosed()", errmsg.Message.ToString());  
              } 
          }// comboBox_Number_of_days_between_Instalments_DropDownClosed
  
          
          /// <summary>
          /// Recalculates the instalment count from the years box, the months box and the product's
          /// instalments per year, and stores the result.
          /// </summary>
          private void textBox_NumberOfRepaymentYears_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  int selectedNumberOfRepaymentMonths = 0;
                  int selectedNumberOfRepaymentYears = 0;
                  int tmpNumber_of_Instalments = 0;        
                  string tmpValue = textBox_NumberOfRepaymentYears.Text.ToString();
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // nothing in field set to 0
                  
                  // The years text is written before any parsing, so even when int.Parse below
                  // throws, text such as "5x" is already stored in the product; selectedProduct is
                  // the list entry itself.
                  selectedProduct.productRepaymentYears = tmpValue.ToString();
                  
                  if(tmpValue == "" ){
                          selectedNumberOfRepaymentYears = 0;
                  }
                  else {
                      // Spaces are removed before parsing, so "1 0" is read as 10; text that still
                      // is not a whole number throws FormatException.
                      tmpValue = tmpValue.Replace(" ", "");
                      selectedNumberOfRepaymentYears = int.Parse(tmpValue);
                  } // else
                  // The months are read from their box, not from the product; "" or a single space
                  // counts as 0.
                  tmpValue = textBox_NumberOfRepaymentMonths.Text.ToString();
                  if(tmpValue == ""  || tmpValue == " " ){
                      selectedNumberOfRepaymentMonths = 0;
                  }
                  else {
                      tmpValue = tmpValue.Replace(" ", "");
                      selectedNumberOfRepaymentMonths = int.Parse(tmpValue);
                  } // else
                          
                  
                  
  
                  double tmpNumberOfRepaymentMonths = -1;
                  int tmpNumberOfRepaymentMonthsInt = -1;
                  
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      // All operands are integers, so the division truncates before the result is
                      // stored in the double. Example: 6 months at 12 instalments a year is
                      // 6*30/(360/12) = 6; at 4 a year it is 180/90 = 2. An instalments-per-year
                      // of 0, or above 360, makes the divisor 0 and throws.
                      tmpNumberOfRepaymentMonths = selectedNumberOfRepaymentMonths*30/(360/tmpLoanProduct.productNumber_of_Instalments_each_year);
                      // The value is always a whole number, so its text has no decimal part and
                      // parses back to the same int.
                      tmpNumberOfRepaymentMonthsInt = int.Parse(tmpNumberOfRepaymentMonths.ToString());
                      
                      // Example: 5 years and 6 months at 12 a year give 5*12 + 6 = 66 instalments.
                      tmpNumber_of_Instalments = (selectedNumberOfRepaymentYears*tmpLoanProduct.productNumber_of_Instalments_each_year) + tmpNumberOfRepaymentMonthsInt;
                      
                      tmpLoanProduct.productNumber_of_Instalments =  tmpNumber_of_Instalments;
                      
                  } // found Product
                  textBox_Number_of_Instalments.Text = tmpNumber_of_Instalments.ToString();  
                  dataGridProducts.Items.Refresh();
                  textBox_NumberOfRepaymentYears.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();   
              }
              
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_NumberOfRepaymentYears.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(2, programName, "textBox_NumberOfRepaymentYears_LostFocus()", errmsg.Message.ToString());  
              } 
          }// textBox_NumberOfRepaymentYears_LostFocus
  
  
          /// <summary>
          /// Same calculation as the years handler, but it stores the months text instead of the
          /// years text.
          /// </summary>
          private void textBox_NumberOfRepaymentMonths_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  int selectedNumberOfRepaymentMonths = 0;
                  int selectedNumberOfRepaymentYears = 0;
                  int tmpNumber_of_Instalments = 0;        
                  // The years are read from the box here; a box holding only spaces passes the
                  // empty check, becomes "" after the Replace and makes int.Parse throw, which
                  // marks the months box orange.
                  string tmpValue = textBox_NumberOfRepaymentYears.Text.ToString();
                  if(tmpValue == ""){
                      selectedNumberOfRepaymentYears = 0;
                  }
                  else {
                      tmpValue = tmpValue.Replace(" ", "");
                      selectedNumberOfRepaymentYears = int.Parse(tmpValue);
                  } // else
  
                  tmpValue = textBox_NumberOfRepaymentMonths.Text.ToString();
                  if(tmpValue == "" || tmpValue == " "  ){
                      selectedNumberOfRepaymentMonths = 0;
                  }
                  else {
                      // The spaces are removed before the text is stored below, so "1 2" is stored
                      // as "12"; "" and a single space are stored as they are.
                      tmpValue = tmpValue.Replace(" ", "");
                              selectedNumberOfRepaymentMonths = int.Parse(tmpValue);
                  } // else
  
                  double tmpNumberOfRepaymentMonths = -1;
                  int tmpNumberOfRepaymentMonthsInt = -1;
                  
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productRepaymentMonths = tmpValue.ToString();
                      // Example: 8 months at 2 instalments a year give 8*30/(360/2) = 240/180 = 1,
                      // so 3 years and 8 months count as 3*2 + 1 = 7 instalments.
                      tmpNumberOfRepaymentMonths = selectedNumberOfRepaymentMonths*30/(360/tmpLoanProduct.productNumber_of_Instalments_each_year);
                      tmpNumberOfRepaymentMonthsInt = int.Parse(tmpNumberOfRepaymentMonths.ToString());
                      
                      tmpNumber_of_Instalments = (selectedNumberOfRepaymentYears*tmpLoanProduct.productNumber_of_Instalments_each_year) + tmpNumberOfRepaymentMonthsInt;
                      tmpLoanProduct.productNumber_of_Instalments =  tmpNumber_of_Instalments;
                      
                  } // found Product
                  textBox_Number_of_Instalments.Text = tmpNumber_of_Instalments.ToString();  
                  dataGridProducts.Items.Refresh();
                  textBox_NumberOfRepaymentMonths.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_NumberOfRepaymentMonths.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(2, programName, "textBox_NumberOfRepaymentMonths_LostFocus()", errmsg.Message.ToString());  
              } 
          }//  textBox_NumberOfRepaymentMonths_LostFocus
  
  
          /// <summary>
          /// Stores a whole number of instalments exempt from repayment; an empty box becomes 0.
          /// </summary>
          private void textBox_Number_of_exempt_from_repayment_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  string tmpValue = textBox_Number_of_exempt_from_repayment.Text.ToString();
                  if(tmpValue.Length < 1) {
                      tmpValue = "0";
                  } // nothing in field set to 0
                  int tmpnumberOfExemptfromInstalments = 0;
                  // int.Parse accepts "3" but throws on "3.5" or letters, and the catch then
                  // leaves the product's earlier count in place.
                  tmpnumberOfExemptfromInstalments = int.Parse(tmpValue.ToString());
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productNumber_of_exempt_from_repayment  = tmpnumberOfExemptfromInstalments;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                              
                  textBox_Number_of_exempt_from_repayment.Background = new SolidColorBrush(Colors.White);
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();   
              }
              
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  textBox_Number_of_exempt_from_repayment.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(2, programName, "textBox_Number_of_exempt_from_repayment_LostFocus()", errmsg.Message.ToString());  
              } 
          } // textBox_Number_of_exempt_from_repayment_LostFocus
  
          
          /// <summary>
          /// Turns the chosen position into the number of capitalizations a year and a due-date
          /// flag, and stores both with the position.
          /// </summary>
          private void comboBox_Number_of_capitalization_each_year_DropDownClosed(object sender, EventArgs e) {
              try {
                  int capitalizationIndex = comboBox_Number_of_capitalization_each_year.SelectedIndex;
                  int tmpExactPeriods = -1;
                  string tmpCapitalizationAtDueDate = "N";
                  // Positions 0 and 1 both give 12 a year and differ only in the flag: position 0
                  // sets "Y" and every other position keeps "N". Any position outside 0 to 4
                  // stores -1 capitalizations.
                  switch(capitalizationIndex ) {
                      case 0 : tmpExactPeriods = 12;
                               tmpCapitalizationAtDueDate = "Y";
                               break;
                      case 1 : tmpExactPeriods = 12;
                               break;   
                      case 2 : tmpExactPeriods = 4;
                               break;   
                      case 3 : tmpExactPeriods = 2;
                               break;   
                      case 4 : tmpExactPeriods = 1;
                               break;   
                  } // switch
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      // The position, the count and the flag are stored together, so
                      // productCapitalizeInterestAndFeeAtIndex and
                      // productNumber_of_capitalizations_each_year stay consistent.
                      tmpLoanProduct.productNumber_of_capitalizations_each_year  = tmpExactPeriods;
                      tmpLoanProduct.productCapitalizeInterestAndFeeAtIndex  = capitalizationIndex;
                      tmpLoanProduct.productCapitalization_At_Due_Date  = tmpCapitalizationAtDueDate.ToString();
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();   
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_Number_of_capitalization_each_year_DropDownClosed()", errmsg.Message.ToString());  
              } 
          }// comboBox_Number_of_capitalization_each_year_DropDownClosed
  
          
          /// <summary>
          /// The timer lives only in this local variable; while it runs it calls timer_Tick every
          /// 500 ms.
          /// </summary>
          private void setTimer() {
              DispatcherTimer timer = new DispatcherTimer();
              timer.Tick += new EventHandler(timer_Tick);
              timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
              timer.Start();
          }
  
          
          /// <summary>
          /// Does nothing while BlinkCreateNewProduct is false; otherwise it alternates the create
          /// button between GreenYellow and LightGray, keeping black text.
          /// </summary>
          private void timer_Tick(object sender, EventArgs e) {
  
              if(BlinkCreateNewProduct == true) {
                  if (BlinkOn== true) {
                      button_CreateNewProduct.Foreground = Brushes.Black;
                      button_CreateNewProduct.Background = (Brushes.GreenYellow); 
                  } 
                  else {
                      button_CreateNewProduct.Foreground = Brushes.Black;
                      button_CreateNewProduct.Background = (Brushes.LightGray); 
                  }
                  // Flipping after painting makes each tick show the other color.
                  BlinkOn = !BlinkOn; 
              }
            
          }
  
  
          /// <summary>
          /// Reacts to LostFocus rather than a closed drop-down, so a change is stored only when
          /// focus leaves the box, and a focus change without a change stores the same position
          /// again.
          /// </summary>
          private void comboBox_InterestRateMethode_LostFocus(object sender, RoutedEventArgs e) {
              
              try {
                  int tmpInterestRateMethodIndex = comboBox_InterestRateMethode.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
  
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productInterestRateMethodIndex  = tmpInterestRateMethodIndex;
                  } // found Product
  
                 
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_InterestRateMethode_LostFocus()", errmsg.Message.ToString());  
              } 
          } // comboBox_InterestRateMethode_LostFocus
          
          /// <summary>
          /// Stores the chosen validation position when the box loses focus; -1 is stored when
          /// nothing is chosen.
          /// </summary>
          private void comboBox_ValidationMethod_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  int tmpValidationMethodIndex = comboBox_ValidationMethod.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productValidationMethodIndex  = tmpValidationMethodIndex;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_ValidationMethod_LostFocus()", errmsg.Message.ToString());  
              } 
          } //  comboBox_ValidationMethod_LostFocus
          
  
          /// <summary>
          /// Stores the position, not the number: choosing "50" stores 4.
          /// </summary>
          private void comboBox_RoundOff_Daily_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  int tmpRoundOffDailyIndex = comboBox_RoundOff_Daily.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productRoundOff_DailyIndex  = tmpRoundOffDailyIndex;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave(); 
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_RoundOff_Daily_LostFocus()", errmsg.Message.ToString());  
              } 
          }// comboBox_RoundOff_Daily_LostFocus
          
          /// <summary>
          /// Stores the position in productRoundOff_at_CapitalizationIndex; choosing "100" stores
          /// 5.
          /// </summary>
          private void comboBox_RoundOff_at_Capitalization_LostFocus(object sender, RoutedEventArgs e) {
              try {
                  int tmpRoundOffCapitalizationIndex = comboBox_RoundOff_at_Capitalization.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productRoundOff_at_CapitalizationIndex  = tmpRoundOffCapitalizationIndex;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_RoundOff_at_Capitalization_LostFocus()", errmsg.Message.ToString());  
              } 
          }// comboBox_RoundOff_at_Capitalization_LostFocus
  
          
          /// <summary>
          /// Reads comma-space separated Key=Value pairs from
          /// TallaTiaParameters.currentParameters.Font; a Name pair sets FontFamily and a Size pair
          /// sets FontSize, e.g. "Size=12" gives a font size of 12.
          /// </summary>
          public void setApplicationFont() {
              // The split runs before the try, so an exception here, such as one from a null Font
              // text, is not caught in this method.
              string[] lines =  TallaTiaParameters.currentParameters.Font.Split(new string[] { ", "}, StringSplitOptions.None );
              try { 
                  foreach ( string line in lines) {
                      // A part without "=" gives a one-element array; the key check only passes
                      // for "Name" or "Size", and reading the missing value then throws into the
                      // catch.
                      string[] editLine = line.Split(new string[] { "=" }, StringSplitOptions.None );
                      if(editLine[0].ToString() == "Name") { 
                          FontFamilyConverter convertFont = new FontFamilyConverter();
                          // FontFamilyConverter turns the name text into a FontFamily for the
                          // window, which its controls pick up unless they set their own font.
                          FontFamily = (FontFamily)convertFont.ConvertFromString(editLine[1].ToString());  
                      } // Name
                      if(editLine[0].ToString() == "Size") { 
                          // double.Parse uses the current culture, so the decimal separator in a
                          // size such as "10.5" must match that culture.
                          FontSize = double.Parse(editLine[1].ToString());  
                      } // Size
                  } // loop
              }
              catch (Exception errmsg ) {
                  Log.applogg(4, programName, "setApplicationFont();()", errmsg.Message.ToString());  
              } 
          } // public void setApplicationFont()
  
          /// <summary>
          /// Stores the chosen position in productPercent_Last_InstalmentIndex; choosing "20"
          /// stores 4.
          /// </summary>
          private void comboBox_Percent_Last_Instalment_LostFocus(object sender, RoutedEventArgs e) {
              try { 
                  int tmpPercentLastInstalmentIndex = comboBox_Percent_Last_Instalment.SelectedIndex;
                  int tmpProductPosSeqNo = -1;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  if (tmpLoanProduct != null) { 
                      tmpLoanProduct.productPercent_Last_InstalmentIndex  = tmpPercentLastInstalmentIndex;
                  } // found Product
                  dataGridProducts.Items.Refresh();
                  statBarText.Text = "";
                  statBarText.Background = new SolidColorBrush(Colors.White);
                  setReadyToSave();  
              }
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "comboBox_Percent_Last_Instalment_LostFocus()", errmsg.Message.ToString());  
              } 
          }//  comboBox_Percent_Last_Instalment_LostFocus
          
  
  
          /// <summary>
          /// Empty; the interest method is stored by comboBox_InterestRateMethode_LostFocus
          /// instead.
          /// </summary>
          private void comboBox_InterestRateMethode_SelectionChanged(object sender, SelectionChangedEventArgs e) {
          }
          
          /// <summary>
          /// Copies every public property and public field of source into target by reflection.
          /// Values are assigned as they are, so members of reference type end up shared between
          /// the two objects.
          /// </summary>
          private void CopyAll<T>(T source, T target)  { 
              try { 
                  Type type = typeof(T); 
                  foreach (var sourceProperty in type.GetProperties()) { 
                      // A property without a setter, or a null source, makes this throw; the catch
                      // reports it and the members not yet copied keep target's defaults.
                      type.GetProperty(sourceProperty.Name).SetValue(target, sourceProperty.GetValue(source, null), null);  
                  } 
                  // Fields are copied after all properties, so a field that backs a property ends
                  // up with the source's field value.
                  foreach (var sourceField in type.GetFields()) { 
                      type.GetField(sourceField.Name).SetValue(target, sourceField.GetValue(source) ); 
                  } 
              }
              catch (Exception errmsg ) {
                  // Errors are shown in the status bar and logged here, so the caller continues
                  // without knowing the copy failed.
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "CopyAll()", errmsg.Message.ToString());  
              } 
          } //  CopyAll( T source, T target)
  
          /// <summary>
          /// Duplicates the selected product under a new number and a "Copy of" name, adds it to
          /// LoanProductsList and rebinds the grid in the same way as
          /// button_CreateNewProduct_Click.
          /// </summary>
          private void button_CopyPasteProduct_Click(object sender, RoutedEventArgs e) {
              try { 
                  int capitalizationIndex = comboBox_Percent_Last_Instalment.SelectedIndex;
                  
                  int tmpProductPosSeqNo = -1;
                  int tmpNumberOfProducts = 0;
                  tmpProductPosSeqNo =  selectedProduct.productSeqNo;
                  LoanProduct tmpLoanProduct = TallaTiaProducts.LoanProductsList.FirstOrDefault(x => x.productSeqNo == tmpProductPosSeqNo );
                  
                  LoanProduct target = new LoanProduct();
                  // The copy runs before the null check below, so when no product matches,
                  // CopyAll's own catch reports the failure and the if below skips the add.
                  CopyAll<LoanProduct>(tmpLoanProduct,target);
  
                  if (tmpLoanProduct != null) { 
                      
                      try {
                          // Numbered like a new product: one above Number_Of_Products, which is
                          // raised to match.
                          tmpNumberOfProducts= TallaTiaProducts.Number_Of_Products + 1;
                          objectInstanceLoad = false;
                          productLoadedIntoWindow = false; 
                          CurrentProductNumber = tmpNumberOfProducts;
                          TallaTiaProducts.Number_Of_Products = tmpNumberOfProducts;
                          string tmpNewName = "";
                                         
                          comboBox_RoundOff_Daily.Text= "0";        //productRoundOff_DailyIndex 
                          comboBox_RoundOff_at_Capitalization.Text = "1"; //productRoundOff_at_CapitalizationIndex
                          comboBox_Percent_Last_Instalment.Text = "10";   //productPercent_Last_InstalmentIndex
                          comboBox_RoundOff_Daily.Text= "0";        //productRoundOff_DailyIndex 
                           comboBox_RoundOff_at_Capitalization.Text = "1"; //productRoundOff_at_CapitalizationIndex
                          comboBox_Percent_Last_Instalment.Text = "10";   //productPercent_Last_InstalmentIndex
                          textBox_ProductName.SelectAll();
                          
                          if( TallaTiaParameters.languageFound == true) {
                              tmpNewName = TallaTiaParameters.DescriptionTextArray[152].ToString() + " " + DateTime.Now.ToString();
                          } // language
                          else  { 
                              tmpNewName = " Nytt produkt,    " + DateTime.Now.ToString();
                          } // not language
                          
                          // Only the number fields and the name are replaced; every other value,
                          // including status, comments and all stored positions, comes from the
                          // source product.
                          target.productSeqNo = tmpNumberOfProducts;
                          target.productNumber = tmpNumberOfProducts.ToString();
                          // Example: copying a product named "Standard" gives "Copy of Standard".
                          target.productName = "Copy of " + tmpLoanProduct.productName.ToString();
  
                          TallaTiaProducts.LoanProductsList.Add(target);
                          
                          // Rebinding makes the grid show the added copy; it also clears the
                          // selection before a row is selected again below.
                          dataGridProducts.ItemsSource = null;
                          dataGridProducts.ItemsSource = TallaTiaProducts.LoanProductsList;
                          
                          // As in the create handler, the selection goes to the item count minus
                          // 2, for example index 4 with 6 rows counted.
                          int numberOfRowsInGrig = dataGridProducts.Items.Count;
                          numberOfRowsInGrig -= 2;
                          productLoadedIntoWindow = false;
  
                          textBox_Number_of_Instalments.Text = "";
                          textBox_NumberOfRepaymentYears.Text = "";
                          textBox_NumberOfRepaymentMonths.Text = "";
                          dataGridProducts.SelectedIndex = numberOfRowsInGrig;
                          dataGridProducts.Focus();
                          dataGridProducts.Columns[0].Visibility = Visibility.Hidden;
                          
                          
                         
                          button_CreateNewProduct.Background = Brushes.LightGray;
                          BlinkCreateNewProduct = false;
                          setReadyToSave();  
                          dataGridProducts.Items.Refresh();
                          statBarText.Text = "";
                          statBarText.Background = new SolidColorBrush(Colors.White);
                          setReadyToSave();   
                          
                      }
                      catch (Exception errmsg ) { 
                              statBarText.Text = errmsg.Message.ToString();
                              statBarText.Background = new SolidColorBrush(Colors.Orange);
                              Log.applogg(4, programName, "button_CopyPasteProduct_Click()", errmsg.Message.ToString());  
                      } 
                  
                  } // found Product
                  
              } // try
              catch (Exception errmsg ) {
                  statBarText.Text = errmsg.Message.ToString();
                  statBarText.Background = new SolidColorBrush(Colors.Orange);
                  Log.applogg(4, programName, "button_CopyPasteProduct_Click()", errmsg.Message.ToString());  
              } // catch
          } // button_CopyPasteProduct_Click
      } // public partial class AppProducts : Window 
  } // namespace
