/*
 * Keeps the application's settings and language texts in static state and loads them at startup.
 * getApplicationparameters reads a per-user XML config into a TextParameters object, or builds
 * defaults from WPF and WinForms control colors and saves them with saveApplicationParameters. It
 * then builds the two language DataTables, picks the current language's text file, loads the
 * language list into LanguageFiles and fills the parallel text arrays through getAppText. The text
 * arrays are indexed by each text's TEXT_ID number, so a text is looked up by that number.
 * SaveLanguageFiles writes LanguageFiles back in a form getLanguageFiles reads again, and each
 * method with a body catches its own exceptions and logs them at severity 4 instead of passing
 * them on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using TextBox = System.Windows.Controls.TextBox;


namespace LanguageTexts
{
    /// <summary>
    /// Application properties saved to xml file
    /// </summary>
    public static class Parameters 
    {   /// <summary>
        /// Name of app text file
        /// </summary>
        public static string applicationTextFile = null;
        /// <summary>
        /// Set by getLanguages to the text file of the row whose code matches the configured
        /// language, and read by getAppText; it stays null when no row matches.
        /// </summary>
        public static string currentApplicationTextFile = null;

        /// <summary>
        /// Replaced by a fresh instance at the start of getApplicationparameters and written out as
        /// a whole by saveApplicationParameters.
        /// </summary>
        public static TextParameters currentParameters = new TextParameters();
        public static bool TextContentChanged = false;

        /// <summary>
        /// Langauge text arrays
        /// </summary>
        public static Int64[] LanguageTextNumberArray;
        /// <summary>
        /// Parallel arrays: the same index holds the same text's number, short, long, description,
        /// tooltip, help and note text. They are null until getAppText allocates them.
        /// </summary>
        public static string[] ShortTextArray;
        public static string[] LongTextArray;
        public static string[] DescriptionTextArray;
        public static string[] ToolTipTextArray;
        public static string[] HelpTextArray;
        public static string[] NoteTextArray;
        /// <summary>
        /// Holds the single default row that getLanguages adds when no languages file exists.
        /// </summary>
        public static DataRow newLanguagesRow;

        public static bool createNewLanguage = false;
        /// <summary>
        /// Gates SaveLanguageFiles; while this is false, that method writes nothing.
        /// </summary>
        public static bool saveLanguagesLanguages = false;
        public static string newLanguageFileName = "";

        public static List<Texts> TextsList = new List<Texts>();
        public static Languages selectedLanguage = new Languages();
        /// <summary>
        /// Gets the same columns as LanguagesTable in CreateTables; nothing in this class adds rows
        /// to it.
        /// </summary>
        public static DataTable LanguagesToEditTable = new DataTable("Languages");

        /// <summary>
        /// Nineteen slots, filled by position from severityCodesTextString split on ';'. A string
        /// with more than 19 parts overruns the array and throws, and the surrounding catch then
        /// skips the rest of the loading.
        /// </summary>
        public static string[] severityCodesText = new string[19];
        static string programName = "Parameters";


        public static string startedFromApplication = String.Empty;

        /// <summary>
        /// Both fields start with the same path; getLanguages replaces languagesFile with
        /// LanguagesLanguages.xml in the current directory before it reads anything.
        /// </summary>
        public static string languagesToEditFile = System.Environment.CurrentDirectory.ToString() + "\\LanguageTextLanguages.xml";
        public static string languagesFile = System.Environment.CurrentDirectory.ToString() + "\\LanguageTextLanguages.xml";
        
        /// <summary>
        /// Ends with a backslash, so file names are appended directly, as in the config and log
        /// paths built below.
        /// </summary>
        public static string currentUserPrivateDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarnevikMeter\\";

        /// <summary>
        /// Set by getLanguages; getAppText loads texts only while this is true.
        /// </summary>
        public static bool islanguageFound = false;
        public static int currentLanguageNumber = -1;
        public static int selectedLanguage_id = -1;
        public static string ApplicationFont = "[Font: Name=Courier New, Size=9,75, Units=3, GdiCharSet=0, GdiVerticalFont=False]";
        public static string currentLanguageCode = "";

        public static string currentLanguageDirectory = Environment.CurrentDirectory.ToString();
        public static string currentLanguageFile = "";

        /// <summary>
        /// Has no columns until CreateTables runs, and getLanguages needs those columns for ReadXml
        /// and NewRow.
        /// </summary>
        public static DataTable LanguagesTable = new DataTable("Languages");
        /// <summary>
        /// Y keeps the text box passed to getApplicationparameters; the default branch takes the
        /// text box colors from its brushes.
        /// </summary>
        public static TextBox Y;
        /// <summary>
        /// Filled by getLanguageFiles with full text-file paths and written back by
        /// SaveLanguageFiles.
        /// </summary>
        public static List<Languages> LanguageFiles = new List<Languages>();

        /// <summary>
        /// Get application parameteres passed from from the Parameters xml file. Default valuers are used if the file do not exist
        /// </summary>
        /// <param name="T"></param>
        public static void getApplicationparameters(TextBox T)
        {
            // Runs in a fixed order: settings are read or defaulted first, then the tables are
            // built, the language is matched, the language list is loaded and the texts are read.
            // Each step depends on state set by the one before it. An exception anywhere stops the
            // remaining steps and is only logged.
            try
            {
                // Must be set before the default branch, which reads Y.Foreground and
                // Y.Background.
                Y = T;

                string key = "";
                string nextValue = "";
                // A new object, so values from an earlier call don't carry over; properties absent
                // from the file keep their type defaults (null, 0, false).
                currentParameters = new TextParameters();

                T.Text.ToString();

                // Sets the path before the file check, and the default branch also writes to it. A
                // config file that holds its own applicationConfigurationFile element replaces it,
                // so later saves go to that path.
                currentParameters.applicationConfigurationFile = currentUserPrivateDataDirectory + "LanguageTextApplicationConfig.xml";
                // CreateDirectory does nothing if the folder exists; it is needed so the default
                // branch can create the config file in it.
                Directory.CreateDirectory(currentUserPrivateDataDirectory);
                string configFileName = currentParameters.applicationConfigurationFile.ToString();

                if (File.Exists(configFileName))
                {
                    var xdoc = XElement.Load(configFileName);
                    int i;
                    int n;

                    // Each direct child of the root is one setting, matched case-sensitively by
                    // element name. XmlSerializer writes TextParameters properties under these
                    // same names, so a saved file reads back, and unknown names are ignored.
                    foreach (XElement element in xdoc.Elements())
                    {
                        i = 0;
                        key = element.Name.ToString();
                        nextValue = element.Value.ToString();

                        if (key == "logSeverityGreatherThan")
                        {
                            // Int32.Parse throws on a non-numeric value. The catch then skips the
                            // remaining elements and every step after the file read.
                            currentParameters.logSeverityGreatherThan = Int32.Parse(nextValue.ToString());
                        }
                        else if (key == "applicationConfigurationFile")
                        {
                            currentParameters.applicationConfigurationFile = nextValue.ToString();
                        }
                        else if (key == "ApplicationCommonDataDirectory")
                        {
                            currentParameters.ApplicationCommonDataDirectory = nextValue.ToString();
                        }
                        else if (key == "ApplicationCodeDirectory")
                        {
                            currentParameters.ApplicationCodeDirectory = nextValue.ToString();
                        }
                        else if (key == "ApplicationDirectory")
                        {
                            currentParameters.ApplicationDirectory = nextValue.ToString();
                        }
                        else if (key == "ApplicationPrivateDataDirectory")
                        {
                            currentParameters.ApplicationPrivateDataDirectory = nextValue.ToString();
                        }

                        else if (key == "ApplicationLogFile")
                        {
                            currentParameters.ApplicationLogFile = nextValue.ToString();
                        }

                        else if (key == "ApplicationLanguagesFile")
                        {
                            currentParameters.ApplicationLanguagesFile = nextValue.ToString();
                        }

                        else if (key == "ApplicationOwner")
                        {
                            currentParameters.ApplicationOwner = nextValue.ToString();
                        }

                        else if (key == "ConfigComments")
                        {
                            currentParameters.ConfigComments = nextValue.ToString();
                        }

                        else if (key == "textBoxForegroundColor")
                        {
                            currentParameters.textBoxForegroundColor = nextValue.ToString();
                        }

                        else if (key == "textBoxBackgroundColor")
                        {
                            currentParameters.textBoxBackgroundColor = nextValue.ToString();
                        }

                        else if (key == "topGridBackgroundColor")
                        {
                            currentParameters.topGridBackgroundColor = nextValue.ToString();
                        }

                        else if (key == "TopToolBarBackgroundColor")
                        {
                            currentParameters.TopToolBarBackgroundColor = nextValue.ToString();
                        }

                        else if (key == "menuBarBackgroundColor")
                        {
                            currentParameters.menuBarBackgroundColor = nextValue.ToString();
                        }

                        else if (key == "labelForegroundColor")
                        {
                            currentParameters.labelForegroundColor = nextValue.ToString();
                        }

                        else if (key == "labelBackgroundColor")
                        {
                            currentParameters.labelBackgroundColor = nextValue.ToString();
                        }
                        else if (key == "buttonForegroundColor")
                        {
                            currentParameters.buttonForegroundColor = nextValue.ToString();
                        }

                        else if (key == "buttonBackgroundColor")
                        {
                            currentParameters.buttonBackgroundColor = nextValue.ToString();
                        }


                        else if (key == "backGroundCanvasColor")
                        {
                            currentParameters.backGroundCanvasColor = nextValue.ToString();
                        }
                        else if (key == "dataGridBackgroundColor")
                        {
                            currentParameters.dataGridBackgroundColor = nextValue.ToString();
                        }

                        else if (key == "dataGridForegroundColor")
                        {
                            currentParameters.dataGridForegroundColor = nextValue.ToString();
                        }
                        else if (key == "severityCodesTextString")
                        {
                            // n restarts at 0, so the split parts always fill slots from the
                            // beginning.
                            n = 0;

                            string[] s = nextValue.Split(';');

                            currentParameters.severityCodesTextString = nextValue.ToString();
                            // Example: "Info;Warn" fills slots 0 and 1 and leaves the rest as they
                            // were. A string saved by saveApplicationParameters has 19 parts and
                            // fills all 19 slots exactly.
                            foreach (string x in s)
                            {
                                severityCodesText[n] = x;
                                n++;
                            }
                        }

                        else if (key == "numberOfFilesInMRU_List")
                        {
                            currentParameters.numberOfFilesInMRU_List = Int32.Parse(nextValue.ToString());
                        }

                        else if (key == "Font")
                        {
                            currentParameters.Font = nextValue.ToString();
                        }
                        else if (key == "askToSaveBeforeQuit")
                        {
                            currentParameters.askToSaveBeforeQuit = Boolean.Parse(nextValue.ToString());
                        }

                        else if (key == "showWelcomWindow")
                        {
                            currentParameters.showWelcomWindow = Boolean.Parse(nextValue.ToString());
                        }

                        else if (key == "showUserTerms")
                        {
                            currentParameters.showUserTerms = Boolean.Parse(nextValue.ToString());
                        }
                        else if (key == "showMenuBar")
                        {
                            currentParameters.showMenuBar = Boolean.Parse(nextValue.ToString());
                        }

                        else if (key == "showToolBar")
                        {
                            currentParameters.showToolBar = Boolean.Parse(nextValue.ToString());
                        }

                        else if (key == "isLabelBackground_Transeperant")
                        {
                            currentParameters.isLabelBackground_Transeperant = Boolean.Parse(nextValue.ToString());
                        }

                        else if (key == "productLicenceKey")
                        {
                            currentParameters.productLicenceKey = nextValue.ToString();
                        }

                        else if (key == "currentLanguageName")
                        {
                            currentParameters.currentLanguageName = nextValue.ToString();
                        }
                        else if (key == "currentLanguageCode")
                        {
                            currentParameters.currentLanguageCode = nextValue.ToString();
                        }

                        else if (key == "numberOfStartups")
                        {
                            // Read and then incremented in memory, so a stored 4 becomes 5. It
                            // reaches the file only when saveApplicationParameters is called.
                            currentParameters.numberOfStartups = Int32.Parse(nextValue.ToString());
                            currentParameters.numberOfStartups = currentParameters.numberOfStartups + 1;
                        }
                        i++;

                    }
                }
                else
                {
                    // No config file exists: every setting gets a default, and the result is saved
                    // at the end of this branch.
                    currentParameters.logSeverityGreatherThan = -1;
                    currentParameters.applicationConfigurationFile = currentUserPrivateDataDirectory + "LanguageTextApplicationConfig.xml";
                    currentParameters.ApplicationCodeDirectory = System.Environment.CurrentDirectory.ToString() + "\\";
                    currentParameters.ApplicationDirectory = System.Environment.CurrentDirectory.ToString() + "\\";
                    currentParameters.ApplicationCommonDataDirectory = currentUserPrivateDataDirectory;
                    currentParameters.ApplicationCodeDirectory = System.Environment.CurrentDirectory.ToString() + "\\";
                    currentParameters.ApplicationPrivateDataDirectory = currentUserPrivateDataDirectory;
                    currentParameters.ApplicationLogFile = currentUserPrivateDataDirectory + "LanguageTextAppLog.log";
                    currentParameters.ApplicationLanguagesFile = currentUserPrivateDataDirectory + "LanguageTextLanguages.xml";
                    currentParameters.ApplicationOwner = "www.dormera.example";
                    currentParameters.ConfigComments = "No comments";
                    // Seven names fill slots 0 to 6; slots 7 to 18 keep whatever they held, null
                    // on a first run.
                    currentParameters.severityCodesTextString = "Information;Notice;Warning;Exception;Error;Fatal error;Diaster";
                    int n = 0;
                    foreach (string x in currentParameters.severityCodesTextString.Split(';'))
                    {
                        severityCodesText[n] = x;
                        n++;
                    }
                    currentParameters.numberOfFilesInMRU_List = 1;
                    currentParameters.Font = "[Font: Name=Courier New; Size=9,75; Units=3; GdiCharSet=1; GdiVerticalFont=False]";
                    currentParameters.askToSaveBeforeQuit = true;
                    currentParameters.showWelcomWindow = true;
                    currentParameters.showUserTerms = true;
                    currentParameters.productLicenceKey = "No userkey added";
                    currentParameters.currentLanguageName = "Norsk";
                    currentParameters.currentLanguageCode = "NOB";
                    currentParameters.numberOfStartups = 1;
                    currentParameters.showMenuBar = true;
                    currentParameters.showToolBar = true;
                    currentParameters.isLabelBackground_Transeperant = true;

                    TextBox x1 = new System.Windows.Controls.TextBox();
                    // SolidColorBrush.ToString gives the color as #AARRGGBB text, the format all
                    // the color settings are stored in.
                    currentParameters.textBoxForegroundColor = Y.Foreground.ToString();
                    currentParameters.textBoxBackgroundColor = Y.Background.ToString();

                    System.Windows.Media.BrushConverter Conv = new BrushConverter();
                    System.Windows.Media.Brush Z;
                    Z = (System.Windows.Media.Brush)Conv.ConvertFromString(currentParameters.textBoxForegroundColor.ToString());

                    // BrushConverter parses that color text back into a brush, and its ToString
                    // gives the same text. The top grid therefore starts with the text box
                    // background color.
                    Z = (System.Windows.Media.Brush)Conv.ConvertFromString(Y.Background.ToString());
                    currentParameters.topGridBackgroundColor = Z.ToString();

                    Z = (System.Windows.Media.Brush)Conv.ConvertFromString("#FFEEF5FD");
                    currentParameters.TopToolBarBackgroundColor = Z.ToString();

                    Z = (System.Windows.Media.Brush)Conv.ConvertFromString("#FFF78282");
                    currentParameters.menuBarBackgroundColor = Z.ToString();

                    // A new Label supplies WPF's default label foreground.
                    System.Windows.Controls.Label L1 = new System.Windows.Controls.Label();
                    Z = (System.Windows.Media.Brush)Conv.ConvertFromString(L1.Foreground.ToString());
                    currentParameters.labelForegroundColor = Z.ToString();


                    // XmlSerializer leaves out null string properties, so this setting is missing
                    // from the saved file and stays null after reloading.
                    currentParameters.labelBackgroundColor = null;

                    // The WinForms Button's default colors are copied component by component into
                    // WPF brushes on x1, so they are stored in the same #AARRGGBB text as the
                    // other colors.
                    System.Windows.Forms.Button BF1 = new System.Windows.Forms.Button();
                    System.Drawing.Color B1 = BF1.ForeColor;
                    System.Drawing.Color B2 = BF1.BackColor;

                    x1.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(B1.A, B1.R, B1.G, B1.B));
                    currentParameters.buttonForegroundColor = x1.Foreground.ToString();
                    x1.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(B2.A, B2.R, B2.G, B2.B));
                    currentParameters.buttonBackgroundColor = x1.Background.ToString();


                    // ColorConverter turns a named color into a Color, and Color.ToString gives
                    // its #AARRGGBB text.
                    System.Windows.Media.Color bgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("YellowGreen");
                    currentParameters.backGroundCanvasColor = bgroundColor.ToString();


                    System.Windows.Media.Color dgridBgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("White");
                    currentParameters.dataGridBackgroundColor = dgridBgroundColor.ToString();


                    System.Windows.Media.Color dgridFgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Black");
                    currentParameters.dataGridForegroundColor = dgridFgroundColor.ToString();

                    // Writing the defaults at once means the next start takes the file-reading
                    // branch.
                    Parameters.saveApplicationParameters();
                }

                // CreateTables must come before getLanguages, which reads rows into those columns.
                // getLanguages sets islanguageFound and currentApplicationTextFile, which
                // getAppText needs. getLanguageFiles uses ApplicationLanguagesFile and
                // ApplicationPrivateDataDirectory from the settings loaded above.
                CreateTables();
                getLanguages();
                verifyInputParameters();

                getLanguageFiles();

                getAppText();
            }
            catch (Exception e)
            {
                // Logged at severity 4 under this class's name; whatever had not run yet stays
                // unloaded.
                Log.applogg(4, programName, "getApplicationparameters(catch(99))", e.Message.ToString());
            }
        }






        /// <summary>
        /// Check parameters 
        /// </summary>
        private static void verifyInputParameters()
        {

        }


        /// <summary>
        /// Save application parameters to the Parameters xml file
        /// </summary>
        public static void saveApplicationParameters()
        {
            var stringWriter = string.Empty;
            StringWriter result = new StringWriter();
            string xml = string.Empty;
            string severityCodesTextCommaSeparated = string.Empty;
            try
            {
                // Joins all 19 slots, with null slots giving empty parts. Example: slots "A" and
                // "B" plus 17 nulls give "A;B" followed by 17 more semicolons after the trailing
                // one is removed, which splits back into 19 parts.
                var builder = new StringBuilder();
                foreach (var severityCode in severityCodesText)
                {
                    builder.Append(severityCode);
                    builder.Append(';');
                }
                // Drops the last separator. The array always has 19 slots, so the builder is never
                // empty here.
                var severityCodesTextString = builder.ToString().Remove(builder.Length - 1, 1);
                currentParameters.severityCodesTextString = severityCodesTextString.ToString();


                // Writes a TextParameters root with one child element per property, using the
                // names the reading loop in getApplicationparameters matches.
                XmlSerializer Serializer = new XmlSerializer(typeof(TextParameters));
                // StreamWriter replaces any existing file. Its folder must already exist, which
                // getApplicationparameters ensures for the default path.
                TextWriter FileWriter = new StreamWriter(currentParameters.applicationConfigurationFile);
                Serializer.Serialize(FileWriter, currentParameters);
                FileWriter.Close();
            }
            catch (Exception e)
            {
                Log.applogg(4, programName, "saveApplicationParameters()", e.Message.ToString());
            }
        }



        /// <summary>
        /// Populate text arrays from the current language text file
        /// </summary>
        public static void getAppText()
        {
            string elementName = " ";
            int i = 0;

            try
            {
                // Reallocated on every call, so texts from a previously loaded language are
                // dropped. Valid text numbers are 0 to 1199.
                LanguageTextNumberArray = new Int64[1200];
                ShortTextArray = new string[1200];
                LongTextArray = new string[1200];
                ToolTipTextArray = new string[1200];
                HelpTextArray = new string[1200];
                DescriptionTextArray = new string[1200];
                NoteTextArray = new string[1200];
                i = 0;
                // Every slot is reset, so looking up a number the file lacks gives 0 or an empty
                // string instead of null.
                for (; i < 1200; i++)
                {
                    LanguageTextNumberArray[i] = 0;
                    ShortTextArray[i] = "";
                    LongTextArray[i] = "";

                    DescriptionTextArray[i] = "";
                    ToolTipTextArray[i] = "";
                    HelpTextArray[i] = "";
                    NoteTextArray[i] = "";

                }

                // Both a matched language and an existing file are required; otherwise the arrays
                // stay empty and no error is raised.
                if (islanguageFound && System.IO.File.Exists(currentApplicationTextFile))
                {
                    #region Read source language and load into arrays
                    XmlTextReader reader = new XmlTextReader(currentApplicationTextFile);
                    // With no resolver, external DTDs and entities in the text file are not
                    // fetched.
                    reader.XmlResolver = null;
                    i = 0;
                    // n holds the number from the most recent TEXT_ID, and each text element after
                    // it is stored under that number. Text elements before the first TEXT_ID go to
                    // slot 0.
                    Int64 n = 0;

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element: // The node is an element.

                                // The name is kept until the next start tag, so each text node is
                                // assigned to the element that opened last. Names are upper-cased
                                // before comparing, so tag case does not matter.
                                elementName = reader.Name;
                                if (elementName.ToUpper().CompareTo("TEXT_ID") == 0)
                                {
                                    // i only counts TEXT_ID elements and plays no part in
                                    // indexing.
                                    i++;
                                }
                                while (reader.MoveToNextAttribute()) // Skip the attributes.
                                {
                                }
                                break;
                            case XmlNodeType.Text: // Store the text of the element.
                                if (elementName.ToUpper().CompareTo("TEXT_ID") == 0)
                                {
                                    // Example: <TEXT_ID>42</TEXT_ID> followed by
                                    // <TEXT_SHORT>Open</TEXT_SHORT> sets
                                    // LanguageTextNumberArray[42] to 42 and ShortTextArray[42] to
                                    // "Open". A number outside 0 to 1199 or non-numeric text
                                    // throws, the catch logs it, and reading stops with the texts
                                    // already stored kept.
                                    n = Int64.Parse(reader.Value);
                                    LanguageTextNumberArray[n] = Int64.Parse(reader.Value);
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_SHORT") == 0)
                                {
                                    // A later entry with the same TEXT_ID overwrites the earlier
                                    // text in that slot.
                                    ShortTextArray[n] = reader.Value;
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_LONG") == 0)
                                {
                                    LongTextArray[n] = reader.Value;
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_DESCRIPTION") == 0)
                                {
                                    DescriptionTextArray[n] = reader.Value;
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_TOOLTIP") == 0)
                                {
                                    ToolTipTextArray[n] = reader.Value;
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_HELP") == 0)
                                {
                                    HelpTextArray[n] = reader.Value;
                                }

                                if (elementName.ToUpper().CompareTo("TEXT_NOTE") == 0)
                                {
                                    NoteTextArray[n] = reader.Value;
                                }
                                break;

                            // End tags leave elementName as it is; the next start tag replaces it.
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }

                    reader.Close();
                    #endregion
                }
            }
            catch (Exception e)
            {
                Log.applogg(4, programName, "getAppText()", e.Message.ToString());
            }
        }

        /// <summary>
        /// Adds the same seven columns to both language tables. languages_id auto-increments by 1
        /// from the default seed of 0, so added rows get 0, 1, 2 and so on. The column names are
        /// the element names the language XML is read by.
        /// </summary>
        private static void CreateTables()
        {
            try
            {
                DataColumn D0 = LanguagesTable.Columns.Add("languages_id", typeof(Int32));
                D0.AutoIncrement = true;
                D0.AutoIncrementStep = 1;

                DataColumn D8 = LanguagesTable.Columns.Add("languages_code", typeof(string));
                DataColumn D1 = LanguagesTable.Columns.Add("languages_language", typeof(string));
                DataColumn D2 = LanguagesTable.Columns.Add("languages_description", typeof(string));
                DataColumn D3 = LanguagesTable.Columns.Add("languages_textFile", typeof(string));
                DataColumn D4 = LanguagesTable.Columns.Add("languages_status", typeof(string));
                DataColumn D5 = LanguagesTable.Columns.Add("languages_ThreeLettersCode", typeof(string));

                DataColumn E0 = LanguagesToEditTable.Columns.Add("languages_id", typeof(Int32));
                E0.AutoIncrement = true;
                E0.AutoIncrementStep = 1;

                DataColumn E8 = LanguagesToEditTable.Columns.Add("languages_code", typeof(string));
                DataColumn E1 = LanguagesToEditTable.Columns.Add("languages_language", typeof(string));
                DataColumn E2 = LanguagesToEditTable.Columns.Add("languages_description", typeof(string));
                DataColumn E3 = LanguagesToEditTable.Columns.Add("languages_textFile", typeof(string));
                DataColumn E4 = LanguagesToEditTable.Columns.Add("languages_status", typeof(string));
                DataColumn E5 = LanguagesToEditTable.Columns.Add("languages_ThreeLettersCode", typeof(string));
            }

            catch (Exception e)
            {
                Log.applogg(4, programName, "CreateTables()", e.Message.ToString());
            }

        }

        /// <summary>
        /// Loads the language list into LanguagesTable, or a single default row when there is no
        /// file, and then selects the row whose code equals the configured language code.
        /// </summary>
        private static void getLanguages()
        {

            try
            {
                // Replaces the initial value of languagesFile, so the list is always read from the
                // current directory.
                languagesFile = System.Environment.CurrentDirectory.ToString() + "\\LanguagesLanguages.xml";

                if (File.Exists(languagesFile))
                {
                    // ReadXml adds the file's rows into the columns made by CreateTables, which is
                    // why CreateTables has to run first.
                    LanguagesTable.ReadXml(languagesFile);
                }
                else
                {
                    newLanguagesRow = LanguagesTable.NewRow();

                    newLanguagesRow["languages_code"] = "Default";
                    newLanguagesRow["languages_language"] = "Default";
                    newLanguagesRow["languages_description"] = "Description of default lanuage";
                    // startedFromApplication starts empty, so the default text file is by default
                    // just a file name, resolved against the current directory.
                    newLanguagesRow["languages_textFile"] = startedFromApplication.ToString() + "Languages_default.xml";
                    newLanguagesRow["languages_status"] = "";
                    newLanguagesRow["languages_ThreeLettersCode"] = "";
                    // Adding the row assigns its auto-increment languages_id.
                    LanguagesTable.Rows.Add(newLanguagesRow);
                }

                // Cleared first, so a previous match does not survive when no row matches now.
                islanguageFound = false;
                foreach (DataRow dr in LanguagesTable.Rows)
                {
                    int languages_id = Int32.Parse(dr[0].ToString());
                    string languages_language = dr["languages_language"].ToString();

                    // Plain, case-sensitive string equality, and the first matching row wins. With
                    // only the default row, a match needs the configured code to be exactly
                    // "Default", and the code the default settings use is not.
                    if (dr["languages_code"].ToString() == currentParameters.currentLanguageCode)
                    {
                        islanguageFound = true;
                        // The matched row's text file becomes the path getAppText reads.
                        currentApplicationTextFile = dr["languages_textFile"].ToString();
                        applicationTextFile = dr["languages_textFile"].ToString();
                        break;
                    }

                }


            }


            catch (Exception e)
            {
                Log.applogg(4, programName, "CreateTables()", e.Message.ToString());
            }

        }


        private static void getLanguageFiles()
        {
            try
            {
                // ApplicationLanguagesFile comes from the loaded settings, so this has to run
                // after getApplicationparameters has filled them.
                string fileNameLanguages = currentParameters.ApplicationLanguagesFile.ToString();
                // Cleared first, so reading the list again gives each language once.
                LanguageFiles.Clear();
                if (File.Exists(fileNameLanguages))
                {
                    var xDoc = XElement.Load(fileNameLanguages);
                    // Each child of the root is one language; the root's own name is not checked.
                    // A child lacking any of the seven elements makes Element return null and
                    // throw, and the catch keeps only the languages read before it.
                    foreach (XElement element in xDoc.Elements())
                    {
                        {
                            // A text file saved outside the private folder is stored with its full path.
                            string textFile = element.Element("languages_textFile").Value.ToString();
                            // Example: with ApplicationPrivateDataDirectory "D:\data\", a stored
                            // "fr.xml" becomes "D:\data\fr.xml", while a rooted "E:\texts\fr.xml"
                            // is kept as it is. The prefix is joined without a separator, so the
                            // directory must end with one, as the default does.
                            LanguageFiles.Add(
                                new Languages
                                {
                                    languages_id = Int32.Parse(element.Element("languages_id").Value.ToString()),
                                    languages_code = element.Element("languages_code").Value.ToString(),
                                    languages_language = element.Element("languages_language").Value.ToString(),
                                    languages_description = element.Element("languages_description").Value.ToString(),
                                    languages_textFile = Path.IsPathRooted(textFile) ? textFile : currentParameters.ApplicationPrivateDataDirectory.ToString() + textFile,
                                    languages_status = element.Element("languages_status").Value.ToString(),
                                    languages_ThreeLettersCode = element.Element("languages_ThreeLettersCode").Value.ToString()
                                });

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.applogg(4, programName, "getLanguageFiles()", e.Message.ToString());
            }
        }
        /// <summary>
        /// Writes LanguageFiles to ApplicationLanguagesFile as XML, but only while
        /// saveLanguagesLanguages is true.
        /// </summary>
        public static void SaveLanguageFiles()
        {
            try
            {
                if (saveLanguagesLanguages == true)
                {
                    // Written to the ApplicationLanguagesFile that getLanguageFiles reads. That reader
                    // puts ApplicationPrivateDataDirectory in front of each text file, so the text
                    // files are stored without it.
                    string filename = currentParameters.ApplicationLanguagesFile.ToString();
                    string newFileName = currentLanguageDirectory.ToString() + "\\" + currentLanguageFile.ToString();
                    string privateDirectory = currentParameters.ApplicationPrivateDataDirectory.ToString();
                    // Copies are saved, so LanguageFiles keeps its full paths in memory after
                    // saving.
                    List<Languages> languagesToSave = new List<Languages>();
                    foreach (Languages language in LanguageFiles)
                    {
                        string textFile = language.languages_textFile.ToString();
                        // Example: "D:\data\fr.xml" with private directory "D:\data\" is saved as
                        // "fr.xml", which getLanguageFiles turns back into the same full path.
                        // Paths outside that directory are saved in full.
                        if (textFile.StartsWith(privateDirectory)) { textFile = textFile.Substring(privateDirectory.Length); }
                        languagesToSave.Add(new Languages
                        {
                            languages_id = language.languages_id,
                            languages_status = language.languages_status,
                            languages_code = language.languages_code,
                            languages_ThreeLettersCode = language.languages_ThreeLettersCode,
                            languages_language = language.languages_language,
                            languages_textFile = textFile,
                            languages_description = language.languages_description
                        });
                    }

                    // XmlSerializer writes the list with one Languages element per entry, the
                    // per-entry layout getLanguageFiles walks through.
                    XmlSerializer xsSubmit = new XmlSerializer(typeof(List<Languages>));

                    // StreamWriter replaces any existing languages file.
                    TextWriter Textfile = new StreamWriter(filename);
                    xsSubmit.Serialize(Textfile, languagesToSave);
                    Textfile.Close();
                }
            }
            catch (Exception e)
            {
                Log.applogg(4, programName, "SaveTexts()", e.Message.ToString());
            }
        }
    }
    /// <summary>
    /// The settings saved by saveApplicationParameters and read back by getApplicationparameters.
    /// XmlSerializer maps each public property to an element of the same name. Colors are kept as
    /// #AARRGGBB text, and severityCodesTextString is the ';'-joined form of
    /// Parameters.severityCodesText.
    /// </summary>
    public class TextParameters
    {
        public int logSeverityGreatherThan { get; set; }
        public string applicationConfigurationFile { get; set; }
        public string ApplicationCommonDataDirectory { get; set; }
        public string ApplicationCodeDirectory { get; set; }
        public string ApplicationPrivateDataDirectory { get; set; }
        public string ApplicationLogFile { get; set; }
        public string ApplicationLanguagesFile { get; set; }
        public string ApplicationOwner { get; set; }
        public string ApplicationDirectory { get; set; }
        public string ConfigComments { get; set; }
        public string severityCodesTextString { get; set; }
        public int numberOfFilesInMRU_List { get; set; }
        public string Font { get; set; }
        public bool askToSaveBeforeQuit { get; set; }
        public bool showWelcomWindow { get; set; }
        public bool showUserTerms { get; set; }
        public bool showMenuBar { get; set; }
        public bool showToolBar { get; set; }
        public bool isLabelBackground_Transeperant { get; set; }
        public string productLicenceKey { get; set; }
        public string currentLanguageName { get; set; }
        public string currentLanguageCode { get; set; }
        public int numberOfStartups { get; set; }
        public string textBoxForegroundColor { get; set; }
        public string textBoxBackgroundColor { get; set; }
        public string topGridBackgroundColor { get; set; }
        public string TopToolBarBackgroundColor { get; set; }
        public string menuBarBackgroundColor { get; set; }
        public string labelForegroundColor { get; set; }
        public string labelBackgroundColor { get; set; }
        public string buttonForegroundColor { get; set; }
        public string buttonBackgroundColor { get; set; }
        public string backGroundCanvasColor { get; set; }

        public string dataGridBackgroundColor { get; set; }
        public string dataGridForegroundColor { get; set; }


    }
}
