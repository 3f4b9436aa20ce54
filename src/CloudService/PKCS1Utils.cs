namespace CloudService
{
    /// <summary>
    /// Reads RSA public keys in the PKCS#1 layout that PKCS1.cs holds.
    /// </summary>
    public static class PKCS1Utils
    {
        /// <summary>
        /// Takes a SubjectPublicKeyInfo SEQUENCE { AlgorithmIdentifier, BIT STRING } and returns
        /// the RSAPublicKey SEQUENCE held in the bit string.
        /// </summary>
        public static Asn1TLV PublicKeyInfo2RSAPublicKey(Asn1TLV publicKeyInfo)
        {
            uint usedBits = 0;
            return Asn1TLV.decodeTLV(Asn1Utils.decodeBitString2ByteArray(publicKeyInfo.valList[1].val, ref usedBits));
        }

        /// <summary>
        /// Takes an RSAPublicKey SEQUENCE { INTEGER n, INTEGER e }. The DER sign byte is dropped,
        /// so a 2048-bit modulus gives 256 bytes.
        /// </summary>
        public static PKCS1RSAPublicKey decodeRSAPublicKey(Asn1TLV rsaPublicKey)
        {
            return new PKCS1RSAPublicKey(Asn1Utils.decodeInteger2ByteArray(rsaPublicKey.valList[0].val),
                Asn1Utils.decodeInteger2ByteArray(rsaPublicKey.valList[1].val));
        }
    }
}
