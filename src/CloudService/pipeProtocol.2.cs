/*
 * Answers text requests from a client program. A request is comma-separated fields and so is the
 * reply. processCommand parses a hexadecimal process id and a command name, and makes sure a cloud
 * session exists, showing the login dialog on the main form's thread if the option allows. It then
 * checks the requested softcard in the shared CloudData under the CloudData.cs lock, and calls
 * serverProtocol outside that lock. serverError2Result reduces server status codes to the fixed
 * reply words. A not_connected outcome repeats the whole request once after a fresh login.
 */
using System;
using System.Text;


using cloudService;

namespace cloudService
{
	static class pipeProtocol //!!! NB: this must match the implementation in desktop tool
	{
		/// <summary>
		/// Reply words sent as the first field of every answer; on success further fields may
		/// follow the ok word.
		/// </summary>
		public static string PIPE_RESPONSE_OK = "ok";
		public static string PIPE_RESPONSE_NOT_CONNECTED = "not_connected";
		public static string PIPE_RESPONSE_NO_SOFTCARDS = "no_softcards";
		public static string PIPE_RESPONSE_UNKNOWN_SOFTCARD = "unknown_softcard";
		public static string PIPE_RESPONSE_NO_OBJECTS = "no_objects";
		public static string PIPE_RESPONSE_PIN_INCORRECT = "pin_incorrect";
		public static string PIPE_RESPONSE_PIN_LOCKED = "pin_locked";
		public static string PIPE_RESPONSE_UNKNOWN_OBJECT = "unknown_object";
		public static string PIPE_RESPONSE_ALREADY_EXIST = "already_exist";
		public static string PIPE_RESPONSE_CARD_MEMORY = "card_memory";
		public static string PIPE_RESPONSE_UNKNOWN_ERROR = "unknown_error";
		public static string PIPE_RESPONSE_SERVER_ERROR = "server_error";
		public static string PIPE_RESPONSE_CONFIG_DISABLED = "config_disabled";

		/// <summary>
		/// Command names expected in the second field of a request, right after the hexadecimal
		/// process id.
		/// </summary>
		public static string PIPE_COMMAND_GET_USER_DATA = "get_user_data";
		public static string PIPE_COMMAND_GET_SOFTCARD_LIST = "get_softcard_list";
		public static string PIPE_COMMAND_GET_SOFTCARD_STATUS = "get_softcard_status";
		public static string PIPE_COMMAND_GET_SOFTCARD_PUBLIC_KEY_LIST = "get_public_key_list";
		public static string PIPE_COMMAND_GET_SOFTCARD_CERTIFICATE_LIST = "get_certificate_list";
		public static string PIPE_COMMAND_SIGN = "sign";
		public static string PIPE_COMMAND_ADD_CERTIFICATE = "add_certificate";
		public static string PIPE_COMMAND_GENERATE_KEY_PAIR = "generate_key_pair";
		public static string PIPE_COMMAND_DELETE_KEY_PAIR = "delete_key_pair";
		public static string PIPE_COMMAND_INIT_CARD = "init_card";
		public static string PIPE_COMMAND_CHANGE_PUK = "change_puk";
		public static string PIPE_COMMAND_CHANGE_PIN = "change_pin";
		public static string PIPE_COMMAND_RESET_PIN = "reset_pin";
		public static string PIPE_COMMAND_SET_CLIENT_INFO = "set_client_info";
		public static string PIPE_COMMAND_DECRYPT = "decrypt";

		/// <summary>
		/// Maps a server status code to a reply word. A wrong PUK and a wrong PIN both become
		/// pin_incorrect, and both locked states become pin_locked. A ticket timeout becomes
		/// not_connected, which makes processCommand run its loop again. Any other code gives
		/// unknown_error.
		/// </summary>
		private static string serverError2Result(uint error)
		{
			switch (error)
			{
				case serverProtocol.SERVER_OK: return PIPE_RESPONSE_OK;
				case serverProtocol.SERVER_ERROR: return PIPE_RESPONSE_SERVER_ERROR;
				case serverProtocol.SERVER_INVALID_PIN: return PIPE_RESPONSE_PIN_INCORRECT;
				case serverProtocol.SERVER_INVALID_PUK: return PIPE_RESPONSE_PIN_INCORRECT;
				case serverProtocol.SERVER_PIN_LOCKED: return PIPE_RESPONSE_PIN_LOCKED;
				case serverProtocol.SERVER_PUK_LOCKED: return PIPE_RESPONSE_PIN_LOCKED;
				case serverProtocol.SERVER_TICKET_TIME_OUT: return PIPE_RESPONSE_NOT_CONNECTED;
				default: return PIPE_RESPONSE_UNKNOWN_ERROR;
			}
		}

