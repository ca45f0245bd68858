/*
 * Entity linking a ProductId to an optional ASIN string.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class AmazonASIN : BaseEntity
    {
        public int ProductId { get; set; }
        public string ASIN { get; set; }
    }
}
