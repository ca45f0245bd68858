// Stand-in for the nopCommerce host: the service interfaces the plugin calls, with plain implementations over the host's tables.
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Core.Domain.Orders
{
    public class OrderPlacedEvent
    {
        public OrderPlacedEvent(Order order) => Order = order;
        public Order Order { get; }
    }

    public class OrderPaidEvent
    {
        public OrderPaidEvent(Order order) => Order = order;
        public Order Order { get; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class ShipmentSentEvent
    {
        public ShipmentSentEvent(Shipment shipment) => Shipment = shipment;
        public Shipment Shipment { get; }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>Hands an event to every registered consumer of its type; a consumer's error is logged and the next one goes on.</summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;
        public EventPublisher(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in (IEnumerable<IConsumer<TEvent>>)_serviceProvider.GetService(typeof(IEnumerable<IConsumer<TEvent>>)))
            {
                try { await consumer.HandleEventAsync(@event); }
                catch (Exception exception)
                {
                    await ((Nop.Services.Logging.ILogger)_serviceProvider.GetService(typeof(Nop.Services.Logging.ILogger))).ErrorAsync(exception.Message, exception);
                }
            }
        }
    }
}

namespace Nop.Services.Caching
{
    using Nop.Services.Events;

    /// <summary>Clears an entity's cache entries whenever it is inserted, updated or deleted.</summary>
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>,
        IConsumer<EntityUpdatedEvent<TEntity>>, IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected abstract Task ClearCacheAsync(TEntity entity);

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
        Task<Product> GetProductBySkuAsync(string sku);
        Task<IList<Product>> SearchProductsAsync(string keywords = null);
        Task InsertProductAsync(Product product);
        Task UpdateProductAsync(Product product);
        Task UpdateHasTierPricesPropertyAsync(Product product);
        Task UpdateHasDiscountsAppliedAsync(Product product);
        Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        public ProductService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public async Task<Product> GetProductByIdAsync(int productId) =>
            productId == 0 ? null : await _productRepository.Table.FirstOrDefaultAsync(p => p.Id == productId);

        public async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
            await _productRepository.Table.Where(p => productIds.Contains(p.Id)).ToListAsync();

        public async Task<Product> GetProductBySkuAsync(string sku) => string.IsNullOrEmpty(sku) ? null :
            await _productRepository.Table.OrderBy(p => p.Id).FirstOrDefaultAsync(p => !p.Deleted && p.Sku == sku.Trim());

        public async Task<IList<Product>> SearchProductsAsync(string keywords = null) =>
            await _productRepository.Table.Where(p => !p.Deleted && (keywords == null || p.Name.Contains(keywords) || p.Sku.Contains(keywords))).ToListAsync();

        public Task InsertProductAsync(Product product) => _productRepository.InsertAsync(product);
        public Task UpdateProductAsync(Product product) => _productRepository.UpdateAsync(product);

        // The stand-in host keeps no tier prices or discounts, so these flags have nothing to recompute.
        public Task UpdateHasTierPricesPropertyAsync(Product product) => Task.CompletedTask;
        public Task UpdateHasDiscountsAppliedAsync(Product product) => Task.CompletedTask;

        /// <summary>
        /// This changes only the stock kept on the product itself. nopCommerce also adjusts an
        /// attribute combination's stock when stock is tracked by attributes, and it records stock
        /// history with the message. This stub ignores attributesXml and message and leaves such
        /// products unchanged.
        /// </summary>
        public async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
        {
            if (quantityToChange == 0 || product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
                return;
            product.StockQuantity += quantityToChange;
            await UpdateProductAsync(product);
        }
    }

    public interface IProductAttributeService
    {
        Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
        Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync();
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;
        public ProductAttributeService(IRepository<ProductAttributeCombination> combinationRepository) => _combinationRepository = combinationRepository;

        public async Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku) => string.IsNullOrEmpty(sku) ? null :
            await _combinationRepository.Table.OrderBy(c => c.Id).FirstOrDefaultAsync(c => c.Sku == sku.Trim());

        public async Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync() =>
            await _combinationRepository.Table.ToListAsync();
    }

    public interface IProductAttributeFormatter
    {
        Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true);
    }

    /// <summary>Lists the attribute values of a combination's XML, joined by the separator.</summary>
    public class ProductAttributeFormatter : IProductAttributeFormatter
    {
        /// <summary>
        /// nopCommerce writes each attribute's name and value and applies the encoding, price and
        /// hyperlink flags. This stub ignores the product, the customer and every flag, and joins
        /// only the raw text of each Value element. A list attribute therefore shows its stored
        /// value identifier, not its name.
        /// </summary>
        public Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, string separator = "<br />",
            bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true) =>
            Task.FromResult(string.IsNullOrWhiteSpace(attributesXml) ? string.Empty
                : string.Join(separator, XElement.Parse(attributesXml).Descendants("Value").Select(v => v.Value)));
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin { }

    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
        Task InsertAddressAsync(Address address);
        Task UpdateAddressAsync(Address address);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;
        public AddressService(IRepository<Address> addressRepository) => _addressRepository = addressRepository;

        public async Task<Address> GetAddressByIdAsync(int addressId) =>
            addressId == 0 ? null : await _addressRepository.Table.FirstOrDefaultAsync(a => a.Id == addressId);
        public Task InsertAddressAsync(Address address) => _addressRepository.InsertAsync(address);
        public Task UpdateAddressAsync(Address address) => _addressRepository.UpdateAsync(address);
    }

    public interface IGenericAttributeService
    {
        Task InsertAttributeAsync(GenericAttribute attribute);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _attributeRepository;
        public GenericAttributeService(IRepository<GenericAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        public Task InsertAttributeAsync(GenericAttribute attribute) => _attributeRepository.InsertAsync(attribute);

        /// <summary>
        /// nopCommerce deletes the attribute when the value converts to an empty string. This stub
        /// stores the empty value instead.
        /// </summary>
        public async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var keyGroup = entity.GetType().Name;
            var attribute = await _attributeRepository.Table.FirstOrDefaultAsync(a =>
                a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.Key == key && a.StoreId == storeId);
            attribute ??= new GenericAttribute { EntityId = entity.Id, KeyGroup = keyGroup, Key = key, StoreId = storeId };
            attribute.Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
            if (attribute.Id == 0)
                await _attributeRepository.InsertAsync(attribute);
            else
                await _attributeRepository.UpdateAsync(attribute);
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;
        public CountryService(IRepository<Country> countryRepository) => _countryRepository = countryRepository;

        public async Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode) =>
            await _countryRepository.Table.FirstOrDefaultAsync(c => c.TwoLetterIsoCode == twoLetterIsoCode);
    }

    public interface IStateProvinceService
    {
        Task<StateProvince> GetStateProvinceByAbbreviationAsync(string abbreviation, int? countryId = null);
        Task<IList<StateProvince>> GetStateProvincesAsync(bool showHidden = false);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;
        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository) => _stateProvinceRepository = stateProvinceRepository;

        public async Task<StateProvince> GetStateProvinceByAbbreviationAsync(string abbreviation, int? countryId = null) =>
            await _stateProvinceRepository.Table.FirstOrDefaultAsync(s => s.Abbreviation == abbreviation && (countryId == null || s.CountryId == countryId));

        public async Task<IList<StateProvince>> GetStateProvincesAsync(bool showHidden = false) =>
            await _stateProvinceRepository.Table.Where(s => showHidden || s.Published).ToListAsync();
    }

    public interface ICurrencyService
    {
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
        Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;
        public CurrencyService(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public async Task<Currency> GetCurrencyByIdAsync(int currencyId) =>
            await _currencyRepository.Table.FirstOrDefaultAsync(c => c.Id == currencyId);
        public async Task<Currency> GetCurrencyByCodeAsync(string currencyCode) =>
            await _currencyRepository.Table.FirstOrDefaultAsync(c => c.CurrencyCode == currencyCode);
        /// <summary>
        /// storeId is ignored and no display order is applied. nopCommerce limits currencies to the
        /// store's mappings when storeId is set and sorts them by display order.
        /// </summary>
        public async Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
            await _currencyRepository.Table.Where(c => showHidden || c.Published).ToListAsync();
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;
        public LanguageService(IRepository<Language> languageRepository) => _languageRepository = languageRepository;

        /// <summary>
        /// storeId is ignored and languages come back in Id order. nopCommerce limits them to the
        /// store when storeId is set and sorts them by display order.
        /// </summary>
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            await _languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.Id).ToListAsync();
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>Resources of the first language; a missing resource shows its key.</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly ILanguageService _languageService;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository, ILanguageService languageService)
        {
            _resourceRepository = resourceRepository;
            _languageService = languageService;
        }

        /// <summary>
        /// The lookup matches a resource of any language. nopCommerce reads the current working
        /// language's resource.
        /// </summary>
        public async Task<string> GetResourceAsync(string resourceKey) =>
            (await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == resourceKey.ToLower()))?.ResourceValue ?? resourceKey;

        /// <summary>
        /// Resources go only to the first language by Id, hidden ones included. nopCommerce adds
        /// them to every language when no language is given.
        /// </summary>
        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            var languageId = (await _languageService.GetAllLanguagesAsync(true)).FirstOrDefault()?.Id ?? 0;
            foreach (var (key, value) in resources)
            {
                var name = key.ToLower();
                var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == name);
                if (resource == null)
                    await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = languageId, ResourceName = name, ResourceValue = value });
                else
                {
                    resource.ResourceValue = value;
                    await _resourceRepository.UpdateAsync(resource);
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            var prefix = resourceNamePrefix.ToLower();
            foreach (var resource in await _resourceRepository.Table.Where(r => r.ResourceName.StartsWith(prefix)).ToListAsync())
                await _resourceRepository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "");
        Task WarningAsync(string message, Exception exception = null);
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>Writes the host's log to its Log table.</summary>
    public class DefaultLogger : ILogger
    {
        private readonly IRepository<Log> _logRepository;
        public DefaultLogger(IRepository<Log> logRepository) => _logRepository = logRepository;

        public Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "") =>
            _logRepository.InsertAsync(new Log { LogLevel = logLevel, ShortMessage = shortMessage, FullMessage = fullMessage, CreatedOnUtc = DateTime.UtcNow });
        public Task WarningAsync(string message, Exception exception = null) => InsertLogAsync(LogLevel.Warning, message, exception?.ToString() ?? "");
        public Task ErrorAsync(string message, Exception exception = null) => InsertLogAsync(LogLevel.Error, message, exception?.ToString() ?? "");
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds);
        Task<IList<Order>> SearchOrdersAsync(int storeId = 0);
        Task InsertOrderAsync(Order order);
        Task UpdateOrderAsync(Order order);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task InsertOrderItemAsync(OrderItem orderItem);
        Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId, bool? displayToCustomer = null);
        Task InsertOrderNoteAsync(OrderNote orderNote);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<OrderNote> _orderNoteRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IRepository<OrderNote> orderNoteRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _orderNoteRepository = orderNoteRepository;
        }

        public async Task<Order> GetOrderByIdAsync(int orderId) =>
            orderId == 0 ? null : await _orderRepository.Table.FirstOrDefaultAsync(o => o.Id == orderId);

        public async Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds) =>
            await _orderRepository.Table.Where(o => orderIds.Contains(o.Id)).ToListAsync();

        /// <summary>
        /// Deleted orders are returned too, in table order. nopCommerce's search leaves them out
        /// and sorts the newest first.
        /// </summary>
        public async Task<IList<Order>> SearchOrdersAsync(int storeId = 0)
        {
            var orders = await _orderRepository.Table.Where(o => storeId == 0 || o.StoreId == storeId).ToListAsync();
            foreach (var order in orders)
                order.OrderNotes = await GetOrderNotesByOrderIdAsync(order.Id);
            return orders;
        }

        public Task InsertOrderAsync(Order order) => _orderRepository.InsertAsync(order);
        public Task UpdateOrderAsync(Order order) => _orderRepository.UpdateAsync(order);

        public async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            await _orderItemRepository.Table.Where(i => i.OrderId == orderId).ToListAsync();
        public Task InsertOrderItemAsync(OrderItem orderItem) => _orderItemRepository.InsertAsync(orderItem);

        public async Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId, bool? displayToCustomer = null) =>
            await _orderNoteRepository.Table.Where(n => n.OrderId == orderId && (displayToCustomer == null || n.DisplayToCustomer == displayToCustomer))
                .OrderBy(n => n.Id).ToListAsync();
        public Task InsertOrderNoteAsync(OrderNote orderNote) => _orderNoteRepository.InsertAsync(orderNote);
    }

    public interface ICustomNumberFormatter
    {
        string GenerateOrderCustomNumber(Order order);
    }

    /// <summary>The order's number is its identifier.</summary>
    public class CustomNumberFormatter : ICustomNumberFormatter
    {
        /// <summary>
        /// The custom order number mask in the order settings is ignored. nopCommerce fills in that
        /// mask, and its default mask gives this same identifier.
        /// </summary>
        public string GenerateOrderCustomNumber(Order order) => order.Id.ToString();
    }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentService
    {
        Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds);
    }

    public class ShipmentService : IShipmentService
    {
        private readonly IRepository<Shipment> _shipmentRepository;
        public ShipmentService(IRepository<Shipment> shipmentRepository) => _shipmentRepository = shipmentRepository;

        public async Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds) =>
            await _shipmentRepository.Table.Where(s => shipmentIds.Contains(s.Id)).ToListAsync();
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;
        public StoreService(IRepository<Store> storeRepository) => _storeRepository = storeRepository;

        public async Task<IList<Store>> GetAllStoresAsync() => await _storeRepository.Table.OrderBy(s => s.Id).ToListAsync();
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string ManageSettings = "ManageSettings";
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>Sign-in is not rebuilt: the stand-in host's only user is its administrator, who holds every permission.</summary>
    public class PermissionService : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(true);
    }

    public interface IEncryptionService
    {
        string CreateSaltKey(int size);
        string CreatePasswordHash(string password, string saltKey, string passwordFormat);
        string EncryptText(string plainText);
    }

    public class EncryptionService : IEncryptionService
    {
        private readonly byte[] _key;
        public EncryptionService(string encryptionKey) => _key = SHA256.HashData(Encoding.UTF8.GetBytes(encryptionKey));

        public string CreateSaltKey(int size) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));

        /// <summary>
        /// passwordFormat is ignored and SHA-512 is always used. nopCommerce hashes with the
        /// algorithm that passwordFormat names, so the two hashes match only for SHA512.
        /// </summary>
        public string CreatePasswordHash(string password, string saltKey, string passwordFormat) =>
            Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(password + saltKey)));

        /// <summary>
        /// The output is an AES-CBC ciphertext with its random IV in front, in Base64, and
        /// nopCommerce's TripleDES decryption cannot read it. nopCommerce also returns an empty
        /// input unchanged.
        /// </summary>
        public string EncryptText(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = _key;
            return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)).ToArray());
        }
    }
}
