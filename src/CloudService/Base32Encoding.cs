/*
 * Converts between byte arrays and Base32 text over the alphabet A–Z then 2–7, with '=' padding
 * output to whole 8-character blocks. ToBytes drops trailing '=' and packs each character's 5-bit
 * value from CharToValue into bytes, most significant bit first; ToString slices bytes into 5-bit
 * groups the same way and maps them with ValueToChar. Lowercase letters or any other character
 * make CharToValue throw ArgumentException.
 */
using System;
using System.Security.Cryptography;

namespace CloudService
{
    internal static class Base32Encoding
    {
        public static byte[] ToBytes(string input)
        {
            input = input.TrimEnd('=');

            // Only whole bytes are kept: 8 characters give 40 bits and 5 bytes, while 7 characters
            // give 35 bits and 4 bytes, dropping the last 3 bits.
            int byteCount = input.Length * 5 / 8;
            byte[] returnArray = new byte[byteCount];

            byte curByte = 0, bitsRemaining = 8;
            int mask;
            int arrayIndex = 0;

            foreach (char c in input)
            {
                int cValue = CharToValue(c);

                if (bitsRemaining > 5)
                {
                    mask = cValue << (bitsRemaining - 5);
                    curByte = (byte)(curByte | mask);
                    bitsRemaining -= 5;
                }
                else
                {
                    // bitsRemaining counts the empty low bits of curByte; here the value straddles
                    // two bytes, e.g. with 2 free its top 2 bits finish this byte and its low 3
                    // bits start the next one at the top, leaving 5 free.
                    mask = cValue >> (5 - bitsRemaining);
                    curByte = (byte)(curByte | mask);
                    returnArray[arrayIndex++] = curByte;
                    curByte = (byte)(cValue << (3 + bitsRemaining));
                    bitsRemaining += 3;
                }
            }

            //if we didn't end with a full byte
            if (arrayIndex != byteCount)
            {
                returnArray[arrayIndex] = curByte;
            }

            return returnArray;
        }

        public static string ToString(byte[] input)
        {
            // Output length is rounded up to whole blocks: 6 bytes give ceil(1.2) = 2 blocks, so
            // 16 characters.
            int charCount = (int)Math.Ceiling(input.Length / 5d) * 8;
            char[] returnArray = new char[charCount];

            byte nextChar = 0, bitsRemaining = 5;
            int arrayIndex = 0;

            foreach (byte b in input)
            {
                nextChar = (byte)(nextChar | (b >> (8 - bitsRemaining)));
                returnArray[arrayIndex++] = ValueToChar(nextChar);

                // bitsRemaining is how many bits nextChar still needed; if it was under 4, at
                // least 5 bits of b are still unused, so a second full character is taken from
                // them.
                if (bitsRemaining < 4)
                {
                    nextChar = (byte)((b >> (3 - bitsRemaining)) & 31);
                    returnArray[arrayIndex++] = ValueToChar(nextChar);
                    bitsRemaining += 5;
                }

                bitsRemaining -= 3;
                nextChar = (byte)((b << bitsRemaining) & 31);
            }

            //if we didn't end with a full char
            if (arrayIndex != charCount)
            {
                returnArray[arrayIndex++] = ValueToChar(nextChar);
                while (arrayIndex != charCount) returnArray[arrayIndex++] = '='; //padding
            }

            return new string(returnArray);
        }

        private static int CharToValue(char c)
        {
            int value = c;

            //65-90 == uppercase letters
            if (value < 0x5B && value > 0x40)
                return value - 65;

            //50-55 == numbers 2-7
            if (value < 0x38 && value > 0x31)
                return value - 24;

            throw new ArgumentException();
        }

        private static char ValueToChar(byte b)
        {
            if (b < 26)
                return (char)(b + 65);

            if (b < 32)
                return (char)(b + 24);

            throw new ArgumentException();
        }
    }
}
