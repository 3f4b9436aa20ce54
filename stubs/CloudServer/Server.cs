// Stand-in for the remote services the desktop client talks to (shared/analysis/server.md): the
// identity provider (OAuth2 password/refresh/revoke with TOTP codes as passwords, server time),
// the card service API V2 (core: cards, keys, certificates, PIN/PUK; sign: sign, sign-key,
// decrypt-key), the SAD service (infrastructure key, SAD-checked signatures), the version file
// and the SFS PAdES signing service (presign/postsign, wire format in SFSProtocol.cs).
// Plain HTTP on 127.0.0.1. Users, OAuth clients and cards come from a JSON data file; card keys
// are generated RSA keys (kept in keys.cache in the output folder so later starts are fast) and
// seed certificates are issued at start by a test CA made in memory. Changes stay in memory.
// Paths: /idp/, /core, /sign, /sad, /version, /sfs (see the App.config of the client).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace CloudServer
{
    /// <summary>
    /// A single HttpListener thread accepts requests and hands each to the thread pool. Handle
    /// answers the version file itself and runs every other request through Route while holding one
    /// lock, so all cards, tokens, nonces and SFS files are read and changed one request at a time.
    /// Route sends /idp requests to Idp without a token. Every other path needs a live, non-refresh
    /// access token made by Idp, and the card must belong to that token's user. Read must run
    /// before Build, and both run before the listener starts.
    /// </summary>
    public class Server
    {
        class Fail : Exception
        {
            public int Status;
            public string Text;
            public Fail(int status, string text) { Status = status; Text = text; }
        }

        class User
        {
            public string Login, Secret, Alg, OtpClient, OtpCard;
        }

        class Key
        {
            public RSAParameters P;
            public byte[] Spki, Mod;
            public string Id;
        }

        class Card
        {
            public string No, Owner, Code, Profile, Label, Status, ValidThru, Pin, Puk;
            public bool PinRequired, Initialized, Sad;
            public int MaxPin, MaxPuk, PinCounter, PukCounter, MinLen, MaxLen, MaxKeys;
            public List<Key> Keys = new List<Key>();
            public List<byte[]> Certs = new List<byte[]>();
        }

        class Token
        {
            public string User, Client;
            public bool Refresh;
            public DateTime Expires;
        }

        class SfsFile
        {
            public string User;
            public byte[] Pdf, Cert, Hash;
        }

        readonly object sync = new object();
        HttpListener listener;
        Dictionary<string, object> data;
        Dictionary<string, User> users = new Dictionary<string, User>();
        Dictionary<string, string> clients = new Dictionary<string, string>();
        List<Card> cards = new List<Card>();
        Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        Dictionary<string, SfsFile> sfsFiles = new Dictionary<string, SfsFile>();
        HashSet<long> nonces = new HashSet<long>();
        RSAParameters caKey, infraKey;
        const string caName = "CloudServer Test CA", infraKeyId = "infra-1";
        int tokenLifetime, refreshLifetime;

        public int Port;
        public bool Verbose;
        /// <summary>
        /// Served in the version file; a value above the client's version makes it offer an update.
        /// </summary>
        public string Version, VersionLocation;

        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLower(); }

        static byte[] Unhex(string s)
        {
            if (s == null || s.Length % 2 != 0)
                throw new Fail(400, "bad.request");
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
        }

        static string Str(Dictionary<string, object> d, string name)
        {
            object v;
            return d != null && d.TryGetValue(name, out v) && v != null ? v.ToString() : null;
        }

        static int Int(Dictionary<string, object> d, string name, int def) { string v = Str(d, name); return v == null ? def : int.Parse(v); }

        static bool Bool(Dictionary<string, object> d, string name, bool def) { object v; return d.TryGetValue(name, out v) && v is bool ? (bool)v : def; }

        static Dictionary<string, object> Json(string s)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(s) as Dictionary<string, object>;
        }

        static IEnumerable<Dictionary<string, object>> List(Dictionary<string, object> d, string name)
        {
            object v;
            return d.TryGetValue(name, out v) && v is object[] ? ((object[])v).Cast<Dictionary<string, object>>() : new Dictionary<string, object>[0];
        }

        static string PinHex(string pin) { return pin == null ? null : Hex(Encoding.UTF8.GetBytes(pin)).ToUpper(); }

        static string NewId() { byte[] b = new byte[20]; RandomNumberGenerator.Create().GetBytes(b); return Hex(b); }

        static Key MakeKey(RSAParameters p)
        {
            byte[] spki = Rsa.Spki(p);
            return new Key { P = p, Spki = spki, Mod = p.Modulus.SkipWhile(b => b == 0).ToArray(), Id = Hex(SHA1.Create().ComputeHash(spki)) };
        }

        static RSAParameters CertKey(byte[] der)
        {
            byte tag;
            int pos = 0;
            byte[] seq = Der.Read(new X509Certificate2(der).GetPublicKey(), ref pos, out tag);
            pos = 0;
            byte[] n = Der.Read(seq, ref pos, out tag).SkipWhile(b => b == 0).ToArray();
            return new RSAParameters { Modulus = n, Exponent = Der.Read(seq, ref pos, out tag) };
        }

        static byte[] CertModulus(byte[] der) { return CertKey(der).Modulus; }

        /// <summary>
        /// Reads users, clients and cards from the data file (no keys yet).
        /// </summary>
        void Read(string dataFile)
        {
            data = Json(File.ReadAllText(dataFile));
            tokenLifetime = Int(data, "tokenLifetime", 120);
            refreshLifetime = Int(data, "refreshLifetime", 3600);
            Version = Str(data, "version") ?? "1.0.0.0";
            VersionLocation = Str(data, "versionLocation");
            foreach (var c in List(data, "clients"))
                clients[Str(c, "id")] = Str(c, "secret");
            foreach (var u in List(data, "users"))
                users[Str(u, "login")] = new User { Login = Str(u, "login"), Secret = Str(u, "secret"), Alg = Str(u, "algorithm") ?? "SHA1",
                    OtpClient = Str(u, "otpauthClient"), OtpCard = Str(u, "otpauthCard") };
            foreach (var c in List(data, "cards"))
                cards.Add(new Card { No = Str(c, "cardno"), Owner = Str(c, "owner"), Code = Str(c, "code"), Profile = Str(c, "profile") ?? "C",
                    Label = Str(c, "label") ?? "", Status = Str(c, "status") ?? "ACTIVE", ValidThru = Str(c, "validThru") ?? "2035-12-31T23:59:59Z",
                    PinRequired = Bool(c, "pinRequired", true), Initialized = Bool(c, "initialized", true), Sad = Bool(c, "sad", false),
                    Pin = PinHex(Str(c, "pin")), Puk = PinHex(Str(c, "puk")), MaxPin = Int(c, "maxPinCounter", 3), MaxPuk = Int(c, "maxPukCounter", 5),
                    PinCounter = Int(c, "maxPinCounter", 3), PukCounter = Int(c, "maxPukCounter", 5), MinLen = Int(c, "minPinPukLen", 4),
                    MaxLen = Int(c, "maxPinPukLen", 16), MaxKeys = Int(c, "maxKeysNo", 5) });
        }

        /// <summary>
        /// Makes the CA, the infrastructure key and one key plus certificate per seed certificate,
        /// then writes ca.pem and ca.cer (DER) and, per user, the three files /otpauth reads.
        /// </summary>
        void Build(string outDir)
        {
            Directory.CreateDirectory(outDir);
            string cacheFile = Path.Combine(outDir, "keys.cache");
            Dictionary<string, string> cache = File.Exists(cacheFile)
                ? File.ReadAllLines(cacheFile).Select(l => l.Split('\t')).ToDictionary(l => l[0], l => l[1]) : new Dictionary<string, string>();
            var seeds = List(data, "cards").SelectMany(c => List(c, "certificates").Select((s, i) => new { No = Str(c, "cardno"), Name = Str(c, "cardno") + "#" + i, S = s })).ToList();
            List<string> need = new[] { "infra", "ca" }.Concat(seeds.Select(s => s.Name)).Where(n => !cache.ContainsKey(n)).ToList();
            Parallel.ForEach(need, new ParallelOptions { MaxDegreeOfParallelism = 2 }, n =>
            {
                string xml = new RSACryptoServiceProvider(n == "infra" ? 4096 : 2048).ToXmlString(true);
                lock (cache)
                    cache[n] = xml;
            });
            if (need.Count > 0)
                File.WriteAllLines(cacheFile, cache.Select(p => p.Key + "\t" + p.Value));
            Func<string, RSAParameters> key = n => { var r = new RSACryptoServiceProvider(); r.FromXmlString(cache[n]); return r.ExportParameters(true); };
            caKey = key("ca");
            infraKey = key("infra");
            byte[] caCert = Certs.Issue(caKey, caName, caKey, caName, null, false, true);
            File.WriteAllText(Path.Combine(outDir, "ca.pem"), Rsa.Pem("CERTIFICATE", caCert) + "\n");
            File.WriteAllBytes(Path.Combine(outDir, "ca.cer"), caCert);
            foreach (var s in seeds)
            {
                Card card = cards.First(c => c.No == s.No);
                Key k = MakeKey(key(s.Name));
                card.Keys.Add(k);
                card.Certs.Add(Certs.Issue(caKey, caName, k.P, Str(s.S, "cn") ?? card.Label + " " + Str(s.S, "type"), Str(s.S, "type"), Bool(s.S, "expired", false), false));
                if (Str(s.S, "type") == "NQCODE")
                    foreach (User u in users.Values.Where(x => x.OtpCard == s.No && x.OtpClient != null))
                    {
                        File.WriteAllText(Path.Combine(outDir, u.Login + ".seed"), "otpauth://totp/Minevel:" + u.Login + "?secret=" + u.Secret +
                            "&issuer=CloudServer&algorithm=" + u.Alg + "&digits=6&period=30\n");
                        File.WriteAllText(Path.Combine(outDir, u.Login + ".config.json"), "{\"userId\":\"" + u.Login + "\",\"clientId\":\"" + u.OtpClient +
                            "\",\"clientSecret\":\"" + clients[u.OtpClient] + "\",\"cardNumber\":\"" + s.No + "\"}\n");
                        File.WriteAllText(Path.Combine(outDir, u.Login + ".cert.pem"), Rsa.Pem("CERTIFICATE", card.Certs.Last()) + "\n");
                    }
            }
        }

        /// <summary>
        /// port 0 picks a free loopback port (see Port). outDir defaults to "out" beside the data
        /// file. The first start generates the keys (about 20 s); later starts reuse keys.cache.
        /// </summary>
        public void Start(int port, string dataFile, string outDir = null)
        {
            Read(dataFile);
            Build(outDir ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "out"));
            if (port == 0)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            Port = port;
            VersionLocation = VersionLocation ?? "http://127.0.0.1:" + port + "/download";
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                    }
                }
                catch
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string body, type = "application/json; charset=utf-8";
            string path = Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/").Trim('/');
            try
            {
                string req = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (path == "version")
                {
                    type = "text/xml";
                    body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n<key>windows</key>\n<dict>\n<key>version</key>\n<string>" +
                        Version + "</string>\n<key>location</key>\n<string>" + VersionLocation + "</string>\n</dict>\n</dict>\n</plist>\n";
                }
                else
                    lock (sync)
                        body = Route(ctx.Request.HttpMethod, path.Split('/'), req, ctx.Request.Headers["Authorization"]);
            }
            catch (Fail f)
            {
                status = f.Status;
                body = f.Text == null ? "" : "{\"message\":\"" + f.Text + "\"}";
            }
            catch (Exception e)
            {
                status = 400;
                body = "{\"message\":\"bad.request\"}";
                if (Verbose)
                    Console.WriteLine(e);
            }
            if (Verbose)
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + status + " " + (body.Length > 200 ? body.Substring(0, 200) + "..." : body));
            byte[] b = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        string Route(string method, string[] p, string req, string auth)
        {
            if (p[0] == "idp")
                return Idp(method, p, req, auth);

            Token t;
            // The scheme is matched case-sensitively here, so a header such as "bearer x" is
            // refused, unlike RFC 7235, where the authentication scheme is case-insensitive. Every
            // 401 from this stub also goes out without a WWW-Authenticate header, because Handle
            // never sets one, while RFC 7235 requires that header on each 401 response.
            if (auth == null || !auth.StartsWith("Bearer ") || !tokens.TryGetValue(auth.Substring(7), out t) || t.Refresh || t.Expires < DateTime.UtcNow)
                throw new Fail(401, null);
            User u = users[t.User];
            string call = method + " " + string.Join("/", p.Skip(3));
            Dictionary<string, object> j = req.StartsWith("{") ? Json(req) : null;

            if (p[0] == "core" && p.Length == 2 && p[1] == "cards" && method == "GET")
                return "[" + string.Join(",", cards.Where(c => c.Owner == u.Login).Select(c => "{\"cardno\":\"" + c.No + "\",\"status\":\"" + c.Status +
                    "\",\"validThru\":\"" + c.ValidThru + "\",\"profile\":\"" + c.Profile + "\",\"label\":\"" + c.Label + "\",\"pinRequired\":" +
                    (c.PinRequired ? "true" : "false") + "}")) + "]";
            if (p[0] == "core" && p.Length == 3 && p[1] == "identities" && method == "PUT")
                return Personalize(u, p[2], j);
            if (p[0] == "core" && p.Length >= 3 && p[1] == "cards")
                return Core(call, Own(u, p[2]), j, req);
            if (p[0] == "sign" && p.Length == 4 && p[1] == "card" && method == "POST")
                return SignCall(p[3], Own(u, p[2]), j);
            if (p[0] == "sad" && p.Length == 3)
                return SadCall(method + " " + p[2], Own(u, p[1]), j, auth.Substring(7));
            if (p[0] == "sfs" && p.Length == 2 && method == "POST")
                return Sfs(p[1], u, j);
            throw new Fail(404, "not.found");
        }

        string Idp(string method, string[] p, string req, string auth)
        {
            string path = string.Join("/", p.Skip(1));
            if (path == "minevel/api/time" && method == "GET")
                return "{\"currentTime\":\"" + DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) + "\"}";

            List<KeyValuePair<string, string>> form = req.Split('&').Where(x => x.Contains("=")).Select(x => new KeyValuePair<string, string>(
                x.Substring(0, x.IndexOf('=')), Uri.UnescapeDataString(x.Substring(x.IndexOf('=') + 1).Replace('+', ' ')))).ToList();
            Func<string, string> f = n => form.Where(x => x.Key == n).Select(x => x.Value).FirstOrDefault();

            if (path == "oauth2.0/revoke" && method == "POST")
            {
                // "Basic " is likewise matched case-sensitively, unlike RFC 7235. Revocation is
                // the only call here that reads client credentials from the Authorization header.
                string[] basic = auth != null && auth.StartsWith("Basic ") ? Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2) : null;
                if (basic == null || basic.Length != 2 || !clients.ContainsKey(basic[0]) || clients[basic[0]] != basic[1])
                    throw new Fail(401, null);
                foreach (var x in form.Where(x => x.Key == "token"))
                    tokens.Remove(x.Value);
                return "";
            }
            if (path != "oauth2.0/accessToken" || method != "POST")
                throw new Fail(404, "not.found");

            // Client credentials are taken only from the form body. A client that sends them with
            // HTTP Basic gets 401 here, unlike RFC 6749, where the authorization server must
            // support Basic authentication for clients that were issued a password.
            string client = f("client_id");
            if (client == null || !clients.ContainsKey(client) || clients[client] != f("client_secret"))
                throw new Fail(401, null);
            string login = null;
            // A bad login or code gives 401 with an empty body here, and an unknown grant gives
            // 400 with a message field. RFC 6749 instead answers these with 400 and a JSON error
            // field of invalid_grant or unsupported_grant_type.
            if (f("grant_type") == "password")
            {
                User u;
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (f("username") == null || !users.TryGetValue(f("username"), out u) ||
                    !new[] { -30, 0, 30 }.Any(d => Totp.Code(Totp.Base32(u.Secret), u.Alg, 6, 30, now + d) == f("password")))
                    throw new Fail(401, null);
                login = u.Login;
            }
            else if (f("grant_type") == "refresh_token")
            {
                Token r;
                if (f("refresh_token") == null || !tokens.TryGetValue(f("refresh_token"), out r) || !r.Refresh || r.Client != client || r.Expires < DateTime.UtcNow)
                    throw new Fail(401, null);
                login = r.User;
            }
            else
                throw new Fail(400, "unsupported.grant.type");

            string access = NewId();
            tokens[access] = new Token { User = login, Client = client, Expires = DateTime.UtcNow.AddSeconds(tokenLifetime) };
            string resp = "{\"access_token\":\"" + access + "\",\"token_type\":\"Bearer\",\"expires_in\":" + tokenLifetime;
            if (f("grant_type") == "password")
            {
                string refresh = NewId();
                tokens[refresh] = new Token { User = login, Client = client, Refresh = true, Expires = DateTime.UtcNow.AddSeconds(refreshLifetime) };
                resp += ",\"refresh_token\":\"" + refresh + "\"";
            }
            return resp + "}";
        }

        Card Own(User u, string nr)
        {
            Card c = cards.FirstOrDefault(x => x.No == nr && x.Owner == u.Login);
            if (c == null)
                throw new Fail(404, "card.not.found");
            return c;
        }

        void CheckPin(Card c, string pin, string prefix = "")
        {
            if (!c.PinRequired)
                return;
            if (!c.Initialized)
                throw new Fail(403, "card.not.initialized");
            if (c.PinCounter == 0)
                throw new Fail(403, prefix + "pin.locked");
            if (!string.Equals(pin, c.Pin, StringComparison.OrdinalIgnoreCase))
                throw new Fail(403, prefix + "incorrect.pin remaining " + --c.PinCounter);
            c.PinCounter = c.MaxPin;
        }

        void CheckPuk(Card c, string puk)
        {
            if (!c.Initialized)
                throw new Fail(403, "card.not.initialized");
            if (c.PukCounter == 0)
                throw new Fail(403, "puk.locked");
            if (!string.Equals(puk, c.Puk, StringComparison.OrdinalIgnoreCase))
                throw new Fail(403, "incorrect.puk remaining " + --c.PukCounter);
            c.PukCounter = c.MaxPuk;
        }

        static string KeysJson(IEnumerable<Key> keys)
        {
            return "{\"publicKeys\":{" + string.Join(",", keys.Select(k => "\"" + k.Id + "\":\"" +
                Convert.ToBase64String(Encoding.ASCII.GetBytes(Rsa.Pem("PUBLIC KEY", k.Spki))) + "\"")) + "}}";
        }

        string Core(string call, Card c, Dictionary<string, object> j, string req)
        {
            switch (call)
            {
                case "GET keys":
                    return KeysJson(c.Keys);
                case "POST keys":
                    CheckPin(c, Str(j, "pin"));
                    if (Str(j, "keyAlgorithm") != "RSA")
                        throw new Fail(400, "key.algorithm.not.supported");
                    if (c.Keys.Count >= c.MaxKeys)
                        throw new Fail(403, "device.memory.full");
                    Key k = MakeKey(new RSACryptoServiceProvider(Int(((object[])j["keyParams"])[0] as Dictionary<string, object>, "keysize", 2048)).ExportParameters(true));
                    c.Keys.Add(k);
                    return KeysJson(new[] { k });
                case "PUT keys":
                    CheckPin(c, Str(j, "pin"));
                    Key del = c.Keys.FirstOrDefault(x => x.Id == Str(j, "fingerprint"));
                    if (del == null)
                        throw new Fail(404, "key.not.found");
                    c.Keys.Remove(del);
                    c.Certs.RemoveAll(x => CertModulus(x).SequenceEqual(del.Mod));
                    return "{}";
                case "GET certificates":
                    return "{\"maxKeysNo\":" + c.MaxKeys + ",\"pinRequired\":" + (c.PinRequired ? "true" : "false") + ",\"maxPinPukLen\":" + c.MaxLen +
                        ",\"minPinPukLen\":" + c.MinLen + ",\"maxPukCounter\":" + c.MaxPuk + ",\"maxPinCounter\":" + c.MaxPin + ",\"initialized\":" +
                        (c.Initialized ? "true" : "false") + ",\"pukCounter\":" + c.PukCounter + ",\"pinCounter\":" + c.PinCounter + ",\"certificates\":[" +
                        string.Join(",", c.Certs.Select(x => "{\"certificate\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(Rsa.Pem("CERTIFICATE", x))) +
                        "\",\"fingerprint\":\"" + Hex(SHA1.Create().ComputeHash(x)) + "\",\"status\":\"" +
                        (new X509Certificate2(x).NotAfter < DateTime.Now ? "EXPIRED" : "VALID") + "\"}")) + "]}";
                case "POST certificates":
                    byte[] der = Rsa.FromPem(req, "CERTIFICATE");
                    if (der == null || !c.Keys.Any(x => x.Mod.SequenceEqual(CertModulus(der))))
                        throw new Fail(400, "key.not.found");
                    if (!c.Certs.Any(x => x.SequenceEqual(der)))
                        c.Certs.Add(der);
                    return "{}";
                case "PUT certificates":
                    CheckPin(c, Str(j, "pin"));
                    byte[] cert = c.Certs.FirstOrDefault(x => Hex(SHA1.Create().ComputeHash(x)) == Str(j, "fingerprint"));
                    if (cert == null)
                        throw new Fail(404, "certificate.not.found");
                    c.Certs.Remove(cert);
                    c.Keys.RemoveAll(x => x.Mod.SequenceEqual(CertModulus(cert)));
                    return "{}";
                case "PUT ":
                    if (!c.PinRequired || c.Initialized)
                        throw new Fail(403, "card.initialized");
                    c.Pin = Str(j, "pin");
                    c.Puk = Str(j, "puk");
                    c.PinCounter = c.MaxPin;
                    c.PukCounter = c.MaxPuk;
                    c.Initialized = true;
                    return "{}";
                case "POST changePin":
                    CheckPin(c, Str(j, "pin"));
                    c.Pin = Str(j, "newPin");
                    return "{}";
                case "POST changePuk":
                    CheckPuk(c, Str(j, "puk"));
                    c.Puk = Str(j, "newPuk");
                    return "{}";
                case "POST resetPin":
                    CheckPuk(c, Str(j, "puk"));
                    c.Pin = Str(j, "newPin");
                    c.PinCounter = c.MaxPin;
                    return "{}";
                case "POST verifyPin":
                    CheckPin(c, Str(j, "pin"));
                    return "{}";
            }
            throw new Fail(404, "not.found");
        }

        string Personalize(User u, string nr, Dictionary<string, object> j)
        {
            Card c = cards.FirstOrDefault(x => x.No == nr);
            if (c == null)
                throw new Fail(404, "card.not.found");
            if (c.Owner != null || c.Code == null)
                throw new Fail(404, "code.not.found");
            if (c.Code != Str(j, "code"))
                throw new Fail(403, "incorrect.personalization.code");
            c.Owner = u.Login;
            c.Code = null;
            c.Label = Str(j, "label") ?? c.Label;
            return "{}";
        }

        /// <summary>
        /// The card key whose modulus is in the base64 PEM certificate (or, without one, in the
        /// base64 PEM public key).
        /// </summary>
        static Key FindKey(Card c, string certB64, string keyB64)
        {
            byte[] mod = certB64 != null
                ? CertModulus(Rsa.FromPem(Encoding.ASCII.GetString(Convert.FromBase64String(certB64)), "CERTIFICATE"))
                : Rsa.SpkiModulus(Rsa.FromPem(Encoding.ASCII.GetString(Convert.FromBase64String(keyB64 ?? "")), "PUBLIC KEY"));
            Key k = c.Keys.FirstOrDefault(x => x.Mod.SequenceEqual(mod));
            if (k == null)
                throw new Fail(404, "key.not.found");
            return k;
        }

        static string SignDigests(Key k, string digestType, IEnumerable<string> digests)
        {
            List<string> r = new List<string>();
            foreach (string d in digests)
            {
                if (!Rsa.DigestFits(digestType, Unhex(d)))
                    throw new Fail(400, "hsm.digest.algorithm.error");
                r.Add("\"" + d + "\":\"" + Hex(Rsa.Sign(k.P, digestType, Unhex(d))) + "\"");
            }
            return "{" + string.Join(",", r) + "}";
        }

        static IEnumerable<string> Digests(Dictionary<string, object> j)
        {
            return ((object[])j["digests"]).Select(x => x.ToString());
        }

        string SignCall(string op, Card c, Dictionary<string, object> j)
        {
            if (op == "sign" || op == "sign-key")
            {
                Key k = FindKey(c, op == "sign" ? Str(j, "certificate") : null, Str(j, "publicKey"));
                CheckPin(c, Str(j, "pin"));
                return SignDigests(k, Str(j, "digestType"), Digests(j));
            }
            if (op == "decrypt-key")
            {
                Key k = FindKey(c, null, Str(j, "publicKey"));
                CheckPin(c, Str(j, "pin"));
                string alg = (Str(j, "cipherAlgorithm") ?? "").ToUpper();
                HashAlgorithm h = !alg.Contains("OAEP") ? null : alg.Contains("512") ? SHA512.Create() : alg.Contains("384") ? SHA384.Create()
                    : alg.Contains("256") ? SHA256.Create() : (HashAlgorithm)SHA1.Create();
                byte[] m = Rsa.Decrypt(k.P, Unhex(Str(j, "cryptogram")), h);
                if (m == null)
                    throw new Fail(400, "hsm.decryption.error");
                return "{\"message\":\"" + Hex(m) + "\"}";
            }
            throw new Fail(404, "not.found");
        }

        /// <summary>
        /// SAD check as Sad.getSadRSA builds it: the OAEP-SHA512 cryptogram holds the SAD digest,
        /// PIN and nonce; the digest is recomputed from the request and the caller's token.
        /// </summary>
        string SadCall(string call, Card c, Dictionary<string, object> j, string token)
        {
            if (call == "GET infrastructureKey")
            {
                if (!c.Sad)
                    throw new Fail(404, null);
                return "{\"keyId\":\"" + infraKeyId + "\",\"keyValue\":\"" + Hex(Encoding.ASCII.GetBytes(Rsa.Pem("PUBLIC KEY", Rsa.Spki(infraKey)))) + "\"}";
            }
            if (call != "POST signature")
                throw new Fail(404, "not.found");
            if (!c.Sad)
                throw new Fail(403, "card.is.not.sad");
            byte[] inner = Str(j, "encryptKeyId") == infraKeyId ? Rsa.Decrypt(infraKey, Unhex(Str(j, "sadEncryptedData")), SHA512.Create()) : null;
            if (inner == null)
                throw new Fail(400, "hsm.incorrect.sad.cryptogram");
            Dictionary<string, object> sad = Json(Encoding.ASCII.GetString(inner));
            string s = "saddigesttype" + "SHA512" + "pin" + Str(sad, "pin") + "nonce" + Str(sad, "nonce") + "sadencryptkeyid" + infraKeyId +
                "usertoken" + token + "cardno" + c.No + "usercertificate" + Str(j, "certificate") + "signalg" + Str(j, "algorithm") +
                "digesttype" + Str(j, "digestType") + "digests" + string.Concat(Digests(j));
            if (Str(j, "algorithm") != "RSA_PKCS1" || !string.Equals(Hex(SHA512.Create().ComputeHash(Encoding.ASCII.GetBytes(s))), Str(sad, "saddigest"), StringComparison.OrdinalIgnoreCase))
                throw new Fail(400, "hsm.incorrect.sad");
            long nonce = long.Parse(Str(sad, "nonce"));
            if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - nonce) > 300000 || !nonces.Add(nonce))
                throw new Fail(400, "hsm.incorrect.sad.nonce");
            Key k = FindKey(c, Str(j, "certificate"), null);
            CheckPin(c, Str(sad, "pin") == "" ? null : Str(sad, "pin"), "hsm.");
            return SignDigests(k, Str(j, "digestType"), Digests(j));
        }

        /// <summary>
        /// SFS: presign keeps the PDF and answers the SHA-256 of the PDF followed by a per-file
        /// line; postsign checks the card's signature over it with the certificate's key and
        /// returns that text followed by a comment block (after %%EOF, ignored by PDF readers)
        /// holding the signature and the certificate.
        /// </summary>
        string Sfs(string op, User u, Dictionary<string, object> j)
        {
            if (op == "presign")
            {
                byte[] pdf = Convert.FromBase64String(Str(j, "document") ?? "");
                if (pdf.Length < 5 || Encoding.ASCII.GetString(pdf, 0, 5) != "%PDF-")
                    throw new Fail(400, "sfs.document.not.pdf");
                byte[] cert = Rsa.FromPem(Encoding.ASCII.GetString(Convert.FromBase64String(Str(j, "certificate") ?? "")), "CERTIFICATE");
                if (cert == null)
                    throw new Fail(400, "sfs.certificate.invalid");
                CertModulus(cert);
                string id = NewId();
                // The hash covers every byte of the PDF plus the appended fileId line. This
                // differs from PAdES, where the signed digest covers the ByteRange around a
                // Contents placeholder in a signature dictionary that is added to the PDF before
                // hashing.
                byte[] signed = pdf.Concat(Encoding.ASCII.GetBytes("\n% fileId: " + id + " template: " + (Str(j, "template") ?? "default") + "\n")).ToArray();
                sfsFiles[id] = new SfsFile { User = u.Login, Pdf = signed, Cert = cert, Hash = SHA256.Create().ComputeHash(signed) };
                return "{\"fileId\":\"" + id + "\",\"hash\":\"" + Hex(sfsFiles[id].Hash) + "\"}";
            }
            if (op == "postsign")
            {
                SfsFile f;
                if (Str(j, "fileId") == null || !sfsFiles.TryGetValue(Str(j, "fileId"), out f) || f.User != u.Login)
                    throw new Fail(404, "sfs.file.not.found");
                byte[] sig = Unhex(Str(j, "signature"));
                if (!Rsa.Verify(CertKey(f.Cert), "SHA256", f.Hash, sig))
                    throw new Fail(400, "sfs.signature.invalid");
                sfsFiles.Remove(Str(j, "fileId"));
                // Readers look for startxref near the end, so the original's last startxref..%%EOF
                // is repeated after the block.
                string pdf = Encoding.ASCII.GetString(f.Pdf), tail = pdf.LastIndexOf("startxref") < 0 ? "%%EOF" : pdf.Substring(pdf.LastIndexOf("startxref"));
                // The returned document gains only PDF comment lines and carries no signature
                // dictionary or CMS container. A PAdES-aware reader therefore sees it as unsigned,
                // unlike the output of a PAdES signing service, which embeds a CMS signature that
                // such readers validate.
                string block = "% CloudServer signature: RSA PKCS#1 v1.5, SHA256 over all bytes up to and including the fileId line\n% signature: " +
                    Hex(sig) + "\n% " + Rsa.Pem("CERTIFICATE", f.Cert).Replace("\n", "\n% ") + "\n" + tail.Substring(0, tail.IndexOf("%%EOF")) + "%%EOF\n";
                return "{\"document\":\"" + Convert.ToBase64String(f.Pdf.Concat(Encoding.ASCII.GetBytes(block)).ToArray()) + "\"}";
            }
            throw new Fail(404, "not.found");
        }

        /// <summary>
        /// CloudServer.exe [--port 18080] [--data data.json] [--out dir] [--version 2.0.0.0] [--totp login]
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 18080;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), outDir = null, version = null, totp = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    dataFile = args[i + 1];
                else if (args[i] == "--out")
                    outDir = args[i + 1];
                else if (args[i] == "--version")
                    version = args[i + 1];
                else if (args[i] == "--totp")
                    totp = args[i + 1];
            }
            Server s = new Server { Verbose = true };
            if (totp != null)
            {
                s.Read(dataFile);
                User u = s.users[totp];
                Console.WriteLine(Totp.Code(Totp.Base32(u.Secret), u.Alg, 6, 30, DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
                return 0;
            }
            s.Start(port, dataFile, outDir);
            s.Version = version ?? s.Version;
            Console.WriteLine("CloudServer listening on http://127.0.0.1:" + s.Port + "/ (data " + dataFile + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
