/*
 * Holds a tree of DER tag-length-value nodes: a tag, the raw value bytes, and an optional list of
 * child nodes parsed from those bytes. Decoding goes through Asn1Utils.decodeDer. Decode and
 * decodeTLVList recursively try to read each value as a run of TLVs, and keep the children only
 * when the whole value parses. Encode and encodeTLVList walk the tree back through encodeDer, and
 * build a node from its children instead of val whenever valList is non-null.
 */
using System;
using System.Collections.Generic;

namespace CloudService
{
    /// <summary>
    /// klasa do obslugi standardu ASN1 - DER - tworzenie obiektow TLV
    /// </summary>

    public class Asn1TLV
    {
        /// <summary>
        /// The tag is packed big-endian as decodeDer read it; for example, a multi-byte tag 0x1F
        /// 0x20 becomes 0x1F20.
        /// </summary>
        public uint tag;
        public byte[] val;
        /// <summary>
        /// This is null when val is empty or does not parse fully as TLVs. When it is set, Encode
        /// rebuilds the value from it and ignores val.
        /// </summary>
        public List<Asn1TLV> valList;

        /// <summary>
        /// inicjalizacja
        /// </summary>
        public Asn1TLV()
        {
        }
        public Asn1TLV(uint t, byte[] v)
        {
            tag = t;
            val = v;
        }
        /// <summary>
        /// A zero length from Decode means failure, so null is returned. Bytes after the first TLV
        /// are ignored.
        /// </summary>
        public static Asn1TLV decodeTLV(byte[] data)
        {
            Asn1TLV asn1tlv = new Asn1TLV();
            if (asn1tlv.Decode(data) == 0)
                return null;
            return asn1tlv;
        }
        /// <summary>
        /// Rozwiazuje obiekt z DERa
        /// </summary>
        /// <param name="derTag"></param>
        /// <param name="derBuf"></param>
        /// <returns></returns>
        public uint parse(uint derTag, byte[] derBuf)
        {
            uint dataLen;
            uint dataOff;
            uint tag = 0;
            byte[] dat = null;
            // This local shadows the val field and holds the unread rest of derBuf.
            byte[] val = derBuf;
            this.tag = derTag;
            if (derBuf == null) return 0;
            this.val = new byte[derBuf.Length];
            System.Array.Copy(derBuf, this.val, derBuf.Length);
            valList = null;
            dataOff = 0;
            while (true)
            {
                dataLen = Asn1Utils.decodeDer(val, ref tag, out dat);
                if (dataLen == 0)
                {
                    if (valList != null)
                    {
                        valList.Clear();
                        valList = null;
                    }
                    break;
                }
                if (valList == null) valList = new List<Asn1TLV>();
                valList.Add(new Asn1TLV());
                valList[valList.Count - 1].parse(tag, dat);
                dataOff += dataLen;
                if (dataOff == derBuf.Length) break;
                // decodeDer always starts at index 0, so the remainder is copied into a fresh
                // array rather than indexed.
                val = new byte[derBuf.Length - dataOff];
                Array.Copy(derBuf, dataOff, val, 0, derBuf.Length - dataOff);
            }
            return dataOff;

        }
        /// <summary>
        /// Tworzy liste obiektow z podanego bloku danych
        /// </summary>
        /// <param name="derData"></param>
        /// <returns></returns>
        public static List<Asn1TLV> decodeTLVList(byte[] derData)
        {
            if (derData == null) return null;
            if (derData.Length == 0) return null;

            List<Asn1TLV> tlvList = new List<Asn1TLV>();
            uint tlvLen;
            uint tlvOff = 0;
            uint tag = 0;
            byte[] val = null;
            byte[] inTLV = derData;
            while (true)
            {
                tlvLen = Asn1Utils.decodeDer(inTLV, ref tag, out val);
                if (tlvLen == 0)
                    return null;

                tlvList.Add(new Asn1TLV());
                tlvList[tlvList.Count - 1].tag = tag;
                tlvList[tlvList.Count - 1].val = val;
                tlvList[tlvList.Count - 1].valList = decodeTLVList(val);

                tlvOff += tlvLen;
                if (tlvOff == derData.Length) break;
                inTLV = new byte[derData.Length - tlvOff];
                Array.Copy(derData, tlvOff, inTLV, 0, derData.Length - tlvOff);
            }
            return tlvList;
        }
        /// <summary>
        /// Koduje liste obiektow do DER
        /// </summary>
        /// <param name="tlvList"></param>
        /// <returns></returns>
        public static byte[] encodeTLVList(List<Asn1TLV> tlvList)
        {
            if (tlvList == null) return null;
            if (tlvList.Count == 0) return null;
            List<byte[]> derList = new List<byte[]>();
            for (int i = 0; i < tlvList.Count; i++)
            {
                if (tlvList[i].valList == null)
                    derList.Add(Asn1Utils.encodeDer(tlvList[i].tag, tlvList[i].val));
                else
                    derList.Add(Asn1Utils.encodeDer(tlvList[i].tag, encodeTLVList(tlvList[i].valList)));
            }
            // sprawdzamy wielkosc wynikowej tablicy
            int totalLen = 0;
            for (int i = 0; i < derList.Count; i++)
                totalLen += derList[i].Length;
            byte[] outBuf = new byte[totalLen];
            int outBufOff = 0;
            for (int i = 0; i < derList.Count; i++)
            {
                Array.Copy(derList[i], 0, outBuf, outBufOff, derList[i].Length);
                outBufOff += derList[i].Length;
            }
            return outBuf;
        }
        /// <summary>
        /// alias dla parse z blokiem zawierajacym tag jak i dane
        /// </summary>
        /// <param name="derData"></param>
        /// <returns></returns>
        public uint Decode(byte[] derData)
        {
            tag = 0;
            val = null;
            valList = null;
            uint decodedLen = Asn1Utils.decodeDer(derData, ref tag, out val);
            if (decodedLen != 0)
                valList = Asn1TLV.decodeTLVList(val);
            return decodedLen;
        }
        /// <summary>
        /// Zwraca obiekt zakodowany w DER
        /// </summary>
        /// <returns></returns>
        public byte[] Encode()
        {
            if (valList != null)
            {
                byte[] buf = encodeTLVList(valList);
                return Asn1Utils.encodeDer(tag, buf);
            }
            else
                return Asn1Utils.encodeDer(tag, val);
        }
    }
}
