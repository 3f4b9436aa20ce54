/*
 * Appends one line, optionally prefixed with the current local time, to a named UTF-8 file and
 * returns whether the write succeeded. A static lock serializes writes made through this method
 * within the process, so lines from concurrent callers do not interleave.
 */
using System;
using System.Text;
using System.IO;

namespace CloudService
{
    class Log
    {
        private static object olock = new object();
        public static bool log(String fileName, bool time, String text)
        {
            bool result = true;
            if (olock == null)
            {
                olock = new object();
            }
            string s = "";
            if (time)
            {
                s += DateTime.Now.ToLongTimeString() + " ";
            }
            if (text != null)
            {
                s += text;
            }
            // A null text with time false still writes an empty line.
            s += "\n";
            lock (olock)
            {
                // Any exception from the write is swallowed and reported as false.
                try
                {
                    if (!File.Exists(fileName))
                    {
                        File.WriteAllText(fileName, s, Encoding.UTF8);
                    }
                    else
                    {
                        File.AppendAllText(fileName, s, Encoding.UTF8);
                    }
                }
                catch
                {
                    result = false;
                }
            };
            return result;
        }

    }
}
