/*
 * Aggregate for one project. It holds a name and file path, lists of ProjectData and JtlImportData
 * rows, and the settings, column-name, imported-column and PromtSetColumn objects that go with
 * them.
 */
using SellerTools.Cyvinix.JTL;
using System.Collections.Generic;
using System.Text.Json;

namespace SellerTools.Model.Cyvinix;

public class CyvinixProject
{
    public string? Name { get; set; }
    public string? FilePath { get; set; }
    public IList<ProjectData> ProjectDatas { get; set; }
    public IList<JtlImportData> JtlImportDatas { get; set; }
    public ProjectSettings ProjectSettings { get; set; }
    public ProjectColumnNames ProjectColumnNames { get; set; }
    public ProjectColumnImported ProjectColumnImported { get; set; }
    public PromtSetColumn PromtSetColumn { get; set; }

    /// <summary>
    /// Both lists start empty and each sub-object is a fresh instance, so callers can add items or
    /// read settings without null checks until they replace a member.
    /// </summary>
    public CyvinixProject()
    {
        this.ProjectColumnNames = new ProjectColumnNames();
        this.ProjectSettings = new ProjectSettings();
        ProjectDatas = new List<ProjectData>();
        JtlImportDatas = new List<JtlImportData>();
        this.ProjectColumnImported = new ProjectColumnImported();
        this.PromtSetColumn = new PromtSetColumn();
    }

}
