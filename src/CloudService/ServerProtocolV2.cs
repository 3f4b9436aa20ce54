/*
 * Wraps the REST calls to an identity provider and a remote card service: password login, token
 * refresh and revocation, listing cards, keys and certificates, and PIN-protected signing,
 * decryption, key, certificate, PIN and PUK operations. Most operations build a URL and often a
 * hand-written JSON body, send it through DoHttpReq directly or through DoHttpReqTask when guiCall
 * is true, and turn the HTTP status and server message into an ErrorCodes value via
 * scs2Error2Error. Results update the matching SoftcardData in CloudData under the CloudData.cs
 * lock. The shared client scs2 is created by serverLoginCas5 and dropped by a successful
 * serverLogoutCas5, so card calls belong between the two. serverGetTime caches the server clock
 * for SAD signing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;

using System.Threading;
using System.Threading.Tasks;

using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Web; 
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;

using System.Windows.Forms;

namespace CloudService
{
	//***********************************************************

	static class ServerProtocolV2
	{
        //************************************
        [DllImport("Kernel32")]
        public static extern long GetTickCount64();

        //************************************
        private const string URL_CARD_SERVICE_SAD_INFKEY = "/infrastructureKey";
        /// <summary>
        /// Both SAD paths are appended to the SAD service address after "/" and the card number,
        /// with no "/cards" segment in between.
        /// </summary>
        private const string URL_CARD_SERVICE_SAD_SIGN = "/signature";
 
        /// <summary>
        /// The token endpoint is shared by password login and token refresh; both post form-encoded
        /// bodies assembled from the fragments below.
        /// </summary>
        private const string URL_IDP_ACCESS_TOKEN = "/oauth2.0/accessToken";
        /// <summary>
        /// Password-grant fragments. serverLoginCas5 percent-escapes only the user name and
        /// password; the client id is inserted as it is.
        /// </summary>
        private const string URL_IDP_ACCESS_TOKEN_BODY_P1 = "grant_type=password&client_id=";
        private const string URL_IDP_ACCESS_TOKEN_BODY_P2 = "&username=";
        private const string URL_IDP_ACCESS_TOKEN_BODY_P3 = "&password=";
		/// <summary>
		/// Refresh-grant fragments. The "&amp;client_secret=" fragment is also reused by the
		/// password login body, which sends the client secret as well.
		/// </summary>
		private const string URL_IDP_REFRESH_TOKEN_BODY_P1 = "grant_type=refresh_token&client_id=";
		private const string URL_IDP_REFRESH_TOKEN_BODY_P2 = "&client_secret=";
		private const string URL_IDP_REFRESH_TOKEN_BODY_P3 = "&refresh_token=";

		/// <summary>
		/// Revocation endpoint. The body carries the access token and, when present, a second token
		/// field holding the refresh token; the call authenticates with HTTP Basic client
		/// credentials instead of a bearer token.
		/// </summary>
		private const string URL_IDP_REVOKE_TOKEN = "/oauth2.0/revoke";
        private const string URL_IDP_REVOKE_TOKEN_BODY_P1 = "token=";
		private const string URL_IDP_REVOKE_TOKEN_BODY_P2 = "&token=";

		/// <summary>
		/// Appended straight to the identity server address with no separating slash, so the
		/// address passed to serverGetTime needs its own trailing slash for a well-formed URL.
		/// </summary>
		private const string URL_IDP_TIME = "minevel/api/time";

		/// <summary>
		/// Content type for the three identity-provider calls (login, refresh, revoke);
		/// card-service calls send "application/json" instead.
		/// </summary>
		private const string CONTENT_TYPE_CAS = "application/x-www-form-urlencoded";

        /// <summary>
        /// Seconds. serverLoginCas5 reports this as ticketTimeOut when the login response has no
        /// expires_in or one that int.Parse rejects.
        /// </summary>
        private const int IDP_TICKET_TIMEOUT_DEFAULT = 900;  // default value of token validity

        /// <summary>
        /// Session client shared by every call after login. serverLoginCas5 replaces it each time
        /// and serverLogoutCas5 disposes and clears it after a successful revoke; a card call made
        /// while it is null makes cli.SendAsync throw, and DoHttpReq's generic catch turns that
        /// into VSCR_ERROR with the exception text in response.
        /// </summary>
        private static HttpClient scs2 = null;

        //************************************
        private static uint scs2Error2Error(HttpStatusCode hstat, string response)
        {
            // Status 200 is success and 401 is an authentication failure whatever the body says;
            // every other status is resolved from the JSON "message" field below.
            if (hstat == HttpStatusCode.OK)
                return ErrorCodes.VSCR_SUCCESS;

            if (hstat == HttpStatusCode.Unauthorized)
                return ErrorCodes.VSCR_AUTH;

            // The message is split on spaces. With three or more words the second word is tried
            // first, e.g. "A B C" tries "B"; if that maps only to SERVER_INTERNAL_ERROR, the first
            // word "A" decides instead.
            string message = CloudData.jsonGetStringValue(response, "message");
            if (message != null)
            {
                string[] messageStringParts = message.Split(' ');
                if (messageStringParts.Length > 2)
                {
                    uint err2 = ServerProtocol.serverError2Error(messageStringParts[1]);
                    if (err2 != ServerProtocol.SERVER_INTERNAL_ERROR)
                        return err2;
                }
                // With two words or fewer only the first word is mapped. A body without a
                // "message" field returns the raw HTTP status as the code, e.g. 404 becomes 404.
                return ServerProtocol.serverError2Error(messageStringParts[0]);
            }
            else
                return (uint)hstat;
        }

        //************************************
        private static uint DoHttpReqTask(HttpClient cli, string url, string method, string token, string body, string bodyType, string funcName, ref string response)
        {
            // Defaults kept when the wait times out: the result stays VSCR_ERROR and response
            // becomes "<funcName>: timeout".
            string respLocal = "";
            uint ret = ErrorCodes.VSCR_ERROR;

            // The request runs on a thread-pool task that writes into a captured local, because a
            // lambda cannot capture a ref parameter. The local is copied to response only after
            // the task has finished.
            Task<uint> t = Task<uint>.Factory.StartNew(() => DoHttpReq(cli, url, method, token, body, bodyType, funcName, ref respLocal));

            // Waits at most ServerProtocol.HTTP_TIMEOUT milliseconds. On timeout nothing cancels
            // the task; it keeps running until the client's own timeout ends it, and its result
            // and respLocal are ignored.
            if (!t.Wait(ServerProtocol.HTTP_TIMEOUT))
            {
                response = funcName + ": timeout";
            }
            else
            {
                // Reading t.Result cannot block here because Wait already returned true.
                ret = t.Result;
                response = respLocal;
            }

            return ret;
        }

        //************************************
        private static uint DoHttpReq(HttpClient cli, string url, string method, string token, string body, string bodyType, string funcName, ref string response)
        {
            // Stays VSCR_ERROR on every exception path unless a branch below has already set
            // another code.
            uint ret = ErrorCodes.VSCR_ERROR;
            try
            {
                // Only the request message is disposed here; the HttpClient belongs to the caller
                // and stays alive.
                using (HttpRequestMessage req = new HttpRequestMessage())
                {
                    req.RequestUri = new Uri(url);

                    // Only these four verb strings are accepted. Any other value sets
                    // VSCR_NOSUCHFILE and throws; the generic catch below keeps that code and puts
                    // "unknown method ..." into response.
                    if (method == "GET")
                        req.Method = HttpMethod.Get;
                    else if (method == "POST")
                        req.Method = HttpMethod.Post;
                    else if (method == "PUT")
                        req.Method = HttpMethod.Put;
                    else if (method == "DELETE")
                        req.Method = HttpMethod.Delete;
                    else
                    {
                        ret = ErrorCodes.VSCR_NOSUCHFILE;
                        throw new Exception("unknown method " + method);
                    }

                    // Every request asks for JSON, US English and UTF-8, whatever the endpoint.
                    req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    req.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
                    req.Headers.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                    // A null token sends no Authorization header, as for login, refresh, time and
                    // version. The funcName "LogoutCAS" selects the Basic scheme, with token
                    // already holding base64 client credentials; every other caller gets Bearer.
                    if (token != null)
                    {
                        if (funcName == "LogoutCAS")
                            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
                        else
                            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }

                    // A null body sends no content, and bodyType is then never read, so it may be
                    // null as well.
                    if (body != null)
                    {
                        // The multipart branch only works for funcName "addCertificate". It wraps
                        // body as a text/plain part named "certificate" with file name
                        // certificate.pem, and MultipartFormDataContent generates its own
                        // boundary. Any other multipart caller gets VSCR_NOSUCHFILE and a request
                        // with no content, and the status mapping after the send replaces that
                        // code.
                        if (bodyType.StartsWith("multipart/form-data; boundary="))
                        {
                            if (funcName == "addCertificate")
                            {
                                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                                
                                multiContent.Add(content: new StringContent(body, 
                                    Encoding.UTF8, "text/plain"), name: "certificate", fileName: "certificate.pem");
                                
                                req.Content = multiContent;
                            }
                            else
                                ret = ErrorCodes.VSCR_NOSUCHFILE;
                        }
                        else
                            req.Content = new StringContent(body, Encoding.UTF8, bodyType);
                    }

                    using (HttpResponseMessage rsp = cli.SendAsync(req, HttpCompletionOption.ResponseContentRead).GetAwaiter().GetResult())
                    {
                        response = rsp.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                        // Only bodies starting with "{" are compacted by
                        // CloudData.jsonRemoveWhitespaces; arrays and plain text are passed on
                        // unchanged.
                        if (response != null)
                        {
                            if (response.StartsWith("{"))
                                response = CloudData.jsonRemoveWhitespaces(response);
                        }

                        // The mapped code reflects only the status and message, not whether the
                        // body holds the expected fields, so every caller still checks the values
                        // it reads.
                        ret = scs2Error2Error(rsp.StatusCode, response);
                    }
                }
            }
            catch (HttpException ex)
            {
                // Each catch keeps ret as it was before the failure, usually VSCR_ERROR, and
                // prefixes the message with funcName, so callers can log it or return it as
                // serverErrorCode.
                response = funcName + ": " + ex.ErrorCode.ToString() + " - " + ex.Message;
            }
            catch (WebException ex)
            {
                response = funcName + ": " + ex.Message;
            }
            catch (Exception ex)
            {
                // The inner message is appended after a semicolon because HttpClient wraps the
                // underlying socket or TLS failure in an outer HttpRequestException.
                response = funcName + ": " + ex.Message;
                if (ex.InnerException != null)
                    response = response + ";" + ex.InnerException.Message;
            }

            return ret;
        }

        //************************************
        private static HttpClient getCli()
        {
            // Uses the proxy from ServerProtocol.getConfigProxy when one is configured.
            // disposeHandler is true, so the handler and its proxy are released together with the
            // client.
            WebProxy proxy = ServerProtocol.getConfigProxy();
            HttpClient cli = null;

            if (proxy != null)
                cli = new HttpClient(new HttpClientHandler() { Proxy = proxy }, true);
            else
                cli = new HttpClient();

            // This timeout equals the wait in DoHttpReqTask, so a request that outlives the task
            // wait is eventually aborted by HttpClient itself.
            cli.Timeout = TimeSpan.FromMilliseconds(ServerProtocol.HTTP_TIMEOUT);

            return cli;
        }

        //************************************
        public static string serverGetSSDVersion(string servAddr)
        {
            // Uses a throwaway client instead of scs2, so it works before login. The status code
            // is discarded: the caller receives the raw body, or the timeout or exception text.
            string response = null;

            using (HttpClient cli = getCli())
            {
                DoHttpReqTask(cli, servAddr, "GET", null, null, null, "GetSSDVersion", ref response);
            }

            return response;
        }

        //************************************
        private static long idpTicks = 0;
        /// <summary>
        /// idpTicks is the GetTickCount64 reading taken when idpTime was fetched; together they let
        /// the current server time be extrapolated without a request. idpTime 0 means nothing is
        /// cached.
        /// </summary>
        private static long idpTime = 0; // SAD time in milliseconds
        /// <summary>
        /// One hour in milliseconds; e.g. a tick difference of 3,600,001 clears the cache and
        /// forces a new fetch.
        /// </summary>
        private const long IDP_TIME_CACHE_CLEAR = 3600000; // 60 minutes difference to clear cache

        /// <summary>
        /// Puts the server time into currentTime, either fetched from the identity server or
        /// derived from the cache. guiCall selects the time-bounded task path, and both paths use
        /// scs2, so a login must come first.
        /// </summary>
        private static uint serverGetTime(bool guiCall, string servAddr, ref long currentTime, ref string serverErrorCode)
        {
            serverErrorCode = null;
            // Computed once before the cache check, so the same difference drives both the expiry
            // test and the extrapolation below.
            long tickDiff = (GetTickCount64() - idpTicks);
            uint err = ErrorCodes.VSCR_ERROR;

            // Only a populated cache can expire; once cleared, the following block refetches in
            // the same call.
            if ((idpTime != 0) && (tickDiff > IDP_TIME_CACHE_CLEAR))
            {
                idpTime = 0;
                MainForm.log.Log(false, "SAD time cache cleared", true);
            }

            if (idpTime == 0)
            {
                MainForm.log.Log(true, "IDP->getTime ...", true);
                int ticks = Environment.TickCount;

                string response = null;
                // The time request carries no token, but it still goes through the shared session
                // client.
                if (guiCall)
                    err = DoHttpReqTask(scs2, servAddr + URL_IDP_TIME, "GET", null, null, null, "getTime", ref response);
                else
                    err = DoHttpReq(scs2, servAddr + URL_IDP_TIME, "GET", null, null, null, "getTime", ref response);

                string currTime = "";
                if (err == ErrorCodes.VSCR_SUCCESS)
                {
                    // The "currentTime" string is converted by Sad.getSadTime. A result of 0
                    // counts as unparseable and becomes VSCR_ERROR, with the whole response kept
                    // in serverErrorCode.
                    currTime = CloudData.jsonGetStringValue(response, "currentTime");
                    currentTime = Sad.getSadTime(currTime);
                    if (currentTime == 0)
                    {
                        err = ErrorCodes.VSCR_ERROR;
                        serverErrorCode = "getTime invalid currentTime value: " + response;
                    }
                }
                else
                    serverErrorCode = response;

                string msg = "IDP->getTime";
                if (err == ErrorCodes.VSCR_SUCCESS)
                {
                    // Only a successful fetch fills the cache. Failures leave idpTime at 0, so the
                    // next call tries the server again.
                    idpTime = currentTime;
                    idpTicks = GetTickCount64();
                    msg = msg + "ok. time: " + currTime + "(" + currentTime + ")";
                }
                else
                {
                    msg = msg + "error: " + ServerProtocol.error2txt(err);
                    if (serverErrorCode != null)
                        msg = msg + ";" + serverErrorCode;
                }

                MainForm.log.Log(false, msg, ticks, true);
            }
            else
            {
                // Cached server time plus local milliseconds elapsed, e.g. idpTime 1,000,000
                // cached 2,500 ms ago gives 1,002,500; the sum then goes through the long overload
                // of Sad.getSadTime.
                currentTime = tickDiff + idpTime;
                currentTime = Sad.getSadTime(currentTime);
                MainForm.log.Log(false, "SAD time from cache. time: " + currentTime + ". set " + (tickDiff/1000).ToString()
                        + " secs ago", true);
                err = ErrorCodes.VSCR_SUCCESS;
            }

            return err;
        }



        //*********** Cas 5

        public static uint serverLoginCas5(string servAddr, string clientID, string clientSecret,
            string userName, string userPassword, ref string token, ref string refreshToken,
            ref int ticketTimeOut, ref string errorText)
        {
            string tokenRsp = "";
            errorText = null;

            // Every login starts with a new session client and disposes any previous one, so the
            // proxy configuration is read again on each login.
            if (scs2 != null)
            {
                scs2.Dispose();
                scs2 = null;
            }
            scs2 = getCli();

            MainForm.log.Log(true, "logging in. user: " + userName + " ...", true);
            uint ret;
            int ticks = Environment.TickCount;

            // Form body: grant_type=password&client_id=…&client_secret=…&username=…&password=….
            // Only the user name and password are percent-escaped.
            string body = URL_IDP_ACCESS_TOKEN_BODY_P1 + clientID + URL_IDP_REFRESH_TOKEN_BODY_P2 + 
                clientSecret + URL_IDP_ACCESS_TOKEN_BODY_P2 + Uri.EscapeDataString(userName)
                + URL_IDP_ACCESS_TOKEN_BODY_P3 + Uri.EscapeDataString(userPassword);

            // Bounded by HTTP_TIMEOUT. On failure the raw response or timeout text goes back to
            // the caller in errorText.
            ret = DoHttpReqTask(scs2, servAddr + URL_IDP_ACCESS_TOKEN, "POST", null, body, CONTENT_TYPE_CAS, "LoginCAS", ref tokenRsp);

            if (ret != ErrorCodes.VSCR_SUCCESS)
            {
                MainForm.log.Log(false, "... login failed(" + ret.ToString() + "). error: " + tokenRsp, ticks, true);
                errorText = tokenRsp;
                return ret;
            }

            // A successful status without access_token returns VSCR_PARSE. token is left null, and
            // errorText is not set on this path.
            token = CloudData.jsonGetStringValue(tokenRsp, "access_token");

            if (token == null)
            {
                MainForm.log.Log(false, "... login failed. error: access_token not found;" + tokenRsp, ticks, true);
                return ErrorCodes.VSCR_PARSE;
            }

            // expires_in defaults to 900 seconds. A value int.Parse rejects, e.g. "3600.5", keeps
            // the default instead of failing the login.
            ticketTimeOut = IDP_TICKET_TIMEOUT_DEFAULT;
            string tmp = CloudData.jsonGetStringValue(tokenRsp, "expires_in");
            if (tmp != null)
            {
                try
                {
                    ticketTimeOut = int.Parse(tmp);
                }
                catch { }
            }
            // refresh_token may be missing, which sets refreshToken to null; logout then revokes
            // only the access token.
            refreshToken = CloudData.jsonGetStringValue(tokenRsp, "refresh_token");

            MainForm.log.Log(false, "... login ok. token valid for " + ticketTimeOut + " secs", ticks, true);

            return ErrorCodes.VSCR_SUCCESS;
        }

        //*********** Cas 5

        public static uint serverRefreshToken(string servAddr, string clientID, string clientSecret,
			string refreshToken, ref string token, ref int ticketTimeOut)
		{
			string tokenRsp = "";
            // Snapshot of the referenced token taken before the lock, so it can be compared once
            // the lock is held.
            string oldToken = string.Copy(token);
            uint ret = ErrorCodes.VSCR_PARSE;
            int ticks = Environment.TickCount;

            // Inside CloudData.cs the refresh runs only if the referenced token still equals the
            // snapshot. If the storage behind token was changed by another thread while this one
            // waited, no request is sent and the result stays VSCR_PARSE.
            lock (CloudData.cs)
            {
                if (oldToken == token)
                {
                    MainForm.log.Log(true, "refreshing token ...", true);

                    // Form body
                    // grant_type=refresh_token&client_id=…&client_secret=…&refresh_token=…, with
                    // none of the values escaped.
                    string body = URL_IDP_REFRESH_TOKEN_BODY_P1 + clientID + URL_IDP_REFRESH_TOKEN_BODY_P2 + 
                            clientSecret + URL_IDP_REFRESH_TOKEN_BODY_P3 + refreshToken;

                    // The HTTP call runs while CloudData.cs is held, so every other method that
                    // locks it waits up to HTTP_TIMEOUT for the refresh.
                    ret = DoHttpReqTask(scs2, servAddr + URL_IDP_ACCESS_TOKEN, "POST", null, body, CONTENT_TYPE_CAS, "RefreshToken", ref tokenRsp);

                    if (ret == ErrorCodes.VSCR_SUCCESS)
                    {
                        string newToken = CloudData.jsonGetStringValue(tokenRsp, "access_token");
                        if (newToken == null)
                        {
                            ret = ErrorCodes.VSCR_PARSE;
                        }
                        else
                        {
                            // The new token is stored before expires_in is parsed. A missing or
                            // non-numeric expires_in therefore returns VSCR_PARSE with token
                            // already replaced and ticketTimeOut unchanged.
                            token = newToken;
                            try
                            {
                                ticketTimeOut = int.Parse(CloudData.jsonGetStringValue(tokenRsp, "expires_in"));
                            }
                            catch
                            {
                                ret = ErrorCodes.VSCR_PARSE;
                            }
                        }
                    }
                }
            }

            // The log call takes ticks, the Environment.TickCount reading from before the lock, so
            // any time spent waiting for the lock is part of the reported call.
            if (ret == ErrorCodes.VSCR_SUCCESS)
			MainForm.log.Log(false, "... token refreshed. new token valid for " + ticketTimeOut + " secs", ticks, true);
            else
                MainForm.log.Log(false, "... refreshing token error: " + ret.ToString(), ticks, true);

            return ret;
		}

        //*********** Cas 5

        public static uint serverLogoutCas5(string servAddr, string clientID, string clientSecret, 
            string token, string refreshToken, ref string errorText)
        {
			// With nothing to revoke, returns success at once, leaving scs2 alive and errorText
			// untouched.
			if ((token == null) && (refreshToken == null))
                return ErrorCodes.VSCR_SUCCESS;

            errorText = null;
            string logoutRsp = "";

            MainForm.log.Log(true, "logging out ...", true);
            uint ret;
            int ticks = Environment.TickCount;

            // A null access token with a non-null refresh token gives "token=&token=<refresh>",
            // because null concatenates as an empty string.
            string body = URL_IDP_REVOKE_TOKEN_BODY_P1 + token;
            if (refreshToken != null)
                body = body + URL_IDP_REVOKE_TOKEN_BODY_P2 + refreshToken;

            // HTTP Basic credentials: base64 of the ASCII string "clientID:clientSecret".
            // DoHttpReq recognizes the "LogoutCAS" name and sends this with the Basic scheme.
            string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes(clientID + ":" + clientSecret));

            ret = DoHttpReqTask(scs2, servAddr + URL_IDP_REVOKE_TOKEN, "POST", basic, body, CONTENT_TYPE_CAS, "LogoutCAS", ref logoutRsp);

            // On failure scs2 is kept, so the session client stays usable, e.g. for another logout
            // attempt.
            if (ret != ErrorCodes.VSCR_SUCCESS)
            {
                MainForm.log.Log(false, "... logging out error: " + logoutRsp, ticks, true);
                errorText = logoutRsp;
                return ret;
            }

			// The shared client is dropped only after a successful revoke; any later card call
			// needs a new login first.
			if (scs2 != null)
			{
				scs2.Dispose();
				scs2 = null;
			}

			MainForm.log.Log(false, "... logged out", ticks, true);

            return ret;
        }

        //*********** Cas 5

        public static uint listCards(bool guiCall, string servAddr, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->listCards ...", true);
            int ticks = Environment.TickCount;

            // Set when a card is skipped as expired or not ACTIVE. It tells a filtered-out list
            // apart from one where every element failed to parse.
            bool ignoredFound = false;
            string response = null;
            uint err;

            // guiCall sends the request through DoHttpReqTask's time-limited wait; otherwise the
            // thread blocks until scs2's own timeout. Every operation below uses the same pattern.
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards?historical=false", "GET", CloudData.cloud_access_token, null, null, "listCards", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards?historical=false", "GET", CloudData.cloud_access_token, null, null, "listCards", ref response);

            // The empty-collection code counts as success with no cards and clears the shared
            // list.
            if (err == ErrorCodes.VSCR_EMPTY_COLLECTION)
            {
                MainForm.log.Log(false, "... SCSCORE->listCards ok. no cards", ticks, true);
                lock (CloudData.cs)
                {
                    CloudData.cloud_cards = null;
                }
                return ErrorCodes.VSCR_SUCCESS;
            }

            if (err != ErrorCodes.VSCR_SUCCESS)
            { 
                string s = "... SCSCORE->listCards error: " + ServerProtocol.error2txt(err);
                if (response != null)
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            // The body is expected to be a JSON array of card objects. An unparseable or empty
            // array is logged as an error, but the call still returns success with cloud_cards
            // cleared.
            string[] cardStrings = CloudData.jsonGetStringTable(response);
            if (cardStrings == null)
            {
                lock (CloudData.cs)
                {
                    CloudData.cloud_cards = null;
                }
                MainForm.log.Log(false, "... SCSCORE->listCards error: " + (ErrorCodes.VSCR_ERROR).ToString() + "; cardStrings == null",
                    ticks, true);
                return ErrorCodes.VSCR_SUCCESS;
            }

            if (cardStrings.Length == 0)
            {
                lock (CloudData.cs)
                {
                    CloudData.cloud_cards = null;
                }
                MainForm.log.Log(false, "... SCSCORE->listCards error: " + (ErrorCodes.VSCR_ERROR).ToString() + "; cardStrings.Length == 0",
                    ticks, true);
                return ErrorCodes.VSCR_SUCCESS;
            }

            // Each element is parsed on its own. A missing or malformed field, such as a validThru
            // that DateTime.Parse rejects or a profile that is not exactly one character, skips
            // only that card.
            List<SoftcardData> cards = new List<SoftcardData>(); ;
            for (int i = 0; i < cardStrings.Length; i++)
            {
                bool expired = false;
                string cardState = "";
                SoftcardData card = new SoftcardData();

                try
                {
                    card.nr = CloudData.jsonGetStringValue(cardStrings[i], "cardno");
                    card.valid = true;
                    card.newCard = false;
                    cardState = CloudData.jsonGetStringValue(cardStrings[i], "status");
                    // validTo holds the short date string in the current culture and is parsed
                    // back below for the expiry test, so both steps depend on the same culture.
                    card.validTo = DateTime.Parse(CloudData.jsonGetStringValue(cardStrings[i], "validThru")).ToShortDateString();
                    card.profileType = Char.Parse(CloudData.jsonGetStringValue(cardStrings[i], "profile"));
                    card.userName = CloudData.jsonGetStringValue(cardStrings[i], "label");
                    bool pinRequired = false;
                    // pinRequired must be readable as a boolean; jsonGetBoolValue returning false
                    // forces the catch and skips the card.
                    if (!CloudData.jsonGetBoolValue(cardStrings[i], "pinRequired", out pinRequired))
                        throw new Exception();

                    // Every listed card counts as personalized. pinRequired true adds SCF_INITPIN
                    // and SCF_PINLOCAL, giving TOKEN_PERSONALIZED | SCF_INITPIN | SCF_PINLOCAL.
                    card.tokenFlags = SoftcardData.TOKEN_PERSONALIZED;
                    if (pinRequired)
                        card.tokenFlags |= SoftcardData.SCF_INITPIN | SoftcardData.SCF_PINLOCAL;
                }
                catch
                {
                    MainForm.log.Log(false, "cards data parse error: " + cardStrings[i], true);
                    continue;
                }

                string s = card.nr + " type:" + card.profileType.ToString() + " valid:" + card.validTo;
                // The comparison uses dates only, so a card valid through today is still kept.
                if (DateTime.Parse(card.validTo) < DateTime.Today)
                {
                    expired = true;
                    s = s + "(expired)";
                }
                s = s + " " + cardState;
                if ((card.tokenFlags & SoftcardData.SCF_INITPIN) == 0)
                    s = s + " pinless";
                MainForm.log.Log(false, s, true);
                // Only unexpired cards whose status is exactly "ACTIVE", case-sensitive, are
                // published. A missing status reads as null and is skipped too.
                if (expired || (cardState != "ACTIVE"))
                {
                    ignoredFound = true;
                    continue;
                }
                cards.Add(card);
            }

            // The whole array is replaced at once, so readers holding the lock see either the old
            // list or the new one. The new SoftcardData objects carry none of the keys or
            // certificates loaded into earlier ones.
            lock (CloudData.cs)
            {
                CloudData.cloud_cards = cards.ToArray();
            }

            MainForm.log.Log(false, "... SCSCORE->listCards ok. cards: " + cards.Count, ticks, true);
            // Reaching zero cards with nothing filtered means every element failed to parse, so
            // the raw response is logged for diagnosis.
            if ((cards.Count == 0) && (!ignoredFound))
                MainForm.log.Log(false, "response: " + response, 0, true);

            return err;
        }

        //************************************
        public static uint listPubKeys(bool guiCall, string servAddr, string cardno, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->listPubKeys(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;

            uint err;
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/keys", "GET", CloudData.cloud_access_token, null, null, "listPubKeys", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/keys", "GET", CloudData.cloud_access_token, null, null, "listPubKeys", ref response);

            if (err != ErrorCodes.VSCR_SUCCESS)
            {
                string s = "... SCSCORE->listPubKeys error: " + ServerProtocol.error2txt(err);
                if (response != null)
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            CloudData.JsonStringMAP[] jsonPubKeys = null;
            // publicKeys is read as a map of key id to base64 value. With no map at all, the
            // card's key lists are cleared and the call still succeeds.
            CloudData.jsonGetStringMap(response, "publicKeys", out jsonPubKeys);
            if (jsonPubKeys == null)
            {
                lock (CloudData.cs)
                {
                    // The card is looked up by number under the lock. An unknown number skips the
                    // update without any error, and the call still returns success.
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        card.public_keys = null;
                        card.public_keys_id = null;
                    }
                }
                MainForm.log.Log(false, "... SCSCORE->listPubKeys(" + cardno + ") returns no keys", ticks, true);
                return ErrorCodes.VSCR_SUCCESS;
            }

            lock (CloudData.cs)
            {
                SoftcardData card = CloudData.getSoftcardByNr(cardno);
                if (card != null)
                {
                    // Keys are rebuilt from scratch: both lists are cleared, then each decodable
                    // entry is added back.
                    card.public_keys = null;
                    card.public_keys_id = null;
                    foreach (CloudData.JsonStringMAP jsonPubKey in jsonPubKeys)
                    {
                        string keyPemString = "";
                        try
                        {
                            // Each value is base64 of UTF-8 PEM text. A CloudData.getPubKeyLen
                            // result of 0 or less skips the key silently, while a decode or parse
                            // exception is logged and skips only that key.
                            keyPemString = Encoding.UTF8.GetString(Convert.FromBase64String(jsonPubKey.value));
                            int keylen = CloudData.getPubKeyLen(keyPemString);
                            if (keylen > 0)
                            {
                                MainForm.log.Log(false, jsonPubKey.id + ": RSA" + keylen, true);
                                card.addPublicKey(keyPemString, jsonPubKey.id);
                            }
                        }
                        catch (Exception ex)
                        {
                            MainForm.log.Log(false, "error parsing key: " + ex.Message + ";id = " + jsonPubKey.id + ";value = " + jsonPubKey.value, true);
                        }
                    }
                }
            }

            // The logged count is the number of entries received, which can exceed the number of
            // keys actually added.
            MainForm.log.Log(false, "... SCSCORE->listPubKeys(" + cardno + ") ok. keys: " + jsonPubKeys.Length, ticks, true);

            return err;
        }

        //************************************
        private static int getCertStatus(string statusText)
        {
            // The caller passes status lower-cased. "valid" must match exactly, while the others
            // match by prefix, so "removed" gives CERT_ST_REMOVED; null or any other text stays
            // CERT_ST_UNKNOWN.
            int status = CertData.CERT_ST_UNKNOWN;

            if (statusText == null)
                return status;

            if (statusText == "valid")
                status = CertData.CERT_ST_VALID;
            else if (statusText.StartsWith("expired"))
                status = CertData.CERT_ST_EXPIRED;
            else if (statusText.StartsWith("revoked"))
                status = CertData.CERT_ST_REVOKED;
            else if (statusText.StartsWith("remove"))
                status = CertData.CERT_ST_REMOVED;
            else if (statusText.StartsWith("suspended"))
                status = CertData.CERT_ST_SUSPENDED;

            return status;
        }

        //************************************
        public static uint listCertificates(bool guiCall, string servAddr, string cardno, char profileType, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->listCertificates(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;

            uint err;
            // The extended response carries the card's key and PIN limits as well as the
            // certificate list, and both are parsed from it below.
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/certificates?extended=true", "GET", CloudData.cloud_access_token, null, null, "listCertificates", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/certificates?extended=true", "GET", CloudData.cloud_access_token, null, null, "listCertificates", ref response);

            if (err != ErrorCodes.VSCR_SUCCESS)
            {
                string s = "... SCSCORE->listCertificates(" + cardno + ") error: " + ServerProtocol.error2txt(err);
                // For SERVER_CARD_EXPIRED the raw response is left out of the log line, but it is
                // still returned in serverErrorCode.
                if ((err != ServerProtocol.SERVER_CARD_EXPIRED) && (response != null))
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            int certs = 0;
            // All parsing, including the X.509 conversion, runs while CloudData.cs is held, so
            // other card operations wait for it.
            lock (CloudData.cs)
            {
                SoftcardData card = CloudData.getSoftcardByNr(cardno);
                if (card != null)
                {
                    try
                    {
                        int tmp = 0;

                        // maxKeysNo is required even for pinless cards. If it is missing, the
                        // throw below makes the whole call return VSCR_ERROR.
                        if (!CloudData.jsonGetIntegerValue(response, "maxKeysNo", out tmp))
                            throw new Exception("invalid 'pinRequired'");
                        // The byte cast keeps only the low 8 bits in the default unchecked
                        // context, e.g. 300 becomes 44. The counters below are cast the same way.
                        card.max_key_count = (byte)tmp;

                        bool pinRequired = false;
                        bool pinRetryUpdated = false;

                        if (!CloudData.jsonGetBoolValue(response, "pinRequired", out pinRequired))
                            throw new Exception("invalid 'pinRequired'");

                        // tokenFlags is overwritten, not merged. A PIN card starts with
                        // SCF_INITPIN alone and gains SCF_PINLOCAL and TOKEN_PERSONALIZED only
                        // when "initialized" is true; a pinless card gets TOKEN_PERSONALIZED
                        // alone.
                        if (pinRequired)
                        {
                            card.tokenFlags = SoftcardData.SCF_INITPIN;

                            // The PIN/PUK length limits are written directly into the card fields
                            // through out parameters.
                            if (!CloudData.jsonGetIntegerValue(response, "maxPinPukLen", out card.max_pin_bytes))
                                throw new Exception("invalid 'maxPinPukLen'");

                            if (!CloudData.jsonGetIntegerValue(response, "minPinPukLen", out card.min_pin_bytes))
                                throw new Exception("invalid 'minPinPukLen'");

                            if (!CloudData.jsonGetIntegerValue(response, "maxPukCounter", out tmp))
                                throw new Exception("invalid 'maxPukCounter'");
                            card.max_puk_count = (byte)tmp;

                            if (!CloudData.jsonGetIntegerValue(response, "maxPinCounter", out tmp))
                                throw new Exception("invalid 'maxPinCounter'");
                            card.max_pin_count = (byte)tmp;

                            // The PIN and PUK counters are read only for an initialized card;
                            // otherwise pin_count and puk_count keep whatever the card object
                            // already held.
                            if (!CloudData.jsonGetBoolValue(response, "initialized", out pinRetryUpdated))
                                throw new Exception("invalid 'initialized'");
                            if (pinRetryUpdated)
                            {
                                if (!CloudData.jsonGetIntegerValue(response, "pukCounter", out tmp))
                                    throw new Exception("invalid 'pukCounter'");
                                card.puk_count = (byte)tmp;

                                if (!CloudData.jsonGetIntegerValue(response, "pinCounter", out tmp))
                                    throw new Exception("invalid 'pinCounter'");
                                card.pin_count = (byte)tmp;

                                card.tokenFlags |= SoftcardData.SCF_PINLOCAL | SoftcardData.TOKEN_PERSONALIZED;
                            }
                        }
                        else
                            card.tokenFlags = SoftcardData.TOKEN_PERSONALIZED;

                        string p = cardno;
                        if (pinRequired)
                        {
                            p = p + " pinRequired";
                            if (pinRetryUpdated)
                                p = p + " initialized pinCounter: " + card.pin_count + " pukCounter: " + card.puk_count;
                        }
                        else
                            p = p + " pinless";
                        MainForm.log.Log(false, p, true);

                        // The certificate lists are cleared before the rebuild, so an exception
                        // that escapes the loop below leaves the card with no certificates and
                        // returns VSCR_ERROR.
                        card.certificates = null;
                        card.certificates_id = null;
                        card.certificatesStatus = null;
                        // "certificates" is a nested JSON array read out as a string and split
                        // into one object per certificate; null means there are none.
                        string[] certsArray = CloudData.jsonGetStringTable(CloudData.jsonGetStringValue(response, "certificates"));
                        if (certsArray != null)
                        {
                            foreach (string cert in certsArray)
                            {
                                string certpem, fingerprint, status;
                                try
                                {
                                    // The certificate field holds base64 of ASCII PEM text. A bad
                                    // encoding, or a missing fingerprint or status, skips only
                                    // that entry after logging it.
                                    certpem = Encoding.ASCII.GetString(Convert.FromBase64String(CloudData.jsonGetStringValue(cert, "certificate")));
                                    fingerprint = CloudData.jsonGetStringValue(cert, "fingerprint");
                                    status = CloudData.jsonGetStringValue(cert, "status");
                                    if ((fingerprint == null) || (status == null))
                                        throw new Exception();
                                }
                                catch
                                {
                                    MainForm.log.Log(false, "... SCSCORE->listCertificates(" + cardno + ") error: certificate parse: " + cert, true);
                                    continue;
                                }

                                // Entries whose PEM does not convert to an X509Certificate2 are
                                // dropped here without a log line.
                                X509Certificate2 certx509 = CloudData.x509CertificatePem2Obj(certpem);

                                if (certx509 != null)
                                {
                                    int certstatus = getCertStatus(status.ToLower());
                                    // An unknown status falls back to the certificate's own end
                                    // date, e.g. NotAfter yesterday in UTC gives CERT_ST_EXPIRED
                                    // and a future date gives CERT_ST_VALID.
                                    if (certstatus == CertData.CERT_ST_UNKNOWN)
                                    {
                                        MainForm.log.Log(false, "unknown certificate status " + fingerprint + ": " + status, true);
                                        if (certx509.NotAfter.ToUniversalTime() < DateTime.UtcNow)
                                            certstatus = CertData.CERT_ST_EXPIRED;
                                        else
                                            certstatus = CertData.CERT_ST_VALID;
                                    }

                                    // Profile 'Q' cards keep only valid and suspended
                                    // certificates. Other profiles hide only removed ones, so
                                    // their expired and revoked certificates stay in the list.
                                    if (profileType == 'Q')
                                    {
                                        if ((certstatus == CertData.CERT_ST_EXPIRED) ||
                                            (certstatus == CertData.CERT_ST_REVOKED) ||
                                            (certstatus == CertData.CERT_ST_REMOVED))
                                            continue;
                                    }
                                    else
                                    {
                                        if (certstatus == CertData.CERT_ST_REMOVED)
                                            continue;
                                    }

                                    string log = fingerprint + " sn:" + CloudData.getCertSerialNo(certx509, false) + " issuer:\"" + 
                                        CloudData.getCertIssuer(certx509) + "\" type:" + LogClass.certType2txt(CloudData.getCertType(certx509));
                                    log = log + " status:" + status;
                                    MainForm.log.Log(false, log, true);

                                    card.addCert(certpem, fingerprint, certstatus);
                                    certs++;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MainForm.log.Log(false, "... SCSCORE->listCertificates(" + cardno + ") parse error: " + ex.Message + 
                            "; data: " + response, true);
                        return ErrorCodes.VSCR_ERROR;
                    }
                    // certs counts only certificates passed to addCert; with none accepted, all
                    // three lists end as null.
                    if (certs == 0)
                    {
                        card.certificates = null;
                        card.certificates_id = null;
                        card.certificatesStatus = null;
                    }
                }
            }

            MainForm.log.Log(false, "... SCSCORE->listCertificates(" + cardno + ") ok. certs: " + certs, ticks, true);

            // Reached with VSCR_SUCCESS. An unknown card number logs 0 certificates and still
            // succeeds.
            return err;
        }

        //************************************
        public static uint signRSAKey(bool guiCall, string servAddr, string cardno, string pin, 
            string hashType, string hash, string pubKey, ref string signature, ref string serverErrorCode)
        {
            serverErrorCode = null;

            MainForm.log.Log(true, "SCSSIGN->signRSAKey(" + cardno + "," + hashType + ",", false);

            // The card and key lookup here runs without CloudData.cs; only the counter update
            // after the request takes the lock and looks the card up again.
            SoftcardData card = CloudData.getSoftcardByNr(cardno);
            string pubKeyOnCard = null;
            string pubKeyFingerprint = null;
            // The caller's key is resolved to the PEM stored on the card, and that stored form is
            // what gets sent. A missing card, key or fingerprint returns VSCR_NOSUCHFILE before
            // any request.
            if (card != null)
                pubKeyOnCard = card.getPublicKeyOnCard(pubKey);
            if (pubKeyOnCard != null)
                pubKeyFingerprint = card.getPublicKeyFingerprint(pubKeyOnCard);
            if (pubKeyFingerprint == null)
            {
                MainForm.log.Log(false, "\n... SCSSIGN->signRSAKey(" + cardno + ") error: card or key not found", true);
                return ErrorCodes.VSCR_NOSUCHFILE;
            }

            MainForm.log.Log(false, pubKeyFingerprint + ") ...", true);
            int ticks = Environment.TickCount;

            // Hand-built JSON, values inserted as they are, e.g.
            // {"pin":"1234","keyAlgorithm":"RSA","digestType":"SHA256","digests":["ab12"],"publicKey":"<base64
            // PEM>"}. The hash is lower-cased, and the pin entry is omitted when pin is null.
            string reqBodyJson = "{";
            if (pin != null)
                reqBodyJson = reqBodyJson + "\"pin\":\"" + pin + "\",";
            reqBodyJson = reqBodyJson + "\"keyAlgorithm\":\"RSA\",\"digestType\":\"" + hashType + "\",\"digests\":[\"" + hash.ToLower() +
                    "\"],\"publicKey\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(pubKeyOnCard)) + "\"}";

            string response = null;
            uint err;

            // Signing and decryption use the singular "/card/" path, while the card-management
            // calls use "/cards/".
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/card/" + cardno + "/sign-key", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "signRSAKey", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/card/" + cardno + "/sign-key", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "signRSAKey", ref response);

            // Success and the two PIN errors all update the card's remaining PIN tries. Any other
            // error returns the raw response in serverErrorCode and leaves the counter unchanged.
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                lock (CloudData.cs)
                {
                    card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            // A wrong PIN takes the remaining tries from the third word of the
                            // server message, e.g. "A B 2" sets 2. If the message is missing, too
                            // short or not a byte, the known count is decremented, never below 0.
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    // Reports the resulting counter to the caller, e.g. "counter =
                                    // 2".
                                    serverErrorCode = "counter = " + card.pin_count.ToString();
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                string s = "... SCSSIGN->signRSAKey(" + cardno + ") error: " + ServerProtocol.error2txt(err);
                if (response != null)
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            // The response maps each lower-cased digest to its signature, which is returned
            // upper-cased. A missing entry turns the success into VSCR_ERROR.
            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                signature = CloudData.jsonGetStringValue(response, hash.ToLower())?.ToUpper();
                if (signature == null)
                {
                    MainForm.log.Log(false, "... SCSSIGN->signRSAKey(" + cardno + ") error: signature not found", ticks, true);
                    return ErrorCodes.VSCR_ERROR;
                }
            }

            // Reached on success or on a PIN error. A PIN error is still returned as the result,
            // with the counter text added to the log line.
            string m = "... SCSSIGN->signRSAKey(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint signRSACert(bool guiCall, string servAddr, string cardno, string pin, 
            string hashType, string hash, string certificate, ref string signature, ref string serverErrorCode)
        {
            // Wraps the single hash in an array for the batch overload. The first signature is
            // copied back only on success; on failure signature keeps its incoming value.
            string[] signatures = new string[1];
            signatures[0] = signature;

            uint err = signRSACert(guiCall, servAddr, cardno, pin, hashType, new string[] { hash }, certificate, ref signatures, ref serverErrorCode);
            if (err == ErrorCodes.VSCR_SUCCESS)
                signature = signatures[0];

            return err;
        }

        //************************************
        public static uint signRSACert(bool guiCall, string servAddr, string cardno, string pin, 
            string hashType, string[] hashes, string certificate, ref string[] signatures, ref string serverErrorCode)
        {
            serverErrorCode = null;
            // The log line parses the caller's PEM for its serial number before the card checks
            // run.
            MainForm.log.Log(true, "SCSSIGN->signRSACert(" + cardno + "," + hashType + "," + hashes.Length + "," +
                        CloudData.getCertSerialNo(CloudData.x509CertificatePem2Obj(certificate), false) + ") ...", true);

            SoftcardData card = CloudData.getSoftcardByNr(cardno);
            string certOnCard = null;
            string pubKeyFingerprint = null;
            if (card != null)
            {
                // The caller's certificate is matched to the card's stored copy, and the key
                // fingerprint is found through the public key paired with it. Both must exist, or
                // VSCR_NOSUCHFILE is returned without a request.
                certOnCard = card.getCertOnCard(certificate);
                pubKeyFingerprint = card.getPublicKeyFingerprint(card.getPubKeyByCert(certOnCard));
            }
            if ((certOnCard == null) || (pubKeyFingerprint == null))
            {
                MainForm.log.Log(false, "... SCSSIGN->signRSACert(" + cardno + ") error: card, cert or key not found", true);
                return ErrorCodes.VSCR_NOSUCHFILE;
            }

            MainForm.log.Log(false, "sign key: " + pubKeyFingerprint, true);
            int ticks = Environment.TickCount;

            // Digests are each added as "x", followed by a trimmed trailing comma, e.g. two hashes
            // give ["aa","bb"] and none gives []. The stored certificate is sent instead of a
            // public key.
            string reqBodyJson = "{";
            if (pin != null)
                reqBodyJson = reqBodyJson + "\"pin\":\"" + pin + "\",";
            reqBodyJson = reqBodyJson + "\"keyAlgorithm\":\"RSA\",\"digestType\":\"" + hashType + "\",\"digests\":[";
            foreach (string x in hashes)
            {
                reqBodyJson = reqBodyJson + "\"" + x.ToLower() + "\",";
            }
            reqBodyJson = reqBodyJson.TrimEnd(',');
            reqBodyJson = reqBodyJson + "],\"certificate\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certOnCard)) + "\"}";

            string response = null;
            uint err;

            // "/sign" takes the certificate form; "/sign-key", used by signRSAKey, takes a public
            // key.
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/card/" + cardno + "/sign", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "signRSACert", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/card/" + cardno + "/sign", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "signRSACert", ref response);

            // The PIN counter is handled the same way as in signRSAKey, including the third-word
            // rule for a wrong PIN.
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                lock (CloudData.cs)
                {
                    card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    serverErrorCode = "counter = " + card.pin_count.ToString();
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                string s = "... SCSSIGN->signRSACert(" + cardno + ") error: " + ServerProtocol.error2txt(err);
                if (response != null)
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            // Every hash must come back with a signature. One missing entry sets the whole array
            // to null and fails the call, so no partial result reaches the caller.
            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                signatures = new string[hashes.Length];
                for (int i = 0; i < hashes.Length; i++)
                {
                    signatures[i] = CloudData.jsonGetStringValue(response, hashes[i].ToLower())?.ToUpper();
                    if (signatures[i] == null)
                    {
                        signatures = null;
                        MainForm.log.Log(false, "... SCSSIGN->signRSACert(" + cardno + ") error: signature not found", ticks, true);
                        return ErrorCodes.VSCR_ERROR;
                    }
                }
            }

            string m = "... SCSSIGN->signRSACert(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint decryptRSA(bool guiCall, string servAddr, string cardno, string pin, 
            string cipheralgorithm, string cryptogram, string pubKey, ref string message, ref string serverErrorCode)
        {
            serverErrorCode = null;

            MainForm.log.Log(true, "SCSSIGN->decryptRSA(" + cardno + "," + cipheralgorithm + ",", false);

            // The key is resolved and checked exactly as in signRSAKey, and the stored PEM is
            // sent.
            SoftcardData card = CloudData.getSoftcardByNr(cardno);
            string pubKeyOnCard = null;
            string pubKeyFingerprint = null;
            if (card != null)
                pubKeyOnCard = card.getPublicKeyOnCard(pubKey);
            if (pubKeyOnCard != null)
                pubKeyFingerprint = card.getPublicKeyFingerprint(pubKeyOnCard);
            if (pubKeyFingerprint == null)
            {
                MainForm.log.Log(false, "\n... SCSSIGN->decryptRSA(" + cardno + ") error: card or key not found", true);
                return ErrorCodes.VSCR_NOSUCHFILE;
            }

            MainForm.log.Log(false, pubKeyFingerprint + ") ...", true);
            int ticks = Environment.TickCount;

            string reqBodyJson = "{";
            if (pin != null)
                reqBodyJson = reqBodyJson + "\"pin\":\"" + pin + "\",";
            // cryptogram is lower-cased before sending, e.g. "AB01" becomes "ab01"; the pin entry
            // is omitted when pin is null.
            reqBodyJson = reqBodyJson + "\"cipherAlgorithm\":\"" + cipheralgorithm + "\",\"cryptogram\":\"" + cryptogram.ToLower() +
                    "\",\"publicKey\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(pubKeyOnCard)) + "\"}";

            string response = null;
            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/card/" + cardno + "/decrypt-key", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "decryptRSA", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/card/" + cardno + "/decrypt-key", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "decryptRSA", ref response);

            // PIN outcomes update the counter the same way as the signing calls, and
            // serverErrorCode reports "counter = n" for a wrong PIN.
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                lock (CloudData.cs)
                {
                    card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    serverErrorCode = "counter = " + card.pin_count.ToString();
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                string s = "... SCSSIGN->decryptRSA(" + cardno + ") error: " + ServerProtocol.error2txt(err);
                if (response != null)
                    s = s + "; " + response;
                MainForm.log.Log(false, s, ticks, true);
                serverErrorCode = response;
                return err;
            }

            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                // On success the plaintext comes back in "message", the same field scs2Error2Error
                // reads on errors, and it is upper-cased before being returned.
                message = CloudData.jsonGetStringValue(response, "message")?.ToUpper();
                if (message == null)
                {
                    MainForm.log.Log(false, "... SCSSIGN->decryptRSA(" + cardno + ") error: message not found", ticks, true);
                    return ErrorCodes.VSCR_ERROR;
                }
            }

            string m = "... SCSSIGN->decryptRSA(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint addCertificate(bool guiCall, string servAddr, string cardno, string certificate, ref string serverErrorCode)
        {
            serverErrorCode = null;
            string serial = "";
            string fingerprint = "";
            // Serial and fingerprint are used only for logging and the local cache. A PEM that
            // fails to parse leaves them empty, and the upload still goes ahead.
            try
            {
                X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certificate);
                serial = CloudData.getCertSerialNo(cert, false);
                fingerprint = cert.Thumbprint.ToLower();
            }
            catch
            {
            }
            MainForm.log.Log(true, "SCSCORE->addCertificate(" + cardno + "," + serial +  "," + fingerprint + ") ...", true);
            int ticks = Environment.TickCount;

            string response = null;

            uint err;

            // The multipart marker, together with the funcName "addCertificate", makes DoHttpReq
            // send the PEM as a file part; renaming either one breaks that branch.
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/certificates", "POST", CloudData.cloud_access_token, certificate, "multipart/form-data; boundary=", "addCertificate", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/certificates", "POST", CloudData.cloud_access_token, certificate, "multipart/form-data; boundary=", "addCertificate", ref response);

            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
						// Added locally as CERT_ST_VALID with the lower-cased thumbprint, which is
						// an empty string if parsing failed above.
						card.addCert(certificate, fingerprint, CertData.CERT_ST_VALID);
                    }
					// cspRegisterCertificate runs even when the card number is not in the local
					// list.
					CloudData.cspRegisterCertificate(certificate);
                }
            }
			else
			{
				serverErrorCode = response;
			}

			string m = "... SCSCORE->addCertificate(" + cardno;
			if (err == ErrorCodes.VSCR_SUCCESS)
				m = m + ") ok";
			else
			{
				m = m + ") error: " + ServerProtocol.error2txt(err);
				if (serverErrorCode != null)
					m = m + ";" + serverErrorCode;
			}

			MainForm.log.Log(false, m, ticks, true);

			return err;
		}

		//************************************
		public static uint deleteCertificate(bool guiCall, string servAddr, string cardno, string pin, string certificate, ref string serverErrorCode)
		{
			serverErrorCode = null;
			string certificateFingerprint = null;
			// The fingerprint of the card's stored copy identifies the certificate to the server.
			// The removal is a PUT carrying that fingerprint and an optional pin, not an HTTP
			// DELETE.
			SoftcardData card = CloudData.getSoftcardByNr(cardno);
			if (card != null)
				certificateFingerprint = card.getCertFingerprint(card.getCertOnCard(certificate));
			if (certificateFingerprint == null)
			{
				MainForm.log.Log(false, "SCSCORE->deleteCertificate(" + cardno + ", " + certificate +
					"): unable to find cert on card", true);
				return ErrorCodes.VSCR_NOSUCHFILE;
			}
			MainForm.log.Log(false, "SCSCORE->deleteCertificate(" + cardno + ", " + certificateFingerprint + ") ...", true);
			int ticks = Environment.TickCount;

			string response = null;
			// E.g. {"fingerprint":"ab12","pin":"1234"}, or just the fingerprint when pin is null.
			string reqBodyJson = "{\"fingerprint\":\"" + certificateFingerprint + "\"";
			if (pin != null)
				reqBodyJson = reqBodyJson + ",\"pin\":\"" + pin + "\"";
			reqBodyJson = reqBodyJson + "}";

			uint err;

			if (guiCall)
				err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/certificates", "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "deleteCertificate", ref response);
			else
				err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/certificates", "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "deleteCertificate", ref response);

			if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
			{
				lock (CloudData.cs)
				{
					card = CloudData.getSoftcardByNr(cardno);
					if (card != null)
					{
						switch (err)
						{
							// On success the local certificate is removed and unregistered, the
							// PIN counter is reset, and getPubKeyByCert is then asked for the
							// paired key, which is removed when one is returned.
							case ErrorCodes.VSCR_SUCCESS:
								card.removeCert(certificate);
								CloudData.cspUnregisterCertificate(certificate);

								card.pin_count = card.max_pin_count;
								String certkey = card.getPubKeyByCert(certificate);
								if (certkey == null)
								{
									break;
								}
								card.removePubKey(certkey);
								break;
							case ErrorCodes.VSCR_PIN_BLOCKED:
								card.pin_count = 0;
								break;
							// A wrong PIN updates the counter here, but unlike the signing calls
							// it does not put it into serverErrorCode, which stays null.
							case ErrorCodes.VSCR_PIN:
								{
									try
									{
										string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
										card.pin_count = byte.Parse(x[2]);
									}
									catch (Exception)
									{
										if (card.pin_count > 0)
											card.pin_count--;
									}
									break;
								}
						}
					}
				}
			}
			else
			{
				serverErrorCode = response;
			}

			string m = "... SCSCORE->deleteCertificate(" + cardno;
			if (err == ErrorCodes.VSCR_SUCCESS)
				m = m + ") ok";
			else
			{
				m = m + ") error: " + ServerProtocol.error2txt(err);
				if (serverErrorCode != null)
					m = m + ";" + serverErrorCode;
			}

			MainForm.log.Log(false, m, ticks, true);

			return err;
		}

        //************************************
        public static uint generateKeyPair(bool guiCall, string servAddr, string cardno, string pin, string keyType,
                string keyParam, ref string pubKey, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->generateKeyPair(" + cardno + "," + keyType + "," + keyParam + ") ...", true);
            int ticks = Environment.TickCount;

            string reqBodyJson = "{";
            if (pin != null)
                reqBodyJson = reqBodyJson + "\"pin\":\"" + pin + "\",";
            reqBodyJson = reqBodyJson + "\"keyAlgorithm\":\"" + keyType + "\",\"keyParams\":[{";
            // Only RSA is accepted; any other keyType returns VSCR_NOSUCHFILE without sending or
            // logging a result line. keyParam goes in as a bare JSON number, e.g. "2048" gives
            // {"keyAlgorithm":"RSA","keyParams":[{"keysize":2048}]}.
            if (keyType == "RSA")
            {
                reqBodyJson = reqBodyJson + "\"keysize\":" + keyParam + "}]";
            }
            else
                return ErrorCodes.VSCR_NOSUCHFILE;
            reqBodyJson = reqBodyJson + "}";

            string response = null;
            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/keys", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "generateKeyPair", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/keys", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "generateKeyPair", ref response);

            string id = "";
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            // The PIN counter is reset first. Success then needs exactly one
                            // publicKeys entry: zero or several give VSCR_ERROR with
                            // serverErrorCode null, and only an exception copies the response into
                            // serverErrorCode.
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                try
                                {
                                    CloudData.JsonStringMAP[] jsonString = null;
                                    CloudData.jsonGetStringMap(response, "publicKeys", out jsonString);
                                    if (jsonString == null)
                                        err = ErrorCodes.VSCR_ERROR;
                                    else if (jsonString.Length != 1)
                                        err = ErrorCodes.VSCR_ERROR;
                                    else
                                    {
                                        // The new key is decoded from base64 to PEM, returned in
                                        // pubKey and stored on the card under the id the server
                                        // assigned.
                                        pubKey = Encoding.UTF8.GetString(Convert.FromBase64String(jsonString[0].value));
                                        id = jsonString[0].id;
                                        card.addPublicKey(pubKey, id);
                                    }
                                }
                                catch
                                {
                                    err = ErrorCodes.VSCR_ERROR;
                                    serverErrorCode = response;
                                }
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                serverErrorCode = response;
            }

            string m = "... SCSCORE->generateKeyPair(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok, " + id;
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint deleteKeyPair(bool guiCall, string servAddr, string cardno, string pin, string pubKey, ref string serverErrorCode)
        {
            serverErrorCode = null;
            string pubKeyFingerprint = null;
            // The caller's key is fingerprinted directly by the card, with no getPublicKeyOnCard
            // lookup; an unknown key or card returns VSCR_NOSUCHFILE before any request.
            SoftcardData card = CloudData.getSoftcardByNr(cardno);
            if (card != null)
                pubKeyFingerprint = card.getPublicKeyFingerprint(pubKey);
            if (pubKeyFingerprint == null)
            {
                MainForm.log.Log(false, "SCSCORE->deleteKeyPair(" + cardno + ", " + pubKey +  "): unable to find key on card", true);
                return ErrorCodes.VSCR_NOSUCHFILE;
            }
            MainForm.log.Log(false, "SCSCORE->deleteKeyPair(" + cardno + ", " + pubKeyFingerprint + ") ...", true);
            int ticks = Environment.TickCount;

            string response = null;
            // Same body shape as deleteCertificate, but sent as a PUT to the card's keys path.
            string reqBodyJson = "{\"fingerprint\":\"" + pubKeyFingerprint + "\"";
            if (pin != null)
                reqBodyJson = reqBodyJson + ",\"pin\":\"" + pin + "\"";
            reqBodyJson = reqBodyJson + "}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/keys", "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "deleteKeyPair", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/keys", "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "deleteKeyPair", ref response);

            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                lock (CloudData.cs)
                {
                    card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                // On success the key is removed first, then any certificate paired
                                // with it is removed and unregistered as well.
                                card.removePubKey(pubKey);
                                card.pin_count = card.max_pin_count;


                                // Check if public key is paired with certificate
                                string cert = card.getCertWithPubKey(pubKey);
                                if (cert == null)
                                {
                                    // Nothing to do
                                    break;
                                }

                                // Remove certificate
                                card.removeCert(cert);
                                CloudData.cspUnregisterCertificate(cert);

                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            else
            {
                serverErrorCode = response;
            }

            string m = "... SCSCORE->deleteKeyPair(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint initCard(bool guiCall, string servAddr, string cardno, string puk, string pin, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->initCard(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;

            string response = null;
            // Both values are always sent; a null one becomes an empty string value through
            // concatenation, e.g. {"pin":"","puk":"1234"}.
            string reqBodyJson = "{\"pin\":\"" + pin + "\",\"puk\":\"" + puk + "\"}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno, "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "initCard", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno, "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "initCard", ref response);

            // Success marks the card as PIN-local and personalized and resets both counters to
            // their maxima. Any failure only passes the response back and changes no counters.
            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        card.tokenFlags |= SoftcardData.SCF_PINLOCAL | SoftcardData.TOKEN_PERSONALIZED;
                        card.pin_count = card.max_pin_count;
                        card.puk_count = card.max_puk_count;
                    }
                }
            }
            else
            {
                serverErrorCode = response;
            }

            string m = "... SCSCORE->initCard(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint changePin(bool guiCall, string servAddr, string cardno, string oldPin, string newPin, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->changePin(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;
            // The old PIN goes in "pin" and the new one in "newPin".
            string reqBodyJson = "{\"pin\":\"" + oldPin + "\",\"newPin\":\"" + newPin + "\"}";
            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/changePin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "changePin", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/changePin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "changePin", ref response);

            // PIN outcomes log the resulting counter and return at once. serverErrorCode stays
            // null for them, unlike in the signing calls.
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                string m = "... SCSCORE->changePin: " + ServerProtocol.error2txt(err);

                // Stays 0 in the log if the card number is not in the local list.
                byte counter = 0;
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    break;
                                }
                        }
                        counter = card.pin_count;
                    }
                }
                m = m + "; counter = " + counter;
                MainForm.log.Log(false, m, ticks, true);
                return err;
            }

            // Only a non-null response is copied to serverErrorCode.
            string m2 = "... SCSCORE->changePin error: " + ServerProtocol.error2txt(err);
            if (response != null)
            {
                m2 = m2 + "; " + response;
                serverErrorCode = response;
            }
            MainForm.log.Log(false, m2, ticks, true);
            return err;
        }

        //************************************
        public static uint changePuk(bool guiCall, string servAddr, string cardno, string oldPuk, string newPuk, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->changePuk(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;
            // Same shape as changePin, with "puk" and "newPuk".
            string reqBodyJson = "{\"puk\":\"" + oldPuk + "\",\"newPuk\":\"" + newPuk + "\"}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/changePuk", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "changePuk", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/changePuk", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "changePuk", ref response);

            // Same flow as changePin, but on the PUK counter and keyed on the ServerProtocol PUK
            // codes instead of ErrorCodes; a wrong PUK reads the third message word the same way.
            if ((err == ServerProtocol.SERVER_PUK_LOCKED) || (err == ServerProtocol.SERVER_INVALID_PUK) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                string m = "... SCSCORE->changePuk: " + ServerProtocol.error2txt(err);

                byte counter = 0;
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.puk_count = card.max_puk_count;
                                break;
                            case ServerProtocol.SERVER_PUK_LOCKED:
                                card.puk_count = 0;
                                break;
                            case ServerProtocol.SERVER_INVALID_PUK:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.puk_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.puk_count > 0)
                                            card.puk_count--;
                                    }
                                    break;
                                }
                        }
                        counter = card.puk_count;
                    }
                }
                m = m + "; counter = " + counter;
                MainForm.log.Log(false, m, ticks, true);
                return err;
            }

            string m2 = "... SCSCORE->changePuk error: " + ServerProtocol.error2txt(err);
            if (response != null)
            {
                m2 = m2 + "; " + response;
                serverErrorCode = response;
            }
            MainForm.log.Log(false, m2, ticks, true);
            return err;
        }

        //************************************
        public static uint resetPin(bool guiCall, string servAddr, string cardno, string puk, string newPin, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->resetPin(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;
            // The PUK authorizes setting newPin without the old PIN.
            string reqBodyJson = "{\"puk\":\"" + puk + "\",\"newPin\":\"" + newPin + "\"}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/resetPin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "resetPin", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/resetPin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "resetPin", ref response);

            // PUK outcomes follow the changePuk flow; only success touches the PIN counter.
            if ((err == ServerProtocol.SERVER_PUK_LOCKED) || (err == ServerProtocol.SERVER_INVALID_PUK) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                string m = "... SCSCORE->resetPin: " + ServerProtocol.error2txt(err);

                byte counter = 0;
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            // A successful reset restores both the PUK and PIN counters, because a
                            // new PIN is now in place.
                            case ErrorCodes.VSCR_SUCCESS:
                                card.puk_count = card.max_puk_count;
                                card.pin_count = card.max_pin_count;
                                break;
                            case ServerProtocol.SERVER_PUK_LOCKED:
                                card.puk_count = 0;
                                break;
                            case ServerProtocol.SERVER_INVALID_PUK:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.puk_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.puk_count > 0)
                                            card.puk_count--;
                                    }
                                    break;
                                }
                        }
                        counter = card.puk_count;
                    }
                }
                m = m + "; counter = " + counter;
                MainForm.log.Log(false, m, ticks, true);
                return err;
            }
                
            string m2 = "... SCSCORE->resetPin error: " + ServerProtocol.error2txt(err);
            if (response != null)
            {
                m2 = m2 + "; " + response;
                serverErrorCode = response;
            }
            MainForm.log.Log(false, m2, ticks, true);
            return err;
        }

        //************************************
        public static uint personalizeCard2(bool guiCall, string servAddr, string cardno, string cardCode, string cardLabel, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->personalizeCard(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;

            string response = null;
            // Sends the code and an optional label as a PUT to "/identities/<cardno>"; local card
            // data is not changed by this call.
            string reqBodyJson = "{\"code\":\"" + cardCode + "\"";
            if (cardLabel != null)
                reqBodyJson = reqBodyJson + ",\"label\":\"" + cardLabel + "\"";
            reqBodyJson = reqBodyJson + "}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/identities/" + cardno, "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "personalizeCard", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/identities/" + cardno, "PUT", CloudData.cloud_access_token, reqBodyJson, "application/json", "personalizeCard", ref response);

            // Only failures return the response; success leaves serverErrorCode null.
            if (err != ErrorCodes.VSCR_SUCCESS)
            {
                serverErrorCode = response;
            }

            string m = "... SCSCORE->personalizeCard(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint verifyPin(bool guiCall, string servAddr, string cardno, string pin, ref string serverErrorCode)
        {
            serverErrorCode = null;
            MainForm.log.Log(true, "SCSCORE->verifyPin(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;
            string response = null;
            // A null pin is sent as an empty string value.
            string reqBodyJson = "{\"pin\":\"" + pin + "\"}";

            uint err;

            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/cards/" + cardno + "/verifyPin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "verifyPin", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/cards/" + cardno + "/verifyPin", "POST", CloudData.cloud_access_token, reqBodyJson, "application/json", "verifyPin", ref response);

            // The counter is handled the same way as in changePin, and serverErrorCode stays null
            // for PIN outcomes.
            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                string m = "... SCSCORE->verifyPin: " + ServerProtocol.error2txt(err);

                byte counter = 0;
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        switch (err)
                        {
                            case ErrorCodes.VSCR_SUCCESS:
                                card.pin_count = card.max_pin_count;
                                break;
                            case ErrorCodes.VSCR_PIN_BLOCKED:
                                card.pin_count = 0;
                                break;
                            case ErrorCodes.VSCR_PIN:
                                {
                                    try
                                    {
                                        string[] x = CloudData.jsonGetStringValue(response, "message").Split(' ');
                                        card.pin_count = byte.Parse(x[2]);
                                    }
                                    catch (Exception)
                                    {
                                        if (card.pin_count > 0)
                                            card.pin_count--;
                                    }
                                    break;
                                }
                        }
                        counter = card.pin_count;
                    }
                }
                m = m + "; counter = " + counter;
                MainForm.log.Log(false, m, ticks, true);
                return err;
            }

            string m2 = "... SCSCORE->verifyPin error: " + ServerProtocol.error2txt(err);
            if (response != null)
            {
                m2 = m2 + "; " + response;
                serverErrorCode = response;
            }
            MainForm.log.Log(false, m2, ticks, true);
            return err;
        }



        //*********** SAD

        public static uint sadGetInfKey(bool guiCall, string servAddr, string cardno, ref string serverErrorCode)
        {
            serverErrorCode = null;

            string keyID = "";
            RSA infKey = null;

            // A key found by CardCache skips the request entirely and is copied onto the card; the
            // start log line is skipped in that case.
            if (CardCache.LoadCardInfrastructureKey(cardno, ref keyID, ref infKey))
            {
                lock (CloudData.cs)
                {
                    SoftcardData card = CloudData.getSoftcardByNr(cardno);
                    if (card != null)
                    {
                        card.infPubKeyID = keyID;
                        card.infPubKey = infKey;
                    }
                }
                MainForm.log.Log(false, "InfKey (" + cardno + ") from cache. key: " + keyID, true);
                return ErrorCodes.VSCR_SUCCESS;
            }

            MainForm.log.Log(true, "SCSSAD->getInfKey(" + cardno + ") ...", true);
            int ticks = Environment.TickCount;

            string response = null;
            uint err;

            // The URL is the SAD address + "/" + card number + "/infrastructureKey".
            if (guiCall)
                err = DoHttpReqTask(scs2, servAddr + "/" + cardno + URL_CARD_SERVICE_SAD_INFKEY, "GET", CloudData.cloud_access_token, null, null, "getInfKey", ref response);
            else
                err = DoHttpReq(scs2, servAddr + "/" + cardno + URL_CARD_SERVICE_SAD_INFKEY, "GET", CloudData.cloud_access_token, null, null, "getInfKey", ref response);

            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                keyID = CloudData.jsonGetStringValue(response, "keyId");

                // keyValue is turned into bytes by CloudData.txt2bin, read as ASCII key text and
                // parsed into an RSA public key. A failure there, or a missing keyId, gives
                // VSCR_ERROR; VSCR_ERROR_NOT_FOUND leaves serverErrorCode null, while other errors
                // carry the response.
                byte[] keyBytes = CloudData.txt2bin(CloudData.jsonGetStringValue(response, "keyValue"), false);
                if (keyBytes != null)
                    infKey = CloudData.getRSAPublicKey(Encoding.ASCII.GetString(keyBytes));

                if ((keyID == null) || (infKey == null))
                {
                    err = ErrorCodes.VSCR_ERROR;
                    serverErrorCode = "getInfKey invalid respose: " + response;
                }
                else
                {
                    lock (CloudData.cs)
                    {
                        SoftcardData card = CloudData.getSoftcardByNr(cardno);
                        if (card != null)
                        {
                            card.infPubKeyID = keyID;
                            card.infPubKey = infKey;
                        }
                    }
                    // Only a complete pair of id and key is cached, and only after the card has
                    // been updated.
                    CardCache.StoreCardInfrastructureKey(cardno, keyID, infKey);
                }
            }
            else
                if (err != ErrorCodes.VSCR_ERROR_NOT_FOUND)
                serverErrorCode = response;

            string m = "... SCSSAD->getInfKey(" + cardno;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok. key: " + keyID;
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }

        //************************************
        public static uint signSADRSA(bool guiCall, string idpServAddr, string scsSadServAddr, SoftcardData card, string pin, string hashType, string hash, string certificate, ref string signature, ref string serverErrorCode)
        {
            // Same single-hash wrapper as the certificate signRSACert overload, delegating to the
            // batch SAD variant.
            string[] signatures = new string[1];
            signatures[0] = signature;

            uint err = signSADRSA(guiCall, idpServAddr, scsSadServAddr, card, pin, hashType, new string[] { hash }, certificate, ref signatures, ref serverErrorCode);
            if (err == ErrorCodes.VSCR_SUCCESS)
                signature = signatures[0];

            return err;
        }

        //************************************
        public static uint signSADRSA(bool guiCall, string idpServAddr, string scsSadServAddr, SoftcardData card, string pin, string hashType, string[] hashes, string certificate, ref string[] signatures, ref string serverErrorCode)
        {
            serverErrorCode = null;
            long time = 0;

            // The server time is needed first because Sad.getSadRSA takes it as input. A time
            // failure returns at once, with serverErrorCode as serverGetTime set it.
            uint err = serverGetTime(guiCall, idpServAddr, ref time, ref serverErrorCode);
            if (err != ErrorCodes.VSCR_SUCCESS)
                return err;

            // card is used as passed in, not looked up by number, so it has to be non-null; its nr
            // goes straight into the log line and the URL.
            MainForm.log.Log(true, "SCSSAD->signRSA(" + card.nr + "," + hashType + "," + hashes.Length + "," +
                        CloudData.getCertSerialNo(CloudData.x509CertificatePem2Obj(certificate), false) + "," + 
                        card.getPublicKeyFingerprint(card.getPubKeyByCert(card.getCertOnCard(certificate))) + ") ...", true);
            int ticks = Environment.TickCount;

            // Hashes are lower-cased once and used both inside the SAD and as the keys for the
            // response lookup below, so both sides match.
            string[] HASHES_LOWERCASE = new string[hashes.Length];
            for (int i = 0; i < hashes.Length; i++)
            {
                HASHES_LOWERCASE[i] = hashes[i].ToLower();
            }
            // Sad.getSadRSA builds the whole request body from the access token, card, time, pin,
            // digests and certificate. Null means it could not, which is reported as
            // VSCR_NOSUCHFILE with its own serverErrorCode text.
            string sad = Sad.getSadRSA(CloudData.cloud_access_token, card, time, pin, hashType, HASHES_LOWERCASE, certificate, ref serverErrorCode);
            if (sad == null)
            {
                MainForm.log.Log(false, "... SCSSAD->signRSA error calculating SAD: " + serverErrorCode, true);
                return ErrorCodes.VSCR_NOSUCHFILE;
            }

            string response = null;
            // The SAD body is posted to "<SAD address>/<card number>/signature".
            if (guiCall)
                err = DoHttpReqTask(scs2, scsSadServAddr + "/" + card.nr + URL_CARD_SERVICE_SAD_SIGN, "POST", CloudData.cloud_access_token, sad, "application/json", "signSADRSA", ref response);
            else
                err = DoHttpReq(scs2, scsSadServAddr + "/" + card.nr + URL_CARD_SERVICE_SAD_SIGN, "POST", CloudData.cloud_access_token, sad, "application/json", "signSADRSA", ref response);

            if ((err == ErrorCodes.VSCR_PIN_BLOCKED) || (err == ErrorCodes.VSCR_PIN) || (err == ErrorCodes.VSCR_SUCCESS))
            {
                // The SoftcardData passed in is updated directly under the lock, instead of being
                // fetched again from CloudData.
                lock (CloudData.cs)
                {
                    switch (err)
                    {
                        case ErrorCodes.VSCR_SUCCESS:
                            card.pin_count = card.max_pin_count;
                            break;
                        case ErrorCodes.VSCR_PIN_BLOCKED:
                            card.pin_count = 0;
                            break;
                        case ErrorCodes.VSCR_PIN:
                            {
                                try
                                {
                                    // Here the whole response body, not the third word of a
                                    // message, is parsed as the remaining tries, e.g. a body of
                                    // "2" sets 2; otherwise the count is decremented, never below
                                    // 0.
                                    card.pin_count = byte.Parse(response);
                                }
                                catch (Exception)
                                {
                                    if (card.pin_count > 0)
                                        card.pin_count--;
                                }

                                break;
                            }
                    }
                }
            }
            else
            {
                // Non-PIN errors pass the raw response on; PIN errors leave serverErrorCode as it
                // was before the request.
                serverErrorCode = response;
            }

            if (err == ErrorCodes.VSCR_SUCCESS)
            {
                signatures = new string[hashes.Length];
                for (int i = 0; i < hashes.Length; i++)
                {
                    // Each lower-cased digest must map to a signature, returned upper-cased. One
                    // missing entry nulls the whole array and fails the call with VSCR_ERROR.
                    signatures[i] = CloudData.jsonGetStringValue(response, HASHES_LOWERCASE[i])?.ToUpper();
                    if (signatures[i] == null)
                    {
                        signatures = null;
                        MainForm.log.Log(false, "... SCSSAD->signRSA(" + card.nr + ") error: signature not found", ticks, true);
                        return ErrorCodes.VSCR_ERROR;
                    }
                }
            }

            string m = "... SCSSAD->signRSA(" + card.nr;
            if (err == ErrorCodes.VSCR_SUCCESS)
                m = m + ") ok";
            else
            {
                m = m + ") error: " + ServerProtocol.error2txt(err);
                if (serverErrorCode != null)
                    m = m + ";" + serverErrorCode;
            }

            MainForm.log.Log(false, m, ticks, true);

            return err;
        }
    }
}
