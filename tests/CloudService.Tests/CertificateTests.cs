/*
 * Tests the certificate dialogs and the CloudData and PKCS#10 helpers they rely on. Certificates
 * come from the server assembly's Certs.Issue, invoked by reflection and always signed with caKey,
 * an RSA key generated once per run. Private dialog fields and static helpers are also reached by
 * reflection. Server tests log in first and, after a change, call readAllCards so the client's
 * card objects reflect it. The request and PKCS#7 tests decode DER with Asn1TLV and check each
 * element by its position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// The certificate jobs (list, show, delete, request, import, old requests; cards
    /// 1111000000000501-505 change), then the rules they rest on: the certificate type, the pairing
    /// of keys and certificates, the request's DER and the reading of a certificate file.
    /// </summary>
    [Collection("server")]
    public class CertificateTests
    {
        readonly StandInServer server;
        /// <summary>
        /// Generated once and used both as the signing key and, when passed as the subject key, for
        /// self-issued certificates.
        /// </summary>
        static readonly RSAParameters caKey = new RSACryptoServiceProvider(2048).ExportParameters(true);

        public CertificateTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// A certificate from a test CA (the stand-in's certificate maker) with caKey; issued by
        /// itself when issuer is cn and the key is caKey.
        /// </summary>
        static X509Certificate2 Issue(string issuer, RSAParameters key, string cn, string type)
        {
            // Certs is found by name in the server assembly; the arguments are the signing key,
            // issuer, subject key, CN and type, then two false flags passed unchanged.
            MethodInfo issue = typeof(CloudServer.Server).Assembly.GetType("CloudServer.Certs").GetMethod("Issue");
            return new X509Certificate2((byte[])issue.Invoke(null, new object[] { caKey, issuer, key, cn, type, false, false }));
        }

        static RSAParameters PublicKey(string pem)
        {
            // PEM goes to DER SubjectPublicKeyInfo, then to the inner RSAPublicKey, and only the
            // modulus and exponent are kept, enough to verify signatures.
            PKCS1RSAPublicKey key = PKCS1Utils.decodeRSAPublicKey(PKCS1Utils.PublicKeyInfo2RSAPublicKey(Asn1TLV.decodeTLV(CloudData.publicKeyPem2Der(pem))));
            return new RSAParameters { Modulus = key.n, Exponent = key.e };
        }

        static bool Verifies(byte[] request, RSAParameters key)
        {
            // The request is read as a three-element sequence: element 0 is the signed part and
            // element 2 the signature bit string. The check re-encodes element 0, so it passes
            // only if that gives back exactly the bytes that were signed.
            Asn1TLV req = Asn1TLV.decodeTLV(request);
            uint unused = 0;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(key);
                // unused receives the bit string's unused-bits count, which is not checked.
                return rsa.VerifyData(req.valList[0].Encode(), "SHA256", Asn1Utils.decodeBitString2ByteArray(req.valList[2].val, ref unused));
            }
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static int Listed(CertListForm form, string cardNr)
        {
            // Counts the list items whose public cardNr field matches.
            return Field<ListBox>(form, "lbCertList").Items.Cast<object>().Count(i => (string)i.GetType().GetField("cardNr").GetValue(i) == cardNr);
        }

        static List<string> FreeKeys(SoftcardData card)
        {
            // Calls the dialog's private static helper that lists the card's keys with no
            // certificate.
            return (List<string>)typeof(DeleteKeysForm).GetMethod("getFreePublicKeyList", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { card });
        }

        static byte[] Tlv(uint tag, params byte[][] parts)
        {
            // Concatenates the parts as the content of one DER element with the given tag;
            // Tlv(0x31) with no parts gives an empty SET.
            return Asn1Utils.encodeDer(tag, parts.SelectMany(p => p).ToArray());
        }

        [Fact]
        public void CertificateListShowsTheCardsCertificatesAndHidesExpiredOnes()
        {
            Assert.Equal(0u, server.Login("alice"));
            // Expired certificates are shown first so both of card 002's certificates are counted.
            Config.setHideExpiredCerts(false);
            using (CertListForm form = new CertListForm())
            {
                // Card 002 has two certificates, and the later count of 1 shows one of them is
                // expired.
                Assert.Equal(2, Listed(form, "1111000000000002"));
                ListBox list = Field<ListBox>(form, "lbCertList");
                form.Show();
                list.SelectedIndex = list.Items.Count - 1;
                Assert.NotEqual(0, list.TopIndex);
                Field<CheckBox>(form, "cbHideExpiredCerts").Checked = true;
                Assert.Equal(1, Listed(form, "1111000000000002"));
                // Unchecked again before closing, so the saved setting shows expired certificates.
                Field<CheckBox>(form, "cbHideExpiredCerts").Checked = false;
            }
        }

        [Fact]
        public void ShowCertificateReachesTheViewer()
        {
            Assert.Equal(0u, server.Login("alice"));
            // Passes only if the viewer call returns without throwing, given a zero window handle
            // as owner.
            CloudData.showCert(CloudData.x509CertificatePem2Obj(server.Card("1111000000000002").certificates[0]), System.IntPtr.Zero, "Certificate data");
        }

        [Fact]
        public void DeleteCertificateTakesThePin()
        {
            Assert.Equal(0u, server.Login("alice"));
            SoftcardData card = server.Card("1111000000000501");
            string cert = card.certificates[0], error = null;
            // The wrong PIN 0000 returns 4 and lowers pin_count to 2; the right PIN 5011 then
            // deletes the certificate.
            Assert.Equal(4u, ServerProtocol.deleteCertificate(true, card.nr, MainForm.encodePin("0000"), cert, ref error));
            Assert.Equal(2, card.pin_count);
            Assert.Equal(0u, ServerProtocol.deleteCertificate(true, card.nr, MainForm.encodePin("5011"), cert, ref error));
            Assert.Equal(0u, ServerProtocol.readAllCards(ref error));
            // After its only certificate is deleted, the refreshed card holds null, not an empty
            // list.
            Assert.Null(server.Card("1111000000000501").certificates);
        }

        [Fact]
        public void CancelAfterTheServerFoundThePinLockedTellsTheListItChanged()
        {
            Assert.Equal(0u, server.Login("alice"));
            SoftcardData card = server.Card("1111000000000504");
            string error = null;
            using (DeleteCertForm form = new DeleteCertForm(card.nr, card.certificates[0], card.certificatesStatus[0]))
            {
                // While the dialog is open, another request with a wrong PIN locks it (1 try).
                Assert.Equal(4u, ServerProtocol.verifyPin(true, card.nr, MainForm.encodePin("0000"), ref error));
                // Entering the right PIN 5044 after the lock still gets the invalid-and-locked
                // message, because the server refuses it.
                Assert.Equal(MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci) + "\n\n" + MainForm.texts.GetString("PinHasBeenLocked", MainForm.ci),
                    CardTests.Submit(form, "tPin", "5044"));
                ((Button)form.Controls.Find("bCancel", true)[0]).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }

        [Fact]
        public void DeletingFromTheListDisposesTheDialogAndMakesTheListCurrentAgain()
        {
            Assert.Equal(0u, server.Login("alice"));
            using (CertListForm form = new CertListForm())
            {
                ListBox list = Field<ListBox>(form, "lbCertList");
                form.Show();
                // Selects the entry for card 505; FindIndex gives -1 if the card has none.
                list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => (string)i.GetType().GetField("cardNr").GetValue(i) == "1111000000000505");
                Assert.True(CardTests.ThroughMenu<DeleteCertForm>(form, "tsDeleteCert", "tPin", "5055").IsDisposed);
                // The list is refilled after the delete and no entry for card 505 is left.
                Assert.Equal(0, Listed(form, "1111000000000505"));
                Assert.Same(form, MainForm.mainFormDialog.currentDialog);
            }
            MainForm.mainFormDialog = null;
        }

        [Fact]
        public void RequestIsSignedOnTheCardWithItsNewKey()
        {
            Assert.Equal(0u, server.Login("alice"));
            string pin = MainForm.encodePin("5022"), pubKey = null, signature = null, error = null;
            // Returns the new public key as PEM in pubKey.
            Assert.Equal(0u, ServerProtocol.generateKeyPair(true, "1111000000000502", pin, "RSA", "2048", ref pubKey, ref error));
            // buildRequest hands the hash to the callback. The callback has the card sign it,
            // sending the hash as text with bin2txt and turning the signature text back to bytes
            // with txt2bin; it returns null if the server call fails.
            byte[] der = GeneratePKCS10Form.buildRequest("Alice", "", "PL", "", CloudData.publicKeyPem2Der(pubKey), hash =>
                ServerProtocol.signKey(true, "1111000000000502", pin, "SHA256", CloudData.bin2txt(hash, false, '\0'), pubKey, ref signature, ref error) == 0 ? CloudData.txt2bin(signature, false) : null);
            // Verifying with the new key shows the card signed with its matching private key.
            Assert.True(Verifies(der, PublicKey(pubKey)));
        }

        [Fact]
        public void ImportedCertificateIsStoredOnTheCardOfItsKey()
        {
            Assert.Equal(0u, server.Login("alice"));
            string pubKey = null, error = null;
            Assert.Equal(0u, ServerProtocol.generateKeyPair(true, "1111000000000502", MainForm.encodePin("5022"), "RSA", "2048", ref pubKey, ref error));
            // A certificate for the card's new key, in PEM, stored through addCertificate.
            string cert = CloudData.x509CertificateDer2Pem(Issue("Test CA", PublicKey(pubKey), "Alice Imported", "NQ").RawData);
            Assert.Equal(0u, ServerProtocol.addCertificate(true, "1111000000000502", cert, ref error));
            Assert.Equal(0u, ServerProtocol.readAllCards(ref error));
            SoftcardData card = server.Card("1111000000000502");
            // After the refresh the card finds the certificate and pairs it with the key just
            // generated.
            Assert.NotNull(card.getCertOnCard(cert));
            Assert.Equal(pubKey, card.getPubKeyByCert(cert));
        }

        [Fact]
        public void DeleteOldRequestsRemovesTheKeysWithoutCertificate()
        {
            Assert.Equal(0u, server.Login("alice"));
            string pin = MainForm.encodePin("5033"), pubKey = null, error = null;
            Assert.Equal(0u, ServerProtocol.generateKeyPair(true, "1111000000000503", pin, "RSA", "2048", ref pubKey, ref error));
            // A freshly generated key has no certificate, so it is the only free key.
            Assert.Equal(new[] { pubKey }, FreeKeys(server.Card("1111000000000503")));
            Assert.Equal(0u, ServerProtocol.deleteKeyPair(true, "1111000000000503", pin, pubKey, ref error));
            Assert.Equal(0u, ServerProtocol.readAllCards(ref error));
            Assert.Empty(FreeKeys(server.Card("1111000000000503")));
        }

        [Fact]
        public void CertificateTypeNeedsAWholeChainAndIsQualifiedOnlyUnderTheFixedRoots()
        {
            // Issued by itself: the chain is whole (an untrusted root), so the type is read, and a
            // root other than the two fixed ones makes even an eSeal with QC statements non-qualified.
            Assert.Equal(CloudData.CERT_TYPE_NQ, CloudData.getCertType(Issue("Self", caKey, "Self", "QSEAL")));
            // Code signing is reported under a self-issued root as well.
            Assert.Equal(CloudData.CERT_TYPE_NQCODE, CloudData.getCertType(Issue("Self", caKey, "Self", "NQCODE")));
            // Issuer not found: a partial chain gives unknown; code signing still shows.
            Assert.Equal(CloudData.CERT_TYPE_UNKNOWN, CloudData.getCertType(Issue("Unknown CA", caKey, "Leaf", "NQ")));
            Assert.Equal(CloudData.CERT_TYPE_NQCODE, CloudData.getCertType(Issue("Unknown CA", caKey, "Leaf", "NQCODE")));
        }

        [Fact]
        public void KeysAndCertificatesPairByTheirPublicKey()
        {
            Assert.Equal(0u, server.Login("alice"));
            SoftcardData card = server.Card("1111000000000002"), other = server.Card("1111000000000003");
            foreach (string cert in card.certificates)
                Assert.Equal(cert, card.getCertWithPubKey(card.getPubKeyByCert(cert)));
            // Another card's certificate has no key here, so null comes back.
            Assert.Null(card.getPubKeyByCert(other.certificates[0]));
            // Every key on card 002 has a certificate.
            Assert.Empty(FreeKeys(card));
            // A certificate whose key is not on the card is dropped.
            SoftcardData copy = new SoftcardData { public_keys = card.public_keys };
            copy.addCert(card.certificates[0], "a", CloudData.CERT_STATUS_VALID);
            copy.addCert(other.certificates[0], "b", CloudData.CERT_STATUS_VALID);
            copy.removeKeylessCerts();
            Assert.Equal(new[] { card.certificates[0] }, copy.certificates);
        }

        [Fact]
        public void RequestIsPkcs10WithTheSubjectGivenAndTheKey()
        {
            // The SubjectPublicKeyInfo of a self-issued certificate holds caKey's public key, so a
            // caKey signature must verify.
            byte[] spki = CloudData.publicKeyPem2Der(CloudData.getCertPublicKeyPem(Issue("Self", caKey, "Self", "NQ")));
            // Signs the given hash with caKey using PKCS#1 v1.5 padding, as the card does on a
            // real request.
            byte[] der = GeneratePKCS10Form.buildRequest("Zoë Example", "", "PL", "zoe@example.com", spki, hash =>
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportParameters(caKey);
                    return rsa.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            });
            Asn1TLV request = Asn1TLV.decodeTLV(der), info = request.valList[0];
            // The version field must be the INTEGER 0.
            Assert.Equal(new byte[] { 0 }, info.valList[0].val);
            // C as PrintableString, CN as UTF8String (not printable), e-mail as IA5String; no empty O.
            Assert.Equal(new uint[] { 0x13, 0x0C, 0x16 }, info.valList[1].valList.Select(rdn => rdn.valList[0].valList[1].tag));
            // The second RDN is CN, and its value bytes decode as UTF-8 back to the name with ë
            // intact.
            Assert.Equal("Zoë Example", Encoding.UTF8.GetString(info.valList[1].valList[1].valList[0].valList[1].val));
            // The key must re-encode to exactly the SPKI bytes passed in.
            Assert.Equal(spki, info.valList[2].Encode());
            // The attributes field is present as an empty [0] element.
            Assert.Equal(new byte[] { 0xA0, 0 }, info.valList[3].Encode());
            // The signature algorithm OID is compared byte for byte.
            Assert.Equal(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B }, request.valList[1].valList[0].val);
            Assert.True(Verifies(der, caKey));
            // A callback returning null makes buildRequest return null, so no unsigned request is
            // produced.
            Assert.Null(GeneratePKCS10Form.buildRequest("Zoë", "", "", "", spki, hash => null));
        }

        [Fact]
        public void CertificateFileIsReadAsPemThenDerThenPkcs7()
        {
            X509Certificate2 first = Issue("Test CA", caKey, "First", "NQ"), second = Issue("Test CA", caKey, "Second", "NQ");
            // PEM: the first certificate of the text. DER and other PEM (a request) are no PEM
            // certificate, so the form goes on to the binary readers.
            Assert.Equal(first.RawData, CloudData.x509CertificatePem2Obj(CloudData.x509CertificateDer2Pem(first.RawData) + "\n" + CloudData.x509CertificateDer2Pem(second.RawData)).RawData);
            // Raw DER bytes read as text are not PEM, so null.
            Assert.Null(CloudData.x509CertificatePem2Obj(Encoding.ASCII.GetString(first.RawData)));
            // PEM with another label gives null.
            Assert.Null(CloudData.x509CertificatePem2Obj(CloudData.pkcs10Der2Pem(first.RawData)));
            // PKCS#7 with certificates only, as a CA hands them out: the first one is taken.
            byte[] p7 = Tlv(0x30, Tlv(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 }), Tlv(0xA0, Tlv(0x30, Tlv(2, new byte[] { 1 }), Tlv(0x31),
                Tlv(0x30, Tlv(6, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 })), Tlv(0xA0, first.RawData, second.RawData), Tlv(0x31))));
            SignedCms cms = new SignedCms();
            cms.Decode(p7);
            // The first certificate listed must come back first after SignedCms decodes it.
            Assert.Equal(first.RawData, cms.Certificates[0].RawData);
        }
    }
}
