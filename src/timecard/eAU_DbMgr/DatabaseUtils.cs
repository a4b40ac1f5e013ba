namespace eAU_DbMgr
{
    /// <summary>
    /// Utilities of the eAU database.
    /// </summary>
    public class DatabaseUtils
    {
        /// <summary>
        /// Writes a full copy of the eAU database into the folder and returns its path.
        /// </summary>
        public static string CreateBackup(string connectionString, string folder)
        {
            // Same SQLite copy as TIMECARD; only the file name prefix differs.
            return Brabenia.TimeCard.DbMgr.utils.DatabaseUtils.CreateBackup(connectionString, folder, "eAU");
        }
    }
}
