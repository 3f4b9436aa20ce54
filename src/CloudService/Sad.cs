/*
 * Builds the JSON authorization ("SAD") that goes with a remote signing request. Each builder
 * joins labelled fields into one text string and hashes it with SHA-512. It then puts that digest,
 * the PIN and the nonce into a small inner JSON and encrypts it with the card's public key under
 * RSA OAEP-SHA512. The result is an outer JSON that carries the ciphertext, the key id, the Base64
 * certificate and the digests. getSad handles one digest and returns only null on failure, while
 * getSadRSA takes a digest array and also reports the exception text. The getSadTime helpers
 * produce millisecond timestamps that borrow the local clock's current millisecond.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace CloudService
{
    static class Sad
    {

        /// <summary>
        /// Returns whole Unix seconds of the parsed time times 1000, plus the local clock's
        /// millisecond: a time of 1000 s read at millisecond 250 gives 1000250. Returns 0 if
        /// parsing fails, and Unspecified times are taken as local.
        /// </summary>
        public static long getSadTime(string curTime)
        {
            long timeUnix = 0;
            try
            {
                int mseconds = DateTime.Now.Millisecond % 1000;
                timeUnix = new DateTimeOffset(DateTime.Parse(curTime)).ToUnixTimeSeconds();
                timeUnix = timeUnix * 1000 + mseconds;
            }
            catch
            {

            }
            return timeUnix;
        }

        /// <summary>
        /// Drops the millisecond part and puts in the current one: 1234567 at local millisecond 89
        /// becomes 1234000 + 89 = 1234089.
        /// </summary>
        public static long getSadTime(long curUnixTime)
        {
            long time_sec = curUnixTime / 1000;
            int mseconds = DateTime.Now.Millisecond % 1000;
            return time_sec * 1000 + mseconds;
        }
        
        /// <summary>
        /// RSA OAEP-SHA512 with the framework where it offers it (Windows); Mono's RSA refuses that
        /// padding, so there BouncyCastle makes the cryptogram.
        /// </summary>
        private static byte[] encryptOaepSHA512(RSA key, byte[] data)
        {
            try
            {
                return key.Encrypt(data, RSAEncryptionPadding.OaepSHA512);
            }
            catch (CryptographicException)
            {
                // A null encoding parameter means an empty OAEP label, and SHA-512 serves both the
                // OAEP hash and MGF1, matching the framework padding.
                OaepEncoding oaep = new OaepEncoding(new RsaEngine(), new Sha512Digest(), new Sha512Digest(), null);
                oaep.Init(true, DotNetUtilities.GetRsaPublicKey(key));
                // A single block only: OAEP-SHA512 takes 2·64+2 = 130 bytes of overhead, so a
                // 2048-bit (256-byte) key can encrypt at most 126 bytes of data.
                return oaep.ProcessBlock(data, 0, data.Length);
            }
        }

        public static string getSad(string token, SoftcardData card, long nonce, string pin, string hashType, string hash, string certificate)
        {
            string sad = null;
            try
            {
                // Any change to this text's field order, labels or value encoding changes
                // saddigest; the certificate goes in as Base64 of its ASCII bytes, the same value
                // sent as "certificate" below.
                string s = "saddigesttype" + "SHA512" + "pin" + pin + "nonce" +
                    nonce.ToString() + "sadencryptkeyid" + card.infPubKeyID + "usertoken" + token +
                    "cardno" + card.nr + "usercertificate" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certificate)) + "signalg" + "RSA_PKCS1" +
                    "digesttype" + hashType + "digests" + hash;

                // The token and card number enter the output only through this digest, since
                // neither appears in either JSON.
                byte[] saddigest = SHA512.Create().ComputeHash(Encoding.ASCII.GetBytes(s));

                // Values are put verbatim between quotes with no escaping; this inner JSON is the
                // plaintext that must fit the one-block limit above.
                s = "{" +
                "\"saddigesttype\"" + ":" + "\"SHA512\"" + "," +
                "\"saddigest\"" + ":" + "\"" + CloudData.bin2txt(saddigest, false, '\0') + "\"" + "," +
                "\"pin\"" + ":" + "\"" + pin + "\"" + "," +
                "\"nonce\"" + ":" + "\"" + nonce.ToString() + "\"" +
                "}";

                byte[] sadCypher = encryptOaepSHA512(card.infPubKey, Encoding.ASCII.GetBytes(s));

                // The single hash is sent as a one-element digests array.
                sad = "{" +
                    "\"encryptKeyId\"" + ":" + "\"" + card.infPubKeyID + "\"" + "," +
                    "\"certificate\"" + ":" + "\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certificate)) + "\"" + "," +
                    "\"algorithm\"" + ":" + "\"" + "RSA_PKCS1" + "\"" + "," +
                    "\"digestType\"" + ":" + "\"" + hashType + "\"" + "," +
                    "\"digests\"" + ":" + "[" + "\"" + hash + "\"" + "]" + "," +
                    "\"sadEncryptedData\"" + ":" + "\"" + CloudData.bin2txt(sadCypher, false, '\0') + "\"" +
                    "}";
            }
            catch
            {
                // Any failure along the way, encryption included, gives null with no detail.
                return null;
            }

            return sad;
        }

        public static string getSadRSA(string token, SoftcardData card, long nonce, string pin, string hashType, string[] hashes, string certificate, ref string errorText)
        {
            string sad = null;
            try
            {
                string s = "saddigesttype" + "SHA512" + "pin" + pin + "nonce" +
                    nonce.ToString() + "sadencryptkeyid" + card.infPubKeyID + "usertoken" + token +
                    "cardno" + card.nr + "usercertificate" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certificate)) + "signalg" + "RSA_PKCS1" +
                    "digesttype" + hashType + "digests";
                // Digests are appended in array order with no separator, so a one-element array
                // yields the same digest input as getSad.
                for (int i = 0; i < hashes.Length; i++)
                {
                    s += hashes[i];
                }

                byte[] saddigest = SHA512.Create().ComputeHash(Encoding.ASCII.GetBytes(s));

                s = "{" +
                "\"saddigesttype\"" + ":" + "\"SHA512\"" + "," +
                "\"saddigest\"" + ":" + "\"" + CloudData.bin2txt(saddigest, false, '\0') + "\"" + "," +
                "\"pin\"" + ":" + "\"" + pin + "\"" + "," +
                "\"nonce\"" + ":" + "\"" + nonce.ToString() + "\"" +
                "}";

                byte[] sadCypher = encryptOaepSHA512(card.infPubKey, Encoding.ASCII.GetBytes(s));

                sad = "{" +
                    "\"encryptKeyId\"" + ":" + "\"" + card.infPubKeyID + "\"" + "," +
                    "\"certificate\"" + ":" + "\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certificate)) + "\"" + "," +
                    "\"algorithm\"" + ":" + "\"" + "RSA_PKCS1" + "\"" + "," +
                    "\"digestType\"" + ":" + "\"" + hashType + "\"" + "," +
                    "\"digests\"" + ":" + "[";

                // Separates elements with commas, e.g. ["a","b"]; an empty array gives "[]".
                for (int i = 0; i < hashes.Length; i++)
                {
                    sad += "\"" + hashes[i] + "\"";
                    if (i != hashes.Length - 1)
                    {
                        sad += ",";
                    }
                }

                sad += "]" + "," +
                    "\"sadEncryptedData\"" + ":" + "\"" + CloudData.bin2txt(sadCypher, false, '\0') + "\"" +
                    "}";
            }
            catch(Exception ex)
            {
                // The full exception text goes back to the caller, and errorText stays untouched
                // on success.
                errorText = ex.ToString();
                return null;
            }
            return sad;
        }
    }
}
