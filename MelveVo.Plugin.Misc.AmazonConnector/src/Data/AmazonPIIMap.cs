/*
 * Maps the AmazonPII entity onto the MelveVo_AmazonOffers_Amazon_PII table in the
 * MelveVo_AmazonConnector schema; AmazonConnectorObjectContext applies this map while it builds
 * its model.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonPIIMap : NopEntityTypeConfiguration<AmazonPII>
    {
        public override void Configure(EntityTypeBuilder<AmazonPII> builder)
        {
            builder.ToTable("MelveVo_AmazonOffers_Amazon_PII", "MelveVo_AmazonConnector");
            // Id is the primary key, and each Property call below only includes a column, leaving
            // its name and type to EF Core conventions.
            builder.HasKey(t => t.Id);
            builder.Property(t => t.OrderId);
            builder.Property(t => t.BuyerName);
            builder.Property(t => t.BuyerEmail);
            builder.Property(t => t.BuyerPhoneNumber);
            builder.Property(t => t.TransactionDate);

            // The address properties are mapped as plain columns, with no owned or related type
            // set up here.
            builder.Property(t => t.ShippingAddress);
            builder.Property(t => t.BillingAddress);
            base.Configure(builder);
        }
    }
}
