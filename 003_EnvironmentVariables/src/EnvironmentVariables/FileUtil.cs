using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace EnvironmentVariables
{
    /// <summary>
    /// File and folder helpers. Names are made valid for Windows as well, whatever system runs.
    /// </summary>
    public static class FileUtil
    {
        private static readonly char[] INVALID_FILENAME_CHARS = "<>:\"/\\|?*".ToCharArray().Concat(Path.GetInvalidFileNameChars())
            .Concat(Enumerable.Range(0, 32).Select(i => (char)i)).Distinct().ToArray();

        /// <summary>
        /// Replaces every character not allowed in a file name by '_', so the length stays the same.
        /// </summary>
        public static string toValidFileName(this string name)
        {
            if (name == null)
            {
                return null;
            }
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (INVALID_FILENAME_CHARS.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Like toValidFileName; trailing dots and spaces, which Windows drops from folder names,
        /// are removed as well.
        /// </summary>
        public static string toValidFolderName(this string name)
        {
            return name == null ? null : toValidFileName(name).TrimEnd('.', ' ');
        }

        /// <summary>
        /// Folder of the running program, without a trailing separator.
        /// </summary>
        public static string getStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        }

        /// <summary>
        /// Whether path is a folder that can be written to; a missing folder is created. When the
        /// check fails and showMessage is set, the user is told why.
        /// </summary>
        public static bool checkDestination(string path, bool showMessage)
        {
            try
            {
                Directory.CreateDirectory(path);
                string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception e)
            {
                if (showMessage)
                {
                    MessageBox.Show("The folder \"" + path + "\" cannot be used:\n" + e.Message, "Invalid folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Whether the file exists and can be opened for reading and writing, i.e. no other program
        /// holds it. When it fails and showMessage is set, the user is told why.
        /// </summary>
        public static bool checkResource(string path, bool showMessage)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return true;
            }
            catch (Exception e)
            {
                if (showMessage)
                {
                    MessageBox.Show("The file \"" + path + "\" cannot be opened:\n" + e.Message, "File not accessible", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// The last part of a path or URL (query and fragment dropped), with or without its
        /// extension, e.g. "http://host/dl/Setup.exe?x=1" gives "Setup.exe" or "Setup".
        /// </summary>
        public static string getFileNameSimple(string path, bool withExtension)
        {
            string name = path.Split('?', '#')[0].TrimEnd('/', '\\');
            name = name.Substring(Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\')) + 1);
            return withExtension ? name : Path.GetFileNameWithoutExtension(name);
        }

        /// <summary>
        /// Saves what url points to in the file destination; after a failed download there is no file.
        /// </summary>
        public static void DownloadFile(string url, string destination)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, destination);
                }
            }
            catch (Exception)
            {
                // The caller tells a failed download by the missing file.
                if (File.Exists(destination)) File.Delete(destination);
            }
        }

        /// <summary>
        /// Copies a file with the semantics of the Windows CopyFile call: with failIfExists an
        /// existing destination is kept and false returned. Returns whether the file was copied.
        /// </summary>
        public static bool CopyFileWindowsNative(string source, string destination, bool failIfExists)
        {
            try
            {
                File.Copy(source, destination, !failIfExists);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
