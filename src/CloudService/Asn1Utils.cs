using System;
using System.Text;

namespace CloudService
{
    /// <summary>
    /// klasa do obslugi standardu ASN1 - DER - rozwiazywanie i obsluga blokow danych
    /// </summary>
    public static class Asn1Utils
    {
        //*************************************************************************************
        // metody rozwiazujace bloki DER
        //*************************************************************************************
        /// <summary>
        /// Rozwiazuje blok danych DER. Zwraca dlugosc pobranego bloku lub 0 w przypadku bledu.
        /// </summary>
        /// <param name="derBuf">Blok danych do rozwiazania.</param>
        /// <param name="tag">Tag wykryty w blok DER.</param>
        /// <param name="val">Blok wartosci potrzebny do rozwiazania</param>
        /// <returns></returns>
        public  static uint decodeDer(byte[] derBuf, ref uint tag, out byte[] val)
        {
            // Returns the number of bytes taken by the whole element (tag, length and value), or 0
            // on any error. For example, 02 01 05 returns 3 with val {05}. Bytes after the element
            // are left for the caller.
            val = null;
            if (derBuf == null) return 0;
            if (derBuf.Length == 0) return 0;				 
                                                             
            // decode TAG
            uint offset = 0;                                 
            uint derTag;
            // When the low five bits are all set, the tag continues in later bytes. Every tag byte
            // is kept and shifted in 8 bits at a time while bit 7 is set, so 1F 81 01 gives tag
            // 0x1F8101.
            if ((derBuf[offset] & Asn1Const.TYPE_MASK) == Asn1Const.TYPE_MASK)      // jest wiecej bajtow
            {
                derTag = derBuf[offset];
                do
                {
                    offset++;
                    if (offset == derBuf.Length) return 0;                // blad !
                    // Four tag bytes at most, so the tag fits in a uint.
                    if (offset == 4) return 0;                            // za duzo bajtow
                    derTag <<= 8;
                    derTag += derBuf[offset];
                } while ((derBuf[offset] & 0x80) != 0); 
                offset++;
            }
            else                                      // sam bajt
            {
                // A single zero byte is rejected as a tag, so zero padding ends any loop that
                // walks a buffer with this method.
                if (derBuf[offset] == 0)
                    return 0;
                else
                    derTag = derBuf[offset];
                offset++;
            }
            // The tag is stored before the length checks, so the caller sees it even when 0 is
            // returned.
            tag = derTag;
            if (offset == derBuf.Length) return 0;               // blad !

            // decode VAL
            uint derLen;
            // In the long form, the low 7 bits give the count of big-endian length bytes that
            // follow, e.g. 82 01 00 gives 256. A count of 0 gives length 0.
            if ((derBuf[offset] & 0x80) == 0x80) // dlugosc wieloczlonowa
            {
                byte lenLen = (byte)(derBuf[offset] & 0x7F);
                offset++;
                if (offset + lenLen > derBuf.Length) return 0;   // blad !
                // Four length bytes at most, so the length fits in a uint.
                if (lenLen > 4) return 0;                        // za duzo bajtow
                derLen = 0;
                while (lenLen > 0)
                {
                    derLen <<= 8;
                    derLen += derBuf[offset];
                    offset++;
                    lenLen--;
                }
            }
            else // dlugosc jednoczlonowa
            {
                derLen = derBuf[offset];
                offset++;
            }
            // The value must lie wholly inside the buffer.
            if ((long)offset + derLen > derBuf.Length) return 0; // blad !

            // A zero-length value leaves val null rather than an empty array.
            if (derLen > 0)
            {
                val = new byte[derLen];
                Array.Copy(derBuf, offset, val, 0, derLen);
            }
            offset += derLen;

            return offset;
        }
        /// <summary>
        /// Tworzy blok danych DER z tagu i wartosci przekazanych do funkcji
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] encodeDer(uint tag, byte[] data)
        {
            if (tag == 0) return null;

            byte[] tagBuf;
            // Tags above 0xFF are written as their low two bytes, e.g. 0x1F81 becomes 1F 81.
            if (tag > 0xFF)
                tagBuf = new byte[] { (byte)(tag >> 8), (byte)tag };
            else
                tagBuf = new byte[] { (byte)tag };

            byte[] lenBuf;
            // Null data and an empty array both encode as the tag followed by a single 00 length
            // byte.
            if (data == null)
                lenBuf = new byte[1];
            else if (data.Length < 128)
                lenBuf = new byte[] { (byte)(data.Length) };
            else if (data.Length < 256)
                lenBuf = new byte[] { 0x81, (byte)(data.Length) };
            else if (data.Length < 65536)
                lenBuf = new byte[] { 0x82, (byte)(data.Length >> 8), (byte)(data.Length) };
            else if (data.Length < 0x1000000)
                lenBuf = new byte[] { 0x83, (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)(data.Length) };
            else
                lenBuf = new byte[] { 0x84, (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)(data.Length) };

            byte[] outBuf;
            if (data == null)
                outBuf = new byte[tagBuf.Length + lenBuf.Length];
            else
                outBuf = new byte[tagBuf.Length + lenBuf.Length + data.Length];

            Array.Copy(tagBuf, 0, outBuf, 0, tagBuf.Length);
            Array.Copy(lenBuf, 0, outBuf, tagBuf.Length, lenBuf.Length);
            if (data != null)
                Array.Copy(data, 0, outBuf, tagBuf.Length + lenBuf.Length, data.Length);

            return outBuf;
        }
        /// <summary>
        /// Zwraca TLVS podany w przekazanym bloku danych
        /// </summary>
        /// <param name="der"></param>
        /// <returns></returns>
        public static byte[] getTLVSbuf(byte[] der)
        {
            // Returns the leading part of der made of consecutive complete elements, stopping at
            // the first one that fails. For example, a valid 3-byte element followed by 2 bytes
            // that do not decode gives the first 3 bytes. Returns null when the first element
            // fails.
            uint datLen, datOff;
            uint tag = 0;
            byte[] val = der;
            datOff = 0;
            byte[] buf;
            while (true)
            {
                datLen = decodeDer(val, ref tag, out buf);
                if (datLen == 0) break;
                datOff += datLen;
                if (datOff == der.Length) break;
                // The rest of the buffer is copied because decodeDer always starts reading at
                // index 0.
                val = new byte[der.Length - datOff];
                Array.Copy(der, datOff, val, 0, der.Length - datOff);
            }
            if (datOff == 0) return null;
            buf = new byte[datOff];
            Array.Copy(der, buf, datOff);
            return buf;
        }

