/*
 * Defines the row shape of a SQLite table through sqlite-net attributes, with string identifiers,
 * integer counters and decimal amounts per record.
 */
using SQLite;

namespace XPOS.Models
{
    public class RachunekClass
    {
        /// <summary>
        /// SQLite assigns this key on insert, so a freshly built object holds 0 until then.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int rachId { get; set; }
        public string rachNrKasy { get; set; }
        public string rachIdKasy { get; set; }
        public string rachRachNr { get; set; }
        public int rachNrPoz { get; set; }
        public int rachPLU { get; set; }
        public string rachNazwa { get; set; }
        public string rachNazwaSkt { get; set; }
        public int rachIlosc { get; set; }
        public decimal rachCenaBrutto { get; set; }
        public decimal rachWartoscBrutto { get; set; }
        public string rachVATsymbol { get; set; }
        public decimal rachVAT { get; set; }
        public string rachJM { get; set; }
        public string rachNIP { get; set; }
        /// <summary>
        /// A plain integer with no mapping attribute.
        /// </summary>
        public int rachStan { get; set; }
    }
}
