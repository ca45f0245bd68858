/*
 * Stores a reference to a prompt by its ID with a global flag.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix
{
  public class PromtSet
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int PromtID { get; set; }
    public bool GlobalPromt { get; set; }

    /// <summary>
    /// Ignore keeps this out of the table, so loaded rows leave it unset.
    /// </summary>
    [Ignore]
    public string PromtName { get; set; }
  }
}
