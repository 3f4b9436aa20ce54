/*
 * Exercises the named-pipe service that local crypto providers call, and the tray menu's dialogs,
 * against one MainForm shared by the whole class. The Program fixture points the PipeName setting
 * at a unique name, builds the MainForm on a dedicated thread that pumps messages itself, and on
 * disposal stops the pipe threads and restores the setting. Each test either sends one
 * comma-separated request and reads a single reply of up to 64 KiB, or invokes private MainForm
 * handlers on the form's thread. Static flags and administrator settings that tests change are
 * restored in finally blocks, since the fixture and StandInServer outlive every test.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// Requests from local applications through the named pipe, served by the pipe threads a
    /// MainForm starts, and the tray menu's dialogs; the MainForm runs on its own thread with a
    /// message loop, as in the program. Card 1111000000000701 (PIN 7011) is this file's.
    /// </summary>
    [Collection("server")]
    public class PipeTests : IClassFixture<PipeTests.Program>
    {
        const string card = "1111000000000701";

        /// <summary>
        /// Created once for the class. The MainForm must exist before any request, since the pipe
        /// threads it starts are what answer.
        /// </summary>
        public class Program : IDisposable
        {
            const string registryKey = @"Software\CloudService";
            /// <summary>
            /// A GUID in the name keeps a running copy of the program or another test run from
            /// answering these requests.
            /// </summary>
            public readonly string PipeName = "CloudService-tests-" + Guid.NewGuid();
            public MainForm Form;
            readonly object savedPipeName;
            readonly Thread ui;
            volatile bool stop;

            public Program()
            {
                // The program reads its pipe name from this key, so the value must be set before
                // the MainForm is created.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
                {
                    savedPipeName = key.GetValue("PipeName");
                    key.SetValue("PipeName", PipeName);
                }
                // The static culture is saved before the form is built and restored once it is
                // ready, so a value the form sets does not change the language other tests compare
                // texts in.
                System.Globalization.CultureInfo ci = MainForm.ci;
                ManualResetEvent ready = new ManualResetEvent(false);
                ui = new Thread(() =>
                {
                    Form = new MainForm();
                    // Reading Handle creates the window on this thread, so Invoke and BeginInvoke
                    // from tests reach it; only then is the waiting constructor released.
                    IntPtr handle = Form.Handle;
                    ready.Set();
                    // Application.ExitThread cannot end Application.Run on a second UI thread
                    // under Mono (its quit message goes to the first UI thread), so the loop is
                    // this.
                    while (!stop)
                    {
                        // Pumps messages every 10 ms until Dispose sets stop.
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                }) { IsBackground = true };
                ui.Start();
                ready.WaitOne();
                MainForm.ci = ci;
            }

            public void Dispose()
            {
                // Runs on the form's thread, where the form was made; stop is set last so the loop
                // ends only after the form is gone.
                Form.Invoke(new Action(() =>
                {
                    typeof(MainForm).GetMethod("closeThreads", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, null);
                    Form.Dispose();
                    stop = true;
                }));
                // A dialog that a failed test leaves in a modal loop that cannot end keeps the
                // thread; it is a background thread, so it does not keep the test run.
                ui.Join(5000);
                // Clears the static dialog reference so nothing that runs later sees a dialog of
                // this form.
                MainForm.mainFormDialog = null;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
                {
                    // If the user had no PipeName, the added value is removed rather than left
                    // behind.
                    if (savedPipeName == null)
                        key.DeleteValue("PipeName");
                    else
                        key.SetValue("PipeName", savedPipeName);
                }
            }
        }

        readonly StandInServer server;
        readonly Program program;

        public PipeTests(StandInServer server, Program program)
        {
            this.server = server;
            this.program = program;
        }

        /// <summary>
        /// Sends "pid,request" as a crypto-provider module does and reads the reply.
        /// </summary>
        string Send(string request)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", program.PipeName, PipeDirection.InOut))
            {
                pipe.Connect(5000);
                // The process id in lowercase hex, a comma, then the request; the reply comes back
                // on the same connection.
                byte[] bytes = Encoding.UTF8.GetBytes(Process.GetCurrentProcess().Id.ToString("x") + "," + request);
                pipe.Write(bytes, 0, bytes.Length);
                // A single read returns the whole reply as long as it fits in 64 KiB.
                byte[] reply = new byte[65536];
                return Encoding.UTF8.GetString(reply, 0, pipe.Read(reply, 0, reply.Length));
            }
        }

        string Sign(string pin)
        {
            // Fields after the card number: the encoded PIN, the digest type, the SHA-256 digest
            // of "data" as hex, and the card's first public key.
            return Send("sign," + card + "," + pin + ",SHA256," + CloudData.bin2txt(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("data")), false, '\0') + "," + server.Card(card).public_keys[0]);
        }

        /// <summary>
        /// The administrator settings the program reads: Mono builds AppSettings anew on each read,
        /// from the configuration it keeps (as in StandInServer), so a flag set here takes effect.
        /// </summary>
        static KeyValueConfigurationCollection AdminSettings()
        {
            // Reaches Mono's private configuration object; a key added to its AppSettings is what
            // the program sees on its next read.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return ((Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
        }

        [Fact]
        public void ATrayDialogChosenOverAnOpenDialogTakesItsPlace()
        {
            Assert.Equal(0u, server.Login("alice"));
            MainForm main = program.Form;
            bool aboutShown = false;
            // Everything runs on the form's thread, because the card list dialog opens a modal
            // loop there and the timer keeps ticking inside that loop.
            IAsyncResult done = main.BeginInvoke(new Action(() =>
            {
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    bool aboutChosen = false;
                    timer.Tick += (s, e) =>
                    {
                        AboutForm about = Application.OpenForms.OfType<AboutForm>().FirstOrDefault();
                        // Once the card list is the current dialog, About is requested from inside
                        // its loop, once only.
                        if (!aboutChosen && main.currentDialog is CardListForm)
                        {
                            aboutChosen = true;
                            // Chosen from the tray while the card list's modal loop runs, as a click is.
                            main.BeginInvoke(new Action(() => Click(main, "miAboutStrip_Click")));
                        }
                        else if (about != null && !aboutShown)
                        {
                            aboutShown = true;
                            // Closing About through BeginInvoke lets its modal loop end; by then
                            // it must have replaced the card list.
                            about.BeginInvoke(new Action(about.Close));
                        }
                    };
                    timer.Start();
                    // Blocks in the card list's modal loop; the call returns only once About has
                    // taken its place and closed.
                    Click(main, "miManageCardCardList_Click");
                }
            }));
            // A disposed dialog's modal loop never ends under Mono: the test fails instead of waiting.
            Assert.True(done.AsyncWaitHandle.WaitOne(30000));
            main.EndInvoke(done);
            Assert.True(aboutShown);
            // No dialog stays current after both have closed.
            Assert.Null(main.currentDialog);
        }

        static void Click(MainForm main, string handler)
        {
            // Handlers get null for both sender and event args.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, null });
        }

        [Fact]
        public void SignOverThePipeVerifiesWithTheCertificate()
        {
            Assert.Equal(0u, server.Login("alice"));
            string reply = Sign(MainForm.encodePin("7011"));
            // A successful reply is "ok," and the signature in hex, verified over the raw data
            // with SHA-256 and PKCS#1 v1.5.
            Assert.StartsWith("ok,", reply);
            RSA key = CloudData.x509CertificatePem2Obj(server.Card(card).certificates[0]).GetRSAPublicKey();
            Assert.True(key.VerifyData(Encoding.ASCII.GetBytes("data"), CloudData.txt2bin(reply.Substring(3), false), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public async Task WhileDisconnectedTheLoginDialogComesOnlyWhenTheOptionSaysSo()
        {
            bool option = MainForm.optionShowLoginDialogOnAppRequest, connected = CloudData.cloud_connected;
            // While disconnected, get_user_data needs a login; the flags are static, so the
            // finally block puts them back.
            CloudData.cloud_connected = false;
            try
            {
                MainForm.optionShowLoginDialogOnAppRequest = false;
                Assert.Equal("not_connected", Send("get_user_data"));
                MainForm.optionShowLoginDialogOnAppRequest = true;
                Task<string> reply = Task.Run(() => Send("get_user_data"));
                Form dialog = null;
                // Polls on the form's thread for a LoginForm until one opens or the request has
                // already ended without one.
                while (dialog == null && !reply.IsCompleted)
                    dialog = (Form)program.Form.Invoke(new Func<Form>(() => Application.OpenForms.OfType<LoginForm>().FirstOrDefault()));
                Assert.NotNull(dialog);
                // Closing the login dialog without logging in sends not_connected to the waiting
                // request.
                dialog.Invoke(new Action(dialog.Close));
                Assert.Equal("not_connected", await reply);
            }
            finally
            {
                MainForm.optionShowLoginDialogOnAppRequest = option;
                CloudData.cloud_connected = connected;
            }
        }

        [Fact]
        public void WrongAndMalformedPinsAreRefused()
        {
            Assert.Equal(0u, server.Login("alice"));
            // A wrong four-digit PIN gives pin_incorrect; a two-digit one gives pin_invalid.
            Assert.Equal("pin_incorrect", Sign(MainForm.encodePin("9999")));
            Assert.Equal("pin_invalid", Sign(MainForm.encodePin("99")));
            // A wrong PUK leaves the tries the stand-in counts (field 7 of the status, the maximum in 6).
            string wrong = MainForm.encodePin("99999999"), puk = MainForm.encodePin("70117011");
            // A wrong old PUK costs one try: status field 7 then holds one less than field 6.
            Assert.Equal("pin_incorrect", Send("change_puk," + card + "," + wrong + "," + puk));
            string[] status = Send("get_softcard_status," + card).Split(',');
            Assert.Equal(int.Parse(status[6]) - 1, int.Parse(status[7]));
            // reset_pin with the same wrong PUK costs a second try.
            Assert.Equal("pin_incorrect", Send("reset_pin," + card + "," + wrong + "," + MainForm.encodePin("7011")));
            Assert.Equal(int.Parse(status[6]) - 2, int.Parse(Send("get_softcard_status," + card).Split(',')[7]));
            // Changing the PUK to itself with the right value succeeds, leaving the PUK as it was.
            Assert.Equal("ok", Send("change_puk," + card + "," + puk + "," + puk));
        }

        [Fact]
        public void AHiddenJobAnswersConfigDisabled()
        {
            Assert.Equal(0u, server.Login("alice"));
            Assert.True(Config.getUIShowCertImport());
            KeyValueConfigurationCollection settings = AdminSettings();
            // Hiding certificate import in the administrator settings makes the pipe refuse
            // add_certificate.
            settings.Add("UIShowCertImport", "false");
            try
            {
                Assert.Equal("config_disabled", Send("add_certificate," + card + "," + server.Card(card).certificates[0]));
            }
            finally
            {
                // Removed in finally so later tests read the default again.
                settings.Remove("UIShowCertImport");
            }
        }

        [Fact]
        public void SeedLoginTakesAShortTokenLifetimeAndTheMenuFollowsTheMassSigningFlag()
        {
            string dir = server.OutDir;
            // Loads the seed, config and certificate the server wrote for the test user, which
            // loginUserSeed needs.
            Assert.True(CloudData.parseOtpAuthSeed(System.IO.Path.Combine(dir, "alice.seed")));
            Assert.True(CloudData.parseOtpAuthConfig(System.IO.Path.Combine(dir, "alice.config.json")));
            Config.otpAuthPubKey = CloudData.getCertPublicKeyPem(CloudData.parseOtpAuthCert(System.IO.Path.Combine(dir, "alice.cert.pem")));
            FieldInfo lifetime = server.Server.GetType().GetField("tokenLifetime", BindingFlags.NonPublic | BindingFlags.Instance);
            object saved = lifetime.GetValue(server.Server);
            // The server's token lifetime is set to 30 and the previous value is restored in
            // finally.
            lifetime.SetValue(server.Server, 30);
            // Marked disconnected first, so a connected state afterwards comes from loginUserSeed.
            CloudData.cloud_connected = false;
            KeyValueConfigurationCollection settings = AdminSettings();
            try
            {
                program.Form.Invoke(new Action(() => typeof(MainForm).GetMethod("loginUserSeed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(program.Form, null)));
                Assert.True(CloudData.cloud_connected);

                // Sets the SFS address as MainForm does on login, before the tray menu is
                // refreshed.
                MainForm.addrSfs2 = Config.getSFSAddress();
                ToolStripItem massSigning = (ToolStripItem)typeof(MainForm).GetField("miMassPadesStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form);
                Action refresh = () => typeof(MainForm).GetMethod("refreshNi", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(program.Form, null);
                program.Form.Invoke(refresh);
                Assert.True(massSigning.Available);
                // With the administrator flag false, the next refresh hides the mass signing item.
                settings.Add("UIShowPadesMassSigning", "false");
                program.Form.Invoke(refresh);
                Assert.False(massSigning.Available);
            }
            finally
            {
                settings.Remove("UIShowPadesMassSigning");
                lifetime.SetValue(server.Server, saved);
            }
        }

        [Fact]
        public void OtpAuthSignsWithTheCardPinGivenAtStart()
        {
            Assert.Equal(0u, server.Login("alice"));
            // With otpAuth on, the card PIN from Config is used instead of the one in the request,
            // so the wrong PIN still signs.
            Config.otpAuth = true;
            Config.otpAuthCardPin = "7011";
            try
            {
                Assert.StartsWith("ok,", Sign(MainForm.encodePin("0000")));
            }
            finally
            {
                Config.otpAuth = false;
                Config.otpAuthCardPin = null;
            }
        }
    }
}
