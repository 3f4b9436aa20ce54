/*
 * Shows a sign-in window that takes a user name and password, signs in to the cloud identity
 * provider through ServerProtocol, and on success stores the session in the shared static
 * CloudData fields before reading the card listing. When built with a nonzero process id, it looks
 * up that process and shows its window title or executable path, and its icon, as the requester.
 * It also offers a checkbox that, once checked and confirmed, turns off future prompts through
 * Config instead of signing in. The constructor replaces every designer default text with strings
 * from MainForm.texts for MainForm.ci. Enter and Escape in the fields lead to the OK logic and to
 * Close, and a one-shot timer activates the window again after it is shown for a requester.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;

namespace CloudService
{
	public class LoginForm : Form
	{
		private System.ComponentModel.IContainer components;
		private Label lUserName;
		private TextBox tUserName;
		private Label lPassword;
		private TextBox tPassword;
		private Button bOk;
		private Button bCancel;
		private Label lTitle;
		private Label lSeparator1;
		private Label label1;
		private PictureBox PSimplySignIDPLogo;
		private Label lUserNameHint;
		private Label lUserPasswordHint;
		private System.Windows.Forms.Timer timerFocus;
		private Label lReqAppName;
		private PictureBox pbReqAppIcon;
		private Label lReqText;
		private CheckBox cbDontShowAgain;
		private Label lVersion;

		/// <summary>
		/// Called with index -14 (GCLP_HICON), this returns the icon handle registered for the
		/// window's class, or zero if the class has none.
		/// </summary>
		[DllImport("User32.Dll")]
        public static extern IntPtr GetClassLongPtrW(IntPtr hWnd, int nIndex);
		
		/// <summary>
		/// Used for WM_GETICON with flags 2 | 32 (SMTO_ABORTIFHUNG and SMTO_ERRORONEXIT) and a 100
		/// ms timeout, so a hung or exiting requester cannot hold up building the dialog.
		/// </summary>
		[DllImport("user32.dll")]
        public static extern IntPtr SendMessageTimeoutW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, ref IntPtr lpdwResult);


		/// <summary>
		/// reqProcess 0 means no requester, so the requester row and checkbox stay hidden; any
		/// other value is taken as a process id.
		/// </summary>
		public LoginForm(int reqProcess)
		{
			InitializeComponent();

			this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

			//Construct the texts
			pbReqAppIcon.Visible = false;
			lReqAppName.Visible = false;
			cbDontShowAgain.Visible = false;

			//Adjust texts for client process identification
			if (reqProcess != 0)
			{
				System.Diagnostics.Process p = null;

				try
				{
					// GetProcessById throws for an unknown or exited id; p then stays null, name
					// stays null, and the generic request text is shown.
					p = Process.GetProcessById(reqProcess);
				}
				catch
				{
				}

				string name = null;
				// An elevated, other-bitness or exited requester refuses these reads; it is then
				// shown with the generic text.
				try
				{
					// The main window title is preferred; the executable path is used only when
					// the title is empty.
					if (p != null && p.MainWindowTitle != null && p.MainWindowTitle != "")
					{
						name = p.MainWindowTitle;
					}
					if (name == null && p != null)
					{
						if (p.MainModule != null && p.MainModule.FileName != null && p.MainModule.FileName != "")
						{
							name = p.MainModule.FileName;
						}
					}
				}
				catch
				{
				}
				if (name == null)
				{
					//No name found
					lReqText.Text = MainForm.texts.GetString("AppRequestLogon", MainForm.ci);
				}
				else
				{
					//Try to determine program icon
					IntPtr icon = IntPtr.Zero;
					Icon associatedIcon = null;
					// p cannot be null here, because name is only set from p. The icon is picked
					// in this order: the class icon, else the executable's associated icon, and
					// then a big icon from WM_GETICON (wParam 1) replaces either one if the window
					// answers. With no main window, no icon is shown.
					if (p.MainWindowHandle != IntPtr.Zero)
					{
						icon = GetClassLongPtrW(p.MainWindowHandle, -14 /* GCLP_HICON */);
						if (icon == IntPtr.Zero)
						{
							try
							{
								associatedIcon = Icon.ExtractAssociatedIcon(p.MainModule.FileName);
								icon = associatedIcon.Handle;
							}
							catch
							{
							}
						}

						//Try to get a larger icon
						IntPtr rcvIcon = IntPtr.Zero;
						SendMessageTimeoutW(p.MainWindowHandle, 127 /* WM_GETICON */, IntPtr.Add(IntPtr.Zero, 1), IntPtr.Zero, 2 | 32, 100, ref rcvIcon);
						if (rcvIcon != IntPtr.Zero)
						{
							icon = rcvIcon;
						}
					}

					if (icon != IntPtr.Zero)
					{
						pbReqAppIcon.Image = Bitmap.FromHicon(icon);
						pbReqAppIcon.Visible = true;
					}
					// The extracted icon is disposed only after Bitmap.FromHicon, because until
					// then icon may still hold its handle.
					if (associatedIcon != null)
					{
						associatedIcon.Dispose();
					}

					lReqAppName.Text = name;
					lReqAppName.Visible = true;
					lReqText.Text = MainForm.texts.GetString("AppRequestLogonP2", MainForm.ci);
				}

				// The checkbox appears for every requester, even when no name could be found.
				cbDontShowAgain.Visible = true;
			}

			lTitle.Text = MainForm.texts.GetString("CloudLogon", MainForm.ci);
			lUserName.Text = MainForm.texts.GetString("UserName", MainForm.ci);
			lPassword.Text = MainForm.texts.GetString("Password", MainForm.ci);
			lUserNameHint.Text = MainForm.texts.GetString("UserNameHint", MainForm.ci);
			lUserPasswordHint.Text = MainForm.texts.GetString("UserPasswordHint", MainForm.ci);
			bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
			bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
			cbDontShowAgain.Text = MainForm.texts.GetString("DontShowInFuture", MainForm.ci);
			lVersion.Text = MainForm.texts.GetString("Version", MainForm.ci) + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void bCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Also called from Enter in the password box, so both paths run the same checks.
		/// </summary>
		private void bOk_Click(object sender, EventArgs e)
		{
			//Handle "Don't ask me again" click

			if (cbDontShowAgain.Visible && cbDontShowAgain.Checked)
			{
				// A checked opt-out skips validation and sign-in entirely. It saves the option and
				// closes; the text boxes were already disabled by cbDontShowAgain_CheckedChanged.
				MainForm.optionShowLoginDialogOnAppRequest = false;

				Config.setShowLoginDialogOnAppRequest(MainForm.optionShowLoginDialogOnAppRequest);

				Close();
				return;
			}

			//Validate the login and password

			if (tUserName.Text.Length == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("UserNameNotPresent", MainForm.ci),
					MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				tUserName.Focus();
				return;
			}

			if (tPassword.Text.Length == 0)
			{
				MessageBox.Show(MainForm.texts.GetString("UserPasswordNotPresent", MainForm.ci),
					MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				tPassword.Focus();
				return;
			}

			//Make the connection to CAS-5.Cloud ID Provider

			Cursor.Current = Cursors.WaitCursor;

			string access_token = null;
			string refresh_access_token = null;
			string listing = null;
			string exceptionMessage = null;

			// A zero status means success. The tokens and exception text come back through ref
			// arguments, and the token timeout is written straight into CloudData.
			uint status = ServerProtocol.serverLoginCas5(tUserName.Text, tPassword.Text, ref access_token, ref refresh_access_token, ref CloudData.cloud_token_time_out, ref exceptionMessage);
			// The identity provider's 401 comes back from V2 as VSCR_AUTH: a wrong user or code.
			if (status == ErrorCodes.VSCR_AUTH) status = ServerProtocol.SERVER_INVALID_USER_PASSWORD;
			// The session fields are filled in before readAllCards runs. A nonzero status from the
			// card read replaces the login status and is handled below.
			if (status == 0)
			{
				CloudData.cloud_username = tUserName.Text;
				CloudData.cloud_login_time = DateTime.UtcNow;
				CloudData.cloud_password = tPassword.Text;
				CloudData.cloud_access_token = access_token;
				CloudData.cloud_refresh_access_token = refresh_access_token;
				CloudData.cloud_connected = true;

				//Remember the last logon user name

				if (MainForm.optionRememberLastUserName)
				{
					Config.setLastUserName(tUserName.Text);
				}

				//Get the cards, their keys and certificates from CAS-5.Cloud SCS for that user
				status = ServerProtocol.readAllCards(ref listing);
			}

			Cursor.Current = Cursors.Arrow;

			// This runs for a failed login or a failed card read. In the second case the session
			// that was just stored is cleared again.
			if (status != 0)
			{
				//Logon failed
				CloudData.cloud_username = null;
				CloudData.cloud_password = null;
				CloudData.cloud_access_token = null;
				CloudData.cloud_connected = false;

				string errorText="";
				switch (status)
				{
					case ServerProtocol.SERVER_ID_PROVIDER_CONNECT_ERROR:
						errorText = MainForm.texts.GetString("ServerErrorIDProviderConnect", MainForm.ci);
						break;

					case ServerProtocol.SERVER_ID_PROVIDER_ERROR:
						errorText = MainForm.texts.GetString("ServerErrorIDProvider", MainForm.ci);
						break;

					case ServerProtocol.SERVER_INVALID_USER_PASSWORD:
						errorText = MainForm.texts.GetString("InvalidUserPassword", MainForm.ci);
						break;

					case ServerProtocol.SERVER_PASSIVE_MODE:
						errorText = MainForm.texts.GetString("ServerErrorPassiveMode", MainForm.ci);
						break;

					default:
						//Other
						if (listing == null)
						{
							errorText = MainForm.texts.GetString("ServerError", MainForm.ci);
						}
						else
						{
							// The resource text can hold literal backslash-n pairs, which become
							// real line breaks here. The server listing is then appended after
							// them.
							errorText = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + listing;
						}
						break;
				}

				//If there is an exception message, display it
				if (exceptionMessage != null && status != ServerProtocol.SERVER_INVALID_USER_PASSWORD)
				{
					errorText += "\n\n" + MainForm.texts.GetString("ServerErrorIDProviderExceptionText", MainForm.ci) + exceptionMessage;
				}

				MessageBox.Show(errorText, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Only wrong credentials keep the window open, with the password cleared for a retry.
			// Every other result, success or error, closes the window.
			if (status == ServerProtocol.SERVER_INVALID_USER_PASSWORD)
			{
				//Logon failed
				tPassword.Text = "";
				tPassword.Focus();
				return;
			}

			//If logon successfull, close the logon window
			Close();
		}

		/// <summary>
		/// Enter ('\r') moves on to the password box; 27 is Escape, which closes the window.
		/// </summary>
		private void tUserName_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				tPassword.Focus();
			}
			else if (e.KeyChar == (char)27)
			{
				Close();
			}
		}

		private void tPassword_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				bOk_Click(this, e);
			}
			else if (e.KeyChar == (char)27)
			{
				Close();
			}
		}

		/// <summary>
		/// User name gets focus first. When a remembered name is loaded, focus moves to the
		/// password box instead.
		/// </summary>
		private void LoginForm_Shown(object sender, EventArgs e)
		{
			//Put focus in the user name box
			tUserName.Focus();
		
			//If appropriate, load user name from registry
			if (MainForm.optionRememberLastUserName)
			{
				string last_user_name = Config.getLastUserName();
				if (last_user_name != null)
				{
					tUserName.Text = last_user_name;
					tPassword.Focus();  
				}	
			}

			//Activate window to ensure it is on top
			Activate();
			// lReqAppName is visible only when a requester name was found, so the delayed
			// activation is started only in that case.
			if (lReqAppName.Visible == true)
			{
				//We need a delayed activate, as the window may be brought to existence for serving an OCX application request
				timerFocus.Enabled = true;
			}
		}

		/// <summary>
		/// One-shot: the timer disables itself after its first tick. It runs at the Timer's default
		/// interval, since none is set.
		/// </summary>
		private void timerFocus_Tick(object sender, EventArgs e)
		{
			//Handles delayed window activation
			Activate();
			timerFocus.Enabled = false;
		}

		private void bOk_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)27)
			{
				Close();
			}
		
		}

		private void bCancel_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)27)
			{
				Close();
			}
		}

		/// <summary>
		/// Checking the box disables both fields and Cancel, so the only way on is OK, which then
		/// takes the opt-out path. Unchecking restores them and focuses the first empty-looking
		/// field.
		/// </summary>
		private void cbDontShowAgain_CheckedChanged(object sender, EventArgs e)
		{
			if (cbDontShowAgain.Visible)
			{
				if (cbDontShowAgain.Checked)
				{
					tUserName.Enabled = false;
					tPassword.Enabled = false;
					bCancel.Enabled = false;
					bOk.Focus();
				}
				else
				{
					tUserName.Enabled = true;
					tPassword.Enabled = true;
					bCancel.Enabled = true;
					if (tUserName.Text != "")
					{
						tPassword.Focus();						
					}
					else
					{
						tUserName.Focus();
					}
				}
			}
		}


		/// <summary>
		/// components owns timerFocus, so disposing the form also disposes the timer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
        /// Builds the controls with designer default texts. It must run before the constructor sets
        /// any control text.
        /// </summary>
        private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
			this.lUserName = new System.Windows.Forms.Label();
			this.tUserName = new System.Windows.Forms.TextBox();
			this.lPassword = new System.Windows.Forms.Label();
			this.tPassword = new System.Windows.Forms.TextBox();
			this.bOk = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.lTitle = new System.Windows.Forms.Label();
			this.lSeparator1 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.PSimplySignIDPLogo = new System.Windows.Forms.PictureBox();
			this.lUserNameHint = new System.Windows.Forms.Label();
			this.lUserPasswordHint = new System.Windows.Forms.Label();
			this.timerFocus = new System.Windows.Forms.Timer(this.components);
			this.lReqAppName = new System.Windows.Forms.Label();
			this.pbReqAppIcon = new System.Windows.Forms.PictureBox();
			this.lReqText = new System.Windows.Forms.Label();
			this.cbDontShowAgain = new System.Windows.Forms.CheckBox();
			this.lVersion = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.PSimplySignIDPLogo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbReqAppIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// lUserName
			// 
			this.lUserName.AutoSize = true;
			this.lUserName.Location = new System.Drawing.Point(12, 282);
			this.lUserName.Name = "lUserName";
			this.lUserName.Size = new System.Drawing.Size(105, 13);
			this.lUserName.TabIndex = 0;
			this.lUserName.Text = "Nazwa użytkownika:";
			// 
			// tUserName
			// 
			this.tUserName.Location = new System.Drawing.Point(187, 279);
			this.tUserName.MaxLength = 255;
			this.tUserName.Name = "tUserName";
			this.tUserName.Size = new System.Drawing.Size(258, 20);
			this.tUserName.TabIndex = 1;
			this.tUserName.WordWrap = false;
			this.tUserName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tUserName_KeyPress);
			// 
			// lPassword
			// 
			this.lPassword.AutoSize = true;
			this.lPassword.Location = new System.Drawing.Point(12, 328);
			this.lPassword.Name = "lPassword";
			this.lPassword.Size = new System.Drawing.Size(39, 13);
			this.lPassword.TabIndex = 2;
			this.lPassword.Text = "Hasło:";
			// 
			// tPassword
			// 
			this.tPassword.Location = new System.Drawing.Point(187, 332);
			this.tPassword.MaxLength = 255;
			this.tPassword.Name = "tPassword";
			this.tPassword.Size = new System.Drawing.Size(258, 20);
			this.tPassword.TabIndex = 3;
			this.tPassword.UseSystemPasswordChar = true;
			this.tPassword.WordWrap = false;
			this.tPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPassword_KeyPress);
			// 
			// bOk
			// 
			this.bOk.Location = new System.Drawing.Point(254, 389);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(75, 23);
			this.bOk.TabIndex = 10;
			this.bOk.Text = "Ok";
			this.bOk.UseVisualStyleBackColor = true;
			this.bOk.Click += new System.EventHandler(this.bOk_Click);
			this.bOk.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.bOk_KeyPress);
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(370, 389);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 11;
			this.bCancel.Text = "Anuluj";
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			this.bCancel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.bCancel_KeyPress);
			// 
			// lTitle
			// 
			this.lTitle.AutoSize = true;
			this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lTitle.Location = new System.Drawing.Point(12, 8);
			this.lTitle.Name = "lTitle";
			this.lTitle.Size = new System.Drawing.Size(126, 13);
			this.lTitle.TabIndex = 6;
			this.lTitle.Text = "logowanie do chmury";
			// 
			// lSeparator1
			// 
			this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lSeparator1.Location = new System.Drawing.Point(15, 255);
			this.lSeparator1.Name = "lSeparator1";
			this.lSeparator1.Size = new System.Drawing.Size(432, 2);
			this.lSeparator1.TabIndex = 14;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label1.Location = new System.Drawing.Point(15, 384);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(432, 2);
			this.label1.TabIndex = 15;
			// 
			// PSimplySignIDPLogo
			// 
			this.PSimplySignIDPLogo.Image = global::CloudService.Properties.Resources.Minevel_IP_podstawowy;
			this.PSimplySignIDPLogo.Location = new System.Drawing.Point(15, 86);
			this.PSimplySignIDPLogo.Name = "PSimplySignIDPLogo";
			this.PSimplySignIDPLogo.Size = new System.Drawing.Size(434, 165);
			this.PSimplySignIDPLogo.TabIndex = 16;
			this.PSimplySignIDPLogo.TabStop = false;
			// 
			// lUserNameHint
			// 
			this.lUserNameHint.AutoSize = true;
			this.lUserNameHint.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lUserNameHint.Location = new System.Drawing.Point(184, 302);
			this.lUserNameHint.Name = "lUserNameHint";
			this.lUserNameHint.Size = new System.Drawing.Size(141, 13);
			this.lUserNameHint.TabIndex = 18;
			this.lUserNameHint.Text = "Wprowadź swój adres e-mail";
			// 
			// lUserPasswordHint
			// 
			this.lUserPasswordHint.AutoSize = true;
			this.lUserPasswordHint.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lUserPasswordHint.Location = new System.Drawing.Point(184, 355);
			this.lUserPasswordHint.Name = "lUserPasswordHint";
			this.lUserPasswordHint.Size = new System.Drawing.Size(157, 13);
			this.lUserPasswordHint.TabIndex = 19;
			this.lUserPasswordHint.Text = "Wprowadź kod z Minevel Token";
			// 
			// timerFocus
			// 
			this.timerFocus.Tick += new System.EventHandler(this.timerFocus_Tick);
			// 
			// lReqAppName
			// 
			this.lReqAppName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lReqAppName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lReqAppName.Location = new System.Drawing.Point(55, 31);
			this.lReqAppName.Name = "lReqAppName";
			this.lReqAppName.Size = new System.Drawing.Size(392, 32);
			this.lReqAppName.TabIndex = 21;
			this.lReqAppName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pbReqAppIcon
			// 
			this.pbReqAppIcon.Location = new System.Drawing.Point(17, 31);
			this.pbReqAppIcon.Name = "pbReqAppIcon";
			this.pbReqAppIcon.Size = new System.Drawing.Size(32, 32);
			this.pbReqAppIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbReqAppIcon.TabIndex = 22;
			this.pbReqAppIcon.TabStop = false;
			// 
			// lReqText
			// 
			this.lReqText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lReqText.Location = new System.Drawing.Point(16, 66);
			this.lReqText.Name = "lReqText";
			this.lReqText.Size = new System.Drawing.Size(433, 17);
			this.lReqText.TabIndex = 23;
			// 
			// cbDontShowAgain
			// 
			this.cbDontShowAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbDontShowAgain.AutoSize = true;
			this.cbDontShowAgain.Location = new System.Drawing.Point(15, 393);
			this.cbDontShowAgain.Name = "cbDontShowAgain";
			this.cbDontShowAgain.Size = new System.Drawing.Size(199, 17);
			this.cbDontShowAgain.TabIndex = 6;
			this.cbDontShowAgain.Text = "Nie pokazuj tego okna w przyszłości";
			this.cbDontShowAgain.UseVisualStyleBackColor = true;
			this.cbDontShowAgain.CheckedChanged += new System.EventHandler(this.cbDontShowAgain_CheckedChanged);
			// 
			// lVersion
			// 
			this.lVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lVersion.Location = new System.Drawing.Point(356, 2);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(100, 13);
			this.lVersion.TabIndex = 24;
			this.lVersion.Text = "lVersion";
			this.lVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// LoginForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(463, 422);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.cbDontShowAgain);
			this.Controls.Add(this.lReqText);
			this.Controls.Add(this.pbReqAppIcon);
			this.Controls.Add(this.lReqAppName);
			this.Controls.Add(this.lUserPasswordHint);
			this.Controls.Add(this.lUserNameHint);
			this.Controls.Add(this.PSimplySignIDPLogo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lSeparator1);
			this.Controls.Add(this.lTitle);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOk);
			this.Controls.Add(this.tPassword);
			this.Controls.Add(this.lPassword);
			this.Controls.Add(this.tUserName);
			this.Controls.Add(this.lUserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CloudCard Connector";
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.LoginForm_Shown);
			((System.ComponentModel.ISupportInitialize)(this.PSimplySignIDPLogo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbReqAppIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
