/*
 * An EF Core context over a SQLite file that exposes the settings table as tblSETTINGS.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
namespace Brabenia.TimeCard.EntityFramework
{
    /// <summary>
    /// The TIMECARD database, a SQLite file.
    /// </summary>
    public class TIMECARDEntities : DbContext
    {
        /// <summary>
        /// With true, disposing the context also disposes the connection it wraps.
        /// </summary>
        public TIMECARDEntities(string connectionString, bool contextOwnsConnection)
            : base(new DbContextOptionsBuilder().UseSqlite(new SqliteConnection(connectionString), contextOwnsConnection).Options)
        {
        }
        public DbSet<tblSETTINGS> tblSETTINGS { get; set; }
    }
}
