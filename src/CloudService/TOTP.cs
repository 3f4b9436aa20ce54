/*
 * Turns an otpauth URI into the settings for a time-based one-time code, then computes that code.
 * The QRData constructor checks the URI's scheme, host and fixed path prefix, and takes the login
 * from the rest of the path. It decodes the Base32 secret, reads issuer, algorithm, digits and
 * period, and uses defaults where a parameter is missing. TotpCalc.qrGetOTP takes a seed,
 * algorithm name, digit count and period, matching those QRData fields. It keys an HMAC with the
 * seed and hashes the current time-step counter. It then truncates the hash to a zero-padded
 * decimal string.
 */
using System.Text;
using System.Security.Cryptography;
using System;
using CloudService;


namespace CloudService
{

    /// <SUMMARY>
    /// QR code
    /// </SUMMARY>
    class QRData
    {
        /// <summary>
        /// These constants are compared against the parsed Uri parts. Uri reports its scheme in
        /// lower case, so an upper-case scheme in the input still matches.
        /// </summary>
        private readonly string otpScheme= "otpauth";
        private readonly string otpHost= "totp";
        private readonly string otpLocalPathPrefix= "/Minevel:";
        /// <summary>
        /// Each key includes its '=', so a lookup yields only the text after the equals sign.
        /// </summary>
        private readonly string querySecret= "secret=";
        private readonly string queryIssuer= "issuer=";
        private readonly string queryAlg= "algorithm=";
        private readonly string queryDigits= "digits=";
        private readonly string queryPeriod= "period=";

        public string userLogin;
        public byte[] userSeed;
        public string issuer;
        public string alg;
        public int digits;
        public int period;

        /// <summary>
        /// Returns the value of the first occurrence of pName, or null if pName is absent. The
        /// value runs up to the next '&amp;' or the end of the query. For query
        /// "?secret=ABC&amp;digits=8" and pName "digits=", start is 12, the value begins at 19 and
        /// the loop stops at length 20, giving "8". A key with nothing after it gives an empty
        /// string, not null.
        /// </summary>
        private string getQueryParam(string query, string pName)
        {
            int start= query.IndexOf(pName);
            if (start== -1)
            {
                return null;
            };
            int end= start+ pName.Length;
            for(; end< query.Length; end++)
            {
                if(query[end]== '&')
                {
                    break;
                }
            }

            return query.Substring(start+ pName.Length, end- (start+ pName.Length));
        }

        /// <summary>
        /// Each failed check throws a plain Exception whose message names the failing part. A
        /// string that is not a URI at all fails earlier, in the Uri constructor.
        /// </summary>
        public QRData(string qrString)
        {
            Uri uri= new Uri(qrString);

            // totp
            if(uri.Scheme!= otpScheme)
            {
                throw new Exception("totp invalid scheme");
            }

            // totp
            if(uri.Host!= otpHost)
            {
                throw new Exception("totp invalid host");
            }

            // totp
            if(!uri.LocalPath.StartsWith(otpLocalPathPrefix))
            {
                throw new Exception("totp invalid path");
            }

            // login
            userLogin= uri.LocalPath.Substring(otpLocalPathPrefix.Length);

            // seed
            string s= getQueryParam(uri.Query, querySecret);
            if(s== null)
            {
                throw new Exception("totp secret missing");
            }

            // seed
            try
            {
                // Any failure inside the Base32 decoder is rethrown with a single generic message.
                userSeed= Base32Encoding.ToBytes(s);
            }
            catch
            {
                throw new Exception("totp invalid secret");
            }

            // issuer
            issuer= getQueryParam(uri.Query, queryIssuer);

            // digest
            alg= getQueryParam(uri.Query, queryAlg);
            // Missing parameters get defaults: SHA1, 6 digits and a 30-second period. A missing
            // issuer simply stays null.
            if(alg== null)
            {
                alg= "SHA1";
            }

            // digits
            s= getQueryParam(uri.Query, queryDigits);
            if(s== null)
            {
                s= "6";
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric or overflowing text; either case becomes
                // "totp invalid digits". The value's range is not checked here.
                digits= Convert.ToInt32(s);
            }
            catch
            {
                throw new Exception("totp invalid digits");
            }

            // period
            s= getQueryParam(uri.Query, queryPeriod);
            if(s== null)
            {
                s= "30";
            }

            // period
            try
            {
                period= Convert.ToInt32(s);
            }
            catch
            {
                throw new Exception("totp invalid period");
            }
        }
    }


    /// <SUMMARY>
    /// TOTP
    /// </SUMMARY>
    public static class TotpCalc
    {
        /// <summary>
        /// Holds 10 to the power of the index, for digit counts 0 through 8. It is used as the
        /// modulus that keeps the last N decimal digits.
        /// </summary>
        static int[] DIGITS_POWER= new int[] {1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000};


