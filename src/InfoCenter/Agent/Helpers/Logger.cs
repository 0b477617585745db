/*
 * Appends time-stamped lines to log.txt in the application's base directory, reopening the file on
 * each call; Debug and Fatal write identical entries.
 */
using System;
using System.IO;

namespace InfoCenter.Agent.Helpers
{
    static class Logger
    {
        static string fullPath = AppDomain.CurrentDomain.BaseDirectory + "log.txt";

        public static void Debug(string str)
        {
            // Passing str as the argument keeps its braces from being read as format items.
            DebugFormat("{0}", str);
        }

        public static void DebugFormat(string str, params object[] args)
        {
            using (StreamWriter w = File.AppendText(fullPath))
            {
                w.WriteLine(DateTime.Now.ToLongTimeString() + ": " + str, args);
            }
        }

        public static void Fatal(string str)
        {
            DebugFormat("{0}", str);
        }
    }
}
