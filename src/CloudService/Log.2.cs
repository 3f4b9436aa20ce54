/*
 * Appends one line of text to a named file in UTF-8, optionally prefixed with the current local
 * time as a long time string, and creates the file when it does not exist. A static lock object
 * serializes these writes within the process, and any I/O failure is reported through a false
 * return value instead of an exception.
 */
using System;

namespace cloudService
{
    class Log
    {
        private static object olock = new Object();

        public static bool log(String fileName, Boolean time, String text)
        {
            bool result = true;

            if (olock == null)
            {
                olock = new Object();
            }

            String message = "";

            if (time)
            {
                message = message + DateTime.Now.ToLongTimeString() + " ";
            }

            if (text != null)
            {
                message = message + text;
            }

            // The terminator is always a bare "\n", so with time false and null text a lone empty
            // line is still written.
            message += "\n";

            lock (olock)
            {
                try
                {
                    if (System.IO.File.Exists(fileName) == false)
                    {
                        System.IO.File.WriteAllText(fileName, message, System.Text.Encoding.UTF8);
                       
                    }
                    else
                    {
                        System.IO.File.AppendAllText(fileName, message, System.Text.Encoding.UTF8);
                    }
                }
                catch
                {
                    // Any exception, including one from a null or invalid fileName, is swallowed
                    // here and turned into a false result.
                    result = false;
                }
            }

            return result;
        }
    }
}