		/// <summary>
		/// Searches CloudData.cloud_cards in order and returns the first card whose nr equals
		/// cardno. It returns null when the list is null, when nothing matches, or when the match
		/// is not valid and mustBeValid is set. Every caller in this file holds CloudData.cs around
		/// the call.
		/// </summary>
		private static SoftcardData getCard(string cardno, bool mustBeValid)
		{
			if (CloudData.cloud_cards == null) return null;

			for (int i = 0; i < CloudData.cloud_cards.Length; i++)
			{
				if (CloudData.cloud_cards[i].nr == cardno)
				{
					if (mustBeValid && (!CloudData.cloud_cards[i].valid)) return null;
					return CloudData.cloud_cards[i];
				}
			}
			return null;
		}



		/// <summary>
		/// Signature used to run MainForm.loginUser on the UI thread through Control.Invoke,
		/// passing the requesting process id.
		/// </summary>
		public delegate void LoginUserDelegate(int reqProcess);

		/// <summary>
		/// Request format is pid,command[,args]. For example "1a2c,get_softcard_status,1234" gives
		/// reqPid 6700 and card number 1234. Null is returned for null input, fewer than two
		/// fields, a bad pid or a wrong argument count for the command; otherwise a reply string.
		/// </summary>
		public static string processCommand(string command)
		{
			LoginUserDelegate loginSimply = new LoginUserDelegate(MainForm.mainFormDialog.loginUser);

			if (command == null) return null;
			string[] cmds = command.Split(',');
			if (cmds == null) return null;
			// Each command branch below checks its own exact field count and returns null on a
			// mismatch.
			if (cmds.Length < 2) return null;

			int reqPid = 0;
			try
			{
				// Parsed as base 16; text that is not valid hexadecimal makes the whole request
				// answer null.
				reqPid = Convert.ToInt32(cmds[0], 16);
			}
			catch (Exception)
			{
				return null;
			}

			string result;
			// A pass ends with result not_connected when the server reports a ticket timeout, and
			// that repeats the loop. The attempt counter stops a third pass, so one re-login is
			// tried before giving up.
			int repeatAttempts = 0;
			do
			{
				repeatAttempts++;
				if (repeatAttempts > 2) return PIPE_RESPONSE_NOT_CONNECTED; //already relogged, but still not logged in.

				// The second check inside csLoginForm lets concurrent requests wait on one login
				// dialog instead of each opening its own. Invoke blocks until loginUser returns on
				// the UI thread.
				if (!CloudData.cloud_connected) //logging in
				{
					if (MainForm.optionShowLoginDialogOnAppRequest)
					{
						lock (CloudData.csLoginForm)
						{
							if (!CloudData.cloud_connected)
							{
								MainForm.mainFormDialog.Invoke(loginSimply, reqPid);
							}
						}
					}

					// Still offline, whether the option is off or the login did not succeed, ends
					// the request at once without another pass.
					if (!CloudData.cloud_connected)
					{
						return PIPE_RESPONSE_NOT_CONNECTED;
					}
				}

				string details = "";
				result = null;
				if (cmds[1] == PIPE_COMMAND_GET_USER_DATA)
				{
					if (cmds.Length != 2) return null;
					lock (CloudData.cs)
					{
						// Reply is ok, the user name, and the login time as year-month-day
						// hour:minute:second. Each part is zero-padded to four or two digits.
						result = PIPE_RESPONSE_OK +"," + CloudData.cloud_username + "," + CloudData.cloud_login_time.Year.ToString("D4") + "-" + CloudData.cloud_login_time.Month.ToString("D2") + "-" + CloudData.cloud_login_time.Day.ToString("D2") + " " + CloudData.cloud_login_time.Hour.ToString("D2") + ":" + CloudData.cloud_login_time.Minute.ToString("D2") + ":" + CloudData.cloud_login_time.Second.ToString("D2");
					}
				}
				else if (cmds[1] == PIPE_COMMAND_GET_SOFTCARD_LIST)
				{
					if (cmds.Length != 2) return null;
					lock (CloudData.cs)
					{
						// A null list and an empty list both answer no_softcards.
						if (CloudData.cloud_cards == null)
						{
							result = PIPE_RESPONSE_NO_SOFTCARDS;
						}
						else if (CloudData.cloud_cards.Length == 0)
						{
							result = PIPE_RESPONSE_NO_SOFTCARDS;
						}
						else
						{
							result = PIPE_RESPONSE_OK+",";
							for (int i = 0; i < CloudData.cloud_cards.Length; i++)
							{
								// Only cards marked valid are listed. The trailing comma is
								// trimmed afterwards, so if no card is valid the reply is just ok.
								if (CloudData.cloud_cards[i].valid) result += CloudData.cloud_cards[i].nr + ",";
							}
							result = result.TrimEnd(',');
						}
					}
				}
				else if (cmds[1] == PIPE_COMMAND_GET_SOFTCARD_STATUS)
				{
					if (cmds.Length != 3) return null;
					lock (CloudData.cs)
					{
						SoftcardData card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						}
						else
						{
							// Reply fields in order: ok, profileType, name, tokenFlags,
							// max_pin_bytes, min_pin_bytes, max_puk_count, puk_count,
							// max_pin_count, pin_count, max_key_count, validTo.
							result = PIPE_RESPONSE_OK + "," + card.profileType + ",";
							if (card.userName == null)
							{
								// A card without a user name gets the localized DefaultCardName
								// text instead.
								result = result + MainForm.texts.GetString("DefaultCardName", MainForm.ci);
							}
							else
							{
								// Commas become dots so the name cannot add reply fields, and it
								// is cut to 64 characters; a 70-character name keeps its first 64.
								result = result + card.userName.Replace(',', '.').Substring(0, (card.userName.Length > 64) ? 64 : card.userName.Length);
							}
							result = result + "," + card.tokenFlags + "," + card.max_pin_bytes.ToString("D") + "," + card.min_pin_bytes.ToString("D") + "," + card.max_puk_count.ToString("D") + "," + card.puk_count.ToString("D") + "," + card.max_pin_count.ToString("D") + "," + card.pin_count.ToString("D") + "," + card.max_key_count.ToString("D") + "," + card.validTo;
						}
					}
				}
				else if (cmds[1] == PIPE_COMMAND_GET_SOFTCARD_PUBLIC_KEY_LIST)
				{
					if (cmds.Length != 3) return null;
					lock (CloudData.cs)
					{
						SoftcardData card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						}
						else if (card.public_keys == null)
						{
							result = PIPE_RESPONSE_NO_OBJECTS;
						}
						else if (card.public_keys.Count == 0)
						{
							result = PIPE_RESPONSE_NO_OBJECTS;
						}
						else
						{
							result = PIPE_RESPONSE_OK + ",";
							for (int i = 0; i < card.public_keys.Count; i++)
							{
								if (i != 0) result += ",";
								result += card.public_keys[i];
							}
						}
					}
				}
				else if (cmds[1] == PIPE_COMMAND_GET_SOFTCARD_CERTIFICATE_LIST)
				{
					if (cmds.Length != 3) return null;
					lock (CloudData.cs)
					{
						SoftcardData card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
						}
						else if (card.certificates == null)
						{
							result = PIPE_RESPONSE_NO_OBJECTS;
						}
						else if (card.certificates.Count == 0)
						{
							result = PIPE_RESPONSE_NO_OBJECTS;
						}
						else
						{
							result = PIPE_RESPONSE_OK + ",";
							for (int i = 0; i < card.certificates.Count; i++)
							{
								if (i != 0) result += ",";
								result += card.certificates[i];
							}
						}
					}
				}
				else if (cmds[1] == PIPE_COMMAND_SIGN)
				{
					// Fields: card number, PIN, two values passed unchanged to the server, and a
					// key identifier that getPublicKeyOnCard resolves to a key hash.
					if (cmds.Length != 7) return null;
					string targetKeyHash = null;
					string pin = cmds[3];
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							// continue in a do-while jumps to the while test. Because result here
							// is not not_connected, the loop ends and this reply is returned
							// without a server call.
							continue;
						}
						else
						{
							targetKeyHash = card.getPublicKeyOnCard(cmds[6]);
							if (targetKeyHash == null)
							{
								result = PIPE_RESPONSE_UNKNOWN_OBJECT;
								continue;
							}
							else
							{
								// When bit value 4 of tokenFlags is clear, the PIN is dropped and
								// null goes to the server. When it is set, a pin_count of zero
								// answers pin_locked and a PIN that fails the format check answers
								// pin_incorrect, both before any server call.
								if ((card.tokenFlags & 4) == 0)
								{
									pin = null;
								}
								else
								{
									if (card.pin_count == 0)
									{
										result = PIPE_RESPONSE_PIN_LOCKED;
										continue;
									}
									else if (!CloudData.isPinFormatValid(pin, card.max_pin_bytes, card.min_pin_bytes))
									{
										result = PIPE_RESPONSE_PIN_INCORRECT;
										continue;
									}
								}
							}
						}
					}
					string serverAnswer = "";
					// If the card holds a certificate for this key, signCert is used with that
					// certificate; otherwise signKey uses the key hash alone.
					string certWithKey = card.getCertWithPubKey(targetKeyHash);
					if (certWithKey != null)
					{
						result = serverError2Result(serverProtocol.signCert(MainForm.addrScs, cmds[2], pin, cmds[4], cmds[5], certWithKey, ref serverAnswer, ref details));
					}
					else
					{
						result = serverError2Result(serverProtocol.signKey(MainForm.addrScs, cmds[2], pin, cmds[4], cmds[5], targetKeyHash, ref serverAnswer, ref details));
					}

					// On success the server's answer becomes the second reply field.
					if (result == PIPE_RESPONSE_OK) result = result + "," + serverAnswer;
					else if ((result != PIPE_RESPONSE_PIN_INCORRECT) && (result != PIPE_RESPONSE_PIN_LOCKED)) serverAnswer = "";
				}
				else if (cmds[1] == PIPE_COMMAND_ADD_CERTIFICATE)
				{
					if (cmds.Length != 4) return null;
					// The config switch is checked before the card lookup, so config_disabled is
					// returned even for an unknown card.
					if (!Config.GetUIShowCertImport())
					{
						result = PIPE_RESPONSE_CONFIG_DISABLED;
					}
					else
					{
						lock (CloudData.cs)
						{
							SoftcardData card = getCard(cmds[2], true);
							if (card == null)
							{
								result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
								continue;
							}
							else if (card.getCertOnCard(cmds[3]) != null)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
						}
						result = serverError2Result(serverProtocol.addCertificate(MainForm.addrScs, cmds[2], cmds[3], ref details));
					}
				}
				else if (cmds[1] == PIPE_COMMAND_GENERATE_KEY_PAIR)
				{
					// Fields: card number, PIN, and two values passed unchanged to
					// generateKeyPair.
					if (cmds.Length != 6) return null;
					string pin = cmds[3];
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							// Only profile types C and Q have a config switch; any other profile
							// type passes this check.
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCertGenerateRequest())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCertGenerateRequest())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							if ((card.tokenFlags & 4) == 0)
							{
								pin = null;
							}
							else
							{
								if (card.pin_count == 0)
								{
									result = PIPE_RESPONSE_PIN_LOCKED;
									continue;
								}
								else if (!CloudData.isPinFormatValid(pin, card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
							}

							// A key list whose count equals max_key_count answers card_memory; a
							// null list is never counted as full.
							if ((card.public_keys != null) && (card.max_key_count == card.public_keys.Count))
							{
								result = PIPE_RESPONSE_CARD_MEMORY;
								continue;
							}
						}
					}
					string newPub = "";
					result = serverError2Result(serverProtocol.generateKeyPair(MainForm.addrScs, cmds[2], pin, cmds[4], cmds[5], ref newPub, ref details));
					// On success the new public key is appended to ok.
					if (result == PIPE_RESPONSE_OK) result = result + "," + newPub;
					else if ((result == PIPE_RESPONSE_PIN_INCORRECT) || (result == PIPE_RESPONSE_PIN_LOCKED)) continue;
				}
				else if (cmds[1] == PIPE_COMMAND_DELETE_KEY_PAIR)
				{
					// Fields: card number, PIN, and the key identifier in cmds[4], which must be
					// found by getPublicKeyOnCard.
					if (cmds.Length != 5) return null;
					string pin = cmds[3];
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCertDelete())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCertDelete())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							if (card.getPublicKeyOnCard(cmds[4])==null)
							{
								result = PIPE_RESPONSE_UNKNOWN_OBJECT;
								continue;
							}
							else
							{
								if ((card.tokenFlags & 4) == 0)
								{
									pin = null;
								}
								else
								{
									if (card.pin_count == 0)
									{
										result = PIPE_RESPONSE_PIN_LOCKED;
										continue;
									}
									else if (!CloudData.isPinFormatValid(pin, card.max_pin_bytes, card.min_pin_bytes))
									{
										result = PIPE_RESPONSE_PIN_INCORRECT;
										continue;
									}
								}
							}
						}
					}
					result = serverError2Result(serverProtocol.deleteKeyPair(MainForm.addrScs, cmds[2], pin, cmds[4], ref details));
					if ((result != PIPE_RESPONSE_PIN_INCORRECT) && (result == PIPE_RESPONSE_PIN_LOCKED)) continue;
				}
				else if (cmds[1] == PIPE_COMMAND_INIT_CARD)
				{
					if (cmds.Length != 5) return null;
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCardInit())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCardInit())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							// A set value 1024 or a clear value 4 in tokenFlags both answer
							// already_exist. Otherwise both values in cmds[3] and cmds[4] must
							// pass the PIN format check against the card's PIN length limits.
							if ((card.tokenFlags & 1024) != 0)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
							if ((card.tokenFlags & 4) == 0)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
							else
							{
								if (!CloudData.isPinFormatValid(cmds[3], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[4], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
							}
						}
					}
					result = serverError2Result(serverProtocol.initCard(MainForm.addrScs, cmds[2], cmds[3], cmds[4], ref details));
					// listPubKeys takes the card number, while listCertificates takes the card
					// object found above.
					if (result == PIPE_RESPONSE_OK)
					{ //refresh needed
						serverProtocol.listPubKeys(MainForm.addrScs, cmds[2], ref details);
						serverProtocol.listCertificates(MainForm.addrScs, card, ref details);
					}
				}
				else if (cmds[1] == PIPE_COMMAND_CHANGE_PUK)
				{
					if (cmds.Length != 5) return null;
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCardChangePuk())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCardChangePuk())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							if ((card.tokenFlags & 4) == 0)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
							else
							{
								// PUK changes are gated on puk_count, and both the old and the new
								// value are checked with the card's PIN length limits.
								if (card.puk_count == 0)
								{
									result = PIPE_RESPONSE_PIN_LOCKED;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[3], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[4], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
							}
						}
					}
					result = serverError2Result(serverProtocol.changePuk(MainForm.addrScs, cmds[2], cmds[3], cmds[4], ref details));
					// The local counter is adjusted under the lock after the server replies. A
					// wrong PUK lowers it by one but never below zero, so puk_count 3 becomes 2. A
					// lock reply sets it to zero.
					lock (CloudData.cs)
					{
						if (result == PIPE_RESPONSE_PIN_INCORRECT)
						{ //sync to our knowledge in any case
							if (card.puk_count>0) card.puk_count--;
						}
						else if (result == PIPE_RESPONSE_PIN_LOCKED)
						{
							if (card.puk_count > 0) card.puk_count = 0;
						}
					}
				}
				else if ((cmds[1] == PIPE_COMMAND_CHANGE_PIN))
				{
					if (cmds.Length != 5) return null;
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCardChangePin())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCardChangePin())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							if ((card.tokenFlags & 4) == 0)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
							else
							{
								// Unlike change_puk, this gate uses pin_count, so a card with PIN
								// tries left passes even when its PUK is locked.
								if (card.pin_count == 0)
								{
									result = PIPE_RESPONSE_PIN_LOCKED;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[3], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[4], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
							}
						}
					}
					result = serverError2Result(serverProtocol.changePin(MainForm.addrScs, cmds[2], cmds[3], cmds[4], ref details));
					if ((result != PIPE_RESPONSE_PIN_INCORRECT) && (result == PIPE_RESPONSE_PIN_LOCKED)) continue;
				}
				else if ((cmds[1] == PIPE_COMMAND_RESET_PIN))
				{
					if (cmds.Length != 5) return null;
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							switch (card.profileType)
							{
								case 'C':
									if (!Config.GetUIShowCCardResetPin())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
								case 'Q':
									if (!Config.GetUIShowQCardResetPin())
									{
										result = PIPE_RESPONSE_CONFIG_DISABLED;
										continue;
									}
									break;
							}
							if ((card.tokenFlags & 4) == 0)
							{
								result = PIPE_RESPONSE_ALREADY_EXIST;
								continue;
							}
							else
							{
								// Reset is gated on puk_count like change_puk, and its counter is
								// adjusted the same way after the server call.
								if (card.puk_count == 0)
								{
									result = PIPE_RESPONSE_PIN_LOCKED;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[3], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
								if (!CloudData.isPinFormatValid(cmds[4], card.max_pin_bytes, card.min_pin_bytes))
								{
									result = PIPE_RESPONSE_PIN_INCORRECT;
									continue;
								}
							}
						}
					}
					result = serverError2Result(serverProtocol.resetPin(MainForm.addrScs, cmds[2], cmds[3], cmds[4], ref details));
					lock (CloudData.cs)
					{
						if (result == PIPE_RESPONSE_PIN_INCORRECT)
						{ //sync to our knowledge in any case
							if (card.puk_count > 0) card.puk_count--;
						}
						else if (result == PIPE_RESPONSE_PIN_LOCKED)
						{
							if (card.puk_count > 0) card.puk_count = 0;
						}
					}
				}
				else if (cmds[1] == PIPE_COMMAND_DECRYPT)
				{
					// Same field layout and checks as sign: card number, PIN, two server values,
					// and the key identifier in cmds[6].
					if (cmds.Length != 7) return null;
					string targetKeyHash = null;
					string pin = cmds[3];
					SoftcardData card = null;
					lock (CloudData.cs)
					{
						card = getCard(cmds[2], true);
						if (card == null)
						{
							result = PIPE_RESPONSE_UNKNOWN_SOFTCARD;
							continue;
						}
						else
						{
							targetKeyHash = card.getPublicKeyOnCard(cmds[6]);
							if (targetKeyHash == null)
							{
								result = PIPE_RESPONSE_UNKNOWN_OBJECT;
								continue;
							}
							else
							{
								if ((card.tokenFlags & 4) == 0)
								{
									pin = null;
								}
								else
								{
									if (card.pin_count == 0)
									{
										result = PIPE_RESPONSE_PIN_LOCKED;
										continue;
									}
									else if (!CloudData.isPinFormatValid(pin, card.max_pin_bytes, card.min_pin_bytes))
									{
										result = PIPE_RESPONSE_PIN_INCORRECT;
										continue;
									}
								}
							}
						}
					}
					string decryptedData = "";
					result = serverError2Result(serverProtocol.decrypt(MainForm.addrScs, cmds[2], pin, cmds[4], cmds[5], targetKeyHash, ref decryptedData, ref details));
					// On success the decrypted data becomes the second reply field.
					if (result == PIPE_RESPONSE_OK) result = result + "," + decryptedData;
					else if ((result != PIPE_RESPONSE_PIN_INCORRECT) && (result != PIPE_RESPONSE_PIN_LOCKED)) decryptedData = "";
				}
			} while (result == PIPE_RESPONSE_NOT_CONNECTED);
			// Reached only with a result other than not_connected: that value either repeats the
			// loop or is returned by the attempt check.
			return result;
		}
	}
}
