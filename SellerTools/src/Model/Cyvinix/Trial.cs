/*
 * Stores a word count in an SQLite row keyed by an auto-increment ID.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix
{
  public class Trial
  { 
    [AutoIncrement, PrimaryKey]
    public int ID { get; set; }

    public int WordCount { get; set; }
  }
}
