/*
 * Holds twenty import flags and an SQLite key, so that one instance can be stored as a row of its
 * own table with sqlite-net and read back by id.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix
{
    /// <summary>
    /// Per-column import flags for a project. ColumnN tells whether ProjectData.ColumnN is imported;
    /// ProjectData reads these by name through reflection.
    /// </summary>
    public class ProjectColumnImported
    {
        /// <summary>
        /// Zero until the object is inserted. sqlite-net's Insert then fills it with the new row
        /// id, which Get uses to read the row back.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public bool Column1 { get; set; }
        public bool Column2 { get; set; }
        public bool Column3 { get; set; }
        public bool Column4 { get; set; }
        public bool Column5 { get; set; }
        public bool Column6 { get; set; }
        public bool Column7 { get; set; }
        public bool Column8 { get; set; }
        public bool Column9 { get; set; }
        public bool Column10 { get; set; }
        public bool Column11 { get; set; }
        public bool Column12 { get; set; }
        public bool Column13 { get; set; }
        public bool Column14 { get; set; }
        public bool Column15 { get; set; }
        public bool Column16 { get; set; }
        public bool Column17 { get; set; }
        public bool Column18 { get; set; }
        public bool Column19 { get; set; }
        public bool Column20 { get; set; }
    }
}
