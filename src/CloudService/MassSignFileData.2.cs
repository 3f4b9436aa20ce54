/*
 * Holds the per-file record for mass signing: the file name given at construction, plus an
 * identifier, hash, signature, exception text and three timing values filled in later. Progress is
 * tracked in state, which holds one of the four STATE_ constants. The processing flag governs
 * concurrent access to the list of these records. Both fields are volatile, so a change made on
 * one thread is visible to other threads without a lock.
 */
using System;
using System.Windows.Forms;

namespace cloudService
{
    /// <summary>
    /// Описание структуры, хранимой для каждого файла массовой подписи.
    /// </summary>
    public class MassSignFileData
    {
        public static uint STATE_UNREADED = 0;
        public static uint STATE_PRESIGNED = 1;
        public static uint STATE_SIGNED = 2;
        public static uint STATE_COMPLETED = 3;

        /// <summary>
        /// 32 * 1024 * 1024 = 33,554,432 bytes (32 MiB), computed as int and then widened to long.
        /// </summary>
        public static long MAX_FILE_LEN = 32 * 1024 * 1024;

        public volatile uint state; // состояние файла в процессе подписи

        public volatile bool processing; // для управления одновременным доступом к списку структур файлов подписи

        public string fileName;

        public string fileID;

        public string fileHash;

        public string fileSign;

        public string exception;

        public Boolean signed;

        public int timePreSign;

        public int timeSign;

        public int timePostSign;

        /// <summary>
        /// A new record starts as STATE_UNREADED with signed false and every result field null.
        /// </summary>
        public MassSignFileData(string filename)
        {
            this.state = 0;
            this.processing = false;
            this.fileName = filename;
            this.fileID = null;
            this.fileHash = null;
            this.fileSign = null;
            this.exception = null;
            this.state = STATE_UNREADED;
            this.signed = false;
        }
    }
}
