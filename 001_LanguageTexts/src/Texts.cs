/*
 * Data holder for one text entry, filled field by field from the same-named XML child elements
 * when SelectLanguage loads a language file.
 */
using LanguageTexts;

namespace LanguageTexts
{
    public class Texts
    {
        public int text_id { get; set; }
        public int text_language_id { get; set; }
        public string text_short { get; set; }
        public string text_long { get; set; }
        public string text_tooltip { get; set; }
        public string text_help { get; set; }
        public string text_description { get; set; }
        public string text_note { get; set; }
    }
}
