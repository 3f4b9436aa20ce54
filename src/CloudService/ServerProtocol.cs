/*
 * Holds the cloud service settings and routes every card and login operation to one of two server
 * API versions. readServerConfig must run first. It reads the identity provider and card service
 * addresses from Config and picks V1 or V2 from which addresses are present. It then sets
 * configOK, which the dispatch methods check before forwarding to ServerProtocolV1 or
 * ServerProtocolV2 with the stored address. The shared static fields carry this state between
 * calls. serverError2Error and error2txt translate server message strings to the numeric codes
 * below and back to names.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;

namespace CloudService
{
	static class ServerProtocol
	{
		/// <summary>
		/// Set to true only at the very end of a successful readServerConfig. While it is false,
		/// the dispatch methods return SERVER_INTERNAL_ERROR without contacting a server, and the
		/// getters return an empty string.
		/// </summary>
		static bool configOK = false;
		/// <summary>
		/// Set by readServerConfig: false whenever both the core and sign addresses are configured,
		/// true when only the single V1 address is.
		/// </summary>
		static bool v1 = false; // V1 of the standalone API is out of support (too old) but can still be compiled

		// Server return values (decoded)
		public const uint SERVER_OK = 0;
		/// <summary>
		/// serverError2Error never produces SERVER_INVALID_USER_PASSWORD, SERVER_ID_PROVIDER_ERROR,
		/// SERVER_TICKET_TIME_OUT or SERVER_ID_PROVIDER_CONNECT_ERROR. Those codes can only come
		/// from other callers, and error2txt still names them.
		/// </summary>
		public const uint SERVER_ERROR = 1;
		public const uint SERVER_INTERNAL_ERROR = 2;
		public const uint SERVER_INVALID_USER_PASSWORD = 3;
		public const uint SERVER_INVALID_PIN = 4;
		public const uint SERVER_INVALID_PUK = 5;
		public const uint SERVER_PIN_LOCKED = 6;
		public const uint SERVER_PUK_LOCKED = 7;
		public const uint SERVER_DEVICE_MEMORY = 8;
		public const uint SERVER_NO_OBJECTS = 9;
		public const uint SERVER_CARD_EXPIRED = 10;
		public const uint SERVER_PASSIVE_MODE = 11;
		public const uint SERVER_ID_PROVIDER_ERROR = 12;
		public const uint SERVER_CODE_NOT_FOUND = 13;
		public const uint SERVER_TICKET_TIME_OUT = 14;
		public const uint SERVER_ID_PROVIDER_CONNECT_ERROR = 15;
		public const uint SERVER_CARD_NOT_SAD = 16;

		public const string HTTP_METHOD_GET = "GET";
		public const string HTTP_METHOD_POST = "POST";
		public const string HTTP_METHOD_PUT = "PUT";
		public const string HTTP_METHOD_DELETE = "DELETE";

		// Server PEM encoded cryptographic objects markers
		public const string PEM_CERT_BEGIN = @"-----BEGIN CERTIFICATE-----";
		public const string PEM_CERT_END = @"-----END CERTIFICATE-----";
		public const string PEM_PUBKEY_BEGIN = @"-----BEGIN PUBLIC KEY-----";
		public const string PEM_PUBKEY_END = @"-----END PUBLIC KEY-----";
		public const string PEM_CERT_REQ_BEGIN = @"-----BEGIN CERTIFICATE REQUEST-----";
		public const string PEM_CERT_REQ_END = @"-----END CERTIFICATE REQUEST-----";

		// Key types and algorithms
		public const string KEY_TYPE_RSA = "RSA";
		public const string HASH_ALG_SHA1 = "SHA1";
		public const string HASH_ALG_SHA224 = "SHA224";
		public const string HASH_ALG_SHA256 = "SHA256";
		public const string HASH_ALG_SHA384 = "SHA384";
		public const string HASH_ALG_SHA512 = "SHA512";

		// Content types
		public const string CONTENT_TYPE_JSON = "application/json";
		/// <summary>
		/// Ends with "boundary=" so the user appends the boundary token directly to it.
		/// </summary>
		public const string CONTENT_TYPE_MULTIPART = "multipart/form-data; boundary=";

		// Accept types
		public const string ACCEPT_JSON = "application/json; charset=UTF-8";
		public const string ACCEPT_MULTIPART = "multipart/form-data, application/json; charset=UTF-8";
		public const string ACCEPT_OCTET_STREAM = "application/octet-stream";

		// Read/write timeout
		public const int HTTP_TIMEOUT = 30000;

		/// <summary>
		/// Filled only by readServerConfig. addrIdClientID and addrIdClientSecret come back through
		/// the ref parameters of Config.getIdProviderAddress. addrScsDescr is public so other
		/// classes can read it directly.
		/// </summary>
		static string addrIdProv = null;
		static string addrIdClientID = null;
		static string addrIdClientSecret = null;
		static string addrScs1 = null;
		static string addrScsCore = null;
		public static string addrScsDescr = null;
		static string addrScsSign = null;
		static string addrScsSad = null;

		/// <summary>
		/// Configuration keys handed to Config to look up each address. configSSDVersionAddress is
		/// read on demand by serverGetSSDVersion rather than stored.
		/// </summary>
		const string configIdProviderAddress = "IDPAddress";
		const string configIdProviderData = "IDPData";
		const string configCloudCardAddress = "SCSAddress";
		const string configCloudCardCoreAddress = "SCS2CoreAddress";
		const string configCloudCardSignAddress = "SCS2SignAddress";
		const string configCloudCardAddressDescription = "SCSAddressDescription";
		const string configCloudCardSADAddress = "SCSSADAddress";
		const string configSSDVersionAddress = "SSDVersionAddress";

		/// <summary>
		/// Loads all addresses and chooses the API version. Returns false if there is no identity
		/// provider address, or if neither the V2 pair (core and sign) nor the V1 address is
		/// present. The SAD address is optional and only enables the SAD methods.
		/// </summary>
		public static bool readServerConfig(LogClass log)
		{
			// Cleared first so a failed reload cannot leave the class marked usable, nor leave
			// addresses from an earlier configuration behind.
			configOK = false;

			addrIdProv = null;
			addrIdClientID = null;
			addrIdClientSecret = null;
			addrScs1 = null;
			addrScsCore = null;
			addrScsDescr = null;
			addrScsSign = null;
			addrScsSad = null;

			// Besides returning the provider address, this call fills the client ID and secret
			// through its ref parameters. The login, refresh and logout calls later send these.
			addrIdProv = Config.getIdProviderAddress(configIdProviderAddress, configIdProviderData, ref addrIdClientID, ref addrIdClientSecret);
			addrScs1 = Config.getCloudCardAddress(configCloudCardAddress);
			addrScsCore = Config.getCloudCardAddress(configCloudCardCoreAddress);
			addrScsDescr = Config.getCloudCardAddressDescription(configCloudCardAddressDescription);
			addrScsSign = Config.getCloudCardAddress(configCloudCardSignAddress);
			addrScsSad = Config.getCloudCardAddress(configCloudCardSADAddress);

			log.Log(false, "SimplySign services\nIDP: " + addrIdProv, true);
			log.Log(false, "SCS: " + addrScs1, true);
			log.Log(false, "SCSCORE: " + addrScsCore, true);
			log.Log(false, "SCSSIGN: " + addrScsSign, true);
			log.Log(false, "SCSSAD: " + addrScsSad, true);

			// The proxy is only built here to log its address. Each caller obtains its own
			// instance through getConfigProxy.
			WebProxy proxy = getConfigProxy();
			if (proxy != null)
			{
				log.Log(false, "proxy: " + proxy.Address.ToString(), true);
			}

			// Without an identity provider no login is possible, so configOK stays false.
			if (addrIdProv == null)
				return false;

			if ((addrScsCore != null) && (addrScsSign != null)) // V2 of standalone API
			{
				v1 = false;
				log.Log(false, "API selected: SCS2\n", true);
			}
			else
			{
				// Fallback to V1 when either V2 address is missing. Having no V1 address either
				// makes the whole configuration unusable.
				if (addrScs1 == null)
					return false;
				v1 = true;
				log.Log(false, "API selected: SCS1\n", true);
			}

			configOK = true;

			return true;
		}

		/// <summary>
		/// Returns an empty string, not null, when the configuration was not read successfully.
		/// </summary>
		public static string getIDPAddr()
		{
			if (configOK)
				return addrIdProv;

			return "";
		}

		/// <summary>
		/// Gives the V1 address or the V2 core address, whichever the chosen API uses for card
		/// management.
		/// </summary>
		public static string getSCSAddr()
		{
			if (configOK)
			{
				if (v1)
					return addrScs1;
				else
					return addrScsCore;
			}

			return "";
		}

		/// <summary>
		/// Maps a server message to a SERVER_* code. A null message gives SERVER_ERROR, and any
		/// text that matches nothing gives SERVER_INTERNAL_ERROR. For example, "HSM.Incorrect.PIN"
		/// lowercases to "hsm.incorrect.pin" and yields SERVER_INVALID_PIN, while "hsm.key.missing"
		/// falls to the "hsm." prefix test and yields SERVER_ERROR.
		/// </summary>
		public static uint serverError2Error(string serverMessage)
		{
			if (serverMessage == null)
				return SERVER_ERROR;

			// This success text is compared case-sensitively, unlike every check below it, which
			// lowercases the message first.
			if (serverMessage == "Your request has been processed.")
				return SERVER_OK;

			if (serverMessage.ToLower() == "incorrect.puk")
				return SERVER_INVALID_PUK;

			if (serverMessage.ToLower() == "incorrect.pin")
				return SERVER_INVALID_PIN;

			if (serverMessage.ToLower() == "pin.locked")
				return SERVER_PIN_LOCKED;

			if (serverMessage.ToLower() == "puk.locked")
				return SERVER_PUK_LOCKED;

			if (serverMessage.ToLower() == "device.memory.full")
				return SERVER_DEVICE_MEMORY;

			if (serverMessage.ToLower() == "card.not.found")
				return SERVER_NO_OBJECTS;

			if (serverMessage.ToLower() == "card.expired")
				return SERVER_CARD_EXPIRED;

			if (serverMessage.ToLower() == "passive.mode")
				return SERVER_PASSIVE_MODE;
			
			if (serverMessage.ToLower() == "code.not.found")
				return SERVER_CODE_NOT_FOUND;

			if (serverMessage.ToLower() == "card.is.not.sad")
				return SERVER_CARD_NOT_SAD;

			if (serverMessage.ToLower() == "hsm.incorrect.pin")
				return ServerProtocol.SERVER_INVALID_PIN;

			if (serverMessage.ToLower() == "hsm.pin.locked")
				return ServerProtocol.SERVER_PIN_LOCKED;

			if (serverMessage.ToLower() == "hsm.incorrect.sad")
				return ServerProtocol.SERVER_ERROR;

			if (serverMessage.ToLower() == "hsm.incorrect.sad.signature")
				return ServerProtocol.SERVER_ERROR;

			if (serverMessage.ToLower() == "hsm.incorrect.sad.nonce")
				return ServerProtocol.SERVER_ERROR;

			if (serverMessage.ToLower() == "hsm.incorrect.sad.cryptogram")
				return ServerProtocol.SERVER_ERROR;

			if (serverMessage.ToLower() == "hsm.digest.algorithm.error")
				return ServerProtocol.SERVER_ERROR;

			if (serverMessage.ToLower() == "hsm.incorrect.sad")
				return ServerProtocol.SERVER_ERROR;

			// Catch-all for the remaining hsm codes. It must stay below the specific hsm checks,
			// or "hsm.incorrect.pin" and "hsm.pin.locked" would lose their PIN-specific codes.
			if (serverMessage.ToLower().StartsWith("hsm."))
				return ServerProtocol.SERVER_ERROR;

			// Reported with the same code as "code.not.found".
			if (serverMessage.ToLower() == "incorrect.personalization.code")
				return ServerProtocol.SERVER_CODE_NOT_FOUND;

			return SERVER_INTERNAL_ERROR;
		}

		/// <summary>
		/// Turns a SERVER_* code into its short name for logs and messages.
		/// </summary>
		public static string error2txt(uint error)
		{
			string msg = "";
			
			switch(error)
			{
				case ServerProtocol.SERVER_OK:
					msg = "OK";
					break;

				case ServerProtocol.SERVER_ERROR:
					msg = "SERVER_ERROR";
					break;

				case ServerProtocol.SERVER_INTERNAL_ERROR:
					msg = "INTERNAL_ERROR";
					break;

				case ServerProtocol.SERVER_INVALID_USER_PASSWORD:
					msg = "INVALID_USER_PASSWORD";
					break;

				case ServerProtocol.SERVER_INVALID_PIN:
					msg = "INVALID_PIN";
					break;

				case ServerProtocol.SERVER_INVALID_PUK:
					msg = "INVALID_PUK";
					break;

				case ServerProtocol.SERVER_PIN_LOCKED:
					msg = "PIN_LOCKED";
					break;

				case ServerProtocol.SERVER_PUK_LOCKED:
					msg = "PUK_LOCKED";
					break;

				case ServerProtocol.SERVER_DEVICE_MEMORY:
					msg = "DEVICE_MEMORY";
					break;

				case ServerProtocol.SERVER_NO_OBJECTS:
					msg = "NO_OBJECTS";
					break;

				case ServerProtocol.SERVER_CARD_EXPIRED:
					msg = "CARD_EXPIRED";
					break;

				case ServerProtocol.SERVER_PASSIVE_MODE:
					msg = "PASSIVE_MODE";
					break;

				case ServerProtocol.SERVER_ID_PROVIDER_ERROR:
					msg = "ID_PROVIDER_ERROR";
					break;

				case ServerProtocol.SERVER_CODE_NOT_FOUND:
					msg = "CODE_NOT_FOUND";
					break;

				case ServerProtocol.SERVER_TICKET_TIME_OUT:
					msg = "TICKET_TIME_OUT";
					break;

				case ServerProtocol.SERVER_ID_PROVIDER_CONNECT_ERROR:
					msg = "ID_PROVIDER_CONNECT_ERROR";
					break;

				case ServerProtocol.SERVER_CARD_NOT_SAD:
					msg = "CARD_NOT_SAD";
					break;
			}

			// Codes outside the known set fall back to their number; for example 42 becomes "42".
			if (msg == "")
				msg = error.ToString();

			return msg;
		}

		/// <summary>
		/// Builds a proxy from MainForm.proxyUrl, or returns null when no URL is set. A URL that
		/// the Uri constructor rejects throws, and the empty catch turns that into a null result.
		/// </summary>
		public static WebProxy getConfigProxy()
		{
			WebProxy proxy = null;

			if (MainForm.proxyUrl != null)
			{
				try
				{
					Uri uri = new Uri(MainForm.proxyUrl);

					// A URL without a host gives no proxy, even though the URL itself parsed.
					if (uri.Host != "") {
						proxy = new WebProxy(uri.Host, uri.Port);

						// A user part without a colon is treated as a bare, percent-escaped user
						// name with an empty password.
						if (uri.UserInfo != "")
						{
							int upos = uri.UserInfo.IndexOf(':');

							if (upos == -1)
							{
								// no password
								proxy.Credentials = new NetworkCredential(Uri.UnescapeDataString(uri.UserInfo), "");
							}
							else
							{
								// have username and password
								string pswd = "";
								string username = "";

								// validate proxy username and password
								if (!Config.getDecodedClientID(Application.ProductName, uri.UserInfo.Substring(upos + 1), ref username, ref pswd))
									return null;
								if (username != "proxy")
									return null;

								// The credential's user name comes from the URL itself. Only the
								// password is taken from the decoded value.
								string user = Uri.UnescapeDataString(uri.UserInfo.Substring(0, upos));

								proxy.Credentials = new NetworkCredential(user, pswd);
							}
						}
					}
				}
				catch
				{
				}
			}

			return proxy;
		}

		/// <summary>
		/// Reads the version service address on every call and does not depend on configOK. It
		/// returns null when that address is not configured.
		/// </summary>
		public static string serverGetSSDVersion()
		{
			// get the address of the version service
			string ssdVersionAddr = Config.getCloudCardAddress(configSSDVersionAddress);
			if (ssdVersionAddr != null)
				return ServerProtocolV2.serverGetSSDVersion(ssdVersionAddr);

			return null;
		}

		/// <summary>
		/// Refreshes every card after listCards succeeds. For each card whose tokenFlags is not 4,
		/// it reads the public keys and then the certificates, and registers the certificates in
		/// the CSP. A card in the Q profile that is still valid also has its INF key read when a
		/// SAD address exists. Per-card failures do not change the return value, which is only the
		/// listCards result, but serverErrorCode keeps the text from the last call made.
		/// </summary>
		public static uint readAllCards(ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			uint res = listCards(true, ref serverErrorCode);
			if ((res == ServerProtocol.SERVER_OK) && (CloudData.cloud_cards != null))
			{
				for (int i = 0; i < CloudData.cloud_cards.Length; i++)
				{
					// Cards with tokenFlags equal to 4 skip key and certificate reading but still
					// reach the INF key step below.
					if (CloudData.cloud_cards[i].tokenFlags != 4)
					{
						// get public keys
						uint cardRes = listPubKeys(true, CloudData.cloud_cards[i].nr, ref serverErrorCode);
						if (cardRes != ServerProtocol.SERVER_OK)
						{
							// Only the expired case changes card state. Any other failure leaves
							// the card valid but without a fresh certificate read.
							if (cardRes == ServerProtocol.SERVER_CARD_EXPIRED)
								CloudData.cloud_cards[i].valid = false;
						}
						else
						{
							// get certificates
							cardRes = listCertificates(true, CloudData.cloud_cards[i].nr, CloudData.cloud_cards[i].profileType, ref serverErrorCode);
							// Certificates are read only after keys succeed, because
							// removeKeylessCerts needs the key list to decide which certificates
							// to drop.
							CloudData.cloud_cards[i].removeKeylessCerts();
						}

						// install certificates from server into CSP
						if (CloudData.cloud_cards[i].certificates != null)
						{
							// Whatever the card's certificate list holds is registered, even when
							// reading the keys just failed.
							foreach (string c in CloudData.cloud_cards[i].certificates)
							{
								CloudData.cspRegisterCertificate(c);
							}
						}
					}

					// read INF key
					if ((addrScsSad != null) && (CloudData.cloud_cards[i].profileType == 'Q') && (CloudData.cloud_cards[i].valid))
						sadGetInfKey(true, CloudData.cloud_cards[i].nr, ref serverErrorCode);
				}
			}

			return res;
		}

		/// <summary>
		/// Logs in with the client ID and secret taken from configuration. The tokens and timeout
		/// come back through the ref parameters.
		/// </summary>
		public static uint serverLoginCas5(string userName, string userPassword,
			ref string token, ref string refreshToken, ref int ticketTimeOut, ref string errorText)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.serverLoginCas5(addrIdProv, addrIdClientID, addrIdClientSecret, userName, userPassword, ref token, ref refreshToken, ref ticketTimeOut, ref errorText);
		}

		/// <summary>
		/// Same login, but the caller supplies the client ID and secret instead of the configured
		/// ones.
		/// </summary>
		public static uint serverLoginCas5Seed(string clientid, string clientSecret, string userName, string userPassword,
			ref string token, ref string refreshToken, ref int ticketTimeOut, ref string errorText)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.serverLoginCas5(addrIdProv, clientid, clientSecret, userName, userPassword, ref token, ref refreshToken, ref ticketTimeOut, ref errorText);
		}

		/// <summary>
		/// Uses the configured client credentials to exchange the refresh token for a new access
		/// token.
		/// </summary>
		public static uint serverRefreshToken(string refreshToken,
			ref string token, ref int ticketTimeOut)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.serverRefreshToken(addrIdProv, addrIdClientID, addrIdClientSecret, refreshToken, ref token, ref ticketTimeOut);
		}

		public static uint serverLogoutCas5(string token, string refreshToken,
			ref string errorText)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.serverLogoutCas5(addrIdProv, addrIdClientID, addrIdClientSecret, token, refreshToken, ref errorText);
		}

		public static uint serverLogoutCas5Seed(string clientid, string clientsecret, string token, string refreshToken,
			ref string errorText)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.serverLogoutCas5(addrIdProv, clientid, clientsecret, token, refreshToken, ref errorText);
		}

		/// <summary>
		/// All card operations from here on follow one pattern. They check configOK, then pass the
		/// call to V1 with addrScs1, or to V2 with addrScsCore. Only V2 receives guiCall.
		/// </summary>
		public static uint listCards(bool guiCall, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.listCards(addrScs1, ref serverErrorCode);
			else
				return ServerProtocolV2.listCards(guiCall, addrScsCore, ref serverErrorCode);
		}

		public static uint listPubKeys(bool guiCall, string cardno, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			if (v1)
				return ServerProtocolV1.listPubKeys(addrScs1, cardno, ref serverErrorCode);
			else
				return ServerProtocolV2.listPubKeys(guiCall, addrScsCore, cardno, ref serverErrorCode);
		}

		public static uint listCertificates(bool guiCall, string cardno, char profileType, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.listCertificates(addrScs1, cardno, profileType, ref serverErrorCode);
			else
				return ServerProtocolV2.listCertificates(guiCall, addrScsCore, cardno, profileType, ref serverErrorCode);
		}

		public static uint addCertificate(bool guiCall, string cardno, string certificate, ref string serverError)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			if (v1)
				return ServerProtocolV1.addCertificate(addrScs1, cardno, certificate, ref serverError);
			else
				return ServerProtocolV2.addCertificate(guiCall, addrScsCore, cardno, certificate, ref serverError);
		}

		public static uint deleteCertificate(bool guiCall, string cardno, string pin, string certificate, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.deleteCertificate(addrScs1, cardno, pin, certificate, ref serverErrorCode);
			else
				return ServerProtocolV2.deleteCertificate(guiCall, addrScsCore, cardno, pin, certificate, ref serverErrorCode);
		}

		public static uint generateKeyPair(bool guiCall, string cardno, string pin, string keyType, string keyParam, ref string pubKey, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			if (v1)
				return ServerProtocolV1.generateKeyPair(addrScs1, cardno, pin, keyType, keyParam, ref pubKey, ref serverErrorCode);
			else
				return ServerProtocolV2.generateKeyPair(guiCall, addrScsCore, cardno, pin, keyType, keyParam, ref pubKey, ref serverErrorCode);
		}

		public static uint deleteKeyPair(bool guiCall, string cardno, string pin, string pubKey, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if(v1)
				return ServerProtocolV1.deleteKeyPair(addrScs1, cardno, pin, pubKey, ref serverErrorCode);
			else
				return ServerProtocolV2.deleteKeyPair(guiCall, addrScsCore, cardno, pin, pubKey, ref serverErrorCode);
		}

		public static uint initCard(bool guiCall, string cardno, string puk, string pin, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.initCard(addrScs1, cardno, puk, pin, ref serverErrorCode);
			else
				return ServerProtocolV2.initCard(guiCall, addrScsCore, cardno, puk, pin, ref serverErrorCode);
		}

		public static uint changePin(bool guiCall, string cardno, string oldPin, string newPin, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.changePin(addrScs1, cardno, oldPin, newPin, ref serverErrorCode);
			else
				return ServerProtocolV2.changePin(guiCall, addrScsCore, cardno, oldPin, newPin, ref serverErrorCode);
		}

		public static uint changePuk(bool guiCall, string cardno, string oldPuk, string newPuk, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.changePuk(addrScs1, cardno, oldPuk, newPuk, ref serverErrorCode);
			else
				return ServerProtocolV2.changePuk(guiCall, addrScsCore, cardno, oldPuk, newPuk, ref serverErrorCode);
		}

		public static uint resetPin(bool guiCall, string cardno, string puk, string newPin, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.resetPin(addrScs1, cardno, puk, newPin, ref serverErrorCode);
			else
				return ServerProtocolV2.resetPin(guiCall, addrScsCore, cardno, puk, newPin, ref serverErrorCode);
		}

		public static uint personalizeCard2(bool guiCall, string cardno, string cardCode, string cardLabel, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.personalizeCard2(addrScs1, cardno, cardCode, cardLabel, ref serverErrorCode);
			else
				return ServerProtocolV2.personalizeCard2(guiCall, addrScsCore, cardno, cardCode, cardLabel, ref serverErrorCode);
		}

		public static uint verifyPin(bool guiCall, string cardno, string pin, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.verifyPin(addrScs1, cardno, pin, ref serverErrorCode);
			else
				return ServerProtocolV2.verifyPin(guiCall, addrScsCore, cardno, pin, ref serverErrorCode);
		}

		/// <summary>
		/// Signing and decryption differ from the pattern: on V2 they go to the separate sign
		/// address, not the core address.
		/// </summary>
		public static uint signKey(bool guiCall, string cardno, string pin, string hashType, string hash, string pubKey, ref string signature, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.signKey(addrScs1, cardno, pin, hashType, hash, pubKey, ref signature, ref serverErrorCode);
			else
				return ServerProtocolV2.signRSAKey(guiCall, addrScsSign, cardno, pin, hashType, hash, pubKey, ref signature, ref serverErrorCode);
		}

		public static uint signCert(bool guiCall, string cardno, string pin, string hashType, string hash, string certificate, ref string signature, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			if (v1)
				return ServerProtocolV1.signCert(addrScs1, cardno, pin, hashType, hash, certificate, ref signature, ref serverErrorCode);
			else
				return ServerProtocolV2.signRSACert(guiCall, addrScsSign, cardno, pin, hashType, hash, certificate, ref signature, ref serverErrorCode);
		}

		/// <summary>
		/// On V2, the batch signature uses the array overload of signRSACert.
		/// </summary>
		public static uint signMulti(bool guiCall, string cardno, string pin, string hashType, string[] hashes, string certificate, ref string[] signatures, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.signMulti(addrScs1, cardno, pin, hashType, hashes, certificate, ref signatures, ref serverErrorCode);
			else
				return ServerProtocolV2.signRSACert(guiCall, addrScsSign, cardno, pin, hashType, hashes, certificate, ref signatures, ref serverErrorCode);
		}

		public static uint decrypt(bool guiCall, string cardno, string pin, string cipheralgorithm, string cryptogram, string pubKey, ref string message, ref string serverErrorCode)
		{
			if (!configOK)
				return ServerProtocol.SERVER_INTERNAL_ERROR;
			
			if (v1)
				return ServerProtocolV1.decrypt(addrScs1, cardno, pin, cipheralgorithm, cryptogram, pubKey, ref message, ref serverErrorCode);
			else
				return ServerProtocolV2.decryptRSA(guiCall, addrScsSign, cardno, pin, cipheralgorithm, cryptogram, pubKey, ref message, ref serverErrorCode);
		}

		/// <summary>
		/// The SAD methods check only that a SAD address was read, not configOK. They always use
		/// V2.
		/// </summary>
		public static uint sadGetInfKey(bool guiCall, string cardno, ref string serverErrorCode)
		{
			if (addrScsSad == null)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.sadGetInfKey(guiCall, addrScsSad, cardno, ref serverErrorCode);
		}

		/// <summary>
		/// The identity provider address is passed along with the SAD address for the SAD
		/// signature.
		/// </summary>
		public static uint signSAD(bool guiCall, SoftcardData card, string pin, string hashType, string hash, string certificate, ref string signature, ref string serverErrorCode)
		{
			if (addrScsSad == null)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.signSADRSA(guiCall, addrIdProv, addrScsSad, card, pin, hashType, hash, certificate, ref signature, ref serverErrorCode);
		}

		public static uint signSADMulti(bool guiCall, SoftcardData card, string pin, string hashType, string[] hashes, string certificate, ref string[] signatures, ref string serverErrorCode)
		{
			if (addrScsSad == null)
				return ServerProtocol.SERVER_INTERNAL_ERROR;

			return ServerProtocolV2.signSADRSA(guiCall, addrIdProv, addrScsSad, card, pin, hashType, hashes, certificate, ref signatures, ref serverErrorCode);
		}
	}
}
