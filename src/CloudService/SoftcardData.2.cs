/*
 * Represents one card: its number, status flags, PIN and PUK counters, and the PEM public keys and
 * certificates stored on it. Key and certificate lookups compare PEM text after trimming it and
 * removing CR and LF, so the same PEM with different line endings still matches, and they return
 * the stored string rather than the argument. The add methods use these lookups to skip
 * duplicates, and the remove methods delete the stored form they find. Matching keys to
 * certificates goes through CloudData's PEM parsing and hex conversion, searching for one hex
 * string inside another.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace cloudService
{
    public class SoftcardData
    {
        /// <summary>
        /// getCardNoUserFriendly splits a number of this length into four groups of four.
        /// </summary>
        public static int CARD_NO_LEN = 16;
        public static int CARD_PERSONALIZATION_CODE_LEN = 12;
        public static string MINEVEL_ID_PROVIDER_NAME = "Minevel Provider";
        public static Color newColor = Color.FromArgb(34, 177, 76);

        public string nr;
        public bool valid;
        public bool newCard;
        public char profileType;
        public string userName;
        public int tokenFlags;
        public int max_pin_bytes;
        public int min_pin_bytes;
        public byte max_puk_count;
        public byte puk_count;
        public byte max_pin_count;
        public byte pin_count;
        public byte max_key_count;
        public string validTo;                  

        /// <summary>
        /// Null until the first addPublicKey. The lookup methods treat null and an empty list alike
        /// and return null.
        /// </summary>
        public List<string> public_keys;        //keys public part PEM
        public List<string> certificates;       //certificate part PEM

        /// <summary>
        /// pubKey must not be null. Trim removes only leading and trailing whitespace, so inner
        /// spaces still count. A match returns public_keys[i] as stored, which removePubKey relies
        /// on to remove the exact list entry.
        /// </summary>
        public string getPublicKeyOnCard(string pubKey)
        { 
            if (public_keys == null) return null;
            if (public_keys.Count == 0) return null;

            //remove whitespaces                                                                
            string publicKey = pubKey.Trim();
            //remove newlines
            publicKey = publicKey.Replace("\n", String.Empty);
            //remove carriage return
            publicKey = publicKey.Replace("\r", String.Empty);

            for (int i = 0; i < public_keys.Count; i++)
            {
                string publicKeyOnCard = public_keys[i].Trim();
                publicKeyOnCard = publicKeyOnCard.Replace("\n", String.Empty);
                publicKeyOnCard = publicKeyOnCard.Replace("\r", String.Empty);

                if (publicKey == publicKeyOnCard)
                    return public_keys[i];
            }
            return null;
        }

        public string getCertOnCard(string cert)
        {
            if (certificates == null)
                return null;

            if (certificates.Count == 0)
                return null;

            //remove whitespaces                                                                
            string c = cert.Trim();
            //remove newlines
            c = c.Replace("\n", String.Empty);
            //remove carriage return
            c = c.Replace("\r", String.Empty);

            for (int i = 0; i < certificates.Count; i++)
            {
                string certOnCard = certificates[i].Trim();
                certOnCard = certOnCard.Replace("\n", String.Empty);
                certOnCard = certOnCard.Replace("\r", String.Empty);

                if (c == certOnCard)
                    return certificates[i];
            }
            return null;
        }

        public void addPublicKey(string pubKey)
        {
            if (public_keys == null)
                public_keys = new List<string>();
            // Duplicates are found by the normalized comparison, so the same key with CRLF instead
            // of LF is not added twice, and the first stored form is kept.
            if ((getPublicKeyOnCard(pubKey)) == null)
                public_keys.Add(pubKey);
        }

        /// <summary>
        /// Does nothing when the list is null or the key is absent, since the lookup returns null
        /// in both cases.
        /// </summary>
        public void removePubKey(string pubKey)
        {
            string searchedKey = getPublicKeyOnCard(pubKey);
            if (searchedKey != null)
                public_keys.Remove(searchedKey);
        }

        public void addCert(string cert)
        {
            if (certificates == null)
                certificates = new List<string>();
            if ((getCertOnCard(cert)) == null)
                certificates.Add(cert);
        }

        public void removeCert(string cert)
        {
            string searchedKey = getCertOnCard(cert);
            if (searchedKey != null) 
                certificates.Remove(searchedKey);
        }

        /// <summary>
        /// Inserts at 4, 9 and 14 because each earlier insert shifts the later positions:
        /// "1234567812345678" becomes "1234 5678 1234 5678". nr needs at least 12 characters, or
        /// Insert throws.
        /// </summary>
        public string getCardNoUserFriendly()
        {
            StringBuilder userFriendlyCardName = new StringBuilder(nr);
            userFriendlyCardName.Insert(4, ' ');
            userFriendlyCardName.Insert(9, ' ');
            userFriendlyCardName.Insert(14, ' ');
            return userFriendlyCardName.ToString();
        }

        /// <summary>
        /// Converts the key PEM to DER hex and searches each certificate's full DER hex for it,
        /// since a certificate embeds its key's encoding. The first certificate that contains it is
        /// returned; key PEM that cannot be decoded, or no certificate list, gives null.
        /// </summary>
        public string getCertWithPubKey(string pubKey)
        {
            if (certificates == null) return null;

            byte [] pkDer = CloudData.PublicKeyPem2Der(pubKey);

            if (pkDer == null) return null;

            string pk = CloudData.bin2txt(pkDer, '\0');

            foreach (string cert in certificates)
            {
                X509Certificate2 x509Cert = CloudData.X509CertificatePem2Obj(cert);

                string x509CertDer = CloudData.bin2txt(x509Cert.RawData, '\0');

                if (x509CertDer.IndexOf(pk) != -1) //key match
                    return cert; 
            }
            return null;
        }

        public string getPubKeyByCert(X509Certificate2 cert)
        {
            if (public_keys == null) return null; //no keys

            // Only the hex of the certificate's key value is searched for in the hex of each stored
            // key's DER, so a stored key matches if that text appears anywhere in it. Base64 would
            // match only when the key starts at a multiple of 3 bytes in the DER.
            string certPubKey = CloudData.bin2txt(cert.GetPublicKey(), '\0');

            // Stored keys whose PEM cannot be decoded are skipped. The first key whose DER hex
            // contains the certificate's key hex is returned as stored.
            foreach (string pubKeySoftcard in public_keys)
            {
                byte[] pkDer = CloudData.PublicKeyPem2Der(pubKeySoftcard);
                if (pkDer != null && CloudData.bin2txt(pkDer, '\0').IndexOf(certPubKey) != -1)
                {
                    //key match
                    return pubKeySoftcard;
                }
            }
            return null;
        }
    }

    #region CloudAPI
    /// <summary>
    /// Byte constants for ASN.1 identifier octets: the class and constructed flags occupy the top
    /// three bits, and the universal tag number occupies the low five.
    /// </summary>
    public static class Asn1Const //ASN1 const
    {
	    //Bits 8 and 7 (TYPE_FLAG) indicate the class tag
        public const byte TYPE_FLAG_CONSTRUCTED = (byte)(1 << 5); //Constructed tag                                        
        public const byte TYPE_FLAG_APPLICATION = (byte)(1 << 6); //Application tag
        public const byte TYPE_FLAG_CONTEXT_SPECIFIC = (byte)(1 << 7); //Context-specific tag
        /// <summary>
        /// Both class bits are set, so test with (b &amp; TYPE_FLAG_PRIVATE) == TYPE_FLAG_PRIVATE;
        /// a plain nonzero test would also accept the application and context-specific classes.
        /// </summary>
        public const byte TYPE_FLAG_PRIVATE = (byte)((1 << 7) | (1 << 6)); // Private class tag
        /// <summary>
        /// Extracts the tag number: for the identifier byte 0x30, 0x30 &amp; 31 = 16
        /// (TYPE_SEQUENCE), and 0x30 &amp; TYPE_FLAG_CONSTRUCTED is nonzero.
        /// </summary>
        public const byte TYPE_MASK = (byte)31;

        public const byte TYPE_BOOLEAN = (byte)1;
        public const byte TYPE_INTEGER = (byte)2;
        public const byte TYPE_BIT_STRING = (byte)3;
        public const byte TYPE_OCTET_STRING = (byte)4;
        public const byte TYPE_NULL = (byte)5;
        public const byte TYPE_OBJECT_IDENTIFIER = (byte)6;
        public const byte TYPE_REAL = (byte)9;
        public const byte TYPE_ENUMERATED = (byte)10;
        public const byte TYPE_UTF8_STRING = (byte)12;
        public const byte TYPE_SEQUENCE = (byte)16; //SEQUENCE and SEQUENCE OF
        public const byte TYPE_SET = (byte)17; //SET and SET OF
        public const byte TYPE_NUMERIC_STRING = (byte)18;
        public const byte TYPE_PRINTABLE_STRING = (byte)19; //SIZE[1..X]
        public const byte TYPE_TELETEX_STRING = (byte)20;
        public const byte TYPE_VIDEOTEX_STRING = (byte)21;
        public const byte TYPE_IA5_STRING = (byte)22;
        public const byte TYPE_UTC_TIME = (byte)23;
        public const byte TYPE_GENERALIZED_TIME = (byte)24;
        public const byte TYPE_GRAPHIC_STRING = (byte)25;
        public const byte TYPE_VISIBLE_STRING = (byte)26;
        public const byte TYPE_GENERAL_STRING = (byte)27;
        public const byte TYPE_UNIVERSAL_STRING = (byte)28;
        public const byte TYPE_BMP_STRING = (byte)30;
    }
    #endregion
}
