/*
 * Maps AmazonPriceQuantity, which holds a product id with price, quantity, archive time, product
 * count and ASIN, onto MelveVo_AmazonOffers_AmazonPriceQuantity in the MelveVo_AmazonConnector
 * schema.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonPriceQuantityMap : NopEntityTypeConfiguration<AmazonPriceQuantity>
    {
        public override void Configure(EntityTypeBuilder<AmazonPriceQuantity> builder)
        {
            builder.ToTable("MelveVo_AmazonOffers_AmazonPriceQuantity", "MelveVo_AmazonConnector");
            builder.HasKey(t => t.Id);
            // No lengths, types or nullability are given, so EF Core conventions decide each
            // column's shape.
            builder.Property(t => t.ProductId);
            builder.Property(t => t.Price);
            builder.Property(t => t.Quantity);
            builder.Property(t => t.ArchiveDateTime);
            builder.Property(t => t.AmazonProductCount);
            builder.Property(t => t.ASIN);
            base.Configure(builder);
        }
    }
}
