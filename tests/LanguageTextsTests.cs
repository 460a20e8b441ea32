/*
 * Exercises the LanguageTexts statics against real temporary files. One test writes a texts list
 * with XmlSerializer and checks that getAppText spreads each field into arrays indexed by text_id.
 * Another saves the languages list, reads it back twice through a private method and checks
 * nothing is doubled. The last two check how Log.applogg names the severity and filters by the
 * severity setting.
 */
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
            // A random file name in the temp folder keeps one run's file from clashing with
            // another's.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var texts = new List<Texts>
            {
                new Texts { text_id = 5, text_short = "Fil", text_long = "Åpne fil", text_tooltip = "Åpner", text_help = "Hjelp", text_description = "Beskrivelse", text_note = "Notat" },
                new Texts { text_id = 7, text_short = "Lagre", text_long = "Lagre fil" }
            };
            // Disposing the writer flushes and closes the file before getAppText opens it.
            using (TextWriter writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(List<Texts>)).Serialize(writer, texts);
            }
            Parameters.islanguageFound = true;
            // The loaded values show that getAppText reads the file named by
            // currentApplicationTextFile.
            Parameters.currentApplicationTextFile = file;

            Parameters.getAppText();

            // Each field lands in the array slot given by text_id, so id 5 fills index 5 of all
            // six arrays.
            Assert.Equal("Fil", Parameters.ShortTextArray[5]);
            Assert.Equal("Åpne fil", Parameters.LongTextArray[5]);
            Assert.Equal("Åpner", Parameters.ToolTipTextArray[5]);
            Assert.Equal("Hjelp", Parameters.HelpTextArray[5]);
            Assert.Equal("Beskrivelse", Parameters.DescriptionTextArray[5]);
            Assert.Equal("Notat", Parameters.NoteTextArray[5]);
            Assert.Equal("Lagre fil", Parameters.LongTextArray[7]);
            // Id 6 is not in the file, and its slot reads as an empty string rather than null.
            Assert.Equal("", Parameters.ShortTextArray[6]);
            File.Delete(file);
        }
    
        [Fact]
        public void TheLanguagesListSavedIsReadBackOnceWithTheSameTextFiles()
        {
            // The trailing separator is needed because the file paths below are built by plain
            // concatenation with folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            // This text file lies outside the private folder, in a directory that is never
            // created, so the test shows a path is kept as saved even when it points elsewhere.
            string elsewhere = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "English.xml");
            Directory.CreateDirectory(folder);
            Parameters.currentParameters = new TextParameters
            {
                ApplicationPrivateDataDirectory = folder,
                ApplicationLanguagesFile = folder + "LanguageTextLanguages.xml"
            };
            Parameters.LanguageFiles = new List<Languages>
            {
                new Languages { languages_id = 0, languages_status = "0", languages_code = "nb", languages_ThreeLettersCode = "NOB",
                    languages_language = "Norsk", languages_textFile = folder + "Norsk.xml", languages_description = "Bokmål" },
                new Languages { languages_id = 1, languages_status = "0", languages_code = "en", languages_ThreeLettersCode = "ENG",
                    languages_language = "English", languages_textFile = elsewhere, languages_description = "Saved with Save As" }
            };
            Parameters.saveLanguagesLanguages = true;

            Parameters.SaveLanguageFiles();
            // getLanguageFiles is private and static, so it is reached through reflection and
            // invoked with no instance and no arguments.
            MethodInfo getLanguageFiles = typeof(Parameters).GetMethod("getLanguageFiles", BindingFlags.NonPublic | BindingFlags.Static);
            getLanguageFiles.Invoke(null, null);
            // Close reads the list again.
            getLanguageFiles.Invoke(null, null);

            // After two reads the list still holds two entries, so a second read replaces the list
            // instead of appending to it.
            Assert.Equal(2, Parameters.LanguageFiles.Count);
            Assert.Equal(folder + "Norsk.xml", Parameters.LanguageFiles[0].languages_textFile);
            Assert.Equal("NOB", Parameters.LanguageFiles[0].languages_ThreeLettersCode);
            Assert.Equal(elsewhere, Parameters.LanguageFiles[1].languages_textFile);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LogWritesTheLineWithTheSeverityName()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            // Only the log file is set, so applogg writes into a new file that the test can read
            // line by line.
            Parameters.currentParameters = new TextParameters { ApplicationLogFile = file };
            // Index 3 is SEVERITYENUM.Exception, so the name written for that severity comes from
            // this slot.
            Parameters.severityCodesText[3] = "Exception";

            Log.applogg(SEVERITYENUM.Exception, "Program", "Method()", "Something failed");

            // Assert.Single also shows that one call appends exactly one line.
            string line = Assert.Single(File.ReadAllLines(file));
            Assert.Contains("Severity=Exception", line);
            Assert.Contains("Program=Program Method=Method() Message=Something failed", line);
            File.Delete(file);
        }

        [Fact]
        public void LogDropsSeveritiesAtOrBelowTheSetting()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            // With the setting at 2, severity 2 is at the limit and dropped, while 3 is above it
            // and written.
            Parameters.currentParameters = new TextParameters { ApplicationLogFile = file, logSeverityGreatherThan = 2 };

            Log.applogg(2, "Program", "AtTheSetting()", "dropped");
            Log.applogg(3, "Program", "Above()", "written");

            string line = Assert.Single(File.ReadAllLines(file));
            Assert.Contains("Method=Above()", line);
            File.Delete(file);
        }
    }
}
