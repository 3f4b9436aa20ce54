/*
 * Collects a card number, a personalization code and an optional label, checks them locally, and
 * asks the server at MainForm.addrScs to personalize the card. It then polls the server until the
 * new card appears in CloudData.cloud_cards. bOk_Click drives the whole sequence, and the Enter
 * key moves focus from field to field, with the last field running the same handler. All
 * user-facing text comes from MainForm.texts in culture MainForm.ci. The caller learns the outcome
 * from DialogResult: OK after a successful request, No for server code 14.
 */
using System;
using System.Windows.Forms;

namespace cloudService
{
    public class PersonalizeCardForm : Form
    {
        /// <summary>
        /// Disposed in Dispose when set; InitializeComponent never assigns it, so here it stays
        /// null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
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

        public PersonalizeCardForm()
        {
            // Must run before refreshUi, which writes into the controls created here.
            InitializeComponent();
            refreshUi();

            tCardNo.Focus();
        }

        /// <summary>
        /// Replaces every designer caption with the localized string for MainForm.ci; lSeparator1
        /// and label1 are plain separators and get no text.
        /// </summary>
        private void refreshUi()
        {
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

            lTitle.Text = MainForm.texts.GetString("PersonalizingCard", MainForm.ci);
            lInstruction.Text = MainForm.texts.GetString("NewCardEnterData", MainForm.ci);
            lCardNo.Text = MainForm.texts.GetString("NewCardNo", MainForm.ci);
            lPersonalizationCode.Text = MainForm.texts.GetString("NewCardCode", MainForm.ci);
            lCardLabel.Text = MainForm.texts.GetString("NewCardLabel", MainForm.ci);

            lFieldRequired.Text = MainForm.texts.GetString("GenPKCS10FieldRequired", MainForm.ci);
            
            bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
            bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            
            Close();
        }

