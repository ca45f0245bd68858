/*
 * Pairs an integer OrderId with an AmazonOrderId string, without deriving from BaseEntity.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class AmazonToNopOrder
    {
        public int OrderId { get; set; }
        public string AmazonOrderId { get; set; }
    }
}
