/*
 * Plain supplier holder with a KLieferant key and the CLiefNr and CFirma strings.
 */
namespace SellerTools.Cyvinix.JTL
{
    public class JtlSupplier
    {
        public int KLieferant { get; set; }
        public string CLiefNr { get; set; }
        public string CFirma { get; set; }
     }

}
