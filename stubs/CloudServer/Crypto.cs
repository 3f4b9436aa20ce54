// Stand-in helpers for the cloud signing service (see Server.cs): a minimal DER encoder, X.509
// certificates from a test CA made in memory, raw RSA (PKCS#1 v1.5 signatures and decryption,
// OAEP decoding), RFC 6238 codes and base32.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace CloudServer
{
    static class Der
    {
        public static byte[] Tlv(byte tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            List<byte> r = new List<byte> { tag };
            if (body.Length < 128)
                r.Add((byte)body.Length);
            else
            {
                byte[] len = BitConverter.GetBytes(body.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                r.Add((byte)(0x80 | len.Length));
                r.AddRange(len);
            }
            r.AddRange(body);
            return r.ToArray();
        }

        public static byte[] Seq(params byte[][] parts) { return Tlv(0x30, parts); }

        public static byte[] Int(byte[] unsignedBigEndian)
        {
            byte[] v = unsignedBigEndian.SkipWhile(b => b == 0).ToArray();
            if (v.Length == 0 || v[0] >= 0x80)
                v = new byte[] { 0 }.Concat(v).ToArray();
            return Tlv(0x02, v);
        }

        public static byte[] Oid(string dotted)
        {
            long[] a = dotted.Split('.').Select(long.Parse).ToArray();
            List<byte> r = new List<byte> { (byte)(a[0] * 40 + a[1]) };
            for (int i = 2; i < a.Length; i++)
            {
                List<byte> g = new List<byte> { (byte)(a[i] & 0x7f) };
                for (long v = a[i] >> 7; v > 0; v >>= 7)
                    g.Insert(0, (byte)(0x80 | (v & 0x7f)));
                r.AddRange(g);
            }
            return Tlv(0x06, r.ToArray());
        }

        public static byte[] Null() { return new byte[] { 0x05, 0x00 }; }

        public static byte[] Bits(byte[] data) { return Tlv(0x03, new byte[] { 0 }, data); }

        public static byte[] Octets(byte[] data) { return Tlv(0x04, data); }

        public static byte[] Time(DateTime t)
        {
            t = t.ToUniversalTime();
            if (t.Year < 2050)
                return Tlv(0x17, Encoding.ASCII.GetBytes(t.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"));
            return Tlv(0x18, Encoding.ASCII.GetBytes(t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"));
        }

        public static byte[] Name(string cn)
        {
            return Seq(Tlv(0x31, Seq(Oid("2.5.4.6"), Tlv(0x13, Encoding.ASCII.GetBytes("PL")))),
                Tlv(0x31, Seq(Oid("2.5.4.10"), Tlv(0x0C, Encoding.UTF8.GetBytes("CloudServer test")))),
                Tlv(0x31, Seq(Oid("2.5.4.3"), Tlv(0x0C, Encoding.UTF8.GetBytes(cn)))));
        }

        /// <summary>
        /// Reads one TLV at pos; returns the value bytes and moves pos past it.
        /// </summary>
        public static byte[] Read(byte[] d, ref int pos, out byte tag)
        {
            tag = d[pos++];
            int len = d[pos++];
            if (len >= 0x80)
            {
                int n = len & 0x7f;
                len = 0;
                for (int i = 0; i < n; i++)
                    len = (len << 8) | d[pos++];
            }
            byte[] v = new byte[len];
            Array.Copy(d, pos, v, 0, len);
            pos += len;
            return v;
        }
    }

    static class Rsa
    {
        static BigInteger Num(byte[] be) { return new BigInteger(be.Reverse().Concat(new byte[] { 0 }).ToArray()); }

        static byte[] Bytes(BigInteger v, int len)
        {
            byte[] le = v.ToByteArray();
            byte[] r = new byte[len];
            for (int i = 0; i < len && i < le.Length; i++)
                r[len - 1 - i] = le[i];
            return r;
        }

        public static byte[] Private(RSAParameters k, byte[] input)
        {
            BigInteger c = Num(input), p = Num(k.P), q = Num(k.Q);
            BigInteger m1 = BigInteger.ModPow(c, Num(k.DP), p), m2 = BigInteger.ModPow(c, Num(k.DQ), q);
            BigInteger h = ((m1 - m2) % p + p) * Num(k.InverseQ) % p;
            return Bytes(m2 + h * q, k.Modulus.Length);
        }

        public static byte[] Public(RSAParameters k, byte[] input)
        {
            return Bytes(BigInteger.ModPow(Num(input), Num(k.Exponent), Num(k.Modulus)), k.Modulus.Length);
        }

        public static readonly Dictionary<string, string> DigestOids = new Dictionary<string, string>
        {
            { "SHA1", "1.3.14.3.2.26" }, { "SHA224", "2.16.840.1.101.3.4.2.4" }, { "SHA256", "2.16.840.1.101.3.4.2.1" },
            { "SHA384", "2.16.840.1.101.3.4.2.2" }, { "SHA512", "2.16.840.1.101.3.4.2.3" }
        };
        static readonly Dictionary<string, int> digestLengths = new Dictionary<string, int>
        {
            { "SHA1", 20 }, { "SHA224", 28 }, { "SHA256", 32 }, { "SHA384", 48 }, { "SHA512", 64 }
        };

        public static bool DigestFits(string digestType, byte[] digest)
        {
            return digestType != null && digestLengths.ContainsKey(digestType) && digestLengths[digestType] == digest.Length;
        }

        /// <summary>
        /// EMSA-PKCS1-v1_5: 00 01 FF..FF 00 DigestInfo.
        /// </summary>
        static byte[] Encode(string digestType, byte[] digest, int k)
        {
            byte[] info = Der.Seq(Der.Seq(Der.Oid(DigestOids[digestType]), Der.Null()), Der.Octets(digest));
            byte[] em = Enumerable.Repeat((byte)0xff, k).ToArray();
            em[0] = 0;
            em[1] = 1;
            em[k - info.Length - 1] = 0;
            Array.Copy(info, 0, em, k - info.Length, info.Length);
            return em;
        }

        public static byte[] Sign(RSAParameters k, string digestType, byte[] digest)
        {
            return Private(k, Encode(digestType, digest, k.Modulus.Length));
        }

        public static bool Verify(RSAParameters k, string digestType, byte[] digest, byte[] sig)
        {
            return sig.Length == k.Modulus.Length && Public(k, sig).SequenceEqual(Encode(digestType, digest, k.Modulus.Length));
        }

        /// <summary>
        /// RSAES-PKCS1-v1_5 or, with a hash, RSAES-OAEP (MGF1 with the same hash, empty label).
        /// Returns null when the padding is wrong.
        /// </summary>
        public static byte[] Decrypt(RSAParameters k, byte[] c, HashAlgorithm oaep)
        {
            // A ciphertext of the wrong length or a bad padding gives null here, unlike
            // RSA.Decrypt in .NET, which throws a CryptographicException, so callers test for null
            // rather than catching.
            if (c.Length != k.Modulus.Length)
                return null;
            byte[] em = Private(k, c);
            if (oaep == null)
            {
                int z = Array.IndexOf(em, (byte)0, 2);
                return (em[0] == 0 && em[1] == 2 && z >= 10) ? em.Skip(z + 1).ToArray() : null;
            }
            int h = oaep.HashSize / 8;
            byte[] seed = em.Skip(1).Take(h).ToArray(), db = em.Skip(1 + h).ToArray();
            Xor(seed, Mgf1(oaep, db, h));
            Xor(db, Mgf1(oaep, seed, db.Length));
            int one = Array.IndexOf(db, (byte)1, h);
            if (em[0] != 0 || !db.Take(h).SequenceEqual(oaep.ComputeHash(new byte[0])) || one < 0 || db.Skip(h).Take(one - h).Any(b => b != 0))
                return null;
            return db.Skip(one + 1).ToArray();
        }

        static void Xor(byte[] a, byte[] mask)
        {
            for (int i = 0; i < a.Length; i++)
                a[i] ^= mask[i];
        }

        static byte[] Mgf1(HashAlgorithm hash, byte[] seed, int len)
        {
            List<byte> r = new List<byte>();
            for (int i = 0; r.Count < len; i++)
                r.AddRange(hash.ComputeHash(seed.Concat(BitConverter.GetBytes(i).Reverse()).ToArray()));
            return r.Take(len).ToArray();
        }

        public static byte[] Spki(RSAParameters k)
        {
            return Der.Seq(Der.Seq(Der.Oid("1.2.840.113549.1.1.1"), Der.Null()),
                Der.Bits(Der.Seq(Der.Int(k.Modulus), Der.Int(k.Exponent))));
        }

        /// <summary>
        /// Modulus of a SubjectPublicKeyInfo (the key is found again by it).
        /// </summary>
        public static byte[] SpkiModulus(byte[] spki)
        {
            byte tag;
            int pos = 0;
            byte[] outer = Der.Read(spki, ref pos, out tag);
            pos = 0;
            Der.Read(outer, ref pos, out tag);
            byte[] bits = Der.Read(outer, ref pos, out tag);
            pos = 0;
            byte[] rsaKey = Der.Read(bits.Skip(1).ToArray(), ref pos, out tag);
            pos = 0;
            return Der.Read(rsaKey, ref pos, out tag).SkipWhile(b => b == 0).ToArray();
        }

        public static string Pem(string label, byte[] der)
        {
            string b64 = Convert.ToBase64String(der);
            StringBuilder s = new StringBuilder("-----BEGIN " + label + "-----\n");
            for (int i = 0; i < b64.Length; i += 64)
                s.Append(b64.Substring(i, Math.Min(64, b64.Length - i)) + "\n");
            return s + "-----END " + label + "-----";
        }

        /// <summary>
        /// DER of the first PEM block with the given label, or null.
        /// </summary>
        public static byte[] FromPem(string pem, string label)
        {
            string begin = "-----BEGIN " + label + "-----", end = "-----END " + label + "-----";
            int b = pem.IndexOf(begin), e = pem.IndexOf(end);
            if (b < 0 || e < b)
                return null;
            return Convert.FromBase64String(pem.Substring(b + begin.Length, e - b - begin.Length).Replace("\r", "").Replace("\n", ""));
        }
    }

    static class Certs
    {
        static int serial = 1;

        /// <summary>
        /// Types as CloudData.getCertType tells them apart: Q/QNATURAL/QSEAL carry the QC
        /// statements (with QcType eSign or eSeal), NQCODE the codeSigning EKU, NQ neither.
        /// </summary>
        public static byte[] Issue(RSAParameters caKey, string caName, RSAParameters subjectKey, string cn, string type, bool expired, bool ca)
        {
            List<byte[]> ext = new List<byte[]>();
            if (ca)
            {
                ext.Add(Der.Seq(Der.Oid("2.5.29.19"), new byte[] { 0x01, 0x01, 0xff }, Der.Octets(Der.Seq(new byte[] { 0x01, 0x01, 0xff }))));
                ext.Add(Der.Seq(Der.Oid("2.5.29.15"), Der.Octets(Der.Tlv(0x03, new byte[] { 1, 0x06 }))));
            }
            else if (type == "NQCODE")
            {
                ext.Add(Der.Seq(Der.Oid("2.5.29.15"), Der.Octets(Der.Tlv(0x03, new byte[] { 7, 0x80 }))));
                ext.Add(Der.Seq(Der.Oid("2.5.29.37"), Der.Octets(Der.Seq(Der.Oid("1.3.6.1.5.5.7.3.3")))));
            }
            else if (type == "NQ")
                ext.Add(Der.Seq(Der.Oid("2.5.29.15"), Der.Octets(Der.Tlv(0x03, new byte[] { 5, 0xa0 }))));
            else
            {
                ext.Add(Der.Seq(Der.Oid("2.5.29.15"), Der.Octets(Der.Tlv(0x03, new byte[] { 6, 0x40 }))));
                List<byte[]> qc = new List<byte[]> { Der.Seq(Der.Oid("0.4.0.1862.1.1")) };
                if (type == "QNATURAL" || type == "QSEAL")
                    qc.Add(Der.Seq(Der.Oid("0.4.0.1862.1.6"), Der.Seq(Der.Oid(type == "QNATURAL" ? "0.4.0.1862.1.6.1" : "0.4.0.1862.1.6.2"))));
                ext.Add(Der.Seq(Der.Oid("1.3.6.1.5.5.7.1.3"), Der.Octets(Der.Seq(qc.ToArray()))));
            }

            DateTime from = expired ? DateTime.UtcNow.AddYears(-2) : DateTime.UtcNow.AddDays(-1);
            DateTime to = expired ? DateTime.UtcNow.AddDays(-1) : DateTime.UtcNow.AddYears(ca ? 10 : 2);
            byte[] alg = Der.Seq(Der.Oid("1.2.840.113549.1.1.11"), Der.Null());
            byte[] tbs = Der.Seq(Der.Tlv(0xa0, Der.Int(new byte[] { 2 })),
                Der.Int(BitConverter.GetBytes(DateTime.UtcNow.Ticks).Concat(BitConverter.GetBytes(serial++)).ToArray()),
                alg, Der.Name(caName), Der.Seq(Der.Time(from), Der.Time(to)), Der.Name(cn), Rsa.Spki(subjectKey),
                Der.Tlv(0xa3, Der.Seq(ext.ToArray())));
            byte[] sig = Rsa.Sign(caKey, "SHA256", SHA256.Create().ComputeHash(tbs));
            return Der.Seq(tbs, alg, Der.Bits(sig));
        }
    }

    static class Totp
    {
        public static byte[] Base32(string s)
        {
            const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            List<byte> r = new List<byte>();
            int bits = 0, acc = 0;
            foreach (char c in s.TrimEnd('=').ToUpper())
            {
                acc = (acc << 5) | abc.IndexOf(c);
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    r.Add((byte)(acc >> bits));
                    acc &= (1 << bits) - 1;
                }
            }
            return r.ToArray();
        }

        /// <summary>
        /// RFC 6238 code for the time step that holds unixSeconds.
        /// </summary>
        public static string Code(byte[] secret, string alg, int digits, int period, long unixSeconds)
        {
            HMAC hmac = alg == "SHA512" ? new HMACSHA512(secret) : alg == "SHA256" ? (HMAC)new HMACSHA256(secret) : new HMACSHA1(secret);
            byte[] h = hmac.ComputeHash(BitConverter.GetBytes(unixSeconds / period).Reverse().ToArray());
            int o = h[h.Length - 1] & 0xf;
            int bin = ((h[o] & 0x7f) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3];
            return (bin % (int)Math.Pow(10, digits)).ToString().PadLeft(digits, '0');
        }
    }
}
