/*
 * Plain data holder pairing a shop key with its name.
 */
namespace SellerTools.Model.Cyvinix.JTL
{
  public class JtlShop
  {
    public int KShop { get; set; }
    public string CName { get; set; }
  }
}
