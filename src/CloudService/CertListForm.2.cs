/*
 * Shows a dialog that lists every certificate held by the cards in CloudData.cloud_cards, with one
 * owner-drawn list entry per certificate. The constructor builds the controls, fillData turns each
 * card's PEM strings into CertData records, and refreshUi sets the localized texts. MeasureItem
 * gives each entry seven text lines of height, and DrawItem paints labels on the left with values
 * beside them, colouring the validity line through getCertificateValidityBrush. A right click
 * selects the entry under the cursor and opens a menu to show or delete that certificate; a
 * successful delete refills the list.
 */
namespace cloudService
{

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;

    /**
     * Dialog listujący certyfikaty na wszystkich dostępnych kartach.
     */
    public class CertListForm : System.Windows.Forms.Form
    {


        /**
         * Czy certyfikat jest ważny?
         */
        private Brush getCertificateValidityBrush(X509Certificate2 cert)
        {

            // Starts with the stock text brush, and each branch below replaces it with a newly
            // created brush, so the caller must dispose any result other than
            // SystemBrushes.WindowText.
            Brush b = SystemBrushes.WindowText;
            // The tests run in order: expired, then not yet valid, then expiring within 30 days.
            // For example, a certificate already in force whose NotAfter is 10 days ahead fails
            // the first two tests and matches the third.
            if (cert.NotAfter.CompareTo(System.DateTime.Now) < 0)
            {
                // cert not valid
                b = new SolidBrush(Color.Red);
            }
            else if (cert.NotBefore.CompareTo(System.DateTime.Now) > 0)
            {
                // cert not valid yet
                b = new SolidBrush(Color.FromArgb(0xff,0x64,0x00));
            }
            else if (cert.NotAfter.CompareTo(System.DateTime.Now.Add(new System.TimeSpan(30, 0, 0, 0))) < 0)
            {
                // cert will expire in 30 days
                b = new SolidBrush(Color.FromArgb(0xff, 0x64, 0x00));
            }
            return b;

        }

        /**
         * Odświeżenie dnaych listy z modułu chmurowego.
         */
        private void fillData()
        {

            // Clearing first removes the entries set in InitializeComponent and any earlier fill,
            // so a refill after a delete starts from an empty list.
            lbCertList.Items.Clear();

            // With no card data the list stays empty.
            if (CloudData.cloud_cards == null)
                return;

            // All records are collected first and then added with a single AddRange.
            List<CertData> certDataList = new List<CertData>();

            // grupowanie certyfikatów w rozbiciu na kartę i typ (podpis, szyfrowanie)
            foreach (SoftcardData card in CloudData.cloud_cards)
            {
                // Cards without a certificate array add no entries.
                if (card.certificates == null)
                    continue;

                foreach (string certPem in card.certificates)
                {

                    CertData cd = new CertData();
                    cd.cardNr = card.nr;
                    cd.cardLabel = card.userName;
                    cd.cardType = card.profileType;
                    // A card counts as PIN-locked when bit value 4 of tokenFlags is set and
                    // pin_count is zero. tsDeleteCert_Click repeats this test on card data it
                    // fetches again by number.
                    if ((card.tokenFlags & 4) == 4 && card.pin_count == 0)
                        cd.pinLocked = true;
                    else
                        cd.pinLocked = false;
                    // The PEM text is kept alongside the parsed certificate because DeleteCertForm
                    // takes the PEM.
                    cd.certPem = certPem;
                    cd.cert = CloudData.X509CertificatePem2Obj(certPem);
                    // The numeric code stored here selects the type label in lbCertList_DrawItem.
                    cd.certType = CloudData.getCertType(cd.cert);
                    certDataList.Add(cd);

                }
            }

            // przepisanie danych do wyświetlenia w GUI:
            lbCertList.Items.AddRange(certDataList.ToArray());

        }

        /**
         * Odświeżenie tekstów (internacjonalizacja).
         */
        private void refreshUi()
        {
            // Each text is looked up by key for culture MainForm.ci and replaces the placeholder
            // text set in InitializeComponent.
            Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lTitle.Text = MainForm.texts.GetString("CertList", MainForm.ci);
            lRightClickInfo.Text = MainForm.texts.GetString("CertListRightClickInfoText", MainForm.ci);
            bClose.Text = MainForm.texts.GetString("MMenuEnd", MainForm.ci);
        }

