using System.Collections.Generic;
using System.IO;

namespace System.Windows.Forms
{
    /// <summary>
    /// File dialogs that open in the folder last chosen for the same key. The folders are kept,
    /// one "key TAB folder" line per key, in the file that DialogDBPath names (only in memory
    /// while it is not set).
    /// </summary>
    public static class SmartFileDialog
    {
        /// <summary>
        /// File that holds the remembered folders.
        /// </summary>
        public static string DialogDBPath;

        private static readonly object LOCK = new object();
        private static Dictionary<string, string> folders = new Dictionary<string, string>();

        public static OpenFileDialog getOpenFileDialog(string key)
        {
            return prepare(new OpenFileDialog(), key);
        }

        public static SaveFileDialog getSaveFileDialog(string key)
        {
            return prepare(new SaveFileDialog(), key);
        }

        private static T prepare<T>(T dialog, string key) where T : FileDialog
        {
            string folder;
            lock (LOCK)
            {
                read();
                folders.TryGetValue(key, out folder);
            }
            if (folder != null && Directory.Exists(folder))
                dialog.InitialDirectory = folder;
            // FileOk is raised when the user confirms a file, before ShowDialog returns.
            dialog.FileOk += (s, e) =>
            {
                if (!e.Cancel && !String.IsNullOrEmpty(dialog.FileName))
                    remember(key, Path.GetDirectoryName(Path.GetFullPath(dialog.FileName)));
            };
            return dialog;
        }

        private static void remember(string key, string folder)
        {
            lock (LOCK)
            {
                read();
                folders[key] = folder;
                if (String.IsNullOrEmpty(DialogDBPath))
                    return;
                try
                {
                    List<string> lines = new List<string>();
                    foreach (var kv in folders)
                        lines.Add(kv.Key + "\t" + kv.Value);
                    File.WriteAllLines(DialogDBPath, lines);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the file again, so other running programs' choices are seen too.
        /// </summary>
        private static void read()
        {
            if (String.IsNullOrEmpty(DialogDBPath) || !File.Exists(DialogDBPath))
                return;
            try
            {
                foreach (string line in File.ReadAllLines(DialogDBPath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                        folders[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
