/*
 * Runs the tray-resident main window of the connector: a NotifyIcon that carries the context menu,
 * a pool of named-pipe server threads that answer text requests, and a timer that asks
 * serverProtocol to refresh the access token before it runs out. The constructor loads settings
 * and localized texts, shows the icon and starts the pipe threads. refreshNi then rebuilds the
 * menu captions and visibility from CloudData and Config whenever the connection state or the
 * settings change. Most menu handlers follow one pattern: close the dialog held in currentDialog,
 * check CloudData.cloud_cards for suitable cards, then open one modal dialog. Connection state
 * lives in static CloudData fields guarded by CloudData.cs. Shutdown must set sThreadsExit before
 * it wakes the pipe threads that are blocked waiting for clients.
 */
using System;
using System.Windows.Forms;
using cloudService.Properties;
using System.Resources;
using System.Globalization;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.IO.Pipes;
using System.Text;
using System.Collections.Generic;


namespace cloudService
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Tray icon for the app. Its ContextMenuStrip is mmenu while enabled and null while
        /// disabled, and a double-click on it can start a login.
        /// </summary>
        private NotifyIcon ni;
        /// <summary>
        /// Gates the double-click login in ni_2Click. enableNi and disableNi switch it together
        /// with the tray menu.
        /// </summary>
        private bool niEnable;
        /// <summary>
        /// Pipe server threads started by the constructor. closeThreads sets this to null, so any
        /// later closeThreads call does nothing.
        /// </summary>
        private Thread[] sTheads;
        private static string pipeName = "simplysign_pipe";
        /// <summary>
        /// Used both as the number of threads started and as the instance limit passed to every
        /// NamedPipeServerStream, so all threads can listen at the same time.
        /// </summary>
        private static volatile int maxPipeCount = 16;
        /// <summary>
        /// Volatile so that the server threads see the value the UI thread writes during shutdown.
        /// </summary>
        private static volatile bool sThreadsExit = false;

        /// <summary>
        /// Shared with other forms. It is loaded in the constructor before refreshNi, which reads
        /// it.
        /// </summary>
        public static ResourceManager texts;
        public static System.Globalization.CultureInfo ci;

        /// <summary>
        /// Copied from Config once in the constructor. They are static so other forms can read
        /// them.
        /// </summary>
        public static bool optionAutostart;
        public static bool optionRememberLastUserName;
        public static bool optionShowLoginDialogOnAppRequest;
        public static bool optionShowLoginDialogOnStart;
        public static bool optionUnregisterCertsOnDisconnect;
        public static bool optionRememberPINinCSP;
        public static bool optionForgetPINinCSPonDisconnect;
        /// <summary>
        /// Reloaded from Config on every loginUser call. addrIdProv and addrScs must be non-null
        /// for a login to go ahead; addrSfs may stay null, and then mass signing is hidden.
        /// </summary>
        public static string addrIdProv;
        public static string addrIdClientID;
        public static string addrIdClientSecret;
        public static string addrScs;
        public static string addrSfs;
        public static string proxyUrl;
		    /// <summary>
		    /// The modal dialog opened from the menu, or null. Handlers close and dispose it before
		    /// they open another one, and the disconnect handler closes it with DialogResult.No.
		    /// </summary>
		    public Form currentDialog;
        /// <summary>
        /// Turns the PIN into its UTF-8 bytes and passes them to CloudData.bin2txt with a '\0'
        /// argument. The result is whatever text form bin2txt produces.
        /// </summary>
        public static string encodePin(string pin)
        {
            return CloudData.bin2txt(System.Text.Encoding.UTF8.GetBytes(pin), '\0');
        }

        /// <summary>
        /// Set to this instance near the end of the constructor, which gives static code a way to
        /// reach the form.
        /// </summary>
        public static MainForm mainFormDialog = null;

        /// <summary>
        /// Schedules the token refresh 30 seconds before cloud_token_time_out runs out, treating
        /// the timeout as seconds. For example, 300 gives (300 - 30) * 1000 = 270000 ms. A timeout
        /// of 30 or less leaves the timer stopped, so no refresh is scheduled.
        /// </summary>
        public void idpTimerRestart()
        {
            // Stopping first makes a repeated call start a fresh countdown instead of keeping the
            // old one.
            if (timerIDP.Enabled) timerIDP.Stop();
            if (CloudData.cloud_token_time_out > 30)
            {
                timerIDP.Interval = (CloudData.cloud_token_time_out - 30) * 1000;
                timerIDP.Start();
            }
        }
		/// <summary>
		/// Re-attaches the tray menu and allows the double-click login again. disableNi below
		/// undoes both.
		/// </summary>
		public void enableNi()
        {
            ni.ContextMenuStrip = mmenu;
			niEnable = true;
        }
        public void disableNi()
        {
            ni.ContextMenuStrip = null;
            niEnable = false;
        }

        public MainForm()
        {
            // Must run first: mmenu, timerIDP and components are created here, and the tray icon
            // set up below needs them.
            InitializeComponent();
			// Makes the pipe name unique to each account. The threads started at the end open the
			// pipe by this prefixed name, which is why they start only after this line.
			pipeName = WindowsIdentity.GetCurrent().Name.Replace('\\','_') + "_" + pipeName;
			
			// Culture and texts must be ready before refreshNi runs below, because it reads both.
			ci = Config.GetCultureInfo();
			
			texts = new ResourceManager("cloudService.LangRes.Texts", typeof(MainForm).Assembly);
				
			optionAutostart = Config.GetAutostart();
			optionRememberLastUserName = Config.GetRememberLastUserName();
			optionShowLoginDialogOnAppRequest = Config.GetShowLoginDialogOnAppRequest();
			optionShowLoginDialogOnStart = Config.GetShowLoginDialogOnStart();
			optionUnregisterCertsOnDisconnect = Config.GetUnregisterCertsOnDisconnect();
			optionRememberPINinCSP = Config.GetRememberPINinCSP();
			optionForgetPINinCSPonDisconnect = Config.GetForgetPINinCSPonDisconnect();
			proxyUrl = Config.GetProxy();

            // The lock objects must exist before refreshNi runs lock(CloudData.cs); locking on
            // null would throw.
            CloudData.cs = new object();
            CloudData.csLoginForm = new object();
            CloudData.cloud_connected = false;

            // Created inside components, so the form's Dispose also disposes the icon.
            ni = new NotifyIcon(components);
            ni.Icon = cloudService.Properties.Resources.MainIcoN;
            ni.ContextMenuStrip = mmenu;
            ni.DoubleClick += new System.EventHandler(this.ni_2Click);
            ni.Visible = true;
            niEnable = true;

            // Since cloud_connected was just set to false, this sets the localized captions and
            // the disconnected menu layout.
            refreshNi();

			currentDialog = null;
			mainFormDialog = this;

            // With this option on, certificates are unregistered at startup as well as on
            // disconnect and exit.
            if (optionUnregisterCertsOnDisconnect)
            {
                CloudData.cspUnregisterCertificates();
            }

            // One thread per allowed pipe instance; each runs pipeServerThread until sThreadsExit
            // is set.
            sTheads = new Thread[maxPipeCount];
            for (int i = 0; i < maxPipeCount; i++)
            {
                sTheads[i] = new Thread(pipeServerThread);
                sTheads[i].Start();
            }
        }

        /// <summary>
        /// Window message 0x0411 starts a plain-connect login when not connected. The message is
        /// still passed on to base.WndProc in every case.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0411)
            {
                if (!CloudData.cloud_connected)
                {
                    loginUser((int)ProcessRequestForm.RequestProcess.plainConnect);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Reloads every menu caption from texts with culture ci, so a language change applies on
        /// the next call. It then sets visibility from the connection state, the card types in
        /// CloudData.cloud_cards and the Config UI flags.
        /// </summary>
        public void refreshNi()
        {
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
            CloseToolStripMenuItem.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
            ManageCardStripMenuItem.Text = MainForm.texts.GetString("ManageCard", MainForm.ci);
            ManageCertStripMenuItem.Text = MainForm.texts.GetString("ManageCert", MainForm.ci);
            ManageCardInitStripMenuItem.Text = MainForm.texts.GetString("InitCard", MainForm.ci);
            ManageCardPersonalizeStripMenuItem.Text = MainForm.texts.GetString("PersonalizeCard", MainForm.ci);
            ManageCardChangePUKStripMenuItem.Text = MainForm.texts.GetString("ChangePuk", MainForm.ci);
            ManageCardResetPINStripMenuItem.Text = MainForm.texts.GetString("ResetPin", MainForm.ci);
            ManageCardChangePINStripMenuItem.Text = MainForm.texts.GetString("ChangePin", MainForm.ci);
            ManageCardCardListMenuItem.Text = MainForm.texts.GetString("CardList", MainForm.ci);
            ManageCertCertListMenuItem.Text = MainForm.texts.GetString("CertList", MainForm.ci);
            ManageCertImportCertMenuItem.Text = MainForm.texts.GetString("CertStore", MainForm.ci);
            ManageCertGeneratePKCS10MenuItem.Text = MainForm.texts.GetString("GeneratePKCS10", MainForm.ci);
            ManageCertDeletePKCS10MenuItem.Text = MainForm.texts.GetString("DeletePKCS10", MainForm.ci);
            CloudConnectToolStripMenuItem.Text = MainForm.texts.GetString("MMenuConnect", MainForm.ci);
            CloudDisconnectToolStripMenuItem.Text = MainForm.texts.GetString("MMenuDisconnect", MainForm.ci);
            OptionsStripMenuItem.Text = MainForm.texts.GetString("MMOptions", MainForm.ci);
            AboutStripMenuItem.Text = MainForm.texts.GetString("About", MainForm.ci);
            MassPadesStripMenuItem.Text = MainForm.texts.GetString("SFSPadesMassSigningMenuText", MainForm.ci);

            // Reads cloud_connected and cloud_cards under the same lock that the disconnect
            // handler uses to clear them, so it sees a consistent pair.
            lock (CloudData.cs)
            {
                if (CloudData.cloud_connected)
                {
                    CloudConnectToolStripMenuItem.Visible = false;
                    CloudDisconnectToolStripMenuItem.Visible = true;
                    // The scan records whether any Q card and any C card exist. For C cards it
                    // also records whether any of them has bit 4 set in tokenFlags.
                    bool hasQualifiedCard = false;
                    bool hasCryptoCard = false;
                    bool hasCCardOperation = false;
                    if (CloudData.cloud_cards != null)
                    {
                        foreach (SoftcardData sd in CloudData.cloud_cards)
                        {

                            if (sd.profileType == 'Q')
                            {
                                // znaleziona karta kwalifikowana
                                hasQualifiedCard = true;
                            }
                            if (sd.profileType == 'C')
                            {
                                // znaleziona karta kryptograficzna
                                hasCryptoCard = true;
                                // Only C cards are checked for bit 4. Q cards enable the PIN items
                                // without any flag check.
                                if ((sd.tokenFlags & 4) == 4)
                                {
                                    hasCCardOperation = true;
                                }
                            }
                        }
                    }
                    // lastOp ends up true only when both management submenus are visible, and the
                    // separator shows only then. For example, cert management hidden sets lastOp
                    // to false and hides the separator.
                    bool lastOp = true;
                    if (Config.GetUIShowCardManagement())
                    {
                        ManageCardStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardStripMenuItem.Visible = false;
                        lastOp = false;
                    }
                    if (Config.GetUIShowCertManagement())
                    {
                        ManageCertStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCertStripMenuItem.Visible = false;
                        lastOp = false;
                    }
                    if (lastOp)
                    {
                        ManageCardMenuSeparator.Visible = true;
                    }
                    else
                    {
                        ManageCardMenuSeparator.Visible = false;
                    }

                    // The card-list and personalize items depend only on Config, not on which
                    // cards exist.
                    if (Config.GetUIShowCardList())
                    {
                        ManageCardCardListMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardCardListMenuItem.Visible = false;
                    }

                    if (Config.GetUIShowCardPersonalization())
                    {
                        ManageCardPersonalizeStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardPersonalizeStripMenuItem.Visible = false;
                    }

                    // Shown when a Q card exists and Config allows the item for Q cards, or when a
                    // C card with bit 4 exists and Config allows it for C cards. The reset-PIN,
                    // change-PUK and init items below use the same rule.
                    if ((hasQualifiedCard && Config.GetUIShowQCardChangePin())
                        || (hasCryptoCard && hasCCardOperation && Config.GetUIShowCCardChangePin())
                        )
                    {
                        ManageCardChangePINStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardChangePINStripMenuItem.Visible = false;
                    }

                    if ((hasQualifiedCard && Config.GetUIShowQCardResetPin())
                        || (hasCryptoCard && hasCCardOperation && Config.GetUIShowCCardResetPin())
                        )
                    {
                        ManageCardResetPINStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardResetPINStripMenuItem.Visible = false;
                    }

                    if ((hasQualifiedCard && Config.GetUIShowQCardChangePuk())
                        || (hasCryptoCard && hasCCardOperation && Config.GetUIShowCCardChangePuk())
                        )
                    {
                        ManageCardChangePUKStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardChangePUKStripMenuItem.Visible = false;
                    }

                    if ((hasQualifiedCard && Config.GetUIShowQCardInit())
                        || (hasCryptoCard && hasCCardOperation && Config.GetUIShowCCardInit())
                        )
                    {
                        ManageCardInitStripMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCardInitStripMenuItem.Visible = false;
                    }
                    if (Config.GetUIShowCertList())
                    {
                        ManageCertCertListMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCertCertListMenuItem.Visible = false;
                    }

                    if (Config.GetUIShowCertImport())
                    {
                        ManageCertImportCertMenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCertImportCertMenuItem.Visible = false;
                    }

                    // The certificate request items need only a C card to exist, not bit 4, unlike
                    // the PIN items above.
                    if ((hasQualifiedCard && Config.GetUIShowQCertGenerateRequest())
                        || (hasCryptoCard && Config.GetUIShowCCertGenerateRequest()))
                    {
                        ManageCertGeneratePKCS10MenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCertGeneratePKCS10MenuItem.Visible = false;
                    }

                    if ((hasQualifiedCard && Config.GetUIShowQCertDeleteRequests())
                        || (hasCryptoCard && Config.GetUIShowCCertDeleteRequests()))
                    {
                        ManageCertDeletePKCS10MenuItem.Visible = true;
                    }
                    else
                    {
                        ManageCertDeletePKCS10MenuItem.Visible = false;
                    }
                    // addrSfs is set only by loginUser from Config.GetSFSAddress, so a null
                    // address keeps this item hidden even when Config allows it.
                    if (MainForm.addrSfs != null && Config.GetUIShowPadesMassSigning())
                    {
                        MassPadesStripMenuItem.Visible = true;
                    }
                    else
                    {
                        MassPadesStripMenuItem.Visible = false;
                    }
                    // Two-line tray tooltip: the app name, then the connection status.
                    ni.Text = MainForm.texts.GetString("AppName", MainForm.ci) + "\n" + MainForm.texts.GetString("StatusConnected", MainForm.ci);
                }
                else
                {
                    // Only the parent submenus are hidden here. Their child items keep their last
                    // visibility until the next connected refresh recomputes them.
                    CloudDisconnectToolStripMenuItem.Visible = false;
                    CloudConnectToolStripMenuItem.Visible = true;
                    ManageCardStripMenuItem.Visible = false;
                    ManageCertStripMenuItem.Visible = false;
                    ManageCardMenuSeparator.Visible = false;
                    MassPadesStripMenuItem.Visible = false;
                    ni.Text = MainForm.texts.GetString("AppName", MainForm.ci) + "\n" + MainForm.texts.GetString("StatusDisconnected",MainForm.ci);
                }
            }
        }

        /// <summary>
        /// Closes any open dialog, reloads the server addresses from Config and shows LoginForm
        /// modally. Success is judged only by CloudData.cloud_connected afterwards; on success it
        /// switches the icon, refreshes the menu, shows a summary balloon and schedules the token
        /// refresh.
        /// </summary>
        public void loginUser(int reqProcess)
        {
            if (currentDialog != null)
            {
                // Any exception from closing the old dialog is ignored, and the reference is
                // cleared either way.
                try
                {
                    currentDialog.Close();
                    currentDialog.Dispose();
                }
                catch 
                {
                }
                currentDialog = null;
            }

            addrIdProv = null;
            addrScs = null;
            addrSfs = null;

            // Besides returning the address, this fills addrIdClientID and addrIdClientSecret
            // through its ref parameters.
            addrIdProv = Config.GetIdProviderAddress(ref addrIdClientID, ref addrIdClientSecret);
            addrScs = Config.GetCloudCardAddress();
            addrSfs = Config.GetSFSAddress();

            // Only the identity provider and cloud card addresses are required here; a missing SFS
            // address just hides mass signing later.
            if (addrIdProv == null || addrScs == null)
            {
                MessageBox.Show(texts.GetString("ConfigServAddrReadError", ci), texts.GetString("AppName", ci), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // Exceptions from creating or showing the login dialog are swallowed. The connected
            // check below decides what happens next.
            try
            {
                currentDialog = new LoginForm(reqProcess);
                currentDialog.ShowDialog();
                currentDialog = null;
            }
            catch 
            {
            }
            if (CloudData.cloud_connected)
            {
                
                ni.Icon = cloudService.Properties.Resources.MainIco2;
                refreshNi();
                string balTitle = texts.GetString("ConnectedBaloonTitle", ci);
                // For example, two cards holding 1 and 2 certificates give a certificate count of
                // 3 and a card count of 2. A null card list reports 0 for both.
                string balContent = texts.GetString("AvaibleCertCount", ci) + " ";
                if (CloudData.cloud_cards == null)
                {
                    balContent += "0\n" + texts.GetString("AvaibleCardCount", ci) + " 0";
                }
                else
                {
                    int certCount = 0;
                    foreach (SoftcardData sc in CloudData.cloud_cards)
                    {
                        if (sc.certificates != null)
                        {
                            certCount += sc.certificates.Count;
                        }
                    }
                    balContent += certCount.ToString() + "\n" + texts.GetString("AvaibleCardCount", ci) + " " + CloudData.cloud_cards.Length.ToString();
                }

                this.ni.ShowBalloonTip(5000, balTitle, balContent, ToolTipIcon.Info);
                // Starts the countdown to the token refresh, based on the timeout the login left
                // in CloudData.
                this.idpTimerRestart();
            }
        }
        private void ni_2Click(object sender, EventArgs e)
        {
            // A double-click starts a login only when niEnable is set and there is no connection
            // yet.
            if (niEnable && !CloudData.cloud_connected)
            {
                loginUser((int)ProcessRequestForm.RequestProcess.plainConnect);
            }
        }

        /// <summary>
        /// Stops the pipe server threads. It sets sThreadsExit, then repeatedly connects to the
        /// pipe as a client to wake threads blocked in WaitForConnection. Each woken thread sees
        /// the flag, closes its instance and returns.
        /// </summary>
        private void closeThreads()
        {
            if (sTheads != null)
            {
                sThreadsExit = true;
                // odpalenie dodatkowych połączeń
                while (true)
                {
                    
                    // Each successful connect releases one waiting server instance.
                    NamedPipeClientStream pipe = new NamedPipeClientStream(pipeName);
                    try
                    {
                        pipe.Connect(100);
                        pipe.Close();
                    }
                    catch (Exception) 
                    {
                        // Connect fails once no server instance accepts within 100 ms, which means
                        // the threads have stopped listening, so the loop ends.
                        break;
                    }
                }
                sTheads = null;
            }
        }

        /// <summary>
        /// Exit item. The timer is stopped first so no token refresh runs during shutdown.
        /// this.Close then raises FormClosing, which unregisters again and calls closeThreads a
        /// second time; that second call does nothing because sTheads is already null.
        /// </summary>
        private void koniecToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timerIDP.Stop();
            ni.Visible = false;
            if (optionUnregisterCertsOnDisconnect)
            {
                CloudData.cspUnregisterCertificates();
            }
            closeThreads();
            this.Close();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The designer starts the form minimized and out of the taskbar, and hiding it here
            // leaves only the tray icon visible.
            this.Hide();
            if (optionShowLoginDialogOnStart)
            {
                loginUser((int)ProcessRequestForm.RequestProcess.plainConnect);
            }
        }

        /// <summary>
        /// Serves one pipe instance per loop pass. It waits for a client, answers requests until
        /// the session ends, then disconnects and creates a fresh instance, repeating until
        /// sThreadsExit is set.
        /// </summary>
        private static void pipeServerThread(object data)
        {
            do
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    // If the instance cannot be created, the thread ends for good and the pool has
                    // one fewer listener.
                    pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxPipeCount, PipeTransmissionMode.Byte);
                }
                catch
                {
                    break;
                }
                // Blocks until a client connects. closeThreads relies on this to wake the thread
                // during shutdown.
                pipe.WaitForConnection();
                // A connection that arrives after the exit flag is set is not served; it only lets
                // the thread reach the exit check.
                if (!sThreadsExit)
                {
                    while (true)
                    {
                        try
                        {
                            byte[] cBuffer = new byte[8192];
                            if (sThreadsExit)
                            {
                                break;
                            }

                            int eBytes = 0;
                            try
                            {
                                // Read errors are swallowed and leave eBytes at 0, which ends the
                                // session the same way a closed client does.
                                eBytes = pipe.Read(cBuffer, 0, cBuffer.Length);
                            }
                            catch
                            {
                            }
                            if (eBytes == 0)
                            {
                                break;
                            }
                            // A read that fills the whole buffer ends the session without a reply.
                            // For example, 8192 bytes in one read are dropped, so a request must
                            // arrive as 8191 bytes or fewer per read.
                            if (eBytes == cBuffer.Length)
                            {
                                break;
                            }
                            // The request is decoded as UTF-8 and handed to
                            // pipeProtocol.processCommand. A null reply ends the session;
                            // otherwise the reply is sent back as UTF-8.
                            string retStr = pipeProtocol.processCommand(Encoding.UTF8.GetString(cBuffer, 0, eBytes));
                            if (retStr == null)
                            {
                                break;
                            }
                            byte[] oBuffer = Encoding.UTF8.GetBytes(retStr);
                            pipe.Write(oBuffer, 0, oBuffer.Length);
                            pipe.Flush();
                        }
                        catch
                        {
                            break;
                        }

                    }
                }
                // Errors from Flush or Disconnect are ignored, and the finally block closes the
                // instance regardless.
                try
                {
                    if (pipe != null)
                    {
                        pipe.Flush();
                        pipe.Disconnect();
                    }
                }
                catch (Exception)
                {
                }
                finally 
                {
                    if (pipe != null)
                    {
                        pipe.Close();
                    }
                }
            }
            while (!sThreadsExit);
        }

        private void CloudConnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            loginUser((int)ProcessRequestForm.RequestProcess.plainConnect);
        }

        /// <summary>
        /// Drops the connection: it closes any open dialog, stops the refresh timer, clears the
        /// stored credentials, tokens and card list, optionally unregisters certificates, and
        /// restores the disconnected icon and menu.
        /// </summary>
        private void CloudDisconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (currentDialog != null)
			{
                // The dialog is closed with DialogResult.No and is not disposed here, unlike in
                // the other handlers.
                currentDialog.DialogResult = DialogResult.No;
				currentDialog.Close();
				currentDialog = null;
			}
            timerIDP.Stop();
            // Cleared under the same lock that refreshNi reads through, so it never sees a
            // half-cleared state.
            lock (CloudData.cs)
            {
                CloudData.cloud_connected = false;
                CloudData.cloud_username = null;
                CloudData.cloud_password = null;
                CloudData.cloud_access_token = null;
                CloudData.cloud_refresh_access_token = null;
                CloudData.cloud_cards = null;
            }
            if (optionUnregisterCertsOnDisconnect)
            {
                CloudData.cspUnregisterCertificates();
            }
            ni.Icon = cloudService.Properties.Resources.MainIcoN;
            refreshNi();
        }

        /// <summary>
        /// Offers for initialization the cards that pass the profile filter and the flag test
        /// below. Nothing opens when no card qualifies.
        /// </summary>
        private void ManageCardInitStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            bool qCardEnabled = Config.GetUIShowQCardInit();
            bool cCardEnabled = Config.GetUIShowCCardInit();
            List<SoftcardData> tempList = new List<SoftcardData>();
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sd in CloudData.cloud_cards)
                {
                    // In this switch, break leaves the switch and goes on to the flag test, while
                    // continue skips the card. So C and Q cards need their Config switch, and any
                    // other profile type always goes on to the flag test.
                    switch (sd.profileType)
                    {
                        case 'C' :
                            if (cCardEnabled)
                            {
                                break;
                            }
                            continue;
                        case 'Q' :
                            if (qCardEnabled)
                            {
                                break;
                            }
                            continue;
                        default:
                            break;
                    }
                    // Requires bit 4 set, bit 1024 clear, and a valid card. For example,
                    // tokenFlags 4 passes, while 1028 (1024 + 4) fails.
                    if ((sd.tokenFlags & 4) == 4 && (sd.tokenFlags & 1024) == 0 && sd.valid)
                    {
                        tempList.Add(sd);
                    }
                }
            }
            if (tempList.Count == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("InitCardNoCards", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            currentDialog = new initCardForm(tempList.ToArray());
            // The menu is refreshed only when the dialog returns OK.
            if (currentDialog.ShowDialog() == DialogResult.OK)
            {
                refreshNi();
            }
            currentDialog = null;
        }

        /// <summary>
        /// Shared Click handler for the change-PUK, reset-PIN and change-PIN items. The sender
        /// picks the changePinForm operation and the Config switches used to filter cards.
        /// </summary>
        private void ManageCardChangePUKStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            int pinOp = 0;
            bool qCardEnabled = false;
            bool cCardEnabled = false;
            if (sender == ManageCardChangePUKStripMenuItem)
            {
                pinOp = (int)changePinForm.opType.changePuk;
                qCardEnabled = Config.GetUIShowQCardChangePuk();
                cCardEnabled = Config.GetUIShowCCardChangePuk();
            }
            if (sender == ManageCardResetPINStripMenuItem)
            {
                pinOp = (int)changePinForm.opType.resetPin;
                qCardEnabled = Config.GetUIShowQCardResetPin();
                cCardEnabled = Config.GetUIShowCCardResetPin();
            }
            if (sender == ManageCardChangePINStripMenuItem)
            {
                pinOp = (int)changePinForm.opType.changePin;
                qCardEnabled = Config.GetUIShowQCardChangePin();
                cCardEnabled = Config.GetUIShowCCardChangePin();
            }
            // If the sender is none of the three items, pinOp stays 0 and nothing happens.
            if (pinOp != 0)
            {
                List<SoftcardData> tempList = new List<SoftcardData>();
                if (CloudData.cloud_cards != null)
                {
                    foreach (SoftcardData sd in CloudData.cloud_cards)
                    {
                        switch (sd.profileType)
                        {
                            case 'C':
                                if (cCardEnabled)
                                {
                                    break;
                                }
                                continue;
                            case 'Q':
                                if (qCardEnabled)
                                {
                                    break;
                                }
                                continue;
                            default:
                                break;
                        }
                        // 1028 is bit 4 and bit 1024 together, and both must be set. These are the
                        // cards that the init filter rejects: 1028 passes here, while plain 4 does
                        // not.
                        if ((sd.tokenFlags & 1028) == 1028 && sd.valid)
                        {
                            tempList.Add(sd);
                        }
                    }
                }
                if (tempList.Count == 0)
                {
                    MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                currentDialog = new changePinForm(tempList.ToArray(), pinOp);
                if (currentDialog.ShowDialog() == DialogResult.OK)
                {
                    refreshNi();
                }
                currentDialog = null;
            }
        }

        /// <summary>
        /// Opens the card list whenever a card list exists at all, with no filtering by type or
        /// flags.
        /// </summary>
        private void ManageCardCardListMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            if (CloudData.cloud_cards == null)
            {
                MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            currentDialog = new CardListForm();
            if (currentDialog.ShowDialog() == DialogResult.OK)
            {
                refreshNi();
            }
            currentDialog = null;
        }

        private void AboutStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            currentDialog = new AboutForm();
            currentDialog.ShowDialog();
            currentDialog = null;
        }

        /// <summary>
        /// Opens the certificate list only if the cards together hold at least one certificate.
        /// </summary>
        private void ManageCertCertListMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            int certCount = 0;
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sc in CloudData.cloud_cards)
                {
                    if (sc.certificates != null)
                    {
                        certCount += sc.certificates.Count;
                    }
                }
            }
            if (certCount == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("NoCerts", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            currentDialog = new CertListForm();
            if (currentDialog.ShowDialog() == DialogResult.OK)
            {
                refreshNi();
            }
            currentDialog = null;
        }

        /// <summary>
        /// Opens the certificate store dialog if at least one card is marked valid.
        /// </summary>
        private void ManageCertImportCertMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            int cardCount = 0;
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sd in CloudData.cloud_cards)
                {
                    if (sd.valid)
                    {
                        ++cardCount;
                    }
                }
            }
            if (cardCount == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            currentDialog = new StoreCertForm();
            currentDialog.ShowDialog();
            currentDialog = null;
        }

        /// <summary>
        /// Offers certificate request generation for valid cards that pass the profile filter and
        /// the flag test below.
        /// </summary>
        private void ManageCertGeneratePKCS10MenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            bool qCardEnabled = Config.GetUIShowQCertGenerateRequest();
            bool cCardEnabled = Config.GetUIShowCCertGenerateRequest();
            List<SoftcardData> tempList = new List<SoftcardData>();
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sd in CloudData.cloud_cards)
                {
                    switch (sd.profileType)
                    {
                        case 'C':
                            if (cCardEnabled)
                            {
                                break;
                            }
                            continue;
                        case 'Q':
                            if (qCardEnabled)
                            {
                                break;
                            }
                            continue;
                        default:
                            break;
                    }
                    if (sd.valid)
                    {
                        // Accepts a card when bit 4 is clear, or when bits 8 and 1024 (together
                        // 1032) are both set. For example, 0 and 1036 pass, while 4 and 1028 fail.
                        if ((sd.tokenFlags & 4) != 4 || (sd.tokenFlags & 1032) == 1032)
                        {
                            tempList.Add(sd);
                        }
                    }
                }
            }
            if (tempList.Count == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            currentDialog = new GeneratePKCS10Form(tempList.ToArray());
            currentDialog.ShowDialog();
            currentDialog = null;
        }

        /// <summary>
        /// Uses the same card filter as request generation, but with the delete-request Config
        /// switches, and opens DeleteKeysForm.
        /// </summary>
        private void ManageCertDeletePKCS10MenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            bool qCardEnabled = Config.GetUIShowQCertDeleteRequests();
            bool cCardEnabled = Config.GetUIShowCCertDeleteRequests();
            List<SoftcardData> tempList = new List<SoftcardData>();
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sd in CloudData.cloud_cards)
                {
                    switch (sd.profileType)
                    {
                        case 'C':
                            if (cCardEnabled)
                            {
                                break;
                            }
                            continue;
                        case 'Q':
                            if (qCardEnabled)
                            {
                                break;
                            }
                            continue;
                        default:
                            break;
                    }
                    if (sd.valid)
                    {
                        if ((sd.tokenFlags & 4) != 4 || (sd.tokenFlags & 1032) == 1032)
                        {
                            tempList.Add(sd);
                        }
                    }
                }
            }
            if (tempList.Count == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            currentDialog = new DeleteKeysForm(tempList.ToArray());
            currentDialog.ShowDialog();
            currentDialog = null;
        }

        private void OptionsStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            currentDialog = new OptionsForm();
            currentDialog.ShowDialog();
            currentDialog = null;
            // Refreshes after the dialog so that captions and visibility pick up any changed
            // language or UI settings.
            refreshNi();
        }

        /// <summary>
        /// Opens personalization without checking the card list, then refreshes the menu.
        /// </summary>
        private void ManageCardPersonalizeStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            currentDialog = new PersonalizeCardForm();
            currentDialog.ShowDialog();
            currentDialog = null;
            refreshNi();
        }

        /// <summary>
        /// Runs on every close. It hides the tray icon, optionally unregisters certificates and
        /// stops the pipe threads.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.ni.Visible = false;
            if (MainForm.optionUnregisterCertsOnDisconnect)
            {
                CloudData.cspUnregisterCertificates();
            }
            closeThreads();
        }

        /// <summary>
        /// Reuses the disconnect handler to drop the session, then tells the user with a balloon.
        /// </summary>
        public void logoutTicketTimeOut()
        {
            this.CloudDisconnectToolStripMenuItem_Click(this, null);
            this.ni.ShowBalloonTip(5000, MainForm.texts.GetString("DisconnectedBaloonTitle", MainForm.ci), MainForm.texts.GetString("DisconnectedBaloonText", MainForm.ci), ToolTipIcon.Info);
        }

        private void timerIDP_Tick(object sender, EventArgs e)
        {
            // Stopped first so that the timer cannot tick again while the refresh call runs. A new
            // interval from the updated cloud_token_time_out takes effect only through
            // idpTimerRestart.
            timerIDP.Stop();
            // A non-zero result means the refresh failed, and the session is then ended.
            if (serverProtocol.serverRefreshToken(MainForm.addrIdProv, MainForm.addrIdClientID, MainForm.addrIdClientSecret, CloudData.cloud_refresh_access_token, ref CloudData.cloud_access_token, ref CloudData.cloud_token_time_out) != 0)
            {
                // timer wygasł i nie udało się odświeżyć
                logoutTicketTimeOut();
            }
        }

        /// <summary>
        /// Opens the PAdES mass-signing dialog only if the cards hold at least one certificate,
        /// then refreshes the menu.
        /// </summary>
        private void MassPadesStripMenuItem_Click(object sender, EventArgs e)
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                currentDialog = null;
            }
            int certCount = 0;
            if (CloudData.cloud_cards != null)
            {
                foreach (SoftcardData sc in CloudData.cloud_cards)
                {
                    if (sc.certificates != null)
                    {
                        certCount += sc.certificates.Count;
                    }
                }
            }
            if (certCount == 0)
            {
                MessageBox.Show(MainForm.texts.GetString("NoCerts", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            currentDialog = new PadesMassSign();
            currentDialog.ShowDialog();
            currentDialog = null;
            refreshNi();
        }
    }
}
