/*
 * Listens for nopCommerce's shipment-sent event and records the shipment's id as an AmazonShipment
 * through the connector service. The checks run in order and each one returns quietly on failure.
 * The shipment must exist and its order must be found. One of the order's notes must contain the
 * marker text. The settings for that order's store must have both Enabled and SendTrackNumber set.
 * Only shipments that pass every check are inserted.
 */
using Nop.Core.Domain.Shipping;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Orders;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using MelveVo.Plugin.Misc.AmazonConnector.Utilities;
using System.Linq;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class ShipmentSentEventConsumer : IConsumer<ShipmentSentEvent>
    {
        private readonly ISettingService _settingService;
        private readonly IOrderService _orderService;
        private readonly IAmazonConnectorService _amazonConnectorService;
        public ShipmentSentEventConsumer(ISettingService settingService,
            IOrderService orderService,
            IAmazonConnectorService amazonConnectorService)
        {
            _settingService = settingService;
            _orderService = orderService;
            _amazonConnectorService = amazonConnectorService;
        }

        public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
        {
            var shipment = eventMessage.Shipment;
            if (shipment == null)
                return;

            var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
            if (order == null)
                return;

            // With false, only notes not displayed to the customer are fetched, so the marker must
            // be in an internal note.
            var orderNotes = await _orderService.GetOrderNotesByOrderIdAsync(order.Id, false);
            // Contains is a case-sensitive match. One matching note is enough.
            var orderNote = orderNotes.FirstOrDefault(n => n.Note.Contains(Obfuscation.StringResource("", 63642)));

            if (orderNote == null)
                return;

            // The settings are loaded for the order's store, so each store's own Enabled and
            // SendTrackNumber values decide.
            var settings = await _settingService.LoadSettingAsync<AmazonSettings>(order.StoreId);
            if (!settings.Enabled || !settings.SendTrackNumber)
                return;

            // Only the shipment id is stored here. The tracking number itself is not read in this
            // handler.
            await _amazonConnectorService.InsertAmazonShipmentAsync(new AmazonShipment()
            {
                ShipmentId = shipment.Id
            });
        }
    }
}
