/*
 * Holds the signed-in cloud session state and provides static helpers for the rest of the service.
 * The helpers cover certificate parsing, display and classification, hex and PEM conversion,
 * registering certificates with the native CSP and KSP providers, middleware version reporting,
 * input checks and a small hand-written JSON field reader. Certificate text usually arrives as PEM
 * and is turned into an X509Certificate2 by x509CertificatePem2Obj. From there it feeds the
 * display getters, getCertType and the register and unregister calls. The session fields are plain
 * statics shared by every caller. The JSON readers look for a quoted key followed directly by a
 * colon, so text with whitespace around colons should first pass through jsonRemoveWhitespaces, as
 * parseOtpAuthConfig does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace CloudService
{
    /// <summary>
    /// Every member is static, so the session fields and the certificate template keep their values
    /// for the life of the process and are shared by all threads.
    /// </summary>
    static class CloudData
    {
        // login status
        public static volatile bool cloud_connected = false;

        public static string cloud_username;
        public static DateTime cloud_login_time;

        // login
        public static string cloud_password;
        public static string cloud_access_token;        //for pin change...
        public static string cloud_refresh_access_token;//for pin change...
        public static int cloud_token_time_out;

        /// <summary>
        /// Stays null until a card list is assigned; getSoftcardByNr treats null as an empty list
        /// instead of throwing.
        /// </summary>
        public static SoftcardData[] cloud_cards = null;

        /// <summary>
        /// Lock objects for callers to synchronise on. No method in this class takes them, so
        /// reading or writing the session fields here is not serialised by itself.
        /// </summary>
        public static readonly object cs = new object();
        public static readonly object csLoginForm = new object();

        /// <summary>
        /// Results of getCertType. Q means the built chain ends at one of two fixed root
        /// thumbprints. QNATURAL and QSEAL refine Q using the statements extension. NQCODE marks a
        /// certificate that is not Q and carries the code-signing marker. UNKNOWN means the chain
        /// could not be built cleanly.
        /// </summary>
        public const int CERT_TYPE_UNKNOWN    = 0;
        public const int CERT_TYPE_Q          = 1;
        public const int CERT_TYPE_NQ         = 2;
        public const int CERT_TYPE_QSEAL      = 3;
        public const int CERT_TYPE_QNATURAL   = 4;
        public const int CERT_TYPE_NQCODE     = 5;

        /// <summary>
        /// Status codes passed to getCertValidity as scsStatus. For UNKNOWN and VALID the dates are
        /// checked locally. The other four codes each append one fixed label.
        /// </summary>
        public const int CERT_STATUS_UNKNOWN   = 0;
        public const int CERT_STATUS_VALID     = 1;
        public const int CERT_STATUS_EXPIRED   = 2;
        public const int CERT_STATUS_REVOKED   = 3;
        public const int CERT_STATUS_SUSPENDED = 4;
        public const int CERT_STATUS_DELETED   = 5;

        /// <summary>
        /// Used only by showCert. It receives an unmanaged copy of CRYPTUI_VIEWCERTIFICATE_STRUCT
        /// and reports through the ref int whether properties changed; showCert ignores that flag.
        /// </summary>
        [DllImport("Cryptui", CharSet = CharSet.Unicode)]
        public static extern int CryptUIDlgViewCertificateW(IntPtr pCertViewInfo, ref int pfPropertiesChanged);
        

		/// <summary>
		/// Marshalled sequentially with Unicode strings, so szTitle becomes a native wide-string
		/// pointer when showCert copies the struct with StructureToPtr.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct CRYPTUI_VIEWCERTIFICATE_STRUCT
		{
			/// <summary>
			/// Must hold the marshalled size of this struct; showCert sets it with Marshal.SizeOf
			/// before the call.
			/// </summary>
			public Int32 dwSize;
			public IntPtr hwndParent;
			public Int32 dwFlags;
			public string szTitle; // Title shown on dialog
			public IntPtr pCertContext; // Certificate to be viewed
			/// <summary>
			/// z01 to z10 are never assigned by showCert, so they reach the native call as
			/// IntPtr.Zero.
			/// </summary>
			public IntPtr z01;
			public IntPtr z02;
			public IntPtr z03;
			public IntPtr z04;
			public IntPtr z05;
			public IntPtr z06;
			public IntPtr z07;
			public IntPtr z08;
			public IntPtr z09;
			public IntPtr z10;
		}

		/// <summary>
		/// Each provider call takes the raw DER bytes of a certificate and their length. The CSP
		/// and KSP libraries expose the same three entry points.
		/// </summary>
		[DllImport("SimplySignCSP", EntryPoint = "RegisterCertificate", CharSet = CharSet.Ansi)]
        public static extern void cspRegisterCertificate(byte[] cert, int certLen);

        [DllImport("SimplySignCSP", EntryPoint = "UnregisterCertificate", CharSet = CharSet.Ansi)]
        public static extern void cspUnregisterCertificate(byte[] cert, int certLen);

        [DllImport("SimplySignCSP", EntryPoint = "UnregisterAllCerts", CharSet = CharSet.Ansi)]
        public static extern void cspUnregisterAllCerts();


        /// <summary>
        /// The KSP counterparts of the CSP imports above. cspRegisterCertificate(X509Certificate2)
        /// chooses between the two sets, while the unregister paths call both.
        /// </summary>
        [DllImport("SimplySignKSP", EntryPoint = "RegisterCertificate", CharSet = CharSet.Ansi)]
        public static extern void kspRegisterCertificate(byte[] cert, int certLen);

        [DllImport("SimplySignKSP", EntryPoint = "UnregisterCertificate", CharSet = CharSet.Ansi)]
        public static extern void kspUnregisterCertificate(byte[] cert, int certLen);

        [DllImport("SimplySignKSP", EntryPoint = "UnregisterAllCerts", CharSet = CharSet.Ansi)]
        public static extern void kspUnregisterAllCerts();


        /// <summary>
        /// The ANSI form takes the container name as a string, so getFilesVersions can pass null.
        /// The Unicode form below takes an IntPtr container, so isCspAvailable passes IntPtr.Zero.
        /// </summary>
        [DllImport("Advapi32", CharSet = CharSet.Ansi)]
        public static extern bool CryptAcquireContextA(ref IntPtr phProv, string contName, string provName, uint provType, uint flags);

        [DllImport("Advapi32", CharSet = CharSet.Unicode)]
        public static extern bool CryptAcquireContextW(ref IntPtr phProv, IntPtr szContainer, string provName, uint provType, uint flags);

        /// <summary>
        /// Must be called after each successful CryptAcquireContext to free the provider handle,
        /// which both isCspAvailable and getFilesVersions do.
        /// </summary>
        [DllImport("Advapi32", CharSet = CharSet.Ansi)]
        public static extern bool CryptReleaseContext(IntPtr phProv, uint flags);


        /// <summary>
        /// NCryptOpenStorageProvider returns zero on success, which is the only case
        /// getFilesVersions tests for; the handle is then freed with NCryptFreeObject.
        /// </summary>
        [DllImport("Ncrypt", CharSet = CharSet.Unicode)]
        public static extern UInt32 NCryptFreeObject(IntPtr phProv);

        [DllImport("Ncrypt", CharSet = CharSet.Unicode)]
        public static extern UInt32 NCryptOpenStorageProvider(ref IntPtr phProv, string provName, uint flags);


        public static SoftcardData getSoftcardByNr(string nr)
        {
            // No card list yet means no match, so callers get null instead of an exception.
            if (cloud_cards == null) return null;
            // Linear scan that returns the first card whose nr equals the argument by ordinal
            // string equality; duplicates after it are never reached.
            foreach (SoftcardData card in cloud_cards)
            {
                if (card.nr == nr) return card;
            }
            return null;
        }

        //returns null for non digit card numbers
        public static string getDigitsFromString(string cardNo)
        {
            if (cardNo == null) return null;
            // Only spaces are stripped. For example, "1234 5678" gives "12345678", while "12-34"
            // keeps its dash and is rejected by the digit check below.
            string digits = cardNo.Replace(" ", string.Empty);
            // A null, empty or all-space input returns null instead of an empty string.
            if (digits.Length == 0) return null;
            foreach (char c in digits)
                if (!Char.IsDigit(c)) return null;
            return digits;
        }


        public static X509Certificate2 x509CertificatePem2Obj(string pem)
        {
            // Only the first BEGIN and first END markers are used, so any further certificates in
            // the text are ignored.
            int idxBegin = pem.IndexOf("-----BEGIN CERTIFICATE-----");
            if (idxBegin == -1) return null;

            int idxEnd = pem.IndexOf("-----END CERTIFICATE-----");
            if (idxEnd == -1) return null;

            byte[] der;
            try
            {
                // The start skips the BEGIN marker plus one character after it. The length drops
                // that marker, that one character and one character before END. With "\n" line
                // ends this removes both marker newlines. FromBase64String ignores the whitespace
                // left inside the body.
                der = Convert.FromBase64String(pem.Substring(idxBegin + "-----BEGIN CERTIFICATE-----".Length + 1, (idxEnd - idxBegin) - ("-----BEGIN CERTIFICATE-----".Length + 2)));
            }
            catch (Exception)
            {
                // Bad Base64 yields null, the same as missing markers, so callers only check for
                // null.
                return null;
            }

            X509Certificate2 obj = null;

            try
            {
                // DER that is not a parseable certificate also ends in null instead of an
                // exception.
                obj = new X509Certificate2(der);
            }
            catch (Exception)
            {
                return null;
            }

            return obj;
        }


        public static string x509CertificateDer2Pem(byte[] der)
        {
            // InsertLineBreaks wraps the Base64 body at 76 characters. The result uses "\n" around
            // the markers, which matches the one-character skip in x509CertificatePem2Obj.
            return "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----";
        }
        

        public static string getCertSubject(X509Certificate2 cert)
        {
            if (cert == null) return null;
            // SimpleName from the subject; the false flag selects the subject, while getCertIssuer
            // passes true for the issuer.
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }


        public static string getCertIssuer(X509Certificate2 cert)
        {
            if (cert == null) return null;
            return cert.GetNameInfo(X509NameType.SimpleName, true);
        }


        public static string getCertSerialNo(X509Certificate2 cert, bool spaces)
        {
            if (cert == null) return null;
            // GetSerialNumber returns the bytes least significant first, so they are reversed into
            // the usual big-endian order before being turned into upper-case hex.
            byte[] src = cert.GetSerialNumber();
            byte[] dst = new byte[src.Length];
            for (int k = 0; k < src.Length; k++)
                dst[k] = src[src.Length - k - 1];
            // With spaces every byte is followed by a space, the last one included. For example,
            // {0x01,0xAB} becomes "01 AB " or "01AB".
            if (spaces) return bin2txt(dst, true, ' ');
            else return bin2txt(dst, true, (char)0);
        }


        public static string getCertValidity(int scsStatus, X509Certificate2 cert)
        {
            if (cert == null) return null;
            // Dates use the current culture's short date format. A status label, if any, is
            // appended after one space.
            string str = cert.NotBefore.ToShortDateString() + " - " + cert.NotAfter.ToShortDateString();
            switch (scsStatus)
            {
                case CloudData.CERT_STATUS_UNKNOWN:
                    // With no server status the local clock decides the label: expired wins over
                    // not yet valid, which wins over expiring soon.
                    if (cert.NotAfter.CompareTo(DateTime.Now) < 0)
                    {
                        str += " " + MainForm.texts.GetString("CertValidityExpired", MainForm.ci);
                        break;
                    }
                    else if (cert.NotBefore.CompareTo(DateTime.Now) > 0)
                    {
                        str += " " + MainForm.texts.GetString("CertValidityNotValidYet", MainForm.ci);
                        break;
                    }
                    else if (cert.NotAfter.CompareTo(DateTime.Now.Add(new TimeSpan(30, 0, 0, 0))) < 0)
                    {
                        str += " " + MainForm.texts.GetString("CertValidityExpiresSoon", MainForm.ci);
                        break;
                    }
                    break;

                case CloudData.CERT_STATUS_VALID:
                    // A server-confirmed valid certificate skips the local expiry test but is
                    // still flagged when not yet valid or near its end date.
                    if (cert.NotBefore.CompareTo(DateTime.Now) > 0)
                    {
                        str += " " + MainForm.texts.GetString("CertValidityNotValidYet", MainForm.ci);
                        break;
                    }
                    else if (cert.NotAfter.CompareTo(DateTime.Now.Add(new TimeSpan(30, 0, 0, 0))) < 0)
                    {
                        str += " " + MainForm.texts.GetString("CertValidityExpiresSoon", MainForm.ci);
                        break;
                    }
                    break;

                // For EXPIRED, REVOKED, SUSPENDED and DELETED the server status alone chooses the
                // label. Any value outside the constants gets the bare date range.
                case CloudData.CERT_STATUS_EXPIRED:
                    str += " " + MainForm.texts.GetString("CertValidityExpired", MainForm.ci);
                    break;

                case CloudData.CERT_STATUS_REVOKED:
                    str += " " + MainForm.texts.GetString("CertValidityRevoked", MainForm.ci);
                    break;

                case CloudData.CERT_STATUS_SUSPENDED:
                    str += " " + MainForm.texts.GetString("CertValiditySuspended", MainForm.ci);
                    break;

                case CloudData.CERT_STATUS_DELETED:
                    str += " " + MainForm.texts.GetString("CertValidityDeleted", MainForm.ci);
                    break;
            }
            return str;
        }


        public static string getCertPublicKeyInfo(X509Certificate2 cert)
        {
            if (cert == null) return null;
            // Starts empty, so any failure reading the key, such as an algorithm without a
            // KeySize, returns "" rather than null; null means only a null certificate.
            string str = "";
            try
            {
                // For example, a 2048-bit RSA key yields the OID friendly name, then ", 2048 " and
                // the localised word for bits.
                str = cert.PublicKey.Oid.FriendlyName + ", " + cert.PublicKey.Key.KeySize.ToString() + " " + MainForm.texts.GetString("bits", MainForm.ci);
            }
            catch
            {
            }
            return str;
        }


        public static string getCertPublicKeyPem(X509Certificate2 cert)
        {
            if (cert == null) return null;

            // Fixed 24-byte prefix placed before the raw key bytes. The cases below patch it at
            // fixed offsets for the 3072 and 4096 sizes and keep the prefix length the same.
            byte[] der = { 0x30, 0x82, 0x01, 0x22, 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00, 0x03, 0x82, 0x01, 0x0F, 0x00 };
            try
            {
                byte[] pubKeyDER;
                // Only 2048, 3072 and 4096 bit keys are handled; any other size returns null.
                switch (cert.PublicKey.Key.KeySize)
                {
                    case 2048:
                        // Total length 294 = 24 prefix bytes + 270 bytes copied from GetPublicKey.
                        // If the key blob is shorter, Array.Copy throws and the catch returns
                        // null.
                        pubKeyDER = new byte[294];
                        Array.Copy(der, pubKeyDER, der.Length);
                        Array.Copy(cert.GetPublicKey(), 0, pubKeyDER, der.Length, (294 - der.Length));
                        break;
                    case 3072:
                        pubKeyDER = new byte[422];
                        Array.Copy(der, pubKeyDER, der.Length);
                        // The 3072 case keeps the prefix length at 24 and rewrites two bytes so
                        // the total becomes 422.
                        pubKeyDER[3] = (byte)0xa2;
                        pubKeyDER[22] = (byte)0x8f;
                        Array.Copy(cert.GetPublicKey(), 0, pubKeyDER, der.Length, (422 - der.Length));
                        break;
                    case 4096:
                        pubKeyDER = new byte[550];
                        Array.Copy(der, pubKeyDER, der.Length);
                        // The 4096 case rewrites four prefix bytes and produces 550 bytes, which
                        // is the only DER length getRSAPublicKey accepts.
                        pubKeyDER[2] = 0x02;
                        pubKeyDER[3] = 0x22;
                        pubKeyDER[21] = 0x02;
                        pubKeyDER[22] = 0x0f;
                        Array.Copy(cert.GetPublicKey(), 0, pubKeyDER, der.Length, (550 - der.Length));
                        break;
                    default:return null;
                }
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.AppendLine("-----BEGIN PUBLIC KEY-----");
                string pubKey64 = Convert.ToBase64String(pubKeyDER);
                int k;
                // Emits full 64-character lines and then the remainder. For 294 bytes the Base64
                // is 392 characters: six full lines and a final line of 8.
                for (k = 0; k < (pubKey64.Length / 64); k++)
                    strBuilder.AppendLine(pubKey64.Substring(k * 64, 64));
                strBuilder.AppendLine(pubKey64.Substring(k * 64));
                strBuilder.Append("-----END PUBLIC KEY-----");
                return strBuilder.ToString();
            }
            catch
            {
                return null;
            }
        }


        public static int getPubKeyLen(string pubKey)
        {
            int keyLen = 0;

            // Returns 0 both for text without PUBLIC KEY markers and for DER that fails to decode,
            // so 0 means "unknown" and not a real length.
            byte[] der = publicKeyPem2Der(pubKey);
            if (der == null)
                return 0;

            try
            {
                // Unwraps the DER TLV into an RSA public key and reports the modulus byte count
                // times 8. Any decode exception leaves keyLen at 0.
                keyLen = (PKCS1Utils.decodeRSAPublicKey(PKCS1Utils.PublicKeyInfo2RSAPublicKey(Asn1TLV.decodeTLV(der)))).n.Length * 8;
            }
            catch
            {
            }

            return keyLen;
        }


        public static int getCertType(X509Certificate2 cert)
        {
            int certType = CERT_TYPE_UNKNOWN;
            bool natural = false, legal = false, code_signing = false;

            // The single pass over the extensions collects three flags used after the chain check:
            // natural, legal and code_signing.
            X509ExtensionEnumerator enumeratorKeyUsage = cert.Extensions.GetEnumerator();
            while (enumeratorKeyUsage.MoveNext())
            {
                X509Extension ext = enumeratorKeyUsage.Current;
                // The hex search runs over the upper-case, unseparated dump of the raw extension,
                // so a marker matches wherever its hex appears.
                if (ext.Oid.Value == "1.3.6.1.5.5.7.1.3" /*Certificate statements*/)
                {
                    if (bin2txt(ext.RawData, true, (char)0).IndexOf("060704008E46010601") >= 0)
                    {
                        natural = true;
                        // Every branch for the statements extension ends the loop, so extensions
                        // that come after it, including a later Extended Key Usage, are not
                        // examined.
                        break;
                    }
                    else if (bin2txt(ext.RawData, true, (char)0).IndexOf("060704008E46010602") >= 0)
                    {
                        legal = true;
                        break;
                    }
                    break;
                }
                else if (ext.Oid.Value == "2.5.29.37" /*Extended Key Usage*/)
                {
                    // Only a code-signing match sets a flag. Other key usages leave code_signing
                    // false, and the loop continues to later extensions.
                    if (bin2txt(ext.RawData, true, (char)0).IndexOf("06082B06010505070303") >= 0)
                    {
                        code_signing = true;
                    }
                }
            }

            try
            {
                X509Chain chain = new X509Chain();
                // Revocation is not checked, so only chain shape matters here. A cyclic or partial
                // chain leaves the type UNKNOWN.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // The Build result is ignored. Only the Cyclic and PartialChain status flags are
                // tested, so chains failing for other reasons such as an untrusted root or expiry
                // still count as complete.
                chain.Build(cert);
                bool chainOk = true;
                foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                {
                    if (chainStatus.Status == X509ChainStatusFlags.Cyclic || chainStatus.Status == X509ChainStatusFlags.PartialChain)
                    {
                        chainOk = false;
                    }
                }
                if (chainOk)
                {
                    // The last chain element is the root. Its thumbprint is lower-cased and
                    // compared without regard to case against two fixed values; a match gives Q
                    // and anything else gives NQ.
                    if (String.Compare(chain.ChainElements[chain.ChainElements.Count - 1].Certificate.GetCertHashString().ToLower(), "a9516fa811535e7345881571066c770cf97f6695", true) == 0)
                    {
                        certType = CERT_TYPE_Q;
                    }
                    else if (String.Compare(chain.ChainElements[chain.ChainElements.Count - 1].Certificate.GetCertHashString().ToLower(), "89cec4842faf401b48d0f21d8043e9a63e7c02d5", true) == 0)
                    {
                        certType = CERT_TYPE_Q;
                    }
                    else
                    {
                        certType = CERT_TYPE_NQ;
                    }
                }
            }
            catch
            {
            }

            if (certType == CERT_TYPE_Q)
            {
                // A Q certificate becomes QNATURAL or QSEAL when the statements marker was found.
                // Natural is tested first, although the loop sets at most one of the two.
                if (natural == true)
                    certType = CERT_TYPE_QNATURAL;
                else if (legal == true)
                    certType = CERT_TYPE_QSEAL;
            }
            else if (code_signing == true)
            {
                certType = CERT_TYPE_NQCODE;
            }

            return certType;
        }


        public static string pkcs10Der2Pem(byte[] der)
        {
            // Same layout as x509CertificateDer2Pem but with CERTIFICATE REQUEST markers.
            return "-----BEGIN CERTIFICATE REQUEST-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE REQUEST-----";
        }


        public static string bin2txt(byte[] bin, bool uppercase, char spaceChar)
        {
            char[] txt;
            // Two characters per byte, plus one for the separator when spaceChar is non-zero. The
            // separator also follows the last byte.
            if (spaceChar == 0)
                txt = new char[bin.Length * 2];
            else
                txt = new char[bin.Length * 3];

            int idx = 0;
            for (int k = 0; k < bin.Length; k++)
            {
                // The high nibble is offset from '0'. Values 10 to 15 land past '9' and are
                // shifted by 7 to reach 'A' to 'F' or by 39 to reach 'a' to 'f'. For example, 0x3C
                // becomes "3C" or "3c".
                txt[idx] = (char)(bin[k] / 16 + '0');
                if (txt[idx] > '9')
                {
                    if (uppercase) txt[idx] = (char)(txt[idx] + 7);
                    else txt[idx] = (char)(txt[idx] + 39);
                }
                idx++;

                // The low nibble goes through the same mapping as the high nibble.
                txt[idx] = (char)(bin[k] % 16 + '0');
                if (txt[idx] > '9')
                {
                    if (uppercase) txt[idx] = (char)(txt[idx] + 7);
                    else txt[idx] = (char)(txt[idx] + 39);
                }
                idx++;

                if (spaceChar != 0)
                {
                    txt[idx] = spaceChar;
                    idx++;
                }
            }
            return new string(txt);
        }


        public static byte[] txt2bin(string txt, bool acceptNonParityString)
        {
            char[] digits = new char[txt.Length];
            int count = 0;

            foreach (char c in txt)
            {
                // Spaces, commas, dashes and semicolons are skipped, so "0A-BC" and "0A BC" parse
                // the same. Any other non-hex character makes the whole result null.
                if (c == ' ' || c == ',' || c == '-' || c == ';')
                    continue;
                if (c >= '0' && c <= '9')
                    digits[count++] = c;
                else if ((c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f'))
                    digits[count++] = Char.ToUpperInvariant(c);
                else
                    return null;
            }

            // An odd digit count is rejected unless acceptNonParityString is set, in which case a
            // leading zero is added. For example, "ABC" becomes "0ABC" and then {0x0A, 0xBC}.
            if (count % 2 == 1)
            {
                if (acceptNonParityString == false) return null;
                char[] padded = new char[count + 1];
                padded[0] = '0';
                Array.Copy(digits, 0, padded, 1, count);
                digits = padded;
                count++;
            }

            // An input made only of separators, or an empty string, gives an empty array instead
            // of null.
            byte[] bin = new byte[count / 2];
            for (int k = 0; k < bin.Length; k++)
            {
                // Letters were upper-cased above, so subtracting 'A' and adding 10 covers both
                // cases.
                int hi = (digits[k * 2] <= '9') ? digits[k * 2] - '0' : digits[k * 2] - 'A' + 10;
                int lo = (digits[k * 2 + 1] <= '9') ? digits[k * 2 + 1] - '0' : digits[k * 2 + 1] - 'A' + 10;
                bin[k] = (byte)((hi << 4) + lo);
            }
            return bin;
        }


        public static byte[] publicKeyPem2Der(string pem)
        {
            // Same marker and offset handling as x509CertificatePem2Obj, but for PUBLIC KEY
            // blocks; it returns the raw DER without parsing it.
            int idxBegin = pem.IndexOf("-----BEGIN PUBLIC KEY-----");
            if (idxBegin == -1) return null;

            int idxEnd = pem.IndexOf("-----END PUBLIC KEY-----");
            if (idxEnd == -1) return null;

            byte[] der;
            try
            {
                der = Convert.FromBase64String(pem.Substring(idxBegin + "-----BEGIN PUBLIC KEY-----".Length + 1, (idxEnd - idxBegin) - ("-----BEGIN PUBLIC KEY-----".Length + 2)));
            }
            catch (Exception)
            {
                return null;
            }

            return der;
        }


        /// <summary>
        /// Certificate template used only by getRSAPublicKey. It is overwritten in place at
        /// dummyCertRSA4kidx with each call's key bytes, so it always holds the last key given.
        /// </summary>
        private static byte[] dummyCertRSA4k =
        {
            0x30,0x82,0x05,0x93,0x30,0x82,0x03,0x7B,0xA0,0x03,0x02,0x01,0x02,0x02,0x14,0x57,0x4E,0x97,
            0x22,0xB6,0xCF,0xB4,0x37,0xC8,0xA3,0xAF,0x56,0xB9,0x81,0xB9,0x5C,0x3A,0x25,0x35,0x99,0x30,
            0x0D,0x06,0x09,0x2A,0x86,0x48,0x86,0xF7,0x0D,0x01,0x01,0x0B,0x05,0x00,0x30,0x2E,0x31,0x0B,
            0x30,0x09,0x06,0x03,0x55,0x04,0x06,0x13,0x02,0x50,0x4C,0x31,0x0F,0x30,0x0D,0x06,0x03,0x55,
            0x04,0x0A,0x13,0x06,0x43,0x65,0x72,0x74,0x75,0x6D,0x31,0x0E,0x30,0x0C,0x06,0x03,0x55,0x04,
            0x03,0x13,0x05,0x64,0x75,0x6D,0x6D,0x79,0x30,0x1E,0x17,0x0D,0x32,0x32,0x30,0x31,0x31,0x33,
            0x31,0x30,0x34,0x37,0x32,0x30,0x5A,0x17,0x0D,0x33,0x32,0x30,0x31,0x31,0x31,0x31,0x30,0x34,
            0x37,0x32,0x30,0x5A,0x30,0x2E,0x31,0x0B,0x30,0x09,0x06,0x03,0x55,0x04,0x06,0x13,0x02,0x50,
            0x4C,0x31,0x0F,0x30,0x0D,0x06,0x03,0x55,0x04,0x0A,0x13,0x06,0x43,0x65,0x72,0x74,0x75,0x6D,
            0x31,0x0E,0x30,0x0C,0x06,0x03,0x55,0x04,0x03,0x13,0x05,0x64,0x75,0x6D,0x6D,0x79,0x30,0x82,
            0x02,0x22,0x30,0x0D,0x06,0x09,0x2A,0x86,0x48,0x86,0xF7,0x0D,0x01,0x01,0x01,0x05,0x00,0x03,
            0x82,0x02,0x0F,0x00,0x30,0x82,0x02,0x0A,0x02,0x82,0x02,0x01,0x00,0xBC,0xFD,0x35,0x2C,0x81,
            0xC0,0x00,0x3D,0x0F,0x7A,0x67,0xD6,0x89,0x5C,0xA5,0xE4,0x2E,0x76,0xEA,0xCD,0x20,0x8C,0x7F,
            0x8E,0xE2,0x6C,0x5C,0xBD,0xEA,0x99,0x11,0xE4,0x81,0xB5,0x83,0x06,0x29,0x38,0xEC,0x1C,0x11,
            0x15,0x49,0xE6,0x2F,0x34,0xF9,0x61,0xEC,0xD1,0x41,0x14,0x48,0xC5,0x89,0x77,0x6D,0xC6,0xD6,
            0xCB,0x17,0x29,0x41,0xBD,0xEF,0xE5,0x9B,0xE4,0x10,0x02,0x80,0x7B,0x0D,0x76,0x92,0x15,0xD3,
            0xE4,0xBA,0x46,0x35,0xC6,0xBF,0x87,0x42,0x45,0x4C,0x62,0x9D,0xAC,0x34,0x30,0x54,0xED,0x70,
            0x2F,0x83,0x1B,0xF3,0x18,0xEA,0x06,0x75,0x2A,0xCA,0xEF,0x32,0x95,0x56,0x20,0x21,0x52,0x8B,
            0xAD,0x7B,0x26,0x70,0x9F,0xA6,0x47,0x50,0xB0,0xD1,0x97,0x9D,0x9F,0x6A,0x3E,0x1F,0xA0,0x25,
            0x1E,0x02,0x57,0x08,0x97,0x4A,0xAB,0x38,0xD9,0x43,0xF1,0xEA,0xC9,0xD0,0x31,0x18,0xDD,0x8F,
            0x1B,0x32,0x77,0x7F,0x79,0x19,0xA9,0xA4,0x0D,0xD9,0xDD,0xA1,0xBD,0x8C,0x02,0x69,0x98,0xFB,
            0x9D,0x9E,0x6D,0x95,0xEC,0x34,0x28,0xE7,0x32,0x94,0x09,0x86,0x37,0x8E,0x53,0x3C,0x92,0xBF,
            0x18,0x34,0xEC,0x5E,0x40,0xBF,0xCD,0x93,0xF6,0x80,0x8D,0xF9,0x81,0x18,0x93,0xBA,0x7F,0xCA,
            0x1D,0xBB,0x46,0x4F,0x66,0x3F,0xD8,0xD8,0x66,0x76,0x0F,0xD8,0x9A,0x50,0x7A,0xE9,0xE6,0xC1,
            0x59,0xDD,0xD3,0x38,0x9E,0x28,0xA7,0x42,0x8F,0xE9,0x34,0x37,0xFC,0x62,0xB8,0x34,0x44,0x0A,
            0xC1,0xFA,0x13,0xE5,0x75,0x68,0x7C,0x2D,0x05,0x70,0x09,0x57,0x85,0x34,0xEA,0x18,0x69,0x7F,
            0x56,0x50,0x0E,0xE1,0xFA,0x2C,0x69,0x8D,0x17,0x78,0x03,0x7E,0xB7,0x53,0x86,0x09,0x3C,0x76,
            0x71,0x50,0x7D,0x14,0xCB,0x19,0x53,0xE5,0x63,0x8F,0x17,0x06,0x6E,0xB6,0x6D,0x82,0x7B,0x17,
            0x5E,0xA5,0x15,0xD2,0x1C,0x2A,0x0B,0x29,0xE0,0x23,0x7C,0x92,0xAE,0xF0,0x4C,0xB2,0x64,0x2E,
            0xBC,0x51,0x7C,0x95,0x23,0xB8,0x5B,0x02,0x93,0xCE,0xB0,0x9F,0x1D,0xEE,0x6E,0xE9,0x05,0x11,
            0x1A,0x45,0x10,0x35,0xE2,0x19,0x05,0xE8,0xE1,0x7F,0xB3,0xDE,0x41,0x8F,0x12,0x48,0x30,0xD2,
            0x51,0x40,0x3A,0x70,0xCC,0x10,0x2B,0xEF,0x91,0xFE,0xDA,0xBC,0x68,0xB3,0xE6,0x0F,0xFB,0x32,
            0xC0,0xB1,0x5D,0x66,0xF7,0xF9,0x26,0x0E,0xE9,0xF1,0x14,0xC4,0x26,0x6C,0x61,0xE3,0xAB,0x57,
            0x89,0xB6,0x94,0xB8,0x3C,0xC6,0x18,0xBA,0x30,0x8B,0xE3,0x69,0x54,0x59,0xEE,0xD2,0x7C,0x4B,
            0x13,0x75,0x18,0x70,0x02,0x34,0xE4,0xCF,0x37,0x17,0x68,0x97,0x50,0x56,0xA1,0xC8,0x65,0x87,
            0xF5,0xF3,0xEF,0x1D,0x2F,0xED,0x4B,0x64,0xC7,0x0B,0x67,0x3B,0xDF,0x73,0x2A,0x33,0x47,0xD9,
            0x34,0x23,0xEC,0x7A,0xA0,0x4B,0xE3,0xF6,0xAF,0x01,0xA8,0x62,0x1B,0xA8,0x90,0x92,0xC8,0x37,
            0x80,0x96,0x70,0x45,0xB8,0xFD,0x95,0x65,0x8B,0x52,0xA2,0xCD,0x80,0xD2,0xC1,0xD0,0xA8,0x6C,
            0x68,0x5C,0x6E,0xE4,0x9C,0xF5,0x00,0x8E,0xC3,0x9B,0x92,0xFB,0xAD,0xC1,0xE8,0x30,0xB6,0x9A,
            0xAF,0x92,0xFD,0xBA,0x2C,0x8E,0xC3,0xC8,0xD2,0x74,0xB9,0x1F,0xC8,0xA0,0x04,0x91,0xB7,0xD5,
            0x0E,0xE0,0x31,0x02,0x03,0x01,0x00,0x01,0xA3,0x81,0xA8,0x30,0x81,0xA5,0x30,0x1D,0x06,0x03,
            0x55,0x1D,0x0E,0x04,0x16,0x04,0x14,0x47,0x46,0x48,0x95,0xF8,0xB8,0xCC,0x9C,0x90,0x5A,0x5D,
            0x74,0xF8,0xE5,0xC4,0xAC,0x20,0xCC,0x7F,0xB5,0x30,0x69,0x06,0x03,0x55,0x1D,0x23,0x04,0x62,
            0x30,0x60,0x80,0x14,0x47,0x46,0x48,0x95,0xF8,0xB8,0xCC,0x9C,0x90,0x5A,0x5D,0x74,0xF8,0xE5,
            0xC4,0xAC,0x20,0xCC,0x7F,0xB5,0xA1,0x32,0xA4,0x30,0x30,0x2E,0x31,0x0B,0x30,0x09,0x06,0x03,
            0x55,0x04,0x06,0x13,0x02,0x50,0x4C,0x31,0x0F,0x30,0x0D,0x06,0x03,0x55,0x04,0x0A,0x13,0x06,
            0x43,0x65,0x72,0x74,0x75,0x6D,0x31,0x0E,0x30,0x0C,0x06,0x03,0x55,0x04,0x03,0x13,0x05,0x64,
            0x75,0x6D,0x6D,0x79,0x82,0x14,0x57,0x4E,0x97,0x22,0xB6,0xCF,0xB4,0x37,0xC8,0xA3,0xAF,0x56,
            0xB9,0x81,0xB9,0x5C,0x3A,0x25,0x35,0x99,0x30,0x0C,0x06,0x03,0x55,0x1D,0x13,0x04,0x05,0x30,
            0x03,0x01,0x01,0xFF,0x30,0x0B,0x06,0x03,0x55,0x1D,0x0F,0x04,0x04,0x03,0x02,0x01,0x06,0x30,
            0x0D,0x06,0x09,0x2A,0x86,0x48,0x86,0xF7,0x0D,0x01,0x01,0x0B,0x05,0x00,0x03,0x82,0x02,0x01,
            0x00,0x7E,0xC5,0xA4,0x82,0x6A,0xBA,0x7F,0xBB,0x04,0xA2,0xDB,0x04,0xB1,0xD2,0x04,0xE2,0x45,
            0x4D,0x59,0xD0,0x87,0x85,0x65,0xB4,0x8E,0xFC,0xE9,0x59,0xC7,0xB6,0x27,0x8B,0x2B,0xFE,0x1B,
            0xF0,0x40,0x6C,0x76,0x8D,0xE1,0xE4,0x25,0x6B,0x3B,0x0D,0xE6,0x50,0x8C,0x69,0x45,0x53,0x74,
            0x62,0x5D,0x83,0x09,0xDD,0xB8,0xC9,0xCB,0x37,0xEF,0x5D,0x0B,0x2E,0x9C,0xE8,0x48,0xF0,0x03,
            0xA4,0x12,0xD7,0x73,0x67,0xC0,0x70,0x73,0x6F,0x78,0x56,0x40,0x9F,0x35,0x5E,0xAB,0xE2,0xF6,
            0x45,0xD6,0xE7,0x2A,0xED,0x26,0xFF,0x4E,0xBD,0x63,0x64,0x7B,0xC2,0xD1,0xD4,0x25,0xDA,0xFF,
            0x31,0x76,0x8F,0xF0,0x06,0x52,0x32,0x67,0x82,0x83,0x89,0x7F,0xBA,0x3D,0x65,0xB4,0xB7,0x23,
            0xB0,0xDE,0xAA,0x62,0x30,0xB0,0x26,0x7B,0x0D,0x47,0x2D,0x34,0x71,0xC0,0xFE,0xAB,0x62,0xF7,
            0x05,0x5A,0x08,0xD8,0xDA,0x17,0x1F,0x39,0xAD,0x27,0xAA,0x14,0xC6,0x9E,0xEB,0x7B,0xFC,0xB5,
            0x47,0x55,0xC9,0x26,0x49,0x69,0xA7,0xA9,0x67,0x50,0xE3,0xF1,0x7C,0xF4,0xE3,0x06,0x48,0x31,
            0x2E,0x76,0x75,0xFB,0xBB,0xCD,0xD6,0xC2,0xF5,0xD6,0x47,0x53,0x3A,0xEB,0x65,0x81,0x12,0xDA,
            0xC4,0x75,0x7C,0x03,0x4B,0xBA,0x30,0x46,0x13,0x5A,0x70,0xBE,0x51,0x2F,0x31,0xDD,0x41,0xD4,
            0x52,0xA9,0xB0,0x3C,0x22,0x30,0x9F,0x02,0x36,0xC4,0x0F,0x0A,0x95,0x5A,0xA4,0x1E,0x18,0x2B,
            0x3A,0xC4,0x5D,0x4E,0x48,0xD2,0x28,0x53,0xCB,0xD9,0x75,0x2D,0x34,0x9E,0x86,0x37,0x76,0x5B,
            0xE3,0x57,0x38,0xCB,0xCA,0x71,0x14,0xA3,0x6A,0xD1,0x79,0xAB,0x02,0x39,0x47,0xA3,0xA6,0xC6,
            0xE3,0x7E,0xF7,0xC0,0x0D,0x1E,0x9A,0xE6,0xF5,0x7C,0x4D,0xF1,0x41,0x66,0x24,0x72,0x6E,0x8E,
            0xCA,0x77,0x05,0x7E,0x5B,0xDA,0xDD,0x21,0x7C,0x5D,0x49,0xCE,0x62,0x88,0xB3,0x81,0xCE,0x20,
            0xE1,0xD5,0x77,0x95,0x20,0xEB,0x3D,0xB7,0xC6,0x58,0x84,0x95,0xE7,0x33,0xFB,0x1D,0x52,0xEE,
            0xAA,0xF6,0x0B,0x87,0xFA,0xB2,0xF0,0xC3,0xF0,0xB4,0x40,0xC1,0x75,0xB2,0x58,0xE0,0x79,0xDC,
            0xBF,0xA6,0xEB,0x9F,0x88,0xA4,0x72,0xC2,0x5D,0x83,0x50,0x6D,0xD7,0xF0,0x43,0xB6,0x51,0x76,
            0x9A,0x31,0x45,0xBA,0xC4,0x56,0x17,0x18,0x1E,0x7C,0xD6,0x5B,0x37,0x97,0xF8,0xD1,0x66,0xA4,
            0x10,0xFA,0xE2,0x17,0x07,0x5C,0x05,0xAE,0x66,0x1A,0xE9,0x65,0xFC,0xFC,0x64,0x3D,0x3B,0xEA,
            0xB2,0x8E,0x49,0x7D,0x03,0xF0,0x93,0xCE,0x44,0xA1,0x28,0x46,0x44,0xF7,0x73,0xCE,0xF8,0x2C,
            0x24,0x37,0xC9,0xC0,0x4B,0x3D,0xD2,0x50,0xA8,0x3D,0xB9,0xCF,0xD7,0xAA,0xF6,0x74,0xD8,0xB8,
            0xAD,0x61,0x36,0x86,0xAD,0x2E,0xBE,0xDB,0x29,0x8E,0xBC,0xFA,0xDD,0x8C,0x57,0xF8,0x12,0x05,
            0x48,0xA9,0x80,0x37,0x7F,0xBC,0x40,0x6B,0x4F,0x0B,0x6B,0xEE,0xA1,0x58,0xF5,0x09,0x1F,0xBE,
            0x0C,0x47,0xE3,0x90,0x66,0xFD,0x90,0x47,0x51,0xDF,0xF1,0x9A,0x09,0x08,0xC1,0xF8,0x6B,0xB8,
            0xF0,0xA7,0x4F,0x18,0xAC,0x4F,0xE5,0xD1,0xE1,0xE9,0xE3,0x69,0x57,0xDD,0xEF,0x54,0xC7,0x90,
            0x97,0x39,0xA2,0x97,0x15,0x24,0xF3,0x1A,0xF1
        };

        #region CSP/KSP
        public static bool isCspAvailable()
        {
            IntPtr hProv = IntPtr.Zero;

            // Probes the named CSP with a null container. On success the handle is released right
            // away, so the call only reports availability.
            bool result = CryptAcquireContextW(ref hProv, IntPtr.Zero, CloudData.cspName, 1, 0xF0000000);

            if (result == true)
                CryptReleaseContext(hProv, 0);
            
            return result;
        }


        public static void cspUnregisterCertificates()
        {
            try
            {
                // Both stores are cleared. If the CSP call throws, the KSP call still runs.
                cspUnregisterAllCerts();
            }
            catch
            {
            }
            try
            {
                kspUnregisterAllCerts();
            }
            catch
            {
            }
        }


        private static void cspRegisterCertificate(X509Certificate2 cert)
        {
            // The KSP is used when configured, when the CSP cannot be acquired, or when the
            // certificate key is not RSA. An exception while reading the key algorithm also
            // selects the KSP.
            bool useKsp = Config.getUseKsp();
            if (useKsp == false)
            {
                if (CloudData.isCspAvailable() == false)
                {
                    useKsp = true;
                }
                else
                {
                    try
                    {
                        if (cert.GetKeyAlgorithm() != "1.2.840.113549.1.1.1") /*rsaEncryption*/
                            useKsp = true;
                    }
                    catch
                    {
                        useKsp = true;
                    }
                }
            }

            // Errors from the native register calls are swallowed, so a failed registration is
            // silent for the caller.
            try
            {
                if (useKsp == true)
                {
                    kspRegisterCertificate(cert.RawData, cert.RawData.Length);
                }
                else
                {
                    cspRegisterCertificate(cert.RawData, cert.RawData.Length);
                }
            }
            catch
            {
            }

        }


        public static void cspRegisterCertificate(string certPem)
        {
            X509Certificate2 cert;

            try
            {
                // x509CertificatePem2Obj returns null instead of throwing, so bad PEM reaches the
                // overload below as a null certificate. There its RawData access throws and is
                // swallowed, and nothing is registered.
                cert = CloudData.x509CertificatePem2Obj(certPem);
            }
            catch
            {
                return;
            }

            CloudData.cspRegisterCertificate(cert);
        }
        

        public static void cspUnregisterCertificate(string certPem)
        {
            // Removal targets both providers whichever was used to register. The inner try lets
            // the KSP call run even if the CSP call fails, and the outer catch hides any KSP
            // failure or a null certificate.
            try
            {
                X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certPem);
                try
                {
                    cspUnregisterCertificate(cert.RawData, cert.RawData.Length);
                }
                catch
                {
                }
                kspUnregisterCertificate(cert.RawData, cert.RawData.Length);
            }
            catch
            {
            }
        }
        #endregion CSP/KSP


        #region utils
        public static string getPemFingerprint(string pem)
        {
            try
            {
                // Skips the BEGIN marker line by cutting at its first newline, then stops at END.
                // Any label works, so certificates, requests and public keys are all accepted.
                string str = pem.Substring(pem.IndexOf("-----BEGIN"));
                str = str.Substring(str.IndexOf("\n") + 1);
                str = str.Substring(0, str.IndexOf("-----END"));
                // Both LF and CR are removed so CRLF and LF files give the same fingerprint.
                str = str.Replace("\n", string.Empty);
                str = str.Replace("\r", string.Empty);
                // SHA-1 of the decoded DER as 40 lower-case hex characters without separators. Any
                // missing marker or bad Base64 gives null.
                return CloudData.bin2txt(new SHA1CryptoServiceProvider().ComputeHash(Convert.FromBase64String(str)), true, (char)0).ToLower();
            }
            catch
            {
                return null;
            }
        }


        public static RSA getRSAPublicKey(string pem)
        {
            X509Certificate2 cert = null;

            try
            {
                byte[] der = publicKeyPem2Der(pem);
                // Only the 550-byte DER produced for 4096-bit keys fits the template; other
                // lengths return null. Text without markers leaves der null, and the resulting
                // exception also returns null.
                if (der.Length != 550)
                    return null;

                // Writes the key into the shared static template at a fixed offset, then parses
                // the patched template as a certificate to obtain an RSA object.
                Array.Copy(der, 0, dummyCertRSA4k, dummyCertRSA4kidx, der.Length);

                cert = new X509Certificate2(dummyCertRSA4k);
            }
            catch (Exception)
            {
                return null;
            }

            // The key comes from the patched template, not from any real certificate the caller
            // holds.
            return cert.GetRSAPublicKey();
        }
        #endregion utils


        #region versions check
        static string pkcsFileName = "SimplySignPKCS.dll";
        static string cspFileName = "SimplySignCSP.dll";
        static string cspName = "SimplySign CSP";
        static string kspFileName = "SimplySignKSP.dll";
        static string kspName = "SimplySign KSP";
        /// <summary>
        /// Appended to a CSP or KSP version when the provider could not be opened by name, so "U"
        /// at the end of a version means the file exists but is not registered.
        /// </summary>
        static string cspUnregistered = "U";
        /// <summary>
        /// Every key in the table from getFilesVersions ends with one of these suffixes, and
        /// getMiddlewareFilesVersionString looks entries up with the same suffixes.
        /// </summary>
        static string bit32Suffix = " [32-bit]";
        static string bit64Suffix = " [64-bit]";


        private static string getMiddlewareFileVersion(string file, string[][] vers)
        {
            for (int k = 0; k < vers.Length; k++)
            {
                if (vers[k][0] == file)
                    return vers[k][1];
            }
            return "<none>";
        }

        
        /// <summary>
        /// Each line has the 64-bit version first and the 32-bit version second. The lookups use
        /// suffixed names, as getFilesVersions produces them.
        /// </summary>
        public static string getMiddlewareFilesVersionString()
        {
            StringBuilder strBuilder = new StringBuilder();

            // Built once and used for all six lookups below.
            string[][] vers = getFilesVersions();

            strBuilder.Append(pkcsFileName + ": ");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(pkcsFileName + bit64Suffix, vers) + ";");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(pkcsFileName + bit32Suffix, vers) + "\n");

            strBuilder.Append(cspFileName + ": ");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(cspFileName + bit64Suffix, vers) + ";");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(cspFileName + bit32Suffix, vers) + "\n");

            strBuilder.Append(kspFileName + ": ");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(kspFileName + bit64Suffix, vers) + ";");
            strBuilder.Append(CloudData.getMiddlewareFileVersion(kspFileName + bit32Suffix, vers) + "\n");

            return strBuilder.ToString();
        }


        public static string[][] getFilesVersions()
        {
            ArrayList list = new ArrayList();

            // The first entry is always the running executable's own name and assembly version,
            // tagged with the process bitness.
            if (Environment.Is64BitProcess)
            {
                list.Add(new string[] { System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe" + bit64Suffix, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() });
            }
            else
            {
                list.Add(new string[] { System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe" + bit32Suffix, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() });
            }

            // A 64-bit process reads native copies from SystemDirectory and 32-bit copies from the
            // SystemX86 folder. Only native copies are checked for provider registration, since
            // this process can open only its own bitness.
            if (Environment.Is64BitProcess)
            {
                try
                {
                    FileVersionInfo PKCS = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.pkcsFileName);
                    list.Add(new string[] { CloudData.pkcsFileName + bit64Suffix, PKCS.FileVersion });
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo CSP = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.cspFileName);
                    IntPtr phProv = IntPtr.Zero;
                    // Success means the CSP is registered under cspName. Failure still records the
                    // file version but marks it with the unregistered suffix.
                    if (CryptAcquireContextA(ref phProv, null, cspName, 1, 0xF0000000) == true)
                    {
                        //release with same flags 
                        CryptReleaseContext(phProv, 0);
                        list.Add(new string[] { CloudData.cspFileName + bit64Suffix, CSP.FileVersion });
                    }
                    else
                    {
                        list.Add(new string[] { CloudData.cspFileName + bit64Suffix, CSP.FileVersion + cspUnregistered });
                    }
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo KSP = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.kspFileName);
                    IntPtr phProv = IntPtr.Zero;
                    // Zero from NCryptOpenStorageProvider means the KSP is registered; any other
                    // code gets the unregistered suffix.
                    if (NCryptOpenStorageProvider(ref phProv, kspName, 0) == 0)
                    {
                        NCryptFreeObject(phProv);
                        list.Add(new string[] { CloudData.kspFileName + bit64Suffix, KSP.FileVersion });
                    }
                    else
                    {
                        list.Add(new string[] { CloudData.kspFileName + bit64Suffix, KSP.FileVersion + cspUnregistered });
                    }
                }
                catch
                {
                }
                try
                {
                    // The 32-bit copies are reported by file version only; no registration check
                    // is done for them.
                    FileVersionInfo PKCS = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + CloudData.pkcsFileName);
                    list.Add(new string[] { CloudData.pkcsFileName + bit32Suffix, PKCS.FileVersion });
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo CSP = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + CloudData.cspFileName);
                    list.Add(new string[] { CloudData.cspFileName + bit32Suffix, CSP.FileVersion });
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo KSP = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + CloudData.kspFileName);
                    list.Add(new string[] { CloudData.kspFileName + bit32Suffix, KSP.FileVersion });
                }
                catch
                {
                }
            }
            else
            {
                // A 32-bit process sees only its own system folder, so every entry gets the 32-bit
                // suffix.
                try
                {
                    FileVersionInfo PKCS = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.pkcsFileName);
                    list.Add(new string[] { CloudData.pkcsFileName + bit32Suffix, PKCS.FileVersion });
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo CSP = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.cspFileName);
                    IntPtr phProv = IntPtr.Zero;
                    if (CryptAcquireContextA(ref phProv, null, cspName, 1, 0xF0000000) == true)
                    {
                        // release with same flags 
                        CryptReleaseContext(phProv, 0);
                        list.Add(new string[] { CloudData.cspFileName + bit32Suffix, CSP.FileVersion });
                    }
                    else
                    {
                        list.Add(new string[] { CloudData.cspFileName + bit32Suffix, CSP.FileVersion + cspUnregistered });
                    }
                }
                catch
                {
                }
                try
                {
                    FileVersionInfo KSP = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + CloudData.kspFileName);
                    IntPtr phProv = IntPtr.Zero;
                    if (NCryptOpenStorageProvider(ref phProv, kspName, 0) == 0)
                    {
                        NCryptFreeObject(phProv);
                        list.Add(new string[] { CloudData.kspFileName + bit32Suffix, KSP.FileVersion });
                    }
                    else
                    {
                        list.Add(new string[] { CloudData.kspFileName + bit32Suffix, KSP.FileVersion + cspUnregistered });
                    }
                }
                catch
                {
                }
            }

            // Each element is a two-item array holding the suffixed name and its version string.
            return (string[][])list.ToArray(typeof(string[]));
        }
        #endregion versions check
        

        #region valid input checkers
        public static bool isValidEmail(string email)
        {
            try
            {
                // MailAddress throws on unparseable text, which is turned into false.
                var addr = new System.Net.Mail.MailAddress(email);
                // Requiring Address to equal the input rejects forms that parse but carry extra
                // text, such as a display name with the address in angle brackets.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Groups the last six characters into threes from the right, with at most two spaces. For
        /// example, "1234567" becomes "1 234 567", and "12345678901" becomes "12345 678 901". A
        /// null val throws.
        /// </summary>
        public static string formatValue(string val)
        {
            string temp = val;
            if (temp.Length > 6)
                temp = temp.Insert(temp.Length - 6, " ");
            if (temp.Length > 3)
                temp = temp.Insert(temp.Length - 3, " ");
            return temp;
        }



        public static bool isPinFormatValid(string hexedPin, int max_pin_bytes, int min_pin_bytes)
        {
            bool retVal = false;
            if (hexedPin == null) return retVal;

            byte[] newPin = null;
            // The PIN arrives as hex. Odd digit counts and non-hex characters are rejected because
            // non-parity input is not accepted.
            newPin = CloudData.txt2bin(hexedPin, false);
            if (newPin == null) return retVal;

            // The maximum is checked on decoded bytes before UTF-8 decoding.
            if (newPin.Length > max_pin_bytes) return retVal;

            try
            {
                string pinStr = Encoding.UTF8.GetString(newPin);
                // The minimum is compared with the decoded character count, not the byte count.
                // For example, "313233" decodes to "123" and passes for min_pin_bytes up to 3.
                if (pinStr.Length >= min_pin_bytes)
                {
                    retVal = true;
                    // Any character below a space, such as a control character or NUL, makes the
                    // PIN invalid.
                    foreach (char c in pinStr)
                        if (c < ' ')
                            retVal = false;
                }
            }
            catch
            {
            }

            return retVal;
        }
		#endregion valid input checkers


		#region fake certificate for 4k public key
		private static int dummyCertRSA4kidx = 178;

		#endregion fake certificate for 4k public key


		#region misc
		/*
		    return process title or process path/file name or null if process does not exist
		*/
		public static string getProcessName(int processID)
        {
            string lastName = null;

            try
            {
                // Any exception, such as a process that no longer exists or a module that cannot
                // be read, leaves lastName null.
                using (Process process = Process.GetProcessById(processID))
                {
                    // A non-empty window title is preferred. The main module's full path is used
                    // only when there is no title.
                    if ((process.MainWindowTitle != null) && (process.MainWindowTitle != ""))
                        lastName = process.MainWindowTitle;
                    if ((lastName == null) && (process.MainModule != null) && (process.MainModule.FileName != null) && (process.MainModule.FileName != ""))
                        lastName = process.MainModule.FileName;
                }
            }
            catch
            {
            }

            return lastName;
        }


        public static bool parseOtpAuthSeed(string seedFileName)
        {
            // Cleared first so that a successful call leaves no earlier error text behind.
            Config.otpAuthException = "";

            try
            {
                using (StreamReader inFile = new StreamReader(seedFileName, Encoding.UTF8))
                {
                    // The whole file is read as UTF-8 and handed to QRData. Any read or parse
                    // exception is stored as text and turns into false.
                    Config.otpAuthData = new QRData(inFile.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Config.otpAuthException = e.ToString();
                return false;
            }

            return true;
        }

        public static string jsonRemoveWhitespaces(string json)
        {
            StringBuilder s = new StringBuilder(json.Length);
            // Tracks whether the scan is inside a string and whether the previous character was a
            // backslash, so quoted whitespace is kept.
            bool inString = false;
            bool inEscape = false;

            foreach (char c in json)
            {
                if (inString == true)
                {
                    if (inEscape == true)
                    {
                        inEscape = false;
                    }
                    else 
                    {
                        if (c == '\\')
                        {
                            inEscape = true;
                        }
                        else if (c == '"')
                        {
                            inString = false;
                        }
                    }
                }
                else
                {
                    // http://www.ecma-international.org/ecma-262/5.1/#sec-15.12.1
                    if (c == '\u0009' || c == '\u000A' || c == '\u000D' || c == '\u0020')
                    {
                        continue;
                    }
                    else if (c == '"')
                    {
                        inString = true;
                    }
                }

                s.Append(c);
            }

            // Input that ends inside a string or right after a backslash throws instead of
            // returning a truncated result.
            if (inEscape || inString) throw new Exception("invalid JSON syntax: " + json);

            return s.ToString();
        }


        private static int jsonGetEndOfTableIndex(string json, int idx, char tableCharStart, char tableCharEnd)
        {
            // Starts scanning just after the opening character at depth zero. Each nested opening
            // character increments the depth and each closing one decrements it, so the first
            // closing character found at depth zero is the match.
            int depth = 0; //controls nested tables
            bool inString = false;
            bool inEscape = false;

            for (int k = idx; k < json.Length; k++)
            {
                // Brackets inside quoted strings are skipped, with escaped quotes handled, so a
                // value like "a}b" does not end the table early.
                if (inString == true)
                {
                    if (inEscape == true)
                    {
                        inEscape = false;
                    }
                    else
                    {
                        if (json[k] == '\\')
                        {
                            inEscape = true;
                        }
                        else if (json[k] == '"')
                        {
                            inString = false;
                        }
                    }
                }
                else
                {
                    if (json[k] == tableCharStart)
                    {
                        depth++;
                    }
                    else if (json[k] == tableCharEnd)
                    {
                        if (depth == 0)
                            return k;
                        depth--;
                    }
                    else if (json[k] == '"')
                    {
                        inString = true;
                    }
                }
            }

            // -1 means no matching close was found before the end of the text.
            return -1;
        }
        

        public static string jsonGetStringValue(string response, string valueName)
        {
            if (response == null)
                return null;

            // The key match ignores case and needs the colon right after the closing quote, so
            // whitespace must already be stripped. The first occurrence anywhere wins, including
            // one nested in another object.
            int idxBegin = response.IndexOf("\"" + valueName + "\":", StringComparison.OrdinalIgnoreCase);

            if (idxBegin == -1)
                return null;

            if (response.Length < idxBegin + valueName.Length + 4)
                return null;

            // Skips the key plus its two quotes and colon. For example, in {"a":"x"} with key "a",
            // the match is at index 1, idxBegin becomes 5 at the opening quote, the closing quote
            // is found at 7, and "x" is returned.
            idxBegin += valueName.Length + 3;
            int idxEnd = idxBegin + 1;

            if (response[idxBegin] == '"')
            {
                idxEnd = response.IndexOf('"', idxEnd);
                // A quote directly after a backslash is treated as escaped and skipped. The text
                // is returned still escaped, without unescaping.
                while (idxEnd != -1 && response[idxEnd - 1] == '\\')
                    idxEnd = response.IndexOf('"', idxEnd + 1);
                if (idxEnd == -1)
                    return null;
                return response.Substring(idxBegin + 1, idxEnd - (idxBegin + 1));
            }
            else if (response[idxBegin] == '{')
            {
                // For objects and arrays the inner text is returned without the outer braces or
                // brackets; null means the table was not closed.
                idxEnd = jsonGetEndOfTableIndex(response, idxBegin + 1, '{', '}');
                if (idxEnd == -1)
                    return null;
                return response.Substring(idxBegin + 1, idxEnd - (idxBegin + 1));
            }
            else if (response[idxBegin] == '[')
            {
                idxEnd = jsonGetEndOfTableIndex(response, idxBegin + 1, '[', ']');
                if (idxEnd == -1)
                    return null;
                return response.Substring(idxBegin + 1, idxEnd - (idxBegin + 1));
            }
            else
            {
                // Bare values such as numbers or true and false extend over ASCII letters and
                // digits only. The first character is always taken, so "-12" is kept whole but
                // "1.5" stops at the dot and gives "1".
                while (response.Length > idxEnd)
                {
                    if ((response[idxEnd] < '0') || ((response[idxEnd] > '9') && (response[idxEnd] < 'A')) || ((response[idxEnd] > 'Z') && (response[idxEnd] < 'a')) || (response[idxEnd] > 'z'))
                        break;
                    idxEnd++;
                }
            }
           
            return response.Substring(idxBegin, idxEnd - idxBegin);
        }


        /// <summary>
        /// One key and value pair read by jsonGetStringMap, both kept as plain strings.
        /// </summary>
        public class JsonStringMAP
        {
            public string id;
            public string value;
            public JsonStringMAP(string id, string value)
            {
                this.id = id;
                this.value = value;
            }
        }

        public static bool jsonGetStringMap(string response, string valueName, out JsonStringMAP[] map)
        {
            map = null;

            if (response == null)
                return false;

            // Only a value that starts with an object, written with no whitespace, is accepted.
            int idxBegin = response.IndexOf("\"" + valueName + "\":{", StringComparison.OrdinalIgnoreCase);

            if (idxBegin == -1)
                return false;

            if (response.Length < idxBegin + valueName.Length + 5)
                return false;

            idxBegin += valueName.Length + 4;
            // The object ends at the first closing brace, so nested objects are not supported and
            // cut the map short.
            int idxEnd = response.IndexOf('}', idxBegin);
            if (idxEnd == -1)
                return false;

            // Quotes are removed and the text is split on colons and commas. A key or value that
            // itself contains ':' or ',' shifts the pairing or makes the count odd.
            string[] tokens = response.Substring(idxBegin, idxEnd - idxBegin).Replace("\"", "").Split(new char[] { ':', ',' });
            if (tokens.Length == 0) return false;
            // An odd token count fails. This includes an empty object, where splitting "" gives a
            // single empty token.
            if (tokens.Length % 2 == 1) return false;

            map = new JsonStringMAP[tokens.Length / 2];
            for (int k = 0; k < tokens.Length / 2; k++)
                map[k] = new JsonStringMAP(tokens[2 * k], tokens[2 * k + 1]);

            return true;
        }


        public static bool jsonGetBoolValue(string response, string valueName, out bool value)
        {
            value = false;
            if (response == null)
                return false;

            int idxBegin = response.IndexOf("\"" + valueName + "\":", StringComparison.OrdinalIgnoreCase);

            if (idxBegin == -1)
                return false;

            if (response.Length < idxBegin + valueName.Length + 4)
                return false;

            // Skips the key, its quotes and the colon, then reads up to the next ',', '}' or ']'.
            idxBegin += valueName.Length + 3;
            int idxEnd = idxBegin + 1;

            while (response.Length - 1 >= idxEnd)
            {
                if ((response[idxEnd] == ',') || (response[idxEnd] == '}') || (response[idxEnd] == ']'))
                    break;
                idxEnd++;
            }

            string bVal = response.Substring(idxBegin, idxEnd - idxBegin).TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ' }); ;

            // Accepts "true" or "false" in any case, with surrounding spaces trimmed. The return
            // value reports whether parsing worked, and the out value carries the boolean.
            if (bVal.ToLower() == "false")
            {
                return true;
            }
            else if (bVal.ToLower() == "true")
            {
                value = true;
                return true;
            }
            return false;
        }


        public static bool jsonGetIntegerValue(string response, string valueName, out int value)
        {
            value = 0;
            if (response == null)
                return false;

            int idxBegin = response.IndexOf("\"" + valueName + "\":", StringComparison.OrdinalIgnoreCase);

            if (idxBegin == -1)
                return false;

            if (response.Length < idxBegin + valueName.Length + 4)
                return false;

            idxBegin += valueName.Length + 3;
            // Uses the same slicing as jsonGetBoolValue, so a quoted number keeps its quotes and
            // fails conversion.
            int idxEnd = idxBegin + 1;

            while (response.Length - 1 >= idxEnd)
            {
                if ((response[idxEnd] == ',') || (response[idxEnd] == '}') || (response[idxEnd] == ']'))
                    break;
                idxEnd++;
            }

            string iVal = response.Substring(idxBegin, idxEnd - idxBegin).TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ' }); ;

            try
            {
                // Convert.ToInt32 throws on non-numeric text and on values outside the int range;
                // both return false with value left at 0.
                value = Convert.ToInt32(iVal);
            }
            catch
            {
                return false;
            }

            return true;
        }


        public static string[] jsonGetStringTable(string response)
        {
            if (response == null)
                return null;

            List<string> list = new List<string>();
            int idxEnd;
            // Each pass finds the next opening brace and jumps to its matching close, so only
            // top-level objects are collected. For example, [{a},{b:{c}}] gives "a" and "b:{c}".
            for (int idxBegin = 0; idxBegin < response.Length; idxBegin = idxEnd)
            {
                idxBegin = response.IndexOf("{", idxBegin);
                if (idxBegin == -1)
                    break;
                idxEnd = jsonGetEndOfTableIndex(response, idxBegin + 1, '{', '}');
                if (idxEnd == -1)
                    break;
                // Stores the object body without its braces. An unclosed object stops the scan and
                // keeps what was collected so far.
                list.Add(response.Substring(idxBegin + 1, idxEnd - idxBegin - 1));
            }

            return list.ToArray();
        }
        

        public static bool parseOtpAuthConfig(string configFileName)
        {
            Config.otpAuthException = "";

            try
            {
                string json;
                using (StreamReader inFile = new StreamReader(configFileName, Encoding.UTF8))
                {
                    // Whitespace is stripped first because the key lookups need "key": with no
                    // spaces.
                    json = CloudData.jsonRemoveWhitespaces(inFile.ReadToEnd());
                }

                // Fields are assigned to Config one by one, so when a later field is missing the
                // earlier ones keep their new values while the call returns false.
                Config.otpAuthUserId = CloudData.jsonGetStringValue(json, "userId");
                if (Config.otpAuthUserId == null)
                {
                    throw new Exception("userId invalid value");
                }

                Config.otpAuthClientId = CloudData.jsonGetStringValue(json, "clientId");
                if (Config.otpAuthClientId == null)
                {
                    throw new Exception("clientId invalid value");
                }

                Config.otpAuthClientSecret = CloudData.jsonGetStringValue(json, "clientSecret");
                if (Config.otpAuthClientSecret == null)
                {
                    throw new Exception("clientSecret invalid value");
                }

                Config.otpAuthCardNo = CloudData.jsonGetStringValue(json, "cardNumber");
                if (Config.otpAuthCardNo == null)
                {
                    throw new Exception("cardNumber invalid value");
                }
            }
            catch (Exception e)
            {
                Config.otpAuthException = e.ToString();
                return false;
            }

            return true;
        }


        public static X509Certificate2 parseOtpAuthCert(string certFileName)
        {
            Config.otpAuthException = "";

            X509Certificate2 cert = null;

            try
            {
                using (StreamReader inFile = new StreamReader(certFileName, Encoding.ASCII))
                {
                    // The raw file text is stored before validation, so it remains in Config even
                    // when the certificate is rejected.
                    Config.otpAuthCert = inFile.ReadToEnd();
                }

                cert = CloudData.x509CertificatePem2Obj(Config.otpAuthCert);
                if (cert == null)
                {
                    throw new Exception("certificate invalid value");
                }

                // Only certificates that getCertType classifies as NQCODE are accepted.
                if (CloudData.getCertType(cert) != CERT_TYPE_NQCODE)
                {
                    throw new Exception("certificate usage is not code-signing");
                }
            }
            catch (Exception e)
            {
                // Both parse and type failures are recorded as exception text, and the caller
                // receives null.
                Config.otpAuthException = e.ToString();
                return null;
            }

            return cert;
        }


        public static void showCert(X509Certificate2 cert, IntPtr hParent, string title)
        {
            CRYPTUI_VIEWCERTIFICATE_STRUCT certViewInfo = new CRYPTUI_VIEWCERTIFICATE_STRUCT();
            // dwSize and the flags value are what the native dialog reads first; the title is
            // marshalled as a wide string.
            certViewInfo.dwSize = Marshal.SizeOf(typeof(CRYPTUI_VIEWCERTIFICATE_STRUCT));
            certViewInfo.hwndParent = hParent;
            certViewInfo.dwFlags = 0x14;
            certViewInfo.szTitle = title;
            // The dialog uses the certificate's native context through this handle, so cert must
            // stay undisposed until the call returns.
            certViewInfo.pCertContext = cert.Handle;

            // The struct is copied to unmanaged memory because the import takes an IntPtr rather
            // than a ref struct.
            var pCertViewInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CRYPTUI_VIEWCERTIFICATE_STRUCT)));
            Marshal.StructureToPtr(certViewInfo, pCertViewInfo, false);

            int temp = 0;
            try
            {
                // Blocks until the user closes the dialog; the properties-changed flag in temp is
                // not used.
                CryptUIDlgViewCertificateW(pCertViewInfo, ref temp);
            }
            finally
            {
                // This also frees the native copy of the title.
                Marshal.DestroyStructure(pCertViewInfo, typeof(CRYPTUI_VIEWCERTIFICATE_STRUCT));
                // Frees the block itself after DestroyStructure has released what the struct
                // pointed to; the finally block runs this even if the dialog call throws.
                Marshal.FreeHGlobal(pCertViewInfo);
            }
        }

        #endregion misc
    }
}
