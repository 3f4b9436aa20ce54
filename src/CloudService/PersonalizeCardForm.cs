/*
 * A Windows Forms dialog that collects a card number, a personalization code and an optional
 * label, checks them locally and then asks the server to personalize the card. bOk_Click runs the
 * checks in a fixed order; the first one that fails shows a localized error, puts focus back on
 * the offending field and returns, leaving the dialog open. After the server accepts the request,
 * the dialog waits, reloads the card list, flags the matching card as new and closes with
 * DialogResult.OK. Pressing Enter moves focus from card number to code to label, and Enter in the
 * label field submits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Threading;

using Microsoft.Win32;
using System.Security.Cryptography;

namespace CloudService
{
	public class PersonalizeCardForm : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
		
		public PersonalizeCardForm()
		{
			InitializeComponent();

            // Must run after InitializeComponent, because the labels and buttons it fills exist
            // only once that call has created them; the designer texts are just defaults that are
            // overwritten here.
            refreshUi();

			tCardNo.Focus();
		}

        private void refreshUi()
        {
			this.Text = MainForm.texts.GetString ("AppName", MainForm.ci);

            //HED
            lTitle.Text = MainForm.texts.GetString("PersonalizingCard", MainForm.ci);
            lInstruction.Text = MainForm.texts.GetString("NewCardEnterData", MainForm.ci);

            //PASSP
            lCardNo.Text = MainForm.texts.GetString("NewCardNo", MainForm.ci);
            lPersonalizationCode.Text = MainForm.texts.GetString("NewCardCode", MainForm.ci);
            lCardLabel.Text = MainForm.texts.GetString("NewCardLabel", MainForm.ci);

            //FTR
            lFieldRequired.Text = MainForm.texts.GetString("GenPKCS10FieldRequired", MainForm.ci);
            bOk.Text = MainForm.texts.GetString ("OkButton", MainForm.ci);
            bCancel.Text = MainForm.texts.GetString ("CancelButton", MainForm.ci);
        }
        
        void bCancel_Click(object sender, System.EventArgs e)
		{
			Close ();
		}

		void bOk_Click(object sender, System.EventArgs e)
		{
			if (tCardNo.Text.Length == 0)
			{
                MessageBox.Show(MainForm.texts.GetString("NewCardNoNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tCardNo.Focus ();

				return;
			}

			// A null result counts as invalid input, and the length check below uses the returned
			// string rather than the raw text box contents.
			string cardNo = CloudData.getDigitsFromString(tCardNo.Text);

			if (cardNo == null)
			{
                MessageBox.Show(MainForm.texts.GetString("NewCardNoInvalid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tCardNo.Focus ();

				return;
			}

			if (cardNo.Length != SoftcardData.CARD_NO_LEN)
			{
                // The message is assembled as part one, then the length actually entered, then
                // part two, then the required length; literal backslash-n sequences in the
                // resource text become real line breaks.
                MessageBox.Show(MainForm.texts.GetString("NewCardNoInvalidLenP1", MainForm.ci).Replace("\\n", "\n") + cardNo.Length.ToString() + MainForm.texts.GetString("NewCardNoInvalidLenP2", MainForm.ci).Replace("\\n", "\n") + SoftcardData.CARD_NO_LEN.ToString(), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tCardNo.Focus ();

				return;
			}


			//Jeśli karta jest lokalnie dostępna (czy istaniała w momencie pobierania danych) - sprawdź, czy aby nie została już uprzednio spersonalizowana
			if (CloudData.cloud_cards != null)
			{
				// Runs only when a card list is already loaded; an exact match of nr against the
				// extracted digits means the card was personalized before, so nothing is sent to
				// the server.
				foreach (SoftcardData cData in CloudData.cloud_cards)
				{
					if (cData.nr == cardNo)
					{
                        MessageBox.Show(MainForm.texts.GetString("NewCardAlreadyPersonalized", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
						tCardNo.Focus ();

						return;
					}
				}
			}

			if (tPersonalizationCode.Text.Length == 0)
			{
                MessageBox.Show(MainForm.texts.GetString("NewCardCodeNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tPersonalizationCode.Focus ();

				return;
			}

			string personalizationCode = CloudData.getDigitsFromString(tPersonalizationCode.Text);

			if (personalizationCode == null)
			{
                MessageBox.Show(MainForm.texts.GetString("NewCardCodeInvalid", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tPersonalizationCode.Focus ();

				return;
			}

			if (personalizationCode.Length != SoftcardData.CARD_PERSONALIZATION_CODE_LEN)
			{
                // Same structure as the card number length message: entered count first, required
                // count second.
                MessageBox.Show(MainForm.texts.GetString("NewCardCodeInvalidLenP1", MainForm.ci).Replace("\\n", "\n") + personalizationCode.Length.ToString() + MainForm.texts.GetString("NewCardNoInvalidLenP2", MainForm.ci).Replace("\\n", "\n") + SoftcardData.CARD_PERSONALIZATION_CODE_LEN.ToString(), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tPersonalizationCode.Focus ();

				return;
			}

			//Nazwa karty
			string cardLabel = null;

			if (tCardLabel.Text.Length != 0)
			{
				foreach (char c in tCardLabel.Text)
				{
					// Line breaks and double quotes are rejected in the label; an empty label
					// field is sent as null rather than an empty string.
					if (c == '\n' || c == '\r' || c == '"')
					{
                        MessageBox.Show(MainForm.texts.GetString("NewCardLabelInvalidChar", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
						tCardLabel.Focus ();

						return;
					}
				}

				cardLabel = tCardLabel.Text;
			}


			// Passed by ref so the server call can return its own text, which is appended to the
			// generic error message below.
			string serverMessage = "";
			
			Cursor.Current = Cursors.WaitCursor;
			
			// This call blocks the UI thread, so the wait cursor is the only feedback the user
			// gets while it runs.
			uint retVal = ServerProtocol.personalizeCard2 (true, cardNo, personalizationCode, cardLabel, ref serverMessage);

			Cursor.Current = Cursors.Arrow;

			if (retVal != ServerProtocol.SERVER_OK)
			{
				string msg = "";

				// Both "no objects" and "code not found" are reported as a wrong personalization
				// code; every other failure shows the server's message.
				if (retVal == ServerProtocol.SERVER_NO_OBJECTS || retVal == ServerProtocol.SERVER_CODE_NOT_FOUND)
					msg = MainForm.texts.GetString("NewCardInvalidCode", MainForm.ci);
				else
					msg = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + serverMessage;
			
				MessageBox.Show(msg, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);

				// Only a ticket timeout closes the dialog, with DialogResult.No so the caller can
				// tell it apart; any other error leaves the form open for another attempt.
				if (retVal == ServerProtocol.SERVER_TICKET_TIME_OUT)
				{
					this.DialogResult = System.Windows.Forms.DialogResult.No;
					Close ();
				}
					
				return;
			}
			
			//Personalizacja powinna się zakończyć - mimo wszystko odczekam jeszcze chwilę
			bool newCard = false;

			Cursor.Current = Cursors.WaitCursor;
			// Waits three seconds on the UI thread before reloading, giving the server time to
			// finish before the card list is read.
			System.Threading.Thread.Sleep (3000);

			// If the reload fails, newCard stays false and the plain success message is shown,
			// since the personalization itself has already succeeded.
			if (ServerProtocol.readAllCards (ref serverMessage) == ServerProtocol.SERVER_OK)
			{
				for (int i = 0; i < CloudData.cloud_cards.Length; ++i)
				{
					if (CloudData.cloud_cards [i].nr == cardNo)
					{
						CloudData.cloud_cards [i].newCard = true;

						newCard = true;
					}
				}
			}
			Cursor.Current = Cursors.Arrow;

			// The message differs only in whether the new card was found in the reloaded list.
			if (newCard)
				MessageBox.Show (MainForm.texts.GetString("NewCardPersonalizationOk_CardAvaible", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show (MainForm.texts.GetString("NewCardPersonalizationOk", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);

			//OK
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			Close ();
		}

		/// <summary>
		/// The three KeyPress handlers treat Enter as "next field", so the form can be filled in
		/// without the mouse.
		/// </summary>
		private void tCardNo_KeyPress (object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r') 
			{
				tPersonalizationCode.Focus ();
			}
		}

		private void tPersonalizationCode_KeyPress (object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r') 
			{
				tCardLabel.Focus ();
			}
		}

		private void tCardLabel_KeyPress (object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r') 
			{
				// Reuses the OK handler directly; it ignores its sender and event arguments, so
				// passing the text box and KeyPressEventArgs is harmless.
				bOk_Click (sender, e);
			}
		}

		/// <summary>
		/// Releases designer-owned components before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// Designer-generated layout; every visible caption set here is later replaced by
		/// refreshUi.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PersonalizeCardForm));
			this.lFieldRequired = new System.Windows.Forms.Label();
			this.tPersonalizationCode = new System.Windows.Forms.TextBox();
			this.lPersonalizationCode = new System.Windows.Forms.Label();
			this.lInstruction = new System.Windows.Forms.Label();
			this.lSeparator1 = new System.Windows.Forms.Label();
			this.lTitle = new System.Windows.Forms.Label();
			this.bCancel = new System.Windows.Forms.Button();
			this.bOk = new System.Windows.Forms.Button();
			this.tCardLabel = new System.Windows.Forms.TextBox();
			this.lCardLabel = new System.Windows.Forms.Label();
			this.lCardNo = new System.Windows.Forms.Label();
			this.sfdSaveReq = new System.Windows.Forms.SaveFileDialog();
			this.label1 = new System.Windows.Forms.Label();
			this.tCardNo = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lFieldRequired
			// 
			this.lFieldRequired.AutoSize = true;
			this.lFieldRequired.Location = new System.Drawing.Point(157, 146);
			this.lFieldRequired.Name = "lFieldRequired";
			this.lFieldRequired.Size = new System.Drawing.Size(107, 13);
			this.lFieldRequired.TabIndex = 103;
			this.lFieldRequired.Text = "* pole jest wymagane";
			// 
			// tPersonalizationCode
			// 
			this.tPersonalizationCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tPersonalizationCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tPersonalizationCode.Location = new System.Drawing.Point(160, 97);
			this.tPersonalizationCode.Name = "tPersonalizationCode";
			this.tPersonalizationCode.Size = new System.Drawing.Size(281, 20);
			this.tPersonalizationCode.TabIndex = 87;
			this.tPersonalizationCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPersonalizationCode_KeyPress);
			// 
			// lPersonalizationCode
			// 
			this.lPersonalizationCode.AutoSize = true;
			this.lPersonalizationCode.Location = new System.Drawing.Point(27, 100);
			this.lPersonalizationCode.Name = "lPersonalizationCode";
			this.lPersonalizationCode.Size = new System.Drawing.Size(115, 13);
			this.lPersonalizationCode.TabIndex = 101;
			this.lPersonalizationCode.Text = "kod personalizacyjny *:";
			// 
			// lInstruction
			// 
			this.lInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lInstruction.Location = new System.Drawing.Point(13, 45);
			this.lInstruction.Name = "lInstruction";
			this.lInstruction.Size = new System.Drawing.Size(428, 13);
			this.lInstruction.TabIndex = 99;
			this.lInstruction.Text = "podaj dane nowej karty";
			// 
			// lSeparator1
			// 
			this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lSeparator1.Location = new System.Drawing.Point(12, 33);
			this.lSeparator1.Name = "lSeparator1";
			this.lSeparator1.Size = new System.Drawing.Size(426, 2);
			this.lSeparator1.TabIndex = 95;
			// 
			// lTitle
			// 
			this.lTitle.AutoSize = true;
			this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lTitle.Location = new System.Drawing.Point(11, 11);
			this.lTitle.Name = "lTitle";
			this.lTitle.Size = new System.Drawing.Size(173, 13);
			this.lTitle.TabIndex = 94;
			this.lTitle.Text = "personalizowanie nowej karty";
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.Location = new System.Drawing.Point(366, 179);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 93;
			this.bCancel.Text = "Anuluj";
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// bOk
			// 
			this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOk.Location = new System.Drawing.Point(250, 179);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(75, 23);
			this.bOk.TabIndex = 92;
			this.bOk.Text = "Ok";
			this.bOk.UseVisualStyleBackColor = true;
			this.bOk.Click += new System.EventHandler(this.bOk_Click);
			// 
			// tCardLabel
			// 
			this.tCardLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tCardLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tCardLabel.Location = new System.Drawing.Point(160, 123);
			this.tCardLabel.MaxLength = 255;
			this.tCardLabel.Name = "tCardLabel";
			this.tCardLabel.Size = new System.Drawing.Size(281, 20);
			this.tCardLabel.TabIndex = 88;
			this.tCardLabel.WordWrap = false;
			this.tCardLabel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tCardLabel_KeyPress);
			// 
			// lCardLabel
			// 
			this.lCardLabel.AutoSize = true;
			this.lCardLabel.Location = new System.Drawing.Point(27, 126);
			this.lCardLabel.Name = "lCardLabel";
			this.lCardLabel.Size = new System.Drawing.Size(67, 13);
			this.lCardLabel.TabIndex = 91;
			this.lCardLabel.Text = "nazwa karty:";
			// 
			// lCardNo
			// 
			this.lCardNo.AutoSize = true;
			this.lCardNo.Location = new System.Drawing.Point(27, 74);
			this.lCardNo.Name = "lCardNo";
			this.lCardNo.Size = new System.Drawing.Size(72, 13);
			this.lCardNo.TabIndex = 90;
			this.lCardNo.Text = "numer karty *:";
			// 
			// sfdSaveReq
			// 
			this.sfdSaveReq.DefaultExt = "pem";
			this.sfdSaveReq.Filter = "*.pem|*.pem|*.der|*.der";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label1.Location = new System.Drawing.Point(14, 174);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(426, 2);
			this.label1.TabIndex = 96;
			// 
			// tCardNo
			// 
			this.tCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tCardNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tCardNo.Location = new System.Drawing.Point(160, 71);
			this.tCardNo.MaxLength = 255;
			this.tCardNo.Name = "tCardNo";
			this.tCardNo.Size = new System.Drawing.Size(281, 20);
			this.tCardNo.TabIndex = 86;
			this.tCardNo.WordWrap = false;
			this.tCardNo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tCardNo_KeyPress);
			// 
			// PersonalizeCardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(452, 213);
			this.Controls.Add(this.lFieldRequired);
			this.Controls.Add(this.tPersonalizationCode);
			this.Controls.Add(this.lPersonalizationCode);
			this.Controls.Add(this.lInstruction);
			this.Controls.Add(this.lSeparator1);
			this.Controls.Add(this.lTitle);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOk);
			this.Controls.Add(this.tCardLabel);
			this.Controls.Add(this.lCardLabel);
			this.Controls.Add(this.tCardNo);
			this.Controls.Add(this.lCardNo);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PersonalizeCardForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PersonalizeCardForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

        private System.Windows.Forms.Label lFieldRequired;
        private System.Windows.Forms.TextBox tPersonalizationCode;
        private System.Windows.Forms.Label lPersonalizationCode;
        private System.Windows.Forms.Label lInstruction;
		private System.Windows.Forms.Label lSeparator1;
		private System.Windows.Forms.Label lTitle;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.TextBox tCardLabel;
		private System.Windows.Forms.Label lCardLabel;
		private System.Windows.Forms.Label lCardNo;
        private System.Windows.Forms.SaveFileDialog sfdSaveReq;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tCardNo;
	}
}
