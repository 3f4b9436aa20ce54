/*
 * Keeps one cloud card's state as the client knows it: counters, limits, and the PEM public keys
 * and certificates read from the server. Keys and certificates live in index-aligned parallel
 * lists. Lookups compare PEM text after stripping surrounding whitespace and all CR and LF
 * characters, so line-wrapping differences do not matter. The add and remove methods go through
 * those lookups, which keeps duplicates out and keeps the parallel lists in step. Certificates are
 * tied to keys by searching for the certificate's key bytes inside each stored key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.Security.Cryptography;

namespace CloudService
{
	public class SoftcardData
	{
		public string nr;
		public bool valid;
		public bool newCard;
		public char profileType;
		public string userName;
		/// <summary>
		/// readAllCards skips key and certificate reading for a card whose value here is 4.
		/// </summary>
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
		/// public_keys and public_keys_id are parallel by index. certificates, certificatesStatus
		/// and certificates_id are parallel too. Each group is created together on the first add.
		/// </summary>
		public List<string> public_keys;
		public List<string> public_keys_id;
		public List<string> certificates;
		public List<string> certificates_id; // list of fingerprints
		public List<int> certificatesStatus;

		public string infPubKeyID;
		public RSA infPubKey;

		public static Color newColor = Color.FromArgb(34, 177, 76);

		/// <summary>
		/// getCardNoUserFriendly relies on the number being long enough to split into groups of
		/// four.
		/// </summary>
		public const int CARD_NO_LEN = 16;
		public const int CARD_PERSONALIZATION_CODE_LEN = 12;

		public const string MINEVEL_ID_PROVIDER_NAME = "Minevel Provider";

		public const int TOKEN_LOGIN_NEED_NO = 0;
		public const int TOKEN_LOGIN_NEED = 4;
		public const int TOKEN_INITIALIZED = 8;
		public const int TOKEN_PERSONALIZED = 1024;
		public const int SCF_INITPIN = 4;
		public const int SCF_PINLOCAL = 8;
		public const char PROFILE_QCD = 'Q';

		/// <summary>
		/// Returns the stored PEM string that matches pubKey after normalization, or null. For
		/// example, "ABC\r\nDEF\n" matches a stored "ABCDEF". Returning the stored instance lets
		/// callers remove it from the list by value.
		/// </summary>
		public string getPublicKeyOnCard(string pubKey)
		{
			if (public_keys == null)
				return null;

			if (public_keys.Count == 0)
				return null;

			// trim padding on the key we search for
			string trimpattern1 = pubKey.Trim();
			string trimpattern2 = trimpattern1.Replace("\n", String.Empty);
			string trimpattern3 = trimpattern2.Replace("\r", String.Empty);

			for (int i = 0; i < public_keys.Count; i++)
			{
				// trim padding on each key on the card
				string trimstring1 = public_keys[i].Trim();
				string trimstring2 = trimstring1.Replace("\n", String.Empty);
				string trimstring3 = trimstring2.Replace("\r", String.Empty);

				if (trimpattern3 == trimstring3)
					return public_keys[i];
			}

			return null;
		}

		/// <summary>
		/// Finds the key's stored copy, then returns the fingerprint at the same index in
		/// public_keys_id. It returns null when the key is absent or the ID list is shorter than
		/// that index.
		/// </summary>
		public string getPublicKeyFingerprint(string pubKey)
		{
			string onCard = getPublicKeyOnCard(pubKey);

			if (public_keys_id == null)
				return null;

			if (public_keys_id.Count == 0)
				return null;

			for (int i = 0; i < public_keys.Count; i++)
			{
				if ((onCard == public_keys[i]) && (public_keys_id.Count > i))
					return public_keys_id[i];
			}

			return null;
		}

		/// <summary>
		/// Certificate counterpart of getPublicKeyOnCard, using the same normalization.
		/// </summary>
		public string getCertOnCard(string cert)
		{
			if (certificates == null)
				return null;

			if (certificates.Count == 0)
				return null;

			// trim padding on the cert we search for
			string stripPattern = cert.Trim().Replace("\n", String.Empty).Replace("\r", String.Empty);

			for (int i = 0; i < certificates.Count; i++)
			{
				if (stripPattern == certificates[i].Trim().Replace("\n", String.Empty).Replace("\r", String.Empty))
					return certificates[i];
			}

			return null;
		}

		/// <summary>
		/// A key already present after normalization is ignored, and its fingerprint is not
		/// replaced.
		/// </summary>
		public void addPublicKey(string pubKey, string fingerprint)
		{
			if (getPublicKeyOnCard(pubKey) == null)
			{
				if (public_keys == null)
				{
					public_keys = new List<string>();
					public_keys_id = new List<string>();
				}
				public_keys.Add(pubKey);
				public_keys_id.Add(fingerprint);
			}
		}

		/// <summary>
		/// The fingerprint is looked up before the key is removed, because the lookup needs the key
		/// still in the list. The fingerprint is then removed by value, so the first equal ID
		/// string goes.
		/// </summary>
		public void removePubKey(string pubKey)
		{
			string key_var = getPublicKeyOnCard(pubKey);
			string id_var = getPublicKeyFingerprint(pubKey);

			if (key_var != null)
				public_keys.Remove(key_var);

			if (id_var != null)
				public_keys_id.Remove(id_var);
		}

		/// <summary>
		/// A certificate already present is ignored. Otherwise it is appended with its status and
		/// fingerprint at the same index in all three lists.
		/// </summary>
		public void addCert(string cert, string fingerprint, int status)
		{
			if (getCertOnCard(cert) == null)
			{
				if (certificates == null)
				{
					certificates = new List<string>();
					certificatesStatus = new List<int>();
					certificates_id = new List<string>();
				}
				certificates.Add(cert);
				certificatesStatus.Add(status);
				certificates_id.Add(fingerprint);
			}
		}

		public void removeCert(string cert)
		{
			string cert_var = getCertOnCard(cert);

			if (cert_var != null)
			{
				// Removal is by position in all three lists at once, so status and fingerprint
				// stay aligned with the remaining certificates.
				int pos = certificates.IndexOf(cert_var);
				if (pos != -1)
				{
					certificates.RemoveAt(pos);
					certificatesStatus.RemoveAt(pos);
					certificates_id.RemoveAt(pos);
				}
			}
		}

		public string getCertFingerprint(string cert)
		{
			if (certificates == null)
				return null;

			if (certificates.Count == 0)
				return null;

			if (certificates_id == null)
				return null;

			if (certificates_id.Count == 0)
				return null;

			// trim padding on the cert we search for
			string stripPattern = cert.Trim().Replace("\n", String.Empty).Replace("\r", String.Empty);

			int j;
			for (j = 0; j < certificates.Count; j++)
			{
				if (stripPattern == certificates[j].Trim().Replace("\n", String.Empty).Replace("\r", String.Empty))
					break;
			}

			// The loop leaves j equal to Count only when no certificate matched.
			if (j == certificates.Count)
				return null;

			if (certificates_id.Count < j + 1)
				return null;

			return certificates_id[j];
		}

		/// <summary>
		/// Groups the card number in fours, so "1234567812345678" becomes "1234 5678 1234 5678".
		/// The positions 4, 9 and 14 each account for the spaces already inserted. nr needs at
		/// least 12 characters, or the last Insert throws.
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
		/// Returns the first certificate whose raw bytes contain the DER form of pubKey, compared
		/// as text from CloudData.bin2txt. It returns null if there are no certificates or the PEM
		/// does not decode.
		/// </summary>
		public string getCertWithPubKey(string pubKey)
		{
			if (certificates == null)
				return null;

			// convert public key PEM to DER
			byte[] pubKeyDER = CloudData.publicKeyPem2Der(pubKey);
			if (pubKeyDER == null)
				return null;

			// convert to base64
			string pubKeyStr = CloudData.bin2txt(pubKeyDER, true, '\0');

			foreach (string c in certificates)
			{
				// convert PEM certificate into an object
				X509Certificate2 certObj = CloudData.x509CertificatePem2Obj(c);
				// see if the certificate contains given public key
				string certStr = CloudData.bin2txt(certObj.RawData, true, '\0');

				if (certStr.IndexOf(pubKeyStr) != -1)
					return c;
			}

			return null;
		}

		// Find a public key in the card based on a given certificate
		public string getPubKeyByCert(X509Certificate2 cert)
		{
			if (public_keys == null)
				return null;

			// GetPublicKey returns only the key value, which sits inside the stored
			// SubjectPublicKeyInfo DER. That is why the test below is containment rather than
			// equality.
			string certpubkey = CloudData.bin2txt(cert.GetPublicKey(), true, '\0');

			foreach (string c in public_keys)
			{
				// The bytes are compared as hex, because base64 of the key alone matches the
				// base64 of the PEM only when the key starts at a multiple of 3 bytes in it.
				byte[] pubKeyDER = CloudData.publicKeyPem2Der(c);
				if ((pubKeyDER != null) && (CloudData.bin2txt(pubKeyDER, true, '\0').IndexOf(certpubkey) != -1))
					return c;
			}

			return null;
		}

		// Find a public key in the card based on a given certificate
		public string getPubKeyByCert(string cert)
		{
			// A PEM that does not parse returns null, which removeKeylessCerts treats as a
			// certificate without a key.
			X509Certificate2 x509 = CloudData.x509CertificatePem2Obj(cert);
			if (x509 == null)
				return null;

			return getPubKeyByCert(x509);
		}

		/// <summary>
		/// Drops every certificate that has no matching public key on the card. Each removal
		/// restarts the scan from the start until a full pass removes nothing. For example, with
		/// [A, B, C] and B keyless, B goes and then A and C are checked again.
		/// </summary>
		public void removeKeylessCerts()
		{
			if (certificates == null)
				return;

			bool removed = true;
			while (removed)
			{
				removed = false;
				for (int i = 0; i < certificates.Count; i++)
				{
					string b64pubkey = getPubKeyByCert(certificates[i]);

					if (b64pubkey == null)
					{
						// no public key found based on this certificate
						certificates.RemoveAt(i);
						// certificatesStatus is assumed present whenever certificates is, as
						// addCert creates them together. certificates_id is guarded separately.
						certificatesStatus.RemoveAt(i);
						if ((certificates_id != null) && (certificates_id.Count > i))
							certificates_id.RemoveAt(i);

						// redo the check
						removed = true;
						// The scan restarts instead of continuing, because RemoveAt shifts the
						// later entries down by one.
						break;
					}
				}
			}
		}
	}
}
