// Stand-in for the platform's logger (MelvoZa.Package.Log): writes to standard error and never throws.
using System;

namespace MelvoZa.Package.Log
{
    public static class LogManager
    {
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string title, string message, Exception exception = null)
        {
            Write("ERROR", title + " " + message + (exception == null ? "" : " " + exception));
        }

        private static void Write(string level, string text)
        {
            try
            {
                Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + text);
            }
            catch
            {
            }
        }
    }
}
