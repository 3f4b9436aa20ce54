using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// The login and session jobs (dialog and /autologin login, /otpauth seed login, token
    /// refresh, disconnect, version check) against the stand-in server, then the error paths
    /// they rest on.
    /// </summary>
    [Collection("server")]
    public class LoginTests
    {
        readonly StandInServer server;

        public LoginTests(StandInServer server)
        {
            this.server = server;
        }

        string Out(string name)
        {
            return Path.Combine(server.OutDir, name);
        }

        [Fact]
        public void LoginReadsCardsKeysAndCertificates()
        {
            Assert.Equal(0u, server.Login("alice"));
            SoftcardData card = server.Card("1111000000000002");
            Assert.Equal(2, card.certificates.Count);
            Assert.Equal(2048, CloudData.getPubKeyLen(card.public_keys[0]));
        }

        /// <summary>
        /// /otpauth as MainForm runs it: the three files parsed and cross-checked, then the seed
        /// login with a code computed from the seed and the client named in the config file.
        /// </summary>
        [Fact]
        public void SeedLoginWithTheFilesTheServerWrote()
        {
            Assert.True(CloudData.parseOtpAuthSeed(Out("alice.seed")));
            Assert.True(CloudData.parseOtpAuthConfig(Out("alice.config.json")));
            Assert.NotNull(CloudData.getCertPublicKeyPem(CloudData.parseOtpAuthCert(Out("alice.cert.pem"))));
            Assert.Equal(Config.otpAuthUserId, Config.otpAuthData.userLogin);
            string otp = TotpCalc.qrGetOTP(Config.otpAuthData.userSeed, Config.otpAuthData.alg, Config.otpAuthData.digits, Config.otpAuthData.period);
            string token = null, refresh = null, error = null;
            int timeout = 0;
            Assert.Equal(0u, ServerProtocol.serverLoginCas5Seed(Config.otpAuthClientId, Config.otpAuthClientSecret, Config.otpAuthData.userLogin, otp, ref token, ref refresh, ref timeout, ref error));
            Assert.True(timeout > 30);
        }

        [Fact]
        public void OtpAuthFilesThatDoNotFitAreRefused()
        {
            Assert.False(CloudData.parseOtpAuthSeed(Out("alice.config.json")));
            Assert.False(CloudData.parseOtpAuthConfig(Out("alice.seed")));
            Assert.Contains("userId invalid value", Config.otpAuthException);
            Assert.Null(CloudData.parseOtpAuthCert(Out("ca.pem")));
            Assert.Contains("not code-signing", Config.otpAuthException);
            Assert.True(CloudData.parseOtpAuthSeed(Out("alice.seed")));
            Assert.True(CloudData.parseOtpAuthConfig(Out("bob.config.json")));
            Assert.NotEqual(Config.otpAuthUserId, Config.otpAuthData.userLogin);
        }

        /// <summary>
        /// A wrong code comes back as 401, i.e. VSCR_AUTH (14): the login dialog reads it as a
        /// wrong user or password and stays open with the password cleared.
        /// </summary>
        [Fact]
        public void WrongCodeIsRefused()
        {
            string wrong = ((int.Parse(server.Otp("alice")) + 500000) % 1000000).ToString("D6");
            string token = null, refresh = null, error = null;
            int timeout = 0;
            Assert.Equal(ErrorCodes.VSCR_AUTH, ServerProtocol.serverLoginCas5("alice", wrong, ref token, ref refresh, ref timeout, ref error));
            Assert.Null(token);
            using (LoginForm form = new LoginForm(0))
            {
                Assert.Equal(MainForm.texts.GetString("InvalidUserPassword", MainForm.ci), CardTests.Submit(form, "tUserName", "alice", "tPassword", wrong));
                Assert.True(form.Visible);
                Assert.Equal("", form.Controls.Find("tPassword", true)[0].Text);
            }
        }

        /// <summary>
        /// An access token past its lifetime is refused by the card service until timerIDP's
        /// refresh replaces it.
        /// </summary>
        [Fact]
        public void ExpiredTokenIsRefusedUntilRefreshed()
        {
            FieldInfo lifetime = server.Server.GetType().GetField("tokenLifetime", BindingFlags.NonPublic | BindingFlags.Instance);
            int saved = (int)lifetime.GetValue(server.Server);
            lifetime.SetValue(server.Server, 1);
            try
            {
                Assert.Equal(0u, server.Login("alice"));
            }
            finally
            {
                lifetime.SetValue(server.Server, saved);
            }
            Thread.Sleep(1500);
            string listing = "";
            Assert.Equal(ErrorCodes.VSCR_AUTH, ServerProtocol.readAllCards(ref listing));
            Assert.Equal(0u, ServerProtocol.serverRefreshToken(CloudData.cloud_refresh_access_token, ref CloudData.cloud_access_token, ref CloudData.cloud_token_time_out));
            Assert.Equal(saved, CloudData.cloud_token_time_out);
            Assert.Equal(0u, ServerProtocol.readAllCards(ref listing));
        }

        /// <summary>
        /// Disconnect revokes both tokens: the old refresh token is refused (timerIDP then
        /// disconnects) and so is the old access token.
        /// </summary>
        [Fact]
        public void DisconnectRevokesBothTokens()
        {
            Assert.Equal(0u, server.Login("alice"));
            string access = CloudData.cloud_access_token, refresh = CloudData.cloud_refresh_access_token, error = null, listing = "";
            int timeout = 0;
            Assert.Equal(0u, ServerProtocol.serverLogoutCas5(access, refresh, ref error));
            Assert.Equal(0u, server.Login("alice"));
            Assert.Equal(ErrorCodes.VSCR_AUTH, ServerProtocol.serverRefreshToken(refresh, ref access, ref timeout));
            CloudData.cloud_access_token = access;
            Assert.Equal(ErrorCodes.VSCR_AUTH, ServerProtocol.readAllCards(ref listing));
            Assert.Equal(0u, server.Login("alice"));
        }

        [Fact]
        public void VersionCheckReadsTheVersionFile()
        {
            Assert.Contains("<key>version</key>\n<string>" + server.Server.Version + "</string>", ServerProtocol.serverGetSSDVersion());
        }
    }
}
