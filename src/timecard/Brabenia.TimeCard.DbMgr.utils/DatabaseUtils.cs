using Microsoft.Data.Sqlite;
using System;
using System.IO;
namespace Brabenia.TimeCard.DbMgr.utils
{
    /// <summary>
    /// Utilities of the TIMECARD database.
    /// </summary>
    public class DatabaseUtils
    {
        /// <summary>
        /// Writes a full copy of the TIMECARD database into the folder and returns its path.
        /// </summary>
        public static string CreateBackup(string connectionString, string folder)
        {
            return CreateBackup(connectionString, folder, "TIMECARD");
        }
        /// <summary>
        /// Writes a full copy of a SQLite database into the folder as name_yyyyMMdd_HHmmss.bak and returns its path.
        /// </summary>
        internal static string CreateBackup(string connectionString, string folder, string name)
        {
            // Names carry only seconds, so two copies of one name within a second share a path.
            // Made absolute so SQLite does not resolve it against the working directory.
            string filename = Path.GetFullPath(Path.Combine(folder, string.Format("{0}_{1:yyyyMMdd_HHmmss}.bak", name, DateTime.Now)));
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                // The default mode creates a missing database file but not a missing folder; a
                // missing folder throws SqliteException.
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // VACUUM INTO fails if the target exists and is not empty, and it does not create
                // the folder.
                command.CommandText = "VACUUM INTO $filename";
                command.Parameters.AddWithValue("$filename", filename);
                command.ExecuteNonQuery();
            }
            return filename;
        }
    }
}
