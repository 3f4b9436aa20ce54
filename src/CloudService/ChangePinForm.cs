/*
 * Lets the user pick a card and then change its PUK (type 1), reset its PIN using the PUK (type 2)
 * or change its PIN (type 3), sending the request to the server through ServerProtocol. The
 * constructor fills cbCardList from the cards array and preselects the first card on which the
 * chosen operation is allowed. It then runs refreshUi, which relabels the fields for the operation
 * and enables or disables input from that card's remaining attempts. bOk_Click checks the three
 * text boxes in a fixed order, encodes the old and new codes with MainForm.encodePin, sends them
 * and turns the return code into a localized message. DialogResult reports the outcome to the
 * caller: Cancel by default, OK on success and No when the server returns SERVER_TICKET_TIME_OUT.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;


namespace CloudService
{
    public class ChangePinForm : Form
    {
        /// <summary>
        /// Selects the operation for the whole form: 1 changes the PUK, 2 resets the PIN, 3 changes
        /// the PIN. Any other value matches no case in refreshUi, so the inputs stay disabled.
        /// </summary>
        private int type;
        /// <summary>
        /// Index-aligned with cbCardList items, so cbCardList.SelectedIndex is used directly as the
        /// index into this array everywhere.
        /// </summary>
        private SoftcardData[] localCards;

        /// <summary>
        /// Stays null unless components are added to it; Dispose checks for null before disposing
        /// it.
        /// </summary>
        private IContainer components = null;
        private Label lCardNo;
        private Button bCancel;
        private Button bOk;
        private TextBox tPinConf;
        private Label lPinConf;
        private TextBox tPin;
        private Label lPin;
        private TextBox tPuk;
        private Label lPuk;
        private Label lPinLenInfo;
        private Label LTitle;
        private ComboBox cbCardList;
        private Label lPinPukLocked;
        private Label lSeparator1;
        private Label label1;

        /// <summary>
        /// The cards array must be non-empty. With no items, setting SelectedIndex to 0 below
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public ChangePinForm(SoftcardData[] cards, int formType)
        {
            // Must run first, because the loops below use cbCardList and the other controls that
            // it creates.
            InitializeComponent();

            localCards = cards;

            foreach (SoftcardData cd in cards)
            {
                string str = cd.getCardNoUserFriendly();
                // A card with a null userName is listed by number only; otherwise the name is
                // appended in brackets.
                if (cd.userName != null)
                    str += " [" + cd.userName + "]";
                cbCardList.Items.Add(str);
            }
            // With only one card there is nothing to choose, so the list is locked. The Shown
            // handler then skips it when moving focus.
            if (cards.Length == 1)
                cbCardList.Enabled = false;

            type = formType;

            // Picks the first card on which the operation can run; if none qualifies, idx stays 0.
            // For example, with type 3 and pin_count values {0, 2, 1}, card 1 is chosen. Type 2
            // looks for a card whose PIN counter is 0, because a PIN reset is aimed at a locked
            // PIN.
            int idx = 0;
            bool enabled = false;
            for (int i = 0; i < localCards.Length; ++i)
            {
                switch (type)
                {
                    case 1:
                        if (localCards[i].puk_count != 0)
                        {
                            idx = i;
                            enabled = true;
                        }
                        break;
                    case 2:
                        if (localCards[i].pin_count == 0)
                        {
                            idx = i;
                            enabled = true;
                        }
                        break;
                    case 3:
                        if (localCards[i].pin_count != 0)
                        {
                            idx = i;
                            enabled = true;
                        }
                        break;
                }
                if (enabled)
                    break;
            }
            cbCardList.SelectedIndex = idx;
            // Runs refreshUi for the preselected card so the labels, attempt counter and enabled
            // state match it before the form is first shown.
            cbCardList_SelectedIndexChanged(null, null);

            // This is the result the caller sees if the form is closed through bCancel or the
            // window frame; bOk_Click replaces it with OK or No.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Called on every card selection and after every failed server call, so it re-reads the
        /// counters of the selected card each time. codeLocked starts as true and is cleared only
        /// when the relevant counter is nonzero.
        /// </summary>
        private void refreshUi() {
            bool codeLocked = true;

            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);

            // Relabels the three input rows. tPuk always holds the old or authorizing code, and
            // tPin and tPinConf hold the new code.
            switch (type)
            {
                case 1: // change puk
                    LTitle.Text = MainForm.texts.GetString("ChangePukTitle", MainForm.ci);
                    lPuk.Text = MainForm.texts.GetString("OldPuk", MainForm.ci);
                    lPin.Text = MainForm.texts.GetString("NewPuk", MainForm.ci);
                    lPinConf.Text = MainForm.texts.GetString("ConfirmPuk", MainForm.ci);
                    break;
                case 2: // reset pin
                    LTitle.Text = MainForm.texts.GetString("ResetPinTitle", MainForm.ci);
                    lPuk.Text = MainForm.texts.GetString("Puk", MainForm.ci);
                    lPin.Text = MainForm.texts.GetString("NewPin", MainForm.ci);
                    lPinConf.Text = MainForm.texts.GetString("ConfirmPin", MainForm.ci);
                    break;
                case 3: // change pin
                    LTitle.Text = MainForm.texts.GetString("ChangePinTitle", MainForm.ci);
                    lPuk.Text = MainForm.texts.GetString("OldPin", MainForm.ci);
                    lPin.Text = MainForm.texts.GetString("NewPin", MainForm.ci);
                    lPinConf.Text = MainForm.texts.GetString("ConfirmPin", MainForm.ci);
                    break;
            }
            switch (type)
            {
                case 1: // change puk
                    // The length hint shows min_pin_bytes for PUK and PIN alike. The same minimum
                    // is enforced in bOk_Click.
                    lPinLenInfo.Text = MainForm.texts.GetString("PukLengthInfo2", MainForm.ci) + " " + localCards[cbCardList.SelectedIndex].min_pin_bytes.ToString() + " " + MainForm.texts.GetString("PinPukLengthInfoCharacters", MainForm.ci);

                    // Types 1 and 2 both need the PUK, so both are blocked by puk_count, not
                    // pin_count. When the counter is nonzero, a value of 3 shows the attempts in
                    // lPuk's color, while a value of 1 (the last try) shows them in red.
                    if (localCards[cbCardList.SelectedIndex].puk_count == 0)
                    {
                        lPinPukLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPukLocked", MainForm.ci);
                        lPinPukLocked.ForeColor = Color.Red;
                    }
                    else
                    {
                        codeLocked = false;

                        lPinPukLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + localCards[cbCardList.SelectedIndex].puk_count.ToString();

                        if (localCards[cbCardList.SelectedIndex].puk_count == 1)
                        {
                            lPinPukLocked.ForeColor = Color.Red;
                        }
                        else
                        {
                            lPinPukLocked.ForeColor = lPuk.ForeColor;
                        }
                    }
                    break;
                case 2: // reset pin
                    lPinLenInfo.Text = MainForm.texts.GetString("PinLengthInfo2", MainForm.ci) + " " + localCards[cbCardList.SelectedIndex].min_pin_bytes.ToString() + " " + MainForm.texts.GetString("PinPukLengthInfoCharacters", MainForm.ci);

                    if (localCards[cbCardList.SelectedIndex].puk_count == 0)
                    {
                        lPinPukLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPukLocked", MainForm.ci);
                        lPinPukLocked.ForeColor = Color.Red;
                    }
                    else
                    {
                        codeLocked = false;

                        lPinPukLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + localCards[cbCardList.SelectedIndex].puk_count.ToString();

                        if (localCards[cbCardList.SelectedIndex].puk_count == 1)
                        {
                            lPinPukLocked.ForeColor = Color.Red;
                        }
                        else
                        {
                            lPinPukLocked.ForeColor = lPuk.ForeColor;
                        }
                    }
                    break;
                case 3: // change pin
                    lPinLenInfo.Text = MainForm.texts.GetString("PinLengthInfo2", MainForm.ci) + " " + localCards[cbCardList.SelectedIndex].min_pin_bytes.ToString() + " " + MainForm.texts.GetString("PinPukLengthInfoCharacters", MainForm.ci);
                    if (localCards[cbCardList.SelectedIndex].pin_count == 0)
                    {
                        lPinPukLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci);
                        lPinPukLocked.ForeColor = Color.Red;
                    }
                    else
                    {
                        codeLocked = false;

                        lPinPukLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + localCards[cbCardList.SelectedIndex].pin_count.ToString();

                        if (localCards[cbCardList.SelectedIndex].pin_count == 1)
                        {
                            lPinPukLocked.ForeColor = Color.Red;
                        }
                        else
                        {
                            lPinPukLocked.ForeColor = lPuk.ForeColor;
                        }
                    }
                    break;
            }

            // A locked card has its inputs cleared, so no code typed for a previously selected
            // card stays in the boxes while they are disabled.
            if (codeLocked)
            {
                tPuk.Text = "";
                tPin.Text = "";
                tPinConf.Text = "";

                tPuk.Enabled = false;
                tPin.Enabled = false;
                tPinConf.Enabled = false;
                bOk.Enabled = false;
            }
            else
            {
                tPuk.Enabled = true;
                tPin.Enabled = true;
                tPinConf.Enabled = true;
                bOk.Enabled = true;
            }
        }

        /// <summary>
        /// Also reached when Enter is pressed in tPinConf. Each check shows its own message, puts
        /// focus on the field at fault and returns, so at most one error is reported per click.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e)
        {
            if (tPuk.Text.Length == 0)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("OldPukNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                        MessageBox.Show(MainForm.texts.GetString("PukNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 3: // change pin
                        MessageBox.Show(MainForm.texts.GetString("OldPinNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPuk.Focus();
                return;
            }
            // The minimum is compared with the character count of the raw text. For example, with
            // min_pin_bytes 6, "abc12" (5 characters) is rejected.
            if (tPuk.Text.Length < localCards[cbCardList.SelectedIndex].min_pin_bytes)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("OldPukTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                        MessageBox.Show(MainForm.texts.GetString("PukTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 3: // change pin
                        MessageBox.Show(MainForm.texts.GetString("OldPinTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPuk.Focus();
                return;
            }
            if (tPin.Text.Length == 0)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("NewPukNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                    case 3: // change pin
                    MessageBox.Show(MainForm.texts.GetString("NewPinNotPresent", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPin.Focus();
                return;
            }
            if (tPin.Text.Length < localCards[cbCardList.SelectedIndex].min_pin_bytes)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("NewPukTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                    case 3: // change pin
                    MessageBox.Show(MainForm.texts.GetString("NewPinTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPin.Focus();
                return;
            }
            // An exact string comparison. Because a mismatch stops here, the later character
            // checks need not look at tPinConf.
            if (tPin.Text != tPinConf.Text)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("PukConfirmError", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                    case 3: // change pin
                    MessageBox.Show(MainForm.texts.GetString("PinConfirmError", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPin.Focus();
                return;
            }
            {
                // Rejects any character with a code below 32, such as a tab (9), in the old code.
                // The block below does the same for the new code.
                string s = tPuk.Text;
                for (int i = 0; i < s.Length; ++i)
                    if (s[i] < 32)
                    {
                        switch (type)
                        {
                            case 1: // change puk
                                MessageBox.Show(MainForm.texts.GetString("OldPukInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            case 2: // reset pin
                                MessageBox.Show(MainForm.texts.GetString("PukInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            case 3: // change pin
                                MessageBox.Show(MainForm.texts.GetString("OldPinInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }
                        tPuk.Focus();
                        return;
                    }
            }
            {
                string s = tPin.Text;
                for (int i = 0; i < s.Length; ++i)
                    if (s[i] < 32)
                    {
                        switch (type)
                        {
                            case 1: // change puk
                                MessageBox.Show(MainForm.texts.GetString("NewPukInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            case 2: // reset pin
                            case 3: // change pin
                                MessageBox.Show(MainForm.texts.GetString("NewPinInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }
                        tPin.Focus();
                        return;
                    }
            }
            // Both codes are encoded before either is length-checked. The upper limit applies to
            // the encoded form, unlike the minimum above, which applies to the raw text.
            string encoded_pin = MainForm.encodePin(tPuk.Text);
            string new_encoded_pin = MainForm.encodePin(tPin.Text);
            // The limit is twice max_pin_bytes. For example, with max_pin_bytes 16, an encoded
            // string longer than 32 characters is rejected.
            if (encoded_pin.Length > 2 * localCards[cbCardList.SelectedIndex].max_pin_bytes)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("OldPukTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                        MessageBox.Show(MainForm.texts.GetString("PukTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 3: // change pin
                        MessageBox.Show(MainForm.texts.GetString("PinTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPuk.Focus();
                return;
            }
            if (new_encoded_pin.Length > 2 * localCards[cbCardList.SelectedIndex].max_pin_bytes)
            {
                switch (type)
                {
                    case 1: // change puk
                        MessageBox.Show(MainForm.texts.GetString("NewPukTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 2: // reset pin
                    case 3: // change pin
                        MessageBox.Show(MainForm.texts.GetString("NewPinTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                tPin.Focus();
                return;
            }

			uint rv = 0;
            string msg = "";
            string newstatus = "";
            // Shows the wait cursor for the synchronous server call; it is restored before any
            // message box appears.
            Cursor.Current = Cursors.WaitCursor;
            switch (type)
            {
                case 1: // change puk
                    // The selected card's nr identifies it to the server. newstatus is filled by
                    // the call and is shown only in the default (error) message.
                    rv = CloudService.ServerProtocol.changePuk(true, localCards[cbCardList.SelectedIndex].nr, encoded_pin, new_encoded_pin, ref newstatus);
                    switch (rv)
                    {
                        case ServerProtocol.SERVER_INVALID_PUK:
                            msg = MainForm.texts.GetString("EnteredPukIsInvalid", MainForm.ci);
                            // Uses the puk_count this form holds for the card at this point to
                            // decide whether to add the locked notice.
                            if (localCards[cbCardList.SelectedIndex].puk_count == 0)
                                msg += "\n\n" + MainForm.texts.GetString("PukHasBeenLocked", MainForm.ci);
                            break;
                        case ServerProtocol.SERVER_PUK_LOCKED:
                            msg = MainForm.texts.GetString("EnteredPukIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PukHasBeenLocked", MainForm.ci);
                            break;
                        // Any code not listed, including SERVER_TICKET_TIME_OUT, gets the generic
                        // error text. Its literal "\n" sequences are turned into real line breaks,
                        // and newstatus is appended after a space.
                        default:
                            msg = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + newstatus;
                            break;
                        case ServerProtocol.SERVER_OK:
                            msg = MainForm.texts.GetString("ChangePukOk", MainForm.ci);
                            break;
                    }
                    break;
                case 2: // reset pin
                    rv = CloudService.ServerProtocol.resetPin(true, localCards[cbCardList.SelectedIndex].nr, encoded_pin, new_encoded_pin, ref newstatus);
                    switch (rv)
                    {
                        case ServerProtocol.SERVER_INVALID_PUK:
                            msg = MainForm.texts.GetString("EnteredPukIsInvalid", MainForm.ci);
                            if (localCards[cbCardList.SelectedIndex].puk_count == 0)
                                msg += "\n\n" + MainForm.texts.GetString("PukHasBeenLocked", MainForm.ci);
                            break;
                        case ServerProtocol.SERVER_PUK_LOCKED:
                            msg = MainForm.texts.GetString("EnteredPukIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PukHasBeenLocked", MainForm.ci);
                            break;
                        default:
                            msg = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + newstatus;
                            break;
                        case ServerProtocol.SERVER_OK:
                            msg = MainForm.texts.GetString("ResetPinOk", MainForm.ci);
                            break;
                    }
                    break;
                case 3: // change pin
                    rv = CloudService.ServerProtocol.changePin(true, localCards[cbCardList.SelectedIndex].nr, encoded_pin, new_encoded_pin, ref newstatus);
                    switch (rv)
                    {
                        case ServerProtocol.SERVER_INVALID_PIN:
                            msg = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci);
                            if (localCards[cbCardList.SelectedIndex].pin_count == 0)
                                msg += "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                            break;
                        case ServerProtocol.SERVER_PIN_LOCKED:
                            msg = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                            break;
                        default:
                            msg = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + newstatus;
                            break;
                        case ServerProtocol.SERVER_OK:
                            msg = MainForm.texts.GetString("ChangePinOk", MainForm.ci);
                            break;
                    }
                    break;
            }
            Cursor.Current = Cursors.Arrow;
            // On success the form closes with OK. On SERVER_TICKET_TIME_OUT it closes with No, so
            // the caller can tell that case apart from a cancel.
            if (rv == ServerProtocol.SERVER_OK)
            {
                MessageBox.Show(msg, MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(msg, MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (rv == ServerProtocol.SERVER_TICKET_TIME_OUT)
                {
                    DialogResult = DialogResult.No;
                    Close();
                    return;
                }
                // For other failures the form stays open. refreshUi re-reads the counters, which
                // may now lock the inputs, and focus goes to tPuk or, if that is disabled, to
                // bCancel.
                refreshUi();
                if (tPuk.Enabled)
                    tPuk.Focus();
                else
                    bCancel.Focus();
            }
        }

        private void cbCardList_SelectedIndexChanged(object sender, EventArgs e)
        {
            refreshUi();
        }

        /// <summary>
        /// Enter moves focus from the old code to the new code, and the next handler moves it on to
        /// the confirmation field.
        /// </summary>
        private void tPuk_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                tPin.Focus();
            }
        }

        private void tPin_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                tPinConf.Focus();
            }
        }

        private void tPinConf_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Enter in the confirmation field submits with the same checks as clicking bOk.
                bOk_Click(sender, e);
            }
        }

        /// <summary>
        /// Focuses the first usable control: tPuk if the card allows the operation, otherwise the
        /// card list if there is more than one card, otherwise bCancel.
        /// </summary>
        private void changePinForm_Shown(object sender, EventArgs e)
        {
            if (tPuk.Enabled)
                tPuk.Focus();
            else if (cbCardList.Enabled)
                cbCardList.Focus();
            else
                bCancel.Focus();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // Leaves DialogResult as set before, which is Cancel unless a server call has set
            // another value.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires their events. The tab order runs cbCardList
        /// (1), tPuk (2), tPin (3), tPinConf (4). The three text boxes mask their input with
        /// UseSystemPasswordChar. The design-time texts of LTitle, lCardNo, lPuk, lPin, lPinConf,
        /// lPinLenInfo, lPinPukLocked and the form caption are replaced by refreshUi.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangePinForm));
            this.lCardNo = new Label();
            this.bCancel = new Button();
            this.bOk = new Button();
            this.tPinConf = new TextBox();
            this.lPinConf = new Label();
            this.tPin = new TextBox();
            this.lPin = new Label();
            this.tPuk = new TextBox();
            this.lPuk = new Label();
            this.lPinLenInfo = new Label();
            this.LTitle = new Label();
            this.cbCardList = new ComboBox();
            this.lPinPukLocked = new Label();
            this.lSeparator1 = new Label();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // lCardNo
            // 
            this.lCardNo.AutoSize = true;
            this.lCardNo.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.lCardNo.Location = new Point(10, 46);
            this.lCardNo.Name = "lCardNo";
            this.lCardNo.Size = new Size(41, 15);
            this.lCardNo.TabIndex = 25;
            this.lCardNo.Text = "label1";
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.bCancel.Location = new Point(360, 243);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 23);
            this.bCancel.TabIndex = 24;
            this.bCancel.Text = "&Anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            // 
            // bOk
            // 
            this.bOk.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.bOk.Location = new Point(243, 243);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 23);
            this.bOk.TabIndex = 23;
            this.bOk.Text = "&Ok";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new EventHandler(this.bOk_Click);
            // 
            // tPinConf
            // 
            this.tPinConf.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.tPinConf.BorderStyle = BorderStyle.FixedSingle;
            this.tPinConf.Location = new Point(130, 204);
            this.tPinConf.Name = "tPinConf";
            this.tPinConf.Size = new Size(306, 20);
            this.tPinConf.TabIndex = 4;
            this.tPinConf.UseSystemPasswordChar = true;
            this.tPinConf.KeyPress += new KeyPressEventHandler(this.tPinConf_KeyPress);
            // 
            // lPinConf
            // 
            this.lPinConf.AutoSize = true;
            this.lPinConf.Location = new Point(12, 207);
            this.lPinConf.Name = "lPinConf";
            this.lPinConf.Size = new Size(105, 13);
            this.lPinConf.TabIndex = 21;
            this.lPinConf.Text = "Potwierdź nowy PIN:";
            // 
            // tPin
            // 
            this.tPin.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.tPin.BorderStyle = BorderStyle.FixedSingle;
            this.tPin.Location = new Point(130, 178);
            this.tPin.Name = "tPin";
            this.tPin.Size = new Size(306, 20);
            this.tPin.TabIndex = 3;
            this.tPin.UseSystemPasswordChar = true;
            this.tPin.KeyPress += new KeyPressEventHandler(this.tPin_KeyPress);
            // 
            // lPin
            // 
            this.lPin.AutoSize = true;
            this.lPin.Location = new Point(12, 177);
            this.lPin.Name = "lPin";
            this.lPin.Size = new Size(58, 13);
            this.lPin.TabIndex = 19;
            this.lPin.Text = "Nowy PIN:";
            // 
            // tPuk
            // 
            this.tPuk.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.tPuk.BorderStyle = BorderStyle.FixedSingle;
            this.tPuk.Location = new Point(130, 112);
            this.tPuk.Name = "tPuk";
            this.tPuk.Size = new Size(305, 20);
            this.tPuk.TabIndex = 2;
            this.tPuk.UseSystemPasswordChar = true;
            this.tPuk.KeyPress += new KeyPressEventHandler(this.tPuk_KeyPress);
            // 
            // lPuk
            // 
            this.lPuk.AutoSize = true;
            this.lPuk.Location = new Point(12, 115);
            this.lPuk.Name = "lPuk";
            this.lPuk.Size = new Size(62, 13);
            this.lPuk.TabIndex = 15;
            this.lPuk.Text = "Nowy PUK:";
            // 
            // lPinLenInfo
            // 
            this.lPinLenInfo.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lPinLenInfo.Location = new Point(127, 162);
            this.lPinLenInfo.Name = "lPinLenInfo";
            this.lPinLenInfo.Size = new Size(307, 13);
            this.lPinLenInfo.TabIndex = 14;
            this.lPinLenInfo.Text = "Nowy PIN i PUK muszą mieć od 6 do 16 znaków";
            // 
            // LTitle
            // 
            this.LTitle.AutoSize = true;
            this.LTitle.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.LTitle.Location = new Point(11, 9);
            this.LTitle.Name = "LTitle";
            this.LTitle.Size = new Size(116, 15);
            this.LTitle.TabIndex = 13;
            this.LTitle.Text = "zmiana kodu PIN";
            // 
            // cbCardList
            // 
            this.cbCardList.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.cbCardList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbCardList.FormattingEnabled = true;
            this.cbCardList.Location = new Point(14, 75);
            this.cbCardList.Name = "cbCardList";
            this.cbCardList.Size = new Size(421, 21);
            this.cbCardList.TabIndex = 1;
            this.cbCardList.SelectedIndexChanged += new EventHandler(this.cbCardList_SelectedIndexChanged);
            // 
            // lPinPukLocked
            // 
            this.lPinPukLocked.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lPinPukLocked.AutoEllipsis = true;
            this.lPinPukLocked.ForeColor = Color.Red;
            this.lPinPukLocked.Location = new Point(127, 135);
            this.lPinPukLocked.Name = "lPinPukLocked";
            this.lPinPukLocked.Size = new Size(307, 13);
            this.lPinPukLocked.TabIndex = 26;
            this.lPinPukLocked.Text = "label1";
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = FlatStyle.Flat;
            this.lSeparator1.Location = new Point(14, 28);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new Size(420, 2);
            this.lSeparator1.TabIndex = 27;
            // 
            // label1
            // 
            this.label1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.FlatStyle = FlatStyle.Flat;
            this.label1.Location = new Point(15, 238);
            this.label1.Name = "label1";
            this.label1.Size = new Size(420, 2);
            this.label1.TabIndex = 28;
            // 
            // ChangePinForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(447, 281);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lPinPukLocked);
            this.Controls.Add(this.cbCardList);
            this.Controls.Add(this.lCardNo);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.tPinConf);
            this.Controls.Add(this.lPinConf);
            this.Controls.Add(this.tPin);
            this.Controls.Add(this.lPin);
            this.Controls.Add(this.tPuk);
            this.Controls.Add(this.lPuk);
            this.Controls.Add(this.lPinLenInfo);
            this.Controls.Add(this.LTitle);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangePinForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CloudCard Connector";
            this.Shown += new EventHandler(this.changePinForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
