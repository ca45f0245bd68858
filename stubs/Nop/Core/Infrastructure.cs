// Stand-in for the nopCommerce host: engine context, helpers, caching, events and mapper types the plugin uses.
using System.Text.RegularExpressions;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core
{
    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class CommonHelper
    {
        /// <summary>Splits an enum name into words: "UseOneVirtualProduct" -> "Use One Virtual Product".</summary>
        public static string ConvertEnum(string str) => Regex.Replace(str, "(?<=[a-z])(?=[A-Z])", " ");
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
    }

    public interface IStoreContext
    {
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Resolves services from the current request, the current task scope, or the root provider.</summary>
    public class NopEngine
    {
        private static readonly AsyncLocal<IServiceProvider> _scope = new();
        public IServiceProvider ServiceProvider { get; set; }

        public static IServiceProvider CurrentScope { get => _scope.Value; set => _scope.Value = value; }

        private IServiceProvider Provider =>
            ServiceProvider?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? CurrentScope ?? ServiceProvider;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));
        public object Resolve(Type type) => Provider?.GetService(type);
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new();
    }

    public interface INopFileProvider
    {
        string Combine(params string[] paths);
        string MapPath(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
    }

    /// <summary>Maps virtual paths under the host's content root.</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;
        public NopFileProvider(string root) => _root = root;
        public string Combine(params string[] paths) => Path.Combine(paths);
        public string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }
        public static void Init(MapperConfiguration config) => Mapper = config.CreateMapper();
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes?.ToList() ?? new List<string>();
        }
        public string Key { get; set; }
        public List<string> Prefixes { get; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>A pass-through cache: every read calls its source, so there is nothing to remove.</summary>
    public class PassThroughCacheManager : IStaticCacheManager
    {
        /// <summary>
        /// This stub joins the key and its parameters with dots, while nopCommerce fills them into
        /// the key's format placeholders. For a key "x.{0}" with parameter 3, this stub gives
        /// "x.{0}.3" where nopCommerce gives "x.3".
        /// </summary>
        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Join(".", new[] { cacheKey.Key }.Concat(cacheKeyParameters.Select(p => p?.ToString()))), cacheKey.Prefixes.ToArray());
        /// <summary>
        /// Nothing is stored here, so every call runs acquire again. nopCommerce's static cache
        /// keeps the result under the key until it expires or is removed.
        /// </summary>
        public Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire) => acquire();
        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) => Task.CompletedTask;
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }
}
