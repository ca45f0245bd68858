/*
 * Registers AmazonToNopOrder as an EF Core query type, adding no settings of its own.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonToNopOrderMap : NopQueryTypeConfiguration<AmazonToNopOrder>
    {
    }
}
