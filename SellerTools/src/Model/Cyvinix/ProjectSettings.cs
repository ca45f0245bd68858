/*
 * Holds one SQLite row of project settings: OpenAI request options, JTL connection values,
 * creation time and saved column widths as text.
 */
using SQLite;

namespace SellerTools.Model.Cyvinix;

public class ProjectSettings
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string? OpenAiKey { get; set; }
    public string? OpenAiModel { get; set; }
    public double OpenAiPresencePenalty { get; set; }
    public double OpenAiFrequencyPenalty { get; set; }
    public int OpenAiMaxTokens { get; set; }
    public double OpenAiTemperature { get; set; }

    public string? JtlUrl { get; set; }
    public string? JtlApiKey { get; set; }

    public DateTime Created { get; set; }
    public string? ProjectColumnWidths { get; set; }

    /// <summary>
    /// Sets defaults at construction: empty key, model gpt-4o, no penalties, 1000 tokens and
    /// temperature 1.0; JtlUrl, JtlApiKey and ProjectColumnWidths stay null.
    /// </summary>
    public ProjectSettings()
    {
        this.Created = DateTime.Now;
        OpenAiKey = "";
        OpenAiModel = "gpt-4o";
        OpenAiPresencePenalty = 0.0;
        OpenAiFrequencyPenalty = 0.0;
        OpenAiMaxTokens = 1000;
        OpenAiTemperature = 1.0;
    }
}
