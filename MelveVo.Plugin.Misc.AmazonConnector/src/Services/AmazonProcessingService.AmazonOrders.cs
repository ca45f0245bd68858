using System.Linq;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        private async System.Threading.Tasks.Task ClearAddressAsync(Nop.Core.Domain.Common.Address address)
        {
            if (address != null)
            {
                address.Address1 = "";
                address.Address2 = "";
                address.PhoneNumber = "";
                address.FirstName = "";
                address.LastName = "";
                await _addressService.UpdateAddressAsync(address);
            }
        }

        public async System.Threading.Tasks.Task<System.ValueTuple<
            System.Collections.Generic.IList<FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order>,
                bool>> GetAmazonOrdersAsync(AmazonSettings amazonSettings)
        {
            var taskResult = false;
            var log = new System.Text.StringBuilder();
            System.Collections.Generic.List<
                FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order> orders = new();
            var lastUpdated = amazonSettings.LastUpdated;
            var utc = System.DateTime.SpecifyKind(lastUpdated.AddDays(-2), 
                System.DateTimeKind.Utc);
            FikaAmazonAPI.Parameter.Order.ParameterOrderList parameter = new()
            {
                LastUpdatedAfter = new System.DateTime?(
                System.TimeZoneInfo.ConvertTimeToUtc(utc))
            };
            if (debugInfoEnabled)
                log.AppendLine($"Receive orders after {utc}");
            if (amazonSettings.AccessPersonallyIdentifiableInformation)
            {
                if (debugInfoEnabled)
                    log.AppendLine("Receive orders with Personally Identifiable Information");
                parameter.IsNeedRestrictedDataToken = true;

                FikaAmazonAPI.AmazonSpApiSDK.Models.Token.CreateRestrictedDataTokenRequest dataTokenRequest = new();
                System.Collections.Generic.List<FikaAmazonAPI.AmazonSpApiSDK.Models.Token.RestrictedResource> restrictedResourceList = new();
                FikaAmazonAPI.AmazonSpApiSDK.Models.Token.RestrictedResource restrictedResource = new FikaAmazonAPI.AmazonSpApiSDK.Models.Token.RestrictedResource();
                restrictedResource.method = FikaAmazonAPI.AmazonSpApiSDK.Models.Token.Method.GET.ToString();
                restrictedResource.path = FikaAmazonAPI.AmazonSpApiSDK.Services.ApiUrls.OrdersApiUrls.Orders;
                restrictedResource.dataElements = new System.Collections.Generic.List<string>()
                {
            "buyerInfo",
            "shippingAddress"
                };
                restrictedResourceList.Add(restrictedResource);
                dataTokenRequest.restrictedResources = restrictedResourceList;
                parameter.RestrictedDataTokenRequest = dataTokenRequest;
            }
            else if (debugInfoEnabled)
                log.AppendLine("Do not request the Personally Identifiable Information");
            if (amazonSettings.UseSandbox)
                ((FikaAmazonAPI.Search.ParameterBased)parameter).TestCase = FikaAmazonAPI.Utils.Constants.TestCase200;
            FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.OrderList orderList;
            try
            {
                orderList = await _amazonConnection.Orders.GetOrdersAsync(parameter);
                orders = orderList;
            }
            catch (FikaAmazonAPI.AmazonSpApiSDK.Models.Exceptions.AmazonException ex)
            {
                log.AppendLine($"Got an error: {ex.Message}");
                if (ex.Response != null)
                {
                    log.AppendLine($"Response status: {ex.Response.ResponseCode}\r\n{ex.Response.Content}");
                }
                taskResult = true;
            }
            catch (System.Exception ex)
            {
                log.AppendLine($"Problem with downloading:{ex.Message}");
                taskResult = true;
            }
            if (orders.Any())
            {
                log.AppendLine(string.Format("Received orders ({0}) for update: ", orders.Count()));
                foreach (var current in orders)
                {
                    log.AppendLine($"Amazon official order ID:{current.AmazonOrderId}, Order Channel:{current.OrderChannel}");
                }
            }
            if (debugInfoEnabled)
                await LogMessageAsync(log.ToString());
            return new System.ValueTuple<
                System.Collections.Generic.IList<FikaAmazonAPI.AmazonSpApiSDK.Models.Orders.Order>,
                    bool>(orders, taskResult);
        }
    }
}
