/*
 * Answers text requests from client processes and relays them to the cloud softcard server.
 * processCommand splits a comma-separated request into a hex process id, a command name and
 * arguments. It makes sure a cloud session exists, showing the login dialog on the UI thread if
 * needed, and checks the request against the cached card data in CloudData under the CloudData.cs
 * lock. Only then does it call ServerProtocol, outside that lock. serverError2Result turns server
 * status codes into pipe response strings, responseLog trims each answer for the log, and a
 * timed-out server ticket makes the whole command run once more.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace CloudService
{
	static class PipeProtocol
	{
		/// <summary>
		/// Command names compared against the second field of a request; the field count each
		/// command needs is checked in its own branch.
		/// </summary>
		public const string PIPE_COMMAND_GET_USER_DATA              = "get_user_data";
		public const string PIPE_COMMAND_GET_SOFTCARD_LIST          = "get_softcard_list";
		public const string PIPE_COMMAND_GET_SOFTCARD_STATUS        = "get_softcard_status";
		public const string PIPE_COMMAND_GET_SOFTCARD_PUBLIC_KEY_LIST  = "get_public_key_list";
		public const string PIPE_COMMAND_GET_SOFTCARD_CERTIFICATE_LIST = "get_certificate_list";
		public const string PIPE_COMMAND_SIGN                       = "sign";
		public const string PIPE_COMMAND_ADD_CERTIFICATE            = "add_certificate";
		public const string PIPE_COMMAND_GENERATE_KEY_PAIR          = "generate_key_pair";
		public const string PIPE_COMMAND_DELETE_KEY_PAIR            = "delete_key_pair";
		public const string PIPE_COMMAND_INIT_CARD                  = "init_card";
		public const string PIPE_COMMAND_CHANGE_PUK                 = "change_puk";
		public const string PIPE_COMMAND_CHANGE_PIN                 = "change_pin";
		public const string PIPE_COMMAND_RESET_PIN                  = "reset_pin";
		public const string PIPE_COMMAND_SET_CLIENT_INFO            = "set_client_info";
		public const string PIPE_COMMAND_DECRYPT                    = "decrypt";

		/// <summary>
		/// Response codes returned to the client; a successful answer that carries data has the
		/// form "ok,&lt;field&gt;,&lt;field&gt;...", while every other code is sent on its own.
		/// </summary>
		public const string PIPE_RESPONSE_OK                  = "ok";
		public const string PIPE_RESPONSE_NOT_CONNECTED       = "not_connected";
		public const string PIPE_RESPONSE_NO_SOFTCARDS        = "no_softcards";
		public const string PIPE_RESPONSE_UNKNOWN_SOFTCARD    = "unknown_softcard";
		public const string PIPE_RESPONSE_NO_OBJECTS          = "no_objects";
		public const string PIPE_RESPONSE_PIN_INCORRECT       = "pin_incorrect";
		public const string PIPE_RESPONSE_PIN_LOCKED          = "pin_locked";
		public const string PIPE_RESPONSE_PIN_INVALID         = "pin_invalid";
		public const string PIPE_RESPONSE_UNKNOWN_OBJECT      = "unknown_object";
		public const string PIPE_RESPONSE_ALREADY_EXIST       = "already_exist";
		public const string PIPE_RESPONSE_CARD_MEMORY         = "card_memory";
		public const string PIPE_RESPONSE_UNKNOWN_ERROR       = "unknown_error";
		public const string PIPE_RESPONSE_SERVER_ERROR        = "server_error";
		public const string PIPE_RESPONSE_CONFIG_DISABLED     = "config_disabled";

		/// <summary>
		/// Maps a ServerProtocol status code to a pipe response string. PIN and PUK failures share
		/// the same responses, so the answer does not say which secret was wrong or locked. A
		/// ticket time-out becomes not_connected, which is what makes processCommand repeat the
		/// command; any code not listed yields unknown_error.
		/// </summary>
		static string serverError2Result(uint error)
		{
			switch (error)
			{
				case ServerProtocol.SERVER_OK:
					return PIPE_RESPONSE_OK;
				case ServerProtocol.SERVER_ERROR:
					return PIPE_RESPONSE_SERVER_ERROR;
				case ServerProtocol.SERVER_INVALID_PIN:
					return PIPE_RESPONSE_PIN_INCORRECT;
				case ServerProtocol.SERVER_INVALID_PUK:
					return PIPE_RESPONSE_PIN_INCORRECT;
				case ServerProtocol.SERVER_PIN_LOCKED:
					return PIPE_RESPONSE_PIN_LOCKED;
				case ServerProtocol.SERVER_PUK_LOCKED:
					return PIPE_RESPONSE_PIN_LOCKED;
				case ServerProtocol.SERVER_TICKET_TIME_OUT:
					return PIPE_RESPONSE_NOT_CONNECTED;
			}
			return PIPE_RESPONSE_UNKNOWN_ERROR;
		}

		/// <summary>
		/// Linear search of the cached card array by card number; the first entry whose nr matches
		/// decides the outcome, so with mustBeValid an invalid first match returns null even if a
		/// later duplicate is valid. Returns null when no cards are cached at all. Every caller in
		/// processCommand holds CloudData.cs while calling this.
		/// </summary>
		static SoftcardData getCard(string cardno, bool mustBeValid)
		{
			if (CloudData.cloud_cards == null)
				return null;
			for (int i = 0; i < CloudData.cloud_cards.Length; ++i)
				if (CloudData.cloud_cards[i].nr == cardno)
				{
					if (mustBeValid && !CloudData.cloud_cards[i].valid)
						return null;
					return CloudData.cloud_cards[i];
				}
			return null;
		}

		/// <summary>
		/// Shortens a response for logging: everything after the first comma is dropped, so user
		/// names, key lists, signatures and decrypted data never reach the log, and a nonzero item
		/// count is appended instead. For example "ok,K1,K2" with iValue 2 logs as "ok(2)", while
		/// "unknown_softcard" has no comma and is logged whole.
		/// </summary>
		static string responseLog(string response, int iValue)
		{
			if (response.IndexOf(',') == -1)
				return response;
			string rlog = response.Substring(0, response.IndexOf(','));
			if (iValue != 0)
				rlog += "(" + iValue.ToString() + ")";
			return rlog;
		}

		/// <summary>
		/// Matches MainForm.mainFormDialog.loginUser so it can be marshalled to the UI thread with
		/// Invoke; its argument is the requesting process id parsed from the request.
		/// </summary>
		public delegate void LoginUserDelegate(int reqProcess);
		/// <summary>
		/// Handles one request of the form "&lt;hex process
		/// id&gt;,&lt;command&gt;,&lt;arguments...&gt;" and returns the response text. It returns
		/// null when the request is malformed: fewer than two fields, an unparsable id, a field
		/// count that does not fit the command, or an unknown command name. Because fields are
		/// split on every comma, no argument can itself contain a comma. Each command first
		/// validates against cached card state and jumps to its label on failure, so the server is
		/// contacted only for requests that pass every local check.
		/// </summary>
		public static string processCommand(string command)
		{
			LoginUserDelegate loginUserDelegate = new LoginUserDelegate(MainForm.mainFormDialog.loginUser);
			if (command == null)
				return null;
			string[] parameters = command.Split(new char[] {','});
			if (parameters == null)
				return null;
			if (parameters.Length < 2)
				return null;
			int reqProcess = 0;
			try
			{
				// The first field is hex: "1a2c" gives process id 6700. A parse failure or
				// overflow rejects the request with null.
				reqProcess = Convert.ToInt32(parameters[0], 16);
			}
			catch
			{
				return null;
			}
			// Counts passes through the loop below; a pass is repeated only when its result is
			// not_connected, so at most two attempts are made and a third pass gives up with
			// not_connected.
			int tr_count = 0;
			string tlog;
			string presult;
			int iValue;
			string processName;
			string Log;
			do
			{
			tr_count++;
			if (tr_count > 2)
				return PIPE_RESPONSE_NOT_CONNECTED;
			// Per-pass state is reset so a retry starts clean: tlog is passed by reference to
			// every ServerProtocol call, presult holds the answer and iValue the item count shown
			// by responseLog.
			tlog = "";
			presult = null;
			iValue = 0;
			// Log starts as "pipe-><hex id> (<process name>):<command>(" and each branch appends
			// the card number and outcome.
			processName = CloudData.getProcessName(reqProcess);
			Log = "pipe->" + parameters[0];
			if (processName != null)
				Log += " (" + processName + ")";
			Log += ":" + parameters[1] + "(";
			if (!CloudData.cloud_connected)
			{
				// Without a session the login dialog may be shown, except for requests from
				// taskhostw.exe, which are only logged and then refused below.
				if (MainForm.optionShowLoginDialogOnAppRequest)
				{
					if (processName != null && processName.ToLower().Contains("taskhostw.exe"))
						Log += "process ignored";
					else
					{
						// csLoginForm serialises login attempts from concurrent requests;
						// cloud_connected is tested again inside the lock so a request that waited
						// while another one logged in does not open a second dialog. Invoke runs
						// loginUser on the form's UI thread and blocks this thread until it
						// returns.
						lock (CloudData.csLoginForm)
						{
							if (!CloudData.cloud_connected)
								MainForm.mainFormDialog.Invoke(loginUserDelegate, new object[] {reqProcess});
						}
					}
				}
				// Still not connected after the optional dialog: the request is refused at once
				// rather than retried.
				if (!CloudData.cloud_connected)
				{
					Log += "): not logged in";
					MainForm.log.Log(true, Log, true);
					return PIPE_RESPONSE_NOT_CONNECTED;
				}
			}
			// Answers "ok,<user name>,yyyy-MM-dd HH:mm:ss" with the login time; name and time are
			// read together under CloudData.cs.
			if (parameters[1] == PIPE_COMMAND_GET_USER_DATA)
			{
				if (parameters.Length != 2)
					return null;
				Log += "):";
				lock (CloudData.cs)
					presult = "ok," + CloudData.cloud_username + "," + CloudData.cloud_login_time.Year.ToString("D4") + "-" + CloudData.cloud_login_time.Month.ToString("D2") + "-" + CloudData.cloud_login_time.Day.ToString("D2") + " " + CloudData.cloud_login_time.Hour.ToString("D2") + ":" + CloudData.cloud_login_time.Minute.ToString("D2") + ":" + CloudData.cloud_login_time.Second.ToString("D2");
				Log += responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_GET_SOFTCARD_LIST)
			{
				if (parameters.Length != 2)
					return null;
				Log += "):";
				lock (CloudData.cs)
				{
					// A missing or empty card array gives no_softcards, but when every card is
					// invalid the answer is a bare "ok", because the loop appends nothing and
					// TrimEnd strips the comma of "ok,".
					if (CloudData.cloud_cards == null)
						presult = PIPE_RESPONSE_NO_SOFTCARDS;
					else if (CloudData.cloud_cards.Length == 0)
						presult = PIPE_RESPONSE_NO_SOFTCARDS;
					else
					{
						presult = "ok,";
						for (int i = 0; i < CloudData.cloud_cards.Length; ++i)
							if (CloudData.cloud_cards[i].valid)
							{
								presult += CloudData.cloud_cards[i].nr + ",";
								iValue++;
							}
						// Removes the trailing separator: "ok,A,B," becomes "ok,A,B".
						presult = presult.TrimEnd(new char[] { ',' });
					}
				}
				Log += responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_GET_SOFTCARD_STATUS)
			{
				if (parameters.Length != 3)
					return null;
				Log += parameters[2] + "):";
				lock (CloudData.cs)
				{
					// Status answer fields, in order: profileType, display name, tokenFlags,
					// max_pin_bytes, min_pin_bytes, max_puk_count, puk_count, max_pin_count,
					// pin_count, max_key_count, validTo.
					SoftcardData cd = getCard(parameters[2], true);
					if (cd == null)
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
					else
					{
						presult = "ok,"; 
						presult += cd.profileType.ToString() + ",";
						// A card without a user name gets the localised default name. Commas in
						// the name become dots so it stays a single field, and it is cut to 64
						// characters; Replace keeps the length, so the Substring bound computed
						// from the original name still fits.
						if (cd.userName == null)
							presult += MainForm.texts.GetString("DefaultCardName", MainForm.ci);
						else
							presult += cd.userName.Replace(',', '.').Substring(0, cd.userName.Length > 64? 64: cd.userName.Length);
						presult += "," + cd.tokenFlags.ToString() + "," + cd.max_pin_bytes.ToString("D")+ "," + cd.min_pin_bytes.ToString("D") + "," + cd.max_puk_count.ToString("D") + "," + cd.puk_count.ToString("D") + "," + cd.max_pin_count.ToString("D") + "," + cd.pin_count.ToString("D") + "," + cd.max_key_count.ToString("D") + "," + cd.validTo;
					}
				}
				Log += responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_GET_SOFTCARD_PUBLIC_KEY_LIST)
			{
				if (parameters.Length != 3)
					return null;
				Log += parameters[2] + "):";
				lock (CloudData.cs)
				{
					SoftcardData cd = getCard(parameters[2], true);
					if (cd == null)
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
					else if (cd.public_keys == null)
						presult = PIPE_RESPONSE_NO_OBJECTS;
					else if (cd.public_keys.Count == 0)
						presult = PIPE_RESPONSE_NO_OBJECTS;
					else
					{
						// Keys are joined with commas after "ok,"; iValue counts them for the log.
						presult = "ok,";
						for (int i = 0; i < cd.public_keys.Count; ++i)
						{
							if (i != 0)
								presult += ",";
							presult += cd.public_keys[i];
							iValue++;
						}
					}
				}
				Log += responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_GET_SOFTCARD_CERTIFICATE_LIST)
			{
				if (parameters.Length != 3)
					return null;
				Log += parameters[2] + "):";
				lock (CloudData.cs)
				{
					SoftcardData cd = getCard(parameters[2], true);
					if (cd == null)
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
					else if (cd.certificates == null)
						presult = PIPE_RESPONSE_NO_OBJECTS;
					else if (cd.certificates.Count == 0)
						presult = PIPE_RESPONSE_NO_OBJECTS;
					else
					{
						presult = "ok,";
						// cl counts the certificates actually emitted and decides where separators
						// go, so skipped seals leave no empty fields. If every certificate was a
						// hidden seal, the answer falls back to no_objects.
						int cl = 0;
						for (int i = 0; i < cd.certificates.Count; ++i)
						{
							// With optionHideSeals set, each PEM certificate is parsed to find its
							// type, and CERT_TYPE_QSEAL ones are left out.
							if (MainForm.optionHideSeals && (CloudData.getCertType(CloudData.x509CertificatePem2Obj(cd.certificates[i])) == CloudData.CERT_TYPE_QSEAL))
								continue;
							if (cl != 0)
								presult += ",";
							presult += cd.certificates[i];
							cl++;
							iValue++;
						}
						if (cl == 0)
							presult = PIPE_RESPONSE_NO_OBJECTS;
					}
				}
				Log += responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_SIGN)
			{
				// sign fields: card number, encoded PIN, two values forwarded unchanged to the
				// server, and the key reference looked up on the card.
				if (parameters.Length != 7)
					return null;
				Log += parameters[2] + ") ...";
				// The request is logged before the server call; a second "... pipe->" entry with
				// the outcome follows at the label.
				MainForm.log.Log(true, Log, true);
				string pubkeyonSC= null;
				string encodedPin = parameters[3];
				SoftcardData cd = null;
				// Local checks run under CloudData.cs, and the lock is released before the server
				// call so a slow round trip does not block other requests. A goto out of the lock
				// body still releases it, because lock expands to try/finally.
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_processCommand;
					}
					pubkeyonSC = cd.getPublicKeyOnCard(parameters[6]);
					if (pubkeyonSC == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_OBJECT;
						goto l_processCommand;
					}
					// Cards without TOKEN_LOGIN_NEED sign without a PIN, so the PIN the client
					// sent is dropped. Otherwise a pin_count of zero is answered as pin_locked
					// without contacting the server, and a PIN that isPinFormatValid rejects
					// against max_pin_bytes and min_pin_bytes as pin_invalid.
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
						encodedPin = null;
					else
					{
						if (cd.pin_count == 0)
						{
							presult = PIPE_RESPONSE_PIN_LOCKED;
							goto l_processCommand;
						}
						if (!CloudData.isPinFormatValid(encodedPin, cd.max_pin_bytes, cd.min_pin_bytes))
						{
							presult = PIPE_RESPONSE_PIN_INVALID;
							goto l_processCommand;
						}
					}
				}
				string signature = "";
				// Three signing routes: when the card holds a certificate for the key, signSAD is
				// used if the card has infPubKey and signCert otherwise; without a certificate,
				// signKey is called with the bare public key. For signCert with otpAuth enabled,
				// the configured card PIN replaces the client's PIN.
				string certificateonSC = cd.getCertWithPubKey(pubkeyonSC);
				if (certificateonSC != null)
				{
					if (cd.infPubKey != null)
						presult = serverError2Result(ServerProtocol.signSAD(false, cd, encodedPin, parameters[4], parameters[5], certificateonSC, ref signature, ref tlog));
					else
					{
						if (Config.otpAuth && (Config.otpAuthCardPin != null))
							encodedPin = MainForm.encodePin(Config.otpAuthCardPin);
						presult = serverError2Result(ServerProtocol.signCert(false, parameters[2], encodedPin, parameters[4], parameters[5], certificateonSC, ref signature, ref tlog));
					}
				}
				else
					presult = serverError2Result(ServerProtocol.signKey(false, parameters[2], encodedPin, parameters[4], parameters[5], pubkeyonSC, ref signature, ref tlog));
				// On success the signature becomes the second field: "ok,<signature>".
				if (presult == PIPE_RESPONSE_OK)
					presult += "," + signature;
			// Every exit of the branch lands here; Log is replaced rather than appended, because
			// its first half was already written before the server call.
			l_processCommand:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_ADD_CERTIFICATE)
			{
				// add_certificate fields: card number and the certificate. The certificate import
				// setting must be enabled, and a certificate already on the card is answered with
				// already_exist before any server call.
				if (parameters.Length != 4)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				if (!Config.getUIShowCertImport())
					presult = PIPE_RESPONSE_CONFIG_DISABLED;
				else
				{
					lock (CloudData.cs)
					{
						SoftcardData cd = getCard(parameters[2], true);
						if (cd == null)
						{
							presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							goto l_addCertificate;
						}
						if (cd.getCertOnCard(parameters[3]) != null)
						{
							presult = PIPE_RESPONSE_ALREADY_EXIST;
							goto l_addCertificate;
						}
					}
					presult = serverError2Result(ServerProtocol.addCertificate(false, parameters[2], parameters[3], ref tlog));
				}
			l_addCertificate:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_GENERATE_KEY_PAIR)
			{
				// generate_key_pair fields: card number, encoded PIN and two values forwarded to
				// the server; a successful answer carries the new certificate.
				if (parameters.Length != 6)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				string encodedPin = parameters[3];
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_generateKeyPair;
					}
					// Only profile types 'C' and 'Q' are gated by configuration; cards of any
					// other type skip this check, here and in the branches below.
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCertGenerateRequest())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_generateKeyPair;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCertGenerateRequest())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_generateKeyPair;
							}
							break;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
						encodedPin = null;
					else
					{
						if (cd.pin_count == 0)
						{
							presult = PIPE_RESPONSE_PIN_LOCKED;
							goto l_generateKeyPair;
						}
						if (!CloudData.isPinFormatValid(encodedPin, cd.max_pin_bytes, cd.min_pin_bytes))
						{
							presult = PIPE_RESPONSE_PIN_INVALID;
							goto l_generateKeyPair;
						}
					}
					// A card whose key list already holds max_key_count keys cannot take another:
					// with max_key_count 3 and three cached keys the answer is card_memory. A card
					// with no key list skips this check.
					if ((cd.public_keys != null) && (cd.max_key_count == cd.public_keys.Count))
					{
						presult = PIPE_RESPONSE_CARD_MEMORY;
						goto l_generateKeyPair;
					}
				}
				string certificate = "";
				presult = serverError2Result(ServerProtocol.generateKeyPair(false, parameters[2], encodedPin, parameters[4], parameters[5], ref certificate, ref tlog));
				if (presult == PIPE_RESPONSE_OK)
					presult += "," + certificate;
		l_generateKeyPair:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_DELETE_KEY_PAIR)
			{
				// delete_key_pair fields: card number, encoded PIN and the key reference, which
				// must match a key cached for the card.
				if (parameters.Length != 5)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				string encodedPin = parameters[3];
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_deleteKeyPair;
					}
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCertDelete())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_deleteKeyPair;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCertDelete())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_deleteKeyPair;
							}
							break;
					}
					if (cd.getPublicKeyOnCard(parameters[4]) == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_OBJECT;
						goto l_deleteKeyPair;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
						encodedPin = null;
					else
					{
						if (cd.pin_count == 0)
						{
							presult = PIPE_RESPONSE_PIN_LOCKED;
							goto l_deleteKeyPair;
						}
						if (!CloudData.isPinFormatValid(encodedPin, cd.max_pin_bytes, cd.min_pin_bytes))
						{
							presult = PIPE_RESPONSE_PIN_INVALID;
							goto l_deleteKeyPair;
						}
					}
				}
				presult = serverError2Result(ServerProtocol.deleteKeyPair(false, parameters[2], encodedPin, parameters[4], ref tlog));
		l_deleteKeyPair:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_INIT_CARD)
			{
				// init_card fields: card number and two new secrets, each checked against the
				// card's PIN length limits. Cards already personalized, or that need no login,
				// answer already_exist.
				if (parameters.Length != 5)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_initCard;
					}
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCardInit())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_initCard;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCardInit())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_initCard;
							}
							break;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_PERSONALIZED) != 0)
					{
						presult = PIPE_RESPONSE_ALREADY_EXIST;
						goto l_initCard;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
					{
						presult = PIPE_RESPONSE_ALREADY_EXIST;
						goto l_initCard;
					}
					if (!CloudData.isPinFormatValid(parameters[3], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_initCard;
					}
					if (!CloudData.isPinFormatValid(parameters[4], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_initCard;
					}
				}
				presult = serverError2Result(ServerProtocol.initCard(false, parameters[2], parameters[3], parameters[4], ref tlog));
				if (presult == PIPE_RESPONSE_OK)
				{
					// After a successful initialisation the card's key and certificate lists are
					// reloaded from the server, and removeKeylessCerts is then applied to the
					// cached card.
					ServerProtocol.listPubKeys(false, parameters[2], ref tlog);
					ServerProtocol.listCertificates(false, cd.nr, cd.profileType, ref tlog);
					cd.removeKeylessCerts();
				}
			l_initCard:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_CHANGE_PUK)
			{
				// change_puk fields: card number, current and new value, both checked with the PIN
				// length limits. A puk_count of zero answers pin_locked without contacting the
				// server.
				if (parameters.Length != 5)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_changePuk;
					}
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCardChangePuk())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_changePuk;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCardChangePuk())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_changePuk;
							}
							break;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
					{
						presult = PIPE_RESPONSE_ALREADY_EXIST;
						goto l_changePuk;
					}
					if (cd.puk_count == 0)
					{
						presult = PIPE_RESPONSE_PIN_LOCKED;
						goto l_changePuk;
					}
					if (!CloudData.isPinFormatValid(parameters[3], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_changePuk;
					}
					if (!CloudData.isPinFormatValid(parameters[4], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_changePuk;
					}
				}
				presult = serverError2Result(ServerProtocol.changePuk(false, parameters[2], parameters[3], parameters[4], ref tlog));
				// When the server reports a lock, the cached puk_count is set to zero so later PUK
				// requests for this card fail locally at the puk_count check.
				if (presult == PIPE_RESPONSE_PIN_LOCKED)
				{
					lock (CloudData.cs)
					{
						if (cd.puk_count > 0)
							cd.puk_count = 0;
					}
				}
		l_changePuk:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_CHANGE_PIN)
			{
				// change_pin mirrors change_puk but tests pin_count, and leaves the cached
				// counters unchanged after the server call.
				if (parameters.Length != 5)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_changePin;
					}
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCardChangePin())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_changePin;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCardChangePin())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_changePin;
							}
							break;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
					{
						presult = PIPE_RESPONSE_ALREADY_EXIST;
						goto l_changePin;
					}
					if (cd.pin_count == 0)
					{
						presult = PIPE_RESPONSE_PIN_LOCKED;
						goto l_changePin;
					}
					if (!CloudData.isPinFormatValid(parameters[3], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_changePin;
					}
					if (!CloudData.isPinFormatValid(parameters[4], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_changePin;
					}
				}
				presult = serverError2Result(ServerProtocol.changePin(false, parameters[2], parameters[3], parameters[4], ref tlog));
		l_changePin:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_RESET_PIN)
			{
				// reset_pin is gated by puk_count, not pin_count, and like change_puk zeroes the
				// cached puk_count when the server answers with a lock.
				if (parameters.Length != 5)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_resetPin;
					}
					switch(cd.profileType)
					{
						case 'C':
							if (!Config.getUIShowCCardResetPin())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_resetPin;
							}
							break;
						case 'Q':
							if (!Config.getUIShowQCardResetPin())
							{
								presult = PIPE_RESPONSE_CONFIG_DISABLED;
								goto l_resetPin;
							}
							break;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
					{
						presult = PIPE_RESPONSE_ALREADY_EXIST;
						goto l_resetPin;
					}
					if (cd.puk_count == 0)
					{
						presult = PIPE_RESPONSE_PIN_LOCKED;
						goto l_resetPin;
					}
					if (!CloudData.isPinFormatValid(parameters[3], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_resetPin;
					}
					if (!CloudData.isPinFormatValid(parameters[4], cd.max_pin_bytes, cd.min_pin_bytes))
					{
						presult = PIPE_RESPONSE_PIN_INVALID;
						goto l_resetPin;
					}
				}
				presult = serverError2Result(ServerProtocol.resetPin(false, parameters[2], parameters[3], parameters[4], ref tlog));
				if (presult == PIPE_RESPONSE_PIN_LOCKED)
				{
					lock (CloudData.cs)
					{
						if (cd.puk_count > 0)
							cd.puk_count = 0;
					}
				}
		l_resetPin:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			else if (parameters[1] == PIPE_COMMAND_DECRYPT)
			{
				// decrypt takes the same fields and local checks as sign, but always goes to the
				// server with the bare public key; the result is returned as "ok,<data>".
				if (parameters.Length != 7)
					return null;
				Log += parameters[2] + ") ...";
				MainForm.log.Log(true, Log, true);
				string pubkeyonSC = null;
				string encodedPin = parameters[3];
				SoftcardData cd = null;
				lock (CloudData.cs)
				{
					cd = getCard(parameters[2], true);
					if (cd == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						goto l_decrypt;
					}
					pubkeyonSC = cd.getPublicKeyOnCard(parameters[6]);
					if (pubkeyonSC == null)
					{
						presult = PIPE_RESPONSE_UNKNOWN_OBJECT;
						goto l_decrypt;
					}
					if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
						encodedPin = null;
					else
					{
						if (cd.pin_count == 0)
						{
							presult = PIPE_RESPONSE_PIN_LOCKED;
							goto l_decrypt;
						}
						if (!CloudData.isPinFormatValid(encodedPin, cd.max_pin_bytes, cd.min_pin_bytes))
						{
							presult = PIPE_RESPONSE_PIN_INVALID;
							goto l_decrypt;
						}
					}
				}
				string decrypted = "";
				presult = serverError2Result(ServerProtocol.decrypt(false, parameters[2], encodedPin, parameters[4], parameters[5], pubkeyonSC, ref decrypted, ref tlog));
				if (presult == PIPE_RESPONSE_OK)
					presult += "," + decrypted;
			l_decrypt:
				Log = "... pipe->" + parameters[0] + ":" + parameters[1] + ":" + responseLog(presult, iValue);
			}
			} while (presult == PIPE_RESPONSE_NOT_CONNECTED);
			// The final entry is written once per request after the loop. An unknown command name
			// leaves presult null, so the loop ends and null is returned after the opening part of
			// Log is logged.
			if (Log != "")
				MainForm.log.Log(true, Log, true);
			return presult;
		}
	}
}