        //*************************************************************************************
        // metody do przetwarzania wyrazen ASN.1
        //*************************************************************************************
        // metody do zapisu poszczegolnych typow danych
        /// <summary>
        /// Zwraca tekst zakodowany w formacie DER do typu DER_STRING_IA5_STRING lub DER_STRING_PRINTABLE_STRING
        /// </summary>
        /// <param name="utf8Decode">Wartosc true konwertuje do UTF8</param>
        /// <param name="data">Element zakodowany w DER</param>
        /// <returns></returns>
        public static string decodeString(bool utf8Decode, byte[] data)
        {
            // data must be the value bytes only. Null data throws.
            Encoding encodFrom;

            // ASCII decoding turns bytes above 0x7F into '?'.
            if (utf8Decode==true)
                encodFrom = Encoding.UTF8;
            else
                encodFrom = Encoding.ASCII;
            return encodFrom.GetString(data);
        }
        /// <summary>
        /// Zwraca zakodowany w DER tekst. Dostepne typy tekstow DER_STRING_PRINTABLE DER_STRING_IA5
        /// </summary>
        /// <param name="stringType"></param>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static byte[] encodeString(uint stringType, string txt)
        {
            // Returns only the value bytes, with no tag or length. Returns null for any other
            // string type, or when the text holds characters the type does not allow.
            switch (stringType)
            {
                case Asn1Const.TYPE_PRINTABLE_STRING:
                    if (!isPrintableString(txt)) return null;

                    return Encoding.ASCII.GetBytes(txt);

                case Asn1Const.TYPE_IA5_STRING:
                    if (!isIA5String(txt)) return null;

                    return Encoding.ASCII.GetBytes(txt);

                case Asn1Const.TYPE_UTF8_STRING:
                    return Encoding.UTF8.GetBytes(txt);

                default:
                    return null;
            }
        }
        /// <summary>
        /// Sprawdza, czy ciag znakow odpowiada ASN1 for PRINTABLE STRING
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static bool isPrintableString(string txt)
        {
            // Allows only letters, digits, space and ' ( ) + , - . / : = ?. An empty string
            // passes.
            foreach (char c in txt)
            {
                if (c == ' ') continue;
                if (c == '\'') continue;
                if (c == '(') continue;
                if (c == ')') continue;
                if (c == '+') continue;
                if (c == ',') continue;
                if (c == '-') continue;
                if (c == '.') continue;
                if (c == '/') continue;
                     
                if (c == '0') continue;
                if (c == '1') continue;
                if (c == '2') continue;
                if (c == '3') continue;
                if (c == '4') continue;
                if (c == '5') continue;
                if (c == '6') continue;
                if (c == '7') continue;
                if (c == '8') continue;
                if (c == '9') continue;
                if (c == ':') continue;
                if (c == '=') continue;
                if (c == '?') continue;
                if (c == 'A') continue;
                if (c == 'B') continue;
                if (c == 'C') continue;
                if (c == 'D') continue;
                if (c == 'E') continue;
                if (c == 'F') continue;
                if (c == 'G') continue;
                if (c == 'H') continue;
                if (c == 'I') continue;
                if (c == 'J') continue;
                if (c == 'K') continue;
                if (c == 'L') continue;
                if (c == 'M') continue;
                if (c == 'N') continue;
                if (c == 'O') continue;
                if (c == 'P') continue;
                if (c == 'Q') continue;
                if (c == 'R') continue;
                if (c == 'S') continue;
                if (c == 'T') continue;
                if (c == 'U') continue;
                if (c == 'V') continue;
                if (c == 'W') continue;
                if (c == 'X') continue;
                if (c == 'Y') continue;
                if (c == 'Z') continue;

                if (c == 'a') continue;
                if (c == 'b') continue;
                if (c == 'c') continue;
                if (c == 'd') continue;
                if (c == 'e') continue;
                if (c == 'f') continue;
                if (c == 'g') continue;
                if (c == 'h') continue;
                if (c == 'i') continue;
                if (c == 'j') continue;
                if (c == 'k') continue;
                if (c == 'l') continue;
                if (c == 'm') continue;
                if (c == 'n') continue;
                if (c == 'o') continue;
                if (c == 'p') continue;
                if (c == 'q') continue;
                if (c == 'r') continue;
                if (c == 's') continue;
                if (c == 't') continue;
                if (c == 'u') continue;
                if (c == 'v') continue;
                if (c == 'w') continue;
                if (c == 'x') continue;
                if (c == 'y') continue;
                if (c == 'z') continue;

                // nie pasuje
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sprawdza, czy ciag znakow odpowiada ASN1 for IA5 STRING
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static bool isIA5String(string txt)
        {
            foreach (char c in txt)
            {
                // Only 7-bit characters, 0 to 127, are allowed.
                if (c > 127)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Konwertuje wartosc DER typu INTEGER na uinta
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static uint decodeInteger2Int(byte[] data)
        {
            // 0xFFFFFFFF is returned for null or empty input, which cannot be told apart from a
            // value with all bits set.
            if (data == null) return 0xFFFFFFFF;
            if (data.Length == 0) return 0xFFFFFFFF;

            uint ivalue = 0;
            // Bytes are read big-endian as unsigned, e.g. 01 00 gives 256. With more than four
            // bytes, only the low 32 bits remain.
            for (int i = 0; i < data.Length; i++)
            {
                ivalue <<= 8;
                ivalue += data[i];
            }
            return ivalue;
        }
        /// <summary>
        /// Konwertuje wartosc DER typu integer na tablice byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] decodeInteger2ByteArray(byte[] data)
        {
            if (data == null) return null;
            if (data.Length == 0) return null;

            int index = 0;
            // Exactly one leading zero byte is dropped, e.g. 00 80 gives 80. A single 00 byte
            // gives an empty array.
            if (data[0] == 0)
                index = 1;
            byte[] buf = new byte[data.Length - index];
            Array.Copy(data, index, buf, 0, data.Length - index);
            return buf;
        }
        /// <summary>
        /// Konwertuje wartosc DER typu OCTET_STRING na tablice byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] decodeOctetString(byte[] data)
        {
            return data;
        }
        /// <summary>
        /// Koduje tablice byte[] do DER typu INTEGER
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] encodeIntegerFromByteArray(byte[] data)
        {
            if (data == null) return null;
            if (data.Length == 0) return null;
            // A zero byte is put in front when the top bit is set, so 80 becomes 00 80 and stays
            // positive. Otherwise the same array instance is returned.
            if ((data[0] & 0x80) != 0)
            {
                byte[] outBuf = new byte[data.Length + 1];
                outBuf[0] = 0;
                Array.Copy(data, 0, outBuf, 1, data.Length);
                return outBuf;
            }
            else
                return data;
        }
        /// <summary>
        /// Koduje uinta do DER typu INTEGER
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] encodeIntegerFromUInt(uint data)
        {
            // Each bound keeps the high bit of the first byte clear, so 200 becomes 00 C8. Values
            // from 0x80000000 up return null.
            if (data < (0x80))
                return new byte[] { (byte)(data) };
            else if (data < (0x8000))
                return new byte[] { (byte)(data >> 8), (byte)(data) };
            else if (data < (0x800000))
                return new byte[] { (byte)(data >> 16), (byte)(data >> 8), (byte)(data) };
            else if (data < (0x80000000))
                return new byte[] { (byte)(data >> 24), (byte)(data >> 16), (byte)(data >> 8), (byte)(data) };
            else
                return null;
        }
        /// <summary>
        /// Konwertuje wartosc DER typu bit string na uinta
        /// </summary>
        /// <param name="data"></param>
        /// <param name="usedBits"></param>
        /// <returns></returns>
        public static uint decodeBitString2Int(byte[] data, ref uint usedBits)
        {
            usedBits = 0;
            if (data == null) return 0;
            if (data.Length == 0) return 0;

            // data[0] holds the count of unused bits, so used bits = 8 * (length - 1) - data[0]. A
            // single-byte input gives 0 bits.
            uint bits = (uint)((data.Length - 1) * 8);
            if (bits != 0)
                bits -= data[0];
            // More than 32 used bits returns 0, with usedBits left at 0.
            if (bits > 32)
                return 0;  // tylko 32 bity mozna przekonwertowac!
            usedBits = bits;

            uint iResult = 0;
            for (int i = 0; i < bits; i++)
            {
                // The first bit of the string goes to bit 0 of the result. For example, {05, A0}
                // has 3 bits (1, 0, 1) and gives 5.
                if ((data[(i + 8) / 8] & (0x80 >> (i % 8))) != 0)
                    iResult |= (uint)(1 << i);
            }
            return iResult;
        }
        /// <summary>
        /// Konwertuje wartosc DER typu bit string na tablice  byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <param name="usedBits"></param>
        /// <returns></returns>
        public static byte[] decodeBitString2ByteArray(byte[] data, ref uint usedBits)
        {
            if (data == null) return null;
            if (data.Length == 0) return null;

            usedBits = (uint)((data.Length - 1) * 8 - data[0]);
            byte[] outBuf = new byte[data.Length - 1];
            Array.Copy(data, 1, outBuf, 0, outBuf.Length);
            return outBuf;
        }
        /// <summary>
        /// Koduje tablice byte[] do DER typu BIT_STRING
        /// </summary>
        /// <param name="data"></param>
        /// <param name="setUnusedBits"></param>
        /// <returns></returns>
        public static byte[] encodeBitStringFromByteArray(byte[] data, bool setUnusedBits)
        {
            if (data == null) return null;
            if (data.Length == 0) return null;

            // The output is the input preceded by one byte, which stays 0 unless setUnusedBits is
            // true. Then it counts the trailing zero bits of the last byte, at most 7.
            byte[] outBuf = new byte[data.Length + 1];
            outBuf[0] = 0;
            if (setUnusedBits == true)
            {
                byte b;
                for (b = 0x01; b != 0x80; b <<= 1)
                {
                    if ((data[data.Length - 1] & b) != 0)
                        break;
                    outBuf[0]++;
                }
            }
            Array.Copy(data, 0, outBuf, 1, data.Length);
            return outBuf;
        }
        /// <summary>
        /// Porownuje dwie tablice byte[]. Zwraca true, jesli sa identyczne.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool byteArrayCompare(byte[] a, byte[] b)
        {
            // czy obie tablice sa null ?
            if (a == null && b == null) return true;
            // czy ktoras jest null ?
            if (a == null) return false;
            // Two nulls count as equal, but one null does not. The loop returns at the first byte
            // that differs.
            if (b == null) return false;
            // czy maja taka sama dlugosc ?
            if (a.Length != b.Length) return false;
            // porownujemy zawartosci
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }
}
