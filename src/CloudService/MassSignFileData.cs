/*
 * Holds the progress of one file in a mass-signing run: its name, server ID, hash, signature, any
 * error text and timings. state and processing are volatile so that changes made on one thread are
 * seen by others. state moves through the four STATE constants. MAX_FILE_LEN is 32 MiB, or
 * 33,554,432 bytes.
 */
using System;

namespace CloudService {
    public class MassSignFileData {
        public volatile UInt32 state;
        public volatile bool processing;
        public String fileName;
        public String fileID;
        public String fileHash;
        public String fileSign;
        public String exception;
        public bool signed;
        public int timePreSign;
        public int timeSign;
        public int timePostSign;

        public const UInt32 STATE_UNREADED     = 0;
        public const UInt32 STATE_PRESIGNED    = 1;
        public const UInt32 STATE_SIGNED       = 2;
        public const UInt32 STATE_COMPLETED    = 3;
        public const long   MAX_FILE_LEN = (32 * 1024 * 1024);

        public MassSignFileData(String filename) {
            this.state = STATE_UNREADED;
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
