/*
 * Unit tests for the SellerTools model. They cover project defaults, template labels and turning a
 * ProjectData row into an ExpandoObject keyed by column labels. They also cover label-to-property
 * lookup, DynamicObject members, Settings defaults, SQLite round trips and LogEntry JSON keys.
 * Each test builds its own objects; only the SQLite test touches the disk, and it deletes its file
 * in finally.
 */
using System.Text.Json;
using SellerTools.Model.Cyvinix;
using SQLite;

namespace SellerTools.Tests;

public class SellerToolsTests
{
    /// <summary>
    /// The tests compare Keys and Values as sequences, so they check the order of the members as
    /// well as their content.
    /// </summary>
    static IDictionary<string, object> Dict(object expando) => (IDictionary<string, object>)expando;

    /// <summary>
    /// Column5 has no label in the templates used here, which lets the tests see unlabelled cells
    /// drop out.
    /// </summary>
    static ProjectData Row() => new() { Column1 = "A-1", Column2 = "Becher", Column3 = "kurz", Column4 = "lang", Column5 = "unlabelled" };

    [Fact]
    public void NewProjectHasEmptyCollectionsAndSettings()
    {
        var project = new CyvinixProject();

        Assert.Empty(project.ProjectDatas);
        Assert.Empty(project.JtlImportDatas);
        Assert.NotNull(project.ProjectColumnNames);
        Assert.NotNull(project.ProjectColumnImported);
        Assert.NotNull(project.PromtSetColumn);
        Assert.Equal("gpt-4o", project.ProjectSettings.OpenAiModel);
    }

    [Fact]
    public void TemplateGivesItsLabelsInColumnOrder()
    {
        var members = Dict(ProjectTemplates.GetAdTemplate3().CreateExpandoObjectFromColumnaNames());

        Assert.Equal(new[] { "Artikelnummer", "Artikelname", "Kurzbeschreibung", "Beschreibung", "Title", "MetaDescription" }, members.Keys);
        // Every label is expected to map to an empty string.
        Assert.All(members.Values, v => Assert.Equal("", v));
    }

    [Fact]
    public void RowBecomesObjectKeyedByLabels()
    {
        var imported = new ProjectColumnImported { Column1 = true, Column2 = true };
        var names = ProjectTemplates.GetAdTemplate2();

        var all = Dict(Row().CreateExpandoObjectFromProjectData(names, imported, false));
        var onlyImported = Dict(Row().CreateExpandoObjectFromProjectData(names, imported, true));

        // Column 5 has no label, so it is left out of both.
        Assert.Equal(new object[] { "A-1", "Becher", "kurz", "lang" }, all.Values);
        // Column3 and Column4 are not flagged as imported. They keep their keys but get "" as
        // their value.
        Assert.Equal(new object[] { "A-1", "Becher", "", "" }, onlyImported.Values);
        Assert.Equal(all.Keys, onlyImported.Keys);
    }

    [Fact]
    public void NullArgumentsGiveEmptyObject()
    {
        // A null set of names must give an empty object rather than throw.
        Assert.Empty(Dict(Row().CreateExpandoObjectFromProjectData(null, new ProjectColumnImported(), false)));
    }

    [Fact]
    public void LabelFindsPropertyThatSetsTheCell()
    {
        var row = Row();
        var property = ProjectTemplates.GetAdTemplate2().GetPropertyNameWithMatchingValue("Beschreibung");

        row.SetPropertyValue(property, "neu");

        // The label is resolved to the property on ProjectColumnNames, and SetPropertyValue on
        // ProjectData maps Column4Name to Column4. A label that no column has gives null.
        Assert.Equal("Column4Name", property);
        Assert.Equal("neu", row.Column4);
        Assert.Null(ProjectTemplates.GetAdTemplate2().GetPropertyNameWithMatchingValue("Preis"));
    }

    [Fact]
    public void UnknownPropertyNameLeavesRowUnchanged()
    {
        var row = Row();

        // No column matches this name. The call must not throw, and Equivalent compares every
        // public member against a fresh Row().
        row.SetPropertyValue("Column99Name", "x");

        Assert.Equivalent(Row(), row);
    }

