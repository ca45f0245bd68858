/*
 * Holds application settings as one SQLite row, whose constructor seeds defaults for language,
 * blank-line export, theme and model parameters that the Default properties repeat.
 */
using SQLite;


namespace SellerTools.Model.Cyvinix
{
  public class Settings
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string Language { get; set; }

    public bool ExcelExportNoBlankLine { get; set; }
    public string StripeMail { get; set; }
    public string StripeKey { get; set; }
    public string Theme { get; set; }

    public string OpenAiModel { get; set; }
    public double OpenAiPresencePenalty { get; set; }
    public double OpenAiFrequencyPenalty { get; set; }
    public double OpenAiTemperature { get; set; }
    public int OpenAiMaxTokens { get; set; }

    /// <summary>
    /// Defaults apply only to new instances, and the Stripe fields are left null.
    /// </summary>
    public Settings()
    {
      Language = "de-DE";
      ExcelExportNoBlankLine = true;
      Theme = "Win11Light";

      OpenAiModel = "gpt-4o";
      OpenAiPresencePenalty = 0;
      OpenAiFrequencyPenalty = 0;
      OpenAiMaxTokens = 1000;
      OpenAiTemperature = 1;
    }

    /// <summary>
    /// Only the model default is static, so the other defaults need an instance.
    /// </summary>
    public static string OpenAiModelDefault { get { return "gpt-4o"; } }
    /// <summary>
    /// These return the same values as the constructor, so changing a default means changing both
    /// places.
    /// </summary>
    public double OpenAiPresencePenaltyDefault { get { return 0; } }
    public double OpenAiFrequencyPenaltyDefault { get { return 0; } }
    public double OpenAiTemperatureDefault { get { return 1; } }
    public int OpenAiMaxTokensDefault { get { return 1000; } }
  }
}
