using System;
using System.IO;
using System.Text;

namespace CloudService {
    // Sluzy do rejestracji logow z podpisywania PAdES
    internal static class PadesLog {
        private static readonly object olock = new object();
        /// <summary>
        /// Writes one line to fileName, optionally prefixed with the local long time, and ends it
        /// with "\n". The file is created if it does not exist. The static lock stops calls inside
        /// this process from interleaving. Returns false if the write throws.
        /// </summary>
        public static bool log(string fileName, bool time, string text) {
            bool ok = true;
            string log = "";
            if(time) {
                log += DateTime.Now.ToLongTimeString() + " ";
            }
            if(text != null) {
                log += text;
            }
            log += "\n";
            lock(olock) {
                try {
                    if(!File.Exists(fileName)) {
                        File.WriteAllText(fileName, log, Encoding.UTF8);
                    } else {
                        File.AppendAllText(fileName, log, Encoding.UTF8);
                    }
                } catch {
                    ok = false;
                }
            }
            return ok;
        }
    }
}
