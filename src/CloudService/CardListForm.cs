/*
 * Shows the valid cloud cards as owner-drawn, variable-height entries in a list box and offers a
 * right-click menu of card-management dialogs for the selected card. setCardList filters
 * CloudData.cloud_cards into sCards, which is then added to the list box, so list position i and
 * sCards[i] are the same card; the draw, measure, menu and click handlers all index sCards by that
 * position. MeasureItem gives each card one font-height row per text line it will draw, and
 * DrawItem lays out a bold header, a label column and a value column on those rows. The Opening
 * handler decides which menu items a card offers from Config switches and the card's token flags.
 * Each item opens a modal dialog that is tracked in MainForm.mainFormDialog.currentDialog while it
 * is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CloudService
{
    public partial class CardListForm : Form
    {
        /// <summary>
        /// Cards currently listed, in the same order as lbCardList.Items; setCardList rebuilds it,
        /// and every handler indexes it by list position.
        /// </summary>
        SoftcardData[] sCards;
        /// <summary>
        /// Mirror of the checkbox state; setCardList reads it to decide whether to drop cards that
        /// have no unexpired certificate.
        /// </summary>
        bool bHideCardsWithNoCerts;
        /// <summary>
        /// Padding in pixels added to each measured item height and taken back off the header
        /// rectangle in DrawItem; the constructor's ItemHeight uses it too, so the tallest item and
        /// ItemHeight agree.
        /// </summary>
        private int listBoxItemHeightExtraPixels = 12;

        public CardListForm()
        {
            InitializeComponent();

            // Mono scrolls this list in steps of ItemHeight, so it is set to the tallest item
            // (7 rows, see MeasureItem); otherwise only the first cards can be reached. MeasureItem
            // still sets each item's own height.
            lbCardList.ItemHeight = lbCardList.Font.Height * 7 + listBoxItemHeightExtraPixels;

            // The stored setting is loaded before the list is built so that setCardList below
            // filters with it.
            this.bHideCardsWithNoCerts = Config.getHideCardsWithNoCerts();

            // The designer leaves the box unchecked, so when the stored value is true this
            // assignment raises CheckedChanged, whose handler rebuilds the list and writes the
            // same value back to Config.
            this.cbHideCardsWithNoCerts.Checked = this.bHideCardsWithNoCerts;

            this.setCardList();

            // Clear removes the placeholder strings added in InitializeComponent, and any items
            // the CheckedChanged handler added, so that the items match sCards one to one.
            lbCardList.Items.Clear(); lbCardList.Items.AddRange(this.sCards);
            // Replaces the designer texts, including the close button's, with localized ones.
            refreshUi();

            DialogResult = DialogResult.OK;
        }

        private void setCardList()
        {
            List<SoftcardData> filteredSCards = new List<SoftcardData>();

            // A null cloud_cards yields an empty list, which also removes the context menu below.
            if (CloudData.cloud_cards != null)
            {
                for (int i = 0; i < CloudData.cloud_cards.Length; i++)
                {
                    SoftcardData sCard = CloudData.cloud_cards[i];

                    // Cards whose valid flag is false are never listed, whatever the checkbox
                    // says.
                    if (sCard.valid)
                    {
                        if (this.bHideCardsWithNoCerts)
                        {
                            // Only 0 or 1 matters here: the loop stops at the first certificate
                            // that converts and has not yet expired.
                            int validCertificates = 0;
                            if (sCard.certificates != null)
                            {
                                foreach (string certEntry in sCard.certificates)
                                {
                                    // Entries that convert to null are skipped rather than
                                    // counted.
                                    X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certEntry);
                                    if (cert != null)
                                    {
                                        // NotAfter is compared with the local current time, and a
                                        // certificate ending exactly now still counts. Example:
                                        // with an expired entry followed by one that is still
                                        // valid, the first is passed over and the second sets the
                                        // count to 1 and ends the loop.
                                        if (cert.NotAfter.CompareTo(DateTime.Now) >= 0)
                                        {
                                            validCertificates += 1;
                                            break;
                                        }
                                    }
                                }
                            }
                            // While hiding is on, a card whose certificates are null, all
                            // unconvertible or all expired is dropped.
                            if (validCertificates == 0)
                            {
                                continue;
                            }
                        }
                        filteredSCards.Add(sCard);
                    }
                }
            }
            sCards = filteredSCards.ToArray();
            // With no cards there is nothing to manage, so right-clicking shows no menu; otherwise
            // the designer's menu is reattached.
            if (filteredSCards.Count == 0)
            {
                lbCardList.ContextMenuStrip = null;
            }
            else
            {
                lbCardList.ContextMenuStrip = pmCardMenu;
            }
        }

        private void refreshUi()
        {
            // Every text comes from MainForm.texts for culture MainForm.ci; the menu item texts
            // are set separately each time the menu opens.
            Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lTitle.Text = MainForm.texts.GetString("CardList", MainForm.ci);
            lRightClickInfo.Text = MainForm.texts.GetString("CardListRightClickInfoText", MainForm.ci);
            cbHideCardsWithNoCerts.Text = MainForm.texts.GetString("HideCardsWithNoCerts", MainForm.ci);
            bClose.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
        }

        private void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The background and selection highlight are drawn before any early return, so an item
            // that is not drawn is still cleared.
            e.DrawBackground();

            if (e.Index < 0) return;

            // If the cloud card data is gone, the form closes itself and draws nothing.
            if (CloudData.cloud_cards == null)
            {
                Close();
                return;
            }

            // Guards against the list holding more items than sCards.
            if (e.Index > sCards.Length - 1)
            {
                return;
            }

            // Counts every certificate entry, expired or not, unlike the filter in setCardList.
            int certAmount = 0;
            if (sCards[e.Index].certificates != null)
            {
                certAmount = sCards[e.Index].certificates.Count;
            }

            // Header area: inset 4 px left and right and 3 px from the top, with its height
            // reduced by the padding.
            Rectangle rect = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 3, e.Bounds.Width - 8, e.Bounds.Height - listBoxItemHeightExtraPixels);
            string sText = sCards[e.Index].getCardNoUserFriendly();

            if (sCards[e.Index].newCard == true)
            {
                sText = sText + " " + MainForm.texts.GetString("NewCardText", MainForm.ci);
            }

            // The bold font is created on each draw and disposed once the header is drawn.
            Font boldFont = new Font(e.Font, FontStyle.Bold);

            if (sCards[e.Index].newCard == true)
            {
                // New cards get their header in SoftcardData.newColor, other cards in the window
                // text colour.
                using (SolidBrush newBrush = new SolidBrush(SoftcardData.newColor))
                {
                    e.Graphics.DrawString(sText, boldFont, newBrush, rect);
                }
            }
            else
            {
                e.Graphics.DrawString(sText, boldFont, System.Drawing.SystemBrushes.WindowText, rect);
            }
            boldFont.Dispose();

            // The label column starts 4 px lower and 12 px further right than the header.
            rect.Y += 4;
            rect.X = rect.X + 12;
            rect.Width = rect.Width - 12;

            // The leading newline leaves row 0 for the header, so rows 1 to 3 hold the name, type
            // and expiry labels. Rows 4 to 6 depend on the flags below and must line up with the
            // value column's rows and with the row count in MeasureItem.
            sText = "\n" + MainForm.texts.GetString("CardLabel", MainForm.ci) + "\n" +
                MainForm.texts.GetString("CardType", MainForm.ci) + "\n" +
                MainForm.texts.GetString("CardValidTo", MainForm.ci);

            if (sCards[e.Index].valid)
            {
                // Login-needed cards get either certificate, PUK and PIN rows (personalized) or a
                // single not-initialized note; cards without that flag get only the certificate
                // row. Cards that are not valid stop at row 3.
                if ((sCards[e.Index].tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
                {
                    if ((sCards[e.Index].tokenFlags & SoftcardData.TOKEN_PERSONALIZED) == SoftcardData.TOKEN_PERSONALIZED)
                    {
                        sText = sText + "\n" + MainForm.texts.GetString("CertAmount", MainForm.ci) + "\n";
                        sText = sText + MainForm.texts.GetString("PukStatus", MainForm.ci) + "\n" + MainForm.texts.GetString("PinStatus", MainForm.ci);
                    }
                    else
                    {
                        sText = sText + "\n" + MainForm.texts.GetString("CardNotInitializedYet", MainForm.ci);
                    }
                }
                else
                {
                    sText = sText + "\n" + MainForm.texts.GetString("CertAmount", MainForm.ci);
                }
            }

            e.Graphics.DrawString(sText, e.Font, System.Drawing.SystemBrushes.WindowText, rect);

            // The value column is placed past the measured width of the PukStatus label plus 32
            // px. Example: a label 70 px wide puts the values 102 px right of the label column.
            SizeF textSize = e.Graphics.MeasureString(MainForm.texts.GetString("PukStatus", MainForm.ci), e.Font);

            rect.X = rect.X + 8 + (int)textSize.Width + 8 + 8 + 8;
            rect.Width = rect.Width - (8 + (int)textSize.Width + 8 + 8 + 8);

            // Value rows mirror the label rows: row 0 blank, then the name, the type, the expiry
            // date and the counters.
            sText = "\n";

            // Cards without a user name show the localized default name.
            if (sCards[e.Index].userName == null)
            {
                sText += MainForm.texts.GetString("DefaultCardName", MainForm.ci);
            }
            else
            {
                sText += sCards[e.Index].userName;
            }

            // 'C' and 'Q' get localized type names; any other profile character is shown as it is.
            switch (sCards[e.Index].profileType)
            {
                case 'C':
                    {
                        sText = sText + "\n" + MainForm.texts.GetString("CardTypeC", MainForm.ci);
                        break;
                    }
                case 'Q':
                    {
                        sText = sText + "\n" + MainForm.texts.GetString("CardTypeQ", MainForm.ci);
                        break;
                    }
                default:
                    {
                        sText = sText + "\n" + sCards[e.Index].profileType.ToString();
                        break;
                    }
            }

            sText = sText + "\n" + sCards[e.Index].validTo;

            // Set when a counter is 0; checked after the values are drawn, to add the red marker.
            bool pukIsLocked = false;
            bool pinIsLocked = false;

            if (sCards[e.Index].valid)
            {
                if ((sCards[e.Index].tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
                {
                    if ((sCards[e.Index].tokenFlags & SoftcardData.TOKEN_PERSONALIZED) == SoftcardData.TOKEN_PERSONALIZED)
                    {
                        // Counters are shown as count / maximum; for example, puk_count 0 with
                        // max_puk_count 5 gives "0 / 5" and marks the PUK row as locked.
                        sText = sText + "\n" + certAmount.ToString() + " / " + sCards[e.Index].max_key_count.ToString() + "\n";
                        sText = sText + sCards[e.Index].puk_count.ToString() + " / " + sCards[e.Index].max_puk_count.ToString();
                        if (sCards[e.Index].puk_count == 0) pukIsLocked = true;
                        sText = sText + "\n" + sCards[e.Index].pin_count.ToString() + " / " + sCards[e.Index].max_pin_count.ToString();
                        if (sCards[e.Index].pin_count == 0) pinIsLocked = true;
                    }
                }
                else
                {
                    // Cards without the login flag have only the certificate counter, on row 4.
                    sText = sText + "\n" + certAmount.ToString() + " / " + sCards[e.Index].max_key_count.ToString();
                }
            }
            else
            {
                // A card that is not valid gets an expiry note appended to its expiry-date row and
                // no counter rows.
                sText = sText + " (" + MainForm.texts.GetString("CardExpired", MainForm.ci) + ")";
            }

            // NoWrap keeps each value on one line, so a long value cannot push later values out of
            // line with their labels.
            StringFormat noWrap = new StringFormat(StringFormatFlags.NoWrap);
            e.Graphics.DrawString(sText, e.Font, System.Drawing.SystemBrushes.WindowText, rect, noWrap);

            // The lock marker is drawn one measured "0 / 0  " width further right, beside the
            // counter.
            textSize = e.Graphics.MeasureString("0 / 0  ", e.Font);
            rect.X = rect.X + (int)textSize.Width;
            rect.Width = rect.Width - (int)textSize.Width;

            if (pukIsLocked)
            {
                // Five newlines place the marker on row 5, the PUK row; the PIN marker below uses
                // six newlines to reach row 6.
                e.Graphics.DrawString("\n\n\n\n\n (" + MainForm.texts.GetString("Locked", MainForm.ci) + ")", e.Font, Brushes.Red, rect, noWrap);
            }

            if (pinIsLocked)
            {
                e.Graphics.DrawString("\n\n\n\n\n\n (" + MainForm.texts.GetString("Locked", MainForm.ci) + ")", e.Font, Brushes.Red, rect, noWrap);
            }
            noWrap.Dispose();

            // A separator is drawn along the bottom pixel of every item except the last.
            if (e.Index < sCards.Length - 1)
            {
                e.Graphics.DrawLine(SystemPens.ScrollBar, new Point(e.Bounds.X + 4, e.Bounds.Y + e.Bounds.Height - 1),
                    new Point(e.Bounds.X + e.Bounds.Width - 8, e.Bounds.Y + e.Bounds.Height - 1));
            }
        }

        private void listBox1_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Height used when the item cannot be measured: the padding alone.
            e.ItemHeight = listBoxItemHeightExtraPixels;

            if (e.Index < 0) return;

            // Same null check as in DrawItem: the form closes and the item keeps the padding
            // height.
            if (CloudData.cloud_cards == null)
            {
                Close();
                return;
            }

            if (e.Index > sCards.Length - 1)
            {
                return;
            }

            // Row counts match what DrawItem draws: 7 rows for login-needed cards, 5 for other
            // valid cards, 4 for cards that are not valid. Example with a 13 px font: 7 × 13 + 12
            // = 103, 5 × 13 + 12 = 77 and 4 × 13 + 12 = 64 pixels.
            if (sCards[e.Index].valid == true)
            {
                if ((sCards[e.Index].tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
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

        private void lbCardList_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-click selects the item under the pointer before the menu opens, so the
            // Opening and click handlers act on that card. A click below the last item yields -1
            // and clears the selection, which makes Opening cancel.
            if (e.Button == MouseButtons.Right)
            {
                lbCardList.SelectedIndex = lbCardList.IndexFromPoint(e.X, e.Y);
            }
        }

        private void CardListForm_ResizeEnd(object sender, EventArgs e)
        {
            // Item layout uses e.Bounds, so every item is redrawn to fit the new width.
            lbCardList.Refresh();
        }

        private void pmCardMenu_Opening(object sender, CancelEventArgs e)
        {
            // With no selection there is no target card, so the menu is not shown.
            if (lbCardList.SelectedIndex == -1)
            {
                e.Cancel = true;
                return;
            }

            // A card that is not valid cannot be managed; the menu is cancelled and a message is
            // shown instead.
            if (sCards[lbCardList.SelectedIndex].valid == false)
            {
                e.Cancel = true;

                System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("ManageCardExpired", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                return;
            }

            // The texts are localized again on each opening.
            tsChangePin.Text = MainForm.texts.GetString("ChangePin", MainForm.ci);
            tsResetPin.Text = MainForm.texts.GetString("ResetPin", MainForm.ci);
            tsChangePuk.Text = MainForm.texts.GetString("ChangePuk", MainForm.ci);
            tsInitCard.Text = MainForm.texts.GetString("InitCard", MainForm.ci);
            tsGenPKCS10.Text = MainForm.texts.GetString("GeneratePKCS10", MainForm.ci);
            tsImportCert.Text = MainForm.texts.GetString("StoreCertificate", MainForm.ci);
            tsDeletePKCS10.Text = MainForm.texts.GetString("DeletePKCS10", MainForm.ci);

            // Every item is made available first because an earlier opening for another card may
            // have hidden some; the checks below only ever hide items.
            tsChangePin.Available = true;
            tsResetPin.Available = true;
            tsChangePuk.Available = true;
            tsInitCard.Available = true;
            tsGenPKCS10.Available = true;
            tsDeletePKCS10.Available = true;
            tsImportCert.Available = true;

            // Certificate import has one setting for all profile types.
            if (Config.getUIShowCertImport() == false)
            {
                tsImportCert.Available = false;
            }

            // Each other action has its own switch for 'C' and for 'Q'; cards with any other
            // profile type keep all of these items at this point.
            switch (sCards[lbCardList.SelectedIndex].profileType)
            {
                case 'C':
                    {
                        if (Config.getUIShowCCardChangePin() == false)
                        {
                            tsChangePin.Available = false;
                        }
                        if (Config.getUIShowCCardResetPin() == false)
                        {
                            tsResetPin.Available = false;
                        }
                        if (Config.getUIShowCCardChangePuk() == false)
                        {
                            tsChangePuk.Available = false;
                        }
                        if (Config.getUIShowCCardInit() == false)
                        {
                            tsInitCard.Available = false;
                        }
                        if (Config.getUIShowCCertGenerateRequest() == false)
                        {
                            tsGenPKCS10.Available = false;
                        }
                        if (Config.getUIShowCCertDeleteRequests() == false)
                        {
                            tsDeletePKCS10.Available = false;
                        }

                        break;
                    }
                case 'Q':
                    {
                        if (Config.getUIShowQCardChangePin() == false)
                        {
                            tsChangePin.Available = false;
                        }
                        if (Config.getUIShowQCardResetPin() == false)
                        {
                            tsResetPin.Available = false;
                        }
                        if (Config.getUIShowQCardChangePuk() == false)
                        {
                            tsChangePuk.Available = false;
                        }
                        if (Config.getUIShowQCardInit() == false)
                        {
                            tsInitCard.Available = false;
                        }
                        if (Config.getUIShowQCertGenerateRequest() == false)
                        {
                            tsGenPKCS10.Available = false;
                        }
                        if (Config.getUIShowQCertDeleteRequests() == false)
                        {
                            tsDeletePKCS10.Available = false;
                        }

                        break;
                    }
            }


            // Token flags then narrow the menu: a personalized login-needed card loses only
            // initialization, an unpersonalized one keeps only initialization, and a card without
            // the login flag loses the PIN, PUK and initialization items and keeps whichever
            // certificate items Config allows.
            if ((sCards[lbCardList.SelectedIndex].tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED)
            {
                if ((sCards[lbCardList.SelectedIndex].tokenFlags & SoftcardData.TOKEN_PERSONALIZED) == SoftcardData.TOKEN_PERSONALIZED)
                {
                    tsInitCard.Available = false;
                }
                else
                {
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

            // If the settings and flags leave no item available, opening is cancelled and a
            // message is shown.
            bool nothingAvailable = true;
            foreach (ToolStripItem item in pmCardMenu.Items)
            {
                if (item.Available) nothingAvailable = false;
            }

            if (nothingAvailable)
            {
                e.Cancel = true;

                System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("ManageCardEmpty", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                return;
            }
        }

        /// <summary>
        /// The child dialog is tracked as the current dialog while open. OK redraws the list, whose
        /// items are the same card objects the dialog was given. No closes this window as well. Any
        /// other result, and OK after its redraw, hands tracking back to this window unless it was
        /// cleared meanwhile. The closed dialog is then disposed. The other menu handlers below
        /// follow the same pattern.
        /// </summary>
        private void tsChangePin_Click(object sender, EventArgs e)
        {
            // The menu opens only when a card is selected, so SelectedIndex is a valid index into
            // sCards here. The integer argument is what differs between the three ChangePinForm
            // handlers.
            ChangePinForm changePinForm = new ChangePinForm(new SoftcardData[] { this.sCards[this.lbCardList.SelectedIndex] }, 3);
            MainForm.mainFormDialog.currentDialog = changePinForm;
            // ShowDialog blocks until the child closes, and its result picks the branch.
            switch (changePinForm.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        // C# does not let one case fall through into the next, so goto default
                        // reuses the tracking step after the redraw.
                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            // The dialog is disposed after the switch in every branch, including after this window
            // has been closed.
            changePinForm.Dispose();
        }

        private void tsResetPin_Click(object sender, EventArgs e)
        {
            // Same dialog class as the PIN change, with argument 2.
            ChangePinForm changePinForm = new ChangePinForm(new SoftcardData[] { this.sCards[this.lbCardList.SelectedIndex] }, 2);
            MainForm.mainFormDialog.currentDialog = changePinForm;
            switch (changePinForm.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            changePinForm.Dispose();
        }

        private void tsChangePuk_Click(object sender, EventArgs e)
        {
            // Same dialog class again, with argument 1.
            ChangePinForm changePinForm = new ChangePinForm(new SoftcardData[] {this.sCards[this.lbCardList.SelectedIndex]}, 1);
            MainForm.mainFormDialog.currentDialog = changePinForm;
            switch (changePinForm.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            changePinForm.Dispose();
        }

        private void tsInitCard_Click(object sender, EventArgs e)
        {
            // The Opening handler leaves this item available only for login-needed cards without
            // the personalized flag.
            InitCardForm initCardForm = new InitCardForm(new SoftcardData[] { this.sCards[this.lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = initCardForm;
            switch (initCardForm.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            initCardForm.Dispose();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsGenPKCS10_Click(object sender, EventArgs e)
        {
            // Certificate-request dialog for the selected card.
            GeneratePKCS10Form gpcs10Form = new GeneratePKCS10Form(new SoftcardData[] { this.sCards[this.lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = gpcs10Form;
            switch (gpcs10Form.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            gpcs10Form.Dispose();
        }

        private void tsDeletePKCS10_Click(object sender, EventArgs e)
        {
            // Deletion dialog for the selected card.
            DeleteKeysForm deleteKeysForm = new DeleteKeysForm(new SoftcardData[] { this.sCards[this.lbCardList.SelectedIndex] });
            MainForm.mainFormDialog.currentDialog = deleteKeysForm;
            switch (deleteKeysForm.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    };
            }
            deleteKeysForm.Dispose();
        }

        private void tsImportCert_Click(object sender, EventArgs e)
        {
            // Unlike the other actions, this dialog is not given the selected card.
            StoreCertForm scf = new StoreCertForm();
            MainForm.mainFormDialog.currentDialog = scf;
            switch (scf.ShowDialog(this))
            {
                case DialogResult.OK:
                    {
                        refreshUi();
                        this.lbCardList.Refresh();

                        goto default;
                    }
                case DialogResult.No:
                    {
                        Close();

                        break;
                    }
                default:
                    {
                        if (MainForm.mainFormDialog.currentDialog != null)
                        {
                            MainForm.mainFormDialog.currentDialog = this;
                        }
                        break;
                    }
            }
            scf.Dispose();
        }

        private void cbHideCardsWithNoCerts_CheckedChanged(object sender, EventArgs e)
        {
            // The new state is saved to Config at once, so it is also what the constructor reads
            // the next time the form is created.
            this.bHideCardsWithNoCerts = this.cbHideCardsWithNoCerts.Checked;
            Config.setHideCardsWithNoCerts(this.bHideCardsWithNoCerts);
            // Items are cleared before setCardList replaces sCards, then re-added from it, which
            // keeps list positions aligned with sCards; clearing also drops the current selection.
            lbCardList.Items.Clear();
            this.setCardList();
            lbCardList.Items.AddRange(this.sCards);
        }
    }
}
