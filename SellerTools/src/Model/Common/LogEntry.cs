/*
 * SQLite-mapped log row recording a level, up to two exception type and text pairs, a stack trace,
 * source, project and three free comments. It also stores machine, user and app version context.
 */
using System;
using SQLite;

namespace SellerTools.Model.Common;

public class LogEntry
{
    /// <summary>
    /// On insert, sqlite-net generates this key itself and writes it back to the object, so a value
    /// set beforehand is not kept.
    /// </summary>
    [AutoIncrement, PrimaryKey]
    public int ID { get; set; }
    public DateTime TimeStamp { get; set; }
    public int Level { get; set; }
    public string ExceptionTyp { get; set; }
    public string ExceptionText { get; set; }
    public string Exception2Typ { get; set; }
    public string Exception2Text { get; set; }
    public string StackTrace { get; set; }
    public string Source { get; set; }
    public string Project { get; set; }
    public string Comment1 { get; set; }
    public string Comment2 { get; set; }
    public string Comment3 { get; set; }
    public string MachineName { get; set; }
    public string User { get; set; }
    public string AppVersion { get; set; }
}
