/*
 * Window that lists the language files from Parameters.LanguageFiles and acts on the selected row:
 * it can load that file's XML texts into Parameters.TextsList for editing, copy the file beside
 * itself, or create a new empty language file. Results are passed back through static Parameters
 * fields rather than return values, such as selectedLanguage, TextsList, currentLanguageFile and
 * the new-language flags. The constructor styles the controls from the current parameters, applies
 * translated captions, then binds the grid. Each step catches its own exceptions and logs them
 * with severity 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.IO;
using LanguageTexts;

namespace LanguageTexts
{
    /// <summary>
    /// Interaction logic for SelectLanguage.xaml
    /// </summary>
    public partial class SelectLanguage : Window
    {
        private static string programName = "SelectLanguage";
        // Create class instance for selected language
        private Languages selectedLanguage = new Languages();

        public SelectLanguage()
        {
            
            InitializeComponent();
            // Each of these three calls has its own try, so a failure while setting colors or
            // captions does not stop the grid from being bound.
            setColors();
            setLanguageText();
            getLanguageFiles();
        }

        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
            this.Close();
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "button_Cancel_Click()", eX.Message.ToString());
            }

        }

        /// <summary>
        /// Get language files
        /// </summary>
        private void getLanguageFiles()
        {
            try
            {
                // Binds the grid to the shared list and selects the first row, so the action
                // buttons have a row to work with by default.
                dataGridLanguages.ItemsSource = Parameters.LanguageFiles;
                dataGridLanguages.SelectedIndex = 0;
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "getLanguageFiles()", eX.Message.ToString());
            }
        }

        private void dataGridLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            try
            {
            object item = dataGridLanguages.SelectedItem;
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "dataGridLanguages_SelectionChanged()", eX.Message.ToString());
            }
        }

        private void Button_Select_To_Edit_Click(object sender, RoutedEventArgs e)
        {
            string sFile = string.Empty;
            
            try
            {
            object item = dataGridLanguages.SelectedItem;
            selectedLanguage = item as Languages;
            // Parameters.selectedLanguage is assigned before the file path is read, so with no row
            // selected it becomes null and the next line throws into the catch.
            Parameters.selectedLanguage = selectedLanguage;
            sFile = selectedLanguage.languages_textFile.ToString();
            // TextsList is replaced before the existence check, so a missing file leaves an empty
            // list and the window stays open.
            Parameters.TextsList = new List<Texts>();
            Parameters.currentLanguageFile = selectedLanguage.languages_textFile.ToString();
            if (File.Exists(sFile))
            {
                XDocument xdoc = XDocument.Load(sFile);
                // Reads each element one level below the document root; each must contain all
                // eight child elements, with text_id and text_language_id holding integers. A
                // missing child or a non-numeric id throws and stops the loop; the entries read so
                // far stay in TextsList and the window stays open.
                foreach (var title in xdoc.Elements().Elements())
                {

                    string defaultLongText = title.Element("text_long").Value;
                    Parameters.TextsList.Add(new Texts()
                    {
                        text_id = Int32.Parse(title.Element("text_id").Value.ToString()),
                        text_language_id = Int32.Parse(title.Element("text_language_id").Value.ToString()),
                        text_short = title.Element("text_short").Value.ToString(),
                        text_long = title.Element("text_long").Value.ToString(),
                        text_tooltip = title.Element("text_tooltip").Value.ToString(),
                        text_help = title.Element("text_help").Value.ToString(),
                        text_description = title.Element("text_description").Value.ToString(),
                        text_note = title.Element("text_note").Value.ToString()
                    }
                        );
                }
                // Reached only after the whole file has been read, so the window closes only on a
                // complete load.
                button_Cancel_Click(null, null);
            }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Select_To_Edit_Click()", eX.Message.ToString());
            }

        }

        private void Button_CreateNew_Based_on_This_Click(object sender, RoutedEventArgs e)
        {
            string sWorkingDirectory = string.Empty;
            try
            {
                object item = dataGridLanguages.SelectedItem;
                selectedLanguage = item as Languages;
                sWorkingDirectory = selectedLanguage.languages_textFile.ToString();
                FileInfo fi = new FileInfo(sWorkingDirectory.ToString());
                var name = fi.Name.ToString();
                // The suffix follows the full name, extension included, so texts.xml is copied to
                // texts.xml_copy in the same directory.
                name += "_copy";
                var directory = fi.DirectoryName.ToString();
                // The true argument overwrites a copy left by an earlier click.
                System.IO.File.Copy(fi.FullName, System.IO.Path.Combine(directory, name.ToString()), true);
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_CreateNew_Based_on_This_Click()", eX.Message.ToString());
            }
        }

        private void setColors()
        {
            try
            {
                var converter = new System.Windows.Media.BrushConverter();
                // BrushConverter accepts color strings such as named colors or #RRGGBB; one
                // invalid value stops the remaining assignments, because they share a single try.
                Brush x = (Brush)converter.ConvertFromString(Parameters.currentParameters.buttonForegroundColor.ToString());
                button_Cancel.Foreground = x;
                button_CreateNewEmpty.Foreground = x;
                Brush y = (Brush)converter.ConvertFromString(Parameters.currentParameters.buttonBackgroundColor.ToString());
                button_Cancel.Background = y;
                button_CreateNewEmpty.Background = y;
                Brush z = (Brush)converter.ConvertFromString(Parameters.currentParameters.topGridBackgroundColor.ToString());
                TopGrid.Background = z;
                z = (Brush)converter.ConvertFromString(Parameters.currentParameters.dataGridBackgroundColor.ToString());
                dataGridLanguages.Background = z;
                z = (Brush)converter.ConvertFromString(Parameters.currentParameters.dataGridForegroundColor.ToString());
                dataGridLanguages.Foreground = z;
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "setColors()", eX.Message.ToString());
            }
        }

        /// <summary>
        /// Create new language file from empty file
        /// This is useful when you need to translate texts to new language
        /// Create new language from this one when all english texts are translated.
        /// So each time there is need to translate a new language all the english texts doesn't need to be translated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_CreateNewEmpty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before the selected row is read, so the flag stays true even if a later step
                // throws.
                Parameters.createNewLanguage = true;
                object item = dataGridLanguages.SelectedItem;
                selectedLanguage = item as Languages;
                // The selected language's file only supplies the directory in which the new file
                // is created.
                var filePathName = selectedLanguage.languages_textFile.ToString();
                FileInfo fi = new FileInfo(filePathName.ToString());
                string name = "";
                name = "Language_new.xml";
                Parameters.currentLanguageCode = "NEW";
                var directory = fi.DirectoryName.ToString();
                Parameters.currentLanguageDirectory = directory.ToString();
                // File.Create creates Language_new.xml or truncates an existing one to zero
                // length; Dispose releases the handle at once so the file can be opened again.
                System.IO.File.Create(System.IO.Path.Combine(directory, name.ToString())).Dispose();
                Parameters.newLanguageFileName = name.ToString();
                // Stored as the bare file name, while Button_Select_To_Edit_Click stores the
                // selected file's value as given; the directory is kept separately in
                // currentLanguageDirectory.
                Parameters.currentLanguageFile = name.ToString();
                // Change Language List Save state to true
                Parameters.TextsList.Clear();
                // Unlike the edit path, no texts are loaded; the cleared TextsList and these flags
                // are what this path leaves in Parameters.
                Parameters.saveLanguagesLanguages = true;
                this.Close();
            }
            catch(Exception eX)
            {
                Log.applogg(4, programName, "button_CreateNewEmpty_Click()", eX.Message.ToString());
            }
        }
        private void setLanguageText()
        {
            // Check language file and set text values if available
            try
            {
                // Uses the same LongTextArray indexes 41 and 45 as FindReplaceDialog; a missing
                // entry leaves the captions after it unchanged.
                if (Parameters.islanguageFound)
                {
                    // Set control texts from language file to this form from language selected by user
                    labelHeaderInfo.Content = Parameters.LongTextArray[41].ToString();
                    button_Cancel.Content = Parameters.LongTextArray[45].ToString();
                }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "setLanguageText()", eX.Message.ToString());
            }

        }
    }

}
