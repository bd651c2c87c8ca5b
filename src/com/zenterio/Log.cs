/*
 * Writes timestamped log lines to standard error. e also shows the message in a message box, which
 * blocks until the user closes it.
 */
using System;
using System.Windows.Forms;

namespace com.zenterio
{
    public static class Log
    {
        /// <summary>
        /// Logs the error and shows it to the user
        /// </summary>
        public static void e(string message, string title = "ZenteRio")
        {
            write("ERROR " + message);
            MessageBox.Show(message, title);
        }

        public static void printStacktrace(this Exception exception, string msg = null)
        {
            // The exception's ToString includes its type, message and stack trace. The optional
            // msg is placed in front as "msg: ".
            write((msg == null ? "" : msg + ": ") + exception);
        }

        internal static void write(string line)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
        }
    }
}
