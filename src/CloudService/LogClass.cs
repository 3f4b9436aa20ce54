/*
 * Writes the application's diagnostic log to a per-day file in a folder under the user's Personal
 * folder, and removes old log files. Each instance opens the file named after the local date at
 * construction and keeps writing to it, even across midnight. Every Log overload calls the
 * four-argument Log, which writes under a lock and flushes to disk. The static helpers format
 * binary data, certificate types and text for log lines. DeleteOldLogs uses getLogFileDate to read
 * the date from each file name and deletes files older than the given number of days.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CloudService {
    public class LogClass {
        /// <summary>
        /// Stays null if the folder or file could not be opened; Log then writes nothing.
        /// </summary>
        readonly FileStream f;
        readonly object olock;
        const string logPathDir = "SimplySignLog";
        const string logFilePrefix = "SimplySign";
        const string logFileSuffix = "log.txt";

        public LogClass() {
            f = null;
            try {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), logPathDir);
                if(!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                string fileName = logFilePrefix + "_" + DateTime.Now.Year.ToString("D4") + "_" + DateTime.Now.Month.ToString("D2") + "_" + DateTime.Now.Day.ToString("D2") + "_" + logFileSuffix;
                // Append mode keeps earlier entries from the same day, and FileShare.ReadWrite
                // lets other handles open the file while this one holds it.
                f = new FileStream(Path.Combine(path, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                olock = new object();
            } catch {
            }
        }

        /// <summary>
        /// Any error while closing, including a null stream, is swallowed.
        /// </summary>
        ~LogClass() {
            try {
                f.Close();
            } catch {
            }
        }

        /// <summary>
        /// Any value other than the five listed CloudData constants gives "unknown".
        /// </summary>
        public static string certType2txt(int certType) {
            string txt = "unknown";
            switch(certType) {
                case CloudData.CERT_TYPE_Q: {
                    txt = "qualified";
                    break;
                }
                case CloudData.CERT_TYPE_NQ: {
                    txt = "non-qualified";
                    break;
                }
                case CloudData.CERT_TYPE_QSEAL: {
                    txt = "qualified-seal";
                    break;
                }
                case CloudData.CERT_TYPE_QNATURAL: {
                    txt = "qualified-signature";
                    break;
                }
                case CloudData.CERT_TYPE_NQCODE: {
                    txt = "code-signing";
                    break;
                }
            }
            return txt;
        }

        /// <summary>
        /// Turns each byte into two hex digits, adding 7 (uppercase) or 39 (lowercase) to get past
        /// the gap after '9'. When spaceChar is not 0 it follows every byte, including the last.
        /// Example: {0x1F, 0xA0}, uppercase, ' ' gives "1F A0 ". With spaceChar 0 the result is
        /// "1FA0".
        /// </summary>
        public static string bin2txt(byte[] bin, bool uppercase, char spaceChar) {
            char[] txt;
            if(spaceChar == 0) {
                txt = new char[bin.Length * 2];
            } else {
                txt = new char[bin.Length * 3];
            }
            int i, j;
            for(i = 0,j=0; i < bin.Length; i++) {
                txt[j] = (char)(bin[i] / 16 + 0x30);
                if(txt[j] > 0x39) {
                    if(uppercase) {
                        txt[j] += (char)(0x41 - 0x30 - 10);
                    } else {
                        txt[j] += (char)(0x61 - 0x30 - 10);
                    }
                }
                j++;
                txt[j] = (char)(bin[i] % 16 + 0x30);
                if(txt[j] > 0x39) {
                    if(uppercase) {
                        txt[j] += (char)(0x41 - 0x30 - 10);
                    } else {
                        txt[j] += (char)(0x61 - 0x30 - 10);
                    }
                }
                j++;
                if(spaceChar != 0) {
                    txt[j] = spaceChar;
                    j++;
                }
            }
            return new string(txt);
        }

        /// <summary>
        /// Every character outside 32..125 becomes '_', so letters such as 'ą' and also '~' are
        /// replaced rather than mapped to a base letter.
        /// </summary>
        public static string removeDiacritics(String text) {
            StringBuilder cleanText = new StringBuilder();
            for(int i = 0; i < text.Length; i++) {
                if(text[i] < 32 || text[i] > 125) {
                    cleanText.Append('_');
                } else {
                    cleanText.Append(text[i]);
                }
            }
            return cleanText.ToString();
        }

        /// <summary>
        /// The time prefix uses UTC hours, minutes and seconds, while the file name uses the local
        /// date. A nonzero ticks is treated as an earlier Environment.TickCount, and the elapsed
        /// milliseconds are appended as ";[n]". Write errors are silently dropped.
        /// </summary>
        public void Log(bool time, string txt, int ticks, bool endLine) {
            if(f == null) {
                return;
            }
            try {
                lock(olock) {
                    if(time) {
                        byte[] b = Encoding.UTF8.GetBytes(DateTime.UtcNow.Hour.ToString("D2") + ":" + DateTime.UtcNow.Minute.ToString("D2") + ":" + DateTime.UtcNow.Second.ToString("D2") + ";");
                        f.Write(b, 0, b.Length);
                    }
                    if(txt != null) {
                        byte[] b = Encoding.UTF8.GetBytes(txt);
                        f.Write(b, 0, b.Length);
                    }
                    if(ticks != 0) {
                        byte[] b = Encoding.UTF8.GetBytes(";[" + (Environment.TickCount - ticks) + "]");
                        f.Write(b, 0, b.Length);
                    }
                    if(endLine) {
                        byte[] b = Encoding.UTF8.GetBytes(Environment.NewLine);
                        f.Write(b, 0, b.Length);
                    }
                    f.Flush(true);
                }
            } catch {
            }
        }

        public void Log(bool time, string txt, bool endLine) {
            Log(time, txt, 0, endLine);
        }

        public void Log(bool time, string txt) {
            Log(time, txt, 0, true);
        }

        public void Log(bool time, string txt, int ticks) {
            Log(time, txt, ticks, true);
        }

        /// <summary>
        /// Creates the folder if needed and returns it with a trailing separator, or null if that
        /// fails.
        /// </summary>
        public static string GetLogsFolder() {
            string path;
            try {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), logPathDir);
                if(!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
            } catch {
                return null;
            }
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Checks the pattern YYYY_MM_DD_ that starts right after the prefix length plus one
        /// underscore. The prefix characters themselves are not compared. Any mismatch, or a date
        /// that cannot exist such as month 13, returns DateTime.MinValue.
        /// </summary>
        private static DateTime getLogFileDate(string fileName) {
            DateTime time = DateTime.MinValue;
            char[] name = fileName.ToCharArray();
            int startIndex = (logFilePrefix.Length+1);
            if(name[startIndex] < '0' || name[startIndex] > '9') {
                return time;
            }
            if(name[startIndex+1] < '0' || name[startIndex+1] > '9') {
                return time;
            }
            if(name[startIndex+2] < '0' || name[startIndex+2] > '9') {
                return time;
            }
            if(name[startIndex+3] < '0' || name[startIndex+3] > '9') {
                return time;
            }
            if(name[startIndex+4] != '_') {
                return time;
            }
            if(name[startIndex+5] < '0' || name[startIndex+5] > '9') {
                return time;
            }
            if(name[startIndex+6] < '0' || name[startIndex+6] > '9') {
                return time;
            }
            if(name[startIndex+7] != '_') {
                return time;
            }
            if(name[startIndex+8] < '0' || name[startIndex+8] > '9') {
                return time;
            }
            if(name[startIndex+9] < '0' || name[startIndex+9] > '9') {
                return time;
            }
            if(name[startIndex+10] != '_') {
                return time;
            }
            try {
                string fYear = new string(name, startIndex, 4);
                string fMonth = new string(name, startIndex+5, 2);
                string fDay = new string(name, startIndex+8, 2);
                time = new DateTime(Convert.ToInt32(fYear),Convert.ToInt32(fMonth),Convert.ToInt32(fDay));
            } catch {
            }
            return time;
        }

        public static void DeleteOldLogs(int oldDays) {
            string dirName = GetLogsFolder();
            if(dirName == null) {
                return;
            }
            string[] files = Directory.EnumerateFiles(dirName, "*" + logFileSuffix).ToArray();
            foreach(string file in files) {
                try {
                    string fileName = Path.GetFileName(file);
                    // A name shorter than 28 characters cannot hold the prefix, date and suffix;
                    // this check also ensures that getLogFileDate's index at start plus 10 is in
                    // range.
                    if(fileName.Length < logFilePrefix.Length + logFileSuffix.Length + 10 + 1) {
                        continue;
                    }
                    DateTime logTime = getLogFileDate(fileName);
                    if(logTime.Equals(DateTime.MinValue)) {
                        continue;
                    }
                    // Deletes only when the file date is strictly earlier than today minus
                    // oldDays. With oldDays 7, a file from 7 days ago is kept and one from 8 days
                    // ago is deleted.
                    if(logTime.CompareTo(DateTime.Today.Subtract(new TimeSpan(oldDays, 0, 0, 0))) < 0) {
                        File.Delete(file);
                    }
                } catch {
                }
            }
        }
    }
}
