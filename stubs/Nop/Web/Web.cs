// Stand-in for the nopCommerce host: the admin MVC base types, models, widget zones and mapping extensions the plugin uses.
using System.ComponentModel;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Controllers
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }

    public abstract class BasePluginController : Controller
    {
        /// <summary>
        /// nopCommerce redirects to the admin access-denied page. This stub answers 403 Forbidden
        /// instead.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() => StatusCode(StatusCodes.Status403Forbidden);
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Marks an admin controller. Sign-in is not rebuilt in the stand-in host, so there is no user to turn away.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
        public AuthorizeAdminAttribute(bool ignore = false) { }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public int Id { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the host's locale resources.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) => ResourceKey = resourceKey;
        public string ResourceKey { get; }
        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>()?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
    }

    /// <summary>The admin's store scope comes from the "storeScope" query or form value.</summary>
    public class WebStoreContext : IStoreContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebStoreContext(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        public Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            var value = request?.Query["storeScope"].FirstOrDefault() ?? (request?.HasFormContentType == true ? request.Form["storeScope"].FirstOrDefault() : null);
            return Task.FromResult(int.TryParse(value, out var storeId) ? storeId : 0);
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        public WebHelper(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        /// <summary>
        /// With useSsl false this keeps the request's own scheme, where nopCommerce writes http.
        /// With no request it gives an empty string, not the store's configured URL.
        /// </summary>
        public string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return request == null ? string.Empty : $"{(useSsl ? "https" : request.Scheme)}://{request.Host}/";
        }

        public string GetStoreLocation(bool? useSsl = null) => GetStoreHost(useSsl ?? false) is { Length: > 0 } host ? host : "/";
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings);

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : ISettings where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel { Pass, Recommendation, Warning, Fail }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}
