/*
 * Owns per-process temporary folders laid out as mainDir/<softwarePrefix><machine name>/<process
 * id>, through one instance created by InitializeTempManager and reached through Instance. On
 * creation it records the main folder in an in-memory set and an append-only history file. It then
 * deletes leftover process folders under the current main folder and every folder in the history
 * file, where the process is neither in Util's set nor still running. ClearTemp and the finalizer
 * delete this process's folders under every main folder used, and GetTemporaryDirectory recreates
 * the current one on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvironmentVariables;
using System.Diagnostics;

namespace System
{
    public class TempManager
    {
        private static TempManager _instance;

        public static TempManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new ApplicationException("Temporary manager has not been initialized! Call InitializeTempManager first!");
                }

                return _instance;
            }
        }

        public static bool IsInitialized
        {
            get
            {
                return _instance != null;
            }
        }

        /// <summary>
        /// Callable only once: a second call throws even with the same arguments, so callers can
        /// check IsInitialized first.
        /// </summary>
        public static void InitializeTempManager(string tempMainPath, string softwarePrefix, string appDataVersionDirPath)
        {
            if (_instance == null)
            {
                _instance = new TempManager(tempMainPath, softwarePrefix, appDataVersionDirPath);
            }
            else
            {
                throw new ApplicationException("Only one Temporary manager can exist!");
            }
        }

        /// <summary>
        /// Every main folder this instance has switched to; ClearTemp and the history file both
        /// draw from this set.
        /// </summary>
        private HashSet<string> tempHistory = new HashSet<string>();

        private TempManager(string tempPath, string softwarePrefix, string appDataVersionDirPath)
        {
            if (appDataVersionDirPath != null)
            {
                // With a null appDataVersionDirPath there is no history file, so nothing is
                // recorded and earlier main folders are never cleaned.
                this.tempHistoryPath = Path.Combine(appDataVersionDirPath, "tempfolders.hist");
            }

            // These fields must be set before setTemporaryMainDirectory, which builds the process
            // folder path from the id, prefix and machine name.
            this.processID = Process.GetCurrentProcess().Id;
            this.softwarePrefix = softwarePrefix;
            this.machineID = Environment.MachineName;
            setTemporaryMainDirectory(tempPath);
            // Runs after the new process folder exists; this process's own folder survives because
            // its process is running.
            clearAllProcessTempFoldersExcept(this.temporaryMainPath, Util.getAllRunnintInstancesProcessIds(true));
            clearPreviousTempFolders();
        }

        public static void SetTemporaryMainDirectory(string dir)
        {
            Instance.setTemporaryMainDirectory(dir);
        }

        private void setTemporaryMainDirectory(string dir)
        {
            // The comparison ignores case, so switching to the same path in other casing does
            // nothing; a real change records the path and creates its process folder.
            if (temporaryMainPath == null || !dir.Equals(temporaryMainPath, StringComparison.OrdinalIgnoreCase))
            {
                temporaryMainPath = dir;
                tempHistory.Add(dir);
                addToTempHistory(dir);
                string machineTempPath = getTemporaryDirectory(temporaryMainPath);
                if (!Directory.Exists(machineTempPath))
                {
                    Directory.CreateDirectory(machineTempPath);
                }
            }
        }

        public string getMainDirectory()
        {
            return temporaryMainPath;
        }

        private void clearPreviousTempFolders()
        {
            if (this.tempHistoryPath != null)
            {
                if (File.Exists(this.tempHistoryPath))
                {
                    HashSet<string> prevdirs = new HashSet<string>();
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(this.tempHistoryPath);
                        string line = null;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // The set collapses the repeated lines that addToTempHistory appends.
                            prevdirs.Add(line);
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                    }

                    // Read errors are swallowed, so a partly read file still cleans the folders
                    // read so far.
                    foreach (string dir in prevdirs)
                    {
                        clearAllProcessTempFoldersExcept(dir, Util.getAllRunnintInstancesProcessIds(true));
                    }
                }
            }
        }

        private void addToTempHistory(String path)
        {
            if (this.tempHistoryPath != null)
            {
                StreamWriter sw = null;
                try
                {
                    // Opened in append mode and given the whole set each time, so the file keeps
                    // growing with repeats; any write error is ignored.
                    sw = new StreamWriter(this.tempHistoryPath, true);
                    foreach (string s in tempHistory)
                    {
                        sw.WriteLine(s);
                    }
                }
                catch
                {

                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
        }

        public static String GetTemporaryDirectory()
        {
            // Recreates the process folder if it is missing, as after ClearTemp, so callers get an
            // existing directory unless creation throws.
            string temppath = Instance.getTemporaryDirectory(Instance.temporaryMainPath);
            if (!Directory.Exists(temppath))
            {
                Directory.CreateDirectory(temppath);
            }
            return temppath;
        }

        public static String GetTemporaryMainDirectory_DONT_EVER_USE_THIS_IF_YOU_DONT_KNOW_WHAT_YOU_ARE_DOINT()
        {
            string temppath = Instance.getMainDirectory();
            if (!Directory.Exists(temppath))
            {
                Directory.CreateDirectory(temppath);
            }
            return temppath;
        }

        private readonly int processID;
        private readonly string softwarePrefix;
        private readonly string machineID;
        private string temporaryMainPath;
        private string tempHistoryPath;

        private string getTemporaryDirectory(string mainDir)
        {
            String machineTempPath = getMachineIDTempDirectory(mainDir);
            // Example: main folder T, prefix P_, machine M and process 42 give T/P_M/42, using the
            // platform separator.
            return machineTempPath + Path.DirectorySeparatorChar + this.processID;
        }

        private string getMachineIDTempDirectory(string mainDir = null)
        {
            mainDir = mainDir == null ? this.temporaryMainPath : mainDir;
            return mainDir + Path.DirectorySeparatorChar + this.softwarePrefix + this.machineID;
        }

        private void clearAllProcessTempFoldersExcept(string mainDir, HashSet<int> processIds)
        {
            string machineIDDir = this.getMachineIDTempDirectory(mainDir);
            if (Directory.Exists(machineIDDir))
            {
                string[] dirs = Directory.GetDirectories(machineIDDir);
                foreach (string dir in dirs)
                {
                    int pid = 0;
                    // Only subfolders named by an integer are considered, so other folders under
                    // the machine folder are left alone.
                    if (Int32.TryParse(new DirectoryInfo(dir).Name, out pid) && !processIds.Contains(pid) && !doesProcessExist(pid))
                    {
                        clearFolder(dir, true);
                    }
                }
            }
        }

        private bool doesProcessExist(int processID)
        {
            try
            {
                // GetProcessById throws when no process has that id, and the catch turns that into
                // false.
                Process.GetProcessById(processID);
                return true;
            }
            catch
            {

            }

            return false;
        }

        public static void ClearTemp()
        {
            Instance.clearTemp();
        }

        private void clearTemp()
        {
            foreach (string temppath in this.tempHistory)
            {
                try
                {
                    // Only this process's folder under each main folder is removed; the machine
                    // folder and other processes' folders stay.
                    clearFolder(getTemporaryDirectory(temppath), true);
                }
                catch (Exception)
                {
                    Console.WriteLine("Failed to flush \"" + @temppath + "\"");
                }
            }
        }

        /// <summary>
        /// Best effort: each file and subfolder delete is tried separately and failures are
        /// ignored. When includingDir is set, the folder itself is removed last by a non-recursive
        /// delete, which fails silently if anything remained.
        /// </summary>
        private void clearFolder(string dir, bool includingDir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    var files = Directory.GetFiles(dir);
                    for (int j = 0; j < files.Length; j++)
                    {
                        try
                        {
                            File.Delete(files[j]);
                        }
                        catch { }
                    }

                    var ds = Directory.GetDirectories(dir);
                    for (int i = 0; i < ds.Length; i++)
                    {
                        try
                        {
                            Directory.Delete(ds[i], true);
                        }
                        catch { }
                    }

                    if (includingDir)
                    {
                        try
                        {
                            Directory.Delete(dir);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        ~TempManager()
        {
            // Cleanup runs again when the runtime finalizes the instance, and clearTemp only logs
            // a folder that fails.
            clearTemp();
        }
    }
}
