/*
 * Maps each of the four plugin entity types to its own database table name. Column names are left
 * unchanged. Both properties build a new dictionary on every read.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    /// <summary>
    /// Represents a base name compatibility
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        #region Properties

        /// <summary>
        /// These names must match the literal table names that SchemaMigration deletes and
        /// SchemaMigration303 checks for.
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            [typeof(AmazonASIN)] = "MelveVo_AmazonConnector_ASIN",
            [typeof(AmazonPriceQuantity)] = "MelveVo_AmazonConnector_PriceQuantity",
            [typeof(AmazonShipment)] = "MelveVo_AmazonConnector_AmazonShipment",
            [typeof(AmazonPII)] = "MelveVo_AmazonConnector_PII"
        };

        /// <summary>
        /// Empty, so every column keeps its default name.
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new()
        {

        };

        #endregion
    }
}
