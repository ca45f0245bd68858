/*
 * Downloads Amazon orders updated since two days before the stored last-update time and logs what
 * came back. When personal data access is enabled, the request asks for a restricted data token
 * scoped to buyer info and shipping address. Errors are caught, so callers get a possibly empty
 * list plus a flag set to true on failure. ClearAddressAsync blanks the name, street and phone
 * fields of a stored address and saves it.
 */
using System.Text;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Exceptions;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Orders;
using FikaAmazonAPI.AmazonSpApiSDK.Models.Token;
using FikaAmazonAPI.AmazonSpApiSDK.Services;
using FikaAmazonAPI.Parameter.Order;
using Address = Nop.Core.Domain.Common.Address;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services
{
    public partial class AmazonProcessingService : IAmazonProcessingService
    {
        private async Task ClearAddressAsync(Address address)
        {
            // A null address is skipped, so nothing is updated or saved.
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

        public async Task<(IList<Order>, bool)> GetAmazonOrdersAsync(AmazonSettings amazonSettings)
        {
            var taskResult = false;
            var log = new StringBuilder();
            List<Order> orders = new();
            // Marking the value as UTC makes ConvertTimeToUtc return it unchanged. Going back 48
            // hours re-fetches a recent overlap rather than starting exactly at LastUpdated.
            var utc = DateTime.SpecifyKind(amazonSettings.LastUpdated.AddDays(-2), DateTimeKind.Utc);
            ParameterOrderList parameter = new()
            {
                LastUpdatedAfter = TimeZoneInfo.ConvertTimeToUtc(utc)
            };
            if (debugInfoEnabled)
                log.AppendLine($"Receive orders after {utc}");
            if (amazonSettings.AccessPersonallyIdentifiableInformation)
            {
                if (debugInfoEnabled)
                    log.AppendLine("Receive orders with Personally Identifiable Information");
                // This flag works together with the token request built below it, so the call
                // fetches restricted fields.
                parameter.IsNeedRestrictedDataToken = true;

                // The token is limited to GET on the orders path and to the two listed data
                // elements.
                CreateRestrictedDataTokenRequest dataTokenRequest = new();
                List<RestrictedResource> restrictedResourceList = new();
                RestrictedResource restrictedResource = new RestrictedResource();
                restrictedResource.method = Method.GET.ToString();
                restrictedResource.path = ApiUrls.OrdersApiUrls.Orders;
                restrictedResource.dataElements = new List<string>()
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
            // In the sandbox, a fixed test case is sent instead of live data.
            if (amazonSettings.UseSandbox)
                parameter.TestCase = FikaAmazonAPI.Utils.Constants.TestCase200;
            // If the call throws, orders keeps its empty initial list, so the count check below
            // still works.
            try
            {
                orders = await _amazonConnection.Orders.GetOrdersAsync(parameter);
            }
            catch (AmazonException ex)
            {
                log.AppendLine($"Got an error: {ex.Message}");
                // Response can be null, so the status and body are added only when it exists.
                if (ex.Response != null)
                {
                    log.AppendLine($"Response status: {ex.Response.ResponseCode}\r\n{ex.Response.Content}");
                }
                taskResult = true;
            }
            catch (Exception ex)
            {
                log.AppendLine($"Problem with downloading:{ex.Message}");
                taskResult = true;
            }
            if (orders.Any())
            {
                log.AppendLine(string.Format("Received orders ({0}) for update: ", orders.Count));
                foreach (var current in orders)
                {
                    log.AppendLine($"Amazon official order ID:{current.AmazonOrderId}, Order Channel:{current.OrderChannel}");
                }
            }
            // The whole log, including error text, is written only when debug info is enabled.
            if (debugInfoEnabled)
                await LogMessageAsync(log.ToString());
            // The second item is true only when one of the catch blocks ran.
            return (orders, taskResult);
        }
    }
}
