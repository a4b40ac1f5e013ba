// Backs up the TIMECARD and eAU databases into one zip and prints its path.
// Arguments: TIMECARD connection string, eAU connection string, [backup folder]
// Without a folder, the one stored in TIMECARD's settings table is used.
using Brabenia.TimeCard.EntityFramework;
using CommonDBMgr;
using System;

// Creates the TIMECARD file and its tables if absent, so the backup finds its settings table.
using (TIMECARDEntities tc = new TIMECARDEntities(args[0], true))
{
    tc.Database.EnsureCreated();
}
// With only two arguments, the folder comes from TIMECARD's settings.
Console.WriteLine(args.Length > 2
    ? DatabaseBackup.BackupTCandAUDatabases(args[0], args[1], args[2])
    : DatabaseBackup.BackupTCandAUDatabases(args[0], args[1]));
