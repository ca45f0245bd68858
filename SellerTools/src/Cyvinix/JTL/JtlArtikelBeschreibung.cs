/*
 * Plain data holder for the text fields stored under one kArtikel and kSprache pair, from cName to
 * cMetaKeywords. It has only auto-properties and no logic.
 */
namespace SellerTools.Cyvinix.JTL
{
    public class JtlArtikelBeschreibung
    {
        public int kArtikel { get; set; }
        public int kSprache { get; set; }
        public string cName { get; set; }
        public string cBeschreibung { get; set; }
        public string cKurzBeschreibung { get; set; }
        public string cMetaDescription { get; set; }
        public string cTitleTag { get; set; }
        public string cMetaKeywords { get; set; }
     }
}
