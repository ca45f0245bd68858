/*
 * Supplies preset heading layouts as ProjectColumnNames objects. Each method fills the first slots
 * in order and leaves the others null, so only the named slots appear in the dynamic objects built
 * from them.
 */
namespace SellerTools.Model.Cyvinix
{
    public class ProjectTemplates
    {
        public ProjectTemplates()
        {
        }

        /// <summary>
        /// Each call returns a new instance, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public static ProjectColumnNames GetAdTemplate()
        {
            ProjectColumnNames projectColumnNames = new ProjectColumnNames
            {
                Column1Name = "Artikelnummer",
                Column2Name = "Artikelname",
                Column3Name = "Beschreibung"
            };
            return projectColumnNames;
        }

        /// <summary>
        /// Inserting Kurzbeschreibung at slot 3 moves Beschreibung to slot 4, so
        /// ProjectData.Column3 holds a different field than under GetAdTemplate.
        /// </summary>
        public static ProjectColumnNames GetAdTemplate2()
        {
            ProjectColumnNames projectColumnNames = new ProjectColumnNames
            {
                Column1Name = "Artikelnummer",
                Column2Name = "Artikelname",
                Column3Name = "Kurzbeschreibung",
                Column4Name = "Beschreibung"
            };
            return projectColumnNames;
        }

        public static ProjectColumnNames GetAdTemplate3()
        {
            ProjectColumnNames projectColumnNames = new ProjectColumnNames
            {
                Column1Name = "Artikelnummer",
                Column2Name = "Artikelname",
                Column3Name = "Kurzbeschreibung",
                Column4Name = "Beschreibung",
                Column5Name = "Title",
                Column6Name = "MetaDescription"
            };
            return projectColumnNames;
        }

    }
}
