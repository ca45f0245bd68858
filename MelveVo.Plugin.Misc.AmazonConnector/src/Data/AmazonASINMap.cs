/*
 * Maps the AmazonASIN entity for Entity Framework Core to table ZendatraAmazonConnector_AmazonASIN
 * in schema "nop", keyed by Id, with an int ProductId and an ASIN of at most 10 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonASINMap : NopEntityTypeConfiguration<AmazonASIN>
    {
        public override void Configure(EntityTypeBuilder<AmazonASIN> builder)
        {
            builder.ToTable("ZendatraAmazonConnector_AmazonASIN", "nop").HasKey(m => m.Id);
            builder.Property<int>(m => m.ProductId);
            builder.Property<string>(m => m.ASIN).HasMaxLength(10);

            base.Configure(builder);
        }
    }
}
