/*
 * Tests the first starts of the loan calculator in a fresh private folder. The first
 * getApplicationparameters call creates the settings file, counts one startup and picks the NOB
 * language; a second call counts up. The theory loads the single default product written at first
 * start and builds a loan from its balance, interest and repayment years. It runs the loan for
 * each of the four type and payment pairs and expects the same status and instalment index from
 * every calculator.
 */
using System.Globalization;
using System.IO;
using TallaTia;
using Xunit;

namespace Tests
{
    public class TallaTiaStartTests
    {
        [Fact]
        public void FirstStartCreatesTheSettingsFileAndTheNextStartCountsUp()
        {
            using (var folder = new TallaTiaFolder())
            {
                TallaTiaParameters.getApplicationparameters();

                Assert.True(File.Exists(folder.Private + "TallaTiaConfig.xml"));
                Assert.Equal(1, TallaTiaParameters.currentParameters.numberOfStartups);
                Assert.Equal("NOB", TallaTiaParameters.currentParameters.currentUserLanguageThreeLettersCode);

                TallaTiaParameters.getApplicationparameters();

                Assert.Equal(2, TallaTiaParameters.currentParameters.numberOfStartups);
                Assert.Equal("Annuitet forskudd", TallaTiaParameters.LoanTypesText[1]);
            }
        }

        [Theory]
        [InlineData("A", "E")]
        [InlineData("A", "F")]
        [InlineData("S", "E")]
        [InlineData("S", "F")]
        public void TheFirstStartsDefaultProductCalculates(string loanType, string payment)
        {
            using (var folder = new TallaTiaFolder())
            {
                TallaTiaParameters.getApplicationparameters();
                // The product file is pointed at the private folder, where the first start is
                // expected to have written it.
                TallaTiaParameters.currentParameters.ProductFile = folder.Private + "TallaTiaProducts.xml";
                TallaTiaProducts.getProducts();
                // Assert.Single requires exactly one default product.
                LoanProduct product = Assert.Single(TallaTiaProducts.LoanProductsList);

                // The product fields are strings, parsed with the current culture, which
                // TallaTiaFolder sets to nb-NO. The loan has 12 instalments for each repayment
                // year.
                Loan loan = LoanCalculation.NewLoan(loanType, payment, double.Parse(product.productCurrent_Balance),
                    double.Parse(product.productNominal_interest), 12 * int.Parse(product.productRepaymentYears));
                // The product's change date goes through textBox_New_Instalment_Date into the loan.
                loan.Future_change_obsDate = product.productFuture_change_obsDate.Replace(DateTimeFormatInfo.CurrentInfo.DateSeparator, "");
                LoanCalculation.Run(loan);

                // Status 0 is expected from all four calculators for the same product.
                Assert.Equal(0, loan.Status);
                Assert.Equal(60, loan.Instalments_Index);
            }
        }
    }
}
