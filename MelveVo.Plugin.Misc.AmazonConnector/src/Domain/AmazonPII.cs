/*
 * Entity recording an OrderId with a UTC creation timestamp.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.AmazonConnector.Domain
{
    public class AmazonPII : BaseEntity
    {
        public int OrderId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}
