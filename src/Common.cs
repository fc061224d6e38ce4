/*
 * Static helpers with no shared state: they build SQL Server connection strings for a named
 * database or for Master, turn strings into reversed hex text by XOR-ing each character with 9000
 * and read them back, map Windows LCIDs to language names, split and join camel-case words, and
 * derive an executable path and a file name from a URL. The encoders pair with decoders:
 * EncryptStringNew output is read back by DecryptStringNew, and DecyptString consumes the same
 * reversed, two-digit-per-character layout. No method depends on another having been called first.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;

namespace SPBGCS
{
    /// <summary>
    /// Common 
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="UserSqlAuth">If true use sqlauthentication else windows</param>
        /// <returns></returns>
        public static string GetConnectionString(string serverName, string databaseName, string userName, string password, string UserSqlAuth)
        {
            string connectionString = string.Empty;
            bool useWindowsAuthentication = false;
            // A null or empty user name forces Windows authentication before the flag is read, so
            // UserSqlAuth may be null only in that case. When a user name is present, the flag is
            // compared with "false" ignoring case, and any other value, such as "true" or "yes",
            // keeps SQL authentication with the given credentials.
            if (string.IsNullOrEmpty(userName))
            {
                useWindowsAuthentication = true;
            }
            else if (UserSqlAuth.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                useWindowsAuthentication = true;
            }
            // The builder quotes and escapes each value as needed, so a server name, database name
            // or password containing ';' or '=' still produces a connection string that parses
            // back into the same values.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = serverName;
            builder.InitialCatalog = databaseName;
            if (useWindowsAuthentication)
            {
                // No user ID or password is set in this branch, so a password passed together with
                // a user name and UserSqlAuth "false" is dropped from the result.
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password;
            }

            // For serverName "srv", databaseName "Audit" and an empty user name, the builder
            // yields "Data Source=srv;Initial Catalog=Audit;Integrated Security=True", which the
            // next step rewrites so that it ends in "Integrated Security=SSPI".
            connectionString = builder.ConnectionString;
            if (useWindowsAuthentication)
            {
                // The replacement is a plain, case-sensitive text match on the builder's own
                // output; for this keyword SQL Server treats SSPI and True as the same setting, so
                // only the text changes, not the meaning.
                connectionString = connectionString.Replace("Integrated Security=True", "Integrated Security=SSPI");
            }
            return connectionString;
        } //method

        /// <summary>
        /// Gets the master connection string.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public static string GetMasterConnectionString(string serverName, string userName, string password)
        {
            string connectionString = string.Empty;
            bool useWindowsAuthentication = false;
            // Unlike GetConnectionString there is no authentication flag here: Windows
            // authentication is chosen only by a null or empty user name, and any non-empty name
            // is sent together with the given password.
            if (string.IsNullOrEmpty(userName))
            {
                useWindowsAuthentication = true;
            }
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = serverName;
            // The catalog is fixed, so every connection opened with this string starts in the
            // server's Master database, whatever database the rest of the application works with.
            builder.InitialCatalog = "Master";
            if (useWindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password;
            }
            connectionString = builder.ConnectionString;
            if (useWindowsAuthentication)
            {
                connectionString = connectionString.Replace("Integrated Security=true", "Integrated Security=SSPI");
            }
            return connectionString;
        }

        /// <summary>
        /// Decyptes the string.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns></returns>
        public static string DecyptString(string inputString)
        {
            // Any exception raised while decoding, such as a null input, an odd number of
            // characters or a pair that is not hex, goes to the catch, which returns the input
            // unchanged. Text that fails to decode therefore comes back exactly as it was passed
            // in.
            try
            {
                string outputString = "";
                string reversedText = "";

                // Rebuilds the text in reverse order one character at a time. The encoders write
                // reversed hex, so this restores both the order of the pairs and the order of the
                // two digits inside each pair.
                foreach (char reverseChar in inputString.Reverse())
                {
                    reversedText = reversedText + reverseChar.ToString();
                }

                // Consumes two hex digits per pass. When only one digit is left, Substring(0, 2)
                // throws, and the catch returns the whole original input rather than a partial
                // result.
                while (reversedText.Length != 0)
                {
                    string sHexText = reversedText.Substring(0, 2);
                    reversedText = reversedText.Substring(2);
                    // For the input "96", the reversed pair is "69", which parses to 105. The XOR
                    // below gives 105 ^ 9000 = 9025 (0x2341), and the byte cast that follows keeps
                    // only 0x41.
                    int iDecimalText = Convert.ToInt32(Convert.ToInt64(sHexText, 16));
                    // After the byte cast only the low byte of 9000, 0x28, affects the result, so
                    // each pair is in effect XOR-ed with 0x28, the same step the encoders apply.
                    iDecimalText = iDecimalText ^ 9000; // XOR Value    
                    byte[] oDecryptedBytes = new byte[1] { (byte)iDecimalText };
                    // The single byte is converted from the system default encoding to UTF-16, and
                    // the first byte of that output becomes the character. For bytes below 0x80,
                    // such as 0x41, the default encodings are ASCII-compatible, so 0x41 yields
                    // 'A'.
                    byte[] newDecBytes = Encoding.Convert(Encoding.Default, Encoding.Unicode, oDecryptedBytes);
                    outputString = outputString + Convert.ToChar(newDecBytes[0]);
                }
                return outputString;
            }
            catch
            {
                return inputString;
            }
        }


        /// <summary>
        /// Encryt The String
        /// </summary>
        /// <param name="input">The Input String</param>
        /// <returns>The encrypted string</returns>
        public static string EncryptStringNew(string input)
        {
            // A null input throws on Length, because nothing here catches it as DecyptString does;
            // an empty input skips the loop and returns an empty string.
            int noOfChars = input.Length;

            string hexaDecimalText = string.Empty;

            for (int iPosition = 0; iPosition < noOfChars; iPosition++)
            {
                // XOR-ing a char with an int gives an int, and the byte cast keeps its low byte,
                // which equals the character's low byte XOR 0x28. So 'A' (0x41) becomes 0x69, and
                // for a character above U+00FF the high byte is lost.
                byte temp = (byte)(input[iPosition] ^ 9000); // XOR Value


                // The "X2" format always writes exactly two uppercase digits, so every character
                // takes a fixed two hex digits, which is what lets the decoders split the text
                // into fixed-size pairs.
                hexaDecimalText += temp.ToString("X2");
            }
            // Reversing the whole hex text flips both the order of the pairs and the digits inside
            // each pair: "A" gives "69" and then "96", and "AB" gives "696A" and then "A696".
            hexaDecimalText = new string(hexaDecimalText.Reverse().ToArray());
            return hexaDecimalText;
        }

        /// <summary>
        /// Decyptes the string new.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns> 
        public static string DecryptStringNew(string input)
        {

            // Undoes the reversal made by EncryptStringNew, so "A696" turns back into "696A" and
            // is read as the pairs 69 and 6A. A null input throws here, because this method has no
            // catch.
            input = new string(input.Reverse().ToArray());
            string buffer = "";
            while (input.Length > 0)
            {
                // When a single digit remains, it is parsed on its own, so input of odd length
                // does not fail. For example, a final "F" is read as 15, and 15 ^ 9000 keeps the
                // low byte 0x27.
                var hex = input.Length > 1 ? input.Substring(0, 2) : input;
                // Convert.ToByte throws a FormatException for text that is not hex, and nothing
                // here catches it. The XOR result is an int, and the cast keeps its low byte, so
                // 0x69 gives 0x41 ('A') and 0x6A gives 0x42 ('B').
                byte temp = (byte)(Convert.ToByte(hex, 16) ^ 9000); // XOR Value    
                // Each byte becomes a char directly, with no code-page conversion as in
                // DecyptString, so bytes 0x80 to 0xFF become characters U+0080 to U+00FF.
                buffer += ((char)temp).ToString();
                // The length check avoids calling Substring(2) when two or fewer digits remain,
                // and sets the input to empty so that the loop ends after the last pair or single
                // digit.
                input = input.Length > 2 ? input.Substring(2) : "";
            }
            // A round trip through EncryptStringNew and this method returns the original text for
            // characters up to U+00FF. Characters above U+00FF come back as their low byte alone.
            return buffer;
        }

        /// <summary>
        /// Gets registry path for default sharepoint domains list
        /// </summary>
        public static string RegistryDefaultSpDomainsList
        {
            get
            {
                // Tests whether the operating system is 64-bit, not the running process. On 64-bit
                // Windows the path goes under Wow6432Node, the registry view that 32-bit programs
                // see; on 32-bit Windows the plain path is used. Only the subkey path text is
                // returned, so the caller chooses the hive and opens the key.
                if (Environment.Is64BitOperatingSystem)
                {
                    return @"SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\SpOnlineDomainsList";
                }
                return @"SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite\SpOnlineDomainsList";
            }
        }


        /// <summary>
        /// Encrypt String
        /// </summary>
        /// <param name="plainString">Plain Input String</param>
        /// <returns></returns>
        public static string EncryptString(string plainString)
        {
            string newHex;
            string hexTemp = "";
            string reversedText = "";

            string newText = plainString;

            for (int iPosition = 0; iPosition < newText.Length; iPosition++)
            {

                // Each character is XOR-ed with 9000 as a whole int, with no byte cast, so 'A'
                // (65) gives 9065, which is 0x2369.
                int iAscii = Convert.ToInt32((char)(Convert.ToInt64(newText[iPosition]) ^ 9000)); // XOR Value
                // TrimStart removes every leading '2' and '3' digit, not the two-character prefix
                // "23". So "2369" becomes "69", and how many digits are kept for a character
                // depends on its value.
                newHex = iAscii.ToString("X").TrimStart("23".ToCharArray());
                hexTemp = hexTemp + newHex;

            }

            // Reverses the joined hex text the same way EncryptStringNew does, so "A" again ends
            // up as "96".
            foreach (char reverseChar in hexTemp.Reverse())
            {
                reversedText = reversedText + reverseChar.ToString();
            }


            byte[] bytes = Encoding.Unicode.GetBytes(reversedText);
            Encoding.Convert(Encoding.Default, Encoding.Unicode, bytes);


            return reversedText;
        }

        /// <summary>
        /// Gets Language Name From LCID
        /// </summary>
        /// <param name="langaugeLCID">Langauge Lcid</param>
        /// <returns></returns>
        public static string GetLanguageNameFromLCID(int langaugeLCID)
        {

            // The decimal text of the code is the starting value, so an unknown code is returned
            // as digits, for example 0 gives "0" and 99999 gives "99999", never null and never an
            // exception.
            string languageName = langaugeLCID.ToString();
            // Each case assigns one name and breaks. Many codes share a name, for example 9, 1033
            // and 2057 all give "English", so a name cannot be turned back into a single code.
            switch (langaugeLCID)
            {

                // Cases are grouped by language, most often a small code followed by one or more
                // larger codes that return the same name, as 54 and 1078 do here.
                case 54:
                    languageName = "Afrikaans";
                    break;

                case 1078:
                    languageName = "Afrikaans";
                    break;

                case 28:
                    languageName = "Albanian";
                    break;

                case 1052:
                    languageName = "Albanian";
                    break;

                case 4096:
                    languageName = "Albanian";
                    break;

                case 132:
                    languageName = "Alsatian";
                    break;

                case 1156:
                    languageName = "Alsatian";
                    break;

                case 94:
                    languageName = "Amharic";
                    break;

                case 1118:
                    languageName = "Amharic";
                    break;

                // Seventeen codes, running from 1 up to 16385, all return "Arabic", and their
                // order inside the group has no effect on the result.
                case 1:
                    languageName = "Arabic";
                    break;

                case 5121:
                    languageName = "Arabic";
                    break;

                case 15361:
                    languageName = "Arabic";
                    break;

                case 3073:
                    languageName = "Arabic";
                    break;

                case 2049:
                    languageName = "Arabic";
                    break;

                case 11265:
                    languageName = "Arabic";
                    break;

                case 13313:
                    languageName = "Arabic";
                    break;

                case 12289:
                    languageName = "Arabic";
                    break;

                case 4097:
                    languageName = "Arabic";
                    break;

                case 6145:
                    languageName = "Arabic";
                    break;

                case 8193:
                    languageName = "Arabic";
                    break;

                case 16385:
                    languageName = "Arabic";
                    break;

                case 1025:
                    languageName = "Arabic";
                    break;

                case 10241:
                    languageName = "Arabic";
                    break;

                case 7169:
                    languageName = "Arabic";
                    break;

                case 14337:
                    languageName = "Arabic";
                    break;

                case 9217:
                    languageName = "Arabic";
                    break;

                case 43:
                    languageName = "Armenian";
                    break;

                case 1067:
                    languageName = "Armenian";
                    break;

                case 77:
                    languageName = "Assamese";
                    break;

                case 1101:
                    languageName = "Assamese";
                    break;

                // Script variants come back as separate names: 29740 and 2092 give "Azerbaijani
                // (Cyrillic)", while 44, 30764 and 1068 give "Azerbaijani (Latin)", so the script
                // is part of the returned text.
                case 29740:
                    languageName = "Azerbaijani (Cyrillic)";
                    break;

                case 2092:
                    languageName = "Azerbaijani (Cyrillic)";
                    break;

                case 44:
                    languageName = "Azerbaijani (Latin)";
                    break;

                case 30764:
                    languageName = "Azerbaijani (Latin)";
                    break;

                case 1068:
                    languageName = "Azerbaijani (Latin)";
                    break;

                case 69:
                    languageName = "Bangla";
                    break;

                case 2117:
                    languageName = "Bangla";
                    break;

                case 1093:
                    languageName = "Bangla";
                    break;

                case 109:
                    languageName = "Bashkir";
                    break;

                case 1133:
                    languageName = "Bashkir";
                    break;

                case 45:
                    languageName = "Basque";
                    break;

                case 1069:
                    languageName = "Basque";
                    break;

                case 35:
                    languageName = "Belarusian";
                    break;

                case 1059:
                    languageName = "Belarusian";
                    break;

                case 25626:
                    languageName = "Bosnian (Cyrillic)";
                    break;

                case 8218:
                    languageName = "Bosnian (Cyrillic)";
                    break;

                case 26650:
                    languageName = "Bosnian (Latin)";
                    break;

                case 30746:
                    languageName = "Bosnian (Latin)";
                    break;

                case 5146:
                    languageName = "Bosnian (Latin)";
                    break;

                case 126:
                    languageName = "Breton";
                    break;

                case 1150:
                    languageName = "Breton";
                    break;

                case 2:
                    languageName = "Bulgarian";
                    break;

                case 1026:
                    languageName = "Bulgarian";
                    break;

                case 85:
                    languageName = "Burmese";
                    break;

                case 1109:
                    languageName = "Burmese";
                    break;

                case 3:
                    languageName = "Catalan";
                    break;

                case 1027:
                    languageName = "Catalan";
                    break;

                case 146:
                    languageName = "Central Kurdish";
                    break;

                case 31890:
                    languageName = "Central Kurdish";
                    break;

                case 1170:
                    languageName = "Central Kurdish";
                    break;

                case 92:
                    languageName = "Cherokee";
                    break;

                case 31836:
                    languageName = "Cherokee";
                    break;

                case 1116:
                    languageName = "Cherokee";
                    break;

                case 4:
                    languageName = "Chinese (Simplified)";
                    break;

                case 30724:
                    languageName = "Chinese (Simplified)";
                    break;

                case 2052:
                    languageName = "Chinese (Simplified)";
                    break;

                case 4100:
                    languageName = "Chinese (Simplified)";
                    break;

                case 31748:
                    languageName = "Chinese (Traditional)";
                    break;

                case 3076:
                    languageName = "Chinese (Traditional)";
                    break;

                case 5124:
                    languageName = "Chinese (Traditional)";
                    break;

                case 1028:
                    languageName = "Chinese (Traditional)";
                    break;

                case 131:
                    languageName = "Corsican";
                    break;

                case 1155:
                    languageName = "Corsican";
                    break;

                case 26:
                    languageName = "Croatian";
                    break;

                case 1050:
                    languageName = "Croatian";
                    break;

                // Only 4122 returns "Croatian (Latin)", a different string from the "Croatian"
                // returned for 26 and 1050, so a comparison on the name treats the two as
                // different languages.
                case 4122:
                    languageName = "Croatian (Latin)";
                    break;

                case 5:
                    languageName = "Czech";
                    break;

                case 1029:
                    languageName = "Czech";
                    break;

                case 6:
                    languageName = "Danish";
                    break;

                case 1030:
                    languageName = "Danish";
                    break;

                case 140:
                    languageName = "Dari";
                    break;

                case 1164:
                    languageName = "Dari";
                    break;

                case 101:
                    languageName = "Divehi";
                    break;

                case 1125:
                    languageName = "Divehi";
                    break;

                case 19:
                    languageName = "Dutch";
                    break;

                case 2067:
                    languageName = "Dutch";
                    break;

                case 1043:
                    languageName = "Dutch";
                    break;

                // Dzongkha has only this one code, with no smaller code paired with it, so every
                // other nearby value falls through to the digits default.
                case 3153:
                    languageName = "Dzongkha";
                    break;

                // Eighteen codes map to "English", the second-largest group here, so any of them,
                // from 9 up to 18441, gives the same text.
                case 9:
                    languageName = "English";
                    break;

                case 3081:
                    languageName = "English";
                    break;

                case 10249:
                    languageName = "English";
                    break;

                case 4105:
                    languageName = "English";
                    break;

                case 9225:
                    languageName = "English";
                    break;

                case 15369:
                    languageName = "English";
                    break;

                case 16393:
                    languageName = "English";
                    break;

                case 6153:
                    languageName = "English";
                    break;

                case 8201:
                    languageName = "English";
                    break;

                case 17417:
                    languageName = "English";
                    break;

                case 5129:
                    languageName = "English";
                    break;

                case 13321:
                    languageName = "English";
                    break;

                case 18441:
                    languageName = "English";
                    break;

                case 7177:
                    languageName = "English";
                    break;

                case 11273:
                    languageName = "English";
                    break;

                case 2057:
                    languageName = "English";
                    break;

                case 1033:
                    languageName = "English";
                    break;

                case 12297:
                    languageName = "English";
                    break;

                case 37:
                    languageName = "Estonian";
                    break;

                case 1061:
                    languageName = "Estonian";
                    break;

                case 56:
                    languageName = "Faroese";
                    break;

                case 1080:
                    languageName = "Faroese";
                    break;

                case 100:
                    languageName = "Filipino";
                    break;

                case 1124:
                    languageName = "Filipino";
                    break;

                case 11:
                    languageName = "Finnish";
                    break;

                case 1035:
                    languageName = "Finnish";
                    break;

                case 12:
                    languageName = "French";
                    break;

                case 2060:
                    languageName = "French";
                    break;

                case 11276:
                    languageName = "French";
                    break;

                case 3084:
                    languageName = "French";
                    break;

                case 9228:
                    languageName = "French";
                    break;

                case 12300:
                    languageName = "French";
                    break;

                case 1036:
                    languageName = "French";
                    break;

                case 15372:
                    languageName = "French";
                    break;

                case 5132:
                    languageName = "French";
                    break;

                case 13324:
                    languageName = "French";
                    break;

                case 14348:
                    languageName = "French";
                    break;

                case 6156:
                    languageName = "French";
                    break;

                case 8204:
                    languageName = "French";
                    break;

                case 10252:
                    languageName = "French";
                    break;

                case 4108:
                    languageName = "French";
                    break;

                case 98:
                    languageName = "Frisian";
                    break;

                case 1122:
                    languageName = "Frisian";
                    break;

                case 103:
                    languageName = "Fulah";
                    break;

                case 31847:
                    languageName = "Fulah";
                    break;

                case 2151:
                    languageName = "Fulah";
                    break;

                case 86:
                    languageName = "Galician";
                    break;

                case 1110:
                    languageName = "Galician";
                    break;

                case 55:
                    languageName = "Georgian";
                    break;

                case 1079:
                    languageName = "Georgian";
                    break;

                case 7:
                    languageName = "German";
                    break;

                case 3079:
                    languageName = "German";
                    break;

                case 1031:
                    languageName = "German";
                    break;

                case 5127:
                    languageName = "German";
                    break;

                case 4103:
                    languageName = "German";
                    break;

                case 2055:
                    languageName = "German";
                    break;

                case 8:
                    languageName = "Greek";
                    break;

                case 1032:
                    languageName = "Greek";
                    break;

                case 111:
                    languageName = "Greenlandic";
                    break;

                case 1135:
                    languageName = "Greenlandic";
                    break;

                case 116:
                    languageName = "Guarani";
                    break;

                case 1140:
                    languageName = "Guarani";
                    break;

                case 71:
                    languageName = "Gujarati";
                    break;

                case 1095:
                    languageName = "Gujarati";
                    break;

                case 104:
                    languageName = "Hausa (Latin)";
                    break;

                case 31848:
                    languageName = "Hausa (Latin)";
                    break;

                case 1128:
                    languageName = "Hausa (Latin)";
                    break;

                case 117:
                    languageName = "Hawaiian";
                    break;

                case 1141:
                    languageName = "Hawaiian";
                    break;

                case 13:
                    languageName = "Hebrew";
                    break;

                case 1037:
                    languageName = "Hebrew";
                    break;

                case 57:
                    languageName = "Hindi";
                    break;

                case 1081:
                    languageName = "Hindi";
                    break;

                case 14:
                    languageName = "Hungarian";
                    break;

                case 1038:
                    languageName = "Hungarian";
                    break;

                case 15:
                    languageName = "Icelandic";
                    break;

                case 1039:
                    languageName = "Icelandic";
                    break;

                case 112:
                    languageName = "Igbo";
                    break;

                case 1136:
                    languageName = "Igbo";
                    break;

                case 33:
                    languageName = "Indonesian";
                    break;

                case 1057:
                    languageName = "Indonesian";
                    break;

                case 93:
                    languageName = "Inuktitut (Latin)";
                    break;

                case 31837:
                    languageName = "Inuktitut (Latin)";
                    break;

                case 2141:
                    languageName = "Inuktitut (Latin)";
                    break;

                case 30813:
                    languageName = "Inuktitut (Syllabics)";
                    break;

                case 1117:
                    languageName = "Inuktitut (Syllabics)";
                    break;

                case 60:
                    languageName = "Irish";
                    break;

                case 2108:
                    languageName = "Irish";
                    break;

                case 16:
                    languageName = "Italian";
                    break;

                case 1040:
                    languageName = "Italian";
                    break;

                case 2064:
                    languageName = "Italian";
                    break;

                case 17:
                    languageName = "Japanese";
                    break;

                case 1041:
                    languageName = "Japanese";
                    break;

                case 75:
                    languageName = "Kannada";
                    break;

                case 1099:
                    languageName = "Kannada";
                    break;

                case 96:
                    languageName = "Kashmiri";
                    break;

                case 1120:
                    languageName = "Kashmiri";
                    break;

                case 63:
                    languageName = "Kazakh";
                    break;

                case 1087:
                    languageName = "Kazakh";
                    break;

                case 83:
                    languageName = "Khmer";
                    break;

                case 1107:
                    languageName = "Khmer";
                    break;

                case 134:
                    languageName = "K'iche";
                    break;

                case 1158:
                    languageName = "K'iche";
                    break;

                case 135:
                    languageName = "Kinyarwanda";
                    break;

                case 1159:
                    languageName = "Kinyarwanda";
                    break;

                case 65:
                    languageName = "Kiswahili";
                    break;

                case 1089:
                    languageName = "Kiswahili";
                    break;

                case 87:
                    languageName = "Konkani";
                    break;

                case 1111:
                    languageName = "Konkani";
                    break;

                case 18:
                    languageName = "Korean";
                    break;

                case 1042:
                    languageName = "Korean";
                    break;

                case 64:
                    languageName = "Kyrgyz";
                    break;

                case 1088:
                    languageName = "Kyrgyz";
                    break;

                case 84:
                    languageName = "Lao";
                    break;

                case 1108:
                    languageName = "Lao";
                    break;

                case 38:
                    languageName = "Latvian";
                    break;

                case 1062:
                    languageName = "Latvian";
                    break;

                case 39:
                    languageName = "Lithuanian";
                    break;

                case 1063:
                    languageName = "Lithuanian";
                    break;

                case 31790:
                    languageName = "Lower Sorbian";
                    break;

                case 2094:
                    languageName = "Lower Sorbian";
                    break;

                case 110:
                    languageName = "Luxembourgish";
                    break;

                case 1134:
                    languageName = "Luxembourgish";
                    break;

                case 47:
                    languageName = "Macedonian";
                    break;

                case 1071:
                    languageName = "Macedonian";
                    break;

                case 62:
                    languageName = "Malay";
                    break;

                case 2110:
                    languageName = "Malay";
                    break;

                case 1086:
                    languageName = "Malay";
                    break;

                case 76:
                    languageName = "Malayalam";
                    break;

                case 1100:
                    languageName = "Malayalam";
                    break;

                case 58:
                    languageName = "Maltese";
                    break;

                case 1082:
                    languageName = "Maltese";
                    break;

                case 129:
                    languageName = "Maori";
                    break;

                case 1153:
                    languageName = "Maori";
                    break;

                case 122:
                    languageName = "Mapudungun";
                    break;

                case 1146:
                    languageName = "Mapudungun";
                    break;

                case 78:
                    languageName = "Marathi";
                    break;

                case 1102:
                    languageName = "Marathi";
                    break;

                case 124:
                    languageName = "Mohawk";
                    break;

                case 1148:
                    languageName = "Mohawk";
                    break;

                case 80:
                    languageName = "Mongolian (Cyrillic)";
                    break;

                case 30800:
                    languageName = "Mongolian (Cyrillic)";
                    break;

                case 1104:
                    languageName = "Mongolian (Cyrillic)";
                    break;

                // Three codes, 31824, 2128 and 3152, give "Mongolian (Traditional Mongolian)", a
                // separate string from the "Mongolian (Cyrillic)" that 80, 30800 and 1104 return.
                case 31824:
                    languageName = "Mongolian (Traditional Mongolian)";
                    break;

                case 2128:
                    languageName = "Mongolian (Traditional Mongolian)";
                    break;

                case 3152:
                    languageName = "Mongolian (Traditional Mongolian)";
                    break;

                case 97:
                    languageName = "Nepali";
                    break;

                case 2145:
                    languageName = "Nepali";
                    break;

                case 1121:
                    languageName = "Nepali";
                    break;

                case 20:
                    languageName = "Norwegian (Bokmal)";
                    break;

                case 31764:
                    languageName = "Norwegian (Bokmal)";
                    break;

                case 1044:
                    languageName = "Norwegian (Bokmal)";
                    break;

                case 30740:
                    languageName = "Norwegian (Nynorsk)";
                    break;

                case 2068:
                    languageName = "Norwegian (Nynorsk)";
                    break;

                case 130:
                    languageName = "Occitan";
                    break;

                case 1154:
                    languageName = "Occitan";
                    break;

                case 72:
                    languageName = "Odia";
                    break;

                case 1096:
                    languageName = "Odia";
                    break;

                case 114:
                    languageName = "Oromo";
                    break;

                case 1138:
                    languageName = "Oromo";
                    break;

                case 99:
                    languageName = "Pashto";
                    break;

                case 1123:
                    languageName = "Pashto";
                    break;

                case 41:
                    languageName = "Persian";
                    break;

                case 1065:
                    languageName = "Persian";
                    break;

                case 21:
                    languageName = "Polish";
                    break;

                case 1045:
                    languageName = "Polish";
                    break;

                case 22:
                    languageName = "Portuguese";
                    break;

                case 1046:
                    languageName = "Portuguese";
                    break;

                case 2070:
                    languageName = "Portuguese";
                    break;

                // Three codes, 1534, 1281 and 2559, return "Pseudo Language" instead of a real
                // language name.
                case 1534:
                    languageName = "Pseudo Language";
                    break;

                case 1281:
                    languageName = "Pseudo Language";
                    break;

                case 2559:
                    languageName = "Pseudo Language";
                    break;

                case 70:
                    languageName = "Punjabi";
                    break;

                case 31814:
                    languageName = "Punjabi";
                    break;

                case 1094:
                    languageName = "Punjabi";
                    break;

                case 2118:
                    languageName = "Punjabi";
                    break;

                case 107:
                    languageName = "Quechua";
                    break;

                case 1131:
                    languageName = "Quechua";
                    break;

                case 2155:
                    languageName = "Quechua";
                    break;

                case 3179:
                    languageName = "Quechua";
                    break;

                case 24:
                    languageName = "Romanian";
                    break;

                case 2072:
                    languageName = "Romanian";
                    break;

                case 1048:
                    languageName = "Romanian";
                    break;

                case 23:
                    languageName = "Romansh";
                    break;

                case 1047:
                    languageName = "Romansh";
                    break;

                case 25:
                    languageName = "Russian";
                    break;

                case 2073:
                    languageName = "Russian";
                    break;

                case 1049:
                    languageName = "Russian";
                    break;

                case 133:
                    languageName = "Sakha";
                    break;

                case 1157:
                    languageName = "Sakha";
                    break;

                case 28731:
                    languageName = "Sami (Inari)";
                    break;

                case 9275:
                    languageName = "Sami (Inari)";
                    break;

                case 31803:
                    languageName = "Sami (Lule)";
                    break;

                case 4155:
                    languageName = "Sami (Lule)";
                    break;

                case 5179:
                    languageName = "Sami (Lule)";
                    break;

                case 59:
                    languageName = "Sami (Northern)";
                    break;

                case 3131:
                    languageName = "Sami (Northern)";
                    break;

                case 1083:
                    languageName = "Sami (Northern)";
                    break;

                case 2107:
                    languageName = "Sami (Northern)";
                    break;

                case 29755:
                    languageName = "Sami (Skolt)";
                    break;

                case 8251:
                    languageName = "Sami (Skolt)";
                    break;

                case 30779:
                    languageName = "Sami (Southern)";
                    break;

                case 6203:
                    languageName = "Sami (Southern)";
                    break;

                case 7227:
                    languageName = "Sami (Southern)";
                    break;

                case 79:
                    languageName = "Sanskrit";
                    break;

                case 1103:
                    languageName = "Sanskrit";
                    break;

                case 145:
                    languageName = "Scottish Gaelic";
                    break;

                case 1169:
                    languageName = "Scottish Gaelic";
                    break;

                case 27674:
                    languageName = "Serbian (Cyrillic)";
                    break;

                case 7194:
                    languageName = "Serbian (Cyrillic)";
                    break;

                case 12314:
                    languageName = "Serbian (Cyrillic)";
                    break;

                case 10266:
                    languageName = "Serbian (Cyrillic)";
                    break;

                case 3098:
                    languageName = "Serbian (Cyrillic)";
                    break;

                case 28698:
                    languageName = "Serbian (Latin)";
                    break;

                case 31770:
                    languageName = "Serbian (Latin)";
                    break;

                case 6170:
                    languageName = "Serbian (Latin)";
                    break;

                case 11290:
                    languageName = "Serbian (Latin)";
                    break;

                case 9242:
                    languageName = "Serbian (Latin)";
                    break;

                case 2074:
                    languageName = "Serbian (Latin)";
                    break;

                case 108:
                    languageName = "Sesotho sa Leboa";
                    break;

                case 1132:
                    languageName = "Sesotho sa Leboa";
                    break;

                case 50:
                    languageName = "Setswana";
                    break;

                case 2098:
                    languageName = "Setswana";
                    break;

                case 1074:
                    languageName = "Setswana";
                    break;

                case 89:
                    languageName = "Sindhi";
                    break;

                case 31833:
                    languageName = "Sindhi";
                    break;

                case 2137:
                    languageName = "Sindhi";
                    break;

                case 91:
                    languageName = "Sinhala";
                    break;

                case 1115:
                    languageName = "Sinhala";
                    break;

                case 27:
                    languageName = "Slovak";
                    break;

                case 1051:
                    languageName = "Slovak";
                    break;

                case 36:
                    languageName = "Slovenian";
                    break;

                case 1060:
                    languageName = "Slovenian";
                    break;

                case 119:
                    languageName = "Somali";
                    break;

                case 1143:
                    languageName = "Somali";
                    break;

                case 48:
                    languageName = "Sotho";
                    break;

                case 1072:
                    languageName = "Sotho";
                    break;

                // Spanish is the largest group: twenty-four codes, from 10 up to 23562, all return
                // "Spanish".
                case 10:
                    languageName = "Spanish";
                    break;

                case 11274:
                    languageName = "Spanish";
                    break;

                case 8202:
                    languageName = "Spanish";
                    break;

                case 16394:
                    languageName = "Spanish";
                    break;

                case 13322:
                    languageName = "Spanish";
                    break;

                case 9226:
                    languageName = "Spanish";
                    break;

                case 5130:
                    languageName = "Spanish";
                    break;

                case 23562:
                    languageName = "Spanish";
                    break;

                case 7178:
                    languageName = "Spanish";
                    break;

                case 12298:
                    languageName = "Spanish";
                    break;

                case 17418:
                    languageName = "Spanish";
                    break;

                case 4106:
                    languageName = "Spanish";
                    break;

                case 18442:
                    languageName = "Spanish";
                    break;

                case 22538:
                    languageName = "Spanish";
                    break;

                case 2058:
                    languageName = "Spanish";
                    break;

                case 19466:
                    languageName = "Spanish";
                    break;

                case 6154:
                    languageName = "Spanish";
                    break;

                case 15370:
                    languageName = "Spanish";
                    break;

                case 10250:
                    languageName = "Spanish";
                    break;

                case 20490:
                    languageName = "Spanish";
                    break;

                case 1034:
                    languageName = "Spanish";
                    break;

                case 3082:
                    languageName = "Spanish";
                    break;

                case 21514:
                    languageName = "Spanish";
                    break;

                case 14346:
                    languageName = "Spanish";
                    break;

                case 29:
                    languageName = "Swedish";
                    break;

                case 2077:
                    languageName = "Swedish";
                    break;

                case 1053:
                    languageName = "Swedish";
                    break;

                case 90:
                    languageName = "Syriac";
                    break;

                case 1114:
                    languageName = "Syriac";
                    break;

                case 40:
                    languageName = "Tajik (Cyrillic)";
                    break;

                case 31784:
                    languageName = "Tajik (Cyrillic)";
                    break;

                case 1064:
                    languageName = "Tajik (Cyrillic)";
                    break;

                case 95:
                    languageName = "Tamazight (Latin)";
                    break;

                case 31839:
                    languageName = "Tamazight (Latin)";
                    break;

                case 2143:
                    languageName = "Tamazight (Latin)";
                    break;

                case 73:
                    languageName = "Tamil";
                    break;

                case 1097:
                    languageName = "Tamil";
                    break;

                case 2121:
                    languageName = "Tamil";
                    break;

                case 68:
                    languageName = "Tatar";
                    break;

                case 1092:
                    languageName = "Tatar";
                    break;

                case 74:
                    languageName = "Telugu";
                    break;

                case 1098:
                    languageName = "Telugu";
                    break;

                case 30:
                    languageName = "Thai";
                    break;

                case 1054:
                    languageName = "Thai";
                    break;

                case 81:
                    languageName = "Tibetan";
                    break;

                case 1105:
                    languageName = "Tibetan";
                    break;

                case 115:
                    languageName = "Tigrinya";
                    break;

                case 2163:
                    languageName = "Tigrinya";
                    break;

                case 1139:
                    languageName = "Tigrinya";
                    break;

                case 49:
                    languageName = "Tsonga";
                    break;

                case 1073:
                    languageName = "Tsonga";
                    break;

                case 31:
                    languageName = "Turkish";
                    break;

                case 1055:
                    languageName = "Turkish";
                    break;

                case 66:
                    languageName = "Turkmen";
                    break;

                case 1090:
                    languageName = "Turkmen";
                    break;

                case 34:
                    languageName = "Ukrainian";
                    break;

                case 1058:
                    languageName = "Ukrainian";
                    break;

                case 46:
                    languageName = "Upper Sorbian";
                    break;

                case 1070:
                    languageName = "Upper Sorbian";
                    break;

                case 32:
                    languageName = "Urdu";
                    break;

                case 2080:
                    languageName = "Urdu";
                    break;

                case 1056:
                    languageName = "Urdu";
                    break;

                case 128:
                    languageName = "Uyghur";
                    break;

                case 1152:
                    languageName = "Uyghur";
                    break;

                case 30787:
                    languageName = "Uzbek (Cyrillic)";
                    break;

                case 2115:
                    languageName = "Uzbek (Cyrillic)";
                    break;

                case 67:
                    languageName = "Uzbek (Latin)";
                    break;

                case 31811:
                    languageName = "Uzbek (Latin)";
                    break;

                case 1091:
                    languageName = "Uzbek (Latin)";
                    break;

                // 2051 returns "Valencian", which is distinct from the "Catalan" returned for 3
                // and 1027.
                case 2051:
                    languageName = "Valencian";
                    break;

                case 51:
                    languageName = "Venda";
                    break;

                case 1075:
                    languageName = "Venda";
                    break;

                case 42:
                    languageName = "Vietnamese";
                    break;

                case 1066:
                    languageName = "Vietnamese";
                    break;

                case 82:
                    languageName = "Welsh";
                    break;

                case 1106:
                    languageName = "Welsh";
                    break;

                case 136:
                    languageName = "Wolof";
                    break;

                case 1160:
                    languageName = "Wolof";
                    break;

                case 52:
                    languageName = "Xhosa";
                    break;

                case 1076:
                    languageName = "Xhosa";
                    break;

                case 120:
                    languageName = "Yi";
                    break;

                case 1144:
                    languageName = "Yi";
                    break;

                case 106:
                    languageName = "Yoruba";
                    break;

                case 1130:
                    languageName = "Yoruba";
                    break;

                case 53:
                    languageName = "Zulu";
                    break;

                case 1077:
                    languageName = "Zulu";
                    break;
            }
            // Reached for matched and unmatched codes alike. The switch has no default branch, so
            // for an unmatched code the digit string set before the switch is what gets returned.
            return languageName;
        }

        /// <summary>
        /// Split the String by CamelCasing
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string SplitCamelCase(string inputString)
        {
            // Null and empty strings are returned as they are, so null stays null and is never
            // passed to the regex.
            if (string.IsNullOrEmpty(inputString))
            {
                return inputString;
            }
            // IgnorePatternWhitespace drops the spaces around each '|', leaving three zero-width
            // alternatives. The first matches before a capital that starts a capitalised word
            // after another capital ("XMLFile" to "XML File"). The second matches before any
            // capital that follows a non-capital ("fileName" to "file Name"). The third matches
            // between a letter and a following non-letter ("Item2" to "Item 2").
            Regex r = new Regex(@"(?<=[A-Z])(?=[A-Z][a-z]) | (?<=[^A-Z])(?=[A-Z]) | (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);
            // Every match is zero-width, so Replace inserts a space at each one; "SiteURLChanged"
            // becomes "Site URL Changed". An existing space gains one before it and one after it,
            // so "A B" first becomes three spaces between the letters. Each Replace halves a run,
            // rounding up, so the two passes bring any run of up to four spaces down to one.
            return r.Replace(inputString, " ").Replace("  ", " ").Replace("  ", " ");
        }
        /// <summary>
        /// Converts the string to camel case.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns></returns>
        public static string ConvertToCamelCase(string inputString)
        {
            // ToTitleCase with en-US, ignoring user overrides, capitalises the first letter of
            // each word and lowercases the rest, but leaves words that are entirely uppercase
            // unchanged. So "site url changed" becomes "Site Url Changed" and "XML file" becomes
            // "XML File". A null input throws.
            inputString = new System.Globalization.CultureInfo("en-US", false).TextInfo.ToTitleCase(inputString);
            // Only plain spaces are removed, so "Site Url Changed" ends as "SiteUrlChanged", while
            // tabs, hyphens and other separators stay in the result.
            return inputString.Replace(" ", "");
        }

        /// <summary>
        /// Gets the execution path.
        /// </summary>
        /// <value>
        /// The execution path.
        /// </value>
        public static string ExecutionPath
        {
            get
            {
                // Location is the full file path of the entry assembly, file name included, so a
                // caller that needs the folder must take the directory part of this value.
                return Assembly.GetEntryAssembly().Location;
            }
        }


        /// <summary>
        /// Removes the Invalid Character in File Name
        /// </summary>
        /// <param name="urlString">UrlString</param>
        /// <returns>String</returns>
        public static string AlterUrlToFileName(string urlString)
        {
            string replacedString = urlString;
            // Lowercasing cannot change "://", so this test gives the same answer as one on the
            // original text. A null input throws at this point.
            if (urlString.ToLower().Contains("://"))
            {
                replacedString = urlString.Substring(urlString.IndexOf("://") + 3);
            }
            // Only '/' characters are removed, so the example becomes "hostsitesa". Other
            // characters, such as ':' before a port, '?' or '\', are kept as they are.
            replacedString = replacedString.Replace("/", "");
            return replacedString;
        }
    }
}
