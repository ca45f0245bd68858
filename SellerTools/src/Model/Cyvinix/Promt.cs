/*
 * Stores one prompt as an SQLite row: its text, its role type, a global flag and sampling values
 * such as token limit, penalties and temperature.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix
{
  public class Promt
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Name { get; set; }
    public PromtType PromtType { get; set; }

    public bool GlobalePromt { get; set; }
    public string? PromtText { get; set; }
    public int MaxTokens { get; set; }

    public double PresencePenalty { get; set; }
    public double FrequencyPenalty { get; set; }
    public double Temperature { get; set; }

    public bool UseGlobalProjectSettings { get; set; }
  }

  public enum PromtType
  {
    /// <summary>
    /// Explicit numbers keep each member's value stable even if members are reordered.
    /// </summary>
    FromSystem = 0,
    FromUser = 1,
    FromAssistant = 2,
    FromFunction = 3,
  }
}
