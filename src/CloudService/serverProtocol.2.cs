/*
 * Signs in to an identity provider for OAuth bearer tokens and keeps them fresh, then runs
 * operations on cloud-held soft cards over HTTP: listing cards, keys and certificates, signing,
 * decryption, key and certificate management, PIN/PUK handling and personalization. Each card
 * operation builds a JSON or multipart body and hands it to serverCommand. serverCommand sends it
 * and retries once after a token refresh on HTTP 401. It then polls the task link the server
 * returns until the state is done or failed, and maps the server message to a SERVER_* code. The
 * public operations then update the cached SoftcardData found in CloudData.cloud_cards while
 * holding the CloudData.cs lock, so listCards has to fill that cache before per-card results can
 * be stored. The token and refresh token live in CloudData fields, passed by reference so that a
 * refresh rewrites them for every later call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Threading;

namespace cloudService {
  /// <summary>
  /// All members are static. Shared state lives in CloudData, MainForm and the cached SoftcardData
  /// objects, and every cache write in this class happens while holding the CloudData.cs lock.
  /// </summary>
  class serverProtocol {
    /// <summary>
    /// Wraps MainForm.idpTimerRestart. serverRefreshToken calls it directly on the current thread
    /// once a new expires_in value has been parsed.
    /// </summary>
    public delegate void IDPTimerRestartDelegate();
    /// <summary>
    /// Wraps MainForm.logoutTicketTimeOut. serverCommand passes it to
    /// MainForm.mainFormDialog.Invoke so that it runs on the form's UI thread.
    /// </summary>
    public delegate void logoutTicketTimeOutDelegate();


    /// <summary>
    /// Result codes returned by every public method. serverError2Error produces SERVER_OK,
    /// SERVER_ERROR and SERVER_INTERNAL_ERROR and codes 4 to 11 and 13. The other codes are set
    /// directly by the login, refresh and command code.
    /// </summary>
    public const uint SERVER_OK = 0;
    public const uint SERVER_ERROR = 1;          // ogólny błąd przetwarzania
    public const uint SERVER_INTERNAL_ERROR = 2;          // błąd po stronie serwera
    /// <summary>
    /// Returned only by serverLoginCas5, when the identity provider answers HTTP 401.
    /// </summary>
    public const uint SERVER_INVALID_USER_PASSWORD = 3;          // nieprawidłowe id

    public const uint SERVER_INVALID_PIN = 4;          // nieprawidłowy pin
    public const uint SERVER_INVALID_PUK = 5;          // nieprawidłowy puk
    public const uint SERVER_PIN_LOCKED = 6;          // zablokowany pin
    public const uint SERVER_PUK_LOCKED = 7;          // zablokwany puk

    public const uint SERVER_DEVICE_MEMORY = 8;          // zbyt mała dostępna pamięć
    public const uint SERVER_NO_OBJECTS = 9;          // brak karty

    public const uint SERVER_CARD_EXPIRED = 10;          // wygasła karta
    public const uint SERVER_PASSIVE_MODE = 11;          // karta w trybie pasywnym

    public const uint SERVER_ID_PROVIDER_ERROR = 12;          // błąd dostawcy id
    public const uint SERVER_CODE_NOT_FOUND = 13;          // nie znaleziono kodu personalizacji

    /// <summary>
    /// Returned by serverCommand when a 401 could not be cleared by one token refresh. At that
    /// point the UI logout handler has already been run.
    /// </summary>
    public const uint SERVER_TICKET_TIME_OUT = 14;
    /// <summary>
    /// Transport-level failure (any WebException status other than Success) during login or token
    /// refresh. SERVER_ID_PROVIDER_ERROR covers the remaining login and refresh failures.
    /// </summary>
    public const uint SERVER_ID_PROVIDER_CONNECT_ERROR = 15;


    /// <summary>
    /// Maps the "message" text of a failed task to a result code. Example: "PIN.Locked" lower-cases
    /// to "pin.locked" and yields SERVER_PIN_LOCKED; null yields SERVER_ERROR.
    /// </summary>
    private static uint serverError2Error(string serverMessage) {
      if (serverMessage == null) return SERVER_ERROR;

      // Only this sentence is compared case-sensitively; the codes below are all lower-cased
      // before comparison.
      if (serverMessage == "Your request has been processed.") return SERVER_OK;

      // Each code must match the whole text after lower-casing, so "Incorrect.PUK" matches but
      // text with extra words around the code does not.
      if (serverMessage.ToLower() == "incorrect.puk") return SERVER_INVALID_PUK;
      if (serverMessage.ToLower() == "incorrect.pin") return SERVER_INVALID_PIN;
      if (serverMessage.ToLower() == "pin.locked") return SERVER_PIN_LOCKED;
      if (serverMessage.ToLower() == "puk.locked") return SERVER_PUK_LOCKED;
      if (serverMessage.ToLower() == "device.memory.full") return SERVER_DEVICE_MEMORY;
      if (serverMessage.ToLower() == "card.not.found") return SERVER_NO_OBJECTS;
      if (serverMessage.ToLower() == "card.expired") return SERVER_CARD_EXPIRED;
      if (serverMessage.ToLower() == "passive.mode") return SERVER_PASSIVE_MODE;
      if (serverMessage.ToLower() == "code.not.found") return SERVER_CODE_NOT_FOUND;

      // Any other non-null text lands here, so a server code not listed above surfaces as
      // SERVER_INTERNAL_ERROR rather than SERVER_ERROR.
      return SERVER_INTERNAL_ERROR;
    }

    /// <summary>
    /// Card URLs are servAddr + this prefix + card number + sub-path; for example listPubKeys posts
    /// to servAddr + "/cards/" + cardno + "/keys/tasks".
    /// </summary>
    private static string URL_CARD_SERVICE_PREFIX_SUFFIX = "/cards/";
    /// <summary>
    /// Used only by the two personalization calls, which PUT to servAddr + "/identities/" + cardno.
    /// </summary>
    private static string URL_CARD_SERVICE_PREFIX_SUFFIX_PERSONALIZE = "/identities/";
    private static string URL_IDP_ACCESS_TOKEN = "/oauth2.0/accessToken";
    /// <summary>
    /// The password-grant body is P1 + clientID + P2 + userName + P3 + password, each value passed
    /// through encodeFormValue, giving
    /// grant_type=password&amp;client_id=…&amp;username=…&amp;password=….
    /// </summary>
    private static string URL_IDP_ACCESS_TOKEN_BODY_P1 = "grant_type=password&client_id=";
    private static string URL_IDP_ACCESS_TOKEN_BODY_P2 = "&username=";
    private static string URL_IDP_ACCESS_TOKEN_BODY_P3 = "&password=";
    /// <summary>
    /// The refresh body follows the same pattern:
    /// grant_type=refresh_token&amp;client_id=…&amp;client_secret=…&amp;refresh_token=…, with each
    /// value form-encoded.
    /// </summary>
    private static string URL_IDP_REFRESH_TOKEN_BODY_P1 = "grant_type=refresh_token&client_id=";
    private static string URL_IDP_REFRESH_TOKEN_BODY_P2 = "&client_secret=";
    private static string URL_IDP_REFRESH_TOKEN_BODY_P3 = "&refresh_token=";

    private static string HTTP_METHOD_GET = "GET";
    private static string HTTP_METHOD_POST = "POST";
    private static string HTTP_METHOD_PUT = "PUT";
    private static string HTTP_METHOD_DELETE = "DELETE";
    /// <summary>
    /// PEM armour lines. getPems cuts whole blocks, markers included, out of server responses using
    /// these pairs.
    /// </summary>
    public static string PEM_CERT_BEGIN = "-----BEGIN CERTIFICATE-----";
    public static string PEM_CERT_END = "-----END CERTIFICATE-----";
    public static string PEM_PUBKEY_BEGIN = "-----BEGIN PUBLIC KEY-----";
    public static string PEM_PUBKEY_END = "-----END PUBLIC KEY-----";
    public static string PEM_CERT_REQ_BEGIN = "-----BEGIN CERTIFICATE REQUEST-----";
    public static string PEM_CERT_REQ_END = "-----END CERTIFICATE REQUEST-----";
    /// <summary>
    /// generateKeyPair compares the key type against this value with ordinal, case-sensitive
    /// equality.
    /// </summary>
    public static string KEY_TYPE_RSA = "RSA";
    public static string HASH_ALG_SHA1 = "SHA1";
    public static string HASH_ALG_SHA224 = "SHA224";
    public static string HASH_ALG_SHA256 = "SHA256";
    public static string HASH_ALG_SHA384 = "SHA384";
    public static string HASH_ALG_SHA512 = "SHA512";
    private static string CONTENT_TYPE_JSON = "application/json";
    /// <summary>
    /// Ends with "boundary=" so the multipart callers can append their per-request boundary, e.g.
    /// CONTENT_TYPE_MULTIPART + boundary1.
    /// </summary>
    private static string CONTENT_TYPE_MULTIPART = "multipart/form-data; boundary=";
    private static string ACCEPT_JSON = "application/json; charset=UTF-8";
    /// <summary>
    /// The Accept value a caller passes affects only the poll and final-result requests in
    /// serverCommand. The first request of every command is sent with ACCEPT_JSON.
    /// </summary>
    private static string ACCEPT_MULTIPART = "multipart/form-data, application/json; charset=UTF-8";

    /// <summary>
    /// Upper bound on task polls in serverCommand; with each wait capped at 5000 ms this bounds the
    /// time spent sleeping.
    /// </summary>
    private static int SERVER_MAX_REPEATS = 20;
    /// <summary>
    /// Placed into the response text only when the task state is still "pending" after the last
    /// poll and no other text was set.
    /// </summary>
    private static string SERVER_MAX_REPEATS_EXCEEDED = "pending.repeats.exceeded";

    /// <summary>
    /// Used as ticketTimeOut when the token response has no expires_in field or it does not parse
    /// as Int32. The value is in the same unit as that field.
    /// </summary>
    private static int IDP_TICKET_TIMEOUT_DEFAULT = 900;
    private static int IDP_TIMEOUT = 30000;       // milliseconds

    private static string getRedirectUri(string servAddr) {
      Uri uri = new Uri(servAddr);
      string s = "&redirect_uri=http://" + uri.Host;
      return s;
    }

    /// <summary>
    /// Builds the proxy from MainForm.proxyUrl, taking credentials from its user-info part. Returns
    /// null when no proxy is configured or when the credential checks below fail.
    /// </summary>
    public static WebProxy getConfigProxy() {
      WebProxy webProxy = null;
      if (MainForm.proxyUrl != null) {
        try {
          Uri uri = new Uri(MainForm.proxyUrl);
          // A URI with an empty host, such as a file path, yields no proxy at all.
          if (uri.Host != "") {
            webProxy = new WebProxy(uri.Host, uri.Port);
            if (uri.UserInfo != "") {
              // User-info without a colon is taken as the user name alone, unescaped, with an
              // empty password.
              int i = uri.UserInfo.IndexOf(':');
              if (i == -1) {
                webProxy.Credentials = new NetworkCredential(Uri.UnescapeDataString(uri.UserInfo), "");
              } else {
                string password = "";
                string pwdUser = "";

                // The text after the colon goes to Config.getDecodedClientID. A false result drops
                // the proxy entirely instead of connecting without credentials.
                if (!Config.getDecodedClientID(Application.ProductName, uri.UserInfo.Substring(i + 1), ref pwdUser, ref password)) {
                  return null;
                }

                // The user value produced by the decoding step must be exactly "proxy"; any other
                // value discards the proxy.
                if (pwdUser != "proxy") {
                  return null;
                }

                // The proxy user name is the part before the colon, percent-unescaped; the
                // password is the one produced by the decoding step.
                webProxy.Credentials = new NetworkCredential(Uri.UnescapeDataString(uri.UserInfo.Substring(0, i)), password);
              }
            }
          }
        }
        catch { }
      }

      // Null when proxyUrl is null, its host is empty, Uri parsing throws, or the credential
      // checks fail. If a later step throws, the proxy built so far is returned without
      // credentials.
      return webProxy;
    }

    /// <summary>
    /// Runs an OAuth password grant against servAddr + URL_IDP_ACCESS_TOKEN and reads access_token,
    /// expires_in and refresh_token from the JSON reply. On failure it returns a code and fills
    /// errorText with the exception message, user name, UTC time and, for web errors, the web
    /// status.
    /// </summary>
    public static uint serverLoginCas5(string servAddr, string clientID,
      string userName, string userPassword, ref string token /* = null */,
      ref string refreshToken /* = null */, ref int ticketTimeOut, ref string errorText) {

      // The timeout is IDP_TIMEOUT (30000 ms), which covers both sending the body and waiting for
      // the response.
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(servAddr + URL_IDP_ACCESS_TOKEN);
      request.Credentials = CredentialCache.DefaultCredentials;
      request.Method = HTTP_METHOD_POST;
      request.Timeout = IDP_TIMEOUT;
      request.UserAgent = "Mozilla/5.0";
      request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
      request.Headers.Add(HttpRequestHeader.AcceptLanguage, "pl,en-US;q=0.7,en;q=0.3");
      request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
      // Decompression matches the Accept-Encoding header added above, so the reader below always
      // sees plain text.
      request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
      request.KeepAlive = true;
      request.ContentType = "application/x-www-form-urlencoded";

      WebProxy webProxy = getConfigProxy();
      if (webProxy != null) {
        request.Proxy = webProxy;
      }

      StringBuilder sb = new StringBuilder();
      System.IO.Stream dataStream = null;
      HttpWebResponse response = null;
      System.IO.StreamReader reader = null;

      // Cleared first so a successful login leaves errorText null, which callers can tell apart
      // from a failure message.
      errorText = null;

      try {
        // Each value is percent-encoded, so characters such as '&' or '=' in a password cannot
        // split the form body.
        byte[] byteArray = Encoding.UTF8.GetBytes(URL_IDP_ACCESS_TOKEN_BODY_P1 + encodeFormValue(clientID) + URL_IDP_ACCESS_TOKEN_BODY_P2
          + encodeFormValue(userName) + URL_IDP_ACCESS_TOKEN_BODY_P3 + encodeFormValue(userPassword));
        // ContentLength must be set before GetRequestStream opens the body stream.
        request.ContentLength = byteArray.Length;

        dataStream = request.GetRequestStream();
        dataStream.Write(byteArray, 0, byteArray.Length);
        dataStream.Close();

        response = (HttpWebResponse)request.GetResponse();
        dataStream = response.GetResponseStream();
        reader = new StreamReader(dataStream);

        // Reads up to 65536 chars per call into sb. The first chunk decides whether the body is
        // multipart, and that decides how the end of the body is detected.
        Char[] buffer = new Char[65536];
        bool isMultipart = false;
        string boundary = "";
        bool firstRead = true;

        int readLen = 0;
        do {
          readLen = reader.Read(buffer, 0, buffer.Length);

          if (readLen > 0) {
            sb.Append(buffer, 0, readLen);
          }


          dataStream.Flush();
          if (firstRead) {
            // Leading CR/LF are skipped; a body whose first remaining char is '-' and which has
            // more than two chars is treated as multipart.
            string tmp = sb.ToString().TrimStart(new Char[] { '\r', '\n' });
            if (tmp.Length > 2 && tmp[0] == '-') {
              isMultipart = true;
              int i1 = tmp.IndexOf('\r');
              int i2 = tmp.IndexOf('\n');
              int i3 = tmp.Length;
              if (i1 < i3) i3 = i1;
              if (i2 < i3) i3 = i2;
              // The boundary is the first line plus "--", i.e. the closing marker; a body starting
              // "--abc\r\n" gives "--abc--".
              boundary = tmp.Substring(0, i3);
              boundary += "--";
            }
            firstRead = false;
          }

          // A multipart body is read until a chunk ends with the closing marker, or until the
          // stream ends (a zero-length read).
          if (isMultipart) {
            if (readLen > 0) {
              string tmp = new string(buffer, 0, readLen);
              // Only the current chunk is tested, trimmed of CR/LF. If the closing marker is split
              // across two reads, the loop goes on until the stream ends with a zero-length read.
              if (!(tmp.Trim(new Char[] { '\r', '\n' })).EndsWith(boundary)) {
                continue;
              }
              else {
                break;
              }
            }
            else {
              break;
            }
          }
          else {
            // A plain (non-multipart) body is read until the reader returns 0.
            if (readLen == 0) break;
          }
        } while (true);

      } catch (WebException webEx) {
        // Localized labels come from MainForm.texts for the culture MainForm.ci. The time is UTC.
        errorText = webEx.Message + "\n" +
            MainForm.texts.GetString("UserName", MainForm.ci) + ": " + userName + "\n" +
            MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString() + "\n" +
            MainForm.texts.GetString("ExceptionWebStatus", MainForm.ci) + ": " + webEx.Status.ToString();

        // HTTP 401 from the provider means rejected credentials; this is checked before the status
        // test because a 401 also carries a non-Success status.
        if (webEx.Response != null && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.Unauthorized) {
          return SERVER_INVALID_USER_PASSWORD;
        }
        // Timeouts, name-resolution and connection failures all carry a non-Success status and are
        // reported as a connect error.
        if (webEx.Status != WebExceptionStatus.Success) {
          return SERVER_ID_PROVIDER_CONNECT_ERROR;
        }
        return SERVER_ID_PROVIDER_ERROR;
      } catch (Exception exception) {
        errorText = exception.Message + "\n" +
            MainForm.texts.GetString("UserName", MainForm.ci) + ": " + userName + "\n" +
            MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString();
        // Any non-web failure, such as a stream read error, maps to the generic provider error.
        return SERVER_ID_PROVIDER_ERROR;
      } finally {
        // The finally block runs on the error returns above too, so the response and its stream
        // are closed on every path.
        if (dataStream != null) dataStream.Close();
        if (response != null) response.Close();
      }

      string s = sb.ToString();
      // token is assigned before the null check, so a reply without access_token leaves the
      // caller's token null as well as returning an error.
      token = getJsonStringValue(s, "access_token");
      if (token == null) return SERVER_ID_PROVIDER_ERROR;

      // Set only after a token was obtained; on failure paths the caller's ticketTimeOut is left
      // untouched.
      ticketTimeOut = IDP_TICKET_TIMEOUT_DEFAULT;
      string ttimeout = getJsonStringValue(s, "expires_in");
      if (ttimeout != null) {
        try {
          // A value such as "3600" replaces the default; a non-numeric or out-of-range value is
          // ignored and 900 stays.
          ticketTimeOut = Int32.Parse(ttimeout);
        } catch {
        }
      }

      // May be null when the provider sends no refresh token. serverCommand then skips the
      // refresh-and-retry step on 401.
      refreshToken = getJsonStringValue(s, "refresh_token");

      return SERVER_OK;
    }


    /// <summary>
    /// Replaces token with a new access token obtained by a refresh-token grant. Callers pass ref
    /// CloudData.cloud_access_token, so the new value is visible to every later request. Returns
    /// SERVER_OK without a request when another thread already refreshed.
    /// </summary>
    public static uint serverRefreshToken(string servAddr, string clientID, string clientSecret,
      string refreshToken, ref string token /* = null */, ref int ticketTimeOut ) {
      uint error = SERVER_OK;

      // Snapshot taken before waiting on the lock. String.Copy throws on null, so token must be
      // non-null on entry.
      string token_bak = String.Copy(token);
      // Serializes callers that pass the same refresh-token string instance, so only one of them
      // performs the refresh.
      lock (refreshToken) {
        // token aliases the shared field through ref. If a caller that held the lock earlier
        // replaced it, the value now differs from the snapshot, and this caller can use the new
        // token without another request.
        if (token_bak != token) { // already refreshed
          return error;
        }

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(servAddr + URL_IDP_ACCESS_TOKEN);
        request.Credentials = CredentialCache.DefaultCredentials;
        request.Method = HTTP_METHOD_POST;
        request.Timeout = IDP_TIMEOUT;
        request.UserAgent = "Mozilla/5.0";
        request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        request.Headers.Add(HttpRequestHeader.AcceptLanguage, "pl,en-US;q=0.7,en;q=0.3");
        request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        request.KeepAlive = true;
        request.ContentType = "application/x-www-form-urlencoded";

        WebProxy webProxy = getConfigProxy();
        if (webProxy != null) {
          request.Proxy = webProxy;
        }

        StringBuilder sb = new StringBuilder();
        System.IO.Stream dataStream = null;
        HttpWebResponse response = null;
        System.IO.StreamReader reader = null;
        try {
          // Client ID, secret and refresh token are each form-encoded, as in the login body.
          string tmp = URL_IDP_REFRESH_TOKEN_BODY_P1 + encodeFormValue(clientID) + URL_IDP_REFRESH_TOKEN_BODY_P2 + encodeFormValue(clientSecret)
            + URL_IDP_REFRESH_TOKEN_BODY_P3 + encodeFormValue(refreshToken);
          byte[] byteArray = Encoding.UTF8.GetBytes(tmp);
          request.ContentLength = byteArray.Length;

          dataStream = request.GetRequestStream();
          dataStream.Write(byteArray, 0, byteArray.Length);
          dataStream.Close();

          response = (HttpWebResponse)request.GetResponse();
          dataStream = response.GetResponseStream();
          reader = new StreamReader(dataStream);

          Char[] buffer = new Char[65536];
          bool isMultipart = false;
          string boundary = "";
          bool firstRead = true;

          int readLen = 0;
          do {
            readLen = reader.Read(buffer, 0, buffer.Length);
            if (readLen > 0) {
              sb.Append(buffer, 0, readLen);
            }


            dataStream.Flush();
            if (firstRead) {
              string tmp2 = sb.ToString().TrimStart(new Char[] { '\r', '\n' });
              if (tmp2.Length > 2 && tmp2[0] == '-') {
                isMultipart = true;
                int i1 = tmp2.IndexOf('\r');
                int i2 = tmp2.IndexOf('\n');
                int i3 = tmp2.Length;
                if (i1 < i3) i3 = i1;
                if (i2 < i3) i3 = i2;
                boundary = tmp2.Substring(0, i3);
                boundary += "--";
              }
              firstRead = false;
            }

            if (isMultipart) {
              if (readLen > 0) {
                string tmp3 = new string(buffer, 0, readLen);
                if (!(tmp3.Trim(new Char[] { '\r', '\n' })).EndsWith(boundary)) {
                  continue;
                }
                else {
                  break;
                }
              }
              else {
                break;
              }
            }
            else {
              if (readLen == 0) break;
            }
          } while (true);

        } catch (WebException webEx) {
          // Same split as in login: non-Success status means a transport failure. A 401 here is
          // not treated specially and also lands on the connect-error code.
          if (webEx.Status != WebExceptionStatus.Success) {
            error = SERVER_ID_PROVIDER_CONNECT_ERROR;
          }
          else {
          error = SERVER_ID_PROVIDER_ERROR;
          }
        } catch {
          error = SERVER_ID_PROVIDER_ERROR;
        } finally {
          if (dataStream != null) dataStream.Close();
          if (response != null) response.Close();
        }

        // Parsing happens only after a clean read; on error, token and ticketTimeOut keep their
        // old values.
        if (error == SERVER_OK) {
          string s = sb.ToString();
          string newToken = getJsonStringValue(s, "access_token");
          if (newToken == null) {
            error = SERVER_ID_PROVIDER_ERROR;
            // A reply without access_token leaves the current token unchanged.
            return error;
          }
          // Writing through ref updates the shared field before the lock is released, which is
          // what the snapshot check of waiting callers relies on.
          token = newToken;

          // Reset to the default first, so a reply without expires_in still yields a defined
          // timeout.
          ticketTimeOut = IDP_TICKET_TIMEOUT_DEFAULT;
          string ttimeout = getJsonStringValue(s, "expires_in");
          if (ttimeout != null) {
            try {
              // The UI timer restart follows the parse inside the same try, so it runs only when
              // expires_in was present and numeric.
              ticketTimeOut = Int32.Parse(ttimeout);

              (new IDPTimerRestartDelegate(MainForm.mainFormDialog.idpTimerRestart)).Invoke();
            } catch {
            }
          }
        }
      }
      
      // The lock is released by this point on every path, including the early returns inside it.
      return error;
    }

    /// <summary>
    /// Collects every block from pemBegin to the next pemEnd, markers included, in order of
    /// appearance. For "x -----BEGIN CERTIFICATE-----AB-----END CERTIFICATE----- y" it returns one
    /// string that starts at the BEGIN marker and ends after the END marker.
    /// </summary>
    private static string[] getPems(string pemBegin, string pemEnd, string data) {
      List<string> pemList = new List<string>();

      int i1 = 0;
      int i2 = 0;
      do {
        // The next search starts at the previous END marker, which cannot contain a BEGIN marker,
        // so blocks are never returned twice.
        i1 = data.IndexOf(pemBegin, i2);
        if (i1 == -1) break;

        i2 = data.IndexOf(pemEnd, i1);
        // A BEGIN without a matching END discards all blocks found so far and yields null.
        if (i2 == -1) return null;

        pemList.Add(data.Substring(i1, i2 + pemEnd.Length - i1));
      } while (true);

      // No block at all also yields null, never an empty array; callers store null in that case.
      if (pemList.Count == 0) return null;

      return pemList.ToArray();
    }

    /// <summary>
    /// Reads the whole stream as text with the reader's default UTF-8 decoding. Returns null on a
    /// read error, which serverCommand treats as a missing response. Closing the reader also closes
    /// the stream.
    /// </summary>
    private static string readStream(System.IO.Stream ds)
    {
      string result = null;
      System.IO.StreamReader reader = new System.IO.StreamReader(ds);
      try {
        result = reader.ReadToEnd();
      } catch {
      } finally {
        reader.Close();
      }

      return result;
    }

    /// <summary>
    /// Creates a request carrying the bearer token and the proxy, and writes the body immediately
    /// when command is non-null. Because the body is written here, connection errors can be thrown
    /// from this call. serverCommand calls it inside its try blocks for that reason.
    /// </summary>
    private static HttpWebRequest getWebReq(string url, string method, string token, string accept, string contentType, string command) {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
      request.Credentials = CredentialCache.DefaultCredentials;
      if (contentType != null) {
        request.ContentType = contentType;
      }
      request.Method = method;
      // 30000 ms, the same value as IDP_TIMEOUT.
      request.Timeout = 30000;
      request.KeepAlive = true;
      request.Accept = accept;
      request.UserAgent = "Mozilla/5.0";
      request.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
      // The token goes out as "Bearer <token>" on every command, poll and result request.
      request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);

      try {
        Uri uri = new Uri(url);
        // If url does not parse, the Host header is left at the request's default.
        request.Host = uri.Authority;
      }
      catch {
      }

      // Redirects are not followed, so a response carrying a Location header is returned to
      // serverCommand as it is.
      request.AllowAutoRedirect = false;

      WebProxy webProxy = getConfigProxy();
      if (webProxy != null) {
        request.Proxy = webProxy;
      }

      // ContentLength must be set before GetRequestStream. With no command the length is 0, as
      // used for GET and DELETE requests.
      if (command != null) {
        byte[] byteArray = Encoding.UTF8.GetBytes(command);
        request.ContentLength = byteArray.Length;

        System.IO.Stream dataStream = request.GetRequestStream();
        dataStream.Write(byteArray, 0, byteArray.Length);
        dataStream.Close();        
      }
      else {
        request.ContentLength = 0;
      }

      return request;
    }

    /// <summary>
    /// Runs one asynchronous card-service command in three phases. First it sends the request,
    /// refreshing the token and retrying once on 401. Then it polls the task link while the state
    /// is "pending". Finally, when the last poll carried a Location header, it fetches the result
    /// once more. On return, response holds either the result message or error text for the caller.
    /// </summary>
    private static uint serverCommand(string url, string method,
        string token,
        string refreshToken,
        string accept,
        string contentType,                 // null: bez nagłówka Content-Type
        string command,                     // null: brak dodatkowych danych (np. wymagane przez metody HTTP_GET HTTP_DELETE)
        string callFuncName,
        ref string response) {

      uint error = SERVER_OK;                     // domyślnie OK

      // In the first loop, repeat counts token-refresh retries (0 or 1); later it is reused as the
      // poll counter.
      uint repeat = 0;
      string content = null;
      // Set when the task state is "failed"; it selects the error mapping at the end.
      bool bad = false;                           // true - odpowiedź z błędem
      // Set true only by a poll response with a Location header; it triggers the extra result
      // fetch after polling.
      bool lastMessage = false;   // hack

      while (true) {               // 1-sza pętla (jeśli błąb autoryzacji to raz próba kolejna po odświeżaniu tokena, tj. repeat=0/1)
        error = SERVER_OK;                      // domyślnie OK

        try {
          // The first request always asks for JSON; the caller's accept value is used only for
          // polls and the final fetch.
          HttpWebResponse tmp = (HttpWebResponse)getWebReq(url, method, token,
            ACCEPT_JSON,
            contentType, command).GetResponse();
          content = readStream(tmp.GetResponseStream()); // odczyt danych

          if (tmp.StatusCode != HttpStatusCode.Accepted) {
            lastMessage = false;
          }


          // A missing body is turned into a WebException without a Response, so the handler below
          // reports it as SERVER_ERROR rather than as a 401.
          if (content == null) {
            throw new WebException("server.response.missing");
          }
        } catch (WebException webEx) {
          response = callFuncName + " exception: " + webEx.Message + "\n" +
              MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" +
              MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString() + "\n" +
              MainForm.texts.GetString("ExceptionWebStatus", MainForm.ci) + ": " + webEx.Status.ToString();

          // Only an HTTP 401 takes the refresh path; every other web error ends the command with
          // SERVER_ERROR.
          if (webEx.Response != null && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.Unauthorized) {
            // wygaśnięcie tokena - dokonaj odnowe
            if ((repeat == 0) && (refreshToken != null) &&
                  (serverRefreshToken(MainForm.addrIdProv, MainForm.addrIdClientID, MainForm.addrIdClientSecret, refreshToken, ref CloudData.cloud_access_token, ref CloudData.cloud_token_time_out) == SERVER_OK)) {
              // The refresh wrote the new token into CloudData.cloud_access_token through ref; the
              // local copy must be updated too because the retry sends the local token.
              token = CloudData.cloud_access_token;
              // można ponowić żądanie

              repeat++;
              // With repeat now 1, a second 401 skips the refresh and goes straight to logout.
              continue;
            }

            // odnowa nie powiodła się - unieważnij token
            error = SERVER_TICKET_TIME_OUT;
            // The diagnostic text built above is replaced by the localized disconnect text that
            // the UI shows.
            response = MainForm.texts.GetString("DisconnectedBaloonText", MainForm.ci);

            serverProtocol.logoutTicketTimeOutDelegate d = new serverProtocol.logoutTicketTimeOutDelegate(MainForm.mainFormDialog.logoutTicketTimeOut);
            // Control.Invoke runs the logout on the UI thread and blocks this thread until it has
            // finished.
            MainForm.mainFormDialog.Invoke(d);
            return error;
          }

          error = SERVER_ERROR;
          return error;
        } catch (Exception exception) {
          response = callFuncName + " exception: " + exception.Message + "\n" +
              MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" +
              MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString();
          // Non-web failures, including errors from the proxy or request setup, map to
          // SERVER_INTERNAL_ERROR.
          error = SERVER_INTERNAL_ERROR;
          return error;
        }

        // Reached only after a response body was read; the loop exists solely for the single retry
        // above.
        break;
      }

      // Resets the counter used by the refresh retry, so the poll count starts from zero.
      repeat = 0;
      // Polls at most SERVER_MAX_REPEATS (20) times. With the delay capped at 5000 ms, the total
      // wait is at most about 100 s. The state of the last poll is checked too.
      for (; repeat <= SERVER_MAX_REPEATS; repeat++) {
        // Each pass reads the state from the latest body: the first response on the first pass,
        // then each poll result.
        string r = getJsonStringValue(content, "state");

        if (r == "done") break;
        // A failed task stops polling; its message is mapped to a code after the loop.
        if (r == "failed") {
          bad = true;
          break;
        }

        // Any state other than done, failed or pending, including a missing one, ends the command
        // at once with SERVER_ERROR and response left as the caller passed it.
        if (r != "pending") {
          error = SERVER_ERROR;
          return error;
        }
        // On the last pass the state is checked but no further poll is sent.
        if (repeat == SERVER_MAX_REPEATS) break;

        try {
          // The wait comes from the server's "ping-after" value in ms. A missing value converts to
          // 0, so the next poll follows at once; a non-numeric value ends the command with
          // SERVER_ERROR.
          int delay = Convert.ToInt32(getJsonStringValue(content, "ping-after"));
          // A requested wait of 12000 ms is cut to 5000 ms.
          if (delay > 5000) delay = 5000;

          Thread.Sleep(delay);
        }
        catch (Exception) {
          error = SERVER_ERROR;
          return error;
        }

        // The next poll goes to the URL given in the body's "atom:link" value.
        string requestID = getJsonStringValue(content, "atom:link");

        try {
          HttpWebResponse tmp = (HttpWebResponse)getWebReq(requestID, HTTP_METHOD_GET, token, accept, CONTENT_TYPE_JSON, null).GetResponse();
          // GetValues returns null when the header is absent. A Location header marks a poll whose
          // result has to be fetched separately from the task link.
          if (tmp.Headers.GetValues("Location") == null) {
            lastMessage = false;
          }
          else {
            lastMessage = true;
          }
          content = readStream(tmp.GetResponseStream());
          
        } catch (WebException webEx) {
          // Poll failures end the command without the token-refresh retry that the first request
          // gets.
          response = callFuncName + " exception: " + webEx.Message;
          error = SERVER_ERROR;
          return error;
        } catch (Exception exception) {
          response = callFuncName + " exception: " + exception.Message;
          error = SERVER_INTERNAL_ERROR;
          return error;
        }
      }

      // Still pending after the last poll: the command fails, keeping any text already in
      // response.
      if (getJsonStringValue(content, "state") == "pending") {
        error = SERVER_ERROR;
        if (response == null) {
          response = callFuncName + " exception: " + SERVER_MAX_REPEATS_EXCEEDED;
        }
      } else {

        // wymagane dodatkowe odczyt wyniku
        if (lastMessage) {
          // The result is fetched from the "atom:link" of the last poll body, using the caller's
          // accept value.
          string requestID = getJsonStringValue(content, "atom:link");
          content = null;

          try {
            content = readStream(((HttpWebResponse)getWebReq(requestID, HTTP_METHOD_GET, token, accept, CONTENT_TYPE_JSON, null).GetResponse()).GetResponseStream()); // odczyt odpowiedzi

            if (content == null) {
              error = SERVER_ERROR;
              return error;
            }
          
            // The fetched result can itself report failure, which then takes the error mapping
            // below.
            if (getJsonStringValue(content, "state") == "failed") bad = true;
          
          } catch (WebException webEx) {
            response = callFuncName + " exception: " + webEx.Message + "\n" +
                MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" +
                MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString() + "\n" +
                MainForm.texts.GetString("ExceptionWebStatus", MainForm.ci) + ": " + webEx.Status.ToString();
            error = SERVER_ERROR;
            return error;
          } catch (Exception exception) {
            response = callFuncName + " exception: " + exception.Message + "\n" +
                MainForm.texts.GetString("UserName", MainForm.ci) + ": " + CloudData.cloud_username + "\n" +
                MainForm.texts.GetString("ExceptionDate", MainForm.ci) + ": " + DateTime.UtcNow.ToString();
            error = SERVER_INTERNAL_ERROR;
            return error;
          }
        }

        if (bad) {    // coś poszło nie tak
          // The failure code comes from the body's "message" value; serverError2Error gives
          // SERVER_INTERNAL_ERROR for unknown text.
          error = serverError2Error(getJsonStringValue(content, "message"));

          // dodatkowe wyjaśnienie (np. ile prób dostępu PIN/PUK pozostało
          if (error == SERVER_INVALID_PUK || error == SERVER_INVALID_PIN) {
            // For wrong PIN/PUK, response is set to "detail", which the PIN and PUK methods try to
            // parse as the remaining attempt count.
            response = getJsonStringValue(content, "detail");
          }
          else {
            // Other failures yield "<callFuncName>:<message>", e.g. "ListCards:card.expired".
            response = callFuncName + ":" + getJsonStringValue(content, "message");
          }
        } else {
          // On success response holds the "message" value. When that value is an object,
          // getJsonStringValue returns the text between its braces, e.g. "h1":"sig1", which the
          // sign methods then search by hash. Without a message the whole body is returned.
          response = getJsonStringValue(content, "message");
          if (response == null)
            response = content;

          error = SERVER_OK;
        }
      }

      return error;
    }

    /// <summary>
    /// Percent-encodes a value for a form body or query string, e.g. "a b&amp;c" becomes
    /// "a%20b%26c"; null becomes an empty string.
    /// </summary>
    private static string encodeFormValue(string text) {
      if (text == null) return "";
      return Uri.EscapeDataString(text);
    }

    /// <summary>
    /// Escapes a value for use inside a JSON string literal that the callers wrap in quotes
    /// themselves. Null becomes an empty string.
    /// </summary>
    private static string encodeJsonString(string text) {
      if (text == null) return "";
      string jsonTxt = (new JavaScriptSerializer()).Serialize(text);
      // The serializer returns a quoted literal; the outer quotes are removed so callers can place
      // the text between their own quotes.
      jsonTxt = jsonTxt.Substring(1, jsonTxt.Length - 2);

      StringBuilder sb = new StringBuilder();
      foreach (char c in jsonTxt) {
        if (c > 127) {
          sb.Append("\\u");
          sb.Append(((int)c).ToString("x4"));
        }
        else {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Light-weight extraction of the value of the first "name": key in a JSON text, matched
    /// case-insensitively wherever it occurs, nested objects included. The value must start right
    /// after the colon. Returns null when the key or the closing delimiter is missing.
    /// </summary>
    public static string getJsonStringValue(string response, string valueName) {
      if (response == null) return null;

      // Example: for {"state":"done"} and "state" the key is found at index 1.
      int i1 = response.IndexOf("\"" + valueName + "\":", StringComparison.OrdinalIgnoreCase);
      if (i1 == -1) return null;

      // The text must reach at least one char past the colon (name length + 3 chars of quotes and
      // colon + 1); otherwise null.
      if (response.Length < i1 + valueName.Length + 4) return null;

      // Moves to the first value char: 1 + 5 + 3 = 9 in the example, which is the opening quote of
      // "done".
      i1 += valueName.Length + 3;
      int i2 = i1 + 1;
      // A quoted value runs to the next quote, so "done" at index 10 ends at index 14 and
      // Substring(10, 4) returns done; escaped quotes inside the value are not recognized.
      if (response[i1] == '\"') {
        i2 = response.IndexOf('\"', i2);
        if (i2 == -1) return null;

        return response.Substring(i1 + 1, i2 - (i1 + 1));
      }
      else
        if (response[i1] == '{') {
          // An object or array value is returned without its brackets, cut at the first closing
          // bracket, so a nested object ends the returned text early.
          i2 = response.IndexOf('}', i2);
          if (i2 == -1) return null;

          return response.Substring(i1 + 1, i2 - (i1 + 1));
        }
      else
          if (response[i1] == '[') {
            i2 = response.IndexOf(']', i2);
            if (i2 == -1) return null;

            return response.Substring(i1 + 1, i2 - (i1 + 1));
          }

      // Any other value is its first char plus the letters and digits that follow:
      // "expires_in":900, gives "900", and "pinrequired":true gives "true".
      while (response.Length > i2 &&
        (response[i2] >= '0' && response[i2] <= '9' || response[i2] >= 'A' && response[i2] <= 'Z' || response[i2] >= 'a' && response[i2] <= 'z')) i2++;

      return response.Substring(i1, i2 - i1);
    }

    /// <summary>
    /// Returns the text between each '{' and the next '}', in order. For [{"a":1},{"b":2}] it gives
    /// "a":1 and "b":2. Text without braces yields an empty array, and only null input yields null.
    /// </summary>
    private static string[] getJsonStringTable(string response) {
      if (response == null) return null;
    
      List<string> tableList = new List<string>();

      // Each search resumes at the last closing brace, so the chunks never overlap.
      for (int i1 = 0, i2; i1 < response.Length; i1 = i2) {
        i1 = response.IndexOf("{", i1);
        if (i1 == -1) break;

        i2 = response.IndexOf("}", i1);
        if (i2 == -1) break;

        tableList.Add(response.Substring(i1 + 1, i2 - i1 - 1));
      }

      return tableList.ToArray();
    }

    // lista kart - wypełnia kartę informacyjnymi danymi (pubkeys, certs == null)
    public static uint listCards(string servAddr, ref string serverErrorCode) {
      // POSTs a card-listing task without a body and rebuilds CloudData.cloud_cards from the
      // returned objects. New SoftcardData instances replace the old ones, so keys and
      // certificates loaded earlier must be listed again.
      string content = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + "tasks", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, null, "ListCards", ref content);

      // The server's "card.not.found" maps to SERVER_NO_OBJECTS. It is treated as an empty list:
      // the cache is cleared and success is returned.
      if (error == SERVER_NO_OBJECTS) {
        lock (CloudData.cs) {
          CloudData.cloud_cards = null;
        }
        return SERVER_OK;
      }
      if (error != SERVER_OK) {
        serverErrorCode = content;
        return error;
      }

      string[] cards = getJsonStringTable(content);
      if (cards == null) return SERVER_ERROR;
      // A reply with no braced objects is an error, unlike the explicit no-card answer above.
      if (cards.Length == 0) return SERVER_ERROR;

      List<SoftcardData> cardList = new List<SoftcardData>();

      for (int i = 0; i < cards.Length; i++) {
        SoftcardData card = new SoftcardData();

        // Any missing or unparsable required field throws inside this try. That card is skipped,
        // while the others are still loaded.
        try {
          card.nr = getJsonStringValue(cards[i], "cardno");
          card.valid = true;
          card.newCard = false;
          // Byte.Parse throws for a missing value or for one above 255, and either case skips the
          // card.
          card.max_key_count = Byte.Parse(getJsonStringValue(cards[i], "maxkeysno"));
          try {
            // An absent or unparsable validthru leaves validTo unset without skipping the card.
            card.validTo = DateTime.Parse(getJsonStringValue(cards[i], "validthru")).ToShortDateString();
          }
          catch { }
          card.profileType = Char.Parse(getJsonStringValue(cards[i], "profile"));
          card.userName = getJsonStringValue(cards[i], "label");
          // An empty label is stored as null, so no label and an empty label look the same.
          if (card.userName != null && card.userName.Length == 0) card.userName = null;

          // With pinrequired true the four PIN/PUK limits are required too; the current counters
          // are read only once the card reports initialized.
          if (Boolean.Parse(getJsonStringValue(cards[i], "pinrequired"))) {
            card.tokenFlags |= (uint)(SoftcardData.Flags.TOKEN_FLG_PASSWORD_PROTECTED | SoftcardData.Flags.TOKEN_FLG_PASSWORD_REQUIRED);
            card.max_pin_bytes = Byte.Parse(getJsonStringValue(cards[i], "maxpinpuklen"));
            card.min_pin_bytes = Byte.Parse(getJsonStringValue(cards[i], "minpinpuklen"));
            card.max_puk_count = Byte.Parse(getJsonStringValue(cards[i], "maxpukcounter"));
            card.max_pin_count = Byte.Parse(getJsonStringValue(cards[i], "maxpincounter"));

            if (Boolean.Parse(getJsonStringValue(cards[i], "initialized"))) {
              card.puk_count = Byte.Parse(getJsonStringValue(cards[i], "pukcounter"));
              card.pin_count = Byte.Parse(getJsonStringValue(cards[i], "pincounter"));
              card.tokenFlags |= (uint)(SoftcardData.Flags.TOKEN_FLG_TOKEN_INITIALIZED |
                SoftcardData.Flags.TOKEN_FLG_USER_PIN_INITIALIZED);
            }
          }
          else {
            card.tokenFlags |= (uint)SoftcardData.Flags.TOKEN_FLG_USER_PIN_INITIALIZED;   // bez tego znacznika nie widać certyfikatów
          }
        }
        catch {
          // Skipped cards leave no trace. If all are skipped the cache becomes an empty array and
          // SERVER_OK is still returned.
          continue;
        }

        cardList.Add(card);
      }

      // The cache is replaced under the lock that every per-card update below also takes.
      lock (CloudData.cs) {
        CloudData.cloud_cards = cardList.ToArray();
      }
      return error;
    }

    // zwraca kartę o numerze SN
    private static SoftcardData getSoftCard(string sn) {
      // Callers hold the CloudData.cs lock while calling this and while using the returned object.
      if (CloudData.cloud_cards == null) return null;
      if (CloudData.cloud_cards.Length == 0) return null;

      // Linear search with exact, case-sensitive string comparison; the first card with a matching
      // number wins.
      for (int i = 0; i < CloudData.cloud_cards.Length; i++) {
        if (CloudData.cloud_cards[i].nr == sn) {
          return CloudData.cloud_cards[i];
        }
      }

      return null;
    }

    // wypełnia kartę kluczami publicznymi
    public static uint listPubKeys(string servAddr, string cardno, ref string serverErrorCode) {
      string content = null;
      // Poll and result requests ask for multipart, because the key list comes back as PEM blocks
      // rather than JSON.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + "" + cardno + "/keys/tasks", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_MULTIPART,
          CONTENT_TYPE_JSON, null, "ListPubKeys", ref content);

      if (error != SERVER_OK) {
        serverErrorCode = content;
        return error;
      }

      // Every public-key PEM in the reply is taken. None, or an unterminated block, yields null
      // and clears the card's list.
      string[] pem = getPems(PEM_PUBKEY_BEGIN, PEM_PUBKEY_END, content);

      // If the card is not in the cache the keys are dropped, yet SERVER_OK is still returned.
      lock (CloudData.cs) {
        SoftcardData card = getSoftCard(cardno);

        if (card != null) {
          if (pem == null) {
            card.public_keys = null;
          }
          else {
            card.public_keys = new List<string>();
            foreach (string s in pem) {
              card.public_keys.Add(s);
            }
          }
        }
      }

      return error;
    }

    /// <summary>
    /// Chooses the listing variant by the card's profile letter; only 'Q' sends the valid-only
    /// filter.
    /// </summary>
    public static uint listCertificates(string servAddr, SoftcardData card,
        ref string serverErrorCode) {
      string cardno = card.nr;

      if (card.profileType == 'Q') { // Signature & Seal - walidacja po stronie serwera
        return listCertificates2(servAddr, cardno, true, ref serverErrorCode);
      }

      return listCertificates2(servAddr, cardno, false, ref serverErrorCode); // defaultowa lista certyfikatów
    }

    /// <summary>
    /// POSTs a certificate-listing task, optionally with a status filter, and replaces the cached
    /// card's certificate list with the PEM blocks from the reply.
    /// </summary>
    private static uint listCertificates2(string servAddr, string cardno, bool validOnly,
        ref string serverErrorCode) {
      string content = null;
      // This filter body is sent only when validOnly is true; otherwise the task is posted without
      // a body.
      string predef = "{ \"certificateStatus\" : \"VALID\" }";
      uint error;
      if (validOnly) {
        error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/tasks", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_MULTIPART, CONTENT_TYPE_JSON, predef, "ListCerts", ref content);
      }
      else {
        error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/tasks", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_MULTIPART, CONTENT_TYPE_JSON, null, "ListCerts", ref content);
      }

      if (error != SERVER_OK) {
        serverErrorCode = content;
        return error;
      }

      // As with public keys, no certificates or an unterminated block leaves the card's list null.
      string[] pem = getPems(PEM_CERT_BEGIN, PEM_CERT_END, content);

      lock (CloudData.cs) {
        SoftcardData card = getSoftCard(cardno);

        if (card != null) {
          if (pem == null) {
            card.certificates = null;
          }
          else {
            card.certificates = new List<string>();
            foreach (string s in pem) {
              card.certificates.Add(s);
            }
          }
        }
      }

      return error;
    }

    /// <summary>
    /// Signs one digest with the private key that belongs to the given public key. On success the
    /// signature is the value stored under the digest text in the result, and PIN outcomes update
    /// the cached retry counter.
    /// </summary>
    public static uint signKey(string servAddr, string cardno, string pin,
        string hashType, string hash, string pubKey,
        ref string signature, ref string serverErrorCode) {

      // The boundary joins three Random.Next values, each padded to at least eight digits, giving
      // 24 to 30 digits.
      string boundary1 = (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8");

      // The first part, named "req", carries the JSON request; the second part carries the public
      // key PEM as octet-stream.
      string content = "--" + boundary1 + "\r\n" +
        "Content-Disposition: form-data; name=\"req\"; filename=\"blob\"" + "\r\n" +
        "Content-Type: application/json\r\n\r\n" + "{";
      // The pin field is left out entirely when pin is null.
      if (pin != null) content += "\"pin\":\"" + encodeJsonString(pin) + "\",";
      content += "\"keyalg\":\"RSA\",\"digesttype\":\"" + encodeJsonString(hashType) + "\",\"digests\":[\"" + encodeJsonString(hash) + "\"]}\r\n" +
          "--" + boundary1 + "\r\n" +
          "Content-Disposition: form-data; name=\"publickey\"; filename=\"blob\"" + "\r\n" +
          "Content-Type: application/octet-stream" + "\r\n" + "\r\n" + pubKey + "\r\n" +
          "--" + boundary1 + "--" + "\r\n";

      string response = null;
      // The boundary in the Content-Type header must be the same one used in the body parts.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys/signature", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_MULTIPART + boundary1, content, "SignWithKey", ref response);

      // Only success and the two PIN outcomes touch the cache. All other codes just pass the
      // server text back through serverErrorCode.
      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                // The result message is keyed by digest, e.g. "h1":"sig1", so looking up the
                // digest text returns the signature.
                string s = getJsonStringValue(response, hash);
                // Returning from inside lock releases it; signature is left unchanged in this
                // case.
                if (s == null) return SERVER_ERROR;

                // The signature is copied out only when the card is in the cache. Without the
                // card, SERVER_OK is returned with signature unchanged.
                signature = s;

                // A successful PIN check restores the full retry count.
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  // response holds the server's "detail" here. A value like "2" sets the counter
                  // to 2.
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  // Without a numeric detail the counter drops by one and stops at 0, so 3 becomes
                  // 2.
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        // On other errors the text prepared by serverCommand is handed back for display.
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Like signKey, but it selects the key by certificate: the second part carries the certificate
    /// PEM and the request goes to the certificates signature endpoint.
    /// </summary>
    public static uint signCert(string servAddr, string cardno, string pin,
        string hashType, string hash, string certificate,
        ref string signature, ref string serverErrorCode) {

      string boundary1 = (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8");

      string content = "--" + boundary1 + "\r\n" +
        "Content-Disposition: form-data; name=\"req\"; filename=\"blob\"" + "\r\n" +
        "Content-Type: application/json\r\n\r\n" + "{";
      if (pin != null) content += "\"pin\":\"" + encodeJsonString(pin) + "\",";
      content += "\"keyalg\":\"RSA\",\"digesttype\":\"" + encodeJsonString(hashType) + "\",\"digests\":[\"" + encodeJsonString(hash) + "\"]}\r\n" +
          "--" + boundary1 + "\r\n" +
          "Content-Disposition: form-data; name=\"certificate\"; filename=\"blob\"" + "\r\n" +
          "Content-Type: application/octet-stream" + "\r\n" + "\r\n" + certificate + "\r\n" +
          "--" + boundary1 + "--" + "\r\n";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/signature", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_MULTIPART + boundary1, content, "SignWithCert", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                string s = getJsonStringValue(response, hash);
                if (s == null) return SERVER_ERROR;

                signature = s;

                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Signs several digests in one certificate-based request. On success signatures[i] holds the
    /// value keyed by hashes[i], and the same PIN counter rules as the single-digest methods apply.
    /// </summary>
    public static uint signMulti(string servAddr, string cardno, string pin,
        string hashType, string[] hashes, string certificate,
        ref string[] signatures, ref string serverErrorCode) {

      string boundary1 = (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8");

      string content = "--" + boundary1 + "\r\n" +
        "Content-Disposition: form-data; name=\"req\"; filename=\"blob\"" + "\r\n" +
        "Content-Type: application/json\r\n\r\n" + "{";
      if (pin != null) content += "\"pin\":\"" + encodeJsonString(pin) + "\",";
      content += "\"keyalg\":\"RSA\",\"digesttype\":\"" + encodeJsonString(hashType) + "\",\"digests\":[";
      // Each digest is quoted and followed by a comma; the trailing comma is removed below.
      foreach (string h in hashes) {
        content += "\"" + encodeJsonString(h) + "\",";
      }
      // ["h1","h2"] becomes "digests":["h1","h2"]; an empty hashes array gives "digests":[].
      content = content.TrimEnd(new Char[] { ',' });
      content += "]}\r\n" +
          "--" + boundary1 + "\r\n" +
          "Content-Disposition: form-data; name=\"certificate\"; filename=\"blob\"" + "\r\n" +
          "Content-Type: application/octet-stream" + "\r\n" + "\r\n" + certificate + "\r\n" +
          "--" + boundary1 + "--" + "\r\n";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates/signature", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_MULTIPART + boundary1, content, "SignMulti", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                // The array is sized to hashes, so results stay index-aligned with the input
                // digests.
                signatures = new string[hashes.Length];
                for (int i = 0; i < hashes.Length; i++) {
                  signatures[i] = getJsonStringValue(response, hashes[i]);
                  if (signatures[i] == null) {
                    // One missing signature discards all of them and fails the whole call.
                    signatures = null;
                    return SERVER_ERROR;
                  }
                }
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Decrypts a cryptogram with the private key that belongs to the given public key. On success
    /// message receives the server's result message, and the PIN counters follow the same rules as
    /// signing.
    /// </summary>
    public static uint decrypt(string servAddr, string cardno, string pin,
        string cipheralgorithm, string cryptogram, string pubKey,
        ref string message, ref string serverErrorCode) {

      string boundary1 = (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8");

      string content = "--" + boundary1 + "\r\n" +
        "Content-Disposition: form-data; name=\"req\"; filename=\"blob\"" + "\r\n" +
        "Content-Type: application/json\r\n\r\n" + "{";
      if (pin != null) content += "\"pin\":\"" + encodeJsonString(pin) + "\",";
      // The request JSON carries the algorithm name and the cryptogram text exactly as given,
      // escaped only for JSON.
      content += "\"cipheralgorithm\":\"" + encodeJsonString(cipheralgorithm) + "\",\"cryptogram\":\"" + encodeJsonString(cryptogram) + "\"}\r\n" +
          "--" + boundary1 + "\r\n" +
          "Content-Disposition: form-data; name=\"publickey\"; filename=\"blob\"" + "\r\n" +
          "Content-Type: application/octet-stream" + "\r\n" + "\r\n" + pubKey + "\r\n" +
          "--" + boundary1 + "--" + "\r\n";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys/decrypt", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_MULTIPART + boundary1, content, "Decrypt", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                // An empty or missing result message counts as failure even though the task
                // succeeded.
                if (response == null) return SERVER_ERROR;
                if (response == "") return SERVER_ERROR;

                // message is assigned only when the card is in the cache.
                message = response;
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Uploads a certificate PEM to the card. On success it adds the certificate to the cached card
    /// and registers it through CloudData.cspRegisterCertificate.
    /// </summary>
    public static uint addCertificate(string servAddr, string cardno,
        string certificate, ref string serverError) {

      string boundary1 = (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8") + (new Random()).Next().ToString("D8");

      string formDataName = "certificate";
      string formDataFileName = "blob";
      try {
        // The upload's file name is the certificate's hash string plus ".crt"; any failure to
        // parse the PEM keeps the name "blob".
        formDataFileName = CloudData.X509CertificatePem2Obj(certificate).GetCertHashString() + ".crt";
      }
      catch {
      }

      string content = "--" + boundary1 + "\r\n" +
          "Content-Disposition: form-data; name=\"" + formDataName + "\"; filename=\"" + formDataFileName + "\"" + "\r\n" +
          "Content-Type: application/octet-stream" + "\r\n" + "\r\n" + certificate + "\r\n" +
          "--" + boundary1 + "--" + "\r\n";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/certificates", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_MULTIPART + boundary1, content, "AddCert", ref response);

      // Nothing is cached or registered unless the server reports success.
      if (error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);
          if (card != null) {
            card.addCert(certificate);
          }
          // Registration happens even when the card is not in the cache.
          CloudData.cspRegisterCertificate(certificate);
        }
      }
      else {
        serverError = response;
      }

      return error;
    }

    /// <summary>
    /// Asks the server to generate a key pair on the card. Only RSA is accepted, with keyParam as
    /// the key size. The single public-key PEM from the reply is returned and added to the cached
    /// card.
    /// </summary>
    public static uint generateKeyPair(string servAddr, string cardno, string pin,
        string keyType, string keyParam,
        ref string pubKey, ref string serverErrorCode) {

      string content = "{";
      if (pin != null) content += "\"pin\":\"" + encodeJsonString(pin) + "\",";
      content += "\"keyalg\":\"" + encodeJsonString(keyType) + "\",\"keyparams\":[{";
      // With keyParam "2048" and no pin the body is
      // {"keyalg":"RSA","keyparams":[{"keysize":2048}]}. keyParam is inserted unquoted and
      // unescaped, so it must be a bare number.
      if (keyType == KEY_TYPE_RSA)
        content += "\"keysize\":" + keyParam + "}]";
      else
        return SERVER_INTERNAL_ERROR;

      content += "}";

      string response = null;
      // The result is asked for as multipart because the public key comes back as a PEM block.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_MULTIPART,
          CONTENT_TYPE_JSON, content, "GenKeyPair", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                string[] r = getPems(PEM_PUBKEY_BEGIN, PEM_PUBKEY_END, response);
                if (r == null) return SERVER_ERROR;
                // The reply must hold exactly one public-key PEM; zero or several fail the call
                // and leave pubKey unchanged.
                if (r.Length != 1) return SERVER_ERROR;

                pubKey = r[0];

                // The key is cached only when the card is found, and pubKey is set only in that
                // case too.
                card.addPublicKey(r[0]);
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Deletes the key pair chosen by the public key's fingerprint. On success it also removes the
    /// key and its certificate from the cache and unregisters that certificate.
    /// </summary>
    public static uint deleteKeyPair(string servAddr, string cardno, string pin,
        string pubKey, ref string serverErrorCode) {

      string response = null;
      // The key is addressed by the fingerprint query parameter that CloudData.getPemFingerprint
      // computes from the PEM.
      string delcmd = servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/keys?fingerprint=" + CloudData.getPemFingerprint(pubKey);
      // A DELETE carries no body here, so the PIN travels form-encoded in the query string.
      if (pin != null) delcmd = delcmd + "&pin=" + encodeFormValue(pin);

      uint error = serverCommand(delcmd, HTTP_METHOD_DELETE,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, null, "DelKeyPair", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                // On success the cached key is removed and the PIN counter is reset to its
                // maximum.
                card.removePubKey(pubKey);
                card.pin_count = card.max_pin_count;
                // The certificate bound to the same key is looked up by the public key, then
                // dropped from the card and unregistered.
                string cert = card.getCertWithPubKey(pubKey);
                if (cert != null) {
                  card.removeCert(cert);
                  CloudData.cspUnregisterCertificate(cert);
                }
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Initializes a card with a first PIN and PUK via PUT to the card URL. On success the card is
    /// marked initialized and both retry counters are set to their maximums.
    /// </summary>
    public static uint initCard(string servAddr, string cardno,
        string puk, string pin, ref string serverErrorCode) {
      // Both values are required here and sent even when null, as empty strings.
      string content = "{\"pin\":\"" + encodeJsonString(pin) + "\",\"puk\":\"" + encodeJsonString(puk) + "\"}";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno, HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "InitCard", ref response);

      if (error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);
          if (card != null) {
            // These are the same flags that listCards sets for an initialized card.
            card.tokenFlags |= (uint)(SoftcardData.Flags.TOKEN_FLG_TOKEN_INITIALIZED | SoftcardData.Flags.TOKEN_FLG_USER_PIN_INITIALIZED);

            card.pin_count = card.max_pin_count;
            card.puk_count = card.max_puk_count;
          }
        }
      }
      else {
        // Failure codes, including PIN or PUK ones, only pass the server text back and leave the
        // counters alone.
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Changes the PIN using the current one. Success and PIN failures update the cached PIN
    /// counter just as the signing methods do.
    /// </summary>
    public static uint changePin(string servAddr, string cardno,
        string oldPin, string newPin, ref string serverErrorCode) {
      // The body has the fields pin and newpin; resetPin uses the same URL with newpin and puk
      // instead.
      string content = "{\"pin\":\"" + encodeJsonString(oldPin) + "\",\"newpin\":\"" + encodeJsonString(newPin) + "\"}";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/pin", HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "ChangePin", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Changes the PUK using the current one. Only the PUK counter is updated: reset on success,
    /// zeroed when locked, parsed or decremented on a wrong PUK.
    /// </summary>
    public static uint changePuk(string servAddr, string cardno,
        string oldPuk, string newPuk, ref string serverErrorCode) {
      string content = "{\"puk\":\"" + encodeJsonString(oldPuk) + "\",\"newpuk\":\"" + encodeJsonString(newPuk) + "\"}";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/puk", HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "ChangePuk", ref response);

      if (error == SERVER_PUK_LOCKED || error == SERVER_INVALID_PUK || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                card.puk_count = card.max_puk_count;
                break;

              case SERVER_PUK_LOCKED:
                card.puk_count = 0;
                break;

              case SERVER_INVALID_PUK:
                try {
                  // The remaining-attempts detail is parsed as for the PIN, e.g. "4" sets
                  // puk_count to 4.
                  card.puk_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.puk_count > 0) card.puk_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Sets a new PIN by authorizing with the PUK. Success restores both counters; PUK failures
    /// update only puk_count.
    /// </summary>
    public static uint resetPin(string servAddr, string cardno,
        string puk, string newPin, ref string serverErrorCode) {
      string content = "{\"newpin\":\"" + encodeJsonString(newPin) + "\",\"puk\":\"" + encodeJsonString(puk) + "\"}";

      string response = null;
      // Same endpoint as changePin; the server tells the two apart by the puk field in the body.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/pin", HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "ResetPin", ref response);

      if (error == SERVER_PUK_LOCKED || error == SERVER_INVALID_PUK || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                card.puk_count = card.max_puk_count;
                // A successful reset also unlocks the PIN, so its counter goes back to the maximum
                // as well.
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PUK_LOCKED:
                // A locked PUK leaves pin_count as it was.
                card.puk_count = 0;
                break;

              case SERVER_INVALID_PUK:
                try {
                  card.puk_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.puk_count > 0) card.puk_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Personalizes a card by binding it to an identity, using a personalization code,
    /// identity-provider name, user ID and password. The optional label and email are included only
    /// when non-null. The cache is not updated.
    /// </summary>
    public static uint personalizeCard(string servAddr, string cardno,
          string personalizationCode, string cardLabel, string idpName,
          string email, string userId, string userPassword,
          ref string serverErrorCode) {
      // The four required fields are always present; a null value is sent as an empty string.
      string content = "{\"code\":\"" + encodeJsonString(personalizationCode) + "\",\"identityid\":\"" +
        encodeJsonString(userId) + "\",\"identityprovider\":\"" + encodeJsonString(idpName) + "\",\"password\":\"" + encodeJsonString(userPassword) + "\"";
      if (cardLabel != null) {
        content = content + ",\"label\":\"" + encodeJsonString(cardLabel) + "\"";
      }
      if (email != null) {
        content = content + ",\"email\":\"" + encodeJsonString(email) + "\"";
      }
      content += "}";

      string response = null;
      // Goes to the identities prefix rather than the cards prefix.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX_PERSONALIZE + cardno, HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "PersonalizeCard", ref response);

      if (error != SERVER_OK) {
        serverErrorCode = response;
      }

      return error;
    }


    /// <summary>
    /// Shorter personalization variant that sends only the code and, when given, the label, to the
    /// same identities endpoint.
    /// </summary>
    public static uint personalizeCard2(string servAddr, string cardno,
          string cardCode, string cardLabel, ref string serverErrorCode) {
      string content = "{\"code\":\"" + encodeJsonString(cardCode) + "\"";

      if (cardLabel != null) {
        content = content + ",\"label\":\"" + encodeJsonString(cardLabel) + "\"";
      }
      content += "}";

      string response = null;
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX_PERSONALIZE + cardno, HTTP_METHOD_PUT,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "PersonalizeCard2", ref response);

      if (error != SERVER_OK) {
        serverErrorCode = response;
      }

      return error;
    }

    /// <summary>
    /// Checks a PIN without any other operation and keeps the cached PIN counter in step with the
    /// result.
    /// </summary>
    public static uint verifyPin(string servAddr, string cardno,
        string pin, ref string serverErrorCode) {
      string content = "{\"pin\":\"" + encodeJsonString(pin) + "\"}";

      string response = null;
      // POSTs the PIN in a JSON body to the card's verifyPin endpoint; the task result is handled
      // by serverCommand like any other command.
      uint error = serverCommand(servAddr + URL_CARD_SERVICE_PREFIX_SUFFIX + cardno + "/verifyPin", HTTP_METHOD_POST,
          CloudData.cloud_access_token, CloudData.cloud_refresh_access_token,
          ACCEPT_JSON,
          CONTENT_TYPE_JSON, content, "VerifyPin", ref response);

      if (error == SERVER_PIN_LOCKED || error == SERVER_INVALID_PIN || error == SERVER_OK) {
        lock (CloudData.cs) {
          SoftcardData card = getSoftCard(cardno);

          if (card != null) {
            switch (error) {
              case SERVER_OK:
                card.pin_count = card.max_pin_count;
                break;

              case SERVER_PIN_LOCKED:
                card.pin_count = 0;
                break;

              case SERVER_INVALID_PIN:
                try {
                  // A numeric detail such as "1" sets the remaining count; anything else lowers it
                  // by one, stopping at 0.
                  card.pin_count = Byte.Parse(response);
                }
                catch (Exception) {
                  if (card.pin_count > 0) card.pin_count--;
                }
                break;
            }
          }
        }
      }
      else {
        serverErrorCode = response;
      }

      return error;
    }
  }
}