        /// <SUMMARY>
        /// 0x hex 2 bin
        /// </SUMMARY>
        static byte[] txt2bin(string txt)
        {
            // Converts hex text to bytes. Space, comma, dash and semicolon are skipped as
            // separators. Any other non-hex character makes the method return null. Letters are
            // stored upper-case, so the decoding below only needs to subtract 'A'. For example,
            // "0a-FF" is packed to "0AFF" and yields {0x0A, 0xFF}.
            int i, pos;
            char[] temp= new char[txt.Length];
            byte[] result= null;

            for(i= 0, pos= 0; i< txt.Length; i++)
            {
                switch(txt[i])
                {
                    case ' ':
                    case ',':
                    case '-':
                    case ';':
                    break;
                    default:
                        return null;

                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        temp[pos]= txt[i];
                        pos++;
                    break;

                    case 'A':
                    case 'a':
                        temp[pos]= 'A';
                        pos++;
                    break;

                    case 'B':
                    case 'b':
                        temp[pos]= 'B';
                        pos++;
                    break;

                    case 'C':
                    case 'c':
                        temp[pos]= 'C';
                        pos++;
                    break;

                    case 'D':
                    case 'd':
                        temp[pos]= 'D';
                        pos++;
                    break;

                    case 'E':
                    case 'e':
                        temp[pos]= 'E';
                        pos++;
                    break;

                    case 'F':
                    case 'f':
                        temp[pos]= 'F';
                        pos++;
                    break;
                }
            }

            // Hex digits must pair up into whole bytes, so an odd count returns null.
            if(pos% 2== 1)
            {
                return null;
            }

            result= new byte[pos/ 2];
            for(i= 0; i< result.Length; i++)
            {
                if( (temp[i*2]>= '0')&&
                    (temp[i*2]<= '9'))
                {
                    // The even-position digit is the high nibble: 'A' gives 10 << 4 = 0xA0.
                    result[i]= (byte)((temp[i*2]- '0')<< 4);
                }
                else
                {
                    result[i]= (byte)((temp[i*2]- 'A'+ 10)<< 4);
                }


                if( (temp[(i*2)+ 1]>= '0')&&
                    (temp[(i*2)+ 1]<= '9'))
                {
                    // The odd-position digit is added as the low nibble.
                    result[i]+= (byte)(temp[(i*2)+ 1]- '0');
                }
                else
                {
                    result[i]+= (byte)(temp[(i*2)+ 1]- 'A'+ 10);
                }
            }

            return result;
        }

        /// <summary>
        /// alg is matched case-insensitively. The seed may have any length but 0, as HMAC takes a
        /// key of any length; SHA1, SHA256, SHA384 and SHA512 are supported.
        /// </summary>
        public static string qrGetOTP(byte[] seed, string alg, int digits, int period)
        {
            // The algorithm name selects the HMAC class. Every supported branch rejects an empty
            // seed before keying.
            HMAC hmac= null;

            switch(alg.ToLower())
            {
                case "sha1":
                    if(seed.Length== 0)
                    {
                        throw new Exception("seed invalid length");
                    }
                    hmac= new HMACSHA1(seed);
                break;

                case "sha256":
                    if(seed.Length== 0)
                    {
                        throw new Exception("seed invalid length");
                    }
                    hmac= new HMACSHA256(seed);
                break;

                case "sha384":
                    if(seed.Length== 0)
                    {
                        throw new Exception("seed invalid length");
                    }
                    hmac= new HMACSHA384(seed);
                break;

                case "sha512":
                    if(seed.Length== 0)
                    {
                        throw new Exception("seed invalid length");
                    }
                    hmac= new HMACSHA512(seed);
                break;

                default:
                    throw new Exception("hmac invalid alg name");
            }


            // TOTP RFC 6238
            StringBuilder time_step_as_text= new StringBuilder(string.Format("{0:X}", DateTimeOffset.Now.ToUnixTimeSeconds()/ (long)period));
            // The counter is Unix time divided by period. ToUnixTimeSeconds is UTC-based whatever
            // the local offset. The counter is then left-padded to 16 hex characters, i.e. an
            // 8-byte big-endian value. With period 30 at second 59, the step is 1 and the text is
            // "0000000000000001".
            while(time_step_as_text.Length< 16)
            {
                time_step_as_text.Insert(0, "0");
            }



            // HOTP RFC 6238
            byte[] hmac_result= hmac.ComputeHash(txt2bin(time_step_as_text.ToString()));
            // The HMAC object is used for this one hash and then released.
            hmac.Dispose();


            // HOTP RFC 4226
            int offset = hmac_result[hmac_result.Length - 1] & 0xF;
            // This is dynamic truncation. The low 4 bits of the last hash byte pick an offset from
            // 0 to 15. The four bytes from that offset are read big-endian, with the top bit
            // masked so the int stays non-negative. The result is reduced modulo 10^digits, so
            // 1234567890 with 6 digits gives 567890. For SHA1's 20-byte hash, offset 15 still
            // reads bytes 15 to 18.
            var bin_code = ((hmac_result[offset] & 0x7f) << 24 | (hmac_result[offset + 1] & 0xff) << 16 | (hmac_result[offset + 2] & 0xff) << 8 | (hmac_result[offset + 3] & 0xff)) % DIGITS_POWER[digits];


            // zera na początku do ciągu
            StringBuilder code=new StringBuilder(bin_code.ToString());
            // Pads the code with leading zeros so it always has exactly digits characters, e.g. 42
            // with 6 digits becomes "000042".
            while(code.Length < digits)
            {
                code.Insert(0, "0");
            }
            return code.ToString();
        }
    }

}
