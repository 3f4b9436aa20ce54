/*
 * Shows a settings dialog that loads values from MainForm's static options, Config and CloudData
 * into controls, lets the user edit them, and writes them back only when OK is pressed. The
 * constructor fills each control, splits the stored proxy URL into address, port, user and
 * password fields, and then calls refreshUi to set localized captions. bOk_Click validates and
 * rebuilds the proxy URL before anything is saved, so invalid proxy input leaves every setting
 * unchanged and keeps the dialog open. It then stores each option both in MainForm and through
 * Config, and re-registers certificates if the driver choice changed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CloudService
{
	public class OptionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Driver choice when the dialog opened; bOk_Click compares it with the final KSP radio
		/// state to decide whether certificates must be re-registered.
		/// </summary>
		bool prevUseKsp;

	        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lSeparator2;
		private System.Windows.Forms.Label lSeparator1;
		private System.Windows.Forms.Label lTitle;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.CheckBox cbAutostart;
		private System.Windows.Forms.CheckBox cbRememberLastUserName;
		private System.Windows.Forms.CheckBox cbShowLoginDialogOnAppRequest;
		private System.Windows.Forms.CheckBox cbShowLoginDialogOnStart;
		private System.Windows.Forms.Label lLanguage;
		private System.Windows.Forms.ComboBox cbLanguage;
		private System.Windows.Forms.CheckBox cbUnregisterCertsOnDisconnect;
		private System.Windows.Forms.CheckBox cbRememberPINinCSP;
		private System.Windows.Forms.CheckBox cbForgetPINinCSPonDisconnect;
		private System.Windows.Forms.CheckBox cbUseProxy;
		private System.Windows.Forms.TextBox tProxyAddr;
		private System.Windows.Forms.Label lProxyAddr;
		private System.Windows.Forms.Label lProxyPort;
		private System.Windows.Forms.TextBox tProxyPort;
		private System.Windows.Forms.TextBox tProxyPass;
		private System.Windows.Forms.Label lProxyPass;
		private System.Windows.Forms.Label lProxyUser;
		private System.Windows.Forms.TextBox tProxyUser;
		private System.Windows.Forms.Label lDriver;
		private System.Windows.Forms.RadioButton rbDriverKSP;
		private System.Windows.Forms.RadioButton rbDriverCSP;
		private System.Windows.Forms.Label lDriverChangeAfterLogin;

		/// <summary>
		/// Designer texts are only placeholders, because refreshUi at the end of the constructor
		/// replaces every caption with a resource string for MainForm.ci.
		/// </summary>
		public OptionsForm()
		{
			//
			// Wymagane dla obsługi Windows Forms Designer
			//
			InitializeComponent();

			if (MainForm.optionAutostart) {
				cbAutostart.Checked = true;
			}
			else {
				cbAutostart.Checked = false;
			}

			if (MainForm.optionRememberLastUserName) {
				cbRememberLastUserName.Checked = true;
			}
			else {
				cbRememberLastUserName.Checked = false;
			}

			if (MainForm.optionShowLoginDialogOnAppRequest) {
				cbShowLoginDialogOnAppRequest.Checked = true;
			}
			else {
				cbShowLoginDialogOnAppRequest.Checked = false;
			}

			if (MainForm.optionShowLoginDialogOnStart) {
				cbShowLoginDialogOnStart.Checked = true;
			}
			else {
				cbShowLoginDialogOnStart.Checked = false;
			}

			if (MainForm.optionUnregisterCertsOnDisconnect) {
				cbUnregisterCertsOnDisconnect.Checked = true;
			}
			else {
				cbUnregisterCertsOnDisconnect.Checked = false;
			}

			// The forget-PIN option only matters when the PIN is remembered, so it is enabled only
			// then; cbRememberPINinCSP_Click keeps the same rule while the dialog is open.
			if (MainForm.optionRememberPINinCSP) {
				cbRememberPINinCSP.Checked = true;
				cbForgetPINinCSPonDisconnect.Enabled = true;
			}
			else {
				cbRememberPINinCSP.Checked = false;
				cbForgetPINinCSPonDisconnect.Enabled = false;
			}

			if (MainForm.optionForgetPINinCSPonDisconnect) {
				cbForgetPINinCSPonDisconnect.Checked = true;
			}
			else {
				cbForgetPINinCSPonDisconnect.Checked = false;
			}


			// Item order is relied on elsewhere: index 0 is English and index 1 is Polish, and
			// bOk_Click maps index 1 back to "pl" and any other index to "en".
			cbLanguage.Items.Add(MainForm.texts.GetString("MMLanguageEnglish", MainForm.ci));
			cbLanguage.Items.Add(MainForm.texts.GetString("MMLanguagePolish", MainForm.ci));
			if (MainForm.ci.LCID == 0x15) {
				cbLanguage.SelectedIndex = 1;
			}
			else {
				cbLanguage.SelectedIndex = 0;
			}

		        bool use_ksp = Config.getUseKsp();
			// When CSP is unavailable, KSP is forced and the CSP radio is disabled, whatever
			// Config holds, and prevUseKsp records that forced value.
			if (false == CloudData.isCspAvailable())
			{
				use_ksp = true;
				rbDriverKSP.Checked = true;
				rbDriverCSP.Checked = false;
				rbDriverCSP.Enabled = false;
			}
			this.prevUseKsp = use_ksp;
			if (use_ksp)
			{
				rbDriverKSP.Checked = true;
			}
			else
			{
				rbDriverCSP.Checked = true;
			}
			// The notice that a driver change takes effect after login is shown only while not
			// connected to the cloud.
			if (CloudData.cloud_connected)
			{
				lDriverChangeAfterLogin.Visible = false;
			}
			else
			{
				lDriverChangeAfterLogin.Visible = true;
			}

			cbUseProxy.Checked = false;
			tProxyUser.Text = "";
			tProxyPass.Text = "";
			if (MainForm.proxyUrl != null) {
				try {
					Uri u = new System.Uri(MainForm.proxyUrl);
					if (u.Host != "") {
						if (u.Scheme == "http" || u.Scheme == "https") {
							// An AbsolutePath of "/" means the stored URL has no path; anything
							// with a path is not treated as a proxy setting.
							if (u.AbsolutePath == "/") {
								cbUseProxy.Checked = true;
								tProxyAddr.Text = u.Scheme + "://" + u.Host;
								// Uri.Port returns the scheme default when the URL has no explicit
								// port, so the port field is never empty here.
								tProxyPort.Text = u.Port.ToString();
								if (u.UserInfo != "") {
									int i = u.UserInfo.IndexOf(':');
									if (i == -1) {
										tProxyUser.Text = Uri.UnescapeDataString(u.UserInfo);
									}
									else {
										string key = "";
										string user = "";
										// The password part is filled in only if Config decodes it
										// and the embedded user tag is "proxy", the tag bOk_Click
										// uses when encoding.
										if (Config.getDecodedClientID(Application.ProductName, u.UserInfo.Substring(i+1), ref user, ref key) && user == "proxy") {
											tProxyUser.Text = Uri.UnescapeDataString(u.UserInfo.Substring(0, i));
											tProxyPass.Text = key;
										}
									}
								}
							}
						}
					}
				}
				catch (Exception) {}
			}
			// Clears address and port if parsing failed, because an exception can occur after some
			// fields were already filled.
			if (!cbUseProxy.Checked) {
				tProxyAddr.Text = "";
				tProxyPort.Text = "";
			}
			// Called directly so the proxy text boxes start enabled or disabled to match the
			// checkbox; when enabled, this also moves focus to the address box.
			cbUseProxy_Click(this, null);

			refreshUi();
	        }

	        /// <summary>
	        /// Sets the window title and every caption from MainForm.texts in the current
	        /// MainForm.ci culture.
	        /// </summary>
	        private void refreshUi() 
	        {
		        this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

			lTitle.Text = MainForm.texts.GetString("MMOptions", MainForm.ci);

			cbAutostart.Text = MainForm.texts.GetString("MMAutostart", MainForm.ci);
			cbRememberLastUserName.Text = MainForm.texts.GetString("MMRememberLastUserName", MainForm.ci);
			cbShowLoginDialogOnAppRequest.Text = MainForm.texts.GetString("MMShowLoginDialogOnAppRequest", MainForm.ci);
			cbShowLoginDialogOnStart.Text = MainForm.texts.GetString("MMShowLoginDialogOnStart", MainForm.ci);
			cbUnregisterCertsOnDisconnect.Text = MainForm.texts.GetString("MMUnregisterCertsOnDisconnect", MainForm.ci);
			cbRememberPINinCSP.Text = MainForm.texts.GetString("MMRememberPINinCSP", MainForm.ci);
			cbForgetPINinCSPonDisconnect.Text = MainForm.texts.GetString("MMForgetPINinCSPonDisconnect", MainForm.ci);
			lLanguage.Text = MainForm.texts.GetString("MMLanguage", MainForm.ci);
			lDriver.Text = MainForm.texts.GetString("Driver", MainForm.ci);
			lDriverChangeAfterLogin.Text = MainForm.texts.GetString("DriverChangeAfterLogin", MainForm.ci);
			rbDriverKSP.Text = MainForm.texts.GetString("DriverKSP", MainForm.ci);
			rbDriverCSP.Text = MainForm.texts.GetString("DriverCSP", MainForm.ci);
			cbUseProxy.Text = MainForm.texts.GetString("ProxyOption", MainForm.ci);
			lProxyAddr.Text = MainForm.texts.GetString("ProxyAddress", MainForm.ci);
			lProxyPort.Text = MainForm.texts.GetString("ProxyPort", MainForm.ci);
			lProxyUser.Text = MainForm.texts.GetString("ProxyUser", MainForm.ci);
			lProxyPass.Text = MainForm.texts.GetString("ProxyPassword", MainForm.ci);

			bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
			bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
	        }

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// step records how far validation got, so the catch block can focus the field that caused
		/// the error.
		/// </summary>
		private void bOk_Click(object sender, System.EventArgs e)
		{
			string proxyUrl = null;

			if (cbUseProxy.Checked) {
				int step = 0;
				try {
					int port = 0;
					// An empty port leaves port at 0, and the URI is then built without a port, so
					// u.Port falls back to the scheme default. Non-numeric text makes
					// Convert.ToInt32 throw, which is caught with step 0.
					if (tProxyPort.Text.Length > 0) {
						port = Convert.ToInt32(tProxyPort.Text);
						if (port < 1 || port > 65535) {
							throw new System.Exception(MainForm.texts.GetString("ProxyPortIncorrect", MainForm.ci));
						}
					}
					step = 1;
					string address = "";
					if (!tProxyAddr.Text.StartsWith("http://", true, MainForm.ci) && !tProxyAddr.Text.StartsWith("https://", true, MainForm.ci)) {
						address += "http://";
					}
					Uri u;
					if (port != 0) {
						u = new System.Uri(address + tProxyAddr.Text + ":" + port.ToString());
					}
					else {
						u = new System.Uri(address + tProxyAddr.Text);
					}
					if (u.Scheme != "http" && u.Scheme != "https") {
						throw new System.Exception(MainForm.texts.GetString("ProxyAddressIncorrect", MainForm.ci));
					}
					step = 2;
					string userInfo = null;
					// A password is stored only with a user name; a password alone is dropped. The
					// password is passed through Config.getEncodedClientID with the tag "proxy",
					// which the constructor checks when reading it back.
					if (tProxyUser.Text.Length > 0) {
						userInfo = Uri.EscapeDataString(tProxyUser.Text);
						if (tProxyPass.Text.Length > 0) {
							userInfo += ":" + Config.getEncodedClientID(Application.ProductName, "proxy", tProxyPass.Text);
						}
					}
					proxyUrl = u.Scheme + "://";
					if (userInfo != null) {
						proxyUrl += userInfo + "@";
					}
					proxyUrl += u.Host + ":" + u.Port.ToString();
				}
				catch (System.Exception x) {
					// Shows the error and returns before any setting is saved, leaving the dialog
					// open for correction.
					System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("ProxyServerDataInvalid", MainForm.ci) + "\n\n" + x.Message, MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					switch (step) {
					case 0:
						this.tProxyPort.Focus();
						break;
					case 1:
						this.tProxyAddr.Focus();
						break;
					case 2:
						this.tProxyUser.Focus();
						break;
					case 3:
						this.tProxyPass.Focus();
						break;
					}
					return;
				}
			}
			// A null proxyUrl, when the checkbox is unchecked, is stored as well, which clears any
			// previous proxy.
			MainForm.proxyUrl = proxyUrl;
			Config.setProxy(proxyUrl);

			if (cbAutostart.Checked) {
				MainForm.optionAutostart = true;
			}
			else {
				MainForm.optionAutostart = false;
			}
			Config.setAutostart(MainForm.optionAutostart);

			if (cbRememberLastUserName.Checked) {
				MainForm.optionRememberLastUserName = true;
			}
			else {
				MainForm.optionRememberLastUserName = false;
			}
			Config.setRememberLastUserName(MainForm.optionRememberLastUserName);

			if (cbShowLoginDialogOnAppRequest.Checked) {
				MainForm.optionShowLoginDialogOnAppRequest = true;
			}
			else {
				MainForm.optionShowLoginDialogOnAppRequest = false;
			}
			Config.setShowLoginDialogOnAppRequest(MainForm.optionShowLoginDialogOnAppRequest);

			if (cbShowLoginDialogOnStart.Checked) {
				MainForm.optionShowLoginDialogOnStart = true;
			}
			else {
				MainForm.optionShowLoginDialogOnStart = false;
			}
			Config.setShowLoginDialogOnStart(MainForm.optionShowLoginDialogOnStart);

			if (cbUnregisterCertsOnDisconnect.Checked) {
				MainForm.optionUnregisterCertsOnDisconnect = true;
			}
			else {
				MainForm.optionUnregisterCertsOnDisconnect = false;
			}
			Config.setUnregisterCertsOnDisconnect(MainForm.optionUnregisterCertsOnDisconnect);

			if (cbRememberPINinCSP.Checked) {
				MainForm.optionRememberPINinCSP = true;
			}
			else {
				MainForm.optionRememberPINinCSP = false;
			}
			Config.setRememberPINinCSP(MainForm.optionRememberPINinCSP);

			if (cbForgetPINinCSPonDisconnect.Checked) {
				MainForm.optionForgetPINinCSPonDisconnect = true;
			}
			else {
				MainForm.optionForgetPINinCSPonDisconnect = false;
			}
			Config.setForgetPINinCSPonDisconnect(MainForm.optionForgetPINinCSPonDisconnect);

			if (cbLanguage.SelectedIndex == 1) {
				MainForm.ci = System.Globalization.CultureInfo.CreateSpecificCulture("pl");
			}
			else {
				MainForm.ci = System.Globalization.CultureInfo.CreateSpecificCulture("en");
			}
			// A specific culture such as the one created from "pl" has a non-empty parent name, so
			// it is replaced by that parent culture before saving.
			if (MainForm.ci.Parent.Name != String.Empty) {
				MainForm.ci = new System.Globalization.CultureInfo(MainForm.ci.Parent.LCID);
			}
			Config.setCultureInfo(MainForm.ci);

			// Saved regardless of change; the certificate work below runs only when the driver
			// actually differs from the value at open time.
			Config.setUseKsp(rbDriverKSP.Checked);
			if (prevUseKsp != rbDriverKSP.Checked)
			{
				// Unregisters all certificates, then registers each thumbprint of every cloud card
				// again; null card or certificate lists are skipped.
				CloudData.cspUnregisterCertificates();
				if (CloudData.cloud_cards != null)
				{
					foreach (SoftcardData sd in CloudData.cloud_cards)
					{
						if (sd.certificates != null)
						{
							foreach (string thumbprint in sd.certificates)
							{
								CloudData.cspRegisterCertificate(thumbprint);
							}
						}
					}
				}
			}

			this.Close();
		}

		private void cbRememberPINinCSP_Click(object sender, System.EventArgs e)
		{
			if (cbRememberPINinCSP.Checked) {
				cbForgetPINinCSPonDisconnect.Enabled = true;
			}
			else {
				cbForgetPINinCSPonDisconnect.Enabled = false;
			}
		}

		/// <summary>
		/// Enables or disables all four proxy fields together with the checkbox, and focuses the
		/// address when enabling.
		/// </summary>
		private void cbUseProxy_Click(object sender, System.EventArgs e)
		{
			if (cbUseProxy.Checked) {
				tProxyAddr.Enabled = true;
				tProxyPort.Enabled = true;
				tProxyUser.Enabled = true;
				tProxyPass.Enabled = true;
				tProxyAddr.Focus();
			}
			else {
				tProxyAddr.Enabled = false;
				tProxyPort.Enabled = false;
				tProxyUser.Enabled = false;
				tProxyPass.Enabled = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are disposed, and only when called from Dispose rather than
			// a finalizer.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
			this.lSeparator2 = new System.Windows.Forms.Label();
			this.lSeparator1 = new System.Windows.Forms.Label();
			this.lTitle = new System.Windows.Forms.Label();
			this.bCancel = new System.Windows.Forms.Button();
			this.bOk = new System.Windows.Forms.Button();
			this.cbAutostart = new System.Windows.Forms.CheckBox();
			this.cbRememberLastUserName = new System.Windows.Forms.CheckBox();
			this.cbShowLoginDialogOnAppRequest = new System.Windows.Forms.CheckBox();
			this.cbShowLoginDialogOnStart = new System.Windows.Forms.CheckBox();
			this.lLanguage = new System.Windows.Forms.Label();
			this.cbLanguage = new System.Windows.Forms.ComboBox();
			this.cbUnregisterCertsOnDisconnect = new System.Windows.Forms.CheckBox();
			this.cbRememberPINinCSP = new System.Windows.Forms.CheckBox();
			this.cbForgetPINinCSPonDisconnect = new System.Windows.Forms.CheckBox();
			this.cbUseProxy = new System.Windows.Forms.CheckBox();
			this.tProxyAddr = new System.Windows.Forms.TextBox();
			this.lProxyAddr = new System.Windows.Forms.Label();
			this.lProxyPort = new System.Windows.Forms.Label();
			this.tProxyPort = new System.Windows.Forms.TextBox();
			this.tProxyPass = new System.Windows.Forms.TextBox();
			this.lProxyPass = new System.Windows.Forms.Label();
			this.lProxyUser = new System.Windows.Forms.Label();
			this.tProxyUser = new System.Windows.Forms.TextBox();
			this.lDriver = new System.Windows.Forms.Label();
			this.rbDriverKSP = new System.Windows.Forms.RadioButton();
			this.rbDriverCSP = new System.Windows.Forms.RadioButton();
			this.lDriverChangeAfterLogin = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lSeparator2
			// 
			this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lSeparator2.Location = new System.Drawing.Point(13, 405);
			this.lSeparator2.Name = "lSeparator2";
			this.lSeparator2.Size = new System.Drawing.Size(398, 2);
			this.lSeparator2.TabIndex = 24;
			// 
			// lSeparator1
			// 
			this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lSeparator1.Location = new System.Drawing.Point(11, 33);
			this.lSeparator1.Name = "lSeparator1";
			this.lSeparator1.Size = new System.Drawing.Size(398, 2);
			this.lSeparator1.TabIndex = 23;
			// 
			// lTitle
			// 
			this.lTitle.AutoSize = true;
			this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lTitle.Location = new System.Drawing.Point(10, 11);
			this.lTitle.Name = "lTitle";
			this.lTitle.Size = new System.Drawing.Size(40, 13);
			this.lTitle.TabIndex = 22;
			this.lTitle.Text = "Opcje";
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.Location = new System.Drawing.Point(334, 410);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 102;
			this.bCancel.Text = "Anuluj";
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// bOk
			// 
			this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOk.Location = new System.Drawing.Point(219, 410);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(75, 23);
			this.bOk.TabIndex = 101;
			this.bOk.Text = "Ok";
			this.bOk.UseVisualStyleBackColor = true;
			this.bOk.Click += new System.EventHandler(this.bOk_Click);
			// 
			// cbAutostart
			// 
			this.cbAutostart.AutoSize = true;
			this.cbAutostart.Location = new System.Drawing.Point(24, 50);
			this.cbAutostart.Name = "cbAutostart";
			this.cbAutostart.Size = new System.Drawing.Size(174, 17);
			this.cbAutostart.TabIndex = 25;
			this.cbAutostart.Text = "uruchamiaj przy starcie systemu";
			this.cbAutostart.UseVisualStyleBackColor = true;
			// 
			// cbRememberLastUserName
			// 
			this.cbRememberLastUserName.AutoSize = true;
			this.cbRememberLastUserName.Location = new System.Drawing.Point(24, 73);
			this.cbRememberLastUserName.Name = "cbRememberLastUserName";
			this.cbRememberLastUserName.Size = new System.Drawing.Size(213, 17);
			this.cbRememberLastUserName.TabIndex = 26;
			this.cbRememberLastUserName.Text = "pamiętaj nazwę ostatniego użytkownika";
			this.cbRememberLastUserName.UseVisualStyleBackColor = true;
			// 
			// cbShowLoginDialogOnAppRequest
			// 
			this.cbShowLoginDialogOnAppRequest.AutoSize = true;
			this.cbShowLoginDialogOnAppRequest.Location = new System.Drawing.Point(24, 96);
			this.cbShowLoginDialogOnAppRequest.Name = "cbShowLoginDialogOnAppRequest";
			this.cbShowLoginDialogOnAppRequest.Size = new System.Drawing.Size(350, 17);
			this.cbShowLoginDialogOnAppRequest.TabIndex = 27;
			this.cbShowLoginDialogOnAppRequest.Text = "pokazuj okienko logowania gdy aplikacja zażąda dostępu do chmury";
			this.cbShowLoginDialogOnAppRequest.UseVisualStyleBackColor = true;
			// 
			// cbShowLoginDialogOnStart
			// 
			this.cbShowLoginDialogOnStart.AutoSize = true;
			this.cbShowLoginDialogOnStart.Location = new System.Drawing.Point(24, 119);
			this.cbShowLoginDialogOnStart.Name = "cbShowLoginDialogOnStart";
			this.cbShowLoginDialogOnStart.Size = new System.Drawing.Size(211, 17);
			this.cbShowLoginDialogOnStart.TabIndex = 28;
			this.cbShowLoginDialogOnStart.Text = "pokazuj okienko logowania przy starcie";
			this.cbShowLoginDialogOnStart.UseVisualStyleBackColor = true;
			// 
			// lLanguage
			// 
			this.lLanguage.AutoSize = true;
			this.lLanguage.Location = new System.Drawing.Point(22, 228);
			this.lLanguage.Name = "lLanguage";
			this.lLanguage.Size = new System.Drawing.Size(31, 13);
			this.lLanguage.TabIndex = 29;
			this.lLanguage.Text = "język";
			// 
			// cbLanguage
			// 
			this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLanguage.FormattingEnabled = true;
			this.cbLanguage.Location = new System.Drawing.Point(94, 225);
			this.cbLanguage.Name = "cbLanguage";
			this.cbLanguage.Size = new System.Drawing.Size(163, 21);
			this.cbLanguage.TabIndex = 50;
			// 
			// cbUnregisterCertsOnDisconnect
			// 
			this.cbUnregisterCertsOnDisconnect.AutoSize = true;
			this.cbUnregisterCertsOnDisconnect.Location = new System.Drawing.Point(24, 142);
			this.cbUnregisterCertsOnDisconnect.Name = "cbUnregisterCertsOnDisconnect";
			this.cbUnregisterCertsOnDisconnect.Size = new System.Drawing.Size(245, 17);
			this.cbUnregisterCertsOnDisconnect.TabIndex = 29;
			this.cbUnregisterCertsOnDisconnect.Text = "wyrejestruj certyfikaty po rozłączeniu z chmurą";
			this.cbUnregisterCertsOnDisconnect.UseVisualStyleBackColor = true;
			// 
			// cbRememberPINinCSP
			// 
			this.cbRememberPINinCSP.AutoSize = true;
			this.cbRememberPINinCSP.Location = new System.Drawing.Point(24, 165);
			this.cbRememberPINinCSP.Name = "cbRememberPINinCSP";
			this.cbRememberPINinCSP.Size = new System.Drawing.Size(296, 17);
			this.cbRememberPINinCSP.TabIndex = 42;
			this.cbRememberPINinCSP.Text = "pamiętaj kod PIN dla aplikacji korzystających z CSP/KSP";
			this.cbRememberPINinCSP.UseVisualStyleBackColor = true;
			this.cbRememberPINinCSP.Click += new System.EventHandler(this.cbRememberPINinCSP_Click);
			// 
			// cbForgetPINinCSPonDisconnect
			// 
			this.cbForgetPINinCSPonDisconnect.AutoSize = true;
			this.cbForgetPINinCSPonDisconnect.Location = new System.Drawing.Point(46, 190);
			this.cbForgetPINinCSPonDisconnect.Name = "cbForgetPINinCSPonDisconnect";
			this.cbForgetPINinCSPonDisconnect.Size = new System.Drawing.Size(249, 17);
			this.cbForgetPINinCSPonDisconnect.TabIndex = 43;
			this.cbForgetPINinCSPonDisconnect.Text = "zapomnij kod PIN po odłączeniu od SimplySign";
			this.cbForgetPINinCSPonDisconnect.UseVisualStyleBackColor = true;
			// 
			// cbUseProxy
			// 
			this.cbUseProxy.AutoSize = true;
			this.cbUseProxy.Location = new System.Drawing.Point(24, 323);
			this.cbUseProxy.Name = "cbUseProxy";
			this.cbUseProxy.Size = new System.Drawing.Size(112, 17);
			this.cbUseProxy.TabIndex = 53;
			this.cbUseProxy.Text = "użyj serwera proxy";
			this.cbUseProxy.UseVisualStyleBackColor = true;
			this.cbUseProxy.Click += new System.EventHandler(this.cbUseProxy_Click);
			// 
			// tProxyAddr
			// 
			this.tProxyAddr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyAddr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tProxyAddr.Location = new System.Drawing.Point(115, 346);
			this.tProxyAddr.Name = "tProxyAddr";
			this.tProxyAddr.Size = new System.Drawing.Size(205, 20);
			this.tProxyAddr.TabIndex = 54;
			// 
			// lProxyAddr
			// 
			this.lProxyAddr.Location = new System.Drawing.Point(39, 349);
			this.lProxyAddr.Name = "lProxyAddr";
			this.lProxyAddr.Size = new System.Drawing.Size(52, 13);
			this.lProxyAddr.TabIndex = 55;
			this.lProxyAddr.Text = "adres:";
			// 
			// lProxyPort
			// 
			this.lProxyPort.Location = new System.Drawing.Point(326, 349);
			this.lProxyPort.Name = "lProxyPort";
			this.lProxyPort.Size = new System.Drawing.Size(28, 13);
			this.lProxyPort.TabIndex = 56;
			this.lProxyPort.Text = "port:";
			// 
			// tProxyPort
			// 
			this.tProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tProxyPort.Location = new System.Drawing.Point(360, 346);
			this.tProxyPort.MaxLength = 5;
			this.tProxyPort.Name = "tProxyPort";
			this.tProxyPort.Size = new System.Drawing.Size(49, 20);
			this.tProxyPort.TabIndex = 57;
			// 
			// tProxyPass
			// 
			this.tProxyPass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyPass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tProxyPass.Location = new System.Drawing.Point(318, 372);
			this.tProxyPass.Name = "tProxyPass";
			this.tProxyPass.Size = new System.Drawing.Size(91, 20);
			this.tProxyPass.TabIndex = 59;
			this.tProxyPass.UseSystemPasswordChar = true;
			// 
			// lProxyPass
			// 
			this.lProxyPass.Location = new System.Drawing.Point(258, 375);
			this.lProxyPass.Name = "lProxyPass";
			this.lProxyPass.Size = new System.Drawing.Size(54, 13);
			this.lProxyPass.TabIndex = 105;
			this.lProxyPass.Text = "hasło:";
			// 
			// lProxyUser
			// 
			this.lProxyUser.Location = new System.Drawing.Point(39, 375);
			this.lProxyUser.Name = "lProxyUser";
			this.lProxyUser.Size = new System.Drawing.Size(70, 13);
			this.lProxyUser.TabIndex = 104;
			this.lProxyUser.Text = "użytkownik:";
			// 
			// tProxyUser
			// 
			this.tProxyUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tProxyUser.Location = new System.Drawing.Point(115, 372);
			this.tProxyUser.Name = "tProxyUser";
			this.tProxyUser.Size = new System.Drawing.Size(131, 20);
			this.tProxyUser.TabIndex = 58;
			// 
			// lDriver
			// 
			this.lDriver.AutoSize = true;
			this.lDriver.Location = new System.Drawing.Point(21, 260);
			this.lDriver.Name = "lDriver";
			this.lDriver.Size = new System.Drawing.Size(52, 13);
			this.lDriver.TabIndex = 106;
			this.lDriver.Text = "sterownik";
			// 
			// rbDriverKSP
			// 
			this.rbDriverKSP.AutoSize = true;
			this.rbDriverKSP.Location = new System.Drawing.Point(94, 256);
			this.rbDriverKSP.Name = "rbDriverKSP";
			this.rbDriverKSP.Size = new System.Drawing.Size(46, 17);
			this.rbDriverKSP.TabIndex = 51;
			this.rbDriverKSP.TabStop = true;
			this.rbDriverKSP.Text = "KSP";
			this.rbDriverKSP.UseVisualStyleBackColor = true;
			// 
			// rbDriverCSP
			// 
			this.rbDriverCSP.AutoSize = true;
			this.rbDriverCSP.Location = new System.Drawing.Point(94, 279);
			this.rbDriverCSP.Name = "rbDriverCSP";
			this.rbDriverCSP.Size = new System.Drawing.Size(93, 17);
			this.rbDriverCSP.TabIndex = 52;
			this.rbDriverCSP.TabStop = true;
			this.rbDriverCSP.Text = "CSP ( default )";
			this.rbDriverCSP.UseVisualStyleBackColor = true;
			// 
			// lDriverChangeAfterLogin
			// 
			this.lDriverChangeAfterLogin.AutoSize = true;
			this.lDriverChangeAfterLogin.Location = new System.Drawing.Point(110, 300);
			this.lDriverChangeAfterLogin.Name = "lDriverChangeAfterLogin";
			this.lDriverChangeAfterLogin.Size = new System.Drawing.Size(230, 13);
			this.lDriverChangeAfterLogin.TabIndex = 107;
			this.lDriverChangeAfterLogin.Text = "Zmiana zostanie wprowadzona po zalogowaniu";
			// 
			// OptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(421, 445);
			this.Controls.Add(this.lDriverChangeAfterLogin);
			this.Controls.Add(this.rbDriverCSP);
			this.Controls.Add(this.rbDriverKSP);
			this.Controls.Add(this.lDriver);
			this.Controls.Add(this.tProxyPass);
			this.Controls.Add(this.lProxyPass);
			this.Controls.Add(this.lProxyUser);
			this.Controls.Add(this.tProxyUser);
			this.Controls.Add(this.tProxyPort);
			this.Controls.Add(this.lProxyPort);
			this.Controls.Add(this.lProxyAddr);
			this.Controls.Add(this.tProxyAddr);
			this.Controls.Add(this.cbUseProxy);
			this.Controls.Add(this.cbForgetPINinCSPonDisconnect);
			this.Controls.Add(this.cbRememberPINinCSP);
			this.Controls.Add(this.cbUnregisterCertsOnDisconnect);
			this.Controls.Add(this.cbLanguage);
			this.Controls.Add(this.lLanguage);
			this.Controls.Add(this.cbShowLoginDialogOnStart);
			this.Controls.Add(this.cbShowLoginDialogOnAppRequest);
			this.Controls.Add(this.cbRememberLastUserName);
			this.Controls.Add(this.cbAutostart);
			this.Controls.Add(this.lSeparator2);
			this.Controls.Add(this.lSeparator1);
			this.Controls.Add(this.lTitle);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "OptionsForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
