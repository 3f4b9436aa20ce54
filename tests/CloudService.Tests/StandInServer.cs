using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/CloudServer) in this process on a free loopback port,
    /// points the program's administrator settings at it and sets up what MainForm's constructor
    /// sets up for the other classes (log, texts, culture).
    /// </summary>
    public class StandInServer : IDisposable
    {
        public readonly CloudServer.Server Server = new CloudServer.Server();
        public readonly string OutDir = Path.Combine(Path.GetTempPath(), "cloudservice-tests");

        public StandInServer()
        {
            Server.Start(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), OutDir);
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"127\.0\.0\.1:\d+/", "127.0.0.1:" + Server.Port + "/"));
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection keeps the configuration it has read; dropping it makes the
            // next read load the file again.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
            MainForm.log = new LogClass();
            MainForm.texts = new ResourceManager("CloudService.LangRes.Texts", typeof(MainForm).Assembly);
            MainForm.ci = new CultureInfo("en");
            Assert.True(ServerProtocol.readServerConfig(MainForm.log));
        }

        /// <summary>
        /// The user's current one-time code, from the seed file the server wrote, through the
        /// program's own TOTP code.
        /// </summary>
        public string Otp(string login)
        {
            QRData seed = new QRData(File.ReadAllText(Path.Combine(OutDir, login + ".seed")).Trim());
            return TotpCalc.qrGetOTP(seed.userSeed, seed.alg, seed.digits, seed.period);
        }

        /// <summary>
        /// Logs in as LoginForm does after its checks: the login call, the session fields and
        /// the cards with their keys and certificates.
        /// </summary>
        public uint Login(string login)
        {
            string token = null, refresh = null, error = null, listing = "";
            uint status = ServerProtocol.serverLoginCas5(login, Otp(login), ref token, ref refresh, ref CloudData.cloud_token_time_out, ref error);
            if (status != 0)
                return status;
            CloudData.cloud_username = login;
            CloudData.cloud_access_token = token;
            CloudData.cloud_refresh_access_token = refresh;
            CloudData.cloud_connected = true;
            return ServerProtocol.readAllCards(ref listing);
        }

        public SoftcardData Card(string nr)
        {
            return Array.Find(CloudData.cloud_cards, c => c.nr == nr);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
