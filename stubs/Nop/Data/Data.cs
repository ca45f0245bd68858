// Stand-in for the nopCommerce host: data access over SQLite through linq2db, with table names from INameCompatibility.
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Events;
using Nop.Data.Mapping;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
    }

    /// <summary>The host's database: one SQLite file, the entity types it knows and their table names.</summary>
    public class NopDataSettings
    {
        private readonly Lazy<DataOptions> _options;

        public NopDataSettings(string connectionString, IEnumerable<Assembly> assemblies)
        {
            ConnectionString = connectionString;
            EntityTypes = assemblies.Prepend(typeof(BaseEntity).Assembly).Distinct()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && typeof(BaseEntity).IsAssignableFrom(t)).ToList();
            NameCompatibilityManager.Load(assemblies);
            _options = new Lazy<DataOptions>(() =>
                new DataOptions().UseSQLite(ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(CreateMappingSchema()));
        }

        public string ConnectionString { get; }
        public IList<Type> EntityTypes { get; }

        public DataOptions Options => _options.Value;

        private MappingSchema CreateMappingSchema()
        {
            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            var map = typeof(NopDataSettings).GetMethod(nameof(MapTable), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var type in EntityTypes)
                map.MakeGenericMethod(type).Invoke(null, new object[] { builder });
            builder.Build();
            return schema;
        }

        private static void MapTable<T>(FluentMappingBuilder builder) =>
            builder.Entity<T>().HasTableName(NameCompatibilityManager.GetTableName(typeof(T)));
    }

    /// <summary>Reads and writes one entity type; publishes the inserted/updated/deleted events.</summary>
    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataContext _context;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(NopDataSettings dataSettings, IEventPublisher eventPublisher)
        {
            _context = new DataContext(dataSettings.Options);
            _eventPublisher = eventPublisher;
        }

        public IQueryable<TEntity> Table => _context.GetTable<TEntity>();

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            entity.Id = await _context.InsertWithInt32IdentityAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            await _context.UpdateAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        /// <summary>
        /// This stub always deletes the row. nopCommerce's repository instead sets Deleted on
        /// soft-deletable entities such as Product and Customer, and then updates them.
        /// </summary>
        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            await _context.DeleteAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static class NameCompatibilityManager
    {
        private static readonly Dictionary<Type, string> _tableNames = new();

        /// <summary>
        /// Only TableNames are read here, so the ColumnName entries of INameCompatibility have no
        /// effect. nopCommerce's manager also renames columns from them.
        /// </summary>
        public static void Load(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes())
                         .Where(t => !t.IsAbstract && typeof(INameCompatibility).IsAssignableFrom(t)))
                foreach (var (entity, name) in ((INameCompatibility)Activator.CreateInstance(type)).TableNames)
                    _tableNames[entity] = name;
        }

        public static string GetTableName(Type type) => _tableNames.TryGetValue(type, out var name) ? name : type.Name;
    }
}

namespace System.Linq
{
    /// <summary>Async query helpers over the host's tables, as the plugin calls them.</summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => AsyncExtensions.ToListAsync(source);

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate == null ? AsyncExtensions.FirstOrDefaultAsync(source) : AsyncExtensions.FirstOrDefaultAsync(source, predicate);

        /// <summary>Wraps an in-memory sequence in a completed task.</summary>
        public static Task<IEnumerable<T>> AsAsyncEnumerable<T>(this IEnumerable<T> source) => Task.FromResult(source);
    }
}
