/*
 * Shows the details of one certificate held on a softcard and, after optional PIN entry, asks the
 * server to delete it. The constructor finds the card by number, stores the PEM certificate and
 * its status, then calls refreshUi, which fills the localized labels and certificate fields and
 * enables or disables PIN entry from the card's token flags and remaining attempts. bOk_Click
 * checks the PIN, calls ServerProtocol.deleteCertificate and shows the outcome. It closes with OK
 * on success or No on ticket time-out; otherwise it calls refreshUi again so the attempts counter
 * is current. pinStatusChanged carries a failed PIN attempt through to the Cancel button's result.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CloudService
{
    public partial class DeleteCertForm : Form
    {
        /// <summary>
        /// Card record looked up from CloudData; refreshUi and bOk_Click read its PIN limits, flags
        /// and attempt counter.
        /// </summary>
        private SoftcardData card;
        /// <summary>
        /// Certificate in PEM form; it is parsed for display and also sent unchanged to the server
        /// as the delete target.
        /// </summary>
        private string certToDelete;
        /// <summary>
        /// Status value supplied by the caller, used only to build the validity text.
        /// </summary>
        private int certToDeleteStatus;
        /// <summary>
        /// Set once the server has answered with an invalid or locked PIN, so Cancel reports OK
        /// instead of the Abort default.
        /// </summary>
        private bool pinStatusChanged;

        // ------------------------------------------------------------

        public DeleteCertForm(string cardNo, string cert, int certStatus)
        {
            InitializeComponent();

            card = CloudData.getSoftcardByNr(cardNo);

            certToDelete = cert;
            certToDeleteStatus = certStatus;

            pinStatusChanged = false;

            // refreshUi reads certToDelete, certToDeleteStatus and card, so all three must be
            // assigned before this call.
            refreshUi();

            // cancel request

            DialogResult = DialogResult.Abort;
        }

        // ------------------------------------------------------------

        private void refreshUi()
        {
            // Also re-run after a failed delete, so every label and enable state is rebuilt from
            // the current card fields.
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);

            LTitle.Text = MainForm.texts.GetString("RemovingCertificate", MainForm.ci);

            // The resource text holds line breaks as a literal backslash followed by n; they are
            // turned into real newlines here.
            lWarning.Text = MainForm.texts.GetString("DeleteCertWarningText", MainForm.ci).Replace("\\n", "\n");

            // cert data

            lCertData.Text = MainForm.texts.GetString("CertData", MainForm.ci);
            lOwner.Text = MainForm.texts.GetString("CertOwner", MainForm.ci);
            lCertType.Text = MainForm.texts.GetString("CertType", MainForm.ci);
            lCertSerialNo.Text = MainForm.texts.GetString("CertSerialNo", MainForm.ci);
            lIssuer.Text = MainForm.texts.GetString("CertIssuer", MainForm.ci);
            lValidity.Text = MainForm.texts.GetString("CertValidity", MainForm.ci);
            lPublicKey.Text = MainForm.texts.GetString("CertPublicKey", MainForm.ci);
            lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);
            lPin.Text = MainForm.texts.GetString("Pin", MainForm.ci);
            bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
            bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);

            // Parsed from PEM so the CloudData helpers below can read subject, issuer, serial
            // number and key.
            X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certToDelete);

            ltOwner.Text = CloudData.getCertSubject(cert);
            int certType = CloudData.getCertType(cert);
            // A type that matches no case leaves ltCertType unchanged: on the first call that is
            // the designer's placeholder text, later the previous value.
            switch (certType)
            {
                case CloudData.CERT_TYPE_UNKNOWN:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeUnknown", MainForm.ci);
                    break;
                case CloudData.CERT_TYPE_Q:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeQ", MainForm.ci);
                    break;
                case CloudData.CERT_TYPE_NQ:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeNQ", MainForm.ci);
                    break;
                case CloudData.CERT_TYPE_QSEAL:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeQSeal", MainForm.ci);
                    break;
                case CloudData.CERT_TYPE_QNATURAL:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeQNatural", MainForm.ci);
                    break;
                case CloudData.CERT_TYPE_NQCODE:
                    ltCertType.Text = MainForm.texts.GetString("CertTypeNQCode", MainForm.ci);
                    break;
            }
            ltCertSerialNo.Text = CloudData.getCertSerialNo(cert, true);
            ltIssuer.Text = CloudData.getCertIssuer(cert);
            // Validity text is built from both the caller's status and the certificate itself.
            ltValidity.Text = CloudData.getCertValidity(certToDeleteStatus, cert);
            ltPublicKey.Text = CloudData.getCertPublicKeyInfo(cert);

            // With userName set, the field reads as the friendly card number followed by "
            // [name]"; with userName null, only the number is shown.
            string nrAux = card.getCardNoUserFriendly();
            if (card.userName != null)
            {
                nrAux += " [" + card.userName + "]";
            }

            ltCardNo.Text = nrAux;

            // pin

            if ((card.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
            {
                lPin.Visible = true;
                tPin.Visible = true;

                lPinLocked.Visible = true;
                // A count of zero means the PIN is locked: PIN entry and OK are disabled and focus
                // goes to Cancel, leaving only a way out.
                if (card.pin_count == 0)
                {
                    lPinLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci);
                    lPinLocked.ForeColor = System.Drawing.Color.Red;
                    tPin.Enabled = false;
                    bOk.Enabled = false;
                    bCancel.Focus();
                }
                else
                {
                    lPinLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + card.pin_count.ToString();
                    // With one attempt left, the counter is drawn in red as a warning.
                    if (card.pin_count == 1)
                    {
                        lPinLocked.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        lPinLocked.ForeColor = System.Drawing.SystemColors.WindowText;
                    }
                    tPin.Enabled = true;
                    bOk.Enabled = true;
                    tPin.Focus();
                }
            }
            else
            {
                lPin.Visible = false;
                tPin.Visible = false;

                lPinLocked.Visible = false;

                // No PIN is required, so OK is always enabled on this path.
                bOk.Enabled = true;

                bCancel.Focus();
            }
        }

        // ------------------------------------------------------------

        private void bCancel_Click(object sender, EventArgs e)
        {
            // A failed PIN attempt has changed the card's PIN state even though nothing was
            // deleted, so the dialog reports OK.
            if (pinStatusChanged)
            {
                DialogResult = DialogResult.OK;
            }

            Close();
        }

        // ------------------------------------------------------------

        private void bOk_Click(object sender, EventArgs e)
        {
            // Stays null when no PIN is required, and is passed to the server as null.
            string pin = null;

            // tPin is visible exactly when refreshUi found TOKEN_LOGIN_NEED, so this mirrors that
            // flag.
            if (tPin.Visible == true)
            {
                if (tPin.Text.Length == 0)
                {
                    MessageBox.Show(MainForm.texts.GetString("PinNotEntered", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                }
                // The minimum is checked on the raw character count, while the maximum below is
                // checked on the encoded result.
                if (tPin.Text.Length < card.min_pin_bytes)
                {
                    MessageBox.Show(MainForm.texts.GetString("PinTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                }
                foreach (char c in tPin.Text)
                {
                    // Any control character below a space, e.g. a tab (code 9), is refused.
                    if (c < ' ')
                    {
                        MessageBox.Show(MainForm.texts.GetString("PinInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        tPin.Focus();
                        return;
                    }
                }

                pin = MainForm.encodePin(tPin.Text);
                // The encoded form is what gets sent, so its length is compared against
                // max_pin_bytes.
                if (pin.Length > card.max_pin_bytes)
                {
                    MessageBox.Show(MainForm.texts.GetString("PinTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                }
            }

            // perform request

            string message = "";

            Cursor.Current = Cursors.WaitCursor;

            // message receives the server's own text, which is only shown in the default error
            // branch.
            uint err = ServerProtocol.deleteCertificate(true, card.nr, pin, certToDelete, ref message);

            Cursor.Current = Cursors.Arrow;

            bool done = false;

            MessageBoxIcon msgIcon = MessageBoxIcon.Information;
            string msgText = "";

            switch (err)
            {
                // The PIN field is cleared only when card.pin_count is already zero; otherwise the
                // typed PIN is kept so the user can correct it.
                case ServerProtocol.SERVER_INVALID_PIN:
                    msgText = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci);
                    pinStatusChanged = true;
                    if (card.pin_count == 0)
                    {
                        msgText += "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                        tPin.Text = "";
                    }
                    tPin.Focus();
                    msgIcon = MessageBoxIcon.Error;
                    break;

                // The PIN field is cleared because no further attempts can be made.
                case ServerProtocol.SERVER_PIN_LOCKED:
                    msgText = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                    pinStatusChanged = true;
                    tPin.Text = "";
                    msgIcon = MessageBoxIcon.Error;
                    break;

                case ServerProtocol.SERVER_OK:
                    msgText = MainForm.texts.GetString("CertDeleted", MainForm.ci);
                    done = true;
                    break;

                default:
                    // SERVER_TICKET_TIME_OUT also lands here, so its error message is shown before
                    // the dialog closes with No.
                    msgText = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + message;
                    msgIcon = MessageBoxIcon.Error;
                    break;
            }

            MessageBox.Show(msgText, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, msgIcon);

            // operation cancelled

            if (err == ServerProtocol.SERVER_TICKET_TIME_OUT)
            {
                DialogResult = DialogResult.No;
                Close();
                return;
            }

            // operation completed

            if (done)
            {
                // Any other outcome, such as a wrong PIN or a server error, keeps the dialog open
                // and calls refreshUi to show the new attempt count and lock state.
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            // update ui

            refreshUi();
        }

        // ------------------------------------------------------------

        private void tPin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The Enter key (character 13) in the PIN box submits the form just like clicking OK.
            if (e.KeyChar == (char)13)
            {
                bOk_Click(sender, e);
            }
        }
    }
}
