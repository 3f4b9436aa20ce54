/*
 * Shows and edits the application's options. The constructor copies the static MainForm option
 * flags, the current culture and the proxy URL into the controls. bOk_Click validates the input,
 * writes it back to MainForm and persists it through Config, then closes; Cancel closes without
 * writing anything. The proxy is kept as one URL string holding scheme, host, port and an optional
 * user part, whose password piece is encoded by Config.getEncodedClientID and read back by
 * Config.getDecodedClientID under the type "proxy". Click handlers enable dependent controls only
 * while their parent check box is ticked, and refreshUi sets every caption from MainForm.texts in
 * MainForm.ci.
 */
namespace cloudService
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Globalization;

	/// <summary>
	/// Options dialog.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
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
		
		/// <summary>
		/// Constructor
		/// </summary>
		public OptionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (MainForm.optionAutostart) {
				cbAutostart.Checked = true;
			} else {
				cbAutostart.Checked = false;
			}
				
			if (MainForm.optionRememberLastUserName) {
				cbRememberLastUserName.Checked = true;
			} else {
				cbRememberLastUserName.Checked = false;
			}
				
			if (MainForm.optionShowLoginDialogOnAppRequest) {
				cbShowLoginDialogOnAppRequest.Checked = true;
			} else {
				cbShowLoginDialogOnAppRequest.Checked = false;
			}
				
			if (MainForm.optionShowLoginDialogOnStart) {
				cbShowLoginDialogOnStart.Checked = true;
			} else {
				cbShowLoginDialogOnStart.Checked = false;
			}

			if (MainForm.optionUnregisterCertsOnDisconnect) {
				cbUnregisterCertsOnDisconnect.Checked = true;
			} else {
				cbUnregisterCertsOnDisconnect.Checked = false;
			}
				
			// The forget-PIN box is usable only while remember-PIN is on, the same rule
			// cbRememberPINinCSP_Click applies later. Its checked state is still loaded just
			// below, even when the box is disabled.
			if (MainForm.optionRememberPINinCSP) {
				cbRememberPINinCSP.Checked = true;
				cbForgetPINinCSPonDisconnect.Enabled = true;
			} else {
				cbRememberPINinCSP.Checked = false;
				cbForgetPINinCSPonDisconnect.Enabled = false;
			}
				
			if (MainForm.optionForgetPINinCSPonDisconnect) {
				cbForgetPINinCSPonDisconnect.Checked = true;
			} else {
				cbForgetPINinCSPonDisconnect.Checked = false;
			}

			// The order of these two adds fixes indexes 0 and 1. The LCID switch below and the
			// culture choice in bOk_Click both depend on that order, so reordering or adding items
			// must update all three places.
			cbLanguage.Items.Add(MainForm.texts.GetString("MMLanguageEnglish", MainForm.ci));
			cbLanguage.Items.Add(MainForm.texts.GetString("MMLanguagePolish", MainForm.ci));

			int ciLCID = MainForm.ci.LCID;
			// LCID 0x15 selects index 1; any other culture falls back to index 0. bOk_Click stores
			// the parent culture, so the LCID compared here is normally that of the stored
			// culture.
			switch (ciLCID) {
				case 0x15:
					cbLanguage.SelectedIndex = 1;
					break;
				default:
					cbLanguage.SelectedIndex = 0;
					break;
			}

			// These defaults stay in place unless the stored URL parses and passes every check
			// below.
			cbUseProxy.Checked = false;
			tProxyUser.Text = "";
			tProxyPass.Text = "";
			if (MainForm.proxyUrl != null) {
				try {
					Uri proxyUri = new Uri(MainForm.proxyUrl);
					if (proxyUri.Host != "" && 
						(proxyUri.Scheme == "http" || proxyUri.Scheme == "https") &&
						proxyUri.AbsolutePath == "/"){
						
						cbUseProxy.Checked = true;
						tProxyAddr.Text = proxyUri.Scheme + "://" + proxyUri.Host;
						tProxyPort.Text = proxyUri.Port.ToString();
						
						// User info without a colon is just an escaped user name. With a colon,
						// the text after the first colon is decoded. User and password are shown
						// only when decoding succeeds and its type is "proxy"; otherwise both
						// boxes stay empty.
						if (proxyUri.UserInfo != "") {
							
							int colonPos = proxyUri.UserInfo.IndexOf(':');
							if (colonPos == -1) {
								tProxyUser.Text = Uri.UnescapeDataString(proxyUri.UserInfo);
							} else {
								string clientId = "";
								string type = "";
								if (Config.getDecodedClientID(Application.ProductName, proxyUri.UserInfo.Substring(colonPos+1), ref type, ref clientId) &&
									type == "proxy") {
									tProxyUser.Text = Uri.UnescapeDataString(proxyUri.UserInfo.Substring(0, colonPos));
									tProxyPass.Text = clientId;
								}
							}
						}
					}
				}
				catch {}
			}
			
			// If parsing threw, or the URL was rejected, the box is still unchecked here, so the
			// address and port are cleared.
			if (!cbUseProxy.Checked) {
				tProxyAddr.Text = "";
				tProxyPort.Text = "";
			}
			
			// Called directly to bring the Enabled state of the proxy fields in line with the
			// loaded value. When the proxy is on, it also focuses the address box.
			cbUseProxy_Click(this, null);
			
			// Replaces the designer's fixed captions with localized text.
			refreshUi();
		}
		
		/// <summary>
		/// Refreshes UI
		/// </summary>
		private void refreshUi()
		{
			this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

			lTitle.Text                         = MainForm.texts.GetString("MMOptions", MainForm.ci);
			cbAutostart.Text                    = MainForm.texts.GetString("MMAutostart", MainForm.ci);
			cbRememberLastUserName.Text         = MainForm.texts.GetString("MMRememberLastUserName", MainForm.ci);
			cbShowLoginDialogOnAppRequest.Text  = MainForm.texts.GetString("MMShowLoginDialogOnAppRequest", MainForm.ci);
			cbShowLoginDialogOnStart.Text       = MainForm.texts.GetString("MMShowLoginDialogOnStart", MainForm.ci);
			cbUnregisterCertsOnDisconnect.Text  = MainForm.texts.GetString("MMUnregisterCertsOnDisconnect", MainForm.ci);
			cbRememberPINinCSP.Text             = MainForm.texts.GetString("MMRememberPINinCSP", MainForm.ci);
			cbForgetPINinCSPonDisconnect.Text   = MainForm.texts.GetString("MMForgetPINinCSPonDisconnect", MainForm.ci);
			lLanguage.Text                      = MainForm.texts.GetString("MMLanguage", MainForm.ci);
			cbUseProxy.Text                     = MainForm.texts.GetString("ProxyOption", MainForm.ci);
			lProxyAddr.Text                     = MainForm.texts.GetString("ProxyAddress", MainForm.ci);
			lProxyPort.Text                     = MainForm.texts.GetString("ProxyPort", MainForm.ci);
			lProxyUser.Text                     = MainForm.texts.GetString("ProxyUser", MainForm.ci);
			lProxyPass.Text                     = MainForm.texts.GetString("ProxyPassword", MainForm.ci);

			bOk.Text        = MainForm.texts.GetString("OkButton", MainForm.ci);
			bCancel.Text    = MainForm.texts.GetString("CancelButton", MainForm.ci);
		}
		
		/// <summary>
		/// bCancel_Click
		/// </summary>
		private void bCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void bOk_Click(object sender, System.EventArgs e)
		{
			/* checking proxy URL */
			string proxyUrl = null;			
			// When the proxy box is unchecked, proxyUrl stays null and that null is saved below,
			// which clears any stored proxy.
			if (cbUseProxy.Checked) {
				// Records which stage is running so the catch block can focus the matching field:
				// 0 is the port, 1 the address, 2 the user.
				int uriFocus = 0;
				try {
					int proxyPort = 0;
					
					// An empty port is allowed and leaves proxyPort at 0. Non-numeric or oversized
					// text makes Convert.ToInt32 throw, and the catch block handles it the same
					// way as an out-of-range value.
					if (tProxyPort.Text.Length != 0) { 
						proxyPort = Convert.ToInt32(tProxyPort.Text);
						if (proxyPort < 1 || proxyPort > 65535) {
							throw new Exception(MainForm.texts.GetString("ProxyPortIncorrect", MainForm.ci));
						}
					}
					
					uriFocus = 1;
					string uriAddress = "";
					if (!tProxyAddr.Text.StartsWith("http://", true, MainForm.ci) &&
						!tProxyAddr.Text.StartsWith("https://", true, MainForm.ci) ) {
						uriAddress += "http://";	
					}
					
					Uri uri = null;
					if (proxyPort != 0) {
						uri = new Uri(uriAddress + tProxyAddr.Text + ":" + proxyPort);
					} else {
						uri = new Uri(uriAddress + tProxyAddr.Text);
					}
					// Rejects any scheme other than http or https in the parsed result.
					if (uri.Scheme != "http" && uri.Scheme != "https") {
						throw new Exception(MainForm.texts.GetString("ProxyAddressIncorrect", MainForm.ci));
					}
					
					uriFocus = 2;
					// EscapeDataString keeps characters such as ':' or '@' in the name from
					// breaking the URL. A password is appended only when a user name is given; a
					// password with no user is dropped.
					string proxyUser = null;
					if (tProxyUser.Text.Length != 0) {
						proxyUser = Uri.EscapeDataString(tProxyUser.Text);

						if (tProxyPass.Text.Length != 0) {
							proxyUser += ":" + Config.getEncodedClientID(Application.ProductName, "proxy", tProxyPass.Text);
						}
					}
					
					proxyUrl = uri.Scheme + "://";
					if (proxyUser != null) {
						proxyUrl += proxyUser + "@";
					}
					proxyUrl += uri.Host + ":" + uri.Port;
				}
				catch (Exception ex) {
					// After the message, the method returns without saving anything, and the form
					// stays open for correction.
					MessageBox.Show(MainForm.texts.GetString("ProxyServerDataInvalid", MainForm.ci) + "\n\n" +  ex.Message,
						MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);						
					switch (uriFocus) {
						case 0:
							tProxyPort.Focus();
							break;
						case 1:
							tProxyAddr.Focus();
							break;
						case 2:
							tProxyUser.Focus();
							break;
						case 3:
							tProxyPass.Focus();
							break;
					}				
					return;
				}
			}
			// From here on, each setting is copied to its MainForm static and then persisted
			// through its Config setter.
			MainForm.proxyUrl = proxyUrl;
			Config.SetProxy(proxyUrl);

			if (cbAutostart.Checked) {
				MainForm.optionAutostart = true;
			} else {
				MainForm.optionAutostart = false;
			}
			Config.SetAutostart(MainForm.optionAutostart);
				
			if (cbRememberLastUserName.Checked) {
				MainForm.optionRememberLastUserName = true;
			} else {
				MainForm.optionRememberLastUserName = false;
			}
			Config.SetRememberLastUserName(MainForm.optionRememberLastUserName);
				
			if (cbShowLoginDialogOnAppRequest.Checked) {
				MainForm.optionShowLoginDialogOnAppRequest = true;
			} else {
				MainForm.optionShowLoginDialogOnAppRequest = false;
			}
			Config.SetShowLoginDialogOnAppRequest(MainForm.optionShowLoginDialogOnAppRequest);
				
			if (cbShowLoginDialogOnStart.Checked) {
				MainForm.optionShowLoginDialogOnStart = true;
			} else {
				MainForm.optionShowLoginDialogOnStart = false;
			}
			Config.SetShowLoginDialogOnStart(MainForm.optionShowLoginDialogOnStart);

			if (cbUnregisterCertsOnDisconnect.Checked) {
				MainForm.optionUnregisterCertsOnDisconnect = true;
			} else {
				MainForm.optionUnregisterCertsOnDisconnect = false;
			}
			Config.SetUnregisterCertsOnDisconnect(MainForm.optionUnregisterCertsOnDisconnect);
				
			if (cbRememberPINinCSP.Checked) {
				MainForm.optionRememberPINinCSP = true;
			} else {
				MainForm.optionRememberPINinCSP = false;
			}
			Config.SetRememberPINinCSP(MainForm.optionRememberPINinCSP);
				
			if (cbForgetPINinCSPonDisconnect.Checked) {
				MainForm.optionForgetPINinCSPonDisconnect = true;
			} else {
				MainForm.optionForgetPINinCSPonDisconnect = false;
			}
			Config.SetForgetPINinCSPonDisconnect(MainForm.optionForgetPINinCSPonDisconnect);

			// Index 1 maps to "pl"; anything else, including no selection (-1), maps to "en".
			int ls = cbLanguage.SelectedIndex;
			if (ls == 1) {
				MainForm.ci = CultureInfo.CreateSpecificCulture("pl");
			} else {
				MainForm.ci = CultureInfo.CreateSpecificCulture("en");
			}
			// CreateSpecificCulture returns a specific culture. When that culture has a named
			// parent, the parent is stored instead, so the saved culture is the neutral one.
			if (MainForm.ci.Parent.Name != string.Empty) {
				MainForm.ci = new CultureInfo(MainForm.ci.Parent.LCID);
			}
			Config.SetCultureInfo(MainForm.ci);
			
			Close();
		}
		
		/// <summary>
		/// Runs on Click, after Checked has already toggled, so it reads the new state. Disabling
		/// the box leaves its checked state as it is.
		/// </summary>
		private void cbRememberPINinCSP_Click(object sender, System.EventArgs e)
		{
			if (cbRememberPINinCSP.Checked) {
				cbForgetPINinCSPonDisconnect.Enabled = true;
			} else {
				cbForgetPINinCSPonDisconnect.Enabled = false;
			}
		}

		/// <summary>
		/// Disabled fields keep their text, but bOk_Click reads them only while this box is
		/// checked.
		/// </summary>
		private void cbUseProxy_Click(object sender, System.EventArgs e)
		{
			if (cbUseProxy.Checked) {
				tProxyAddr.Enabled = true;
				tProxyPort.Enabled = true;
				tProxyUser.Enabled = true;
				tProxyPass.Enabled = true;
				tProxyAddr.Focus();
			} else {
				tProxyAddr.Enabled = false;
				tProxyPort.Enabled = false;
				tProxyUser.Enabled = false;
				tProxyPass.Enabled = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose, and only when the
			// container exists.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
			this.SuspendLayout();
			//
			// lSeparator2
			//
			this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lSeparator2.Location = new System.Drawing.Point(13, 348);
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
			this.bCancel.Location = new System.Drawing.Point(334, 353);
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
			this.bOk.Location = new System.Drawing.Point(219, 353);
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
			this.lLanguage.Location = new System.Drawing.Point(22, 231);
			this.lLanguage.Name = "lLanguage";
			this.lLanguage.Size = new System.Drawing.Size(31, 13);
			this.lLanguage.TabIndex = 29;
			this.lLanguage.Text = "język";
			//
			// cbLanguage
			//
			this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLanguage.FormattingEnabled = true;
			this.cbLanguage.Location = new System.Drawing.Point(83, 228);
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
			this.cbUseProxy.Location = new System.Drawing.Point(24, 264);
			this.cbUseProxy.Name = "cbUseProxy";
			this.cbUseProxy.Size = new System.Drawing.Size(112, 17);
			this.cbUseProxy.TabIndex = 53;
			this.cbUseProxy.Text = "użyj serwera proxy";
			this.cbUseProxy.UseVisualStyleBackColor = true;
			this.cbUseProxy.Click += new System.EventHandler(this.cbUseProxy_Click);
			//
			// tProxyAddr
			//
			this.tProxyAddr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyAddr.Location = new System.Drawing.Point(115, 287);
			this.tProxyAddr.Name = "tProxyAddr";
			this.tProxyAddr.Size = new System.Drawing.Size(205, 20);
			this.tProxyAddr.TabIndex = 54;
			//
			// lProxyAddr
			//
			this.lProxyAddr.Location = new System.Drawing.Point(39, 290);
			this.lProxyAddr.Name = "lProxyAddr";
			this.lProxyAddr.Size = new System.Drawing.Size(52, 13);
			this.lProxyAddr.TabIndex = 55;
			this.lProxyAddr.Text = "adres:";
			//
			// lProxyPort
			//
			this.lProxyPort.Location = new System.Drawing.Point(326, 290);
			this.lProxyPort.Name = "lProxyPort";
			this.lProxyPort.Size = new System.Drawing.Size(28, 13);
			this.lProxyPort.TabIndex = 56;
			this.lProxyPort.Text = "port:";
			//
			// tProxyPort
			//
			this.tProxyPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyPort.Location = new System.Drawing.Point(360, 287);
			this.tProxyPort.MaxLength = 5;
			this.tProxyPort.Name = "tProxyPort";
			this.tProxyPort.Size = new System.Drawing.Size(49, 20);
			this.tProxyPort.TabIndex = 57;
			//
			// tProxyPass
			//
			this.tProxyPass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyPass.Location = new System.Drawing.Point(318, 313);
			this.tProxyPass.Name = "tProxyPass";
			this.tProxyPass.Size = new System.Drawing.Size(91, 20);
			this.tProxyPass.TabIndex = 59;
			this.tProxyPass.UseSystemPasswordChar = true;
			//
			// lProxyPass
			//
			this.lProxyPass.Location = new System.Drawing.Point(258, 316);
			this.lProxyPass.Name = "lProxyPass";
			this.lProxyPass.Size = new System.Drawing.Size(54, 13);
			this.lProxyPass.TabIndex = 105;
			this.lProxyPass.Text = "hasło:";
			//
			// lProxyUser
			//
			this.lProxyUser.Location = new System.Drawing.Point(39, 316);
			this.lProxyUser.Name = "lProxyUser";
			this.lProxyUser.Size = new System.Drawing.Size(70, 13);
			this.lProxyUser.TabIndex = 104;
			this.lProxyUser.Text = "użytkownik:";
			//
			// tProxyUser
			//
			this.tProxyUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tProxyUser.Location = new System.Drawing.Point(115, 313);
			this.tProxyUser.Name = "tProxyUser";
			this.tProxyUser.Size = new System.Drawing.Size(131, 20);
			this.tProxyUser.TabIndex = 58;
			//
			// OptionsForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(421, 388);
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
