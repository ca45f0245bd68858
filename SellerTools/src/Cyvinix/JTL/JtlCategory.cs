/*
 * Plain category node whose nullable ParentID lets a category have no parent.
 */
namespace SellerTools.Cyvinix.JTL
{
    public class JtlCategory
    {
        public int ID { get; set; }
        public int? ParentID { get; set; }
        public string Name { get; set; }
    }

}
