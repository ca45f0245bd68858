/*
 * Entity holding only a ShipmentId, stored in its own table.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class AmazonShipment : BaseEntity
    {
        public int ShipmentId { get; set; }
    }
}
