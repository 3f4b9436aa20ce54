/*
 * Tests PAdES mass signing in PadesMassSignProcess, which runs in stages: presign each PDF on the
 * SFS service to get a digest, sign the digests in batches with the card, then postsign to embed
 * each signature and write the output file. Tests either show the whole dialog on its own thread
 * or call single stage methods through reflection on one process object. That object's
 * MassSignFileData entries carry state, digest, signature and error from stage to stage. The
 * constructor logs in and resets the static SFS address and batch size the stages read, so each
 * test starts from the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CloudService.Tests
{
    /// <summary>
    /// PAdES mass signing against the stand-in's SFS side, with card 1111000000000602 (PIN 6022),
    /// and the SAD signing that a card with an infrastructure key takes (1111000000000601).
    /// </summary>
    [Collection("server")]
    public class PadesTests
    {
        /// <summary>
        /// Used for every job; the wrong-PIN test finds this card's entry in the dialog's
        /// certificate list by its number.
        /// </summary>
        const string cardNo = "1111000000000602";
        readonly StandInServer server;

        public PadesTests(StandInServer server)
        {
            this.server = server;
            Assert.Equal(0u, server.Login("alice"));
            // What MainForm sets on login and PadesMassSignProcess_Shown before the stages run.
            MainForm.addrSfs2 = Config.getSFSAddress();
            // The batch size is static and one test shrinks it to 2; resetting it here keeps that
            // from leaking into later tests.
            Field("signMaxPackageLength").SetValue(null, PadesMassSignProcess.defaultSignMaxPackageLength);
        }

        static FieldInfo Field(string name)
        {
            // Static private members of the process class; a wrong name gives null, and the later
            // call throws.
            return typeof(PadesMassSignProcess).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        }

        static string Folder(string name)
        {
            // Each test gets its own folder, emptied first so files from an earlier run cannot
            // show up in the output checks.
            string dir = Path.Combine(Path.GetTempPath(), "cloudservice-pades", name);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            return dir;
        }

        static MassSignFileData[] Pdfs(string dir, params string[] names)
        {
            foreach (string name in names)
                File.WriteAllText(Path.Combine(dir, name), "%PDF-1.4\n% " + name + "\n%%EOF\n");
            return names.Select(n => new MassSignFileData(n)).ToArray();
        }

        PadesMassSignProcess Process(MassSignFileData[] pdfs, string dir)
        {
            SoftcardData card = server.Card(cardNo);
            // Uses the card's first certificate, its encoded PIN, profile standard.xml, output
            // folder "out" and a log file in the job folder.
            return new PadesMassSignProcess(pdfs, dir, Path.Combine(dir, "out"), card, card.certificates[0], MainForm.encodePin("6022"), "standard.xml", false, Path.Combine(dir, "log.txt"));
        }

        static object Call(string name, params object[] args)
        {
            // Runs one stage on the calling thread, so a test can inspect or change the file data
            // between stages.
            return typeof(PadesMassSignProcess).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void MassSigningSignsEveryPdfAndLogsEachFailedFile()
        {
            string dir = Folder("job");
            MassSignFileData[] pdfs = Pdfs(dir, "a.pdf", "b.pdf", "c.pdf");
            // notes.pdf has no PDF header and big.pdf is one byte over MAX_FILE_LEN; each must
            // fail alone without stopping the others.
            File.WriteAllText(Path.Combine(dir, "notes.pdf"), "not a PDF");
            using (FileStream big = File.Create(Path.Combine(dir, "big.pdf")))
                big.SetLength(MassSignFileData.MAX_FILE_LEN + 1);
            pdfs = pdfs.Concat(new[] { new MassSignFileData("notes.pdf"), new MassSignFileData("big.pdf") }).ToArray();

            // As PadesMassSign runs it: a modal dialog that closes itself when every file is done.
            DialogResult result = DialogResult.None;
            // ShowDialog needs a thread with a message loop; a background thread cannot keep a
            // hung run alive, and Join limits the wait to 60 seconds.
            Thread ui = new Thread(() => result = Process(pdfs, dir).ShowDialog()) { IsBackground = true };
            ui.Start();
            Assert.True(ui.Join(60000));

            Assert.Equal(DialogResult.OK, result);
            // Only the three valid PDFs reach the output folder.
            Assert.Equal(new[] { "a.pdf", "b.pdf", "c.pdf" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(n => n));
            byte[] original = File.ReadAllBytes(Path.Combine(dir, "a.pdf"));
            // The signed file begins with the original bytes, so skipping them leaves only the
            // appended part, which holds the signature marker.
            Assert.Contains("% signature: ", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(dir, "out", "a.pdf")).Skip(original.Length).ToArray()));
            string log = File.ReadAllText(Path.Combine(dir, "log.txt"));
            Assert.Contains(" c.pdf: ok", log);
            Assert.Contains(" notes.pdf<preSign>: SFS presign: 400 sfs.document.not.pdf", log);
            // 33554433 is MAX_FILE_LEN + 1 from the file made above, so the limit is 33554432
            // bytes and the log gives the length in bytes.
            Assert.Contains(" big.pdf<preSign>: file too long: 33554433bytes", log);
        }

        [Fact]
        public void AWrongPinThenCancelTellsTheCallerThePinStateChanged()
        {
            string dir = Folder("wrong-pin");
            Pdfs(dir, "a.pdf");
            using (PadesMassSign form = new PadesMassSign())
            {
                FieldInfo certs = typeof(PadesMassSign).GetField("certs", BindingFlags.NonPublic | BindingFlags.Instance);
                // The dialog lists certificates of all cards; this card's position in that list is
                // the combo box index to select.
                int index = Array.FindIndex((PadesMassSign.SoftcardCert[])certs.GetValue(form), c => c.card.nr == cardNo);
                ((ComboBox)form.Controls.Find("cbCertList", true)[0]).SelectedIndex = index;
                form.Controls.Find("ltInFolder", true)[0].Text = dir;
                form.Controls.Find("ltOutFolder", true)[0].Text = Path.Combine(dir, "out");
                form.Controls.Find("ltLogFile", true)[0].Text = Path.Combine(dir, "log.txt");
                // Submitting a wrong PIN must show the invalid-PIN text.
                Assert.Equal(MainForm.texts.GetString("EnteredPinIsInvalid", MainForm.ci), CardTests.Submit(form, "tPin", "0000"));
                ((Button)form.Controls.Find("bCancel", true)[0]).PerformClick();
                // Cancel after a refused PIN still returns OK, which is how the caller learns the
                // card's PIN state changed.
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            string error = null;
            // The right PIN still verifies, so a single wrong try did not lock the card.
            Assert.Equal(0u, ServerProtocol.verifyPin(true, cardNo, MainForm.encodePin("6022"), ref error));
        }

        [Fact]
        public void SignThreadSendsBatchesInFileOrderWithTheFirstFilesDigestType()
        {
            string dir = Folder("batches");
            MassSignFileData[] pdfs = Pdfs(dir, "1.pdf", "2.pdf", "3.pdf", "4.pdf", "5.pdf");
            for (int i = 0; i < pdfs.Length; i++)
            {
                // Presign is skipped: every file is marked presigned with a distinct SHA-256
                // digest of the single byte i, as hex.
                pdfs[i].state = MassSignFileData.STATE_PRESIGNED;
                pdfs[i].fileHash = CloudData.bin2txt(new System.Security.Cryptography.SHA256Managed().ComputeHash(new[] { (byte)i }), false, '\0');
            }
            // A SHA-1 sized digest in the second batch of two: that batch goes as SHA256 and the
            // card service refuses it whole; the batches before and after are signed.
            pdfs[3].fileHash = pdfs[3].fileHash.Substring(0, 40);
            // With batches of two the files go as [1,2], [3,4] and [5].
            Field("signMaxPackageLength").SetValue(null, 2);

            Call("sfsSignThread", Process(pdfs, dir));

            // Trace: the middle batch takes SHA256 from file 3, so file 4's 40-character digest
            // makes the service refuse both files, which get state 3 and one shared error; the
            // other batches give state 2.
            Assert.Equal(new uint[] { 2, 2, 3, 3, 2 }, pdfs.Select(p => p.state));
            // 512 hex characters, that is 256 signature bytes.
            Assert.Equal(512, pdfs[4].fileSign.Length);
            Assert.Contains("hsm.digest.algorithm.error", pdfs[2].exception);
            Assert.Equal(pdfs[2].exception, pdfs[3].exception);
        }

        [Fact]
        public void SadCardSignsThroughTheSadService()
        {
            // Card 1111000000000601 (PIN 6011) has an infrastructure key: its signatures go
            // through the SAD service, which decrypts and checks the OAEP-SHA512 cryptogram.
            SoftcardData card = server.Card("1111000000000601");
            byte[] digest = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("data"));
            string signature = null, error = null;

            // The digest goes as hex text; the returned hex signature is checked against the
            // certificate's public key with PKCS#1 v1.5 padding.
            Assert.Equal(0u, ServerProtocol.signSAD(false, card, MainForm.encodePin("6011"), "SHA256", CloudData.bin2txt(digest, false, '\0'), card.certificates[0], ref signature, ref error));

            RSA key = CloudData.x509CertificatePem2Obj(card.certificates[0]).GetRSAPublicKey();
            Assert.True(key.VerifyHash(digest, CloudData.txt2bin(signature, false), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void DigestTypeComesFromTheHashLength()
        {
            // Hex lengths 40, 56, 64, 96 and 128 are 20, 28, 32, 48 and 64 bytes; any other
            // length, such as 66, gives an empty string.
            Assert.Equal(new[] { "SHA1", "SHA224", "SHA256", "SHA384", "SHA512", "" },
                new[] { 40, 56, 64, 96, 128, 66 }.Select(n => (string)Call("getHashType", new string('a', n))));
        }

        [Fact]
        public void RefusedSignatureFailsOnlyItsFile()
        {
            string dir = Folder("postsign");
            MassSignFileData[] pdfs = Pdfs(dir, "good.pdf", "bad.pdf");
            PadesMassSignProcess process = Process(pdfs, dir);
            // Presign and sign run first so both files hold valid signatures before the second is
            // altered.
            Call("SFSPreSignThread", process);
            Call("sfsSignThread", process);
            // Replaces the last of the 512 hex characters with a different digit, '0' becoming '1'
            // and anything else '0', so the signature no longer matches.
            pdfs[1].fileSign = pdfs[1].fileSign.Substring(0, 511) + (pdfs[1].fileSign[511] == '0' ? "1" : "0");

            // Postsign must refuse only the altered file: the good file is written and the bad one
            // is logged with the service's error.
            Call("SFSPostSignThread", process);

            Assert.True(pdfs[0].signed);
            Assert.False(pdfs[1].signed);
            Assert.Equal(new[] { "good.pdf" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName));
            Assert.Contains(" bad.pdf<postSign>: SFS postsign: 400 sfs.signature.invalid", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }
    }
}