        /**
         * Obsługa przycisku zamknięcia okienka.
         */
        private void bClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /**
         * Obsługa prawego przycisku myszki - wybranie elementu listy.
         */
        private void lbCertList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            if (e.Button != MouseButtons.Right)
                return;

            // Below the last entry, IndexFromPoint returns -1, which clears the selection, so
            // pmCertMenu_Opening then cancels the menu.
            lbCertList.SelectedIndex = lbCertList.IndexFromPoint(e.X,e.Y);

        }

        /**
         * Obsługa zmiany rozmiaru. Przerysowuje zawartość listy.
         */
        private void CertListForm_ResizeEnd(object sender, System.EventArgs e)
        {
            // Repainting after a resize lets DrawItem lay out and clip the text again for the new
            // width.
            lbCertList.Refresh();
        }

        /**
         * Metoda rysująca danej listy.
         */
        private void lbCertList_DrawItem(object sender, DrawItemEventArgs e)
        {

            // The background is drawn before the index check, so the -1 index an empty list can
            // request still gets painted.
            e.DrawBackground();

            if (e.Index < 0)
                return;

            // If the card data is gone, the dialog closes instead of painting the entry.
            if (CloudData.cloud_cards == null)
            {
                Close();
                return;
            }

            // Insets the entry by 4 px on the left and right and by 3 px at the top and bottom.
            // For example, bounds (0,0,565,99) become (4,3,557,93).
            Rectangle newBounds = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 3, e.Bounds.Width - 8, e.Bounds.Height - 6);
            string txt = "";
            // Seven label lines, one for each value line drawn to their right.
            txt += MainForm.texts.GetString("CertOwner", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CertType", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CertSerialNo", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CertIssuer", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CertValidity", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CertPublicKey", MainForm.ci) + "\n";
            txt += MainForm.texts.GetString("CardNo", MainForm.ci);
            e.Graphics.DrawString(txt, e.Font, SystemBrushes.WindowText, newBounds);

            // wypisanie właściciela certyfikatu (O, CN)
            SizeF descrSize = e.Graphics.MeasureString(txt, e.Font);
            // The value column starts 32 px past the label block. For example, a label block 90 px
            // wide moves X right by 122 and shrinks Width by 122.
            newBounds.X += (int)descrSize.Width + 32;
            newBounds.Width -= (int)descrSize.Width + 32;
            Font boldFont = new Font(e.Font, FontStyle.Bold);
            StringFormat noWrap = new StringFormat(StringFormatFlags.NoWrap);
            // The owner goes on line one in bold. With NoWrap, a long subject is clipped instead
            // of pushing the lines below out of step with the labels.
            e.Graphics.DrawString(CloudData.getCertSubject(((CertData)lbCertList.Items[e.Index]).cert), boldFont, SystemBrushes.WindowText, newBounds, noWrap);
            boldFont.Dispose();

            // The leading newline skips the owner line, so the type lands on line two. A certType
            // outside 0–4 leaves that line blank.
            txt = "\n";
            switch (((CertData)lbCertList.Items[e.Index]).certType)
            {
                case 1:
                    txt += MainForm.texts.GetString("CertTypeQ", MainForm.ci);
                    break;
                case 2:
                    txt += MainForm.texts.GetString("CertTypeNQ", MainForm.ci);
                    break;
                case 3:
                    txt += MainForm.texts.GetString("CertTypeQSeal", MainForm.ci);
                    break;
                case 4:
                    txt += MainForm.texts.GetString("CertTypeQNatural", MainForm.ci);
                    break;
                case 0:
                    txt += MainForm.texts.GetString("CertTypeUnknown", MainForm.ci);
                    break;
            }
            txt += "\n";
            txt += CloudData.getCertSerialNo(((CertData)lbCertList.Items[e.Index]).cert) + "\n";
            txt += CloudData.getCertIssuer(((CertData)lbCertList.Items[e.Index]).cert) + "\n";
            // The empty line keeps space for the validity value, which is drawn separately in its
            // own colour.
            txt += "\n";
            txt += CloudData.getCertPublicKeyInfo(((CertData)lbCertList.Items[e.Index]).cert) + "\n";
            // Card line: the readable card number, then the label in brackets if set, then a note
            // if the PIN is locked.
            txt += CloudData.getSoftcardByNr(((CertData)lbCertList.Items[e.Index]).cardNr).getCardNoUserFriendly();

            if (((CertData)lbCertList.Items[e.Index]).cardLabel != null)
                txt += " [" + ((CertData)lbCertList.Items[e.Index]).cardLabel + "]";
            if (((CertData)lbCertList.Items[e.Index]).pinLocked)
                txt += " (" + MainForm.texts.GetString("CardsPinLocked", MainForm.ci) + ")";
            e.Graphics.DrawString(txt, e.Font, SystemBrushes.WindowText, newBounds, noWrap);

            // wypisanie ważności
            txt = "\n" + "\n" + "\n" + "\n" + CloudData.getCertValidity(((CertData)lbCertList.Items[e.Index]).cert);
            // The four newlines put the validity string on line five, next to the CertValidity
            // label.
            Brush validityBrush = getCertificateValidityBrush(((CertData)lbCertList.Items[e.Index]).cert);
            e.Graphics.DrawString(txt, e.Font, validityBrush, newBounds, noWrap);
            // Only the brushes made for a warning colour are the caller's; the stock one must stay.
            if (validityBrush != SystemBrushes.WindowText)
                validityBrush.Dispose();
            noWrap.Dispose();

            // linia oddzielająca:
            if (e.Index < lbCertList.Items.Count - 1)
            {
                // A separator goes on the bottom pixel row of every entry except the last.
                e.Graphics.DrawLine(
                    SystemPens.ScrollBar,
                    new Point(e.Bounds.X + 4, e.Bounds.Y + e.Bounds.Height - 1),
                    new Point(e.Bounds.X + e.Bounds.Width - 8, e.Bounds.Y + e.Bounds.Height - 1));
            }
        }

