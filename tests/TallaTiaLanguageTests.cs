/*
 * Checks a full start with the language files the program ships. The shipped files are copied into
 * a program folder that becomes the working directory. The languages list is also copied into the
 * private folder, and getApplicationparameters then loads the first language. The test switches to
 * the second row's text file and checks that captions and calculation messages follow it. The
 * finally block restores the working directory and the languageFound flag, both process-wide state
 * that later tests share.
 */
using System;
using System.IO;
using TallaTia;
using Xunit;

namespace Tests
{
    public class TallaTiaLanguageTests
    {
        [Fact]
        public void TheShippedLanguagesGiveTheCaptionsAndMessagesOfTheChosenLanguage()
        {
            // The working directory is process-wide, so it is saved here and restored in finally.
            string workingDirectory = Environment.CurrentDirectory;
            using (var folder = new TallaTiaFolder())
            {
                try
                {
                    // The program folder holds the text files, which getAppText opens by the
                    // relative name in the list; the first start copies the list to the private
                    // folder, where getLanguages reads it.
                    string shipped = Path.Combine(AppContext.BaseDirectory, "Languages");
                    string programFolder = Path.Combine(folder.Root, "program");
                    Directory.CreateDirectory(programFolder);
                    foreach (string file in Directory.GetFiles(shipped))
                        File.Copy(file, Path.Combine(programFolder, Path.GetFileName(file)));
                    // The text file names in the list are relative, so they resolve against this
                    // directory.
                    Environment.CurrentDirectory = programFolder;
                    Directory.CreateDirectory(folder.Private);
                    File.Copy(Path.Combine(shipped, "TallaTiaLanguages.xml"), folder.Private + "TallaTiaLanguages.xml");

                    TallaTiaParameters.getApplicationparameters();

                    Assert.True(TallaTiaParameters.languageFound);
                    // The languages come out in the order of the rows in the list file.
                    Assert.Equal(new[] { "Norsk", "English" }, TallaTiaParameters.LanguagesArray);
                    Assert.Equal("TallaTiaLanguage_NOB.xml", TallaTiaParameters.currentApplicationTextFile);
                    Assert.Equal("Annuitet etterskudd", TallaTiaParameters.ShortTextArray[420]);
                    Assert.Equal("Beregn", TallaTiaParameters.LongTextArray[408]);
                    Assert.Equal("Vis alle detaljene", TallaTiaParameters.ToolTipTextArray[406]);
                    Assert.StartsWith("Lånometeret er ferdig utprøvet", TallaTiaParameters.DescriptionTextArray[3]);
                    // transposeComments replaces the ">txt031>" marker with that message in the
                    // current language. Trim keeps surrounding spaces out of the comparison.
                    Assert.Equal("Feil, neste forfall må være større enn utbetalingsdato",
                        new CalculationCommentsTranspose().transposeComments(">txt031>").Trim());

                    // The language combo loads the chosen row's text file the same way.
                    TallaTiaParameters.currentApplicationTextFile = TallaTiaParameters.LanguagesTable.Rows[1]["languages_textFile"].ToString();
                    // Reloading the arrays with the second row's file switches both the captions
                    // and the text that transposeComments produces.
                    TallaTiaParameters.getAppText();

                    Assert.Equal("Calculate", TallaTiaParameters.LongTextArray[408]);
                    Assert.Equal("Annuity in arrears", TallaTiaParameters.ShortTextArray[420]);
                    Assert.Equal("Error, the next due date must be after the disbursement date",
                        new CalculationCommentsTranspose().transposeComments(">txt031>").Trim());
                }
                finally
                {
                    Environment.CurrentDirectory = workingDirectory;
                    // Cleared so that a later test does not start with a language already found.
                    TallaTiaParameters.languageFound = false;
                }
            }
        }
    }
}
