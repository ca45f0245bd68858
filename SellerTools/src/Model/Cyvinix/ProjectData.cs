/*
 * Holds one imported record as twenty text cells in a SQLite row, positioned to match the headings
 * in ProjectColumnNames. CreateExpandoObjectFromProjectData pairs each cell with its heading and
 * import flag to build a dynamic object keyed by heading. SetPropertyValue writes a cell addressed
 * by a heading-slot name such as "Column4Name".
 */
using SQLite;
using System.Dynamic;
using System.Reflection;

namespace SellerTools.Model.Cyvinix
{
    public class ProjectData
    {
        /// <summary>
        /// Database-assigned key, as in ProjectColumnNames.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string? Column1 { get; set; }
        public string? Column2 { get; set; }
        public string? Column3 { get; set; }
        public string? Column4 { get; set; }
        public string? Column5 { get; set; }
        public string? Column6 { get; set; }
        public string? Column7 { get; set; }
        public string? Column8 { get; set; }
        public string? Column9 { get; set; }
        public string? Column10 { get; set; }
        public string? Column11 { get; set; }
        public string? Column12 { get; set; }
        public string? Column13 { get; set; }
        public string? Column14 { get; set; }
        public string? Column15 { get; set; }
        public string? Column16 { get; set; }
        public string? Column17 { get; set; }
        public string? Column18 { get; set; }
        public string? Column19 { get; set; }
        public string? Column20 { get; set; }

        /// <summary>
        /// Fills Column1 to Column20 in order; the position, not a name, links each value to a
        /// heading.
        /// </summary>
        public ProjectData(string column1, string column2, string column3, string column4, string column5, string column6, string column7, string column8, string column9, string column10, string column11, string column12, string column13, string column14, string column15, string column16, string column17, string column18, string column19, string column20)
        {
            this.Column1 = column1;
            this.Column2 = column2;
            this.Column3 = column3;
            this.Column4 = column4;
            this.Column5 = column5;
            this.Column6 = column6;
            this.Column7 = column7;
            this.Column8 = column8;
            this.Column9 = column9;
            this.Column10 = column10;
            this.Column11 = column11;
            this.Column12 = column12;
            this.Column13 = column13;
            this.Column14 = column14;
            this.Column15 = column15;
            this.Column16 = column16;
            this.Column17 = column17;
            this.Column18 = column18;
            this.Column19 = column19;
            this.Column20 = column20;
        }

        public ProjectData()
        {
        }

        /// <summary>
        /// Walks slots 1 to 20 and adds one key, named by the heading, for each slot with a
        /// non-empty heading; slots without a heading are left out. Returns an empty object when
        /// either argument is null.
        /// </summary>
        public ExpandoObject CreateExpandoObjectFromProjectData(ProjectColumnNames projectColumnNames, ProjectColumnImported projectColumnImported, bool onlyImported)
        {
            // Erstelle ein neues ExpandoObject
            dynamic expando = new ExpandoObject();

            var expandoDictionary = (IDictionary<string, object>)expando;

            if (projectColumnNames == null || projectColumnImported == null)
            {
                return expando;
            }

            // Iteriere über die Spalten 1 bis 20 und prüfe, ob der Import aktiv ist
            for (int i = 1; i <= 20; i++)
            {
                // Properties are looked up by the patterns ColumnNName and ColumnN, so renaming
                // any of them makes the lookup return null and that slot is skipped without
                // notice.
                var columnNamePropertyInfo = typeof(ProjectColumnNames).GetProperty($"Column{i}Name");
                var columnImportedPropertyInfo = typeof(ProjectColumnImported).GetProperty($"Column{i}");
                var columnDataPropertyInfo = typeof(ProjectData).GetProperty($"Column{i}");

                if (columnNamePropertyInfo != null && columnImportedPropertyInfo != null && columnDataPropertyInfo != null)
                {
                    var columnName = (string)columnNamePropertyInfo.GetValue(projectColumnNames);
                    // The cast requires ColumnN on ProjectColumnImported to be a bool; a null cell
                    // value is passed on as a null value.
                    var isImported = (bool)columnImportedPropertyInfo.GetValue(projectColumnImported);
                    var columnValue = (string)columnDataPropertyInfo.GetValue(this);

                    if (!string.IsNullOrEmpty(columnName))
                    {
                        // Wenn nicht nur importierte Spalten angezeigt werden, wird die Spalte immer dem Objekt hinzugefügt
                        if (isImported || (!isImported && !onlyImported))
                        {
                            // Add throws if two slots share a heading, so headings must be
                            // distinct here.
                            expandoDictionary.Add(columnName, columnValue);
                        }
                        else
                        {
                            // setze leereWert, damit das Property im Objekt auch mit Value vorhanden ist bzw. nicht -1 was einer NotSupportedException entspricht! bei DataGridView.DataSource = dynamicObj
                            expandoDictionary.Add(columnName, "");
                        }

                    }

                }
            }


            return expando;

        }

        /// <summary>
        /// Replace removes every occurrence of "Name", not only a trailing one, so "Column7Name"
        /// becomes "Column7", and a name already without it is used unchanged. An unknown or
        /// non-string property leaves the object unchanged and only writes a console message.
        /// </summary>
        public void SetPropertyValue(string columnNameWithSuffix, string newValue)
        {
            // Entferne "Name" Suffix
            var propertyName = columnNameWithSuffix.Replace("Name", "");

            // Versuche, die Property mit dem bereinigten Namen zu finden
            var propertyInfo = typeof(ProjectData).GetProperty(propertyName);
            if (propertyInfo != null && propertyInfo.PropertyType == typeof(string))
            {
                // Setze den neuen Wert für die gefundene Property
                propertyInfo.SetValue(this, newValue);
            }
            else
            {
                // Debug ausgabe
                System.Console.WriteLine("Property '" + propertyName + "' not found in ProjectData.");
            }
        }


    }
}
