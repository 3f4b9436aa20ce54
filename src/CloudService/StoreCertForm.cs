using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace CloudService
{
    /// <SUMMARY>
    /// Okno dialogowe do zapisu certyfikatu na karcie SimplySign
    /// </SUMMARY>
    public partial class StoreCertForm : Form
    {
        /// <SUMMARY>
        /// Zwykły konstruktor
        /// </SUMMARY>
        public StoreCertForm()
        {
            InitializeComponent();

            // aktualizacja wszystkich opisów okienka
            refreshUi();

            // blokada przycisku OK
            bOk.Enabled = false;

            // sugerowany folder na certyfikaty
            ofdBrowseCert.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }


        /// <SUMMARY>
        /// Aktualizacja wszystkich opisów okienka dialogowego zgodnie z obowiązującym językiem interfejsu użytkownika
        /// </SUMMARY>
        private void refreshUi()
        {
            // Every caption set in the designer is overwritten here from MainForm.texts in the
            // culture MainForm.ci, so a control added without a line here keeps its designer text.
            Text              = MainForm.texts.GetString("AppName",           MainForm.ci);
            LTitle.Text       = MainForm.texts.GetString("StoringCertificate",MainForm.ci);
            bBrowse.Text      = MainForm.texts.GetString("ChooseCertFile",    MainForm.ci);
            lCertData.Text    = MainForm.texts.GetString("CertData",          MainForm.ci);
            lCertOwner.Text   = MainForm.texts.GetString("CertOwner",         MainForm.ci);
            lCertType.Text    = MainForm.texts.GetString("CertType",          MainForm.ci);
            lCertSerialNo.Text= MainForm.texts.GetString("CertSerialNo",      MainForm.ci);
            lCertIssuer.Text  = MainForm.texts.GetString("CertIssuer",        MainForm.ci);
            lCertValidity.Text= MainForm.texts.GetString("CertValidity",      MainForm.ci);
            lCertPublicKey.Text=MainForm.texts.GetString("CertPublicKey",     MainForm.ci);
            lDestCardNo.Text  = MainForm.texts.GetString("StoreCertCardNo",   MainForm.ci);
            bOk.Text          = MainForm.texts.GetString("OkButton",          MainForm.ci);
            bCancel.Text      = MainForm.texts.GetString("CancelButton",      MainForm.ci);
        }


        /// <SUMMARY>
        /// Obsługa wciśnięcia przycisku "wybierz plik certyfikatu"
        /// </SUMMARY>
        private void bBrowse_Click(object sender, EventArgs e)
        {
            // Cancelling the file dialog returns before anything is cleared, so the previously
            // shown certificate and the state of OK stay as they were.
            if(ofdBrowseCert.ShowDialog(this)!=DialogResult.OK)
            {
                return;
            }

            // czyszczenie danych poprzedniego certyfikatu
            ltCertType.Text    ="";
            // Everything is cleared and OK is disabled before parsing, so any early return below
            // leaves no stale details and nothing that can be sent.
            ltCertSerialNo.Text="";
            ltOwner.Text       ="";
            ltIssuer.Text      ="";
            ltValidity.Text    ="";
            ltPublicKey.Text   ="";
            ltCardNo.Text      ="";
            bOk.Enabled        =false;

            byte[] fileData=null;


            // odczyt pliku
            try
            {
                // wczytanie co najwyżej kilku pierwszych kilobajtów danych
                // na wypadek, gdyby ktoś próbował wczytać bardzo duży plik
                Stream stream=ofdBrowseCert.OpenFile();
                // At most 8192 bytes are read. A larger file is cut there, and the parsers below
                // see only that prefix.
                long length=8192L;
                if(stream.Length<length)
                {
                    length=stream.Length;
                }
                fileData=new byte[length];
                int read=stream.Read(fileData, 0, fileData.Length);
                stream.Close();
                // A short read is treated like an I/O failure, and both end in the same message.
                if(read!=length)
                {
                    throw new Exception();
                }
            }
            catch
            {
                MessageBox.Show(MainForm.texts.GetString("CantReadCertFile", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            // parsowanie certyfikatu w formacie PEM
            X509Certificate2 certificate=null;
            // Formats are tried in order: PEM text, then raw bytes, then PKCS#7. Each failure is
            // swallowed, and only a null certificate after all three counts as an error.
            try
            {
                certificate=CloudData.x509CertificatePem2Obj(Encoding.ASCII.GetString(fileData));
            }
            catch
            {
                // nic nie rób... po prostu certyfikat nie jest w formacie PEM
            }


            // parsowanie binarne certyfikatu
            if(certificate==null)
            {
                try
                {
                    certificate=new X509Certificate2(fileData);
                }
                catch
                {
                    // nic nie rób... po prostu certyfikat nie jest w formacie DER
                }
            }


            // parsowanie certyfikatu z pośrednikami PKCS7
            if(certificate==null)
            {
                try
                {
                    SignedCms signedCms=new SignedCms();
                    signedCms.Decode(fileData);
                    // Only the first certificate of the PKCS#7 collection is used. An empty
                    // collection throws and falls through to the error below.
                    certificate=signedCms.Certificates[0];
                }
                catch
                {
                    // nic nie rób... po prostu certyfikat nie jest w formacie PKCS7
                }
            }


            // jeżeli certyfikat nie dał się sparsować - informacja dla użytkownika
            if(certificate==null)
            {
                MessageBox.Show(MainForm.texts.GetString("CantParseCertFile", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            // przygotowanie reprezentacji PEM certyfikatu do wysłania na serwer
            localCert=CloudData.x509CertificateDer2Pem(certificate.GetRawCertData());


            // wyłowienie danych certyfikatu do wyświetlenia
            ltOwner.Text       =CloudData.getCertSubject(certificate);
            // Type codes outside 0 to 5 leave the type label empty.
            switch(CloudData.getCertType(certificate))
            {
                case CloudData.CERT_TYPE_UNKNOWN:  ltCertType.Text = MainForm.texts.GetString("CertTypeUnknown", MainForm.ci);  break;
                case CloudData.CERT_TYPE_Q:        ltCertType.Text = MainForm.texts.GetString("CertTypeQ", MainForm.ci);        break;
                case CloudData.CERT_TYPE_NQ:       ltCertType.Text = MainForm.texts.GetString("CertTypeNQ", MainForm.ci);       break;
                case CloudData.CERT_TYPE_QSEAL:    ltCertType.Text = MainForm.texts.GetString("CertTypeQSeal", MainForm.ci);    break;
                case CloudData.CERT_TYPE_QNATURAL: ltCertType.Text = MainForm.texts.GetString("CertTypeQNatural", MainForm.ci); break;
                case CloudData.CERT_TYPE_NQCODE:   ltCertType.Text = MainForm.texts.GetString("CertTypeNQCode", MainForm.ci);   break;
            }
            ltCertSerialNo.Text= CloudData.getCertSerialNo(certificate, true);
            ltIssuer.Text      =CloudData.getCertIssuer(certificate);
            ltValidity.Text    =CloudData.getCertValidity(0, certificate);
            ltPublicKey.Text   =CloudData.getCertPublicKeyInfo(certificate);

            // wyciągnięcie klucza publicznego do szukania po kartach SimplySign
            string localPub=null;
            // localCert is already set at this point, but OK stays disabled unless every card
            // check below passes.
            SoftcardData localCard=null;
            foreach(SoftcardData card in CloudData.cloud_cards)
            {
                // Only valid cards are searched, and the first card holding a key for this
                // certificate wins. Its key string in localPub is reused for the duplicate-key
                // check further down.
                if(card.valid)
                {
                    localPub=card.getPubKeyByCert(certificate);
                    if(localPub!=null)
                    {
                        localCard=card;
                        break;
                    }
                }
            }

            // przerwanie działania funkcji w razie niepowodzenia w znalezieniu karty z kluczem certyfikatu
            if(localCard==null)
            {
                    MessageBox.Show(MainForm.texts.GetString("CertPublicKeyNotFound", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
            }

            // numer karty SimplySign, na którą ma zostać przesłany certyfikat
            localCardNo=localCard.nr;
            string localCardStr=localCard.getCardNoUserFriendly();
            if(localCard.userName!=null)
            {
                localCardStr+=" ["+localCard.userName+"]";
            }
            ltCardNo.Text = localCardStr;

            // sprawdzenie, czy nie ma już takiego certyfikatu na wybranej karcie
            if(localCard.getCertOnCard(localCert)!=null)
            {
                // An identical certificate already on the card is reported as information rather
                // than an error, but OK stays disabled just the same.
                MessageBox.Show(MainForm.texts.GetString("CertAlreadyOnCard", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }


            // sprawdzenie, czy nie ma innego certyfikatu z tym samym kluczem na wybranej karcie
            if(localCard.getCertWithPubKey(localPub)!=null)
            {
                // A different certificate with the same key on the card also blocks storing.
                MessageBox.Show(MainForm.texts.GetString("CertWithPublicKeyAlreadyOnCard", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // odblokowanie przycisku, który zainicjuje transfer certyfikatu na kartę
            bOk.Enabled=true;
            bOk.Focus();
        }


        /// <SUMMARY>
        /// Anulowanie dialogu
        /// </SUMMARY>
        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <SUMMARY>
        /// Wciśnięcie przycisku OK - wysłanie do serwera żądania zapisu wskazanego certyfikatu na karcie SimplySign
        /// </SUMMARY>
        private void bOk_Click(object sender, EventArgs e)
        {
            string errStr=null;

            // The server call below returns its code only when finished, and the wait cursor
            // covers that time.
            Cursor.Current=Cursors.WaitCursor;

            // komenda wysyłająca żądanie zapisu certyfikatu na serwer
            uint retCode=ServerProtocol.addCertificate(true, localCardNo, localCert, ref errStr);

            // przywrócenie normalnego kursora po zakończeniu operacji zapisu certyfikatu
            Cursor.Current=Cursors.Arrow;

            // raport błędów zapisu certyfikatu
            if(retCode!=ServerProtocol.SERVER_OK)
            {
                // The resource text holds literal backslash-n pairs, which are turned into line
                // breaks here. The server's error text follows after a space.
                MessageBox.Show(MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n")+" "+errStr, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Only code 14 closes the dialog, with the result No. Any other failure keeps it
                // open so OK can be pressed again with the same certificate.
                if(retCode==ServerProtocol.SERVER_TICKET_TIME_OUT)
                {
                    // specyficzny kod zwracany dialogowi głównemu, że nie ma uprawnień do przesłania certyfikatu
                    DialogResult=DialogResult.No;
                    Close();
                }
                return;
            }

            DialogResult=DialogResult.OK;


            // ogłoszenie sukcesu przesłania certyfikatu
            MessageBox.Show(MainForm.texts.GetString("CertificateStored", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        /// <SUMMARY>
        /// certyfikat (PEM) do zapisania na wskazanej karcie
        /// </SUMMARY>
        private string localCert;
        /// <SUMMARY>
        /// numer karty, na którą zostanie zapisany certyfikat
        /// </SUMMARY>
        private string localCardNo;
    }
}
