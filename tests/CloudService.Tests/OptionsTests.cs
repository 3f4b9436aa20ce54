/*
 * Exercises the Options and About dialogs and the /autostart switch by reaching their private
 * controls and click handlers through reflection, then checking what Config, ServerProtocol and
 * the registry hold afterwards. Each test builds a fresh dialog, changes its controls and calls
 * the OK handler directly instead of showing the form, so no message loop is needed. The
 * constructor snapshots every value under the program's key of the current user, and the field
 * initializer snapshots the MainForm static option fields. Dispose wipes the key and writes both
 * snapshots back, so each test starts from the user's own settings whatever ran before. Membership
 * in the "server" collection keeps these tests from running in parallel with others that share
 * StandInServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// The Options dialog, the About link and the /autostart switch. The user's options are the
    /// real registry key of whoever runs the tests, so each test puts them back afterwards, with
    /// the MainForm fields the dialog reads and writes.
    /// </summary>
    [Collection("server")]
    public class OptionsTests : IDisposable
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; the same subkey the dialog writes, so the snapshot covers
        /// everything a test can change.
        /// </summary>
        const string registryKey = @"Software\CloudService";
        /// <summary>
        /// Private instance members: the dialogs keep their controls and handlers as non-public
        /// fields and methods.
        /// </summary>
        const BindingFlags member = BindingFlags.NonPublic | BindingFlags.Instance;

        readonly StandInServer server;
        readonly Dictionary<string, object> savedOptions;
        /// <summary>
        /// Captured when the test class is built. The dialog and Config update these statics as a
        /// side effect, and ci also decides the language that other tests compare texts in.
        /// </summary>
        readonly Dictionary<FieldInfo, object> savedFields = typeof(MainForm).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.Name.StartsWith("option") || f.Name == "proxyUrl" || f.Name == "ci").ToDictionary(f => f, f => f.GetValue(null));

        public OptionsTests(StandInServer server)
        {
            this.server = server;
            // CreateSubKey opens the key or creates it, so the snapshot works even where the
            // program never ran; an absent key gives an empty dictionary.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                savedOptions = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
            {
                // Every value is deleted first, so options a test added that the user never had do
                // not survive; then the snapshot is written back.
                foreach (string name in key.GetValueNames())
                    key.DeleteValue(name);
                foreach (KeyValuePair<string, object> value in savedOptions)
                    key.SetValue(value.Key, value.Value);
                // Flush writes the restored values out at once, so a separate process reading the
                // key sees them.
                key.Flush();
            }
            foreach (KeyValuePair<FieldInfo, object> field in savedFields)
                field.Key.SetValue(null, field.Value);
        }

        /// <summary>
        /// Reads a private field by name. A wrong name makes GetField return null and the call
        /// throw, failing the test instead of passing silently.
        /// </summary>
        static T Control<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, member).GetValue(form);
        }

        static void PressOk(OptionsForm form)
        {
            // Calls the OK button's handler with a null sender, so saving runs as on a click but
            // without showing the form.
            typeof(OptionsForm).GetMethod("bOk_Click", member).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void OptionsAreSavedShownAgainAndTakeEffect()
        {
            // Every boolean option the dialog shows, in the same order as the Config getters
            // compared below.
            string[] boxes = { "cbAutostart", "cbRememberLastUserName", "cbShowLoginDialogOnAppRequest", "cbShowLoginDialogOnStart", "cbUnregisterCertsOnDisconnect", "cbRememberPINinCSP", "cbForgetPINinCSPonDisconnect" };
            bool[] flipped;
            using (OptionsForm form = new OptionsForm())
            {
                // Inverting the current state makes each box a real change, whatever options the
                // user had saved.
                flipped = boxes.Select(b => !Control<CheckBox>(form, b).Checked).ToArray();
                for (int i = 0; i < boxes.Length; i++)
                    Control<CheckBox>(form, boxes[i]).Checked = flipped[i];
                // Index 1 of the language list is checked below through the culture name "pl" and
                // a translated menu text.
                Control<ComboBox>(form, "cbLanguage").SelectedIndex = 1;
                Control<CheckBox>(form, "cbUseProxy").Checked = true;
                Control<TextBox>(form, "tProxyAddr").Text = "127.0.0.1";
                Control<TextBox>(form, "tProxyPort").Text = "3128";
                Control<TextBox>(form, "tProxyUser").Text = "bob smith";
                // The password holds ':' and '@', which would break a user:password@host URL if
                // stored as plain text.
                Control<TextBox>(form, "tProxyPass").Text = "s3cr:t@x";
                PressOk(form);
            }

            Assert.Equal(flipped, new[] { Config.getAutostart(), Config.getRememberLastUserName(), Config.getShowLoginDialogOnAppRequest(), Config.getShowLoginDialogOnStart(), Config.getUnregisterCertsOnDisconnect(), Config.getRememberPINinCSP(), Config.getForgetPINinCSPonDisconnect() });
            Assert.Equal("pl", Config.getCultureInfo().Name);
            Assert.Equal("opcje", MainForm.texts.GetString("MMOptions", MainForm.ci));
            // The stored proxy string must not show the password, yet getConfigProxy still
            // recovers it below, so it is kept encoded.
            Assert.DoesNotContain("s3cr", Config.getProxy());
            WebProxy proxy = ServerProtocol.getConfigProxy();
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
            NetworkCredential credential = (NetworkCredential)proxy.Credentials;
            Assert.Equal("bob smith", credential.UserName);
            Assert.Equal("s3cr:t@x", credential.Password);

            // A second dialog reads everything back from storage, proving the values survive a
            // save rather than lingering in the first form.
            using (OptionsForm form = new OptionsForm())
            {
                Assert.Equal(flipped, boxes.Select(b => Control<CheckBox>(form, b).Checked));
                Assert.Equal(1, Control<ComboBox>(form, "cbLanguage").SelectedIndex);
                Assert.Equal("bob smith", Control<TextBox>(form, "tProxyUser").Text);
                Assert.Equal("s3cr:t@x", Control<TextBox>(form, "tProxyPass").Text);
                // A domain-style user name with an empty password is saved next; only the user
                // name is checked afterwards.
                Control<TextBox>(form, "tProxyUser").Text = @"DOMAIN\bob";
                Control<TextBox>(form, "tProxyPass").Text = "";
                PressOk(form);
            }
            Assert.Equal(@"DOMAIN\bob", ((NetworkCredential)ServerProtocol.getConfigProxy().Credentials).UserName);
        }

        [Fact]
        public void DriverSwitchRegistersEveryCertificateWithTheOtherProvider()
        {
            // CLOUDSERVICE_CERTSTORE sends certificate registrations to files in this folder,
            // prefixed CSP- or KSP- by provider.
            string store = Path.Combine(Path.GetTempPath(), "cloudservice-tests-store");
            Environment.SetEnvironmentVariable("CLOUDSERVICE_CERTSTORE", store);
            try
            {
                // With the CSP provider chosen, the login registers each card certificate as a
                // CSP-* file.
                Config.setUseKsp(false);
                Assert.Equal(0u, server.Login("alice"));
                int registered = Directory.GetFiles(store, "CSP-*").Length;
                Assert.NotEqual(0, registered);
                using (OptionsForm form = new OptionsForm())
                {
                    // Switching to KSP and saving must move every registration: no CSP files
                    // remain and the KSP count equals the earlier CSP count.
                    Control<RadioButton>(form, "rbDriverKSP").Checked = true;
                    PressOk(form);
                }
                Assert.Empty(Directory.GetFiles(store, "CSP-*"));
                Assert.Equal(registered, Directory.GetFiles(store, "KSP-*").Length);
            }
            finally
            {
                // Cleared before the folder is deleted, so later tests register certificates as
                // normal.
                Environment.SetEnvironmentVariable("CLOUDSERVICE_CERTSTORE", null);
                Directory.Delete(store, true);
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensItsLinkThroughXdgOpen()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            string opened = Path.GetTempFileName();
            // Puts stubs/bin, five levels above the test binaries, first on PATH, joined with ':'.
            // The xdg-open found there writes the link it receives into the file named by
            // XDG_OPEN_LOG.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin")) + ":" + path);
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", opened);
            try
            {
                using (AboutForm form = new AboutForm())
                {
                    // The first row of the About list shows the main assembly's version in its
                    // second column.
                    Assert.Equal(typeof(MainForm).Assembly.GetName().Version.ToString(), Control<ListView>(form, "lvFiles").Items[0].SubItems[1].Text);
                    // Clicks the link with null sender and args, as a user click would start it.
                    typeof(AboutForm).GetMethod("llMinevel_LinkClicked", member).Invoke(form, new object[] { null, null });
                }
                // The link opens in a separate process, so the log file is polled up to 50 times
                // at 100 ms, about five seconds, until something is written.
                for (int i = 0; i < 50 && new FileInfo(opened).Length == 0; i++)
                    Thread.Sleep(100);
                // The stub writes the argument it got followed by a newline.
                Assert.Equal(MainForm.texts.GetString("MinevelLink", MainForm.ci) + "\n", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
                File.Delete(opened);
            }
        }

        [Fact]
        public void AutostartSwitchEndsAtOnceWhenTheSettingIsOff()
        {
            // Autostart is turned off and the key flushed before the child process starts, so it
            // reads the setting as off.
            Config.setAutostart(false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
            {
                key.Flush();
            }
            // Runs the program's assembly under mono with /autostart, without the shell, as a
            // login would start it.
            using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" /autostart") { UseShellExecute = false }))
            {
                // Waits up to 30 seconds; a program still running is killed so it does not outlive
                // the test, and the assertion then fails.
                bool ended = program.WaitForExit(30000);
                if (!ended)
                    program.Kill();
                Assert.True(ended);
                Assert.Equal(0, program.ExitCode);
            }
        }

        [Fact]
        public void ProxyThatDoesNotParseOrHasAPasswordForAnotherProductIsDropped()
        {
            // A space in the host makes the URL unparsable: no proxy is built and the dialog
            // leaves the proxy box clear.
            MainForm.proxyUrl = "http://bad host:3128";
            Assert.Null(ServerProtocol.getConfigProxy());
            using (OptionsForm form = new OptionsForm())
            {
                Assert.False(Control<CheckBox>(form, "cbUseProxy").Checked);
            }

            // A password encoded for another product name does not decode, so no proxy is built;
            // the dialog still ticks the box but shows no user or password.
            MainForm.proxyUrl = "http://bob:" + Config.getEncodedClientID("OtherProduct", "proxy", "secret") + "@127.0.0.1:3128";
            Assert.Null(ServerProtocol.getConfigProxy());
            using (OptionsForm form = new OptionsForm())
            {
                Assert.True(Control<CheckBox>(form, "cbUseProxy").Checked);
                Assert.Equal("", Control<TextBox>(form, "tProxyUser").Text);
                Assert.Equal("", Control<TextBox>(form, "tProxyPass").Text);
            }
        }
    }
}
