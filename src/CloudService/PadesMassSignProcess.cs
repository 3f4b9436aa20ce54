/*
 * Runs a three-stage PAdES mass-signing job behind a progress dialog, with each stage on its own
 * worker threads. Pre-sign threads read each input file and call SFSProtocol.sfsPreSign, which
 * returns a file ID and a hash. One sign thread collects pre-signed files into packages and signs
 * their hashes in a single ServerProtocol call. Post-sign threads send each signature back through
 * sfsPostSign and write the signed file to the output folder. The threads coordinate only through
 * each MassSignFileData's state and processing flag, changed under a lock on that element, plus
 * static volatile counters and the tStop flag. A one-second timer redraws progress and closes the
 * dialog once every file is completed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace CloudService
{
    /// <summary>
    /// Modal progress form; its static counters and stop flag are shared by every instance, so only
    /// one run can be tracked at a time.
    /// </summary>
    public class PadesMassSignProcess : System.Windows.Forms.Form
    {
        /// <summary>
        /// Work list shared by all worker threads; each element is also the lock object that guards
        /// its own state, processing flag and result fields.
        /// </summary>
        private MassSignFileData[] pdfs;
        private string idir;
        private string odir;
        private string cert;
        private string pin;
        private string template;
        private SoftcardData card;
        private bool deleteOriginal;
        private string procesId;
        private string logFile;
        /// <summary>
        /// Worker thread arrays stay non-null while a run may still be active; closeForm nulls
        /// them, and FormClosing uses that to decide whether to ask for confirmation.
        /// </summary>
        private System.Threading.Thread[] thPreSign;
        private System.Threading.Thread[] thSign;
        private System.Threading.Thread[] thPostSign;
        /// <summary>
        /// Public static text that is only reset to null here, after the workers start.
        /// </summary>
        public static string abortErrorText;

        public PadesMassSignProcess(MassSignFileData[] pdfList, string pinDir, string poutDir, SoftcardData pcard, string pcert, string ppin, string ptemplate, bool pdeleteOriginal, string plogFile)
        {
            InitializeComponent();
            pdfs = pdfList;
            idir = pinDir;
            odir = poutDir;
            card = pcard;
            cert = pcert;
            pin = ppin;
            template = ptemplate;
            deleteOriginal = pdeleteOriginal;
            logFile = plogFile;
            // Clears a stop request left over from an earlier run, so the new workers do not exit
            // at once.
            PadesMassSignProcess.tStop = false;
        }

        private void refreshUi()
        {
            // All captions come from MainForm.texts for the culture MainForm.ci.
            this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
            this.lTitle.Text = MainForm.texts.GetString("SFSPadesSigningInProgress", MainForm.ci);
            this.lFilesAmount.Text = MainForm.texts.GetString("SFSFilesAmount", MainForm.ci);
            this.lFilesAmountVal.Text = CloudData.formatValue(this.pdfs.Length.ToString());
            this.lFilesCompleted.Text = MainForm.texts.GetString("SFSFilesCompleted", MainForm.ci);
            this.lErrorCount.Text = MainForm.texts.GetString("SFSPadesErrorCount", MainForm.ci);
            this.lProcessTime.Text = MainForm.texts.GetString("SFSSignProcessTime", MainForm.ci);
            this.bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
            // Runs one timer tick straight away, so the counters and bars are filled before the
            // first one-second interval passes.
            this.timPercent_Tick(this, null);
        }

        private void PadesMassSignProcess_Shown(object sender, EventArgs e)
        {
            // The counters are static, so they are reset for every run before any worker starts.
            PadesMassSignProcess.filesReadyToSign = 0;
            PadesMassSignProcess.filesReadyToPostSign = 0;
            PadesMassSignProcess.filesCompleted = 0;
            PadesMassSignProcess.errorCount = 0;
            this.procesId = "1";
            this.startTick = System.Environment.TickCount;
            PadesMassSignProcess.showMethodTimeInLog = CloudService.Config.getMassPadesLogShowMethodTime(false);
            // Pre-sign and post-sign thread counts come from Config (default 2 each). There is
            // always exactly one sign thread, so packages are built in list order.
            this.thPreSign = new System.Threading.Thread[CloudService.Config.getMassPadesPreSignThreadCount(PadesMassSignProcess.defaultPreSignThreadCount)];
            this.thSign = new System.Threading.Thread[1];
            // Package size limits both the sign batch and the pre-sign backlog; it must be set
            // before the threads start, because they read it at once.
            PadesMassSignProcess.signMaxPackageLength = CloudService.Config.getMassPadesSignMaxPackageLength(PadesMassSignProcess.defaultSignMaxPackageLength);
            this.thPostSign = new System.Threading.Thread[CloudService.Config.getMassPadesPostSignThreadCount(PadesMassSignProcess.defaultPostSignThreadCount)];
            for (int i = 0; i < this.thPreSign.Length; i++)
            {
                this.thPreSign[i] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SFSPreSignThread));
                // Each worker gets this form as its parameter, because the thread methods are
                // static.
                this.thPreSign[i].Start(this);
            }
            for (int j = 0; j < this.thSign.Length; j++)
            {
                this.thSign[j] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(sfsSignThread));
                this.thSign[j].Start(this);
            }
            for (int k = 0; k < this.thPostSign.Length; k++)
            {
                this.thPostSign[k] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SFSPostSignThread));
                this.thPostSign[k].Start(this);
            }
            PadesMassSignProcess.abortErrorText = null;
            // Enabling the timer starts the once-per-second progress and completion checks.
            this.timPercent.Enabled = true;
            this.refreshUi();
        }

        /// <summary>
        /// Appends one result line per file. For example, "a.pdf[120,340,80]&lt;preSign&gt;: text"
        /// appears when method times are enabled and a stage failed, and "a.pdf: ok" appears on
        /// success with no exception text. The times are TickCount differences in milliseconds.
        /// </summary>
        public static void logFileResult(string logFileName, string fileToSignName, int timePreSign, int timeSign, int timePostSign, string funcName, string exception)
        {
            string line = fileToSignName;
            if (PadesMassSignProcess.showMethodTimeInLog)
            {
                line = string.Concat(new string[]
                {
                    line,
                    "[",
                    timePreSign.ToString(),
                    ",",
                    timeSign.ToString(),
                    ",",
                    timePostSign.ToString(),
                    "]"
                });
            }
            if (funcName != null)
            {
                line = line + "<" + funcName + ">";
            }
            line += ": ";
            if (exception == null)
            {
                line += "ok";
            }
            else
            {
                line += exception;
            }
            PadesLog.log(logFileName, true, line);
        }

        /// <summary>
        /// Every pre-sign thread walks the whole list; the processing flag, set under the element's
        /// lock, makes sure only one thread claims a given file.
        /// </summary>
        private static void SFSPreSignThread(object caller)
        {
            PadesMassSignProcess padesMassSignProcess = (PadesMassSignProcess)caller;

            for (int i = 0; i < padesMassSignProcess.pdfs.Length; i++)
            {
                if (PadesMassSignProcess.tStop)
                {
                    break;
                }
                // Backpressure: the thread waits while more than twice the package size sits
                // between stages. For example, with the default of 50, it pauses once 101 files
                // are pre-signed or signed but not yet post-signed.
                if (PadesMassSignProcess.filesReadyToSign + PadesMassSignProcess.filesReadyToPostSign > PadesMassSignProcess.signMaxPackageLength * 2)
                {
                    Thread.Sleep(PadesMassSignProcess.threadSleepTime);
                    // Decrementing makes the loop retry the same index after the sleep, instead of
                    // skipping it.
                    i--;
                }
                else
                {
                    bool claimed = false;
                    lock (padesMassSignProcess.pdfs[i])
                    {
                        // Only an unread file that no other thread holds is claimed; files claimed
                        // by a sibling thread are simply passed over.
                        if (padesMassSignProcess.pdfs[i].state == MassSignFileData.STATE_UNREADED && !padesMassSignProcess.pdfs[i].processing)
                        {
                            padesMassSignProcess.pdfs[i].processing = true;
                            claimed = true;
                        }
                    }
                    if (claimed)
                    {
                        // The input path is built with a backslash separator.
                        string path = padesMassSignProcess.idir + "\\" + padesMassSignProcess.pdfs[i].fileName;
                        byte[] fileData = null;
                        try
                        {
                            // The size is checked before reading, so an oversized file is never
                            // loaded into memory.
                            long length = new FileInfo(path).Length;
                            // MAX_FILE_LEN is 32 MiB; a larger file is finished with an error
                            // without being read.
                            if (length > MassSignFileData.MAX_FILE_LEN)
                            {
                                throw new System.Exception("file too long: " + length.ToString() + "bytes");
                            }
                            fileData = File.ReadAllBytes(path);
                        }
                        catch (System.Exception e)
                        {
                            // A file that can't be read goes straight to COMPLETED and counts as
                            // both finished and failed, so the completion test in the timer can
                            // still be reached.
                            lock (padesMassSignProcess.pdfs[i])
                            {
                                padesMassSignProcess.pdfs[i].processing = false;
                                padesMassSignProcess.pdfs[i].exception = e.Message;
                                padesMassSignProcess.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
                                Interlocked.Increment(ref PadesMassSignProcess.filesCompleted);
                                Interlocked.Increment(ref PadesMassSignProcess.errorCount);
                            }
                            PadesMassSignProcess.logFileResult(padesMassSignProcess.logFile, padesMassSignProcess.pdfs[i].fileName, padesMassSignProcess.pdfs[i].timePreSign, padesMassSignProcess.pdfs[i].timeSign, padesMassSignProcess.pdfs[i].timePostSign, "preSign", padesMassSignProcess.pdfs[i].exception);
                            // Skips the pre-sign call for this file; its error has already been
                            // logged.
                            continue;
                        }
                        int startTime = System.Environment.TickCount;
                        // sfsPreSign fills fileID, fileHash and exception through ref parameters;
                        // the hash is what the sign thread sends for signing.
                        uint result = SFSProtocol.sfsPreSign(padesMassSignProcess.logFile, padesMassSignProcess.procesId, padesMassSignProcess.cert, padesMassSignProcess.template, fileData, ref padesMassSignProcess.pdfs[i].fileID, ref padesMassSignProcess.pdfs[i].fileHash, ref padesMassSignProcess.pdfs[i].exception);
                        int endTime = System.Environment.TickCount;
                        lock (padesMassSignProcess.pdfs[i])
                        {
                            padesMassSignProcess.pdfs[i].processing = false;
                            padesMassSignProcess.pdfs[i].timePreSign = endTime - startTime;
                            if (result == 0u)
                            {
                                padesMassSignProcess.pdfs[i].state = MassSignFileData.STATE_PRESIGNED;
                                // filesReadyToSign rises only on success, and it feeds the
                                // backpressure check above.
                                Interlocked.Increment(ref PadesMassSignProcess.filesReadyToSign);
                            }
                            else
                            {
                                padesMassSignProcess.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
                                Interlocked.Increment(ref PadesMassSignProcess.filesCompleted);
                                Interlocked.Increment(ref PadesMassSignProcess.errorCount);
                            }
                        }
                        if (result != 0u)
                        {
                            PadesMassSignProcess.logFileResult(padesMassSignProcess.logFile, padesMassSignProcess.pdfs[i].fileName, padesMassSignProcess.pdfs[i].timePreSign, padesMassSignProcess.pdfs[i].timeSign, padesMassSignProcess.pdfs[i].timePostSign, "preSign", padesMassSignProcess.pdfs[i].exception);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signs the hashes of the listed files in one server call and stores each signature by
        /// position. signatures[j] belongs to idxs[j], so the order of the two arrays must match.
        /// </summary>
        private static uint sigIndexes(PadesMassSignProcess form, string hashType, int[] idxs)
        {
            string[] signatures = null;
            string[] hashes = new string[idxs.Length];
            for (int i = 0; i < idxs.Length; i++)
            {
                hashes[i] = form.pdfs[idxs[i]].fileHash;
            }
            string errorText = "";
            int startTime = System.Environment.TickCount;
            uint result;
            // A card with infPubKey goes through signSADMulti with the whole card; otherwise
            // signMulti is called with only the card number.
            if (form.card.infPubKey != null)
            {
                result = ServerProtocol.signSADMulti(true, form.card, form.pin, hashType, hashes, form.cert, ref signatures, ref errorText);
            }
            else
            {
                result = ServerProtocol.signMulti(true, form.card.nr, form.pin, hashType, hashes, form.cert, ref signatures, ref errorText);
            }
            int endTime = System.Environment.TickCount;
            for (int j = 0; j < idxs.Length; j++)
            {
                lock (form.pdfs[idxs[j]])
                {
                    // The batch succeeds or fails as a whole: on failure, every file in it gets
                    // the same error text and becomes COMPLETED.
                    if (result == 0u)
                    {
                        form.pdfs[idxs[j]].fileSign = signatures[j];
                        form.pdfs[idxs[j]].state = MassSignFileData.STATE_SIGNED;
                    }
                    else
                    {
                        form.pdfs[idxs[j]].exception = errorText;
                        form.pdfs[idxs[j]].state = MassSignFileData.STATE_COMPLETED;
                    }
                    // Clearing processing after a file is marked SIGNED is what lets a post-sign
                    // thread claim it.
                    form.pdfs[idxs[j]].processing = false;
                    // Each file records the duration of the whole batch call, not a share of it.
                    form.pdfs[idxs[j]].timeSign = endTime - startTime;
                }
                if (result != 0u)
                {
                    PadesMassSignProcess.logFileResult(form.logFile, form.pdfs[idxs[j]].fileName, form.pdfs[idxs[j]].timePreSign, form.pdfs[idxs[j]].timeSign, form.pdfs[idxs[j]].timePostSign, "multiSign", form.pdfs[idxs[j]].exception);
                }
            }
            return result;
        }

        /// <summary>
        /// Derives the algorithm name from the byte length of a hex-encoded hash. For example, 64
        /// hex characters give 32 bytes, which maps to SHA256. Any length not listed gives an empty
        /// string.
        /// </summary>
        private static string getHashType(string hash)
        {
            int hashLength = hash.Length / 2;
            if (hashLength == 20)
            {
                return "SHA1";
            }
            if (hashLength == 28)
            {
                return "SHA224";
            }
            if (hashLength == 32)
            {
                return "SHA256";
            }
            if (hashLength == 48)
            {
                return "SHA384";
            }
            if (hashLength != 64)
            {
                return "";
            }
            return "SHA512";
        }

        /// <summary>
        /// Walks the list in order, waiting at each index until its pre-sign stage has ended. Files
        /// that failed pre-sign (COMPLETED) count as ready but are not added to a package.
        /// </summary>
        private static void sfsSignThread(object caller)
        {
            PadesMassSignProcess form = (PadesMassSignProcess)caller;
            List<int> package = null;
            for (int i = 0; i < form.pdfs.Length; i++)
            {
                if (PadesMassSignProcess.tStop)
                {
                    break;
                }
                bool ready = false;
                lock (form.pdfs[i])
                {
                    // The state comparisons here and in the other workers treat the states as
                    // ordered UNREADED, PRESIGNED, SIGNED, COMPLETED.
                    if (!form.pdfs[i].processing && form.pdfs[i].state > MassSignFileData.STATE_UNREADED)
                    {
                        if (form.pdfs[i].state == MassSignFileData.STATE_PRESIGNED)
                        {
                            form.pdfs[i].processing = true;
                            if (package == null)
                            {
                                package = new List<int>();
                            }
                            package.Add(i);
                        }
                        ready = true;
                    }
                }
                if (!ready)
                {
                    Thread.Sleep(PadesMassSignProcess.threadSleepTime);
                    // Retries the same index, so the sign thread never signs a later file before
                    // an earlier one has left pre-sign.
                    i--;
                }
                else if (package != null && package.Count >= PadesMassSignProcess.signMaxPackageLength)
                {
                    // The package is sent once it reaches the configured size. The hash algorithm
                    // is taken from the first file only, so every hash in a package is treated as
                    // the same type.
                    uint result = PadesMassSignProcess.sigIndexes(form, PadesMassSignProcess.getHashType(form.pdfs[package[0]].fileHash), package.ToArray());
                    // Pre-signed files leave the backlog whether the batch succeeded or not; they
                    // then move either to post-sign or to completed with an error.
                    Interlocked.Add(ref PadesMassSignProcess.filesReadyToSign, -package.Count);
                    if (result == 0u)
                    {
                        Interlocked.Add(ref PadesMassSignProcess.filesReadyToPostSign, package.Count);
                    }
                    else
                    {
                        Interlocked.Add(ref PadesMassSignProcess.filesCompleted, package.Count);
                        Interlocked.Add(ref PadesMassSignProcess.errorCount, package.Count);
                    }
                    package = null;
                }
            }
            // Sends the last, possibly short package left after the loop, unless a stop was
            // requested.
            if (!PadesMassSignProcess.tStop && package != null)
            {
                uint lastResult = PadesMassSignProcess.sigIndexes(form, PadesMassSignProcess.getHashType(form.pdfs[package[0]].fileHash), package.ToArray());
                Interlocked.Add(ref PadesMassSignProcess.filesReadyToSign, -package.Count);
                if (lastResult == 0u)
                {
                    Interlocked.Add(ref PadesMassSignProcess.filesReadyToPostSign, package.Count);
                    return;
                }
                Interlocked.Add(ref PadesMassSignProcess.filesCompleted, package.Count);
                Interlocked.Add(ref PadesMassSignProcess.errorCount, package.Count);
            }
        }

        /// <summary>
        /// Each post-sign thread walks the whole list in order and waits at an index until the sign
        /// stage has finished with that file. Files already COMPLETED are skipped, and SIGNED ones
        /// are claimed under the lock.
        /// </summary>
        private static void SFSPostSignThread(object caller)
        {
            PadesMassSignProcess padesMassSignProcess = (PadesMassSignProcess)caller;

            for (int i = 0; i < padesMassSignProcess.pdfs.Length; i++)
            {
                if (PadesMassSignProcess.tStop)
                {
                    break;
                }
                bool ready = false;
                lock (padesMassSignProcess.pdfs[i])
                {
                    if (!padesMassSignProcess.pdfs[i].processing && padesMassSignProcess.pdfs[i].state > MassSignFileData.STATE_PRESIGNED)
                    {
                        if (padesMassSignProcess.pdfs[i].state != MassSignFileData.STATE_SIGNED)
                        {
                            // Inside the loop, this leaves the lock and moves on to the next
                            // index; the file failed earlier and needs no post-sign.
                            continue;
                        }
                        padesMassSignProcess.pdfs[i].processing = true;
                        ready = true;
                    }
                }
                if (!ready)
                {
                    Thread.Sleep(PadesMassSignProcess.threadSleepTime);
                    // Waits on the same index, either for signing to finish or for a sibling
                    // post-sign thread to release the file.
                    i--;
                }
                else
                {
                    byte[] fileSignedData;
                    int startTime = System.Environment.TickCount;
                    uint result = SFSProtocol.sfsPostSign(padesMassSignProcess.logFile, padesMassSignProcess.procesId, padesMassSignProcess.pdfs[i].fileID, padesMassSignProcess.pdfs[i].fileSign, out fileSignedData, ref padesMassSignProcess.pdfs[i].exception);
                    int endTime = System.Environment.TickCount;
                    if (result == 0u)
                    {
                        try
                        {
                            // The signed file keeps its original name in the output folder. The
                            // original is deleted only after the write has succeeded.
                            File.WriteAllBytes(padesMassSignProcess.odir + "\\" + padesMassSignProcess.pdfs[i].fileName, fileSignedData);
                            if (padesMassSignProcess.deleteOriginal)
                            {
                                File.Delete(padesMassSignProcess.idir + "\\" + padesMassSignProcess.pdfs[i].fileName);
                            }
                        }
                        catch (System.Exception e)
                        {
                            padesMassSignProcess.pdfs[i].exception = e.Message;
                            // A write or delete failure is turned into a non-zero result, so it is
                            // counted and logged as a postSign error.
                            result = 3u;
                        }
                    }
                    lock (padesMassSignProcess.pdfs[i])
                    {
                        padesMassSignProcess.pdfs[i].processing = false;
                        // Every file that reaches this point ends as COMPLETED, whatever the
                        // result.
                        padesMassSignProcess.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
                        padesMassSignProcess.pdfs[i].timePostSign = endTime - startTime;
                    }
                    // Moves the file out of the backlog that throttles pre-sign.
                    Interlocked.Decrement(ref PadesMassSignProcess.filesReadyToPostSign);
                    Interlocked.Increment(ref PadesMassSignProcess.filesCompleted);
                    if (result == 0u)
                    {
                        PadesMassSignProcess.logFileResult(padesMassSignProcess.logFile, padesMassSignProcess.pdfs[i].fileName, padesMassSignProcess.pdfs[i].timePreSign, padesMassSignProcess.pdfs[i].timeSign, padesMassSignProcess.pdfs[i].timePostSign, null, padesMassSignProcess.pdfs[i].exception);
                        // signed is set only after the output file has been written.
                        padesMassSignProcess.pdfs[i].signed = true;
                    }
                    else
                    {
                        Interlocked.Increment(ref PadesMassSignProcess.errorCount);
                        PadesMassSignProcess.logFileResult(padesMassSignProcess.logFile, padesMassSignProcess.pdfs[i].fileName, padesMassSignProcess.pdfs[i].timePreSign, padesMassSignProcess.pdfs[i].timeSign, padesMassSignProcess.pdfs[i].timePostSign, "postSign", padesMassSignProcess.pdfs[i].exception);
                    }
                    // The per-file strings are cleared only after logging, because the log line
                    // uses fileName and exception.
                    padesMassSignProcess.pdfs[i].fileName = null;
                    padesMassSignProcess.pdfs[i].fileHash = null;
                    padesMassSignProcess.pdfs[i].fileID = null;
                    padesMassSignProcess.pdfs[i].fileSign = null;
                    padesMassSignProcess.pdfs[i].exception = null;
                }
            }
        }

        /// <summary>
        /// Stops all workers: it sets tStop, then waits up to THREAD_JOIN_TIMEOUT (10 s) for each
        /// thread before aborting it. This blocks the UI thread while it waits. The Join calls come
        /// after the flag is set, because the workers only check tStop at the top of each loop pass
        /// or after a sleep.
        /// </summary>
        private void closeForm(bool callFormClose)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            this.timPercent.Enabled = false;
            PadesMassSignProcess.tStop = true;
            if (this.thPreSign != null)
            {
                System.Threading.Thread[] preSignThreads = this.thPreSign;
                for (int i = 0; i < preSignThreads.Length; i++)
                {
                    System.Threading.Thread thread = preSignThreads[i];
                    if (!thread.Join(PadesMassSignProcess.THREAD_JOIN_TIMEOUT))
                    {
                        thread.Abort();
                    }
                }
            }
            this.thPreSign = null;
            if (this.thSign != null)
            {
                System.Threading.Thread[] signThreads = this.thSign;
                for (int j = 0; j < signThreads.Length; j++)
                {
                    System.Threading.Thread thread = signThreads[j];
                    if (!thread.Join(PadesMassSignProcess.THREAD_JOIN_TIMEOUT))
                    {
                        thread.Abort();
                    }
                }
            }
            this.thSign = null;
            if (this.thPostSign != null)
            {
                System.Threading.Thread[] postSignThreads = this.thPostSign;
                for (int k = 0; k < postSignThreads.Length; k++)
                {
                    System.Threading.Thread thread = postSignThreads[k];
                    if (!thread.Join(PadesMassSignProcess.THREAD_JOIN_TIMEOUT))
                    {
                        thread.Abort();
                    }
                }
            }
            this.thPostSign = null;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            if (callFormClose)
            {
                base.Close();
            }
        }

        /// <summary>
        /// Closing goes through FormClosing, which asks for confirmation while the workers are
        /// still running.
        /// </summary>
        private void bCancel_Click(object sender, System.EventArgs e)
        {
            base.Close();
        }

        private void timPercent_Tick(object sender, System.EventArgs e)
        {
            // Overall progress is shown as completed files over the total. For example, 37 of 200
            // shows "37 (18%)". The error percentage is taken against completed files, and it is 0
            // while nothing has completed.
            this.lFilesCompletedVal.Text = CloudData.formatValue(PadesMassSignProcess.filesCompleted.ToString()) + " (" + ((int)((double)PadesMassSignProcess.filesCompleted / (double)this.pdfs.Length * 100.0)).ToString() + "%)";
            this.lErrorCountVal.Text = CloudData.formatValue(PadesMassSignProcess.errorCount.ToString()) + " (" + ((PadesMassSignProcess.filesCompleted == 0) ? 0 : ((int)((double)PadesMassSignProcess.errorCount / (double)PadesMassSignProcess.filesCompleted * 100.0))).ToString() + "%)";
            int preSignedCount = 0;
            int signedCount = 0;
            int completedCount = 0;
            for (int i = 0; i < this.pdfs.Length; i++)
            {
                // A file counts toward every phase it has passed, so a file that failed pre-sign
                // (COMPLETED) also counts as pre-signed and signed in the bars.
                if (this.pdfs[i].state > MassSignFileData.STATE_UNREADED)
                {
                    preSignedCount++;
                }
                if (this.pdfs[i].state > MassSignFileData.STATE_PRESIGNED)
                {
                    signedCount++;
                }
                if (this.pdfs[i].state > MassSignFileData.STATE_SIGNED)
                {
                    completedCount++;
                }
            }
            // Each bar holds a truncated whole percentage from 0 to 100.
            this.pbP1Sign.Value = (int)((double)preSignedCount / (double)this.pdfs.Length * 100.0);
            this.lP1Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase1", MainForm.ci) + ": " + CloudData.formatValue(preSignedCount.ToString()) + " (" + this.pbP1Sign.Value.ToString() + "%)";
            this.pbP2Sign.Value = (int)((double)signedCount / (double)this.pdfs.Length * 100.0);
            this.lP2Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase2", MainForm.ci) + ": " + CloudData.formatValue(signedCount.ToString()) + " (" + this.pbP2Sign.Value.ToString() + "%)";
            this.pbP3Sign.Value = (int)((double)completedCount / (double)this.pdfs.Length * 100.0);
            this.lP3Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase3", MainForm.ci) + ": " + CloudData.formatValue(completedCount.ToString()) + " (" + this.pbP3Sign.Value.ToString() + "%)";
            // Elapsed milliseconds are split into hh:mm:ss. For example, 3,725,000 ms shows as
            // "01:02:05".
            int elapsed = System.Environment.TickCount - this.startTick;
            int hours = elapsed / 3600000;
            int minutes = (elapsed - hours * 3600000) / 60000;
            int seconds = (elapsed - hours * 3600000 - minutes * 60000) / 1000;
            this.lProcessTimeVal.Text = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            // The run is finished when every file has been counted as completed, whether it
            // succeeded or failed.
            if (PadesMassSignProcess.filesCompleted == this.pdfs.Length)
            {
                // The workers are stopped before DialogResult is set: Mono closes a modal form
                // from that setter, and FormClosing would ask whether to cancel the finished run.
                this.closeForm(false);
                base.DialogResult = System.Windows.Forms.DialogResult.OK;
                return;
            }
            // A stop with files still pending ends the dialog with Abort.
            if (PadesMassSignProcess.tStop)
            {
                base.DialogResult = System.Windows.Forms.DialogResult.Abort;
                this.closeForm(true);
            }
        }

        private void PadesMassSignProcess_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Confirmation is asked only while workers may still be running; answering No keeps
            // the run going.
            if (this.thPostSign != null)
            {
                if (MessageBox.Show(MainForm.texts.GetString("SFSPadesCancelConfirm", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                this.lTitle.Text = MainForm.texts.GetString("SFSPadesSigningCanceling", MainForm.ci);
                // Repaints the "canceling" title before closeForm blocks the UI thread waiting on
                // the workers.
                Application.DoEvents();
                base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            this.closeForm(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: three labelled progress bars for the phases, counters for files,
        /// errors and time, a cancel button, and a 1000 ms timer. It also wires the Click, Tick,
        /// Shown and FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PadesMassSignProcess));
            this.lSeparator1 = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.pbP1Sign = new System.Windows.Forms.ProgressBar();
            this.lP1Percent = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.lP2Percent = new System.Windows.Forms.Label();
            this.pbP2Sign = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.lP3Percent = new System.Windows.Forms.Label();
            this.pbP3Sign = new System.Windows.Forms.ProgressBar();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.timPercent = new System.Windows.Forms.Timer(this.components);
            this.lFilesAmount = new System.Windows.Forms.Label();
            this.lErrorCount = new System.Windows.Forms.Label();
            this.lFilesCompleted = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lFilesAmountVal = new System.Windows.Forms.Label();
            this.lFilesCompletedVal = new System.Windows.Forms.Label();
            this.lErrorCountVal = new System.Windows.Forms.Label();
            this.lProcessTimeVal = new System.Windows.Forms.Label();
            this.lProcessTime = new System.Windows.Forms.Label();
            base.SuspendLayout();
            this.lSeparator1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.lSeparator1.BorderStyle = BorderStyle.Fixed3D;
            this.lSeparator1.FlatStyle = FlatStyle.Flat;
            this.lSeparator1.Location = new System.Drawing.Point(22, 43);
            this.lSeparator1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lSeparator1.Name = "lSeparator1";
            this.lSeparator1.Size = new System.Drawing.Size(645, 3);
            this.lSeparator1.TabIndex = 68;
            this.lTitle.AutoSize = true;
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 238);
            this.lTitle.Location = new System.Drawing.Point(18, 14);
            this.lTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(316, 22);
            this.lTitle.TabIndex = 67;
            this.lTitle.Text = "masowe podpisywanie plików PDF";
            this.pbP1Sign.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.pbP1Sign.Location = new System.Drawing.Point(22, 217);
            this.pbP1Sign.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pbP1Sign.Name = "pbP1Sign";
            this.pbP1Sign.Size = new System.Drawing.Size(642, 35);
            this.pbP1Sign.Step = 1;
            this.pbP1Sign.Style = ProgressBarStyle.Continuous;
            this.pbP1Sign.TabIndex = 69;
            this.lP1Percent.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.lP1Percent.Location = new System.Drawing.Point(21, 192);
            this.lP1Percent.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lP1Percent.Name = "lP1Percent";
            this.lP1Percent.Size = new System.Drawing.Size(646, 20);
            this.lP1Percent.TabIndex = 70;
            this.lP1Percent.Text = "label1";
            this.lP1Percent.TextAlign = ContentAlignment.MiddleCenter;
            this.bCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.bCancel.Location = new System.Drawing.Point(552, 474);
            this.bCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(112, 35);
            this.bCancel.TabIndex = 71;
            this.bCancel.Text = "anuluj";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            this.lP2Percent.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.lP2Percent.Location = new System.Drawing.Point(21, 289);
            this.lP2Percent.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lP2Percent.Name = "lP2Percent";
            this.lP2Percent.Size = new System.Drawing.Size(646, 20);
            this.lP2Percent.TabIndex = 74;
            this.lP2Percent.Text = "label1";
            this.lP2Percent.TextAlign = ContentAlignment.MiddleCenter;
            this.pbP2Sign.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.pbP2Sign.Location = new System.Drawing.Point(22, 314);
            this.pbP2Sign.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pbP2Sign.Name = "pbP2Sign";
            this.pbP2Sign.Size = new System.Drawing.Size(642, 35);
            this.pbP2Sign.Step = 1;
            this.pbP2Sign.Style = ProgressBarStyle.Continuous;
            this.pbP2Sign.TabIndex = 73;
            this.label2.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.label2.BorderStyle = BorderStyle.Fixed3D;
            this.label2.FlatStyle = FlatStyle.Flat;
            this.label2.Location = new System.Drawing.Point(22, 274);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(645, 3);
            this.label2.TabIndex = 72;
            this.lP3Percent.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.lP3Percent.Location = new System.Drawing.Point(21, 385);
            this.lP3Percent.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lP3Percent.Name = "lP3Percent";
            this.lP3Percent.Size = new System.Drawing.Size(646, 20);
            this.lP3Percent.TabIndex = 77;
            this.lP3Percent.Text = "label1";
            this.lP3Percent.TextAlign = ContentAlignment.MiddleCenter;
            this.pbP3Sign.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.pbP3Sign.Location = new System.Drawing.Point(22, 409);
            this.pbP3Sign.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pbP3Sign.Name = "pbP3Sign";
            this.pbP3Sign.Size = new System.Drawing.Size(642, 35);
            this.pbP3Sign.Step = 1;
            this.pbP3Sign.Style = ProgressBarStyle.Continuous;
            this.pbP3Sign.TabIndex = 76;
            this.label4.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.label4.BorderStyle = BorderStyle.Fixed3D;
            this.label4.FlatStyle = FlatStyle.Flat;
            this.label4.Location = new System.Drawing.Point(22, 369);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(645, 3);
            this.label4.TabIndex = 75;
            this.label3.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.label3.BorderStyle = BorderStyle.Fixed3D;
            this.label3.FlatStyle = FlatStyle.Flat;
            this.label3.Location = new System.Drawing.Point(22, 457);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(645, 3);
            this.label3.TabIndex = 78;
            this.timPercent.Interval = 1000;
            this.timPercent.Tick += new System.EventHandler(this.timPercent_Tick);
            this.lFilesAmount.AutoSize = true;
            this.lFilesAmount.Location = new System.Drawing.Point(21, 60);
            this.lFilesAmount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lFilesAmount.Name = "lFilesAmount";
            this.lFilesAmount.Size = new System.Drawing.Size(51, 20);
            this.lFilesAmount.TabIndex = 79;
            this.lFilesAmount.Text = "label1";
            this.lErrorCount.AutoSize = true;
            this.lErrorCount.Location = new System.Drawing.Point(21, 115);
            this.lErrorCount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lErrorCount.Name = "lErrorCount";
            this.lErrorCount.Size = new System.Drawing.Size(51, 20);
            this.lErrorCount.TabIndex = 80;
            this.lErrorCount.Text = "label1";
            this.lFilesCompleted.AutoSize = true;
            this.lFilesCompleted.Location = new System.Drawing.Point(21, 88);
            this.lFilesCompleted.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lFilesCompleted.Name = "lFilesCompleted";
            this.lFilesCompleted.Size = new System.Drawing.Size(51, 20);
            this.lFilesCompleted.TabIndex = 81;
            this.lFilesCompleted.Text = "label1";
            this.label5.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.label5.BorderStyle = BorderStyle.Fixed3D;
            this.label5.FlatStyle = FlatStyle.Flat;
            this.label5.Location = new System.Drawing.Point(22, 177);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(645, 3);
            this.label5.TabIndex = 82;
            this.lFilesAmountVal.AutoSize = true;
            this.lFilesAmountVal.Location = new System.Drawing.Point(279, 60);
            this.lFilesAmountVal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lFilesAmountVal.Name = "lFilesAmountVal";
            this.lFilesAmountVal.Size = new System.Drawing.Size(51, 20);
            this.lFilesAmountVal.TabIndex = 83;
            this.lFilesAmountVal.Text = "label1";
            this.lFilesCompletedVal.AutoSize = true;
            this.lFilesCompletedVal.Location = new System.Drawing.Point(279, 88);
            this.lFilesCompletedVal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lFilesCompletedVal.Name = "lFilesCompletedVal";
            this.lFilesCompletedVal.Size = new System.Drawing.Size(51, 20);
            this.lFilesCompletedVal.TabIndex = 84;
            this.lFilesCompletedVal.Text = "label1";
            this.lErrorCountVal.AutoSize = true;
            this.lErrorCountVal.Location = new System.Drawing.Point(279, 115);
            this.lErrorCountVal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lErrorCountVal.Name = "lErrorCountVal";
            this.lErrorCountVal.Size = new System.Drawing.Size(51, 20);
            this.lErrorCountVal.TabIndex = 85;
            this.lErrorCountVal.Text = "label1";
            this.lProcessTimeVal.AutoSize = true;
            this.lProcessTimeVal.Location = new System.Drawing.Point(279, 143);
            this.lProcessTimeVal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lProcessTimeVal.Name = "lProcessTimeVal";
            this.lProcessTimeVal.Size = new System.Drawing.Size(51, 20);
            this.lProcessTimeVal.TabIndex = 87;
            this.lProcessTimeVal.Text = "label1";
            this.lProcessTime.AutoSize = true;
            this.lProcessTime.Location = new System.Drawing.Point(21, 143);
            this.lProcessTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lProcessTime.Name = "lProcessTime";
            this.lProcessTime.Size = new System.Drawing.Size(51, 20);
            this.lProcessTime.TabIndex = 86;
            this.lProcessTime.Text = "label1";
            base.AutoScaleDimensions = new System.Drawing.SizeF(9f, 20f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.AutoSize = true;
            base.ClientSize = new System.Drawing.Size(682, 528);
            base.Controls.Add(this.lProcessTimeVal);
            base.Controls.Add(this.lProcessTime);
            base.Controls.Add(this.lErrorCountVal);
            base.Controls.Add(this.lFilesCompletedVal);
            base.Controls.Add(this.lFilesAmountVal);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.lFilesCompleted);
            base.Controls.Add(this.lErrorCount);
            base.Controls.Add(this.lFilesAmount);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.lP3Percent);
            base.Controls.Add(this.pbP3Sign);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.lP2Percent);
            base.Controls.Add(this.pbP2Sign);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.bCancel);
            base.Controls.Add(this.lP1Percent);
            base.Controls.Add(this.pbP1Sign);
            base.Controls.Add(this.lSeparator1);
            base.Controls.Add(this.lTitle);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "PadesMassSignProcess";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PadesMassSignProcess";
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PadesMassSignProcess_FormClosing);
            base.Shown += new System.EventHandler(this.PadesMassSignProcess_Shown);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public const int defaultSignMaxPackageLength = 50;
        /// <summary>
        /// Milliseconds to wait for each worker to finish before it is aborted.
        /// </summary>
        private static int THREAD_JOIN_TIMEOUT = 10000;
        public static int defaultPreSignThreadCount = 2;
        /// <summary>
        /// Milliseconds a worker sleeps before retrying an index that is not ready yet.
        /// </summary>
        private static int threadSleepTime = 1000;
        /// <summary>
        /// Read from Config when the dialog is shown. It sets both the sign batch size and,
        /// doubled, the backlog limit for pre-sign.
        /// </summary>
        private static int signMaxPackageLength = 0;
        public static int defaultPostSignThreadCount = 2;
        private static bool showMethodTimeInLog = false;
        private int startTick;
        /// <summary>
        /// Stop flag polled by every worker; it is volatile so changes are seen across threads.
        /// </summary>
        private static volatile bool tStop;
        /// <summary>
        /// Files pre-signed but not yet handed to post-sign. It is changed only through Interlocked
        /// calls.
        /// </summary>
        private static volatile int filesReadyToSign;
        /// <summary>
        /// Files signed but not yet post-signed; together with filesReadyToSign, it throttles
        /// pre-sign.
        /// </summary>
        private static volatile int filesReadyToPostSign;
        /// <summary>
        /// Files finished with any outcome; the timer ends the run when this equals the list
        /// length.
        /// </summary>
        private static volatile int filesCompleted;
        private static volatile int errorCount;
        private IContainer components;
        private Label lSeparator1;
        private Label lTitle;
        private ProgressBar pbP1Sign;
        private Label lP1Percent;
        private Button bCancel;
        private Label lP2Percent;
        private ProgressBar pbP2Sign;
        private Label label2;
        private Label lP3Percent;
        private ProgressBar pbP3Sign;
        private Label label4;
        private Label label3;
        private System.Windows.Forms.Timer timPercent;
        private Label lFilesAmount;
        private Label lErrorCount;
        private Label lFilesCompleted;
        private Label label5;
        private Label lFilesAmountVal;
        private Label lFilesCompletedVal;
        private Label lErrorCountVal;
        private Label lProcessTimeVal;
        private Label lProcessTime;
    }
}
