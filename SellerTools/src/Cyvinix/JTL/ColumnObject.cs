/*
 * Plain data holder that pairs a numeric ID with a column name and its translated name.
 */
namespace SellerTools.Cyvinix.JTL
{
    public class ColumnObject
    {
        public int ID { get; set; }
        public string ColumnName { get; set; }
        public string TranslatedColumnName { get; set; }
    }
}
