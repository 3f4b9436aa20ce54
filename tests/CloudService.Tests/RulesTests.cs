/*
 * Checks the pure helpers the jobs depend on, with each test calling one static helper or a fresh
 * SoftcardData and asserting its output, so the tests share no state and can run in any order.
 * They cover the client-id codec, JSON value reading, public-key length and PEM fingerprints. They
 * also cover matching a certificate to a stored card key, TOTP codes, and DER encoding and
 * decoding.
 */
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// Rules the jobs rest on: the client-id codec (IDPData, the proxy password) and the reading
    /// of card public keys.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// A 2048-bit key in PEM text. It is shared read-only by the key-length, fingerprint and
        /// certificate-matching tests.
        /// </summary>
        const string publicKey2048 = "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnp5j4gs1J/NswKqtmH1H\n" +
            "851Xrxzh6GotgXXcbFJr1cljV36xlgEDUmuWTTWzpfnAd4nyuB4ZtnHR4VAWD6Q7\n" +
            "5FPgfX9aYMa6bE8LSJ36yvjSh0SEeJQuZjfA2N7jvrrV0y1EgmDvQZypbb8m4hUa\n" +
            "k/w+ZnY7mpSWOJ5HRIKrbbAzCdCXECIg3xUm1b+/m6EEwfQx7xOWsQGg9lukeXos\n" +
            "4c+qdBqwiHiz+g1kqi8VRS1eVRw+IaadozzYLTWo+DqN0Rgw7cHhPMVNOsYzJl/u\n" +
            "H6bG1z4NyBMmiZJxRnxNFFG0Rzz2Y1DkNCHCuu55ro9DEc6tGCl8j1rcD+9ZdR6F\n" +
            "WQIDAQAB\n" +
            "-----END PUBLIC KEY-----";

        [Fact]
        public void ClientIdCodecRoundTripsAndIsUrlSafe()
        {
            // The password holds '@', ':' and '/' so the round trip shows that these characters
            // survive, while the encoded form is only uppercase hex.
            string encoded = Config.getEncodedClientID("CloudService", "proxy", "p@ss:w/rd");
            Assert.Matches("^[0-9A-F]+$", encoded);
            string user = null, key = null;
            // Decoding gives back both user and key through the ref arguments when the same
            // product name is passed.
            Assert.True(Config.getDecodedClientID("CloudService", encoded, ref user, ref key));
            Assert.Equal("proxy", user);
            Assert.Equal("p@ss:w/rd", key);
        }

        [Fact]
        public void ClientIdCodecRefusesWhatItDidNotEncode()
        {
            string encoded = Config.getEncodedClientID("CloudService", "client", "secret");
            string user = null, key = null;
            // A product name other than the one used to encode makes the decode fail.
            Assert.False(Config.getDecodedClientID("OtherProduct", encoded, ref user, ref key));
            // Text that was never encoded is refused.
            Assert.False(Config.getDecodedClientID("CloudService", "plainpassword", ref user, ref key));
            // Overwriting the two hex characters at offsets 40 and 41 with "00" changes one
            // encoded byte, and the decode must then fail.
            Assert.False(Config.getDecodedClientID("CloudService", encoded.Substring(0, 40) + "00" + encoded.Substring(42), ref user, ref key));
            // None of the three refused decodes wrote to user, so it is still null.
            Assert.Null(user);
        }

        [Fact]
        public void JsonBareValueEndingTheTextIsReadWhole()
        {
            // jsonGetStringTable gives each object without its braces, so its last field ends the text.
            string[] cards = CloudData.jsonGetStringTable("[{\"pinRequired\":true,\"maxKeys\":12}]");
            // Here "12" runs to the end of the text with no comma or brace after it, and it must
            // still be read in full.
            Assert.Equal("12", CloudData.jsonGetStringValue(cards[0], "maxKeys"));
        }

        [Fact]
        public void CardKeyLengthComesFromTheSubjectPublicKeyInfo()
        {
            // The length is the key size in bits, here 2048.
            Assert.Equal(2048, CloudData.getPubKeyLen(publicKey2048));
        }

        [Fact]
        public void PemFingerprintIgnoresTextBeforeTheBeginMarker()
        {
            Assert.NotNull(CloudData.getPemFingerprint(publicKey2048));
            // Adding "Bag Attributes" text before the BEGIN marker leaves the fingerprint
            // unchanged.
            Assert.Equal(CloudData.getPemFingerprint(publicKey2048), CloudData.getPemFingerprint("Bag Attributes\n" + publicKey2048));
        }

        [Fact]
        public void CardKeyIsFoundForACertificateWhoseKeyIsNotAlignedInBase64()
        {
            // In a 1024-bit key's SubjectPublicKeyInfo the key bits start at byte 22.
            const string cert1024 = "-----BEGIN CERTIFICATE-----\n" +
                "MIIB9DCCAV2gAwIBAgIUW6OLfYncz6XacsNasCW89gwBADYwDQYJKoZIhvcNAQEL\n" +
                "BQAwDDEKMAgGA1UEAwwBdDAeFw0yNjEyMTQxNzQ5MjBaFw0zNjEyMTExNzQ5MjBa\n" +
                "MAwxCjAIBgNVBAMMAXQwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAMRcq3qx\n" +
                "XFABzW5W4vp9vGdAY/T3LM0IMk+Wq0kia+dyd+Utsi9nORt33LcMvsfSeY6XmNzx\n" +
                "4B0J1SSMLxd1gl4wjit/jT8k9VAr+DsYlQ1dEPrObal8mTbVnWjSAosK2PRzUFKX\n" +
                "HjgZ4YZyenRu/263CfwhPewd+R17hE5MjICJAgMBAAGjUzBRMB0GA1UdDgQWBBQB\n" +
                "ObaT+emmmuzJWGoYK0LjRE2LCTAfBgNVHSMEGDAWgBQBObaT+emmmuzJWGoYK0Lj\n" +
                "RE2LCTAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAH4h0zxAQprT\n" +
                "3YW7fy1TSTeBquZAgsroEOIwYFvwSFRDGwX/rHDTbfSFbd0MxamYfUtBz+XT5wyR\n" +
                "TEP0MY9FqhB/hA+f607T3DVKLjbw0sOYjNTDsQIBw7UJj6CGqXSHe+I5mQOVVyoL\n" +
                "Gpm0DevFMd9CYpyQTO7ookedvA1NtEio\n" +
                "-----END CERTIFICATE-----";
            const string key1024 = "-----BEGIN PUBLIC KEY-----\n" +
                "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDEXKt6sVxQAc1uVuL6fbxnQGP0\n" +
                "9yzNCDJPlqtJImvncnflLbIvZzkbd9y3DL7H0nmOl5jc8eAdCdUkjC8XdYJeMI4r\n" +
                "f40/JPVQK/g7GJUNXRD6zm2pfJk21Z1o0gKLCtj0c1BSlx44GeGGcnp0bv9utwn8\n" +
                "IT3sHfkde4ROTIyAiQIDAQAB\n" +
                "-----END PUBLIC KEY-----";
            // Two keys are stored under labels "a" and "b". The lookup must skip the 2048-bit key
            // and return the 1024-bit PEM text exactly as it was added.
            SoftcardData card = new SoftcardData();
            card.addPublicKey(publicKey2048, "a");
            card.addPublicKey(key1024, "b");
            Assert.Equal(key1024, card.getPubKeyByCert(cert1024));
        }

        [Fact]
        public void TotpTakesSecretsOfAnyLength()
        {
            // The digit count argument sets the code length. A 10-byte secret works with SHA1 and
            // a 20-byte secret with SHA256.
            Assert.Matches("^[0-9]{6}$", TotpCalc.qrGetOTP(new byte[10], "SHA1", 6, 30));
            Assert.Matches("^[0-9]{8}$", TotpCalc.qrGetOTP(new byte[20], "SHA256", 8, 30));
        }

        [Fact]
        public void Asn1DecodesHighTagsAndRefusesLengthsPastTheBuffer()
        {
            uint tag = 0;
            byte[] val;
            // 0x1F starts a high tag whose bytes run through 0x81 (continued) and 0x01 (last). The
            // tag comes back as 0x1F8101, 0x02 is the length, and 2 value bytes follow, so 6 bytes
            // are consumed.
            Assert.Equal(6u, Asn1Utils.decodeDer(new byte[] { 0x1F, 0x81, 0x01, 0x02, 0xAA, 0xBB }, ref tag, out val));
            Assert.Equal(0x1F8101u, tag);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, val);
            // 0x84 asks for four length bytes giving 0xFFFFFFFF, far past the 7-byte buffer, so 0
            // is returned.
            Assert.Equal(0u, Asn1Utils.decodeDer(new byte[] { 0x04, 0x84, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }, ref tag, out val));
        }

        [Fact]
        public void Asn1EncodesLongValuesAndBitStrings()
        {
            uint tag = 0, usedBits = 0;
            byte[] val;
            // 70000 is 0x011170 and needs three length bytes after a 0x83 prefix. The header is 1
            // + 1 + 3 = 5 bytes, so 70005 bytes are used in all.
            Assert.Equal(70005u, Asn1Utils.decodeDer(Asn1Utils.encodeDer(0x04, new byte[70000]), ref tag, out val));
            Assert.Equal(70000, val.Length);
            // The leading 0x03 counts unused bits: 0xA8 is 10101000, whose three low zero bits are
            // padding.
            Assert.Equal(new byte[] { 0x03, 0x05, 0xA8 }, Asn1Utils.encodeBitStringFromByteArray(new byte[] { 0x05, 0xA8 }, true));
            Assert.Equal(new byte[] { 0x05, 0xA8 }, Asn1Utils.decodeBitString2ByteArray(new byte[] { 0x03, 0x05, 0xA8 }, ref usedBits));
            // Two bytes give 16 bits, and 16 minus 3 unused bits leaves 13.
            Assert.Equal(13u, usedBits);
        }
    }
}
