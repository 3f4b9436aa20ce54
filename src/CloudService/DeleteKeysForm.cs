/*
 * Lets the user delete, on a chosen card, every public key that has no certificate attached to it,
 * after entering the PIN if the card needs a login. The constructor lists the cards in the combo
 * box and selects the first one. cbCardList_SelectedIndexChanged then calls refreshUi, which loads
 * the localized texts and enables or disables controls based on the free-key count and the PIN
 * state. bOk_Click checks the PIN, calls ServerProtocol.deleteKeyPair once per free key, shows the
 * outcome, and either closes the dialog or calls refreshUi again. The caller reads DialogResult:
 * OK when keys were deleted or the PIN state changed, No when the server reported a ticket
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CloudService {
    public partial class DeleteKeysForm : Form {
        /// <summary>
        /// Kept in the same order as the cbCardList items, so cbCardList.SelectedIndex indexes
        /// straight into this array.
        /// </summary>
        private SoftcardData[] cards;
        /// <summary>
        /// Set after a wrong or locked PIN, so that Cancel still returns DialogResult.OK and the
        /// caller knows the card's PIN state changed.
        /// </summary>
        bool pinStatusChanged;

        /// <summary>
        /// cardList must hold at least one card: setting SelectedIndex to 0 on an empty ComboBox
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public DeleteKeysForm(SoftcardData[] cardList) {
            InitializeComponent();
            cards = cardList;
            pinStatusChanged = false;
            foreach(SoftcardData scard in cards) {
                string cNum = scard.getCardNoUserFriendly();
                if(scard.userName != null) {
                    cNum += " [" + scard.userName + "]";
                }
                cbCardList.Items.Add(cNum);
            }
            // With only one card there is nothing to choose, so the list is shown but cannot be
            // changed.
            if(cards.Length == 1) {
                cbCardList.Enabled = false;
            }
            cbCardList.SelectedIndex = 0;
            cbCardList_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// First resets controls to enabled and visible, then applies each check, which can only
        /// disable or hide. Whichever condition disables a control therefore wins, whatever order
        /// the checks run in.
        /// </summary>
        private void refreshUi() {
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lTitle.Text = MainForm.texts.GetString("PKCS10Deleting", MainForm.ci);
            lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);
            // The resource text stores line breaks as the two characters backslash and n, which
            // are turned into real newlines here.
            lWarning.Text = MainForm.texts.GetString("PKCS10DeleteWarningText", MainForm.ci).Replace("\\n", "\n");
            lPin.Text = MainForm.texts.GetString("Pin", MainForm.ci);
            
            bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
            bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
            lNoKeysToDelete.Text = MainForm.texts.GetString("PKCS10DeleteNoKeysToDelete", MainForm.ci);

            bOk.Enabled = true;
            tPin.Enabled = true;
            lNoKeysToDelete.Visible = false;
            lPinLocked.Visible = true;
            if(cbCardList.SelectedIndex < 0) {
                return;
            }
            // Free keys are those getFreePublicKeyList finds with no certificate; if there are
            // none, the PIN field and Ok stay disabled.
            int freePkCount = getFreePublicKeyList(cards[cbCardList.SelectedIndex]).Count;
            lKeysCountText.Text = MainForm.texts.GetString("PKCS10DeleteKeyCount", MainForm.ci) + freePkCount;
            if(freePkCount == 0) {
                lNoKeysToDelete.Visible = true;
                tPin.Enabled = false;
                bOk.Enabled = false;
            }
            // The PIN is asked for only when the TOKEN_LOGIN_NEED bit is set in tokenFlags.
            // Example: pin_count 3 shows the attempts text plus 3 in normal colour, 1 shows it in
            // red, and 0 shows the locked message and blocks input.
            if((cards[cbCardList.SelectedIndex].tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED) {
                lPin.Visible = true;
                tPin.Visible = true;
                if(cards[cbCardList.SelectedIndex].pin_count == 0) {
                    lPinLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci);
                    lPinLocked.ForeColor = Color.Red;
                    tPin.Enabled = false;
                    bOk.Enabled = false;
                } else {
                    lPinLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + cards[cbCardList.SelectedIndex].pin_count;
                    if(cards[cbCardList.SelectedIndex].pin_count == 1) {
                        lPinLocked.ForeColor = Color.Red;
                    } else {
                        lPinLocked.ForeColor = SystemColors.WindowText;
                    }
                }
            } else {
                // With the PIN field hidden, bOk_Click skips all PIN checks and sends a null
                // encoded PIN.
                lPin.Visible = false;
                tPin.Visible = false;
                lPinLocked.Visible = false;
            }
        }

        private void bCancel_Click(object sender, EventArgs e) {
            if(pinStatusChanged) {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            Close();
        }

        /// <summary>
        /// Returns each key in public_keys for which getCertWithPubKey returns null; a null
        /// public_keys yields an empty list.
        /// </summary>
        private static List<string> getFreePublicKeyList(SoftcardData card) {
            List<string> pk = new List<string>();
            if(card.public_keys != null) {
                foreach(string key in card.public_keys) {
                    if(card.getCertWithPubKey(key) == null) {
                        pk.Add(key);
                    }
                }
            }
            return pk;
        }

        private void cbCardList_SelectedIndexChanged(object sender, EventArgs e) {
            if(cbCardList.SelectedIndex < 0) {
                return;
            }
            // Clears the PIN when the card changes, so a PIN typed for one card is not sent to
            // another.
            tPin.Text = "";
            refreshUi();
        }

        private void DeleteKeysForm_Shown(object sender, EventArgs e) {
            if(tPin.Visible) {
                tPin.Focus();
            } else {
                bCancel.Focus();
            }
        }

        /// <summary>
        /// The PIN checks run in this order: empty, shorter than min_pin_bytes (counted in raw
        /// characters), any character below 32, then longer than max_pin_bytes (counted after
        /// MainForm.encodePin). Each failure shows a message, refocuses the field and returns
        /// before any server call.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e) {
            string encPin = null;
            if(tPin.Visible) {
                if(tPin.Text.Length == 0) {
                    MessageBox.Show(MainForm.texts.GetString("PinNotEntered", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                } else if(tPin.Text.Length < cards[cbCardList.SelectedIndex].min_pin_bytes) {
                    MessageBox.Show(MainForm.texts.GetString("PinTooShort", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                }
                foreach(char c in tPin.Text) {
                    if(c < 32) {
                        MessageBox.Show(MainForm.texts.GetString("PinInvalidCharacters", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        tPin.Focus();
                        return;
                    }
                }
                encPin = MainForm.encodePin(tPin.Text);
                if(encPin.Length > cards[cbCardList.SelectedIndex].max_pin_bytes) {
                    MessageBox.Show(MainForm.texts.GetString("PinTooLong", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tPin.Focus();
                    return;
                }
            }

            List<string> pkList = getFreePublicKeyList(cards[cbCardList.SelectedIndex]);

            string rVal = "";
            bool deleted = false;
            MessageBoxIcon icon = MessageBoxIcon.Information;
            string message = "";
            Cursor.Current = Cursors.WaitCursor;
            uint copRet = 0;
            // Deletes one key per server call and stops at the first result that is not SERVER_OK,
            // so keys deleted before that point stay deleted. With an empty list the loop never
            // runs and copRet keeps its initial 0.
            foreach(string pubKey in pkList) {
                copRet = ServerProtocol.deleteKeyPair(true, cards[cbCardList.SelectedIndex].nr, encPin, pubKey, ref rVal);
                if(copRet != ServerProtocol.SERVER_OK) {
                    break;
                }
            }
            Cursor.Current = Cursors.Arrow;
            switch(copRet) {
                case ServerProtocol.SERVER_INVALID_PIN: { //Nieprawidlowy pin
                    icon = MessageBoxIcon.Error;
                    message = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci);
                    pinStatusChanged = true;
                    // Checks the card's stored pin_count: when it reads 0, the locked notice is
                    // added and focus moves to Cancel, since no further tries are allowed.
                    if(cards[cbCardList.SelectedIndex].pin_count==0) {
                        message += "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                        tPin.Text = "";
                        bCancel.Focus();
                    } else {
                        tPin.Focus();
                    }
                    break;
                }
                case ServerProtocol.SERVER_PIN_LOCKED: {
                    icon = MessageBoxIcon.Error;
                    message = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                    pinStatusChanged = true;
                    tPin.Text = "";
                    bCancel.Focus();
                    break;
                }
                // Catches every other code, including a ticket timeout; rVal, as filled in by the
                // last server call, is appended to the message.
                default: {
                    icon = MessageBoxIcon.Error;
                    message = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + rVal;
                    break;
                }
                case ServerProtocol.SERVER_OK: {
                    message = MainForm.texts.GetString("PKCS10DeleteKeyOk", MainForm.ci);
                    deleted = true;
                    break;
                }
            }

            MessageBox.Show(message, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, icon);

            // A ticket timeout closes with No and a success closes with OK. Any other outcome
            // stays open and calls refreshUi, which recounts the free keys and rereads the PIN
            // state.
            if(copRet == ServerProtocol.SERVER_TICKET_TIME_OUT) {
                DialogResult = System.Windows.Forms.DialogResult.No;
                Close();
            } else if(deleted) {
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            } else {
                refreshUi();
            }
        }

        /// <summary>
        /// Enter in the PIN field acts like clicking Ok.
        /// </summary>
        private void tPin_KeyPress(object sender, KeyPressEventArgs e) {
            if(e.KeyChar == '\r') {
                bOk_Click(sender, e);
            }
        }
    }
}
