/*
 * Backs up two databases, one through a TIMECARDEntities connection and one through the eAU_DbMgr
 * utilities, into a single zip archive. The two-argument entry point reads the target folder from
 * the "timecard.database.save" row in tblSETTINGS and creates that row from ApplicationProperties
 * when it is absent. It then expands the "<ProgramData>" placeholder and passes the folder to the
 * three-argument overload. That overload writes both .bak files into a timestamped temp folder
 * under the backup path, zips them into the backup path and deletes the temp folder. Errors are
 * logged as fatal and rethrown to the caller.
 */
using Newtonsoft.Json;
using NLog;
using Brabenia.TimeCard;
using Brabenia.TimeCard.Core;
using Brabenia.TimeCard.EntityFramework;
using Brabenia.TimeCard.DbMgr.utils;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
namespace CommonDBMgr
{
    /// <summary>
    /// Database backup class.
    /// </summary>
    public class DatabaseBackup 
    {
        private static ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns the archive path, which is built from the TIMECARD backup file name. Both
        /// backups are attempted even if the first one fails. Any failures are then thrown together
        /// in one AggregateException, and in that case no archive is written.
        /// </summary>
        public static string BackupTCandAUDatabases(string tcentityconnection, string eauconnectionstring, string backupPath)
        {
            string tcbackupfilename = null;
            string aubackupfilename = null;
            string tempfolder = null;
            Exception e1 = null;
            Exception e2 = null;
            string zipname = null;
            try
            {
                DateTime startdt = DateTime.Now;
                Log.Info("Sicherungpfad {0}", backupPath);
                try
                {
                    if (!Directory.Exists(backupPath))
                    {
                        Directory.CreateDirectory(backupPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Fatal("Pfad konnte nicht gefunden und angelegt werden:\n" + JsonConvert.SerializeObject(ex));
                    // If the requested path cannot be created, the default DatabaseSavePath value
                    // is used instead. A failure at this point is not caught here and goes to the
                    // outer handler.
                    backupPath = new ApplicationProperties().GetDefaultValue(Settings.DatabaseSavePath);
                    if (!Directory.Exists(backupPath))
                    {
                        Directory.CreateDirectory(backupPath);
                    }
                }
                // The millisecond timestamp keeps runs started close together from sharing a temp
                // folder. For example, a start at 14:05:09.123 gives a folder name ending in
                // _140509_123.
                tempfolder = Path.Combine(backupPath, string.Format("temp_{0:yyyyMMdd_HHmmss_fff}", startdt));
                if (!Directory.Exists(tempfolder))
                {
                    Directory.CreateDirectory(tempfolder);
                }

                Log.Info("Datenbank TIMECARD wird gesichert...");
                try
                {
                    tcbackupfilename =DatabaseUtils.CreateBackup(tcentityconnection, tempfolder);
                }
                catch (Exception ex)
                {
                    Log.Debug("Error creating tcbackup: " + JsonConvert.SerializeObject(ex));
                    e1 = ex;
                }
                try
                {
                     aubackupfilename = eAU_DbMgr.DatabaseUtils.CreateBackup(eauconnectionstring, tempfolder);
                }
                catch (Exception ex)
                {
                    Log.Debug("Error creating tcbackup: " + JsonConvert.SerializeObject(ex));
                    e2 = ex;
                }
                if (e2 != null || e1 != null)
                    throw new AggregateException(new[] { e2, e1 }.Where(e => e != null));
                // A backup file named db.bak becomes backupPath\db.zip, so the archive lands
                // beside the temp folder rather than inside it.
                zipname = Path.GetFileName(tcbackupfilename);
                if (zipname.EndsWith(".bak"))
                    zipname = zipname.Replace(".bak", ".zip");
                zipname = Path.Combine(backupPath, zipname);
                zipname = ZipFiles(zipname, tcbackupfilename, aubackupfilename);
                // The temp folder is removed only when zipping succeeds. After a failure it is
                // left in backupPath.
                if (Directory.Exists(tempfolder))
                { DeleteFolder(tempfolder); }

            }
            catch (Exception ex)
            {
                Log.Fatal("Error backing up databases: " + JsonConvert.SerializeObject(ex));
                throw ex;
            }
            return zipname;
        }
        /// <summary>
        /// Backup the timecard and autorun databases to the designated location specified in the settings
        /// </summary>
        public static string BackupTCandAUDatabases(string tcentityconnection, string eauconnectionstring)
        {
            string backupPath = null;
            // The context is disposed before the backup starts, so the settings query and any
            // insert are finished first.
            using (TIMECARDEntities tc = new TIMECARDEntities(tcentityconnection, true))
            {
                var setting = tc.tblSETTINGS.Where(x => x.Key == "timecard.database.save").FirstOrDefault();
                if (setting == null)
                {
                    Log.Fatal("Sicherungspfad Einstellungen nicht vorhanden.");
                    // The missing row is created and saved, so later runs find a stored path.
                    setting = new tblSETTINGS
                    {
                        Key = "timecard.database.save",
                        StringValue = new ApplicationProperties().Get(Settings.DatabaseSavePath)
                    };
                    tc.tblSETTINGS.Add(setting);
                    tc.SaveChanges();
                    backupPath = setting.StringValue;
                }
                else
                {
                    backupPath = setting.StringValue;
                    // A row whose StringValue is null is not updated. The application default
                    // applies to this run only.
                    if (backupPath == null)
                    { backupPath = new ApplicationProperties().Get(Settings.DatabaseSavePath); }
                }
                backupPath = backupPath.Replace("<ProgramData>", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
            }
     

            string zipname =BackupTCandAUDatabases( tcentityconnection,  eauconnectionstring, backupPath);
            return zipname;
        }
        /// <summary>
        /// The first file creates the archive in Create mode, and the remaining files are added in
        /// Update mode. Null or blank names among the later files are skipped, but the first file
        /// must exist. Returns the archive name that was actually used.
        /// </summary>
        private static string ZipFiles(string archivname, params string[] fullfilenames)
        {
            // Because an archive with this name already exists and Create mode would fail on it,
            // any ".bak" is removed from the name and "(1).bak" is appended.
            if (File.Exists(archivname))
                archivname = archivname.Replace(".bak", "") + "(1).bak";
            using (ZipArchive archive = ZipFile.Open(archivname, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(fullfilenames[0], Path.GetFileName(fullfilenames[0]));
            }

            using (ZipArchive archive = ZipFile.Open(archivname, ZipArchiveMode.Update))
            {
                foreach (var f in fullfilenames.Skip(1))
                {
                    if (string.IsNullOrWhiteSpace(f))
                        continue;
                    archive.CreateEntryFromFile(f, Path.GetFileName(f));
                }
            }
            return archivname;
        }

        /// <summary>
        /// Empties the folder but keeps the folder itself. Subfolders are deleted recursively, and
        /// a missing folder is a no-op.
        /// </summary>
        public static void DeleteFilesAndFoldersIn(string tempppath)
        {
            DirectoryInfo tempdir = new DirectoryInfo(tempppath);
            if (!tempdir.Exists) return;

            foreach (FileInfo fi in tempdir.GetFiles())
            {
                fi.Delete();
            }

            foreach (DirectoryInfo di in tempdir.GetDirectories())
            {
                di.Delete(true);
            }
        }
        /// <summary>
        /// Deletes the folder together with everything in it.
        /// </summary>
        public static void DeleteFolder(string tempppath)
        {
            Directory.Delete(tempppath, true);
        }
    }

}
