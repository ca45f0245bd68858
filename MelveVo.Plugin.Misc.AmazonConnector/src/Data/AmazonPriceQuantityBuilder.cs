/*
 * Configures the AmazonPriceQuantity table when migrations create it, making ProductId a required
 * 32-bit integer column.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonPriceQuantityBuilder : NopEntityBuilder<AmazonPriceQuantity>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // NotNullable means every inserted row must carry a ProductId value.
            table
                .WithColumn(nameof(AmazonPriceQuantity.ProductId)).AsInt32().NotNullable();
        }

        #endregion
    }
}
