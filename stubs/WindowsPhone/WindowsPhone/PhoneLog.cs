// Part of the phone stand-in itself (no SDK type): the log of what the phone would have shown
// outside the app's pages (message boxes, launched tasks, tiles). Each line is also printed.
using System;
using System.Collections.Generic;

namespace WindowsPhone
{
    public static class PhoneLog
    {
        private static readonly List<string> Entries = new List<string>();

        /// <summary>
        /// The lines written since the last Clear.
        /// </summary>
        public static IList<string> Lines
        {
            get
            {
                lock (Entries)
                {
                    return Entries.ToArray();
                }
            }
        }

        public static void Clear()
        {
            lock (Entries)
            {
                Entries.Clear();
            }
        }

        /// <summary>
        /// Prints "[source] text" and keeps it.
        /// </summary>
        public static void Write(string source, string text)
        {
            var line = "[" + source + "] " + text;
            lock (Entries)
            {
                Entries.Add(line);
            }
            Console.Out.WriteLine(line);
        }
    }
}
