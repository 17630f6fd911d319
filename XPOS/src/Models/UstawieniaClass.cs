/*
 * Maps a SQLite settings row holding register identifiers and MySQL connection parameters, all as
 * strings.
 */
using SQLite;

namespace XPOS.Models
{
    public class UstawieniaClass
    {

        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string NrKasy { get; set; }
        public string IdKasy { get; set; }
        public string AdresMysql { get; set; }
        public string UserMysql { get; set; }
        public string PassMysql { get; set; }
        public string BazaMysql { get; set; }
        public string KodowanieMysql { get; set; }
        /// <summary>
        /// Stored as text, not a number.
        /// </summary>
        public string PortMysql { get; set; }
        public string AdresSklepu { get; set; }
    }
}
