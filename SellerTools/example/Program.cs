// A short walk through the SellerTools library, the way a caller uses it.
using System.Text.Json;
using SellerTools.Model.Cyvinix;
using SQLite;

static string Show(IDictionary<string, object> o) => "{ " + string.Join(", ", o.Select(kv => $"{kv.Key} = \"{kv.Value}\"")) + " }";

// 1. A new project starts with its collections and settings objects; take a template's labels.
var project = new CyvinixProject { Name = "Demo", ProjectColumnNames = ProjectTemplates.GetAdTemplate2() };
project.ProjectColumnImported.Column1 = true;
project.ProjectColumnImported.Column2 = true;
Console.WriteLine($"Project '{project.Name}': {project.ProjectDatas.Count} rows, model {project.ProjectSettings.OpenAiModel}");
Console.WriteLine("Template columns: " + string.Join(", ", ((IDictionary<string, object>)project.ProjectColumnNames.CreateExpandoObjectFromColumnaNames()).Keys));

// 2. Add rows and turn one into an object keyed by the labels.
project.ProjectDatas.Add(new ProjectData { Column1 = "A-100", Column2 = "Kaffeebecher", Column3 = "Becher, 300 ml", Column4 = "Steingut, spülmaschinenfest" });
project.ProjectDatas.Add(new ProjectData { Column1 = "A-101", Column2 = "Teekanne" });
var row = project.ProjectDatas[0];
Console.WriteLine("Row, all columns:     " + Show(row.CreateExpandoObjectFromProjectData(project.ProjectColumnNames, project.ProjectColumnImported, false)));
Console.WriteLine("Row, only imported:   " + Show(row.CreateExpandoObjectFromProjectData(project.ProjectColumnNames, project.ProjectColumnImported, true)));

// 3. Find the property behind a label and set the row's cell through it.
var property = project.ProjectColumnNames.GetPropertyNameWithMatchingValue("Kurzbeschreibung");
row.SetPropertyValue(property, "Becher aus Steingut");
Console.WriteLine($"Label 'Kurzbeschreibung' is {property}; row.Column3 is now \"{row.Column3}\"");

// 4. DynamicObject: add, set, read and call members by name.
var dyn = new DynamicObject();
dyn.AddProperty("Sku", "A-100");
dyn.SetProperty("Sku", "A-200");
dyn.AddMethod(() => Console.WriteLine("DynamicObject method 'Hello' was called"), "Hello");
Console.WriteLine($"DynamicObject Sku = {dyn.GetProperty("Sku")}, Missing = {dyn.GetProperty("Missing") ?? "null"}");
dyn.Instance.Hello();

// 5. Store settings and rows in an SQLite file and read them back.
var dbPath = Path.Combine(Path.GetTempPath(), "sellertools-example.db");
File.Delete(dbPath);
using (var db = new SQLiteConnection(dbPath))
{
    db.CreateTable<Settings>();
    db.CreateTable<ProjectColumnNames>();
    db.CreateTable<ProjectColumnImported>();
    db.CreateTable<ProjectData>();
    db.Insert(new Settings { Theme = "Win11Dark" });
    db.Insert(project.ProjectColumnNames);
    db.Insert(project.ProjectColumnImported);
    db.InsertAll(project.ProjectDatas);

    var settings = db.Table<Settings>().First();
    Console.WriteLine($"SQLite {dbPath}: settings #{settings.Id} language {settings.Language}, theme {settings.Theme}, model {settings.OpenAiModel}");
    var names = db.Get<ProjectColumnNames>(project.ProjectColumnNames.Id);
    var imported = db.Get<ProjectColumnImported>(project.ProjectColumnImported.Id);
    foreach (var stored in db.Table<ProjectData>())
        Console.WriteLine($"  row #{stored.Id}: " + Show(stored.CreateExpandoObjectFromProjectData(names, imported, true)));
}
File.Delete(dbPath);

// 6. A LogEntry as JSON with its lowercase keys, and back.
var json = JsonSerializer.Serialize(new LogEntry { TimeStamp = new DateTime(2024, 5, 1, 12, 0, 0), Level = 2, Source = "Example", Comment1 = "saved" });
var back = JsonSerializer.Deserialize<LogEntry>(json);
Console.WriteLine("LogEntry JSON: " + json);
Console.WriteLine($"LogEntry read back: level {back.Level}, source {back.Source}, time {back.TimeStamp:yyyy-MM-dd HH:mm}");
