/*
 * Stores one SQLite row of twenty numbered integer slots, with the Id assigned by the database on
 * insert.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix
{
  public class PromtSetColumn
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    /// <summary>
    /// Slots are non-nullable ints, so an unset slot reads as zero and cannot be told apart from a
    /// stored zero.
    /// </summary>
    public int PromtSetColumn1 { get; set; }
    public int PromtSetColumn2 { get; set; }
    public int PromtSetColumn3 { get; set; }
    public int PromtSetColumn4 { get; set; }
    public int PromtSetColumn5 { get; set; }
    public int PromtSetColumn6 { get; set; }
    public int PromtSetColumn7 { get; set; }
    public int PromtSetColumn8 { get; set; }
    public int PromtSetColumn9 { get; set; }
    public int PromtSetColumn10 { get; set; }
    public int PromtSetColumn11 { get; set; }
    public int PromtSetColumn12 { get; set; }
    public int PromtSetColumn13 { get; set; }
    public int PromtSetColumn14 { get; set; }
    public int PromtSetColumn15 { get; set; }
    public int PromtSetColumn16 { get; set; }
    public int PromtSetColumn17 { get; set; }
    public int PromtSetColumn18 { get; set; }
    public int PromtSetColumn19 { get; set; }
    /// <summary>
    /// The slot count is fixed, so another slot needs another property, which becomes another
    /// column in the table schema.
    /// </summary>
    public int PromtSetColumn20 { get; set; }

  }
}
