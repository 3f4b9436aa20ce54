/*
 * Dialog that has the server create an RSA 2048 key on a chosen card, builds a PKCS#10 request for
 * the entered subject, has the card sign it and saves it as PEM. refreshUi re-derives which
 * controls are usable after each card change or failed attempt. bOk_Click checks the fields and
 * calls generateKeyPair, then buildRequest, whose callback calls signKey on the digest. The final
 * server code picks the message and whether the dialog closes. The caller reads DialogResult: OK
 * after a save or any card change, No after a ticket timeout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CloudService
{
    public partial class GeneratePKCS10Form : Form
    {
        /// <summary>
        /// Only the DER content bytes of each OID; Asn1TLV adds the tag and length.
        /// </summary>
        private static readonly byte[] OID_COMMON_NAME = { 0x55, 0x04, 0x03 };                                              // 2.5.4.3
        private static readonly byte[] OID_COUNTRY = { 0x55, 0x04, 0x06 };                                                  // 2.5.4.6
        private static readonly byte[] OID_ORGANIZATION = { 0x55, 0x04, 0x0A };                                             // 2.5.4.10
        private static readonly byte[] OID_EMAIL = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x01 };              // 1.2.840.113549.1.9.1
        private static readonly byte[] OID_SHA256_RSA = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B };         // 1.2.840.113549.1.1.11
        /// <summary>
        /// The constructed flag combined with the universal type gives the SEQUENCE and SET tags
        /// that constructed() needs.
        /// </summary>
        private const uint TAG_SEQUENCE = Asn1Const.TYPE_FLAG_CONSTRUCTED | Asn1Const.TYPE_SEQUENCE;
        private const uint TAG_SET = Asn1Const.TYPE_FLAG_CONSTRUCTED | Asn1Const.TYPE_SET;

        /// <summary>
        /// Indexed in step with cbCardList items, so SelectedIndex picks the card.
        /// </summary>
        private SoftcardData[] cards;
        /// <summary>
        /// Set once a key was generated or the PIN counter changed, so that Cancel still returns OK.
        /// </summary>
        private bool cardChanged;

        /// <summary>
        /// cardList must hold at least one card, because SelectedIndex is set to 0 below.
        /// </summary>
        public GeneratePKCS10Form(SoftcardData[] cardList)
        {
            InitializeComponent();

            // All texts are looked up once for MainForm.ci, so a later culture change does not
            // affect an open dialog.
            Text = MainForm.texts.GetString("AppName", MainForm.ci);
            lTitle.Text = MainForm.texts.GetString("GeneratePKCS10", MainForm.ci);
            lCardNo.Text = MainForm.texts.GetString("CardNo", MainForm.ci);
            lCommonName.Text = MainForm.texts.GetString("GenPKCS10CommonName", MainForm.ci);
            lOrganization.Text = MainForm.texts.GetString("GenPKCS10Organization", MainForm.ci);
            lCountry.Text = MainForm.texts.GetString("GenPKCS10Country", MainForm.ci);
            lEmail.Text = MainForm.texts.GetString("GenPKCS10Email", MainForm.ci);
            lFile.Text = MainForm.texts.GetString("GenPKCS10File", MainForm.ci);
            bBrowse.Text = MainForm.texts.GetString("SFSBrowse", MainForm.ci);
            lPin.Text = MainForm.texts.GetString("Pin", MainForm.ci);
            lCardMemoryFull.Text = MainForm.texts.GetString("GenPKCS10CardMemoryFull", MainForm.ci);
            lFieldRequired.Text = MainForm.texts.GetString("GenPKCS10FieldRequired", MainForm.ci);
            bOk.Text = MainForm.texts.GetString("OkButton", MainForm.ci);
            bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);

            cards = cardList;
            foreach (SoftcardData card in cards)
            {
                // A card with a user shows as its number plus "[user]"; without one, the number
                // alone.
                string cardName = card.getCardNoUserFriendly();
                if (card.userName != null)
                    cardName += " [" + card.userName + "]";
                cbCardList.Items.Add(cardName);
            }
            // With a single card there is nothing to choose, so the list is locked.
            if (cards.Length == 1)
                cbCardList.Enabled = false;
            // Setting the index raises SelectedIndexChanged, so refreshUi has already run before
            // the dialog appears.
            cbCardList.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the PIN controls only for cards that need a PIN, and disables Ok when the PIN is
        /// locked or the card has no room for another key.
        /// </summary>
        private void refreshUi()
        {
            SoftcardData card = cards[cbCardList.SelectedIndex];
            // Both are re-enabled first because the card shown before may have disabled them.
            bOk.Enabled = true;
            tPin.Enabled = true;
            // Full when the key count equals max_key_count; a null key list counts as not full.
            bool memoryFull = (card.public_keys != null) && (card.public_keys.Count == card.max_key_count);
            lCardMemoryFull.Visible = memoryFull;
            if (memoryFull)
                bOk.Enabled = false;
            // Only the TOKEN_LOGIN_NEED bit decides whether a PIN is asked for.
            bool pinNeeded = (card.tokenFlags & SoftcardData.TOKEN_LOGIN_NEED) != 0;
            lPin.Visible = pinNeeded;
            tPin.Visible = pinNeeded;
            lPinLocked.Visible = pinNeeded;
            if (!pinNeeded)
                return;
            // A pin_count of 0 means no attempts remain, so neither entry nor Ok is allowed.
            if (card.pin_count == 0)
            {
                lPinLocked.Text = MainForm.texts.GetString("CardOpNotAllowedPinLocked", MainForm.ci);
                lPinLocked.ForeColor = Color.Red;
                tPin.Enabled = false;
                bOk.Enabled = false;
            }
            else
            {
                // With 3 attempts the label reads the AttemptsLeft text followed by 3; only the
                // last attempt shows in red.
                lPinLocked.Text = MainForm.texts.GetString("AttemptsLeft", MainForm.ci) + card.pin_count;
                lPinLocked.ForeColor = (card.pin_count == 1) ? Color.Red : SystemColors.WindowText;
            }
        }

        private void cbCardList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is -1 while the list has no selection, which would make cards[...] throw
            // in refreshUi.
            if (cbCardList.SelectedIndex < 0)
                return;
            // The PIN is cleared so that one card's PIN is never sent for another card.
            tPin.Text = "";
            refreshUi();
        }

        private void GeneratePKCS10Form_Shown(object sender, EventArgs e)
        {
            // Focus is set in Shown because a control cannot take focus before the form is
            // visible.
            tCommonName.Focus();
        }

        private void bBrowse_Click(object sender, EventArgs e)
        {
            // Only the path is chosen here; the file is written after a successful signing.
            if (sfdSaveReq.ShowDialog(this) == DialogResult.OK)
                tFile.Text = sfdSaveReq.FileName;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // Even when cancelled, a card that lost a PIN attempt or gained a key reports OK so
            // the caller can react.
            if (cardChanged)
                DialogResult = DialogResult.OK;
            Close();
        }

        private void tPin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in the PIN box acts like the Ok button.
            if (e.KeyChar == '\r')
                bOk_Click(sender, e);
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            SoftcardData card = cards[cbCardList.SelectedIndex];
            string commonName = tCommonName.Text.Trim();
            string country = tCountry.Text.Trim();
            string email = tEmail.Text.Trim();
            string encPin = null;
            string error = null;
            Control field = null;
            // Checks run in this order and only the first failure is reported; field gets the
            // focus.
            if (commonName.Length == 0)
            {
                error = "GenPKCS10CommonNameNotPresent";
                field = tCommonName;
            }
            else if (country.Length != 0 && (country.Length != 2 || !Asn1Utils.isPrintableString(country)))
            {
                error = "GenPKCS10CountryInvalid";
                field = tCountry;
            }
            else if (!Asn1Utils.isIA5String(email))
            {
                error = "GenPKCS10EmailInvalid";
                field = tEmail;
            }
            else if (tFile.Text.Length == 0)
            {
                error = "GenPKCS10FileNotPresent";
                field = bBrowse;
            }
            else if (tPin.Visible)
            {
                encPin = MainForm.encodePin(tPin.Text);
                field = tPin;
                if (tPin.Text.Length == 0)
                    error = "PinNotEntered";
                else if (!CloudData.isPinFormatValid(encPin, card.max_pin_bytes, card.min_pin_bytes))
                    error = (tPin.Text.Length < card.min_pin_bytes) ? "PinTooShort" : (encPin.Length > 2 * card.max_pin_bytes) ? "PinTooLong" : "PinInvalidCharacters";
            }
            // field is set on every path that sets error, so Focus never runs on null.
            if (error != null)
            {
                MessageBox.Show(MainForm.texts.GetString(error, MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                field.Focus();
                return;
            }

            string rVal = "";
            string pubKey = "";
            string signature = "";
            byte[] der = null;
            // The server calls block the UI thread, so a wait cursor is shown until they return.
            Cursor.Current = Cursors.WaitCursor;
            uint copRet = ServerProtocol.generateKeyPair(true, card.nr, encPin, ServerProtocol.KEY_TYPE_RSA, "2048", ref pubKey, ref rVal);
            if (copRet == ServerProtocol.SERVER_OK)
            {
                // The card now holds a new key, whatever happens to the request.
                cardChanged = true;
                // The key's PEM becomes DER SubjectPublicKeyInfo. The callback writes copRet, so a
                // signing failure replaces the generate result and leaves der null.
                der = buildRequest(commonName, tOrganization.Text.Trim(), country, email, CloudData.publicKeyPem2Der(pubKey), delegate(byte[] hash)
                {
                    // The digest goes to the server as text from bin2txt, and the returned
                    // signature is turned back into bytes by txt2bin.
                    copRet = ServerProtocol.signKey(true, card.nr, encPin, ServerProtocol.HASH_ALG_SHA256, CloudData.bin2txt(hash, false, '\0'), pubKey, ref signature, ref rVal);
                    return (copRet == ServerProtocol.SERVER_OK) ? CloudData.txt2bin(signature, false) : null;
                });
            }
            Cursor.Current = Cursors.Arrow;

            bool saved = false;
            MessageBoxIcon icon = MessageBoxIcon.Error;
            string message;
            // copRet now holds the generate result, or the sign result when generation worked.
            switch (copRet)
            {
                case ServerProtocol.SERVER_OK:
                {
                    try
                    {
                        // WriteAllText overwrites an existing file; any write error becomes the
                        // message, saved stays false and the dialog stays open.
                        File.WriteAllText(tFile.Text, CloudData.pkcs10Der2Pem(der));
                        icon = MessageBoxIcon.Information;
                        message = MainForm.texts.GetString("GenPKCS10Ok", MainForm.ci) + " " + tFile.Text;
                        saved = true;
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }
                    break;
                }
                case ServerProtocol.SERVER_INVALID_PIN: //Nieprawidlowy pin
                {
                    message = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci);
                    // A wrong PIN uses up an attempt, so the card counts as changed.
                    cardChanged = true;
                    // PinHasBeenLocked is added when the card data's pin_count reads 0.
                    if (card.pin_count == 0)
                        message += "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                    break;
                }
                case ServerProtocol.SERVER_PIN_LOCKED:
                {
                    message = MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci);
                    cardChanged = true;
                    break;
                }
                // Code 14 also ends here, and afterwards the dialog closes with No.
                default:
                {
                    // Literal "\n" pairs in the resource text become real line breaks, and the
                    // server's rVal is appended.
                    message = MainForm.texts.GetString("ServerOpError", MainForm.ci).Replace("\\n", "\n") + " " + rVal;
                    break;
                }
            }

            MessageBox.Show(message, MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.OK, icon);

            // After a ticket timeout the dialog closes with No, whatever else happened.
            if (copRet == ServerProtocol.SERVER_TICKET_TIME_OUT)
            {
                DialogResult = DialogResult.No;
                Close();
            }
            else if (saved)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // The dialog stays open, and refreshUi redraws the attempts, lock state and
                // memory-full notice.
                refreshUi();
            }
        }

        /// <summary>
        /// Builds the DER of a PKCS#10 request for the given subject fields (empty ones are left
        /// out) and SubjectPublicKeyInfo DER. sign gets the SHA-256 digest of the
        /// CertificationRequestInfo and returns the RSA PKCS#1 v1.5 signature, or null, which makes
        /// the result null.
        /// </summary>
        internal static byte[] buildRequest(string commonName, string organization, string country, string email, byte[] publicKeyInfo, Func<byte[], byte[]> sign)
        {
            // Entries are added in the order C, O, CN, E; empty fields are skipped, so the subject
            // may hold fewer entries.
            List<Asn1TLV> name = new List<Asn1TLV>();
            addNameEntry(name, OID_COUNTRY, Asn1Const.TYPE_PRINTABLE_STRING, country);
            addNameEntry(name, OID_ORGANIZATION, Asn1Const.TYPE_UTF8_STRING, organization);
            addNameEntry(name, OID_COMMON_NAME, Asn1Const.TYPE_UTF8_STRING, commonName);
            addNameEntry(name, OID_EMAIL, Asn1Const.TYPE_IA5_STRING, email);

            // CertificationRequestInfo: version 0, subject, public key, empty attributes [0].
            Asn1TLV info = constructed(TAG_SEQUENCE,
                new Asn1TLV(Asn1Const.TYPE_INTEGER, Asn1Utils.encodeIntegerFromUInt(0)),
                constructed(TAG_SEQUENCE, name.ToArray()),
                Asn1TLV.decodeTLV(publicKeyInfo),
                new Asn1TLV(Asn1Const.TYPE_FLAG_CONTEXT_SPECIFIC | Asn1Const.TYPE_FLAG_CONSTRUCTED, null));
            // The digest covers the DER of info exactly as it is embedded below, so info must not
            // change after hashing.
            byte[] signature;
            using (SHA256 sha = SHA256.Create())
            {
                signature = sign(sha.ComputeHash(info.Encode()));
            }
            // A null from sign means the card refused, so no request is built.
            if (signature == null)
                return null;

            // Outer SEQUENCE of info, the SHA-256-with-RSA algorithm identifier with NULL
            // parameters, and the signature as a BIT STRING.
            return constructed(TAG_SEQUENCE,
                info,
                constructed(TAG_SEQUENCE, new Asn1TLV(Asn1Const.TYPE_OBJECT_IDENTIFIER, OID_SHA256_RSA), new Asn1TLV(Asn1Const.TYPE_NULL, null)),
                new Asn1TLV(Asn1Const.TYPE_BIT_STRING, Asn1Utils.encodeBitStringFromByteArray(signature, false))).Encode();
        }

        /// <summary>
        /// Adds SET { SEQUENCE { type, value } } unless the text is empty. UTF8String text that
        /// fits a PrintableString is written as one.
        /// </summary>
        private static void addNameEntry(List<Asn1TLV> name, byte[] oid, byte stringType, string txt)
        {
            // txt must not be null; callers pass trimmed text, which may be empty.
            if (txt.Length == 0)
                return;
            // "Acme Ltd" fits PrintableString and is written as one; text with letters outside
            // that set stays UTF8String.
            if (stringType == Asn1Const.TYPE_UTF8_STRING && Asn1Utils.isPrintableString(txt))
                stringType = Asn1Const.TYPE_PRINTABLE_STRING;
            // Each attribute gets its own SET, so the subject holds one single-valued RDN per
            // field.
            name.Add(constructed(TAG_SET, constructed(TAG_SEQUENCE, new Asn1TLV(Asn1Const.TYPE_OBJECT_IDENTIFIER, oid), new Asn1TLV(stringType, Asn1Utils.encodeString(stringType, txt)))));
        }

        private static Asn1TLV constructed(uint tag, params Asn1TLV[] items)
        {
            // The node starts with a null value, and its children go into valList in the given
            // order.
            Asn1TLV tlv = new Asn1TLV(tag, null);
            tlv.valList = new List<Asn1TLV>(items);
            return tlv;
        }
    }
}
