namespace SellerTools.Cyvinix.JTL
{
    /// <summary>
    /// One imported JTL record held by CyvinixProject.JtlImportDatas. No member of it is read yet.
    /// </summary>
    public class JtlImportData
    {
    }
}
