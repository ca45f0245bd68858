/*
 * SQLite-mapped record of one action, with a timestamp and optional action, project and comment
 * strings.
 */
using System;
using SQLite;

namespace SellerTools.Model.Cyvinix;

public class ActionLogEntry
{
    [AutoIncrement, PrimaryKey]
    public int ID { get; set; }
    public DateTime TimeStamp { get; set; }
    public string? Action { get; set; }
    public string? Project { get; set; }
    public string? Comment { get; set; }
}
