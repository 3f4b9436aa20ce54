/*
 * Shows the cards in CloudData.cloud_cards as an owner-drawn list and offers a right-click menu of
 * card operations for the selected card. MeasureItem sizes each entry and DrawItem paints it in
 * two columns, a label column and a value column, and both take their line counts from the same
 * card state: the valid flag and the login-required and token-initialized bits of tokenFlags.
 * Opening the context menu decides which operations to show from the card's profile type, the
 * Config switches and the token flags. Each menu handler opens one child dialog for the selected
 * card, keeps MainForm.mainFormDialog.currentDialog pointed at whichever form is in front, and
 * then repaints or closes this form depending on the dialog's result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace cloudService
{
    public partial class CardListForm : Form
    {
        /// <summary>
        /// Padding in pixels added to each entry's height by MeasureItem; DrawItem takes it back
        /// off the text rectangle, so the padding becomes the gap around the separator line.
        /// </summary>
        private int listBoxItemHeightExtraPixels = 12;

        public CardListForm()
        {
            InitializeComponent();
            // The list is filled from the same array that the draw and measure handlers index.
            // Item i is therefore card i, and the designer's sample items never reach the screen.
            lbCardList.Items.Clear();
            lbCardList.Items.AddRange(CloudData.cloud_cards);
            refreshUi();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Replaces the form caption, title, hint label and close button text with localized
        /// strings in the culture MainForm.ci. It runs again after each dialog that returns OK.
        /// </summary>
        private void refreshUi()
        {
            Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lTitle.Text = MainForm.texts.GetString("CardList", MainForm.ci);
            lRightClickInfo.Text = MainForm.texts.GetString("CardListRightClickInfoText", MainForm.ci);
            bClose.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
        }

        /// <summary>
        /// Paints one card entry. A bold header gives the friendly card number, plus a marker and a
        /// special colour for new cards. Under it a label column and a value column are drawn line
        /// by line, so that line n of one column sits beside line n of the other. Red "locked"
        /// markers are added for the PUK or PIN when needed, and a separator is drawn below every
        /// entry except the last.
        /// </summary>
        private void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The index is -1 when the list is empty, and only the background is painted.
            if (e.Index < 0) { return; }
            // With no card array there is nothing to show, so the form closes itself.
            if (CloudData.cloud_cards == null)
            {
                Close();
                return;
            }
            if (e.Index > CloudData.cloud_cards.Length - 1) { return; }


            int nof_certs = 0;
            if (CloudData.cloud_cards[e.Index].certificates != null)
            {
                nof_certs = CloudData.cloud_cards[e.Index].certificates.Count;
            }
            int nof_pub_keys = 0;
            if (CloudData.cloud_cards[e.Index].public_keys != null)
            {
                nof_pub_keys = CloudData.cloud_cards[e.Index].public_keys.Count;
            }

            // Moves the text rectangle 4 pixels in from each side and 3 down. Its height loses
            // listBoxItemHeightExtraPixels, so it covers only the line-height part that
            // MeasureItem reserved.
            Rectangle mrect = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 3, e.Bounds.Width - 8, e.Bounds.Height - listBoxItemHeightExtraPixels);
            string showtxt = CloudData.cloud_cards[e.Index].getCardNoUserFriendly();
            if (CloudData.cloud_cards[e.Index].newCard)
            {
                showtxt = showtxt + " " + MainForm.texts.GetString("NewCardText", MainForm.ci);
            }
            Font fontBold = new Font(e.Font, FontStyle.Bold);
            if (CloudData.cloud_cards[e.Index].newCard)
            {
                using (SolidBrush newBrush = new SolidBrush(SoftcardData.newColor))
                {
                    e.Graphics.DrawString(showtxt, fontBold, newBrush, mrect);
                }
            }
            else
            {
                e.Graphics.DrawString(showtxt, fontBold, SystemBrushes.WindowText, mrect);
            }
            fontBold.Dispose();

            mrect.Y += 4;
            mrect.X += 12;
            mrect.Width -= 12;
            // The label lines are the blank line, label, type and valid-to. A valid card with
            // login required and an initialized token adds three more (cert amount, PUK, PIN), for
            // 7 lines, which matches the 7 lines MeasureItem gives. An uninitialized token adds
            // only a notice.
            showtxt = "\n" + MainForm.texts.GetString("CardLabel", MainForm.ci) + "\n" + MainForm.texts.GetString("CardType", MainForm.ci) + "\n" + MainForm.texts.GetString("CardValidTo", MainForm.ci);
            if (CloudData.cloud_cards[e.Index].valid)
            {
                if ((CloudData.cloud_cards[e.Index].tokenFlags & (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED) == (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED)
                {
                    if ((CloudData.cloud_cards[e.Index].tokenFlags & (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED) == (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED)
                    {
                        showtxt += "\n" + MainForm.texts.GetString("CertAmount", MainForm.ci) + "\n" + MainForm.texts.GetString("PukStatus", MainForm.ci) + "\n" + MainForm.texts.GetString("PinStatus", MainForm.ci);
                    }
                    else
                    {
                        showtxt += "\n" + MainForm.texts.GetString("CardNotInitializedYet", MainForm.ci);
                    }
                }
                else
                {
                    showtxt += "\n" + MainForm.texts.GetString("CertAmount", MainForm.ci);
                }
            }
            e.Graphics.DrawString(showtxt, e.Font, SystemBrushes.WindowText, mrect);
            // The value column starts 32 pixels to the right of the measured width of the
            // PukStatus label.
            SizeF sizf = e.Graphics.MeasureString(MainForm.texts.GetString("PukStatus", MainForm.ci), e.Font);
            mrect.X += (int)(sizf.Width) + 32;
            mrect.Width -= (int)(sizf.Width) + 32;
            // The value lines line up one for one with the label lines: 0 blank, 1 user name, 2
            // profile type, 3 valid-to, 4 certificates, 5 PUK count, 6 PIN count.
            showtxt = "\n";
            if (CloudData.cloud_cards[e.Index].userName == null)
            {
                showtxt = showtxt + MainForm.texts.GetString("DefaultCardName", MainForm.ci);
            }
            else
            {
                showtxt = showtxt + CloudData.cloud_cards[e.Index].userName;
            }
            // Profile types 'C' and 'Q' get localized names. Any other character is shown as it
            // is.
            switch (CloudData.cloud_cards[e.Index].profileType)
            {
                case 'C':
                    showtxt = showtxt + "\n" + MainForm.texts.GetString("CardTypeC", MainForm.ci);
                    break;
                case 'Q':
                    showtxt = showtxt + "\n" + MainForm.texts.GetString("CardTypeQ", MainForm.ci);
                    break;
                default:
                    showtxt = showtxt + "\n" + CloudData.cloud_cards[e.Index].profileType.ToString();
                    break;
            }
            showtxt = showtxt + "\n" + CloudData.cloud_cards[e.Index].validTo;
            bool pukLocked = false;
            bool pinLocked = false;
            if (CloudData.cloud_cards[e.Index].valid)
            {
                if ((CloudData.cloud_cards[e.Index].tokenFlags & (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED) == (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED)
                {
                    if ((CloudData.cloud_cards[e.Index].tokenFlags & (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED) == (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED)
                    {
                        // Counts are shown as used / maximum. For example, 2 certificates with
                        // max_key_count 5 shows "2 / 5". Only the PUK and PIN counters are checked
                        // against 0, and a 0 marks that one as locked.
                        showtxt = showtxt + "\n" + nof_certs.ToString() + " / " + CloudData.cloud_cards[e.Index].max_key_count + "\n";
                        showtxt = showtxt + CloudData.cloud_cards[e.Index].puk_count + " / " + CloudData.cloud_cards[e.Index].max_puk_count;
                        if (CloudData.cloud_cards[e.Index].puk_count == 0)
                        {
                            pukLocked = true;
                        }
                        showtxt = showtxt + "\n" + CloudData.cloud_cards[e.Index].pin_count + " / " + CloudData.cloud_cards[e.Index].max_pin_count;
                        if (CloudData.cloud_cards[e.Index].pin_count == 0)
                        {
                            pinLocked = true;
                        }
                    }
                }
                else
                {
                    showtxt = showtxt + "\n" + nof_certs.ToString() + " / " + CloudData.cloud_cards[e.Index].max_key_count;
                }
            }
            else
            {
                // card expired
                showtxt = showtxt + " (" + MainForm.texts.GetString("CardExpired", MainForm.ci) + ")";
            }
            // NoWrap keeps each value on one line. A long value is clipped at the rectangle edge
            // instead of wrapping and pushing the later lines out of step with the labels.
            StringFormat noWrap = new StringFormat(StringFormatFlags.NoWrap);
            e.Graphics.DrawString(showtxt, e.Font, SystemBrushes.WindowText, mrect, noWrap);
            // The locked markers begin one "0 / 0  " width to the right of the value column, so
            // they land just after a short counter.
            sizf = e.Graphics.MeasureString("0 / 0  ", e.Font);
            mrect.X += (int)(sizf.Width);
            mrect.Width -= (int)(sizf.Width);

            if (pukLocked == true)
            {

                e.Graphics.DrawString("" + "\n\n\n\n" + "\n (" + MainForm.texts.GetString("Locked", MainForm.ci) + ")", e.Font, Brushes.Red, mrect, noWrap);
            }
            if (pinLocked == true)
            {

                e.Graphics.DrawString("" + "\n\n\n\n\n" + "\n (" + MainForm.texts.GetString("Locked", MainForm.ci) + ")", e.Font, Brushes.Red, mrect, noWrap);

            }
            noWrap.Dispose();

            // The separator sits on the bottom pixel row of the entry, inside the padding. It is
            // skipped for the last card, so no line trails the list.
            if (e.Index < (CloudData.cloud_cards.Length - 1))
            {
                e.Graphics.DrawLine(SystemPens.ScrollBar, new Point(e.Bounds.X + 4, e.Bounds.Y + e.Bounds.Height - 1), new Point(e.Bounds.X + e.Bounds.Width - 8, e.Bounds.Y + e.Bounds.Height - 1));
            }
        }

        /// <summary>
        /// Gives each entry a height of a whole number of font lines plus the padding: 7 lines for
        /// a valid card that requires login, 5 for a valid card that does not, 4 for an invalid
        /// one. For example, with a 13-pixel font a login-required card gets 7*13+12 = 103 pixels.
        /// The line counts must stay in step with the text built in DrawItem.
        /// </summary>
        private void listBox1_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Set before the early returns, so an entry outside the card array still gets a small
            // non-zero height.
            e.ItemHeight = listBoxItemHeightExtraPixels;
            if (e.Index < 0) { return; }
            if (CloudData.cloud_cards == null)
            {
                Close();
                return;
            }
            if (e.Index > CloudData.cloud_cards.Length - 1) { return; }

            if (CloudData.cloud_cards[e.Index].valid)
            {
                if ((CloudData.cloud_cards[e.Index].tokenFlags & (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED) == (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED)
                {
                    e.ItemHeight = lbCardList.Font.Height * 7;
                }
                else
                {
                    e.ItemHeight = lbCardList.Font.Height * 5;
                }
            }
            else
            {
                e.ItemHeight = lbCardList.Font.Height * 4;
            }
            e.ItemHeight += listBoxItemHeightExtraPixels;
        }

        /// <summary>
        /// A right click selects the entry under the pointer before the context menu opens, so
        /// Opening and the menu handlers act on that card. Over empty space IndexFromPoint gives
        /// -1, which clears the selection, and Opening then cancels the menu.
        /// </summary>
        private void lbCardList_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            lbCardList.SelectedIndex = lbCardList.IndexFromPoint(e.X, e.Y);
        }

        /// <summary>
        /// The entries are drawn to fit the list width, so they are repainted once a resize is
        /// finished.
        /// </summary>
        private void CardListForm_ResizeEnd(object sender, EventArgs e)
        {
            lbCardList.Refresh();
        }

        /// <summary>
        /// Works out the menu in layers. Every item starts available, the certificate import is
        /// hidden by its global switch, and then per-profile Config switches hide items for 'C' and
        /// 'Q' cards. Last, the token flags override the result: an initialized login card loses
        /// initialization, an uninitialized one keeps only initialization, and a card without login
        /// loses all PIN, PUK and init items. If nothing is left, the menu is cancelled and a
        /// message is shown.
        /// </summary>
        private void pmCardMenu_Opening(object sender, CancelEventArgs e)
        {
            // Cancelling stops the menu from opening when no card is selected. It also guards the
            // cloud_cards indexing below.
            if (lbCardList.SelectedIndex < 0)
            {
                e.Cancel = true;
                return;
            }

            if (CloudData.cloud_cards[lbCardList.SelectedIndex].valid == false)
            {
                e.Cancel = true; // Doesn't open the context menu strip.
                MessageBox.Show(MainForm.texts.GetString("ManageCardExpired", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The texts are loaded at each opening, so the menu follows the current culture in
            // MainForm.ci.
            tsChangePin.Text = MainForm.texts.GetString("ChangePin", MainForm.ci);
            tsResetPin.Text = MainForm.texts.GetString("ResetPin", MainForm.ci);
            tsChangePuk.Text = MainForm.texts.GetString("ChangePuk", MainForm.ci);
            tsInitCard.Text = MainForm.texts.GetString("InitCard", MainForm.ci);
            tsGenPKCS10.Text = MainForm.texts.GetString("GeneratePKCS10", MainForm.ci);
            tsImportCert.Text = MainForm.texts.GetString("StoreCertificate", MainForm.ci);
            tsDeletePKCS10.Text = MainForm.texts.GetString("DeletePKCS10", MainForm.ci);

            tsChangePin.Available = true;
            tsResetPin.Available = true;
            tsChangePuk.Available = true;
            tsInitCard.Available = true;
            tsGenPKCS10.Available = true;
            tsDeletePKCS10.Available = true;
            tsImportCert.Available = true;

            if (Config.GetUIShowCertImport() == false)
            {
                tsImportCert.Available = false;
            }

            switch (CloudData.cloud_cards[lbCardList.SelectedIndex].profileType)
            {
                case 'C':
                    if (Config.GetUIShowCCardChangePin() == false)
                    {
                        tsChangePin.Available = false;
                    }
                    if (Config.GetUIShowCCardResetPin() == false)
                    {
                        tsResetPin.Available = false;
                    }
                    if (Config.GetUIShowCCardChangePuk() == false)
                    {
                        tsChangePuk.Available = false;
                    }
                    if (Config.GetUIShowCCardInit() == false)
                    {
                        tsInitCard.Available = false;
                    }
                    if (Config.GetUIShowCCertGenerateRequest() == false)
                    {
                        tsGenPKCS10.Available = false;
                    }
                    if (Config.GetUIShowCCertDeleteRequests() == false)
                    {
                        tsDeletePKCS10.Available = false;
                    }
                    break;
                case 'Q':
                    if (Config.GetUIShowQCardChangePin() == false)
                    {
                        tsChangePin.Available = false;
                    }
                    if (Config.GetUIShowQCardResetPin() == false)
                    {
                        tsResetPin.Available = false;
                    }
                    if (Config.GetUIShowQCardChangePuk() == false)
                    {
                        tsChangePuk.Available = false;
                    }
                    if (Config.GetUIShowQCardInit() == false)
                    {
                        tsInitCard.Available = false;
                    }
                    if (Config.GetUIShowQCertGenerateRequest() == false)
                    {
                        tsGenPKCS10.Available = false;
                    }
                    if (Config.GetUIShowQCertDeleteRequests() == false)
                    {
                        tsDeletePKCS10.Available = false;
                    }
                    break;
                default:
                    break;
            }


            // check for token status
            if ((CloudData.cloud_cards[lbCardList.SelectedIndex].tokenFlags & (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED) == (int)TokenFlagsSarien.CKF_LOGIN_REQUIRED)
            {
                if ((CloudData.cloud_cards[lbCardList.SelectedIndex].tokenFlags & (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED) == (int)TokenFlagsSarien.CKF_TOKEN_INITIALIZED)
                {
                    // remove init from list
                    tsInitCard.Available = false;
                }
                else
                {
                    // card not initialized yet
                    // PIN or PUK can not be changed until card is initialized
                    tsChangePin.Available = false;
                    tsResetPin.Available = false;
                    tsChangePuk.Available = false;
                    tsGenPKCS10.Available = false;
                    tsImportCert.Available = false;
                    tsDeletePKCS10.Available = false;
                }
            }
            else
            {
                tsChangePin.Available = false;
                tsResetPin.Available = false;
                tsChangePuk.Available = false;
                tsInitCard.Available = false;
            }

            // Stays true only when no item is available, and in that case the menu is cancelled.
            // The cast in the loop holds because every item in pmCardMenu is a ToolStripMenuItem.
            bool somethingShowed = true;
            foreach (ToolStripMenuItem item in pmCardMenu.Items)
            {
                if (item.Available) { somethingShowed = false; }
            }
            if (somethingShowed) {
                e.Cancel = true; // Doesn't open the context menu strip.
                MessageBox.Show(MainForm.texts.GetString("ManageCardEmpty", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

        }

        /// <summary>
        /// Opens changePinForm for the selected card only, wrapped in a one-element array. The
        /// second argument (3 here, 2 for reset PIN, 1 for change PUK) is the only difference
        /// between the three PIN/PUK handlers.
        /// </summary>
        private void tsChangePin_Click(object sender, EventArgs e)
        {
            changePinForm changePin = new changePinForm(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] }, 3);
            // currentDialog is pointed at the child dialog while it is open and set back to this
            // form afterwards.
            MainForm.mainFormDialog.currentDialog = changePin;
            switch (changePin.ShowDialog(this))
            {
                // OK reloads the texts and repaints the list so the changed card data appears. It
                // then falls through to the default branch to restore currentDialog.
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;

                // A No result closes this form as well.
                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    // currentDialog is only set back to this form when it is still non-null. If it
                    // was cleared while the child dialog was open, it stays null.
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            // The modal dialog is disposed once it returns, whatever the result was.
            changePin.Dispose();

        }

        private void tsResetPin_Click(object sender, EventArgs e)
        {
            changePinForm resetPin = new changePinForm(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] }, 2);
            MainForm.mainFormDialog.currentDialog = resetPin;
            switch (resetPin.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;

                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            resetPin.Dispose();
        }

        private void tsChangePuk_Click(object sender, EventArgs e)
        {
            changePinForm changePuk = new changePinForm(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] }, 1);
            MainForm.mainFormDialog.currentDialog = changePuk;
            switch (changePuk.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;

                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            changePuk.Dispose();
        }

        /// <summary>
        /// Same pattern as the PIN handlers, but with initCardForm for the selected card. After an
        /// OK the token flags can change, which changes both the drawn height and the menu.
        /// </summary>
        private void tsInitCard_Click(object sender, EventArgs e)
        {
            initCardForm initCard = new initCardForm(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = initCard;
            switch (initCard.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;

                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            initCard.Dispose();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens GeneratePKCS10Form for the selected card, with the same result handling and
        /// currentDialog handover as the other handlers.
        /// </summary>
        private void tsGenPKCS10_Click(object sender, EventArgs e)
        {
            GeneratePKCS10Form genPKCS10 = new GeneratePKCS10Form(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = genPKCS10;
            switch (genPKCS10.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;
                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            genPKCS10.Dispose();
        }

        /// <summary>
        /// Opens DeleteKeysForm for the selected card. Its result is handled the same way as the
        /// other dialogs.
        /// </summary>
        private void tsDeletePKCS10_Click(object sender, EventArgs e)
        {
            DeleteKeysForm deletePkcs10 = new DeleteKeysForm(new SoftcardData[] { CloudData.cloud_cards[lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = deletePkcs10;
            switch (deletePkcs10.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;

                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            deletePkcs10.Dispose();
        }

        private void tsImportCert_Click(object sender, EventArgs e)
        {
            // Unlike the other handlers, StoreCertForm is built without the selected card.
            StoreCertForm storeCert = new StoreCertForm();
            MainForm.mainFormDialog.currentDialog = storeCert;
            switch (storeCert.ShowDialog(this))
            {
                case DialogResult.OK:
                    refreshUi();
                    lbCardList.Refresh();
                    goto default;
                case DialogResult.No: // logout
                    Close();
                    break;
                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                    {
                        MainForm.mainFormDialog.currentDialog = this;
                    }
                    break;
            }
            storeCert.Dispose();
        }
    }
}
