using System;
using System.Windows;
using System.Xml.Serialization;

namespace TallaTia
{
    /// <summary>
    /// Parameters for Garnevik Meter 
    /// </summary>
    public class LoanParameters
    {
        /// <summary>
        /// Log.applogg writes only the messages whose severity is greater than this number.
        /// </summary>
        public int logSeverityGreatherThan { get; set; }        // eg: let's log on severity error and above
        public string applicationConfigurationFile { get; set; }
        public string ApplicationCommonDataDirectory { get; set; }
        public string ApplicationCodeDirectory { get; set; }
        public string ApplicationLogFile { get; set; }
        public string languagesFile { get; set; }
        /// <summary>
        /// getProducts overwrites this with the path it actually used, and saveProducts writes to
        /// it. A stale path to a missing file is replaced by the per-user language file.
        /// </summary>
        public string ProductFile { get; set; }  
        public string ApplicationOwner { get; set; }
        public string ConfigComments { get; set; }
        public string severityCodesTextString { get; set; }
        public int numberOfFilesInMRU_List { get; set; }
        /// <summary>
        /// The trailing backslash is required. getProducts appends the file name directly, giving
        /// for example "...\GarnevikMeter\TallaTiaProducts_ENG.xml".
        /// </summary>
        public string currentUserPrivateDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GarnevikMeter\\";
        public string Font { get; set; }
        public String ApplicationFont = "[Font: Name=Courier New, Size=9,75, Units=3, GdiCharSet=0, GdiVerticalFont=False]";
        public bool askToSaveBeforeQuit { get; set; }
        public bool showWelcomWindow { get; set; }
        public bool showUserTerms { get; set; }
        public bool showFullScreen { get; set; }
        public string productLicenceKey { get; set; }
        public string currentLanguage { get; set; }
        public string currentUserLanguageThreeLettersCode { get; set; }
        public int numberOfStartups { get; set; }

        public string StartFeeCanBeeTextString { get; set; }
        public string ProductStatusTypesTextString { get; set; }
        public string InterestCalculationMethodsTextString { get; set; }
        public string LoanTypesTextString { get; set; }
        public string CapitalizationOfInterestAtTextString { get; set; }
        public string PaymentEvryTextString { get; set; }
        public string ValidationMethodsTextString { get; set; }

        // Agreement
        public bool AgreementAccepted { get; set; }
        public bool currentUserAgreementAccepted { get; set; }
        public int loggingSeverityGreaterThan = -1;

        public bool buyNewLicence;              // Buy new licence control var.
        public string currentUserLicenceKey { get; set; }
    }

}
