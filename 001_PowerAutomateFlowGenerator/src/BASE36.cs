/*
 * Converts between non-negative integers and base-36 strings using the digits 0-9 followed by
 * upper-case A-Z. Encode emits the least significant digit first and then reverses the string.
 * Decode walks from the right, weighting each digit by 36 raised to a growing power. Decode
 * returns -1 for any character outside the list, lower-case letters included.
 */
using System;
using System.Linq;
using System.Text;

namespace PowerAutomateFlowGenerator
{
    public class BASE36
    {
        private const string _charList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private static readonly char[] _charArray = _charList.ToCharArray();

        public static long Decode(string input)
        {
            long output = 0;
            double i = 0;
            for (int t = input.Length - 1; t >= 0; t--)
            {
                char c = input[t];
                // IndexOf is case-sensitive. For example, "1Z" decodes as 1*36 + 35 = 71, and an
                // empty string decodes to 0.
                int p = _charList.IndexOf(c);
                if (p > -1)
                {
                    output += p * (long)Math.Pow(_charList.Length, i);
                }
                else
                {
                    return -1;
                }
                i++;
            }

            return output;
        }

        public static string Encode(ulong input)
        {
            StringBuilder offset = new StringBuilder();

            do
            {
                // For 71: 71 % 36 = 35 gives 'Z', 71 / 36 = 1 gives '1', and reversing "Z1" yields
                // "1Z". The do-while makes 0 encode as "0".
                offset.Append(_charArray[input % (ulong)_charList.Length]);

                input = (input / (ulong)_charList.Length);

            } while (input != 0);

            return Reverse(offset.ToString());
        }

        private static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);

            return new string(charArray);
        }
    }
}
