/*
 * Exercises the two-database backup on real SQLite files in a per-test temporary folder. Databases
 * seeds a TIMECARD setting and an eAU row, and AssertHoldsBothBackups opens each returned zip and
 * requires one TIMECARD_ and one eAU_ .bak entry. Further tests cover the stored and default
 * folders, a failing database and the folder cleanup helpers.
 */
using Brabenia.TimeCard;
using Brabenia.TimeCard.Core;
using Brabenia.TimeCard.EntityFramework;
using CommonDBMgr;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class DatabaseBackupTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        // EmptiesAndDeletesFolders deletes this folder itself, and Directory.Delete throws on a
        // missing one.
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    /// <summary>A TIMECARD database holding one setting and an eAU database holding one row.</summary>
    private (string tc, string eau) Databases(string key, string value)
    {
        string tc = "Data Source=" + Path.Combine(dir, "TIMECARD.db");
        using (TIMECARDEntities db = new TIMECARDEntities(tc, true))
        {
            db.Database.EnsureCreated();
            db.tblSETTINGS.Add(new tblSETTINGS { Key = key, StringValue = value });
            db.SaveChanges();
        }
        string eau = "Data Source=" + Path.Combine(dir, "eAU.db");
        using (SqliteConnection connection = new SqliteConnection(eau))
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            // One table with one row gives the eAU file some content to copy.
            command.CommandText = "CREATE TABLE t(x); INSERT INTO t VALUES (1)";
            command.ExecuteNonQuery();
        }
        return (tc, eau);
    }

    private static void AssertHoldsBothBackups(string zip)
    {
        using ZipArchive archive = ZipFile.OpenRead(zip);
        // Matches the name_yyyyMMdd_HHmmss.bak names that CreateBackup writes.
        Assert.Single(archive.Entries, e => e.Name.StartsWith("TIMECARD_") && e.Name.EndsWith(".bak"));
        Assert.Single(archive.Entries, e => e.Name.StartsWith("eAU_") && e.Name.EndsWith(".bak"));
    }

    [Fact]
    public void BacksUpBothDatabasesIntoOneZipInTheGivenFolder()
    {
        var (tc, eau) = Databases("row", "kept");
        string backups = Path.Combine(dir, "backups");

        string zip = DatabaseBackup.BackupTCandAUDatabases(tc, eau, backups);

        Assert.EndsWith(".zip", zip);
        // Only the zip remains, with no loose .bak files beside it.
        Assert.Equal(new[] { zip }, Directory.GetFileSystemEntries(backups));
        AssertHoldsBothBackups(zip);
        string extracted = Path.Combine(dir, "extracted");
        ZipFile.ExtractToDirectory(zip, extracted);
        string bak = Directory.GetFiles(extracted, "TIMECARD_*.bak").Single();
        using TIMECARDEntities backup = new TIMECARDEntities("Data Source=" + bak, true);
        // The VACUUM INTO copy opens as a TIMECARD database and still holds the seeded row.
        Assert.Equal("kept", backup.tblSETTINGS.Single(x => x.Key == "row").StringValue);

        // A zip of the same second is already there: the new one is written beside it, and its path returned.
        for (int s = 0; s < 3; s++)
            File.WriteAllText(Path.Combine(backups, $"TIMECARD_{DateTime.Now.AddSeconds(s):yyyyMMdd_HHmmss}.zip"), "");
        // The empty placeholders are not valid zips, so this passes only if the path of a new file
        // is returned.
        AssertHoldsBothBackups(DatabaseBackup.BackupTCandAUDatabases(tc, eau, backups));
    }

    [Fact]
    public void FailedBackupThrowsAggregateExceptionWithItsCause()
    {
        var (tc, _) = Databases("row", "kept");
        // SQLite cannot create a file in a missing folder, so this database fails to open.
        string eau = "Data Source=" + Path.Combine(dir, "missing", "eAU.db");

        AggregateException ex = Assert.Throws<AggregateException>(() => DatabaseBackup.BackupTCandAUDatabases(tc, eau, dir));

        // Only the eAU backup fails, so exactly one SqliteException is wrapped.
        Assert.IsType<SqliteException>(Assert.Single(ex.InnerExceptions));
    }

    [Fact]
    public void BacksUpIntoTheFolderStoredInTheSettings()
    {
        string backups = Path.Combine(dir, "stored");
        // The folder is stored under the key that the two-argument overload reads its folder from.
        var (tc, eau) = Databases("timecard.database.save", backups);

        string zip = DatabaseBackup.BackupTCandAUDatabases(tc, eau);

        Assert.Equal(backups, Path.GetDirectoryName(zip));
        AssertHoldsBothBackups(zip);
    }

    [Fact]
    public void StoresTheDefaultFolderWhenMissingAndResolvesProgramData()
    {
        var (tc, eau) = Databases("row", "kept");

        string zip = DatabaseBackup.BackupTCandAUDatabases(tc, eau);
        File.Delete(zip);

        using TIMECARDEntities db = new TIMECARDEntities(tc, true);
        // The first backup has stored the missing setting row.
        tblSETTINGS setting = db.tblSETTINGS.Single(x => x.Key == "timecard.database.save");
        // The stored default equals what ApplicationProperties returns.
        Assert.Equal(new ApplicationProperties().Get(Settings.DatabaseSavePath), setting.StringValue);
        Assert.Equal(setting.StringValue, Path.GetDirectoryName(zip));

        string name = Path.GetFileName(dir);
        // <ProgramData> must resolve to CommonApplicationData, and the unique name of the temp
        // folder avoids clashes there.
        setting.StringValue = Path.Combine("<ProgramData>", name);
        db.SaveChanges();
        string programData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name);
        zip = DatabaseBackup.BackupTCandAUDatabases(tc, eau);
        // Deleted before asserting, so the cleanup happens even if the assertion fails.
        Directory.Delete(programData, true);
        Assert.Equal(programData, Path.GetDirectoryName(zip));
    }

    [Fact]
    public void EmptiesAndDeletesFolders()
    {
        Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
        File.WriteAllText(Path.Combine(dir, "file.txt"), "x");

        DatabaseBackup.DeleteFilesAndFoldersIn(dir);
        // A missing folder raises no exception.
        DatabaseBackup.DeleteFilesAndFoldersIn(Path.Combine(dir, "missing"));

        // The contents are gone but the folder itself remains.
        Assert.Empty(Directory.GetFileSystemEntries(dir));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "sub", "file.txt"), "x");
        // Removes the folder together with what it still holds.
        DatabaseBackup.DeleteFolder(dir);
        Assert.False(Directory.Exists(dir));
    }
}
