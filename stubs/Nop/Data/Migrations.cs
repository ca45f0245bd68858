// Stand-in for the nopCommerce host: the plugin's FluentMigrator migrations, run against the host's SQLite file.
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace Nop.Data
{
    public enum MigrationProcessType { NoMatter, Installation, Update }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>Creates the table of an entity: the Id key, the columns its builder maps, then its other properties.</summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot create) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)create.Table(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = typeof(TEntity).Assembly.GetTypes()
                .FirstOrDefault(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in typeof(TEntity).GetProperties().Where(p => p.CanWrite
                         && !table.Expression.Columns.Any(c => c.Name == p.Name)))
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(property.Name);
                var typed = type == typeof(string) ? column.AsString(int.MaxValue)
                    : type == typeof(bool) ? column.AsBoolean()
                    : type == typeof(decimal) ? column.AsDecimal(18, 4)
                    : type == typeof(DateTime) ? column.AsDateTime2()
                    : type == typeof(Guid) ? column.AsGuid()
                    : column.AsInt32();
                if (type == typeof(string) || Nullable.GetUnderlyingType(property.PropertyType) != null)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}

namespace Nop.Data.Migrations
{
    /// <summary>A migration whose version is its creation time, and which runs on install or on update.</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// Only the "yyyy/MM/dd HH:mm:ss:fffffff" layout parses here, and any other throws
        /// FormatException; nopCommerce also accepts a few other date layouts.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    public interface IMigrationManager
    {
        void ApplyUpMigrations(Assembly assembly, MigrationProcessType processType = MigrationProcessType.Installation);
        void ApplyDownMigrations(Assembly assembly);
    }

    /// <summary>Applies an assembly's migrations with FluentMigrator and records them in its version table.</summary>
    public class MigrationManager : IMigrationManager
    {
        private readonly string _connectionString;

        public MigrationManager(NopDataSettings dataSettings) => _connectionString = dataSettings.ConnectionString;

        private (ServiceProvider, MigrationRunner) CreateRunner(Assembly assembly)
        {
            var provider = new ServiceCollection()
                .AddSingleton<IMigrationManager>(this)
                .AddFluentMigratorCore()
                .ConfigureRunner(rb => rb.AddSQLite().WithGlobalConnectionString(_connectionString).ScanIn(assembly).For.Migrations())
                .BuildServiceProvider();
            return (provider, (MigrationRunner)provider.GetRequiredService<IMigrationRunner>());
        }

        private static IEnumerable<IMigrationInfo> Migrations(MigrationRunner runner, Func<MigrationProcessType, bool> filter) =>
            runner.MigrationLoader.LoadMigrations().Values
                .Where(m => filter(m.Migration.GetType().GetCustomAttribute<NopMigrationAttribute>()?.TargetMigrationProcess ?? MigrationProcessType.NoMatter));

        public void ApplyUpMigrations(Assembly assembly, MigrationProcessType processType = MigrationProcessType.Installation)
        {
            var (provider, runner) = CreateRunner(assembly);
            using (provider)
                foreach (var migration in Migrations(runner, type => processType == MigrationProcessType.Update
                             ? type == MigrationProcessType.Update : type != MigrationProcessType.Update).OrderBy(m => m.Version))
                    if (!runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Version))
                        runner.ApplyMigrationUp(migration, true);
        }

        public void ApplyDownMigrations(Assembly assembly)
        {
            var (provider, runner) = CreateRunner(assembly);
            using (provider)
                foreach (var migration in Migrations(runner, _ => true).OrderByDescending(m => m.Version))
                    if (runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Version))
                        runner.ApplyMigrationDown(migration, true);
        }
    }
}
