/*
 * Runs a hidden tray-icon form that owns the cloud signing session: it loads options from Config,
 * logs startup details, and starts a fixed pool of named-pipe server threads that pass each client
 * request to PipeProtocol.processCommand. Login starts from the tray menu, a double-click, posted
 * window messages, or, in the /autologin and /otpauth modes, on its own at startup; tokens and
 * cards go into static CloudData fields that the menu code reads under the CloudData.cs lock.
 * After login a WinForms timer renews the session 30 seconds before the token timeout, by refresh
 * token or by a new seed login, and a failed refresh logs out. Menu items open one modal dialog at
 * a time through currentDialog, after filtering cards by profile and token flags. Closing logs
 * out, unregisters certificates when that option is set, and stops the pipe threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO.Pipes;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CloudService
{
	public class MainForm : Form
	{
		public static string encodePin(string pin)
		{
			// The PIN is turned into UTF-8 bytes and handed to CloudData.bin2txt, so non-ASCII
			// characters become several bytes before that conversion.
			return CloudData.bin2txt(Encoding.UTF8.GetBytes(pin), true, '\0');
		}
		public void idpTimerRestart()
		{
			// Any pending countdown is stopped first, so each restart replaces the old interval
			// instead of adding a second schedule.
			if (this.timerIDP.Enabled)
			{
				this.timerIDP.Stop();
			}
			// The renewal fires 30 seconds before the token runs out. A timeout of 300 seconds
			// gives (300 - 30) * 1000 = 270000 ms. A timeout of 30 seconds or less leaves the
			// timer stopped, so no refresh happens and the session is never renewed by this timer.
			if (CloudData.cloud_token_time_out > 30)
			{
				this.timerIDP.Interval = (CloudData.cloud_token_time_out - 30) * 1000;
				this.timerIDP.Start();
			}
		}
		public void enableNi()
		{
			// Restores the tray menu and allows the double-click login again; disableNi undoes
			// both, and ni_2Click checks niEnable before logging in.
			this.ni.ContextMenuStrip = this.mmenu;
			this.niEnable = true;
		}
		public void disableNi()
		{
			this.ni.ContextMenuStrip = null;
			this.niEnable = false;
		}
		public MainForm()
		{
			// Must run first: it creates mmenu, the timers and the menu items that the code below
			// and refreshNi use.
			this.InitializeComponent();
			// The culture and resource manager are loaded before anything logs or calls refreshNi,
			// since both read texts through ci.
			MainForm.ci = Config.getCultureInfo();
			MainForm.texts = new ResourceManager("CloudService.LangRes.Texts", typeof(MainForm).Assembly);
			MainForm.optionAutostart = Config.getAutostart();
			MainForm.optionRememberLastUserName = Config.getRememberLastUserName();
			MainForm.optionShowLoginDialogOnAppRequest = Config.getShowLoginDialogOnAppRequest();
			MainForm.optionShowLoginDialogOnStart = Config.getShowLoginDialogOnStart();
			MainForm.optionUnregisterCertsOnDisconnect = Config.getUnregisterCertsOnDisconnect();
			MainForm.optionRememberPINinCSP = Config.getRememberPINinCSP();
			MainForm.optionForgetPINinCSPonDisconnect = Config.getForgetPINinCSPonDisconnect();
			MainForm.proxyUrl = Config.getProxy();
			// The session starts disconnected; WndProc, ni_2Click and refreshNi all branch on this
			// flag.
			CloudData.cloud_connected = false;
			LogClass.DeleteOldLogs(7);
			MainForm.log = new LogClass();
			MainForm.log.Log(false, "\n**********", true);
			// The bitness text is added to the startup log line together with the application name
			// and assembly version.
			string bitness = "(32-bit)";
			if (Environment.Is64BitProcess)
			{
				bitness = "(64-bit)";
			}
			MainForm.log.Log(false, DateTime.UtcNow.ToString("u") + ", " + MainForm.texts.GetString("AppName", MainForm.ci) + " v." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " " + bitness, true);
			if (Config.otpAuth)
			{
				MainForm.log.Log(false, "param: /otpauth", true);
			}
			else if (Config.autoLogin)
			{
				MainForm.log.Log(false, "param: /autologin", true);
			}
			// The pipe name is kept in Config so later runs reuse it. When none is stored a new
			// GUID-based name is made; if saving it throws, the new name is still used for this
			// run because it was assigned before setPipeName was called.
			MainForm.pipeName = Config.getPipeName();
			if (MainForm.pipeName == null)
			{
				MainForm.log.Log(false, "creating pipe name", true);
				try
				{
					MainForm.pipeName = "SimplySign-" + Guid.NewGuid().ToString();
					Config.setPipeName(MainForm.pipeName);
				}
				catch (Exception ex)
				{
					MainForm.log.Log(false, "creating pipe name exception: " + ex.Message, true);
				}
			}
			MainForm.log.Log(false, "pipe name: " + MainForm.pipeName, true);
			MainForm.log.Log(false, CloudData.getMiddlewareFilesVersionString(), true);
			// The automatic modes never show a login dialog and always unregister certificates on
			// disconnect, whatever the stored options say.
			if (Config.otpAuth || Config.autoLogin)
			{
				MainForm.optionShowLoginDialogOnStart = false;
				MainForm.optionShowLoginDialogOnAppRequest = false;
				MainForm.optionUnregisterCertsOnDisconnect = true;
			}
			// Registrations are cleared at startup when the option is set, before any login here
			// registers new certificates.
			if (MainForm.optionUnregisterCertsOnDisconnect)
			{
				CloudData.cspUnregisterCertificates();
			}
			this.ni = new NotifyIcon(this.components);
			this.ni.Icon = CloudService.Properties.Resources.MainIcoN;
			this.ni.ContextMenuStrip = this.mmenu;
			this.ni.DoubleClick += new EventHandler(this.ni_2Click);
			// In the automatic modes the tray icon stays hidden, but it is still created and used
			// for menu state and balloon calls.
			if (Config.autoLogin || Config.otpAuth)
			{
				this.ni.Visible = false;
			}
			else
			{
				this.ni.Visible = true;
			}
			this.niEnable = true;
			this.refreshNi();
			this.currentDialog = null;
			MainForm.mainFormDialog = this;
			// One thread per allowed pipe instance, so up to maxPipeCount clients can be served at
			// once. Each runs pipeServerThread until sThreadsExit is set by closeThreads.
			this.sTheads = new Thread[MainForm.maxPipeCount];
			for (int i = 0; i < MainForm.maxPipeCount; i++)
			{
				this.sTheads[i] = new Thread(new ParameterizedThreadStart(MainForm.pipeServerThread));
				this.sTheads[i].Start();
			}
			// In /otpauth mode the seed file, the config file and the certificate are each parsed
			// and logged on their own, so a failure in one still lets the others report.
			if (Config.otpAuth)
			{
				bool seedOk = CloudData.parseOtpAuthSeed(Config.otpAuthSeedFileName);
				if (seedOk)
				{
					MainForm.log.Log(false, "otp auth seed ok. user: " + Config.otpAuthData.userLogin, true);
				}
				else
				{
					MainForm.log.Log(false, "error parsing seed. " + Config.otpAuthException, true);
				}
				bool configOk = CloudData.parseOtpAuthConfig(Config.otpAuthConfigFileName);
				if (configOk)
				{
					MainForm.log.Log(false, "otp auth config ok. userId: " + Config.otpAuthUserId + ". card: " + Config.otpAuthCardNo, true);
				}
				else
				{
					MainForm.log.Log(false, "error parsing config. " + Config.otpAuthException, true);
				}
				X509Certificate2 otpCert = CloudData.parseOtpAuthCert(Config.otpAuthConfigCertName);
				if (otpCert != null)
				{
					string certInfo = string.Concat(new string[]
					{
						"certificate sn:",
						CloudData.getCertSerialNo(otpCert, false),
						" issuer:\"",
						CloudData.getCertIssuer(otpCert),
						"\" type:",
						LogClass.certType2txt(CloudData.getCertType(otpCert))
					});
					MainForm.log.Log(false, certInfo, true);
					// The public key is taken from the certificate as PEM; loginUserSeed later
					// stores it on the synthetic card, and a null here makes the checks below
					// fail.
					Config.otpAuthPubKey = CloudData.getCertPublicKeyPem(otpCert);
				}
				else
				{
					MainForm.log.Log(false, "error parsing certificate. " + Config.otpAuthException, true);
				}
				// Cross-checks only run when all three parts parsed. The user id in the config
				// must match the login in the seed, and the key must have been read; either
				// mismatch clears a flag so the form is closed below.
				if (seedOk && configOk && otpCert != null)
				{
					if (Config.otpAuthUserId != Config.otpAuthData.userLogin)
					{
						MainForm.log.Log(false, "otp auth: user name mismatch", true);
						seedOk = false;
					}
					if (Config.otpAuthPubKey == null)
					{
						MainForm.log.Log(false, "otp auth: cant parse public key", true);
						configOk = false;
					}
				}
				if (seedOk && configOk && otpCert != null)
				{
					// Reading base.Handle creates the window handle if needed, so the message can
					// be queued from the constructor. 1043 is handled in WndProc once the message
					// loop runs, which starts loginUserSeed after construction ends.
					MainForm.PostMessageW(base.Handle, 1043U, IntPtr.Zero, IntPtr.Zero);
					return;
				}
				// 16 is the standard Windows close message; posting it shuts the application down
				// through the normal FormClosing path when the /otpauth setup is unusable.
				MainForm.PostMessageW(base.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			else if (Config.autoLogin)
			{
				// 1042 makes WndProc run loginUserOTP once the message loop starts.
				MainForm.PostMessageW(base.Handle, 1042U, IntPtr.Zero, IntPtr.Zero);
			}
		}
		/// <summary>
		/// Handles the private messages 1041, 1042 and 1043 (all in the user-defined range above
		/// 1024) that start a login of the matching kind, and only while not connected, so a
		/// repeated message does nothing after login. Every message, the close message included,
		/// still goes on to base.WndProc.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 16)
			{
				MainForm.log.Log(true, "close request received", true);
			}
			else if (m.Msg == 1041)
			{
				if (!CloudData.cloud_connected)
				{
					this.loginUser(0);
				}
			}
			else if (m.Msg == 1042)
			{
				if (!CloudData.cloud_connected)
				{
					this.loginUserOTP();
				}
			}
			else if (m.Msg == 1043 && !CloudData.cloud_connected)
			{
				this.loginUserSeed();
			}
			base.WndProc(ref m);
		}
		/// <summary>
		/// Sets every menu text from the resources for the current culture, then shows or hides
		/// items from the connection state, the card list and the UI options in Config. Called
		/// after login, logout, options and card changes so the menu matches CloudData.
		/// </summary>
		public void refreshNi()
		{
			base.Text = MainForm.texts.GetString("AppName", MainForm.ci);
			this.miCloseToolStrip.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
			this.miManageCardStrip.Text = MainForm.texts.GetString("ManageCard", MainForm.ci);
			this.miManageCertStrip.Text = MainForm.texts.GetString("ManageCert", MainForm.ci);
			this.miManageCardInitStrip.Text = MainForm.texts.GetString("InitCard", MainForm.ci);
			this.miManageCardPersonalizeStrip.Text = MainForm.texts.GetString("PersonalizeCard", MainForm.ci);
			this.miManageCardChangePUKStrip.Text = MainForm.texts.GetString("ChangePuk", MainForm.ci);
			this.miManageCardResetPINStrip.Text = MainForm.texts.GetString("ResetPin", MainForm.ci);
			this.miManageCardChangePINStrip.Text = MainForm.texts.GetString("ChangePin", MainForm.ci);
			this.miManageCardCardList.Text = MainForm.texts.GetString("CardList", MainForm.ci);
			this.miManageCertCertList.Text = MainForm.texts.GetString("CertList", MainForm.ci);
			this.miManageCertImportCert.Text = MainForm.texts.GetString("CertStore", MainForm.ci);
			this.miManageCertGeneratePKCS10.Text = MainForm.texts.GetString("GeneratePKCS10", MainForm.ci);
			this.miManageCertDeletePKCS10.Text = MainForm.texts.GetString("DeletePKCS10", MainForm.ci);
			this.miCloudRefreshToolStrip.Text = MainForm.texts.GetString("MMenuRefresh", MainForm.ci);
			this.miCloudConnectToolStrip.Text = MainForm.texts.GetString("MMenuConnect", MainForm.ci);
			this.miCloudDisconnectToolStrip.Text = MainForm.texts.GetString("MMenuDisconnect", MainForm.ci);
			this.miOptionsStrip.Text = MainForm.texts.GetString("MMOptions", MainForm.ci);
			this.miAboutStrip.Text = MainForm.texts.GetString("About", MainForm.ci);
			this.miOpenLogFolder.Text = MainForm.texts.GetString("OpenLogFolder", MainForm.ci);
			this.miMassPadesStrip.Text = MainForm.texts.GetString("SFSPadesMassSigningMenuText", MainForm.ci);
			// The lock keeps cloud_cards and cloud_connected from being changed by the disconnect
			// or seed login code while the menu is rebuilt.
			lock (CloudData.cs)
			{
				if (CloudData.cloud_connected)
				{
					if (Config.getUIShowCardListRefresh())
					{
						this.miCloudRefreshToolStrip.Visible = true;
					}
					else
					{
						this.miCloudRefreshToolStrip.Visible = false;
					}
					this.miCloudConnectToolStrip.Visible = false;
					this.miCloudDisconnectToolStrip.Visible = true;
					bool hasQCard = false;
					bool hasCCard = false;
					bool hasManageableCCard = false;
					if (CloudData.cloud_cards != null)
					{
						// Any 'Q' card counts for the PIN, PUK and init items; a 'C' card counts
						// for them only when its flags hold every bit of TOKEN_LOGIN_NEED. Request
						// generation and deletion accept any 'C' card.
						foreach (SoftcardData softcardData in CloudData.cloud_cards)
						{
							if (softcardData.profileType == 'Q')
							{
								hasQCard = true;
							}
							if (softcardData.profileType == 'C')
							{
								hasCCard = true;
								if ((softcardData.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
								{
									hasManageableCCard = true;
								}
							}
						}
					}
					// The separator is shown only when both the card and the certificate submenus
					// are shown; hiding either one hides it.
					bool showSeparator = true;
					if (Config.getUIShowCardManagement())
					{
						this.miManageCardStrip.Visible = true;
					}
					else
					{
						this.miManageCardStrip.Visible = false;
						showSeparator = false;
					}
					if (Config.getUIShowCertManagement())
					{
						this.miManageCertStrip.Visible = true;
					}
					else
					{
						this.miManageCertStrip.Visible = false;
						showSeparator = false;
					}
					if (showSeparator)
					{
						this.ManageCardMenuSeparator.Visible = true;
					}
					else
					{
						this.ManageCardMenuSeparator.Visible = false;
					}
					if (Config.getUIShowCardList())
					{
						this.miManageCardCardList.Visible = true;
					}
					else
					{
						this.miManageCardCardList.Visible = false;
					}
					if (Config.getUIShowCardPersonalization())
					{
						this.miManageCardPersonalizeStrip.Visible = true;
					}
					else
					{
						this.miManageCardPersonalizeStrip.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCardChangePin()) || (hasManageableCCard && Config.getUIShowCCardChangePin()))
					{
						this.miManageCardChangePINStrip.Visible = true;
					}
					else
					{
						this.miManageCardChangePINStrip.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCardResetPin()) || (hasManageableCCard && Config.getUIShowCCardResetPin()))
					{
						this.miManageCardResetPINStrip.Visible = true;
					}
					else
					{
						this.miManageCardResetPINStrip.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCardChangePuk()) || (hasManageableCCard && Config.getUIShowCCardChangePuk()))
					{
						this.miManageCardChangePUKStrip.Visible = true;
					}
					else
					{
						this.miManageCardChangePUKStrip.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCardInit()) || (hasManageableCCard && Config.getUIShowCCardInit()))
					{
						this.miManageCardInitStrip.Visible = true;
					}
					else
					{
						this.miManageCardInitStrip.Visible = false;
					}
					if (Config.getUIShowCertList())
					{
						this.miManageCertCertList.Visible = true;
					}
					else
					{
						this.miManageCertCertList.Visible = false;
					}
					if (Config.getUIShowCertImport())
					{
						this.miManageCertImportCert.Visible = true;
					}
					else
					{
						this.miManageCertImportCert.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCertGenerateRequest()) || (hasCCard && Config.getUIShowCCertGenerateRequest()))
					{
						this.miManageCertGeneratePKCS10.Visible = true;
					}
					else
					{
						this.miManageCertGeneratePKCS10.Visible = false;
					}
					if ((hasQCard && Config.getUIShowQCertDeleteRequests()) || (hasCCard && Config.getUIShowCCertDeleteRequests()))
					{
						this.miManageCertDeletePKCS10.Visible = true;
					}
					else
					{
						this.miManageCertDeletePKCS10.Visible = false;
					}
					// Mass signing needs an SFS address read by loginUser as well as the UI
					// option; with a null address the item stays hidden.
					if (MainForm.addrSfs2 != null && Config.getUIShowPadesMassSigning())
					{
						this.miMassPadesStrip.Visible = true;
					}
					else
					{
						this.miMassPadesStrip.Visible = false;
					}
					this.ni.Text = MainForm.texts.GetString("AppName", MainForm.ci) + "\n" + MainForm.texts.GetString("StatusConnected", MainForm.ci);
				}
				else
				{
					this.miCloudRefreshToolStrip.Visible = false;
					this.miCloudDisconnectToolStrip.Visible = false;
					this.miCloudConnectToolStrip.Visible = true;
					this.miManageCardStrip.Visible = false;
					this.miManageCertStrip.Visible = false;
					this.ManageCardMenuSeparator.Visible = false;
					this.miMassPadesStrip.Visible = false;
					this.ni.Text = MainForm.texts.GetString("AppName", MainForm.ci) + "\n" + MainForm.texts.GetString("StatusDisconnected", MainForm.ci);
				}
			}
		}
		/// <summary>
		/// Shows the interactive login dialog and, if the session is connected afterwards, updates
		/// the tray icon, menu and balloon and starts token renewal. reqProcess is passed unchanged
		/// to LoginForm.
		/// </summary>
		public void loginUser(int reqProcess)
		{
			// Only one dialog is open at a time. An earlier one is closed (its own ShowDialog caller
			// carries on once it returns), and errors from this are ignored.
			if (this.currentDialog != null)
			{
				try
				{
					this.currentDialog.Close();
				}
				catch
				{
				}
				this.currentDialog = null;
			}
			// Server settings are read before every login; on failure an error box is shown and no
			// dialog opens.
			if (!ServerProtocol.readServerConfig(MainForm.log))
			{
				MessageBox.Show(MainForm.texts.GetString("ConfigServAddrReadError", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// Read here so refreshNi can decide whether the mass signing item is shown.
			MainForm.addrSfs2 = Config.getSFSAddress();
			// currentDialog holds the login dialog while it is modal so other menu actions and
			// disconnect can close it; exceptions from the dialog are ignored and the connection
			// state is checked afterwards.
			try
			{
				this.currentDialog = new LoginForm(reqProcess);
				this.currentDialog.ShowDialog();
				this.currentDialog = null;
			}
			catch
			{
			}
			if (CloudData.cloud_connected)
			{
				this.ni.Icon = CloudService.Properties.Resources.MainIco2;
				this.refreshNi();
				string title = MainForm.texts.GetString("ConnectedBaloonTitle", MainForm.ci);
				string balloonText = MainForm.texts.GetString("AvaibleCertCount", MainForm.ci) + " ";
				// The balloon shows the total certificates over all cards and the card count. Two
				// cards with 1 and 2 certificates give 3 and 2; with no card list both numbers are
				// 0.
				if (CloudData.cloud_cards == null)
				{
					balloonText = balloonText + "0\n" + MainForm.texts.GetString("AvaibleCardCount", MainForm.ci) + " 0";
				}
				else
				{
					int certCount = 0;
					foreach (SoftcardData softcardData in CloudData.cloud_cards)
					{
						if (softcardData.certificates != null)
						{
							certCount += softcardData.certificates.Count;
						}
					}
					string[] parts = new string[6];
					parts[0] = balloonText;
					parts[1] = certCount.ToString();
					parts[2] = "\n";
					parts[3] = MainForm.texts.GetString("AvaibleCardCount", MainForm.ci);
					parts[4] = " ";
					parts[5] = CloudData.cloud_cards.Length.ToString();
					balloonText = string.Concat(parts);
				}
				this.ni.ShowBalloonTip(5000, title, balloonText, ToolTipIcon.Info);
				this.idpTimerRestart();
			}
		}
		/// <summary>
		/// Non-interactive login for /autologin using the user and one-time code from Config. Any
		/// failure posts the close message, so this mode ends the application instead of waiting
		/// for the user.
		/// </summary>
		private void loginUserOTP()
		{
			if (Config.autoLoginUser == "" || Config.autoLoginOtp == "")
			{
				MainForm.log.Log(false, "loginUserOTP: config incomplete", true);
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			if (!ServerProtocol.readServerConfig(MainForm.log))
			{
				MainForm.log.Log(false, "loginUserOTP: server configuration incomplete", true);
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			string accessToken = null;
			string refreshToken = null;
			string serverErrorCode = "";
			string errorText = null;
			// A return of 0 means success; the token timeout is written straight into
			// CloudData.cloud_token_time_out for idpTimerRestart.
			if (ServerProtocol.serverLoginCas5(Config.autoLoginUser, Config.autoLoginOtp, ref accessToken, ref refreshToken, ref CloudData.cloud_token_time_out, ref errorText) == 0u)
			{
				CloudData.cloud_username = Config.autoLoginUser;
				CloudData.cloud_login_time = DateTime.UtcNow;
				CloudData.cloud_password = Config.autoLoginOtp;
				CloudData.cloud_access_token = accessToken;
				CloudData.cloud_refresh_access_token = refreshToken;
				CloudData.cloud_connected = true;
				// The one-time credentials are cleared after use, so a later call of this method
				// fails the empty check and closes the application instead of logging in again.
				Config.autoLoginUser = "";
				Config.autoLoginOtp = "";
				ServerProtocol.readAllCards(ref serverErrorCode);
			}
			else
			{
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			if (CloudData.cloud_connected)
			{
				this.idpTimerRestart();
			}
		}
		/// <summary>
		/// Logs in with a TOTP code computed from the parsed seed. It runs at startup and again
		/// from timerIDPSeed before each token timeout; any failure posts the close message.
		/// </summary>
		private void loginUserSeed()
		{
			// Stopped first so no tick fires while this login is running; it is started again only
			// after a successful login.
			this.timerIDPSeed.Stop();
			// All of these come from the seed, config and certificate parsing in the constructor;
			// a null means that step failed.
			if (Config.otpAuthClientId == null || Config.otpAuthClientSecret == null || Config.otpAuthCardNo == null || Config.otpAuthCert == null || Config.otpAuthData == null)
			{
				MainForm.log.Log(false, "loginUserSeed: config incomplete", true);
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			if (!ServerProtocol.readServerConfig(MainForm.log))
			{
				MainForm.log.Log(false, "loginUserSeed: server configuration incomplete", true);
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			string accessToken = null;
			string refreshToken = null;
			string errorText = null;
			string otp = "";
			try
			{
				// A new code is computed on every call, since the previous one has expired by the
				// time the renewal timer fires.
				otp = TotpCalc.qrGetOTP(Config.otpAuthData.userSeed, Config.otpAuthData.alg, Config.otpAuthData.digits, Config.otpAuthData.period);
			}
			catch (Exception ex)
			{
				MainForm.log.Log(false, "get otp error: " + ex.ToString(), true);
				MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
				return;
			}
			if (ServerProtocol.serverLoginCas5Seed(Config.otpAuthClientId, Config.otpAuthClientSecret, Config.otpAuthData.userLogin, otp, ref accessToken, ref refreshToken, ref CloudData.cloud_token_time_out, ref errorText) == 0u)
			{
				CloudData.cloud_username = Config.otpAuthData.userLogin;
				CloudData.cloud_login_time = DateTime.UtcNow;
				CloudData.cloud_password = otp;
				CloudData.cloud_access_token = accessToken;
				CloudData.cloud_refresh_access_token = refreshToken;
				CloudData.cloud_connected = true;
				// The card list is built only on the first successful seed login. It holds one 'C'
				// card with the configured number, marked personalized, valid until one year from
				// now, and carrying the parsed public key and certificate. Later renewals keep it
				// and register nothing again.
				if (CloudData.cloud_cards == null)
				{
					SoftcardData softcardData = new SoftcardData();
					softcardData.nr = Config.otpAuthCardNo;
					softcardData.valid = true;
					softcardData.newCard = false;
					softcardData.max_key_count = 5;
					DateTime now = DateTime.Now;
					now = now.AddYears(1);
					softcardData.validTo = now.ToShortDateString();
					softcardData.profileType = 'C';
					softcardData.userName = Config.otpAuthCardNo;
					softcardData.tokenFlags = SoftcardData.TOKEN_PERSONALIZED;
					softcardData.infPubKeyID = null;
					softcardData.infPubKey = null;
					softcardData.addPublicKey(Config.otpAuthPubKey, CloudData.getPemFingerprint(Config.otpAuthPubKey));
					softcardData.addCert(Config.otpAuthCert, CloudData.getPemFingerprint(Config.otpAuthCert), 1);
					// The array is replaced under the same lock refreshNi takes, so the menu never
					// sees a half-built list.
					lock (CloudData.cs)
					{
						CloudData.cloud_cards = new SoftcardData[]
						{
							softcardData
						};
					}
					CloudData.cspRegisterCertificate(Config.otpAuthCert);
				}
				// Seed sessions are renewed by a full seed login with a fresh one-time code, not
				// by the refresh token. A timeout of 300 seconds gives 270000 ms, so the next
				// login runs 30 seconds before expiry; as in idpTimerRestart, a timeout of 30
				// seconds or less leaves the timer stopped.
				if (CloudData.cloud_token_time_out > 30)
				{
					this.timerIDPSeed.Interval = (CloudData.cloud_token_time_out - 30) * 1000;
					this.timerIDPSeed.Start();
				}
				return;
			}
			MainForm.PostMessageW(MainForm.mainFormDialog.Handle, 16U, IntPtr.Zero, IntPtr.Zero);
		}
		private void ni_2Click(object sender, EventArgs e)
		{
			// Double-clicking the tray icon logs in only when the icon is enabled and no session
			// exists; otherwise it does nothing.
			if (this.niEnable && !CloudData.cloud_connected)
			{
				this.loginUser(0);
			}
		}
		/// <summary>
		/// Wakes and ends the pipe server threads. After setting the exit flag it keeps connecting
		/// as a client; each connection releases one thread blocked in WaitForConnection, which
		/// sees the flag and exits. The loop ends when no instance accepts a connection within 100
		/// ms.
		/// </summary>
		private void closeThreads()
		{
			if (this.sTheads != null)
			{
				MainForm.sThreadsExit = true;
				while (true)
				{
					NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(MainForm.pipeName);
					try
					{
						namedPipeClientStream.Connect(100);
						namedPipeClientStream.Close();
					}
					catch (Exception)
					{
						break;
					}
				}
				// Setting the array to null makes a second call a no-op; both the close menu item
				// and FormClosing call this method.
				this.sTheads = null;
			}
		}
		/// <summary>
		/// Exit handler for the close item, also called from logoutTicketTimeOut. It logs out and
		/// cleans up before base.Close, so the FormClosing handler that follows finds
		/// cloud_connected false and does not log out a second time.
		/// </summary>
		private void koniecToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The renewal timer is stopped first so a tick cannot refresh a token while logout
			// runs.
			this.timerIDP.Stop();
			if (sender == this.miCloseToolStrip)
			{
				MainForm.log.Log(true, "close pressed", true);
			}
			this.ni.Visible = false;
			string errorText = "";
			if (CloudData.cloud_connected)
			{
				ServerProtocol.serverLogoutCas5(CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, ref errorText);
				CloudData.cloud_connected = false;
			}
			if (MainForm.optionUnregisterCertsOnDisconnect)
			{
				CloudData.cspUnregisterCertificates();
			}
			this.closeThreads();
			base.Close();
		}
		/// <summary>
		/// The form itself is never shown; only the tray icon and dialogs are visible. The login
		/// dialog opens at start only if the option is set, which the constructor turns off in the
		/// automatic modes.
		/// </summary>
		private void MainForm_Shown(object sender, EventArgs e)
		{
			base.Hide();
			if (MainForm.optionShowLoginDialogOnStart)
			{
				this.loginUser(0);
			}
		}
		/// <summary>
		/// Body of each pipe server thread. Each pass creates one server instance, waits for a
		/// client, then answers requests until the client is gone, then disconnects and starts over
		/// until sThreadsExit is set.
		/// </summary>
		private static void pipeServerThread(object data)
		{
			do
			{
				NamedPipeServerStream namedPipeServerStream = null;
				try
				{
					// Creating an instance throws when maxPipeCount instances already exist or the
					// name cannot be used; the thread then ends at once.
					namedPipeServerStream = new NamedPipeServerStream(MainForm.pipeName, PipeDirection.InOut, MainForm.maxPipeCount, PipeTransmissionMode.Byte);
				}
				catch (Exception)
				{
					break;
				}
				namedPipeServerStream.WaitForConnection();
				// A connection made by closeThreads after the flag is set skips the request loop
				// and goes straight to cleanup.
				if (!MainForm.sThreadsExit)
				{
					for (;;)
					{
						try
						{
							// Each read is handled as one whole UTF-8 request. A read error counts
							// as 0 bytes read, which ends the session.
							byte[] buffer = new byte[8192];
							if (MainForm.sThreadsExit)
							{
								break;
							}
							int bytesRead = 0;
							try
							{
								bytesRead = namedPipeServerStream.Read(buffer, 0, buffer.Length);
							}
							catch
							{
							}
							if (bytesRead == 0)
							{
								break;
							}
							// A read that fills all 8192 bytes ends the session instead of being
							// processed, so a request must fit in 8191 bytes.
							if (bytesRead == buffer.Length)
							{
								break;
							}
							// A null response from PipeProtocol ends the session without writing
							// anything back.
							string response = PipeProtocol.processCommand(Encoding.UTF8.GetString(buffer, 0, bytesRead));
							if (response == null)
							{
								break;
							}
							byte[] bytes = Encoding.UTF8.GetBytes(response);
							namedPipeServerStream.Write(bytes, 0, bytes.Length);
							namedPipeServerStream.Flush();
						}
						catch
						{
							break;
						}
					}
				}
				// Flush and Disconnect errors are ignored, and Close always runs, so the instance
				// is freed before the next pass creates a new one.
				try
				{
					if (namedPipeServerStream != null)
					{
						namedPipeServerStream.Flush();
						namedPipeServerStream.Disconnect();
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					if (namedPipeServerStream != null)
					{
						namedPipeServerStream.Close();
					}
				}
			}
			while (!MainForm.sThreadsExit);
		}
		/// <summary>
		/// Runs on every close path, including the close message posted by the automatic modes. A
		/// seed session is logged out with the seed client credentials, any other with the plain
		/// logout; then the pipe threads are stopped and the log block is closed.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.ni.Visible = false;
			if (MainForm.optionUnregisterCertsOnDisconnect)
			{
				CloudData.cspUnregisterCertificates();
			}
			string errorText = "";
			if (CloudData.cloud_connected)
			{
				if (Config.otpAuth)
				{
					ServerProtocol.serverLogoutCas5Seed(Config.otpAuthClientId, Config.otpAuthClientSecret, CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, ref errorText);
				}
				else
				{
					ServerProtocol.serverLogoutCas5(CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, ref errorText);
				}
				CloudData.cloud_connected = false;
			}
			this.closeThreads();
			MainForm.log.Log(true, MainForm.texts.GetString("AppName", MainForm.ci) + " closing", true);
			MainForm.log.Log(false, "**********\n", true);
		}
		/// <summary>
		/// Called when token refresh fails. It disconnects; in the /autologin and /otpauth modes it
		/// then exits the application, otherwise it shows a disconnected balloon and the user can
		/// log in again from the menu.
		/// </summary>
		public void logoutTicketTimeOut()
		{
			this.miCloudDisconnectToolStrip_Click(this, null);
			if (Config.autoLogin)
			{
				MainForm.log.Log(false, "closing because of /autologin param", true);
				this.koniecToolStripMenuItem_Click(this, EventArgs.Empty);
				return;
			}
			if (Config.otpAuth)
			{
				MainForm.log.Log(false, "closing because of /otpauth param", true);
				this.koniecToolStripMenuItem_Click(this, EventArgs.Empty);
				return;
			}
			this.ni.ShowBalloonTip(5000, MainForm.texts.GetString("DisconnectedBaloonTitle", MainForm.ci), MainForm.texts.GetString("DisconnectedBaloonText", MainForm.ci), ToolTipIcon.Info);
		}
		/// <summary>
		/// The timer is stopped before the refresh so it cannot tick again while the call runs. On
		/// success the new timeout is in cloud_token_time_out and idpTimerRestart schedules the
		/// next refresh from it.
		/// </summary>
		private void timerIDP_Tick(object sender, EventArgs e)
		{
			this.timerIDP.Stop();
			if (ServerProtocol.serverRefreshToken(CloudData.cloud_refresh_access_token, ref CloudData.cloud_access_token, ref CloudData.cloud_token_time_out) != 0u)
			{
				this.logoutTicketTimeOut();
				return;
			}
			this.idpTimerRestart();
		}
		/// <summary>
		/// Opens mass signing only when the cards hold at least one certificate; with a null card
		/// list the count stays 0 and a message box is shown instead.
		/// </summary>
		private void miMassPadesStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			int certCount = 0;
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					if (softcardData.certificates != null)
					{
						certCount += softcardData.certificates.Count;
					}
				}
			}
			if (certCount == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("NoCerts", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new PadesMassSign();
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
			this.refreshNi();
		}
		private void miCloudConnectToolStrip_Click(object sender, EventArgs e)
		{
			this.loginUser(0);
		}
		/// <summary>
		/// Ends the session. An open dialog gets DialogResult.No before it is closed, so its
		/// ShowDialog caller sees No.
		/// </summary>
		private void miCloudDisconnectToolStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.DialogResult = DialogResult.No;
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			this.timerIDP.Stop();
			string errorText = "";
			// Logout and clearing of the credentials, tokens and card list happen under the lock,
			// so refreshNi and the seed login do not see a partly cleared session. optionHideSeals
			// is reset here as well.
			lock (CloudData.cs)
			{
				ServerProtocol.serverLogoutCas5(CloudData.cloud_access_token, CloudData.cloud_refresh_access_token, ref errorText);
				CloudData.cloud_connected = false;
				CloudData.cloud_username = null;
				CloudData.cloud_password = null;
				CloudData.cloud_access_token = null;
				CloudData.cloud_refresh_access_token = null;
				CloudData.cloud_cards = null;
				MainForm.optionHideSeals = false;
			}
			if (MainForm.optionUnregisterCertsOnDisconnect)
			{
				CloudData.cspUnregisterCertificates();
			}
			// The disconnected icon and menu are restored last, after certificates are
			// unregistered.
			this.ni.Icon = CloudService.Properties.Resources.MainIcoN;
			this.refreshNi();
		}
		/// <summary>
		/// After the options dialog closes the menu is rebuilt, since it depends on UI options from
		/// Config.
		/// </summary>
		private void miOptionsStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			this.currentDialog = new OptionsForm();
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
			this.refreshNi();
		}
		private void miAboutStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			this.currentDialog = new AboutForm();
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
		}
		private void miManageCertCertList_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Counts certificates over all cards; with none, a message box is shown and no list
			// opens. The menu is rebuilt only when the list dialog returns OK.
			int certCount = 0;
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					if (softcardData.certificates != null)
					{
						certCount += softcardData.certificates.Count;
					}
				}
			}
			if (certCount == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("NoCerts", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new CertListForm();
			if (this.currentDialog.ShowDialog() == DialogResult.OK)
			{
				this.refreshNi();
			}
			this.currentDialog = null;
		}
		private void miManageCertImportCert_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Storing a certificate needs at least one card marked valid; otherwise a message box
			// is shown.
			int validCount = 0;
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					if (softcardData.valid)
					{
						validCount++;
					}
				}
			}
			if (validCount == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new StoreCertForm();
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
		}
		private void miManageCertGeneratePKCS10_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Cards are kept per profile only when the matching option is on; a profile other than
			// 'C' or 'Q' passes this check. A kept card must be valid and either lack some bit of
			// TOKEN_LOGIN_NEED or hold every bit of 1032.
			bool uIShowQCertGenerateRequest = Config.getUIShowQCertGenerateRequest();
			bool uIShowCCertGenerateRequest = Config.getUIShowCCertGenerateRequest();
			List<SoftcardData> list = new List<SoftcardData>();
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					char profile = softcardData.profileType;
					if (profile != 'C')
					{
						if (profile == 'Q' && !uIShowQCertGenerateRequest)
						{
							continue;
						}
					}
					else if (!uIShowCCertGenerateRequest)
					{
						continue;
					}
					if (softcardData.valid)
					{
						if ((softcardData.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) != SoftcardData.TOKEN_LOGIN_NEED || (softcardData.tokenFlags & 1032) == 1032)
						{
							list.Add(softcardData);
						}
					}
				}
			}
			if (list.Count == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new GeneratePKCS10Form(list.ToArray());
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
		}
		private void miManageCertDeletePKCS10_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Uses the same card filter as request generation, but with the delete options, and
			// passes the cards to DeleteKeysForm.
			bool uIShowQCertDeleteRequests = Config.getUIShowQCertDeleteRequests();
			bool uIShowCCertDeleteRequests = Config.getUIShowCCertDeleteRequests();
			List<SoftcardData> list = new List<SoftcardData>();
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					char profile = softcardData.profileType;
					if (profile != 'C')
					{
						if (profile == 'Q' && !uIShowQCertDeleteRequests)
						{
							continue;
						}
					}
					else if (!uIShowCCertDeleteRequests)
					{
						continue;
					}
					if (softcardData.valid)
					{
						if ((softcardData.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) != SoftcardData.TOKEN_LOGIN_NEED || (softcardData.tokenFlags & 1032) == 1032)
						{
							list.Add(softcardData);
						}
					}
				}
			}
			if (list.Count == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new DeleteKeysForm(list.ToArray());
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
		}
		private void miManageCardCardList_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// The card list opens only if at least one card is valid; the menu is rebuilt when it
			// returns OK.
			int validCount = 0;
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					if (softcardData.valid)
					{
						validCount++;
					}
				}
			}
			if (validCount == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new CardListForm();
			if (this.currentDialog.ShowDialog() == DialogResult.OK)
			{
				this.refreshNi();
			}
			this.currentDialog = null;
		}
		/// <summary>
		/// Shared handler for the change PUK, reset PIN and change PIN items. The sender picks
		/// operation 1, 2 or 3 and the per-profile options; any other sender leaves operation 0 and
		/// returns. The code is passed to ChangePinForm.
		/// </summary>
		private void miManageCardChangePUKStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			int operation = 0;
			bool showForQ = false;
			bool showForC = false;
			if (sender == this.miManageCardChangePUKStrip)
			{
				operation = 1;
				showForQ = Config.getUIShowQCardChangePuk();
				showForC = Config.getUIShowCCardChangePuk();
			}
			if (sender == this.miManageCardResetPINStrip)
			{
				operation = 2;
				showForQ = Config.getUIShowQCardResetPin();
				showForC = Config.getUIShowCCardResetPin();
			}
			if (sender == this.miManageCardChangePINStrip)
			{
				operation = 3;
				showForQ = Config.getUIShowQCardChangePin();
				showForC = Config.getUIShowCCardChangePin();
			}
			if (operation == 0)
			{
				return;
			}
			List<SoftcardData> list = new List<SoftcardData>();
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					char profile = softcardData.profileType;
					if (profile != 'C')
					{
						if (profile == 'Q' && !showForQ)
						{
							continue;
						}
					}
					else if (!showForC)
					{
						continue;
					}
					// Only valid cards whose flags hold every bit of 1028 are offered. For
					// example, flags 1028 or 1029 pass, while flags 1024 fail.
					if ((softcardData.tokenFlags & 1028) == 1028 && softcardData.valid)
					{
						list.Add(softcardData);
					}
				}
			}
			if (list.Count == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("CardOpNotValid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new ChangePinForm(list.ToArray(), operation);
			if (this.currentDialog.ShowDialog() == DialogResult.OK)
			{
				this.refreshNi();
			}
			this.currentDialog = null;
		}
		private void miManageCardInitStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Offered cards need every bit of TOKEN_LOGIN_NEED, no bit of TOKEN_PERSONALIZED, and
			// must be valid; an empty list shows its own message.
			bool uIShowQCardInit = Config.getUIShowQCardInit();
			bool uIShowCCardInit = Config.getUIShowCCardInit();
			List<SoftcardData> list = new List<SoftcardData>();
			if (CloudData.cloud_cards != null)
			{
				foreach (SoftcardData softcardData in CloudData.cloud_cards)
				{
					char profile = softcardData.profileType;
					if (profile != 'C')
					{
						if (profile == 'Q' && !uIShowQCardInit)
						{
							continue;
						}
					}
					else if (!uIShowCCardInit)
					{
						continue;
					}
					if ((softcardData.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED && (softcardData.tokenFlags & SoftcardData.TOKEN_PERSONALIZED) == 0 && softcardData.valid)
					{
						list.Add(softcardData);
					}
				}
			}
			if (list.Count == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("InitCardNoCards", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			this.currentDialog = new InitCardForm(list.ToArray());
			if (this.currentDialog.ShowDialog() == DialogResult.OK)
			{
				this.refreshNi();
			}
			this.currentDialog = null;
		}
		private void miManageCardPersonalizeStrip_Click(object sender, EventArgs e)
		{
			if (this.currentDialog != null)
			{
				this.currentDialog.Close();
				this.currentDialog = null;
			}
			// Personalization opens without any card check and always rebuilds the menu
			// afterwards.
			this.currentDialog = new PersonalizeCardForm();
			this.currentDialog.ShowDialog();
			this.currentDialog = null;
			this.refreshNi();
		}
		/// <summary>
		/// One-shot check 200 ms after start: the timer is disabled on the first tick. It is
		/// skipped in the automatic modes, and any parse error is swallowed, which leaves version
		/// null so nothing is offered.
		/// </summary>
		private void timerVerCheck_Tick(object sender, EventArgs e)
		{
			this.timerVerCheck.Enabled = false;
			if (Config.autoLogin || Config.otpAuth)
			{
				return;
			}
			Version version = null;
			string location = "";
			try
			{
				string versionInfo = ServerProtocol.serverGetSSDVersion();
				if (versionInfo == null)
				{
					return;
				}
				// Spaces, tabs and carriage returns are removed, so each line is a bare tag. Lines
				// are searched from the windows key to the next closing dict tag; the line after a
				// version or location key holds the value.
				versionInfo = versionInfo.Replace(" ", "");
				versionInfo = versionInfo.Replace("\t", "");
				versionInfo = versionInfo.Replace("\r", "");
				string[] lines = versionInfo.Split(new char[]
				{
					'\n'
				});
				int i;
				for (i = 0; i < lines.Length && !(lines[i].ToLower() == "<key>windows</key>"); i++)
				{
				}
				if (i < lines.Length)
				{
					string versionText = "";
					while (i < lines.Length)
					{
						if (lines[i].ToLower() == "<key>version</key>")
						{
							versionText = lines[i + 1];
						}
						if (lines[i].ToLower() == "<key>location</key>")
						{
							location = lines[i + 1];
						}
						if (lines[i].ToLower() == "</dict>")
						{
							break;
						}
						i++;
					}
					if (!versionText.ToLower().StartsWith("<string>"))
					{
						versionText = "";
					}
					if (!versionText.ToLower().EndsWith("</string>"))
					{
						versionText = "";
					}
					if (versionText != "")
					{
						// "<string>" has 8 characters and "</string>" has 9.
						// "<string>1.2.3</string>" is 22 long, so Substring(8, 5) gives "1.2.3".
						versionText = versionText.Substring(8, versionText.Length - 8 - 9);
						version = Version.Parse(versionText);
					}
					if (!location.ToLower().StartsWith("<string>"))
					{
						location = "";
					}
					if (!location.ToLower().EndsWith("</string>"))
					{
						location = "";
					}
					if (location != "")
					{
						location = location.Substring(8, location.Length - 8 - 9);
					}
				}
			}
			catch
			{
			}
			// The user is asked only when the server version is newer than this product's version,
			// and the location is opened only if it is an absolute http or https URI.
			if (version != null && version.CompareTo(Version.Parse(Application.ProductVersion)) > 0 && MessageBox.Show(MainForm.texts.GetString("NewSSDVersionFound", MainForm.ci).Replace("\\n", "\n"), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
			{
				Uri locationUri;
				if (Uri.TryCreate(location, UriKind.Absolute, out locationUri) && (locationUri.Scheme == Uri.UriSchemeHttps || locationUri.Scheme == Uri.UriSchemeHttp))
				{
					// Mono's shell execute finds xdg-open but never runs it, so on Unix xdg-open is started itself.
					Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", locationUri.AbsoluteUri) : new ProcessStartInfo(locationUri.AbsoluteUri));
				}
			}
		}
		/// <summary>
		/// Reloads the cards from the server and rebuilds the menu; the error code is not checked.
		/// </summary>
		private void miCloudRefreshToolStrip_Click(object sender, EventArgs e)
		{
			string data = "";
			ServerProtocol.readAllCards(ref data);
			this.refreshNi();
		}
		/// <summary>
		/// Each tick performs a full seed login, which stops the timer and starts it again with the
		/// new timeout.
		/// </summary>
		private void timerIDPSeed_Tick(object sender, EventArgs e)
		{
			this.loginUserSeed();
		}
		private void miOpenLogFolder_Click(object sender, EventArgs e)
		{
			try
			{
				// The path is quoted so a folder with spaces still opens. Errors are ignored.
				// Mono's shell execute finds xdg-open but never runs it, so on Unix xdg-open is started itself.
				Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + LogClass.GetLogsFolder() + "\"") : new ProcessStartInfo("\"" + LogClass.GetLogsFolder() + "\""));
			}
			catch
			{
			}
		}
		/// <summary>
		/// Disposes the components container, which owns the timers, the tray menu and the tray
		/// icon created in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds the tray menu, its handlers and the three timers. The menu texts set here are
		/// replaced from the resources by refreshNi. timerVerCheck starts enabled at 200 ms; the
		/// 10000 ms intervals of the other two timers are replaced before they are started.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mmenu = new ContextMenuStrip(this.components);
			this.miManageCertStrip = new ToolStripMenuItem();
			this.miManageCertCertList = new ToolStripMenuItem();
			this.miManageCertImportCert = new ToolStripMenuItem();
			this.miManageCertGeneratePKCS10 = new ToolStripMenuItem();
			this.miManageCertDeletePKCS10 = new ToolStripMenuItem();
			this.miManageCardStrip = new ToolStripMenuItem();
			this.miManageCardCardList = new ToolStripMenuItem();
			this.miManageCardChangePINStrip = new ToolStripMenuItem();
			this.miManageCardResetPINStrip = new ToolStripMenuItem();
			this.miManageCardChangePUKStrip = new ToolStripMenuItem();
			this.miManageCardInitStrip = new ToolStripMenuItem();
			this.miManageCardPersonalizeStrip = new ToolStripMenuItem();
			this.miMassPadesStrip = new ToolStripMenuItem();
			this.ManageCardMenuSeparator = new ToolStripSeparator();
			this.miCloudRefreshToolStrip = new ToolStripMenuItem();
			this.miCloudConnectToolStrip = new ToolStripMenuItem();
			this.miCloudDisconnectToolStrip = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.miOptionsStrip = new ToolStripMenuItem();
			this.miAboutStrip = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.miCloseToolStrip = new ToolStripMenuItem();
			this.timerIDP = new System.Windows.Forms.Timer(this.components);
			this.timerVerCheck = new System.Windows.Forms.Timer(this.components);
			this.timerIDPSeed = new System.Windows.Forms.Timer(this.components);
			this.miOpenLogFolder = new ToolStripMenuItem();
			this.mmenu.SuspendLayout();
			base.SuspendLayout();
			this.mmenu.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.mmenu.Items.AddRange(new ToolStripItem[]
			{
				this.miManageCertStrip,
				this.miManageCardStrip,
				this.miMassPadesStrip,
				this.ManageCardMenuSeparator,
				this.miCloudRefreshToolStrip,
				this.miCloudConnectToolStrip,
				this.miCloudDisconnectToolStrip,
				this.toolStripSeparator2,
				this.miOptionsStrip,
				this.miAboutStrip,
				this.miOpenLogFolder,
				this.toolStripSeparator1,
				this.miCloseToolStrip
			});
			this.mmenu.Name = "mmenu";
			this.mmenu.Size = new System.Drawing.Size(282, 375);
			this.miManageCertStrip.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.miManageCertCertList,
				this.miManageCertImportCert,
				this.miManageCertGeneratePKCS10,
				this.miManageCertDeletePKCS10
			});
			this.miManageCertStrip.Name = "miManageCertStrip";
			this.miManageCertStrip.Size = new System.Drawing.Size(281, 32);
			this.miManageCertStrip.Text = "zarządzanie certyfikatami";
			this.miManageCertCertList.Name = "miManageCertCertList";
			this.miManageCertCertList.Size = new System.Drawing.Size(394, 34);
			this.miManageCertCertList.Text = "lista certyfikatów";
			this.miManageCertCertList.Click += new EventHandler(this.miManageCertCertList_Click);
			this.miManageCertImportCert.Name = "miManageCertImportCert";
			this.miManageCertImportCert.Size = new System.Drawing.Size(394, 34);
			this.miManageCertImportCert.Text = "zapisz certyfikat";
			this.miManageCertImportCert.Click += new EventHandler(this.miManageCertImportCert_Click);
			this.miManageCertGeneratePKCS10.Name = "miManageCertGeneratePKCS10";
			this.miManageCertGeneratePKCS10.Size = new System.Drawing.Size(394, 34);
			this.miManageCertGeneratePKCS10.Text = "wygeneruj zgłoszenie certyfikacyjne";
			this.miManageCertGeneratePKCS10.Click += new EventHandler(this.miManageCertGeneratePKCS10_Click);
			this.miManageCertDeletePKCS10.Name = "miManageCertDeletePKCS10";
			this.miManageCertDeletePKCS10.Size = new System.Drawing.Size(394, 34);
			this.miManageCertDeletePKCS10.Text = "usuń stare zgłoszenia certyfikacyjne";
			this.miManageCertDeletePKCS10.Click += new EventHandler(this.miManageCertDeletePKCS10_Click);
			this.miManageCardStrip.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.miManageCardCardList,
				this.miManageCardChangePINStrip,
				this.miManageCardResetPINStrip,
				this.miManageCardChangePUKStrip,
				this.miManageCardInitStrip,
				this.miManageCardPersonalizeStrip
			});
			this.miManageCardStrip.Name = "miManageCardStrip";
			this.miManageCardStrip.Size = new System.Drawing.Size(281, 32);
			this.miManageCardStrip.Text = "zarządzanie kartą";
			this.miManageCardCardList.Name = "miManageCardCardList";
			this.miManageCardCardList.Size = new System.Drawing.Size(208, 34);
			this.miManageCardCardList.Text = "lista kart";
			this.miManageCardCardList.Click += new EventHandler(this.miManageCardCardList_Click);
			this.miManageCardChangePINStrip.Name = "miManageCardChangePINStrip";
			this.miManageCardChangePINStrip.Size = new System.Drawing.Size(208, 34);
			this.miManageCardChangePINStrip.Text = "zmień PIN";
			this.miManageCardChangePINStrip.Click += new EventHandler(this.miManageCardChangePUKStrip_Click);
			this.miManageCardResetPINStrip.Name = "miManageCardResetPINStrip";
			this.miManageCardResetPINStrip.Size = new System.Drawing.Size(208, 34);
			this.miManageCardResetPINStrip.Text = "resetuj PIN";
			this.miManageCardResetPINStrip.Click += new EventHandler(this.miManageCardChangePUKStrip_Click);
			this.miManageCardChangePUKStrip.Name = "miManageCardChangePUKStrip";
			this.miManageCardChangePUKStrip.Size = new System.Drawing.Size(208, 34);
			this.miManageCardChangePUKStrip.Text = "zmień PUK";
			this.miManageCardChangePUKStrip.Click += new EventHandler(this.miManageCardChangePUKStrip_Click);
			this.miManageCardInitStrip.Name = "miManageCardInitStrip";
			this.miManageCardInitStrip.Size = new System.Drawing.Size(208, 34);
			this.miManageCardInitStrip.Text = "inicjalizuj";
			this.miManageCardInitStrip.Click += new EventHandler(this.miManageCardInitStrip_Click);
			this.miManageCardPersonalizeStrip.Name = "miManageCardPersonalizeStrip";
			this.miManageCardPersonalizeStrip.Size = new System.Drawing.Size(208, 34);
			this.miManageCardPersonalizeStrip.Text = "personalizuj";
			this.miManageCardPersonalizeStrip.Click += new EventHandler(this.miManageCardPersonalizeStrip_Click);
			this.miMassPadesStrip.Name = "miMassPadesStrip";
			this.miMassPadesStrip.Size = new System.Drawing.Size(281, 32);
			this.miMassPadesStrip.Text = "podpisz wiele plików";
			this.miMassPadesStrip.Click += new EventHandler(this.miMassPadesStrip_Click);
			this.ManageCardMenuSeparator.Name = "ManageCardMenuSeparator";
			this.ManageCardMenuSeparator.Size = new System.Drawing.Size(278, 6);
			this.miCloudRefreshToolStrip.Name = "miCloudRefreshToolStrip";
			this.miCloudRefreshToolStrip.Size = new System.Drawing.Size(281, 32);
			this.miCloudRefreshToolStrip.Text = "odśwież";
			this.miCloudRefreshToolStrip.Click += new EventHandler(this.miCloudRefreshToolStrip_Click);
			this.miCloudConnectToolStrip.Name = "miCloudConnectToolStrip";
			this.miCloudConnectToolStrip.Size = new System.Drawing.Size(281, 32);
			this.miCloudConnectToolStrip.Text = "połącz z chmurą";
			this.miCloudConnectToolStrip.Click += new EventHandler(this.miCloudConnectToolStrip_Click);
			this.miCloudDisconnectToolStrip.Name = "miCloudDisconnectToolStrip";
			this.miCloudDisconnectToolStrip.Size = new System.Drawing.Size(281, 32);
			this.miCloudDisconnectToolStrip.Text = "odłącz od chmury";
			this.miCloudDisconnectToolStrip.Click += new EventHandler(this.miCloudDisconnectToolStrip_Click);
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(278, 6);
			this.miOptionsStrip.Name = "miOptionsStrip";
			this.miOptionsStrip.Size = new System.Drawing.Size(281, 32);
			this.miOptionsStrip.Text = "opcje";
			this.miOptionsStrip.Click += new EventHandler(this.miOptionsStrip_Click);
			this.miAboutStrip.Name = "miAboutStrip";
			this.miAboutStrip.Size = new System.Drawing.Size(281, 32);
			this.miAboutStrip.Text = "o programie";
			this.miAboutStrip.Click += new EventHandler(this.miAboutStrip_Click);
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(278, 6);
			this.miCloseToolStrip.Name = "miCloseToolStrip";
			this.miCloseToolStrip.Size = new System.Drawing.Size(281, 32);
			this.miCloseToolStrip.Text = "koniec";
			this.miCloseToolStrip.Click += new EventHandler(this.koniecToolStripMenuItem_Click);
			this.timerIDP.Interval = 10000;
			this.timerIDP.Tick += new EventHandler(this.timerIDP_Tick);
			this.timerVerCheck.Enabled = true;
			this.timerVerCheck.Interval = 200;
			this.timerVerCheck.Tick += new EventHandler(this.timerVerCheck_Tick);
			this.timerIDPSeed.Interval = 10000;
			this.timerIDPSeed.Tick += new EventHandler(this.timerIDPSeed_Tick);
			this.miOpenLogFolder.Name = "miOpenLogFolder";
			this.miOpenLogFolder.Size = new System.Drawing.Size(281, 32);
			this.miOpenLogFolder.Text = "otwórz folder z logami";
			this.miOpenLogFolder.Click += new EventHandler(this.miOpenLogFolder_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(9f, 20f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(426, 402);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Margin = new Padding(4, 5, 4, 5);
			base.Name = "MainForm";
			base.ShowInTaskbar = false;
			this.Text = "CloudCard Connector";
			base.WindowState = FormWindowState.Minimized;
			base.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
			base.Shown += new EventHandler(this.MainForm_Shown);
			this.mmenu.ResumeLayout(false);
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Posts a message to the window's queue and returns without waiting; the constructor and
		/// the login methods use it so WndProc handles login or close later on the UI thread.
		/// </summary>
		[DllImport("User32.Dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode)]
		public static extern bool PostMessageW(IntPtr HWND, uint msg, IntPtr wParam, IntPtr lParam);
		private NotifyIcon ni;
		/// <summary>
		/// When false, double-clicking the tray icon does not start a login.
		/// </summary>
		private bool niEnable;
		/// <summary>
		/// Pipe server threads; null once closeThreads has run.
		/// </summary>
		private Thread[] sTheads;
		public static ResourceManager texts;
		public static CultureInfo ci;
		public static LogClass log;
		public static bool optionAutostart;
		public static bool optionRememberLastUserName;
		public static bool optionShowLoginDialogOnAppRequest;
		public static bool optionShowLoginDialogOnStart;
		public static bool optionUnregisterCertsOnDisconnect;
		public static bool optionRememberPINinCSP;
		public static bool optionForgetPINinCSPonDisconnect;
		/// <summary>
		/// Named pipe name shared by the server threads and closeThreads; loaded or created in the
		/// constructor.
		/// </summary>
		private static string pipeName = null;
		/// <summary>
		/// Both the number of threads started and the largest instance count each server stream
		/// allows.
		/// </summary>
		private static volatile int maxPipeCount = 8;
		/// <summary>
		/// Read by every pipe thread on each pass; set only by closeThreads.
		/// </summary>
		private static volatile bool sThreadsExit = false;
		/// <summary>
		/// SFS address from Config, read on each interactive login; refreshNi shows mass signing
		/// only when it is set.
		/// </summary>
		public static string addrSfs2;
		/// <summary>
		/// The modal dialog now shown, or null; menu handlers close it before opening another.
		/// </summary>
		public Form currentDialog;
		public static bool optionHideSeals = false;
		public static string proxyUrl;
		/// <summary>
		/// Set in the constructor so the login methods can post the close message to this form's
		/// handle.
		/// </summary>
		public static MainForm mainFormDialog = null;
		private IContainer components;
		private ContextMenuStrip mmenu;
		private ToolStripMenuItem miCloudConnectToolStrip;
		private ToolStripMenuItem miCloudDisconnectToolStrip;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem miCloseToolStrip;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem miOptionsStrip;
		private ToolStripMenuItem miManageCardStrip;
		private ToolStripSeparator ManageCardMenuSeparator;
		private ToolStripMenuItem miManageCardInitStrip;
		private ToolStripMenuItem miManageCardChangePUKStrip;
		private ToolStripMenuItem miManageCardResetPINStrip;
		private ToolStripMenuItem miManageCardChangePINStrip;
		private ToolStripMenuItem miManageCardCardList;
		private ToolStripMenuItem miManageCertStrip;
		private ToolStripMenuItem miManageCertCertList;
		private ToolStripMenuItem miManageCertGeneratePKCS10;
		private ToolStripMenuItem miManageCertImportCert;
		private ToolStripMenuItem miManageCertDeletePKCS10;
		private ToolStripMenuItem miAboutStrip;
		private ToolStripMenuItem miManageCardPersonalizeStrip;
		private System.Windows.Forms.Timer timerIDP;
		private ToolStripMenuItem miMassPadesStrip;
		private System.Windows.Forms.Timer timerVerCheck;
		private ToolStripMenuItem miCloudRefreshToolStrip;
		private System.Windows.Forms.Timer timerIDPSeed;
		private ToolStripMenuItem miOpenLogFolder;
	}
}
