using System.ComponentModel.DataAnnotations;
namespace Brabenia.TimeCard.EntityFramework
{
    /// <summary>
    /// A row of the TIMECARD settings table.
    /// </summary>
    public class tblSETTINGS
    {
        /// <summary>
        /// One row per key; adding a second row with the same key fails on save.
        /// </summary>
        [Key]
        public string Key { get; set; }
        public string StringValue { get; set; }
    }
}
