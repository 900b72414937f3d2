/*
 * Writes warning and error messages, followed by the exception's message and stack trace, to the
 * console; LogWarn and LogError differ only in prefix.
 */
using System;

namespace zalraRen.Core
{
    public class ErrorUtil
    {
        public ErrorUtil()
        {
        }

        public static void LogWarn(Exception e, string details, params object[] args)
        {
            var msg = details;
            // Formatting happens only when arguments are given, so braces in a plain message print
            // as written; a bad format string falls back to the raw text.
            if ((args != null) && (args.Length > 0))
            {
                try
                {
                    msg = string.Format(details, args);
                }
                catch
                {
                    msg = details;
                }
            }
            Console.WriteLine("WARN: {0}", msg);
            Console.WriteLine("   {0}", e.Message);
            Console.WriteLine("   {0}", e.StackTrace);
        }

        public static void LogError(Exception e, string details, params object[] args)
        {
            var msg = details;
            if ((args != null) && (args.Length > 0))
            {
                try
                {
                    msg = string.Format(details, args);
                }
                catch
                {
                    msg = details;
                }
            }
            Console.WriteLine("ERROR: {0}", msg);
            Console.WriteLine("   {0}", e.Message);
            Console.WriteLine("   {0}", e.StackTrace);
        }
    }
}
