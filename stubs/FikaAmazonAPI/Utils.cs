// Stand-in for the FikaAmazonAPI client library and its Selling Partner API server (replaced by a folder).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Exceptions;

namespace FikaAmazonAPI.Utils
{
    public class MarketPlace
    {
        private MarketPlace(string id) => ID = id;
        public string ID { get; }
        /// <summary>
        /// Only the US marketplace is defined in this stub, whereas the library's MarketPlace class
        /// has a static property for each Selling Partner marketplace.
        /// </summary>
        public static MarketPlace US { get; } = new("ATVPDKIKX0DER");
        public static MarketPlace GetMarketPlaceByID(string id) => new(id);
    }

    public static class Constants
    {
        public enum Environments { Sandbox, Production }
        /// <summary>
        /// Only three feed types are listed here, whereas the library's FeedType enum has many
        /// more.
        /// </summary>
        public enum FeedType { POST_FLAT_FILE_FULFILLMENT_DATA, POST_FLAT_FILE_LISTINGS_DATA, FEED_TYPE_SHIP_CONF }
        public const string TestCase200 = "TEST_CASE_200";
    }

    // The "server": the folder named by AMAZON_SPAPI_FOLDER, read at every call.
    internal static class SpFolder
    {
        private const string Variable = "AMAZON_SPAPI_FOLDER";

        private static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter(), new LenientString() },
        };

        public static string ToJson(object value) => JsonSerializer.Serialize(value, value.GetType(), Json);

        public static string Find(out string problem)
        {
            var folder = Environment.GetEnvironmentVariable(Variable);
            problem = string.IsNullOrWhiteSpace(folder) ? $"Environment variable {Variable} (the folder standing in for the Selling Partner API) is not set."
                : !Directory.Exists(folder) ? $"Folder '{folder}' named by {Variable} does not exist." : null;
            return problem == null ? folder : null;
        }

        public static AmazonException Error(string content, Exception inner = null) => new(content, new ExceptionResponse { Content = content }, inner);

        // A missing file in an existing folder means "nothing there".
        public static async Task<T> ReadAsync<T>(string fileName) where T : class
        {
            var folder = Find(out var problem) ?? throw Error(problem);
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path)) return null;
            try { return JsonSerializer.Deserialize<T>(await File.ReadAllTextAsync(path), Json); }
            catch (JsonException e) { throw Error($"{path} could not be read: {e.Message}", e); }
        }

        public static async Task<string> WriteFeedAsync(string folder, string content, Constants.FeedType feedType)
        {
            while (true)
            {
                var name = $"feed-{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{feedType}.txt";
                var path = Path.Combine(folder, name);
                if (File.Exists(path)) { await Task.Delay(1); continue; }
                await File.WriteAllTextAsync(path, content ?? "");
                return name;
            }
        }

        public static bool TryParseUtc(string value, out DateTime utc)
        {
            var ok = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d);
            utc = ok ? d.UtcDateTime : default;
            return ok;
        }

        // Strings may be written as numbers or booleans (e.g. "Amount": 12.5).
        private class LenientString : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
            {
                JsonTokenType.String => reader.GetString(),
                JsonTokenType.Number or JsonTokenType.True or JsonTokenType.False => System.Text.Encoding.UTF8.GetString(reader.ValueSpan),
                JsonTokenType.Null => null,
                _ => throw new JsonException($"Expected a string, got {reader.TokenType}."),
            };

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value);
        }
    }
}