        /**
         * Trzeba rozciągnąć elementy, żeby się zmieściły.
         */
        private void lbCertList_MeasureItem(object sender, MeasureItemEventArgs e)
        {

            // The height is seven font lines plus the extra pixels. For example, with a font
            // height of 13, the entry is 13*7+8 = 99 px.
            e.ItemHeight = this.lbCertList.Font.Height * 7 + listBoxItemHeightExtraPixels;

            if (CloudData.cloud_cards == null)
            {
                // The card data is checked here too, so the dialog closes when it has gone.
                Close();
            }

        }

        /**
         * Trzeba dopasować wyświetlane menu dla prawego przycisku myszy
         * (o ile aktywny jest jakiś element listy).
         */
        private void pmCertMenu_Opening(object sender, CancelEventArgs e)
        {

            // The menu is cancelled when nothing is selected, for example after a right click on
            // empty space below the entries.
            if (lbCertList.SelectedIndex < 0)
            {
                e.Cancel = true;
                return;
            }

            tsShowCert.Text = MainForm.texts.GetString("ShowCertificate", MainForm.ci);
            tsDeleteCert.Text = MainForm.texts.GetString("CertDelete", MainForm.ci);

            // The delete item is made visible again on each opening, because Available keeps its
            // value from the previous opening. For card types 'C' and 'Q', Config can hide it; for
            // any other type, it stays visible.
            tsDeleteCert.Available = true;
            switch (((CertData)lbCertList.Items[lbCertList.SelectedIndex]).cardType) {
                case 'C':
                    if (!Config.GetUIShowCCertDelete()) {
                        tsDeleteCert.Available = false;
                    }
                    break;
                case 'Q':
                    if (!Config.GetUIShowQCertDelete()) {
                        tsDeleteCert.Available = false;
                    }
                    break;
                default:
                    break;
            }

        }

        /**
         * Pokazanie certyfikatu w ramach Windowsa.
         */
        private void tsShowCert_Click(object sender, System.EventArgs e)
        {

            if (lbCertList.SelectedIndex < 0)
                return;

            // Handle makes this form the owner of the certificate window.
            X509Certificate2UI.DisplayCertificate(((CertData)lbCertList.Items[lbCertList.SelectedIndex]).cert, Handle);

        }

