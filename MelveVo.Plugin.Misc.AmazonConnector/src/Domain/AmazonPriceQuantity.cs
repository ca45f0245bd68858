/*
 * Entity holding only a ProductId, stored in its own table.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class AmazonPriceQuantity : BaseEntity
    {
        public int ProductId { get; set; }
    }
}
