/*
 * SQLite-mapped release record whose releaseNumber is a free-form nullable string, plus an
 * upgradeNecessary flag.
 */
using SQLite;
using System;

namespace SellerTools.Model.Administration;

public class Release
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public DateTime date { get; set; }
    public string? releaseNumber { get; set; }
    public bool upgradeNecessary { get; set; }
}
