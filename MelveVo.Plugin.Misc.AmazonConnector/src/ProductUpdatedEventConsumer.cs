/*
 * Reacts to each product update the host publishes by queuing a row with the product's id for the
 * price and quantity upload. Only the id is stored; none of the product's other values are copied.
 * Events without an entity are ignored.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// Queues an updated product for the price/quantity upload (AmazonPriceQuantityTask)
    /// </summary>
    public class ProductUpdatedEventConsumer : IConsumer<EntityUpdatedEvent<Product>>
    {
        private readonly IAmazonConnectorService _amazonConnectorService;

        public ProductUpdatedEventConsumer(IAmazonConnectorService amazonConnectorService)
        {
            _amazonConnectorService = amazonConnectorService;
        }

        public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
        {
            if (eventMessage.Entity == null)
                return;

            await _amazonConnectorService.InsertAmazonPriceQuantityAsync(new AmazonPriceQuantity
            {
                ProductId = eventMessage.Entity.Id
            });
        }
    }
}
