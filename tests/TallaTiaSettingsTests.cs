/*
 * Tests the static settings, log, product and licence stores, together with the loan-file reader.
 * Each file test works inside a TallaTiaFolder that is disposed at the end of its using block. The
 * pattern is to load the parameters into TallaTiaParameters.currentParameters, point them at the
 * folder's files, then change, save and reload them and check what comes back from the XML. Log
 * writes depend on the severity threshold read from the settings file. Products come from
 * whichever file currentParameters.ProductFile names, so the order of load, set path, save and
 * reload decides what a test reads.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TallaTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test works through static members, so values set in one test stay in place unless a
    /// later test reloads or resets them.
    /// </summary>
    public class TallaTiaSettingsTests
    {
        [Fact]
        public void TheLogThresholdInTheSettingsFileDropsLowerSeverities()
        {
            using (var folder = new TallaTiaFolder())
            {
                // The settings file is edited in folder.Private after this load, and the second
                // load picks up the changed threshold.
                TallaTiaParameters.getApplicationparameters();
                string settingsFile = folder.Private + "TallaTiaConfig.xml";
                XDocument settings = XDocument.Load(settingsFile);
                // With the threshold at 2, a severity-1 entry is dropped and a severity-4 entry is
                // written and labelled Error.
                settings.Root.Element("logSeverityGreatherThan").Value = "2";
                settings.Save(settingsFile);
                TallaTiaParameters.getApplicationparameters();

                Log.applogg(1, "Test", "Notice()", "not written");
                Log.applogg(4, "Test", "Error()", "written");

                // Each line written carries Severity=, User=, Method= and Message= fields.
                string log = File.ReadAllText(TallaTiaParameters.currentParameters.ApplicationLogFile);
                Assert.DoesNotContain("Method=Notice()", log);
                Assert.Contains("Severity=Error User=", log);
                Assert.Contains("Method=Error() Message=written", log);
            }
        }

        [Fact]
        public void ASavedPrivateFolderKeepsTheSettingsAtTheReloadAndIsReadBackAtTheNextStart()
        {
            using (var folder = new TallaTiaFolder())
            {
                TallaTiaParameters.getApplicationparameters();
                string perUser = folder.Private;
                string chosen = Path.Combine(folder.Root, "chosen") + Path.DirectorySeparatorChar;
                // A different private folder and a licence key are set in memory, then saved.
                TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory = chosen;
                TallaTiaParameters.currentParameters.productLicenceKey = "entered key";
                TallaTiaParameters.saveApplicationParameters();

                // The reload after OK keeps the trial count, the key and the list of languages.
                TallaTiaParameters.getApplicationparameters();
                // At this reload the languages file still points into the per-user folder, not
                // into the chosen one.
                Assert.Equal(perUser + "TallaTiaLanguages.xml", TallaTiaParameters.currentParameters.languagesFile);
                // Two loads have run in this folder, and the startup count reads 2.
                Assert.Equal(2, TallaTiaParameters.currentParameters.numberOfStartups);
                Assert.Equal("entered key", TallaTiaParameters.currentParameters.productLicenceKey);

                // A fresh LoanParameters acts as the next start. The chosen folder must then be
                // read back from what was saved.
                TallaTiaParameters.currentParameters = new LoanParameters();
                TallaTiaParameters.getApplicationparameters();

                Assert.Equal(chosen, TallaTiaParameters.currentParameters.currentUserPrivateDataDirectory);
            }
        }

        [Fact]
        public void ProductsAreCreatedWhenMissingAndReadBackAsSaved()
        {
            using (var folder = new TallaTiaFolder())
            {
                TallaTiaParameters.getApplicationparameters();
                // ProductFile points into the folder before getProducts, and the first call
                // creates the file.
                TallaTiaParameters.currentParameters.ProductFile = folder.Private + "TallaTiaProducts.xml";

                TallaTiaProducts.getProducts();
                Assert.True(File.Exists(TallaTiaParameters.currentParameters.ProductFile));
                // A second read must give one product, with the default name and 30 days between
                // instalments.
                TallaTiaProducts.getProducts();
                LoanProduct product = Assert.Single(TallaTiaProducts.LoanProductsList);
                Assert.Equal("Prod. no. 1", product.productName);
                Assert.Equal(30, product.productNumber_of_days_between_Instalments);

                // The change is made on the object taken from LoanProductsList, then saved and
                // reread.
                product.productNumber_of_days_between_Instalments = 90;
                TallaTiaProducts.saveProducts();
                TallaTiaProducts.getProducts();

                product = TallaTiaProducts.AllLoanProductsList.Single();
                Assert.Equal(90, product.productNumber_of_days_between_Instalments);
                // productToBePaiedEveryIndex comes back as 1 after the save and reload.
                Assert.Equal(1, product.productToBePaiedEveryIndex);

                // A product that lacks an element is left out; the one after it still loads.
                XElement file = XElement.Load(TallaTiaParameters.currentParameters.ProductFile);
                // A copy of the first product without productStatusIndex is put in front of the
                // good one and saved.
                XElement broken = new XElement(file.Elements().First());
                broken.Element("productStatusIndex").Remove();
                file.AddFirst(broken);
                file.Save(TallaTiaParameters.currentParameters.ProductFile);
                TallaTiaProducts.getProducts();
                // Only the complete product is kept in both lists.
                Assert.Single(TallaTiaProducts.AllLoanProductsList);
                Assert.Single(TallaTiaProducts.LoanProductsList);
            }
        }

        [Fact]
        public void ANewProductFileHoldsTheDefaultProductAlone()
        {
            using (var folder = new TallaTiaFolder())
            {
                TallaTiaParameters.getApplicationparameters();
                TallaTiaParameters.currentParameters.ProductFile = folder.Private + "TallaTiaProducts.xml";
                TallaTiaProducts.getProducts();
                // The old file gets a renamed product, so a reset to the default name can be seen.
                TallaTiaProducts.LoanProductsList.Single().productName = "Boliglån";
                TallaTiaProducts.saveProducts();
                TallaTiaProducts.getProducts();

                // As the products window's Ny produktfil does it.
                TallaTiaParameters.currentParameters.ProductFile = folder.Private + "TallaTiaProducts_NEW.xml";
                // Creating a file at the new path resets both lists to the single default product,
                // and reading that file back gives the same.
                TallaTiaProducts.createNewProductFile();

                Assert.Equal("Prod. no. 1", Assert.Single(TallaTiaProducts.LoanProductsList).productName);
                Assert.Single(TallaTiaProducts.AllLoanProductsList);
                TallaTiaProducts.getProducts();
                Assert.Equal("Prod. no. 1", Assert.Single(TallaTiaProducts.LoanProductsList).productName);
            }
        }

        [Fact]
        public void ALicenceKeyOfTheServerFormIsRefusedWithoutALicenceServer()
        {
            // The flag is set to false first, so only verifyUserLicence could turn it true.
            TallaTiaParameters.currentUserLicenceValid = false;

            // A key of five groups of five letters.
            TallaTiaParameters.verifyUserLicence("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY");

            Assert.False(TallaTiaParameters.currentUserLicenceValid);
        }

        [Fact]
        public void ALoanFileAsTheProgramWritesItIsReadIntoTheLoan()
        {
            using (var folder = new TallaTiaFolder())
            {
                string file = Path.Combine(folder.Root, "loan.xml");
                // The file uses the program's own element names and comma decimals, as in 5,5 and
                // 12,5.
                File.WriteAllText(file,
                    "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"no\"?>\n<!DOCTYPE Loan>\n<Loans>\n  <Loan>\n" +
                    "    <KontoNummer>12</KontoNummer>\n    <LoanProductName>Boliglån</LoanProductName>\n" +
                    "    <CalculationStatus>0</CalculationStatus>\n    <Kommentarer></Kommentarer>\n" +
                    "    <Lånetype>S</Lånetype>\n    <LånetEksistererEllerNytt>NEW</LånetEksistererEllerNytt>\n" +
                    "    <EtterSkudd_eller_Forskudd>E</EtterSkudd_eller_Forskudd>\n    <Renteberegningsmetode>KONTINENTAL</Renteberegningsmetode>\n" +
                    "    <antall_Terminer>120</antall_Terminer>\n    <antall_Termindager>30</antall_Termindager>\n" +
                    "    <Current_Balance>100000</Current_Balance>\n    <Terminbeløp_Avdrag>833</Terminbeløp_Avdrag>\n" +
                    "    <UtbetalingsDato>01012025</UtbetalingsDato>\n    <NesteForfallsDato>01022025</NesteForfallsDato>\n" +
                    "    <antall_Kapitaliseringer_pr_år>4</antall_Kapitaliseringer_pr_år>\n    <kapitalisering_ved_forfall>N</kapitalisering_ved_forfall>\n" +
                    "    <Arrangement_fee>555</Arrangement_fee>\n    <TerminGebyr>12,5</TerminGebyr>\n" +
                    "    <Nominell_rentesats>5,5</Nominell_rentesats>\n  </Loan>\n</Loans>\n");
                Loan loan = new Loan();

                // The reader fills the out_ fields of the loan it is given, while LoanProductName
                // and Instalment_on_loan are set without the prefix.
                new ReadFileIntoCurrentLoan().ReadFileIntoLoan(file, loan);

                Assert.Equal("12", loan.out_AccountNumber);
                Assert.Equal("Boliglån", loan.LoanProductName);
                Assert.Equal("S", loan.out_LoanType);
                Assert.Equal("E", loan.out_Payment_in_arrears_or_Prepay);
                Assert.Equal("KONTINENTAL", loan.out_InterestRateMethode);
                Assert.Equal(120, loan.out_Number_of_Instalments);
                Assert.Equal(100000, loan.out_Current_Balance);
                Assert.Equal(833, loan.Instalment_on_loan);
                Assert.Equal("01012025", loan.out_date_for_disbursement);
                Assert.Equal("01022025", loan.out_date_next_due_date);
                // 5,5 in the file reads as 5.5, so the comma is taken as the decimal mark.
                Assert.Equal(5.5, loan.out_nominal_interest);
                // Quarter-end capitalisation and a fee with decimals, which the form is filled from.
                Assert.Equal(4, loan.out_Number_of_capitalization_each_year);
                Assert.Equal("N", loan.out_Capitalization_At_Due_Date);
                Assert.Equal(555, loan.out_Arrangement_fee);
                // 12,5 becomes 12.5 the same way, and 555 is read as a whole amount.
                Assert.Equal(12.5, loan.out_Instalment_Fee);
            }
        }
    }
}
