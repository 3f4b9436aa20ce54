/*
 * Gathers the settings for signing every PDF in one folder and then drives that batch. The
 * constructor flattens the certificates of all cloud cards into the certs array and the
 * certificate combo box in the same order. It also restores the saved template and folder choices
 * from Config and fills in the localized texts. Picking a certificate refreshes its details and
 * the PIN controls. The OK handler validates the input in a fixed order, lists the PDF files,
 * verifies the PIN with the server once and writes a log header. It then runs PadesMassSignProcess
 * as a modal dialog and counts the per-file results into the log and a summary message.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

namespace CloudService
{
    /// <summary>
    /// The chosen folder paths live in the Text of the ltInFolder, ltOutFolder and ltLogFile
    /// labels, where an empty string means nothing is chosen yet; every check, the log and the
    /// signing process read the paths from there.
    /// </summary>
    public class PadesMassSign : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set to true only when server verification in bOk_Click reports an invalid or a locked
        /// PIN; bCancel_Click then closes with DialogResult.OK.
        /// </summary>
        private bool pinStatusChanged;

        /// <summary>
        /// Pairs one PEM certificate with its status code and the card that holds it, so a
        /// certificate picked in the combo box leads straight to that card's PIN limits, attempt
        /// counter, number and user name.
        /// </summary>
        public class SoftcardCert
        {
            /// <summary>
            /// PEM text; it is converted to an X509Certificate2 each time it is displayed and is
            /// passed unchanged to the signing process and into the log.
            /// </summary>
            public string cert;
            /// <summary>
            /// Taken from the card's certificatesStatus at the same index as the certificate; here
            /// it is only used to build the validity text.
            /// </summary>
            public int certStatus;
            public SoftcardData card;

            public SoftcardCert(string pcert, int pcertStatus, SoftcardData pcard)
            {
                cert = pcert;
                certStatus = pcertStatus;
                card = pcard;
            }
        }

        /// <summary>
        /// Filled once in the constructor; entry i matches item i of cbCertList, which is why every
        /// handler reads certs[cbCertList.SelectedIndex].
        /// </summary>
        private SoftcardCert[] certs = null;
        private System.ComponentModel.IContainer components = null;
        private Label lSeparator1;
        private Label LTitle;
        private Label label1;
        private Button bCancel;
        private Button bOk;
        private ComboBox cbCertList;
        private Label lCertData;
        private Label ltCertSerialNo;
        /// <summary>
        /// The disabled read-only text boxes such as this one only frame the lt* label drawn over
        /// them; their Text is never set in this code.
        /// </summary>
        private TextBox tCertSerialNo;
        private Label lCertSerialNo;
        private Label ltCertType;
        private TextBox tCertType;
        private Label lCertType;
        private Label ltIssuer;
        private TextBox tIssuer;
        private Label lIssuer;
        private Label lOwner;
        /// <summary>
        /// Shows either the attempts left or the locked notice; it turns red when no attempts or
        /// one attempt remains.
        /// </summary>
        private Label lPinLocked;
        private Label ltCardNo;
        /// <summary>
        /// Password field; Enter submits through tPin_KeyPress, and it is disabled while the card's
        /// pin_count is 0.
        /// </summary>
        private TextBox tPin;
        private Label lPin;
        private TextBox tCardNo;
        private Label lCardNo;
        private Label ltValidity;
        private TextBox tValidity;
        private Label lValidity;
        private Label label2;
        private Label lSignTemplate;
        /// <summary>
        /// Item 0 is always the localized default entry. The other items come from
        /// Config.getPadesTemplateList, and a parenthesised suffix is stripped by
        /// getTemplateNameFromTemplateText before the name is used.
        /// </summary>
        private ComboBox cbSignTemplate;
        private Label label3;
        private Label lInFolder;
        private Label ltInFolder;
        private TextBox tInFolder;
        private Button bInFolder;
        /// <summary>
        /// Its state is passed to the signing process and written to the log as yes or no.
        /// </summary>
        private CheckBox cbDeleteFilesInInFolder;
        private Button bOutFolder;
        private Label ltOutFolder;
        private TextBox tOutFolder;
        private Label lOutFolder;
        private Label lLog;
        private Button bLogFile;
        private Label ltLogFile;
        /// <summary>
        /// The log choice is a folder; the log file name itself is built in bOk_Click.
        /// </summary>
        private TextBox tLogFile;

        /// <summary>
        /// Builds the dialog state before it is shown, in this order: template list, certificate
        /// list, saved folders, localized captions, then the details of the selected certificate.
        /// </summary>
        public PadesMassSign()
        {
            InitializeComponent();

            this.pinStatusChanged = false;

            // Clearing the designer placeholders matters for the folder labels, because bOk_Click
            // treats an empty string as no folder chosen.
            ltCertType.Text = "";
            ltCertSerialNo.Text = "";
            ltIssuer.Text = "";
            ltValidity.Text = "";
            ltCardNo.Text = "";
            tPin.Text = "";
            ltInFolder.Text = "";
            ltOutFolder.Text = "";
            ltLogFile.Text = "";

            // The default entry goes in first, so index 0 is the fallback selection and the entry
            // that bOk_Click turns into a null template name.
            cbSignTemplate.Items.Add(MainForm.texts.GetString("SFSTemplateDefault", MainForm.ci));
            String[] templates = Config.getPadesTemplateList();
            if (templates != null)
            {
                foreach(String s in templates)
                {
                    cbSignTemplate.Items.Add(s);
                }
                String template = Config.getDefaultPadesTemplate();
                if(template != null)
                {
                    // Items are compared by their stripped name, so a saved "a.xml" matches the
                    // item "a.xml (b)". The default entry is tested too, and the loop stops at the
                    // first match.
                    for (int i = 0; i < cbSignTemplate.Items.Count; i++)
                    {
                        if (getTemplateNameFromTemplateText((String)cbSignTemplate.Items[i]) == template)
                        {
                            cbSignTemplate.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            // Still -1 when there is no template list, no saved default or no matching item, so
            // the default entry is selected.
            if(cbSignTemplate.SelectedIndex == -1)
            {
                cbSignTemplate.SelectedIndex = 0;
            }

            /* dodaj dostępne certyfikaty na listę */
            List<SoftcardCert> certsList = new List<SoftcardCert>();
            // One card can add several certificates. certificatesStatus is read at the same index,
            // so it must be at least as long as certificates. Cards whose certificates list is
            // null add nothing.
            foreach (SoftcardData card in CloudData.cloud_cards)
            {
                if (card.certificates != null)
                {
                    for (int i = 0; i < card.certificates.Count; i++)
                    {
                        certsList.Add(new SoftcardCert(card.certificates[i], card.certificatesStatus[i], card));
                    }
                }
            }
            this.certs = certsList.ToArray();
            // Subjects are added in the same order as the array, which keeps the combo items and
            // certs index-aligned.
            foreach (SoftcardCert cert in certsList)
            {
                cbCertList.Items.Add(CloudData.getCertSubject(CloudData.x509CertificatePem2Obj(cert.cert)));
            }
            // Needs at least one certificate. The SelectedIndexChanged handler is attached in
            // InitializeComponent, so this assignment already runs cbCertList_SelectedIndexChanged
            // once.
            cbCertList.SelectedIndex = 0;

            // A saved folder is shown only when Config returns one; null leaves the label empty,
            // so the OK checks ask the user to choose.
            String str = Config.getDefaultMassPadesInFolder();
            if (str != null)
            {
                ltInFolder.Text = str;
            }
            str = Config.getDefaultMassPadesOutFolder();
            if (str != null)
            {
                ltOutFolder.Text = str;
            }
            str = Config.getDefaultMassPadesLogFileFolder();
            if(str != null)
            {
                ltLogFile.Text = str;
            }

            refreshUi();

            // Initial result of the dialog; in this file only bCancel_Click replaces it, with OK.
            this.DialogResult = DialogResult.Abort;
            // The form is not shown yet, so tPin.Visible reads false and focus goes to bOk here;
            // PadesMassSign_Shown repeats the focus choice once the form is visible.
            this.cbCertList_SelectedIndexChanged(this, null); // wyświetl dane certyfikatu
        }

        /// <summary>
        /// Returns the text before the first '(' minus the one character in front of it; text
        /// without '(' comes back unchanged. For "a.xml (b)" the '(' is at index 6 and the length
        /// is 9, so the kept length is 9 - (9 - 6) - 1 = 5, giving "a.xml".
        /// </summary>
        private static string getTemplateNameFromTemplateText(String templateText)
        {
            // formatujemy tekst ze schematem do postaci tekstu używanego przez API
            // np "schema.xml (klient xyz)" -> "schema.xml"
            if (templateText.IndexOf('(') == -1)
            {
                return templateText;
            }
            else
            {
                return templateText.Substring(0, templateText.Length - (templateText.Length - templateText.IndexOf('(')) - 1);
            }
        }

        /// <summary>
        /// Reapplies every caption from MainForm.texts for culture MainForm.ci over the designer
        /// texts. It does not touch the data labels, so it can be rerun after a signing run without
        /// losing the selection or the paths.
        /// </summary>
        private void refreshUi()
        {
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
            this.LTitle.Text = MainForm.texts.GetString("SFSPadesSigning", MainForm.ci);
            this.lCertData.Text = MainForm.texts.GetString("CertData", MainForm.ci);
            this.lOwner.Text = MainForm.texts.GetString("CertOwner", MainForm.ci);
            this.lCertType.Text = MainForm.texts.GetString("CertType", MainForm.ci);
            this.lCertSerialNo.Text = MainForm.texts.GetString("CertSerialNo", MainForm.ci);
            this.lIssuer.Text = MainForm.texts.GetString("CertIssuer", MainForm.ci);
            this.lValidity.Text = MainForm.texts.GetString("CertValidity", MainForm.ci);
            this.lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);
            this.lPin.Text = MainForm.texts.GetString("Pin", MainForm.ci);

            this.lSignTemplate.Text = MainForm.texts.GetString("SFSSignTemplate", MainForm.ci);
            this.lInFolder.Text = MainForm.texts.GetString("SFSSignInFolder", MainForm.ci);
            this.lOutFolder.Text = MainForm.texts.GetString("SFSSignOutFolder", MainForm.ci);
            this.cbDeleteFilesInInFolder.Text = MainForm.texts.GetString("SFSSignDeleteFilesInInFolder", MainForm.ci);
            this.bInFolder.Text = MainForm.texts.GetString("SFSBrowse", MainForm.ci);
            this.bOutFolder.Text = MainForm.texts.GetString("SFSBrowse", MainForm.ci);
            this.lLog.Text = MainForm.texts.GetString("SFSSignLogFile", MainForm.ci);
            this.bLogFile.Text = MainForm.texts.GetString("SFSBrowse", MainForm.ci);

            this.bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
            this.bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
        }

        /// <summary>
        /// Closes without signing. When a PIN attempt was spent or the PIN became locked during
        /// this dialog, the result is first set to OK.
        /// </summary>
        private void bCancel_Click(object sender, System.EventArgs e)
        {
            if (this.pinStatusChanged) // wyróżnienie czy zmieniono status blokady...
                this.DialogResult = DialogResult.OK;

            this.Close();
        }

        /// <summary>
        /// Runs one batch end to end. Each check runs only while errorText is still null, so only
        /// the first problem is shown and focus moves to its control. The order is: PIN, template,
        /// input folder set, output folder set, folders differ, input exists, output exists, log
        /// folder set.
        /// </summary>
        private void bOk_Click(object sender, System.EventArgs e)
        {
            String errorText = null;
            String encodedPin = null;

            /* sprawdź pin */
            if (tPin.Visible)
            {
                /* walidacja wprowadzonego PINu */
                if (tPin.Enabled)
                {
                    // Only the first matching PIN rule reports an error: empty, then too short,
                    // then too long.
                    if (tPin.Text.Length == 0)
                    {
                        errorText = MainForm.texts.GetString("PinNotEntered", MainForm.ci);
                    }
                    else
                    {
                        // The minimum is compared with the length of the typed text, while the
                        // maximum below is compared with the length of the string returned by
                        // MainForm.encodePin.
                        if (tPin.Text.Length < certs[cbCertList.SelectedIndex].card.min_pin_bytes)
                        {
                            errorText = MainForm.texts.GetString("PinTooShort", MainForm.ci);
                        }
                    }
                    if (errorText == null)
                    {
                        // encodedPin stays null when the PIN field is hidden; that later skips
                        // server verification and the "PIN verified" line in the log.
                        encodedPin = MainForm.encodePin(tPin.Text);
                        if (encodedPin.Length > certs[cbCertList.SelectedIndex].card.max_pin_bytes)
                        {
                            errorText = MainForm.texts.GetString("PinTooLong", MainForm.ci);
                        }
                    }

                    if (errorText != null)
                    {
                        tPin.Focus(); // ustaw focus na pole pin
                    }
                }
                else
                {
                    // A visible but disabled field means cbCertList_SelectedIndexChanged saw
                    // pin_count 0, so the batch is refused before any server call.
                    errorText = MainForm.texts.GetString("CardsPinLocked", MainForm.ci);
                }
            }

            /* sprawdź wybór schematu */
            if(errorText == null && cbSignTemplate.Text == "")
            {
                errorText = MainForm.texts.GetString("SFSSignTemplateNotSelected", MainForm.ci);
                cbSignTemplate.Focus();
            }

            if (errorText == null && ltInFolder.Text == "")
            {
                errorText = MainForm.texts.GetString("SFSSignInFolderNotSelected", MainForm.ci);
                bInFolder.Focus();
            }
            if (errorText == null && ltOutFolder.Text == "")
            {
                errorText = MainForm.texts.GetString("SFSSignOutFolderNotSelected", MainForm.ci);
                bOutFolder.Focus();
            }
            if (errorText == null && ltInFolder.Text == ltOutFolder.Text)
            {
                errorText = MainForm.texts.GetString("SFSSignInFolderEqualOutFolder", MainForm.ci);
                bOutFolder.Focus();
            }
            // Existence is checked only for the two signing folders; the log folder is tested
            // later, when PadesLog.log tries to create the file.
            if (errorText == null && !Directory.Exists(ltInFolder.Text))
            {
                errorText = MainForm.texts.GetString("SFSSignInFolderNotExist", MainForm.ci);
                bInFolder.Focus();
            }
            if (errorText == null && !Directory.Exists(ltOutFolder.Text))
            {
                errorText = MainForm.texts.GetString("SFSSignOutFolderNotExist", MainForm.ci);
                bOutFolder.Focus();
            }

            if (errorText == null && ltLogFile.Text == "")
            {
                errorText = MainForm.texts.GetString("SFSSignLogFileNotSelected", MainForm.ci);
                bLogFile.Focus();
            }
            

            // pokaż komunikat systemu i zakończ
            if (errorText != null)
            {
                // Returning here leaves the form open with focus on the offending control, so the
                // user can correct the input.
                MessageBox.Show(errorText, MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            /* odczytanie zawartości katalogu wejściowego */
            List<MassSignFileData> massSignFileDataList = new List<MassSignFileData>();
            // The wait cursor is set back to Arrow on each later exit: a listing error, a failed
            // PIN verification, and the normal path before signing.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // Lists only the top level of the folder and keeps just the file names; the
                // process receives the input folder path separately.
                foreach (String filePath in Directory.EnumerateFiles(ltInFolder.Text, "*.pdf"))
                {
                    massSignFileDataList.Add(new MassSignFileData(Path.GetFileName(filePath)));
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                // Any exception from the listing ends the click here, with the exception message
                // appended to the localized text.
                System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("SFSInFolderListException", MainForm.ci) + "\n"+
                    MainForm.texts.GetString("ServerErrorIDProviderExceptionText", MainForm.ci) +
                    " " + exc.Message, MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }
            /* weryfikacja pinu */
            if (massSignFileDataList.Count > 0 && encodedPin != null)
            {
                uint status = ServerProtocol.verifyPin(true, certs[cbCertList.SelectedIndex].card.nr, encodedPin, ref errorText);
                if (status != 0)
                {
                    String displayText = "";
                    switch (status)
                    {
                        case ServerProtocol.SERVER_INVALID_PIN:
                            // The card's pin_count is read after the call; when it has reached 0,
                            // the message adds that the PIN is now locked.
                            this.pinStatusChanged = true;
                            displayText = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci);
                            if(certs[cbCertList.SelectedIndex].card.pin_count == 0)
                            {
                                displayText +=
                                    "\n\n" +
                                    MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                            }
                            break;
                        case ServerProtocol.SERVER_PIN_LOCKED:
                            this.pinStatusChanged = true;
                            displayText =
                                MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) +
                                "\n\n" +
                                MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                            break;
                        // Any other non-zero status is treated as an operation error and does not
                        // mark the PIN state as changed.
                        default:
                            displayText = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + errorText;
                            break;
                    }
                    this.cbCertList_SelectedIndexChanged(this, null); // wyświetl dane certyfikatu (z aktualizacją danych a nie wyczyszczonymi)
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                    System.Windows.Forms.MessageBox.Show(displayText, MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (tPin.Enabled)
                        tPin.Focus(); // ustaw focus na pole pin
                    return;
                }
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;



            // masowe podpisywanie
            if(massSignFileDataList.Count == 0)
            {
                // istotne aby wyświetlić komunikat i nie tworzyć pliku log
                System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("SFSPadesNoFilesInInDir", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }



            //utworzenie pliku/appenda loga i wpisanie w nim informacji przed podpisem
            DateTime t = DateTime.Now;
            // Creates one new file per run in the chosen log folder, named from the start time
            // with zero padding, e.g. month 3 and hour 9 become "03" and "09", giving
            // PAdES_log_YYYYMMDD_HHMMSS.txt. t is also the start point for the elapsed time and
            // the rate.
            String logPath = ltLogFile.Text + "\\PAdES_log_" + t.Year.ToString("D4")
                + t.Month.ToString("D2") + t.Day.ToString("D2") + "_"
                + t.Hour.ToString("D2") + t.Minute.ToString("D2") + t.Second.ToString("D2") + ".txt";
            // UWAGA: nie wyświetlamy całego loga, bo ma potencjalnie ogromny rozmiar (niekeidy ponad pół gigabajta)!!!
            String msgLog = MainForm.texts.GetString("SFSPadesReportHeader", MainForm.ci) + "\n\n" +
                MainForm.texts.GetString("Version", MainForm.ci) + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n" +
                MainForm.texts.GetString("SFSPadesReportDateTime", MainForm.ci) + " " + DateTime.Now.ToString() + "\n\n" +
                MainForm.texts.GetString("SFSPadesReportConfig", MainForm.ci) + "\n";
            // The header records the server addresses and the thread counts and package length
            // read from Config with PadesMassSignProcess defaults passed in. It then records the
            // user, the card, the certificate details and the full PEM.
            msgLog = msgLog +
                MainForm.texts.GetString("SFSPadesV2ReportSFSAddress", MainForm.ci) + " " + MainForm.addrSfs2 + "\n";
            msgLog = msgLog +
                 MainForm.texts.GetString("SFSPadesReportIDPAddress", MainForm.ci) + " " + ServerProtocol.getIDPAddr() + "\n" +
                MainForm.texts.GetString("SFSPadesReportSCSAddress", MainForm.ci) + " " + ServerProtocol.getSCSAddr() + "\n" +
                MainForm.texts.GetString("SFSPadesReportPreSignThreads", MainForm.ci) + " " + Config.getMassPadesPreSignThreadCount(PadesMassSignProcess.defaultPreSignThreadCount).ToString() + "\n" +
                MainForm.texts.GetString("SFSPadesReportSignBlockSize", MainForm.ci) + " " + Config.getMassPadesSignMaxPackageLength(PadesMassSignProcess.defaultSignMaxPackageLength).ToString() + "\n" +
                MainForm.texts.GetString("SFSPadesReportPostSignThreads", MainForm.ci) + " " + Config.getMassPadesPostSignThreadCount(PadesMassSignProcess.defaultPostSignThreadCount).ToString() + "\n" +
                "----------\n\n" +
                MainForm.texts.GetString("SFSPadesReportSettings", MainForm.ci) + "\n" +
                MainForm.texts.GetString("UserName", MainForm.ci) + " " + CloudData.cloud_username + "\n" +
                MainForm.texts.GetString("CardNo", MainForm.ci) + " " + certs[cbCertList.SelectedIndex].card.getCardNoUserFriendly() + "\n" +
                MainForm.texts.GetString("CertData", MainForm.ci) + "\n" +
                "     " + MainForm.texts.GetString("CertOwner", MainForm.ci) + " " + cbCertList.Text + "\n" +
                "     " + MainForm.texts.GetString("CertIssuer", MainForm.ci) + " " + ltIssuer.Text + "\n" +
                "     " + MainForm.texts.GetString("CertSerialNo", MainForm.ci) + " " + ltCertSerialNo.Text + "\n" +
                "     " + MainForm.texts.GetString("CertValidity", MainForm.ci) + " " + ltValidity.Text + "\n\n" +
                certs[cbCertList.SelectedIndex].cert + "\n\n" +
                MainForm.texts.GetString("SFSSignTemplate", MainForm.ci) + " " + cbSignTemplate.Text + "\n" +
                MainForm.texts.GetString("SFSSignInFolder", MainForm.ci) + " " + ltInFolder.Text + "\n" +
                MainForm.texts.GetString("SFSSignDeleteFilesInInFolder", MainForm.ci) + ": ";
            // The delete option is written as yes or no in the current language.
            if (cbDeleteFilesInInFolder.Checked)
            {
                msgLog += MainForm.texts.GetString("SFSPadesReportYes", MainForm.ci);
            }
            else
            {
                msgLog += MainForm.texts.GetString("SFSPadesReportNo", MainForm.ci);
            }
            msgLog +=
                "\n" +
                MainForm.texts.GetString("SFSSignOutFolder", MainForm.ci) + " " + ltOutFolder.Text + "\n" +
                MainForm.texts.GetString("SFSSignLogFile", MainForm.ci) + " " + ltLogFile.Text + "\n" +
                "----------\n\n" +
                MainForm.texts.GetString("SFSPadesTotalFilesCount", MainForm.ci) + " " + massSignFileDataList.Count.ToString() + "\n\n";
            // Written only when a PIN was entered and verified; without a required PIN, encodedPin
            // is null.
            if (encodedPin != null)
                msgLog += MainForm.texts.GetString("SFSPadesPinVerified", MainForm.ci) + "\n\n";
            msgLog += MainForm.texts.GetString("SFSPadesReportFileList", MainForm.ci) + "\n";
            // A false return stops here, before signing starts, so no file is processed when the
            // log cannot be written.
            if (!PadesLog.log(logPath, false, msgLog)) // kasuj stary
            {
                System.Windows.Forms.MessageBox.Show(MainForm.texts.GetString("SFSPadesCantCreateLogFile", MainForm.ci),
                    MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                bLogFile.Focus();
                return;
            }

            /* przygotowanie parametrów przekazywanych do wątku */
            String templateName = null;
            // The default entry yields a null template name; any other entry is stripped of its
            // suffix, so the process receives "a.xml" for "a.xml (b)".
            if (cbSignTemplate.Text != MainForm.texts.GetString("SFSTemplateDefault", MainForm.ci))
            {
                templateName = getTemplateNameFromTemplateText(cbSignTemplate.Text);
            }

            // stwórz nowy proces masowego podpisu (na bazie formularza procesu podpisu)
            PadesMassSignProcess signingPadesProcessForm = new PadesMassSignProcess(massSignFileDataList.ToArray(), ltInFolder.Text, ltOutFolder.Text, certs[cbCertList.SelectedIndex].card, certs[cbCertList.SelectedIndex].cert, encodedPin, templateName, cbDeleteFilesInInFolder.Checked, logPath);

            MainForm.mainFormDialog.disableNi(); // wyłącz notify ikony
            // Blocks until the process form closes. Its result picks the closing message below,
            // while the per-file outcomes are read from the entries of massSignFileDataList.
            DialogResult dr = signingPadesProcessForm.ShowDialog(this); // wyświetl formularz realizacji masowego podpisu pades
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // explicitly.
            signingPadesProcessForm.Dispose();
            MainForm.mainFormDialog.enableNi(); // ponownie włącz notify ikony (muszą być włączone przed możliwym problemem i zamknięciem głównego formularza)

            refreshUi(); // zaktualizuj napisy na głównym formularzu po wyjściu z podpisu (bo mógł to być podpis w innym języku)
            this.cbCertList_SelectedIndexChanged(this, null); // zaktualizuj dane certyfikatu na głównym formularzu (mógł nastąpić błąd pinu lub podobne coś)

            /* 
             * przygotuj komunikat kończący podpisywanie 
             */
            String msg = ""; // komunikat Ok
            MessageBoxIcon msgIcon = MessageBoxIcon.Asterisk;
            bool returnToMenu = false;
            // Cancel and Abort both report cancellation, Abort with an error icon. Only OK saves
            // the template and the three folders to Config and closes this dialog afterwards. Any
            // other result leaves msg empty.
            switch (dr)
            {
                case DialogResult.Cancel:
                    msg = MainForm.texts.GetString("SFSPadesSigningCanceled", MainForm.ci); // anulowano
                    break;
                case DialogResult.Abort:
                    msg = MainForm.texts.GetString("SFSPadesSigningCanceled", MainForm.ci); // anulowano
                    msgIcon = MessageBoxIcon.Error;
                    break;
                case DialogResult.OK:
                    // The saved template comes from the selected item; the default entry is stored
                    // as null.
                    if ((String)cbSignTemplate.Items[cbSignTemplate.SelectedIndex] == MainForm.texts.GetString("SFSTemplateDefault", MainForm.ci))
                    {
                        Config.setDefaultPadesTemplate(null);
                    }
                    else
                    {
                        Config.setDefaultPadesTemplate(getTemplateNameFromTemplateText((String)cbSignTemplate.Items[cbSignTemplate.SelectedIndex]));
                    }
                    Config.setDefaultMassPadesInFolder(ltInFolder.Text);
                    Config.setDefaultMassPadesOutFolder(ltOutFolder.Text);
                    Config.setDefaultMassPadesLogFileFolder(ltLogFile.Text);
                    
                    msg = MainForm.texts.GetString("SFSPadesSigningFinished", MainForm.ci); // zakończono
                    returnToMenu = true;
                    break;
            }
            // ogólna informacja
            msg += "\n\n";
            // abortErrorText is a static field of PadesMassSignProcess read after the dialog has
            // closed; when set, it goes into both the log footer and the message.
            if (PadesMassSignProcess.abortErrorText != null)
            {
                msg +=PadesMassSignProcess.abortErrorText + "\n\n";
            }
            // zliczanie podpisanych
            int finishedCounter = 0;
            int signedCounter = 0;
            int errorCounter = 0;
            // Only entries in STATE_COMPLETED count as finished, and among those, signed ones are
            // successes and the rest are errors. Not signed is total minus finished: 10 files with
            // 7 completed, 6 of them signed, give signed 6, not signed 3, errors 1.
            foreach (MassSignFileData signFile in massSignFileDataList)
            {
                if(signFile.state == MassSignFileData.STATE_COMPLETED)
                {
                    finishedCounter++;
                    if (signFile.signed)
                    {
                        signedCounter++;
                    }
                    else
                    {
                        errorCounter++;
                    }
                }
            }
            // log
            msgLog = "\n" + msg +
                MainForm.texts.GetString("SFSPadesSignedFilesCount", MainForm.ci) + " " + CloudData.formatValue(signedCounter.ToString()) + "\n" +
                MainForm.texts.GetString("SFSPadesNotSignedFilesCount", MainForm.ci) + " " + CloudData.formatValue((massSignFileDataList.Count - finishedCounter).ToString()) + "\n" +
                MainForm.texts.GetString("SFSPadesErrorCount", MainForm.ci) + " " + CloudData.formatValue(errorCounter.ToString()) + "\n" +
                MainForm.texts.GetString("SFSPadesReportEndDateTime", MainForm.ci) + " " + DateTime.Now.ToString() + "\n" +
                MainForm.texts.GetString("SFSPadesReportTimeOfCompletion", MainForm.ci) + " " + DateTime.Now.Subtract(t).ToString("hh\\h\\ mm\\m\\ ss\\s") + "\n" +
                MainForm.texts.GetString("SFSPadesReportAveragePerformance", MainForm.ci) + " " + ((double)signedCounter / DateTime.Now.Subtract(t).TotalSeconds).ToString("F2") + " " + 
                    MainForm.texts.GetString("SFSPadesReportAveragePerformanceSigns", MainForm.ci) + "\n" +
                "\n" +
                MainForm.texts.GetString("SFSPadesReportEnd", MainForm.ci) + "\n";
            // The footer measures time from t, so it includes validation, log writing and the
            // dialog. For example, 3725 s prints "01h 02m 05s", and 120 signed files in 60 s give
            // a rate of "2.00".
            PadesLog.log(logPath, false, msgLog);

            // podsumowanie dla komunikatu
            msg += "\n\n" + MainForm.texts.GetString("SFSPadesTotalFilesCount", MainForm.ci) +
                " " + CloudData.formatValue(massSignFileDataList.Count.ToString()) + "\n\n" +
                 MainForm.texts.GetString("SFSPadesSignedFilesCount", MainForm.ci) + " " + CloudData.formatValue(signedCounter.ToString());
            // Only a finished or cancelled run is downgraded to a warning when not every file was
            // signed; an aborted run keeps its error icon. OK with 9 of 10 signed shows Warning.
            if(msgIcon == MessageBoxIcon.Asterisk && signedCounter != massSignFileDataList.Count)
            {
                msgIcon = MessageBoxIcon.Warning;
            }

            // wyświetl komunikat
            MessageBox.Show(msg, MainForm.texts.GetString("AppName", MainForm.ci), System.Windows.Forms.MessageBoxButtons.OK, msgIcon);
            // Only an OK run closes this dialog; after cancel or abort it stays open for another
            // attempt.
            if (returnToMenu)
            {
                Close();
            }
        }

        /// <summary>
        /// Refreshes the certificate details and PIN controls from certs at the selected index. It
        /// runs on selection, from the constructor, after a failed PIN verification and after a
        /// run, so the shown attempt counter follows the card data.
        /// </summary>
        private void cbCertList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = CloudData.x509CertificatePem2Obj(certs[cbCertList.SelectedIndex].cert);            int certType = CloudData.getCertType(cert);
            // A type value outside these cases leaves the previous type text in place.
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
            // The validity text is built from the stored status code together with the
            // certificate.
            ltValidity.Text = CloudData.getCertValidity(certs[cbCertList.SelectedIndex].certStatus, cert);
            String tmp = certs[cbCertList.SelectedIndex].card.getCardNoUserFriendly();
            // A user name, when set, is appended in brackets after the card number.
            if (certs[cbCertList.SelectedIndex].card.userName != null)
            {
                tmp += " [" + certs[cbCertList.SelectedIndex].card.userName + "]";
            }
            ltCardNo.Text = tmp;

            /* autoryzacja PIN */
            if ((certs[cbCertList.SelectedIndex].card.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) == SoftcardData.TOKEN_LOGIN_NEED) /* PIN wymagany */
            {
                // The PIN controls appear only when the card's tokenFlags contain the
                // TOKEN_LOGIN_NEED bit; otherwise all three are hidden and bOk_Click skips the PIN
                // entirely.
                lPin.Visible = true;
                tPin.Visible = true;
                lPinLocked.Visible = true;
                if (certs[cbCertList.SelectedIndex].card.pin_count == 0) /* zablokowany */
                {
                    lPinLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci);
                    lPinLocked.ForeColor = System.Drawing.Color.Red;
                    // With no attempts left the field is disabled, and bOk_Click turns that state
                    // into the locked-PIN error.
                    tPin.Enabled = false;
                }
                else
                {
                    lPinLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + certs[cbCertList.SelectedIndex].card.pin_count.ToString();
                    if (certs[cbCertList.SelectedIndex].card.pin_count == 1) /* zostala 1 próba do zablokowania */
                    {
                        lPinLocked.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        lPinLocked.ForeColor = System.Drawing.SystemColors.WindowText;
                    }
                    tPin.Enabled = true;
                    // The field is cleared only here, so a wrong PIN does not stay after a failed
                    // verification; a locked field keeps its text.
                    tPin.Text = "";
                }
            }
            else
            {
                lPin.Visible = false;
                tPin.Visible = false;
                lPinLocked.Visible = false;
            }

            /* focus */
            if(tPin.Visible && tPin.Enabled)
            {
                tPin.Focus();
            }
            else
            {
                bOk.Focus();
            }
        }

        /// <summary>
        /// Preselects the current path when one is set, and updates the label only when the user
        /// confirms; cancelling keeps the previous path.
        /// </summary>
        private void bInFolder_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = MainForm.texts.GetString("SFSBrowsePadesInFolderDescription", MainForm.ci);
            if (ltInFolder.Text != "")
            {
                fbd.SelectedPath = ltInFolder.Text;
            }
            if (fbd.ShowDialog(this) == DialogResult.OK)
            {
                ltInFolder.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Same pattern as the input folder: preselect the current path, and replace it only on OK.
        /// </summary>
        private void bOutFolder_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = MainForm.texts.GetString("SFSBrowsePadesOutFolderDescription", MainForm.ci);
            if (ltOutFolder.Text != "")
            {
                fbd.SelectedPath = ltOutFolder.Text;
            }
            if (fbd.ShowDialog(this) == DialogResult.OK)
            {
                ltOutFolder.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Enter in the PIN field runs the same handler as the OK button, including all validation.
        /// </summary>
        private void tPin_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.bOk_Click(sender, e);
            }
        }

        /// <summary>
        /// Repeats the focus choice from the certificate handler once the form is visible, because
        /// tPin.Visible reads false before that.
        /// </summary>
        private void PadesMassSign_Shown(object sender, EventArgs e)
        {
            if (tPin.Visible && tPin.Enabled)
            {
                tPin.Focus();
            }
            else
            {
                bOk.Focus();
            }
        }

        /// <summary>
        /// Picks the folder where bOk_Click creates the timestamped log file; the label changes
        /// only on OK.
        /// </summary>
        private void bLogFile_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = MainForm.texts.GetString("SFSPadesBrowseLogFolderDescription", MainForm.ci);
            if (ltLogFile.Text != "")
            {
                fbd.SelectedPath = ltLogFile.Text;
            }
            if (fbd.ShowDialog(this) == DialogResult.OK)
            {
                ltLogFile.Text = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Disposes the designer component container when present, then lets the base class dispose
        /// the form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Each disabled read-only text box sits behind an lt* label offset by a
        /// few pixels; controls added earlier are in front, so the label shows the text and the box
        /// only frames it. Tab order runs certificate, PIN, template, delete option, the three
        /// browse buttons, OK, Cancel. The click, selection, key and Shown handlers are attached
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PadesMassSign));
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.LTitle = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.cbCertList = new System.Windows.Forms.ComboBox();
            this.lCertData = new System.Windows.Forms.Label();
            this.ltCertSerialNo = new System.Windows.Forms.Label();
            this.tCertSerialNo = new System.Windows.Forms.TextBox();
            this.lCertSerialNo = new System.Windows.Forms.Label();
            this.ltCertType = new System.Windows.Forms.Label();
            this.tCertType = new System.Windows.Forms.TextBox();
            this.lCertType = new System.Windows.Forms.Label();
            this.ltIssuer = new System.Windows.Forms.Label();
            this.tIssuer = new System.Windows.Forms.TextBox();
            this.lIssuer = new System.Windows.Forms.Label();
            this.lOwner = new System.Windows.Forms.Label();
            this.lPinLocked = new System.Windows.Forms.Label();
            this.ltCardNo = new System.Windows.Forms.Label();
            this.tPin = new System.Windows.Forms.TextBox();
            this.lPin = new System.Windows.Forms.Label();
            this.tCardNo = new System.Windows.Forms.TextBox();
            this.lCardNo = new System.Windows.Forms.Label();
            this.ltValidity = new System.Windows.Forms.Label();
            this.tValidity = new System.Windows.Forms.TextBox();
            this.lValidity = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lSignTemplate = new System.Windows.Forms.Label();
            this.cbSignTemplate = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lInFolder = new System.Windows.Forms.Label();
            this.ltInFolder = new System.Windows.Forms.Label();
            this.tInFolder = new System.Windows.Forms.TextBox();
            this.bInFolder = new System.Windows.Forms.Button();
            this.cbDeleteFilesInInFolder = new System.Windows.Forms.CheckBox();
            this.bOutFolder = new System.Windows.Forms.Button();
            this.ltOutFolder = new System.Windows.Forms.Label();
            this.tOutFolder = new System.Windows.Forms.TextBox();
            this.lOutFolder = new System.Windows.Forms.Label();
            this.lLog = new System.Windows.Forms.Label();
            this.bLogFile = new System.Windows.Forms.Button();
            this.ltLogFile = new System.Windows.Forms.Label();
            this.tLogFile = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lSeparator1
            // 
            this.lSeparator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lSeparator1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(15, 28);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(503, 2);
            this.lSeparator1.TabIndex = 66;
            // 
            // LTitle
            // 
            this.LTitle.AutoSize = true;
            this.LTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LTitle.Location = new System.Drawing.Point(12, 9);
            this.LTitle.Name = "LTitle";
            this.LTitle.Size = new System.Drawing.Size(227, 15);
            this.LTitle.TabIndex = 65;
            this.LTitle.Text = "masowe podpisywanie plików PDF";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label1.Location = new System.Drawing.Point(15, 447);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(501, 2);
            this.label1.TabIndex = 69;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.bCancel.Location = new System.Drawing.Point(440, 452);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 12;
            this.bCancel.Text = "&Anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bOk
            // 
            this.bOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.bOk.Location = new System.Drawing.Point(339, 452);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 11;
            this.bOk.Text = "&Ok";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // cbCertList
            // 
            this.cbCertList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCertList.FormattingEnabled = true;
            this.cbCertList.Location = new System.Drawing.Point(193, 59);
            this.cbCertList.Name = "cbCertList";
            this.cbCertList.Size = new System.Drawing.Size(322, 21);
            this.cbCertList.TabIndex = 1;
            this.cbCertList.SelectedIndexChanged += new System.EventHandler(this.cbCertList_SelectedIndexChanged);
            // 
            // lCertData
            // 
            this.lCertData.AutoSize = true;
            this.lCertData.Location = new System.Drawing.Point(12, 37);
            this.lCertData.Name = "lCertData";
            this.lCertData.Size = new System.Drawing.Size(86, 13);
            this.lCertData.TabIndex = 71;
            this.lCertData.Text = "dane certyfikatu:";
            // 
            // ltCertSerialNo
            // 
            this.ltCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertSerialNo.Location = new System.Drawing.Point(198, 112);
            this.ltCertSerialNo.Name = "ltCertSerialNo";
            this.ltCertSerialNo.Size = new System.Drawing.Size(309, 13);
            this.ltCertSerialNo.TabIndex = 92;
            this.ltCertSerialNo.Text = "label2";
            // 
            // tCertSerialNo
            // 
            this.tCertSerialNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertSerialNo.Enabled = false;
            this.tCertSerialNo.Location = new System.Drawing.Point(193, 108);
            this.tCertSerialNo.Name = "tCertSerialNo";
            this.tCertSerialNo.ReadOnly = true;
            this.tCertSerialNo.Size = new System.Drawing.Size(322, 20);
            this.tCertSerialNo.TabIndex = 93;
            // 
            // lCertSerialNo
            // 
            this.lCertSerialNo.AutoSize = true;
            this.lCertSerialNo.Location = new System.Drawing.Point(24, 111);
            this.lCertSerialNo.Name = "lCertSerialNo";
            this.lCertSerialNo.Size = new System.Drawing.Size(74, 13);
            this.lCertSerialNo.TabIndex = 94;
            this.lCertSerialNo.Text = "numer seryjny:";
            // 
            // ltCertType
            // 
            this.ltCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCertType.Location = new System.Drawing.Point(198, 88);
            this.ltCertType.Name = "ltCertType";
            this.ltCertType.Size = new System.Drawing.Size(309, 13);
            this.ltCertType.TabIndex = 88;
            this.ltCertType.Text = "label2";
            // 
            // tCertType
            // 
            this.tCertType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCertType.Enabled = false;
            this.tCertType.Location = new System.Drawing.Point(193, 84);
            this.tCertType.Name = "tCertType";
            this.tCertType.ReadOnly = true;
            this.tCertType.Size = new System.Drawing.Size(322, 20);
            this.tCertType.TabIndex = 90;
            // 
            // lCertType
            // 
            this.lCertType.AutoSize = true;
            this.lCertType.Location = new System.Drawing.Point(24, 87);
            this.lCertType.Name = "lCertType";
            this.lCertType.Size = new System.Drawing.Size(76, 13);
            this.lCertType.TabIndex = 91;
            this.lCertType.Text = "typ certyfikatu:";
            // 
            // ltIssuer
            // 
            this.ltIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltIssuer.Location = new System.Drawing.Point(198, 136);
            this.ltIssuer.Name = "ltIssuer";
            this.ltIssuer.Size = new System.Drawing.Size(309, 13);
            this.ltIssuer.TabIndex = 89;
            this.ltIssuer.Text = "label2";
            // 
            // tIssuer
            // 
            this.tIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tIssuer.Enabled = false;
            this.tIssuer.Location = new System.Drawing.Point(193, 132);
            this.tIssuer.Name = "tIssuer";
            this.tIssuer.ReadOnly = true;
            this.tIssuer.Size = new System.Drawing.Size(322, 20);
            this.tIssuer.TabIndex = 86;
            // 
            // lIssuer
            // 
            this.lIssuer.AutoSize = true;
            this.lIssuer.Location = new System.Drawing.Point(24, 135);
            this.lIssuer.Name = "lIssuer";
            this.lIssuer.Size = new System.Drawing.Size(57, 13);
            this.lIssuer.TabIndex = 87;
            this.lIssuer.Text = "wystawca:";
            // 
            // lOwner
            // 
            this.lOwner.AutoSize = true;
            this.lOwner.Location = new System.Drawing.Point(24, 62);
            this.lOwner.Name = "lOwner";
            this.lOwner.Size = new System.Drawing.Size(57, 13);
            this.lOwner.TabIndex = 95;
            this.lOwner.Text = "właściciel:";
            // 
            // lPinLocked
            // 
            this.lPinLocked.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lPinLocked.AutoEllipsis = true;
            this.lPinLocked.ForeColor = System.Drawing.Color.Red;
            this.lPinLocked.Location = new System.Drawing.Point(193, 226);
            this.lPinLocked.Name = "lPinLocked";
            this.lPinLocked.Size = new System.Drawing.Size(322, 13);
            this.lPinLocked.TabIndex = 101;
            this.lPinLocked.Text = "label1";
            // 
            // ltCardNo
            // 
            this.ltCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltCardNo.Location = new System.Drawing.Point(198, 184);
            this.ltCardNo.Name = "ltCardNo";
            this.ltCardNo.Size = new System.Drawing.Size(309, 13);
            this.ltCardNo.TabIndex = 100;
            this.ltCardNo.Text = "label2";
            // 
            // tPin
            // 
            this.tPin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tPin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tPin.Location = new System.Drawing.Point(193, 203);
            this.tPin.Name = "tPin";
            this.tPin.Size = new System.Drawing.Size(322, 20);
            this.tPin.TabIndex = 2;
            this.tPin.UseSystemPasswordChar = true;
            this.tPin.WordWrap = false;
            this.tPin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPin_KeyPress);
            // 
            // lPin
            // 
            this.lPin.AutoSize = true;
            this.lPin.Location = new System.Drawing.Point(24, 206);
            this.lPin.Name = "lPin";
            this.lPin.Size = new System.Drawing.Size(24, 13);
            this.lPin.TabIndex = 99;
            this.lPin.Text = "pin:";
            // 
            // tCardNo
            // 
            this.tCardNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tCardNo.Enabled = false;
            this.tCardNo.Location = new System.Drawing.Point(193, 180);
            this.tCardNo.Name = "tCardNo";
            this.tCardNo.ReadOnly = true;
            this.tCardNo.Size = new System.Drawing.Size(322, 20);
            this.tCardNo.TabIndex = 97;
            // 
            // lCardNo
            // 
            this.lCardNo.AutoSize = true;
            this.lCardNo.Location = new System.Drawing.Point(24, 183);
            this.lCardNo.Name = "lCardNo";
            this.lCardNo.Size = new System.Drawing.Size(65, 13);
            this.lCardNo.TabIndex = 98;
            this.lCardNo.Text = "numer karty:";
            // 
            // ltValidity
            // 
            this.ltValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltValidity.Location = new System.Drawing.Point(198, 160);
            this.ltValidity.Name = "ltValidity";
            this.ltValidity.Size = new System.Drawing.Size(309, 13);
            this.ltValidity.TabIndex = 104;
            this.ltValidity.Text = "label2";
            // 
            // tValidity
            // 
            this.tValidity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tValidity.Enabled = false;
            this.tValidity.Location = new System.Drawing.Point(193, 156);
            this.tValidity.Name = "tValidity";
            this.tValidity.ReadOnly = true;
            this.tValidity.Size = new System.Drawing.Size(322, 20);
            this.tValidity.TabIndex = 102;
            // 
            // lValidity
            // 
            this.lValidity.AutoSize = true;
            this.lValidity.Location = new System.Drawing.Point(24, 159);
            this.lValidity.Name = "lValidity";
            this.lValidity.Size = new System.Drawing.Size(83, 13);
            this.lValidity.TabIndex = 103;
            this.lValidity.Text = "okres ważności:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label2.Location = new System.Drawing.Point(15, 247);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(503, 2);
            this.label2.TabIndex = 105;
            // 
            // lSignTemplate
            // 
            this.lSignTemplate.AutoSize = true;
            this.lSignTemplate.Location = new System.Drawing.Point(12, 259);
            this.lSignTemplate.Name = "lSignTemplate";
            this.lSignTemplate.Size = new System.Drawing.Size(90, 13);
            this.lSignTemplate.TabIndex = 106;
            this.lSignTemplate.Text = "schemat podpisu:";
            // 
            // cbSignTemplate
            // 
            this.cbSignTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSignTemplate.FormattingEnabled = true;
            this.cbSignTemplate.Location = new System.Drawing.Point(122, 256);
            this.cbSignTemplate.Name = "cbSignTemplate";
            this.cbSignTemplate.Size = new System.Drawing.Size(393, 21);
            this.cbSignTemplate.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label3.Location = new System.Drawing.Point(15, 285);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(503, 2);
            this.label3.TabIndex = 108;
            // 
            // lInFolder
            // 
            this.lInFolder.AutoSize = true;
            this.lInFolder.Location = new System.Drawing.Point(12, 297);
            this.lInFolder.Name = "lInFolder";
            this.lInFolder.Size = new System.Drawing.Size(96, 13);
            this.lInFolder.TabIndex = 109;
            this.lInFolder.Text = "katalog wejściowy:";
            // 
            // ltInFolder
            // 
            this.ltInFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltInFolder.Location = new System.Drawing.Point(24, 321);
            this.ltInFolder.Name = "ltInFolder";
            this.ltInFolder.Size = new System.Drawing.Size(406, 13);
            this.ltInFolder.TabIndex = 111;
            this.ltInFolder.Text = "label2";
            // 
            // tInFolder
            // 
            this.tInFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tInFolder.Enabled = false;
            this.tInFolder.Location = new System.Drawing.Point(19, 317);
            this.tInFolder.Name = "tInFolder";
            this.tInFolder.ReadOnly = true;
            this.tInFolder.Size = new System.Drawing.Size(415, 20);
            this.tInFolder.TabIndex = 110;
            // 
            // bInFolder
            // 
            this.bInFolder.Location = new System.Drawing.Point(440, 314);
            this.bInFolder.Name = "bInFolder";
            this.bInFolder.Size = new System.Drawing.Size(75, 23);
            this.bInFolder.TabIndex = 7;
            this.bInFolder.Text = "przeglądaj";
            this.bInFolder.UseVisualStyleBackColor = true;
            this.bInFolder.Click += new System.EventHandler(this.bInFolder_Click);
            // 
            // cbDeleteFilesInInFolder
            // 
            this.cbDeleteFilesInInFolder.AutoSize = true;
            this.cbDeleteFilesInInFolder.Location = new System.Drawing.Point(295, 295);
            this.cbDeleteFilesInInFolder.Name = "cbDeleteFilesInInFolder";
            this.cbDeleteFilesInInFolder.Size = new System.Drawing.Size(139, 17);
            this.cbDeleteFilesInInFolder.TabIndex = 5;
            this.cbDeleteFilesInInFolder.Text = "usuń pliki po podpisaniu";
            this.cbDeleteFilesInInFolder.UseVisualStyleBackColor = true;
            // 
            // bOutFolder
            // 
            this.bOutFolder.Location = new System.Drawing.Point(440, 363);
            this.bOutFolder.Name = "bOutFolder";
            this.bOutFolder.Size = new System.Drawing.Size(75, 23);
            this.bOutFolder.TabIndex = 8;
            this.bOutFolder.Text = "przeglądaj";
            this.bOutFolder.UseVisualStyleBackColor = true;
            this.bOutFolder.Click += new System.EventHandler(this.bOutFolder_Click);
            // 
            // ltOutFolder
            // 
            this.ltOutFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltOutFolder.Location = new System.Drawing.Point(24, 370);
            this.ltOutFolder.Name = "ltOutFolder";
            this.ltOutFolder.Size = new System.Drawing.Size(406, 13);
            this.ltOutFolder.TabIndex = 116;
            this.ltOutFolder.Text = "label2";
            // 
            // tOutFolder
            // 
            this.tOutFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tOutFolder.Enabled = false;
            this.tOutFolder.Location = new System.Drawing.Point(19, 366);
            this.tOutFolder.Name = "tOutFolder";
            this.tOutFolder.ReadOnly = true;
            this.tOutFolder.Size = new System.Drawing.Size(415, 20);
            this.tOutFolder.TabIndex = 115;
            // 
            // lOutFolder
            // 
            this.lOutFolder.AutoSize = true;
            this.lOutFolder.Location = new System.Drawing.Point(12, 346);
            this.lOutFolder.Name = "lOutFolder";
            this.lOutFolder.Size = new System.Drawing.Size(95, 13);
            this.lOutFolder.TabIndex = 114;
            this.lOutFolder.Text = "katalog wyjściowy:";
            // 
            // lLog
            // 
            this.lLog.AutoSize = true;
            this.lLog.Location = new System.Drawing.Point(12, 396);
            this.lLog.Name = "lLog";
            this.lLog.Size = new System.Drawing.Size(43, 13);
            this.lLog.TabIndex = 117;
            this.lLog.Text = "plik log:";
            // 
            // bLogFile
            // 
            this.bLogFile.Location = new System.Drawing.Point(440, 411);
            this.bLogFile.Name = "bLogFile";
            this.bLogFile.Size = new System.Drawing.Size(75, 23);
            this.bLogFile.TabIndex = 9;
            this.bLogFile.Text = "przeglądaj";
            this.bLogFile.UseVisualStyleBackColor = true;
            this.bLogFile.Click += new System.EventHandler(this.bLogFile_Click);
            // 
            // ltLogFile
            // 
            this.ltLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltLogFile.Location = new System.Drawing.Point(24, 418);
            this.ltLogFile.Name = "ltLogFile";
            this.ltLogFile.Size = new System.Drawing.Size(406, 13);
            this.ltLogFile.TabIndex = 120;
            this.ltLogFile.Text = "label2";
            // 
            // tLogFile
            // 
            this.tLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tLogFile.Enabled = false;
            this.tLogFile.Location = new System.Drawing.Point(19, 414);
            this.tLogFile.Name = "tLogFile";
            this.tLogFile.ReadOnly = true;
            this.tLogFile.Size = new System.Drawing.Size(415, 20);
            this.tLogFile.TabIndex = 119;
            // 
            // PadesMassSign
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(527, 487);
            this.Controls.Add(this.bLogFile);
            this.Controls.Add(this.ltLogFile);
            this.Controls.Add(this.tLogFile);
            this.Controls.Add(this.lLog);
            this.Controls.Add(this.bOutFolder);
            this.Controls.Add(this.ltOutFolder);
            this.Controls.Add(this.tOutFolder);
            this.Controls.Add(this.lOutFolder);
            this.Controls.Add(this.cbDeleteFilesInInFolder);
            this.Controls.Add(this.bInFolder);
            this.Controls.Add(this.ltInFolder);
            this.Controls.Add(this.tInFolder);
            this.Controls.Add(this.lInFolder);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbSignTemplate);
            this.Controls.Add(this.lSignTemplate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ltValidity);
            this.Controls.Add(this.tValidity);
            this.Controls.Add(this.lValidity);
            this.Controls.Add(this.lPinLocked);
            this.Controls.Add(this.ltCardNo);
            this.Controls.Add(this.tPin);
            this.Controls.Add(this.lPin);
            this.Controls.Add(this.tCardNo);
            this.Controls.Add(this.lCardNo);
            this.Controls.Add(this.lOwner);
            this.Controls.Add(this.ltCertSerialNo);
            this.Controls.Add(this.tCertSerialNo);
            this.Controls.Add(this.lCertSerialNo);
            this.Controls.Add(this.ltCertType);
            this.Controls.Add(this.tCertType);
            this.Controls.Add(this.lCertType);
            this.Controls.Add(this.ltIssuer);
            this.Controls.Add(this.tIssuer);
            this.Controls.Add(this.lIssuer);
            this.Controls.Add(this.lCertData);
            this.Controls.Add(this.cbCertList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.lSeparator1);
            this.Controls.Add(this.LTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PadesMassSign";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PadesMassSign";
            this.Shown += new System.EventHandler(this.PadesMassSign_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
