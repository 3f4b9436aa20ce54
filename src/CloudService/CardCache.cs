/*
 * Caches one RSA public key and its ID per card checksum in a static list shared by the whole
 * process. StoreCardInfrastructureKey adds an entry only when the checksum is new, and
 * LoadCardInfrastructureKey returns a matching entry through its ref parameters. Both derive the
 * checksum with GetCardCKS and give up when it is 0.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace CloudService
{
    internal static class CardCache
    {
        private class CardInfrastructureKey
        {
            public int cksNr;
            public string infPubKeyID;
            public RSA infPubKey;
        }

        private static readonly List<CardInfrastructureKey> infKeyList = new List<CardInfrastructureKey>();

        /// <summary>
        /// Sums the four 3-digit groups at positions 4–15 of a 16-character number modulo 1000,
        /// e.g. 123+456+789+012 = 1380 → 380; a wrong length, a null or a non-numeric group yields
        /// 0.
        /// </summary>
        private static int GetCardCKS(string cardNr)
        {
            int cksNr = 0;

            try
            {
                if (cardNr.Length != 16) throw new ArgumentException();
                Int32 c1 = Int32.Parse(cardNr.Substring(4, 3));
                Int32 c2 = Int32.Parse(cardNr.Substring(7, 3));
                Int32 c3 = Int32.Parse(cardNr.Substring(10, 3));
                Int32 c4 = Int32.Parse(cardNr.Substring(13, 3));
                cksNr = (c1 + c2 + c3 + c4) % 1000;
            } catch {
            }

            return cksNr;
        }

        public static void StoreCardInfrastructureKey(string cardNr, string infPubKeyID, RSA infPubKey)
        {
            int cksNr = GetCardCKS(cardNr);
            if (cksNr == 0) return;
            foreach (var cik in infKeyList)
            {
                // The first key stored for a checksum is kept, and different cards that share a
                // checksum share that key.
                if (cik.cksNr == cksNr) return;
            }
            CardInfrastructureKey newCik = new CardInfrastructureKey();
            newCik.cksNr = cksNr;
            newCik.infPubKeyID = infPubKeyID;
            newCik.infPubKey = infPubKey;
            infKeyList.Add(newCik);
        }

        /// <summary>
        /// On false the ref arguments keep the values the caller passed in.
        /// </summary>
        public static bool LoadCardInfrastructureKey(string cardNr, ref string infPubKeyID, ref RSA infPubKey)
        {
            int cksNr = GetCardCKS(cardNr);
            if (cksNr == 0) return false;
            foreach (var cik in infKeyList)
            {
                if (cik.cksNr == cksNr)
                {
                    infPubKeyID = cik.infPubKeyID;
                    infPubKey = cik.infPubKey;
                    return true;
                }
            }
            return false;
        }
    }
}
