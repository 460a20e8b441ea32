/*
 * Loads, defaults and saves the application's settings, licence state, language list and interface
 * texts, and keeps them all in shared static fields. getApplicationparameters drives the start-up.
 * It either parses the per-user XML configuration into currentParameters, splitting each
 * semicolon-joined option string into a fixed array, or fills in Norwegian defaults, copies XML
 * files from the code folder and writes a new configuration. It then checks the licence key, reads
 * the current culture, loads the languages table and reads the matched language's text file, in
 * that order. Each step depends on values the one before it sets. saveApplicationParameters joins
 * the arrays back into their strings before serializing, so the arrays are what reaches disk. Most
 * methods log their own exceptions through Log.applogg at level 4 instead of throwing.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace TallaTia
{
    /// <summary>
    /// All state lives in static fields, so every caller shares one copy and the order in which
    /// getApplicationparameters sets them matters.
    /// </summary>
    public static class TallaTiaParameters
    {
        /// <summary>
        /// Created once when the type initializes; getApplicationparameters assigns its Key and IV
        /// from the ASCII bytes of ccrtKey. Sixteen bytes is a 128-bit key and also matches
        /// Rijndael's default 128-bit block, which is why one byte array can serve as both.
        /// </summary>
        private static readonly Rijndael RijndaelAlg = Rijndael.Create();
        /// <summary>
        /// Taken from the working directory when the static fields initialize, with a trailing
        /// backslash so file names can be appended directly. Static initializers run in declaration
        /// order, so the two fields below already see this value.
        /// </summary>
        public static string ApplicationDirectory = Environment.CurrentDirectory.ToString() + @"\"; 
        public static string ApplicationPublicDataDirectory = ApplicationDirectory;
        /// <summary>
        /// Built from ApplicationPublicDataDirectory, which here equals ApplicationDirectory, so a
        /// working directory of C:\App gives C:\App\TallaTiaAppLog.log.
        /// </summary>
        public static string ApplicationLogFile = ApplicationPublicDataDirectory + "TallaTiaAppLog.log";
        private static readonly string programName = "TallaTiaParameters";
        /// <summary>
        /// Set by getLanguages when a languages row carries the configured three-letter code;
        /// getAppText reads the text file only while this is true, otherwise every text array stays
        /// empty.
        /// </summary>
        public static bool   languageFound                         = false;
        public static bool   licenceKeyChanged                     = false;
        public static bool   languageChanged                       = false;
        /// <summary>
        /// Set to true by verifyUserLicence for a numeric key whose check values match or for a
        /// server-activated 29-character key. Only a key that fits neither form sets it back to
        /// false; a numeric key with wrong check values leaves the earlier value.
        /// </summary>
        public static bool   currentUserLicenceValid       = false;
        public static string currentUserLicenceKey         = string.Empty;
        public static bool   currentUserAcceptedLicence    = false;
        /// <summary>
        /// Gates the 29-character licence form in verifyUserLicence; while this is false, such a
        /// key falls through to the final branch and is marked invalid.
        /// </summary>
        public  static bool CurrentUserIsActivatedByServer = false;

        public static string   currentUserProductFile = "";
        public static DataRow  newLanguagesRow;
        public static List<LoanParameters> LoanParametersList = new List<LoanParameters>();

        public static TextBox textBoxFont;
        /// <summary>
        /// The settings object that is parsed, defaulted and serialized; it is replaced by a new
        /// instance when no configuration file exists. Its currentUserPrivateDataDirectory must
        /// already hold a folder path before getApplicationparameters runs, because that folder is
        /// created and searched first.
        /// </summary>
        public static LoanParameters currentParameters = new LoanParameters();
        public static List<LanguageTexts> languageTextList = new List<LanguageTexts>();
        public static int currentNumberOfStartups                               = 0;
        public static int currentFileNumber                                    = 0;
        public static string ApplicationOwner                              = "Hans Bank";
        
        /// <summary>
        /// Its columns are added by CreateTables, which getApplicationparameters calls before
        /// getLanguages; ReadXml and the named row indexers in getLanguages need those columns to
        /// exist.
        /// </summary>
        public static DataTable LanguagesTable                  = new DataTable("Languages");
        /// <summary>
        /// Display names of the languages rows, one per row in table order, rebuilt on every
        /// getLanguages call.
        /// </summary>
        public static string[] LanguagesArray;
        /// <summary>
        /// Raised when getLanguages builds the default row because no languages file exists;
        /// writeLanguages writes the table only while this is true.
        /// </summary>
        public static bool languagesToBeSaved                   = false;
        public static bool languageIsChanged                    = false;
        /// <summary>
        /// Row position of the matching language; the matching loop does not stop at the first hit,
        /// so when two rows share a code the later row's position is kept.
        /// </summary>
        public static int  LanguagesIndex                       = 0;

        public static string currentUserLanguageCode        = string.Empty;
        public static string WindowsTreeLettersLanguageName = string.Empty;
        /// <summary>
        /// Holds the culture's English name from getCurrentCultureAndLanguage; getLanguages looks
        /// for a matching row only when this is non-empty, but the match itself compares
        /// three-letter codes.
        /// </summary>
        public static string currentUserLanguage            = string.Empty;
        /// <summary>
        /// A separate field from currentParameters.currentUserLanguageThreeLettersCode, which is
        /// the one getLanguages compares and updates; setDefaultLoanProductStatusTypes reads this
        /// static field instead.
        /// </summary>
        public static string currentUserLanguageThreeLettersCode = string.Empty;

        /// <summary>
        /// Name of the matched language's text file exactly as stored in its languages row; a
        /// relative name is resolved against the working directory when getAppText opens it.
        /// </summary>
        public static string currentApplicationTextFile;
        /// <summary>
        /// Nineteen slots filled from index 0 by splitting the stored string on semicolons; slots
        /// past the last segment keep their earlier value, which starts as null. A string with more
        /// than 19 segments throws IndexOutOfRangeException, which ends getApplicationparameters at
        /// its outer catch.
        /// </summary>
        public static string[]      severityCodesText         = new string[19];
        /// <summary>
        /// Sized to 200 and filled with empty strings in getApplicationparameters, so readers get
        /// an empty string rather than null for unused positions.
        /// </summary>
        public static string[] LoanFileStatusArray;
        /// <summary>
        /// Indexed by the text id itself, not by reading order, so ids must lie in 0 to 1199; for
        /// example id 440 is stored at index 440.
        /// </summary>
        public static long[] LanguageTextNumberArray;

        /// <summary>
        /// These six arrays run parallel to LanguageTextNumberArray: a text's id is its index in
        /// each of them, so text 440's long text is LongTextArray[440].
        /// </summary>
        public static string[] ShortTextArray;
        public static string[] LongTextArray;
        public static string[] DescriptionTextArray;
        public static string[] ToolTipTextArray;
        public static string[] HelpTextArray;
        public static string[] NoteTextArray;

        /// <summary>
        /// Each of these 19-slot arrays mirrors a semicolon-joined string on currentParameters:
        /// reading splits the string into the array and saving joins the array back, so the array
        /// holds the value that is written.
        /// </summary>
        public static string[]      StartFeeCanBeeText        = new string[19];
        public static string[]      ProductStatusTypesText    = new string[19];
        /// <summary>
        /// Four slots set to empty strings in getApplicationparameters;
        /// setDefaultLoanProductStatusTypes fills only slots that are still empty and would throw
        /// on a null slot.
        /// </summary>
        public static string[] loanProductStatusTypesArray;
        public static string[]      InterestCalculationMethodsText = new string[19];
        public static string[]      LoanTypesText             = new string[19];
        public static string[]      CapitalizationOfInterestAtText = new string[19];
        public static string[]      PaymentEvryText           = new string[19];
        public static string[]      ValidationMethodsText     = new string[19];

        /// <summary>
        /// ASCII encoding gives one byte per character, so the character count here is the key
        /// length in bytes handed to RijndaelAlg.
        /// </summary>
        private static string ccrtKey                                 = "1234567890123456"; 
        //must be 16 characters for this encryption method
        private static string inString                                = "";
        private static string cryptKey                                = string.Empty;
        /// <summary>
        /// ASCII bytes of ccrtKey, used as both the Key and the IV of RijndaelAlg.
        /// </summary>
        private static byte[] cKey;
        public static string thisLicenceKey                 = string.Empty;

        /// <summary>
        /// Loads every setting at start-up and must run before the other methods, since it creates
        /// the languages columns and the status arrays they use. Either the configuration file is
        /// parsed into currentParameters, or defaults are set and saved; then licence, culture,
        /// languages and texts are loaded in that fixed order. Any exception inside the try is
        /// logged and stops the remaining steps.
        /// </summary>
        public static void getApplicationparameters()
        {
            int i = 0;
            // Reset to 200 empty strings on every call, discarding earlier values.
            LoanFileStatusArray = new string[200];
            for (i = 0; i < 200; i++)
            {
                LoanFileStatusArray[i] = "";
            }

            // Reset here so setDefaultLoanProductStatusTypes finds four empty, non-null slots to
            // fill.
            loanProductStatusTypesArray = new string[4];
            for (i = 0; i < 4; i++)
            {
                loanProductStatusTypesArray[i] = string.Empty;
            }

            // Must come before getLanguages: adding rows or calling ReadXml needs the seven
            // languages columns to exist already.
            CreateTables();


            crpt cr                                                     = new crpt();
            inString                                                    = ccrtKey;
            // Key and IV get the same 16 bytes; a key of another invalid length would make the Key
            // setter throw, and these lines sit outside the try block below, so that exception
            // would leave this method.
            cKey                                                        = Encoding.ASCII.GetBytes(inString);
            RijndaelAlg.Key                                             = cKey;
            RijndaelAlg.IV                                              = cKey;

            try
            {
                // The private folder is created before anything reads from it or writes to it;
                // saveApplicationParameters and copyFilesToUserPrivateDirectory both put files
                // there.
                if (!Directory.Exists(currentParameters.currentUserPrivateDataDirectory))
                {
                    Directory.CreateDirectory(currentParameters.currentUserPrivateDataDirectory);
                }
                string elementKey = "";
                string elementValue = "";
                string inputFile = "";

                // A reload reads the file the settings were saved to; a start has none yet and
                // looks in the per-user folder.
                inputFile = currentParameters.applicationConfigurationFile ?? currentParameters.currentUserPrivateDataDirectory + "TallaTiaConfig.xml";
                // A present file is parsed element by element; a missing file takes the defaults
                // branch, which also writes a new file.
                if (File.Exists(inputFile))
                {
                    // The list of languages stays the one a start reads, also after a changed folder.
                    currentParameters.languagesFile = currentParameters.languagesFile ?? currentParameters.currentUserPrivateDataDirectory + "TallaTiaLanguages.xml";
                    // Each direct child of the root is matched by its exact element name; unknown
                    // names are ignored and a repeated name overwrites the earlier value.
                    // Int32.Parse and Boolean.Parse throw on malformed text, for example yes for a
                    // Boolean, and the outer catch then skips the licence, culture, language and
                    // text steps.
                    foreach (XElement xE in XElement.Load(inputFile).Elements())
                    {
                        int ix = 0;
                        elementKey = xE.Name.ToString();
                        elementValue = xE.Value.ToString();

                        if (elementKey == "logSeverityGreatherThan")                  { currentParameters.logSeverityGreatherThan                   = Int32.Parse(elementValue.ToString()); }
                        if (elementKey == "applicationConfigurationFile")             { currentParameters.applicationConfigurationFile              = elementValue.ToString(); }
                        if (elementKey == "ApplicationCommonDataDirectory")           { currentParameters.ApplicationCommonDataDirectory            = elementValue.ToString(); }
                        if (elementKey == "ApplicationCodeDirectory")                 { currentParameters.ApplicationCodeDirectory                  = elementValue.ToString(); }
                        // Both element names feed the same field, so whichever comes later in the
                        // file wins.
                        if (elementKey == "ApplicationPrivateDataDirectory" || elementKey == "currentUserPrivateDataDirectory") { currentParameters.currentUserPrivateDataDirectory                   = elementValue.ToString(); }
                        if (elementKey == "ApplicationLogFile")                       { currentParameters.ApplicationLogFile                        = elementValue.ToString(); }
                        if (elementKey == "ProductFile")                              { currentParameters.ProductFile                               = elementValue.ToString(); }
                        if (elementKey == "ApplicationOwner")                         { currentParameters.ApplicationOwner                          = elementValue.ToString(); }
                        if (elementKey == "ConfigComments")                           { currentParameters.ConfigComments                            = elementValue.ToString(); }
                        // Keeps the joined string on currentParameters and fills the array from
                        // slot 0, so Information;Notice sets slots 0 and 1 and leaves slots 2 to
                        // 18 unchanged.
                        if (elementKey == "severityCodesTextString")
                        {   int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.severityCodesTextString                 = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {   severityCodesText[i1]                               = sc;
                                i1++;
                            }
                        }
                        if (elementKey == "numberOfFilesInMRU_List")                  { currentParameters.numberOfFilesInMRU_List                   = Int32.Parse(elementValue.ToString()); }
                        if (elementKey == "Font")                                     { currentParameters.Font                                      = elementValue.ToString(); }
                        if (elementKey == "askToSaveBeforeQuit")                      { currentParameters.askToSaveBeforeQuit                       = Boolean.Parse(elementValue.ToString()); }
                        if (elementKey == "showWelcomWindow")                         { currentParameters.showWelcomWindow                          = Boolean.Parse(elementValue.ToString()); }
                        if (elementKey == "showUserTerms")                            { currentParameters.showUserTerms                             = Boolean.Parse(elementValue.ToString()); }
                        if (elementKey == "showFullScreen")                           { currentParameters.showFullScreen                            = Boolean.Parse(elementValue.ToString()); }
                        if (elementKey == "productLicenceKey")                        { currentParameters.productLicenceKey                         = elementValue.ToString(); }
                        // Stored as read; choosing the text file goes by the three-letter code on
                        // the next line, not by this name.
                        if (elementKey == "currentLanguage")                          { currentParameters.currentLanguage                           = elementValue.ToString();  }
                        if (elementKey == "currentUserLanguageThreeLettersCode")      { currentParameters.currentUserLanguageThreeLettersCode       = elementValue.ToString();  }

                        // The stored count plus one, so a file holding 4 gives 5 in memory; this
                        // branch does not save, so the new count reaches the file only when
                        // saveApplicationParameters is called later.
                        if (elementKey == "numberOfStartups")                         { currentParameters.numberOfStartups                          = Int32.Parse(elementValue.ToString()); 
                                                                                        currentParameters.numberOfStartups                          = currentParameters.numberOfStartups + 1;
                                                                                      }

                        // Same split as the severity texts; this and the following array blocks
                        // differ only in the element name, field and array they use.
                        if (elementKey == "StartFeeCanBeeTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.StartFeeCanBeeTextString                = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                StartFeeCanBeeText[i1]                                = sc;
                                i1++;
                            }
                        }

                        // Slots 0 to 3 of this array can later be overwritten by
                        // getProductStatusTypes with the language file's long texts 440 to 443.
                        if (elementKey == "ProductStatusTypesTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.ProductStatusTypesTextString            = elementValue.ToString();
                            
                            foreach (string sc in splitedString)
                            {
                                ProductStatusTypesText[i1]                            = sc;
                                i1++;
                            }
                        }

                        if (elementKey == "InterestCalculationMethodsTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.InterestCalculationMethodsTextString     = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                InterestCalculationMethodsText[i1]                    = sc;
                                i1++;
                            }
                        }

                        if (elementKey == "LoanTypesTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.LoanTypesTextString                     = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                LoanTypesText[i1]                                     = sc;
                                i1++;
                            }
                        }

                        if (elementKey == "CapitalizationOfInterestAtTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.CapitalizationOfInterestAtTextString     = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                CapitalizationOfInterestAtText[i1]                    = sc;
                                i1++;
                            }
                        }

                        if (elementKey == "PaymentEvryTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.PaymentEvryTextString                   = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                PaymentEvryText[i1]                                   = sc;
                                i1++;
                            }
                        }

                        if (elementKey == "ValidationMethodsTextString")
                        {
                            int i1 = 0;
                            string[] splitedString = elementValue.Split(';');
                            currentParameters.ValidationMethodsTextString             = elementValue.ToString();
                            foreach (string sc in splitedString)
                            {
                                ValidationMethodsText[i1]                             = sc;
                                i1++;
                            }
                        }

                        // Boolean.Parse accepts only true or false, in any letter case and with
                        // surrounding whitespace; anything else throws into the outer catch.
                        if (elementKey == "AgreementAccepted")                        { currentParameters.AgreementAccepted                         = Boolean.Parse(elementValue.ToString()); }
                        if (elementKey == "currentUserAgreementAccepted")             { currentParameters.currentUserAgreementAccepted              = Boolean.Parse(elementValue.ToString()); }
                        ix++;
                    }
                }
                else
                {
                    // A fresh instance replaces whatever was loaded, and every path below is built
                    // from its default currentUserPrivateDataDirectory.
                    currentParameters                                       = new LoanParameters();
                    currentParameters.logSeverityGreatherThan               = -1;
                    // Pointing the configuration file into the private folder lets
                    // saveApplicationParameters at the end of this branch create it there, so the
                    // next start takes the reading branch.
                    currentParameters.applicationConfigurationFile          = currentParameters.currentUserPrivateDataDirectory + "TallaTiaConfig.xml";
                    // Both folders become the working directory with a trailing backslash;
                    // copyFilesToUserPrivateDirectory reads its source files from the code folder.
                    currentParameters.ApplicationCommonDataDirectory        = Environment.CurrentDirectory.ToString() + @"\";
                    currentParameters.ApplicationCodeDirectory              = Environment.CurrentDirectory.ToString() + @"\";
                    currentParameters.ApplicationLogFile                    = currentParameters.currentUserPrivateDataDirectory + "TallaTiaAppLog.log";
                    currentParameters.ProductFile                           = currentParameters.currentUserPrivateDataDirectory + "TallaTiaProducts.xml";
                    currentParameters.languagesFile                         = currentParameters.currentUserPrivateDataDirectory + "TallaTiaLanguages.xml";
                    // Copying runs only when the product file is missing from the private folder;
                    // files already there are not overwritten, and a copy failure is logged
                    // without stopping the defaults.
                    if (!File.Exists(currentParameters.ProductFile))
                    {
                        try
                        {
                            copyFilesToUserPrivateDirectory();
                        }
                        catch (Exception ex)
                        {
                            Log.applogg(4, programName, "getApplicationparameters(4)", ex.Message.ToString());
                        }
                    }
                    currentParameters.ApplicationOwner                      = "www.dormera.example";
                    currentParameters.ConfigComments                        = "No comments";
                    // Seven names fill slots 0 to 6; slots 7 to 18 keep their earlier values,
                    // which are null on a first run.
                    currentParameters.severityCodesTextString               = "Information;Notice;Warning;Exception;Error;Fatal error;Diaster";
                    int i1 = 0;
                    string[] splitedString = currentParameters.severityCodesTextString.Split(';');
                    foreach (string sc in splitedString)
                    {   severityCodesText[i1]                               = sc;
                        i1++;
                    }

                    currentParameters.numberOfFilesInMRU_List               = 1;
                    // Kept as text in this form; nothing here parses it.
                    currentParameters.Font                                  = "[Font: Name=Courier New; Size=9,75; Units=3; GdiCharSet=1; GdiVerticalFont=False]";
                    currentParameters.askToSaveBeforeQuit                   = true;
                    currentParameters.showWelcomWindow                      = true;
                    currentParameters.showUserTerms                         = true;
                    currentParameters.showFullScreen                        = false;
                    currentParameters.productLicenceKey                     = "No userkey added";
                    // The default language is Norwegian Bokmål with ISO 639 code NOB, which
                    // getLanguages compares with each row's languages_ThreeLettersCode.
                    currentParameters.currentLanguage                       = "Norsk";
                    currentParameters.currentUserLanguageThreeLettersCode   = "NOB";
                    currentParameters.numberOfStartups                      = 1;

                    // Default option texts in Norwegian; the seven strings split into 2, 4, 4, 4,
                    // 5, 4 and 2 segments, all within the 19 slots of their arrays.
                    currentParameters.StartFeeCanBeeTextString              = "Legges til;Trekkes fra";
                    currentParameters.ProductStatusTypesTextString          = "Aktiv;Avsluttet;Ikke i bruk;Kommer på tilbud";
                    currentParameters.InterestCalculationMethodsTextString  = "360/360 Kontinental;365(366)/365(366) Virkelig;365(366)/360 Euro;365(366)/365 Norges Bank";
                    currentParameters.LoanTypesTextString                   = "Annuitet etterskudd;Annuitet forskudd;Serie etterskudd;Serie forskudd";
                    currentParameters.CapitalizationOfInterestAtTextString  = "ved forfall;ved månedsslutt;kvartalsslutt;halvårsslutt;årsslutt";
                    currentParameters.PaymentEvryTextString                 = "Måned;Kvartalsvis (4 ganger i året);Halvårlig;Årlig";
                    currentParameters.ValidationMethodsTextString           = "Beregn rente FRA;Beregn rente FRA og MED";

                    //Split into arrays
                    int ic = 0;
                    // The arrays must be filled before the save below, because
                    // saveApplicationParameters rebuilds each string from its array; on a first
                    // run, skipping this would replace every default string with 18 semicolons and
                    // nothing else.
                    string[] splStr1 = currentParameters.StartFeeCanBeeTextString.Split(';');
                    foreach (string sc in splStr1)
                    {
                        StartFeeCanBeeText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr2 = currentParameters.ProductStatusTypesTextString.Split(';');
                    foreach (string sc in splStr2)
                    {
                        ProductStatusTypesText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr3 = currentParameters.InterestCalculationMethodsTextString.Split(';');
                    foreach (string sc in splStr3)
                    {
                        InterestCalculationMethodsText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr4 = currentParameters.LoanTypesTextString.Split(';');
                    foreach (string sc in splStr4)
                    {
                        LoanTypesText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr5 = currentParameters.CapitalizationOfInterestAtTextString.Split(';');
                    foreach (string sc in splStr5)
                    {
                        CapitalizationOfInterestAtText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr6 = currentParameters.PaymentEvryTextString.Split(';');
                    foreach (string sc in splStr6)
                    {
                        PaymentEvryText[ic] = sc;
                        ic++;
                    }
                    ic = 0;
                    string[] splStr7 = currentParameters.ValidationMethodsTextString.Split(';');
                    foreach (string sc in splStr7)
                    {
                        ValidationMethodsText[ic] = sc;
                        ic++;
                    }
                    // Writes the defaults at once, so a later start finds the file; failures
                    // inside the save are logged there and this method carries on.
                    saveApplicationParameters();
                }
                // Checks the key read or defaulted above; the default text is neither numeric nor
                // 29 characters long, so it ends in the invalid branch.
                verifyUserLicence(currentParameters.productLicenceKey);
                // Order matters: this sets the culture name getLanguages checks, and getLanguages
                // sets languageFound and the text file that getAppText reads.
                getCurrentCultureAndLanguage();
                getLanguages();
                getAppText();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here, so a failure in parsing or in one
                // loading step leaves the later steps undone.
                Log.applogg(4, programName, "getApplicationparameters(catch(99))", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Joins each text array back into its semicolon string on currentParameters, then
        /// serializes the whole object with XmlSerializer into applicationConfigurationFile,
        /// replacing the file. Because the strings are rebuilt from the arrays, changes must be
        /// made in the arrays to be kept.
        /// </summary>
        public static void saveApplicationParameters()
        {   
            string ParametersAsXML    = string.Empty;
            StringWriter textStream   = new StringWriter();

            string keyStr              = string.Empty;
            string mappingStr          = string.Empty;
            try
            {
                //Convert arrays to strings:
                StringBuilder sb       = new StringBuilder();
                // Each slot is appended with a trailing semicolon; a null slot appends nothing and
                // becomes an empty segment. All 19 slots are always written, so seven severity
                // names give the names followed by 12 empty segments, which split back into
                // exactly 19 parts on reading.
                foreach (string s in severityCodesText)
                { sb.Append(s);
                sb.Append(';');
                }
                // Drops the final semicolon; with 19 slots the builder is never empty, so Length -
                // 1 is a valid position.
                string result          = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.severityCodesTextString = result.ToString();

                // The same join repeats for each of the remaining seven arrays.
                sb                     = new StringBuilder();
                foreach (string s in StartFeeCanBeeText)
                { sb.Append(s);
                sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.StartFeeCanBeeTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in ProductStatusTypesText)
                { sb.Append(s);
                  sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.ProductStatusTypesTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in InterestCalculationMethodsText)
                { sb.Append(s);
                  sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.InterestCalculationMethodsTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in LoanTypesText)
                {
                    sb.Append(s);
                    sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.LoanTypesTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in CapitalizationOfInterestAtText)
                {
                    sb.Append(s);
                    sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.CapitalizationOfInterestAtTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in PaymentEvryText)
                {
                    sb.Append(s);
                    sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.PaymentEvryTextString = result.ToString();

                sb                     = new StringBuilder();
                foreach (string s in ValidationMethodsText)
                {
                    sb.Append(s);
                    sb.Append(';');
                }
                result                 = sb.ToString().Remove(sb.Length - 1, 1);
                currentParameters.ValidationMethodsTextString = result.ToString();

                //Serialize data out
                XmlSerializer serializer = new XmlSerializer(typeof(LoanParameters));
                // StreamWriter creates or truncates the file; a missing folder or a null path
                // throws before anything is written, the exception is logged and the file is left
                // as it was.
                TextWriter txrWriter     = new StreamWriter(currentParameters.applicationConfigurationFile);
                serializer.Serialize(txrWriter, currentParameters);
                // Close flushes the buffered XML, so the file is complete only after this call.
                txrWriter.Close();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "saveApplicationParameters()", ex.Message.ToString());
            }

        }

        /// <summary>
        /// Clears all seven text arrays to 1200 entries, then, when a language matched and its text
        /// file exists, streams the XML and stores each field under the id of the most recent
        /// TEXT_ID element. Names are compared in upper case, so text_long and TEXT_LONG both
        /// match. For example text_id 440 followed by text_long Aktiv sets
        /// LanguageTextNumberArray[440] to 440 and LongTextArray[440] to Aktiv. Product status
        /// texts are refreshed at the end.
        /// </summary>
        public static void getAppText()
        {
            string ElementName = " ";
            int l = 0;
            try
            {
                LanguageTextNumberArray = new long[1200];
                ShortTextArray = new string[1200];
                LongTextArray = new string[1200];
                ToolTipTextArray = new string[1200];
                HelpTextArray = new string[1200];
                DescriptionTextArray = new string[1200];
                NoteTextArray = new string[1200];
                // Every slot starts as an empty string or 0, so a reload drops the previous
                // language's texts and ids absent from the file read as empty.
                for (l = 0; l < 1200; l++)
                {
                    LanguageTextNumberArray[l] = 0;
                    ShortTextArray[l] = "";
                    LongTextArray[l] = "";
                    DescriptionTextArray[l] = "";
                    ToolTipTextArray[l] = "";
                    HelpTextArray[l] = "";
                    NoteTextArray[l] = "";
                }
                // Without a matched language or an existing file no texts are read, and
                // getProductStatusTypes then keeps the status texts from the configuration.
                if (languageFound && File.Exists(currentApplicationTextFile))
                { 
                    XmlTextReader Lreader = new XmlTextReader(currentApplicationTextFile);
                    l = 0;
                    long j = 0;
                    getAppTextsIntoList(currentApplicationTextFile);
                    // Node types other than the three handled, such as whitespace or comments,
                    // pass through the switch without effect.
                    while (Lreader.Read())
                    {
                        switch (Lreader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Remembers the last start element, so the next text node is
                                // routed by its name.
                                ElementName = Lreader.Name;
                                if (ElementName.ToUpper().CompareTo("TEXT_ID") == 0) { l++; }
                                // Attributes are stepped over without being read.
                                while (Lreader.MoveToNextAttribute())
                                {
                                }
                                break;
                            case XmlNodeType.Text:
                                // The id becomes the index j for this and the following fields
                                // until the next TEXT_ID; fields before the first id go to index
                                // 0. An id outside 0 to 1199 or a non-numeric id throws, which
                                // ends reading and skips getProductStatusTypes.
                                if (ElementName.ToUpper().CompareTo("TEXT_ID") == 0)          { j = long.Parse(Lreader.Value); LanguageTextNumberArray[j] = long.Parse(Lreader.Value); }
                                if (ElementName.ToUpper().CompareTo("TEXT_SHORT") == 0)       { ShortTextArray[j]                 = Lreader.Value; }
                                if (ElementName.ToUpper().CompareTo("TEXT_LONG") == 0)        { LongTextArray[j]                  = Lreader.Value; }
                                if (ElementName.ToUpper().CompareTo("TEXT_DESCRIPTION") == 0) { DescriptionTextArray[j]           = Lreader.Value; }
                                if (ElementName.ToUpper().CompareTo("TEXT_TOOLTIP") == 0)     { ToolTipTextArray[j]               = Lreader.Value; }
                                if (ElementName.ToUpper().CompareTo("TEXT_HELP") == 0)        { HelpTextArray[j]                  = Lreader.Value; }
                                if (ElementName.ToUpper().CompareTo("TEXT_NOTE") == 0)        { NoteTextArray[j]                  = Lreader.Value; }
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                    Lreader.Close();
                }
                // Runs after the arrays are filled, so ids 440 to 443 of the new language are
                // available.
                getProductStatusTypes();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "getAppText()", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Copies long texts 440 to 443 into slots 0 to 3 of ProductStatusTypesText, keeping a
        /// slot's earlier value when its text is empty, so an empty LongTextArray[442] leaves slot
        /// 2 as read from the configuration. Called before getAppText has run, LongTextArray is
        /// still null and the exception is logged.
        /// </summary>
        public static void getProductStatusTypes()
        {
            try
            {
                if (!string.IsNullOrEmpty(LongTextArray[440])) ProductStatusTypesText[0] = LongTextArray[440].ToString();
                if (!string.IsNullOrEmpty(LongTextArray[441])) ProductStatusTypesText[1] = LongTextArray[441].ToString();
                if (!string.IsNullOrEmpty(LongTextArray[442])) ProductStatusTypesText[2] = LongTextArray[442].ToString();
                if (!string.IsNullOrEmpty(LongTextArray[443])) ProductStatusTypesText[3] = LongTextArray[443].ToString();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "getProductStatusTypes()", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Accepts two key forms. A numeric key of more than 8 characters must end with two check
        /// values computed from its first nine digits with weights modulo 11; a 29-character key
        /// with four dashes is accepted only while CurrentUserIsActivatedByServer is true. A match
        /// stores the key on currentParameters, and for the numeric form also in
        /// currentUserLicenceKey.
        /// </summary>
        public static void verifyUserLicence(string userLicence)
        {
            string LicenseTag                 = string.Empty;
            string cryptResult                = string.Empty;

            LicenseTag                              = userLicence;

            //Verify against DLC-licence Number:
            //First 9 digits + two digits checksum
            try
            {
                bool numbersOnly = false;

                //Kun tall:
                try
                {
                    long verifyNumeric = 0;
                    // Parsing into a long means a digit string beyond long.MaxValue, such as one
                    // of 20 digits, is not treated as numeric and cannot take the check-value
                    // branch.
                    numbersOnly = long.TryParse(LicenseTag, out verifyNumeric);
                }
                catch
                {
                }
                // A null key gives false from TryParse and then throws here; the outer catch logs
                // it and leaves the licence state unchanged.
                int             keyLen        = LicenseTag.Length;
                char[]          inArray;
                inArray             = new char [keyLen];
                inArray             = LicenseTag.ToCharArray();
                // CurrentUserIsActivatedByServer is for a licence server to set; none answers here.
                if (keyLen > 8 && numbersOnly != false)
                {
                    { 
                        // First sum: digits 1 to 9 weighted 3, 7, 6, 1, 8, 9, 4, 5 and 2; the
                        // first check value is 11 minus the sum modulo 11, so it runs from 1 to 11
                        // and takes two characters for 10 and 11.
                        int j               = 0;
                        int sumPart         = 0;
                        sumPart 				= int.Parse(inArray[0].ToString()) * 3;
                        j 					= int.Parse(inArray[1].ToString()) * 7;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[2].ToString()) * 6;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[3].ToString());
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[4].ToString()) * 8;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[5].ToString()) * 9;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[6].ToString()) * 4;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[7].ToString()) * 5;
                        sumPart 				= sumPart + j;
                        j 					= int.Parse(inArray[8].ToString()) * 2;
                        sumPart 				= sumPart + j;

                        //Beregner den første kontrollsifferet:
                        int calcCtrlFirst		= 11 - (sumPart % 11);

                        // Second sum: the same nine digits weighted 5, 4, 3, 2, 7, 6, 5, 4, 3,
                        // plus twice the first check value, again turned into 11 minus the
                        // remainder. Example: 100000000 gives a first sum of 3 and check value 8,
                        // then a second sum of 5 + 16 = 21, remainder 10 and check value 1, so the
                        // valid key is 10000000081.
                        sumPart 				= int.Parse(inArray[0].ToString()) * 5;
                        sumPart 				= sumPart + int.Parse(inArray[1].ToString()) * 4;
                        sumPart 				= sumPart + int.Parse(inArray[2].ToString()) * 3;
                        sumPart 				= sumPart + int.Parse(inArray[3].ToString()) * 2;
                        sumPart 				= sumPart + int.Parse(inArray[4].ToString()) * 7;
                        sumPart 				= sumPart + int.Parse(inArray[5].ToString()) * 6;
                        sumPart 				= sumPart + int.Parse(inArray[6].ToString()) * 5;
                        sumPart 				= sumPart + int.Parse(inArray[7].ToString()) * 4;
                        sumPart 				= sumPart + int.Parse(inArray[8].ToString()) * 3;
                        sumPart 				= sumPart + calcCtrlFirst * 2;
                        //Beregner den andre kontrollsifferet:
                        int calcCtrlSecond 	= 11 - (sumPart % 11);
                        // The expected key is the first nine characters followed by both check
                        // values as decimal text, so a key with extra characters, or with a check
                        // value written differently, cannot match.
                        string cmpStr 				= "";
                        for (int kj = 0; kj <= 8; kj++)
                        { cmpStr = cmpStr + inArray[kj].ToString();
                        }
                        cmpStr					= cmpStr + calcCtrlFirst.ToString() + calcCtrlSecond.ToString();
                        // Only an exact match sets the licence valid; a mismatch changes nothing.
                        if (cmpStr.CompareTo(LicenseTag) == 0)
                        {
                            currentUserLicenceValid = true;
                            currentUserLicenceKey = cmpStr;
                            currentParameters.currentUserLicenceKey
                                                = LicenseTag;
                        }
                    }
                }
                else if (LicenseTag.Length == 29 && CurrentUserIsActivatedByServer                    == true)                     //New Licensing system without check-sum 
                {
                    // Four dashes split the key into five groups, for example five groups of five
                    // characters fill the 29 characters; the contents of the groups are not
                    // checked.
                    string[] temp = LicenseTag.Split('-');
                    if (temp.Length - 1 == 4)
                    { 
                        currentUserLicenceValid = true;
                        currentParameters.currentUserLicenceKey
                                                = LicenseTag;
                    }
                }
                else
                {   currentUserLicenceValid = false;
                }
            }
            catch (Exception ex)
            {
                  Log.applogg(4, programName, "verifyUserLicenceNumber()", ex.Message.ToString());
            }
        }
        
        /// <summary>
        /// Reloads LanguagesTable from the languages file, or adds one default row when the file is
        /// missing, then rebuilds LanguagesArray and looks for the row whose three-letter code
        /// equals currentParameters.currentUserLanguageThreeLettersCode. A match sets
        /// languageFound, LanguagesIndex and the text file that getAppText reads.
        /// </summary>
        public static void getLanguages()
        {
            string element         = "";
            string inputTextFile   = string.Empty;
            try
            {
                // ReadXml adds rows to those already present, so the rows are cleared first to
                // keep a reload from doubling them; the columns stay.
                LanguagesTable.Rows.Clear();
                if (File.Exists(currentParameters.languagesFile))
                {
                    LanguagesTable.ReadXml(currentParameters.languagesFile);
                }
                else
                {
                    // The default row's three-letter code is empty, so it matches only when the
                    // configured code is empty as well.
                    newLanguagesRow                     = LanguagesTable.NewRow();
                    newLanguagesRow["languages_code"] = "Default";
                    newLanguagesRow["languages_ThreeLettersCode"] = "";
                    newLanguagesRow["languages_language"] = "Default";
                    newLanguagesRow["languages_description"] = "Description of default lanuage";
                    newLanguagesRow["languages_textFile"] = "TallaTiaLanguage_default.xml";
                    newLanguagesRow["languages_status"] = "";
                    LanguagesTable.Rows.Add(newLanguagesRow);
                    languagesToBeSaved = true;
                }
                // Reset before matching, so a reload that finds no row leaves it false and
                // getAppText loads no texts.
                languageFound = false;
                LanguagesArray                         = new string[LanguagesTable.Rows.Count];
                int k =                                  0;
                foreach (DataRow r in LanguagesTable.Rows)
                {
                                                         LanguagesArray[k] = r["languages_language"].ToString();
                                                         k++;
                }
                // Example: with NOB configured and rows for ENG and NOB, the second row matches,
                // LanguagesIndex becomes 1 and that row's languages_textFile becomes the current
                // text file. An empty culture name skips matching entirely.
                if (currentUserLanguage != string.Empty)
                {
                    k                                  = 0;
                    foreach (DataRow r in LanguagesTable.Rows)
                    {
                        string language                = r["languages_language"].ToString();
                        string code                    = r["languages_ThreeLettersCode"].ToString();
                        if (currentParameters.currentUserLanguageThreeLettersCode == code)
                        {   languageFound              = true;
                            LanguagesIndex             = k;
                            currentApplicationTextFile = r["languages_textFile"].ToString();
                            currentUserLanguageCode    = code.ToString();
                            currentParameters.currentUserLanguageThreeLettersCode
                                                       = code.ToString();
                        }
                        k++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "getLanguages()", ex.Message.ToString());
            }
        }
        
        /// <summary>
        /// Adds the seven columns the languages file and getLanguages refer to by name;
        /// languages_id counts up by 1 from the default seed of 0 for rows that do not supply it.
        /// </summary>
        private static void CreateTables()
        {
            try
            {
                DataColumn column = LanguagesTable.Columns.Add("languages_id", typeof(int));
                column.AutoIncrement = true;
                column.AutoIncrementStep = 1;
                LanguagesTable.Columns.Add("languages_code", typeof(string));
                LanguagesTable.Columns.Add("languages_language", typeof(string));
                LanguagesTable.Columns.Add("languages_description", typeof(string));
                LanguagesTable.Columns.Add("languages_textFile", typeof(string));
                LanguagesTable.Columns.Add("languages_status", typeof(string));
                LanguagesTable.Columns.Add("languages_ThreeLettersCode", typeof(string));
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "CreateTables()", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes the table only when getLanguages built it in code, then clears the flag; if
        /// WriteXml throws, the flag stays set so a later call tries again.
        /// </summary>
        public static void writeLanguages()
        {
            try
            {
                if (languagesToBeSaved == true)
                {
                    LanguagesTable.WriteXml(currentParameters.languagesFile);
                }
                languagesToBeSaved = false;
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "writeLanguages()", ex.Message.ToString());
            }
        }
        
        /// <summary>
        /// Reads the current culture once, so en-US gives ENG and English (United States); a
        /// culture change afterwards is not seen until this runs again.
        /// </summary>
        private static void getCurrentCultureAndLanguage()
        {
            try
            {
                WindowsTreeLettersLanguageName                  = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName.ToUpper().ToString();
                currentUserLanguage                             = System.Globalization.CultureInfo.CurrentCulture.EnglishName.ToString();
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "getCurrentCultureAndlanguage()", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Fills empty slots of loanProductStatusTypesArray with English or Norwegian names. When
        /// currentUserLanguage is set it takes the static three-letter code, otherwise the Windows
        /// code; ENG and NOB get their own wording and any other code gets an English fallback that
        /// differs in slots 1 to 3, so slot 1 becomes Not in use instead of Closed.
        /// </summary>
        private static void setDefaultLoanProductStatusTypes()
        {
            string language        = "";
            try
            {
                if(currentUserLanguage.CompareTo("") != 0)
                {
                    language = currentUserLanguageThreeLettersCode;
                }
                else if(WindowsTreeLettersLanguageName.CompareTo("") != 0)
                {
                    language = WindowsTreeLettersLanguageName;
                }
                else
                {
                    language = "";
                }
                // Slots that already hold text are kept, so this only supplies missing names.
                if(loanProductStatusTypesArray[0].CompareTo("") == 0)
                {
                    if(language.CompareTo("ENG") == 0)
                    {   loanProductStatusTypesArray[0] = "Active";
                    }
                    else if(language.CompareTo("NOB") == 0)
                    {   loanProductStatusTypesArray[0] = "Aktiv";
                    }
                    else
                    {   loanProductStatusTypesArray[0] = "Active";
                    }
                }
                if(loanProductStatusTypesArray[1].CompareTo("") == 0)
                {
                    if(language.CompareTo("ENG") == 0)
                    {   loanProductStatusTypesArray[1] = "Closed";
                    }
                    else if(language.CompareTo("NOB") == 0)
                    {   loanProductStatusTypesArray[1] = "Avsluttet";
                    }
                    else
                    {   loanProductStatusTypesArray[1] = "Not in use";
                    }
                }
                if(loanProductStatusTypesArray[2].CompareTo("") == 0)
                {
                    if(language.CompareTo("ENG") == 0)
                    {   loanProductStatusTypesArray[2] = "Not in use";
                    }
                    else if(language.CompareTo("NOB") == 0)
                    {   loanProductStatusTypesArray[2] = "Ikke i bruk";
                    }
                    else
                    {   loanProductStatusTypesArray[2] = "Not used";
                    }
                }
                if(loanProductStatusTypesArray[3].CompareTo("") == 0)
                {
                    if(language.CompareTo("ENG") == 0)
                    {   loanProductStatusTypesArray[3] = "New offer";
                    }
                    else if(language.CompareTo("NOB") == 0)
                    {   loanProductStatusTypesArray[3] = "Kommer på tilbud";
                    }
                    else
                    {   loanProductStatusTypesArray[3] = "New";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "setDefaultLoanProductStatusTypes()", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Copies every file in ApplicationCodeDirectory with an .xml extension, in any letter
        /// case, into the private folder under the same name. The first failure, such as a missing
        /// source folder, ends the loop and is logged; files copied before it stay.
        /// </summary>
        public static void copyFilesToUserPrivateDirectory()
        {
            try
            {
                string filenamestr        = string.Empty;
                string extension          = string.Empty;
                string fileName           = string.Empty;
                string[] fileArray        = Directory.GetFiles(currentParameters.ApplicationCodeDirectory);  
                foreach (string fileStr in fileArray)
                {
                    filenamestr           = fileStr.ToString();
                    extension             = Path.GetExtension(filenamestr);
                    fileName              = Path.GetFileName(filenamestr);
                    if (extension.ToUpper() == ".XML")
                    {
                        string privateCopyFile = currentParameters.currentUserPrivateDataDirectory + fileName.ToString();
                        // Existing private copies are never overwritten, so changes made to those
                        // files survive another copy run.
                        if (File.Exists(privateCopyFile) == false)
                        { 
                            File.Copy(filenamestr, privateCopyFile);
                        }
                    }
                }
                

            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "copyFilesToUserPrivateDirectory()", ex.Message.ToString());
            }

        }
        public static void getAppTextsIntoList(string inputTextFile)
        {
            try
            {
                string inFile = inputTextFile.ToString();
                if (File.Exists(inFile))
                {

                    foreach (XElement xE in XElement.Load(inFile).Elements())
                    {   XElement text_short = xE.Element("text_short");
                        string short_text = text_short.Value;
                      
                    }
                }
            }
            catch (Exception ex)
            {
                Log.applogg(4, programName, "getAppTextsIntoList()", ex.Message.ToString());
            }

        }

        public static void saveLanguageFile()
        {
        }

    }


}
