/*
 * Loads, numbers and saves the loan products, keeping them in two static lists that every caller
 * shares. getProducts works out the product file path and stores it in the shared parameters. It
 * then either reads that file through putProductsFromFileToList, or writes a one-product default
 * through createNewProductFile and saveProducts. Both paths end in prepareProductLists, which puts
 * every product into AllLoanProductsList and keeps in LoanProductsList only the products not
 * marked "No". While reading, each product gets a sequence number from its place after sorting by
 * name, and three dropdown indexes derived from its payment interval, capitalization count and
 * loan type codes. Errors are caught and logged through Log.applogg rather than thrown to the
 * caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using JALMELOR.Components;


namespace TallaTia
{
    /// <summary>
    /// Every field and nearly every method is static, so one set of product lists serves the whole
    /// program. setLanguageText is the only member that needs an instance.
    /// </summary>
    class TallaTiaProducts
    {
        /// <summary>
        /// Source name passed to Log.applogg with each error, alongside the method name given at
        /// each call, so entries from this class can be told apart.
        /// </summary>
        static string programName = "TallaTiaProducts";

        // Tekster og prm-verdier i listene
        public static string[] ProductNameArray;

        /// <summary>
        /// Products offered for selection. After prepareProductLists it holds the products from
        /// AllLoanProductsList whose productShowInSelectList is not exactly "No". It is also the
        /// list saveProducts writes, so only the products in this list at save time reach the file.
        /// </summary>
        public static List<LoanProduct> LoanProductsList = new List<LoanProduct>();
        /// <summary>
        /// Every loaded product, hidden or not. Both lists hold the same LoanProduct objects, so a
        /// change made through one list shows through the other.
        /// </summary>
        public static List<LoanProduct> AllLoanProductsList = new List<LoanProduct>();


        // Indekser i programmet til løpende bruk: DENNEN BRUKS NÅRSOM PROGRAMMET STARTER FÅRSTE GANG
        public static int ProductIndex = 0;
        /// <summary>
        /// Set at the end of getProducts from the count of LoanProductsList, so it counts
        /// selectable products only. Example: a file of five products with two marked "No" gives 5
        /// in AllLoanProductsList and 3 here.
        /// </summary>
        public static int Number_Of_Products = 0;   // Antall produkter innlest
        public static int numberOfActiveProducts = 0; // Antall produkter som kan velges på hovedskjermen

        public static bool ProductContentChanged = false;  // Denne indikerer at innholdet i produkter er endret

        public static string currentUserLanguageThreeLettersCode = String.Empty;

        /// <summary>
        /// getProducts creates these dropdown arrays in declaration order with lengths 4, 4, 4, 4,
        /// 5, 2 and 2, and fills them with empty strings. The indexes derived while reading fit
        /// these lengths: productTypeIndex and productToBePaiedEveryIndex run from 0 to 3, and
        /// productCapitalizeInterestAndFeeAtIndex runs from 0 to 4.
        /// </summary>
        public static string[] loanProductStatusTypesArray;
        public static string[] loanTypesArray;
        public static string[] loanPaymentEveryArray;
        public static string[] loanInterestRateMethodsArray;
        public static string[] loanCapitalizationsArray;
        public static string[] loanValidationMethodsArray;
        public static string[] loanStartFeeToBeArray;

        /// <summary>
        /// Default message text. setLanguageText replaces it with an entry from the language text
        /// array when a language file was found.
        /// </summary>
        private static string textIllegalInterestRate = "Unumerisk rentesats, ingen kalkulasjoner utført";


        /// <summary>
        /// Rebuilds both product lists from scratch, so anything held in them before is dropped. It
        /// settles the product file path and stores it back in the shared parameters, so
        /// saveProducts later writes to the same file. Then it loads or creates the products and
        /// finally sets Number_Of_Products.
        /// </summary>
        public static void getProducts()
        {
            // Legger produktene i listene LoanProductsList og AllLoanProductsList

            string fileData = String.Empty;
            int xr = 0;

            // prepareProductLists appends to AllLoanProductsList without clearing it, so both
            // lists must start empty here. Loading into the old lists would list every product
            // twice.
            LoanProductsList = new List<LoanProduct>();
            LoanProductsList.Clear();
            AllLoanProductsList = new List<LoanProduct>();
            AllLoanProductsList.Clear();


            // Outer try. An exception from reading the path or from either load call is logged
            // here, and the post-processing block after it still runs.
            try
            {
                // Define the dropdown string arrays before use ....
                loanProductStatusTypesArray = new string[4];
                loanTypesArray = new string[4];
                loanPaymentEveryArray = new string[4];
                loanInterestRateMethodsArray = new string[4];
                loanCapitalizationsArray = new string[5];
                loanValidationMethodsArray = new string[2];
                loanStartFeeToBeArray = new string[2];

                // The first four arrays share length 4, so one loop blanks them all. The
                // capitalization array needs its own loop for its fifth slot, and the two-element
                // arrays are set directly.
                for (xr = 0; xr < 4; xr++)
                {
                    loanProductStatusTypesArray[xr] = String.Empty;
                    loanTypesArray[xr] = String.Empty;
                    loanPaymentEveryArray[xr] = String.Empty;
                    loanInterestRateMethodsArray[xr] = string.Empty;
                }
                for (xr = 0; xr < 5; xr++)
                {
                    loanCapitalizationsArray[xr] = string.Empty;
                }
                loanValidationMethodsArray[0] = string.Empty;
                loanValidationMethodsArray[1] = string.Empty;

                loanStartFeeToBeArray[0] = String.Empty;
                loanStartFeeToBeArray[1] = String.Empty;


                // Path resolution has its own try. A failure here is logged as getProducts(4), and
                // loading is still attempted with whatever ProductFile already holds.
                try
                {
                    // Prepare for language products file with users current language 
                    string langsuffix1 = CultureInfo.CurrentCulture.ThreeLetterISOLanguageName.ToUpper().ToString();
                    string currentProductFile = String.Concat(TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory
                        , "TallaTiaProducts_", langsuffix1, ".xml".ToString()); ;

                    // User's language products file with users current language .... seek and get this one
                    String wantedProductFile = TallaTiaParameters.currentParameters.ProductFile.ToString();
                    // A configured file that exists is kept. Otherwise the name is built from the
                    // private data directory plus the upper-cased three-letter ISO language of the
                    // current culture, for example TallaTiaProducts_ENG.xml under an English
                    // culture. If ProductFile is null, the ToString call above throws, and the
                    // catch below logs it before any path is stored.
                    if (!File.Exists(wantedProductFile))
                    {
                        wantedProductFile = TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory
                            + "TallaTiaProducts_" + langsuffix1 + ".xml".ToString();
                    }

                    // Save this product file name in parameters
                    TallaTiaParameters.currentParameters.ProductFile = wantedProductFile.ToString();

                }
                catch (Exception exc)
                {
                    // Only the message text is logged. The outer flow carries on with the
                    // ProductFile value as it stood.
                    Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "getProducts(4)", exc.Message.ToString());
                }


                // Reads ProductFile again rather than a local variable, so the path stored above
                // decides the branch, or the configured value if resolution failed. A null value
                // throws here as well, so nothing is loaded and the outer catch logs it.
                String selectedFile = TallaTiaParameters.currentParameters.ProductFile.ToString();
                if (File.Exists(selectedFile))
                {
                    // Appends to the freshly emptied lists, then splits them through
                    // prepareProductLists.
                    putProductsFromFileToList(selectedFile);
                }
                else
                {
                    // Create new product file
                    createNewProductFile();
                }

            }
            catch (Exception err)
            {
                fileData.ToString();

                // Reached when the path is unusable or a load call throws past its own handling.
                // The lists then keep whatever was added so far, possibly nothing.
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "getProducts()", err.Message.ToString());

            }

            // Post prosessering av innhenta produkt-data
            try
            {
                // Håndter aktivt produkt
                ProductIndex = 0;
                // Recreated empty with 200 slots on every load.
                ProductNameArray = new string[200];
                xr = 0;
                xr = -1;

                Number_Of_Products = 0;
                // Counted after prepareProductLists has taken out the hidden products. When no
                // file existed, this is normally 1, because the default product is selectable.
                Number_Of_Products = LoanProductsList.Count();

            }
            catch (Exception err)
            {
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "getProducts()", err.Message.ToString());
            }
        }

        /// <summary>
        /// Overwrites ProductFile with the current LoanProductsList through XmlSerializer: one root
        /// element with one child element per product, which is the layout
        /// putProductsFromFileToList reads back. Errors such as a missing directory or a locked
        /// file are logged and not rethrown, so the caller carries on whether or not anything was
        /// written.
        /// </summary>
        public static void saveProducts()
        {
            // Lagrer produktene til produktfila som er angitt i parameterne

            // bruker Serialiser.
            try
            {
                string wantedproductFile = TallaTiaParameters.currentParameters.ProductFile.ToString();
                // The serializer is built for List<LoanProduct>, so it writes exactly the objects
                // in LoanProductsList, in its current order.
                XmlSerializer x1 = new XmlSerializer(typeof(List<LoanProduct>));
                // A StreamWriter given only a path creates the file, or truncates an existing one,
                // and writes UTF-8. The earlier product list is replaced, not extended.
                TextWriter writeFileStream = new StreamWriter(wantedproductFile.ToString());
                x1.Serialize(writeFileStream, LoanProductsList);
                // Closing flushes the buffered XML. Until then the file on disk may be empty or
                // only partly written.
                writeFileStream.Close();
            }
            catch (Exception err)
            {
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "saveProducts()", err.Message.ToString());
            }
        }

        /// <summary>
        /// Replaces both lists with one default product, saves it, then splits the lists.
        /// productTypeIndex and productCapitalizeInterestAndFeeAtIndex are not assigned here. They
        /// are computed only when the file is read back through putProductsFromFileToList: "A"/"E"
        /// gives 0, and 12 capitalizations with 12 instalments and "Y" gives 0.
        /// </summary>
        public static void createNewProductFile()
        {
            // Creates new product file with default new product
            // If file not exists.

            try
            {
                // A new product file starts from the default product alone, also when products
                // are loaded already.
                LoanProductsList = new List<LoanProduct>();
                // Both lists are replaced, not cleared, so a reference taken from the old lists
                // before this call keeps the old products.
                AllLoanProductsList = new List<LoanProduct>();
                List<LoanProduct> newListProducts = new List<LoanProduct>();
                // Prepare data to add ....
                string newProductData = " Nytt produkt,    " + DateTime.Now.ToString();

                // Add product to...
                LoanProductsList.Add(new LoanProduct
                {
                    productSeqNo = 1
                    , productName = "Prod. no. 1"
                    , productNumber = "1"
                    , productStatusIndex = 2
                    , productComments = "Comments"
                    , productType = "A"
                    , productPayment_in_arrears_or_Prepay = "E"
                    , productStartFee_To_Be_added_or_SubtractedIndex = 0
                    , productAdministration_Fee_Type = "0"
                    , productInterestRateMethodIndex = 1
                    , productValidationMethodIndex = 1
                    , productStatus_if_loan_is_running = "0"
                    , productRowType = "0"
                    , productInternalRateOfReturn_to_be_calculatedIndex = 1
                    , productInterest_and_Fee_code = "1"
                    , productStart_Calculation_in_Element = "2"
                    , productNumber_of_repayments = "0"
                    , productNumber_of_Instalments = 0
                    , productNumber_of_days_between_Instalments = 30
                    , productNumber_of_exempt_from_repayment = 0
                    , productNumber_of_Instalments_each_year = 12
                    , productNumber_of_capitalizations_each_year = 12
                    , productCapitalization_At_Due_Date = "Y"
                    , productNominal_interest = "1"
                    , productBalance_according_plan = "123456"
                    , productCurrent_Balance = "123456"
                    , productInstalment_on_loan = "0"
                    , productArrangementFee = "555"
                    , productPeriodic_Administration_Fee = ""
                    , productInstalment_Fee = "11"
                    , productRoundOff_DailyIndex = 1
                    , productRoundOff_at_CapitalizationIndex = 1
                    , productPercent_Last_InstalmentIndex = 2

                    , productFuture_change_obsDate = ""
                    , productFuture_change_number_of_instalment_changes = ""
                    , productFuture_change_instalment_change_interval = ""
                    , productFuture_change_instalment_change_percent = ""
                    , productFuture_change_instalment_change_amount = ""
                    , productFuture_change_new_interest_rate_from_date = ""
                    , productFuture_change_new_interest_rate = ""
                    , productFuture_change_new_instalment = ""

                    , productRepaymentYears = "5"
                    , productRepaymentMonths = "0"
                    , productToBePaiedEveryIndex = 0
                    , productNew_nominal_interest_rate_for_existing_loan = ""
                    , productDate_for_new_interest_rate_on_existing_loan = ""
                    , productRecalculated_instalment_on_existing_loan = ""
                    , productShowInSelectList = "YES"
                });

                // Saving happens before prepareProductLists, while LoanProductsList still holds
                // the default product, so the new file contains it. The default's 30 days between
                // instalments reads back as 30 / 30 = 1, which gives index 0, the same
                // productToBePaiedEveryIndex set here. A failed save is logged inside
                // saveProducts, and the product still reaches both lists.
                saveProducts();

                // Leaves AllLoanProductsList and LoanProductsList each holding the one default
                // product. Its productShowInSelectList is "YES", which is not "No", so it stays
                // selectable.
                prepareProductLists();
            }
            catch (Exception err)
            {
                Log.applogg(LogSeverityLevelKeywords.error
                    , TallaTiaProducts.programName, "createNewProductFile()", err.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the products file path to use. It is currentUserProductFile when that is set,
        /// otherwise the argument. If that file is missing, the language default from the
        /// application directory is copied over TallaTiaProducts.xml and that path is
        /// returned. It returns "" on any failure.
        /// </summary>
        private static string verifyProductsFile(string productsFile)
        {
            // Check if the products file exists
            // If not create data file from default data file in app directory.

            string reservFile = String.Empty;
            try
            {
                // An empty currentUserProductFile falls back to the argument. Any other value, set
                // earlier or by this method, takes precedence over the argument.
                if (TallaTiaParameters.currentUserProductFile == "")
                {
                    reservFile = productsFile.ToString();
                }
                else
                {
                    reservFile = TallaTiaParameters.currentUserProductFile;
                }

                // Only a missing file triggers the copy. A file that exists is returned as it is,
                // whatever it contains.
                if (!File.Exists(reservFile))
                {
                    // Copies the default products file for the user's language into the products file in the application folder

                    if (TallaTiaParameters.currentUserLanguageThreeLettersCode == "NOB"
                       || TallaTiaParameters.currentUserLanguageThreeLettersCode == "NON")
                    {
                        // Language codes NOB and NON both take the NOB default, and every other
                        // code, including an empty one, takes ENG. The copy overwrites
                        // TallaTiaProducts.xml in the application directory. If the source file is
                        // missing, File.Copy throws and the method returns an empty string.
                        File.Copy(TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts_NOB.xml",
                            TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts.xml", true);
                    }
                    else
                    {
                        File.Copy(TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts_ENG.xml",
                            TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts.xml", true);
                    }

                    // Setter sti til den aktuelle fila:
                    TallaTiaParameters.currentUserProductFile = TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts.xml";

                    // Because currentUserProductFile now holds this path, later calls return
                    // TallaTiaProducts.xml whatever argument they pass, as long as the file
                    // exists.
                    reservFile = TallaTiaParameters.ApplicationDirectory + "\\" + "TallaTiaProducts.xml";

                    // If file not exist create it
                    if (!File.Exists(reservFile))
                    {
                        StreamWriter doeFile = new StreamWriter(reservFile);
                        doeFile.WriteLine("");
                        doeFile.Close();
                    }
                }
                return reservFile;

            }
            catch (Exception err)
            {
                Log.applogg(LogSeverityLevelKeywords.error
                    , TallaTiaProducts.programName, "verifyProductsFile()", err.Message.ToString());

                // Any failure, including a failed copy or an access error, gives an empty string.
                // Callers need to check for it before using the result as a path.
                reservFile = "";
            }

            return reservFile;
        }

        /// <summary>
        /// Unlike the rest of the class, this is an instance method, so it needs a TallaTiaProducts
        /// object. It changes only the static textIllegalInterestRate, which every instance shares.
        /// </summary>
        void setLanguageText()
        {
            // Setting language texts which is not in the textList.
            try
            {

                if (TallaTiaParameters.languageFound)
                {
                    // Takes the message from a fixed slot of LongTextArray. A shorter or missing
                    // array throws, the exception is caught and logged, and the default text
                    // stays.
                    textIllegalInterestRate = TallaTiaParameters.LongTextArray[258].ToString();
                }
            }
            catch (Exception err)
            {
                Log.applogg(LogSeverityLevelKeywords.error
                    , TallaTiaProducts.programName, "setLanguageText()", err.Message.ToString());
            }


        }


        /// <summary>
        /// Appends one LoanProduct per child element of the file's root element. Then it sorts by
        /// name, numbers the products, derives the dropdown indexes and splits the lists. Every
        /// element named below must be present, and the int fields must parse. Otherwise that
        /// product is logged and left out. A file that is not XML ends the whole load, and
        /// prepareProductLists is skipped.
        /// </summary>
        private static void putProductsFromFileToList(string inputProductFile)
        {
            try
            {
                string filedata = "";

                string use_packFile = inputProductFile.ToString();
                // When the file is missing, the read is skipped, but prepareProductLists still
                // runs and moves whatever LoanProductsList already holds into AllLoanProductsList.
                if (File.Exists(use_packFile))
                {
                    // Create instance of LINQ to Xml
                    foreach (XElement product_packages in XElement.Load(use_packFile).Elements())
                    {
                        // Per-product try. Element returns null for a missing child, so reading
                        // Value throws a NullReferenceException, and int.Parse throws on text that
                        // is not a number. Both exceptions end in the catch below, and the loop
                        // moves on to the next product.
                        try
                        {
                            filedata = product_packages.Element("productName").Value;
                            // The value is read and thrown away, so a product without
                            // productNominal_interest fails here, before anything is added.
                            product_packages.Element("productNominal_interest").Value.ToString();
                            filedata = product_packages.Element("productName").Value
                            ;

                            // The object initializer runs fully before Add, so a product that
                            // fails on any element is never half added. Each product read starts
                            // with productSeqNo 1, which the renumbering loop below replaces.
                            LoanProductsList.Add(new LoanProduct
                            {
                                productSeqNo = 1
                                , productName = filedata.ToString()
                                , productNumber = product_packages.Element("productNumber").Value.ToString()
                                , productStatusIndex = int.Parse(product_packages.Element("productStatusIndex").Value.ToString())
                                , productComments = product_packages.Element("productComments").Value.ToString()
                                , productType = product_packages.Element("productType").Value.ToString()
                                , productPayment_in_arrears_or_Prepay = product_packages.Element("productPayment_in_arrears_or_Prepay").Value.ToString()
                                , productStartFee_To_Be_added_or_SubtractedIndex = int.Parse(product_packages.Element("productStartFee_To_Be_added_or_SubtractedIndex").Value.ToString())
                                , productAdministration_Fee_Type = product_packages.Element("productAdministration_Fee_Type").Value.ToString()
                                , productInterestRateMethodIndex = int.Parse(product_packages.Element("productInterestRateMethodIndex").Value.ToString())
                                , productValidationMethodIndex = int.Parse(product_packages.Element("productValidationMethodIndex").Value.ToString())
                                , productStatus_if_loan_is_running = product_packages.Element("productStatus_if_loan_is_running").Value.ToString()
                                , productRowType = product_packages.Element("productRowType").Value.ToString()
                                , productInternalRateOfReturn_to_be_calculatedIndex = int.Parse(product_packages.Element("productInternalRateOfReturn_to_be_calculatedIndex").Value.ToString())
                                , productInterest_and_Fee_code = product_packages.Element("productInterest_and_Fee_code").Value.ToString()
                                , productStart_Calculation_in_Element = product_packages.Element("productStart_Calculation_in_Element").Value.ToString()
                                , productNumber_of_repayments = product_packages.Element("productNumber_of_repayments").Value.ToString()
                                , productNumber_of_Instalments = int.Parse(product_packages.Element("productNumber_of_Instalments").Value.ToString())
                                , productNumber_of_days_between_Instalments = int.Parse(product_packages.Element("productNumber_of_days_between_Instalments").Value.ToString())
                                , productRepaymentYears = product_packages.Element("productRepaymentYears").Value.ToString()
                                , productRepaymentMonths = product_packages.Element("productRepaymentMonths").Value.ToString()
                                , productNumber_of_exempt_from_repayment = int.Parse(product_packages.Element("productNumber_of_exempt_from_repayment").Value.ToString())
                                , productNumber_of_Instalments_each_year = int.Parse(product_packages.Element("productNumber_of_Instalments_each_year").Value.ToString())
                                , productNumber_of_capitalizations_each_year = int.Parse(product_packages.Element("productNumber_of_capitalizations_each_year").Value.ToString())
                                , productCapitalization_At_Due_Date = product_packages.Element("productCapitalization_At_Due_Date").Value.ToString()
                                , productNominal_interest = product_packages.Element("productNominal_interest").Value.ToString()
                                , productBalance_according_plan = product_packages.Element("productBalance_according_plan").Value.ToString()
                                , productCurrent_Balance = product_packages.Element("productCurrent_Balance").Value.ToString()
                                , productInstalment_on_loan = product_packages.Element("productInstalment_on_loan").Value.ToString()
                                , productArrangementFee = product_packages.Element("productArrangementFee").Value.ToString()
                                , productPeriodic_Administration_Fee = product_packages.Element("productPeriodic_Administration_Fee").Value.ToString()
                                , productInstalment_Fee = product_packages.Element("productInstalment_Fee").Value.ToString()
                                , productRoundOff_DailyIndex = int.Parse(product_packages.Element("productRoundOff_DailyIndex").Value.ToString())
                                , productRoundOff_at_CapitalizationIndex = int.Parse(product_packages.Element("productRoundOff_at_CapitalizationIndex").Value.ToString())
                                , productPercent_Last_InstalmentIndex = int.Parse(product_packages.Element("productPercent_Last_InstalmentIndex").Value.ToString())


                                , productFuture_change_obsDate = product_packages.Element("productFuture_change_obsDate").Value.ToString()
                                , productFuture_change_number_of_instalment_changes = product_packages.Element("productFuture_change_number_of_instalment_changes").Value.ToString()
                                , productFuture_change_instalment_change_interval = product_packages.Element("productFuture_change_instalment_change_interval").Value.ToString()
                                , productFuture_change_instalment_change_percent = product_packages.Element("productFuture_change_instalment_change_percent").Value.ToString()
                                , productFuture_change_instalment_change_amount = product_packages.Element("productFuture_change_instalment_change_amount").Value.ToString()
                                , productFuture_change_new_interest_rate_from_date = product_packages.Element("productFuture_change_new_interest_rate_from_date").Value.ToString()
                                , productFuture_change_new_interest_rate = product_packages.Element("productFuture_change_new_interest_rate").Value.ToString()
                                , productFuture_change_new_instalment = product_packages.Element("productFuture_change_new_instalment").Value.ToString()

                                , productNew_nominal_interest_rate_for_existing_loan = product_packages.Element("productNew_nominal_interest_rate_for_existing_loan").Value.ToString()
                                , productDate_for_new_interest_rate_on_existing_loan = product_packages.Element("productDate_for_new_interest_rate_on_existing_loan").Value.ToString()
                                , productRecalculated_instalment_on_existing_loan = product_packages.Element("productRecalculated_instalment_on_existing_loan").Value.ToString()

                                , productShowInSelectList = product_packages.Element("productShowInSelectList").Value.ToString()
                            });
                        }
                        catch (Exception err)
                        {
                            // A product with a missing element or an unreadable number is left
                            // out, and the others are still sorted, indexed and split.
                            Log.applogg(LogSeverityLevelKeywords.error
                                , programName, "putProductsFromFileToList()", err.Message.ToString());
                        }

                    }


                    // Position counter for the renumbering. It grows for every product, renumbered
                    // or not, so sequence numbers start at 0.
                    int xp = 0;

                    // Sorts by productName with the culture-sensitive String.CompareTo, so
                    // numbering follows alphabetical order under the current culture. Example:
                    // "Car", "Boat", "Anchor" become Anchor 0, Boat 1, Car 2.
                    LoanProductsList.Sort(delegate(LoanProduct x, LoanProduct y)
                    {
                        return x.productName.CompareTo(y.productName);
                    });


                    int workinint = -1;
                    // The loop changes each LoanProduct in place and never adds to or removes from
                    // the list, so enumerating with foreach is allowed.
                    foreach (LoanProduct product in LoanProductsList)
                    {
                        workinint = 0;

                        // Numbers of 2 or more would be kept. Products read above always carry 1,
                        // so in this method every product gets its sorted position.
                        if (product.productSeqNo < 2)
                        {
                            product.productSeqNo = xp;
                        }
                        xp++;

                        int wrkii = 0;
                        // Months are estimated as the day count divided by 30 in integer
                        // arithmetic. 30 days gives 1 and index 0, 90 gives 3 and index 1, 180
                        // gives 6 and index 2. Any other result gives index 3: 365 days gives 12,
                        // 120 gives 4, 0 gives 0. 45 or 59 days still give 1 and index 0, because
                        // the remainder is dropped. The int-to-string-to-int round trip cannot
                        // fail.
                        workinint = int.Parse(product.productNumber_of_days_between_Instalments.ToString()) / 30;
                        if (workinint == 1)
                        {
                            wrkii = 0;
                        }
                        else if (workinint == 3)
                        {
                            wrkii = 1;
                        }
                        else if (workinint == 6)
                        {
                            wrkii = 2;
                        }
                        else
                        {
                            wrkii = 3;
                        }
                        product.productToBePaiedEveryIndex = wrkii;

                        // Index 0 needs equal capitalization and instalment counts plus a due-date
                        // flag of "Y" in any letter case. Otherwise the capitalization count alone
                        // decides: 12 gives 1, 4 gives 2, 2 gives 3, 1 gives 4. Example: 4
                        // capitalizations with 12 instalments gives 2, and 12 with 12 but flag "N"
                        // gives 1.
                        if ((product.productNumber_of_capitalizations_each_year == product.productNumber_of_Instalments_each_year)
                            && (product.productCapitalization_At_Due_Date.ToUpper().ToString().CompareTo("Y") == 0))
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 0;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 12)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 1;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 4)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 2;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 2)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 3;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 1)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 4;
                        }
                        else
                        {
                            // Counts other than 12, 4, 2 and 1, for example 6 capitalizations with
                            // 12 instalments, share index 1 with a count of 12. After this step
                            // the index alone cannot tell them apart.
                            product.productCapitalizeInterestAndFeeAtIndex = 1;
                        }

                        // Loantype 
                        filedata = product.productType.ToString();
                        // Both codes are upper-cased before comparing, so lower-case values in the
                        // file match as well.
                        string filedata1 = product.productPayment_in_arrears_or_Prepay.ToString();
                        
                        // A with E gives 0, A with F gives 1, S with E gives 2, S with F gives 3.
                        // Example: "s" and "f" upper-case to S and F and give 3. "A" with "X"
                        // falls to the final branch and gets 0, the same index as A with E.
                        if ((filedata.ToUpper().CompareTo("A") == 0)
                            && (filedata1.ToUpper().CompareTo("E") == 0))
                        {
                            product.productTypeIndex = 0;
                        }
                        else if ((filedata.ToUpper().CompareTo("A") == 0)
                            && (filedata1.ToUpper().CompareTo("F") == 0))
                        {
                            product.productTypeIndex = 1;
                        }
                        else if ((filedata.ToUpper().CompareTo("S") == 0)
                            && (filedata1.ToUpper().CompareTo("E") == 0))
                        {
                            product.productTypeIndex = 2;
                        }
                        else if ((filedata.ToUpper().CompareTo("S") == 0)
                            && (filedata1.ToUpper().CompareTo("F") == 0))
                        {
                            product.productTypeIndex = 3;
                        }
                        else
                        {
                            // Default Annuitet-Etterskuddslån:
                            product.productTypeIndex = 0;
                        }



                    }

                }

                // Runs after sorting and indexing, so AllLoanProductsList receives the products in
                // name order with their numbers and indexes already set.
                prepareProductLists();

            }
            catch (Exception err)
            {
                // Reached when the file cannot be loaded or the sort throws. Products appended so
                // far stay in LoanProductsList only, and getProducts still counts them in
                // Number_Of_Products.
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "putProductsFromFileToList()", err.Message.ToString());
            }

        }

        /// <summary>
        /// Reads the same product layout as putProductsFromFileToList and applies the same sorting,
        /// numbering, index derivation and split. There is no per-product try, so the first product
        /// with a missing element or an unreadable number ends the whole read. Products added
        /// before it stay in LoanProductsList, and sorting, indexing and prepareProductLists are
        /// all skipped.
        /// </summary>
        private static void putTextsFromFileToList(string inputLanguageTextFile)
        {
            try
            {
                string filedata = "";

                string use_packFile = inputLanguageTextFile.ToString();
                // As in putProductsFromFileToList, a missing file skips the read but still runs
                // prepareProductLists.
                if (File.Exists(use_packFile))
                {
                    // Create instance of LINQ to Xml
                    foreach (XElement product_packages in XElement.Load(use_packFile).Elements())
                    {
                        filedata = product_packages.Element("productName").Value;
                        product_packages.Element("productNominal_interest").Value.ToString();
                        filedata = product_packages.Element("productName").Value
                        ;

                        // Any exception while this product is built goes straight to the outer
                        // catch, so the rest of the file's elements are not read.
                        LoanProductsList.Add(new LoanProduct
                        {
                            productSeqNo = 1
                            , productName = filedata.ToString()
                            , productNumber = product_packages.Element("productNumber").Value.ToString()
                            , productStatusIndex = int.Parse(product_packages.Element("productStatusIndex").Value.ToString())
                            , productComments = product_packages.Element("productComments").Value.ToString()
                            , productType = product_packages.Element("productType").Value.ToString()
                            , productPayment_in_arrears_or_Prepay = product_packages.Element("productPayment_in_arrears_or_Prepay").Value.ToString()
                            , productStartFee_To_Be_added_or_SubtractedIndex = int.Parse(product_packages.Element("productStartFee_To_Be_added_or_SubtractedIndex").Value.ToString())
                            , productAdministration_Fee_Type = product_packages.Element("productAdministration_Fee_Type").Value.ToString()
                            , productInterestRateMethodIndex = int.Parse(product_packages.Element("productInterestRateMethodIndex").Value.ToString())
                            , productValidationMethodIndex = int.Parse(product_packages.Element("productValidationMethodIndex").Value.ToString())
                            , productStatus_if_loan_is_running = product_packages.Element("productStatus_if_loan_is_running").Value.ToString()
                            , productRowType = product_packages.Element("productRowType").Value.ToString()
                            , productInternalRateOfReturn_to_be_calculatedIndex = int.Parse(product_packages.Element("productInternalRateOfReturn_to_be_calculatedIndex").Value.ToString())
                            , productInterest_and_Fee_code = product_packages.Element("productInterest_and_Fee_code").Value.ToString()
                            , productStart_Calculation_in_Element = product_packages.Element("productStart_Calculation_in_Element").Value.ToString()
                            , productNumber_of_repayments = product_packages.Element("productNumber_of_repayments").Value.ToString()
                            , productNumber_of_Instalments = int.Parse(product_packages.Element("productNumber_of_Instalments").Value.ToString())
                            , productNumber_of_days_between_Instalments = int.Parse(product_packages.Element("productNumber_of_days_between_Instalments").Value.ToString())
                            , productRepaymentYears = product_packages.Element("productRepaymentYears").Value.ToString()
                            , productRepaymentMonths = product_packages.Element("productRepaymentMonths").Value.ToString()
                            , productNumber_of_exempt_from_repayment = int.Parse(product_packages.Element("productNumber_of_exempt_from_repayment").Value.ToString())
                            , productNumber_of_Instalments_each_year = int.Parse(product_packages.Element("productNumber_of_Instalments_each_year").Value.ToString())
                            , productNumber_of_capitalizations_each_year = int.Parse(product_packages.Element("productNumber_of_capitalizations_each_year").Value.ToString())
                            , productCapitalization_At_Due_Date = product_packages.Element("productCapitalization_At_Due_Date").Value.ToString()
                            , productNominal_interest = product_packages.Element("productNominal_interest").Value.ToString()
                            , productBalance_according_plan = product_packages.Element("productBalance_according_plan").Value.ToString()
                            , productCurrent_Balance = product_packages.Element("productCurrent_Balance").Value.ToString()
                            , productInstalment_on_loan = product_packages.Element("productInstalment_on_loan").Value.ToString()
                            , productArrangementFee = product_packages.Element("productArrangementFee").Value.ToString()
                            , productPeriodic_Administration_Fee = product_packages.Element("productPeriodic_Administration_Fee").Value.ToString()
                            , productInstalment_Fee = product_packages.Element("productInstalment_Fee").Value.ToString()
                            , productRoundOff_DailyIndex = int.Parse(product_packages.Element("productRoundOff_DailyIndex").Value.ToString())
                            , productRoundOff_at_CapitalizationIndex = int.Parse(product_packages.Element("productRoundOff_at_CapitalizationIndex").Value.ToString())
                            , productPercent_Last_InstalmentIndex = int.Parse(product_packages.Element("productPercent_Last_InstalmentIndex").Value.ToString())

                            , productFuture_change_obsDate = product_packages.Element("productFuture_change_obsDate").Value.ToString()
                            , productFuture_change_number_of_instalment_changes = product_packages.Element("productFuture_change_number_of_instalment_changes").Value.ToString()
                            , productFuture_change_instalment_change_interval = product_packages.Element("productFuture_change_instalment_change_interval").Value.ToString()
                            , productFuture_change_instalment_change_percent = product_packages.Element("productFuture_change_instalment_change_percent").Value.ToString()
                            , productFuture_change_instalment_change_amount = product_packages.Element("productFuture_change_instalment_change_amount").Value.ToString()
                            , productFuture_change_new_interest_rate_from_date = product_packages.Element("productFuture_change_new_interest_rate_from_date").Value.ToString()
                            , productFuture_change_new_interest_rate = product_packages.Element("productFuture_change_new_interest_rate").Value.ToString()
                            , productFuture_change_new_instalment = product_packages.Element("productFuture_change_new_instalment").Value.ToString()

                            , productNew_nominal_interest_rate_for_existing_loan = product_packages.Element("productNew_nominal_interest_rate_for_existing_loan").Value.ToString()
                            , productDate_for_new_interest_rate_on_existing_loan = product_packages.Element("productDate_for_new_interest_rate_on_existing_loan").Value.ToString()
                            , productRecalculated_instalment_on_existing_loan = product_packages.Element("productRecalculated_instalment_on_existing_loan").Value.ToString()

                            , productShowInSelectList = product_packages.Element("productShowInSelectList").Value.ToString()
                        });

                    }


                    int xp = 0;

                    // Same culture-sensitive sort by productName, so sequence numbers again follow
                    // alphabetical order and start at 0.
                    LoanProductsList.Sort(delegate(LoanProduct x, LoanProduct y)
                    {
                        return x.productName.CompareTo(y.productName);
                    });


                    int workinint = -1;
                    foreach (LoanProduct product in LoanProductsList)
                    {
                        workinint = 0;

                        if (product.productSeqNo < 2)
                        {
                            product.productSeqNo = xp;
                        }
                        xp++;

                        int wrkii = 0;
                        // Same day-count rule: integer division by 30, where 1, 3 and 6 give
                        // indexes 0, 1 and 2, and every other result gives 3.
                        workinint = int.Parse(product.productNumber_of_days_between_Instalments.ToString()) / 30;
                        if (workinint == 1)
                        {
                            wrkii = 0;
                        }
                        else if (workinint == 3)
                        {
                            wrkii = 1;
                        }
                        else if (workinint == 6)
                        {
                            wrkii = 2;
                        }
                        else
                        {
                            wrkii = 3;
                        }
                        product.productToBePaiedEveryIndex = wrkii;

                        // Same capitalization mapping: equal counts with flag "Y" give 0.
                        // Otherwise 12, 4, 2 and 1 give 1 to 4, and any other count gives 1.
                        if ((product.productNumber_of_capitalizations_each_year == product.productNumber_of_Instalments_each_year)
                            && (product.productCapitalization_At_Due_Date.ToUpper().ToString().CompareTo("Y") == 0))
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 0;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 12)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 1;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 4)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 2;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 2)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 3;
                        }
                        else if (product.productNumber_of_capitalizations_each_year == 1)
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 4;
                        }
                        else
                        {
                            product.productCapitalizeInterestAndFeeAtIndex = 1;
                        }

                        // Loantype 
                        filedata = product.productType.ToString();
                        string filedata1 = product.productPayment_in_arrears_or_Prepay.ToString();
                        
                        // Same loan type mapping: A/E 0, A/F 1, S/E 2, S/F 3, and any other pair
                        // 0.
                        if ((filedata.ToUpper().CompareTo("A") == 0)
                            && (filedata1.ToUpper().CompareTo("E") == 0))
                        {
                            product.productTypeIndex = 0;
                        }
                        else if ((filedata.ToUpper().CompareTo("A") == 0)
                            && (filedata1.ToUpper().CompareTo("F") == 0))
                        {
                            product.productTypeIndex = 1;
                        }
                        else if ((filedata.ToUpper().CompareTo("S") == 0)
                            && (filedata1.ToUpper().CompareTo("E") == 0))
                        {
                            product.productTypeIndex = 2;
                        }
                        else if ((filedata.ToUpper().CompareTo("S") == 0)
                            && (filedata1.ToUpper().CompareTo("F") == 0))
                        {
                            product.productTypeIndex = 3;
                        }
                        else
                        {
                            // Default Annuitet-Etterskuddslån:
                            product.productTypeIndex = 0;
                        }



                    }

                }

                // Reached only when every product parsed. AllLoanProductsList is appended to, not
                // rebuilt, so products already in it from an earlier load stay and the new ones
                // are added after them.
                prepareProductLists();

            }
            catch (Exception err)
            {
                // Logged under this method's own name, so these errors are kept apart from those
                // of putProductsFromFileToList.
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "putTextsFromFileToList()", err.Message.ToString());
            }

        }

        /// <summary>
        /// Splits the loaded products into the two lists. Afterwards AllLoanProductsList holds
        /// everything, and LoanProductsList holds only the products that can be selected.
        /// </summary>
        private static void prepareProductLists()
        {
            // Put products into several lists ... :)
            try
            {
                // Appends without clearing AllLoanProductsList first. The callers in this class
                // that load products reset both lists beforehand, and a second call on the same
                // lists would add every product again.
                foreach (LoanProduct product in LoanProductsList)
                {
                    AllLoanProductsList.Add(product);
                }
                // Clearing after the copy loses nothing, because AllLoanProductsList still
                // references the same objects.
                LoanProductsList.Clear();
                foreach (LoanProduct product in AllLoanProductsList)
                {
                    // The test is exact and case-sensitive: only "No" hides a product, while "NO",
                    // "no", "YES" or an empty value keep it selectable. Example: values "YES",
                    // "No" and "NO" leave two products in LoanProductsList and three in
                    // AllLoanProductsList.
                    if (product.productShowInSelectList != "No")
                    {
                        LoanProductsList.Add(product);
                    }
                }

            }
            catch (Exception err)
            {
                // A failure partway through leaves both lists partly filled. The error is logged
                // and not rethrown, so the caller goes on with those lists.
                Log.applogg(LogSeverityLevelKeywords.error
                    , programName, "prepareProductLists()", err.Message.ToString());
            }

        }
    }
}
