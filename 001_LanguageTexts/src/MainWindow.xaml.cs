/*
 * Edits one language text file: a data grid shows the Texts rows in Parameters.TextsList, and
 * detail boxes show the fields of the selected row. Selecting cells copies a row into the boxes
 * and into selectedTexts. When a box loses focus, its handler writes the text back to the row with
 * that text_id and, on a change, calls setReadyToSave to set Parameters.TextContentChanged. Find
 * walks the rows, and six fields per row in a fixed order, keeping its place in two fields between
 * clicks; the modeless find/replace dialog drives it through InfoEvent. SaveTexts serializes the
 * whole list to the selected language's file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Input;
using System.Linq;

namespace LanguageTexts
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by setColors to the string form of the grid's foreground brush, for example
        /// "#FF000000" when the setting is Black.
        /// </summary>
        public string dataGridTextsColorSet {get; set;}
        /// <summary>
        /// Source name passed to Log.applogg, together with the method name, in the catch blocks.
        /// </summary>
        private static string programName = "MainWindow";
        public string inputFileAtStartup = "";
        /// <summary>
        /// Row whose fields the detail boxes show, set when grid cells are selected. The LostFocus
        /// handlers look up the list row by this object's text_id, so an edit goes to the first
        /// list entry with that id.
        /// </summary>
        Texts selectedTexts = new Texts();
        public string currentDataDirectory = string.Empty;
        /// <summary>
        /// Highest text id handed out so far; it starts at -1. New rows pre-increment it, so after
        /// opening a list whose last row has id 7 the next new row gets id 8. It is taken from the
        /// last row, not from the largest id.
        /// </summary>
        private int numberOfTextElements = -1;
        /// <summary>
        /// Each Find opens a new find dialog with one InfoEvent handler, since a closed window
        /// cannot be shown again.
        /// </summary>
        private FindReplaceDialog objFindReplaceModelessDialogBox = new global::LanguageTexts.FindReplaceDialog();
        /// <summary>
        /// Replaced by a new dialog each time the Find menu item is clicked; replace dialogs live
        /// only in a local variable.
        /// </summary>
        private FindReplaceDialog objFindModelessDialogBox = new global::LanguageTexts.FindReplaceDialog();
        /// <summary>
        /// Next field step of the search in the current row: 0 short, 1 long, 2 tooltip, 3 note, 4
        /// help, 5 description. FindTextInNextColumn advances it before testing, so after a hit it
        /// names the step after the matched field, which InfoEvent uses to pick the box to change.
        /// </summary>
        private int startSearchInColumn = 0;
        /// <summary>
        /// Row where the next Find resumes. It stays on the hit row while fields remain to test,
        /// and moves to the next row once the description step has run.
        /// </summary>
        private int startSearchInDataGridRowNumber = 0;
        /// <summary>
        /// Counts Replace once actions; a Find pass reports it when it reaches the end. Replace all
        /// sets it to zero and then counts changed fields.
        /// </summary>
        private int numberOfTextReplacements = 0;
        /// <summary>
        /// True only while ButtonFindText_Click runs its row loop; setReadyToSave does nothing
        /// while it is set.
        /// </summary>
        private bool searchInProgress = false;
        private bool searchTextFoudInShortText,searchTextFoudInLongText,searchTextFoudInTooltipText;
        /// <summary>
        /// searchTextFoudInDescriptionText is cleared before each row's field scan and set on a
        /// description hit, which tells the row loop to stop on that row.
        /// </summary>
        private bool searchTextFoudInNoteText,searchTextFoudInHelpText,searchTextFoudInDescriptionText;
        /// <summary>
        /// Description box text captured when the box gets focus.
        /// </summary>
        private string textBox_Description_Text_gotFocus = string.Empty;
        
        public MainWindow()
        {
            
            // A failure anywhere in construction is only logged, so the window can open with
            // settings, texts or colors not applied.
            try
            {
                this.InitializeComponent();
                if (inputFileAtStartup != "") { currentDataDirectory = System.IO.Path.GetDirectoryName(inputFileAtStartup); }
                if (inputFileAtStartup != null) { textBox_TooltipText.Text = inputFileAtStartup; }
                Parameters.getApplicationparameters(textBox_TooltipText);
                // Runs after getApplicationparameters because it applies visibility, interface
                // texts and colors from Parameters.currentParameters.
                setProperties();
            }
            catch (Exception ex) { Log.applogg(4, programName, "MainWindow()", ex.Message.ToString()); }
        }
        private void setColors() //sätter färgen på gridden mm
        {
            try
            {
                Brush currentBrush;
                // Each setting is converted by BrushConverter from its string form. A value it
                // cannot parse throws, and the outer catch then ends the method, leaving every
                // later control with its previous brush.
                var mc = new BrushConverter();

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.buttonForegroundColor.ToString()); //button foreground
                button_Cancel.Foreground = currentBrush;
                button_OK_Save.Foreground = currentBrush;
                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.buttonBackgroundColor.ToString()); //button background
                button_Cancel.Background = currentBrush;
                button_OK_Save.Background = currentBrush;
                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.textBoxBackgroundColor.ToString()); //textbox background
                textBox_HelpText.Background = currentBrush;
                
                textBox_ShortText.Background = currentBrush;
                textBox_LongText.Background = currentBrush;
                textBox_TooltipText.Background = currentBrush;
                textBox_DescriptionText.Background = currentBrush;
                textBox_NoteText.Background = currentBrush;
                textBox_LanguageCode.Background = currentBrush;
                textBox_Language.Background = currentBrush;
                textBox_LanguageFileName.Background = currentBrush;
                textBox_LanguageDescription.Background = currentBrush;
                textBox_id.Background = currentBrush;
                
                TextBox_SearchText.Background = currentBrush;
                
                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.textBoxForegroundColor.ToString()); //textbox foreground
                textBox_HelpText.Foreground = currentBrush;
                textBox_ShortText.Foreground = currentBrush;
                textBox_LongText.Foreground = currentBrush;
                textBox_TooltipText.Foreground = currentBrush;
                textBox_DescriptionText.Foreground = currentBrush;
                textBox_NoteText.Foreground = currentBrush;
                textBox_LanguageCode.Foreground = currentBrush;
                textBox_Language.Foreground = currentBrush;
                textBox_LanguageFileName.Foreground = currentBrush;
                textBox_LanguageDescription.Foreground = currentBrush;
                
                TextBox_SearchText.Foreground = currentBrush;
                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.topGridBackgroundColor.ToString()); //grid background
                TopGrid.Background = currentBrush;

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.TopToolBarBackgroundColor.ToString());
                TopToolBar.Background = currentBrush;

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.menuBarBackgroundColor.ToString());
                menuBar.Background = currentBrush;

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.labelForegroundColor.ToString());
                label_id.Foreground = currentBrush; label_ShortText.Foreground = currentBrush;label_LongText.Foreground = currentBrush;label_TooltipText.Foreground = currentBrush;
                label_HelpText.Foreground = currentBrush;label_DescriptionText.Foreground = currentBrush;label_NoteText.Foreground = currentBrush;

                // Only the label background has its own try. A value BrushConverter cannot parse
                // switches the labels to transparent instead of ending the method, and the
                // remaining colors are still applied.
                try { currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.labelBackgroundColor.ToString()); }
                catch { Parameters.currentParameters.isLabelBackground_Transeperant = true; }

                // Transparency comes either from the setting or from the failed conversion above.
                // A null Background lets whatever is behind the labels show through.
                if (Parameters.currentParameters.isLabelBackground_Transeperant) 
                {
                    label_id.Background = null; label_ShortText.Background = null;label_LongText.Background = null;label_TooltipText.Background = null;
                    label_HelpText.Background = null;label_DescriptionText.Background = null;label_NoteText.Background = null; 
                }
                else 
                {
                    label_id.Background = currentBrush; label_ShortText.Background = currentBrush;label_LongText.Background = currentBrush;label_TooltipText.Background = currentBrush;
                    label_HelpText.Background = currentBrush;label_DescriptionText.Background = currentBrush;label_NoteText.Background = currentBrush;  
                }

                // The canvas brush fades from the configured color at offset 0 to white at offset
                // 1. ColorConverter is used here because a GradientStop needs a Color, not a
                // Brush.
                var color = (Color)ColorConverter.ConvertFromString(Parameters.currentParameters.backGroundCanvasColor.ToString());
                DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop() { Color = color, Offset = 0.0 });
                DataBackGroundCanvasBrush.GradientStops.Add(new GradientStop() { Color = Colors.White, Offset = 1.0 });

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.dataGridBackgroundColor.ToString()); //grid background
                dataGridTexts.Background = currentBrush;

                currentBrush = (Brush)mc.ConvertFromString(Parameters.currentParameters.dataGridForegroundColor.ToString());
                dataGridTexts.Foreground = currentBrush;
                // Stores the brush as text. A SolidColorBrush gives its ARGB form, so a setting of
                // Black is kept as "#FF000000".
                dataGridTextsColorSet = currentBrush.ToString();
            }
            catch (Exception ex) { Log.applogg(4, programName, "setColors()", ex.Message.ToString()); }
        }
        private void setProperties() ////sätter color mm
        {
            try
            {
                // Visibility.Hidden keeps the toolbar's layout space, so the dock panel height is
                // set along with it: 22 without the toolbar and 65 with it.
                if (!Parameters.currentParameters.showToolBar) { TopToolBar.Visibility = Visibility.Hidden; DockPanelOnTop.Height = 22; }
                else { TopToolBar.Visibility = Visibility.Visible; DockPanelOnTop.Height = 65; }
                // The menu bar is hidden without any resizing, so its space stays reserved inside
                // the dock panel.
                if (!Parameters.currentParameters.showMenuBar) { menuBar.Visibility = Visibility.Hidden; }
                else { menuBar.Visibility = Visibility.Visible; }

                // The add button stays off until a file is opened or created. This also runs again
                // after the parameters dialog, so opening that dialog turns the button off even
                // while a file is loaded.
                Button_AddNewTextElemnt.IsEnabled = false;

                // Interface texts are set first, then colors; both read the current parameters.
                setLanguageText();
                setColors();
            }
            catch (Exception ex) { Log.applogg(4, programName, "setProperties()", ex.Message.ToString()); }
        }
        private void Open_Parameters_Click(object sender, RoutedEventArgs e) // parameters
        {
            try
            {
                // ShowDialog blocks until the parameters window closes, so setProperties below
                // applies whatever was changed there.
                AppParameters parametersWindow = new AppParameters();
                parametersWindow.ShowDialog();
                setProperties();
            }
            catch (Exception ex) { Log.applogg(4, programName, "Open_Parameters_Click()", ex.Message.ToString()); }
        }
        private void View_Log_Click(object sender, RoutedEventArgs e) // view log file
        {
            try
            {
                // Starts TailLogFile.exe from the application directory with the log file path as
                // its argument. The directory string is joined directly, so it must end with a
                // path separator. If the program is missing, Start throws and the catch logs it.
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                string location = Parameters.currentParameters.ApplicationDirectory + "TailLogFile.exe";
                proc.StartInfo.FileName = location;
                proc.StartInfo.Arguments = Parameters.currentParameters.ApplicationLogFile.ToString();
                proc.Start();
            }
            catch (Exception ex) { Log.applogg(4, programName, "ViewLog_Click()", ex.Message.ToString()); }
        }
        private void MenuItem_NewLanguageFileClick(object sender, RoutedEventArgs e) //Create new language File
        {
            try
            {
                CreateNewEmptyLanguageFile();
                // Enabled even when creation failed, because CreateNewEmptyLanguageFile handles
                // its own exceptions.
                Button_AddNewTextElemnt.IsEnabled = true;
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_NewLanguageFileClick()", ex.Message.ToString()); }
        }
        private void CreateNewEmptyLanguageFile() //skapa ny tom språkfil
        {
            try
            {
                // Set while the new language is being built; the open handler checks this flag
                // after its dialog closes.
                Parameters.createNewLanguage = true;
                // Kept in the private folder, where getLanguageFiles reads the list's text files.
                string newLanguageFile = Parameters.currentParameters.ApplicationPrivateDataDirectory + "Language_new.xml";
                Parameters.currentLanguageCode = "NEW";
                Parameters.currentLanguageDirectory = Parameters.currentLanguageDirectory.ToString().ToString();
                Parameters.newLanguageFileName = newLanguageFile.ToString();
                Parameters.currentLanguageFile = newLanguageFile.ToString();
                Parameters.TextsList.Clear();
                Parameters.saveLanguagesLanguages = true;
                // The new language id is one more than the largest existing one: ids 0, 1 and 3
                // give 4, and an empty language list gives 0, since highestId starts at -1.
                int highestId = -1;
                foreach (Languages currentLanguage in Parameters.LanguageFiles)
                {
                    if (currentLanguage.languages_id > highestId) { highestId = currentLanguage.languages_id; }
                }
                highestId++;
                Parameters.TextsList.Clear();
                // The new file starts with two rows that use the new language id: a sample row
                // with id 1 whose fields hold their own names, and an empty row with id 2.
                Parameters.TextsList.Add(new Texts { text_id = 1, text_language_id = highestId, text_short = "NEW", text_long = "New Text", 
                    text_tooltip = "text_tooltip", text_help="text_help",
                    text_description="text_description", text_note="text_note"}) ;
                Parameters.TextsList.Add(new Texts { text_id = 2, text_language_id = highestId, text_short = "", 
                    text_long = "", text_tooltip = "", text_help="", text_description="", text_note="" });
                // Matches the highest id just added, so the next added row gets id 3.
                numberOfTextElements = 2;
                // The language entry points at the new file name, but nothing is written to disk
                // until a save. setReadyToSave below makes the close prompt ask for one.
                Parameters.LanguageFiles.Add(new Languages
                {
                    languages_id = highestId,
                    languages_code = "new",
                    languages_language = " new language",
                    languages_description = "new language description",
                    languages_textFile = Parameters.newLanguageFileName.ToString(),
                    languages_status = "0",
                    languages_ThreeLettersCode = "NEW"
                });
                // highestId is larger than every older id, so the first match is the entry just
                // added, which becomes the selected language that SaveTexts writes through.
                foreach(Languages currentLanguage in Parameters.LanguageFiles)
                {
                    if (currentLanguage.languages_id == highestId)
                    {
                        Parameters.selectedLanguage_id = highestId;
                        Parameters.selectedLanguage = currentLanguage;
                        break;
                    }
                }
                textBox_LanguageCode.Text = "New";
                textBox_LanguageFileName.Text = Parameters.newLanguageFileName.ToString();
                textBox_Language.Text = " new language";
                // After an Open, TextsList is the list already bound, so the grid redraws only
                // when rebound.
                dataGridTexts.ItemsSource = null;
                dataGridTexts.ItemsSource = Parameters.TextsList;
                // Rebinding clears the selection; selecting the first row refills the detail boxes.
                dataGridTexts.SelectedIndex = 0;
                // The second column is hidden again after each rebinding, as the open and add
                // handlers also do.
                dataGridTexts.Columns[1].Visibility = Visibility.Hidden;
                // The new language now exists, so a later Open opens the chosen file.
                Parameters.createNewLanguage = false;
                // With saveLanguagesLanguages set above, a save writes both the language list and
                // the new text file.
                setReadyToSave();
            }
            catch (Exception ex) { Log.applogg(4, programName, "CreateNewEmptyLanguageFile()", ex.Message.ToString()); }
        }
        private void MenuItem_OpenLanguageFileToEditClick(object sender, RoutedEventArgs e) //Open Language File
        {
            try
            {
                // The modal SelectLanguage dialog leaves its result in Parameters; after it
                // closes, this handler reads TextsList, selectedLanguage and createNewLanguage.
                SelectLanguage langWindow = new SelectLanguage();
                langWindow.ShowDialog();
                // An empty list means nothing was loaded, so the fields and grid keep their
                // previous state.
                if(Parameters.TextsList.Count > 0 )
                {
                    // The id counter comes from the last row, not from the largest id: ids 1, 2
                    // and 7 give 7, and the next new row gets 8.
                    int lastIndex = Parameters.TextsList[Parameters.TextsList.Count - 1].text_id;
                    numberOfTextElements = lastIndex;
                    textBox_LanguageCode.Text = Parameters.selectedLanguage.languages_code.ToString();
                    textBox_LanguageFileName.Text = Parameters.selectedLanguage.languages_textFile.ToString();
                    textBox_Language.Text = Parameters.selectedLanguage.languages_language.ToString();
                    textBox_LanguageDescription.Text = Parameters.selectedLanguage.languages_description.ToString();
                    Parameters.selectedLanguage_id = Parameters.selectedLanguage.languages_id;
                    // The grid binds the shared list itself, so grid edits and detail-box writes
                    // go to the same Texts objects that SaveTexts serializes.
                    dataGridTexts.ItemsSource = Parameters.TextsList;
		    // Rows are found by id in the detail-box handlers, so the id column cannot be edited
		    // in the grid.
		    dataGridTexts.Columns[0].IsReadOnly = true;
                    dataGridTexts.SelectedIndex = 0;
                    dataGridTexts.Columns[1].Visibility = Visibility.Hidden;
                    Button_AddNewTextElemnt.IsEnabled = true;
                }
                // Checked after the loaded-list branch, so a new language replaces whatever the
                // dialog loaded.
                if (Parameters.createNewLanguage)
                {
                    CreateNewEmptyLanguageFile();
                    Button_AddNewTextElemnt.IsEnabled = true;
                }
                
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_OpenLanguageFileToEditClick()", ex.Message.ToString()); }
        }
        private void MenuItem_CloseLanguageFileClick(object sender, RoutedEventArgs e) //Close Language File
        {
            try
            {
                // Moving focus to the grid raises LostFocus on a detail box being edited, so its
                // text is stored and counted as a change before the check below.
                dataGridTexts.Focus();
                // Yes saves and No drops the changes; either way the list is cleared below.
                if (Parameters.TextContentChanged && System.Windows.MessageBox.Show("Save changes before exit??", "Question",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                { SaveTexts(); }
                Parameters.getApplicationparameters(textBox_TooltipText);
                InitializeComponent();
                Parameters.TextsList.Clear();
                // The cleared list is nothing to save.
                Parameters.TextContentChanged = false;
                dataGridTexts.ItemsSource = null;
                // The boxes are emptied. A later LostFocus finds no row in the cleared list and
                // compares empty text with an empty value, so the file is not marked changed.
                textBox_id.Text = "0";
                textBox_language_id.Text = "";
                textBox_ShortText.Text = "";
                textBox_LongText.Text = "";
                textBox_TooltipText.Text = "";
                textBox_HelpText.Text = "";
                textBox_DescriptionText.Text = "";
                textBox_NoteText.Text = "";
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_CloseLanguageFileClick()", ex.Message.ToString()); }
        }
        private void ButtonFindText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click finds one hit and keeps its place, so repeated clicks step through
                // the hits field by field and row by row.
                string searchText = TextBox_SearchText.Text.ToString();
                // counter is one-based: at row index i it equals i + 1, so the test below passes
                // every row from the selected start row onward.
                int counter = 1;
                // Makes setReadyToSave ignore the LostFocus events caused by moving keyboard focus
                // into a text box to show a hit. Without it, just finding text would mark the file
                // as changed. Focus moves to the grid first, so a detail-box edit is stored.
                dataGridTexts.Focus();
                searchInProgress = true;
                // Selecting the resume row makes SelectedIndex the lower bound for the loop; a hit
                // then moves the selection to the hit row.
                dataGridTexts.SelectedIndex = startSearchInDataGridRowNumber;
                foreach (var row in dataGridTexts.Items)
                {
                    if (counter > dataGridTexts.SelectedIndex)
                    {
                        // Testing the joined fields first skips rows with no hit. Text that only
                        // spans the boundary of two fields matches here but in no single field, so
                        // FindTextInNextColumn runs through every step and the search moves on to
                        // the next row.
                        if (((row as Texts).text_short.ToString() + (row as Texts).text_long.ToString() +
                            (row as Texts).text_tooltip.ToString() + (row as Texts).text_note.ToString() +
                            (row as Texts).text_help.ToString() + (row as Texts).text_description.ToString())
                            .Contains(searchText))
                        {
                            // Selecting and scrolling to the row makes it visible before the
                            // matching field is focused.
                            dataGridTexts.SelectedItem = row;
                            dataGridTexts.ScrollIntoView(row);
                            searchTextFoudInDescriptionText = false;
                            FindTextInNextColumn(row as Texts);
                            // FindTextInNextColumn returns after a hit in any field before
                            // description, leaving the row number unchanged. Stopping here keeps
                            // the selection on that hit. After the description step the row number
                            // has already advanced, so the loop goes on to the next row unless
                            // the description held the hit.
                            if (startSearchInDataGridRowNumber == dataGridTexts.SelectedIndex || searchTextFoudInDescriptionText) break;
                        }
                        else startSearchInColumn = 0;
                    }
                    if (startSearchInColumn > -1) counter++;
                    // Ends the pass once counter passes Items.Count - 1. With 5 items the counter
                    // reaches 5 after row index 3, so the pass scans up to that row and then
                    // resets the search to the top.
                    if (counter > dataGridTexts.Items.Count - 1)
                    {
                        // Reports the Replace once count when there is one, otherwise that nothing
                        // more was found; the count is not reset here.
                        if (this.numberOfTextReplacements > 0)
                            StatusBarText.Text = "Text replaced " + this.numberOfTextReplacements.ToString() + " times";
                        else
                            StatusBarText.Text = "search-text not found";
                        dataGridTexts.SelectedIndex = 0;
                        startSearchInDataGridRowNumber = 0;
                        startSearchInColumn = 0;
                        // The scroll to the top below takes the grid's first visual child as a
                        // Decorator holding a ScrollViewer. With another template the cast gives
                        // null and the call throws into the catch.
                        StatusBarText.Background = new SolidColorBrush(Colors.Yellow);
                        ((VisualTreeHelper.GetChild(this.dataGridTexts, 0) as Decorator).Child as ScrollViewer).ScrollToTop();
                        break;
                    }
                }
                // From here on, focus changes count as edits again.
                searchInProgress = false;
            }
            catch (Exception ex) { Log.applogg(4, programName, "ButtonFindText_Click()", ex.Message.ToString()); }
        }
        private void FindTextInNextColumn(Texts row)
        {
            try
            {
                // Each step advances startSearchInColumn before testing, so the next call resumes
                // with the following field. Searching "ab" in a row with short text "xab" and long
                // text "ab": the first call selects characters 1-2 of the short text and returns.
                // The second selects 0-1 of the long text. The third tests tooltip, note and help,
                // and then the description step moves on to the next row.
                string searchText = TextBox_SearchText.Text.ToString();
                int rowIndex = dataGridTexts.SelectedIndex;
                // The resume row is reset to the current selection on every call and moves forward
                // only in the description step.
                startSearchInDataGridRowNumber = dataGridTexts.SelectedIndex;
                if (startSearchInColumn == 0)
                {
                    startSearchInColumn = 1;
                    if (row.text_short.Contains(searchText))
                    {
                        // IndexOf gives only the first occurrence, so a field that holds the text
                        // twice counts as one hit.
                        int searchTextIndex = row.text_short.IndexOf(searchText);
                        // Keyboard.Focus needs a focusable control. Moving focus raises LostFocus
                        // on the box left behind; that box stores its text, and setReadyToSave
                        // ignores the call while the search runs.
                        textBox_ShortText.Focusable = true;
                        Keyboard.Focus(textBox_ShortText);
                        textBox_ShortText.Select(searchTextIndex, searchText.Length);
                        // rowIndex is zero-based, so a hit in the first row is reported as row 0.
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in short text";
                        return;
                    }
                } 
                if (startSearchInColumn == 1)
                {
                    startSearchInColumn = 2;
                    if (row.text_long.Contains(searchText))
                    {
                        int searchTextIndex = row.text_long.IndexOf(searchText);
                        textBox_LongText.Focusable = true;
                        Keyboard.Focus(textBox_LongText);
                        textBox_LongText.Select(searchTextIndex, searchText.Length);
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in long text";
                        return;
                    }
                }
                if (startSearchInColumn == 2)
                {
                    startSearchInColumn = 3;
                    if (row.text_tooltip.Contains(searchText))
                    {
                        int searchTextIndex = row.text_tooltip.IndexOf(searchText);
                        textBox_TooltipText.Focusable = true;
                        Keyboard.Focus(textBox_TooltipText);
                        textBox_TooltipText.Select(searchTextIndex, searchText.Length);
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in tooltip text";
                        return;
                    }
                }
                if (startSearchInColumn == 3)
                {
                    startSearchInColumn = 4;
                    // Note is tested before help here, while Replace all tests help before note;
                    // the order only decides which hit Find shows first.
                    if (row.text_note.Contains(searchText))
                    {
                        int searchTextIndex = row.text_note.IndexOf(searchText);
                        textBox_NoteText.Focusable = true;
                        Keyboard.Focus(textBox_NoteText);
                        textBox_NoteText.Select(searchTextIndex, searchText.Length);
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in note text";
                        return;
                    }
                }
                if (startSearchInColumn == 4)
                {
                    startSearchInColumn = 5;
                    if (row.text_help.Contains(searchText))
                    {
                        int searchTextIndex = row.text_help.IndexOf(searchText);
                        textBox_HelpText.Focusable = true;
                        Keyboard.Focus(textBox_HelpText);
                        textBox_HelpText.Select(searchTextIndex, searchText.Length);
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in help text";
                        return;
                    }
                }
                if (startSearchInColumn == 5)
                {
                    // The last step wraps the pointer to 0 and advances the row before testing, so
                    // a description hit and a miss both send the next search to the following row.
                    startSearchInColumn = 0;
                    startSearchInDataGridRowNumber = startSearchInDataGridRowNumber + 1;
                    if (row.text_description.Contains(searchText))
                    {
                        int searchTextIndex = row.text_description.IndexOf(searchText);
                        textBox_DescriptionText.Focusable = true;
                        Keyboard.Focus(textBox_DescriptionText);
                        textBox_DescriptionText.Select(searchTextIndex, searchText.Length);
                        // Tells the row loop to stop on this row even though the resume row has
                        // already advanced.
                        searchTextFoudInDescriptionText = true;
                        StatusBarText.Text = "search-text '" + searchText.ToString() + "' found in row " + rowIndex.ToString() + " in description text";
                    }
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "FindTextInNextColumn()", ex.Message.ToString()); }
        }
        private void MenuItem_SaveLanguageFileClick(object sender, RoutedEventArgs e) //Save Language File
        {
            try
            {
                // Menu and toolbar are focus scopes: moving focus to the grid raises LostFocus on
                // the detail box being edited, which stores its text in the row.
                dataGridTexts.Focus();
                if (Parameters.TextContentChanged) SaveTexts();
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_SaveLanguageFileClick()", ex.Message.ToString()); }
        }
        private void MenuItem_SaveAsLanguageFileClick(object sender, RoutedEventArgs e) //saveas Language File
        {
            try
            {
                // Stores a pending detail-box edit before saving, as the Save handler does.
                dataGridTexts.Focus();
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "XML files (*.xml)|*.xml";
                saveFileDialog.DefaultExt = ".xml";
                // ShowDialog returns true only when the user confirms a file name.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // There is no break, so the last entry with the selected id wins; if none
                    // matches, selectedLanguage keeps its earlier object.
                    foreach (Languages currentLanguage in Parameters.LanguageFiles)
                    {
                        if (currentLanguage.languages_id == Parameters.selectedLanguage_id) { Parameters.selectedLanguage = currentLanguage; }
                    }
                    // The entry's file name changes in place, and SaveTexts writes to that name.
                    Parameters.selectedLanguage.languages_textFile = saveFileDialog.FileName;
                    // The language list keeps the new file name for the next start.
                    Parameters.saveLanguagesLanguages = true;
                    Parameters.currentLanguageFile = saveFileDialog.FileName;
                    textBox_LanguageFileName.Text = saveFileDialog.FileName;
                    // Saves even when nothing was marked changed, so Save As always writes the
                    // chosen file.
                    SaveTexts();
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_SaveAsLanguageFileClick()", ex.Message.ToString()); }
        }
        private void MenuItem_PrintPreViewLanguageFileClick(object sender, RoutedEventArgs e) //PrintPreview Language File
        {
        }
        private void MenuItem_PrintLanguageFileClick(object sender, RoutedEventArgs e) //Print Language File
        {
        }
        private void MenuItem_PageSetupLanguageFileClick(object sender, RoutedEventArgs e) //PageSetup Language File
        {
        }
        private void MenuItem_ExitClick(object sender, RoutedEventArgs e) //exit
        {
            try
            {
                Log.applogg(0, programName, "MenuItem_ExitClick", "MenuItem_ExitClick".ToString());
                // Asks the application to shut down. The Cancel and File Exit handlers call Close
                // instead, which raises Window_Closing and its save prompt.
                Application.Current.Shutdown();
            }
            catch (Exception ex) { Log.applogg(4, programName, "MenuItem_ExitClick()", ex.Message.ToString()); }
        }
        private void AppExitClick(object sender, RoutedEventArgs e) //exit application
        {
            // Logs with a literal window name and, unlike the menu exit handler, has no try block.
            Log.applogg(0, "MainWindow", "App_Exit_Click", "App_Exit_Click".ToString());
            Application.Current.Shutdown();
        }
        protected void ToolsSpellingHints_Click(object sender, RoutedEventArgs args) //spellingHints
        {
        }
        protected void MouseEnterExitArea(object sender, RoutedEventArgs args)
        {
            // Status bar hint while the pointer is over the exit control; MouseLeaveArea puts back
            // "Ready".
            StatusBarText.Text = "Exit the Application";
        }
        protected void MouseEnterToolsHintsArea(object sender, RoutedEventArgs args)
        {
            StatusBarText.Text = "Spelling Suggestions";
        }
        protected void MouseLeaveArea(object sender, RoutedEventArgs args)
        {
            StatusBarText.Text = "Ready";
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void button_OK_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parameters.TextContentChanged)
                {
                    SaveTexts();
                    // Cleared before Close, so Window_Closing does not ask again about changes
                    // that were just saved.
                    Parameters.TextContentChanged = false;
                }
                Close();
            }
            catch (Exception ex) { Log.applogg(4, programName, "button_OK_Save_Click()", ex.Message.ToString()); }
        }
        private void ButtonAddNewTextElement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stores a pending detail-box edit before the list is changed and rebound.
                dataGridTexts.Focus();
                numberOfTextElements++;
                // The language id comes from the first row, so the list must not be empty. With no
                // rows the index throws, the catch logs it, and the id counter has already moved
                // on.
                Parameters.TextsList.Add(new Texts
                {
                    text_id = numberOfTextElements, text_language_id = Parameters.TextsList[0].text_language_id,
                    text_short = "new", text_long = "New", text_description = "", text_help = "", text_note = "", text_tooltip = ""
                });
                // Unbinding and rebinding makes the grid read the list again and show the new row.
                dataGridTexts.ItemsSource = null;
                dataGridTexts.ItemsSource = Parameters.TextsList;
                // Selects the row just added, whatever gaps the ids have.
                dataGridTexts.SelectedItem = Parameters.TextsList[Parameters.TextsList.Count - 1];
                dataGridTexts.Columns[1].Visibility = Visibility.Hidden;
                setReadyToSave();
            }
            catch (Exception ex) { Log.applogg(4, programName, "ButtonAddNewTextElement_Click()", ex.Message.ToString()); }
        }
        private void FileExit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which asks whether to save unsaved changes.
            try { Close(); }
            catch (Exception ex) { Log.applogg(4, programName, "FileExit_Click()", ex.Message.ToString()); }
        }
        /// <summary>
        /// Closes without saving; Window_Closing asks when there are unsaved changes.
        /// </summary>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex) { Log.applogg(4, programName, "button_Cancel_Click()", ex.Message.ToString()); }
        }
        private void dataGridTexts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex) { Log.applogg(4, programName, "dataGridLanguages_SelectionChanged()", ex.Message.ToString()); }
        }
        private void SelectLanguageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only shows the dialog. Unlike the Open menu handler, it does not read Parameters
                // afterwards or rebind the grid.
                SelectLanguage LanguageWindow = new SelectLanguage();
                LanguageWindow.ShowDialog();
            }
            catch (Exception ex) { Log.applogg(4, programName, "SelectLanguageButton_Click()", ex.Message.ToString()); }
        }
        private void textBox_NoteText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            try
            {
                textboxText = textBox_NoteText.Text.ToString();
                int TextID = -1;
                // The row is found by the id of the row last shown; the first list entry with that
                // id receives the text.
                TextID = selectedTexts.text_id;
                string currentValue = string.Empty;
                // FirstOrDefault gives null when no row has the id. currentValue then stays empty,
                // so any non-empty box text marks the file changed without being stored anywhere.
                Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                if (TextRow != null)
                {
                    currentValue = TextRow.text_note.ToString();
                    TextRow.text_note = textboxText.ToString();
                }
                // Only a real difference marks the file changed: leaving the box unedited stores
                // the same text and calls nothing.
                if (textboxText.ToString() != currentValue.ToString()) setReadyToSave(); ;
                // Items.Refresh redraws the grid so it shows the stored text.
                dataGridTexts.Items.Refresh();
            }
            catch (Exception ex)
            {
                // On failure the status bar and the box turn orange and the box is emptied.
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_NoteText.Background = new SolidColorBrush(Colors.Orange);
                textBox_NoteText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_NoteText_LostFocus()", ex.Message.ToString());
            }
        }
        public static void SaveTexts()
        {
            // Static, so it works only from Parameters and touches no controls. Detail-box edits
            // reach the list only through their LostFocus handlers, which must run before this.
            try
            {
                // The language list is written first, and only after a language field edit, a new
                // language or Save As has set the flag.
                if (Parameters.saveLanguagesLanguages)
                {
                    // Re-selects the entry by id, so the file name used below belongs to the
                    // selected language.
                    foreach(Languages currentLanguage in Parameters.LanguageFiles)
                    {
                        if(currentLanguage.languages_id == Parameters.selectedLanguage_id)
                        {
                            Parameters.selectedLanguage = currentLanguage;
                            break;
                        }
                    }
                    Parameters.SaveLanguageFiles();
                }
                // The whole list is serialized to the selected language's file. StreamWriter
                // replaces any existing file, so the file holds just the current list.
                XmlSerializer writer = new XmlSerializer(typeof(List<Texts>));
               var wfile = new StreamWriter(Parameters.selectedLanguage.languages_textFile.ToString());
               writer.Serialize(wfile, Parameters.TextsList); wfile.Close();
            }
            catch (Exception ex) { Log.applogg(4, programName, "SaveTexts()", ex.Message.ToString()); }
        }
        private void textBox_DescriptionText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            string currentValue = string.Empty;
            try
            {
                textboxText = textBox_DescriptionText.Text.ToString();
                int TextID = -1;
                // The GotFocus snapshot lets an unedited visit skip the lookup and the refresh
                // entirely; after a stored change the snapshot is emptied.
                if (textBox_Description_Text_gotFocus.ToString() != textboxText.ToString())
                {
                    TextID = selectedTexts.text_id;
                    Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                    string textDescription = TextRow.text_description.ToString();
                    if (TextRow != null)
                    {
                        currentValue = TextRow.text_description.ToString();
                        TextRow.text_description = textboxText.ToString();
                    }
                    // Box text that differs from the snapshot but equals the row's stored value
                    // does not mark a change.
                    if (textboxText.ToString() != currentValue.ToString()) setReadyToSave();
                    dataGridTexts.Items.Refresh();
                    textBox_Description_Text_gotFocus = string.Empty;
                }
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_DescriptionText.Background = new SolidColorBrush(Colors.Orange);
                textBox_DescriptionText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_DescriptionText_LostFocus()", ex.Message.ToString());
            }
        }
        private void textBox_HelpText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            string currentValue = string.Empty;
            try
            {
                textboxText = textBox_HelpText.Text.ToString();
                int TextID = -1;
                TextID = selectedTexts.text_id;
                Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                if (TextRow != null)
                {
                    currentValue = TextRow.text_help.ToString();
                    // The row's help text is replaced before the comparison, so the grid refresh
                    // below shows it whether or not it changed.
                    TextRow.text_help = textboxText.ToString();
                }
                if (textboxText.ToString() != currentValue.ToString()) setReadyToSave(); ;
                dataGridTexts.Items.Refresh();
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_HelpText.Background = new SolidColorBrush(Colors.Orange);
                textBox_HelpText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_HelpText_LostFocus()", ex.Message.ToString());
            }
        }
        private void textBox_TooltipText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            try
            {
                textboxText = textBox_TooltipText.Text.ToString();
                string currentValue = string.Empty;
                int TextID = -1;
                TextID = selectedTexts.text_id;
                // With an empty list, as after Close, no row is found, and the empty-or-not rule
                // below alone decides whether the file is marked changed.
                Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                if (TextRow != null)
                {
                    currentValue = TextRow.text_tooltip.ToString();
                    TextRow.text_tooltip = textboxText.ToString();
                }
                if (textboxText.ToString() != currentValue.ToString()) setReadyToSave(); ;
                dataGridTexts.Items.Refresh();
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_TooltipText.Background = new SolidColorBrush(Colors.Orange);
                textBox_TooltipText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_TooltipText_LostFocus()", ex.Message.ToString());
            }
        }
        private void textBox_LongText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            string currentValue = string.Empty;
            try
            {
                textboxText = textBox_LongText.Text.ToString();
                int TextID = -1;
                TextID = selectedTexts.text_id;
                Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                if (TextRow != null)
                {
                    currentValue = TextRow.text_long.ToString();
                    // The grid column for long text reads the same Texts object, so Items.Refresh
                    // below is enough to show the new value.
                    TextRow.text_long = textboxText.ToString();
                }
                if (textboxText.ToString() != currentValue.ToString()) { setReadyToSave(); }
                dataGridTexts.Items.Refresh();
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_LongText.Background = new SolidColorBrush(Colors.Orange);
                textBox_LongText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_LongText_LostFocus()", ex.Message.ToString());
            }
        }
        private void textBox_ShortText_LostFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            string currentValue = string.Empty;
            try
            {
                textboxText = textBox_ShortText.Text.ToString();
                int TextID = -1;
                TextID = selectedTexts.text_id;
                Texts TextRow = Parameters.TextsList.FirstOrDefault(x => x.text_id == TextID);
                if (TextRow != null)
                {
                    currentValue = TextRow.text_short.ToString();
                    // Short text is the first field Find tests; because Find focuses the grid
                    // first, an edit here is stored before the search reads the row.
                    TextRow.text_short = textboxText.ToString();
                }
                if (textboxText.ToString() != currentValue.ToString()) setReadyToSave();
                dataGridTexts.Items.Refresh();
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_ShortText.Background = new SolidColorBrush(Colors.Orange);
                textBox_ShortText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_ShortText_LostFocus()", ex.Message.ToString());
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A pending detail-box edit is stored by its LostFocus here, so it counts in the
                // check below.
                dataGridTexts.Focus();
                // The prompt has only Yes and No, and e.Cancel is never set, so the window closes
                // either way; No discards the changes.
                if (Parameters.TextContentChanged && System.Windows.MessageBox.Show("Save changes before exit??", "Question",
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                { SaveTexts(); }
            }
            catch (Exception ex) { Log.applogg(4, programName, "Window_Closing()", ex.Message.ToString()); }
        }
        private void textBox_Language_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Points selectedLanguage at the entry with the selected id; with no match, the
                // earlier object is the one edited below.
                foreach (Languages currentLanguage in Parameters.LanguageFiles)
                {
                    if (currentLanguage.languages_id == Parameters.selectedLanguage_id)
                    {
                        Parameters.selectedLanguage = currentLanguage;
                        break;
                    }
                }
                // Sets the language-list flag and marks the file changed on every focus loss,
                // edited or not, since nothing compares the old and new text.
                Parameters.saveLanguagesLanguages = true;
                Parameters.selectedLanguage.languages_language = textBox_Language.Text.ToString();
                setReadyToSave();
            }
            catch (Exception ex) { Log.applogg(4, programName, "textBox_Language_LostFocus()", ex.Message.ToString()); }
        }
        private void textBox_LanguageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Languages currentLanguage in Parameters.LanguageFiles)
                {
                    if (currentLanguage.languages_id == Parameters.selectedLanguage_id)
                    {
                        Parameters.selectedLanguage = currentLanguage;
                        break;
                    }
                }
                Parameters.saveLanguagesLanguages = true;
                // The same text becomes the code, the three-letter code and the current language
                // code; nothing limits its length.
                Parameters.selectedLanguage.languages_code = textBox_LanguageCode.Text.ToString();
                Parameters.selectedLanguage.languages_ThreeLettersCode = textBox_LanguageCode.Text.ToString();
                Parameters.currentLanguageCode = textBox_LanguageCode.Text.ToString();
                // The file name is derived from the code. "FR" gives "Language_FR.xml" in the private
                // folder. Saving after a code change writes to the new file name.
                Parameters.selectedLanguage.languages_textFile = Parameters.currentParameters.ApplicationPrivateDataDirectory + "Language_" + textBox_LanguageCode.Text.ToString() + ".xml";
                textBox_LanguageFileName.Text = Parameters.selectedLanguage.languages_textFile.ToString();
                Parameters.currentLanguageFile = Parameters.selectedLanguage.languages_textFile.ToString();
                setReadyToSave();
            }
            catch (Exception ex) { Log.applogg(4, programName, "textBox_LanguageCode_LostFocus()", ex.Message.ToString()); }
        }
        private void textBox_LanguageDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Languages currentLanguage in Parameters.LanguageFiles)
                {
                    if (currentLanguage.languages_id == Parameters.selectedLanguage_id)
                    {
                        Parameters.selectedLanguage = currentLanguage;
                        break;
                    }
                }
                Parameters.saveLanguagesLanguages = true;
                // There is no setReadyToSave call here. A description edit alone does not enable
                // saving or trigger the close prompt, but it is written with the language list on
                // the next save.
                Parameters.selectedLanguage.languages_description = textBox_LanguageDescription.Text.ToString();
            }
            catch (Exception ex) { Log.applogg(4, programName, "textBox_LanguageDescription_LostFocus()", ex.Message.ToString()); }
        }
        private void setReadyToSave()
        {
            try
            {
                if (!searchInProgress)
                {
                    button_OK_Save.Visibility = Visibility.Visible;
                    button_OK_Save.Background = Brushes.GreenYellow;
                    buttonSave.Visibility = Visibility.Visible;
                    buttonSave.Background = Brushes.GreenYellow;
                    // This flag is what Save, OK and the close prompts check; the green buttons
                    // and status text only display it.
                    Parameters.TextContentChanged = true;
                    StatusBarText.Background = Brushes.GreenYellow;
                    StatusBarText.Text = "Changes done";
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "setReadyToSave()", ex.Message.ToString()); }
        }
        private void dataGridTexts_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // Also raised when a cell edit is cancelled, so cancelling still marks the file
                // changed.
                setReadyToSave();
                dataGridTexts_SelectionChanged(null,null);
            }
            catch (Exception ex) { Log.applogg(4, programName, "dataGridTexts_CellEditEnding()", ex.Message.ToString()); }
        }
        /// <summary>
        /// A row the grid starts to add gets the next id, the list's language id and every field
        /// set; the grid adds it to the list itself.
        /// </summary>
        private void dataGridTexts_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            try
            {
                // After opening a list whose last id is 7, the row the grid adds gets id 8. The
                // language id needs a first row, so with an empty list the index throws into the
                // catch.
                numberOfTextElements++;
                e.NewItem = new Texts
                {
                    text_id = numberOfTextElements, text_language_id = Parameters.TextsList[0].text_language_id,
                    text_short = "", text_long = "", text_description = "", text_help = "", text_note = "", text_tooltip = ""
                };
                setReadyToSave();
            }
            catch (Exception ex) { Log.applogg(4, programName, "dataGridTexts_AddingNewItem()", ex.Message.ToString()); }
        }
        private void CutLoanButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void CopyLoanButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void PasteLoanButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void HelpLoanButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void Button_Tools_Click(object sender, RoutedEventArgs e) 
        {
    
        }
        private void FindCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        private void CutCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }
        private void CutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        private void PasteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled only while the clipboard holds text.
            e.CanExecute = Clipboard.ContainsText();
        }
        private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {  
        }
        private void editFindMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared so that the text the dialog sends is what Find uses.
                TextBox_SearchText.Text = string.Empty;
                this.objFindModelessDialogBox = new FindReplaceDialog();
                // InfoEvent receives the dialog's button clicks. findString and replaceString
                // select its mode before setProperties, and Show returns at once, leaving the
                // dialog open beside the main window.
                this.objFindModelessDialogBox.dlgevent += new FindReplaceDialog.infoevent(InfoEvent);
                this.objFindModelessDialogBox.findString = true;
                this.objFindModelessDialogBox.replaceString = false;
                this.objFindModelessDialogBox.setProperties();
                // display the dialog box
                this.objFindModelessDialogBox.Show();
            }
            catch (Exception ex) { Log.applogg(4, programName, "editFindMenuItem_Click()", ex.Message.ToString()); }
        }
        private void editReplaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox_SearchText.Text = string.Empty;
                // The replace dialog is held only by this local variable and its own open window;
                // each click opens another one, all wired to InfoEvent.
                FindReplaceDialog findNReplaceDlg = new FindReplaceDialog();
                findNReplaceDlg.dlgevent += new FindReplaceDialog.infoevent(InfoEvent);
                findNReplaceDlg.replaceString = true;
                findNReplaceDlg.findString = false;
                findNReplaceDlg.setProperties();
                // display the dialog box
                findNReplaceDlg.Show();
            }
            catch (Exception ex) { Log.applogg(4, programName, "editReplaceMenuItem_Click()", ex.Message.ToString()); }
        }
        private void InfoEvent(object sender, EventArgs e)
        {
            try
            {
                // Only a FindReplaceDialog sender is handled; any other sender leaves everything
                // unchanged.
                FindReplaceDialog findReplace = sender as FindReplaceDialog;
                if (findReplace != null)
                {
                    // Find next and find-next-for-replace both copy the dialog's text into the
                    // search box and run one search step.
                    if (findReplace.Button_Find_Next_Clicked)
                    {
                        TextBox_SearchText.Text = findReplace.searchTEXT.ToString();
                        ButtonFindText_Click(null,null);
                    }
                    else if (findReplace.Button_Find_Next_For_Replace_Clicked)
                    {
                        TextBox_SearchText.Text = findReplace.searchTEXT.ToString();
                        ButtonFindText_Click(null, null);
                    }
                    else if (findReplace.Button_Replace_once_Clicked)
                    {
                        // Replace once rewrites the box that holds the current hit, chosen through
                        // startSearchInColumn.
                        string replaceText = findReplace.replaceTEXT.ToString();
                        string originalText = findReplace.searchTEXT.ToString();
                        // The pointer holds the step after the matched field, so 1 means the hit
                        // was in short text, 2 long, 3 tooltip, 4 note, 5 help and 0 description.
                        if (startSearchInColumn == 1) 
                        {
                            string fullShortText = textBox_ShortText.Text.ToString();
                            // string.Replace changes every occurrence in the field, not just the
                            // selected one: "aXa" with a replaced by b becomes "bXb" and counts as
                            // one replacement.
                            string newTextString = fullShortText.Replace(originalText, replaceText);
                            textBox_ShortText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            // Focusing the grid lets the box's LostFocus store the new text in the
                            // row and mark the file changed before the search moves on to the next
                            // hit.
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                        else if (startSearchInColumn == 2) 
                        {
                            string fullText = textBox_LongText.Text.ToString();
                            string newTextString = fullText.Replace(originalText, replaceText);
                            textBox_LongText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                        else if (startSearchInColumn == 3) 
                        {
                            string fullText = textBox_TooltipText.Text.ToString();
                            string newTextString = fullText.Replace(originalText, replaceText);
                            textBox_TooltipText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                        else if (startSearchInColumn == 4) 
                        {
                            string fullText = textBox_NoteText.Text.ToString();
                            string newTextString = fullText.Replace(originalText, replaceText);
                            textBox_NoteText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                        else if (startSearchInColumn == 5) 
                        {
                            string fullText = textBox_HelpText.Text.ToString();
                            string newTextString = fullText.Replace(originalText, replaceText);
                            textBox_HelpText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                        else if (startSearchInColumn == 0) 
                        {
                            // Pointer 0 also holds after a reset or before any search, so Replace
                            // once then changes the description box.
                            string fullText = textBox_DescriptionText.Text.ToString();
                            string newTextString = fullText.Replace(originalText, replaceText);
                            textBox_DescriptionText.Text = newTextString.ToString();
                            this.numberOfTextReplacements = this.numberOfTextReplacements + 1;
                            dataGridTexts.Focus();
                            ButtonFindText_Click(null, null);
                        }
                    }
                    else if (findReplace.Button_Replace_All_Clicked)
                    {

                        string replaceText = findReplace.replaceTEXT.ToString();
                        string originalText = findReplace.searchTEXT.ToString();
                        // Works directly on the Texts rows rather than the text boxes.
                        replaceAllOccurencesOfText(originalText, replaceText);
                    }
                    // Clears the button flags so the next dialog event is not taken as the same
                    // button again.
                    findReplace.Button_Find_Next_Clicked = false;
                    findReplace.Button_Find_Next_For_Replace_Clicked = false;
                    findReplace.Button_Replace_once_Clicked = false;
                    findReplace.Button_Replace_All_Clicked = false;
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "InfoEvent()", ex.Message.ToString()); }
        }
        /// <summary>
        /// Counts changed fields, not occurrences. A field "a-a-a" with "a" replaced counts once,
        /// and a row that matches in short and note text counts twice. The pass covers every row.
        /// </summary>
        private void replaceAllOccurencesOfText(string searchText, string replaceText)
        {
            int counter = 1;
            try
            {
                numberOfTextReplacements = 0;
                // Focus leaves the detail boxes before the rows change, so their LostFocus cannot
                // write old text back afterwards.
                dataGridTexts.Focus();
                // SelectedIndex stays 0 during the loop, so the counter test passes every row the
                // loop reaches.
                dataGridTexts.SelectedIndex = 0;
                foreach (var row in dataGridTexts.Items)
                {
                    if (counter > dataGridTexts.SelectedIndex)
                    {
                        // Rows are pre-checked on the joined fields and then each field is tested
                        // on its own; a match that only spans two fields changes nothing.
                        if (((row as Texts).text_short.ToString() + (row as Texts).text_long.ToString() +
                            (row as Texts).text_tooltip.ToString() + (row as Texts).text_note.ToString() +
                            (row as Texts).text_help.ToString() + (row as Texts).text_description.ToString())
                            .Contains(searchText))
                        {
                            // Each field that contains the text is rewritten with all occurrences
                            // replaced.
                            if ((row as Texts).text_short.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_short.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_short = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                            if ((row as Texts).text_long.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_long.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_long = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                            if ((row as Texts).text_tooltip.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_tooltip.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_tooltip = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                            if ((row as Texts).text_help.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_help.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_help = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                            if ((row as Texts).text_note.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_note.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_note = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                            if ((row as Texts).text_description.ToString().Contains(searchText))
                            {
                                string newTextString = (row as Texts).text_description.ToString().Replace(searchText, replaceText);
                                (row as Texts).text_description = newTextString.ToString();
                                numberOfTextReplacements++;
                            }
                        }
                    }
                    counter++;
                    if (counter > dataGridTexts.Items.Count - 1)
                    {
                        // Resets the Find position to the top, since the rows it pointed into may
                        // have changed.
                        dataGridTexts.SelectedIndex = 0;
                        startSearchInDataGridRowNumber = 0;
                        startSearchInColumn = 0;
                        StatusBarText.Background = new SolidColorBrush(Colors.Yellow);
                        ((VisualTreeHelper.GetChild(this.dataGridTexts, 0) as Decorator).Child as ScrollViewer).ScrollToTop();
                        if (numberOfTextReplacements > 0)
                        {
                            // The rows were changed directly: mark the file changed, redraw the
                            // grid and show the selected row's new texts in the detail boxes.
                            setReadyToSave();
                            dataGridTexts.Items.Refresh();
                            dataGridTexts_SelectedCellsChanged(null, null);
                            // Reports the number of changed fields from this pass.
                            StatusBarText.Text = "Text replaced " + this.numberOfTextReplacements.ToString() + " times";
                        }
                        else
                            StatusBarText.Text = "search-text not found";
                        break;
                    }
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "replaceAllOccurencesOfText()", ex.Message.ToString()); }
        }
        private void dataGridTexts_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) 
        {
            try
            {
                // The row comes from the first selected cell. With no selection the index throws,
                // and the catch leaves the boxes showing the previous row.
                DataGridCellInfo info = dataGridTexts.SelectedCells[0];
                int rowIndex = dataGridTexts.Items.IndexOf(info.Item);
                // Also called with null arguments after Replace all, to refill the boxes from the
                // changed rows.
                dataGridTexts.SelectedIndex = rowIndex;
                object itemRow = dataGridTexts.Items[rowIndex];
                dataGridTexts.SelectedItem = itemRow;
                dataGridTexts.ScrollIntoView(itemRow);
                object item = dataGridTexts.SelectedItem;
                // selectedTexts is the row the LostFocus handlers write to. An item that is not a
                // Texts gives null, and the next line throws into the catch.
                selectedTexts = item as Texts;
                textBox_id.Text = selectedTexts.text_id.ToString();
                textBox_language_id.Text = selectedTexts.text_language_id.ToString();
                // Setting box text from code does not move focus, so filling the boxes raises no
                // LostFocus and marks no change.
                textBox_ShortText.Text = selectedTexts.text_short.ToString();
                textBox_LongText.Text = selectedTexts.text_long.ToString();
                textBox_TooltipText.Text = selectedTexts.text_tooltip.ToString();
                textBox_HelpText.Text = selectedTexts.text_help.ToString();
                textBox_DescriptionText.Text = selectedTexts.text_description.ToString();
                textBox_NoteText.Text = selectedTexts.text_note.ToString();
            }
            catch (Exception ex) { Log.applogg(4, programName, "dataGridTexts_SelectedCellsChanged()", ex.Message.ToString()); }
        }
        private void textBox_DescriptionText_GotFocus(object sender, RoutedEventArgs e)
        {
            string textboxText = string.Empty;
            try
            {
                textboxText = textBox_DescriptionText.Text.ToString();
                // The snapshot lets the LostFocus handler tell a visit from an edit.
                textBox_Description_Text_gotFocus = textboxText.ToString();
            }
            catch (Exception ex)
            {
                StatusBarText.Text = ex.Message.ToString();
                StatusBarText.Background = new SolidColorBrush(Colors.Orange);
                textBox_DescriptionText.Background = new SolidColorBrush(Colors.Orange);
                textBox_DescriptionText.Text = string.Empty;
                Log.applogg(4, programName, "textBox_DescriptionText_GotFocus()", ex.Message.ToString());
            }
        }
        private void setLanguageText() //Sätter texten för GUI:t i det valda språket
        {
            try
            {
                // Runs only when Parameters.islanguageFound is set; otherwise the controls keep
                // their XAML texts.
                if (Parameters.islanguageFound)
                {
                    // Texts are taken from the loaded arrays by fixed index. An index past an
                    // array's end throws, and the catch leaves every later control with its XAML
                    // text.
                    Button_AddNewTextElemnt.Content = Parameters.LongTextArray[1].ToString(); //new text element  
                    textBox_Text.Text = Parameters.LongTextArray[1].ToString();
                    menuItemFile.Header = Parameters.LongTextArray[1].ToString();
                    menuItemEdit.Header = Parameters.LongTextArray[11].ToString();
                    menuItemTools.Header = Parameters.LongTextArray[28].ToString();
                    menuItemHelp.Header = Parameters.LongTextArray[38].ToString();
                    button_Cancel.Content = Parameters.LongTextArray[45].ToString();
                    button_OK_Save.Content = Parameters.LongTextArray[97].ToString();
                    ButtonFindText.Content = Parameters.ShortTextArray[41].ToString(); //find text
                    menuItemFile_New.Header = Parameters.LongTextArray[2].ToString();
                    menuItemFile_Open.Header = Parameters.LongTextArray[3].ToString();
                    menuItemFile_Close.Header = Parameters.LongTextArray[4].ToString();
                    menuItemFile_Save.Header = Parameters.LongTextArray[5].ToString();
                    menuItemFile_SaveAs.Header = Parameters.LongTextArray[6].ToString();
                    menuItemFile_Exit.Header = Parameters.LongTextArray[10].ToString();
                    menuItemCut.Header = Parameters.LongTextArray[14].ToString();
                    menuItemCopy.Header = Parameters.LongTextArray[15].ToString();
                    menuItemPaste.Header = Parameters.LongTextArray[16].ToString();
                    editFindMenuItem.Header = Parameters.LongTextArray[23].ToString();
                    editReplaceMenuItem.Header = Parameters.LongTextArray[24].ToString();
                    menuItemCopy.Header = Parameters.LongTextArray[15].ToString();
                    menuItemCopy.Header = Parameters.LongTextArray[15].ToString();
                    menuItemSettings.Header = Parameters.LongTextArray[119].ToString();
                    menuItemView_Log.Header = Parameters.LongTextArray[30].ToString();
                    menuItemAbout.Header = Parameters.LongTextArray[42].ToString();
                    menuItemDocumentation.Header = Parameters.LongTextArray[77].ToString();

                    NewLanguageButton.ToolTip = Parameters.ToolTipTextArray[46].ToString();
                    OpenFileButton.ToolTip = Parameters.ToolTipTextArray[3].ToString();
                    buttonSave.ToolTip = Parameters.ToolTipTextArray[5].ToString();
                    buttonCloseFile.ToolTip = Parameters.ToolTipTextArray[4].ToString();
                    CutTextButton.ToolTip = Parameters.ToolTipTextArray[14].ToString();
                    CopyTextButton.ToolTip = Parameters.ToolTipTextArray[15].ToString();
                    PasteTextButton.ToolTip = Parameters.ToolTipTextArray[16].ToString();
                    Button_Exit.ToolTip = Parameters.ToolTipTextArray[10].ToString();
                    Button_AddNewTextElemnt.ToolTip = Parameters.ToolTipTextArray[118].ToString();
                    // This Content replaces the one set at the top of the block, because the later
                    // assignment wins.
                    Button_AddNewTextElemnt.Content = Parameters.LongTextArray[118].ToString();
                    Button_Tools.ToolTip = Parameters.ToolTipTextArray[119].ToString();
                    Button_ViewLog.ToolTip = Parameters.ToolTipTextArray[30].ToString();
                }
            }
            catch (Exception ex) { Log.applogg(4, programName, "setLanguageText()", ex.Message.ToString()); }
        }
        private void menuItemAbout_Click(object sender, RoutedEventArgs e) // about
        {
            try
            {
                // The about window is modal; the main window waits until it closes.
                AboutLanguageText aboutLanguageTexts = new AboutLanguageText();
                aboutLanguageTexts.ShowDialog();
            }
            catch (Exception ex) { Log.applogg(4, programName, "menuItemAbout_Click()", ex.Message.ToString()); }
        }
    }
}
