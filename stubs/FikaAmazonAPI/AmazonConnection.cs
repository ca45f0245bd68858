// Stand-in for the FikaAmazonAPI client library and its Selling Partner API server (replaced by a folder).
using FikaAmazonAPI.AmazonSpApiSDK.Models.Feeds;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using FikaAmazonAPI.Parameter.Order;
using FikaAmazonAPI.Services;
using FikaAmazonAPI.Utils;

namespace FikaAmazonAPI
{
    public class AmazonCredential
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string RoleArn { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RefreshToken { get; set; }
        public MarketPlace MarketPlace { get; set; }
        public Constants.Environments Environment { get; set; }
    }

    public class AmazonConnection
    {
        public AmazonConnection(AmazonCredential credential) => Environment = credential?.Environment ?? Constants.Environments.Production;

        public Constants.Environments Environment { get; }
        public OrderService Orders { get; } = new();
        public FeedService Feed { get; } = new();

        /// <summary>
        /// The real client sends the feed to Amazon. This stub writes it into a local folder and
        /// fails only when no folder is found.
        /// </summary>
        public async Task<FeedStatus> UploadFeedAsync(string feedContent, Constants.FeedType feedType, List<string> marketPlaceIds, bool canCreateFeedDocument)
        {
            var folder = SpFolder.Find(out var problem);
            if (folder == null)
                return new FeedStatus { IsSuccess = false, Message = problem };
            var name = await SpFolder.WriteFeedAsync(folder, feedContent, feedType);
            return new FeedStatus { IsSuccess = true, FeedDocumentId = name, FeedSubmissionId = name, Message = "DONE" };
        }
    }
}

namespace FikaAmazonAPI.Services
{
    public class OrderService
    {
        /// <summary>
        /// Reads orders.json and filters by LastUpdatedAfter locally instead of calling Amazon. An
        /// order whose date cannot be parsed is kept.
        /// </summary>
        public async Task<OrderList> GetOrdersAsync(ParameterOrderList p)
        {
            var orders = await SpFolder.ReadAsync<List<Order>>("orders.json");
            var result = new OrderList();
            DateTime? after = p?.LastUpdatedAfter is DateTime d
                ? (d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc))
                : null;
            foreach (var o in orders ?? new())
            {
                if (o == null) continue;
                if (after == null || !SpFolder.TryParseUtc(o.LastUpdateDate, out var updated) || updated >= after)
                    result.Add(o);
            }
            return result;
        }

        public async Task<List<OrderItem>> GetOrderItemsAsync(string amazonOrderId)
        {
            var all = await SpFolder.ReadAsync<Dictionary<string, List<OrderItem>>>("order-items.json");
            if (all == null || amazonOrderId == null) return new();
            return all.TryGetValue(amazonOrderId, out var items) && items != null ? items.Where(i => i != null).ToList() : new();
        }
    }

    public class FeedService
    {
        public async Task<string> SubmitFeedAsync(string filePath, Constants.FeedType feedType)
        {
            var folder = SpFolder.Find(out var problem) ?? throw SpFolder.Error(problem);
            var content = await File.ReadAllTextAsync(filePath);
            return await SpFolder.WriteFeedAsync(folder, content, feedType);
        }
    }
}
