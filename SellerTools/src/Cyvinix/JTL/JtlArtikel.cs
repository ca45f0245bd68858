/*
 * Plain data holder for one JTL article: its kArtikel key and its cArtNr string.
 */
namespace SellerTools.Cyvinix.JTL
{
    public class JtlArtikel
    {
        public int kArtikel { get; set; }
        public string cArtNr { get; set; }
     }

}
