using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LanguageTexts;
using Xunit;

// The programs keep their state in static classes, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LanguageTextsTests
    {
        [Fact]
        public void GetAppTextLoadsTheTextsFileTheEditorWrites()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var texts = new List<Texts>
            {
                new Texts { text_id = 5, text_short = "Fil", text_long = "Åpne fil", text_tooltip = "Åpner", text_help = "Hjelp", text_description = "Beskrivelse", text_note = "Notat" },
                new Texts { text_id = 7, text_short = "Lagre", text_long = "Lagre fil" }
            };
            using (TextWriter writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(List<Texts>)).Serialize(writer, texts);
            }
            Parameters.islanguageFound = true;
            Parameters.currentApplicationTextFile = file;

            Parameters.getAppText();

            Assert.Equal("Fil", Parameters.ShortTextArray[5]);
            Assert.Equal("Åpne fil", Parameters.LongTextArray[5]);
            Assert.Equal("Åpner", Parameters.ToolTipTextArray[5]);
            Assert.Equal("Hjelp", Parameters.HelpTextArray[5]);
            Assert.Equal("Beskrivelse", Parameters.DescriptionTextArray[5]);
            Assert.Equal("Notat", Parameters.NoteTextArray[5]);
            Assert.Equal("Lagre fil", Parameters.LongTextArray[7]);
            Assert.Equal("", Parameters.ShortTextArray[6]);
            File.Delete(file);
        }
    }
}
