/*
 * Log row shaped both for SQLite and for System.Text.Json, with each property bound to a lowercase
 * JSON key such as exceptiontyp. ID, TimeStamp and Level are nullable, so JSON that lacks those
 * keys deserializes with them left null.
 */
using System;
using SQLite;
using System.Text.Json.Serialization;

namespace SellerTools.Model.Cyvinix;

public class LogEntry
{
    /// <summary>
    /// System.Text.Json matches these names case-sensitively by default, so a payload key spelled
    /// "ID" would not bind here unless the serializer options relax that.
    /// </summary>
    [JsonPropertyName("id")]
    [AutoIncrement, PrimaryKey]
    public int? ID { get; set; }
    [JsonPropertyName("timestamp")]
    public DateTime? TimeStamp { get; set; }
    [JsonPropertyName("level")]
    public int? Level { get; set; }
    /// <summary>
    /// The string members have no default value, so each stays null when its JSON key is absent.
    /// </summary>
    [JsonPropertyName("exceptiontyp")]
    public string ExceptionTyp { get; set; }
    [JsonPropertyName("exceptiontext")]
    public string ExceptionText { get; set; }
    [JsonPropertyName("exception2typ")]
    public string Exception2Typ { get; set; }
    [JsonPropertyName("exception2text")]
    public string Exception2Text { get; set; }
    [JsonPropertyName("stacktrace")]
    public string StackTrace { get; set; }
    [JsonPropertyName("source")]
    public string Source { get; set; }
    [JsonPropertyName("project")]
    public string Project { get; set; }
    [JsonPropertyName("comment1")]
    public string Comment1 { get; set; }
    [JsonPropertyName("comment2")]
    public string Comment2 { get; set; }
    [JsonPropertyName("comment3")]
    public string Comment3 { get; set; }
    [JsonPropertyName("machinename")]
    public string MachineName { get; set; }
    [JsonPropertyName("user")]
    public string User { get; set; }
    [JsonPropertyName("appversion")]
    public string AppVersion { get; set; }
}
