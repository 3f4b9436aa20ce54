/*
 * Holds shared static session state and the card list, and converts between PEM text, DER bytes,
 * X509Certificate2 objects and hex strings. It also describes and classifies certificates for
 * display, and registers certificates with a native CSP library. A certificate goes from PEM to an
 * X509Certificate2 through X509CertificatePem2Obj; PublicKey2ContainerName then derives the id
 * that cspRegisterCertificate passes to the native RegisterCertificate. bin2txt and txt2bin are
 * the hex codec used throughout, including by getCertType, getPemFingerprint and isPinFormatValid.
 * getFilesVersions reads the versions of installed native modules and checks whether their
 * providers can be opened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Resources;
using System.IO;
using System.Web.Script.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace cloudService
{
    /// <summary>
    /// Every member is static, so all callers in the process share one set of session fields and
    /// one card list.
    /// </summary>
    static class CloudData
    {
        public static object cs    = null;
        public static object csLoginForm = null;

        /// <summary>
        /// Declared volatile so that a write from one thread is seen by reads on other threads
        /// without locking.
        /// </summary>
        public static volatile bool           cloud_connected = false;
        public static string                  cloud_username;
        public static DateTime                cloud_login_time;
        public static string                  cloud_password;
        public static string                  cloud_access_token;
        public static string                  cloud_refresh_access_token;
        public static int                     cloud_token_time_out;
        /// <summary>
        /// Searched by getSoftcardByNr. A null array means there is no card list, and lookups treat
        /// that as no match.
        /// </summary>
        public static SoftcardData[]          cloud_cards;

        /// <summary>
        /// Values returned by getCertType: UNKNOWN when the chain cannot be built or checked, Q
        /// when the chain ends at one of two fixed roots, and NQ for any other root. QSEAL or
        /// QNATURAL replaces Q when the certificate's extension also holds the matching marker.
        /// </summary>
        public const int CERT_TYPE_UNKNOWN = 0;
        public const int CERT_TYPE_Q       = 1;
        public const int CERT_TYPE_NQ      = 2;
        public const int CERT_TYPE_QSEAL   = 3;
        public const int CERT_TYPE_QNATURAL = 4;

        /// <summary>
        /// Registers a certificate with the CSP under an id. Each byte array is passed with its own
        /// length; the id comes from PublicKey2ContainerName through cspRegisterCertificate.
        /// </summary>
        [DllImport("SimplySignCSP", CharSet = CharSet.Ansi)]
        static extern public void RegisterCertificate(byte[] id, int idLen, byte[] cert, int certLen);

        [DllImport("SimplySignCSP", CharSet = CharSet.Ansi)]
        static extern public void UnregisterCertificate(byte[] cert, int certLen);

        /// <summary>
        /// Removes every registered certificate. It is called through cspUnregisterCertificates,
        /// which swallows any exception from this call.
        /// </summary>
        [DllImport("SimplySignCSP", CharSet = CharSet.Ansi)]
        static extern public void UnregisterAllCerts();

        // CryptAcquireContext
        [DllImport("Advapi32", CharSet = CharSet.Ansi)]
        static extern public bool CryptAcquireContextA(ref IntPtr phProv, string contName, string provName, uint provType, uint flags);

        // CryptReleaseContext
        [DllImport("Advapi32", CharSet = CharSet.Ansi)]
        static extern public bool CryptReleaseContext(IntPtr phProv, uint flags);

        /// <summary>
        /// Used only as a probe in getFilesVersions: a provider that opens (return value 0) is
        /// released at once with NCryptFreeObject.
        /// </summary>
        [DllImport("Ncrypt", CharSet = CharSet.Unicode)]
        public static extern UInt32 NCryptFreeObject(IntPtr phProv);

        [DllImport("Ncrypt", CharSet = CharSet.Unicode)]
        public static extern UInt32 NCryptOpenStorageProvider(ref IntPtr phProv, string provName, uint flags);

        /// <summary>
        /// Module file names looked up in the system folders, and the provider names used to open
        /// the CSP and KSP when checking registration.
        /// </summary>
        static private string pkcsFileName = "SimplySignPKCS.dll";
        static private string cspFileName  = "SimplySignCSP.dll";
        static private string cspName      = "SimplySign CSP";
        static private string kspFileName  = "SimplySignKSP.dll";
        static private string kspName      = "SimplySign KSP";
        /// <summary>
        /// Appended directly to a version string, with no space, when the CSP or KSP provider
        /// cannot be opened.
        /// </summary>
        static private string cspUnregistered = "U";
        /// <summary>
        /// These suffixes tell the two builds of a module apart in getFilesVersions. A 32-bit
        /// process lists module names without a suffix; only the executable entry gets one.
        /// </summary>
        static private string bit32Suffix = " [32-bit]";
        static private string bit64Suffix = " [64-bit]";

        // local helpers 
        static public SoftcardData getSoftcardByNr(string nr)
        {
            if( cloud_cards == null )
                return null;

            foreach( SoftcardData card in cloud_cards )
            {
                if( card.nr == nr )
                    return card;
            }

            return null;
        }

        static public string getDigitsFromString(string cardNo)
        {
            if( cardNo == null ) return null;

            // Only spaces are removed, so "1234 5678" becomes "12345678", while "1234-5678" fails
            // the digit check below and yields null.
            string card_nr = cardNo.Replace(" ", string.Empty);
            if( card_nr.Length == 0 )
                return null;

            foreach( char c in card_nr )
            {
                // Char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
                if(!Char.IsDigit(c))
                    return null;
            }

            return card_nr;
        }

        /// <summary>
        /// Parses one PEM certificate. It returns null if either marker is missing, the Base64 body
        /// is malformed, or the bytes are not a certificate, so callers need only a null check.
        /// </summary>
        static public X509Certificate2 X509CertificatePem2Obj(string pem)
        {
            int i = pem.IndexOf(serverProtocol.PEM_CERT_BEGIN);
            if( i == -1 )
                return null;

            int j = pem.IndexOf(serverProtocol.PEM_CERT_END);
            if( j == -1 )
                return null;

            byte[] der = null;
            try
            {
                // The body starts one character after the BEGIN marker and ends one character
                // before the END marker, which assumes a single separator on each side, as
                // X509CertificateDer2Pem writes. Convert.FromBase64String ignores the line breaks
                // inside the body.
                der  = Convert.FromBase64String(pem.Substring(i+serverProtocol.PEM_CERT_BEGIN.Length+1, j-(i+serverProtocol.PEM_CERT_BEGIN.Length+2)));
            }
            catch(Exception)
            {
                return null;
            }

            X509Certificate2 cert = null;
            try
            {
                cert = new X509Certificate2(der);
            }
            catch(Exception)
            {
                return null;
            }

            return cert;
        }

        static public string X509CertificateDer2Pem(byte[] der)
        {
            // The single "\n" on each side of the body matches the one character
            // X509CertificatePem2Obj skips when reading it back.
            return serverProtocol.PEM_CERT_BEGIN + "\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n" + serverProtocol.PEM_CERT_END;
        }

        static public string getCertSubject(X509Certificate2 cert)
        {
            if( cert == null )
                return null;

            // SimpleName yields the common name, or the closest name available. Passing false
            // selects the subject; getCertIssuer passes true to get the issuer.
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        static public string getCertIssuer(X509Certificate2 cert)
        {
            if( cert == null )
                return null;

            return cert.GetNameInfo(X509NameType.SimpleName, true);
        }

        static public string getCertSerialNo(X509Certificate2 cert)
        {
            if( cert == null )
                return null;

            // GetSerialNumber returns the bytes in little-endian order, so they are reversed to
            // show the most significant byte first; for example {0x01, 0x02} becomes "02 01 ".
            byte[] bin_serial_no = cert.GetSerialNumber();

            byte[] bin_serial_no_reversed = new byte[bin_serial_no.Length];

            for( int i=0; i<bin_serial_no.Length; ++i )
            {
                bin_serial_no_reversed[i] = bin_serial_no[bin_serial_no.Length-i-1];
            }

            return bin2txt(bin_serial_no_reversed, ' ');
        }

        static public string getCertValidity(X509Certificate2 cert)
        {
            if( cert == null )
                return null;

            // ToShortDateString follows the current culture, so the date format depends on the
            // machine's settings.
            string validity = cert.NotBefore.ToShortDateString() + " - " + cert.NotAfter.ToShortDateString();

            // The checks run in this order and at most one marker is added: expired first, then
            // not yet valid, then ending within 30 days. A certificate that ends in 10 days gets
            // the expires-soon text; one that ended yesterday gets only the expired text.
            if( cert.NotAfter.CompareTo(DateTime.Now) < 0 )
            {
                validity += " " + MainForm.texts.GetString("CertValidityExpired", MainForm.ci);
            }
            else if( cert.NotBefore.CompareTo(DateTime.Now) > 0 )
            {
                validity += " " + MainForm.texts.GetString("CertValidityNotValidYet", MainForm.ci);
            }
            else if( cert.NotAfter.CompareTo(DateTime.Now.Add(new TimeSpan(30, 0, 0, 0))) < 0 )
            {
                validity += " " + MainForm.texts.GetString("CertValidityExpiresSoon", MainForm.ci);
            }

            return validity;
        }

        static public string getCertPublicKeyInfo(X509Certificate2 cert)
        {
            if( cert == null )
                return null;

            // The key size in bits is appended only when the friendly name is "RSA"; other
            // algorithms show the name alone.
            string info = cert.PublicKey.Oid.FriendlyName;

            if( info == "RSA" )
            {
                info += ", " + cert.PublicKey.Key.KeySize.ToString() + " " + MainForm.texts.GetString("bits", MainForm.ci);
            }

            return info;
        }

        /// <summary>
        /// Combines two independent checks. A marker in the certificate's own extension sets
        /// is_qnatural or is_qseal, and chain building decides between Q, NQ and UNKNOWN. The
        /// marker only refines a Q result, so an NQ or UNKNOWN certificate keeps its type whatever
        /// the extension holds.
        /// </summary>
        static public int getCertType(X509Certificate2 cert)
        {
            int result_cert_type = CERT_TYPE_UNKNOWN;
            bool is_qseal   = false;
            bool is_qnatural = false;

            string id_eu_qc_type_qseal_txt   = "060704008E46010602";
            string id_eu_qc_type_qnatural_txt = "060704008E46010601";

            X509ExtensionEnumerator ee = cert.Extensions.GetEnumerator();
            while( ee.MoveNext() )
            {
                X509Extension extension = ee.Current;
                // Only the first extension with this OID is inspected, because every branch breaks
                // out of the loop. Its raw bytes are converted to hex without separators and
                // searched for the two fixed patterns; the qnatural pattern is tested first.
                if( extension.Oid.Value == "1.3.6.1.5.5.7.1.3" )
                {
                    string etxt = CloudData.bin2txt(extension.RawData, '\0');
                    if(etxt.IndexOf(id_eu_qc_type_qnatural_txt) > 0 )
                    {
                        is_qnatural = true;
                        break;
                    }
                    else if(etxt.IndexOf(id_eu_qc_type_qseal_txt) > 0 )
                    {
                        is_qseal = true;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            try
            {
                X509Chain certChain = new X509Chain();
                // Revocation is not checked, so chain building needs no revocation lookups and the
                // result depends only on the chain's structure.
                certChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                certChain.Build(cert);

                // Only Cyclic and PartialChain count as failures, each compared by equality
                // against a status entry. Any other status still lets the root thumbprint decide
                // the type.
                bool chainStatusOk = true;

                foreach( X509ChainStatus chainStatus in certChain.ChainStatus )
                {
                    X509ChainStatusFlags cs = chainStatus.Status;
                    if( (cs == X509ChainStatusFlags.Cyclic) || (cs == X509ChainStatusFlags.PartialChain) )
                    {
                        chainStatusOk = false;
                    }
                }
                if( chainStatusOk )
                {
                    // The last chain element is the root. Its thumbprint hex is compared
                    // case-insensitively with two fixed values: a match on either gives Q,
                    // anything else gives NQ.
                    if(string.Compare(certChain.ChainElements[certChain.ChainElements.Count-1].Certificate.GetCertHashString(), "a9516fa811535e7345881571066c770cf97f6695", true) == 0 )
                    {
                        result_cert_type = CERT_TYPE_Q;
                    }
                    else if(string.Compare(certChain.ChainElements[certChain.ChainElements.Count-1].Certificate.GetCertHashString(), "89cec4842faf401b48d0f21d8043e9a63e7c02d5", true) == 0 )
                    {
                        result_cert_type = CERT_TYPE_Q;
                    }
                    else
                    {
                        result_cert_type = CERT_TYPE_NQ;
                    }
                }
            }
            catch { }

            if(result_cert_type==CERT_TYPE_Q)
            {
                if(is_qnatural)
                {
                    result_cert_type = CERT_TYPE_QNATURAL;
                }
                else if(is_qseal)
                {
                    result_cert_type = CERT_TYPE_QSEAL;
                }
            }

            return result_cert_type;
        }

        static public string PKCS10Der2Pem(byte[] der)
        {
            return serverProtocol.PEM_CERT_REQ_BEGIN + "\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\n" + serverProtocol.PEM_CERT_REQ_END;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, each followed by spaceChar, or nothing when
        /// spaceChar is '\0'; that gives 3 or 2 characters per byte. For 0xAB: 0xAB/16 = 10, and
        /// 10+48 is ':', which is past '9', so adding 7 gives 'A'; 0xAB%16 = 11 gives 'B'. With ' '
        /// as the separator, {0x0A, 0xFF} yields "0A FF ".
        /// </summary>
        static public string bin2txt(byte[] bin, char spaceChar)
        {
            char[] cs;
            int i, j;

            if(spaceChar == '\0' )
                cs = new char[bin.Length*2];
            else
                cs = new char[bin.Length*3];

            for( i=0, j=0; i<bin.Length; ++i )
            {
                cs[j] = (Char)(bin[i]/16 + 48);
                if( cs[j] > '9' )
                    cs[j] += (char)7;
                j++;

                cs[j] = (Char)(bin[i]%16 + 48);
                if( cs[j] > '9' )
                    cs[j] += (char)7;
                j++;

                if(spaceChar != '\0' )
                {
                    cs[j] = spaceChar;
                    j++;
                }
            }

            return new string(cs);
        }

        /// <summary>
        /// Reads hex text in either case and skips the separators space, '-', ',' and ';'. Digits
        /// are copied into cs in uppercase, so the conversion below only handles '0'-'9' and
        /// 'A'-'F'. Any other character returns null at once, because bin is still null at that
        /// point. An empty or separator-only string yields an empty array.
        /// </summary>
        static public byte[] txt2bin(string txt, bool acceptNonParityString)
        {
            char[] cs = new char[txt.Length];
            byte[] bin = null;

            int i, j;
            for( i=0, j=0; i<txt.Length; ++i )
            {
                switch(txt[i])
                {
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
                        cs[j] = txt[i];
                        j++;
                        break;
                    case 'A':
                    case 'a':
                        cs[j] = 'A';
                        j++;
                        break;
                    case 'B':
                    case 'b':
                        cs[j] = 'B';
                        j++;
                        break;
                    case 'C':
                    case 'c':
                        cs[j] = 'C';
                        j++;
                        break;
                    case 'D':
                    case 'd':
                        cs[j] = 'D';
                        j++;
                        break;
                    case 'E':
                    case 'e':
                        cs[j] = 'E';
                        j++;
                        break;
                    case 'F':
                    case 'f':
                        cs[j] = 'F';
                        j++;
                        break;
                    case ' ':
                    case '-':
                    case ',':
                    case ';':
                        break;
                    default:
                        return bin;
                }
            }

            // An odd number of digits is rejected unless acceptNonParityString is set. In that
            // case a leading '0' is added, so "ABC" becomes "0ABC" and decodes to {0x0A, 0xBC}.
            if(j % 2 == 1)
            {
                if(!acceptNonParityString)
                {
                    return null;
                }
                char[] q = new char[j+1];
                q[0] = '0';
                Array.Copy(cs, 0, q, 1, j);
                cs = q;
                j++;
            }

            bin = new byte[j/2];
            for( i=0; i<bin.Length; ++i )
            {
                if(cs[i*2] >= '0' && cs[i*2] <= '9')
                {
                    // The first digit of each pair gives the high nibble: 'B' gives 66-65+10 = 11,
                    // shifted to 0xB0. The second digit is added as the low nibble.
                    bin[i]  = (byte)((cs[i*2]-48) << 4);
                }
                else
                {
                    bin[i]  = (byte)((cs[i*2]-65+10) << 4);
                }

                if(cs[i*2+1] >= '0' && cs[i*2+1] <= '9')
                {
                    bin[i] += (byte)(cs[i*2+1]-48);
                }
                else
                {
                    bin[i] += (byte)(cs[i*2+1]-65+10);
                }
            }

            return bin;
        }

        /// <summary>
        /// Builds the native container id for a certificate's key. Only keys with the tested
        /// algorithm OID are handled: the key is decoded with Asn1TLV and PKCS1Utils, and the
        /// 20-byte SHA-1 of the decoded n field is returned. Any other algorithm, a null key or a
        /// decoding failure gives null, and cspRegisterCertificate then skips registration.
        /// </summary>
        static public byte[] PublicKey2ContainerName(PublicKey key)
        {
            if( key == null ) return null;
            
            try
            {
                if(key.EncodedKeyValue.Oid.Value == "1.2.840.113549.1.1.1")
                {
                    PKCS1RSAPublicKey rsaPublicKey = PKCS1Utils.decodeRSAPublicKey(Asn1TLV.decodeTLV(key.EncodedKeyValue.RawData));
                    byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(rsaPublicKey.n);
                    return hash;
                }
            }
            catch(Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Uses the same marker search and one-character offsets as X509CertificatePem2Obj, but for
        /// public-key PEM. It returns the raw DER, or null when a marker is missing or the Base64
        /// is malformed.
        /// </summary>
        static public byte[] PublicKeyPem2Der(string pem)
        {
            int i = pem.IndexOf(serverProtocol.PEM_PUBKEY_BEGIN);
            if( i == -1 )
                return null;

            int j = pem.IndexOf(serverProtocol.PEM_PUBKEY_END);
            if( j == -1 )
                return null;
            
            byte[] der = null;
            try
            {
                der  = Convert.FromBase64String(pem.Substring(i+serverProtocol.PEM_PUBKEY_BEGIN.Length+1, j-(i+serverProtocol.PEM_PUBKEY_BEGIN.Length+2)));
            }
            catch(Exception)
            {
                return null;
            }

            return der;
        }

        /// <summary>
        /// Exceptions from the native call, including a DLL that cannot be loaded, are swallowed,
        /// and the caller gets no sign of failure.
        /// </summary>
        static public void cspUnregisterCertificates()
        {
            try
            {
                UnregisterAllCerts();
            }
            catch { }
        }

        static public void cspRegisterCertificate(X509Certificate2 cert, byte[] id)
        {
            try
            {
                RegisterCertificate(id, id.Length, cert.RawData, cert.RawData.Length);
            }
            catch { }
        }

        /// <summary>
        /// Returns silently at each step that fails: PEM that cannot be parsed, or a key for which
        /// PublicKey2ContainerName gives no id. The id depends only on the public key, so
        /// certificates that share a key get the same id.
        /// </summary>
        static public void cspRegisterCertificate(string certPem)
        {
            X509Certificate2 cert = null;
            try
            {
                cert = CloudData.X509CertificatePem2Obj(certPem);
            }
            catch( Exception )
            {
                return;
            }
            if( cert == null )
                return;
            
            byte[] id = CloudData.PublicKey2ContainerName(cert.PublicKey);
            if( id == null )
                return;
            
            cspRegisterCertificate(cert, id);
        }

        static public void cspUnregisterCertificate(string certPem)
        {
            X509Certificate2 cert = null;
            try
            {
                cert = CloudData.X509CertificatePem2Obj(certPem);
            }
            catch( Exception )
            {
                return;
            }
            if( cert == null )
                return;

            // The native side receives the certificate's DER bytes to identify which registration
            // to remove.
            UnregisterCertificate(cert.RawData, cert.RawData.Length);
        }

        /// <summary>
        /// Returns the lowercase hex SHA-1 of the PEM's DER body, 40 characters with no separators.
        /// The body lies between the first "-\n" (end of the BEGIN line) and the next "\n-" (start
        /// of the END line), with inner newlines removed. Any failure, including a missing marker
        /// or bad Base64, returns null.
        /// </summary>
        public static string getPemFingerprint(string pem)
        {
            try
            {
                string val = pem.Substring(pem.IndexOf("-\n")+2);
                val = val.Substring(0, val.IndexOf("\n-"));
                val = val.Replace("\n", string.Empty);
                byte[] der = Convert.FromBase64String(val);
                return bin2txt(new SHA1CryptoServiceProvider().ComputeHash(der), '\0').ToLower();
            }
            catch( Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Returns name/version pairs for the executable and for the PKCS#11, CSP and KSP modules
        /// in the system folders. A module whose file is missing is left out, because
        /// FileVersionInfo.GetVersionInfo throws and each block catches its own exception, so one
        /// missing file does not hide the others.
        /// </summary>
        static public string[][] getFilesVersions()
        {
            List<string[]> versions = new List<string[]>();

            // SimplySignDesktop application version
            if( Environment.Is64BitProcess )
            {
                versions.Add(new string[]{Assembly.GetExecutingAssembly().GetName().Name+".exe"+bit64Suffix, Assembly.GetExecutingAssembly().GetName().Version.ToString()});
            }
            else
            {
                versions.Add(new string[]{Assembly.GetExecutingAssembly().GetName().Name+".exe"+bit32Suffix, Assembly.GetExecutingAssembly().GetName().Version.ToString()});
            }

            // SimplySign PKCS#11 libs version(s)
            if( Environment.Is64BitProcess )
            {
                // 64bit
                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + pkcsFileName);
                    versions.Add(new string[]{pkcsFileName+bit64Suffix, vi.FileVersion});
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + cspFileName);
                    IntPtr cp = IntPtr.Zero;
                    // Opening the CSP by name only checks that it is registered. The handle is
                    // released at once; if opening fails, the unregistered marker is appended to
                    // the version.
                    if( CryptAcquireContextA(ref cp, null, cspName, 1, 0xF0000000))
                    {
                        CryptReleaseContext(cp, 0);
                        versions.Add(new string[]{cspFileName+bit64Suffix, vi.FileVersion});
                    }
                    else
                    {
                        versions.Add(new string[]{cspFileName+bit64Suffix, vi.FileVersion+cspUnregistered});
                    }
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + kspFileName);
                    IntPtr pp = IntPtr.Zero;
                    // NCryptOpenStorageProvider returns 0 on success. The KSP handle is freed at
                    // once, and any nonzero result appends the unregistered marker.
                    if (NCryptOpenStorageProvider(ref pp, kspName, 0) == 0)
                    {
                        NCryptFreeObject(pp);
                        versions.Add(new string[]{kspFileName+bit64Suffix, vi.FileVersion});
                    }
                    else
                    {
                        versions.Add(new string[] { kspFileName + bit64Suffix, vi.FileVersion + cspUnregistered });
                    }
                }
                catch { }

                // 32bit
                try
                {
                    // In a 64-bit process the 32-bit copies in the SystemX86 folder are listed by
                    // file version only, without a provider check, so these entries never carry
                    // the unregistered marker.
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + pkcsFileName);
                    versions.Add(new string[]{pkcsFileName+bit32Suffix, vi.FileVersion});
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + cspFileName);
                    versions.Add(new string[]{cspFileName+bit32Suffix, vi.FileVersion});
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + Path.DirectorySeparatorChar + kspFileName);
                    versions.Add(new string[] { kspFileName + bit32Suffix, vi.FileVersion });
                }
                catch { }
            }
            else
            {
                // 32bit
                try
                {
                    // A 32-bit process lists modules from the system directory without a bit
                    // suffix, using the same CSP and KSP checks as above.
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + pkcsFileName);
                    versions.Add(new string[]{pkcsFileName, vi.FileVersion});
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + cspFileName);
                    IntPtr cp = IntPtr.Zero;
                    if( CryptAcquireContextA(ref cp, null, cspName, 1, 0xF0000000) )
                    {
                        CryptReleaseContext(cp, 0);
                        versions.Add(new string[]{cspFileName, vi.FileVersion});
                    }
                    else
                    {
                        versions.Add(new string[]{cspFileName, vi.FileVersion+cspUnregistered});
                    }
                }
                catch {}

                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + Path.DirectorySeparatorChar + kspFileName);
                    IntPtr pp = IntPtr.Zero;
                    if (NCryptOpenStorageProvider(ref pp, kspName, 0) == 0)
                    {
                        NCryptFreeObject(pp);
                        versions.Add(new string[] { kspFileName, vi.FileVersion });
                    }
                    else
                    {
                        versions.Add(new string[] { kspFileName, vi.FileVersion + cspUnregistered });
                    }
                }
                catch { }
            }


            return versions.ToArray();
        }


        public static bool isValidEmail(string email)
        {
            try
            {
                MailAddress m = new MailAddress(email);
                return m.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Groups the last six characters in threes from the right: "1234567" becomes "1 234567"
        /// and then "1 234 567". "1234567890" gives "1234 567 890", because at most two spaces are
        /// inserted. Strings of three characters or fewer come back unchanged; val must not be
        /// null.
        /// </summary>
        public static string formatValue(string val)
        {
            string result = val;

            if( result.Length > 6)
            {
                result = result.Insert(result.Length-6, " ");
            }

            if( result.Length > 3)
            {
                result = result.Insert(result.Length-3, " ");
            }

            return result;
        }

        /// <summary>
        /// The PIN arrives as the hex of its bytes and is decoded strictly, so odd-length or
        /// non-hex text fails. The byte count is checked against max_pin_bytes, but min_pin_bytes
        /// is compared with the character length of the UTF-8 decoded string. For example, "313233"
        /// gives 3 bytes and the string "123", which passes for a minimum of 3 and a maximum of 3
        /// or more.
        /// </summary>
        public static bool isPinFormatValid(string hexedPin, int max_pin_bytes, int min_pin_bytes)
        {
            bool pinFormatValid = false;

            if( hexedPin != null )
            {
                byte[] pinBytes = txt2bin(hexedPin, false);
                if(pinBytes != null && pinBytes.Length <= max_pin_bytes)
                {
                    try
                    {
                        string pinStr = System.Text.UTF8Encoding.UTF8.GetString(pinBytes);
                        if( pinStr.Length >= min_pin_bytes )
                        {
                            pinFormatValid = true;
                        }
                    }
                    catch {}
                }
            }

            return pinFormatValid;
        }
    }
}
