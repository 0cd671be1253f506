/*
 * Stores a serial number on a shared singleton and turns strings into dash-grouped uppercase hex
 * digests. GetHash encodes the text as ASCII and hashes it with MD5, or with SHA-1 if the MD5 path
 * throws. It then passes the digest bytes to GetHexString for formatting.
 */
using System.Security.Cryptography;
using System.Text;

namespace FMComparison_Core
{
    public class FMC_FingerPrint
    {
        public FMC_FingerPrint()
        {

        }

        /// <summary>
        /// Stores the serial number so it can be read and written from a "static" context.
        /// </summary>
        /// <param name="serial"></param>
        public static void SetSerialNumber(string serial)
        {
            FMC_SerialSingleton.Instance.Serial = serial;
        }
        public static string GetSerialNumber()
        {
            return FMC_SerialSingleton.Instance.Serial;
        }

        /// <summary>
        /// MD5 gives 16 bytes, which is 32 hex digits in eight groups; the SHA-1 fallback gives 20
        /// bytes, which is 40 digits in ten groups.
        /// </summary>
        public static string GetHash(string s)
        {
            try
            {
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();

                byte[] bytes = new ASCIIEncoding().GetBytes(s);

                return GetHexString(provider.ComputeHash(bytes));
            }
            catch
            {
                byte[] bytes = new ASCIIEncoding().GetBytes(s);

                return GetHexString(SHA1.Create().ComputeHash(bytes));
            }



        }

        public static string GetHexString(byte[] bt)
        {
            string s = string.Empty;

            for (int i = 0; i < bt.Length; i++)
            {
                byte b = bt[i];

                int n, n1, n2;

                n = (int)b;

                // n1 is the low nibble and n2 the high nibble; the high one is written first, and
                // values 10 to 15 become 'A' to 'F'.
                n1 = n & 15;

                n2 = (n >> 4) & 15;

                if (n2 > 9)

                    s += ((char)(n2 - 10 + (int)'A')).ToString();

                else

                    s += n2.ToString();



                if (n1 > 9)

                    s += ((char)(n1 - 10 + (int)'A')).ToString();

                else

                    s += n1.ToString();


                // A dash follows every second byte except the last, so the bytes AB 01 FF give
                // "AB01-FF".
                if ((i + 1) != bt.Length && (i + 1) % 2 == 0) s += "-";

            }

            return s;
        }
    }
}
