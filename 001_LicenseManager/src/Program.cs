/*
 * Starts the licence manager window after pointing the dialog database at the registration user
 * path. Two private helpers move registrations between the cache and backup files. backupDB writes
 * every cached registration under an export header. setToLastBackup reads the last file in
 * DB_Backup and sends each non-blank line to the service as a database entry.
 */
using TELVOTRORegistrationUtil;
using RegistrationDataLayer;
using System;
using System.Threading;
using System.Windows.Forms;

namespace LicenseManager
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Assigned before the main form is created, so dialogs opened from it already see this
            // path.
            SmartFileDialog.DialogDBPath = Util.getRegUserPath() + "/dialogs.db";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LicenseManagerForm());
        }

        private static void setToLastBackup()
        {
            string[] all = System.IO.Directory.GetFiles(Util.getRegUserPath() + "/DB_Backup");
            // The file whose name sorts last is taken as the backup. With an empty folder,
            // all.Length - 1 is -1 and the index throws.
            Array.Sort(all);
            string backup = all[all.Length - 1];
            Console.WriteLine(backup);
            var reader = new System.IO.StreamReader(backup);
            RegistrationService.LicenseService service = new RegistrationService.LicenseService();
            string line = "";
            while ((line = reader.ReadLine()) != null)
            {
                if (!String.IsNullOrWhiteSpace(line))
                {
                    // Each line is parsed and re-serialised with ToString before it is sent, so
                    // lines that fail to parse stop the restore.
                    var info = LicenseInfo.Parse(line);
                    service.addDBEntry(info.ToString());
                }
            }
        }

        private static void backupDB()
        {
            try
            {
                // Passing false reuses the cached registrations and loads them only if the cache
                // has not been built.
                LicenseInfo[] all = RegDbDAO_LocalCacheWrapper.Instance.getAllRegistrations(false);
                var writer = new System.IO.StreamWriter(Util.getDBBackupPath());
                writer.WriteLine(LicenseInfo.getExportHeader());
                foreach (var info in all)
                {
                    writer.WriteLine(info.getExportString());
                }
                writer.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }

            System.Threading.Thread.Sleep(1000);
        }
    }
}
