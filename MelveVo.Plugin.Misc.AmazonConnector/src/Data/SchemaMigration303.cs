/*
 * Adds the AmazonPII table during plugin updates for databases that lack it. Down leaves the table
 * in place.
 */
using FluentMigrator;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    /// <summary>
    /// Update means this runs when the plugin is updated.
    /// </summary>
    [NopMigration("2023/02/14 08:20:21:1355439", "MelveVo.AmazonConnector 303 base schema", MigrationProcessType.Update)]
    public class SchemaMigration303 : Migration
    {
        #region Methods

        /// <summary>
        /// Collect the UP migration expressions
        /// </summary>
        public override void Up()
        {
            // Testing for the table first keeps this from clashing with SchemaMigration, which
            // also creates it.
            if (!Schema.Table("MelveVo_AmazonConnector_PII").Exists())
                Create.TableFor<AmazonPII>();
        }

        /// <summary>
        /// Collects the DOWN migration expressions
        /// </summary>
        public override void Down()
        {

        }

        #endregion
    }
}
