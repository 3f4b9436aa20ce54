/*
 * Plain holders for RSA key components as raw byte arrays, with no logic. The two-argument
 * public-key constructor clones both arrays, so later changes to the caller's arrays do not reach
 * the key; a null argument throws there.
 */
using System.Security.Cryptography;

namespace CloudService
{
    /// <summary>
    /// Klasa implementuje strukture klucza publicznego PKCS
    /// </summary>
    public class PKCS1RSAPublicKey
    {
        public byte[] n;
        public byte[] e;
        public PKCS1RSAPublicKey()
        {
        }
        public PKCS1RSAPublicKey(byte[] modulus, byte[] exponent)
        { 
            n=(byte[])modulus.Clone();
            e=(byte[])exponent.Clone();
        }
    }
    /// <summary>
    /// Klasa implementuje strukture klucza prywatnego PKCS
    /// </summary>
    public class PKCS1RSAPrivateKey
    {
       public byte[] n;
       public byte[] e;
       public byte[] d;
       public byte[] p;
       public byte[] q;
       public byte[] dmodp1;
       public byte[] dmodq1;
       public byte[] invqmodp;

       public PKCS1RSAPrivateKey()
        {
        }
    }
}
