/*
 * Parses a DER-encoded PKCS#7 ContentInfo that wraps EnvelopedData, walking the Asn1TLV tree from
 * Asn1TLV.decodeTLV top-down. parseEnvelopedDataContent checks the outer wrapper,
 * decodeEnvelopedData splits it into recipient and encrypted content, and those parts descend into
 * decodeRecipientInfo, decodeIssuerAndSerialNumber and decodeEncryptedContentInfo. Every level
 * checks tags, child counts and versions and returns null on any mismatch, so a null result only
 * says the structure did not match. Algorithm identifiers are resolved through X509Utils.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CloudService
{
    public static class PKCS7Utils
    {
        /// <summary>
        /// Content bytes of the two object identifiers, without tag or length, compared against the
        /// values of 0x06 (OBJECT IDENTIFIER) elements.
        /// </summary>
        public static readonly byte[] pkcs7OIDenvelopedData = { 42, 134, 72, 134, 247, 13, 1, 7, 3 };
        public static readonly byte[] pkcs7OIDdata = { 42, 134, 72, 134, 247, 13, 1, 7, 1 };

        public static PKCS7Issuer decodeIssuerAndSerialNumber(Asn1TLV tlv)
        {
            if (tlv == null) return null;
            // Expects a SEQUENCE (0x30) of exactly the issuer name, itself a SEQUENCE, and the
            // serial number as an INTEGER (0x02); the name is kept as its raw TLV, undecoded.
            if (tlv.tag != 0x30) return null;
            if (tlv.valList == null) return null;
            if (tlv.valList.Count != 2) return null;

            if (tlv.valList[0].tag != 0x30) return null;
            PKCS7Issuer ret = new PKCS7Issuer();
            ret.name = tlv.valList[0];

            if (tlv.valList[1].tag != 0x02) return null;
            ret.serialNumber = Asn1Utils.decodeInteger2ByteArray(tlv.valList[1].val);
            if (ret.serialNumber == null) return null;
            return ret;
        }

        public static PKCS7RecipientInfo decodeRecipientInfo(Asn1TLV tlv)
        {
            if (tlv == null) return null;
            if (tlv.tag != 0x30) return null;
            if (tlv.valList == null) return null;
            // RecipientInfo must have four children: a version INTEGER equal to 0, issuer and
            // serial, a key-encryption algorithm SEQUENCE and the encrypted key as an OCTET STRING
            // (0x04).
            if (tlv.valList.Count != 4) return null;

            if (tlv.valList[0].tag != 0x02) return null;
            uint verInt = Asn1Utils.decodeInteger2Int(tlv.valList[0].val);
            if (verInt != 0) return null;

            PKCS7Issuer issuer = PKCS7Utils.decodeIssuerAndSerialNumber(tlv.valList[1]);
            if (issuer == null) return null;
            if (tlv.valList[2].tag != 0x30) return null;
            if (tlv.valList[3].tag != 0x04) return null;

            PKCS7RecipientInfo ret = new PKCS7RecipientInfo();
            ret.issuer = issuer;
            ret.keyAlgID = X509Utils.getAlgIDFormAlgoritmInfo(tlv.valList[2], out ret.keyAlgParam);
            // An algorithm ID of 0 from X509Utils is treated as unrecognized and rejects the whole
            // entry.
            if (ret.keyAlgID == 0) return null;
            ret.encKey = Asn1Utils.decodeOctetString(tlv.valList[3].val);
            return ret;
        }

        public static PKCS7RecipientInfo decodeRecipientInfos(Asn1TLV tlv)
        {
            if (tlv == null) return null;
            // recipientInfos is a SET (0x31); only its first element is decoded, and any further
            // recipients are ignored.
            if (tlv.tag != 0x31) return null;
            if (tlv.valList == null) return null;
            if (tlv.valList.Count == 0) return null;
            return PKCS7Utils.decodeRecipientInfo(tlv.valList[0]);
        }

        public static PKCS7EncryptedContentInfo decodeEncryptedContentInfo(Asn1TLV tlv)
        {
            if (tlv == null) return null;
            if (tlv.tag != 0x30) return null;
            if (tlv.valList == null) return null;
            if (tlv.valList.Count != 3) return null;

            if (tlv.valList[0].tag != 0x06) return null;
            // The encrypted content must be typed as plain data; any other content-type OID is
            // rejected.
            if (!Asn1Utils.byteArrayCompare(tlv.valList[0].val, PKCS7Utils.pkcs7OIDdata)) return null;

            PKCS7EncryptedContentInfo ret = new PKCS7EncryptedContentInfo();
            ret.encAlgID = X509Utils.getAlgIDFormAlgoritmInfo(tlv.valList[1], out ret.encAlgParam);
            if (ret.encAlgID == 0) return null;

            if (tlv.valList[2].tag != 0x04) return null;
            if (tlv.valList[2].val == null) return null;
            ret.encContent = Asn1Utils.decodeOctetString(tlv.valList[2].val);
            if (ret.encContent == null) return null;
            return ret;
        }

        public static PKCS7EnvelopedData decodeEnvelopedData(Asn1TLV tlv)
        {
            if (tlv == null) return null;
            if (tlv.tag != 0x30) return null;
            if (tlv.valList == null) return null;
            // EnvelopedData is read as exactly version 0, the recipient SET and one encrypted
            // content info, in that order.
            if (tlv.valList.Count != 3) return null;

            if (tlv.valList[0].tag != 0x02) return null;
            uint verInt = Asn1Utils.decodeInteger2Int(tlv.valList[0].val);
            if (verInt != 0) return null;

            PKCS7RecipientInfo recipient = PKCS7Utils.decodeRecipientInfos(tlv.valList[1]);
            if (recipient == null) return null;
            PKCS7EncryptedContentInfo content = PKCS7Utils.decodeEncryptedContentInfo(tlv.valList[2]);
            if (content == null) return null;

            return new PKCS7EnvelopedData() {
                recipient = recipient,
                content = content
            };
        }

        public static PKCS7EnvelopedData parseEnvelopedDataContent(byte[] der)
        {
            if (der == null) return null;
            Asn1TLV tlv = Asn1TLV.decodeTLV(der);
            if (tlv == null) return null;

            if (tlv.tag != 0x30) return null;
            if (tlv.valList == null) return null;
            // The outer ContentInfo must be a SEQUENCE of the envelopedData OID and a
            // context-specific explicit [0] wrapper (0xA0) that holds exactly one child, the
            // EnvelopedData itself.
            if (tlv.valList.Count != 2) return null;

            if (tlv.valList[0].tag != 0x06) return null;
            if (!Asn1Utils.byteArrayCompare(PKCS7Utils.pkcs7OIDenvelopedData, tlv.valList[0].val)) return null;
            if (tlv.valList[1].tag != 0xA0) return null;
            if (tlv.valList[1].valList == null) return null;
            if (tlv.valList[1].valList.Count != 1) return null;

            return PKCS7Utils.decodeEnvelopedData(tlv.valList[1].valList[0]);
        }
    }
}
