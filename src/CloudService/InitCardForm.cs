/*
 * Lets the user set a new PUK and PIN on one card chosen from a list of soft cards. The
 * constructor fills the combo box from the given array and shows the selected card's length
 * limits. The OK handler checks both codes against that card's limits, encodes them and sends them
 * with ServerProtocol.initCard. On success it reloads the card's public keys and certificates and
 * closes with OK. A ticket timeout closes with No, and any other way of leaving reports Cancel.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace CloudService
{
    public partial class InitCardForm : Form
    {
        /// <summary>
        /// Kept in the same order as the combo box items, so cbCardList.SelectedIndex is used
        /// directly as an index into this array.
        /// </summary>
        private SoftcardData[] localCards;

        #region GUI

        public InitCardForm(SoftcardData[] cards)
        {
          // This call is required by the Windows Form Designer.
          InitializeComponent();

          // Set texts
          Text = MainForm.texts.GetString("AppName", MainForm.ci);
          LTitle.Text = MainForm.texts.GetString("CardInitializationTitle", MainForm.ci);
          lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);
          lPuk.Text = MainForm.texts.GetString("NewPuk", MainForm.ci);
          lPukConf.Text = MainForm.texts.GetString("ConfirmPuk", MainForm.ci);
          lPin.Text = MainForm.texts.GetString("NewPin", MainForm.ci);
          lPinConf.Text = MainForm.texts.GetString("ConfirmPin", MainForm.ci);
          bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
          bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);

          localCards = cards;
          // Each card adds exactly one item, in array order, which keeps combo index i matched to
          // localCards[i]; a non-null userName is appended in brackets.
          foreach (SoftcardData card in cards)
          {
            string cardName = card.getCardNoUserFriendly();
            if (card.userName != null) cardName += " [" + card.userName + "]";
            cbCardList.Items.Add(cardName);
          }
          // With only one card there is nothing to choose, so the list is shown but locked.
          if (cards.Length == 1)
          {
            cbCardList.Enabled = false;
          }
          // cards must hold at least one entry, because setting index 0 on an empty combo box
          // throws.
          cbCardList.SelectedIndex = 0;
          // Fills the length hint for the first card.
          cbCardList_SelectedIndexChanged(null, null);

          // Set as the default so closing through Cancel or the window frame reports Cancel; only
          // the success and ticket-timeout paths change it.
          DialogResult = DialogResult.Cancel;
          // The form is not visible yet at this point, so the Shown handler sets focus again.
          tPuk.Focus();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
          Close();
        }

        private void bOk_Click(object sender, EventArgs e)
        {
          string puk; // PUK w formacie hex
          string pin; // PIN w formacie hex
            // Checks run PUK first and then PIN: empty, fewer characters than min_pin_bytes, any
            // control character below 32, and a mismatch with the confirmation box. The first
            // failure shows a message, focuses the field and returns before any server call.
            if (tPuk.Text.Length == 0) { MessageBox.Show(MainForm.texts.GetString("PukNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPuk.Focus(); return; }
            if (tPuk.Text.Length < localCards[cbCardList.SelectedIndex].min_pin_bytes) { MessageBox.Show(MainForm.texts.GetString("PukTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPuk.Focus(); return; }
            foreach (char ch in tPuk.Text) if (ch < 32) { MessageBox.Show(MainForm.texts.GetString("PukInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPuk.Focus(); return; }
            if (tPuk.Text != tPukConf.Text) { MessageBox.Show(MainForm.texts.GetString("PukConfirmError", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPuk.Focus(); return; }

            if (tPin.Text.Length == 0) { MessageBox.Show(MainForm.texts.GetString("PinNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPin.Focus(); return; }
            if (tPin.Text.Length < localCards[cbCardList.SelectedIndex].min_pin_bytes) { MessageBox.Show(MainForm.texts.GetString("PinTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPin.Focus(); return; }
            foreach (char ch in tPin.Text) if (ch < 32) { MessageBox.Show(MainForm.texts.GetString("PinInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPin.Focus(); return; }
            if (tPin.Text != tPinConf.Text) { MessageBox.Show(MainForm.texts.GetString("PinConfirmError", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPin.Focus(); return; }

          puk = MainForm.encodePin(tPuk.Text);
          pin = MainForm.encodePin(tPin.Text);
          // The maximum is checked after encoding, at two hex characters per byte; for example, a
          // max_pin_bytes of 16 allows up to 32 encoded characters.
          if (puk.Length > 2*localCards[cbCardList.SelectedIndex].max_pin_bytes) { MessageBox.Show(MainForm.texts.GetString("PukTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPuk.Focus(); return; }
          if (pin.Length > 2 * localCards[cbCardList.SelectedIndex].max_pin_bytes) { MessageBox.Show(MainForm.texts.GetString("PinTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand); tPin.Focus(); return; }

          String serverError = "";

          Cursor.Current = Cursors.WaitCursor;

          // This call blocks while the wait cursor is shown; serverError receives the server's
          // message text.
          uint operationResult = ServerProtocol.initCard(true, localCards[cbCardList.SelectedIndex].nr, puk, pin, ref serverError);
            Cursor.Current = Cursors.Arrow;

            if (operationResult != ServerProtocol.SERVER_OK)
            {
              MessageBox.Show(MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + serverError, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // A ticket timeout closes the dialog with No, so the caller can tell it apart from
                // Cancel. Other errors leave the dialog open for another try.
                if (operationResult == ServerProtocol.SERVER_TICKET_TIME_OUT)
                {
                  DialogResult = DialogResult.No;
                  Close();
                }
                return;
            }
            else
            {
              // After a successful init, the card's keys and certificates are read again before
              // removeKeylessCerts runs on the local card object. The results of these two calls
              // are not checked.
              ServerProtocol.listPubKeys(true, localCards[cbCardList.SelectedIndex].nr, ref serverError);
              ServerProtocol.listCertificates(true, localCards[cbCardList.SelectedIndex].nr, localCards[cbCardList.SelectedIndex].profileType, ref serverError);
              localCards[cbCardList.SelectedIndex].removeKeylessCerts();
              MessageBox.Show(MainForm.texts.GetString("CardinitializationOk", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
              DialogResult = DialogResult.OK;
              Close();
            }
        }

        private void cbCardList_SelectedIndexChanged(object sender, EventArgs e)
        {
          // SelectedIndex is -1 when nothing is selected, which would be out of range for
          // localCards.
          if (cbCardList.SelectedIndex < 0) return;

          // Builds the hint from three localized pieces with the card's minimum and maximum in
          // between, for example "... 6 ... 16 ...".
          lPinLenInfo.Text = MainForm.texts.GetString("PinPukLengthInfo", MainForm.ci) + " " + localCards[cbCardList.SelectedIndex].min_pin_bytes + " " + MainForm.texts.GetString("PinPukLengthInfoTo", MainForm.ci) + " " + localCards[cbCardList.SelectedIndex].max_pin_bytes + " " + MainForm.texts.GetString("PinPukLengthInfoCharacters", MainForm.ci);
        }

        private void initCardForm_Shown(object sender, EventArgs e)
        {
          tPuk.Focus();
        }

        /// <summary>
        /// Each Enter key moves focus to the next box, and the last box submits the form.
        /// </summary>
        private void tPuk_KeyPress(object sender, KeyPressEventArgs e)
        {
          if (e.KeyChar == '\r') tPukConf.Focus();
        }

        private void tPukConf_KeyPress(object sender, KeyPressEventArgs e)
        {
          if (e.KeyChar == '\r') tPin.Focus();
        }

        private void tPin_KeyPress(object sender, KeyPressEventArgs e)
        {
          if (e.KeyChar == '\r') tPinConf.Focus();
        }

        private void tPinConf_KeyPress(object sender, KeyPressEventArgs e)
        {
          // Enter in the last box runs the same checks and server call as clicking OK.
          if (e.KeyChar == '\r') bOk_Click(sender, e);
        }
        #endregion
    }
}
