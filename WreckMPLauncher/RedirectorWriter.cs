using System;
using System.Collections.Generic;
using System.IO;

namespace WreckMPLauncher {
    /// <summary>
    /// The redirector pairs in the game directory: a file of entries split by a delimiter, read
    /// two at a time as a reference and the value it points to, such as the doorstop's config
    /// file path for a game run.
    /// </summary>
    public static class RedirectorWriter {
        public const string DefaultDelimiter = "\n";
        public const string RedirectorFile = "mscore_redirector.txt";

        /// <summary>
        /// Appends one entry; a reference and then its value make a pair.
        /// </summary>
        public static void AppendStringToRedirectorPair(string directory, string value, string delimiter) {
            File.AppendAllText(Path.Combine(directory, RedirectorFile), value + delimiter);
        }

        /// <summary>
        /// Removes every pair whose reference is the one given; the file goes with its last pair.
        /// </summary>
        public static void ResetAllPairsWithReference(string directory, string reference) {
            var path = Path.Combine(directory, RedirectorFile);
            if (!File.Exists(path))
                return;

            var entries = File.ReadAllText(path).Split(DefaultDelimiter, StringSplitOptions.RemoveEmptyEntries);
            var kept = new List<string>();
            for (int i = 0; i + 1 < entries.Length; i += 2) {
                if (entries[i] != reference) {
                    kept.Add(entries[i]);
                    kept.Add(entries[i + 1]);
                }
            }

            if (kept.Count == 0)
                File.Delete(path);
            else
                File.WriteAllText(path, string.Join(DefaultDelimiter, kept) + DefaultDelimiter);
        }
    }
}
