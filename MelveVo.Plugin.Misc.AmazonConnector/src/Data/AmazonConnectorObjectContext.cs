using Microsoft.EntityFrameworkCore;
using Nop.Data;
using System.Data;
using System.Data.Common;
using System.Linq;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure;
using Nop.Data.Extensions;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
namespace MelveVo.Plugin.Misc.AmazonConnector.Data
{
    public class AmazonConnectorObjectContext : DbContext, IDbContext
    {
        #region Ctor

        public AmazonConnectorObjectContext(DbContextOptions<AmazonConnectorObjectContext> options) : base(options)
        {

        }

        //here goes to the Map files
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new AmazonASINMap());
            modelBuilder.ApplyConfiguration(new AmazonShipmentMap());
            modelBuilder.ApplyConfiguration(new AmazonPriceQuantityMap());
            modelBuilder.ApplyConfiguration(new AmazonPIIMap());
            modelBuilder.ApplyConfiguration(new AmazonToNopOrderMap());
            base.OnModelCreating(modelBuilder);
        }
        #endregion
        #region Utilities

        /// <summary>
        /// Generate the full raw SQL
        /// </summary>
        /// <param name="sql">The raw SQL query</param>
        /// <param name="parameters">The query parameters</param>
        /// <returns>The raw SQL query with parameter name instead of the parameter</returns>
        protected virtual string CreateSqlWithParameters(string sql, params object[] parameters)
        {
            //add parameters to sql
            for (var i = 0; i <= (parameters?.Length ?? 0) - 1; i++)
            {
                if (!(parameters[i] is DbParameter parameter))
                    continue;

                sql = $"{sql}{(i > 0 ? "," : string.Empty)} @{parameter.ParameterName}";

                //whether parameter is output
                if (parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Output)
                    sql = $"{sql} output";
            }
            return sql;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Creates a DbSet that can be used to query and save instances of entity
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <returns>A set for the given entity type</returns>
        public new virtual DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
        {
            return base.Set<TEntity>();
        }

        /// <summary>
        /// Generate a script to create all tables for the current model
        /// </summary>
        /// <returns>A SQL script</returns>
        public virtual string GenerateCreateScript()
        {
            return Database.GenerateCreateScript();
        }
        /// <summary>
        /// Creates a LINQ query for the query type based on a raw SQL query
        /// </summary>
        /// <typeparam name="TQuery">Query type</typeparam>
        /// <param name="sql">The raw SQL query</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TQuery> QueryFromSql<TQuery>(string sql) where TQuery : class
        {
            return Query<TQuery>().FromSql(sql);
        }
        /// <summary>
        /// Creates a LINQ query for the entity based on a raw SQL query
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <param name="sql">The raw SQL query</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity
        {
            return Set<TEntity>().FromSql(CreateSqlWithParameters(sql, parameters), parameters);
        }
        /// <summary>
        /// Executes the given SQL against the database
        /// </summary>
        /// <param name="sql">The SQL to execute</param>
        /// <param name="doNotEnsureTransaction">true - the transaction creation is not ensured; false - the transaction creation is ensured.</param>
        /// <param name="timeout">The timeout to use for command. Note that the command timeout is distinct from the connection timeout, which is commonly set on the database connection string</param>
        /// <param name="parameters">Parameters to use with the SQL</param>
        /// <returns>The number of rows affected</returns>
        public virtual int ExecuteSqlCommand(RawSqlString sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
        {
            var previousTimeout = Database.GetCommandTimeout();
            Database.SetCommandTimeout(timeout ?? previousTimeout);
            try
            {
                if (doNotEnsureTransaction)
                    return Database.ExecuteSqlCommand(sql, parameters);

                using (var transaction = Database.BeginTransaction())
                {
                    var result = Database.ExecuteSqlCommand(sql, parameters);
                    transaction.Commit();
                    return result;
                }
            }
            finally
            {
                Database.SetCommandTimeout(previousTimeout);
            }
        }

        /// <summary>
        /// Detach an entity from the context
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <param name="entity">Entity</param>
        public virtual void Detach<TEntity>(TEntity entity) where TEntity : BaseEntity
        {
            if (entity == null)
                return;

            Entry(entity).State = EntityState.Detached;
        }

        #endregion
        #region Installation
        public void Install()
        {
            Uninstall();
            this.ExecuteSqlScript(GenerateCreateScript());
            Install_new();
        }

        public void Uninstall()
        {
            Database.ExecuteSqlCommand("if exists (select * from sys.tables where name like 'MelveVo_AmazonConnector%') " +
                "begin drop table MelveVo_AmazonConnector_Contact;drop table MelveVo_AmazonConnector_AccountNumber;" +
                    "drop table MelveVo_AmazonOffers_AmazonASIN;drop table MelveVo_AmazonOffers_Amazon_PII; drop table MelveVo_AmazonOffers_AmazonShipment;" +
                    "drop table MelveVo_AmazonOffers_PurgeAndReplaceProductAttributes;" +
                                        "drop table MelveVo_AmazonOrders_AmazonToNopOrder;" +
                    "drop table MelveVo_AmazonOrders_PurgeAndRepopulateOrders; drop table MelveVo_AmazonOrders_OrdersRepopulate;" +
                    "drop table MelveVo_AmazonOffers_FeedSubmission; drop table MelveVo_AmazonOffers_AmazonPriceQuantity;" +
                    "drop table MelveVo_AmazonFeeds_MarketPlaceWebServicesConstants; drop procedure MelveVo_AmazonOrders_GetOrdersAlreadyImported;" +
                    "drop procedure MelveVo_AmazonOrders_GetNotMatchedSKUs;drop procedure MelveVo_AmazonOrders_GetDataForInvoice;" +
                "end;", new object[] { });

            Uninstall_new();

        }
        private void Install_new()
        {
            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            DbContextExtensions.ExecuteSqlScriptFromFile(this, _fileProvider.MapPath("INSTALL_SQL_SCRIPT_PATH"));
        }
        private void Uninstall_new()
        {
            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            DbContextExtensions.ExecuteSqlScriptFromFile(this, _fileProvider.MapPath("UNINSTALL_SQL_SCRIPT_PATH"));
        }

        #endregion
        #region Upgrade
        public void UpdateInstallationScript(int version)
        {
            InstallLocaleResources localeresource = new InstallLocaleResources("MelveVo.Plugin.Misc.AmazonConnector.", false);
            localeresource.Update();
            var _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            if (version == 202)
            {
                DbContextExtensions.ExecuteSqlScriptFromFile(this, _fileProvider.MapPath(@"Plugins\.MelveVo\.AmazonConnector\Data\SQLQueries\[MelveVo_AmazonOffers_AmazonPII].Install.sql"));
                Install_new();
            }
        }
        #endregion
    }
}
