/*
 * Hashes strings to hex digests, wraps a string in a readable memory stream and writes strings to
 * files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static FMComparison_Core.FMC_Extensions;

namespace FMComparison_Core
{
    public class FMC_Toolbox
    {
        public FMC_Toolbox()
        {
        }

        /// <summary>
        /// Tries MD5 over the UTF-8 bytes first. If that throws, it falls back to SHA-1 over the
        /// ASCII bytes, so the same text can come back as a digest from a different algorithm and
        /// byte encoding.
        /// </summary>
        public static string MyHash(string text)
        {
            try
            {
                return md5(text);
            }
            catch
            {
                return sha1(text);
            }
        }

        private static string md5(string text)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // Byte array representation of source string
                byte[] sourceBytes = Encoding.UTF8.GetBytes(text);

                // Generate hash value(Byte Array) for input data
                byte[] hashBytes = md5Hash.ComputeHash(sourceBytes);

                // Convert hash byte array to string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // The x2 format writes each byte as two lowercase hex digits, so the 16-byte
                    // MD5 hash becomes 32 characters.
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        private static string sha1(string text)
        {
            SHA1 sha = new SHA1CryptoServiceProvider();
            ASCIIEncoding Ue = new ASCIIEncoding();
            byte[] inputBytes;
            byte[] outputBytes;
            // ASCIIEncoding replaces each character outside ASCII with a question mark before
            // hashing.
            inputBytes = Ue.GetBytes(text);
            outputBytes = sha.ComputeHash(inputBytes);

            return FMC_FingerPrint.GetHexString(outputBytes);
        }

        public static Stream GenerateStreamFromString(string s)
        {
            // The writer is not disposed because disposing it would close the stream. Flush pushes
            // the text into the stream, and setting Position to 0 lets callers read from the
            // start.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static void WriteStringToFile(string text, string fileName)
        {
            // Writes onto the current user's desktop and overwrites any existing file with that
            // name.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
            File.WriteAllText(path, text);
        }

        public static void WriteStringToPath(string text, string filePath)
        {
            File.WriteAllText(filePath, text);
        }
    }
}
