/*
 * Stores up to twenty user-chosen column headings as one SQLite row, where slot N names the data
 * held in ProjectData.ColumnN. CreateExpandoObjectFromColumnaNames turns the non-empty headings
 * into a dynamic object with empty values. GetPropertyNameWithMatchingValue maps a heading back to
 * its slot name, such as "Column2Name", which ProjectData.SetPropertyValue strips to "Column2" to
 * write the matching data cell.
 */
using SQLite;
using System.Dynamic;
using System.Reflection;

namespace SellerTools.Model.Cyvinix;


public class ProjectColumnNames
{
    /// <summary>
    /// sqlite-net marks Id as the table key and lets the database assign it on insert, so a new
    /// object holds 0 until it is inserted.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    /// <summary>
    /// A null or empty heading means the slot is unused; both builders of dynamic objects, here and
    /// in ProjectData, skip such slots.
    /// </summary>
    public string? Column1Name { get; set; }
    public string? Column2Name { get; set; }
    public string? Column3Name { get; set; }
    public string? Column4Name { get; set; }
    public string? Column5Name { get; set; }
    public string? Column6Name { get; set; }
    public string? Column7Name { get; set; }
    public string? Column8Name { get; set; }
    public string? Column9Name { get; set; }
    public string? Column10Name { get; set; }
    public string? Column11Name { get; set; }
    public string? Column12Name { get; set; }
    public string? Column13Name { get; set; }
    public string? Column14Name { get; set; }
    public string? Column15Name { get; set; }
    public string? Column16Name { get; set; }
    public string? Column17Name { get; set; }
    public string? Column18Name { get; set; }
    public string? Column19Name { get; set; }
    public string? Column20Name { get; set; }

    /// <summary>
    /// Fills all twenty slots in order; pass an empty string for an unused slot.
    /// </summary>
    public ProjectColumnNames(string column1Name, string column2Name, string column3Name, string column4Name, string column5Name, string column6Name, string column7Name, string column8Name, string column9Name, string column10Name, string column11Name, string column12Name, string column13Name, string column14Name, string column15Name, string column16Name, string column17Name, string column18Name, string column19Name, string column20Name)
    {
        this.Column1Name = column1Name;
        this.Column2Name = column2Name;
        this.Column3Name = column3Name;
        this.Column4Name = column4Name;
        this.Column5Name = column5Name;
        this.Column6Name = column6Name;
        this.Column7Name = column7Name;
        this.Column8Name = column8Name;
        this.Column9Name = column9Name;
        this.Column10Name = column10Name;
        this.Column11Name = column11Name;
        this.Column12Name = column12Name;
        this.Column13Name = column13Name;
        this.Column14Name = column14Name;
        this.Column15Name = column15Name;
        this.Column16Name = column16Name;
        this.Column17Name = column17Name;
        this.Column18Name = column18Name;
        this.Column19Name = column19Name;
        this.Column20Name = column20Name;
    }

    /// <summary>
    /// Leaves every heading null; object initializers such as those in ProjectTemplates rely on it,
    /// and sqlite-net needs a parameterless constructor to build the rows it reads.
    /// </summary>
    public ProjectColumnNames()
    {
    }

    /// <summary>
    /// Each non-empty heading becomes a key with an empty-string value, and unused slots are
    /// skipped. The dictionary indexer is used, so if two slots share a heading the later one
    /// overwrites the key and the result has one key fewer instead of throwing. Example: headings
    /// "Artikelnummer" and "Artikelname" with all other slots empty yield an object with exactly
    /// these two keys, both set to "".
    /// </summary>
    public ExpandoObject CreateExpandoObjectFromColumnaNames()
    {

        // Erstelle ein neues ExpandoObject
        dynamic expando = new ExpandoObject();
        // Fügen Sie dynamisch Schlüssel-Wert-Paare hinzu
        if (!string.IsNullOrEmpty(this.Column1Name))
        {
            ((IDictionary<string, object>)expando)[this.Column1Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column2Name))
        {
            ((IDictionary<string, object>)expando)[this.Column2Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column3Name))
        {
            ((IDictionary<string, object>)expando)[this.Column3Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column4Name))
        {
            ((IDictionary<string, object>)expando)[this.Column4Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column5Name))
        {
            ((IDictionary<string, object>)expando)[this.Column5Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column6Name))
        {
            ((IDictionary<string, object>)expando)[this.Column6Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column7Name))
        {
            ((IDictionary<string, object>)expando)[this.Column7Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column8Name))
        {
            ((IDictionary<string, object>)expando)[this.Column8Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column9Name))
        {
            ((IDictionary<string, object>)expando)[this.Column9Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column10Name))
        {
            ((IDictionary<string, object>)expando)[this.Column10Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column11Name))
        {
            ((IDictionary<string, object>)expando)[this.Column11Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column12Name))
        {
            ((IDictionary<string, object>)expando)[this.Column12Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column13Name))
        {
            ((IDictionary<string, object>)expando)[this.Column13Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column14Name))
        {
            ((IDictionary<string, object>)expando)[this.Column14Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column15Name))
        {
            ((IDictionary<string, object>)expando)[this.Column15Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column16Name))
        {
            ((IDictionary<string, object>)expando)[this.Column16Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column17Name))
        {
            ((IDictionary<string, object>)expando)[this.Column17Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column18Name))
        {
            ((IDictionary<string, object>)expando)[this.Column18Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column19Name))
        {
            ((IDictionary<string, object>)expando)[this.Column19Name] = "";
        }
        if (!string.IsNullOrEmpty(this.Column20Name))
        {
            ((IDictionary<string, object>)expando)[this.Column20Name] = "";
        }

        return expando;
    }

    /// <summary>
    /// Scans the public string properties by reflection (Id is an int and is not included) and
    /// returns the name of a property whose value equals valueToMatch by ordinal, case-sensitive
    /// comparison, or null when none does. Example: with Column2Name = "Artikelname", passing
    /// "Artikelname" returns "Column2Name". Passing null matches an unset slot. If several slots
    /// hold the same text, which one is returned depends on the order in which reflection lists the
    /// properties.
    /// </summary>
    public string? GetPropertyNameWithMatchingValue(string valueToMatch)
    {
        foreach (var prop in typeof(ProjectColumnNames).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                 .Where(p => p.PropertyType == typeof(string)))
        {
            if ((prop.GetValue(this) as string) == valueToMatch)
            {
                return prop.Name;
            }
        }
        return null;
    }

}
