/*
 * Sends the two steps of a PAdES signature to the SFS service. sfsPreSign uploads the certificate
 * and the PDF and returns a file id plus the hash to sign. sfsPostSign sends the signature made
 * over that hash under the same file id and returns the signed PDF. Both build their JSON body by
 * hand and pass it to sfsCall, which posts it with the current cloud access token and turns the
 * HTTP outcome into an ErrorCodes value and an error text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace CloudService
{
    /// <summary>
    /// Client of the SFS PAdES signing service at MainForm.addrSfs2, with the IDP Bearer token.
    /// Wire format (JSON, compact, 200 = success, errors carry {"message":"..."}):
    ///   POST {SFS}/presign  {"processId":"1","certificate":"&lt;base64 PEM&gt;","template":null|"name","document":"&lt;base64 PDF&gt;"}
    ///     -> {"fileId":"&lt;id&gt;","hash":"&lt;hex digest to sign&gt;"}
    ///   POST {SFS}/postsign {"processId":"1","fileId":"&lt;id&gt;","signature":"&lt;hex PKCS#1 signature&gt;"}
    ///     -> {"document":"&lt;base64 signed PDF&gt;"}
    /// Each call uses its own HttpClient, so several worker threads may call at once.
    /// </summary>
    static class SFSProtocol
    {
        // A 32 MiB file travels as base64, so the timeout is longer than the card calls' 30 s.
        private const int SFS_TIMEOUT = 120000;

        private static uint sfsCall(string funcName, string body, ref string response, ref string exception)
        {
            // A configured proxy gets its own handler, which the client disposes along with itself
            // because of the true argument; with no proxy the default handler is used.
            WebProxy proxy = ServerProtocol.getConfigProxy();
            try
            {
                using (HttpClient cli = proxy != null ? new HttpClient(new HttpClientHandler() { Proxy = proxy }, true) : new HttpClient())
                {
                    cli.Timeout = TimeSpan.FromMilliseconds(SFS_TIMEOUT);
                    cli.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The token is read on every call, so a token renewed elsewhere is used from
                    // the next request on; a rejected token comes back as VSCR_AUTH.
                    cli.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", CloudData.cloud_access_token);
                    using (HttpResponseMessage rsp = cli.PostAsync(MainForm.addrSfs2 + "/" + funcName, new StringContent(body, Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                    {
                        // The body is read before the status check so that an error reply's
                        // message field can go into the error text.
                        response = rsp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (rsp.StatusCode == HttpStatusCode.OK)
                            return ErrorCodes.VSCR_SUCCESS;

                        // For example, a 403 reply to postsign with {"message":"denied"} gives
                        // "SFS postsign: 403 denied"; a reply without a message field uses the
                        // reason phrase instead.
                        exception = "SFS " + funcName + ": " + (int)rsp.StatusCode + " " + (CloudData.jsonGetStringValue(response, "message") ?? rsp.ReasonPhrase);
                        // Only 401 maps to VSCR_AUTH; every other status except 200, including
                        // other 2xx codes, is VSCR_ERROR.
                        return rsp.StatusCode == HttpStatusCode.Unauthorized ? ErrorCodes.VSCR_AUTH : ErrorCodes.VSCR_ERROR;
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts and connection or proxy failures end here, with the inner exception's
                // message appended after a semicolon.
                exception = "SFS " + funcName + ": " + ex.Message + (ex.InnerException != null ? ";" + ex.InnerException.Message : "");
                return ErrorCodes.VSCR_ERROR;
            }
        }

        public static uint sfsPreSign(string logFile, string processId, string certPem, string template, byte[] fileData, ref string fileID, ref string fileHash, ref string exception)
        {
            string response = null;
            // The PEM text is base64-encoded once more, and a null template becomes a JSON null
            // rather than a string.
            string body = "{\"processId\":\"" + processId + "\",\"certificate\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(certPem)) +
                "\",\"template\":" + (template == null ? "null" : "\"" + template + "\"") + ",\"document\":\"" + Convert.ToBase64String(fileData) + "\"}";

            uint ret = sfsCall("presign", body, ref response, ref exception);
            if (ret == ErrorCodes.VSCR_SUCCESS)
            {
                fileID = CloudData.jsonGetStringValue(response, "fileId");
                fileHash = CloudData.jsonGetStringValue(response, "hash");
                // Both fields are required: a 200 reply that lacks either one gives VSCR_PARSE,
                // but fileID and fileHash have already been overwritten by then.
                if ((fileID == null) || (fileHash == null))
                {
                    exception = "SFS presign: invalid response";
                    ret = ErrorCodes.VSCR_PARSE;
                }
            }
            return ret;
        }

        public static uint sfsPostSign(string logFile, string processId, string fileID, string fileSign, out byte[] signedFile, ref string exception)
        {
            string response = null;
            signedFile = null;
            string body = "{\"processId\":\"" + processId + "\",\"fileId\":\"" + fileID + "\",\"signature\":\"" + fileSign + "\"}";

            uint ret = sfsCall("postsign", body, ref response, ref exception);
            if (ret == ErrorCodes.VSCR_SUCCESS)
            {
                try
                {
                    // A missing document field and invalid base64 both throw here, so both end as
                    // VSCR_PARSE with signedFile left null.
                    signedFile = Convert.FromBase64String(CloudData.jsonGetStringValue(response, "document"));
                }
                catch
                {
                    exception = "SFS postsign: invalid response";
                    ret = ErrorCodes.VSCR_PARSE;
                }
            }
            return ret;
        }
    }
}
