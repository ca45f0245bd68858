/*
 * SQLite-mapped usage row holding three nullable machine identifiers, a count and a date. SQLite
 * assigns its id on insert.
 */
using SQLite;
using System;

namespace SellerTools.Model.Administration;

public class Usage
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public string? machineGuid { get; set; }
    public string? macAddress { get; set; }
    public string? hardwareId { get; set; }
    public int count { get; set; }
    public DateTime date { get; set; }
}
