/*
 * Defines the plugin's base migration. Up first drops any of the four plugin tables that are
 * already present and then recreates all four from their entity builders. Down only drops them.
 * Dropping first lets Up run against a database that still holds the tables. The table names are
 * written out as literals, so they must stay in step with BaseNameCompatibility.
 */
using FluentMigrator;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    /// <summary>
    /// NoMatter lets this migration apply on both install and update.
    /// </summary>
    [NopMigration("2020/07/10 23:28:23:6451431", "MelveVo.AmazonConnector base schema", MigrationProcessType.NoMatter)]
    public class SchemaMigration : Migration
    {
        #region Fields

        protected IMigrationManager _migrationManager;

        #endregion

        #region Ctor

        public SchemaMigration(IMigrationManager migrationManager) => _migrationManager = migrationManager;

        #endregion

        #region Methods

        /// <summary>
        /// Collect the UP migration expressions
        /// </summary>
        public override void Up()
        {
            //delete already created tables
            DeleteTable();

            //create tables with pk/unique indexes
            Create.TableFor<AmazonASIN>();
            // Each TableFor call builds its table from the matching NopEntityBuilder mapping.
            Create.TableFor<AmazonPriceQuantity>();
            Create.TableFor<AmazonShipment>();
            Create.TableFor<AmazonPII>();
        }

        /// <summary>
        /// Collects the DOWN migration expressions
        /// </summary>
        public override void Down()
        {
            DeleteTable();
        }

        /// <summary>
        /// Delete table
        /// </summary>
        private void DeleteTable()
        {
            // A table counts as present only when it has an Id column, and each table is checked
            // and dropped on its own.
            if (Schema.Table("MelveVo_AmazonConnector_ASIN").Column("Id").Exists())
                Delete.Table("MelveVo_AmazonConnector_ASIN");

            if (Schema.Table("MelveVo_AmazonConnector_PriceQuantity").Column("Id").Exists())
                Delete.Table("MelveVo_AmazonConnector_PriceQuantity");

            if (Schema.Table("MelveVo_AmazonConnector_AmazonShipment").Column("Id").Exists())
                Delete.Table("MelveVo_AmazonConnector_AmazonShipment");

            if (Schema.Table("MelveVo_AmazonConnector_PII").Column("Id").Exists())
                Delete.Table("MelveVo_AmazonConnector_PII");
        }

        #endregion
    }
}