    [Fact]
    public void DuplicateLabelThrowsForRowsAndOverwritesForLabels()
    {
        var names = new ProjectColumnNames { Column1Name = "Name", Column2Name = "Name" };

        // The same label on two columns makes the row conversion throw, while the label object
        // keeps a single "Name" key.
        Assert.Throws<ArgumentException>(() => Row().CreateExpandoObjectFromProjectData(names, new ProjectColumnImported(), false));
        Assert.Equal(new[] { "Name" }, Dict(names.CreateExpandoObjectFromColumnaNames()).Keys);
    }

    [Fact]
    public void DynamicObjectAddsGetsSetsAndCallsMembers()
    {
        var dyn = new DynamicObject();
        var called = false;

        dyn.AddProperty("Sku", "A-1");
        dyn.SetProperty("Sku", "A-2");
        dyn.AddMethod(() => called = true, "Run");
        dyn.Instance.Run();

        Assert.Equal("A-2", dyn.GetProperty("Sku"));
        Assert.Null(dyn.GetProperty("Missing"));
        Assert.True(called);
        // Unlike SetProperty, adding a name that already exists throws.
        Assert.Throws<ArgumentException>(() => dyn.AddProperty("Sku", "A-3"));
    }

    [Fact]
    public void SettingsStartWithTheirDefaults()
    {
        var settings = new Settings();

        Assert.Equal(("de-DE", true, "Win11Light"), (settings.Language, settings.ExcelExportNoBlankLine, settings.Theme));
        // OpenAiModelDefault is read from the type, while the other defaults are read from the
        // instance.
        Assert.Equal(Settings.OpenAiModelDefault, settings.OpenAiModel);
        Assert.Equal(settings.OpenAiPresencePenaltyDefault, settings.OpenAiPresencePenalty);
        Assert.Equal(settings.OpenAiFrequencyPenaltyDefault, settings.OpenAiFrequencyPenalty);
        Assert.Equal(settings.OpenAiTemperatureDefault, settings.OpenAiTemperature);
        Assert.Equal(settings.OpenAiMaxTokensDefault, settings.OpenAiMaxTokens);
    }

    [Fact]
    public void StoredRowsReadBackWithTheirKeys()
    {
        // A new Guid in the file name keeps separate runs from sharing a database file.
        var path = Path.Combine(Path.GetTempPath(), $"sellertools-{Guid.NewGuid():N}.db");
        try
        {
            // The connection is disposed when the try block ends, so it is closed before finally
            // deletes the file.
            using var db = new SQLiteConnection(path);
            db.CreateTable<ProjectData>();
            db.CreateTable<ProjectColumnImported>();
            db.CreateTable<Settings>();
            var row = Row();
            var imported = new ProjectColumnImported { Column20 = true };
            var settings = new Settings { Theme = "Dark" };

            db.Insert(row);
            db.Insert(imported);
            db.Insert(settings);

            // Insert fills the AutoIncrement key on the object itself, so Get can find the row by
            // it.
            Assert.True(row.Id > 0);
            Assert.Equivalent(row, db.Get<ProjectData>(row.Id));
            Assert.Equivalent(imported, db.Get<ProjectColumnImported>(imported.Id));
            Assert.Equivalent(settings, db.Get<Settings>(settings.Id));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void LogEntryUsesLowercaseJsonKeys()
    {
        var json = JsonSerializer.Serialize(new LogEntry { ID = 3, Level = 2, Source = "Test" });
        // The JSON has no timestamp key, so the nullable TimeStamp must stay null. The expected
        // "machinename" key shows that the keys are all lowercase.
        var back = JsonSerializer.Deserialize<LogEntry>("{\"id\":3,\"source\":\"Test\",\"machinename\":\"pc\"}");

        Assert.Contains("\"id\":3", json);
        Assert.Contains("\"level\":2", json);
        Assert.Contains("\"source\":\"Test\"", json);
        Assert.Equal((3, "Test", "pc"), (back.ID, back.Source, back.MachineName));
        Assert.Null(back.TimeStamp);
    }
}