        /**
         * Wyświetlenie certyfikatu kliknięciem myszki.
         */
        private void lbCertList_DoubleClick(object sender, System.EventArgs e)
        {

            // Reuses the menu handler, which does nothing when no entry is selected.
            tsShowCert_Click(sender, e);

        }

        /**
         * Usunięcie certyfikatu i klucza prywatnego, jeżeli karta jest online.
         */
        private void tsDeleteCert_Click(object sender, System.EventArgs e)
        {

            // Relies on the selection that pmCertMenu_Opening required before the menu could open.
            SoftcardData card = CloudData.getSoftcardByNr(((CertData)lbCertList.Items[lbCertList.SelectedIndex]).cardNr);

            // sprawdź czy karta jest zablokowana
            if ((card.tokenFlags & 4) == 4 && card.pin_count == 0)
            {
                // prawdopodobnie karta ma zablokowany PIN
                // wyświetl komunikat że się nie da
                MessageBox.Show(MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The certificate to delete is identified by its card number and its PEM text.
            DeleteCertForm dcForm = new DeleteCertForm(((CertData)lbCertList.Items[lbCertList.SelectedIndex]).cardNr, ((CertData)lbCertList.Items[lbCertList.SelectedIndex]).certPem);
            // The delete form is recorded as MainForm's current dialog while it is shown modally.
            MainForm.mainFormDialog.currentDialog = dcForm;
            DialogResult res = dcForm.ShowDialog(this);
            dcForm.Dispose();
            // OK refills and relabels the list and then falls through to default with goto. No
            // closes this list as well. Default makes this form the current dialog again, unless
            // that field was set to null meanwhile.
            switch (res)
            {

                case DialogResult.OK:
                    fillData();
                    refreshUi();
                    goto default;

                case DialogResult.No:
                    Close();
                    break;

                default:
                    if (MainForm.mainFormDialog.currentDialog != null)
                        MainForm.mainFormDialog.currentDialog = this;
                    break;

            }

        }

        /**
         * Klasa z certyfikatami.
         */
        private class CertData
        {

            /// <summary>
            /// One record per listed certificate. Its fields are copied from the card when fillData
            /// runs and are not refreshed while the list is shown.
            /// </summary>
            public string cardNr;
            public string cardLabel;
            public char cardType;
            public string certPem;
            public X509Certificate2 cert;
            /// <summary>
            /// Set in fillData from the tokenFlags and pin_count test; DrawItem only shows it as a
            /// note.
            /// </summary>
            public bool pinLocked;
            /// <summary>
            /// Holds the result of CloudData.getCertType.
            /// </summary>
            public int certType;

        }

        /**
         * Wysokość elementu na liście.
         */
        private int listBoxItemHeightExtraPixels = 8;

        /**
         * Opakowanie dla wszystlich elementów.
         */
        private IContainer components;

        /**
         * Menu dla prawego przycisku myszki.
         */
        private ContextMenuStrip pmCertMenu;

        /**
         * Lista certyfikatów.
         */
        private ListBox lbCertList;

        /**
         * Przycisk do zamknięcia okna.
         */
        private Button bClose;

        /**
         * Linia oddzielająca.
         */
        private Label lSeparator2;

        /**
         * Linia oddzielająca.
         */
        private Label lSeparator1;

        /**
         * Nazwa okna.
         */
        private Label lTitle;

        /**
         * Objaśnienie dla listy.
         */
        private Label lRightClickInfo;

        /**
         * Pokaż certyfikat w ramach Windowsa.
         */
        private ToolStripMenuItem tsShowCert;

        /**
         * Element menu "usuń certyfikat".
         */
        private ToolStripMenuItem tsDeleteCert;

        /**
         * Konstruktor.
         */
        public CertListForm()
        {
            // fillData and refreshUi run only after InitializeComponent has created lbCertList and
            // the labels they fill.
            InitializeComponent();
            fillData();
            refreshUi();
            // Sets DialogResult to OK at construction.
            this.DialogResult = DialogResult.OK;
        }


        /**
         * Metoda generowana przez Visual Studio. Nie pipczę w C#,
         * dlatego nie chce mi się jej opisywać.
         */
        protected override void Dispose(bool disposing)
        {
            // Releases the components container created in InitializeComponent, which holds
            // pmCertMenu, and then lets the base form dispose the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /**
         * Metoda generowana przez Visual Studio. Nie pipczę w C#,
         * dlatego nie chce mi się jej opisywać.
         */
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertListForm));
            this.pmCertMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsShowCert = new System.Windows.Forms.ToolStripMenuItem();
            this.tsDeleteCert = new System.Windows.Forms.ToolStripMenuItem();
            this.lbCertList = new System.Windows.Forms.ListBox();
            this.bClose = new System.Windows.Forms.Button();
            this.lSeparator2 = new System.Windows.Forms.Label();
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.lRightClickInfo = new System.Windows.Forms.Label();
            this.pmCertMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // pmCardMenu
            // 
            this.pmCertMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsShowCert,
            this.tsDeleteCert});
            this.pmCertMenu.Name = "pmCardMenu";
            this.pmCertMenu.Size = new System.Drawing.Size(158, 48);
            this.pmCertMenu.Opening += new System.ComponentModel.CancelEventHandler(this.pmCertMenu_Opening);
            // 
            // tsShowCert
            // 
            this.tsShowCert.Name = "tsShowCert";
            this.tsShowCert.Size = new System.Drawing.Size(157, 22);
            this.tsShowCert.Text = "pokaż certyfikat";
            this.tsShowCert.Click += new System.EventHandler(this.tsShowCert_Click);
            // 
            // tsDeleteCert
            // 
            this.tsDeleteCert.Name = "tsDeleteCert";
            this.tsDeleteCert.Size = new System.Drawing.Size(157, 22);
            this.tsDeleteCert.Text = "usuń certyfikat";
            this.tsDeleteCert.Click += new System.EventHandler(this.tsDeleteCert_Click);
            // 
            // lbCertList
            // 
            this.lbCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCertList.BackColor = System.Drawing.SystemColors.Control;
            this.lbCertList.ContextMenuStrip = this.pmCertMenu;
            this.lbCertList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lbCertList.FormattingEnabled = true;
            this.lbCertList.Items.AddRange(new object[] {
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola",
            "ala",
            "ola"});
            this.lbCertList.Location = new System.Drawing.Point(12, 40);
            this.lbCertList.Name = "lbCertList";
            this.lbCertList.Size = new System.Drawing.Size(565, 200);
            this.lbCertList.TabIndex = 8;
            this.lbCertList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbCertList_DrawItem);
            this.lbCertList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.lbCertList_MeasureItem);
            this.lbCertList.DoubleClick += new System.EventHandler(this.lbCertList_DoubleClick);
            this.lbCertList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbCertList_MouseDown);
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Location = new System.Drawing.Point(502, 276);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 13;
            this.bClose.Text = "button1";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // lSeparator2
            // 
            this.lSeparator2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator2.Location = new System.Drawing.Point(9, 271);
            this.lSeparator2.Name = "lSeparator2";
            this.lSeparator2.Size = new System.Drawing.Size(568, 2);
            this.lSeparator2.TabIndex = 12;
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(12, 26);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(563, 2);
            this.lSeparator1.TabIndex = 11;
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lTitle.Location = new System.Drawing.Point(12, 10);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(103, 13);
            this.lTitle.TabIndex = 10;
            this.lTitle.Text = "lista certyfikatów";
            // 
            // lRightClickInfo
            // 
            this.lRightClickInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lRightClickInfo.Location = new System.Drawing.Point(9, 249);
            this.lRightClickInfo.Name = "lRightClickInfo";
            this.lRightClickInfo.Size = new System.Drawing.Size(562, 13);
            this.lRightClickInfo.TabIndex = 9;
            this.lRightClickInfo.Text = "Kilknik prawy klawisz aby wyświetlić menu zarządzania kartą";
            // 
            // CertListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 314);
            this.Controls.Add(this.lbCertList);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.lSeparator2);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.lRightClickInfo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 250);
            this.Name = "CertListForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CertList";
            this.ResizeEnd += new System.EventHandler(this.CertListForm_ResizeEnd);
            this.pmCertMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
