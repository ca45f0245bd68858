/*
 * SQLite-mapped change note that carries a releaseId integer. Its fix, newFeature and change flags
 * are separate booleans, so nothing stops several being true together.
 */
using SQLite;
using System;

namespace SellerTools.Model.Administration;

public class Change
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }
    public int releaseId { get; set; }
    public string? text { get; set; }
    public string? title { get; set; }
    public bool fix { get; set; }
    public bool newFeature { get; set; }
    public bool change { get; set; }
    public DateTime date { get; set; }
}
