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
    }
}
