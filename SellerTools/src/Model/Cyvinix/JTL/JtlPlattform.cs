/*
 * Plain data holder pairing a platform number with its name.
 */
namespace SellerTools.Model.Cyvinix.JTL
{
  public class JtlPlattform
  {
    public int nPlattform { get; set; }
    public string CName { get; set; }
  }
}
