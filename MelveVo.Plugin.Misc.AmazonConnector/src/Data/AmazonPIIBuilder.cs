/*
 * Configures the AmazonPII table when it is created, making OrderId a required 32-bit integer
 * column. CreatedOnUtc on the entity gets no explicit column setting in this mapping.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonPIIBuilder : NopEntityBuilder<AmazonPII>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(AmazonPII.OrderId)).AsInt32().NotNullable();
        }

        #endregion
    }
}
