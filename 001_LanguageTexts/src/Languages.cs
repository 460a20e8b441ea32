/*
 * Data holder for one row of SelectLanguage's language grid; languages_textFile is the path of the
 * XML text file that SelectLanguage loads, copies or takes a directory from.
 */
using LanguageTexts;

namespace LanguageTexts
{
    public class Languages
    {
        public int languages_id { get; set; }
        public string languages_status { get; set; }
        public string languages_code { get; set; }
        public string languages_ThreeLettersCode { get; set; }
        public string languages_language { get; set; }
        public string languages_textFile { get; set; }
        public string languages_description { get; set; }

        public Languages()
        {
            
 
        }
    }
}
