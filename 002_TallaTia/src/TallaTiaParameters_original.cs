/*
 * Holds a lookup table of Norwegian calculation messages and expands "txtNNN" tokens in comment
 * text into those messages, optionally replacing them with texts taken from
 * TallaTiaParameters.DescriptionTextArray. It also provides Rijndael helpers that encrypt a string
 * to a file and read it back, and a password-derived variant that works in memory and returns
 * Base64. LanguageTexts is a plain record of seven text properties. Loan holds one loan's input
 * fields, a parallel set of out_ result fields, yearly and per-instalment schedule arrays, and
 * culture separators read when the object is created. The message table is static, so every
 * CalculationCommentsTranspose instance shares it, and each new instance resets it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Text;
using System.IO;
using System.Windows.Threading;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Forms;

namespace TallaTia
{
	/// <summary>
	/// Expands comment strings made of '&gt;'-separated pieces, where a piece that starts with
	/// "txt" and a three-digit number is replaced by the matching message from the shared
	/// commentTexts table.
	/// </summary>
	class CalculationCommentsTranspose {
        /// <summary>
        /// Static table shared by all instances. It has 200 slots, of which only indexes 0 to 87
        /// get default texts.
        /// </summary>
        public static string[] commentTexts;
		
        /// <summary>
        /// Rebuilds the shared table on every construction. All 200 slots are first set to "" so
        /// that unfilled indexes (65 and 88 to 199) expand to an empty string rather than null.
        /// Because the array is static, constructing a new instance also wipes any language texts
        /// that an earlier transposeComments call copied in.
        /// </summary>
        public CalculationCommentsTranspose()
		{
            commentTexts = new string[200]; for (int ix = 0; ix < 200; ix++) { commentTexts[ix] = ""; }
		    commentTexts[0] = "calculator comments";
            commentTexts[1] = "kalkulatoren er utgått på dato";
            commentTexts[2] = "toDay";
            commentTexts[3] = "Max";
            commentTexts[4] = "Feil lånetype (ikke annuitet eller serie)";
            commentTexts[5] = "unumerisk rentesats";
            commentTexts[6] = "Feil rentemetode angitt";
            commentTexts[7] = "FEIL. To av følgende felt må registreres: Lånebeløp, Antall år (Ant.term.) eller terminbeløp. ";
            commentTexts[8] = "Endringsdato angitt, men ikke andre endringsdata";
            commentTexts[9] = "Feil format i Endringsdato eller..";
            commentTexts[10] = "Antall terminbeløpsendringer angitt, men ikke andre endringsdata";
            commentTexts[11] = "Terminbeløpsendring angitt, men ikke andre endringsdata";
            commentTexts[12] = "Prosentvis justering av terminbeløp angitt, men ikke andre endringsdata";
            commentTexts[13] = "Terminbeløpsendring angitt, men ikke antall endringer";
            commentTexts[14] = "Terminbeløpsendring angitt, men ikke antall endringer";
            commentTexts[15] = "Prosentendring av terminbeløp angitt, men ikke antall endringer";
            commentTexts[16] = "Prosentendring av terminbeløp angitt, men ikke antall endringer";
            commentTexts[17] = "Det er innmeldt";
            commentTexts[18] = "avdragsfrie terminer";
            commentTexts[19] = "FEIL. To av følgende felter må registreres: Lånebeløp, Antall år (Ant.term.) eller terminbeløp.";
            commentTexts[20] = "Feil lånetype (A/S)";
            commentTexts[21] = "Feil ikke nytt eller eksisterende lån";
            commentTexts[22] = "Feil, ikke forskudd eller etterskudd";
            commentTexts[23] = "Feil, startgebyr må legges til eller trekkes fra";
            commentTexts[24] = "Feil renteberegningsmetode";
            commentTexts[25] = "Feil valideringsmetode";
            commentTexts[26] = "Feil valuteringsmetode for serielån";
            commentTexts[27] = "Feil, antall innetalinger kan ikke være mer enn 600";
            commentTexts[28] = "Feil, ant. terminer pr. år er feil";
            commentTexts[29] = "Feil, ant. terminer pr.  eller termindager må angis før beregning kan startes";
            commentTexts[30] = "Feil, antall kapitaliseringer pr. år er feil";
            commentTexts[31] = "Feil, neste forfall må være større enn utbetalingsdato";
            commentTexts[32] = "Feil i datoinnhold i utbetalingsdato eller neste forfall.";
            commentTexts[33] = "Feil, Dato for endring av terminbeløp må være større eller lik utbetalingsdato.";
            commentTexts[34] = "Feil format i utbetalingsdato eller Dato for endring av terminbeløp.";
            commentTexts[35] = "Feil i utbet. dato / mnd.";
            commentTexts[36] = "Feil, dato for ny nominell rentesats er ikke andgitt, eller feil.";
            commentTexts[37] = "Feil, Første forfall kan ikke være mer enn ett år frem.";
            commentTexts[38] = "Feil i datoinnhold i utbetalingsdato eller neste forfall.";
            commentTexts[39] = "Feil, Dato for ny rentesats må være større enn (utbetalingsdato) idag.";
            commentTexts[40] = "Feil, Dato for ny rentesats må være større enn (utbetalingsdato) idag..";
            commentTexts[41] = "Feil, Antall innbetalinger må være større enn antall frie terminer.";
            commentTexts[42] = "Feil, Nytt terminbeløp / avdrag er angitt, men dato for endringen mangler";
            commentTexts[43] = "Feil, Kapitalisering av renter ved forfall må ha verdi Y eller N";
            commentTexts[44] = "Allerede innmeldt endring";
            commentTexts[45] = "ny sats";
            commentTexts[46] = "nytt terminbeløp";
            commentTexts[47] = "nullstilles før ny beregning av nytt terminbeløp";
            commentTexts[48] = "Unumerisk rentesats, ingen kalkulasjoner utført";
            commentTexts[49] = "Ugyldig kalkulasjonsnøkkel";
            commentTexts[50] = "Feil renteberegningesmetode.  Skal være : Kontinental, Virkelig, Engelsk, Euro eller Norges Bank!)";
            commentTexts[51] = "Dato renten er beregnet til er ikke angitt, blir satt til idag";
            commentTexts[52] = "Effektiv rente kan ikke beregnes (For mange runder.!)";
            commentTexts[53] = "Den effektive renten kan ikke beregnes!";
            commentTexts[54] = "Uendelig lån, mer enn 600 terminer, eller 50 år.";
            commentTexts[55] = "Feil, Lånet skulle vært null nå.";
            commentTexts[56] = "Mangel.: Method Calculate_Administration_Fee, GG00 må skrives ferdig";
            commentTexts[57] = "Lånet er ikke ajour (restanse) Ingen beregninger gjøres";
            commentTexts[58] = "Endrer terminbeløpet med";
            commentTexts[59] = "% til";
            commentTexts[60] = "Endrer terminbeløpet til";
            commentTexts[61] = "Justering av Terminberløp i perioden, nytt terminbeløp = ";
            commentTexts[62] = "fra";
            commentTexts[63] = "Justering av nominel rente i perioden.  Ny sats =";
            commentTexts[64] = "% fra";
            commentTexts[66] = "Beregningen fortsetter, men ugyldig datoformat i dato for endring av sats/beløp på eksisterende lån.";
            commentTexts[67] = "Feil i Endrings dato";
            commentTexts[68] = "Feil, antall terminer kan ikke være flere enn 599";
            commentTexts[69] = "Lånebeløp er beregnet til";
            commentTexts[70] = "Terminbeløp ved start beregnet til";
            commentTexts[71] = "Rekalkulert terminbeløp";
            commentTexts[72] = "Finner ikke terminbeløp som passer";
            commentTexts[73] = "Terminbeløp beregnet til";
            commentTexts[74] = "terminbeløp beregnet til";
            commentTexts[75] = "Feil, utrskrift til file ble ikke ferdig";
            commentTexts[76] = "Ugyldig dato påtruffet";
            commentTexts[77] = "ENGLSIH METHOD to be developed in dd00";
            commentTexts[78] = "Justering av avdrag i perioden, nytt avdrag =";
            commentTexts[79] = "Avdrag justert med";
            commentTexts[80] = "Kr.";
            commentTexts[81] = "Avdrag er beregnet til";
            commentTexts[82] = "Antall innbetalinger er beregnet.";
            commentTexts[83] = "Første forfall utsatt";
            commentTexts[84] = "frie terminer.";
            commentTexts[85] = "Feil i ny rentedato";
            commentTexts[86] = "nullstillt";
            commentTexts[87] = "Melding =";

        }

        /// <summary>
        /// Tag passed to Log.applogg so that logged errors can be traced to this class.
        /// </summary>
        private static string programName = "CalculationCommentsTranspose";
        /// <summary>
        /// Builds the output piece by piece. An outer exception logs the error and returns whatever
        /// has been gathered so far, which is an empty string if the failure happens before the
        /// loop.
        /// </summary>
        public string transposeComments(string inputComments) {
			string tCommObj = string.Empty;			
			
			try
			{

                string fromComm = inputComments;
                // A leading CRLF is stripped only when the input is longer than three characters.
                // For example, "\r\nab" (length 4) becomes "ab", while "\r\nx" (length 3) keeps
                // its line break, which is then turned into "\n" below.
                if (fromComm.Length > 3 && fromComm.Substring(0, 2) == "\r\n")
                {
                    fromComm = fromComm.Remove(0, 2);
                }
                // Windows line breaks become single "\n" characters before splitting, so a CRLF
                // inside a piece does not shift the token offsets.
                string newComm = fromComm.Replace("\r\n", "\n");
                int commLength = newComm.Length;

                int indexNo = 0;                
                // The '>' characters act only as separators and do not appear in the result.
                string[] varComm = newComm.Split('>');
                string outChar = "";
                int indx = 0;
                // Language texts start at element 300. Entry k of commentTexts receives
                // DescriptionTextArray[300 + k], so index 4 is taken from element 304.
                int tLangElmNo = 300;
                if (TallaTiaParameters.languageFound)
                {
                    // If DescriptionTextArray runs short or fails partway through, the entries
                    // already copied stay replaced and the rest keep their default texts. The
                    // error is logged, and the expansion below still runs.
                    try
                    {
                        // The bound of 88 covers exactly the indexes 0 to 87 that the constructor
                        // fills.
                        while (indx < 88)
                        {
                            commentTexts[indx] = TallaTiaParameters.DescriptionTextArray[tLangElmNo].ToString();
                            indx = indx + 1;
                            tLangElmNo = tLangElmNo + 1;
                        }
                    }
                    catch (Exception exd) { Log.applogg(4, programName, "transposeComments(1)", exd.Message.ToString()); }
                }

                // Trace for "txt004>abc>": the pieces are "txt004", "abc" and "". "txt004" becomes
                // commentTexts[4] plus a space. "abc" is too short for Substring(3,3), so the
                // catch appends "abc ". The empty piece fails on Substring(0,3), so the catch
                // appends a single space.
                foreach (string vComm in varComm) {
                    try
                    {
                        // outChar is set before any Substring call so that the catch below still
                        // has the raw piece to append.
                        outChar = vComm;
                        string firstThreeChar = vComm.Substring(0, 3);
                        // Only characters 3 to 5 are parsed, so in "txt031 more" the text " more"
                        // is dropped when the token is replaced. A non-numeric number throws
                        // FormatException, which the catch handles.
                        indexNo = int.Parse(vComm.Substring(3, 3));
                        // Index 0 is never expanded, so "txt000" is copied through unchanged with
                        // no added space. Pieces whose first three characters are not "txt", such
                        // as "abc012", are also copied as they are. An index above 199 throws
                        // IndexOutOfRangeException, and the catch then appends the raw piece plus
                        // a space.
                        if (firstThreeChar == "txt" && indexNo > 0) { outChar = commentTexts[indexNo] + " "; }
                        tCommObj = tCommObj + outChar.ToString();
                    }
                    catch  {
                        // Reached for pieces shorter than six characters, non-numeric numbers and
                        // out-of-range indexes. The raw piece is appended with a trailing space.
                        tCommObj = tCommObj + outChar.ToString() + " ";
                    }
                }
			}
			catch (Exception ex)
			{	Log.applogg(4, programName, "transposeComments()", ex.Message.ToString()); }
			return tCommObj; 
        }

    }
    /// <summary>
    /// Wraps the Rijndael encryption helpers. The instance part configures a Rijndael object from a
    /// key string, while the static methods take their key material as arguments.
    /// </summary>
    class CalculationKey
    {
        #region Crypted string
        private string cryptKey = string.Empty;
        private string thisKey = string.Empty;
        private string inString = "";
        /// <summary>
        /// ASCII bytes of the last value assigned to calculationKey.
        /// </summary>
        private byte[] cKey;

        /// <summary>
        /// Reading returns the string last set. Setting it re-derives both the key and the IV of
        /// RijndaelAlg from that string.
        /// </summary>
        public string calculationKey 
        {    		
            get { return inString; }
            set {
            	inString = value;
            	// ASCII gives one byte per character, so a 16-character string yields 16 bytes,
            	// which is valid both as a 128-bit key and as the 16-byte IV of the default
            	// 128-bit block. Any other length makes the IV assignment throw
            	// CryptographicException, and lengths other than 16, 24 or 32 also make the Key
            	// assignment throw.
            	cKey = System.Text.Encoding.ASCII.GetBytes(inString);
            	RijndaelAlg.Key = cKey;
            	RijndaelAlg.IV = cKey;
            	}
        }
        
    	/// <summary>
    	/// Per-instance algorithm configured only through the calculationKey setter. Static methods
    	/// cannot reach it, so EncryptCalculationKey and DecryptCalculationKey each create their
    	/// own Rijndael object.
    	/// </summary>
    	System.Security.Cryptography.Rijndael RijndaelAlg =
    	System.Security.Cryptography.Rijndael.Create();
    	/// <summary>
    	/// Writes Data plus a line terminator through a Rijndael encryptor into FileName. Key and
    	/// IV must have the lengths Rijndael accepts, or CreateEncryptor throws
    	/// CryptographicException, which the outer catch logs. Only CryptographicException and
    	/// UnauthorizedAccessException are caught outside the write, so other IO errors from
    	/// File.Open reach the caller.
    	/// </summary>
    	public static string EncryptCalculationKey(string Data, string FileName, byte[] Key, byte[] IV)
        {
        	string cryptObject = string.Empty;

            // Create or open the specified file.
            try{
            // OpenOrCreate creates the file when it is missing, so a fresh path does not raise
            // FileNotFoundException.
            FileStream fStream = File.Open(FileName, FileMode.OpenOrCreate);

            // Create a new Rijndael object with the specified key and IV.
            Rijndael rijndael = Rijndael.Create();

            // Use the Rijndael object to encrypt the stream.
            CryptoStream cStream = new CryptoStream(fStream, rijndael.CreateEncryptor(Key, IV), CryptoStreamMode.Write);

            // Encrypt the Data parameter and write the encrypted data to the stream.
            StreamWriter sWriter = new StreamWriter(cStream);
            // Errors raised while writing are logged here, and the finally block still closes all
            // three streams.
            try {
                sWriter.WriteLine(Data);               // Write data to stream.
                cryptObject = sWriter.ToString();
                    }
            catch (Exception ex) { Log.applogg(4, programName, "EncryptCalculationKey()", ex.Message.ToString());}
            finally { // Close all the streams.
                // The writer must close first so that its buffered text is flushed into the
                // CryptoStream. Closing the CryptoStream then writes the final padded block before
                // the file is closed, and the file would be truncated or unreadable without this
                // order.
                sWriter.Close();
                cStream.Close();
                fStream.Close();
                }
            }
            catch (CryptographicException e) {Log.applogg(4, programName, "EncryptCalculationKey(2)", e.Message.ToString()); } 
            catch (UnauthorizedAccessException er) { Log.applogg(4, programName, "EncryptCalculationKey(4)", er.Message.ToString()); }
            // Returns an empty string when either outer catch fires before the assignment.
            return cryptObject;
        }

        // Function to decrypt a value in a specified file, using
        // the specified Key and IV parameters.
        public static string DecryptCalculationKey(string FileName, byte[] Key, byte[] IV)
        {
            // Stays null unless a line was successfully decrypted, so callers must handle null for
            // missing data, bad keys and read errors.
            string cryptObject = null;
        	try
        	{	
            // Open the file to be decrypted:
            FileStream fStream = File.Open(FileName, FileMode.OpenOrCreate);

            // Create a new Rijndael object with the specified key and IV.
            Rijndael rijndael = Rijndael.Create();

            // Use the Rijndael object to create a
            // decryptor based on the Key and IV parameters.
            CryptoStream cStream = new CryptoStream(fStream, rijndael.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
            // The reader decodes text from the decrypted bytes. Only the first line is returned,
            // which matches the single WriteLine in EncryptCalculationKey.
            StreamReader sReader = new StreamReader(cStream);

                // Decrypt data from the CryptoStream,
                // convert it to a string, and
                // return the string.
                try { cryptObject = sReader.ReadLine(); }
                catch (Exception ex) { Log.applogg(4, programName, "DecryptCalculationKey(2)", ex.Message.ToString()); }
                finally
                {
                    // Close all the streams.
                    sReader.Close();
                    cStream.Close();
                    fStream.Close();
                }
                // Returns null if ReadLine threw, for example on a padding error caused by a wrong
                // key, because that error is caught inside and only logged.
                return cryptObject;
            }
            catch (CryptographicException e) {
                // Raised when the decryptor cannot be built, for example because the key or IV has
                // the wrong length. cryptObject is still null at that point.
                Log.applogg(4, programName, "DecryptCalculationKey(4)", e.Message.ToString());
                return cryptObject;
            }
            catch (UnauthorizedAccessException ea) { Log.applogg(4, programName, "DecryptCalculationKey(6)", ea.Message.ToString()); return null; }
        }
    	#endregion    	
        

        // This function takes a plain text string to be encrypted, a passphrase value, salt value, salt key size,
        // hash algorithm (md5 or sha1), numbers of interactive cycles to perform and finally an initialization vector.
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm,
                                       int passwordIterations, string initVector, int keySize)
        {
            // Encrypts text with a key derived from a passphrase and returns Base64. The IV is the
            // ASCII bytes of initVector and must be 16 bytes for the default 128-bit block, or
            // CreateEncryptor throws. The plain text is UTF-8, so non-ASCII characters survive a
            // round trip through Decrypt.
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // After we have gathered all the variables, we initiate the PasswordDeriveBytes function and generate a
            // PDB function enstance in the "passwordBytes" variable. We cannot use the pased passphrase directly.
            // We have to parse it to PasswordDeriveBytes with a salt value,
            // hash algorithm and password iterations 
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // The key length in bytes is keySize divided by 8, so keySize 256 gives 32 bytes and
            // 128 gives 16. Other values that Rijndael does not accept make CreateEncryptor throw.
            byte[] keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged symmetricKey = new RijndaelManaged();
            // CBC chains each block to the one before it, so Decrypt must use the same IV.
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, ivBytes);

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock pads the last block. With the default PKCS7 padding, 20 bytes of
            // UTF-8 grow to 32 bytes of cipher text, and an exact 16 bytes grow to 32.
            cryptoStream.FlushFinalBlock();
            // The bytes are taken from the MemoryStream before it is closed, and ToArray still
            // works on a closed MemoryStream.
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            // Base64 turns the 32 cipher bytes of the example into 44 characters.
            return Convert.ToBase64String(cipherTextBytes);
        }

        // After the message has been encrypted, a string is returned that will need to be parsed to the receive function.
        // We must parse the same value to the receive function as we where given in the encrypt function.
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm,
                                             int passwordIterations, string initVector, int keySize)
        {
            //generate the string to bytes
            byte[] ivBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            // Reverses Encrypt. passPhrase, saltValue, hashAlgorithm, passwordIterations,
            // initVector and keySize must all match the values used there, or the derived key
            // differs and reading usually fails with a padding CryptographicException. None of
            // these exceptions are caught here.
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            // Input that is not valid Base64 throws FormatException here, before any decryption
            // starts.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            byte[] keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, ivBytes);
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // The cipher text is at least as long as the padded plain text, so a buffer of
            // cipherTextBytes.Length can hold the whole result.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            // The number of bytes actually decrypted is kept, because the buffer is larger than
            // the plain text by the padding.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            // Only the decrypted bytes are turned back into a string, so the trailing unused part
            // of the buffer is not included.
            return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        /// <summary>
        /// Tag passed to Log.applogg for errors from this class.
        /// </summary>
        private static string programName = "CalculationKey";
    }    
    /// <summary>
    /// File-based Rijndael helpers in the same style as CalculationKey's. Here encryption
    /// overwrites the target file and returns nothing.
    /// </summary>
    internal class crpt
    {

    	#region Crypted string
        private string cryptKey = string.Empty;
        private string thisKey = string.Empty;
        private string inString = "";
        private byte[] cKey;
        
        /// <summary>
        /// The setter stores the value, converts it to ASCII and uses the same bytes as both Key
        /// and IV, so only a 16-character value is accepted. The getter returns cryptKey rather
        /// than the value that was set.
        /// </summary>
        public string crtKey {get { return cryptKey; } 
        	set
        	{  
            	inString = value;
            	cKey = System.Text.Encoding.ASCII.GetBytes(inString);
            	RijndaelAlg.Key = cKey;
            	RijndaelAlg.IV = cKey; 
        	}
    	}
    	/// <summary>
    	/// Configured only through the crtKey setter. The static methods below build their own
    	/// Rijndael objects from their arguments.
    	/// </summary>
    	System.Security.Cryptography.Rijndael RijndaelAlg =
    	System.Security.Cryptography.Rijndael.Create();


    	/// <summary>
    	/// Encrypts Data into FileName, replacing any earlier content. Failures are logged rather
    	/// than thrown for CryptographicException, UnauthorizedAccessException and write errors, so
    	/// callers cannot tell from the call itself whether the file was written.
    	/// </summary>
    	public static void EncryptXMLToFile(string Data, string FileName, byte[] Key, byte[] IV)
        {
            // Create or open the specified file.
            System.IO.FileStream fStream;
            try{
            // FileMode.Create truncates an existing file, so no bytes from a longer earlier cipher
            // text remain after the new one.
            fStream = System.IO.File.Open(FileName, System.IO.FileMode.Create);

            // Create a new Rijndael object with the specified key and IV.
            System.Security.Cryptography.Rijndael rijndael =
            System.Security.Cryptography.Rijndael.Create();

            // Use the Rijndael object to encrypt the stream.
            System.Security.Cryptography.CryptoStream cStream =
            new System.Security.Cryptography.CryptoStream(fStream, rijndael.CreateEncryptor(Key, IV), System.Security.Cryptography.CryptoStreamMode.Write);

            // Encrypt the Data parameter and write the encrypted data to the stream.
            System.IO.StreamWriter sWriter = new System.IO.StreamWriter(cStream);
            // WriteLine adds a line terminator after Data, and DecryptXMLFromFile strips it again
            // with ReadLine.
            try { // Write all data to the stream.
                sWriter.WriteLine(Data);
            }
            catch (Exception ex) { Log.applogg(4, programName, "EncryptXMLToFile(7)", ex.Message.ToString()); }
            finally { // Close all the streams.
                // The writer is closed first so that its text and then the final padded block
                // reach the file before the FileStream closes.
                sWriter.Close();
                cStream.Close();
                fStream.Close();
            }
        }
        catch (System.Security.Cryptography.CryptographicException e) {Log.applogg(4, programName, "EncryptXMLToFile(8)", e.Message.ToString()); } 
        catch (UnauthorizedAccessException er) { Log.applogg(4, programName, "EncryptXMLToFile(9)", er.Message.ToString()); }
        }

        // Function to decrypt a string value from within a specified file, using
        // the specified Key and IV parameters.
        public static string DecryptXMLFromFile(string FileName, byte[] Key, byte[] IV)
        {
            // Remains null unless decryption of the first line succeeds.
            string toReturn = null;
        	try
        	{
            // Open the file to be decrypted:
            System.IO.FileStream fStream = System.IO.File.Open(FileName, System.IO.FileMode.OpenOrCreate);

            // Create a new Rijndael object with the specified key and IV.
            System.Security.Cryptography.Rijndael rijndael = System.Security.Cryptography.Rijndael.Create();

            // Use the Rijndael object to create a
            // decryptor based on the Key and IV parameters.
            System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(fStream, rijndael.CreateDecryptor(Key, IV), System.Security.Cryptography.CryptoStreamMode.Read);
            // Only the text up to the first line break in the decrypted content is returned, so a
            // Data string that spanned several lines comes back shortened to its first line.
            System.IO.StreamReader sReader = new System.IO.StreamReader(cStream);

                // Decrypt data from the CryptoStream,
                // convert it to a string, and
                // return the string.
                try { toReturn = sReader.ReadLine(); }
                catch (Exception ex) { Log.applogg(4, programName, "DecryptXMLFromFile(7)", ex.Message.ToString()); }
                finally
                {
                    // Close all the streams.
                    sReader.Close();
                    cStream.Close();
                    fStream.Close();
                }
                // Returns null when the read failed and its exception was logged by the inner
                // catch.
                return toReturn;
            }
            catch (System.Security.Cryptography.CryptographicException e) {
                // Covers failures that happen while the decryptor is being created, such as a
                // wrong key or IV length.
                Log.applogg(4, programName, "DecryptXMLFromFile(8)", e.Message.ToString());
                return toReturn; 
            }
            catch (UnauthorizedAccessException er) { Log.applogg(4, programName, "DecryptXMLFromFile(9)", er.Message.ToString()); return null;
            }
        }

        #endregion
        /// <summary>
        /// Tag passed to Log.applogg for errors from this class.
        /// </summary>
        private static string programName = "crpt";
    }
    
	/// <summary>
	/// Data holder for one language text entry. Every property holds a single string despite its
	/// name, and nothing here checks or converts the values.
	/// </summary>
	public class LanguageTexts
	{
	   public string LanguageTextNumberArray { get; set; } 	
	   public string ShortTextArray  { get; set; } 
	   public string LongTextArray  { get; set; } 
	   public string ToolTipTextArray  { get; set; } 
	   public string HelpTextArray  { get; set; } 
	   public string DescriptionTextArray  { get; set; } 
	   public string NoteTextArray  { get; set; } 
	} 

    /// <summary>
    /// Mutable state for one loan. Input fields are mirrored by out_ fields for results, and there
    /// are year and instalment schedule arrays. The class has no constructor or methods, so every
    /// value comes from its initializer or from outside code.
    /// </summary>
    public class Loan
    {
        #region Document level variables
        /// <summary>
        /// Loan variables
        /// </summary>
        private string inputFileAtStartup = "";
        /// <summary>
        /// Loan variables
        /// MAIN VARIABLE Current Loan Number
        /// </summary>
        public int CurrentLoanNumber;
        /// <summary>
        /// A single space, in the array form that string.Split and Trim overloads take.
        /// </summary>
        private char[] spaceChar = { ' ' };
        /// <summary>
        /// Loan variables
        /// </summary>
        public int Status;
        /// <summary>
        /// The account number is stored as text and defaults to "0", not to empty.
        /// </summary>
        public string AccountNumber = "0";
        /// <summary>
        /// Loan variables
        /// MAIN VARIABLE Loan product name
        /// </summary>
        public string LoanProductName = string.Empty;
        /// <summary>
        /// Holds comment text, which can be expanded with
        /// CalculationCommentsTranspose.transposeComments.
        /// </summary>
        public string CalculationComments = string.Empty;
        public string CalculateKey = "";
        /// <summary>
        /// Defaults for a fresh loan are type "A", payment code "E", validation method "0", row
        /// type "2" and return flag "1". Any logic that checks these codes receives these values
        /// unless they are set first.
        /// </summary>
        public string LoanType = "A";
        public string LoanExists_or_New;
        public string StartFee_To_Be_added_or_Subtracted;
        public string InterestRateMethode;
        public int Interest_and_Fee_code;
        public string Payment_in_arrears_or_Prepay = "E";
        public string Administration_Fee_Type = " ";
        public string ValidationMethod = "0";
        public string Status_if_loan_is_running = "";
        /// <summary>
        /// Loan variables
        /// </summary>
        public string RowType = "2";
        /// <summary>
        /// Loan variables
        /// </summary>
        public string InternalRateOfReturn_to_be_calculated = "1";
        public int Start_Calculation_in_Element;
        public int Number_of_repayments;
        public int Number_of_Instalments;
        /// <summary>
        /// The defaults are 30 days between instalments and 12 instalments a year, while most other
        /// integer fields start at 0.
        /// </summary>
        public int Number_of_days_between_Instalments = 30;
        public int Number_of_exempt_from_repayment;
        public int Number_of_Instalments_each_year = 12;
        public int Number_of_capitalization_each_year;
        public int Below_fraction_line;
        public double Balance_according_plan;
        public double Current_Balance;
        public double Disburse_balance;
        public double Balance_to_be_repayed_from_now;
        public double Calculated_zero;
        public double Incurred_Interest;
        public double Incurred_Fee;
        /// <summary>
        /// An auto-property, unlike the neighbouring balance fields, so it cannot be passed by ref
        /// or out.
        /// </summary>
        public double Fee_Balance { get; set; }
        public double Interest_Balance;
        public double Interest_To_Day;
        public double Interest_capitalized_this_Year;
        public double Fee_capitalized_this_Year;
        public double Payed_instalment_this_Year;
        public double Instalment_on_loan;
        public double Last_Instalment_for_this_Loan;
        public int Arrangement_fee;
        public double Periodic_Administration_Fee;
        public double Instalment_Fee;
        public double RoundOff_Daily;
        public double RoundOff_at_Capitalization;
        /// <summary>
        /// The input default is "N", but out_Capitalization_At_Due_Date starts as " ", so the two
        /// only match after a result is copied across.
        /// </summary>
        public string Capitalization_At_Due_Date = "N";
        public int Percent_Last_Instalment;
        /// <summary>
        /// Date fields hold text rather than DateTime. Several start as a single space instead of
        /// empty, so code that checks for blank dates must allow for both.
        /// </summary>
        public string Future_change_obsDate = " ";
        public string Future_change_number_of_instalment_changes = "0";
        public int Future_change_instalment_change_interval;
        public double Future_change_instalment_change_percent;
        public double Future_change_instalment_change_amount;
        public string Future_change_new_interest_rate_from_date = " ";
        public double Future_change_new_interest_rate;
        public double Future_change_new_instalment;
        public string date_today;
        public string date_for_disbursement;
        public string date_next_due_date;
        public string date_last_due_date = " ";
        public string date_interest_calculated_to = "";
        public double nominal_interest;
        public double internal_rate_without_fee;
        public double internal_rate_of_return;
        public double effect_of_interest_method;
        public double effect_of_fee;
        public double termin_interest_rate;
        public double yearly_interest_rate;
        public string date_for_new_interest_rate_on_existing_loan = "";
        public double start_value_for_iteration;
        public double new_nominal_interest_rate_for_existing_loan;
        public double recalculated_instalment_on_existing_loan;
        /// <summary>
        /// Also an auto-property, so it cannot be used as a ref argument in the way the other
        /// fields can.
        /// </summary>
        public double recalculated_instalment_on_loan { get; set; }
        public int index_Instalments;
        public bool switchSetFirstDueDate = true;
        public bool switchSetFirstDisbursementDate = true;
        public bool newLoan = true;
        public string newLoanAsExisting = string.Empty;
        /// <summary>
        /// The out_ fields mirror the inputs above, one for one. Their defaults do not always match
        /// the inputs; for example, out_Number_of_days_between_Instalments and
        /// out_Number_of_Instalments_each_year start at 0 rather than 30 and 12.
        /// </summary>
        public string out_AccountNumber = "0";
        /// <summary>
        /// LoanFileName
        /// </summary>
        public string out_LoanFileName;
        public string out_LoanProductName = string.Empty;
        public string out_CalculationComments = " ";
        public string out_CalculationKey = string.Empty;
        public int out_CurrentLoanNumber;
        public int out_Status;
        public string out_LoanType;
        public string out_LoanExists_or_New;
        public string out_StartFee_To_Be_added_or_Subtracted;
        public string out_InterestRateMethode;
        public int out_Interest_and_Fee_code;
        public string out_Payment_in_arrears_or_Prepay = "E";
        public string out_Administration_Fee_Type = " ";
        public string out_ValidationMethod = "0";
        public string out_Status_if_loan_is_running = "";
        public string out_RowType = "2";
        public string out_InternalRateOfReturn_to_be_calculated = "1";
        public int out_Start_Calculation_in_Element;
        public int out_Number_of_repayments;
        public int out_Number_of_Instalments;
        public int out_Number_of_days_between_Instalments;
        public int out_Number_of_exempt_from_repayment;
        public int out_Number_of_Instalments_each_year;
        public int out_Number_of_capitalization_each_year;
        public int out_Below_fraction_line;
        public double out_Balance_according_plan;
        public double out_Current_Balance;
        public double out_Disburse_balance;
        public double out_Balance_to_be_repayed_from_now;
        public double out_Calculated_zero;
        public double out_Incurred_Interest;
        public double out_Incurred_Fee;
        public double out_Interest_Balance;
        public double out_Interest_To_Day;

        public double out_Interest_capitalized_this_Year;
        public double out_Fee_capitalized_this_Year;

        public double out_Payed_instalment_this_Year;
        public double out_Instalment_on_loan;
        public double out_Last_Instalment_for_this_Loan;
        public int out_Arrangement_fee;
        public double out_Periodic_Administration_Fee;
        public double out_Instalment_Fee;
        public double out_RoundOff_Daily;
        public double out_RoundOff_at_Capitalization;
        public string out_Capitalization_At_Due_Date = " ";
        public int out_Percent_Last_Instalment;
        public string out_Future_change_obsDate = "";
        public string out_Future_change_number_of_instalment_changes = "0";
        public int out_Future_change_instalment_change_interval;
        public double out_Future_change_instalment_change_percent;
        public double out_Future_change_instalment_change_amount;
        public string out_Future_change_new_interest_rate_from_date = "";
        public double out_Future_change_new_interest_rate;
        public double out_Future_change_new_instalment;
        public string out_date_today;
        public string out_date_for_disbursement;
        public string out_date_next_due_date;
        public string out_date_last_due_date = "";
        public string out_date_interest_calculated_to;
        public double out_nominal_interest;
        public double out_internal_rate_without_fee;
        public double out_internal_rate_of_return;
        public double out_effect_of_interest_method;
        public double out_effect_of_fee;
        public double out_termin_interest_rate;
        public double out_yearly_interest_rate;
        public string out_date_for_new_interest_rate_on_existing_loan = "";
        public double out_start_value_for_iteration;
        public double out_new_nominal_interest_rate_for_existing_loan;
        public double out_recalculated_instalment_on_existing_loan;

        /// <summary>
        /// Totals for a year row, with the fee kept as an integer while the other amounts are
        /// double.
        /// </summary>
        public double out_Year_Sum_Interest;
        public int out_Year_Sum_Fee;
        public double out_Year_Sum_Instalment;
        public double out_Year_Sum_Balance_To_Be_Repayed;
        public double out_Year_Sum_To_Be_Payed;

        /// <summary>
        /// Totals for an instalment row, using the same int and double split as the yearly totals.
        /// </summary>
        public double out_Instalment_Sum_Interest;
        public int out_Instalment_Sum_Fee;
        public double out_Instalment_Sum_Instalment;
        public double out_Instalment_Sum_Balance_To_Be_Repayed;
        public double out_Instalment_Sum_To_Be_Payed;

        public string out_newLoanAsExisting = string.Empty;

        public int out_index_Instalments;
        /// <summary>
        /// Year_Index and the Year_* arrays have no initializers, so the arrays are null until
        /// outside code allocates them. The arrays are parallel, with each index describing the
        /// same year.
        /// </summary>
        public int Year_Index;
        public string[] Year_Repayment_Array;
        public double[] Year_Interest_Array;
        public int[] Year_Fee_Array;
        public double[] Year_Instalment_Array;
        public double[] Year_Balance_To_Be_Repayed_Array;
        public double[] Year_To_Be_Payed_Array;
        /// <summary>
        /// The same pattern applies to each instalment: parallel Instalment_* arrays, null until
        /// allocated, indexed by Instalments_Index. Fees are stored as integers.
        /// </summary>
        public int Instalments_Index;
        public string[] Instalment_Number_Array;
        public string[] Instalment_Date_Array;
        public double[] Instalment_Interest_Array;
        public int[] Instalment_Fee_Array;
        public double[] Instalment_Instalment_Array;
        public double[] Instalment_Balance_To_Be_Repayed_Array;
        public double[] Instalment_To_Be_Payed_Array;
        public double[] Instalment_Interest_Days_Array;
        public double calulated_Interest;
        public int no;
        public int no2;
        #endregion

#region Print variables

        /// <summary>
        /// Print state for page output, kept private to the instance.
        /// </summary>
        private string[] printArray;
        private int printingPageNo;
        private int clc;
        private int CurrentProductNumber;
        #endregion

        #region variables
        private int thisFileNumber;
        public int calculationNumber;
        private bool isApplicationLoaded;
        private string workFileName;
        public int comboBox_Repayment_Each_index;
        /// <summary>
        /// Not allocated here, so it is null until assigned.
        /// </summary>
        public string[] whatToBeRecalculatedArray;
        public bool isCalculatioKeyValid;
        public bool newLoanSaved;
        public bool loanCalculated;
        public bool loanLoadedFromFile;
        public bool loanFileLoaded;
        public bool firstCalculationDone;
        public bool calculation_done;
        private bool isLanguageTextLoaded;
        public string inputLoanFileName = "";
        /// <summary>
        /// Each Loan creates its own CalculationKey, whose Rijndael instance stays unconfigured
        /// until calculationKey is set.
        /// </summary>
        private CalculationKey currentCalculationKey = new CalculationKey();
        /// <summary>
        /// Sixteen ASCII bytes, which matches the 16-byte key and IV length that the Rijndael
        /// setters in this document require.
        /// </summary>
        private byte[] ccKey = System.Text.Encoding.ASCII.GetBytes("1234567890123456");
        private System.Security.Cryptography.Rijndael cRijndaelAlg = System.Security.Cryptography.Rijndael.Create();
        /// <summary>
        /// Loan variables
        /// LoanFileName
        /// </summary>
        public string LoanFileName;
        string sfil = "";
        /// <summary>
        /// Default Norwegian texts for file dialogs and prompts.
        /// </summary>
        private string textOpenFileTitle = "Velg en fil";
        private string textSaveAsFileTitle = "Lagre som";
        private string textSaveLoanQuestion = "Lagre lånet til fil ? ";
        private string textTallaTia = "LånoMeter Kalkulator";
        private string textSaveFileTitle = "Lagre ";
        private string textGetAllDataOnceAgain = "Hent dataene på nytt"; 
        #endregion variables

 #region Language dependent variables
    /// <summary>
    /// A fixed pt-BR culture, separate from the culture the separators below are read from.
    /// </summary>
    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("pt-BR");
    /// <summary>
    /// Name of the current culture.
    /// </summary>
    public string currentCultureName = CultureInfo.CurrentCulture.Name;
    /// <summary>
    /// These culture values are read once, when the Loan is constructed. A later change to
    /// CultureInfo.CurrentCulture on the thread is not reflected in an existing instance.
    /// </summary>
    private string currentCultureParentName = CultureInfo.CurrentCulture.Parent.Name;
    /// <summary>
    /// Date separator of the current culture.
    /// </summary>
    public string currentDateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator.ToString();
    /// <summary>
    /// The group and decimal separators come from the currency format rather than the general
    /// number format, so they follow the culture's money formatting.
    /// </summary>
    public string currentNumberSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator.ToString();
    public string currentDecimalPoint = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString();
    #endregion Language dependent variables
    /// <summary>
    /// Null until outside code assigns an animation.
    /// </summary>
    private DoubleAnimation da;

    }
}
