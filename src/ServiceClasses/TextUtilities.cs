/*
 * Small string helpers: marker-based extraction and replacement, capitalising, repeating, removing
 * characters, HTML stripping, random strings and per-character key shifting. GenerateRandomString
 * picks characters from a dictionary chosen by type. Three of those dictionaries come from
 * DecryptText on every call, and DecryptText uses AES with a key hashed from a static string by
 * GetKey. AddCharCodes and SubtractCharCodes are paired: with the same key, the second restores
 * what the first produced.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ExamCreator.ServiceClasses
{
    public class TextUtilities
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        static string _L(string _l)
        {
            return _l;
        }
        public static string ExtractBetween(string original, string startChars, string endChars)
        {
            // The returned text includes both markers. For original "a[b]c" with markers "[" and
            // "]": xpos is 1, the end search starts at 2 and finds 3, endPos becomes 4, and the
            // result is Substring(1, 3), which is "[b]". If either marker is missing, the result
            // is "".
            int xpos = original.IndexOf(startChars);
            if (-1 == xpos) return "";
            int endPos = original.IndexOf(endChars, xpos + startChars.Length);
            if (-1 == endPos) return "";
            endPos += endChars.Length;
            if (endPos <= xpos) return "";
            return original.Substring(xpos, endPos - xpos);

        }
        public static string ReplaceBetween(string original, string startChars, string endChars, string replaceString)
        {
            var oldstring = ExtractBetween(original, startChars, endChars);
            if (string.IsNullOrEmpty(oldstring)) return original;
            // string.Replace swaps every occurrence of the extracted span, not only the first one.
            return original.Replace(oldstring, replaceString);
        }
        public static string CapitalizeFirst(string str)
        {
            if (str == null) return null;
            // A one-character string goes through ToUpper as a whole. An empty string comes back
            // empty.
            if (str.Length > 1) return char.ToUpper(str[0]) + str.Substring(1);
            return str.ToUpper();
        }
        public static string RepeatToLength(string Text, int Length)
        {

            // Ceiling division that gives enough copies to reach Length. With Text "ab" and Length
            // 5: (5+2-1)/2 = 3 copies make "ababab", and the first 5 characters give "ababa". An
            // empty Text divides by zero and throws.
            var RepeatCount = (Length + Text.Length - 1) / Text.Length;
            StringBuilder builder = new StringBuilder(RepeatCount * Text.Length);
            for (int I = 0; I < RepeatCount; I++) builder.Append(Text);
            return builder.ToString(0, Length);
        }
        /// <summary>
        /// Removes every occurrence of each character of v from str, using ordinal single-character
        /// replacement.
        /// </summary>
        public static string RemoveChars(string v, string str)
        {
            char[] spChars = v.ToCharArray();
            for (int i = 0; i < spChars.Length; i++)
            {
                while (str.IndexOf(spChars[i].ToString()) > -1)
                {
                    str = str.Replace(spChars[i].ToString(), "");
                }

            }
            return str;
        }
        /// <summary>
        /// A single shared generator serves all calls to GenerateRandomString.
        /// </summary>
        private static Random random = new Random();
        public enum RandomGeneratorTypes { OnlyDigits=0, OnlyLetters=1, LettersSpecChars=2, LettersDigits=3, DigitsLetterSpecChars=4 };
        public static string GenerateRandomString(int length, RandomGeneratorTypes type= RandomGeneratorTypes.DigitsLetterSpecChars)
        {
            string result = "";
            string HOST_DICTIONARY = "";
            switch (type)
            {
                case RandomGeneratorTypes.DigitsLetterSpecChars: //Default
                    HOST_DICTIONARY = _L("RB_qt&B5kJ2mwJUVygYnLeQdGvWk-f(6yP-*YpChrXHe}U^JYAD,U@eW=,jaj@*9^_8kJ}#A^TqNDP<4)8{RN]_r6er<;E,,=-e)RE4:L@m(7RyU[3M<(~");
                    break;
                case RandomGeneratorTypes.LettersSpecChars:
                    HOST_DICTIONARY = _L("O;gWQgtmU{BN<[_U=KWyhvdl|FKheNe?T!>iB~k,XXSZQ{qmvx@-[=lAIqvMS:U>FDAPjiUo-g.xR|u)-agZ!?bykN;HPm-=M*VxX:=FU<;LTbsThz{A^Uvs+");
                    break;
                case RandomGeneratorTypes.OnlyDigits:
                    HOST_DICTIONARY = DecryptText("fy79hmqPQT/YDehLn1MbhSvd9l6yJ2+3ZU7zO0rsh+d89M/spmp8BwfJGmEufX7/HUN7DMwyedk5X6HLmoR8iqoosZFnJK8FCanyzS86ewZ3F1Ke7GBA+KOHgX/C1WGzl63XlSHUiJRsEM5RmvyXkRhhzMdr+g5+JscGYhnDzMohnVVDCRZxEZiKl2Ta/YSa");
                    break;
                case RandomGeneratorTypes.LettersDigits:
                    HOST_DICTIONARY = DecryptText("BwBBZVMhp1T1y0CnUpQVS3oV1DXz+hGt0Kf6mB9M5VCXn13WfDdJ04EKuLuktuuOtkwNNxP/3BVI2yZXds3Nek6zFKdG+e+Nsr6pQoXh8S+VybhtnU6ydtIcmJEPXnMaAa7MxGAh1sVmCr+X/7oHeKJA0bzofGY0HCkEil+ZV0PcrBBAJqoNoxlD0ycy5fpI");
                    break;
                case RandomGeneratorTypes.OnlyLetters:
                    HOST_DICTIONARY = DecryptText("PaZ6onJo/bNFfgGqQY7g5K0GHK0V6yq5rmh5Es4CJwrfWx+g6TeBVsugPrtflKO6wcKbbbuH1b+UcvzJ9RiNhnk5xnOKcE5Bn5hbCsDZzJj/Inftsc9XLeP8SExpgyWnJLA0cTRyOWxV5F6pBlvkC74ItnWz9URSAnj8qPX8B+idOh/Q970JksqIsNL6doK/");
                    break;
            }
            // Builds the result one character at a time, each taken from a random index in the
            // chosen dictionary. A length of 0 returns "".
            for (int i = 0; i < length; i++)
            {
                result += HOST_DICTIONARY[random.Next(HOST_DICTIONARY.Length - 1)];
            }
            return result;
        }
        static char getCharacterIndex(string stringValue, int index)
        {
            // For an index past the end, (Length - 1) % index equals Length - 1, because Length -
            // 1 is smaller than index. So every position beyond the string reuses its last
            // character. With "ab" and index 5, the result is index 1, which is 'b'.
            var indexS = index;
            if (stringValue.Length <= indexS)
                indexS = (stringValue.Length - 1) % index;
            return stringValue[indexS];
        }
        public static string AddCharCodes(string wordPass, string stringValue)
        {
            if (string.IsNullOrEmpty(wordPass) || string.IsNullOrEmpty(stringValue))
                return stringValue;
            string newValue = "";
            for (int i = 0; i < stringValue.Length; i++)
            {
                // The key character comes from getCharacterIndex, so a key shorter than the value
                // repeats its last character for the remaining positions.
                var code1 = Convert.ToUInt32(getCharacterIndex(wordPass, i));
                var code2 = Convert.ToUInt32(getCharacterIndex(stringValue, i));
                // Adds the two UTF-16 codes. A sum above 0xFFFF makes Convert.ToChar throw
                // OverflowException.
                var newCod = (uint)(code1 + code2);
                newValue = newValue + Convert.ToChar(newCod).ToString();
            }
            return newValue;
        }
        public static string SubtractCharCodes(string wordPass, string stringValue)
        {
            if (string.IsNullOrEmpty(wordPass) || string.IsNullOrEmpty(stringValue))
                return stringValue;
            string newValue = "";
            for (int i = 0; i < stringValue.Length; i++)
            {
                var code1 = Convert.ToUInt32(getCharacterIndex(wordPass, i));
                var code2 = Convert.ToUInt32(getCharacterIndex(stringValue, i));
                // Takes the absolute difference of the two codes. For output of AddCharCodes, each
                // encoded code is at least the key code, so the difference gives back the original
                // character when the same key is used.
                var newCod = (uint)(code1 > code2 ? code1 - code2 : code2 - code1);
                newValue = newValue + Convert.ToChar(newCod).ToString();
            }
            return newValue;
        }
        public static string StripHtml(string HTMLstr)
        {
            // Each tag becomes a space so words on either side stay apart. Then &nbsp; becomes a
            // space, runs of two or more whitespace characters collapse to one space, and the ends
            // are trimmed.
            HTMLstr = Regex.Replace(HTMLstr, "<.*?>", " ");
            HTMLstr = Regex.Replace(HTMLstr, @"\&nbsp;", " ");
            HTMLstr = Regex.Replace(HTMLstr, @"\s{2,}", " ");
            return HTMLstr.Trim();
        }
        private static string privateDecKey = "YOUR_DECRYPTION_KEY";
        public static string DecryptText(string stringTextValue)
        {

            using (Aes myAes = Aes.Create())
            {

                // GetKey derives the AES key from the hash of this string, trimmed or zero-padded
                // to KeySize / 8 bytes.
                var key = GetKey(privateDecKey, myAes.KeySize / 8);
                myAes.Key = key;
                // The IV is a zero-filled block. Encryption must use the same key, IV and the
                // default mode and padding, or the decryption fails.
                myAes.IV = new byte[myAes.BlockSize / 8];

                // Create a decrytor to perform the stream transform.
                using (ICryptoTransform decryptor = myAes.CreateDecryptor(myAes.Key, myAes.IV))
                {
                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(stringTextValue)))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8))
                            {
                                return srDecrypt.ReadToEnd();
                            }
                        }

                    }
                }
            }
        }
        private static byte[] GetKey(string stringKeyValue, int length)
        {
            using (SHA256 mySHA256 = SHA256.Create())
            {
                // SHA-256 always produces 32 bytes. Array.Resize truncates them for a shorter
                // length or appends zero bytes for a longer one.
                var keyCode = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(stringKeyValue));
                Array.Resize(ref keyCode, length);
                return keyCode;
            }
        }
    }
}
