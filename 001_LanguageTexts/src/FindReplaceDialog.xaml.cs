/*
 * Non-modal find and replace window that collects a search string and, on its replace tab, a
 * replacement string, and hands them to its owner through the single dlgevent event. Each button
 * handler raises its own public *_Clicked flag, copies the text box contents into the fields read
 * through searchTEXT and replaceTEXT, and then raises the event, so the subscriber reads the flags
 * and properties inside its handler. The findString and replaceString flags choose between
 * focusing the find box and selecting the replace tab when setProperties or Show(MainWindow) runs.
 * Handlers catch their exceptions and send them to Log.applogg with severity 4 instead of letting
 * them reach the UI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LanguageTexts;

namespace LanguageTexts
{
    public partial class FindReplaceDialog : Window
    {
        /// <summary>
        /// Raised for find next, replace and replace all alike; the handler tells them apart by the
        /// *_Clicked flags, which the handler resets once it has acted on them.
        /// </summary>
        public delegate void infoevent(Object sender, EventArgs e);
        /// <summary>
        /// Invoked without a null check, so a handler must be subscribed before any button is used;
        /// otherwise the call throws and the button handler's catch logs it.
        /// </summary>
        public event infoevent dlgevent;
        /// <summary>
        /// Written only by the button handlers, just before the event is raised, and read through
        /// searchTEXT.
        /// </summary>
        string m_obj_searchText;
        /// <summary>
        /// Copied from txtReplace by the replace-tab buttons; a plain find next leaves it at its
        /// last value.
        /// </summary>
        string m_obj_replaceText;
        /// <summary>
        /// Set by the owner before setProperties or Show is called; when both this and
        /// replaceString are true, the find box wins.
        /// </summary>
        public bool findString = false;
        public bool replaceString = false;
        /// <summary>
        /// Each of these four flags is set before its handler checks for empty text, so a flag can
        /// be true even though no event was raised.
        /// </summary>
        public bool Button_Find_Next_For_Replace_Clicked = false;
        public bool Button_Find_Next_Clicked = false;
        public bool Button_Replace_once_Clicked = false;
        public bool Button_Replace_All_Clicked = false;
        
        /// <summary>
        /// Passed as the program name in every log entry from this class.
        /// </summary>
        private static string programName = "FindReplaceDialog";

        /// <summary>
        /// The constructor.
        /// </summary>
        public FindReplaceDialog()
        {
            try
            {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes into named controls that
            // InitializeComponent creates.
            setLanguageText();
            if (findString == true)
            {
                this.txtFind.Focus();
                System.Windows.Input.Keyboard.Focus(txtFind);
            }
            else if (replaceString == true)
            {
                tabMain.SelectedIndex = 1;
                textFindForReplace.Focus();
            }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "FindReplaceDialog()", eX.Message.ToString());
            }

        }

        /// <summary>
        /// Sets the focus or the active tab according to the find and replace flags
        /// </summary>
        public void setProperties()
        {
            try
            {
                if (findString == true)
                {
                    this.txtFind.Focus();
                    System.Windows.Input.Keyboard.Focus(txtFind);
                }
                else if (replaceString == true)
                {
                    // Only switches the tab; unlike the constructor it does not move focus to
                    // textFindForReplace.
                    tabMain.SelectedIndex = 1;
                }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "setProperties()", eX.Message.ToString());
            }
            
        }

        /// <summary>
        /// Show non modal window
        /// </summary>
        /// <param name="mainWindow">The main window instance</param>
        public void Show(MainWindow mainWindow)
        {
            
            try
            {
            // Repeats the focus and tab choice of setProperties; this body does not call the base
            // Window.Show.
            if (findString == true)
            {
                this.txtFind.Focus();
                System.Windows.Input.Keyboard.Focus(txtFind);
            }
            else if (replaceString == true)
            {
                tabMain.SelectedIndex = 1;
            }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Show()", eX.Message.ToString());
            }
        }

        /// <summary>
        /// Closes without raising dlgevent; Button_Cancel_Click does the same for the cancel
        /// button.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
            this.Close();
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "closeButton_Click()", eX.Message.ToString());
            }

        }

        /// <summary>
        /// Gives text to replace
        /// </summary>
        public string replaceTEXT
        {
            // Null until a replace-tab button has passed its empty check, and possibly an empty
            // string after find next on that tab.
            get
            {
                return m_obj_replaceText;
            }
        }

        /// <summary>
        /// Gives text to search
        /// </summary>
        public string searchTEXT
        {
            // Null until a find button has fired with a non-empty search box.
            get
            {
                return m_obj_searchText;
            }
        }

        private void Button_Find_Next_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
            Button_Find_Next_Clicked = true;
            // An empty find box returns here without updating searchTEXT or raising the event, but
            // the flag set above stays true.
            if (txtFind.Text == "") return;
            m_obj_searchText = txtFind.Text;
            // The subscriber runs synchronously inside this call, so it already sees searchTEXT
            // updated and Button_Find_Next_Clicked set.
            dlgevent(this, e);
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Find_Next_Click()", eX.Message.ToString());
            }
        }

        private void Button_Find_Next_For_Replace_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Button_Find_Next_For_Replace_Clicked = true;
                // Only the search box must be non-empty here; an empty txtReplace is still copied,
                // so replaceTEXT can become an empty string.
                if (textFindForReplace.Text == "") return;
                m_obj_searchText = textFindForReplace.Text;
                m_obj_replaceText = txtReplace.Text;
                dlgevent(this, e);
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Find_Next_For_Replace_Click()", eX.Message.ToString());
            }
        }

        private void Button_Replace_once_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Button_Replace_once_Clicked = true;
                // Replace once and replace all both require a non-empty replacement, unlike find
                // next on the same tab; for example, search "cat" with an empty replacement
                // returns with the flag set and no event.
                if (textFindForReplace.Text == "" || txtReplace.Text == "") return;
                m_obj_searchText = textFindForReplace.Text;
                m_obj_replaceText = txtReplace.Text;
                dlgevent(this, e);
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Replace_once_Click()", eX.Message.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both boxes get Focus in turn; the second call runs last, so focus ends on
            // textFindForReplace if that box can take it.
            this.txtFind.Focus();
            this.textFindForReplace.Focus();

        }

        private void Button_Replace_all_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Button_Replace_All_Clicked = true;
                if (textFindForReplace.Text == "" || txtReplace.Text == "") return;
                m_obj_searchText = textFindForReplace.Text;
                m_obj_replaceText = txtReplace.Text;
                dlgevent(this, e);
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Replace_all_Click()", eX.Message.ToString());
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "Button_Cancel_Click()", eX.Message.ToString());
            }
        }

        private void textFindForReplace_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {    
            try
            {
                // Any key pressed in the replace-tab search box gives its find next button a
                // 2-unit blue border; no method in this class resets it.
                this.Button_Find_Next_For_Replace.BorderThickness = new Thickness(2.0, 2.0, 2.0, 2.0);
                this.Button_Find_Next_For_Replace.BorderBrush = Brushes.Blue;
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "textFindForReplace_KeyDown()", eX.Message.ToString());
            }
        }

        private void txtFind_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Same highlighting for the find tab's button whenever a key is pressed in
                // txtFind.
                this.Button_Find_Next.BorderThickness = new Thickness(2.0, 2.0, 2.0, 2.0);
                this.Button_Find_Next.BorderBrush = Brushes.Blue;
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "txtFind_KeyDown()", eX.Message.ToString());
            }
        }
        private void setLanguageText()
        {
            try
            {
                // When no language file was found, the XAML captions stay; if index 41 or 45 is
                // missing, the method ends in the catch and any control after the failing one
                // keeps its caption.
                if (Parameters.islanguageFound)
                {
                    infoText.Text = Parameters.LongTextArray[41].ToString();
                    Button_Cancel.Content = Parameters.LongTextArray[45].ToString();
                }
            }
            catch (Exception eX)
            {
                Log.applogg(4, programName, "setLanguageText()", eX.Message.ToString());
            }

        }

    }
}
