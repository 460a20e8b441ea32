using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
    
        [Fact]
        public void TheLanguagesListSavedIsReadBackWithTheSameTextFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Parameters.currentParameters = new TextParameters
            {
                ApplicationPrivateDataDirectory = folder,
                ApplicationLanguagesFile = folder + "LanguageTextLanguages.xml"
            };
            Parameters.LanguageFiles = new List<Languages>
            {
                new Languages { languages_id = 0, languages_status = "0", languages_code = "nb", languages_ThreeLettersCode = "NOB",
                    languages_language = "Norsk", languages_textFile = folder + "Norsk.xml", languages_description = "Bokmål" }
            };
            Parameters.saveLanguagesLanguages = true;

            Parameters.SaveLanguageFiles();
            Parameters.LanguageFiles = new List<Languages>();
            typeof(Parameters).GetMethod("getLanguageFiles", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Languages language = Assert.Single(Parameters.LanguageFiles);
            Assert.Equal(folder + "Norsk.xml", language.languages_textFile);
            Assert.Equal("NOB", language.languages_ThreeLettersCode);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LogWritesTheLineWithTheSeverityName()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            Parameters.currentParameters = new TextParameters { ApplicationLogFile = file };
            Parameters.severityCodesText[3] = "Exception";

            Log.applogg(SEVERITYENUM.Exception, "Program", "Method()", "Something failed");

            string line = Assert.Single(File.ReadAllLines(file));
            Assert.Contains("Severity=Exception", line);
            Assert.Contains("Program=Program Method=Method() Message=Something failed", line);
            File.Delete(file);
        }
    }
}
