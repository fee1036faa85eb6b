/*
 * Holds an instrument serial check and a background monitor of temp storage. The serial controller
 * is a lazily created single instance whose CheckSerial compares a trimmed serial, ignoring case,
 * against a fixed set, and throws LicenseValidationException only when its restriction flag is on.
 * The profiler, once started, walks a directory tree on a worker task at a fixed interval and
 * writes one tab-separated line of total size and file count per sample until Stop is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Net.Http;



namespace EnvironmentVariables
{
    /// <summary>
    /// Thrown by CheckSerial when a serial is not in the allowed set.
    /// </summary>
    public class LicenseValidationException : Exception
    {
        public LicenseValidationException(string filePath) : 
            base($"Your current licenses prohibits you from analysing data from this Instrument using Spectronaut.\n" +
                 $"Please contact Fensatix in order to upgrade your license")

        {
        }
    }

    public class TELVOTROSerialController
    {

        /// <summary>
        /// While this stays false, CheckSerial returns without looking at the serial.
        /// </summary>
        static bool ENABLE_SERIALRESTRICTION = false;

        static TELVOTROSerialController instance = null;

        /// <summary>
        /// Compared ignoring case; CheckSerial trims the serial before the lookup.
        /// </summary>
        private HashSet<string> serials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static readonly string BAGHEERA = "Exactive Series slot #1";
        static readonly string CHEETAH = "Exactive Series slot #2498";
        static readonly string DODO = "FSN20185";
        static readonly string AGHALI = "TQU02559";

        private TELVOTROSerialController()
        {
            serials.Add(BAGHEERA);
            serials.Add(CHEETAH);
            serials.Add(DODO);
        }



        public static TELVOTROSerialController getInstance()
        {
            if (instance == null)
            {
                instance = new TELVOTROSerialController();
            }
            return instance;
        }
        /// <summary>
        /// sn must not be null while the flag is on, since it is trimmed before the lookup.
        /// </summary>
        public void CheckSerial(string filePath, string sn)
        {
            if (ENABLE_SERIALRESTRICTION && !serials.Contains(sn.Trim()))
            {
                throw new LicenseValidationException(filePath);
            }
        }
    }

    public class TempStorageProfiler
    {
        string tmpRootDirectory;
        string destination;
        bool running;
        int interval = 10000;

        /// <summary>
        /// The interval is given in seconds and stored in milliseconds, replacing the field's
        /// initial 10000; with startRightAway false, the caller must call Start.
        /// </summary>
        public TempStorageProfiler(string tempRootDirectory, string destination, int intervalInSeconds = 10, bool startRightAway = true)
        {
            this.interval = intervalInSeconds * 1000;
            this.destination = destination;
            tmpRootDirectory = tempRootDirectory;
            if (startRightAway)
                this.Start();
        }

        public void Start()
        {
            running = true;
            // LongRunning because run loops until Stop, sleeping between samples.
            System.Threading.Tasks.Task.Factory.StartNew(this.run,System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        private void run()
        {
            // The output file is overwritten, not appended to, and stays open until the loop ends.
            using (StreamWriter file = new StreamWriter(destination))
            {
                file.WriteLine("TimeStamp\tSeconds\tTotalTempSize (MB)\tNrOfFiles");
                DateTime start = DateTime.Now;
                while (running)
                {
                    DateTime now = DateTime.Now;
                    double totalMB = 0;
                    int NrOfFiles = 0;
                    TempStorageProfiler.gatherTempInformation(tmpRootDirectory,out totalMB, out NrOfFiles);
                    file.WriteLine(now.ToString() + "\t" + now.Subtract(start).TotalSeconds + "\t" + totalMB + "\t" + NrOfFiles);
                    // Flushed after each sample so the file can be read while profiling goes on.
                    file.Flush();
                    // Stop is seen only after the current sleep, so the task and file close up to
                    // one interval after Stop.
                    Thread.Sleep(interval);
                }
            }
        }

        /// <summary>
        /// Recurses through subdirectories, summing sizes in MB as bytes divided by 1024*1024, so a
        /// 3145728-byte file adds 3.
        /// </summary>
        public static void gatherTempInformation(string root, out double totalMB, out int nrOfFiles)
        {
            nrOfFiles = 0;
            totalMB = 0;
            string[] files = Directory.GetFiles(root);
            foreach (string s in files)
            {
                try 
                {
                    FileInfo info = new FileInfo(s);
                    // The count is raised before Length is read, so a file that vanishes in
                    // between is counted but adds no size; the empty catch skips it.
                    nrOfFiles++;
                    totalMB += (double)info.Length / (1024D * 1024D);
                }
                catch { }
            }

            string[] dirs = Directory.GetDirectories(root);
            foreach(string s in dirs)
            {
                int subNrOfFiles = 0;
                double subTotalMB = 0;
                TempStorageProfiler.gatherTempInformation(s,out subTotalMB,out subNrOfFiles);
                totalMB += subTotalMB;
                nrOfFiles += subNrOfFiles;
            }
        }

        public void Stop()
        {
            running = false;
        }
    }
}
