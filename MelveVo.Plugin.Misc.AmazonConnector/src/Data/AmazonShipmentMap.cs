/*
 * Maps AmazonShipment, which holds shipment, order and report ids, dates and a carrier code, onto
 * MelveVo_AmazonOffers_AmazonShipment in the MelveVo_AmazonConnector schema.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonShipmentMap : NopEntityTypeConfiguration<AmazonShipment>
    {
        public override void Configure(EntityTypeBuilder<AmazonShipment> builder)
        {
            builder.ToTable("MelveVo_AmazonOffers_AmazonShipment", "MelveVo_AmazonConnector");
            // Id is the key, not ShipmentId, and nothing here makes ShipmentId unique.
            builder.HasKey(t => t.Id);
            builder.Property(t => t.ShipmentId);
            builder.Property(t => t.OrderId);
            builder.Property(t => t.ReportId);
            builder.Property(t => t.ShipmentDate);
            builder.Property(t => t.DeliveryDate);
            builder.Property(t => t.CarrierCode);
            base.Configure(builder);
        }
    }
}