        /// <summary>
        /// Validates in a fixed order: card number, then code, then label. The first failure shows
        /// a message, focuses the offending box and returns, so nothing reaches the server until
        /// all three checks pass.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e)
        {
            if (tCardNo.Text.Length == 0)
            {
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardNoNotPresent", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tCardNo.Focus();
                return;
            }

            // A null result means the text could not be reduced to digits and is reported as
            // invalid; otherwise only the digit string is used from here on.
            String cardNo = CloudData.getDigitsFromString(tCardNo.Text);
            
            if (cardNo == null)
            {
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardNoInvalid", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tCardNo.Focus();
                return;
            }


            if (cardNo.Length != SoftcardData.CARD_NO_LEN)
            {
                // The message is built from two localized halves with the actual and required
                // lengths spliced in. For example, 12 digits against a required 16 reads P1 + "12"
                // + P2 + "16", with literal "\n" sequences turned into line breaks.
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardNoInvalidLenP1", MainForm.ci).Replace("\\n", "\n") + cardNo.Length +
                        MainForm.texts.GetString("NewCardNoInvalidLenP2", MainForm.ci).Replace("\\n", "\n") + SoftcardData.CARD_NO_LEN,
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tCardNo.Focus();
                return;
            }
            // Compares the digit-only number with each known card so an already listed card is
            // reported before any server call.
            if (CloudData.cloud_cards != null )
            {
                foreach (SoftcardData card in CloudData.cloud_cards)
                {
                    if (card.nr == cardNo)
                    {
                        MessageBox.Show(
                            MainForm.texts.GetString("NewCardAlreadyPersonalized", MainForm.ci),
                            MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        tCardNo.Focus();
                        return;
                    }

                }
            }



            if (tPersonalizationCode.Text.Length == 0)
            {
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardCodeNotPresent", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tPersonalizationCode.Focus();
                return;
            }

            String personalizationCode = CloudData.getDigitsFromString(tPersonalizationCode.Text);

            if (personalizationCode == null)
            {
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardCodeInvalid", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tPersonalizationCode.Focus();
                return;
            }


            if (personalizationCode.Length != SoftcardData.CARD_PERSONALIZATION_CODE_LEN)
            {
                MessageBox.Show(
                    MainForm.texts.GetString("NewCardCodeInvalidLenP1", MainForm.ci).Replace("\\n", "\n") + personalizationCode.Length +
                        MainForm.texts.GetString("NewCardNoInvalidLenP2", MainForm.ci).Replace("\\n", "\n") + SoftcardData.CARD_PERSONALIZATION_CODE_LEN,
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                tPersonalizationCode.Focus();
                return;
            }


            // Stays null when the label box is empty, so the server receives null rather than an
            // empty string.
            String cardLabel = null;
            if (tCardLabel.Text.Length > 0)
            {
                foreach (char c in tCardLabel.Text)
                {
                    // Newlines, carriage returns and double quotes are rejected; any other
                    // character is accepted as typed, up to the box's 255-character limit.
                    if (c == '\n' || c == '\r' || c == '\"')
                    {
                        MessageBox.Show(
                        MainForm.texts.GetString("NewCardLabelInvalidChar", MainForm.ci),
                        MainForm.texts.GetString("AppName", MainForm.ci),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        tCardLabel.Focus();
                        return;
                    }
                }
                cardLabel = tCardLabel.Text;
            }


            String returnedString = "";
            Cursor.Current = Cursors.WaitCursor;
            // Blocking call; the wait cursor is shown only for its duration. Any error text from
            // the server arrives in returnedString.
            uint returnValue=serverProtocol.personalizeCard2(MainForm.addrScs, cardNo,personalizationCode,cardLabel,ref returnedString);
            Cursor.Current = Cursors.Arrow;
            if (returnValue != 0)
            {
                String errMsg = "";
                // Code 13 gets its own message; any other nonzero code shows the generic server
                // error followed by returnedString.
                if (returnValue == (uint)13)
                {
                    errMsg = MainForm.texts.GetString("NewCardInvalidCode", MainForm.ci);
                }
                else
                {
                    errMsg = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + returnedString;
                }
                MessageBox.Show(errMsg,
                    MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Only for code 14 does the form close, with DialogResult.No; every other failure
                // leaves it open for another attempt.
                if (returnValue == 14)
                {
                    DialogResult = DialogResult.No;
                    Close();
                }
                return;
            }

            // usiluj się przez 20s wykryć kartę
            bool bCardDetected = false;
            Cursor.Current = Cursors.WaitCursor;
            // Up to 10 rounds of a 2-second sleep followed by a listing. The sleeps run on the UI
            // thread, so the form does not repaint meanwhile.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(2000);
                   returnValue = serverProtocol.listCards(MainForm.addrScs, ref returnedString);
                // A failed listing ends polling early, but the personalization itself already
                // succeeded, so the code below still closes with OK.
                if (returnValue != 0) break;  // nieudane wykrycie, nie ma sensu dalej próbować

                // Read after each successful listCards call, looking for the number that was just
                // personalized.
                if (CloudData.cloud_cards != null)
                {
                        for (int cardIndex = 0; cardIndex < CloudData.cloud_cards.Length; cardIndex++)
                    {
                        if (CloudData.cloud_cards[cardIndex].nr == cardNo)
                        {
                            // Cards with tokenFlags equal to 4 skip the key and certificate
                            // queries; only their validTo date is compared with the current time.
                            if (CloudData.cloud_cards[cardIndex].tokenFlags == 4)
                            {
                                try
                                {
                                    // If validTo cannot be parsed, the empty catch leaves valid as
                                    // it was.
                                    if (DateTime.Parse(CloudData.cloud_cards[cardIndex].validTo)<DateTime.Now)
                                        CloudData.cloud_cards[cardIndex].valid = false;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Certificates are fetched only when the key listing returns 0;
                                // any nonzero code other than 10 leaves valid untouched.
                                returnValue = serverProtocol.listPubKeys(MainForm.addrScs, CloudData.cloud_cards[cardIndex].nr, ref returnedString);
                                if (returnValue != 0)
                                {
                                    if (returnValue == (uint)10)
                                    {  // użytkownik ma swoją klucze key_blocked
                                        CloudData.cloud_cards[cardIndex].valid = false;
                                    }
                                }
                                else
                                {
                                    returnValue = serverProtocol.listCertificates(MainForm.addrScs, CloudData.cloud_cards[cardIndex], ref returnedString);
                                }

                                // rejestruj certyfikaty nowej karty w CSP
                                if (CloudData.cloud_cards[cardIndex].certificates != null)
                                    foreach (String certB64 in CloudData.cloud_cards[cardIndex].certificates)
                                        CloudData.cspRegisterCertificate(certB64);
                            }


                            // Set for a found card on either branch.
                            CloudData.cloud_cards[cardIndex].newCard = true;

                            bCardDetected = true;
                            break;
                        }
                    }
                }
                if( bCardDetected ) break;
            }
            Cursor.Current = Cursors.Arrow;

            // Both messages are informational, because personalization succeeded either way; only
            // the wording depends on whether the card was seen within the polling window.
            if (bCardDetected)
                MessageBox.Show(
                        MainForm.texts.GetString("NewCardPersonalizationOk_CardAvaible", MainForm.ci),
                        MainForm.texts.GetString("AppName", MainForm.ci),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(
                        MainForm.texts.GetString("NewCardPersonalizationOk", MainForm.ci),
                        MainForm.texts.GetString("AppName", MainForm.ci),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
             

            // Reached after any successful server request, including when polling stopped early or
            // never found the card.
            DialogResult = DialogResult.OK;
            Close();
        }


        // naciśnięcie enter w polu nr karty -> focus na pole z kodem personalizacyjnym
        private void tCardNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
                tPersonalizationCode.Focus();
        }
        // naciśnięcie enter w polu kodu personalizacyjnego -> focus na pole z nazwą karty
        private void tPersonalizationCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
                tCardLabel.Focus();
        }
        // naciśnięcie enter w trzecim polu -> przetwarzanie tak jak w bOk_Click
        private void tCardLabel_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Passes the KeyPressEventArgs on as plain EventArgs, so pressing Enter here runs the
            // full validation, personalization and polling.
            if (e.KeyChar == '\r')
                bOk_Click(sender, e);
        }

        /// <summary>
        /// Standard designer disposal: owned components are released only on an explicit dispose,
        /// then the base Form cleans up its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires the KeyPress and Click handlers. The Polish
        /// captions set here are overwritten by refreshUi right after the constructor calls this
        /// method. Tab order runs card number (86), code (87), label (88), then Ok and Cancel.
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
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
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
    }
}
