/*
 * Talks to a cloud smart-card service over HTTP. Each public method builds a URL under the card
 * service address and, where needed, a JSON or multipart body, then passes it to serverCommand.
 * serverCommand sends the request, polls the returned task until it is done, failed or still
 * pending after the last poll, and returns an error code and a response string. The caller parses
 * that string and updates the cached SoftcardData for the card under the CloudData.cs lock: its
 * card list, public keys, certificates, or PIN and PUK retry counters. Bearer tokens, proxy and
 * timeout come from shared CloudData and ServerProtocol state, so an access token must be in place
 * before any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace CloudService {

    /// <summary>
    /// Holds no state of its own. Every cached result lives in CloudData and the SoftcardData
    /// objects it returns, and every change to them below is made while holding CloudData.cs.
    /// </summary>
    static class ServerProtocolV1 {

        /// <summary>
        /// Callers build per-card resource URLs from this segment, e.g. server address + "/cards/"
        /// + cardno + "/keys". listCards uses the literal "/cards/tasks" instead.
        /// </summary>
        private const string URL_CARD_SERVICE_PREFIX_SUFFIX = "/cards/";
        /// <summary>
        /// Used only by personalizeCard2, which addresses the card under this segment instead of
        /// the cards one.
        /// </summary>
        private const string URL_CARD_SERVICE_PREFIX_SUFFIX_PERSONALIZE = "/identities/";

        /// <summary>
        /// Caps the follow-up polls in serverCommand. With the 5000 ms sleep cap, this bounds how
        /// long one call can wait on a pending task.
        /// </summary>
        public const int SERVER_MAX_REPEATS = 20;
        /// <summary>
        /// Appended to the function name as the response text when a task is still pending after
        /// the last allowed poll.
        /// </summary>
        public const string SERVER_MAX_REPEATS_EXCEEDED = "pending.repeats.exceeded";

        /// <summary>
        /// Returns every PEM block in data, in order, each running from a begin marker through its
        /// end marker inclusive. Two concatenated certificates give an array of two strings.
        /// Returns null when no begin marker is found. It also returns null when a begin marker has
        /// no end marker after it, and then blocks found earlier are discarded.
        /// </summary>
        private static string[] getPems(string pemBegin, string pemEnd, string data) {
            List<string> l = new List<string>();
            int i = 0;
            int j = 0;
            while (true) {
                // Each search starts at j, the index of the last end marker, which lies past the
                // previous begin marker, so no block is returned twice.
                i = data.IndexOf(pemBegin, j);
                if (i == -1)
                    break;
                j = data.IndexOf(pemEnd, i);
                if (j == -1)
                    return null;
                // The length j + pemEnd.Length - i keeps the whole end marker in the block, so
                // each entry is a complete PEM text.
                l.Add(data.Substring(i, j + pemEnd.Length - i));
            }
            if (l.Count == 0)
                return null;
            return l.ToArray();
        }

        private static string jsonEscape(string value) {
            if (value == null)
                return null;
            // Capacity starts at the input length; escapes only make the result longer.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value) {
                if (c == '"')
                    sb.Append("\\\"");
                else if (c == '\\')
                    sb.Append("\\\\");
                else if (c < 0x20)
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

		/// <summary>
		/// Reads the whole stream as UTF-8 text. Closing the reader in finally also closes the
		/// stream, so the response stream is released on every path. A read error is swallowed and
		/// gives null, which the callers treat as a missing response.
		/// </summary>
		private static string readStream(Stream ds) {
            string result = null;
            StreamReader sr = new StreamReader(ds, Encoding.UTF8);
            try {
                result = sr.ReadToEnd();
            } catch {
            } finally {
                sr.Close();
            }
            return result;
        }

        /// <summary>
        /// Builds and configures an HttpWebRequest. When command is given, its UTF-8 bytes are
        /// written as the body before returning, so the caller only needs to call GetResponse.
        /// Without a command the content length is set to zero, so bodyless POST, GET and DELETE
        /// requests declare an empty body.
        /// </summary>
        private static HttpWebRequest getWebReq(string url, string method, string token, string accept, string contentType, string command) {
			HttpWebRequest r = WebRequest.Create(url) as HttpWebRequest;
			// Attaches the current user's default network credentials to the request.
			r.Credentials = CredentialCache.DefaultNetworkCredentials;

			if (contentType != null)
				r.ContentType = contentType;
			r.Method = method;
			// HttpWebRequest.Timeout is in milliseconds and applies to GetResponse and
			// GetRequestStream. The value is shared with the rest of ServerProtocol.
			r.Timeout = ServerProtocol.HTTP_TIMEOUT;
			r.KeepAlive = true;
			r.Accept = accept;
			r.UserAgent = "Mozilla/5.0";
			r.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
			// The Authorization header is added only for a non-null token; with null the request
			// is sent without one.
			if (token != null)
				r.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);
			try {
				// Host is set to the URL's authority, which is host plus any non-default port. A
				// parse failure here is ignored and the default header stays.
				Uri uri = new Uri(url);
				r.Host = uri.Authority;
			} catch {
			}
			// Redirect replies are not followed, so a 3xx reply comes back to the caller
			// unchanged.
			r.AllowAutoRedirect = false;
			// A configured proxy replaces the default one; with none configured the request keeps
			// the default proxy.
			WebProxy proxy = ServerProtocol.getConfigProxy();
			if (proxy != null)
				r.Proxy = proxy;

			if (command != null) {
				// ContentLength must be the byte count of the UTF-8 encoding, not the character
				// count. For example, a PIN with one accented letter adds one extra byte.
				byte[] b = Encoding.UTF8.GetBytes(command);
				r.ContentLength = b.Length;
				// GetRequestStream starts sending the request, so every header must be set before
				// this point; getWebReq therefore writes the body last.
				Stream s = r.GetRequestStream();
                s.Write(b, 0, b.Length);
                s.Close();
            } else {
                r.ContentLength = 0;
            }
			
			return r;
		}

		/// <summary>
		/// Runs the server's asynchronous task protocol for one request. The first reply must be
		/// JSON whose state field is done, failed or pending. Pending means sleep ping-after
		/// milliseconds and poll the atom:link URL. After the loop, a task still pending is a
		/// communication error. A failed task is mapped to an error code through serverError2Error.
		/// A done task gives the message field, or the raw body when there is no message. Transport
		/// errors put a diagnostic text in response and return INVALID_AUTHORIZATION for HTTP 401,
		/// COMMUNICATION_ERROR for other web errors, and EXCEPTION otherwise.
		/// </summary>
		private static uint serverCommand(string url, string method, string token, string refreshToken, string accept, string contentType, string command, string callFuncName, ref string response) {
			uint error = Error.NONE;
			uint i = 0;
			string responseData;
			string s;
			// done is set only when the task ends in the failed state. It selects the error
			// mapping after the loop instead of the success path.
			bool done = false;
			// request_result becomes true only when a poll reply carries a Location header. It
			// then triggers one more GET of that reply's atom:link after the loop.
			bool request_result = false;

			try {
                // The first request always asks for JSON. The caller's accept value is used only
                // for the poll and final GETs.
                HttpWebRequest request = getWebReq(url, method, token, "application/json; charset=UTF-8", contentType, command);
                HttpWebResponse httpWebResponse = request.GetResponse() as HttpWebResponse;
				// The body is read before any check. A null body is turned into a WebException so
				// it takes the same error path as a network failure.
				responseData = readStream(httpWebResponse.GetResponseStream());
				if (httpWebResponse.StatusCode != HttpStatusCode.Accepted)
					request_result = false;
				if (responseData == null)
					throw new WebException("server.response.missing");
			} catch (WebException we) {
				// The diagnostic text joins localized labels with the cloud user name, the UTC
				// time and the WebException status such as Timeout or ProtocolError. It goes back
				// to the caller through response.
				response = callFuncName + " exception: " + we.Message + "\n" + MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" + MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString()
						+ "\n" + MainForm.texts.GetString("ExceptionWebStatus", MainForm.ci) + ": " + we.Status.ToString();
				// GetResponse throws a WebException with a Response for HTTP error codes. A 401 is
				// reported as INVALID_AUTHORIZATION so callers can tell rejected authorization
				// apart from other failures.
				if (we.Response != null && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.Unauthorized)
					error = Error.INVALID_AUTHORIZATION;
				else
					error = Error.COMMUNICATION_ERROR;
				return error;
			} catch (Exception e) {
				response = callFuncName + " exception: " + e.Message + "\n" + MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" + MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString();
				error = Error.EXCEPTION;
				return error;
			}
			i = 0;
			// Polls at most SERVER_MAX_REPEATS times, and checks the last poll's state too. With
			// the sleep capped at 5000 ms, waiting adds up to at most about 100 seconds plus
			// request time. Any state other than done, failed or pending ends the loop at once with
			// a communication error.
			while (i <= SERVER_MAX_REPEATS) {
				// responseData is replaced by each poll reply, so every state check reads the
				// latest task state.
				if (CloudData.jsonGetStringValue(responseData, "state") == "done")
                    break;
				if (CloudData.jsonGetStringValue(responseData, "state") == "failed") {
					done = true;
					break;
				} else if (CloudData.jsonGetStringValue(responseData, "state") != "pending") {
					error = Error.COMMUNICATION_ERROR;
					return error;
				}
				// When i equals SERVER_MAX_REPEATS (20), the state has already been checked, and
				// the loop exits here without sleeping or polling. This limits follow-up polls to
				// 20.
				if (i == SERVER_MAX_REPEATS)
					break;
				try {
					// A non-numeric ping-after throws and ends the call with a communication
					// error. A null string converts to 0, so the next poll follows at once. A
					// value of 12000 is cut to 5000 ms.
					int ping_after = Convert.ToInt32(CloudData.jsonGetStringValue(responseData, "ping-after"));
					if (ping_after > 5000)
						ping_after = 5000;
					Thread.Sleep(ping_after);
				} catch (Exception) {
					error = Error.COMMUNICATION_ERROR;
					return error;
				}
				// The poll goes to whatever URL the server put in atom:link, as a bodyless GET
				// built by getWebReq.
				s = CloudData.jsonGetStringValue(responseData, "atom:link");
				try {
					HttpWebRequest request2 = getWebReq(s, "GET", token, accept, "application/json", null);
					HttpWebResponse response2 = request2.GetResponse() as HttpWebResponse;
					// Headers.GetValues returns null when the header is absent. The presence of
					// Location in the latest poll reply decides whether the result is fetched
					// again after the loop.
					if (response2.Headers.GetValues("Location") == null)
						request_result = false;
					else
						request_result = true;
					responseData = readStream(response2.GetResponseStream());
				} catch (WebException we) {
					// Poll failures return a shorter message than the first request, without the
					// user name, time or web status.
					response = callFuncName + " exception: " + we.Message;
					error = Error.COMMUNICATION_ERROR;
					return error;
				} catch (Exception e) {
					response = callFuncName + " exception: " + e.Message;
					error = Error.EXCEPTION;
					return error;
				}
				i++;
			}
			// The task is still pending after all allowed polls. The call gives
			// COMMUNICATION_ERROR and adds the repeats-exceeded text only when response holds
			// nothing yet.
			if (CloudData.jsonGetStringValue(responseData, "state") == "pending") {
				error = Error.COMMUNICATION_ERROR;
				if (response == null)
					response = callFuncName + " exception: " + SERVER_MAX_REPEATS_EXCEEDED;
			} else {
				// The last poll carried a Location header, so the result is fetched once more from
				// that reply's atom:link. The state in this final reply can still turn the outcome
				// into failed.
				if (request_result) {
					s = CloudData.jsonGetStringValue(responseData, "atom:link");
					// responseData is cleared first, so a failed read is caught by the null check
					// below rather than reusing the poll reply.
					responseData = null;
                    try {
                        HttpWebResponse response2 = getWebReq(s, "GET", token, accept, "application/json", null).GetResponse() as HttpWebResponse;
                        responseData = readStream(response2.GetResponseStream());
                    } catch (WebException we) {
                        response = callFuncName + " exception: " + we.Message + "\n" + MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" + MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString()
                            + "\n" + MainForm.texts.GetString("ExceptionWebStatus", MainForm.ci) + ": " + we.Status.ToString();
                        error = Error.COMMUNICATION_ERROR;
                        return error;
                    } catch (Exception e) {
                        response = callFuncName + " exception: " + e.Message + "\n" + MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" + MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString();
						error = Error.EXCEPTION;
						return error;
					}
					if (responseData == null) {
						error = Error.COMMUNICATION_ERROR;
						return error;
					}
					if (CloudData.jsonGetStringValue(responseData, "state") == "failed")
						done = true;
				}
				// For a failed task, the server's message text becomes the error code through
				// serverError2Error. For WRONG_PIN and WRONG_PUK, response is the detail field,
				// which the callers parse with byte.Parse as the remaining tries. Any other
				// failure returns the function name, a colon and the message.
				if (done) {
					error = ServerProtocol.serverError2Error(CloudData.jsonGetStringValue(responseData, "message"));
					if (error == Error.WRONG_PUK || error == Error.WRONG_PIN) {
						response = CloudData.jsonGetStringValue(responseData, "detail");
					} else {
						response = callFuncName + ":" + CloudData.jsonGetStringValue(responseData, "message");
					}
				} else {
					// On success the caller gets the message field, or the whole JSON body when
					// there is no message. listCards, for example, parses this text as a table of
					// card objects.
					response = CloudData.jsonGetStringValue(responseData, "message");
					if (response == null)
						response = responseData;
				}
			}

			return error;
		}

		/// <summary>
		/// Fetches the user's cards and replaces CloudData.cloud_cards with the entries that parse
		/// and have not expired. serverErrorCode is set only when the request fails. A list that
		/// ends up empty after filtering still returns NONE. The raw response is logged then,
		/// unless expired cards account for the empty list.
		/// </summary>
		public static uint listCards(string servAddr, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->listCards ...");
			// The start tick in milliseconds is passed to the closing log calls of the operation.
			int start_tick = Environment.TickCount;
			bool ignoredFound = false;
            string response = null;

			// A POST with no body to the card task resource. The card list arrives through the
			// task protocol in serverCommand.
			uint error = serverCommand(servAddr + "/cards/tasks", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", null, "ListCards", ref response);
			// NO_CARDS is not treated as a failure: the cached list is cleared to null and NONE is
			// returned.
			if (error == Error.NO_CARDS) {
				MainForm.log.Log(false, "... SCS->listCards ok. no cards", start_tick);
                // cloud_cards is swapped while holding CloudData.cs, the same lock every other
                // method takes before reading or changing cached cards.
                lock (CloudData.cs) {
                    CloudData.cloud_cards = null;
                }
                return Error.NONE;
			}
			if (error != Error.NONE) {
				string logMsg = "... SCS->listCards error: " + error.ToString() + ((response != null) ? ("; " + response) : "");
				MainForm.log.Log(false, logMsg, start_tick);
				serverErrorCode = response;
				return error;
			}
			
			// A done task must carry a non-empty JSON array. A null table or an empty array is a
			// communication error, unlike the NO_CARDS outcome.
			string[] cardStrings = CloudData.jsonGetStringTable(response);
			if (cardStrings == null) {
				MainForm.log.Log(false, "... SCS->listCards error: " + Error.COMMUNICATION_ERROR.ToString() + "; cardStrings == null", start_tick);
				return Error.COMMUNICATION_ERROR;
			}
			if (cardStrings.Length == 0) {
				MainForm.log.Log(false, "... SCS->listCards error: " + Error.COMMUNICATION_ERROR.ToString() + "; cardStrings.Length == 0", start_tick);
				return Error.COMMUNICATION_ERROR;
			}

			List<SoftcardData> l = new List<SoftcardData>();
			for (int i = 0; i < cardStrings.Length; i++) {
				bool expired = false;
				SoftcardData cd = new SoftcardData();
				// A missing or malformed field throws inside this block. The card is then logged
				// and skipped instead of failing the whole list.
				try {
					cd.nr = CloudData.jsonGetStringValue(cardStrings[i], "cardno");
                    cd.valid = true;
                    cd.newCard = false;
					// byte.Parse throws for text outside 0 to 255, so an out-of-range value drops
					// the card through the catch below.
					cd.max_key_count = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "maxkeysno"));
					// validthru is stored as a short date string in the current culture, and it is
					// parsed back below for the expiry test.
					cd.validTo = DateTime.Parse(CloudData.jsonGetStringValue(cardStrings[i], "validthru")).ToShortDateString();
					// char.Parse needs exactly one character, so a profile value of any other
					// length drops the card.
					cd.profileType = char.Parse(CloudData.jsonGetStringValue(cardStrings[i], "profile"));
					cd.userName = CloudData.jsonGetStringValue(cardStrings[i], "label");
					// An empty label is stored as null, the same as a missing one.
					if (cd.userName != null && cd.userName.Length == 0)
						cd.userName = null;
					// When a PIN is required, the length limits and maximum counters are read. The
					// current counters are read only for an initialized card, which is also
					// flagged initialized and personalized. A card without a PIN needs no login
					// and is flagged personalized; its counters keep their defaults.
					if (bool.Parse(CloudData.jsonGetStringValue(cardStrings[i], "pinrequired"))) {
						cd.tokenFlags = SoftcardData.TOKEN_LOGIN_NEED;
						cd.max_pin_bytes = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "maxpinpuklen"));
                        cd.min_pin_bytes = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "minpinpuklen"));
						cd.max_puk_count = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "maxpukcounter"));
						cd.max_pin_count = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "maxpincounter"));
						if (bool.Parse(CloudData.jsonGetStringValue(cardStrings[i], "initialized"))) {
							cd.puk_count = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "pukcounter"));
							cd.pin_count = byte.Parse(CloudData.jsonGetStringValue(cardStrings[i], "pincounter"));
							cd.tokenFlags |= SoftcardData.TOKEN_INITIALIZED  | SoftcardData.TOKEN_PERSONALIZED;
						}
					} else {
						cd.tokenFlags = SoftcardData.TOKEN_LOGIN_NEED_NO | SoftcardData.TOKEN_PERSONALIZED;
					}
					// Key info is cleared here. Public keys are filled separately by listPubKeys.
					cd.infPubKeyID = null;
					cd.infPubKey = null;
				} catch {
					MainForm.log.Log(false, "cards data parse error: " + cardStrings[i]);
					continue;
				}
				string logMsg = "nr:" + cd.nr + " type:" + cd.profileType.ToString() + " valid:" + cd.validTo;
				// The comparison is by date only. A card valid through today is kept; one that
				// ended yesterday is dropped, and ignoredFound records that at least one card was
				// dropped for expiry.
				if (DateTime.Parse(cd.validTo) < DateTime.Today) {
					expired = true;
					logMsg += "(expired)";
				}
				if ((cd.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == 0)
					logMsg += " pinless";

				MainForm.log.Log(false, logMsg);
				if (expired)
					ignoredFound = true;
				else
					l.Add(cd);
			}
			lock (CloudData.cs) {
				CloudData.cloud_cards = l.ToArray();
			}
			MainForm.log.Log(false, "... SCS->listCards ok. cards: " + l.Count.ToString(), start_tick);
			// The raw response is logged only when no card survived and none was dropped for
			// expiry, that is when parsing rejected every entry.
			if (l.Count == 0 && !ignoredFound)
				MainForm.log.Log(false, "response: " + response, 0);
			return error;
		}

		/// <summary>
		/// Fetches the card's public keys as PEM blocks and replaces that card's cached key list.
		/// Blocks for which CloudData.getPubKeyLen gives zero or less are skipped. When the card is
		/// not in the cache, the keys are dropped but the call still returns NONE.
		/// </summary>
		public static uint listPubKeys(string servAddr, string cardno, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->listPubKeys(" + cardno + ") ...");
            int start_tick = Environment.TickCount;
            string response = null;

			// A bodyless POST to the card's key task resource. The accept list also allows
			// multipart, since only the PEM markers in the text are used.
			uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys/tasks", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "multipart/form-data, application/json; charset=UTF-8", "application/json", null, "ListPubKeys", ref response);
			if (error != Error.NONE) {
				string logMsg = "... SCS->listPubKeys(" + cardno + ") error: " + error.ToString() + ((response != null) ? ("; " + response) : "");
				MainForm.log.Log(false, logMsg, start_tick);
				serverErrorCode = response;
				return error;
			}

			// getPems searches the raw text, so the response may be multipart or JSON. Null means
			// no complete key was found, which leaves the card with an empty key list.
			string[] keys_pems = getPems("-----BEGIN PUBLIC KEY-----", "-----END PUBLIC KEY-----", response);
            int i = 0;
            lock (CloudData.cs) {
                SoftcardData cd = CloudData.getSoftcardByNr(cardno);
                if (cd != null) {
                    // Both lists are reset before adding, so keys gone from the server also
                    // disappear from the cache.
                    cd.public_keys = null;
                    cd.public_keys_id = null;
                    if (keys_pems != null) {
                        foreach (string pem in keys_pems) {
                            int keyLen = CloudData.getPubKeyLen(pem);
                            if (keyLen <= 0)
                                continue;
                            MainForm.log.Log(false, "RSA" + keyLen.ToString());
                            cd.addPublicKey(pem, CloudData.getPemFingerprint(pem));
                            // i counts only the keys actually added and is used for the closing
                            // log.
                            i++;
                        }
                    }
                }
            }
			MainForm.log.Log(false, "... SCS->listPubKeys(" + cardno + ") ok. keys: " + i.ToString(), start_tick);
			return error;
		}

        /// <summary>
        /// Finds a certificate's status by a literal search for the fingerprint field directly
        /// followed by the status field, with no spaces between them. The template with an empty
        /// fingerprint is 28 characters; adding 40 for a SHA-1 hex thumbprint puts i on the first
        /// character of the status value. The value runs up to the next quote and is returned in
        /// lower case. Returns empty when the pair is not found or a Substring call throws.
        /// </summary>
        private static string getCertStatusText(string certFingerprint, string response) {
            string statusText = "";
            try {
                int i = response.IndexOf(",\"fingerprint\":\"" + certFingerprint + "\",\"status\":\"");
                if (i == -1)
                    return "";
                i += ",\"fingerprint\":\"\",\"status\":\"".Length + 40;
                int j = response.IndexOf('"', i);
                statusText = response.Substring(i, j - i).ToLower();
            } catch {
            }
            return statusText;
        }

        /// <summary>
        /// Maps status text to a CertificateData constant. Only "valid" must match exactly; the
        /// others match by prefix, so "removed" gives pending deletion. Null, empty or any other
        /// text gives STATUS_UNKNOWN.
        /// </summary>
        private static int getCertStatus(string statusText) {
            int status = CertificateData.STATUS_UNKNOWN;
            if (statusText == null) return status;
            if (statusText == "valid") {
                status = CertificateData.STATUS_VALID;
            } else if (statusText.StartsWith("expired")) {
                status = CertificateData.STATUS_EXPIRED;
            } else if (statusText.StartsWith("revoked")) {
                status = CertificateData.STATUS_REVOKED;
            } else if (statusText.StartsWith("remove")) {
                status = CertificateData.STATUS_PENDING_DELETION;
            } else if (statusText.StartsWith("suspended")) {
                status = CertificateData.STATUS_SUSPENDED;
            }
            return status;
        }

        /// <summary>
        /// Fetches a card's certificates and replaces its cached certificate list. The response
        /// holds PEM certificates plus a JSON part with a status per thumbprint. An unknown status
        /// falls back to the certificate's NotAfter date. For PROFILE_QCD cards, expired, revoked
        /// and pending-deletion certificates are left out. For every other profile only pending
        /// deletion is left out.
        /// </summary>
        public static uint listCertificates(string servAddr, string cardno, char profileType, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->listCertificates(" + cardno + ") ...");
            int start_tick = Environment.TickCount;
            string response = null;

			uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/tasks", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "multipart/form-data, application/json; charset=UTF-8", "application/json", null, "ListCerts", ref response);
			if (error != Error.NONE) {
				string logMsg = "... SCS->listCertificates(" + cardno + ") error: " + error.ToString() + ((response != null) ? ("; " + response) : "");
				MainForm.log.Log(false, logMsg, start_tick);
				serverErrorCode = response;
				return error;
			}
            string[] cert_pems = getPems("-----BEGIN CERTIFICATE-----", "-----END CERTIFICATE-----", response);
            string responseCerts = "";
            try {
                // The status JSON is taken from the first '[' after the application/json part
                // header. If either marker is missing, IndexOf gives -1, Substring throws and
                // responseCerts stays empty. Every status is then unknown and falls back to the
                // certificate dates.
                responseCerts = response.Substring(response.IndexOf("Content-Type: application/json"));
                responseCerts = responseCerts.Substring(responseCerts.IndexOf('['));
            } catch {
            }


            int certsAdded = 0;
            lock (CloudData.cs) {
                SoftcardData cd = CloudData.getSoftcardByNr(cardno);
                if (cd != null) {
                    cd.certificates = null;
                    cd.certificatesStatus = null;
                    cd.certificates_id = null;
                    if (cert_pems != null) {
                        foreach (string pem in cert_pems) {
                            // PEM blocks that do not decode to a certificate give null and are
                            // skipped without a log line.
                            X509Certificate2 cert = CloudData.x509CertificatePem2Obj(pem);
                            if (cert != null) {
                                // Thumbprint is uppercase hex, and it is lowered before the
                                // case-sensitive search in the status JSON.
                                string certStatusText = getCertStatusText(cert.Thumbprint.ToLower(), responseCerts);
                                int certStatus = getCertStatus(certStatusText);
                                if (certStatus == CertificateData.STATUS_UNKNOWN) {
                                    MainForm.log.Log(false, "unknown certificate status " + cert.Thumbprint.ToLower() + "\n" + responseCerts);
                                    // NotAfter is local time, so it is converted to UTC before
                                    // comparing with UtcNow. An unknown certificate past that date
                                    // counts as expired; otherwise it counts as valid.
                                    if (cert.NotAfter.ToUniversalTime() < DateTime.UtcNow) {
                                        certStatus = CertificateData.STATUS_EXPIRED;
                                    } else {
                                        certStatus = CertificateData.STATUS_VALID;
                                    }
                                }
                                // For PROFILE_QCD only valid, suspended and date-derived statuses
                                // reach the cache.
                                if (profileType == SoftcardData.PROFILE_QCD) {
                                    if (certStatus == CertificateData.STATUS_EXPIRED || certStatus == CertificateData.STATUS_REVOKED || certStatus == CertificateData.STATUS_PENDING_DELETION)
                                        continue;
                                } else if (certStatus == CertificateData.STATUS_PENDING_DELETION) {
                                    continue;
                                }

                                string logMsg = "sn:" + CloudData.getCertSerialNo(cert, false) + " issuer:\"" + CloudData.getCertIssuer(cert) + "\" type:" + LogClass.certType2txt(CloudData.getCertType(cert)) + " status:" + certStatusText;
                                MainForm.log.Log(false, logMsg);
                                // The cached fingerprint comes from getPemFingerprint of the PEM
                                // text, not from the lowercase thumbprint used for the status
                                // search.
                                cd.addCert(pem, CloudData.getPemFingerprint(pem), certStatus);
                                certsAdded++;
                            }
                        }
                    }
                }
            }
			MainForm.log.Log(false, "... SCS->listCertificates(" + cardno + ") ok. certs: " + certsAdded.ToString(), start_tick);
			return error;
		}

		/// <summary>
		/// Asks the server to sign one digest with the key identified by the public key sent along.
		/// The body is multipart/form-data: a JSON part with optional pin, RSA key algorithm,
		/// digest type and a one-element digests array, then the public key as an octet-stream
		/// part. On success the signature is read from the response under the digest string as JSON
		/// key. PIN outcomes update the cached pin counter.
		/// </summary>
		public static uint signKey(string servAddr, string cardno, string pin, string hashType, string hash, string pubKey, ref string signature, ref string serverErrorCode) {
			int keyLen = CloudData.getPubKeyLen(pubKey);
			string logMsg = "SCS->signKey(" + cardno + "," + hashType;
			if (keyLen > 0)
				logMsg += ",RSA" + keyLen.ToString();
			logMsg += ") ...";
			MainForm.log.Log(true, logMsg);
            int start_tick = Environment.TickCount;
			// The boundary joins three non-negative random ints, each padded to at least eight
			// digits, such as 00001234, giving 24 to 30 digits. It marks every part border in the
			// body and is repeated in the Content-Type header below.
			string boundary = new Random().Next().ToString("D8") + new Random().Next().ToString("D8") + new Random().Next().ToString("D8");
			string command = "--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"req\"; filename=\"blob\"" +
								"\r\nContent-Type: application/json" +
								"\r\n" +
								"\r\n{";
			// The pin member is left out when pin is null. The comma after it is followed by
			// keyalg, so the JSON stays valid either way.
			if (pin != null)
				command += "\"pin\":\"" + jsonEscape(pin) + "\",";
			command += "\"keyalg\":\"RSA\",\"digesttype\":\"" + jsonEscape(hashType) + "\",\"digests\":[\"" + jsonEscape(hash) + "\"]}" +
								"\r\n--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"publickey\"; filename=\"blob\"" +
								"\r\nContent-Type: application/octet-stream" +
								"\r\n" +
								"\r\n" + pubKey +
								"\r\n--" + boundary + "--" +
								"\r\n";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys/signature", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "multipart/form-data; boundary=" + boundary, command, "SignWithKey", ref response);
			// PIN_LOCKED, WRONG_PIN and NONE are the outcomes that say something about the PIN, so
			// only they touch the cached card. Any other error just passes the response text back
			// in serverErrorCode.
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
                                // The response JSON is keyed by the submitted digest string. A
                                // missing key returns COMMUNICATION_ERROR from inside the lock,
                                // skips the closing log and leaves signature unchanged.
                                string signatureBase64 = CloudData.jsonGetStringValue(response, hash);
								if (signatureBase64 == null) {
									MainForm.log.Log(false, "... SCS->signKey(" + cardno + ") error: signature not found", start_tick);
									return Error.COMMUNICATION_ERROR;
								}
                                signature = signatureBase64;
								// Success resets the retry counter to its maximum.
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									// For WRONG_PIN, response holds the server's detail text. A
									// number such as 2 becomes the remaining tries. Anything else
									// lowers the cached counter by one, never below zero.
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			logMsg = "... SCS->signKey(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Follows the same flow as signKey, but the key is named by a PEM certificate part called
		/// certificate, and the request goes to the certificates signature resource. The
		/// certificate is decoded only to log its serial number.
		/// </summary>
		public static uint signCert(string servAddr, string cardno, string pin, string hashType, string hash, string certificate, ref string signature, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->signCert(" + cardno + "," + hashType + "," + CloudData.getCertSerialNo(CloudData.x509CertificatePem2Obj(certificate), false) + ") ...");
            int start_tick = Environment.TickCount;
			// The boundary is built the same way as in signKey and must match the one in the
			// Content-Type header passed to serverCommand.
			string boundary = new Random().Next().ToString("D8") + new Random().Next().ToString("D8") + new Random().Next().ToString("D8");
			string command = "--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"req\"; filename=\"blob\"" +
								"\r\nContent-Type: application/json" +
								"\r\n" +
								"\r\n{";
			if (pin != null)
				command += "\"pin\":\"" + jsonEscape(pin) + "\",";
			command += "\"keyalg\":\"RSA\",\"digesttype\":\"" + jsonEscape(hashType) + "\",\"digests\":[\"" + jsonEscape(hash) + "\"]}" +
								"\r\n--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"certificate\"; filename=\"blob\"" +
								"\r\nContent-Type: application/octet-stream" +
								"\r\n" +
								"\r\n" + certificate +
								"\r\n--" + boundary + "--" +
								"\r\n";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/signature", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "multipart/form-data; boundary=" + boundary, command, "SignWithCert", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
                                string signatureBase64 = CloudData.jsonGetStringValue(response, hash);
								if (signatureBase64 == null) {
									MainForm.log.Log(false, "... SCS->signCert(" + cardno + ") error: signature not found", start_tick);
									return Error.COMMUNICATION_ERROR;
								}
                                signature = signatureBase64;
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->signCert(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Signs several digests in one request with the key of the given certificate. The digests
		/// are listed in the JSON array in input order. On success every digest must have a
		/// signature under its own key in the response. Otherwise signatures is set to null and
		/// COMMUNICATION_ERROR is returned, so a partial result is never handed back.
		/// </summary>
		public static uint signMulti(string servAddr, string cardno, string pin, string hashType, string[] hashes, string certificate, ref string[] signatures, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->signMulti(" + cardno + "," + hashType + "," + hashes.Length + "," + CloudData.getCertSerialNo(CloudData.x509CertificatePem2Obj(certificate), false) + ") ...");
            int start_tick = Environment.TickCount;

			string boundary = new Random().Next().ToString("D8") + new Random().Next().ToString("D8") + new Random().Next().ToString("D8");
			string command = "--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"req\"; filename=\"blob\"" +
								"\r\nContent-Type: application/json" +
								"\r\n" +
								"\r\n{";
			if (pin != null)
				command += "\"pin\":\"" + jsonEscape(pin) + "\",";
			command += "\"keyalg\":\"RSA\",\"digesttype\":\"" + jsonEscape(hashType) + "\",\"digests\":[";
			foreach (string hash in hashes)
				command += "\"" + jsonEscape(hash) + "\",";
			// TrimEnd drops the comma after the last digest: ["a","b", becomes ["a","b". With no
			// digests the text ends in '[', nothing is trimmed, and the array becomes [].
			command = command.TrimEnd(',');
			command += "]}" +
								"\r\n--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"certificate\"; filename=\"blob\"" +
								"\r\nContent-Type: application/octet-stream" +
								"\r\n" +
								"\r\n" + certificate +
								"\r\n--" + boundary + "--" +
								"\r\n";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/signature", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "multipart/form-data; boundary=" + boundary, command, "SignMulti", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
                                // signatures[i] belongs to hashes[i]. With an empty hashes array
                                // the result is an empty array and the counter is still reset.
                                signatures = new string[hashes.Length];
                                for (int i = 0; i < hashes.Length; i++) {
                                    signatures[i] = CloudData.jsonGetStringValue(response, hashes[i]);
                                    if (signatures[i] == null) {
                                        signatures = null;
                                        MainForm.log.Log(false, "... SCS->signMulti(" + cardno + ") error: signature not found", start_tick);
                                        return Error.COMMUNICATION_ERROR;
                                    }
                                }
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->signMulti(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Asks the server to decrypt a cryptogram with the private key matching pubKey. pubKey
		/// goes in a publickey part after a JSON part carrying optional pin, cipher algorithm and
		/// cryptogram. On success the whole response from serverCommand, that is the message field
		/// or the raw body, is returned as message. A null or empty response counts as a
		/// communication error.
		/// </summary>
		public static uint decrypt(string servAddr, string cardno, string pin, string cipheralgorithm, string cryptogram, string pubKey, ref string message, ref string serverErrorCode) {
			int keyLen = CloudData.getPubKeyLen(pubKey);
			string logMsg = "SCS->decrypt(" + cardno + "," + cipheralgorithm;
			if (keyLen > 0)
				logMsg += ",RSA" + keyLen.ToString();
			logMsg += ") ...";
			MainForm.log.Log(true, logMsg);
            int start_tick = Environment.TickCount;
			string boundary = new Random().Next().ToString("D8") + new Random().Next().ToString("D8") + new Random().Next().ToString("D8");
			string command = "--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"req\"; filename=\"blob\"" +
								"\r\nContent-Type: application/json" +
								"\r\n" +
								"\r\n{";
			if (pin != null)
				command += "\"pin\":\"" + jsonEscape(pin) + "\",";
			command += "\"cipheralgorithm\":\"" + jsonEscape(cipheralgorithm) + "\",\"cryptogram\":\"" + jsonEscape(cryptogram) + "\"}" +
								"\r\n--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"publickey\"; filename=\"blob\"" +
								"\r\nContent-Type: application/octet-stream" +
								"\r\n" +
								"\r\n" + pubKey +
								"\r\n--" + boundary + "--" +
								"\r\n";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys/decrypt", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "multipart/form-data; boundary=" + boundary, command, "Decrypt", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
                                // Both checks return from inside the lock, skip the closing log
                                // and leave message unchanged.
                                if (response == null) {
                                    MainForm.log.Log(false, "... SCS->decrypt(" + cardno + ") error: response not found", start_tick);
                                    return Error.COMMUNICATION_ERROR;
                                }
                                if (response == "") {
                                    MainForm.log.Log(false, "... SCS->decrypt(" + cardno + ") error: response not found", start_tick);
                                    return Error.COMMUNICATION_ERROR;
                                }
                                message = response;
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			logMsg = "... SCS->decrypt(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Uploads a PEM certificate as a single multipart part named certificate. If the PEM
		/// decodes, the part's file name is the certificate hash plus .crt; otherwise it stays
		/// blob, and serial and fingerprint stay empty. On success the certificate is cached as
		/// valid and registered through CloudData.cspRegisterCertificate, both under the lock.
		/// Registration happens even when the card is not in the cache.
		/// </summary>
		public static uint addCertificate(string servAddr, string cardno, string certificate, ref string serverError) {
			string boundary = new Random().Next().ToString("D8") + new Random().Next().ToString("D8") + new Random().Next().ToString("D8");
			string filename = "blob";
			string informname = "certificate";
			string certSerial = "";
			string fingerprint = "";
			try {
				X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certificate);
				// GetCertHashString is the SHA-1 hash as uppercase hex, so the file name is 40 hex
				// digits plus .crt.
				filename = cert.GetCertHashString() + ".crt";
				certSerial = CloudData.getCertSerialNo(cert, false);
				fingerprint = cert.Thumbprint.ToLower();
			} catch {
			}
			MainForm.log.Log(true, "SCS->addCertificate(" + cardno + "," + certSerial + ") ...");
            int start_tick = Environment.TickCount;
            string command = "--" + boundary +
								"\r\nContent-Disposition: form-data; name=\"" + informname + "\"; filename=\"" + filename + "\"" +
								"\r\nContent-Type: application/octet-stream" +
								"\r\n" +
								"\r\n" + certificate +
								"\r\n--" + boundary + "--" +
								"\r\n";
			string response = null;

			// This call sends no PIN, so any error, PIN related or not, is just returned with the
			// response text.
			uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "multipart/form-data; boundary=" + boundary, command, "AddCert", ref response);
			if (error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						cd.addCert(certificate, fingerprint, CertificateData.STATUS_VALID);
                    }
                    CloudData.cspRegisterCertificate(certificate);
				}
			} else {
				serverError = response;
			}

			string logMsg = "... SCS->addCertificate(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverError != null)
					logMsg += ";" + serverError;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Deleting a certificate deletes the key pair that belongs to it. The public key is looked
		/// up from the cached card under the CloudData.cs lock.
		/// </summary>
		public static uint deleteCertificate(string servAddr, string cardno, string pin, string certificate, ref string serverError) {
            string pubKey = null;
            lock (CloudData.cs) {
                SoftcardData cd = CloudData.getSoftcardByNr(cardno);
                if ( cd != null ) {
                    // If the card is not cached or no public key matches the certificate, pubKey
                    // stays null and is passed on as is.
                    pubKey = cd.getPubKeyByCert(certificate);
                }
            }
            // The lock is released before the network call, so other threads can use the cache
            // while the server works.
            return deleteKeyPair(servAddr, cardno, pin, pubKey, ref serverError);
        }

        /// <summary>
        /// Requests a new key pair on the card and returns its public key as PEM. Only RSA is
        /// accepted; any other keyType returns EXCEPTION before logging or sending anything.
        /// keyParam is inserted unquoted as the JSON keysize number, so "2048" gives
        /// "keyalg":"RSA","keyparams":[{"keysize":2048}].
        /// </summary>
        public static uint generateKeyPair(string servAddr, string cardno, string pin, string keyType, string keyParam, ref string pubKey, ref string serverErrorCode) {
			string command = "{";
			if (pin != null)
				command += "\"pin\":\"" + jsonEscape(pin) + "\",";
			command += "\"keyalg\":\"" + keyType + "\",\"keyparams\":[{";
			if (keyType == "RSA") {
                command += "\"keysize\":" + keyParam + "}]";
			} else {
				return Error.EXCEPTION;
			}
			command += "}";
			
			MainForm.log.Log(true, "SCS->generateKeyPair(" + cardno + "," + keyType + "," + keyParam + ") ...");
            int start_tick = Environment.TickCount;
            string response = null;

			// Unlike the multipart calls, the JSON body is sent as-is with an application/json
			// content type.
			uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "multipart/form-data, application/json; charset=UTF-8", "application/json", command, "GenKeyPair", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								// The response must hold exactly one PEM public key. None or
								// several is a communication error, and nothing is cached.
								string[] keys_pems = getPems("-----BEGIN PUBLIC KEY-----", "-----END PUBLIC KEY-----", response);
                                if (keys_pems == null) {
                                    MainForm.log.Log(false, "... SCS->generateKeyPair(" + cardno + ") error: response not found", start_tick);
                                    return Error.COMMUNICATION_ERROR;
                                }
                                if (keys_pems.Length != 1) {
                                    MainForm.log.Log(false, "... SCS->generateKeyPair(" + cardno + ") error: response not found", start_tick);
                                    return Error.COMMUNICATION_ERROR;
                                }
                                // The new key is returned to the caller and added to the card's
                                // cached keys, and the PIN counter is reset.
                                pubKey = keys_pems[0];
								cd.addPublicKey(keys_pems[0], CloudData.getPemFingerprint(keys_pems[0]));
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->generateKeyPair(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Deletes the key pair named by the fingerprint of pubKey. The PIN travels as an escaped
		/// query parameter because this DELETE carries no body. A key length of zero returns
		/// EXCEPTION after the start log and before any request. On success the key leaves the
		/// cache; a cached certificate holding that key is also removed and unregistered.
		/// </summary>
		public static uint deleteKeyPair(string servAddr, string cardno, string pin, string pubKey, ref string serverErrorCode) {
			int keyLen = CloudData.getPubKeyLen(pubKey);
			string logMsg = "SCS->deleteKeyPair(" + cardno;
			logMsg += ",RSA" + keyLen.ToString() + ") ...";
			MainForm.log.Log(true, logMsg);
			
			if (keyLen == 0)
				return Error.EXCEPTION;
			
			int start_tick = Environment.TickCount;
			string response = null;
			// The fingerprint from getPemFingerprint goes into the query string unescaped.
			string uri = servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys?fingerprint=" + CloudData.getPemFingerprint(pubKey);
			if (pin != null)
				uri += "&pin=" + Uri.EscapeDataString(pin);
			uint error = serverCommand(uri, "DELETE", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", null, "DelKeyPair", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								cd.removePubKey(pubKey);
								cd.pin_count = cd.max_pin_count;
                                // When no cached certificate uses the key, break leaves the
                                // switch; the key removal and counter reset above still apply.
                                string cert = cd.getCertWithPubKey(pubKey);
                                if (cert == null)
                                    break;
                                cd.removeCert(cert);
                                // Unregistering keeps the certificate store in step with the
                                // cache, matching the registration done in addCertificate.
                                CloudData.cspUnregisterCertificate(cert);
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			logMsg = "... SCS->deleteKeyPair(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Sets the initial PIN and PUK with a PUT on the card resource. Only success changes the
		/// cache: the card is flagged personalized and initialized, and both counters are set to
		/// their maxima. Any other outcome, including PIN or PUK errors, only returns the response
		/// text.
		/// </summary>
		public static uint initCard(string servAddr, string cardno, string puk, string pin, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->initCard(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            // Both values are always sent. A null pin or puk is escaped to null, which
            // concatenates as an empty string between the quotes.
            string command = "{\"pin\":\"" + jsonEscape(pin) + "\",\"puk\":\"" + jsonEscape(puk) + "\"}";
            string response = null;

			uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno, "PUT", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "InitCard", ref response);
			if (error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						cd.tokenFlags |= SoftcardData.TOKEN_PERSONALIZED | SoftcardData.TOKEN_INITIALIZED;
						cd.pin_count = cd.max_pin_count;
						cd.puk_count = cd.max_puk_count;
					}
				}
			} else {
				serverErrorCode = response;
			}
			
			string logMsg = "... SCS->initCard(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Replaces the PIN by sending the old and new values in a PUT to the card's pin resource.
		/// The cached pin counter follows the same rules as in the signing calls, with success
		/// restoring the maximum.
		/// </summary>
		public static uint changePin(string servAddr, string cardno, string oldPin, string newPin, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->changePin(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            string command = "{\"pin\":\"" + jsonEscape(oldPin) + "\",\"newpin\":\"" + jsonEscape(newPin) + "\"}";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/pin", "PUT", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "ChangePin", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->changePin(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Works like changePin, but for the PUK: it uses the puk resource, and PUK_LOCKED,
		/// WRONG_PUK and NONE drive the cached puk_count.
		/// </summary>
		public static uint changePuk(string servAddr, string cardno, string oldPuk, string newPuk, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->changePuk(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            string command = "{\"puk\":\"" + jsonEscape(oldPuk) + "\",\"newpuk\":\"" + jsonEscape(newPuk) + "\"}";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/puk", "PUT", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "ChangePuk", ref response);
			if (error == Error.PUK_LOCKED || error == Error.WRONG_PUK || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								cd.puk_count = cd.max_puk_count;
							} break;
							case Error.PUK_LOCKED: {
								cd.puk_count = 0;
							} break;
							case Error.WRONG_PUK: {
								try {
									// For WRONG_PUK, serverCommand returns the detail text, parsed
									// here as remaining PUK tries. On a parse failure the counter
									// is lowered by one, never below zero.
									cd.puk_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.puk_count > 0)
										cd.puk_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->changePuk(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

		/// <summary>
		/// Sets a new PIN authorized by the PUK. It uses the same pin resource as changePin, but
		/// the body holds newpin and puk instead of pin. Outcomes are judged on the PUK: success
		/// restores both counters to their maxima, while a locked or wrong PUK changes only
		/// puk_count.
		/// </summary>
		public static uint resetPin(string servAddr, string cardno, string puk, string newPin, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->resetPin(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            string command = "{\"newpin\":\"" + jsonEscape(newPin) + "\",\"puk\":\"" + jsonEscape(puk) + "\"}";
            string response = null;

            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/pin", "PUT", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "ResetPin", ref response);
			if (error == Error.PUK_LOCKED || error == Error.WRONG_PUK || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								cd.puk_count = cd.max_puk_count;
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PUK_LOCKED: {
								cd.puk_count = 0;
							} break;
							case Error.WRONG_PUK: {
								try {
									cd.puk_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.puk_count > 0)
										cd.puk_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->resetPin(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}

        /// <summary>
        /// Links a card to an identity by sending a code and an optional label in a PUT under the
        /// identities segment. Nothing in the cache changes; only the error code comes back, plus
        /// the response text on failure. Log lines use the name personalizeCard.
        /// </summary>
        public static uint personalizeCard2(string servAddr, string cardno, string cardCode, string cardLabel, ref string serverErrorCode ) {
            MainForm.log.Log(true, "SCS->personalizeCard(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            string command = "{\"code\":\"" + jsonEscape(cardCode) + "\"";
            // The label member is added only when cardLabel is not null, so the server receives
            // just the code otherwise.
            if (cardLabel != null) {
                command += ",\"label\":\"" + jsonEscape(cardLabel) + "\"";
            }
            command += "}";
            string response = null;
            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX_PERSONALIZE + cardno, "PUT", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "PersonalizeCard2", ref response);
            if (error != Error.NONE) {
                serverErrorCode = response;
            }
            string logMsg = "... SCS->personalizeCard(" + cardno;
            if (error == Error.NONE) {
                logMsg += ") ok";
            } else {
                logMsg += ") error: " + error.ToString();
                if (serverErrorCode != null)
                    logMsg += ";" + serverErrorCode;
            }
            MainForm.log.Log(false, logMsg, start_tick);
            return error;
        }
		
		/// <summary>
		/// Checks a PIN with a POST to the card's verifyPin resource. The result only updates the
		/// cached pin counter: NONE restores the maximum, PIN_LOCKED sets zero, and WRONG_PIN takes
		/// the server's count or lowers it by one.
		/// </summary>
		public static uint verifyPin(string servAddr, string cardno, string pin, ref string serverErrorCode) {
			MainForm.log.Log(true, "SCS->verifyPin(" + cardno + ") ...");
            int start_tick = Environment.TickCount;

            string command = "{\"pin\":\"" + jsonEscape(pin) + "\"}";
            string response = null;
            
            uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/verifyPin", "POST", CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, "application/json; charset=UTF-8", "application/json", command, "VerifyPin", ref response);
			if (error == Error.PIN_LOCKED || error == Error.WRONG_PIN || error == Error.NONE) {
				lock (CloudData.cs) {
					SoftcardData cd = CloudData.getSoftcardByNr(cardno);
					if (cd != null) {
						switch (error) {
							case Error.NONE: {
								cd.pin_count = cd.max_pin_count;
							} break;
							case Error.PIN_LOCKED: {
								cd.pin_count = 0;
							} break;
							case Error.WRONG_PIN: {
								try {
									cd.pin_count = byte.Parse(response);
								} catch (Exception) {
									if (cd.pin_count > 0)
										cd.pin_count--;
								}
							} break;
						}
					}
				}
			} else {
				serverErrorCode = response;
			}
			string logMsg = "... SCS->verifyPin(" + cardno;
			if (error == Error.NONE) {
				logMsg += ") ok";
			} else {
				logMsg += ") error: " + error.ToString();
				if (serverErrorCode != null)
					logMsg += ";" + serverErrorCode;
			}
			MainForm.log.Log(false, logMsg, start_tick);
			return error;
		}
	}
}
