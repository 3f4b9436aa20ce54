/*
 * Signs a batch of PDF files in three pipelined stages, each run by worker threads. Pre-sign
 * threads read each file and get an ID and hash from sfsProtocol.sfsPreSign. One signing thread
 * sends the hashes in packages to serverProtocol.signMulti. Post-sign threads call sfsPostSign and
 * write the signed file to the output directory. The threads coordinate only through each
 * MassSignFileData entry's state and processing flag, changed under a lock on that entry, plus
 * static volatile counters changed with Interlocked. A one-second timer derives progress from
 * these and closes the form once completed files equal the file count or a stop is flagged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace cloudService {
	public class PadesMassSignProcess : Form {

		// pliki pdf
		private MassSignFileData[] pdfs;

		// poniżej dane potrzebne do wywołania funkcji sfsPreSign i sfsPostSign modułu sfsProtocol
		// te same dla wszystkich pdfow
		// katalog z plikami przed podpisem
		private string idir;
		// katalog na podpisane pliki
		private string odir;
		// certyfikat z podpisem
		private string cert;
		// hasło do karty
		private string pin;
		// szablon wizualizacji podpisu
		private string template;
		// identyfikator procesu
		private string procesId;
		// dane karty kryptograficznej
		private SoftcardData card;
		// czy usunac oryginalny plik
		private bool deleteOriginal;
		// plik logu dla szczegolow procesu masowego podpisywania
		private string logFile;


		// wątki procesu
		// tablica wątków przygotowujących pliki do podpisania
		private Thread[] thPreSign;
		// tablica wątków wykonujących podpisanie skrótów wszystkich plików
		private Thread[] thSign;
		// tablica wątków wykonujących dokończenie podpisania plików
		private Thread[] thPostSign;


		// komunikat o błędzie przerywającym cały proces
		public static string abortErrorText;

		// czas rozpoczęcia pracy wątków roboczych
		private int startTick;

		// uruchomione watki maja wykonywac sie dalej
		private static volatile bool tStop;

		// liczniki dla statusow plikow
		private static volatile int filesReadyToSign;
		/// <summary>
		/// filesReadyToSign counts pre-signed files not yet sent to signMulti, and
		/// filesReadyToPostSign counts signed files awaiting sfsPostSign. They are static, so every
		/// instance shares them, and they are reset in the Shown handler before the workers start.
		/// </summary>
		private static volatile int filesReadyToPostSign;
		private static volatile int filesCompleted;
		private static volatile int errorCount;

		// poniżej parametry wątków procesu

		// liczba wątków SFS wstępnie przygotowujących pliki do podpisania
		public static int defaultPreSignThreadCount = 2;
		// czas odczekania wątków bezczynnych
		private static int threadSleepTime = 1000;

		// Ilość skrótów plików jaka ma być jednocześnie wysłana do serwera SCS
		public const int defaultSignMaxPackageLength = 50;
		/// <summary>
		/// Stays 0 until the Shown handler reads the configuration. It is both the signMulti
		/// package size and half of the pre-sign throttle threshold.
		/// </summary>
		private static int signMaxPackageLength = 0;


		// liczba wątków SFS uzupełniających wstępnie podpisane pliki
		public static int defaultPostSignThreadCount = 2;

		//max czas oczekiwania na zakończenie wątku - wymagane w przypadkach usterek wątków, np. problemu z dostępem do serwera SCS
		private static int THREAD_JOIN_TIMEOUT = 10000;

		// w logu dodawac informacje o czasach wykonania metod komunikacyjnych
		private static bool showMethodTimeInLog = false;

		// kontrolki formularza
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


		/// <summary>
		/// Only stores the arguments; no work starts until the form is shown. tStop is static, so
		/// it is cleared here so that a stop flagged by an earlier dialog does not end the new
		/// workers at once.
		/// </summary>
		public PadesMassSignProcess(MassSignFileData[] pdfList, string pinDir, string poutDir, SoftcardData pcard, string pcert, string ppin,
				string ptemplate, bool pdeleteOriginal, string plogFile) {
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
			tStop = false;
		}

		/// <summary>
		/// Calls the timer handler directly so the progress labels are filled at once instead of
		/// after the first one-second tick.
		/// </summary>
		private void refreshUi() {
			this.Text = MainForm.texts.GetString("AppName", MainForm.ci);
			lTitle.Text = MainForm.texts.GetString("SFSPadesSigningInProgress", MainForm.ci);
			lFilesAmount.Text = MainForm.texts.GetString("SFSFilesAmount", MainForm.ci);
			lFilesAmountVal.Text = CloudData.formatValue(pdfs.Length.ToString());
			lFilesCompleted.Text = MainForm.texts.GetString("SFSFilesCompleted", MainForm.ci);
			lErrorCount.Text = MainForm.texts.GetString("SFSPadesErrorCount", MainForm.ci);
			lProcessTime.Text = MainForm.texts.GetString("SFSSignProcessTime", MainForm.ci);
			bCancel.Text = MainForm.texts.GetString("CancelButton", MainForm.ci);
			timPercent_Tick(this, null);
		}

		/// <summary>
		/// Runs once, when the form first appears. Counters are zeroed before any thread starts
		/// because every worker reads and changes them.
		/// </summary>
		private void PadesMassSignProcess_Shown(object sender, EventArgs e) {

			// zainicjalizowanie danych wspólnych dla wielu watków
			filesReadyToSign = 0;
			filesReadyToPostSign = 0;
			filesCompleted = 0;
			errorCount = 0;
			procesId = "1";

			startTick = Environment.TickCount;

			//zaczytanie parametrow watkow
			showMethodTimeInLog = Config.GetMassPadesLogShowMethodTime(false);
			thPreSign = new Thread[Config.GetMassPadesPreSignThreadCount(defaultPreSignThreadCount)];
			// The signing stage always has a single thread, because its pending package is a local
			// list in that thread.
			thSign = new Thread[1];
			signMaxPackageLength = Config.GetMassPadesSignMaxPackageLength(defaultSignMaxPackageLength);
			thPostSign = new Thread[Config.GetMassPadesPostSignThreadCount(defaultPostSignThreadCount)];

			// rejestracja i start wątków mass podpisywania
			for(int i = 0 ; i < thPreSign.Length ; i++) {
				thPreSign[i] = new Thread(SFSPreSignThread);
				thPreSign[i].Start(this);
			}
			for(int i = 0 ; i < thSign.Length ; i++) {
				thSign[i] = new Thread(SFSSignThread);
				thSign[i].Start(this);
			}
			for(int i = 0 ; i < thPostSign.Length ; i++) {
				thPostSign[i] = new Thread(SFSPostSignThread);
				thPostSign[i].Start(this);
			}

			abortErrorText = null;

			// włączenie timera informującego o postępie
			timPercent.Enabled = true;
			refreshUi();
		}

		/// <summary>
		/// Builds one log line per file. For example, with method times on, a failed pre-sign of
		/// a.pdf gives "a.pdf[120,0,0]&lt;preSign&gt;: message", and a success with times off gives
		/// "a.pdf: ok".
		/// </summary>
		public static void logFileResult(string logFileName, string fileToSignName, int timePreSign, int timeSign, int timePostSign, string funcName, string exception) {
			string logLineFormatted = fileToSignName;
			if(showMethodTimeInLog) {
				logLineFormatted += "[" + timePreSign.ToString() + "," + timeSign.ToString() + "," + timePostSign.ToString() + "]";
			}
			if(funcName != null)
				logLineFormatted += "<" + funcName + ">";
			logLineFormatted += ": ";
			if(exception != null)
				logLineFormatted += exception;
			else
				logLineFormatted += "ok";
			Log.log(logFileName, true, logLineFormatted);
		}
		

		// wątek wykonujący pierwszy etap podpisywania - tworzenia skrótu pliku
		private static void SFSPreSignThread(object caller) {
			// Each pre-sign thread scans the whole array from index 0. Entries already claimed by
			// another thread, or already past UNREADED, are stepped over, so with several threads
			// each file is still pre-signed once.
			PadesMassSignProcess form = (PadesMassSignProcess)caller;
			uint result;

			int i = 0;
			while(i < form.pdfs.Length && !tStop) {
				// przerwanie tworzenia skrótów jeżeli wstępnie podpisanych plików - skrótów - jest zbyt dużo
				// ograniczenie ilości skrótów w tym stanie zapobiega nadmiernemu obciążeniu połączenia z serwerem
				// i powstaniu sytuacji że serwer najpierw przyjmuje skróty plików w dużych ilościach - setki i tysiące - aby następnie
				// szybko podpisać wszystko i odesłać dokument podpisany
				if(filesReadyToSign + filesReadyToPostSign > signMaxPackageLength * 2) {
					Thread.Sleep(threadSleepTime);
					continue;
				}

				bool readFile = false;
				// The check and the claim happen under one lock, so two pre-sign threads cannot
				// take the same file.
				lock(form.pdfs[i]) {
					if(form.pdfs[i].state == MassSignFileData.STATE_UNREADED && !form.pdfs[i].processing) {
						form.pdfs[i].processing = true;
						readFile = true;
					}
				}

				if(readFile) {
					string filePath = form.idir + "\\" + form.pdfs[i].fileName;
					byte[] fileData = null;
					// odczyt pliku
					try {
						// The size is checked before reading the whole file into memory. An
						// oversized or unreadable file goes straight to COMPLETED, counts as an
						// error, and is logged as "preSign".
						long fileLen = new FileInfo(filePath).Length;
						if(fileLen > MassSignFileData.MAX_FILE_LEN) {
							throw new Exception("file too long: " + fileLen.ToString() + "bytes");
						}
						fileData = File.ReadAllBytes(filePath);
					} catch(Exception ex) {
						lock(form.pdfs[i]) {
							form.pdfs[i].processing = false;
							form.pdfs[i].exception = ex.Message;
							form.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
							Interlocked.Increment(ref filesCompleted);
							Interlocked.Increment(ref errorCount);
						}
						logFileResult(form.logFile, form.pdfs[i].fileName, form.pdfs[i].timePreSign, form.pdfs[i].timeSign, form.pdfs[i].timePostSign, "preSign", form.pdfs[i].exception);
						++i;
						continue;
					}

					// wywołanie SFS_PreSign
					int preSignStart = Environment.TickCount;
					// Called outside the lock. The processing flag stays set meanwhile, so the
					// other stages skip this entry. fileID, fileHash and exception are filled by
					// reference.
					result = sfsProtocol.sfsPreSign(form.logFile, form.procesId, form.cert, form.template, fileData, ref form.pdfs[i].fileID,
						ref form.pdfs[i].fileHash, ref form.pdfs[i].exception);
					int preSignEnd = Environment.TickCount;

					lock(form.pdfs[i]) {
						form.pdfs[i].processing = false;
						form.pdfs[i].timePreSign = preSignEnd - preSignStart;
						// Only a zero result moves the file on to signing. Any other result ends
						// the file as a completed error.
						if(result == 0) {
							form.pdfs[i].state = MassSignFileData.STATE_PRESIGNED;
							Interlocked.Increment(ref filesReadyToSign);
						} else {
							form.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
							Interlocked.Increment(ref filesCompleted);
							Interlocked.Increment(ref errorCount);
						}
					}
					if(result != 0) {
						logFileResult(form.logFile, form.pdfs[i].fileName, form.pdfs[i].timePreSign, form.pdfs[i].timeSign, form.pdfs[i].timePostSign, "preSign", form.pdfs[i].exception);
					}
				}
				++i;
			}
		}

		/// <summary>
		/// Sends the hashes of the given indexes in a single signMulti call and matches sign[j] to
		/// idxs[j] by position. The whole package succeeds or fails together: on failure every file
		/// gets the same exception text. Every file records the same elapsed time. The counters are
		/// left to the caller.
		/// </summary>
		private static uint sigIndexes(PadesMassSignProcess form, string hashType, int[] idxs) {
			uint result;
			string[] hash = new string[idxs.Length];
			for(int j = 0 ; j < idxs.Length ; j++) {
				hash[j] = form.pdfs[idxs[j]].fileHash;
			}
			string[] sign = null;
			string exception = "";
			int signStart = Environment.TickCount;
			result = serverProtocol.signMulti(MainForm.addrScs, form.card.nr, form.pin, hashType, hash, form.cert, ref sign, ref exception);
			int signEnd = Environment.TickCount;
			for(int j = 0 ; j < idxs.Length ; j++) {
				lock(form.pdfs[idxs[j]]) {
					if(result == 0) {
						form.pdfs[idxs[j]].fileSign = sign[j];
						form.pdfs[idxs[j]].state = MassSignFileData.STATE_SIGNED;
					} else {
						form.pdfs[idxs[j]].exception = exception;
						form.pdfs[idxs[j]].state = MassSignFileData.STATE_COMPLETED;
					}
					form.pdfs[idxs[j]].processing = false;
					form.pdfs[idxs[j]].timeSign = signEnd - signStart;
				}
				if(result != 0) {
					MassSignFileData pdf = form.pdfs[idxs[j]];
					logFileResult(form.logFile, pdf.fileName, pdf.timePreSign, pdf.timeSign, pdf.timePostSign, "multiSign", pdf.exception);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the string as two characters per byte and picks the algorithm from the digest
		/// size. For example, 64 characters give 32 bytes, so SHA-256. Integer division makes 65
		/// characters also map to 32. Unknown sizes give an empty string.
		/// </summary>
		private static string getHashType(string hash) {
			switch(hash.Length / 2) {
			case 20:
				return serverProtocol.HASH_ALG_SHA1;
			case 28:
				return serverProtocol.HASH_ALG_SHA224;
			case 32:
				return serverProtocol.HASH_ALG_SHA256;
			case 48:
				return serverProtocol.HASH_ALG_SHA384;
			case 64:
				return serverProtocol.HASH_ALG_SHA512;
			default:
				return "";
			}
		}

		// wątek wykonujący drugi etap podpisywania - wywołania serverProtocol.signMulti; skróty wysyłane są w paczkach po signMaxPackageLength, reszta na końcu
		private static void SFSSignThread(object caller) {
			// Walks the files strictly in index order and waits at each index until that file has
			// left UNREADED and is not being processed. This relies on the state constants
			// increasing in stage order. Failed files are passed over. Pre-signed files are
			// claimed and added to the pending package.
			PadesMassSignProcess form = (PadesMassSignProcess)caller;
			uint result;

			List<int> hashReadyTemp = null;

			int i = 0;
			while(i < form.pdfs.Length && !tStop) {
				bool next = false;
				lock(form.pdfs[i]) {
					if(!form.pdfs[i].processing && form.pdfs[i].state > MassSignFileData.STATE_UNREADED) {
						if(form.pdfs[i].state == MassSignFileData.STATE_PRESIGNED) {
							form.pdfs[i].processing = true;
							if(hashReadyTemp == null)
								hashReadyTemp = new List<int>();
							hashReadyTemp.Add(i);
						}
						next = true;
					}
				}
				if(!next) {
					//jezeli jeszcze nie wszystkie pdfy zostaly odczytane to odczekujemy
					Thread.Sleep(threadSleepTime);
					continue;
				}

				// With a package length of 50, the package is sent when the 50th file is added.
				// filesReadyToSign then drops by 50, and either filesReadyToPostSign rises by 50,
				// or completed and error counts each rise by 50.
				if(hashReadyTemp != null && hashReadyTemp.Count >= signMaxPackageLength) {
					result = sigIndexes(form, getHashType(form.pdfs[hashReadyTemp[0]].fileHash), hashReadyTemp.ToArray());
					Interlocked.Add(ref filesReadyToSign, -hashReadyTemp.Count);
					if(result == 0) {
						Interlocked.Add(ref filesReadyToPostSign, hashReadyTemp.Count);
					} else {
						Interlocked.Add(ref filesCompleted, hashReadyTemp.Count);
						Interlocked.Add(ref errorCount, hashReadyTemp.Count);
					}
					hashReadyTemp = null;
				}
				++i;
			}

			// Sends the part-filled last package. For example, 120 successful files with a package
			// length of 50 go as 50, 50 and then 20 here. Nothing is sent once a stop is flagged.
			if(!tStop && hashReadyTemp != null) {
				//reszta skrotów
				result = sigIndexes(form, getHashType(form.pdfs[hashReadyTemp[0]].fileHash), hashReadyTemp.ToArray());
				Interlocked.Add(ref filesReadyToSign, -hashReadyTemp.Count);
				if(result == 0) {
					Interlocked.Add(ref filesReadyToPostSign, hashReadyTemp.Count);
				} else {
					Interlocked.Add(ref filesCompleted, hashReadyTemp.Count);
					Interlocked.Add(ref errorCount, hashReadyTemp.Count);
				}
			}
		}

		// wątek wykonujący trzeci etap podpisywania - wywołanie funkcji sfsPostSign
		private static void SFSPostSignThread(object caller) {
			// Each post-sign thread scans from index 0 and waits at an index until that file is
			// SIGNED or finished. A signed entry claimed by another thread also makes it wait.
			// Once that thread marks the entry COMPLETED, the next pass steps over it.
			PadesMassSignProcess form = (PadesMassSignProcess)caller;
			uint result;

			int i = 0;
			while(i < form.pdfs.Length && !tStop) {
				bool signed = false;
				lock(form.pdfs[i]) {
					// A state past PRESIGNED is either SIGNED, which is taken here, or COMPLETED,
					// which ended earlier with an error or in another thread and is skipped.
					if(!form.pdfs[i].processing && form.pdfs[i].state > MassSignFileData.STATE_PRESIGNED) {
						if(form.pdfs[i].state == MassSignFileData.STATE_SIGNED) {
							form.pdfs[i].processing = true;
							signed = true;
						} else {
							// pomijanie plikow ktore nie zostały pomyslnie wstepnie podpisane
							++i;
							continue;
						}
					}
				}
				if(!signed) {
					// oczekiwanie jesli skrot jeszcze nie został podpisany
					Thread.Sleep(threadSleepTime);
					continue;
				}

				// zakonczenie podpisywania pliku
				byte[] fileSig = null;

				int postSignStart = Environment.TickCount;
				result = sfsProtocol.sfsPostSign(form.logFile, form.procesId, form.pdfs[i].fileID, form.pdfs[i].fileSign, ref fileSig, ref form.pdfs[i].exception);
				int postSignEnd = Environment.TickCount;

				// The signed output keeps the input file name. The original is deleted only after
				// the write succeeds. A failed write or delete sets result to 3, so the file
				// counts as an error even if the output was written.
				if(result == 0) {
					// zapisanie podpisanego pliku
					try {
						File.WriteAllBytes(form.odir + @"\" + form.pdfs[i].fileName, fileSig);
						if(form.deleteOriginal) {
							File.Delete(form.idir + @"\" + form.pdfs[i].fileName);
						}
					} catch(Exception ex) {
						form.pdfs[i].exception = ex.Message;
						result = 3;
					}
				}
				// The file ends as COMPLETED whether post-sign succeeded or not. The counters move
				// from waiting-for-post-sign to completed to match.
				lock(form.pdfs[i]) {
					form.pdfs[i].processing = false;
					form.pdfs[i].state = MassSignFileData.STATE_COMPLETED;
					form.pdfs[i].timePostSign = postSignEnd - postSignStart;
				}
				Interlocked.Decrement(ref filesReadyToPostSign);
				Interlocked.Increment(ref filesCompleted);

				if(result == 0) {
					logFileResult(form.logFile, form.pdfs[i].fileName, form.pdfs[i].timePreSign, form.pdfs[i].timeSign, form.pdfs[i].timePostSign, null, form.pdfs[i].exception);
					// The signed flag is set only on full success.
					form.pdfs[i].signed = true;
				} else {
					Interlocked.Increment(ref errorCount);
					logFileResult(form.logFile, form.pdfs[i].fileName, form.pdfs[i].timePreSign, form.pdfs[i].timeSign, form.pdfs[i].timePostSign, "postSign", form.pdfs[i].exception);
				}

				// usuwanie zbytecznych danych
				form.pdfs[i].fileName = null;
				form.pdfs[i].fileHash = null;
				form.pdfs[i].fileID = null;
				form.pdfs[i].fileSign = null;
				form.pdfs[i].exception = null;
				++i;
			}
		}

		// zamknięcie aktualnie wykonywanego procesu masowego
		private void closeForm() {

			Cursor.Current = Cursors.WaitCursor;

			timPercent.Enabled = false;

			tStop = true;

			// zatrzymanie pracy wątków masowego podpisywania
			if(thPreSign != null) {
				foreach(var thread in thPreSign) {
					if(!thread.Join(THREAD_JOIN_TIMEOUT)) {
						thread.Abort();
					}
				}
			}
			if(thSign != null) {
				foreach(var thread in thSign) {
					if(!thread.Join(THREAD_JOIN_TIMEOUT)) {
						thread.Abort();
					}
				}
			}
			if(thPostSign != null) {
				foreach(var thread in thPostSign) {
					if(!thread.Join(THREAD_JOIN_TIMEOUT)) {
						thread.Abort();
					}
				}
			}

			Cursor.Current = Cursors.Arrow;

			Close();
		}


		/// <summary>
		/// The confirmation defaults to No. DoEvents lets the "canceling" title paint before
		/// closeForm blocks the UI thread on the joins.
		/// </summary>
		private void bCancel_Click(object sender, EventArgs e) {
			if(MessageBox.Show(MainForm.texts.GetString("SFSPadesCancelConfirm", MainForm.ci), MainForm.texts.GetString("AppName", MainForm.ci),
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				return;
			lTitle.Text = MainForm.texts.GetString("SFSPadesSigningCanceling", MainForm.ci);
			Application.DoEvents();

			DialogResult = DialogResult.Cancel;
			closeForm();
		}

		// kontrola procentu wykonania procesu - jest wykonywana cyklicznie timerem
		private void timPercent_Tick(object sender, EventArgs e) {
			// Overall counts come from the counters, and the three bars come from file states. For
			// example, with 200 files of which 150 are past UNREADED, the first bar shows 75%. The
			// error percentage is taken from completed files, not from all files: 10 errors out of
			// 40 completed gives 25%.
			int i;

			// ilosc stanow
			int s0Count = 0, s1Count = 0, s2Count = 0;

			// stan zbiorczego wykonania - używane procentowo
			int allFilesCompletedPercent = (int)((double)filesCompleted / (double)pdfs.Length * 100);
			lFilesCompletedVal.Text = CloudData.formatValue(filesCompleted.ToString()) + " (" + allFilesCompletedPercent.ToString() + "%)";
			int errorPercent;
			if(filesCompleted == 0)
				errorPercent = 0;
			else
				errorPercent = (int)((double)errorCount / (double)filesCompleted * 100);
			lErrorCountVal.Text = CloudData.formatValue(errorCount.ToString()) + " (" + errorPercent.ToString() + "%)";

			for(i = 0 ; i < pdfs.Length ; i++) {
				if(pdfs[i].state > MassSignFileData.STATE_UNREADED) {
					s0Count++;
				}
				if(pdfs[i].state > MassSignFileData.STATE_PRESIGNED) {
					s1Count++;
				}
				if(pdfs[i].state > MassSignFileData.STATE_SIGNED) {
					s2Count++;
				}
			}

			pbP1Sign.Value = (int)((double)s0Count / (double)pdfs.Length * 100);
			lP1Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase1", MainForm.ci) +
				": " + CloudData.formatValue(s0Count.ToString()) + " (" + pbP1Sign.Value.ToString() + "%)";

			pbP2Sign.Value = (int)((double)s1Count / (double)pdfs.Length * 100);
			lP2Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase2", MainForm.ci) +
				": " + CloudData.formatValue(s1Count.ToString()) + " (" + pbP2Sign.Value.ToString() + "%)";

			pbP3Sign.Value = (int)((double)s2Count / (double)pdfs.Length * 100);
			lP3Percent.Text = MainForm.texts.GetString("SFSPadesSigningPhase3", MainForm.ci) +
				": " + CloudData.formatValue(s2Count.ToString()) + " (" + pbP3Sign.Value.ToString() + "%)";

			// Splits the elapsed milliseconds into hours, minutes and seconds. For example,
			// 3,725,000 ms gives 1 h, then 125,000 ms left gives 2 min, then 5,000 ms left gives 5
			// s, shown as "01:02:05".
			int processTimeMs = Environment.TickCount - startTick;
			int processTimeHours = processTimeMs / 3600000;
			int processTimeMinutes = (processTimeMs - processTimeHours * 3600000) / 60000;
			int processTimeSeconds = (processTimeMs - processTimeHours * 3600000 - processTimeMinutes * 60000) / 1000;
			lProcessTimeVal.Text = processTimeHours.ToString("D2") + ":" + processTimeMinutes.ToString("D2") + ":" + processTimeSeconds.ToString("D2");

			// The dialog result is OK once completed files equal the file count, whatever the
			// error count.
			if(filesCompleted == pdfs.Length) {
				// zakończenie wykonywania
				DialogResult = DialogResult.OK;
				closeForm();
			} else if(tStop) {
				DialogResult = DialogResult.Abort;
				closeForm();
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The timer interval is 1000 ms, and the Shown handler attached here is
		/// what starts the signing threads.
		/// </summary>
		private void InitializeComponent() {
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PadesMassSignProcess));
			this.lSeparator1 = new Label();
			this.lTitle = new Label();
			this.pbP1Sign = new ProgressBar();
			this.lP1Percent = new Label();
			this.bCancel = new Button();
			this.lP2Percent = new Label();
			this.pbP2Sign = new ProgressBar();
			this.label2 = new Label();
			this.lP3Percent = new Label();
			this.pbP3Sign = new ProgressBar();
			this.label4 = new Label();
			this.label3 = new Label();
			this.timPercent = new System.Windows.Forms.Timer(this.components);
			this.lFilesAmount = new Label();
			this.lErrorCount = new Label();
			this.lFilesCompleted = new Label();
			this.label5 = new Label();
			this.lFilesAmountVal = new Label();
			this.lFilesCompletedVal = new Label();
			this.lErrorCountVal = new Label();
			this.lProcessTimeVal = new Label();
			this.lProcessTime = new Label();
			this.SuspendLayout();
			// 
			// lSeparator1
			// 
			this.lSeparator1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lSeparator1.BorderStyle = BorderStyle.Fixed3D;
			this.lSeparator1.FlatStyle = FlatStyle.Flat;
			this.lSeparator1.Location = new Point(15, 28);
			this.lSeparator1.Name = "lSeparator1";
			this.lSeparator1.Size = new Size(430, 2);
			this.lSeparator1.TabIndex = 68;
			// 
			// lTitle
			// 
			this.lTitle.AutoSize = true;
			this.lTitle.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.lTitle.Location = new Point(12, 9);
			this.lTitle.Name = "lTitle";
			this.lTitle.Size = new Size(227, 15);
			this.lTitle.TabIndex = 67;
			this.lTitle.Text = "masowe podpisywanie plików PDF";
			// 
			// pbP1Sign
			// 
			this.pbP1Sign.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pbP1Sign.Location = new Point(15, 141);
			this.pbP1Sign.Name = "pbP1Sign";
			this.pbP1Sign.Size = new Size(428, 23);
			this.pbP1Sign.Step = 1;
			this.pbP1Sign.Style = ProgressBarStyle.Continuous;
			this.pbP1Sign.TabIndex = 69;
			// 
			// lP1Percent
			// 
			this.lP1Percent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lP1Percent.Location = new Point(14, 125);
			this.lP1Percent.Name = "lP1Percent";
			this.lP1Percent.Size = new Size(431, 13);
			this.lP1Percent.TabIndex = 70;
			this.lP1Percent.Text = "label1";
			this.lP1Percent.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// bCancel
			// 
			this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.bCancel.Location = new Point(368, 308);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new Size(75, 23);
			this.bCancel.TabIndex = 71;
			this.bCancel.Text = "anuluj";
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new EventHandler(this.bCancel_Click);
			// 
			// lP2Percent
			// 
			this.lP2Percent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lP2Percent.Location = new Point(14, 188);
			this.lP2Percent.Name = "lP2Percent";
			this.lP2Percent.Size = new Size(431, 13);
			this.lP2Percent.TabIndex = 74;
			this.lP2Percent.Text = "label1";
			this.lP2Percent.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// pbP2Sign
			// 
			this.pbP2Sign.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pbP2Sign.Location = new Point(15, 204);
			this.pbP2Sign.Name = "pbP2Sign";
			this.pbP2Sign.Size = new Size(428, 23);
			this.pbP2Sign.Step = 1;
			this.pbP2Sign.Style = ProgressBarStyle.Continuous;
			this.pbP2Sign.TabIndex = 73;
			// 
			// label2
			// 
			this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label2.BorderStyle = BorderStyle.Fixed3D;
			this.label2.FlatStyle = FlatStyle.Flat;
			this.label2.Location = new Point(15, 178);
			this.label2.Name = "label2";
			this.label2.Size = new Size(430, 2);
			this.label2.TabIndex = 72;
			// 
			// lP3Percent
			// 
			this.lP3Percent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lP3Percent.Location = new Point(14, 250);
			this.lP3Percent.Name = "lP3Percent";
			this.lP3Percent.Size = new Size(431, 13);
			this.lP3Percent.TabIndex = 77;
			this.lP3Percent.Text = "label1";
			this.lP3Percent.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// pbP3Sign
			// 
			this.pbP3Sign.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pbP3Sign.Location = new Point(15, 266);
			this.pbP3Sign.Name = "pbP3Sign";
			this.pbP3Sign.Size = new Size(428, 23);
			this.pbP3Sign.Step = 1;
			this.pbP3Sign.Style = ProgressBarStyle.Continuous;
			this.pbP3Sign.TabIndex = 76;
			// 
			// label4
			// 
			this.label4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label4.BorderStyle = BorderStyle.Fixed3D;
			this.label4.FlatStyle = FlatStyle.Flat;
			this.label4.Location = new Point(15, 240);
			this.label4.Name = "label4";
			this.label4.Size = new Size(430, 2);
			this.label4.TabIndex = 75;
			// 
			// label3
			// 
			this.label3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label3.BorderStyle = BorderStyle.Fixed3D;
			this.label3.FlatStyle = FlatStyle.Flat;
			this.label3.Location = new Point(15, 297);
			this.label3.Name = "label3";
			this.label3.Size = new Size(430, 2);
			this.label3.TabIndex = 78;
			// 
			// timPercent
			// 
			this.timPercent.Interval = 1000;
			this.timPercent.Tick += new EventHandler(this.timPercent_Tick);
			// 
			// lFilesAmount
			// 
			this.lFilesAmount.AutoSize = true;
			this.lFilesAmount.Location = new Point(14, 39);
			this.lFilesAmount.Name = "lFilesAmount";
			this.lFilesAmount.Size = new Size(35, 13);
			this.lFilesAmount.TabIndex = 79;
			this.lFilesAmount.Text = "label1";
			// 
			// lErrorCount
			// 
			this.lErrorCount.AutoSize = true;
			this.lErrorCount.Location = new Point(14, 75);
			this.lErrorCount.Name = "lErrorCount";
			this.lErrorCount.Size = new Size(35, 13);
			this.lErrorCount.TabIndex = 80;
			this.lErrorCount.Text = "label1";
			// 
			// lFilesCompleted
			// 
			this.lFilesCompleted.AutoSize = true;
			this.lFilesCompleted.Location = new Point(14, 57);
			this.lFilesCompleted.Name = "lFilesCompleted";
			this.lFilesCompleted.Size = new Size(35, 13);
			this.lFilesCompleted.TabIndex = 81;
			this.lFilesCompleted.Text = "label1";
			// 
			// label5
			// 
			this.label5.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label5.BorderStyle = BorderStyle.Fixed3D;
			this.label5.FlatStyle = FlatStyle.Flat;
			this.label5.Location = new Point(15, 115);
			this.label5.Name = "label5";
			this.label5.Size = new Size(430, 2);
			this.label5.TabIndex = 82;
			// 
			// lFilesAmountVal
			// 
			this.lFilesAmountVal.AutoSize = true;
			this.lFilesAmountVal.Location = new Point(186, 39);
			this.lFilesAmountVal.Name = "lFilesAmountVal";
			this.lFilesAmountVal.Size = new Size(35, 13);
			this.lFilesAmountVal.TabIndex = 83;
			this.lFilesAmountVal.Text = "label1";
			// 
			// lFilesCompletedVal
			// 
			this.lFilesCompletedVal.AutoSize = true;
			this.lFilesCompletedVal.Location = new Point(186, 57);
			this.lFilesCompletedVal.Name = "lFilesCompletedVal";
			this.lFilesCompletedVal.Size = new Size(35, 13);
			this.lFilesCompletedVal.TabIndex = 84;
			this.lFilesCompletedVal.Text = "label1";
			// 
			// lErrorCountVal
			// 
			this.lErrorCountVal.AutoSize = true;
			this.lErrorCountVal.Location = new Point(186, 75);
			this.lErrorCountVal.Name = "lErrorCountVal";
			this.lErrorCountVal.Size = new Size(35, 13);
			this.lErrorCountVal.TabIndex = 85;
			this.lErrorCountVal.Text = "label1";
			// 
			// lProcessTimeVal
			// 
			this.lProcessTimeVal.AutoSize = true;
			this.lProcessTimeVal.Location = new Point(186, 93);
			this.lProcessTimeVal.Name = "lProcessTimeVal";
			this.lProcessTimeVal.Size = new Size(35, 13);
			this.lProcessTimeVal.TabIndex = 87;
			this.lProcessTimeVal.Text = "label1";
			// 
			// lProcessTime
			// 
			this.lProcessTime.AutoSize = true;
			this.lProcessTime.Location = new Point(14, 93);
			this.lProcessTime.Name = "lProcessTime";
			this.lProcessTime.Size = new Size(35, 13);
			this.lProcessTime.TabIndex = 86;
			this.lProcessTime.Text = "label1";
			// 
			// PadesMassSignProcess
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(455, 343);
			this.ControlBox = false;
			this.Controls.Add(this.lProcessTimeVal);
			this.Controls.Add(this.lProcessTime);
			this.Controls.Add(this.lErrorCountVal);
			this.Controls.Add(this.lFilesCompletedVal);
			this.Controls.Add(this.lFilesAmountVal);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.lFilesCompleted);
			this.Controls.Add(this.lErrorCount);
			this.Controls.Add(this.lFilesAmount);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lP3Percent);
			this.Controls.Add(this.pbP3Sign);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lP2Percent);
			this.Controls.Add(this.pbP2Sign);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.lP1Percent);
			this.Controls.Add(this.pbP1Sign);
			this.Controls.Add(this.lSeparator1);
			this.Controls.Add(this.lTitle);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PadesMassSignProcess";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "PadesMassSignProcess";
			this.Shown += new EventHandler(this.PadesMassSignProcess_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
